/*
 * Checks the SDF font pack format from both ends: the shipped udf.udf is walked as its reader
 * walks it (header, directory, then every payload), and packs and payloads built by UdfWriter are
 * read back through FontResource and Decrypter. Decode wraps the shared step, running
 * DecompressHandle and returning both its answer code and the bytes it puts in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZensaVel.sdfEngine;
using ZensaVel.sdfEngine.FontUtils;

namespace ZensaVel.Tests
{
    public class FontPackTests
    {
        private static int Decode(ref byte[] data)
        {
            // DecompressHandle writes its decoded bytes into slot 0 of this array, so the
            // one-element wrapper is how the new array reaches the caller through the ref
            // parameter.
            byte[][] handle = { data };
            int ret = new Decrypter().DecompressHandle(handle, UdfWriter.Magic1, UdfWriter.Magic2);
            data = handle[0];
            return ret;
        }

        [Fact]
        public void ShippedFontPackReadsAndEveryEntryDecodes()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "resources", "udf.udf");
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (SDFDataInputStream dis = new SDFDataInputStream(fs))
            {
                Assert.Equal("udf1", dis.readTag());
                Assert.Equal(0x64, dis.readSDFShort());
                // skipSDF moves to an absolute position, so skipping to the directory offset just
                // read passes over the pack name.
                dis.skipSDF(dis.readSDFInt());
                short count = dis.readSDFShort();
                Assert.True(count > 0);

                FontResource[] fonts = new FontResource[count];
                for (int i = 0; i < count; i++)
                {
                    fonts[i] = new FontResource();
                    fonts[i].read(dis);
                }
                foreach (FontResource font in fonts)
                {
                    font.readAllData(dis);
                    Assert.Equal(font.dataSize, font.data.Length);
                    Assert.Equal(0, Decode(ref font.data));
                    Assert.NotEmpty(font.data);
                }
            }
        }

        [Fact]
        public void EntryNameWithoutDotIsTheWholeName()
        {
            string path = Path.GetTempFileName();
            try
            {
                // One name has no dot and one has an extension, so the font name is cut at the NUL
                // padding in one entry and at the first '.' in the other.
                UdfWriter.Write(path, "pack", new[]
                {
                    new KeyValuePair<string, byte[]>("Arial", UdfWriter.BlankFont),
                    new KeyValuePair<string, byte[]>("Times.ttf", UdfWriter.BlankFont),
                });
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (SDFDataInputStream dis = new SDFDataInputStream(fs))
                {
                    dis.readTag();
                    dis.readSDFShort();
                    dis.skipSDF(dis.readSDFInt());
                    Assert.Equal(2, dis.readSDFShort());
                    FontResource first = new FontResource();
                    FontResource second = new FontResource();
                    first.read(dis);
                    second.read(dis);
                    Assert.Equal("Arial", first.fontName);
                    Assert.Equal("Times", second.fontName);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EncodedPayloadDecodesBackToItsBytes()
        {
            // Because 7 is odd, (byte)(i * 7) covers all 256 byte values in each run of 256, so
            // every value appears three times; for example, i = 37 gives 259, which is stored as
            // 3.
            byte[] allValues = new byte[3 * 256];
            for (int i = 0; i < allValues.Length; i++)
            {
                allValues[i] = (byte)(i * 7);
            }
            byte[] random = new byte[5000];
            new Random(3).NextBytes(random);

            foreach (byte[] data in new[] { new byte[0], UdfWriter.BlankFont, allValues, random })
            {
                // A count of 256 states is written as 0 in the header byte, so 256 tests that
                // mapping, while 1 and 7 make the coder switch between fewer trees.
                foreach (int states in new[] { 1, 7, 256 })
                {
                    byte[] decoded = UdfWriter.Encode(data, states: states);
                    Assert.Equal(0, Decode(ref decoded));
                    Assert.Equal(data, decoded);
                }
            }
        }

        [Fact]
        public void WrongHeaderAnswersOne()
        {
            // Each header breaks in exactly one way: the first byte is wrong, the second byte is
            // wrong, or the two right bytes are swapped.
            byte[] wrongFirst = UdfWriter.Encode(UdfWriter.BlankFont, 107, UdfWriter.Magic2);
            byte[] wrongSecond = UdfWriter.Encode(UdfWriter.BlankFont, UdfWriter.Magic1, 105);
            byte[] swapped = UdfWriter.Encode(UdfWriter.BlankFont, UdfWriter.Magic2, UdfWriter.Magic1);
            Assert.Equal(1, Decode(ref wrongFirst));
            Assert.Equal(1, Decode(ref wrongSecond));
            Assert.Equal(1, Decode(ref swapped));
        }

        [Fact]
        public void OutputShorterThanMagic2AnswersOne()
        {
            // EncodeSymbols adds no filler, so Magic2 - 1 symbols are fewer than the Magic2 bytes
            // the decoder drops and are rejected; exactly Magic2 symbols are all dropped, and the
            // empty result counts as success.
            byte[] shorter = UdfWriter.EncodeSymbols(new byte[UdfWriter.Magic2 - 1], UdfWriter.Magic1, UdfWriter.Magic2);
            byte[] exact = UdfWriter.EncodeSymbols(new byte[UdfWriter.Magic2], UdfWriter.Magic1, UdfWriter.Magic2);
            Assert.Equal(1, Decode(ref shorter));
            Assert.Equal(0, Decode(ref exact));
            Assert.Empty(exact);
        }
    }
}
