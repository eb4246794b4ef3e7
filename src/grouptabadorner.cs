/*
 * Adorner for a Border that hosts a TextBox. It overlays a 70% opaque white rounded rectangle with
 * a yellow edge, and draws the box's text in 11-point Verdana, turned 90 degrees and centred.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Ink;
using System.Globalization;

namespace ZensaVel
{
    class GroupTabAdorner : Adorner
    {
        public static Pen thePen;
        public static SolidColorBrush theBrush;
        private Rect rct;
        private string theText;
        private FormattedText formattedText;
        private RotateTransform rt;


        static GroupTabAdorner()
        {
            thePen = new Pen(Brushes.Yellow, 2);
            thePen.Freeze();
            theBrush = new SolidColorBrush(Colors.White);
            theBrush.Freeze();
        }
        public GroupTabAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            Border b = adornedElement as Border;
            this.rct = new Rect(b.DesiredSize);
            // Expects the Border's child to be a ContentPresenter whose content is a TextBox; the
            // text is read here once, so later edits are not shown.
            this.theText = ((TextBox)(((ContentPresenter)b.Child).Content)).Text;

            formattedText = new FormattedText(theText, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 11, Brushes.Black);

            rt = new RotateTransform(90d);

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.PushOpacity(0.7);

            drawingContext.DrawRoundedRectangle(theBrush, thePen, this.rct, 5d, 5d);

            drawingContext.PushTransform(rt);

            // Under the 90-degree turn a point (x, y) lands at (-y, x), so these coordinates
            // centre the text both ways. With rct at the origin, width 20 and height 100, and text
            // 60 by 14, the point (20, -17) puts the text at x 3 to 17 and y 20 to 80.
            drawingContext.DrawText(formattedText, new Point(rct.X + (rct.Height - formattedText.Width) / 2, rct.Y - (rct.Width + formattedText.Height) / 2));

            // The first Pop removes the rotation, the second the opacity.
            drawingContext.Pop();

            drawingContext.Pop();

        }

    }
}
