/*
 * Builds a news message card inside the base class's content grid. The constructor sets the logo
 * brush and, when info is given, calls Generate. Generate fills grid rows 0, 1 and 2 with the
 * header, the title and the body, in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFMsgPanel.Utilities;

namespace WPFMsgPanel.UIElements
{
    public class NewsForm : MessageBase
    {
        /// <summary>
        /// 預設
        /// </summary>
        public NewsForm(ExampleInfo info)
        {
            MessageModel.LogoBrush = GenerateCenter.HexColor("#1DE9B6");

            // With null info nothing is built, so the card stays empty until Generate is called
            // later.
            if (info != null)
            {
                MessageModel.Info = info;
                Generate();
            }
        }

        /// <summary>
        /// Each call adds another header, title and body to the grid, so calling it twice
        /// duplicates the content.
        /// </summary>
        public override bool Generate()
        {
            SetHeader();
            SetTitle();
            SetBody();
            return true;
        }

        private bool SetHeader()
        {
            var dp = new DockPanel() { LastChildFill = true };
            var cvLeft = new Canvas(){ Width = 40, Height = 40};
            var imgLogo = GenerateCenter.ImageLogo();
            cvLeft.Children.Add(imgLogo);

            var tbTitle = new TextBlock() { Text = "新聞", FontSize = 16, FontWeight = FontWeights.UltraBold };
            // ActualWidth and ActualHeight are only known after layout, so centering waits for
            // Loaded.
            tbTitle.Loaded += Text_Loaded;
            cvLeft.Children.Add(tbTitle);
            dp.Children.Add(cvLeft);

            var tbNews = new TextBlock()
            {
                Text = "重點新聞",
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            dp.Children.Add(tbNews);

            Grid.SetRow(dp, 0);
            _contentGrid.Children.Add(dp);
            return true;
        }

        private void Text_Loaded(object sender, RoutedEventArgs e)
        {
            var tbBind = (TextBlock)sender;
            // The handler detaches itself so the offsets are set once and are not recomputed on
            // later loads.
            tbBind.Loaded -= Text_Loaded;
            // This is an exact type match, so a parent derived from Canvas skips positioning.
            if (tbBind.Parent.GetType().Equals(typeof(Canvas)))
            {
                Canvas cv = (Canvas)tbBind.Parent;
                // Example: a 40-wide canvas and a 30-wide text give an offset of 5, then 6.5 after
                // scaling. Text wider than the canvas gives a negative offset.
                var offsetHorizontal = (cv.ActualWidth - tbBind.ActualWidth) / 2;
                Canvas.SetLeft(tbBind, offsetHorizontal * 1.3);
                var offsetVertical = (cv.ActualHeight - tbBind.ActualHeight) / 2;
                Canvas.SetTop(tbBind, offsetVertical * 1.2);
            }
        }

        private bool SetTitle()
        {
            // The title uses index 0 and the body uses index 1, so listContent needs at least two
            // entries.
            var tbTitle = GenerateCenter.DefaultTitle(MessageModel.Info.listContent[0]);
            tbTitle.FontSize = 18;
            Grid.SetRow(tbTitle, 1);
            _contentGrid.Children.Add(tbTitle);
            return true;
        }
        private bool SetBody()
        {
            var tbBody = GenerateCenter.DefaultBody(MessageModel.Info.listContent[1]);
            tbBody.FontSize = 16;
            Grid.SetRow(tbBody, 2);
            _contentGrid.Children.Add(tbBody);
            return true;
        }
    }
}
