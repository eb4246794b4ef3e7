// Stand-in for the PDF SDK the program calls (namespace pdftron), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using Docnet.Core;

namespace pdftron
{
    public static class PDFNet
    {
        private static readonly object initLock = new object();
        private static bool initialized = false;

        /// <summary>
        /// Starts the rasterizer library. The key is taken as given and not checked.
        /// </summary>
        public static void Initialize(string licenseKey)
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    // Loads the native PDF renderer once, so the first page drawn does not pay for it.
                    DocLib lib = DocLib.Instance;
                    initialized = true;
                }
            }
        }

        /// <summary>
        /// Releases the rasterizer library that Initialize started.
        /// </summary>
        public static void Terminate()
        {
            lock (initLock)
            {
                if (initialized)
                {
                    DocLib.Instance.Dispose();
                    initialized = false;
                }
            }
        }
    }
}
