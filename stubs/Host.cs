// Stand-in for the host CRM program's add-in API (Cobra.* namespaces). It holds only the types and
// members the add-in calls or implements; the host program itself is not rebuilt here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cobra.Common.Logging
{
    public interface ICobraLogger
    {
        void Debug(string message);
        void Info(string message);
        void Info(string message, Exception ex);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception ex);
        void Fatal(string message, Exception ex);
    }
}

namespace Cobra.Common
{
    using Cobra.Common.Logging;

    /// <summary>Host log: appends to the file named by COBRA_LOG, else cobra.log in the temp folder.</summary>
    public class FileLogger : ICobraLogger
    {
        private void Write(string level, string message, Exception ex = null)
        {
            var path = Environment.GetEnvironmentVariable("COBRA_LOG") ?? Path.Combine(Path.GetTempPath(), "cobra.log");
            lock (this) File.AppendAllText(path, $"{DateTime.Now:s} {level} {message}{(ex != null ? " " + ex : "")}{Environment.NewLine}");
        }
        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Info(string message, Exception ex) => Write("INFO", message, ex);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception ex) => Write("ERROR", message, ex);
        public void Fatal(string message, Exception ex) => Write("FATAL", message, ex);
    }

    /// <summary>The host's service container, holding what the host registers.</summary>
    public class Container
    {
        private readonly Dictionary<Type, object> FServices = new Dictionary<Type, object>();
        public void Register<T>(T service) => FServices[typeof(T)] = service;
        public T ResolveType<T>() => (T)FServices[typeof(T)];
    }

    public static class CobraMain
    {
        public static ICobraLogger Logger { get; set; } = new FileLogger();
        public static Container Container { get; } = CreateContainer();

        private static Container CreateContainer()
        {
            var container = new Container();
            container.Register<MailManager.Interfaces.IMailManagerController>(new MailManager.Interfaces.MailManagerController());
            return container;
        }
    }
}

namespace Cobra.Common.UserManagement
{
    public interface IPrincipal
    {
        string Longname { get; }
    }

    public class Group : IPrincipal
    {
        public string Longname { get; set; }
    }
}

namespace Cobra.Common.MailManager.Interfaces
{
    public interface IMail
    {
        string Subject { get; }
    }

    public interface IMailManagerController
    {
        IMail GetMail(string fileName);
    }

    public class Mail : IMail
    {
        public string Subject { get; set; }
    }

    /// <summary>Reads the subject from the "Subject:" header line of a text mail file.</summary>
    public class MailManagerController : IMailManagerController
    {
        public IMail GetMail(string fileName)
        {
            var line = File.ReadLines(fileName).FirstOrDefault(l => l.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase));
            if (line == null) throw new InvalidDataException("Keine Betreffzeile in " + fileName);
            return new Mail { Subject = line.Substring(8).Trim() };
        }
    }
}

namespace Cobra.Common.DocumentManagement
{
    using Cobra.Common.DocumentManagement.Classes;
    using Cobra.Common.UserManagement;

    /// <summary>What the host tells the add-in about itself and the signed-in CRM user.</summary>
    public interface IcobraInfo
    {
        string cobraVersion { get; }
        IEnumerable<IPrincipal> GroupsOfUser { get; }
        IEnumerable<KeywordDef> KeywordDefs { get; }
    }

    public class CobraInfo : IcobraInfo
    {
        public string cobraVersion { get; set; }
        public IEnumerable<IPrincipal> GroupsOfUser { get; set; } = new List<IPrincipal>();
        public IEnumerable<KeywordDef> KeywordDefs { get; set; } = new List<KeywordDef>();
    }

    public interface IDocumentReference
    {
        string Filename { get; set; }
        string Identifier { get; set; }
    }

    public interface IDmsSettings
    {
        string ProviderSettings { get; set; }
    }

    public class DmsSettings : IDmsSettings
    {
        public string ProviderSettings { get; set; }
    }

    public class DocumentItem
    {
        public string Identifier { get; set; }
        public string Provider { get; set; }
        public bool HasDocumentReference { get; set; }
        public string DocumentSuffix { get; set; }
        public string Caption { get; set; }
        public DateTime DateCreate { get; set; }
        public DateTime DateModified { get; set; }
    }

