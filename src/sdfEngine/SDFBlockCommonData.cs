/*
 * Reads the fields shared by every SDF block, in a fixed order: position and size, pen and fill,
 * two type bytes, line count and offset, picture origin and size, and rotation. For documents at
 * or above a version threshold, it also reads a line pattern and an arrow-head record. The order
 * of reads must match the file layout exactly. The version taken from sdfDocument decides whether
 * those trailing fields are present.
 */
namespace ZensaVel.sdfEngine
{
    using ZensaVel.sdfEngine;


    //This class reads the common data that appears for any type of
    //SDF Block. All subclasses of SDFBlock will call read function of this
    //class first
    public class SDFBlockCommonData
    {
        #region Public Fields

        public SDFDocument sdfDocument;
        public int across;
        public int down;
        public int width;
        public int height;
        public short penWidth;
        public int penColor;
        public int fillColor;
        public short type1;
        public short type2;
        public short nLines;
        public short imageIndex;
        public int linesOffset;
        public SDFLine[] lines;
        public int hPicOrg;
        public int vPicOrg;
        public int pictWidth;
        public int pictHeight;
        public int rotationAngle;
        public short linePattern;
        public ArrowRec arrHead;

        #endregion

        #region Constructors and Destructors

        public SDFBlockCommonData(SDFDocument sdfDoc)
        {
            // The document is kept so that read() can check its version before reading the
            // optional trailing fields.
            this.sdfDocument = sdfDoc;
        }

        #endregion

        #region Public Methods and Operators

        public void read(SDFDataInputStream dis)
        {
            this.across = dis.readSDFInt();
            this.down = dis.readSDFInt();
            this.width = dis.readSDFInt();
            this.height = dis.readSDFInt();
            this.penWidth = dis.readSDFShort();
            this.penColor = dis.readSDFInt();
            this.fillColor = dis.readSDFInt();
            // Each type field is a single unsigned byte widened to short, so it ranges from 0 to
            // 255.
            this.type1 = dis.ReadByte();
            this.type2 = dis.ReadByte();
            this.nLines = dis.readSDFShort();
            // The count read into nLines also serves as imageIndex; both fields come from the same
            // two bytes.
            this.imageIndex = this.nLines;
            this.linesOffset = dis.readSDFInt();
            // Only the offset of the lines is stored here; lines stays null until something else
            // fills it.
            this.lines = null;
            this.hPicOrg = dis.readSDFInt();
            this.vPicOrg = dis.readSDFInt();
            this.pictWidth = dis.readSDFInt();
            this.pictHeight = dis.readSDFInt();
            this.rotationAngle = dis.readSDFShort();

            // Below this version, linePattern stays 0 and arrHead stays null, so code that uses
            // the arrow-head record must check for null first.
            if (this.sdfDocument.getVersion() >= 0x12c)
            {
                this.linePattern = dis.ReadByte();
                this.arrHead = new ArrowRec();
                this.arrHead.read(dis);
            }
        }
        #endregion
    } //SDFBlockCommon class
} //namespace sdfEngine
