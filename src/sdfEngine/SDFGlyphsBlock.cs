/*
 * Reads a block of text lines from the SDF stream and renders them with WPF glyph runs. `read`
 * fills `data.lines` in two passes: every line header first, then each line's remaining data.
 * `draw` paints the block's background rectangle under the block's rotation transform. It then
 * walks lines, words and glyphs, turning stored coordinates into device positions. Consecutive
 * glyphs of one word that share a format index become one `drawGlyphs` call. That call resolves
 * font, colour, tint and underline from the document's format table.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace ZensaVel.sdfEngine {
    public class SDFGlyphsBlock : SDFBlock {
        public SDFGlyphsBlock(SDFDocument sdfDoc, SDFBlockCommonData comData) : base(sdfDoc, comData) { }

        public override sealed void read(SDFDataInputStream dis) {
            // With no lines the stream is left untouched and `data.lines` is not allocated, which
            // is why `draw` checks `nLines` before indexing it.
            if (data.nLines == 0)
                return;
            dis.skipSDF(data.linesOffset);
            data.lines = new SDFLine[data.nLines];
            for (int l = 0; l < data.nLines; ++l) {
                data.lines[l] = new SDFLine();
                data.lines[l].read(dis, this, l);
            }
            // Runs only after every line header has been read, so each line's data is read in the
            // stream order that follows all the headers.
            for (int l = 0; l < data.nLines; ++l)
                data.lines[l].readAllData(dis);
        }

        public override sealed void draw(DrawingContext g, double scale, double resolution) {
            g.PushTransform(getTransformation(data.rotationAngle, scale, resolution));
            g.DrawRectangle(getFillBrush(),
                            getPen(scale, resolution),
                            getScaledRect(scale, resolution));

            int x, y, l, w, c;
            short formatIndex = 0;
            Rect r = getScaledRectIgnorePenWidth(scale, resolution);
            // Starts `formatIndex` at the first word's first glyph, so the first glyph does not
            // trigger a flush of an empty run.
            if (data.nLines > 0) {
                // find the first format index
                for (l = 0; l < data.nLines; ++l) {
                    if (data.lines[l].nWords > 0) {
                        formatIndex = data.lines[l].words[0].glyphs[0].formatIndex;
                        break;
                    }
                }
                // If no line has any words, `l` reaches `nLines` and nothing beyond the background
                // is drawn.
                if (l < data.nLines) {
                    List<ushort> glyphs = new List<ushort>();
                    List<Point> glyphsPos = new List<Point>();
                    for (l = 0; l < data.nLines; ++l) {
                        for (w = 0; w < data.lines[l].nWords; ++w) {
                            for (c = 0; c < data.lines[l].words[w].nGlyphs; ++c) {
                                // Word x values above 40000 are reread as signed 16-bit, so 65000
                                // becomes -536 and the word starts left of the block.
                                if (data.lines[l].words[w].x <= 40000) {
                                    // Stored positions are scaled by `resolution / 4800` and
                                    // rounded. For example, scale 1, resolution 96 and word x plus
                                    // glyph x of 2400 give (int)(48 + 0.5) = 48.
                                    x = (int)(scale * (data.lines[l].words[w].x
                                        + data.lines[l].words[w].glyphs[c].x) * resolution / 4800 + 0.5);
                                } else {
                                    x = (int)(scale * ((short)data.lines[l].words[w].x
                                        + data.lines[l].words[w].glyphs[c].x) * resolution / 4800 + 0.5);
                                }
                                y = (int)(scale * (data.lines[l].lineBase + data.lines[l].words[w].glyphs[c].y) * resolution / 4800 + 0.5);
                                short newFormatIndex = data.lines[l].words[w].glyphs[c].formatIndex;
                                // A format change flushes the glyphs gathered so far with the old
                                // format, because one glyph run can use only one typeface, size
                                // and colour.
                                if (formatIndex != newFormatIndex) {
                                    if (glyphs.Count > 0)
                                        drawGlyphs(g, glyphs, glyphsPos, r.X, r.Y, formatIndex, scale, resolution);
                                    glyphs.Clear();
                                    glyphsPos.Clear();
                                    formatIndex = newFormatIndex;
                                }
                                glyphs.Add(data.lines[l].words[w].glyphs[c].index);
                                glyphsPos.Add(new Point(x, y));
                            }
                            // Flushing after every word means a run never spans words, even when
                            // adjacent words share a format.
                            if (glyphs.Count > 0)
                                drawGlyphs(g, glyphs, glyphsPos, r.X, r.Y, formatIndex, scale, resolution);
                            glyphs.Clear();
                            glyphsPos.Clear();
                        }
                    }
                }
            }
            g.Pop();
        }

        private void drawGlyphs(DrawingContext dc, List<ushort> vGlyphs, List<Point> vGlyphsPos,
                                double x, double y, short formatIndex, double scale, double resolution) {
            // `x` and `y` are the block rectangle's top-left corner and become the glyph run's
            // baseline origin; every position in `vGlyphsPos` is relative to it.
            short fontIndex = sdfDocument.getFormat(formatIndex).fontIndex;
            short size = sdfDocument.getFormat(formatIndex).size;
            short style = sdfDocument.getFormat(formatIndex).style;
            short cIndex = sdfDocument.getFormat(formatIndex).colorIndex;
            Color color;
            // enhance version 2 with tint
            if (sdfDocument.getVersion() == (int)SDFDocument.SDF_VERSION.I_VERSION_2
                && sdfDocument.getFormat(formatIndex).tint != 100) {
                int red = sdfDocument.getColor(cIndex).R & 0xff;
                int green = sdfDocument.getColor(cIndex).G & 0xff;
                int blue = sdfDocument.getColor(cIndex).B & 0xff;

                // The tint scales each channel's distance from white, so red 200 at tint 50 gives
                // ~(int)(55 * 0.5 + 0.5) = ~28, whose low byte is 227, and tint 0 gives white.
                red = ~((int)((~red & 0xff) * sdfDocument.getFormat(formatIndex).tint / 100.0 + 0.5));
                green = ~((int)((~green & 0xff) * sdfDocument.getFormat(formatIndex).tint / 100.0 + 0.5));
                blue = ~((int)((~blue & 0xff) * sdfDocument.getFormat(formatIndex).tint / 100.0 + 0.5));

                color = Color.FromRgb((byte)red, (byte)green, (byte)blue);
            } else {
                color = sdfDocument.getColor(cIndex);
            }

            // Format sizes are scaled by `resolution / 720`, so size 120 at scale 1 and resolution
            // 96 gives a 16-unit font.
            float fontsize = (float)(scale * size * resolution / 720.0);
            FontFamily fFamily = SDFDocument.fontInstaller.getFontFamily(sdfDocument.getFontName(fontIndex));
            style = sdfDocument.getFormat(formatIndex).style;
            FontStyle fStyle;
            if ((style & (int)SDFDocument.SDF_FONT_STYLE.I_FS_ITALIC) != 0)
                fStyle = FontStyles.Italic;
            else
                fStyle = FontStyles.Normal;
            FontWeight fWeight;
            if ((style & (int)SDFDocument.SDF_FONT_STYLE.I_FS_BOLD) != 0)
                fWeight = FontWeights.Bold;
            else
                fWeight = FontWeights.Normal;
            FontStretch fStretch = FontStretches.Normal;
            Typeface typeface = new Typeface(fFamily, fStyle, fWeight, fStretch);
            GlyphTypeface glyphTypeface;
            // If the family has no usable glyph typeface, this run is skipped silently and the
            // rest of the block still draws.
            if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
                return;
            double[] advanceWidths = new double[vGlyphs.Count];
            Point[] glyphOffsets = new Point[vGlyphs.Count];
            double totalAdvanceWidth = 0;
            ushort[] glyphIndices = new ushort[vGlyphs.Count];
            for (int i = 0; i < vGlyphs.Count; ++i) {
                glyphIndices[i] = vGlyphs[i];
                advanceWidths[i] = glyphTypeface.AdvanceWidths[glyphIndices[i]] * fontsize;
                // Each offset subtracts the advance already accumulated, so glyphs land exactly at
                // their stored positions whatever the font's own widths. Y is negated because
                // glyph-run offsets grow upward.
                glyphOffsets[i] = new Point(vGlyphsPos[i].X - totalAdvanceWidth, -vGlyphsPos[i].Y);
                totalAdvanceWidth += advanceWidths[i];
            }

            GlyphRun glyphRun = new GlyphRun(
                glyphTypeface,
                0,
                false,
                fontsize,
                glyphIndices,
                new Point(x, y),
                advanceWidths,
                glyphOffsets,
                null,
                null,
                null,
                null,
                null);
            Brush brush = new SolidColorBrush(color);
            // Freezing makes the brush immutable before it is shared by the glyph run and the
            // underline pen.
            if (brush.CanFreeze)
                brush.Freeze();
            dc.DrawGlyphRun(brush, glyphRun);
            if ((style & (int)SDFDocument.SDF_FONT_STYLE.I_FS_UNDERLINE) != 0) {
                // The underline sits 0.07 em below the first glyph's baseline. Its length is the
                // summed font advance widths, not the span of the stored glyph positions.
                double underlinePosition = y
                    + vGlyphsPos[0].Y
                    + 0.07 * fontsize;
                Pen underlinePen = new Pen(brush,
                                            fontsize * glyphTypeface.UnderlineThickness);
                if (underlinePen.CanFreeze)
                    underlinePen.Freeze();
                dc.DrawLine(
                    underlinePen,
                    new Point(x + vGlyphsPos[0].X,
                                underlinePosition),
                    new Point(x + totalAdvanceWidth
                                + vGlyphsPos[0].X,
                                underlinePosition));
            }
        }
    }
}
