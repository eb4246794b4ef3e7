using System;
using System.Text;
using System.Windows;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The UI strings (MainText.xaml). They are loaded when the application is made, before the
        /// main window creates the LibraryManager, which takes the library name from "MainLibrary".
        /// </summary>
        public static ResourceDictionary mainTextResourceDictionary;

        public App()
        {
            // SDF books hold their text in the windows-1256 code page (SDFWord.ToString), which
            // .NET offers only once its code-page encodings are registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            mainTextResourceDictionary = (ResourceDictionary)LoadComponent(new Uri("/ZensaVel;component/MainText.xaml", UriKind.Relative));
        }
    }
}
