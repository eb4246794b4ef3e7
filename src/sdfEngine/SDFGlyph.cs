/*
 * Holds one glyph read from the stream in fixed order: its unsigned index, an x and y position,
 * and the index of its format.
 */
using System;

namespace ZensaVel.sdfEngine
{
    public class SDFGlyph
    {
        public UInt16 index;
        public Int16 x;
        public Int16 y;
        public Int16 formatIndex; // zero based index

        public void read(SDFDataInputStream dis)
        {
            index = (UInt16)dis.readSDFUnsignedShort();   // ushort
            x = dis.readSDFShort();
            y = dis.readSDFShort();
            formatIndex = dis.readSDFShort();
        }
    };
}
