/*
 * A button whose content is a single Image that swaps among three bitmaps: the u image at rest, f
 * while the pointer is over it, d on mouse down, and u again after a click. The bitmaps are loaded
 * only when TheImage is set, so until then every handler sets a null source.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZensaVel
{
    public class My3ImagesButton : Button
    {
        protected BitmapImage _imageU;
        protected BitmapImage _imageD;
        protected BitmapImage _imageF;
        protected Image _theImage;
        protected string _imageName;

        public My3ImagesButton()
        {
            _theImage = new System.Windows.Controls.Image();
            this.Content = _theImage;

            this.MouseEnter += new MouseEventHandler(OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(OnMouseLeave);
            // Mouse down is taken from the inner image rather than from the button, and its
            // handler is virtual so a subclass can replace it.
            _theImage.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            this.Click += new RoutedEventHandler(OnClick);
        }

        public string TheImage
        {
            get { return _imageName; }
            set
            {
                _imageName = value;
                // The value is a relative base name; for example icons/hl loads icons/hlu.png,
                // icons/hld.png and icons/hlf.png.
                _imageU = new BitmapImage(new Uri(value + "u.png", UriKind.Relative));
                _imageD = new BitmapImage(new Uri(value + "d.png", UriKind.Relative));
                _imageF = new BitmapImage(new Uri(value + "f.png", UriKind.Relative));
                _theImage.Source = _imageU;
            }
        }


        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            _theImage.Source = _imageF;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _theImage.Source = _imageU;
        }

        protected virtual void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _theImage.Source = _imageD;
        }

        protected void OnClick(object sender, RoutedEventArgs e)
        {
            _theImage.Source = _imageU;
            e.Handled = false;
        }

    }
}
