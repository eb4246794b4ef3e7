namespace ZensaVel.sdfEngine
{
    #region using directives

    using System.Windows;
    using System.Windows.Media;

    #endregion

    // This class represents a generic SDF Block.
    public class SDFBlock
    {
        #region Public Fields

        public SDFDocument sdfDocument;
        public SDFBlockCommonData data;

        #endregion

        #region Constructors and Destructors

        public SDFBlock(SDFDocument sdfDoc, SDFBlockCommonData comData)
        {
            data = comData;
            sdfDocument = sdfDoc;
        }

        #endregion

        public virtual void read(SDFDataInputStream dis)
        {
        }
        public virtual void draw(DrawingContext dc, double scale, double resolution)
        {
        }

        #region Public Methods and Operators

        public static Color getColorObject(int clr)
        {
            // clr is packed 0xRRGGBB; for example, 0x00FF8000 gives r 255, g 128, b 0. The top
            // byte is ignored and the result is always opaque.
            byte r = (byte)(clr >> 16 & 0xFF);
            byte g = (byte)(clr >> 8 & 0xFF);
            byte b = (byte)(clr & 0xFF);

            return Color.FromRgb(r, g, b);
        } //getColorObject

        public Brush getFillBrush()
        {
            Brush fillBrush;
            // Zero, which is black, is treated as no fill and drawn transparent.
            if (data.fillColor != 0)
            {
                fillBrush = new SolidColorBrush(getColorObject(data.fillColor));
            }
            else
            {
                fillBrush = new SolidColorBrush(Colors.Transparent);
            }

            if (fillBrush.CanFreeze)
            {
                fillBrush.Freeze(); //this means that it cannot be mutated and any thread can access it
            }

            return fillBrush;
        } //getFillBrush

        public Pen getPen(double scale, double resolution)
        {
            // penWidth is in points; for example, scale 1, width 2 and 96 dpi give
            // (int)(2.67+0.5)=3. A pen that rounds to 0 at a small scale keeps a width of 1, while a
            // block with pen width 0 has no outline.
            int penW = (int)(scale * data.penWidth * resolution / 72.0 + 0.5);
            if (penW == 0 && data.penWidth > 0)
            {
                penW = 1;
            }

            Brush strokeColor = new SolidColorBrush(getColorObject(data.penColor));

            if (strokeColor.CanFreeze)
            {
                strokeColor.Freeze(); //this means that it cannot be mutated and any thread can access it
            }

            Pen pen = new Pen(strokeColor, penW);

            if (pen.CanFreeze)
            {
                pen.Freeze();
            }

            return pen;
        } //getPen

        // Gets the coordinats of the block. Note Convert points
        // from printer point to screen point
        public Rect getScaledRect(double scale, double resolution)
        {
            Rect rect = new Rect();

            // Coordinates are in thousandths of a point; for example, 72000 units at 96 dpi and
            // scale 1 give 96 pixels.
            rect.X = (int)(scale * data.across * resolution / 72000.0 + 0.5);
            rect.Y = (int)(scale * data.down * resolution / 72000.0 + 0.5);
            rect.Width = (int)(scale * data.width * resolution / 72000.0 + 0.5);
            rect.Height = (int)(scale * data.height * resolution / 72000.0 + 0.5);

            //offset the true X axe data to account for the length of the pen
            int penW = (int)(scale * data.penWidth * resolution / 72.0 + 0.5);

            // The stroke is centred on the edge, so the rect is inset by half a pen on each side
            // to keep the outline inside the block's bounds; a side thinner than the pen becomes 0.
            if (data.penWidth > 1)
            {
                rect.X += penW / 2.0;
                rect.Y += penW / 2.0;
                rect.Width = System.Math.Max(0, rect.Width - penW);
                rect.Height = System.Math.Max(0, rect.Height - penW);
            }

            return rect;
        } //getScaledRect

        public Rect getScaledRectIgnorePenWidth(double scale, double resolution)
        {
            return new Rect
                {
                    X = (int)(scale * data.across * resolution / 72000.0 + 0.5),
                    Y = (int)(scale * data.down * resolution / 72000.0 + 0.5),
                    Width = (int)(scale * data.width * resolution / 72000.0 + 0.5),
                    Height = (int)(scale * data.height * resolution / 72000.0 + 0.5)
                };
        } //getScaledRect

        public Transform getTransformation(int angle, double scale, double resolution)
        {
            // The pen-free rect is used so the rotation centre is the block's true centre.
            Rect rect = getScaledRectIgnorePenWidth(scale, resolution);

            //Create transformation matrix from the angle by which to rotate
            RotateTransform rotT = new RotateTransform(angle / 10.0);
            rotT.CenterX = rect.X + rect.Width / 2.0;
            rotT.CenterY = rect.Y + rect.Height / 2.0;

            if (rotT.CanFreeze)
            {
                rotT.Freeze();
            }

            return rotT;
        }
        #endregion
    } //SDFBlock class
} //namespace sdfEngine
