namespace ZensaVel.sdfEngine
{
    #region using directives

    using System.IO;

    using ZensaVel.sdfEngine.FontUtils;

    #endregion

    //This is a little class to emulate Java's DataInputStream
    public class SDFDataInputStream : BinaryReader
    {
        /// <summary>
        /// Seeks go through bufStrm while reads go through the BinaryReader's own stream, and both
        /// wrap the same FileStream, so seek position and read position are the same file pointer.
        /// </summary>
        BufferedStream bufStrm; //so that the random i/o performance be improved
        public SDFDataInputStream(FileStream fs) : base(fs)
        {
            bufStrm = new BufferedStream(fs);
        }

        /// <summary>
        /// Closes the buffered wrapper before the reader.
        /// </summary>
        public sealed override void Close()
        {
            bufStrm.Close();
            bufStrm = null;
            base.Close();
        }

        public string readTag()
        {
            byte[] barr;
            barr = new byte[4];
            // The return value of Read is ignored, so a short read leaves zero bytes in the tag.
            base.Read(barr, 0, 4);
            return byteArrayToStr(barr);
        } //readTag

        //Helper function to convert a byte array to string-basically like byte*//
        //in C
        public static string byteArrayToStr(byte[] barr)
        {
            char[] carr;
            carr = new char[barr.Length];

            for (int i = 0; i < barr.Length; i++)
            {
                // Each byte maps directly to a char (Latin-1 style), with no decoding.
                carr[i] = (char)barr[i];
            } //Convert bytes to chars to construct the string

            return new string(carr);
        } //byteArrayToStr

        public string readSDFString(int len)
        {
            byte[] buf = new byte[len];

            base.Read(buf, 0, len);
            return byteArrayToStr(buf);
        }

        public short readSDFShort()
        {
            short sval = 0;
            //We want to emulate java's bit shift although C#'s SDF is different

            //Note the intermediate ints are required to perform bitshifts
            int i1 = base.ReadByte();
            int i2 = base.ReadByte();
            // Little-endian; the high byte's sign carries into the short, for example bytes 0xFE
            // 0xFF give -2.
            sval = (short)((i2 << 8) | (i1 & 0xFF)); //leave the sign bit first
            return sval; //following Java's DataInputStream.readShort();
        }

        public int readSDFUnsignedShort()
        {
            int val = 0;

            int i1 = base.ReadByte();
            int i2 = base.ReadByte();

            // Same little-endian layout as readSDFShort but always 0..65535.
            val = (((i2 & 0xFF) << 8) | (i1 & 0xFF)); //byte is an unsigned data type

            return val;
        }

        public int readSDFInt()
        {
            int val = 0;
            //Note the intermediate ints are required to perform bitshifts
            int i1 = base.ReadByte();
            int i2 = base.ReadByte();
            int i3 = base.ReadByte();
            int i4 = base.ReadByte();
            // Little-endian 32-bit; i4 is not masked because its bits above 8 shift out past bit
            // 31.
            val = ((i4 << 24) | ((i3 & 0xFF) << 16) | ((i2 & 0xFF) << 8) | (i1 & 0xFF));
            //leave the sign bit first
            return val;
        }

        public long readSDFUnsignedInt()
        {
            long val = 0;

            int i1 = base.ReadByte();
            int i2 = base.ReadByte();
            int i3 = base.ReadByte();
            int i4 = base.ReadByte();
            // Widened to long so 0xFFFFFFFF reads as 4294967295 instead of -1.
            val = (((long)(i4 & 0xFF) << 24) | ((i3 & 0xFF) << 16) | ((i2 & 0xFF) << 8) | (i1 & 0xFF));

            return val;
        }

        public void skipSDF(long n)
        {
            // Despite the name, n is an absolute position from the start of the file, not a
            // relative skip.
            long l = bufStrm.Seek(n, SeekOrigin.Begin); //seek from the beginning only

            if (l != n)
            {
                throw new System.Exception("Skip operation failed.");
            }
        }
    }
}
