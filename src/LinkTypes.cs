/*
 * Sixteen link kinds, numbered 0 (NONE) to 15 (BROKEN_LINK) in declaration order.
 */
namespace ZensaVel
{
    public enum LinkTypes { NONE, SURA_IYA, AUDIO_FILE, PAGENO_YPOS, PAGENO, SORANO_FROMAYA_TOAYA, MOVIE, STARTID_ENDID, EXPEREMENT, PICTURE, DICTIONARY, FILE, INTERNET, FLASH, DOCUMENT, BROKEN_LINK };
}
