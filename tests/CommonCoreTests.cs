/*
 * Unit tests for the shared helpers: property-code parsing, file-name rules, rule evaluation,
 * metadata save and load, reference lists with their merge and diff, BOM lines, the export
 * settings file, resource texts and the logger's error count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;
using Xunit;

public class CommonCoreTests
{
    /// <summary>
    /// CouldNotParse is 0, the enum's default, and is the value the parser tests expect for names
    /// it cannot map.
    /// </summary>
    private enum Props { CouldNotParse = 0, Name, Variable, DescriptionLang }

    /// <summary>
    /// Returns the int 42 for Id and otherwise wraps the field name in angle brackets, so an
    /// evaluated rule shows which field name reached the getter.
    /// </summary>
    private class Getter : IFieldValueGetter
    {
        public object GetFieldValue(string field) => field == "Id" ? (object)42 : "<" + field + ">";
    }

    [Fact]
    public void PropertyCodeParsing()
    {
        Assert.Equal(Props.Variable, StringUtil.GetPropertyCodeAndVariable<Props>("Variable:Project Number", out string variable));
        Assert.Equal("Project Number", variable);
        // With two outputs the text after the first colon is split again: DescriptionLang:2:fr
        // gives code 2 and variable fr, while a bare Name leaves the code null.
        Assert.Equal(Props.DescriptionLang, StringUtil.GetPropertyCodeAndVariable<Props>("DescriptionLang:2:fr", out string code, out variable));
        Assert.Equal(("2", "fr"), (code, variable));
        Assert.Equal(Props.Name, StringUtil.GetPropertyCodeAndVariable<Props>("Name", out code, out variable));
        Assert.Null(code);
        Assert.Equal(Props.CouldNotParse, StringUtil.GetPropertyCodeAndVariable<Props>("Colour", out variable));
        // A numeric string is expected to be rejected, although .NET's Enum.TryParse would accept
        // 7.
        Assert.Equal(Props.CouldNotParse, StringUtil.GetPropertyCodeAndVariable<Props>("7", out variable));
    }

    [Fact]
    public void FileNameRules()
    {
        Assert.Equal(".swe.cvd", StringUtil.GetFileExtensions(@"C:\lib\ACME_K1.swe.cvd"));
        Assert.Equal("ACME_K1", StringUtil.GetFileNameWithoutExtensions("ACME_K1.swe.cvd"));
        // The dot in 1.5 stays in the name, so the double extension is not simply everything after
        // the first dot.
        Assert.Equal("WC-3G1.5", StringUtil.GetFileNameWithoutExtensions("WC-3G1.5.swe.cvd"));
        Assert.Equal("A_B.proj.tewzip", StringUtil.MakeValidFileName("A/B.proj.tewzip"));
        Assert.Matches(StringUtil.ConvertWildcardToRegexp("*.xls"), "report.xls");
        // The wildcard regex must match to the end of the name: *.xls matches report.xls but not
        // report.xlsx.
        Assert.DoesNotMatch(StringUtil.ConvertWildcardToRegexp("*.xls"), "report.xlsx");
    }

    [Fact]
    public void RuleEvaluation()
    {
        var evaluator = new RuleEvaluator(new Dictionary<string, object> { { "PROJECT", new Getter() }, { "BOOK", null }, { "GLOBAL_BOM", new BomBase() } });
        // Traced: [PROJECT.Name] gives <Name>, [BOOK.Tag] gives an empty string because BOOK is
        // null, and [PROJECT.Variable:No] gives <Variable:No>, so the result is
        // <Name>_-<Variable:No>.
        Assert.Equal("<Name>_-<Variable:No>", evaluator.EvaluateRule("[PROJECT.Name]_[BOOK.Tag]-[PROJECT.Variable:No]"));
        // With true a rule that is one token keeps the getter's raw value, the int 42, rather than
        // a string.
        Assert.Equal(42, evaluator.EvaluateRule("[PROJECT.Id]", true));
        Assert.Equal("Fixed", evaluator.EvaluateRule("Fixed"));
        Assert.Null(evaluator.EvaluateRule(null));
        Assert.Throws<ArgumentException>(() => evaluator.EvaluateRule("[FOLDER.Name]"));
        // A root that is not in the dictionary and a root holding a BomBase both throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => evaluator.EvaluateRule("[GLOBAL_BOM.Name]"));
        // Only tokens of the named root lose their brackets and prefix; the BOOK token is left as
        // written.
        Assert.Equal("Name_[BOOK.Tag]", RuleEvaluator.FormatRule("[PROJECT.Name]_[BOOK.Tag]", "PROJECT"));
    }

    [Fact]
    public void MetadataRoundTrip()
    {
        var file = Path.GetTempFileName();
        var metadata = new Metadata();
        metadata.SetValue("Project", "SweID", "7");
        metadata.SetValue("Part_0", "Manufacturer", "ACME & Co");
        metadata.Save(file);
        var loaded = new Metadata();
        loaded.Load(file);
        File.Delete(file);
        // The two sections written come back as two keys, and the ampersand survives the save; a
        // key never set reads back as null.
        Assert.Equal(2, loaded.container.Keys.Count);
        Assert.Equal("ACME & Co", loaded.GetValue("Part_0", "Manufacturer"));
        Assert.Null(loaded.GetValue("Project", "EpdmFileID"));
    }

    [Fact]
    public void ReferencesMergeAndDiff()
    {
        var pdm = new FileReferenceList();
        pdm.AddReference(new FileReference { FileRefID = "1", Quantity = 1 });
        pdm.AddReference(new FileReference { FileRefID = "2", Quantity = 1 });
        var cad = new FileReferenceList();
        cad.AddReference(new FileReference { FileRefID = "2", Quantity = 2 });
        var more = new FileReferenceList();
        more.AddReference(new FileReference { FileRefID = "2", Quantity = 5 });
        more.AddReference(new FileReference { FileRefID = "3", Quantity = 1 });
        cad.MergeWith(more);
        // Merging leaves the existing reference 2 at quantity 2 rather than taking or adding the
        // 5, while reference 3 is taken over from the other list.
        Assert.Equal(2.0, cad.FindReference("2").Quantity);

        // pdm holds 1 and 2 at quantity 1, cad holds 2 at quantity 2 and 3: so 1 is removed, 2 is
        // changed only, and 3 is both added and missing.
        var diff = new FileReferenceDiffList(pdm, cad).DiffList;
        Assert.True(diff.Find(d => d.OriginalReference?.FileRefID == "1").Removed);
        var changed = diff.Find(d => d.ModifiedReference?.FileRefID == "2");
        Assert.True(changed.Changed && !changed.Added && !changed.Removed);
        var added = diff.Find(d => d.ModifiedReference?.FileRefID == "3");
        Assert.True(added.Added && added.Missing);

        pdm.Clear();
        pdm.CopyFrom(cad);
        // After Clear and CopyFrom the two lists hold the same references, so their diff reports
        // no change.
        Assert.False(new FileReferenceDiffList(pdm, cad).Changed);
    }

    [Fact]
    public void BomLinesAndDiff()
    {
        var eda = new BomBase();
        foreach (var location in new[] { "L1", "L2" })
        {
            var line = new BomLine { Manufacturer = "ACME ", Reference = "K1", Location = location, Quantity = 1 };
            line.FileRefID = line.GetUniqueID();
            eda.AddBomLine(line);
        }
        // The trailing space of the manufacturer is dropped and the parts are joined with an
        // underscore, giving ACME_K1.
        Assert.Equal("ACME_K1", eda.Lines[0].FileRefID);
        var quantities = eda.ToQuantityBom();
        Assert.Single(quantities.Lines);
        // The two lines share ACME_K1, so the quantity BOM folds them into one line of quantity 2.
        Assert.Equal(2.0, quantities.Lines[0].Quantity);
        Assert.IsType<BomLine>(new BomBase(null).NewReference());

        var diff = new BomDiffBase(null, eda);
        Assert.True(diff.Changed);
        // A diff against a null original still sums the two lines, so its first entry carries
        // quantity 2.
        Assert.Equal(2.0, diff.DiffList[0].ModifiedReference.Quantity);
    }

    [Fact]
    public void ExportSettingsFile()
    {
        var config = new PDMConfig();
        // The settings file is read from the folder the test assembly runs in; a key it lacks
        // reads as an empty string.
        config.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdmConfig.conf"));
        Assert.Equal("electrical_projects", config.GetProperty("PdmConfig", "ProjectPath"));
        Assert.Equal("Archive", config.GetProperty(PDMConfig.ARCHIVE_SECTION, PDMConfig.SUBDIR));
        Assert.Equal("", config.GetProperty("PdmConfig", "Missing"));
        config.SetTewzipExport(false);
        config.SetDrawingsFormat(false);
        config.SetDWG_DXF_Version("21");
        var file = Path.GetTempFileName();
        config.SaveToFile(file);
        var saved = new PDMConfig();
        saved.LoadFromFile(file);
        File.Delete(file);
        // After saving and reloading, the three setters show up as Export 0, Format DXF and
        // Version 21, and the PDF subfolder is kept.
        Assert.Equal("0", saved.GetProperty(PDMConfig.ARCHIVE_SECTION, "Export"));
        Assert.Equal("DXF", saved.GetProperty(PDMConfig.DWG_SECTION, "Format"));
        Assert.Equal("21", saved.GetProperty(PDMConfig.DWG_SECTION, "Version"));
        Assert.Equal("PDF", saved.GetProperty(PDMConfig.PDF_SECTION, PDMConfig.SUBDIR));
    }

    [Fact]
    public void ResourceTextsAndExceptions()
    {
        // The resource text takes the argument as its parameter and an unknown key gives null;
        // WarningException turns a key into its text, while IntegrationException keeps a text that
        // is not a key unchanged.
        Assert.Equal("The file C:\\a.txt cannot be checked out.", ResourceHelper.GetResourceString("FileCannotCheckout", "C:\\a.txt"));
        Assert.Null(ResourceHelper.GetResourceString("NoSuchKey"));
        Assert.Equal("No project is open in the electrical application.", new WarningException("SweNoActiveProject").Message);
        Assert.Equal("Cannot connect: no vault", new IntegrationException("Cannot connect: no vault").Message);
    }

    [Fact]
    public void ErrorsAreCountedOverAllLoggers()
    {
        var before = LogManager.GetLogger("module").ErrorsCount;
        LogManager.GetLogger("epdm").Error("failed");
        // The count is shared between loggers: an error logged through epdm raises the count read
        // through module.
        Assert.Equal(before + 1, LogManager.GetLogger("module").ErrorsCount);
        Assert.True(File.Exists(LogManager.GetLogger("module").FileName));
    }
}
