/*
 * Draws the block as an ellipse filling its scaled rectangle, inside the block's rotation
 * transform. The centre is the rectangle's midpoint and the radii are half its width and height,
 * using the block's fill brush and pen.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaVel.sdfEngine {
    public class SDFOvalBlock : SDFBlock {
        public SDFOvalBlock(SDFDocument sdfDoc, SDFBlockCommonData comData) : base(sdfDoc, comData) { }

        public override sealed void draw(DrawingContext g, double scale, double resolution) {
            Rect r = getScaledRect(scale, resolution);
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            g.DrawEllipse(getFillBrush(),
                            getPen(scale, resolution),
                            new Point(r.X + r.Width / 2, r.Y + r.Height / 2),
                            r.Width / 2, r.Height / 2);
            g.Pop();
        }
    }
}
