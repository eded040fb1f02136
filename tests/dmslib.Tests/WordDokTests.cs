/*
 * Builds a small Word document with two bookmarked paragraphs using the Open XML SDK, passes it
 * through WordDok, then reopens it with the SDK to check the result. It covers listing bookmarks
 * in document and sorted order, replacing text including a line break, inserting a table with
 * progress reporting, and the error path for a missing file. The temporary file is deleted in
 * finally whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Word;
using Xunit;

public class WordDokTests
{
    static Paragraph Bookmarked(string name, string id, string text)
    {
        // The start and end share an Id, and the run between them is the text that a replacement
        // is expected to overwrite.
        return new Paragraph(new BookmarkStart { Name = name, Id = id }, new Run(new Text(text)), new BookmarkEnd { Id = id });
    }

    [Fact]
    public void FillsBookmarksAndAddsATable()
    {
        string path = Path.Combine(Path.GetTempPath(), "worddok_" + Guid.NewGuid().ToString("N") + ".docx");
        using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            // SectionProperties must be the last child of a Word body. The test later checks that
            // the added table goes in before it.
            doc.AddMainDocumentPart().Document = new Document(new Body(Bookmarked("JobName", "1", "old"), Bookmarked("Customer", "2", "x"), new SectionProperties()));
        }
        try
        {
            var dok = new WordDok();
            string error = "";
            Assert.True(dok.OpenFile(path, false, ref error));
            Assert.Equal(new[] { "JobName", "Customer" }, dok.GetBookmarkNamesList());
            Assert.Equal(new[] { "Customer", "JobName" }, dok.GetBookmarkNamesListSorted());
            dok.ReplaceBookmarkWithText("JobName", "Frac 7");
            // The \r\n is expected to become a single Break element. InnerText ignores breaks,
            // which is why the text below reads as one word.
            dok.ReplaceBookmarkWithText("Customer", "ACME\r\nMain St");
            var table = new WordDok.Table(2, 2);
            table.cells[0, 0] = "Time"; table.cells[0, 1] = "Pressure";
            table.cells[1, 0] = "10:00"; table.cells[1, 1] = "12.5";
            double progress = 0;
            // The handler keeps only the last reported value, which must be 100 once AddTable
            // finishes.
            dok.tableProgress += p => progress = p;
            dok.AddTable(table);
            dok.SaveFile();
            dok.Close();
            Assert.Equal(100, progress);

            using (var doc = WordprocessingDocument.Open(path, false))
            {
                Body body = doc.MainDocumentPart.Document.Body;
                var paragraphs = body.Elements<Paragraph>().ToList();
                Assert.Equal("Frac 7", paragraphs[0].InnerText);
                Assert.Equal("ACMEMain St", paragraphs[1].InnerText);
                Assert.Single(paragraphs[1].Descendants<Break>());
                // Both bookmarks must survive the replacement, so the names can be filled in again
                // later.
                Assert.Equal(2, body.Descendants<BookmarkStart>().Count());
                var rows = body.Elements<Table>().Single().Elements<TableRow>().ToList();
                Assert.Equal(new[] { "Time", "Pressure", "10:00", "12.5" }, rows.SelectMany(r => r.Elements<TableCell>().Select(c => c.InnerText)).ToArray());
                Assert.IsType<SectionProperties>(body.LastChild);
            }
            // Opening a path that does not exist must return false and leave an error message.
            Assert.False(dok.OpenFile(path + ".missing", false, ref error));
            Assert.NotEqual("", error);
        }
        finally { File.Delete(path); }
    }
}
