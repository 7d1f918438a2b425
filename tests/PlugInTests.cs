/*
 * Exercises the velneVo plug-in against ELO clients and a temporary archive folder. Each test
 * builds provider settings with Settings, starts a plug-in with Start, archives documents with
 * FileByHand and then checks what the plug-in reports or changes. The constructor points
 * ELO_ARCHIVE at a fresh folder, writes the active user into the registry and starts DialogCloser,
 * and Dispose deletes the folder again. Modal dialogs are answered through Answer, which sets the
 * static DialogCloser.Answer for one job only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using Microsoft.Win32;
using velneVo;
using velneVo.Config;
using velneVo.ELO;
using Xunit;

/// <summary>
/// The tests in this collection run one after another, because they share the ELO_ARCHIVE variable,
/// the registry value and the static DialogCloser.Answer, and parallel runs would overwrite each
/// other's setup.
/// </summary>
[CollectionDefinition("archive", DisableParallelization = true)]
public class ArchiveCollection { }

[Collection("archive")]
public class PlugInTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own folder, named
    /// with a new GUID without dashes.
    /// </summary>
    private readonly string FArchive = Path.Combine(Path.GetTempPath(), "arch-" + Guid.NewGuid().ToString("N"));

    public PlugInTests()
    {
        // The variable is set for the whole process and never reset, so each new instance replaces
        // the previous test's value. The tests later look inside FArchive, for example in its docs
        // subfolder.
        Environment.SetEnvironmentVariable("ELO_ARCHIVE", FArchive);
        // CreateSubKey opens the key, or creates it if it is missing, and the using block closes
        // it again after ActiveUser is written.
        using (var key = Registry.CurrentUser.CreateSubKey(IDNET.COM.ELO.CELO.OptionsKey)) key.SetValue("ActiveUser", "Administrator");
        // Started for every test. What happens to a given dialog is chosen per job through Answer.
        DialogCloser.Start();
    }

    /// <summary>
    /// Deletes the archive recursively, and skips the delete when the folder was never created.
    /// </summary>
    public void Dispose() { if (Directory.Exists(FArchive)) Directory.Delete(FArchive, true); }

    /// <summary>
    /// Builds settings text with one document configuration, "Korrespondenz" for field 100 with
    /// mask 1 and delete on entry, whose first reference holds one folder level with the fixed part
    /// "Kunden". The optional change runs last, so a test can adjust this base or add
    /// configurations to it.
    /// </summary>
    private static string Settings(Action<Configuration, Classification> change = null)
    {
        var config = new Configuration { ArchiveSerialMasterDocPath = "Serienbriefe" };
        config.DocumentConfigurations.CreateNewDocumentConfiguration("Korrespondenz", 100, out var doc);
        doc.Mask.ID = 1;
        doc.DeleteDocumentsOnEntry = true;
        var level = new Level();
        var part = level.AppendLevelPart();
        part.Value = "Kunden";
        part.CutStart = -1;
        // Indexing References[0] relies on a new document configuration already holding at least
        // one reference.
        doc.References[0].LevelList.Add(level);
        change?.Invoke(config, doc);
        var plugIn = new velneVoPlugIn { Settings = new DmsSettings { ProviderSettings = "" } };
        var dialog = new velneVoConfig(plugIn.Settings, config, "2018", null);
        // Sets Configuration through reflection, replacing what the dialog built from the empty
        // provider settings, so that getConfiguration returns the configuration made here.
        typeof(velneVoConfig).GetProperty("Configuration").SetValue(dialog, config);
        return dialog.getConfiguration();
    }

    /// <summary>
    /// Fails the test unless Initialize returns true. Even the test with unreadable settings text
    /// expects true here.
    /// </summary>
    private static velneVoPlugIn Start(string settings)
    {
        var plugIn = new velneVoPlugIn { cobraContext = new CobraInfo { cobraVersion = "2018" }, Settings = new DmsSettings { ProviderSettings = settings } };
        Assert.True(plugIn.Initialize());
        return plugIn;
    }

    /// <summary>
    /// Tests pass 100 for the configuration that Settings creates and 101 for one they add
    /// themselves. All keywords go into a single KeywordDefFieldInfo.
    /// </summary>
    private static FieldInfo Field(int id, params DmsKeyword[] keywords) => new FieldInfo { ID = id, FullName = "Dokument", KeywordDefFieldInfos = new[] { new KeywordDefFieldInfo { DmsKeywords = keywords.ToList() } } };

    /// <summary>
    /// The finally block clears the handler even when the job throws, so a failed assertion doesn't
    /// leave it in place for the next test.
    /// </summary>
    private static void Answer(Action<Form> answer, Action job)
    {
        DialogCloser.Answer = answer;
        try { job(); } finally { DialogCloser.Answer = null; }
    }

    /// <summary>
    /// Parses the settings XML back into a Configuration, so a test can inspect what the dialog
    /// wrote.
    /// </summary>
    private static Configuration Read(string settings) => (Configuration)new System.Runtime.Serialization.DataContractSerializer(typeof(Configuration)).ReadObject(System.Xml.XmlReader.Create(new StringReader(settings)));

    /// <summary>
    /// Searches all nested controls. Single throws unless exactly one control has this name.
    /// </summary>
    private static Control Find(Form form, string name) => form.Controls.Find(name, true).Single();

    // Clicked after the closer's tick has returned, so a dialog the click opens gets answered too.
    private static void Click(Form form, string name) => form.BeginInvoke((Action)((Button)Find(form, name)).PerformClick);

    [Fact]
    public void AddDocumentEndsBehindTheLicenceRefusal()
    {
        var plugIn = Start(Settings());
        var file = Path.Combine(FArchive, "brief.txt");
        File.WriteAllText(file, "Hallo");
        // AddDocument still returns an item, but with an empty Identifier. Directory.GetFiles
        // throws when docs doesn't exist, so the folder must exist and stay empty.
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
        // Assert.Throws<Exception> requires exactly Exception, not a subclass. The message must
        // name the Ablagepfad.
        var ex = Assert.Throws<Exception>(() => plugIn.AddDocumentReference(file, Field(100)));
        Assert.Contains("Ablagepfad", ex.Message);
    }

    [Fact]
    public void UnreadableSettingsFallBackToDefaults()
    {
        // "<kaputt" isn't XML. Initialize must still succeed, keep the raw text as
        // ProviderSettings, and read an archived document.
        var plugIn = Start("<kaputt");
        Assert.Equal("<kaputt", plugIn.Settings.ProviderSettings);
        Assert.Equal("ohne.txt", plugIn.GetDocumentItem(FileByHand("ohne.txt")).Caption);
    }

    [Fact]
    public void SettingsPasswordIsStoredEncrypted()
    {
        var xml = Settings((c, d) => c.IndexserverPassword = "geheim");
        // The plain password must not appear in the serialised text, yet Read recovers it, so
        // serialising encrypts the password and reading decrypts it.
        Assert.DoesNotContain("geheim", xml);
        Assert.Equal("geheim", Read(xml).IndexserverPassword);
        Assert.Equal("geheim", PlugInParameters.Decrypt(PlugInParameters.Encrypt("geheim")));
    }

    [Fact]
    public void DocumentConfigurationsRefuseDuplicatesAndHandOutCopies()
    {
        var configs = new DocumentConfigurations();
        Assert.True(configs.CreateNewDocumentConfiguration("A", 1, out var created));
        // A second configuration with ID 1 is refused, and the out value is null.
        Assert.False(configs.CreateNewDocumentConfiguration("B", 1, out var duplicate));
        Assert.Null(duplicate);
        Assert.True(configs.TryGetDocumentConfiguration(1, out var copy));
        // TryGetDocumentConfiguration hands out a copy, so renaming it leaves the stored "A"
        // untouched.
        copy.ClassificationName = "geändert";
        Assert.True(configs.TryGetDocumentConfiguration(1, out var again));
        Assert.Equal("A", again.ClassificationName);
        // Saving fails for an ID that was never created.
        Assert.False(configs.SaveChangedConfiguration(new Classification { ID = 2 }));
    }

    [Fact]
    public void QueryWithoutDocumentsFindsNothing()
    {
        var plugIn = Start(Settings());
        var result = plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, new CurrentViewData(), new List<Address>());
        Assert.Empty(result.Items);
        // The toolbar offers exactly one item.
        Assert.Equal(new[] { "Öffnen" }, plugIn.ToolbarItems.Select(m => m.Name));
    }

    /// <summary>
    /// Archives a file by hand through the ELO client. The file's content is its own name, which
    /// SavedReferenceIsCopiedOnceAndStreamIsNotOffered relies on. The acl argument goes into
    /// ObjAcl, where an empty string means no ACL set by the test.
    /// </summary>
    private string FileByHand(string name, string acl = "")
    {
        var file = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(file, name);
        var client = new IDNET.COM.ELO.Professional();
        client.PrepareObjectEx(0, 254, 1);
        client.ObjShort = name;
        client.ObjAcl = acl;
        client.SetObjAttrib(2, "7");
        client.AddPostboxFile(file);
        client.MoveToArchive("#1");
        // The entry id that the client resolves for PostboxWildCard.lastentry is turned into the
        // GUID that the plug-in uses as Identifier.
        return client.GetGuidFromObj(client.GetEntryId((int)IDNET.COM.ELO.PostboxWildCard.lastentry));
    }

    [Fact]
    public void ArchivedDocumentIsFoundReadAndDeleted()
    {
        var plugIn = Start(Settings());
        var guid = FileByHand("angebot.txt");
        Assert.Equal("angebot.txt", plugIn.GetDocumentItem(guid).Caption);
        Assert.Equal(guid, plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, new CurrentViewData(), new List<Address>()).Items.Single().Identifier);
        // A date range starting tomorrow finds nothing, so the document's date isn't in the
        // future.
        Assert.Empty(plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, DateTime.Today.AddDays(1), DateTime.MaxValue, new CurrentViewData(), new List<Address>()).Items);
        Assert.EndsWith(".txt", plugIn.GetFileName(guid));
        var client = new IDNET.COM.ELO.Professional();
        client.PrepareObjectEx(client.GetObjFromGuid(guid), 0, 0);
        // After the date is cleared on the archived object, the document must still be found by
        // Query and read by GetDocumentItem.
        client.ObjXDate = "";
        client.UpdateObject();
        Assert.Equal(guid, plugIn.Query(new SearchItem { Caption = "Dokument" }, AdressScope.AllAddresses, new CurrentViewData(), new List<Address>()).Items.Single().Identifier);
        Assert.Equal("angebot.txt", plugIn.GetDocumentItem(guid).Caption);
        Assert.True(plugIn.DeleteDocument(guid));
        // After a successful delete, GetDocumentItem returns null instead of throwing.
        Assert.Null(plugIn.GetDocumentItem(guid));
    }

    [Fact]
    public void AssignedTemplateKeepsItsIdentifierAndTakesNewVersions()
    {
        var subject = Guid.NewGuid();
        var plugIn = Start(Settings((c, d) =>
        {
            d.KurzBez.AppendLevelPart().Typ = subject;
            d.Mask.MaskLinesList[0] = new MaskLine { KeywordID = subject };
            var folder = d.References[0].LevelList[0];
            folder.Mask = new Mask { ID = 1 };
            folder.Mask.MaskLinesList[ELOController.MaxFieldNo] = new MaskLine { KeywordID = subject };
            // Inserting null puts the real folder level at index 1. Lookup of "¶Kunden" must still
            // work, so a null level ahead of it doesn't stop the path.
            d.References[0].LevelList.Insert(0, null);
        }));
        var guid = FileByHand("vorlage.txt");
        var reference = plugIn.GetReference(new DocumentItem { Identifier = guid });
        var keyword = new DmsKeyword { KeywordName = "Betreff", KeywordValue = "Serienbrief", KeywordDef = new KeywordDef { ID = subject } };
        var item = plugIn.AssignDocumentReference(reference, Field(100), new List<DmsKeyword> { keyword }, 1);
        Assert.True(item.HasDocumentReference);
        Assert.Equal("Serienbrief", plugIn.GetDocumentItem(guid).Caption);
        var client = new IDNET.COM.ELO.Professional();
        client.PrepareObject(client.GetObjFromGuid(guid), 0, 0);
        // The first assignment writes the keyword into attribute 0 of the document.
        Assert.Equal("¶¶Serienbrief", client.GetObjAttrib(0));
        client.PrepareObject(client.LookupIndex("¶Kunden"), 0, 0);
        // The same value also lands in the folder's attribute MaxFieldNo.
        Assert.Equal("Serienbrief", client.GetObjAttrib(ELOController.MaxFieldNo));
        keyword.KeywordValue = "Zweiter";
        plugIn.AssignDocumentReference(reference, Field(100), new List<DmsKeyword> { keyword }, 1);
        client = new IDNET.COM.ELO.Professional();
        client.PrepareObject(client.GetObjFromGuid(guid), 0, 0);
        // A second assignment appends "Zweiter" after "Serienbrief" instead of replacing it.
        Assert.Equal("¶¶Serienbrief¶Zweiter", client.GetObjAttrib(0));
        var replacement = Path.Combine(FArchive, "neu.txt");
        File.WriteAllText(replacement, "neu");
        plugIn.ReplaceDokument(reference, replacement);
        // After ReplaceDokument, a fresh GetReference must return a file holding the new content.
        Assert.Equal("neu", File.ReadAllText(plugIn.GetReference(new DocumentItem { Identifier = guid }).Filename));
        // The overload without the final int argument throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => plugIn.AssignDocumentReference(reference, Field(100), new List<DmsKeyword>()));
    }

    [Fact]
    public void OpenedDocumentBecomesTheClientsActiveEntry()
    {
        var plugIn = Start(Settings());
        var guid = FileByHand("rechnung.txt");
        plugIn.OpenDocument(guid);
        var client = new IDNET.COM.ELO.Professional();
        // A new client's entry -1 must resolve to the opened document's GUID.
        Assert.Equal(guid, client.GetGuidFromObj(client.GetEntryId(-1)));
    }

    [Fact]
    public void ContextMenuDeleteRemovesTheFoundDocument()
    {
        var plugIn = Start(Settings());
        var found = new velneVo.Search.SearchResultItem { Identifier = FileByHand("mahnung.txt") };
        // The context menu holds Öffnen and Löschen, in that order.
        Assert.Equal(new[] { "Öffnen", "Löschen" }, plugIn.GetContextMenu(found).Select(m => m.Name));
        // The menu item is picked by its name. Deleting through it makes GetDocumentItem return
        // null.
        plugIn.ExecuteMenuItem("Löschen", found);
        Assert.Null(plugIn.GetDocumentItem(found.Identifier));
    }

    [Fact]
    public void KeywordChangeMovesTheDocumentToTheKeywordsFolder()
    {
        var subject = Guid.NewGuid();
        var plugIn = Start(Settings((c, d) =>
        {
            // The folder's first level part gets the keyword's ID and an empty value, so the
            // folder name comes from the keyword.
            var part = d.References[0].LevelList[0].GetLevelPart(0);
            part.Typ = subject;
            part.Value = "";
        }));
        var guid = FileByHand("alt.txt");
        var keyword = new DmsKeyword { KeywordName = "Betreff", KeywordValue = "Neuer Betreff", KeywordDef = new KeywordDef { ID = subject } };
        var document = plugIn.GetDocumentItem(guid);
#pragma warning disable 612
        // Warning 612 (obsolete member) is silenced around this call.
        plugIn.OnKeywordChanged(Field(100, keyword), document, keyword);
#pragma warning restore 612
        var client = new IDNET.COM.ELO.Professional();
        client.PrepareObject(client.GetObjFromGuid(guid), 0, 0);
        // The document's main parent must now be the folder "¶Neuer Betreff".
        Assert.Equal(client.LookupIndex("¶Neuer Betreff"), client.ObjMainParent);
    }

    [Fact]
    public void DeleteOnEntryFollowsTheFieldsConfiguration()
    {
        // Adds configuration 101 without setting DeleteDocumentsOnEntry, unlike 100.
        var plugIn = Start(Settings((c, d) => c.DocumentConfigurations.CreateNewDocumentConfiguration("Behalten", 101, out _)));
        var kept = FileByHand("behalten.txt");
        var gone = FileByHand("weg.txt");
#pragma warning disable 612
        plugIn.OnDeleteDocumentItem(Field(101), new[] { new DocumentItem { Identifier = kept } });
        plugIn.OnDeleteDocumentItem(Field(100), new[] { new DocumentItem { Identifier = gone } });
#pragma warning restore 612
        Assert.NotNull(plugIn.GetDocumentItem(kept));
        // Only the document removed through field 100 is gone, because only that configuration
        // deletes documents on entry.
        Assert.Null(plugIn.GetDocumentItem(gone));
    }

    [Fact]
    public void RequiresFilenameAsksForThePostboxOnlyWhereConfigured()
    {
        var plugIn = Start(Settings((c, d) =>
        {
            c.DocumentConfigurations.CreateNewDocumentConfiguration("Post", 101, out var post);
            post.ExternalFromPostbox = true;
        }));
        // Field 100 needs a file name without any question being asked.
        Assert.True(plugIn.RequiresFilename(Field(100), null));
        // For field 101, which takes documents from the postbox, a question is shown. No keeps the
        // file name required, while Yes drops it.
        Answer(box => box.DialogResult = DialogResult.No, () => Assert.True(plugIn.RequiresFilename(Field(101), null)));
        Answer(box => box.DialogResult = DialogResult.Yes, () => Assert.False(plugIn.RequiresFilename(Field(101), null)));
    }

    [Fact]
    public void ChangedSettingsReachTheConfigDialog()
    {
        var plugIn = Start(Settings());
        plugIn.OnConfigurationChanging(new DmsSettings { ProviderSettings = Settings((c, d) => c.IndexserverURL = "http://localhost:1/ix") });
        plugIn.OnConfigurationChanged(new DmsSettings { ProviderSettings = Settings((c, d) => c.IndexserverURL = "http://localhost:2/ix") });
        Assert.True(plugIn.ShowConfigDialog());
        // Of the two setting changes, the one passed to OnConfigurationChanged (port 2) is what
        // the dialog saves back.
        Assert.Contains("http://localhost:2/ix", plugIn.Settings.ProviderSettings);
    }

    [Fact]
    public void ConfigDialogHandsBackItsEditsToTheNextStart()
    {
        var plugIn = Start(Settings((c, d) => d.Mask.MaskLinesList[3] = new MaskLine { KeywordID = Guid.NewGuid() }));
        bool chosen = false, cancel = false;
        // Drives the config dialog. Open message boxes are closed first, and sub-dialogs are
        // filled in and confirmed. The main dialog gets the next button from steps only while it
        // is the sole open form.
        void Run(velneVoPlugIn dialogOf, params string[] steps)
        {
            int step = 0;
            Answer(form =>
            {
                // Any form whose type is nested in MessageBox counts as a message box.
                if (Application.OpenForms.Cast<Form>().Any(f => f.GetType().DeclaringType == typeof(MessageBox)))
                {
                    if (form.GetType().DeclaringType == typeof(MessageBox)) form.Close();
                }
                else if (form is RenameDocType rename)
                {
                    Find(rename, "txtbox_newName").Text = "Verträge";
                    Click(rename, "btn_Rename");
                }
                else if (form is ChoseDocConfig chose)
                {
                    // The first Übernehmen has nothing chosen: it warns, and the dialog stays open.
                    if (chosen) ((ComboBox)Find(chose, "ChoseConfig")).SelectedIndex = 0;
                    chosen = true;
                    Click(chose, "Transfer");
                }
                else if (form is LayerInformationDialog layer)
                {
                    var masks = (ComboBox)Find(layer, "DocELOMasken");
                    // Single throws unless exactly one mask has ID 0.
                    masks.SelectedItem = masks.Items.Cast<MaskEntry>().Single(m => m.ID == 0);
                    Click(layer, cancel ? "Cancel" : "OK");
                }
                else if (Application.OpenForms.Count == 1 && step < steps.Length)
                {
                    // For "Neu", the URL and field ID 200 are set before the button is clicked.
                    if (steps[step] == "Neu")
                    {
                        Find(form, "IndexserverURL").Text = "http://localhost:3/ix";
                        ((NumericUpDown)Find(form, "FieldID")).Value = 200;
                    }
                    // The step counter advances only on clicks in the main dialog, so sub-dialogs
                    // don't use up steps.
                    Click(form, steps[step++]);
                }
            }, () => Assert.True(dialogOf.ShowConfigDialog()));
        }
        // First run: a new entry, a copy (renamed "Verträge" via RenameDocType), mask 0 chosen and
        // confirmed, then OK.
        Run(plugIn, "Neu", "Kopieren", "Maske", "OK");
        // The second plug-in starts from what the first dialog saved, so the edits must survive
        // the round trip.
        var next = Start(plugIn.Settings.ProviderSettings);
        cancel = true;
        // The second run cancels the mask dialog.
        Run(next, "Maske", "OK");
        Assert.Contains("http://localhost:3/ix", next.Settings.ProviderSettings);
        var config = Read(next.Settings.ProviderSettings);
        Assert.True(config.DocumentConfigurations.TryGetDocumentConfiguration(200, out var copy));
        Assert.Equal("Verträge", copy.ClassificationName);
        // The copy keeps its source's folder part "Kunden" and takes mask 0 from the first run.
        Assert.Equal("Kunden", copy.References[0].LevelList[0].GetLevelPart(0).Value);
        Assert.Equal(0, copy.Mask.ID);
        Assert.True(config.DocumentConfigurations.TryGetDocumentConfiguration(100, out var cancelled));
        Assert.NotNull(cancelled.Mask.MaskLinesList[3]);
    }

    [Fact]
    public void SavedReferenceIsCopiedOnceAndStreamIsNotOffered()
    {
        var plugIn = Start(Settings());
        var guid = FileByHand("serienbrief.txt");
        var reference = plugIn.GetReference(new DocumentItem { Identifier = guid });
        var target = Directory.CreateDirectory(Path.Combine(FArchive, "cobra")).FullName;
        // The first save copies the reference file into the target folder and returns true.
        Assert.True(plugIn.SaveDocumentReferenceFiles(reference, target));
        Assert.Equal("serienbrief.txt", File.ReadAllText(Path.Combine(target, Path.GetFileName(reference.Filename))));
        // Saving again into the same folder returns false.
        Assert.False(plugIn.SaveDocumentReferenceFiles(reference, target));
        // GetStream returns null.
        Assert.Null(plugIn.GetStream(guid));
    }

    [Fact]
    public void DocumentRightsDecideWhatAJobMayDo()
    {
        var plugIn = Start(Settings());
        var readOnly = FileByHand("lesen.txt", "R0");
        var writeOnly = FileByHand("schreiben.txt", "W0");
        // With ACL "R0", the delete fails and the document stays readable.
        Assert.False(plugIn.DeleteDocument(readOnly));
        Assert.Equal("lesen.txt", plugIn.GetDocumentItem(readOnly).Caption);
        // With ACL "W0", GetDocumentItem returns an item with an empty Identifier.
        Assert.Equal("", plugIn.GetDocumentItem(writeOnly).Identifier);
        var readDelete = FileByHand("rd.txt", "RD0");
        var writeEdit = FileByHand("we.txt", "WE0");
        var client = new IDNET.COM.ELO.Professional();
        // CheckACL combines the rights as flags, for example "RD0" gives Read | Delete.
        Assert.Equal(Acl.Read | Acl.Delete, ELOController.GetInstance().CheckACL(client.GetObjFromGuid(readDelete)));
        Assert.Equal(Acl.Write | Acl.Edit, ELOController.GetInstance().CheckACL(client.GetObjFromGuid(writeEdit)));
        // A new ELOController, unlike GetInstance, returns Acl.Error and a null KeyformsOrdner.
        Assert.Equal(Acl.Error, new ELOController().CheckACL(client.GetObjFromGuid(readOnly)));
        Assert.Null(new ELOController().KeyformsOrdner());
    }

    [Fact]
    public void LevelJoinsCutPartsAndEmptiesWhenAFieldIsMissing()
    {
        var level = new Level();
        level.AppendLevelPart().Value = "Kunde|";
        var field = level.AppendLevelPart();
        field.Typ = Guid.NewGuid();
        field.Value = " Mueller ";
        field.CutStart = 2;
        field.CutEnd = 3;
        // Trace: "|" becomes "/", and " Mueller " is trimmed to "Mueller", from which three
        // characters starting at index 2 give "ell".
        Assert.Equal("Kunde/ell", level.GetEloValue(true));
        // With the second argument true, the "|" is dropped entirely: "Kundeell".
        Assert.Equal("Kundeell", level.GetEloValue(true, true));
        field.CutStart = 5;
        field.CutEnd = 10;
        // CutStart 5 on "Mueller" leaves "er", and CutEnd 10 is cut down to the text's length.
        Assert.Equal("Kunde/er", level.GetEloValue(true));
        field.Value = " ";
        // A blank field empties the whole value when the first argument is true.
        Assert.Equal("", level.GetEloValue(true));
        // With false, a blank field still keeps the fixed text "Kunde/".
        Assert.Equal("Kunde/", level.GetEloValue(false));
        level.GetLevelPart(0).Value = "a";
        // Lower-case "a" comes back as "A".
        Assert.Equal("A", level.GetEloValue(false));
        level.GetLevelPart(0).Value = "";
        // An empty result falls back to "Sonstiges".
        Assert.Equal("Sonstiges", level.GetEloValue(false));
    }
}
