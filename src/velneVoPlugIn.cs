/*
 * Implements the host's document-management add-in interfaces by passing each call to one of three
 * controllers: documents, search and serial-letter templates. Initialize creates any missing
 * controller and initializes all three from the current provider settings and host context, so
 * Settings and cobraContext must be assigned first, and every delegating member needs Initialize
 * to have run. Assigning Settings parses the provider-settings XML into a configuration object
 * that the settings dialog receives. The dialog's result then goes back into the settings and into
 * all three controllers. Most methods only log start, inputs, result and end around the call they
 * pass on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using Cobra.NsFileBasedDMS.Interfaces;
using Cobra.Common;
using Cobra.Common.Logging;
using System.Collections.Generic;
using System.Xml;
using velneVo.Config;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using velneVo.SerialDocument;
using MenuItem = Cobra.Common.DocumentManagement.MenuItem;


namespace velneVo
{
    public class velneVoPlugIn : IDmsAddIn, IDmsSearch, IDmsConfiguration, IDmsSerialDocumentExt2, IDmsSerialDocumentExt1, IDmsSerialDocument, IDmsDocumentStream
    {
        /// <summary>
        /// Taken from the host's shared logger when the instance is created; every member writes
        /// its trace through it.
        /// </summary>
        private readonly ICobraLogger FLogger = CobraMain.Logger;

        #region IDmsAddIn
        /// <summary>
        /// Logs the field and, at debug level, every keyword, then lets the document controller
        /// store the file. A null result is logged as an error but still returned to the caller
        /// unchanged. documentField and keywords are dereferenced for logging before the controller
        /// is reached, so neither may be null.
        /// </summary>
        public DocumentItem AddDocument(string fileName, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            FLogger.Info("velneVo - Dokument hinzufügen - Start");
            FLogger.Info("velneVo - Dokument hinzufügen - Dateiname = " + fileName);
            FLogger.Info("velneVo - Dokument hinzufügen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokument hinzufügen - FeldID = " + documentField.ID);

            FLogger.Debug("velneVo - Dokument hinzufügen - Cobra Keywords");
            foreach(var z in keywords)
            {
                FLogger.Debug(String.Format("KeywordName = {0}, KeywordValue = {1}", z.KeywordName, z.KeywordValue));
            }
            
            DocumentItem response = this.FDocumentController.AddDocument(fileName, documentField, keywords);

            if (response != null)
            {
                FLogger.Info("velneVo - Dokument hinzufügen - Antwort Dokument = " + response.Identifier);
                FLogger.Info("velneVo - Dokument hinzufügen - Antwort Dokumentenname = " + response.Caption);
            }
            else
                FLogger.Error("velneVo - Dokument hinzufügen - Antwort = null");

            FLogger.Info("velneVo - Dokument hinzufügen - Ende");
            
            return response;
        }

        /// <summary>
        /// Caption, Name and ProviderVersion come from PlugInParameters and need no controller, so
        /// they work before Initialize.
        /// </summary>
        public string Caption { get { return PlugInParameters.GetCaption(); } }

        /// <summary>
        /// Returns the controller's success flag as is. OnDeleteDocumentItem calls a different
        /// controller overload that also takes the field ID.
        /// </summary>
        public bool DeleteDocument(string identifier)
        {
            FLogger.Info("velneVo - Dokument löschen - Start");
            FLogger.Info("velneVo - Dokument löschen - Dokument = " + identifier);

            bool response = this.FDocumentController.DeleteDocument(identifier);
            
            FLogger.Info("velneVo - Dokument löschen - Antwort = " + response.ToString());
            FLogger.Info("velneVo - Dokument löschen - Ende");
             
            return response;
        }

        public DocumentItem GetDocumentItem(string identifier)
        {
            FLogger.Info("velneVo - Dokumentendaten auslesen - Start");
            FLogger.Info("velneVo - Dokumentendaten auslesen - Dokument=" + identifier);

            DocumentItem response = this.FDocumentController.GetDocument(identifier);

            if (response != null)
                FLogger.Info("velneVo - Dokumentendaten auslesen - Antwort Dokumentenname = " + response.Caption);
            else
                FLogger.Info("velneVo - Dokumentendaten auslesen - Antwort Dokument = null");

            FLogger.Info("velneVo - Dokumentendaten auslesen - Ende");
            
            return response;
        }

        /// <summary>
        /// Controllers are created only when missing, so calling Initialize again keeps the same
        /// instances and only re-initializes them.
        /// </summary>
        public bool Initialize()
        {
            if (this.FDocumentController == null)
            {                
                this.FDocumentController = new Document.DocumentController();
            }

            if (this.FSearchController == null)
            {                
                this.FSearchController = new Search.SearchController();
            }

            if (this.FSerialDocumentController == null)
            {
                this.FSerialDocumentController = new SerialDocument.SerialDocumentController();
            }
            
            // The && chain short-circuits. If the document controller returns false, the search
            // and serial-document controllers are never initialized and the result is false.
            // Settings must be set beforehand, because Settings.ProviderSettings is read here.
            bool result = FDocumentController.Initialize(Settings.ProviderSettings, this.cobraContext) && 
                    this.FSearchController.Initialize(Settings.ProviderSettings, this.cobraContext) &&
                    this.FSerialDocumentController.Initialize(Settings.ProviderSettings, this.cobraContext);

            return result;
        }

        public string Name { get { return PlugInParameters.Name(); } }

        [Obsolete]
        public void OnDeleteDocumentItem(FieldInfo field, IEnumerable<DocumentItem> documentsToDelete)
        {
            FLogger.Info("velneVo - Dokumenteneintrag löschen - Start");

            foreach (DocumentItem item in documentsToDelete)
            {
                FLogger.Info("velneVo - Dokumenteneintrag löschen - Feldname = " + field.FullName);
                FLogger.Info("velneVo - Dokumenteneintrag löschen - FeldID = " + field.ID);
                FLogger.Info("velneVo - Dokumenteneintrag löschen - Dokument = " + item.Identifier);

                FDocumentController.DeleteDocument(item.Identifier, field.ID);
            }

            FLogger.Info("velneVo - Dokumenteneintrag löschen - Ende");
        }

        [Obsolete]
        public void OnKeywordChanged(FieldInfo field, DocumentItem document, DmsKeyword newKeyword)
        {
            FLogger.Info("velneVo - Verschlagwortung geändert - Start");
            FLogger.Info("velneVo - Verschlagwortung geändert - Feldname = " + field.FullName);
            FLogger.Info("velneVo - Verschlagwortung geändert - FeldID = " + field.ID);
            FLogger.Info("velneVo - Verschlagwortung geändert - Verschlagwortungsfeldname = " + newKeyword.KeywordName);
            FLogger.Info("velneVo - Verschlagwortung geändert - VerschlagwortungsfeldID = " + newKeyword.ID);
            FLogger.Info("velneVo - Verschlagwortung geändert - Verschlagwortungsfeldwert = " + newKeyword.KeywordValue);
            FLogger.Info("velneVo - Verschlagwortung geändert - Dokument = " + document.Identifier);
            FLogger.Info("velneVo - Verschlagwortung geändert - Dokumentenname = " + document.Caption);
           
            FDocumentController.ChangeDocumentKeyword(field, document, newKeyword);
            
            FLogger.Info("velneVo - Verschlagwortung geändert - Ende");
        }

        public void OpenDocument(string identifier)
        {
            FLogger.Info("velneVo - Dokument öffnen - Start");
            FLogger.Info("velneVo - Dokument öffnen - Dokument = " + identifier);

            FDocumentController.OpenDocument(identifier);

            FLogger.Info("velneVo - Dokument öffnen - Ende");
        }

        public string ProviderVersion { get { return PlugInParameters.GetVersion(); } }

        /// <summary>
        /// The answer depends only on the field, through the controller's postbox check; the
        /// keywords argument is not consulted.
        /// </summary>
        public bool RequiresFilename(FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            bool isPostbox = this.FDocumentController.RequiresExternalFromPostbox(documentField);
            return isPostbox;
        }

        /// <summary>
        /// Declares only the add, delete and open options to the host as a combined flag value.
        /// </summary>
        public DmsOption Supports
        {
            get
            {
                return (DmsOption.AddDocument | DmsOption.DeleteDocument | DmsOption.OpenDocument);
            }
        }
        #endregion

        #region IDmsSearch
        /// <summary>
        /// The sequence is enumerated once for logging and then returned, so the controller must
        /// not return null, or the foreach throws.
        /// </summary>
        private IEnumerable<MenuItem> GetToolBarItems()
        {
            FLogger.Info("velneVo - Toolbareinträge - Start");

            IEnumerable<MenuItem> response = FSearchController.GetSearchToolbarItems();

            foreach (MenuItem item in response)
                FLogger.Info("velneVo - Toolbareinträge - Antwort Menüeintragname = " + item.Name);

            FLogger.Info("velneVo - Toolbareinträge - Ende");

            return response;
        }

        public void ExecuteMenuItem(string menuItemName, ISearchResultItem searchResult)
        {
            FLogger.Info("velneVo - Menüeintrag ausführen - Start");
            FLogger.Info("velneVo - Menüeintrag ausführen - Menüeintragname = " + menuItemName);
            FLogger.Info("velneVo - Menüeintrag ausführen - Dokument = " + searchResult.Identifier);
            
            this.FSearchController.ExecuteSearchMenuItem(menuItemName, searchResult);

            FLogger.Info("velneVo - Menüeintrag ausführen - Ende");
        }

        public IEnumerable<MenuItem> GetContextMenu(ISearchResultItem searchResult)
        {
            FLogger.Info("velneVo - Kontextmenüeinträge - Start");

            IEnumerable<MenuItem> response = FSearchController.GetSearchContextMenu(searchResult);

            foreach (MenuItem item in response)
                FLogger.Info("velneVo - Kontextmenüeinträge - Antwort Menüeintragname = " + item.Name);

            FLogger.Info("velneVo - Kontextmenüeinträge - Ende");

            return response;
        }

        /// <summary>
        /// Delegates with DateTime.MinValue and DateTime.MaxValue as the from and to bounds,
        /// covering the full range DateTime can represent.
        /// </summary>
        public IQueryResult Query(SearchItem search, AdressScope scope, ICurrentViewData addressInfo, IEnumerable<Address> addresses)
        {
            return Query(search, scope, DateTime.MinValue, DateTime.MaxValue, addressInfo, addresses);
        }

        public IQueryResult Query(SearchItem search, AdressScope scope, DateTime from, DateTime to, ICurrentViewData addressInfo, IEnumerable<Address> addresses)
        {
            FLogger.Info("velneVo - Suche ausführen - Start");
            FLogger.Info("velneVo - Suche ausführen - Suche = " + search.Caption);
            FLogger.Info("velneVo - Suche ausführen - Adressbereich = " + scope);
            FLogger.Info("velneVo - Suche ausführen - Von Datum = " + from.ToLongDateString());
            FLogger.Info("velneVo - Suche ausführen - Bis Datum = " + to.ToLongDateString());

            IQueryResult response = FSearchController.ExecuteSearch(search, scope, from, to, addressInfo, addresses);
            
            FLogger.Info("velneVo - Suche ausführen - Ende");

            return response;
        }

        public IEnumerable<MenuItem> ToolbarItems { get { return GetToolBarItems(); } }
        #endregion

        #region IDmsConfiguration
        /// <summary>
        /// OnConfigurationChanged and OnConfigurationChanging both go through the Settings setter,
        /// so each one re-parses the configuration.
        /// </summary>
        public void OnConfigurationChanged(IDmsSettings settings)
        {
            Settings = settings;
        }

        public void OnConfigurationChanging(IDmsSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// The setter runs SetSettings, so assigning Settings also rebuilds FConfig; the getter
        /// returns the stored object.
        /// </summary>
        public IDmsSettings Settings
        {
            get { return FSettings; }
            set { SetSettings(value); }
        }

        /// <summary>
        /// The dialog's return value is not checked: after the dialog closes, the settings and all
        /// three controllers are updated from it in every case. Any exception shows a message and
        /// returns false. Assignments made before the exception stay in effect.
        /// </summary>
        public bool ShowConfigDialog()
        {
            bool isSuccessful = false;
            try
            {
                using (var cobraconfig = new velneVoConfig(this.Settings, FConfig, cobraContext.cobraVersion, cobraContext))
                {
                    cobraconfig.ShowDialog();
                    // Writing ProviderSettings straight onto the settings object bypasses
                    // SetSettings, so FConfig is not re-parsed from the new string here.
                    this.Settings.ProviderSettings = cobraconfig.getConfiguration();
                    // The controllers receive the dialog's Configuration object directly instead
                    // of re-reading the serialized string.
                    FSearchController.ProviderSettings = cobraconfig.Configuration;
                    FDocumentController.ProviderSettings = cobraconfig.Configuration;
                    FSerialDocumentController.ProviderSettings = cobraconfig.Configuration;
                    isSuccessful = true;
                }

            }
            catch (Exception)
            {
                MessageBox.Show("Bei der Ausführung der Konfiguration ist ein Fehler aufgetreten.");
            }
            return isSuccessful;
        }
        #endregion

        #region IDmsSerialDocument
        /// <summary>
        /// A null template from the controller becomes an exception whose message asks the user to
        /// configure the storage path for serial-letter main documents. Callers therefore never
        /// receive null.
        /// </summary>
        public IDocumentReference AddDocumentReference(string fileName, FieldInfo documentField)
        {
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Start");
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Dateiname = " + fileName);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - FeldID = " + documentField.ID);

            IDocumentReference response = FSerialDocumentController.AddTemplate(fileName, documentField);

            if (response == null)
            {
                throw new Exception("Bitte Pflegen sie den Ablagepfad für Serienbrief-Hauptdokumente in der dalvifen for cobra Konfiguration!");
            }

            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Antwort Dokument = " + response.Identifier);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Ende");

            return response;
        }

        /// <summary>
        /// This overload always throws after logging; only the overload that also takes a record ID
        /// does the assignment.
        /// </summary>
        public DocumentItem AssignDocumentReference(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            FLogger.Info("velneVo: TESTTESTDEBUG - AssignDocumentReference overload in IDmsSerialDocumentExt2 should be called.");
            throw new NotSupportedException();
        }

        public IDocumentReference GetReference(DocumentItem documentItem)
        {
            return FSerialDocumentController.GetReference(documentItem);
        }

        /// <summary>
        /// Copies the reference's files to destinationPath through the controller and returns its
        /// success flag.
        /// </summary>
        public bool SaveDocumentReferenceFiles(IDocumentReference reference, string destinationPath)
        {
            return FSerialDocumentController.CopyReference(reference, destinationPath);
        }

        public void ReplaceDokument(IDocumentReference referenceToReplace, string replacementDocumentFileName)
        {
            FLogger.Info("velneVo - ReplaceDokument - Start");
            FLogger.Info("velneVo - ReplaceDokument - Referenz = " + referenceToReplace.Identifier);
            FLogger.Info("velneVo - ReplaceDokument - Referenzdatei = " + referenceToReplace.Filename);
            FLogger.Info("velneVo - ReplaceDokument - Neue Datei = " + replacementDocumentFileName);

            FSerialDocumentController.ReplaceDocument(referenceToReplace, replacementDocumentFileName);

            FLogger.Info("velneVo - ReplaceDokument - Ende");
        }

        /// <summary>
        /// Assigns the template reference to the field with the given keywords. A null from the
        /// controller becomes an exception, so a returned item is never null.
        /// </summary>
        public DocumentItem AssignDocumentReference(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords, int recordId)
        {
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Start");
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Referenz = " + reference.Identifier);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Referenzdatei = " + reference.Filename);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - FieldID = " + documentField.ID);
            
            DocumentItem response = FSerialDocumentController.AssignDocument(reference, documentField, keywords);
            
            if (response == null)
            {
                throw new Exception("Es ist ein unerwarteter Fehler bei der Ablage der Seriendokumentenreferenz aufgetreten.");
            }

            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Ende");

            return response;
        }
        #endregion

        #region IDmsDocumentStream
        /// <summary>
        /// The success flag is only logged. The file name is returned whether or not the lookup
        /// succeeded, so on failure the caller gets whatever value the controller assigned to the
        /// out parameter.
        /// </summary>
        public string GetFileName(string identifier)
        {
            FLogger.Info("velneVo - Dateiname auslesen - Start");
            FLogger.Info("velneVo - Dateiname auslesen - identifier = " + identifier);

            // This initial value is always replaced, because the callee must assign an out
            // parameter before it returns.
            var fileName = string.Empty;

            var success = FDocumentController.GetFileName(identifier, out fileName);

            FLogger.Info("velneVo - Dateiname auslesen - Antwort = " + success.ToString());
            FLogger.Info("velneVo - Dateiname auslesen - Dateiname = " + fileName);

            FLogger.Info("velneVo - Dateiname auslesen - Ende");

            return fileName;
        }

        public Stream GetStream(string identifier)
        {
            return null;
        }

        public bool SupportsGetFilename
        {
            get { return true; }
        }
        #endregion
        
        /// <summary>
        /// Backing store for Settings; it is replaced on every assignment through SetSettings.
        /// </summary>
        private IDmsSettings FSettings;
        private Document.DocumentController FDocumentController;
        private Search.SearchController FSearchController;
        /// <summary>
        /// Parsed form of the provider settings; it is handed to the settings dialog as its
        /// starting configuration.
        /// </summary>
        private Config.Configuration FConfig;
        private SerialDocument.SerialDocumentController FSerialDocumentController;
        
        /// <summary>
        /// value must not be null, because ProviderSettings is read outside the try block. A null
        /// or empty settings string yields a default configuration, and a null string is normalized
        /// to an empty one.
        /// </summary>
        public void SetSettings(IDmsSettings value)
        {
            this.FSettings = value;
            if (this.FSettings.ProviderSettings == null || this.FSettings.ProviderSettings == string.Empty)
            {
                this.FConfig = new Config.Configuration();
                this.FSettings.ProviderSettings = string.Empty;
            }
            else
            {
                try
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(Config.Configuration));
                    var xmlTextReader = new XmlTextReader(new StringReader(this.FSettings.ProviderSettings));
                    // DTD processing is prohibited and the resolver is cleared, so the settings
                    // string cannot pull in external resources while it is deserialized.
                    xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlTextReader.XmlResolver = null;
                    // Passing true for verifyObjectName requires the root element to match the
                    // data contract name of Configuration, otherwise ReadObject throws.
                    this.FConfig = dataContractSerializer.ReadObject(xmlTextReader, true) as Config.Configuration;
                }
                catch (Exception)
                {
                    // An unreadable string falls back to defaults, but ProviderSettings keeps the
                    // unreadable text until the dialog writes a new configuration.
                    this.FConfig = new Config.Configuration();
                    MessageBox.Show("Die Einstellungen konnten nicht geladen werden. Bitte schließen Sie cobra und versuchen Sie es erneut oder erstellen Sie eine neue Konfiguration.","Fehler!");
                }
            }
        }
        
        /// <summary>
        /// Host context passed into every controller's Initialize and into the settings dialog,
        /// which also reads cobraVersion from it; it must be set before Initialize or
        /// ShowConfigDialog.
        /// </summary>
        public IcobraInfo cobraContext { get; set; }
    }
}
