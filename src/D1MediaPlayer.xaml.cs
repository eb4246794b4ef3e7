/*
 * Shows a media player window with its own control bar, which setSource hands this window, the
 * player element and the file to load. The constructor sizes the window around the control bar,
 * and for audio shrinks it to a fixed-height, non-resizable tool window.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for D1MediaPlayer.xaml
    /// </summary>
    public partial class D1MediaPlayer : Window
    {
        public void setSource(String fileName)
        {
            theControlBar.init(this, theMediaPlayer, fileName);
        }

        public D1MediaPlayer(Window ownerWindow, ContentControl containerControl, bool isVideo)
        {            
            InitializeComponent();            
            this.Owner = ownerWindow;
            // This reads the control bar's size, so it must come after InitializeComponent, which
            // creates theControlBar.
            this.MinWidth = theControlBar.Width + 30;
            if (isVideo)
            {
                this.MinHeight = theControlBar.Height + 50;
            }
            else
            {
                this.MinHeight = 70;
                this.Height = 70;
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
            }
        }
    }
}
