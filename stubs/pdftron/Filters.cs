// Stand-in for the PDF SDK the program calls (namespace pdftron.Filters), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.

namespace pdftron.Filters
{
    /// <summary>
    /// A source of bytes, read through a FilterReader.
    /// </summary>
    public abstract class Filter
    {
        internal abstract int ReadBytes(byte[] buffer, int offset, int count);
    }

    public class FilterReader
    {
        private readonly Filter filter;

        public FilterReader(Filter filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// Fills the buffer from the filter, as far as the filter has bytes, and returns how many
        /// bytes were read.
        /// </summary>
        public int Read(byte[] buffer)
        {
            return filter.ReadBytes(buffer, 0, buffer.Length);
        }
    }
}
