/*
 * Modal progress dialog that starts the compile worker in its constructor and shows its progress.
 * The worker calls each On* method from its own thread, and each method re-posts itself to the UI
 * thread with BeginInvoke. Under m_mtx, each method does nothing once m_closing is set. The
 * window's close button is disabled, and OnFormClosing cancels any close until OnCompileDone sets
 * m_closing. So the form closes only when the worker reports it is done, including after a user
 * cancel.
 */
using System;
using System.Windows.Forms;

namespace ElteLioForm
{
    public partial class ElteLioForm : Form
    {
        /// <summary>
        /// Win32 window class style that removes the Close item; it is added in CreateParams.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;

        delegate void _OnInit(bool ready);
        delegate void _OnMessage(string msg);
        delegate void _OnScriptCount(Int32 scripts_count);
        delegate void _OnPerformStepScript(Int32 cur_idx, string disp);
        delegate void _OnCompileDone();
        delegate void _OnCancel();

        CompileUserScript m_worker;
        bool m_closing;
        Int32 m_script_count;

        object m_mtx = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userinfo"></param>
        public ElteLioForm(UserInfo userinfo)
        {
            lock (m_mtx)
            {
                InitializeComponent();

                progressBarUserScript.Minimum    = 0;
                progressBarUserScript.Step       = 1;
                progressBarUserScript.Style      = ProgressBarStyle.Marquee;
                
                // The worker starts while the form is still being built. Its callbacks are posted
                // with BeginInvoke, so they run once the message loop is processing messages.
                m_worker = new CompileUserScript(this);
                m_worker.SetUserInfo(userinfo);
                m_worker.Start();
            }
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                param.ClassStyle = param.ClassStyle | CP_NOCLOSE_BUTTON;
                return param;
            }
        }
        public void OnInit(bool ready)
        {
            if (InvokeRequired)
            {
                _OnInit method = OnInit;
                BeginInvoke(method, ready);
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                // The marquee shown while scripts are gathered becomes a continuous bar. The
                // cancel button is enabled only when ready is true.
                progressBarUserScript.Style = ProgressBarStyle.Continuous;

                if (ready == false)
                {
                    return;
                }
                btnCancel.Enabled = true;
            }
        }
        public void OnMessage(string msg)
        {
            if (InvokeRequired)
            {
                _OnMessage method = OnMessage;
                BeginInvoke(method, msg);
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                lblUserScript.Text = msg;
            }
        }
        public void OnScriptCount(Int32 scripts_count)
        {
            if (InvokeRequired == true)
            {
                this.BeginInvoke(new _OnScriptCount(OnScriptCount), scripts_count);
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                m_script_count = scripts_count;
                progressBarUserScript.Maximum = scripts_count;
            }
        }
        public void OnPerformStepScript(Int32 cur_idx, string disp)
        {
            if (InvokeRequired == true)
            {
                this.BeginInvoke(new _OnPerformStepScript(OnPerformStepScript), cur_idx, disp);
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                // Shows the name with the share done, e.g. cur_idx 3 of 12 scripts gives "name
                // (25%)".
                lblUserScript.Text = string.Format("{0} ({1:0%})", disp, (float)cur_idx / m_script_count);
                progressBarUserScript.Value = cur_idx;
            }
        }
        public void OnCompileDone()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new _OnCompileDone(OnCompileDone));
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                // Set before Close so that OnFormClosing lets the close through and later posted
                // callbacks are ignored.
                m_closing = true;

                lblUserScript.Text = string.Empty;
                // The worker has already cleared m_cancel at Start, so this Stop sets it and joins
                // the finishing OnWork thread.
                m_worker.Stop();
                m_worker = null;

                Close();
            }
        }
        void btnCancel_Click(object sender, EventArgs e)
        {
            if (ConfirmCancel())
            {
                OnCancel();
            }
        }
        bool ConfirmCancel()
        {
            DialogResult result = MessageBox.Show(this, "升級編譯工作進行中，確定要離開？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return result == DialogResult.Yes;
        }
        protected void OnCancel()
        {
            if (InvokeRequired)
            {
                _OnCancel method = OnCancel;
                BeginInvoke(method);
                return;
            }

            lock (m_mtx)
            {
                if (m_closing)
                {
                    return;
                }
                btnCancel.Enabled = false;
                // Only sets the cancel flag and waits for the worker. The form then closes through
                // OnCompileDone, which the worker's finally block posts.
                m_worker.Stop();
            }
        }
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            lock (m_mtx)
            {
                if (m_closing == false)
                {
                    // Blocks every close, including Alt+F4, until OnCompileDone has marked the
                    // form as closing.
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
