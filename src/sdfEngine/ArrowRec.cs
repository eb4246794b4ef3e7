/*
 * Holds one arrow-head record from an SDF stream: three ints followed by a short flag. read()
 * fills them in that fixed order, which must match the stream layout.
 */
namespace ZensaVel.sdfEngine
{
    #region using directives

    #endregion

    //Arrow head record
    public class ArrowRec
    {
        #region Public Fields

        public static short STRTARR = 1;
        public static short ENDARR = 2;
        public static short ARRALL = 3;
        public static short ARREMPTY = 4;
        public int tipMid;
        public int tipSide;
        public int midSide;
        public short flag;

        #endregion

        /// <summary>
        /// Consumes 14 bytes in all: three 4-byte little-endian ints, then one 2-byte short. The
        /// stream is left positioned just after the record.
        /// </summary>
        public void read(SDFDataInputStream dis)
        {
            tipMid = dis.readSDFInt();
            tipSide = dis.readSDFInt();
            midSide = dis.readSDFInt();

            flag = dis.readSDFShort();
        }
    } //ArrowRec
} //namespace sdfEngine
