/*
 * Draws a block as a rounded rectangle with fixed corners, inside the block's rotation transform,
 * using its fill brush and scaled pen.
 */
using System.Windows.Media;
using System.Windows;

namespace ZensaVel.sdfEngine
{
    public class SDFRRectBlock : SDFBlock
    {
        public SDFRRectBlock(SDFDocument sdfDoc, SDFBlockCommonData comData)
            : base(sdfDoc, comData)
        {
        }

        public override sealed void draw(DrawingContext g, double scale, double resolution)
        {
            // At scale 1 and resolution 96 this gives 18000*96/72000 = 24 pixels.
            int arcSize = (int)(scale * 18000 * resolution / 72000.0 + 0.5);  // an arc with of 0.25 inch
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            g.DrawRoundedRectangle(getFillBrush(), getPen(scale,resolution),getScaledRect(scale, resolution),arcSize,arcSize);
            g.Pop();
        }

    }
}
