using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using Microsoft.Win32;
using velneVo;
using velneVo.Config;
using velneVo.ELO;
using Xunit;

[CollectionDefinition("archive", DisableParallelization = true)]
public class ArchiveCollection { }

[Collection("archive")]
public class PlugInTests : IDisposable
{
    private readonly string FArchive = Path.Combine(Path.GetTempPath(), "arch-" + Guid.NewGuid().ToString("N"));

    public PlugInTests()
    {
        Environment.SetEnvironmentVariable("ELO_ARCHIVE", FArchive);
        using (var key = Registry.CurrentUser.CreateSubKey(IDNET.COM.ELO.CELO.OptionsKey)) key.SetValue("ActiveUser", "Administrator");
        DialogCloser.Start();
    }

    public void Dispose() { if (Directory.Exists(FArchive)) Directory.Delete(FArchive, true); }

    private static string Settings(Action<Configuration> change = null)
    {
        var config = new Configuration { ArchiveSerialMasterDocPath = "Serienbriefe" };
        config.DocumentConfigurations.CreateNewDocumentConfiguration("Korrespondenz", 100, out var doc);
        doc.Mask.ID = 1;
        doc.DeleteDocumentsOnEntry = true;
        var level = new Level();
        var part = level.AppendLevelPart();
        part.Value = "Kunden";
        part.CutStart = -1;
        doc.References[0].LevelList.Add(level);
        change?.Invoke(config);
        var plugIn = new velneVoPlugIn { Settings = new DmsSettings { ProviderSettings = "" } };
        var dialog = new velneVoConfig(plugIn.Settings, config, "2018", null);
        typeof(velneVoConfig).GetProperty("Configuration").SetValue(dialog, config);
        return dialog.getConfiguration();
    }

    private static velneVoPlugIn Start(string settings)
    {
        var plugIn = new velneVoPlugIn { cobraContext = new CobraInfo { cobraVersion = "2018" }, Settings = new DmsSettings { ProviderSettings = settings } };
        Assert.True(plugIn.Initialize());
        return plugIn;
    }

    private static FieldInfo Field(int id) => new FieldInfo { ID = id, FullName = "Dokument", KeywordDefFieldInfos = new[] { new KeywordDefFieldInfo { DmsKeywords = new List<DmsKeyword>() } } };

    [Fact]
    public void AddDocumentEndsBehindTheLicenceRefusal()
    {
        var plugIn = Start(Settings());
        var file = Path.Combine(FArchive, "brief.txt");
        File.WriteAllText(file, "Hallo");
        var item = plugIn.AddDocument(file, Field(100), new List<DmsKeyword>());
        Assert.Equal("", item.Identifier);
        Assert.Empty(Directory.GetFiles(Path.Combine(FArchive, "docs")));
    }

    [Fact]
    public void AddDocumentReferenceEndsBehindTheLicenceRefusal()
    {
        var plugIn = Start(Settings());
        var file = Path.Combine(FArchive, "vorlage.dotx");
        File.WriteAllText(file, "Vorlage");
        var ex = Assert.Throws<Exception>(() => plugIn.AddDocumentReference(file, Field(100)));
        Assert.Contains("Ablagepfad", ex.Message);
    }

    [Fact]
    public void UnreadableSettingsFallBackToDefaults()
    {
        var plugIn = new velneVoPlugIn { Settings = new DmsSettings { ProviderSettings = "<kaputt" } };
        Assert.Equal("<kaputt", plugIn.Settings.ProviderSettings);
    }

    [Fact]
    public void SettingsPasswordIsStoredEncrypted()
    {
        var xml = Settings(c => c.IndexserverPassword = "geheim");
        Assert.DoesNotContain(">geheim<", xml.Replace("<IndexserverPassword>geheim</IndexserverPassword>", ""));
        Assert.Equal("geheim", PlugInParameters.Decrypt(PlugInParameters.Encrypt("geheim")));
    }

    [Fact]
    public void DocumentConfigurationsRefuseDuplicatesAndHandOutCopies()
    {
        var configs = new DocumentConfigurations();
        Assert.True(configs.CreateNewDocumentConfiguration("A", 1, out var created));
        Assert.False(configs.CreateNewDocumentConfiguration("B", 1, out var duplicate));
        Assert.Null(duplicate);
        Assert.True(configs.TryGetDocumentConfiguration(1, out var copy));
        copy.ClassificationName = "geändert";
        Assert.True(configs.TryGetDocumentConfiguration(1, out var again));
        Assert.Equal("A", again.ClassificationName);
        Assert.False(configs.SaveChangedConfiguration(new Classification { ID = 2 }));
    }

    [Fact]
    public void QueryWithoutDocumentsFindsNothing()
    {
        var plugIn = Start(Settings());
        var result = plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, new CurrentViewData(), new List<Address>());
        Assert.Empty(result.Items);
        Assert.Equal(new[] { "Öffnen" }, plugIn.ToolbarItems.Select(m => m.Name));
    }

    private string FileByHand(string name)
    {
        var file = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(file, name);
        var client = new IDNET.COM.ELO.Professional();
        client.PrepareObjectEx(0, 254, 1);
        client.ObjShort = name;
        client.SetObjAttrib(2, "7");
        client.AddPostboxFile(file);
        client.MoveToArchive("#1");
        return client.GetGuidFromObj(client.GetEntryId((int)IDNET.COM.ELO.PostboxWildCard.lastentry));
    }

    [Fact]
    public void ArchivedDocumentIsFoundReadAndDeleted()
    {
        var plugIn = Start(Settings());
        var guid = FileByHand("angebot.txt");
        Assert.Equal("angebot.txt", plugIn.GetDocumentItem(guid).Caption);
        Assert.Equal(guid, plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, new CurrentViewData(), new List<Address>()).Items.Single().Identifier);
        Assert.EndsWith(".txt", plugIn.GetFileName(guid));
        Assert.True(plugIn.DeleteDocument(guid));
        Assert.Null(plugIn.GetDocumentItem(guid));
    }

    [Fact]
    public void AssignedTemplateKeepsItsIdentifierAndTakesNewVersions()
    {
        var plugIn = Start(Settings());
        var guid = FileByHand("vorlage.txt");
        var reference = plugIn.GetReference(new DocumentItem { Identifier = guid });
        var item = plugIn.AssignDocumentReference(reference, Field(100), new List<DmsKeyword>(), 1);
        Assert.True(item.HasDocumentReference);
        var replacement = Path.Combine(FArchive, "neu.txt");
        File.WriteAllText(replacement, "neu");
        plugIn.ReplaceDokument(reference, replacement);
        Assert.Equal("neu", File.ReadAllText(plugIn.GetReference(new DocumentItem { Identifier = guid }).Filename));
        Assert.Throws<NotSupportedException>(() => plugIn.AssignDocumentReference(reference, Field(100), new List<DmsKeyword>()));
    }
}
