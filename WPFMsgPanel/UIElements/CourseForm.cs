/*
 * Builds the course notice card. Apart from its label, caption and logo colors, it repeats
 * AlertForm's steps. The base grid gets a header row with the bound circle logo and centered
 * label, a title row from listContent[0] and a body row from listContent[1].
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WPFMsgPanel.Utilities;

namespace WPFMsgPanel.UIElements
{
    /// <summary>
    /// Has only the info constructor, so every instance starts with its colors set and, when info
    /// is non-null, with generated content.
    /// </summary>
    class CourseForm:MessageBase
    {
        #region  不動區
        public CourseForm(ExampleInfo info)
        {
            // Set before any element exists; the bindings created in SetHeader read these values
            // when they attach.
            MessageModel.LogoBrush = GenerateCenter.HexColor("#CCFF90");
            MessageModel.LogoForeground = GenerateCenter.HexColor("#33691E");

            if (info != null)
            {
                MessageModel.Info = info;
                Generate();
            }
        }
        /// <summary>
        /// Returns true unconditionally; the helper results are not checked.
        /// </summary>
        public override bool Generate()
        {
            SetHeader();
            SetTitle();
            SetBody();
            return true;
        }
        #endregion
        
        /// <summary>
        /// 設定題頭：名子及Logo圖示
        /// </summary>
        private bool SetHeader()
        {
            DockPanel defaultPanel = new DockPanel { LastChildFill = true };
            // The canvas holds the circle image and, on top of it, the bold label.
            Canvas can = new Canvas { Width = 40, Height = 40 };
            Image img = GenerateCenter.ImageLogo();
            can.Children.Add(img);
            TextBlock LogoText = new TextBlock
            {
                Text = "課程",
                FontSize = 16,
                FontWeight = FontWeights.UltraBold
            };
            // Binds the label color by path to LogoForeground on the inherited DataContext, so it
            // matches the circle's outline pen.
            BindingOperations.SetBinding(LogoText, TextBlock.ForegroundProperty, new Binding("LogoForeground"));
            LogoText.Loaded+=Text_Loaded;
            can.Children.Add(LogoText);
            defaultPanel.Children.Add(can);

            // The caption takes the rest of the DockPanel because LastChildFill is set and it is
            // the last child.
            TextBlock name = new TextBlock { Text = "課程通知", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            defaultPanel.Children.Add(name);
            Grid.SetRow(defaultPanel, 0);
            _contentGrid.Children.Add(defaultPanel);
            return true;
        }
        private void Text_Loaded(object sender, RoutedEventArgs e)
        {
            var text = (TextBlock)sender;
            text.Loaded -= Text_Loaded;
            // Compares exact types, so a parent that derives from Canvas would not trigger
            // centering.
            if (text.Parent.GetType().Equals(typeof(Canvas)))
            {
                Canvas can = (Canvas)text.Parent;
                // Puts half the spare width on each side, e.g. a 28-wide label gets left (40 - 28)
                // / 2 = 6.
                var px = (can.ActualWidth - text.ActualWidth) / 2;
                Canvas.SetLeft(text, px);

                var py = (can.ActualHeight - text.ActualHeight) / 2;
                Canvas.SetTop(text, py);
            }
        }

        /// <summary>
        /// 設定訊息大標，括號註解部分
        /// </summary>
        private bool SetTitle()
        {
            // The title comes from the first entry and is set to size 18.
            TextBlock title = GenerateCenter.DefaultTitle(MessageModel.Info.listContent[0]);
            title.FontSize = 18;
            Grid.SetRow(title, 1);
            _contentGrid.Children.Add(title);

            return true;
        }


        /// <summary>
        /// 設定訊息
        /// </summary>
        private bool SetBody()
        {
            // The body comes from the second entry and is set to size 16.
            TextBlock body = GenerateCenter.DefaultBody(MessageModel.Info.listContent[1]);
            body.FontSize = 16;
            Grid.SetRow(body, 2);
            _contentGrid.Children.Add(body);
            return true;
        }
    }
}
