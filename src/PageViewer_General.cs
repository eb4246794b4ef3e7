/*
 * Shows one page of a document as a WPF Grid that stacks three layers: the page bitmap, an ink
 * canvas inside a Viewbox for pen strokes, and a transparent canvas of highlight and note
 * controls. setZenrinixDoc and gotoPageNumber both lead to documentPageChanged, which updates the
 * document, rebuilds the annotation controls and then renders and rescales the page. Annotation
 * geometry is kept in document units and turned into screen pixels by docScaleToScrn, using the
 * image width, the native page width and the document DPI. Pen strokes live on a canvas of fixed
 * normalized width that the Viewbox stretches over the page.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace ZensaVel {
  /// <summary>
  /// Members marked virtual (document access, paging, rendering, closing and the parameterless
  /// factories) let subclasses change how pages and controls are produced.
  /// </summary>
  public class PageViewer_General : IPageViewer, IDisposable {
    protected bool m_disposed;
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    ~PageViewer_General() {
      Dispose(false);
    }
    protected void Dispose(bool calledByUser) {
      // The flag makes closeDoc run at most once. closeDoc works on the page's WPF controls,
      // which only their own thread may touch, so the finalizer (calledByUser false) leaves it;
      // the document has a finalizer of its own.
      if(!m_disposed && calledByUser) {
        closeDoc();
        m_disposed = true;
      }
    }

    public PageViewer_General(string nm) {
      PageImage = new System.Windows.Controls.Image();
      PageImage.Stretch = Stretch.None;
      PageImage.VerticalAlignment = VerticalAlignment.Top;
      PageImage.HorizontalAlignment = HorizontalAlignment.Left;
      TheInkCanvas = new InkCanvas();
      TheInkCanvas.VerticalAlignment = VerticalAlignment.Top;
      TheInkCanvas.HorizontalAlignment = HorizontalAlignment.Left;
      TheInkCanvas.Background = System.Windows.Media.Brushes.Transparent;
      inkCanvasViewBox = new Viewbox();
      inkCanvasViewBox.Child = TheInkCanvas;
      inkCanvasViewBox.VerticalAlignment = VerticalAlignment.Top;
      inkCanvasViewBox.HorizontalAlignment = HorizontalAlignment.Left;
      // The ink canvas has a fixed size, and scaleAnnotsForPage sizes this Viewbox, so
      // UniformToFill scales the strokes onto the page; if the two aspect ratios differ, the
      // excess is cropped rather than letterboxed.
      inkCanvasViewBox.Stretch = Stretch.UniformToFill;
      TheInkCanvas.EditingMode = InkCanvasEditingMode.None;
      _annotationsCanvas = new Canvas();
      AnnotationsCanvas.VerticalAlignment = VerticalAlignment.Top;
      AnnotationsCanvas.HorizontalAlignment = HorizontalAlignment.Left;
      AnnotationsCanvas.Background = System.Windows.Media.Brushes.Transparent;
      AnnotationsCanvas.Opacity = 1.0;

      _mainContainer = new Grid();      
      RenderOptions.SetBitmapScalingMode(PageImage, BitmapScalingMode.LowQuality);
      _mainContainer.Children.Add(PageImage);
      _mainContainer.Children.Add(inkCanvasViewBox);
      _mainContainer.Children.Add(AnnotationsCanvas);
      // Annotations (3) sit above ink (2), which sits above the bitmap (1), so controls stay
      // clickable over strokes until BringInkCanvasToTop raises the ink layer.
      Panel.SetZIndex(AnnotationsCanvas, 3);
      Panel.SetZIndex(inkCanvasViewBox, 2);
      Panel.SetZIndex(PageImage, 1);
      name = nm;
    }
    protected Grid _mainContainer;
    protected Canvas _annotationsCanvas;
    protected InkCanvas _inkCanvas;
    protected Viewbox inkCanvasViewBox;
    protected System.Windows.Controls.Image _pageImage;
    protected BitmapSource pageBmpSource;

    protected ZenrinixDoc _zenrinixDoc;
    public virtual ZenrinixDoc zenrinixDoc { get { return _zenrinixDoc; } }

    /// <summary>
    /// Holds the same controls as AnnotationsCanvas.Children for the current page, link highlights
    /// included; it is null after clearAnnotationsCanvas until the next page change rebuilds it.
    /// </summary>
    protected List<UserControl> currentPageAnnots;

    /// <summary>
    /// Controls are cleaned up before the document is disposed. The ink canvas gets a fresh empty
    /// collection so it drops the document's stroke collection, and -1 marks that no page is shown.
    /// </summary>
    public virtual void closeDoc() {
      CleanUpStuff();
      if(zenrinixDoc!=null) {
        zenrinixDoc.Dispose();
        _zenrinixDoc = null;
      }
      _pageImage.Source = null;
      TheInkCanvas.Strokes = new System.Windows.Ink.StrokeCollection();
      _currentNote = null;
      currentRect = null;      
      _currentPageB1 = -1;
    }
    /// <summary>
    /// Any previous document is disposed and the view starts on page 1; value must not be null,
    /// because documentPageChanged calls into it at once.
    /// </summary>
    public virtual void setZenrinixDoc(ZenrinixDoc value) {    
      if(_zenrinixDoc != null)
        _zenrinixDoc.Dispose();
      _zenrinixDoc = value;
      _currentPageB1 = 1;
      documentPageChanged();
    }
        
    public Grid MainContainer { get { return _mainContainer; } }

    protected int _currentPageB1;
    public virtual int CurrentPageB1 { get { return _currentPageB1; } }
    public virtual void gotoPageNumber(int value, bool addToNavHistory) {
      // Out-of-range numbers and the page already shown are ignored. zenrinixDoc must not be null
      // here.
      if(value <= zenrinixDoc.NPages && value > 0 && _currentPageB1 != value) {
        // Before leaving a page, the canvas's strokes are stored as that page's pen annotation;
        // the flag keeps this from running before any page's strokes have been loaded.
        if(_bAnnotationsUpdatedOnPage)
          zenrinixDoc.AnnotMan.getPenAnnotForPage(_currentPageB1).TheStrokes = TheInkCanvas.Strokes;
        _currentPageB1 = value;
        zenrinixDoc.LastViewedPageNoB1 = _currentPageB1;
        documentPageChanged();
      }      
    }

    /// <summary>
    /// Width divided by height; the default of 1 keeps the pixel-size setters from dividing by zero
    /// before a real ratio is set.
    /// </summary>
    protected double _widthToHeightRatio = 1;
    /// <summary>
    /// Ink strokes are stored in this coordinate space, so the value must be the same when strokes
    /// are saved and when they are shown; it also fixes the pen size at 1200/400 = 3 units.
    /// </summary>
    public static double NORMALIZED_INK_CANVAS_WIDTH = 1200;  
    protected int _widthInPix;
    public int WidthInPix { 
      get {return _widthInPix; } 
      // Height is derived and truncated, e.g. width 1000 with ratio 0.75 gives height 1333, and
      // the page is then rendered again; setting both sizes renders twice, and the second setter
      // decides the final pair.
      set { 
        _widthInPix = value;
        _heightInPix = (int) (_widthInPix / WidthToHeightRatio);
        PageImage.Width = _widthInPix;
        PageImage.Height = _heightInPix;
        updateCurrentPage();
      }
    }
    protected int _heightInPix;
    public int HeightInPix { 
      get {return _heightInPix; }
      // Width is derived from height, e.g. height 1000 with ratio 0.75 gives width 750, and the
      // page is rendered again.
      set { 
        _heightInPix = value;
        _widthInPix = (int) (_heightInPix * WidthToHeightRatio);
        PageImage.Width = _widthInPix;
        PageImage.Height = _heightInPix;
        updateCurrentPage();
      }
    }

    public virtual void updateCurrentPage() {
      // Skips rendering until both pixel sizes are set, since a zero size gives nothing to draw,
      // and while no document is set, as either size setter comes here before one is.
      if(WidthInPix == 0 || HeightInPix == 0 || zenrinixDoc == null)
        return;
      
      // The bitmap is requested at exactly the image's pixel size, which is why the Image uses
      // Stretch.None.
      pageBmpSource  = zenrinixDoc.getPageImage(CurrentPageB1, WidthInPix, HeightInPix, false);      
      PageImage.Source = pageBmpSource;
      // Moves the current controls to the new scale, which depends on PageImage.Width as set by
      // the size setters.
      scaleAnnotsForPage(currentPageAnnots, CurrentPageB1);
    }

    public void CleanUpStuff() {
      clearHighlightedRects();
      clearAnnotationsCanvas();
    }

    /// <summary>
    /// Annotations are rebuilt before rendering so that updateCurrentPage can scale the new
    /// controls; if a pixel size is still zero, they stay unscaled until a size setter runs.
    /// </summary>
    public void documentPageChanged() {
      zenrinixDoc.updatePage(this);
      updateAnnotationsUponPageChange();
      updateCurrentPage();
    }
    public void updateAnnotationsUponPageChange() {
      CleanUpStuff();
      // The canvas is given the page's own stroke collection, so strokes drawn on it go straight
      // into the annotation manager's collection.
      TheInkCanvas.Strokes = zenrinixDoc.AnnotMan.getPenAnnotForPage(CurrentPageB1).TheStrokes;
      TheInkCanvas.Children.Clear();

      currentPageAnnots = getAnnotsForPage(CurrentPageB1);
      foreach(UserControl annot in currentPageAnnots)
        AnnotationsCanvas.Children.Add(annot);

      _bAnnotationsUpdatedOnPage = true;

      // Link highlights are appended to currentPageAnnots, so they are scaled and cleaned up
      // together with the page's stored annotations; currentPageAnnots must already be built at
      // this point.
      addInternalLinksToDoc();

      TheInkCanvas.Width = NORMALIZED_INK_CANVAS_WIDTH;
      // The height keeps the native aspect ratio, e.g. a 612 by 792 page gives 1200 by about
      // 1552.9; the Min and Max values pin this size so layout inside the Viewbox can't change it.
      TheInkCanvas.Height = NORMALIZED_INK_CANVAS_WIDTH * HeightInNativeUnits / WidthInNativeUnits;
      TheInkCanvas.MinWidth = TheInkCanvas.Width;
      TheInkCanvas.MinHeight = TheInkCanvas.Height;
      TheInkCanvas.MaxWidth = TheInkCanvas.Width;
      TheInkCanvas.MaxHeight = TheInkCanvas.Height;

      TheInkCanvas.DefaultDrawingAttributes.Width = (NORMALIZED_INK_CANVAS_WIDTH / 400d);
      TheInkCanvas.DefaultDrawingAttributes.Height = (NORMALIZED_INK_CANVAS_WIDTH / 400d);
    }

    /// <summary>
    /// checkLinks fills three parallel lists, and entry i of each describes one link, so link and
    /// types must be at least as long as the list of rectangles.
    /// </summary>
    protected void addInternalLinksToDoc() {
      List<Rect> internalLinkRect = new List<Rect>();
      List<string> link = new List<string>();
      List<LinkTypes> types = new List<LinkTypes>();
      zenrinixDoc.checkLinks(CurrentPageB1, internalLinkRect, link, types);
      for(int i = 0; i < internalLinkRect.Count; ++i) {
        Rect r = internalLinkRect[i];
        Highlight hl = new Highlight(zenrinixDoc, CurrentPageB1, "PDFLink", r.X, r.Y, r.Width, r.Height, Colors.LightBlue);
        // The Link setter guesses a type from the text, so the type checkLinks reported is set
        // after it.
        hl.Link = link[i];
        hl.LinkType = types[i];
        HighlightControl rectControl = RectangleFactory(hl, true);
        currentPageAnnots.Add(rectControl);
        AnnotationsCanvas.Children.Add(rectControl);
      }
    }

    protected double _widthInNativeUnits;
    protected double _heightInNativeUnits;
    public double WidthInNativeUnits {
      get { return _widthInNativeUnits; }
      set { _widthInNativeUnits = value; }
    }
    public double HeightInNativeUnits {
      get { return _heightInNativeUnits; }
      set { _heightInNativeUnits = value; }
    }
    public double WidthToHeightRatio {
      get { return _widthToHeightRatio; }
      set { _widthToHeightRatio = value; }
    }
    public bool CanNextPage {
      get{
        if (zenrinixDoc == null)
          return false;
        if(_currentPageB1 < zenrinixDoc.NPages)
          return true;
        return false;
      }
    }
    public bool CanPrevPage {
      get{
        if (zenrinixDoc == null)
          return false;
        if(_currentPageB1 > 1)
          return true;
        return false;
      }
    }
    public Canvas AnnotationsCanvas { get { return _annotationsCanvas; } }
    public InkCanvas TheInkCanvas { get { return _inkCanvas; } set { _inkCanvas = value; } }
    public System.Windows.Controls.Image PageImage { get { return _pageImage; } set { _pageImage = value; } }

    public void clearHighlightedRects() {
      TheInkCanvas.Children.Clear();
    }
    public void clearAnnotationsCanvas() {
      // Types are compared exactly, so only controls whose type is exactly HighlightControl or
      // NoteControl get cleanupObject before all children are removed.
      for(int i=0; i < AnnotationsCanvas.Children.Count; ++i) {
        if(AnnotationsCanvas.Children[i].GetType().Equals(typeof(HighlightControl)))
          ((HighlightControl) AnnotationsCanvas.Children[i]).cleanupObject();
        else if(AnnotationsCanvas.Children[i].GetType().Equals(typeof(NoteControl)))
          ((NoteControl) AnnotationsCanvas.Children[i]).cleanupObject();
      }
      AnnotationsCanvas.Children.Clear();
      if(currentPageAnnots!=null)
        currentPageAnnots.Clear();
      currentPageAnnots=null;
    }
    /// <summary>
    /// Scale factor is imageWidth / nativeWidth * 96 / DPI, truncated toward zero, e.g. image 1224,
    /// native 612 and DPI 96 turn 100 into 200. Only the horizontal ratio is used, so the image is
    /// assumed to keep the native aspect ratio.
    /// </summary>
    public int docScaleToScrn(double docV) {
      double imgX = PageImage.Width;
      double imgXToNativeX = imgX / WidthInNativeUnits;
      return (int)(docV * imgXToNativeX * 96d / zenrinixDoc.DPI);
    }
    /// <summary>
    /// Positions use the same factor as sizes with no offset, because every layer starts at the
    /// grid's top-left corner.
    /// </summary>
    public int docPosXToScrn(double docV) {
      return docScaleToScrn(docV);
    }
    public int docPosYToScrn(double docV) {
      return docScaleToScrn(docV);
    }
    /// <summary>
    /// Inverse of docScaleToScrn without truncation, e.g. 200 becomes 100 with the numbers above; a
    /// round trip loses the fraction that docScaleToScrn cut off.
    /// </summary>
    public double scrnScaleToDoc(double scrnV) {
      double imgX = PageImage.Width;
      double imgXToNativeX = imgX / WidthInNativeUnits;
      return scrnV / imgXToNativeX * zenrinixDoc.DPI/96d;
    }
    public double scrnPosXToDoc(double scrnV) {
      return scrnScaleToDoc(scrnV);
    }
    public double scrnPosYToDoc(double scrnV) {
      return scrnScaleToDoc(scrnV);
    }
    /// <summary>
    /// Highlights are listed before notes, so notes are added to the canvas later and draw above
    /// highlights. Text highlights get per-line rectangles instead of one marked rectangle.
    /// </summary>
    public List<UserControl> getAnnotsForPage(int pageIndexB1) {
      List<Highlight> wordRects = zenrinixDoc.AnnotMan.getHighlightsForPage(pageIndexB1);
      List<Note> notes = zenrinixDoc.AnnotMan.getNotesForPage(pageIndexB1);
      List<UserControl> rects = new List<UserControl>();
      if(wordRects.Count != 0)
        foreach(Highlight q in wordRects)
          rects.Add(RectangleFactory(q, !q.IsTextHighlight));
      if(notes.Count != 0)
        foreach(Note q in notes) {
          rects.Add(NoteFactory(q));
        }
      return rects;
    }

    public List<Rect> scaleHighlightedLines(List<Rect> wordRects) {
      List<Rect> scaledRects = new List<Rect>();
      // A null list yields an empty list.
      for(int i = 0; wordRects != null && i < wordRects.Count; ++i) {
        Rect newRect = new Rect();
        Rect q = wordRects[i];
        newRect.X = docPosXToScrn(q.X);
        newRect.Y = docPosYToScrn(q.Y);
        newRect.Width = docScaleToScrn(q.Width);
        newRect.Height = docScaleToScrn(q.Height);
        scaledRects.Add(newRect);
      }
      return scaledRects;
    }
    public void scaleAnnotsForPage(List<UserControl> annots, int pageIndexB1) {
      double scrX, scrY;
      if(zenrinixDoc != null) {
        // The layers are sized to the image size times 96/DPI, e.g. 1224 by 1584 at DPI 72 gives
        // 1632 by 2112; without a document, the image size is used unchanged.
        scrX = PageImage.Width * 96d / zenrinixDoc.DPI;
        scrY = PageImage.Height * 96d / zenrinixDoc.DPI;
      } else {
        scrX = PageImage.Width;
        scrY = PageImage.Height;
      }
      inkCanvasViewBox.Width = scrX;
      inkCanvasViewBox.Height = scrY;
      inkCanvasViewBox.MinWidth = scrX;
      inkCanvasViewBox.MinHeight = scrY;
      inkCanvasViewBox.MaxWidth = scrX;
      inkCanvasViewBox.MaxHeight = scrY;

      AnnotationsCanvas.Width = scrX;
      AnnotationsCanvas.Height = scrY;
      AnnotationsCanvas.MinWidth = scrX;
      AnnotationsCanvas.MinHeight = scrY;
      AnnotationsCanvas.MaxWidth = scrX;
      AnnotationsCanvas.MaxHeight = scrY;

      // The layer sizes are updated even when there are no controls to move.
      if(annots == null)
        return;

      Highlight hl;
      Note nt;
      foreach(UserControl annot in annots) {
        if(annot.GetType() == typeof(HighlightControl)) {
          HighlightControl rcntrl = (HighlightControl) annot;
          hl = rcntrl.highlight;
          if(hl == null)
            throw new Exception("rectnagle named " + annot.Name + " cannot be found");
          // An existing render transform is expected to be a TranslateTransform and is moved in
          // place; when there is none, a new one is created.
          if(annot.RenderTransform != null) {
            TranslateTransform t = (TranslateTransform) annot.RenderTransform;
            t.X = docPosXToScrn(hl.X);
            t.Y = docPosYToScrn(hl.Y);
          } else
            annot.RenderTransform = new TranslateTransform(docPosXToScrn(hl.X), docPosYToScrn(hl.Y));
          annot.Width = docScaleToScrn(hl.W);
          annot.Height = docScaleToScrn(hl.H);
          // Rectangle i in LinesContainer must belong to highlighted line i, as laid out by
          // updateHighlightedWords when the control was built.
          if(hl.HighlightedLines != null) {
            for(int i = 0; i < hl.HighlightedLines.Count; ++i) {
              Rect lineRect = rcntrl.highlight.HighlightedLines[i];
              Rectangle bgRect = (Rectangle) rcntrl.LinesContainer.Children[i];
              Canvas.SetLeft(bgRect, docPosXToScrn(lineRect.X));
              Canvas.SetTop(bgRect, docPosYToScrn(lineRect.Y));
              bgRect.Width = docScaleToScrn(lineRect.Width);
              bgRect.Height = docScaleToScrn(lineRect.Height);
            }
          }
        }
        else if(annot.GetType() == typeof(NoteControl)) {
          nt = ((NoteControl) annot).TheNote;
          if(nt == null)
            throw new Exception("Note named " + annot.Name + " cannot be found");
          ((NoteControl) annot).moveNote(docPosXToScrn(nt.X), docPosYToScrn(nt.Y));
          ((NoteControl) annot).MyWidth = docScaleToScrn(nt.W);
          ((NoteControl) annot).MyHeight = docScaleToScrn(nt.H);
        }
      }
    }
    public NoteControl NoteFactory(Note theNote) {
      NoteControl newNote = NoteFactory();
      newNote.TheNote = theNote;
      return newNote;
    }
    /// <summary>
    /// The control is named from its hash code; the Note overload then attaches the data.
    /// </summary>
    public virtual NoteControl NoteFactory() {
      NoteControl newNote = new NoteControl(this);
      newNote.Name = "nt_" + newNote.GetHashCode();
      return newNote;
    }
    /// <summary>
    /// The control takes the highlight's AnnotID as its name. Link highlights get a hand cursor and
    /// a link image, and text highlights get line rectangles at the current scale, which
    /// scaleAnnotsForPage later repositions.
    /// </summary>
    public HighlightControl RectangleFactory(Highlight theHL, bool bAddMarkedRect) {
      HighlightControl rectNewRectangle = RectangleFactory(HighlighterToolInfo.getFreezedBrushFromColor(theHL.BgColor), bAddMarkedRect);
      rectNewRectangle.Name = theHL.AnnotID;
      rectNewRectangle.highlight = theHL;
      if(theHL.LinkType!=LinkTypes.NONE) {
        rectNewRectangle.Cursor = System.Windows.Input.Cursors.Hand;
        rectNewRectangle.setLinkImage();
      }
      if(theHL.IsTextHighlight)
        rectNewRectangle.updateHighlightedWords(scaleHighlightedLines(theHL.HighlightedLines), HighlighterToolInfo.getFreezedBrushFromColor(theHL.BgColor));
      return rectNewRectangle;
    }
    /// <summary>
    /// The control is given AnnotationsCanvas but is not added to it here; callers add it to the
    /// canvas.
    /// </summary>
    public virtual HighlightControl RectangleFactory(System.Windows.Media.Brush brsh, bool bAddMarkedRect) {
      HighlightControl rectNewRectangle = new HighlightControl(AnnotationsCanvas);
      if (bAddMarkedRect)
        rectNewRectangle.addRect(brsh);      
      return rectNewRectangle;
    }
    public void BringInkCanvasToTop() {
      // 20 lifts the ink layer above the annotation canvas (3) so that pen input reaches it;
      // SendInkCanvasToBack restores the constructor's value of 2.
      Panel.SetZIndex(inkCanvasViewBox, 20);      
    }
    public void SendInkCanvasToBack() {
      Panel.SetZIndex(inkCanvasViewBox, 2);      
    }
    public string name;

    protected NoteControl _currentNote;
    public NoteControl CurrentNote {
      get { return _currentNote; }
      set { _currentNote = value; }
    }
    protected HighlightControl currentRect;
    /// <summary>
    /// Set to true once a page's strokes are bound to the ink canvas; gotoPageNumber checks it
    /// before writing strokes back.
    /// </summary>
    protected bool _bAnnotationsUpdatedOnPage = false;

  }
}
