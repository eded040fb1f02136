/*
 * Builds a quick job report and reads the .docx back with the Open XML SDK. The first test creates
 * the report folder and an empty document named after the job, then appends one chart PNG and a
 * spacer through WordDok. It then checks the picture's size and the spacing in the saved file. The
 * second test opens the shipped template and requires every bookmark in it to be one that
 * SpecialBookmarks recognizes.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using dmslib;
using Word;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

// JobReport builds its reports inside MainWindow (a WPF window: CreateQuickJobReport, OpenProgramAndAddToReport),
// which can't load here; these tests take the same steps through the dmslib pieces it calls.
public class QuickReportTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "jobreport_" + Guid.NewGuid().ToString("N"));

    public QuickReportTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

    [Fact]
    public void QuickReport_AppendsTheChartPictureInTheJobsReportFolder()
    {
        // 2×1 px PNG, as DataViewer writes it for a chart window (chv…png).
        string png = Path.Combine(dir, "chv1.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg=="));

        // btnNext_Click: report folder, the template's copy under the job's name.
        var settings = new JobReportSettings();
        // The asserted folder name joins the job id and the converted job name with an underscore,
        // with the colon turned into an underscore and the space kept.
        settings.CreateReportDirectories(Path.Combine(dir, "ReportsTemp"), "J1", "Frac: 7", false);
        string report = Path.Combine(settings.CurrentReportDirectoryPath, JobReportSettings.ConvertJobName("Frac: 7") + ".docx");
        // The body starts with only section properties, so the two paragraphs counted later are
        // exactly the picture and the spacer.
        using (var doc = WordprocessingDocument.Create(report, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            doc.AddMainDocumentPart().Document = new Document(new Body(new SectionProperties()));
        Assert.Equal("J1_Frac_ 7", Path.GetFileName(settings.CurrentReportDirectoryPath));

        // CreateQuickJobReport: each window's picture and a spacer; saved, closed.
        var dok = new WordDok();
        string error = "";
        Assert.True(dok.OpenFile(report, false, ref error), error);
        dok.AddPicture(png, false, 1.0);
        dok.AddSpace(20);
        dok.SaveFile();
        dok.Close();

        using (var doc = WordprocessingDocument.Open(report, false))
        {
            var paragraphs = doc.MainDocumentPart.Document.Body.Elements<Paragraph>().ToList();
            Assert.Equal(2, paragraphs.Count);
            var extent = paragraphs[0].Descendants<DW.Extent>().Single();
            // Extents are in EMU, 9525 per pixel at 96 DPI, so the 2×1 px picture at scale 1.0
            // measures 19050 by 9525.
            Assert.Equal(new long[] { 2 * 9525, 9525 }, new[] { extent.Cx.Value, extent.Cy.Value });
            Assert.Single(doc.MainDocumentPart.ImageParts);
            // Spacing after is in twentieths of a point, so AddSpace(20) is expected as 400.
            Assert.Equal("400", paragraphs[1].Descendants<SpacingBetweenLines>().Single().After.Value);
        }
    }

    [Fact]
    public void ShippedTemplate_HoldsOnlyBookmarksTheReportFills()
    {
        var dok = new WordDok();
        string error = "";
        Assert.True(dok.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Constants.JOBREPORT_QUICK_JOB_REPORT_TEMPLATE), false, ref error), error);
        var names = dok.GetBookmarkNamesList();
        dok.Close();
        var special = new SpecialBookmarks(null);
        Assert.Equal(6, names.Count);
        Assert.All(names, n => Assert.True(special.CheckIfIsSpecialBookmark(n), n));
    }
}
