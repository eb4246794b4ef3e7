/*
 * Describes one image: read stores only its byte size and data offset during open, and readAllData
 * later passes the offset to skipSDF and copies the bytes into imageData.
 */
using System;
using System.IO;

namespace ZensaVel.sdfEngine
{
    public class SDFImage
    {
        public Int32 dataSize; // image size, in bytes, of image data
        public Int32 offset; // offset to image data

        public byte[] imageData; // the actual image data

        public void read(SDFDataInputStream dis)
        {
            dataSize = dis.readSDFInt();
            offset = dis.readSDFInt();
            imageData = null;
        }

        public void readAllData(SDFDataInputStream dis)
        {
            dis.skipSDF(offset);

            if (dataSize < 0)
            {
                throw new Exception("Invalid image size.");
            }

            // Copies in chunks of at most 81920 bytes and stops early when the stream returns no
            // bytes, so imageData can be shorter than dataSize; a dataSize of 0 gives an empty
            // array.
            using (MemoryStream ms = new MemoryStream())
            {
                int remaining = dataSize;
                while (remaining > 0)
                {
                    byte[] chunk = dis.ReadBytes(Math.Min(remaining, 81920));
                    if (chunk.Length == 0)
                    {
                        break;
                    }
                    ms.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                imageData = ms.ToArray();
            }
        }
    }
}
