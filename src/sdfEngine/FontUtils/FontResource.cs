namespace ZensaVel.sdfEngine.FontUtils
{


    #region using directives

    using System;
    using System.Drawing;
    using System.Windows.Media;


    #endregion

    public class FontResource
    {
        #region Public Fields

        public int dataSize;
        public int offset;
        public byte[] data;
        public string fontName;
        public Font font;
        public System.Windows.Media.FontFamily fontFamily;
        public string tempFontFile;

        #endregion

        public void read(SDFDataInputStream dis)
        {
            // The name field is a fixed 32 bytes, padded with zeros. Text from the first '.' or the
            // first zero onward is cut off, so a name without '.' keeps its whole text.
            fontName = dis.readSDFString(32);
            fontName = fontName.Split('.', '\0')[0];
            dataSize = dis.readSDFInt();
            offset = dis.readSDFInt();
            data = null;
        }

        public void readAllData(SDFDataInputStream dis)
        {
            // Rejects negative or oversized ranges before seeking, so a corrupt directory cannot
            // cause an over-long read.
            if (offset < 0 || dataSize < 0 || dataSize > dis.BaseStream.Length - offset)
            {
                throw new Exception("Corrupted UDF file.");
            }

            // offset is absolute from the start of the file.
            dis.skipSDF(offset);
            data = dis.ReadBytes(dataSize);
        } //ReadAllData
    } //FontResource
} //Font utils
