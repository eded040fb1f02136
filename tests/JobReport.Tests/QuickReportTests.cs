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

    static Paragraph Mark(string label, string name, string id)
    {
        return new Paragraph(new Run(new Text(label)), new BookmarkStart { Name = name, Id = id }, new BookmarkEnd { Id = id });
    }

    [Fact]
    public void QuickReport_FillsTheCopiedTemplateAndAppendsTheChartPicture()
    {
        string template = Path.Combine(dir, "Quick.docx");
        using (var doc = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            doc.AddMainDocumentPart().Document = new Document(new Body(Mark("Job: ", SpecialBookmarks.JOB_NAME, "1"), Mark("Start: ", SpecialBookmarks.JOB_START, "2"), new SectionProperties()));
        // 2×1 px PNG, as DataViewer writes it for a chart window (chv…png).
        string png = Path.Combine(dir, "chv1.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg=="));

        // btnNext_Click: report folder, template copied under the job's name.
        var settings = new JobReportSettings();
        settings.CreateReportDirectories(Path.Combine(dir, "ReportsTemp"), "J1", "Frac: 7", false);
        string report = Path.Combine(settings.CurrentReportDirectoryPath, JobReportSettings.ConvertJobName("Frac: 7") + ".docx");
        File.Copy(template, report, true);
        Assert.Equal("J1_Frac_ 7", Path.GetFileName(settings.CurrentReportDirectoryPath));

        // CreateQuickJobReport: every bookmark replaced, then each window's picture and a spacer; saved, closed.
        var dok = new WordDok();
        string error = "";
        Assert.True(dok.OpenFile(report, false, ref error), error);
        foreach (string name in dok.GetBookmarkNamesListSorted())
            dok.ReplaceBookmarkWithText(name, name == SpecialBookmarks.JOB_NAME ? "Frac: 7" : "01.02.2024 10:00:00");
        dok.AddPicture(png, false, 1.0);
        dok.AddSpace(20);
        dok.SaveFile();
        dok.Close();

        using (var doc = WordprocessingDocument.Open(report, false))
        {
            var body = doc.MainDocumentPart.Document.Body;
            var paragraphs = body.Elements<Paragraph>().ToList();
            Assert.Equal(new[] { "Job: Frac: 7", "Start: 01.02.2024 10:00:00", "", "" }, paragraphs.Select(p => p.InnerText));
            var extent = paragraphs[2].Descendants<DW.Extent>().Single();
            Assert.Equal(new long[] { 2 * 9525, 9525 }, new[] { extent.Cx.Value, extent.Cy.Value });
            Assert.Single(doc.MainDocumentPart.ImageParts);
            Assert.IsType<SectionProperties>(body.LastChild);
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

    [Fact]
    public void Settings_KeepOneTemplatePerModeAndWindowFilesAreCfg()
    {
        var settings = new JobReportSettings { ExtendedReport = false, TemplateFilePath = @"T/Quick.docx" };
        settings.ExtendedReport = true;
        settings.TemplateFilePath = @"T/Long report.docx";
        string path = Path.Combine(dir, Constants.JOBREPORT_SETTINGSFILE);
        Serialization.SerializeObject(path, settings);
        var read = Serialization.DeserializeObject<JobReportSettings>(path);
        Assert.Equal("Long report", read.TemplateFilename);
        read.ExtendedReport = false;
        Assert.Equal("Quick", read.TemplateFilename);

        var mainData = new MainData { mainDirectoryPath = dir };
        Assert.Matches(@"^dgv\d{17}\.cfg$", Serialization.GetFilename(mainData, "dgv"));
    }
}
