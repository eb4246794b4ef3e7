/*
 * Decompresses a byte buffer that was coded with adaptive splay trees. DecompressHandle checks two
 * header bytes, reads a state count, builds one tree per state, then decodes symbols bit by bit
 * until the end symbol appears. After each symbol, SPLAY reshapes that state's tree and picks the
 * next state as the symbol modulo the state count, so decoding keeps in step with the adaptive
 * coding. All progress lives in instance fields (read and write positions, bit buffer, trees),
 * which are reset at the start of each call.
 */
namespace ZensaVel.sdfEngine.FontUtils
{
    #region using directives

    using System.Collections.Generic;

    #endregion

    public class Decrypter
    {
        #region Public Methods and Operators

        /// <summary>
        /// hTheData is a one-element array so that the result can replace the input in place.
        /// Returns 0 on success and 1 on any failure; on failure hTheData[0] is left untouched.
        /// </summary>
        public int DecompressHandle(byte[][] hTheData, byte magic1, byte magic2)
        {
            int c;

            int t;
            int n;
            bitbuffer = 0;
            bitcounter = 0;
            curPutPos = 0;
            curGetPos = 0;
            hOut = new List<byte>(10000);
            n = hTheData[0].Length;
            hIn = hTheData[0];

            // The first two input bytes must equal magic1 and magic2, in that order, or decoding
            // stops before any tree is built.
            if ((localgetc(hIn) != magic1) || (localgetc(hIn) != magic2))
            {
                return (1); /* Error! */
            }

            // One byte gives the number of states. Because a byte holds only 0–255, a 0 stands for
            // 256; for example, a byte of 3 builds three trees, and the next state is symbol % 3.
            t = localgetc(hIn);
            if (t == 0)
            {
                t = 256;
            }

            states = (int)t;

            initsplay();

            while (true)
            {
                // localgetc returns 0 past the end but still advances curGetPos, so truncated
                // input shows up as curGetPos > n. This is checked both before and after each
                // symbol.
                if (curGetPos > n)
                {
                    return (1); /* Error! */
                }

                c = UNCOMPRESS();
                if (curGetPos > n)
                {
                    return (1); /* Error! */
                }

                // Symbol 256 (MyMAXCHAR) cannot be a byte value, so it serves as the end-of-data
                // marker and is never written out.
                if (c == MyMAXCHAR)
                {
                    break;
                }

                localputc(c, hOut);
            }

            // The first magic2 decoded bytes are dropped from the result. For example, with magic2
            // = 4 and 100 decoded bytes, 96 bytes are returned; fewer than magic2 decoded bytes
            // counts as an error.
            int iSize = curPutPos - magic2;
            if (iSize < 0)
            {
                return (1); /* Error! */
            }

            hTheData[0] = hOut.GetRange(magic2, iSize).ToArray();

            disposesplay();

            return (0);
        } /* DecompressHandle */

        #endregion

        #region Methods

        /// <summary>
        /// Walks the current state's tree from ROOT, going left on a 0 bit and right on a 1 bit,
        /// until the node index exceeds 256. Leaves are indices 257..513 and stand for symbol =
        /// leaf − 257, so leaf 322 gives symbol 65.
        /// </summary>
        int UNCOMPRESS()
        {
            int c, left_base, right_base;
            int nextnode = ROOT;

            left_base = state * SUCCMAX;
            right_base = state * SUCCMAX;
            do
            {
                if (RECEIVE() == 0)
                {
                    nextnode = left[left_base + nextnode];
                }
                else
                {
                    nextnode = right[right_base + nextnode];
                }
            }
            while (nextnode <= MyMAXCHAR);
            c = nextnode - SUCCMAX;
            SPLAY(c);

            return (c);
        } /* UNCOMPRESS */

