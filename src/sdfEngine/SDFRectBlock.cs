/*
 * Draws a block as a plain rectangle with its fill brush and scaled pen, rotated by the block's
 * angle.
 */
using System.Windows.Media;
using System.Windows;

namespace ZensaVel.sdfEngine
{
    public class SDFRectBlock : SDFBlock
    {
        public SDFRectBlock(SDFDocument sdfDoc, SDFBlockCommonData comData)
            : base(sdfDoc, comData)
        {
        }

        public override sealed void draw(DrawingContext g, double scale, double resolution)
        {
            
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            g.DrawRectangle(getFillBrush(), getPen(scale,resolution), getScaledRect(scale, resolution));
            // Removes the rotation so that later drawing on the same context is unaffected.
            g.Pop();
        }

    }
}
