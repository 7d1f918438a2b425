// The example start: does the host program's part. It creates the add-in, hands it the host
// context and the provider settings kept in settings.xml (written back after the config dialog),
// initializes it and runs one job per command, printing what came back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using Cobra.Common.UserManagement;
using velneVo;

/// <summary>
/// Every command reads its own arguments from the array after the command name. An argument that is
/// missing or not a number throws: in Run this becomes exit code 3, and in the first switch of Main
/// it is not caught.
/// </summary>
static class Program
{
    /// <summary>
    /// The path is worked out again on each access. VELNEVO_SETTINGS overrides it; otherwise
    /// settings.xml beside the executable is used. Main reads the file and the config command
    /// writes it through this same property.
    /// </summary>
    static string SettingsFile => Environment.GetEnvironmentVariable("VELNEVO_SETTINGS") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

    // Keywords come as name=value pairs; the keyword definition id is derived from the name.
    static List<DmsKeyword> Keywords(IEnumerable<string> args) => args.Select(a => a.Split(new[] { '=' }, 2))
        .Select(p => new DmsKeyword { KeywordName = p[0], KeywordValue = p[1], KeywordDef = new KeywordDef { ID = KeywordId(p[0]) } }).ToList();

    /// <summary>
    /// MD5 yields exactly the 16 bytes the Guid constructor needs, so a given name always maps to
    /// the same Guid. This is how keywords built from command-line names match the KeywordDefs put
    /// into the host context in Main.
    /// </summary>
    static Guid KeywordId(string name) => new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));

    /// <summary>
    /// The id must parse as an int, or int.Parse throws FormatException. For example "7" gives ID 7
    /// and FullName "Dokument7", with one KeywordDefFieldInfo holding the keywords, or an empty
    /// list when none are passed.
    /// </summary>
    static FieldInfo Field(string id, IEnumerable<DmsKeyword> keywords = null) =>
        new FieldInfo { ID = int.Parse(id), FullName = "Dokument" + id, KeywordDefFieldInfos = new[] { new KeywordDefFieldInfo { DmsKeywords = keywords ?? new List<DmsKeyword>() } } };

    /// <summary>
    /// A null item prints "null"; the creation date uses the current culture's short date format.
    /// </summary>
    static string Show(DocumentItem item) => item == null ? "null" : $"{item.Identifier} '{item.Caption}' {item.DocumentSuffix} {item.DateCreate:d}";

    /// <summary>
    /// Prints each identifier on its own line, then a count line; Items is enumerated twice, once
    /// for the identifiers and once for the count.
    /// </summary>
    static string Show(IQueryResult result) => string.Join(Environment.NewLine, result.Items.Select(i => i.Identifier)) + Environment.NewLine + result.Items.Count() + " Treffer";

    /// <summary>
    /// Exit codes: 0 success, 1 no arguments or unknown command, 2 Initialize returned false, 3 an
    /// exception from Run.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: example.exe <command> [args]; see README");
            return 1;
        }
        // Started before the add-in is created, so its timer exists before any add-in call can
        // show a dialog.
        DialogCloser.Start();
        var plugIn = new velneVoPlugIn();
        plugIn.cobraContext = new CobraInfo
        {
            cobraVersion = "2018",
            GroupsOfUser = new List<IPrincipal> { new Group { Longname = "Vertrieb" } },
            KeywordDefs = new[] { "Betreff", "Kunde", "Adressen.ID" }.Select(n => new KeywordDef { ID = KeywordId(n), Name = n }).ToList()
        };
        // A missing settings file gives empty ProviderSettings instead of an error.
        var settings = new DmsSettings { ProviderSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : "" };
        string command = args[0];
        var a = args.Skip(1).ToArray();
        // These three commands run without Settings or Initialize. The settings commands read the
        // provider settings text from the file named by the first argument and print the length of
        // whatever the add-in then holds in Settings.
        switch (command)
        {
            case "info":
                Console.WriteLine($"{plugIn.Caption} | {plugIn.Name} | {plugIn.ProviderVersion} | {plugIn.Supports}");
                return 0;
            case "settings-changing":
                plugIn.OnConfigurationChanging(new DmsSettings { ProviderSettings = File.ReadAllText(a[0]) });
                Console.WriteLine(plugIn.Settings.ProviderSettings.Length + " Zeichen Einstellungen gelesen");
                return 0;
            case "settings-changed":
                plugIn.OnConfigurationChanged(new DmsSettings { ProviderSettings = File.ReadAllText(a[0]) });
                Console.WriteLine(plugIn.Settings.ProviderSettings.Length + " Zeichen Einstellungen gelesen");
                return 0;
        }
        // Settings must be assigned before Initialize. For "init" the run stops after Initialize,
        // returning 0 or 2.
        plugIn.Settings = settings;
        bool initialized = plugIn.Initialize();
        Console.WriteLine("Initialize: " + initialized);
        if (!initialized || command == "init") return initialized ? 0 : 2;
        try { return Run(plugIn, command, a); }
        catch (Exception ex) { Console.WriteLine("Ausnahme: " + ex.Message); return 3; }
    }

    /// <summary>
    /// Argument layout example: "add 7 C:\a.docx Betreff=Angebot" gives Field("7"), the file name
    /// from a[1] and keywords from every later argument.
    /// </summary>
    static int Run(velneVoPlugIn plugIn, string command, string[] a)
    {
        switch (command)
        {
            case "add": Console.WriteLine(Show(plugIn.AddDocument(a[1], Field(a[0]), Keywords(a.Skip(2))))); break;
            case "delete": Console.WriteLine(plugIn.DeleteDocument(a[0])); break;
            // Warning 612, use of an Obsolete member, stays off from here to the restore in the
            // keyword case, covering OnDeleteDocumentItem and OnKeywordChanged.
            case "delete-entry":
#pragma warning disable 612
                plugIn.OnDeleteDocumentItem(Field(a[0]), a.Skip(1).Select(id => new DocumentItem { Identifier = id }));
                Console.WriteLine("OnDeleteDocumentItem ausgeführt"); break;
            case "get": Console.WriteLine(Show(plugIn.GetDocumentItem(a[0]))); break;
            // Layout: field, document id, then name=value pairs; with no pairs keywords.First()
            // throws InvalidOperationException. The same document object is printed after
            // OnKeywordChanged, so changes the handler makes to it show up.
            case "keyword":
            {
                var keywords = Keywords(a.Skip(2));
                var document = plugIn.GetDocumentItem(a[1]);
                plugIn.OnKeywordChanged(Field(a[0], keywords), document, keywords.First());
#pragma warning restore 612
                Console.WriteLine(Show(document)); break;
            }
            case "open": plugIn.OpenDocument(a[0]); Console.WriteLine("OpenDocument ausgeführt"); break;
            case "requires-filename": Console.WriteLine(plugIn.RequiresFilename(Field(a[0]), Keywords(a.Skip(1)))); break;
            // "query caption scope ids…" or "query-dates caption scope from to ids…". The scope is
            // parsed by enum member name. CurrentAddress is the first id, or null when no ids are
            // given.
            case "query":
            case "query-dates":
            {
                var search = new SearchItem { Caption = a[0] };
                var scope = (AdressScope)Enum.Parse(typeof(AdressScope), a[1]);
                var ids = a.Skip(command == "query" ? 2 : 4).Select(id => new Address { ID = int.Parse(id) }).ToList();
                var view = new CurrentViewData { CurrentAddress = ids.FirstOrDefault() };
                Console.WriteLine(Show(command == "query" ? plugIn.Query(search, scope, view, ids)
                    : plugIn.Query(search, scope, DateTime.Parse(a[2]), DateTime.Parse(a[3]), view, ids)));
                break;
            }
            case "toolbar": Console.WriteLine(string.Join(", ", plugIn.ToolbarItems.Select(m => m.Name))); break;
            case "context-menu": Console.WriteLine(string.Join(", ", plugIn.GetContextMenu(new velneVo.Search.SearchResultItem { Identifier = a[0] }).Select(m => m.Name))); break;
            case "menu": plugIn.ExecuteMenuItem(a[0], new velneVo.Search.SearchResultItem { Identifier = a[1] }); Console.WriteLine("ExecuteMenuItem ausgeführt"); break;
            // The settings text is written back whatever the dialog returned, so later runs start
            // from it.
            case "config":
                Console.WriteLine("ShowConfigDialog: " + plugIn.ShowConfigDialog());
                File.WriteAllText(SettingsFile, plugIn.Settings.ProviderSettings);
                break;
            case "add-reference": Console.WriteLine(plugIn.AddDocumentReference(a[1], Field(a[0])).Identifier); break;
            // Both forms take field, reference id and file name. The record form reads an int at
            // a[3] and keywords from a[4] on; the plain form reads keywords from a[3] on.
            case "assign-reference":
            case "assign-reference-record":
            {
                var reference = new Reference { Identifier = a[1], Filename = a[2] };
                var item = command == "assign-reference" ? plugIn.AssignDocumentReference(reference, Field(a[0]), Keywords(a.Skip(3)))
                    : plugIn.AssignDocumentReference(reference, Field(a[0]), Keywords(a.Skip(4)), int.Parse(a[3]));
                Console.WriteLine(Show(item)); break;
            }
            // The reference is looked up through GetReference from a DocumentItem that carries
            // only the identifier.
            case "get-reference": { var r = plugIn.GetReference(new DocumentItem { Identifier = a[0] }); Console.WriteLine($"{r.Identifier} {r.Filename}"); break; }
            case "save-reference": Console.WriteLine(plugIn.SaveDocumentReferenceFiles(plugIn.GetReference(new DocumentItem { Identifier = a[0] }), a[1])); break;
            case "replace-reference": plugIn.ReplaceDokument(plugIn.GetReference(new DocumentItem { Identifier = a[0] }), a[1]); Console.WriteLine("ReplaceDokument ausgeführt"); break;
            case "filename": Console.WriteLine(plugIn.GetFileName(a[0])); break;
            case "stream": Console.WriteLine(plugIn.GetStream(a[0]) == null ? "null" : "Stream"); break;
            default: Console.Error.WriteLine("unknown command " + command); return 1;
        }
        return 0;
    }
}

/// <summary>
/// A plain IDocumentReference that carries an identifier and file name taken from the command line
/// into AssignDocumentReference.
/// </summary>
class Reference : IDocumentReference
{
    public string Filename { get; set; }
    public string Identifier { get; set; }
}
