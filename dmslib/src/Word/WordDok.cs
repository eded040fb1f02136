// Report documents (.docx) from templates with bookmarks, written with DocumentFormat.OpenXml.
// Showing a document (OpenFile with visible = true) and ExportAsPDF need the Word program, which can't be had here:
// the document is then only opened as with visible = false, and ExportAsPDF writes no PDF file (callers check File.Exists).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Word
{
    public class WordDok
    {
        /// <summary>
        /// Receives the percentage of table rows added so far.
        /// </summary>
        public delegate void TableProgress(double progress);
        public event TableProgress tableProgress;

        public class Table
        {
            public string[,] cells;
            public string[] tags;
            public float[] columnWidths;
            /// <summary>
            /// Entries left null are aligned left; the header row is always centered.
            /// </summary>
            public Enum[] dataHorizontalAlignments; // HorizontalAlignment values (by name: Left, Center, Right, Stretch)

            /// <summary>
            /// Every per-column array is sized to the column count, and AddTable reads them by
            /// column index.
            /// </summary>
            public Table(int rows, int columns)
            {
                cells = new string[rows, columns];
                tags = new string[columns];
                columnWidths = new float[columns];
                dataHorizontalAlignments = new Enum[columns];
            }
        }

        string path;
        MemoryStream stream;
        WordprocessingDocument doc;

        /// <summary>
        /// Every use of Body needs a document opened by OpenFile and not yet closed.
        /// </summary>
        Body Body => doc.MainDocumentPart.Document.Body;

        public bool OpenFile(string path, bool visible, ref string error)
        {
            try
            {
                stream = new MemoryStream();
                // The file is copied into memory, so it is not held open and changes reach the
                // disk only through SaveFile.
                using (FileStream fs = File.OpenRead(path)) fs.CopyTo(stream);
                doc = WordprocessingDocument.Open(stream, true);
                this.path = path;
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                // Resets the fields, so a failed open leaves no half-open document behind.
                Close();
                return false;
            }
        }

        public void SaveFile()
        {
            if (doc == null) return;
            // Save flushes the package into the memory stream, whose bytes then overwrite the file
            // passed to OpenFile.
            doc.Save();
            File.WriteAllBytes(path, stream.ToArray());
        }

        public void Close()
        {
            // After this, doc is null: SaveFile does nothing, and the other document methods
            // cannot be used until OpenFile succeeds again.
            doc?.Dispose();
            doc = null;
            stream = null;
        }

        // Stand-in (needs Word): no PDF is written.
        public void ExportAsPDF(string path, bool b)
        {
        }

        // In document order; hidden bookmarks (names starting with '_', e.g. _GoBack) are left out.
        public List<string> GetBookmarkNamesList()
        {
            // Distinct keeps the first occurrence of each name, so document order is preserved.
            return doc.MainDocumentPart.Document.Descendants<BookmarkStart>().Select(x => x.Name?.Value)
                .Where(n => !string.IsNullOrEmpty(n) && !n.StartsWith("_")).Distinct().ToList();
        }

        public List<string> GetBookmarkNamesListSorted()
        {
            List<string> list = GetBookmarkNamesList();
            // Ordinal sorting puts uppercase before lowercase, so "B" comes before "a".
            list.Sort(StringComparer.Ordinal);
            return list;
        }

        // The text goes between the bookmark's start and end, which stay, so the bookmark can be filled again.
        public void ReplaceBookmarkWithText(string bookmark, string text)
        {
            BookmarkStart start = doc.MainDocumentPart.Document.Descendants<BookmarkStart>().FirstOrDefault(x => x.Name == bookmark);
            if (start == null) return;
            BookmarkEnd end = doc.MainDocumentPart.Document.Descendants<BookmarkEnd>().FirstOrDefault(x => x.Id == start.Id);
            RunProperties format = null;
            // Old runs are removed only when start and end share a parent; otherwise the new text
            // goes after the start and nothing is removed.
            if (end != null && end.Parent == start.Parent)
            {
                for (OpenXmlElement e = start.NextSibling(); e != null && e != end; )
                {
                    OpenXmlElement next = e.NextSibling();
                    if (e is Run r)
                    {
                        // The formatting of the first removed run that has any is copied onto the
                        // new run, so the text keeps the bookmark's look.
                        if (format == null && r.RunProperties != null) format = (RunProperties)r.RunProperties.CloneNode(true);
                        r.Remove();
                    }
                    e = next;
                }
            }
            Run run = new Run();
            if (format != null) run.Append(format);
            // Each line becomes its own text element, and lines are separated by breaks; with null
            // text the run holds one empty text element.
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.Append(new Break());
                // Preserve keeps leading and trailing spaces, which Word would otherwise drop.
                run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            start.InsertAfterSelf(run);
        }

        void Append(OpenXmlElement element)
        {
            // The body's final section properties must stay its last child, so new content goes
            // before them.
            SectionProperties sect = Body.Elements<SectionProperties>().LastOrDefault();
            if (sect != null) sect.InsertBeforeSelf(element);
            else Body.Append(element);
        }

        long TextWidthEmu()
        {
            SectionProperties sect = Body.Elements<SectionProperties>().LastOrDefault();
            PageSize size = sect?.GetFirstChild<PageSize>();
            PageMargin margin = sect?.GetFirstChild<PageMargin>();
            // Page width minus both margins, in twips, with fixed fallbacks when the section gives
            // no values. Example: with no section, 11906 - 1417 - 1417 = 9072 twips, times 635 EMU
            // per twip = 5760720 EMU.
            long twips = (size?.Width?.Value ?? 11906) - (margin?.Left?.Value ?? 1417) - (margin?.Right?.Value ?? 1417);
            return twips * 635;
        }

        public void AddSpace(int points)
        {
            // After is given in twentieths of a point, so 6 points become "120"; the exact line
            // height of 20 twips keeps the empty paragraph about one point tall.
            Append(new Paragraph(new ParagraphProperties(new SpacingBetweenLines { Before = "0", After = (points * 20).ToString(), Line = "20", LineRule = LineSpacingRuleValues.Exact })));
        }

        // The picture is shown at its pixel size divided by scale, at most as wide as the text; rotate turns it by 90 degrees.
        public void AddPicture(string path, bool rotate = false, double scale = 1)
        {
            ImagePart part = doc.MainDocumentPart.AddImagePart(ImagePartType.Png);
            long w, h, max = TextWidthEmu();
            using (var img = System.Drawing.Image.FromFile(path))
            using (var ms = new MemoryStream())
            {
                // The image is rotated before it is measured, so width and height below are the
                // rotated ones.
                if (rotate) img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                part.FeedData(ms);
                // 9525 EMU per pixel at 96 DPI; a scale of zero or less counts as 1. Example: 800
                // px at scale 2 gives 400 × 9525 = 3810000 EMU.
                w = (long)(img.Width * 9525 / (scale > 0 ? scale : 1));
                h = (long)(img.Height * 9525 / (scale > 0 ? scale : 1));
            }
            // Wider pictures shrink to the text width, and the height shrinks by the same ratio to
            // keep the aspect.
            if (w > max) { h = h * max / w; w = max; }
            // Drawing ids must be unique in the document, so this takes the highest existing id
            // plus one; the first picture gets 1.
            uint id = doc.MainDocumentPart.Document.Descendants<DW.DocProperties>().Select(d => d.Id?.Value ?? 0u).DefaultIfEmpty(0u).Max() + 1;
            var pic = new PIC.Picture(
                new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = Path.GetFileName(path) }, new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = doc.MainDocumentPart.GetIdOfPart(part) }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = w, Cy = h }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
            var inline = new DW.Inline(
                new DW.Extent { Cx = w, Cy = h },
                new DW.EffectExtent { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                new DW.DocProperties { Id = id, Name = "Picture " + id },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(pic) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 };
            Append(new Paragraph(new Run(new Drawing(inline))));
        }

        // Row 0 is the header (bold, repeated on each page); column widths are in screen pixels (1/96 inch).
        public void AddTable(Table table)
        {
            int rows = table.cells.GetLength(0), columns = table.cells.GetLength(1);
            var t = new DocumentFormat.OpenXml.Wordprocessing.Table();
            // Size 4 is in eighths of a point, so every border is a single half-point line.
            var border = new Func<BorderType, BorderType>(b => { b.Val = BorderValues.Single; b.Size = 4; return b; });
            t.Append(new TableProperties(new TableBorders(border(new TopBorder()), border(new LeftBorder()), border(new BottomBorder()),
                border(new RightBorder()), border(new InsideHorizontalBorder()), border(new InsideVerticalBorder())),
                new TableLayout { Type = TableLayoutValues.Fixed }));
            var grid = new TableGrid();
            // Pixels (1/96 inch) times 15 give twips (1/1440 inch). Example: 100 px becomes
            // "1500".
            for (int c = 0; c < columns; c++) grid.Append(new GridColumn { Width = ((int)(table.columnWidths[c] * 15)).ToString() });
            t.Append(grid);
            for (int r = 0; r < rows; r++)
            {
                var row = new TableRow();
                // The header flag makes Word repeat row 0 at the top of each page.
                if (r == 0) row.Append(new TableRowProperties(new TableHeader()));
                for (int c = 0; c < columns; c++)
                {
                    string a = table.dataHorizontalAlignments[c]?.ToString();
                    var just = r == 0 || a == "Center" ? JustificationValues.Center : a == "Right" ? JustificationValues.Right : JustificationValues.Left;
                    var run = new Run(new Text(table.cells[r, c] ?? "") { Space = SpaceProcessingModeValues.Preserve });
                    if (r == 0) run.PrependChild(new RunProperties(new Bold()));
                    row.Append(new TableCell(new TableCellProperties(new TableCellWidth { Width = ((int)(table.columnWidths[c] * 15)).ToString(), Type = TableWidthUnitValues.Dxa }),
                        new Paragraph(new ParagraphProperties(new Justification { Val = just }), run)));
                }
                t.Append(row);
                // Raised once per row. Example: 4 rows report 25, 50, 75 and 100; a table with no
                // rows raises nothing.
                tableProgress?.Invoke(100.0 * (r + 1) / rows);
            }
            Append(t);
        }
    }
}
