/*
 * Adorner that draws a 70% opaque copy of an Image's picture over a white rectangle with a 2-pixel
 * black border, at the element's top-left corner.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace ZensaVel
{
    public class BookThumbnailAdorner : Adorner
    {
        public static Pen thePen;
        public static SolidColorBrush theBrush;
        private Rect rct;



        /// <summary>
        /// Pen and brush are frozen, which makes them unchangeable, and every instance shares them.
        /// </summary>
        static BookThumbnailAdorner()
        {
            thePen = new Pen(Brushes.Black, 2);
            thePen.Freeze();
            theBrush = new SolidColorBrush(Colors.White);
            theBrush.Freeze();
        }
        public BookThumbnailAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.rct = new Rect();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Expects the adorned element to be an Image; the rectangle is resized on every render
            // to follow the image's current desired size.
            Image child = AdornedElement as Image;
            this.rct.Width = child.DesiredSize.Width;
            this.rct.Height = child.DesiredSize.Height;
            drawingContext.PushOpacity(0.7);
            drawingContext.DrawRectangle(theBrush, thePen, this.rct);
            drawingContext.DrawImage(child.Source, this.rct);
            drawingContext.Pop();
        }

    }
}
