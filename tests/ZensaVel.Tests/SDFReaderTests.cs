/*
 * Checks the SDF reader's basic operations on small files written byte by byte: little-endian
 * signed and unsigned numbers, four-byte tags, skips to absolute positions, and a head table that
 * maps tags to offsets. xUnit makes a new instance for each test, so each test gets its own temp
 * file, which Dispose closes and deletes.
 */
using System;
using System.IO;
using Xunit;
using ZensaVel.sdfEngine;

namespace ZensaVel.Tests
{
    public class SDFReaderTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();
        private FileStream stream;

        private SDFDataInputStream Open(params byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
            stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            return new SDFDataInputStream(stream);
        }

        public void Dispose()
        {
            stream?.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void NumbersAreLittleEndianWithTheirSigns()
        {
            SDFDataInputStream dis = Open(0xFE, 0xFF, 0xFE, 0xFF, 0x78, 0x56, 0x34, 0x12,
                                          0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
            // The same bytes FE FF read as -2 when signed and as 0xFFFE (65534) when unsigned.
            Assert.Equal(-2, dis.readSDFShort());
            Assert.Equal(0xFFFE, dis.readSDFUnsignedShort());
            Assert.Equal(0x12345678, dis.readSDFInt());
            Assert.Equal(-1, dis.readSDFInt());
            // Position 12 is the start of the last four FF bytes, which read unsigned as 2^32 - 1.
            dis.skipSDF(12);
            Assert.Equal(4294967295L, dis.readSDFUnsignedInt());
        }

        [Fact]
        public void SkipIsAnAbsolutePositionAndTagsAreFourBytes()
        {
            SDFDataInputStream dis = Open((byte)'s', (byte)'d', (byte)'f', (byte)'1', (byte)'p', (byte)'a', (byte)'g', (byte)'e', 7, 0);
            Assert.Equal("sdf1", dis.readTag());
            dis.skipSDF(8);
            Assert.Equal(7, dis.readSDFShort());
            // Going back from position 10 to position 4 shows that skipSDF sets an absolute
            // position.
            dis.skipSDF(4);
            Assert.Equal("page", dis.readTag());
        }

        [Fact]
        public void HeadTableGivesTheOffsetOfATag()
        {
            // A short count of 2, then for each entry a four-byte tag and an int offset; the bytes
            // 0x00, 0x01, 0, 0 make 256 in little-endian.
            SDFDataInputStream dis = Open(2, 0, (byte)'i', (byte)'m', (byte)'g', (byte)'s', 10, 0, 0, 0,
                                          (byte)'p', (byte)'a', (byte)'g', (byte)'e', 0x00, 0x01, 0, 0);
            SDFHeadTable table = new SDFHeadTable();
            table.readHeadTable(dis);
            Assert.Equal(256, table.getOffset("page"));
            Assert.Equal(10, table.getOffset("imgs"));
            Assert.Equal("page", table.getName(1));
            // Assert.Throws matches the exact type, so an unknown tag must throw a plain
            // Exception.
            Assert.Throws<Exception>(() => table.getOffset("font"));
        }
    }
}
