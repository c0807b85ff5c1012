/*
 * Builds the announcement card with the same layout as AlertForm. Its constructor sets its own
 * logo fill and outline colors. Generate then puts the circle logo, centered label and caption in
 * grid row 0, the title from listContent[0] in row 1 and the body from listContent[1] in row 2.
 */
using System;
using WPFMsgPanel.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPFMsgPanel.UIElements
{
    /// <summary>
    /// Internal, unlike AlertForm, so it can be created only inside this assembly.
    /// </summary>
    class AnnounceForm:MessageBase
    {
        public AnnounceForm(ExampleInfo info)
        {
            MessageModel.LogoBrush = GenerateCenter.HexColor("#80D8FF");
            MessageModel.LogoForeground = GenerateCenter.HexColor("#01579B");

            // Skips Generate on null info, so the card stays empty and Info stays null.
            if (info != null)
            {
                MessageModel.Info = info;
                Generate();
            }
        }
        public override bool Generate()
        {
            // Header, title and body go to rows 0, 1 and 2 of the grid the base class prepared.
            SetHeader();
            SetTitle();
            SetBody();
            return true;
        }
        private bool SetHeader()
        {
            DockPanel defaultPanel = new DockPanel { LastChildFill = true };
            Canvas can = new Canvas { Width = 40, Height = 40 };
            Image img = GenerateCenter.ImageLogo();
            can.Children.Add(img);
            TextBlock LogoText = new TextBlock
            {
                Text = "系統",
                FontSize = 16,
                FontWeight = FontWeights.UltraBold
            };
            BindingOperations.SetBinding(LogoText, TextBlock.ForegroundProperty, new Binding("LogoForeground"));
            // Positioned in Text_Loaded because the label's ActualWidth and ActualHeight stay zero
            // until layout has run.
            LogoText.Loaded += Text_Loaded;
            can.Children.Add(LogoText);
            defaultPanel.Children.Add(can);

            TextBlock name = new TextBlock { Text = "系統公告", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            defaultPanel.Children.Add(name);
            Grid.SetRow(defaultPanel, 0);
            _contentGrid.Children.Add(defaultPanel);
            return true;
        }

        private void Text_Loaded(object sender, RoutedEventArgs e)
        {
            var text = (TextBlock)sender;
            text.Loaded -= Text_Loaded;
            // The parent check guards the cast below; the handler is attached only to the label
            // that SetHeader places in a Canvas, so the check passes.
            if (text.Parent.GetType().Equals(typeof(Canvas)))
            {
                Canvas can = (Canvas)text.Parent;
                var px = (can.ActualWidth - text.ActualWidth) / 2;
                Canvas.SetLeft(text, px);

                // Vertical offset is worked out the same way: a 21-high label in the 40-high
                // canvas gets top (40 - 21) / 2 = 9.5.
                var py = (can.ActualHeight - text.ActualHeight) / 2;
                Canvas.SetTop(text, py);
            }
        }

        private bool SetTitle()
        {
            // Index 0 becomes the underlined title; for cards built from the feed, this entry
            // holds the sequence label.
            TextBlock title = GenerateCenter.DefaultTitle(MessageModel.Info.listContent[0]);
            title.FontSize = 18;
            Grid.SetRow(title, 1);
            _contentGrid.Children.Add(title);

            return true;
        }


        private bool SetBody()
        {
            // Index 1 must exist, or the List indexer throws ArgumentOutOfRangeException.
            TextBlock body = GenerateCenter.DefaultBody(MessageModel.Info.listContent[1]);
            body.FontSize = 16;
            Grid.SetRow(body, 2);
            _contentGrid.Children.Add(body);
            return true;
        }
    }
}
