/*
 * Static helpers that build the pieces of a message card in code. They provide a circle logo whose
 * fill and outline are bound to the view model, a fixed-color circle as a control template,
 * underlined title and plain body text blocks, and the rounded border style the factory applies.
 * HexColor turns color strings into brushes and falls back to transparent for null. StripHTML
 * removes script blocks and tags from text.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using WPFMsgPanel.UIElements;
using System.Text.RegularExpressions;

namespace WPFMsgPanel.Utilities
{
    public static class GenerateCenter
    {
        #region JustTest 

        /// <summary>
        /// Logo
        /// </summary>
        public static Image ImageLogo()
        {
            // The image shows a DrawingImage that wraps a group with one geometry drawing of a
            // circle.
            Image img = new Image();
            EllipseGeometry geo = new EllipseGeometry();
            // Radius 20 gives a 40-unit circle, the size of the canvas each form puts it in.
            geo.RadiusX = 20;
            geo.RadiusY = 20;

            // The fill follows LogoBrush by path and the 3-wide outline pen follows
            // LogoForeground, so both repaint when the view model raises PropertyChanged.
            GeometryDrawing geometryDrawing = new GeometryDrawing();
            //綁訊息屬性
            BindingOperations.SetBinding(geometryDrawing,GeometryDrawing.BrushProperty,new Binding("LogoBrush"));
            geometryDrawing.Pen = new Pen { Thickness =3 };
            //綁訊息屬性
            BindingOperations.SetBinding(geometryDrawing.Pen, Pen.BrushProperty, new Binding("LogoForeground"));
            geometryDrawing.Geometry = geo;

            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(geometryDrawing);

            DrawingImage drawingImage = new DrawingImage();
            drawingImage.SetValue(DrawingImage.DrawingProperty, drawingGroup);
            
            img.Source = drawingImage;
            // Fill stretches the drawing to whatever size the image is given, ignoring the aspect
            // ratio.
            img.Stretch = Stretch.Fill;
            return img;
        }
        //icon
        public static ControlTemplate GenerateICON()
        {
            // Unlike ImageLogo, the color here is fixed and nothing is bound.
            ControlTemplate template = new ControlTemplate();
            EllipseGeometry geo = new EllipseGeometry();
            geo.RadiusX = 20;
            geo.RadiusY = 20;

            GeometryDrawing geometryDrawing = new GeometryDrawing();
            geometryDrawing.Brush = GenerateCenter.HexColor("#1DE9B6");
            geometryDrawing.Geometry = geo;

            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(geometryDrawing);

            DrawingImage drawingImage = new DrawingImage();
            drawingImage.SetValue(DrawingImage.DrawingProperty, drawingGroup);
            // Templates use factories rather than element instances, because each control that
            // uses the template gets its own Grid and Image built from them.
            FrameworkElementFactory factoryImage = new FrameworkElementFactory(typeof(Image));
            factoryImage.SetValue(Image.StretchProperty, Stretch.Fill);
            factoryImage.SetValue(Image.SourceProperty, drawingImage);

            FrameworkElementFactory factoryGrid = new FrameworkElementFactory(typeof(Grid));
            factoryGrid.AppendChild(factoryImage);
            // The Grid is the template root, with the image as its only child.
            template.VisualTree = factoryGrid;
            return template;
        }
        
        /// <summary>
        /// Header
        /// </summary>
        public static TextBlock DefaultTitle(string info)
        {
            // Wrapping, underlined, left aligned and offset 12 from the top; callers set the font
            // size.
            return new TextBlock
            {
                Text = info,
                TextWrapping = TextWrapping.Wrap,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment= HorizontalAlignment.Left
            };
        }

        /// <summary>
        /// Body
        /// </summary>
        public static TextBlock DefaultBody(string info)
        {
            // Same as DefaultTitle, but without the underline.
            return new TextBlock
            {
                Text = info,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
        }

        public static Style MessageBorderStyle()
        {
            // A new Style is built on each call, so every message gets its own instance: border
            // thickness 1, outer margin 5, inner padding 15, corner radius 10 and a transparent
            // background.
            return new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Border.BorderThicknessProperty,
                        Value = new Thickness(1)
                    },
                    new Setter
                    {
                        Property = Border.MarginProperty,
                        Value = new Thickness(5)
                    },
                    new Setter
                    {
                        Property = Border.PaddingProperty,
                        Value = new Thickness(15)
                    },
                    new Setter
                    {
                        Property = Border.CornerRadiusProperty,
                        Value = new CornerRadius(10)
                    },
                    new Setter
                    {
                        Property = Border.BorderBrushProperty,
                        Value = HexColor("#E4E4E4")
                    },
                    new Setter
                    {
                        Property = Border.BackgroundProperty,
                        Value = Brushes.Transparent
                    }
                }
            };
        }

        #endregion
        public static SolidColorBrush HexColor(string hex)
        {
            // Null returns the shared Brushes.Transparent.
            if (hex == null)
                return Brushes.Transparent;

            var color = Brushes.Transparent;
            var converter = new BrushConverter();
            // ConvertFrom runs twice and the second result is the one kept; a string it cannot
            // parse makes it throw instead of falling back to transparent.
            if (converter.ConvertFrom(hex) != null)
            { color = (SolidColorBrush)converter.ConvertFrom(hex); }

            return color;
        }
        public static string StripHTML(string input)
        {
            // Removes script blocks first: Singleline lets the dot span newlines, and the lazy
            // match stops at the first closing tag. It then removes every remaining tag, e.g.
            // "a<script>x</script><b>b</b>" becomes "ab". Tags split across lines survive the
            // second pass, and null input throws.
            return Regex.Replace(Regex.Replace(input, @"<script.*?</script>", string.Empty, RegexOptions.Singleline), "<.*?>", string.Empty);
        }
    }
}