    [Flags]
    public enum DmsOption
    {
        None = 0,
        AddDocument = 1,
        DeleteDocument = 2,
        OpenDocument = 4
    }

    public class MenuItem
    {
        public string Name { get; set; }
    }

    public interface ISearchResultItem
    {
        string Identifier { get; }
    }

    public interface IQueryResult
    {
        IEnumerable<ISearchResultItem> Items { get; }
    }

    public class QueryResult : IQueryResult
    {
        public QueryResult(IEnumerable<ISearchResultItem> items) { Items = items.ToList(); }
        public IEnumerable<ISearchResultItem> Items { get; }
    }

    public class SearchItem
    {
        public string Caption { get; set; }
    }

    public enum AdressScope
    {
        AllAddresses,
        CurrentAddress,
        SelectedAddresses
    }

    public class Address
    {
        public int ID { get; set; }
    }

    public interface ICurrentViewData
    {
        Address CurrentAddress { get; }
    }

    public class CurrentViewData : ICurrentViewData
    {
        public Address CurrentAddress { get; set; }
    }

    public interface IDmsAddIn
    {
        string Caption { get; }
        string Name { get; }
        string ProviderVersion { get; }
        DmsOption Supports { get; }
        bool Initialize();
        DocumentItem AddDocument(string fileName, FieldInfo documentField, IEnumerable<DmsKeyword> keywords);
        bool DeleteDocument(string identifier);
        DocumentItem GetDocumentItem(string identifier);
        void OnDeleteDocumentItem(FieldInfo field, IEnumerable<DocumentItem> documentsToDelete);
        void OnKeywordChanged(FieldInfo field, DocumentItem document, DmsKeyword newKeyword);
        void OpenDocument(string identifier);
        bool RequiresFilename(FieldInfo documentField, IEnumerable<DmsKeyword> keywords);
    }

    public interface IDmsSearch
    {
        IEnumerable<MenuItem> ToolbarItems { get; }
        void ExecuteMenuItem(string menuItemName, ISearchResultItem searchResult);
        IEnumerable<MenuItem> GetContextMenu(ISearchResultItem searchResult);
        IQueryResult Query(SearchItem search, AdressScope scope, ICurrentViewData addressInfo, IEnumerable<Address> addresses);
        IQueryResult Query(SearchItem search, AdressScope scope, DateTime from, DateTime to, ICurrentViewData addressInfo, IEnumerable<Address> addresses);
    }

    public interface IDmsConfiguration
    {
        IDmsSettings Settings { get; set; }
        void OnConfigurationChanged(IDmsSettings settings);
        void OnConfigurationChanging(IDmsSettings settings);
        bool ShowConfigDialog();
    }

    public interface IDmsSerialDocument
    {
        IDocumentReference AddDocumentReference(string fileName, FieldInfo documentField);
        DocumentItem AssignDocumentReference(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords);
        IDocumentReference GetReference(DocumentItem documentItem);
        bool SaveDocumentReferenceFiles(IDocumentReference reference, string destinationPath);
    }

    public interface IDmsSerialDocumentExt1 : IDmsSerialDocument
    {
        void ReplaceDokument(IDocumentReference referenceToReplace, string replacementDocumentFileName);
    }

    public interface IDmsSerialDocumentExt2 : IDmsSerialDocumentExt1
    {
        DocumentItem AssignDocumentReference(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords, int recordId);
    }
}

namespace Cobra.Common.DocumentManagement.Classes
{
    public class KeywordDef
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }

    public class DmsKeyword
    {
        public int ID { get; set; }
        public string KeywordName { get; set; }
        public string KeywordValue { get; set; }
        public KeywordDef KeywordDef { get; set; }
    }

    public class KeywordDefFieldInfo
    {
        public IEnumerable<DmsKeyword> DmsKeywords { get; set; }
    }

    public class FieldInfo
    {
        public int ID { get; set; }
        public string FullName { get; set; }
        public IEnumerable<KeywordDefFieldInfo> KeywordDefFieldInfos { get; set; }
    }
}

namespace Cobra.NsFileBasedDMS.Interfaces
{
    using System.IO;

    public interface IDmsDocumentStream
    {
        string GetFileName(string identifier);
        Stream GetStream(string identifier);
        bool SupportsGetFilename { get; }
    }
}
