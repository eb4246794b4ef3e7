using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZensaVel.Tests
{
    /// <summary>
    /// Test helper that writes the SDF font pack (udf.udf) in the form FontInstaller and
    /// FontResource read, with payloads that Decrypter.DecompressHandle decodes.
    ///
    /// Container, all numbers little-endian:
    ///   "udf1" tag, short version 0x64, int absolute offset of the directory,
    ///   the pack name (skipped by the reader), then at that offset:
    ///   short entry count, and per entry a 32-byte NUL-padded file name (the font name is the
    ///   part before the first '.' or NUL), int payload size, int absolute payload offset;
    ///   the payloads follow the directory.
    ///
    /// Payload: magic1, magic2, the number of context states (0 means 256), then the bits of
    /// per-state semi-splay-tree codes, most significant bit first, of magic2 filler bytes
    /// (which the decoder drops), the data and the end symbol 256; the last byte is padded
    /// with zero bits.
    /// </summary>
    public static class UdfWriter
    {
        public const byte Magic1 = 108;
        public const byte Magic2 = 106;

        private const int MaxChar = 256;
        private const int SuccMax = MaxChar + 1;
        private const int TwiceMax = 2 * MaxChar + 1;
        private const int SuccTwice = TwiceMax + 1;
        private const int Root = 1;

        /// <summary>The blank placeholder font: a bare TrueType header with no tables.</summary>
        public static readonly byte[] BlankFont = { 0x00, 0x01, 0x00, 0x00, 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>Encodes data so that DecompressHandle(…, magic1, magic2) gives it back.</summary>
        public static byte[] Encode(byte[] data, byte magic1 = Magic1, byte magic2 = Magic2, int states = 256)
        {
            byte[] symbols = new byte[magic2 + data.Length];
            data.CopyTo(symbols, magic2);
            return EncodeSymbols(symbols, magic1, magic2, states);
        }

        /// <summary>Encodes exactly the given symbols and the end symbol, with no filler.</summary>
        public static byte[] EncodeSymbols(byte[] symbols, byte magic1, byte magic2, int states = 256)
        {
            var output = new List<byte> { magic1, magic2, (byte)(states == 256 ? 0 : states) };
            var coder = new SplayCoder(states);
            int bitBuffer = 0, bitCount = 0;
            var path = new Stack<int>();

            void Put(int symbol)
            {
                coder.PathTo(symbol, path);
                while (path.Count > 0)
                {
                    bitBuffer = (bitBuffer << 1) | path.Pop();
                    if (++bitCount == 8)
                    {
                        output.Add((byte)bitBuffer);
                        bitBuffer = 0;
                        bitCount = 0;
                    }
                }
                coder.Splay(symbol);
            }

            foreach (byte b in symbols)
            {
                Put(b);
            }
            Put(MaxChar);
            if (bitCount > 0)
            {
                output.Add((byte)(bitBuffer << (8 - bitCount)));
            }
            return output.ToArray();
        }

        /// <summary>Writes a font pack holding the given (file name, font bytes) entries.</summary>
        public static void Write(string path, string packName, IList<KeyValuePair<string, byte[]>> fonts)
        {
            var payloads = new List<byte[]>();
            foreach (var font in fonts)
            {
                payloads.Add(Encode(font.Value));
            }

            byte[] name = Encoding.ASCII.GetBytes(packName + "\0");
            int directory = 4 + 2 + 4 + name.Length;
            int offset = directory + 2 + fonts.Count * (32 + 4 + 4);

            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("udf1"));
                w.Write((short)0x64);
                w.Write(directory);
                w.Write(name);
                w.Write((short)fonts.Count);
                for (int i = 0; i < fonts.Count; i++)
                {
                    byte[] fileName = new byte[32];
                    Encoding.ASCII.GetBytes(fonts[i].Key).CopyTo(fileName, 0);
                    w.Write(fileName);
                    w.Write(payloads[i].Length);
                    w.Write(offset);
                    offset += payloads[i].Length;
                }
                foreach (byte[] payload in payloads)
                {
                    w.Write(payload);
                }
            }
        }

        /// <summary>
        /// The same per-state trees as the decoder: heap-shaped at the start (node i has children
        /// 2i and 2i+1, leaves 257..513 hold symbols 0..256) and semi-splayed after every symbol.
        /// </summary>
        private sealed class SplayCoder
        {
            private readonly int[] left, right, up;
            private readonly int states;
            private int state;

            public SplayCoder(int states)
            {
                this.states = states;
                left = new int[states * SuccMax];
                right = new int[states * SuccMax];
                up = new int[states * SuccTwice];
                for (int s = 0; s < states; s++)
                {
                    for (int i = 2; i <= TwiceMax; i++)
                    {
                        up[s * SuccTwice + i] = i / 2;
                    }
                    for (int i = 1; i <= MaxChar; i++)
                    {
                        left[s * SuccMax + i] = 2 * i;
                        right[s * SuccMax + i] = 2 * i + 1;
                    }
                }
            }

            /// <summary>Pushes the bits from the symbol's leaf up to the root (0 left, 1 right).</summary>
            public void PathTo(int symbol, Stack<int> bits)
            {
                int node = symbol + SuccMax;
                while (node != Root)
                {
                    int parent = up[state * SuccTwice + node];
                    bits.Push(left[state * SuccMax + parent] == node ? 0 : 1);
                    node = parent;
                }
            }

            public void Splay(int plain)
            {
                int lrBase = state * SuccMax;
                int upBase = state * SuccTwice;
                int code = plain + SuccMax;
                do
                {
                    int r = up[upBase + code];
                    if (r != Root)
                    {
                        int u = up[upBase + r];
                        int l = left[lrBase + u];
                        if (r == l)
                        {
                            l = right[lrBase + u];
                            right[lrBase + u] = code;
                        }
                        else
                        {
                            left[lrBase + u] = code;
                        }

                        if (left[lrBase + r] == code)
                        {
                            left[lrBase + r] = l;
                        }
                        else
                        {
                            right[lrBase + r] = l;
                        }

                        up[upBase + code] = u;
                        up[upBase + l] = r;
                        code = u;
                    }
                    else
                    {
                        code = r;
                    }
                }
                while (code != Root);
                state = plain % states;
            }
        }
    }
}
