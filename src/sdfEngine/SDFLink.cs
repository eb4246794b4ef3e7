/*
 * Holds one link on a page: a type code, a rectangle given by its four edges, and the length and
 * offset of a text whose meaning depends on the type. read fills every field except text, which
 * SDFPage.readLinks sets afterwards from nText and textOffset. getRect and getScaledRect turn the
 * edges into a WPF Rect.
 */
using System.Linq;
using System.Windows;

namespace ZensaVel.sdfEngine
{
    public class SDFLink
    {
        /// <summary>
        /// Values for the type field; getType returns the raw int, so a code outside this list
        /// passes through unchanged.
        /// </summary>
        public static int LINK_TYPE_UNDEFINED = 0;
        public static int LINK_TYPE_SURA_IYA = 1;
        public static int LINK_TYPE_AUDIO_FILE = 2;
        public static int LINK_TYPE_PAGENO_YPOS = 3;
        public static int LINK_TYPE_PAGENO_PARANO = 4;
        public static int LINK_TYPE_SORANO_FROMAYA_TOAYA = 5;
        public static int LINK_TYPE_MOVIE = 6;
        public static int LINK_TYPE_STARTID_ENDID = 7;
        public static int LINK_TYPE_EXPEREMENT = 8;
        public static int LINK_TYPE_PICTURE = 9;
        public static int LINK_TYPE_DICTIONARY = 10;
        public static int LINK_TYPE_FILE = 11;
        public static int LINK_TYPE_INTERNET = 12;

        public int type; // link type
        public int left, top, right, bottom; // display rectangle in drawing units
        public int nText; // number of characters in the text string
        public int textOffset; // text string offset from the beginning of the page
        public string text; // text string, if any (type dependent)

        public void read(SDFDataInputStream dis)
        {
            type = dis.readSDFInt();
            left = dis.readSDFInt();
            top = dis.readSDFInt();
            right = dis.readSDFInt();
            bottom = dis.readSDFInt();
            nText = dis.readSDFInt();
            textOffset = dis.readSDFInt();
        }

        public Rect getRect()
        {
            return new Rect(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// Each value is multiplied by scale and resolution, divided by 72000 and truncated; e.g.
        /// left 36000 at scale 2 and resolution 96 gives an X of 96.
        /// </summary>
        public Rect getScaledRect(double scale, double resolution)
        {
            return new Rect(
                (int)(left * scale * resolution / 72000), (int)(top * scale * resolution / 72000),
                (int)((right - left) * scale * resolution / 72000), (int)((bottom - top) * scale * resolution / 72000));
        }

        public int getType() { return type; }
        public string getText() { return text; }
    };
}
