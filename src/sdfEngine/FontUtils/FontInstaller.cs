/*
 * Reads a UDF font container, decompresses each embedded font with Decrypter, and writes it to a
 * temporary .ttf file. The fonts are then exposed as WPF FontFamily objects, looked up by index or
 * by case-insensitive name. installFonts must run before any lookup or deleteTempFonts, since
 * those all read the fontRes array it fills. All resource headers are read first; each font's data
 * is then fetched by seeking to its own offset.
 */
namespace ZensaVel.sdfEngine.FontUtils
{
    #region using directives

    using System;
    using System.IO;
    using System.Windows.Media;



    #endregion

    public class FontInstaller
    {
        #region Public Methods and Operators

        /// <summary>
        /// magic1 and magic2 are passed unchanged to DecompressHandle for every font. The method
        /// throws on a wrong tag, wrong version, bad font count or failed decompression, and the
        /// finally block closes both streams in every case.
        /// </summary>
        public void installFonts(string fn, byte magic1, byte magic2)
        {
            FileStream fs = null;
            SDFDataInputStream dis = null;
            try
            {
                fs = new FileStream(fn, FileMode.Open);
                dis = new SDFDataInputStream(fs);

                // check if valid UDF
                string st = dis.readTag();
                if (!st.Equals("udf1"))
                {
                    throw new Exception("This is not a valid UDF file.");
                }

                // check version
                short version = dis.readSDFShort();
                if (version != 0x64)
                {
                    throw new Exception("Incorrect UDF version.");
                }

                // skip name
                int l = dis.readSDFInt();
                // skipSDF seeks to an absolute position, so the name length l is used as a file
                // offset here rather than as a byte count to skip.
                dis.skipSDF(l);

                // how many resources
                nFonts = dis.readSDFShort();
                // nFonts is a signed short, so a count with its top bit set reads as negative and
                // is rejected here along with zero.
                if (nFonts <= 0)
                {
                    throw new Exception("Corrupted UDF file.");
                }

                // read all resources
                fontRes = new FontResource[nFonts];

                int i;
                for (i = 0; i < nFonts; i++)
                {
                    fontRes[i] = new FontResource();
                    fontRes[i].read(dis);
                }

                // get temporary directory
                string path = Path.GetTempPath();

                // readAllData seeks to each resource's absolute offset, so the fonts' data need
                // not appear in header order.
                for (int k = 0; k < nFonts; k++)
                {
                    // read compressed font
                    fontRes[k].readAllData(dis);

                    // uncompress
                    byte[][] tt = new byte[1][];
                    tt[0] = fontRes[k].data;
                    Decrypter d = new Decrypter();
                    int ret = d.DecompressHandle(tt, magic1, magic2);
                    if (ret != 0)
                    {
                        throw new Exception("Error in decompressing data.");
                    }

                    // write uncompressed data to temporary file
                    fontRes[k].tempFontFile = Path.GetTempFileName() + ".ttf";

                    using (FileStream fontStream = new FileStream(fontRes[k].tempFontFile, FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fontStream))
                    {
                        bw.Write(tt[0]);
                    }

                    path = path.Replace('\\', '/');
                    // The URI names the temporary folder with fontName after '#'. WPF therefore
                    // resolves the family by that name among the fonts in the folder, not by this
                    // particular file.
                    fontRes[k].fontFamily = new FontFamily("file:///" + path + "#" + fontRes[k].fontName);
                }
            }
            finally
            {
                if (dis != null)
                {
                    dis.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region Methods

        public void deleteTempFonts()
        {
            for (int i = 0; i < fontRes.Length; i++)
            {
                try
                {
                    File.Delete(fontRes[i].tempFontFile);
                    // Removing the last 4 characters (".ttf") gives the empty placeholder file
                    // made by GetTempFileName. If either delete throws, the rest of that font's
                    // cleanup is skipped, but the loop moves on to the next font.
                    File.Delete(fontRes[i].tempFontFile.Remove(fontRes[i].tempFontFile.Length - 4));
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }

        public FontFamily getFontFamily(int fontIndex)
        {
            return fontRes[fontIndex].fontFamily;
        }

        // returns FontFamily object corresponding to given font name
        public FontFamily getFontFamily(string fn)
        {
            // When no embedded font matches, a FontFamily is built from the bare name, so WPF
            // resolves it among installed system fonts.
            int fi = this.getFontIndex(fn);
            if (fi >= 0)
            {
                return this.getFontFamily(fi);
            }
            else
            {
                return new FontFamily(fn);
            }
        }

        // returns index corresponding to given font name
        private int getFontIndex(string fn)
        {
            string fname = null;
            for (int i = 0; i < fontRes.Length; i++)
            {
                fname = this.getFontName(i);
                // Matching ignores case and returns the first resource whose name matches.
                if (fname.Equals(fn, StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }


        // returns font name corresponding to given index
        public string getFontName(int fontIndex)
        {
            return fontRes[fontIndex].fontName;
        }
        #endregion

        #region Fields

        short nFonts;
        FontResource[] fontRes;

        #endregion
    } //FontInstaller
} //Font utils namespace
