using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Threading;

namespace ZensaVel
{
    /// <summary>
    /// Holding the button for Delay milliseconds opens the options window named by
    /// OptionsWindowClassName beside the main window.
    /// </summary>
    public class My3ImagesButtonWithOptions : My3ImagesButton
    {
        private SynchronizationContext _context;
        private Window optionsWindow;
        private string _optionsWindowClassName;
        private int _delay;
        private Timer buttonMouseDownTimer;

        public My3ImagesButtonWithOptions()
        {
            buttonMouseDownTimer = null;
            optionsWindow = null;
            // Captured at construction so the timer callback, which runs on a pool thread, can
            // post back to the UI thread.
            _context = SynchronizationContext.Current;
        }

        public string OptionsWindowClassName
        {
            get { return _optionsWindowClassName; }
            set {
                _optionsWindowClassName = value;
            }
        }

        public int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// Each press restarts a one-shot timer (period Infinite), so only the latest press can
        /// open the options window.
        /// </summary>
        protected override sealed void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _theImage.Source = _imageD;
            // The field is taken in one step, as the tick on a pool thread may clear it meanwhile.
            Timer oldTimer = Interlocked.Exchange(ref buttonMouseDownTimer, null);
            if (oldTimer != null)
            {
                oldTimer.Dispose();
            }
            // The timer is its own state, so its tick can tell whether it is still the current one.
            buttonMouseDownTimer = new Timer(MouseDownTimer);
            buttonMouseDownTimer.Change(Delay, Timeout.Infinite);
        }

        /// <summary>
        /// Releasing before Delay runs out cancels the timer, so a short press is a plain click.
        /// </summary>
        protected override sealed void OnMouseUp(MouseButtonEventArgs e)
        {
            Timer oldTimer = Interlocked.Exchange(ref buttonMouseDownTimer, null);
            if (oldTimer != null)
            {
                oldTimer.Dispose();
            }
        }

        /// <summary>
        /// Runs on a pool thread with obj the timer that ticked; a timer already cancelled by
        /// mouse-up or replaced by a new press is no longer in the field and does nothing, and the
        /// UI work is posted to the captured context.
        /// </summary>
        public void MouseDownTimer(Object obj)
        {
            if (Interlocked.CompareExchange(ref buttonMouseDownTimer, null, (Timer)obj) == obj) {
                ((Timer)obj).Dispose();
                _context.Post(MouseDownFromTimer, obj);
            }
        }

        /// <summary>
        /// Runs on the UI thread; the options window is created once by class name in namespace
        /// ZensaVel and reused.
        /// </summary>
        public void MouseDownFromTimer(Object obj)
        {
            MainWindow ownerWindow = (MainWindow)Application.Current.MainWindow;
            if (optionsWindow == null)
            {
                Type classType = Type.GetType("ZensaVel." + OptionsWindowClassName);
                optionsWindow = (Window)Activator.CreateInstance(classType);
                optionsWindow.Owner = ownerWindow;
                ownerWindow.ChildToolbars.Add(optionsWindow);
            }

            Point myPoint = this.TranslatePoint(new Point(0, 0), null);
            Size size = ownerWindow.RenderSize;

            // A window at least as wide as tall shows the options to the left of the button, else
            // above the toolbar.
            if (size.Width >= ownerWindow.RenderSize.Height) // ==> panel is on the bottom ==> vertical windowto be  Displayed
            {
                if (myPoint.Y + optionsWindow.Height <= ownerWindow.Height) // space below enough for the window
                {
                    optionsWindow.Top = myPoint.Y + ownerWindow.Top - 2;
                } else // put it just above the toolbar
                {
                    optionsWindow.Top = ownerWindow.Top + ownerWindow.Height - optionsWindow.Height;
                }
                optionsWindow.Left = myPoint.X - optionsWindow.Width + ownerWindow.Left;
            }
            else  // ==> panel is in the right ==>  horizontal child toolbar to be Displayed
            {
                optionsWindow.Top = ownerWindow.RenderSize.Height - optionsWindow.Height - ownerWindow.TheToolbar.RenderSize.Height + ownerWindow.Top;
                if (myPoint.X + optionsWindow.Width <= ownerWindow.ActualWidth) // space to the right is enough for the window
                {
                    optionsWindow.Left = myPoint.X + ownerWindow.Left;
                } else // not enough space to the right, align with the right edge
                {
                    optionsWindow.Left = ownerWindow.ActualWidth - optionsWindow.Width + ownerWindow.Left;
                }
            }
            optionsWindow.Show();
        }
    }
}
