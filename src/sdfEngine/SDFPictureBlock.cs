/*
 * Renders a picture block. read binds the block to the document's image at its index and loads
 * that image's bytes if they are absent. draw decodes those bytes and paints them rotated and
 * clipped to the block frame, so read must come first.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace ZensaVel.sdfEngine
{
    public class SDFPictureBlock : SDFBlock
    {
        private SDFImage theImage;
        public SDFPictureBlock(SDFDocument sdfDoc, SDFBlockCommonData comData)
            : base(sdfDoc, comData)
        {
        }

        public override sealed void read(SDFDataInputStream dis)
        {
            theImage = sdfDocument.getSDFImage(data.imageIndex);
            // Image data that is already present is not read again from the stream.
            if (theImage.imageData == null)
                theImage.readAllData(dis);
        }

        public override sealed void draw(DrawingContext g, double scale, double resolution)
        {
            BitmapImage bmp = new BitmapImage();
            try
            {
                bmp.BeginInit();
                bmp.CreateOptions = BitmapCreateOptions.None;
                bmp.CacheOption = BitmapCacheOption.Default;
                bmp.StreamSource = new MemoryStream(theImage.imageData);
                bmp.EndInit();
            }
            catch (Exception)
            {
                // Undecodable data draws nothing, and returning before any Push keeps the
                // context's stack balanced.
                return;
            }
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            Point innerLeftTop = new Point();
            // Units are 1/72000 inch: at scale 1 and resolution 96, an offset of 36000 gives
            // (int)(48+0.5)=48 pixels.
            innerLeftTop.X = (int)(scale * (data.across + data.hPicOrg) * resolution / 72000.0+0.5);
            innerLeftTop.Y = (int)(scale * (data.down + data.vPicOrg) * resolution / 72000.0+0.5);
            Rect outerClipRect = getScaledRectIgnorePenWidth(scale, resolution);
            // Clipping to the frame crops a picture that is larger than the frame or offset beyond
            // it.
            g.PushClip(new RectangleGeometry(outerClipRect));

            int imageWidth = (int)(scale * data.pictWidth * resolution / 72000.0+0.5);
            int imageHeight = (int)(scale * data.pictHeight * resolution / 72000.0+0.5);
            Rect innerRect = new Rect(innerLeftTop.X, innerLeftTop.Y, imageWidth, imageHeight);
            g.DrawImage(bmp, innerRect);
            // These pops remove the clip first, then the rotation.
            g.Pop();
            g.Pop();
        }

    }
}
