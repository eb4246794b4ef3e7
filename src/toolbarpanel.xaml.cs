/*
 * A toolbar control that passes its buttons through to the main window given by TheMainWindow:
 * page selection, minimize, a maximize toggle, close, and a second toolbar for more commands.
 * TheMainWindow must be set before any handler runs, because each handler dereferences it. Closing
 * is put off while a book-adding worker is busy: the user is asked, the worker is cancelled, and
 * the close runs again when the worker completes. setHorizontal and setVertical switch the layout
 * and pin the panel's length to the window or the screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ZensaVel.Sources.Dialogs;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for ToolbarPanel.xaml
    /// </summary>
    public partial class ToolbarPanel : UserControl
    {
        private MainWindow _theMainWindow;
        /// <summary>
        /// Stays null until the first More click creates it. After that it is reused and only shown
        /// or hidden.
        /// </summary>
        private MoreCommandsToolbar _moreCommandsToolbar;

        public ToolbarPanel()
        {
            InitializeComponent();
            _moreCommandsToolbar = null;
        }

        public MainWindow TheMainWindow
        {
            set { _theMainWindow = value; }
        }

        public MoreCommandsToolbar TheMoreCommandsToolbar
        { get { return _moreCommandsToolbar; } }

        #region event handlers
        private void PagesCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._theMainWindow.PagesCB_SelectionChanged(this.PagesCB);
        }

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            this._theMainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_theMainWindow.LibMan.CurrentLib.AddBooksThread != null && _theMainWindow.LibMan.CurrentLib.AddBooksThread.IsBusy)
            {
                const string msg = "AddBooksInProgress";
                ResourceDictionary dict = App.mainTextResourceDictionary;
                string addBooksInProgress = dict[msg] as string;
                // The prompt text comes from the app's text resources under the key held in msg.
                MessageDlgBox dlg = new MessageDlgBox(MessageDlgBox.DialogType.YesNoDlg, null, addBooksInProgress);
                dlg.ShowDialog();
                // "yes" goes on to cancel and close; "no", which a dismissed dialog also answers,
                // keeps the window open.
                if (dlg.result == "no")
                {
                    return;
                }
                else
                {
                    _theMainWindow.LibMan.CurrentLib.AddBooksThread.CancelAsync();
                    // The worker's end is reported on this thread, so this thread does not wait for
                    // it: the close is done again once the worker has ended, once however often
                    // Close was pressed meanwhile.
                    _theMainWindow.LibMan.CurrentLib.AddBooksThread.RunWorkerCompleted -= AddBooksThread_RunWorkerCompleted;
                    _theMainWindow.LibMan.CurrentLib.AddBooksThread.RunWorkerCompleted += AddBooksThread_RunWorkerCompleted;
                    return;
                }
            }

            // The window is hidden and then closed.
            this._theMainWindow.Visibility = System.Windows.Visibility.Collapsed;
            this._theMainWindow.Close();
        }

        /// <summary>
        /// Runs the close handler again with no event arguments, which it does not read. Once the
        /// worker no longer reports busy, the check is passed and the window closes.
        /// </summary>
        private void AddBooksThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            CloseBtn_Click(sender, null);
        }

        private void CollaborateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The menu is taken from this control's resources and opened anchored to the button.
            ContextMenu collabMenu = (ContextMenu)this.Resources["CollaborateContextMenu"];
            collabMenu.PlacementTarget = CollaborateBtn;
            collabMenu.IsOpen = true;
        }
        #endregion event handlers

        public void resetButtons()
        {
            ZoomBtn.IsChecked = false;
            // Sends false as the pen command's parameter, with PenBtn as the target.
            MainWindow.PenCommand.Execute(false, PenBtn);
        }

        /// <summary>
        /// Toggles between a normal bordered, resizable window and a borderless, non-resizable
        /// maximized one.
        /// </summary>
        private void HalfSizeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_theMainWindow.WindowState == WindowState.Maximized)
            {
                _theMainWindow.WindowState = WindowState.Normal;
                _theMainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                _theMainWindow.ResizeMode = ResizeMode.CanResize;
            }
            else
            {
                _theMainWindow.WindowStyle = WindowStyle.None;
                _theMainWindow.ResizeMode = ResizeMode.NoResize;
                _theMainWindow.WindowState = WindowState.Maximized;
            }
        }

        public void setHorizontal()
        {
            ToolsPanel.Orientation = Orientation.Horizontal;
            ControlButtonsPanel.Orientation = Orientation.Vertical;
            ControlButtonsPanel.SetValue(DockPanel.DockProperty, Dock.Left);
            ToolsPanelBackgroundImage.Source = new BitmapImage(new Uri("/Resources/toolbar bkgH.png", UriKind.Relative));
            ToolsPanelGrid.SetValue(DockPanel.DockProperty, Dock.Right);
            if (_theMainWindow.WindowState == WindowState.Maximized)
            {
                // Width, MinWidth and MaxWidth are set equal, which pins the width: the screen
                // width when maximized, otherwise the window's rendered width minus 4.
                this.Width = this.MinWidth = this.MaxWidth = SystemParameters.PrimaryScreenWidth;
            }
            else
            {
                this.Width = this.MinWidth = this.MaxWidth = _theMainWindow.RenderSize.Width - 4;
            }
            this.MinHeight = 30;
            this.MaxHeight = 60;

            TheDocPanel.Margin = new Thickness(5, 0, 5, 0);
        }
        public void setVertical()
        {
            ToolsPanel.Orientation = Orientation.Vertical;
            ControlButtonsPanel.Orientation = Orientation.Horizontal;
            ControlButtonsPanel.SetValue(DockPanel.DockProperty, Dock.Top);

            ToolsPanelBackgroundImage.Source = new BitmapImage(new Uri("/Resources/toolbar bkg.png", UriKind.Relative));
            ToolsPanelGrid.SetValue(DockPanel.DockProperty, Dock.Bottom);
            if (_theMainWindow.WindowState == WindowState.Maximized)
            {
                this.Height = this.MaxHeight = this.MinHeight = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                // The guard keeps the height positive. A window 25 tall would give -5, and in that
                // case the height is left as it was.
                if (_theMainWindow.RenderSize.Height > 30)
                {
                    this.Height = this.MaxHeight = this.MinHeight = _theMainWindow.RenderSize.Height - 30;
                }
            }
            this.MinWidth = 30;
            this.MaxWidth = 80;

            TheDocPanel.Margin = new Thickness(0, 5, 0, 5);
        }

        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {
            // Placement uses the application's main window, not the window set through
            // TheMainWindow.
            MainWindow theTopMainWindow = (MainWindow)Application.Current.MainWindow;

            if (_moreCommandsToolbar == null)
            {
                _moreCommandsToolbar = new MoreCommandsToolbar();
                _moreCommandsToolbar.Owner = theTopMainWindow;
                theTopMainWindow.ChildToolbars.Add(_moreCommandsToolbar);
            }
            else  // mode info toolbar is already open
            {
                // A second click while the toolbar is showing hides every child toolbar instead. A
                // hidden one is placed again and shown.
                if (_moreCommandsToolbar.IsVisible == true)
                {
                    theTopMainWindow.HideChildToolbars();
                    return;
                }
            }

            // align mode info toolbar analogous to the align the main toolbar
            Point scrnPnt = MoreBtn.TranslatePoint(new Point(0, 0), null);

            // Window wider than tall. The toolbar's top lines up with the button if it fits within
            // the window height, otherwise its bottom meets the window's bottom. For example, with
            // the button at 500, a toolbar 200 tall and a window 600 tall, 700 > 600, so Top is
            // window.Top + 400. The toolbar's right edge sits at the button's left.
            if (theTopMainWindow.RenderSize.Width >= theTopMainWindow.RenderSize.Height)
            {
                if (scrnPnt.Y + _moreCommandsToolbar.Height <= theTopMainWindow.Height)
                {
                    _moreCommandsToolbar.Top = scrnPnt.Y + theTopMainWindow.Top - 2;
                }
                else
                {
                    _moreCommandsToolbar.Top = theTopMainWindow.Top + theTopMainWindow.Height - _moreCommandsToolbar.Height;
                }

                _moreCommandsToolbar.Left = scrnPnt.X - _moreCommandsToolbar.Width + theTopMainWindow.Left;
            }
            else
            {
                // Window taller than wide. The toolbar's bottom sits just above the main toolbar's
                // rendered height. Its left lines up with the button when it fits within
                // ActualWidth, otherwise it is right-aligned with the window.
                _moreCommandsToolbar.Top = theTopMainWindow.RenderSize.Height - _moreCommandsToolbar.Height - theTopMainWindow.TheToolbar.RenderSize.Height + theTopMainWindow.Top;

                if (scrnPnt.X + _moreCommandsToolbar.Width <= theTopMainWindow.ActualWidth)
                {
                    _moreCommandsToolbar.Left = scrnPnt.X + theTopMainWindow.Left;
                }
                else
                {
                    _moreCommandsToolbar.Left = theTopMainWindow.ActualWidth - _moreCommandsToolbar.Width + theTopMainWindow.Left;
                }
            }
            _moreCommandsToolbar.Show();
        }

    }
}
