/*
 * Draws one Highlight on a canvas: a link icon in theImage, an optional area rectangle in
 * RectsContainer and word rectangles in LinesContainer. The owner assigns the highlight, then
 * calls addRect or updateHighlightedWords to build the shapes. setSelected and clearSelection swap
 * the shapes between two shared styles, and cleanupObject drops references. Every shape shows the
 * same tooltip with the creator, time, link and comment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using ZensaVel.Sources.Dialogs;
using ZensaVel;
using System.IO;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for HighlightControl.xaml
    /// </summary>
    public partial class HighlightControl : UserControl
    {
        private Highlight _highligh;
        System.Windows.Controls.Canvas ContainerCanvas = null;
        System.Windows.Shapes.Rectangle theRect;

        private void theRect_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tooltip is rebuilt on each mouse entry, so later edits to the link or comment
            // show without rebuilding the shapes.
            if (highlight != null)
            this.ToolTip = highlight.CreatorName + "\r\n" + highlight.CreationTime + "\r\n" + highlight.Link + "\r\n" + highlight.Comment;
        }

        public void setLinkImage()
        {            
            // Picks an icon by link type; page links and any type without its own icon share the
            // general icon. NONE clears the image and returns before the size and opacity are set.
            if (_highligh.LinkType == LinkTypes.NONE)
            {
                theImage.Source = null;
                return;
            }
            else if (_highligh.LinkType == LinkTypes.MOVIE)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/videoLink.png", UriKind.Relative));
            }
            else if (_highligh.LinkType == LinkTypes.AUDIO_FILE)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/audioLink.png", UriKind.Relative));
            }
            else if (_highligh.LinkType == LinkTypes.INTERNET)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/internetLink.png", UriKind.Relative));
            }
            else if (_highligh.LinkType == LinkTypes.PICTURE)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/imageLink.png", UriKind.Relative));
            }
            else if (_highligh.LinkType == LinkTypes.PAGENO)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/generalLink.png", UriKind.Relative));
            }
            else if (_highligh.LinkType == LinkTypes.BROKEN_LINK)
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/brokenLink.png", UriKind.Relative));
            }
            else
            {
                theImage.Source = new BitmapImage(new Uri(@"/Resources/generalLink.png", UriKind.Relative));
            }
            theImage.Width = 25;
            theImage.Height = 25;
            theImage.Opacity = 0.5;
        }

        public HighlightControl(System.Windows.Controls.Canvas can)
        {
            InitializeComponent();
            ContainerCanvas = can;
            theRect = null;
            RenderTransform = new TranslateTransform();
        }

        public Highlight highlight
        {
            get
            {
                return _highligh;
            }

            set
            {
                _highligh = value;
            }
        }

        /// <summary>
        /// Gives the screen position of the control's top-left corner; PointToScreen throws when
        /// the control is not shown in a window.
        /// </summary>
        public double leftToScreen
        {
            get
            {
                Point pnt = PointToScreen(new Point(0, 0));
                return pnt.X;
            }
        }

        public double topToScreen
        {
            get
            {
                Point pnt = PointToScreen(new Point(0, 0));
                return pnt.Y;
            }
        }

        public bool doesLinkFileExist()
        {
            // A missing file changes the Highlight's own LinkType to BROKEN_LINK, which save then
            // stores, and swaps in the broken-link icon.
            if (!System.IO.File.Exists(highlight.Link))
            {
                highlight.LinkType = LinkTypes.BROKEN_LINK;
                setLinkImage();
                return false;
            }

            return true;
        }

        public void addRect(Brush hlBrush)
        {
            // theRect holds the latest rectangle. Only that one is restyled by setSelected and
            // clearSelection and released by cleanupObject.
            theRect = new System.Windows.Shapes.Rectangle();
            theRect.Style = (Style)(App.Current.Resources["HighlightStyle"]);
            theRect.Fill = hlBrush;
            System.Windows.Controls.DockPanel.SetDock(theRect, Dock.Right);
            theRect.MouseEnter += new MouseEventHandler(theRect_MouseEnter);

            RectsContainer.Children.Add(theRect);
        }

        public void cleanupObject()
        {
            if (theRect != null)
            {
                theRect.Fill = null;
                // A new delegate for the same method and target compares equal, so this removes
                // the handler that addRect added.
                theRect.MouseEnter -= new MouseEventHandler(theRect_MouseEnter);
                theRect.Style = null;
            }
            theRect = null;
            _highligh = null;
            ContainerCanvas = null;
            RenderTransform = null;
        }
		
        public void clearSelection()
        {
            // Each child is cast to Rectangle, which holds because updateHighlightedWords adds
            // only rectangles here.
            for (int i=0; i < this.LinesContainer.Children.Count; i++)
            { 
                Rectangle wordRect = (Rectangle)LinesContainer.Children[i];
                wordRect.Style = (Style)(App.Current.Resources["HighlightStyle"]);
            }

            if (theRect != null)
                this.theRect.Style = (Style)(App.Current.Resources["HighlightStyle"]);
        }

        public void updateHighlightedWords(List<Rect> scaledwordRects, Brush brsh)
        {
            // Rebuilds the word rectangles from scratch, using the given rects with no scaling
            // here. Canvas.SetTop and SetLeft place them when LinesContainer is a Canvas.
            LinesContainer.Children.Clear();
            foreach (Rect rct in scaledwordRects)
            {
                Rectangle rctg = new Rectangle();
                rctg.Style = (Style)(App.Current.Resources["HighlightStyle"]);
                rctg.Fill = brsh;
                rctg.MouseEnter += new MouseEventHandler(theRect_MouseEnter);
                LinesContainer.Children.Add(rctg);

                Canvas.SetTop(rctg, rct.Top);
                Canvas.SetLeft(rctg, rct.Left);

                rctg.Width = rct.Width;
                rctg.Height = rct.Height;
            }
        }

        public void rct_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void setSelected()
        {
            for (int i = 0; i < this.LinesContainer.Children.Count; i++)
            {
                Rectangle wordRect = (Rectangle)LinesContainer.Children[i];
                // The selected style goes to every word rectangle and to theRect; clearSelection
                // reverts the same set to HighlightStyle.
                wordRect.Style = (Style)(App.Current.Resources["SelectedHighlightStyle"]);
            }

            if (theRect != null)
                this.theRect.Style = (Style)(App.Current.Resources["SelectedHighlightStyle"]);
        }
    }
}
