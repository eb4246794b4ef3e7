/*
 * Shows a toggle button whose whole content is an image that changes with its checked state.
 * Setting TheImage loads three bitmaps from relative paths built on one prefix, and the checked
 * and unchecked handlers switch the displayed source between the "d" and "u" images.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZensaVel
{
    internal class My3ImageToggleButton : System.Windows.Controls.Primitives.ToggleButton                                   
    {
        private BitmapImage _imageU;
        private BitmapImage _imageD;
        private BitmapImage _imageF;
        /// <summary>
        /// The single Image element used as the button's content; after construction only its
        /// Source changes.
        /// </summary>
        private Image _theImage;
        private string _imageName;

        public My3ImageToggleButton()
        {
            this._theImage = new Image();
            this.Content = this._theImage;
        }

        public string TheImage
        {
            get
            {
                return this._imageName;
            }
            set
            {
                this._imageName = value;
                // For a prefix "icons/save" the files are "icons/saveu.png", "icons/saved.png" and
                // "icons/savef.png", each resolved relative to the application.
                this._imageU = new BitmapImage(new Uri(value + "u.png", UriKind.Relative));
                this._imageD = new BitmapImage(new Uri(value + "d.png", UriKind.Relative));
                this._imageF = new BitmapImage(new Uri(value + "f.png", UriKind.Relative));
                // Shows the image of the current state, which may have been set first.
                this._theImage.Source = this.IsChecked == true ? this._imageD : this._imageU;
            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Sealed, so no subclass can override it further; the base call runs first so Checked
        /// handlers still fire before the image swaps.
        /// </summary>
        protected sealed override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            this._theImage.Source = this._imageD;
        }

        protected sealed override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            this._theImage.Source = this._imageU;
        }
    }
}
