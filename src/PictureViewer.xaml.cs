/*
 * Shows a bitmap in an owned window that fits inside a container control and is centred over it on
 * screen. Images larger than the container are scaled to fit along the axis that overflows most,
 * keeping their aspect ratio, and smaller images keep their pixel size. A 35-unit stripe is taken
 * from the width or added to the height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZensaVel
{
    /// <summary>
    /// Logique d'interaction pour PictureViewer.xaml
    /// </summary>
    public partial class PictureViewer : Window
    {
        public PictureViewer(Window ownerWindow, ContentControl containerControl, BitmapImage bmp)
        {
            InitializeComponent();
            // The screen position of the container's top-left corner is the origin for centring at
            // the end.
            Point containerTopLeft = containerControl.PointToScreen(new Point(0, 0));
            theImage.Source = bmp;
            Owner = ownerWindow;

            this.MaxWidth = containerControl.RenderSize.Width;
            this.MaxHeight = containerControl.RenderSize.Height;
            this.MinWidth = 50;
            this.MinHeight = 50;
            int stripe = 35;
            if (bmp.PixelHeight > containerControl.RenderSize.Height || bmp.PixelWidth > containerControl.RenderSize.Width)
            {
                double ratio = bmp.PixelHeight / (double)bmp.PixelWidth;
                double rx = bmp.PixelWidth / containerControl.RenderSize.Width;
                double ry = bmp.PixelHeight / containerControl.RenderSize.Height;
                // Example: a 2000x1000 image in an 800x600 container gives rx 2.5 and ry about
                // 1.67, so the else branch gives Width 765 and Height 400.
                if (ry >= rx)
                {
                    Height = containerControl.RenderSize.Height;
                    Width = containerControl.RenderSize.Height / ratio - stripe;
                }
                else
                {//rx>ry
                    Width = containerControl.RenderSize.Width - stripe;
                    Height = containerControl.RenderSize.Width * ratio; 
                }
            }
            else
            {//image est plus petite
                Width = bmp.PixelWidth;
                Height = bmp.PixelHeight + stripe;
            }
            // The int cast truncates the offset, e.g. (800 - 765) / 2 becomes 17.
            Left = containerTopLeft.X + (int)(containerControl.RenderSize.Width - Width) / 2;
            Top = containerTopLeft.Y + (int)(containerControl.RenderSize.Height - Height) / 2;
        }
    }
}
