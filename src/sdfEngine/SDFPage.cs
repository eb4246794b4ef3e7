/*
 * Holds one page of an SDF document. During open, read stores the page's master number and its
 * block location, and readLinks loads its link records. readAllData loads the blocks later, on
 * demand, from the document's shared stream. A content page refers to a master page whose index is
 * below FIRSTPAGE: readAllData loads that master before the page itself, and draw paints it first
 * so the page's blocks appear over it. bDataRead caches the load until cleanPage drops the blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZensaVel.sdfEngine
{
    public class SDFPage
    {
        /// <summary>
        /// Type codes matched against SDFBlockCommonData.type1 in readAllData; any other code
        /// yields a plain SDFBlock.
        /// </summary>
        public const int GLYPHS_BLOCK = 1; /* contains an array of glyphs */
        public const int PICTURE_BLOCK = 2; /* contains a picture */
        public const int LINE_BLOCK = 3; /* contains lines composed of glyphs */
        public const int RECT_BLOCK = 4; /* contains a rectangle or frame */
        public const int RRECT_BLOCK = 5; /* contains a round rectangle or frame */
        public const int OVAL_BLOCK = 6; /* contains an oval or ellipse */

        private class LocationData
        {
            public int x, y;
            public SDFBlock block;
        };

        /**
         *  Sdf Document
         */
        private SDFDocument sdfDocument;

        /**
         * Flag indicating whether this page belongs to the master pages
         */
        private bool bIsMaster;

        /**
         * Flag indicating whether or not all page
         * data have been read from the parent document.
         */
        private bool bDataRead;

        /// <summary>
        /// Index of this page's master in the document's page array; it is read for every page but
        /// only followed for non-master pages, and only when below FIRSTPAGE.
        /// </summary>
        private Int16 masterPageNo;
        /// <summary>
        /// Counts and offsets set by read and readLinkHeader; the offsets are passed to skipSDF
        /// when the block and link data are loaded.
        /// </summary>
        private Int32 nBlocks;
        private Int32 blocksOffset;
        private SDFBlock[] blocks;

        private Int32 nLinks;
        private Int32 linksOffset;
        private SDFLink[] links;
        /**
         * Page's index within the zero-based page array
         * of the parent document.
         */
        private int pageIndex;
        public SDFPage(SDFDocument sdfDoc, int pgIndex)
        {
            bDataRead = false;
            sdfDocument = sdfDoc;
            pageIndex = pgIndex;
        }

        public bool isPageDataRead()
        {
            return bDataRead;
        }

        /// <summary>
        /// Drops the blocks so the next readAllData reloads them; counts, links and the master
        /// number are kept. draw reads blocks.Length, so it must wait until the page has been read
        /// again.
        /// </summary>
        public void cleanPage()
        {
            bDataRead = false;
            blocks = null;
        }

        public void setIsMaster(bool m)
        {
            bIsMaster = m;
        }

        /// <summary>
        /// Reads only the page header during open; the blocks stay unloaded until readAllData.
        /// </summary>
        public void read(SDFDataInputStream dis)
        {
            masterPageNo = dis.readSDFShort();
            nBlocks = dis.readSDFInt();
            blocksOffset = dis.readSDFInt();
        }

        public void readLinkHeader(SDFDataInputStream dis)
        {
            nLinks = dis.readSDFInt();
            linksOffset = dis.readSDFInt();
        }

        /// <summary>
        /// All link records are read before any text, since each text is then reached through its
        /// own textOffset; with no links, links stays null.
        /// </summary>
        public void readLinks(SDFDataInputStream dis)
        {
            if (nLinks > 0)
            {
                dis.skipSDF(linksOffset);
                List<SDFLink> linkList = new List<SDFLink>();
                for (int i = 0; i < nLinks; i++)
                {
                    SDFLink link = new SDFLink();
                    link.read(dis);
                    linkList.Add(link);
                }
                links = linkList.ToArray();
                for (int i = 0; i < links.Length; i++)
                {
                    dis.skipSDF(links[i].textOffset);
                    links[i].text = dis.readSDFString(links[i].nText);
                }
            }
        }

        /// <summary>
        /// Returns at once if the page is already loaded. For a content page, the master is loaded
        /// first through the same stream; then all of this page's block headers are read, one
        /// SDFBlockCommonData each, and only after that each block's own data.
        /// </summary>
        public void readAllData(SDFDataInputStream dis)
        {
            if (bDataRead)
            {
                return;
            }

            if (!bIsMaster)
            {
                if (masterPageNo >= 0 && masterPageNo < SDFDocument.FIRSTPAGE)
                {
                    SDFPage masterPage = sdfDocument.getSDFPage(masterPageNo);
                    if (masterPage != null && !masterPage.isPageDataRead())
                    {
                        masterPage.readAllData(dis);
                    }
                }
            }
            // A negative count from the file is rejected before any block is built.
            if (nBlocks < 0)
            {
                throw new Exception("Invalid block count.");
            }
            List<SDFBlock> blockList = new List<SDFBlock>();

            dis.skipSDF(blocksOffset);
            for (int i = 0; i < nBlocks; i++)
            {
                SDFBlockCommonData cd = new SDFBlockCommonData(sdfDocument);
                cd.read(dis);
                SDFBlock block;
                // The type code picks the block subclass; an unknown code still adds an SDFBlock,
                // so block indices keep matching the order in the file.
                switch (cd.type1)
                {
                    case GLYPHS_BLOCK:
                        block = new SDFGlyphsBlock(sdfDocument, cd);
                        break;
                    case PICTURE_BLOCK:
                        block = new SDFPictureBlock(sdfDocument, cd);
                        break;
                    case LINE_BLOCK:
                        block = new SDFLineBlock(sdfDocument, cd);
                        break;
                    case RECT_BLOCK:
                        block = new SDFRectBlock(sdfDocument, cd);
                        break;
                    case RRECT_BLOCK:
                        block = new SDFRRectBlock(sdfDocument, cd);
                        break;
                    case OVAL_BLOCK:
                        block = new SDFOvalBlock(sdfDocument, cd);
                        break;
                    default:
                        block = new SDFBlock(sdfDocument, cd);
                        break;
                }
                blockList.Add(block);
            }
            blocks = blockList.ToArray();

            // An error while reading block data is printed and ends the loop, yet the page is
            // still marked as read, so the remaining blocks keep the state their constructors gave
            // them and no reload is tried.
            try
            {
                for (int i = 0; i < blocks.Length; i++)
                {
                    blocks[i].read(dis);
                }
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }
            bDataRead = true;
        }


        /// <summary>
        /// The master is drawn first, and only when its data is loaded, which readAllData on this
        /// page ensures; this page's blocks must be loaded too, or blocks.Length throws.
        /// </summary>
        public void draw(DrawingContext dc, double scale, double resolution)
        {
            if (!bIsMaster)
            {
                if (masterPageNo >= 0 && masterPageNo < SDFDocument.FIRSTPAGE)
                {
                    SDFPage masterPage = sdfDocument.getSDFPage(masterPageNo);
                    if (masterPage != null && masterPage.isPageDataRead())
                    {
                        masterPage.draw(dc, scale, resolution);
                    }
                }
            }

            int blocksCount = blocks.Length;
            for (int i = 0; i < blocksCount; i++)
            {
                blocks[i].draw(dc, scale, resolution);
            }
        }

        public SDFDocument getSdfDocument() { return sdfDocument; }
        public int getPageIndex() { return pageIndex; }
        public int getNBlocks() { return nBlocks; }
        /// <summary>
        /// No range check, and it works only after readAllData, while blocks is not null.
        /// </summary>
        public SDFBlock getBlock(int index) { return blocks[index]; }
        public int getNLinks() { return nLinks; }
        public int getLinksOffset() { return linksOffset; }
        public SDFLink[] getLinks() { return links; }
        /// <summary>
        /// Width and height come from the document, so every page reports the same size.
        /// </summary>
        public int getWidth() { return sdfDocument.getPgWidth(); }
        public int getHeight() { return sdfDocument.getPgHeight(); }
    };
}
