/*
 * Draws the block as one straight line across its scaled rectangle, inside the block's rotation
 * transform. It draws only when there is no arrow record or none of its `ARRALL` flags are set.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaVel.sdfEngine {
    public class SDFLineBlock : SDFBlock {
        public SDFLineBlock(SDFDocument sdfDoc, SDFBlockCommonData comData) : base(sdfDoc, comData) { }

        public override sealed void draw(DrawingContext g, double scale, double resolution) {
            Rect rect = getScaledRectIgnorePenWidth(scale, resolution);
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            if (data.arrHead == null
                        || (data.arrHead != null
                            && (data.arrHead.flag & ArrowRec.ARRALL) == 0)) {
                int startX = (int)rect.X;
                int startY = (int)rect.Y;
                // The end point adds the width and height at `resolution / 72000`, so a width of
                // 72000 at scale 1 and resolution 96 spans 96 units.
                int endX = (int)rect.X + (int)(scale * data.width * resolution / 72000 + 0.5);
                int endY = (int)rect.Y + (int)(scale * data.height * resolution / 72000 + 0.5);
                // A nonzero `nLines` swaps the x ends, turning the top-left to bottom-right
                // diagonal into top-right to bottom-left.
                if (data.nLines > 0) {
                    int temp = startX;
                    startX = endX;
                    endX = temp;
                }
                // A pen width of zero draws nothing, though the transform is still pushed and
                // popped.
                if (data.penWidth > 0) {
                    g.DrawLine(getPen(scale, resolution),
                                new Point(startX, startY),
                                new Point(endX, endY));
                }
            }
            g.Pop();
        }
    }
}
