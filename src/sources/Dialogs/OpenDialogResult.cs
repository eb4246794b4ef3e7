namespace ZensaVel.Sources.Dialogs
{
    /// <summary>
    /// Page arguments of MainWindow.OpenDoc that are not page numbers: any value below 1 opens the
    /// book at the page it was last viewed at.
    /// </summary>
    public enum OpenDialogResult { OPEN_AND_RETURN = 0 }
}
