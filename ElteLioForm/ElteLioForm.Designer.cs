namespace ElteLioForm
{
    partial class ElteLioForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器
        /// 修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElteLioForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBarUserScript = new System.Windows.Forms.ProgressBar();
            this.lblUserScript = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnCancel.AutoSize = true;
            this.btnCancel.Enabled = false;
            this.btnCancel.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.btnCancel.Location = new System.Drawing.Point(77, 78);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(52, 26);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBarUserScript
            // 
            this.progressBarUserScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarUserScript.Location = new System.Drawing.Point(9, 46);
            this.progressBarUserScript.Margin = new System.Windows.Forms.Padding(2);
            this.progressBarUserScript.Name = "progressBarUserScript";
            this.progressBarUserScript.Size = new System.Drawing.Size(193, 26);
            this.progressBarUserScript.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBarUserScript.TabIndex = 1;
            // 
            // lblUserScript
            // 
            this.lblUserScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUserScript.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.lblUserScript.Location = new System.Drawing.Point(10, 22);
            this.lblUserScript.Name = "lblUserScript";
            this.lblUserScript.Size = new System.Drawing.Size(192, 16);
            this.lblUserScript.TabIndex = 4;
            this.lblUserScript.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ElteLioForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(212, 111);
            this.Controls.Add(this.lblUserScript);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBarUserScript);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "ElteLioForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "編譯工具";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar progressBarUserScript;
        private System.Windows.Forms.Label lblUserScript;
    }
}
