/*
 * Shows one Note on a page viewer's annotation canvas and lets the user drag, resize, minimize and
 * edit it. Screen placement lives in two TranslateTransforms, one for the whole control and one
 * for the resize grip. Each move or resize writes the matching document coordinates back into the
 * Note through the page viewer's conversion methods. Mouse-down handlers record a MouseActionType
 * and a pointer offset, mouse-move handlers use that offset, and mouse-up resets the action.
 * TheNote must be set before bMaximized, MyWidth or MyHeight are used, since those setters read
 * it.
 */
namespace ZensaVel
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for NoteControl.xaml
    /// </summary>
    public partial class NoteControl : UserControl
    {
        /// <summary>
        /// The gesture in progress, shared by the mouse-down, mouse-move and mouse-up handlers. The
        /// text box's move handler forwards events according to this value.
        /// </summary>
        public enum MouseActionType
        {
            None = 0,
            Dragging = 1,
            Resizing = 2,
        }

        #region Developer_Functions_And_Properties

        //Instance variables...
        private double clickX; 
        private double clickY;
        /// <summary>
        /// dx and dy hold the pointer offset captured at mouse-down. When dragging, it is the
        /// pointer minus the note's screen top-left; when resizing, it is the distance from the
        /// pointer to the note's right and bottom edges.
        /// </summary>
        private double dx;
        private double dy;
        private Point topLeftPt; 
        /// <summary>
        /// All pointer positions and topLeftPt are measured relative to this page image element.
        /// </summary>
        private UIElement parentPage;
        private Canvas containerCanvas; 
        private PageViewer_General thePageViewer; 
        private MouseActionType currentAction;
        private Note _theNote;

        /// <summary>
        /// Mirrors TheNote.bMaximized; the bMaximized setter keeps the two in step.
        /// </summary>
        private bool _bMaximized;

        /// <summary>
        /// Shifts the resize grip by how far the note has grown beyond its initial 100 by 100 size.
        /// For example, width 160 and height 120 move it by (60, 20).
        /// </summary>
        private TranslateTransform resizeNoteTranslateTransform;
        private TranslateTransform noteTranslateTransform;

        public double InitialNoteWidth
        {
            get { return 100; }     
        }
        public double InitialNoteHeight
        {
            get { return 100; }
        }


        /// <summary>
        /// Height left for the text below the move bar. For example, a move bar 20 high leaves 80.
        /// </summary>
        public double InitialTextAreaHeight
        {
            get  { return this.InitialNoteHeight - this.MoveBar.Height; }
        }

        public double MyWidth
        {
            set
            {
                // Width is applied to the control, image and text box. Both grip offsets are
                // recomputed, and the width is stored on the note in document units through
                // scrnScaleToDoc.
                this.Width = value;
                this.theImage.Width = value;
                this.theTextBox.Width = value; 
                this.resizeNoteTranslateTransform.X = value - this.InitialNoteWidth;
                this.resizeNoteTranslateTransform.Y = this.MyHeight - this.InitialNoteHeight;
                this.TheNote.W = thePageViewer.scrnScaleToDoc(value);
            }
            get
            {
                return this.Width; 
            }
        }

        public double MyHeight
        {
            set
            {
                this.Height = value;

                // Clamped at zero when the note is shorter than its move bar. For example, height
                // 50 with a move bar 20 high gives a text area 30 high.
                double boxHt = this.Height - this.MoveBar.Height > 0 ? this.Height - this.MoveBar.Height : 0;
                this.theImage.Height = boxHt;
                this.theTextBox.Height = boxHt; 
                this.resizeNoteTranslateTransform.X = this.MyWidth - this.InitialNoteWidth;
                this.resizeNoteTranslateTransform.Y = this.Height - this.InitialNoteHeight;
                this.TheNote.H = thePageViewer.scrnScaleToDoc(this.Height);

                
            }
            get
            {
                return this.Height;
            }
        }

        public Note TheNote
        {
            set{  
                // The field is assigned first because the bMaximized setter below reads TheNote.
                // The note's AnnotID becomes this element's Name, and its text, author and time
                // fill the controls.
                _theNote = value;
                //Enter the note text into TheNote multi-line text box
                this.Name = _theNote.AnnotID;
                this.theTextBox.Text = _theNote.TheText;
                this.Author.Content = _theNote.CreatorName;
                this.Time.Content = _theNote.CreationTime;

                // Runs the bMaximized setter so visibility and screen position match the saved
                // state.
                this.bMaximized = _theNote.bMaximized;

            }
            get
            {
                return _theNote;
            }
        }

        public bool bMaximized
        {
            // The flag is written back to the note only when it differs. Minimizing swaps the slip
            // for the icon without moving anything. Maximizing shows the slip and places the
            // control at the note's document X and Y converted to screen coordinates.
            set { //Ensure tht the maximize or minimize setting is stored in the 
                //note data structure so that it can be saved in Zenrinix file
                _bMaximized = value;

                //If the value stored in note structure doesn't concur, set it
                if (TheNote.bMaximized != value)
                {
                    TheNote.bMaximized = value; 
                }

                //Depeding on the value of bMaximized, turn the flag on or off
                if (_bMaximized == false )
                {
                    //Minimized
                    //Set up icon and turn off note dockpanel
                    this.noteSlip.Visibility = Visibility.Hidden;
                    this.noteIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    //Maximized   
                    //Show note panel and hide icon
                    this.noteSlip.Visibility = Visibility.Visible;
                    this.noteIcon.Visibility = Visibility.Hidden;

                    //Position the note at its document location
                    this.noteTranslateTransform.X = thePageViewer.docPosXToScrn(TheNote.X);
                    this.noteTranslateTransform.Y = thePageViewer.docPosYToScrn(TheNote.Y);
                }

            }
            get
            {
                return _bMaximized;
            }
        }

        public NoteControl.MouseActionType CurrentAction
        {
            set { currentAction = value; }
            get { return currentAction;  }
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Takes the page image and annotation canvas from the viewer. The transforms are created
        /// after InitializeComponent so that they can be attached to this control and the
        /// ResizeNote grip. The note icon and grip start hidden, and the grip appears when the
        /// mouse enters.
        /// </summary>
        public NoteControl(PageViewer_General pv)
        {
            this.InitializeComponent();
            this.DataContext = this;
            thePageViewer = pv;
            parentPage = pv.PageImage;
            containerCanvas = pv.AnnotationsCanvas;
            currentAction = MouseActionType.None;
            this.noteIcon.Visibility = Visibility.Hidden;

            //Initialize Translate instance variables....
            resizeNoteTranslateTransform = new TranslateTransform();
            noteTranslateTransform = new TranslateTransform();
            this.RenderTransform = this.noteTranslateTransform;
            this.ResizeNote.RenderTransform = this.resizeNoteTranslateTransform;

            //Hide the resize grip
            hideControls();
        }

        /// <summary>
        /// Break all internal connections with images, controls, pageviewers, etc. for Garbage collection
        /// </summary>
        public void cleanupObject()
        {
            // Detaches the transforms and drops references to the viewer, note and named children.
            // Handlers dereference thePageViewer and TheNote, so the control can't be used
            // afterwards.
            this.ResizeNote.RenderTransform = null;
            this.RenderTransform = null; 
            this.parentPage = null;
            this.containerCanvas = null; 
            this.thePageViewer = null; 
            this._theNote = null;
            this.noteIcon = null;
            this.MinimizeNote = null; 
            this.theImage = null;
            this.ResizeNote = null;
        }



        #endregion

        #region Helper_Functions

        private void hideControls()
        {
            this.ResizeNote.Visibility = Visibility.Hidden;
        }

        private void showControls()
        {
            this.ResizeNote.Visibility = Visibility.Visible;
        }

        #endregion

        #region EventHandlers

        //Event Handlers 
        private void ResizeNote_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stores the offset from the pointer to the bottom-right corner so the note doesn't
            // jump when resizing starts. For example, width 100, top-left x 200 and a click at 290
            // give dx = 10; moving to 350 then gives width 350 - 200 + 10 = 160.
            currentAction = MouseActionType.Resizing;
            clickX = e.GetPosition(this.parentPage).X;
            clickY = e.GetPosition(this.parentPage).Y;
            topLeftPt = this.TranslatePoint(new Point(0, 0), parentPage);
            dx = this.MyWidth - (clickX - topLeftPt.X);
            dy = this.MyHeight - (clickY - topLeftPt.Y);
            thePageViewer.CurrentNote = this;       
        }

        private void Note_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            //If double-click, this is intended to be a maximize or minimize gesture
            if (e.ClickCount == 2 )
            {
                // A double click toggles between minimized and maximized instead of starting a
                // drag.
                this.OnMinimizeNote(sender, e);
            }
            else
            {
                //Otherwise, move the note around....
                currentAction = MouseActionType.Dragging;
                clickX = e.GetPosition(this.parentPage).X;
                clickY = e.GetPosition(this.parentPage).Y;
                // The offset is measured from the note's document position converted to screen
                // coordinates. For example, note x 120 and a click at 150 give dx 30, so moving
                // the pointer to 200 places the note at 170.
                dx = clickX - this.thePageViewer.docPosXToScrn(this.TheNote.X);
                dy = clickY - this.thePageViewer.docPosYToScrn(this.TheNote.Y);
                thePageViewer.CurrentNote = this;
            }          
            
            
        }

        public void MoveNote_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.currentAction == MouseActionType.Dragging)
            {
                // The viewer is cast to PageViewer here, so this handler needs a PageViewer
                // instance. While its note polar menu is visible, the drag is suppressed.
                if (((PageViewer)this.thePageViewer).TheNotePolarMenu.Visibility == Visibility.Visible)
                {
                    //NotePolarMenu is visible - (i.e. it is yellow and npt touching)
                    //Do nothing here to allow NotePolorMenu_MouseDown to take control 
                }
                else
                {
                    //Standard drag note operation... No polar menu
                    double x;
                    double y;
                    x = e.GetPosition(this.parentPage).X;
                    y = e.GetPosition(this.parentPage).Y;
                    this.moveNote(x - dx, y - dy);
                }   
            }
        }

        /// <summary>
        /// Sets the screen translation and the note's document coordinates together, so the saved
        /// position follows what is drawn.
        /// </summary>
        public void moveNote(double x, double y)
        {
            this.noteTranslateTransform.X = x;
            this.noteTranslateTransform.Y = y;
            this.TheNote.X = thePageViewer.scrnPosXToDoc(x);
            this.TheNote.Y = thePageViewer.scrnPosYToDoc(y);
        }

        private void Note_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse-up ends the gesture. A right-button release keeps this as the viewer's
            // current note, while other buttons clear it.
            currentAction = MouseActionType.None;
            if (e.ChangedButton == MouseButton.Right)
            {
                return; 
            }
            thePageViewer.CurrentNote = null;
        }

        public void ResizeNote_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentAction == MouseActionType.Resizing)
            {
                double x;
                double y;
                double newMyWidth;
                double newMyHeight;

                x = e.GetPosition(this.parentPage).X;
                y = e.GetPosition(this.parentPage).Y;

                // The top-left point is recomputed on every move because it is read fresh from the
                // control's layout.
                this.topLeftPt = this.TranslatePoint(new Point(0, 0), this.parentPage);
                newMyWidth = x - this.topLeftPt.X + this.dx;
                newMyHeight = y - this.topLeftPt.Y + this.dy;


                // Enforces a minimum size of 60 wide and 50 tall. For example, a computed width of
                // 40 becomes 60.
                if (newMyWidth > 60)
                {
                    this.MyWidth = newMyWidth;
                }
                else
                {
                    this.MyWidth = 60;
                }

                if (newMyHeight > 50)
                {
                    this.MyHeight = newMyHeight;
                }
                else
                {
                    this.MyHeight = 50;
                }
            }
        }

        private void ResizeNote_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            currentAction = MouseActionType.None;
            thePageViewer.CurrentNote = null;
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            showControls();
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The grip stays visible while a drag or resize is still running, even if the pointer
            // has left the control.
            if (this.currentAction == MouseActionType.None)
            {
                hideControls();
            }
        }

        //Minimize- Maximize Note
        private void OnMinimizeNote(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Acts only for the MinimizeNote button or a double click and toggles based on the
            // slip's current visibility. The event is marked handled and the viewer's current note
            // is cleared.
            if (sender == this.MinimizeNote || e.ClickCount == 2)
            {
                if (this.noteSlip.Visibility == Visibility.Visible)
                {
                    this.bMaximized = false;
                    
                }
                else
                {
                    this.bMaximized = true;
                }
                //Remain in Nonaction state and all click event to be handled by last handler 
                this.currentAction = MouseActionType.None;
                e.Handled = true;
                thePageViewer.CurrentNote = null; 
            }

        }

        private void OnMouseEnterNoteIcon(Object sender, MouseEventArgs e)
        {
            //Ignore while the note is being moved or resized
            if ((this.CurrentAction != MouseActionType.None))
                     
            {
                return; 
            }
            StringBuilder sb = new StringBuilder( this.Author.Content.ToString());
            sb.Append("\r\n");
            sb.Append(this.Time.Content);
            sb.Append("\r\n");
            if (this.theTextBox.Text.Length > 80)
            {
                sb.Append(this.theTextBox.Text.Substring(0, 80));
                sb.Append("...");
            }
            else
            {
                sb.Append(this.theTextBox.Text);
            }
            this.noteIcon.ToolTip = sb.ToString();
            
        }

        
        private void theTextBox_PreviewMouseDown(Object sender, MouseEventArgs e)
        {
        }

        //Allow drag and resize from within the text box
        private void theTextBox_MouseMove(Object sender, System.Windows.Input.MouseEventArgs e) 
        {
            // Forwards moves over the text box to the drag or resize handler so the gesture
            // continues when the pointer crosses the text.
            if (this.currentAction != MouseActionType.None )
            {
                if (this.CurrentAction == MouseActionType.Dragging)
                {
                    this.MoveNote_MouseMove(sender, e);
                }
                else
                {
                    this.ResizeNote_MouseMove(sender, e);
                }
            }
        }

        private void theTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void theTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text is copied to the note only when focus leaves the box, so edits are not stored
            // while typing.
            if (this.TheNote != null)
            {
                this.TheNote.TheText = this.theTextBox.Text;
            }
            thePageViewer.CurrentNote = null;
        }

        private void theTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            thePageViewer.CurrentNote = this;
        }

        //Focus the text in the note upon opening
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the text box on load only when the viewer has already marked this control as
            // its current note.
            if (this.thePageViewer.CurrentNote == this)
            {
                this.theTextBox.Focus();
            }
        }


        #endregion
    }
}
