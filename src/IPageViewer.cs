/*
 * A disposable page view: the current page, the size in native units and in pixels, conversions
 * between document and screen scale and positions, and jumps to a page number.
 */
using System;
using System.Windows;


namespace ZensaVel
{
    public interface IPageViewer : IDisposable
    {
        int CurrentPageB1 { get;}


        double WidthInNativeUnits { get; set; }
        double HeightInNativeUnits { get; set; }
        int WidthInPix { get; set; }
        int HeightInPix { get; set; }

        double WidthToHeightRatio { get; set; }

        // view manipulation methods
        int docScaleToScrn(double docV);

        int docPosXToScrn(double docV);

        int docPosYToScrn(double docV);

        double scrnScaleToDoc(double scrnV);

        double scrnPosXToDoc(double scrnV);

        double scrnPosYToDoc(double scrnV);

        /// <summary>
        /// The flag chooses whether the jump is recorded in navigation history.
        /// </summary>
        void gotoPageNumber(int value, bool addToNavHistory);
      
    }
}