        /*
         *  This function updates a table of vectors including "left",
         *  "right" and "up" ones. The vectors are used as a binary
         *  tree to convert between symbols and codes. SPLAY() modifies
         *  the tree according to each newly coded or decoded symbol.
         *  This means that frequently seen symbols go close to the top,
         *  where encoding and decoding is fast as the tree path is short.
         */
        void SPLAY(int plain)
        {
            int up_base, l_base, r_base, code;

            l_base = state * SUCCMAX;
            r_base = state * SUCCMAX;
            up_base = state * SUCCTWICE;

            // Leaves are stored at symbol + SUCCMAX, so the walk upward starts from the leaf for
            // plain.
            code = plain + SUCCMAX;

            do
            {
                int l, r;
                // If the node's parent r is not the root, the node swaps places with r's sibling
                // under the grandparent u, and the walk continues from u. If r is the root, the
                // walk moves to it and the loop ends.
                if ((r = up[up_base + code]) != ROOT)
                {
                    /* r = up[code] */
                    int u = up[up_base + r];
                    l = left[l_base + u];
                    if (r == l)
                    {
                        l = right[r_base + u];
                        right[r_base + u] = code;
                    }
                    else
                    {
                        left[l_base + u] = code;
                    }

                    if (left[l_base + r] == code)
                    {
                        left[l_base + r] = l;
                    }
                    else
                    {
                        right[r_base + r] = l;
                    }

                    up[up_base + code] = u;
                    up[up_base + l] = r;
                    code = u;
                }
                else
                {
                    code = r;
                }
            }
            while (code != ROOT);

            // The symbol just coded chooses which tree decodes the next symbol.
            state = plain % states;
        } /* SPLAY */

        /*
         * This function reads one bit from bitarray and returns it
         */
        int RECEIVE()
        {
            // A new byte is loaded once every 8 bits, and its bits are returned from the most
            // significant down. Only bit 7 is tested, so bits shifted above it are ignored; byte
            // 0xA0 yields 1,0,1,0,0,0,0,0.
            if (bitcounter == 0)
            {
                int a;

                a = localgetc(hIn);
                bitbuffer = a;
                bitcounter = MAXBITCOUNTER;
            }

            bitcounter--;
            int bit;
            if ((bitbuffer & TOPBITINBUFFER) != 0)
            {
                bit = 1;
            }
            else
            {
                bit = 0;
            }

            bitbuffer <<= 1;

            return (bit);
        } /* RECEIVE */

        /*
         *  This function creates the initial splay trees.
         */
        void initsplay()
        {
            int s, left_base, right_base, up_base, i;

            left = new int[states * SUCCMAX];
            right = new int[states * SUCCMAX];
            up = new int[states * SUCCTWICE];
            for (s = 0; s < states; s++)
            {
                state = s;
                left_base = state * SUCCMAX;
                right_base = state * SUCCMAX;
                up_base = state * SUCCTWICE;
                // up[i] = i/2, left[i] = 2i and right[i] = 2i+1 make a complete binary tree rooted
                // at 1, with internal nodes 1..256 and leaves 257..513. For example, leaf 257 is
                // the right child of node 128.
                for (i = 2; i <= TWICEMAX; i++)
                {
                    up[up_base + i] = i / 2;
                }

                for (i = 1; i <= MyMAXCHAR; i++)
                {
                    left[left_base + i] = 2 * i;
                    right[right_base + i] = 2 * i + 1;
                }
            }

            // Decoding always starts in state 0, whatever state the setup loop ended on.
            state = 0;
            return;
        }

        /*
         *  This function deallocates the splay trees.
         */
        void disposesplay()
        {
            if (left != null)
            {
                left = null;
            }

            if (right != null)
            {
                right = null;
            }

            if (up != null)
            {
                up = null;
            }

            return;
        }

        /// <summary>
        /// An out-of-range read yields 0 instead of throwing, but the position still moves;
        /// DecompressHandle relies on this to detect overrun.
        /// </summary>
        int localgetc(byte[] h)
        {
            int retval = 0;
            if (curGetPos >= 0 && curGetPos < h.Length)
            {
                retval = h[curGetPos];
            }

            curGetPos++;
            return retval;
        }

        void localputc(int c, List<byte> h)
        {
            h.Add((byte)c);
            curPutPos++;
        }

        #endregion

        #region Fields

        /// <summary>
        /// SUCCMAX (257) is the per-state stride of left and right, and SUCCTWICE (514) is the
        /// stride of up, so each state's up table covers node indices 0..513.
        /// </summary>
        static int MyMAXCHAR = 256;
        static int SUCCMAX = MyMAXCHAR + 1;
        static int TWICEMAX = 2 * MyMAXCHAR + 1;
        static int SUCCTWICE = TWICEMAX + 1;
        static byte ROOT = 1;
        static byte nokeydefault = 32;
        static int TOPBITINBUFFER = 128;

        static int MAXBITCOUNTER = 8;

        int[] left, right, up;
        int states, state, curPutPos, curGetPos;
        List<byte> hOut;
        byte[] hIn;
        int bitbuffer, bitcounter;
        #endregion
    } //decrypter
} //Font utils namespace
