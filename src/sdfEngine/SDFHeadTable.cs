/*
 * Maps four-character section tags to offsets: readHeadTable reads an entry count and then tag and
 * offset pairs, and SDFDocument.open looks each section up by tag.
 */
using System;

namespace ZensaVel.sdfEngine
{
    public class SDFHeadTable
    {
        private string[] name;
        private int[] offset;
        private short nHeadTableEntries;

        public void readHeadTable(SDFDataInputStream dis)
        {
            nHeadTableEntries = dis.readSDFShort();
            name = new string[nHeadTableEntries];
            offset = new int[nHeadTableEntries];
            for (int i = 0; i < nHeadTableEntries; i++)
            {
                name[i] = dis.readTag();
                offset[i] = dis.readSDFInt();
            }
        }

        public String getName(int i) { return name[i]; }

        public int getOffset(int i)
        {
            return offset[i];
        }

        /// <summary>
        /// Linear search: the first matching entry wins, and a tag missing from the table throws
        /// rather than returning a default offset.
        /// </summary>
        public int getOffset(string tag)
        {
            for (int i = 0; i < nHeadTableEntries; i++)
            {
                if (name[i].Equals(tag))
                {
                    return offset[i];
                }
            }
            throw new Exception("tag (" + tag + ") not found.");
        }
    };
}
