/*
 * Holds one text format read in fixed order: a font index, size, style bits, tint and a colour
 * index into the document's colour table.
 */
namespace ZensaVel.sdfEngine
{
    public class SDFFormat
    {
        public short fontIndex;
        public short size;
        public short style;
        public short tint;
        public short colorIndex;

        public void read(SDFDataInputStream dis)
        {
            fontIndex = dis.readSDFShort();
            size = dis.readSDFShort();
            style = dis.ReadByte();
            tint = dis.ReadByte();
            colorIndex = dis.readSDFShort();
        }
    }
}
