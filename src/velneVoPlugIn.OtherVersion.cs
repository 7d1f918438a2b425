using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using Cobra.Common;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using Cobra.Common.Database.Data;
using Cobra.Common.Database.Schema;
using Cobra.Common.Logging;

using velneVo.Document;
using velneVo.Search;
using velneVo.Config;
using velneVo.SerialDocument;

using IDNET.COM.ELO;

using DevExpress.Xpo;
using Cobra.Common.Database.Interfaces;


namespace velneVo
{
    /// <summary>
    /// Die velneVoPlugIn Klasse stellt die Schnittstelle der velneVo-Anbindung dar, die für cobra als Provider aufgerufen wird.
    /// Alle Funktionen der velneVo-Anbindung haben einen eigenen Logbucheintrag erstellt, damit die Aufrufe nachvollzogen werden können.
    /// </summary>
    public class velneVoPlugIn : IDmsAddIn, IDmsSearch, IDmsConfiguration, IDmsSerialDocument, IDmsDocumentStream
    {
        /// <summary>
        /// Einstellungen der velneVo-Konfiguration.
        /// </summary>
        private IDmsSettings FSettings;

        /// <summary>
        /// Übernimmt Aufgaben bzgl. der Dokumente, die per Schnittstelle abgefragt werden.
        /// </summary>
        private DocumentController FDocumentController;

        /// <summary>
        /// Übernimmt Aufgaben bzgl. der Suche mittels der Schnittstelle.
        /// </summary>
        private SearchController FSearchController;

        /// <summary>
        /// Übernimmt Aufgaben bzgl. der Serienbriefe mittels der Schnittstelle.
        /// </summary>
        private SerialDocumentController FSerialDocumentController;

        /// <summary>
        /// Instanz der Hilfsklasse, um die benötigten Einstellungsdaten zu lesen und zu schreiben.
        /// </summary>
        private Configuration FConfig;

        /// <summary>
        /// Der LogHandler wird benutzt um in die log-Datei zu schreiben.
        /// </summary>
        private readonly ICobraLogger FLogger = CobraMain.Logger;

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse velneVoPlugIn.
        /// </summary>
        public velneVoPlugIn()
        {
            // no implementation here
        }

        /// <summary>
        /// Funktion, die aufgerufen wird, sobald ein per velneVo indiziertes Dokument hinzugefügt werden soll.
        /// </summary>
        /// <param name="fileName">Der vollständige Pfad+Dateiname des hinzuzufügenden Dokumentes.</param>
        /// <param name="documentField">Feld, welches den Datensatz repräsentiert, an den das Dokument geknüpft werden soll.</param>
        /// <param name="keywords">Die zu indizierenden Felder innerhalb von velneVo.</param>
        /// <returns>Gibt die Referenz zum Dokument nach dem Hinzufügen zurück.</returns>
        public DocumentItem AddDocument(string fileName, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            FLogger.Info("velneVo - Dokument hinzufügen - Start");
            FLogger.Info("velneVo - Dokument hinzufügen - Dateiname = " + fileName);
            FLogger.Info("velneVo - Dokument hinzufügen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokument hinzufügen - FeldID = " + documentField.ID);
            DocumentItem result = this.FDocumentController.AddDocument(fileName, documentField, keywords);

            // A null result from the controller is passed on to the caller unchanged. Here it is
            // logged as an error, because adding a document is expected to yield an item.
            if(result != null)
            {
                FLogger.Info("velneVo - Dokument hinzufügen - Antwort Dokument = " + result.Identifier);
                FLogger.Info("velneVo - Dokument hinzufügen - Antwort Dokumentenname = " + result.Caption);
            }
            else
            {
                FLogger.Error("velneVo - Dokument hinzufügen - Antwort = null");
            }
            
            FLogger.Info("velneVo - Dokument hinzufügen - Ende");

            return result;
        }


        /// <summary>
        /// Ruft die Bezeichnung des Providers ab (z.B. cobra docs). Diese Bezeichnung wird in der Providerübersicht
        /// von cobra angezeigt.
        /// </summary>
        public string Caption
        {
            get 
            {
                // Caption, Name and version come from PlugInParameters, not from the loaded
                // configuration, so they are available before Initialize.
                return PlugInParameters.GetCaption();
            }
        }

        /// <summary>
        /// Funktion, die aufgerufen wird, sobald ein per velneVo indiziertes Dokument gelöscht werden soll.
        /// </summary>
        /// <returns><value>true</value> wenn das Dokument erfolgreich gelöscht wurde, sonst <value>false</value></returns>
        public bool DeleteDocument(string identifier)
        {
            FLogger.Info("velneVo - Dokument löschen - Start");
            FLogger.Info("velneVo - Dokument löschen - Dokument = " + identifier);
            bool result =  this.FDocumentController.DeleteDocument(identifier);
            FLogger.Info("velneVo - Dokument löschen - Antwort = " + result.ToString());
            FLogger.Info("velneVo - Dokument löschen - Ende");
            return result;
        }


        /// <summary>
        /// Funktion, die aufgerufen wird, sobald die Informationen des Dokumenteneintrages per velneVoPlugIn abgerufen werden sollen.
        /// </summary>
        /// <param name="identifier">ID des Dokumentes welches angeschaut werden soll.</param>
        /// <returns><value>null</value> wenn das Dokument nicht gefunden wurde</returns>
        public DocumentItem GetDocumentItem(string identifier)
        {
            FLogger.Info("velneVo - Dokumentendaten auslesen - Start");
            FLogger.Info("velneVo - Dokumentendaten auslesen - Dokument=" + identifier);
            DocumentItem result = this.FDocumentController.GetDocument(identifier);
            
            if (result != null)
            {
                FLogger.Info("velneVo - Dokumentendaten auslesen - Antwort Dokumentenname = " + result.Caption);
            }
            else
            {
                // Unlike in AddDocument, a null result is logged only as info, because a missing
                // document is a documented result of this method.
                FLogger.Info("velneVo - Dokumentendaten auslesen - Antwort Dokument = null");
            }
            
            FLogger.Info("velneVo - Dokumentendaten auslesen - Ende");
            return result;
        }

        /// <summary>
        /// Funktion, die aufgerufen wird, sobald das velneVoPlugIn ordnungsgemäß initialisiert wurde. Zur Laufzeit wird somit die
        /// Instanz der velneVoPlugIn Klasse auf alle nötigen Werte zugreifen können, die durch Konfigurationsdateien bestimmt werden.
        /// </summary>
        /// <returns><value>true</value> wenn das velneVoPlugIn erfolgreich initialisiert wurde, sonst <value>false</value></returns>
        public bool Initialize()
        {
            // Each controller is created only when it is still null. A repeated Initialize call
            // reuses the existing instances and only runs their Initialize again with the current
            // provider settings.
            if (this.FDocumentController == null)
                this.FDocumentController = new DocumentController();

            if (this.FSearchController == null)
                this.FSearchController = new SearchController();

            if (this.FSerialDocumentController == null)
                this.FSerialDocumentController = new SerialDocumentController();

            // The three controllers are joined with short-circuit &&, so if one returns false the
            // ones after it are never initialized in this call. Settings and cobraContext must
            // already be set, because Settings.ProviderSettings is read here for each controller.
            return this.FDocumentController.Initialize(this.Settings.ProviderSettings, cobraContext) && this.FSearchController.Initialize(this.Settings.ProviderSettings, cobraContext) && this.FSerialDocumentController.Initialize(this.Settings.ProviderSettings, cobraContext);
        }

        /// <summary>
        /// Gibt den definitiven Namen dieses AddIns zurück.
        /// </summary>
        public string Name
        {
            get 
            { 
                return PlugInParameters.Name();
            }
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, um den Eintrag aus dem Dokumenten-Provider zu entfernen.
        /// </summary>
        /// <param name="field">Das Feld mit dem der Dokumenteneintrag verknüpft ist.</param>
        /// <param name="documentsToDelete">Die zu deindezierenden Kennungen sind Teil der identifier-Member der DocumentItem-Objekte.</param>
        public void OnDeleteDocumentItem(FieldInfo field, IEnumerable<DocumentItem> documentsToDelete)
        {
            
            FLogger.Info("velneVo - Dokumenteneintrag löschen - Start");
            // With an empty sequence only the start and end entries are written. Field name and ID
            // are logged again for each document.
            foreach(DocumentItem documentItem in documentsToDelete)
            {
                FLogger.Info("velneVo - Dokumenteneintrag löschen - Feldname = " + field.FullName);
                FLogger.Info("velneVo - Dokumenteneintrag löschen - FeldID = " + field.ID);
                FLogger.Info("velneVo - Dokumenteneintrag löschen - Dokument = " + documentItem.Identifier);
                // This overload also passes the field ID, unlike DeleteDocument(identifier). Its
                // boolean result is ignored, and the loop goes on with the next item either way.
                this.FDocumentController.DeleteDocument(documentItem.Identifier, field.ID);
            }

            FLogger.Info("velneVo - Dokumenteneintrag löschen - Ende");
        }


        /// <summary>
        /// Diese Methode wird aufgerufen, wenn der Benutzer eine Änderung eines Indexfeldes innerhalb von cobra vornimmt.
        /// Die Methode muss dann den Providereintrag mit den neuen Werten aktualisieren. Es stehen alle Werte des Indexsatzes
        /// bzw. DocumentManagementEntries innerhalb der Map bereit.
        /// </summary>
        /// <param name="field">Das Feld im Änderungsmodus.</param>
        /// <param name="document">Enthält die Kennung zum aktuellen Dokumenteneintrag.</param>
        /// <param name="newKeyword">Enthält das neue Schlagwort.</param>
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
            this.FDocumentController.ChangeDocumentKeyword(field, document, newKeyword);
            FLogger.Info("velneVo - Verschlagwortung geändert - Ende");
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, sobald ein velneVo-Dokument von cobra aus geöffnet werden soll.
        /// </summary>
        /// <param name="identifier">ID des Dokumentes welches geöffnet werden soll.</param>
        public void OpenDocument(string identifier)
        {
            FLogger.Info("velneVo - Dokument öffnen - Start");
            FLogger.Info("velneVo - Dokument öffnen - Dokument = " + identifier);
            this.FDocumentController.OpenDocument(identifier);
            FLogger.Info("velneVo - Dokument öffnen - Ende");
        }


        /// <summary>
        /// Ruft die Version des Providers ab.
        /// </summary>
        public string ProviderVersion
        {
            get 
            {
                return PlugInParameters.GetVersion(); 
            }
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, um beim Ablegen von Dokumenten zu prüfen, ob die einzulagernde Datei oder ein
        /// permanenter Link auf die Datei übergeben werden muss. Dies muss vom Provider bestimmt werden. Es stehen alle Werte des Indexsatzes
        /// bzw. DocumentManagementEntries innerhalb der Map bereit.
        /// </summary>
        /// <param name="documentField">Das Feld, für das die Abfrage erfolgt.</param>
        /// <param name="keywords">List mit den Indexfeldern.</param>
        /// <returns><value>true</value> wenn die Datei übergeben werden muss, sonst <value>false</value></returns>
        public bool RequiresFilename(FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            // Only the field decides whether a file must be passed. The keywords are not
            // consulted.
            return this.FDocumentController.RequiresExternalFromPostbox(documentField);
        }


        /// <summary>
        /// Gibt die vom Plugin unterstützten Eigenschaften zurück. Sollte hier 0 zurückgegeben werden,
        /// so kann das Plugin nur exklusiv benutzt werden. Dabei ist es jedoch möglich, dass das Plugin die Schnittstelle für einen anderen Zugriffstyp implementiert, um einen speziellen Dialog anzuzeigen.
        /// </summary>
        public DmsOption Supports
        {
            // Only these four options are announced to the host. Other interface members still
            // exist but are not offered as options.
            get { return DmsOption.AddDocument | DmsOption.DeleteDocumentItem |
            DmsOption.Query | DmsOption.ShowOptions; }
        }


        /// <summary>
        /// Diese Methode zur Anbindung von Toolbar-Einträgen.
        /// </summary>
        private IEnumerable<MenuItem> GetToolBarItems()
        {
            FLogger.Info("velneVo - Toolbareinträge - Start");
            IEnumerable<MenuItem> result = this.FSearchController.GetSearchToolbarItems();

            // The returned sequence is enumerated here for logging and then again by the caller.
            // Each menu item therefore appears once in the log before the items are used.
            foreach(MenuItem menuItem in result)
            {
                FLogger.Info("velneVo - Toolbareinträge - Antwort Menüeintragname = " + menuItem.Name);
            }

            FLogger.Info("velneVo - Toolbareinträge - Ende");
            return result;
        }


        /// <summary>
        /// Diese Methode wird aufgerufen, wenn durch den Benutzer eine Kontextmenü-Eintrag mit der entsprechenden ID ausgeführt wird.
        /// </summary>
        /// <param name="menuItemName">Name des auszuführenden Menüeintrags.</param>
        /// <param name="searchResult">Enthält das Suchergebnis das bearbeitet werden soll</param>
        public void ExecuteMenuItem(string menuItemName, ISearchResultItem searchResult)
        {
            FLogger.Info("velneVo - Menüeintrag ausführen - Start");
            FLogger.Info("velneVo - Menüeintrag ausführen - Menüeintragname = " + menuItemName);
            FLogger.Info("velneVo - Menüeintrag ausführen - Dokument = " + searchResult.Identifier);
            this.FSearchController.ExecuteSearchMenuItem(menuItemName, searchResult);
            FLogger.Info("velneVo - Menüeintrag ausführen - Ende");
        }


        /// <summary>
        /// Diese Methode wird aufgerufen, um Kontextmenüeinträge zu dem angefragten Suchergebnis anzuzeigen.
        /// </summary>
        /// <param name="searchResult">Enthält das Suchergebnis für das das Kontextmenü angefordert wird.</param>
        public IEnumerable<MenuItem> GetContextMenu(ISearchResultItem searchResult)
        {
            FLogger.Info("velneVo - Kontextmenüeinträge - Start");
            IEnumerable<MenuItem> result = FSearchController.GetSearchContextMenu(searchResult);

            // As with the toolbar items, the context menu sequence is enumerated once for logging
            // before it is returned.
            foreach(MenuItem menuItem in result)
            {
                FLogger.Info("velneVo - Kontextmenüeinträge - Antwort Menüeintragname = " + menuItem.Name);
            }

            FLogger.Info("velneVo - Kontextmenüeinträge - Ende");
            return result;
        }


        /// <summary>
        /// Diese Methode wird aufgerufen, wenn für ein Arbeitsblatt nach einer bestimmten Suche abzufragen ist. Diese Methode stellt den wichtigsten Bestandteil eines IDmsSearch-Plugins dar.
        /// </summary>
        /// <param name="search">Enthält die zu benutzende Suche.</param>
        /// <param name="scope">Enthält den zu benutzenden Adresskreis.</param>
        /// <param name="addressInfo">ICurrentViewData-Objekt, das Informationen ueber die momentan aktive Arbeitsliste oder die momentane Adresse  enthaelt.</param>
        /// <param name="addresses">Enthält die zu uebergebenden Adressen.</param>
        /// <returns>Liefert eine IQueryResult-Objekt, das das Ergebnis der Abfrage enthaelt.</returns>
        public IQueryResult Query(SearchItem search, AdressScope scope, ICurrentViewData addressInfo, IEnumerable<Address> addresses)
        {
            // MinValue and MaxValue span the whole DateTime range, so this overload runs the
            // search with no time restriction.
            return this.Query(search, scope, DateTime.MinValue, DateTime.MaxValue, addressInfo, addresses);
        }

        /// <summary>
        /// Erweitert die Abfragemethode, um den Zeitraum festzulegen.
        /// </summary>
        /// <param name="search">Enthält die zu benutzende Suche.</param>
        /// <param name="scope">Enthält den zu benutzenden Adresskreis.</param>
        /// <param name="from">Enthält den fruehesten zu betrachtenden Zeitpunkt.</param>
        /// <param name="to">Enhält den spaetesten zu betrachtenden Zeitpunkt.</param>
        /// <param name="addressInfo">ICurrentViewData-Objekt, das Informationen ueber die momentan aktive Arbeitsliste oder die momentane Adresse  enthaelt.</param>
        /// <param name="addresses">Enthält die zu uebergebenden Adressen.</param>
        /// <returns>Liefert eine IQueryResult-Objekt, das das Ergebnis der Abfrage enthaelt.</returns>
        public IQueryResult Query(SearchItem search, AdressScope scope, DateTime from, DateTime to, ICurrentViewData addressInfo, IEnumerable<Address> addresses)
        {
            FLogger.Info("velneVo - Suche ausführen - Start");
            FLogger.Info("velneVo - Suche ausführen - Suche = " + search.Caption);
            FLogger.Info("velneVo - Suche ausführen - Adressbereich = " + scope);
            // With the overload above, these two lines log the extreme dates MinValue and
            // MaxValue.
            FLogger.Info("velneVo - Suche ausführen - Von Datum = " + from.ToLongDateString());
            FLogger.Info("velneVo - Suche ausführen - Bis Datum = " + to.ToLongDateString());
            IQueryResult result = this.FSearchController.ExecuteSearch(search, scope, from, to, addressInfo, addresses);
            FLogger.Info("velneVo - Suche ausführen - Ende");
            return result;

        }


        /// <summary>
        /// Gibt alle Befehle zur Anzeige in der Toolbar auf dem Arbeitsblatt für die Suche zurück.
        /// </summary>
        public IEnumerable<MenuItem> ToolbarItems
        {
            get { return GetToolBarItems(); }
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Konfiguration geändert wie durch die UI.
        /// </summary>
        public void OnConfigurationChanged(IDmsSettings settings)
        {
            // Both the changing and the changed notification reparse the settings, so the same
            // settings may be parsed twice in a row.
            this.Settings = settings;
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Konfiguration geändert wie durch die UI.
        /// </summary>
        public void OnConfigurationChanging(IDmsSettings settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Abruf und Setzen der momentanen Konfigurationseinstellungen.
        /// </summary>
        public IDmsSettings Settings
        {
            get { return this.FSettings; }
            // Every assignment to Settings parses the provider settings again and replaces
            // FConfig.
            set { this.SetSettings(value); }
        }

        /// <summary>
        /// Diese Methode sollte von einem Provider aufgerufen werden, der einen Konfigurationsdialog anzeigt, wenn das Steuerelement angezeigt wird.
        /// </summary>
        public bool ShowConfigDialog()
        {
            try
            {
                // The dialog receives the current settings, the parsed FConfig and the host
                // context, so cobraContext must be set before this call.
                using (velneVoConfig dialog = new velneVoConfig(this.Settings, this.FConfig, cobraContext.cobraVersion, cobraContext))
                {
                    // The dialog result is not checked. Its configuration is applied however the
                    // dialog was closed.
                    dialog.ShowDialog();
                    // The serialized string goes into Settings first, then each controller gets
                    // the Configuration object. If one of these steps throws, the steps before it
                    // stay applied and the method returns false.
                    this.Settings.ProviderSettings = dialog.getConfiguration();
                    this.FSearchController.ProviderSettings = dialog.Configuration;
                    this.FDocumentController.ProviderSettings = dialog.Configuration;
                    this.FSerialDocumentController.ProviderSettings = dialog.Configuration;
                    return true;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Bei der Ausführung der Konfiguration ist ein Fehler aufgetreten.");
                return false;
            }

            

        }

        /// <summary>
        /// Diese Methode wird aufgerufen, um beim Ablegen von Dokumenten in einem Serienbrief eine Referenzdatei zu erstellen.
        /// </summary>
        /// <param name="fileName">Der vollständige Pfad+Dateiname des hinzuzufügenden Dokumentes.</param>
        /// <param name="documentField">Feld, welches den Datensatz repräsentiert, an den das Dokument geknüpft werden soll.</param>
        /// <returns>Gibt die Referenz zum Dokument nach dem Hinzufügen zurück.</returns>
        public IDocumentReference AddDocumentReference(string fileName, FieldInfo documentField)
        {
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Start");
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Dateiname = " + fileName);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - FeldID = " + documentField.ID);
            // The document field is only logged. The template is added from the file name alone.
            IDocumentReference result = this.FSerialDocumentController.AddTemplate(fileName);
            // Only the identifier of the new template reference is logged. The file name is logged
            // later, when the reference is assigned.
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Antwort Dokument = " + result.Identifier);
            FLogger.Info("velneVo - Dokumentenreferenz hinzufügen - Ende");
            return result;

        }

        /// <summary>
        /// Diese Methode wird von cobra aufgerufen, wenn ein vorher hinzugefügtes Dokument nachträglich mit zusätzlichen Schlüsselberechtigungen
        /// verknüpft/initialisiert werden soll.
        /// </summary>
        /// <param name="reference">Referenz, welche zugewiesen werden soll</param>
        /// <param name="documentField">Feld, welches den Datensatz repräsentiert, an den das Dokument geknüpft werden soll.</param>
        /// <returns>Gibt die Referenz zum Dokument nach dem Hinzufügen zurück.</returns>
        public DocumentItem AssignDocumentReference(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
        {
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Start");
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Referenz = " + reference.Identifier);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Referenzdatei = " + reference.Filename);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Feldname = " + documentField.FullName);
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - FieldID = " + documentField.ID);
            // The end entry is written before the controller call, so anything the assignment logs
            // or throws appears after "Ende" in the log.
            FLogger.Info("velneVo - Dokumentenreferenz zuweisen - Ende");
            return this.FSerialDocumentController.AssignDocument(reference, documentField, keywords);
        }

        /// <summary>
        /// Gibt eine Referenz auf die Vorlage basierend auf dem Dokument zurück.
        /// </summary>
        /// <param name="documentItem">Dokument, zu welchem die Referenz des Dokuments gefunden werden soll.</param>
        public IDocumentReference GetReference(DocumentItem documentItem)
        {
            return this.FSerialDocumentController.GetReference(documentItem);
        }


        /// <summary>
        /// Kopiert die Datei(en) der Referenz auf den angegebenen Pfad.
        /// </summary>
        /// <param name="reference">Referenz, deren Datei(en) nach destinationPath kopiert werden soll(en).</param>
        /// <param name="destinationPath">Pfad, wohin die Datei(en) kopiert werden sollen.</param>
        public bool SaveDocumentReferenceFiles(IDocumentReference reference, string destinationPath)
        {
            return this.FSerialDocumentController.CopyReference(reference, destinationPath);
        }


        /// <summary>
        /// Funktion, die aufgerufen wird, sobald der dateiname des Dokumentes per velneVoPlugIn abgerufen werden soll.
        /// </summary>
        /// <param name="identifier">ID des Dokumentes für welche der Name ausgelesen werden soll.</param>
        /// <returns>Dateiname als string</returns>
        public string GetFileName(string identifier)
        {
            FLogger.Info("velneVo - Dateiname auslesen - Start");
            FLogger.Info("velneVo - Dateiname auslesen - identifier = " + identifier);

            string fileName = string.Empty;
            // The success flag is only logged. The caller gets whatever fileName holds afterwards,
            // which starts as the empty string.
            bool documentResult = FDocumentController.GetFileName(identifier, out fileName);
            FLogger.Info("velneVo - Dateiname auslesen - Antwort = " + documentResult.ToString());
            FLogger.Info("velneVo - Dateiname auslesen - Dateiname = " + fileName);
            FLogger.Info("velneVo - Dateiname auslesen - Ende");

            return fileName;
        }

        /// <summary>
        /// Funktion, die aufgerufen wird, sobald die Dateioperation fuer das Dokument bzw. die Datei durchzufuehren ist.
        /// </summary>
        /// <param name="identifier">ID des Dokumentes für welche die Dateioperation durchgefuehrt werden soll.</param>
        /// <returns>Stream des Dokumentes</returns>
        public Stream GetStream(string identifier)
        {
            return null;
        }

        /// <summary>
        /// Bei TRUE, ist die Methode GetFileName() verfügbar.
        /// </summary>
        public bool SupportsGetFilename
        {
            get 
            { 
                // The host is told that GetFileName is available, so it can fetch documents by
                // file name instead of through GetStream.
                return true; 
            }
        }

        /// <summary>
        /// Speichern der Konfigurationseinstellungen im xml-Format.
        /// </summary>
        /// <param name="value">Verkettung der Konfigurationseinstellungen'</param>
        public void SetSettings(IDmsSettings value)
        {
            // FSettings is assigned before parsing, so Settings returns the new object even if its
            // contents cannot be read.
            this.FSettings = value;
            // Null and an empty string are handled alike. Either one gives a default Configuration
            // instead of being passed to the deserializer.
            if ((this.FSettings.ProviderSettings == null) || (this.FSettings.ProviderSettings == string.Empty))
            {
                this.FConfig = new Configuration();
                //dieser String muss explizit angegeben werden, weil null auf der Datenbank nicht gespeichert wird (NOT NULL Constraint)
                this.FSettings.ProviderSettings = string.Empty;
            }
            else
            {
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));
                    XmlTextReader xmlReader = new XmlTextReader(new StringReader(this.FSettings.ProviderSettings));
                    // With DTDs prohibited and no resolver, the reader throws on any DOCTYPE in
                    // the stored settings and never fetches external resources. Such input then
                    // ends in the catch below.
                    xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlReader.XmlResolver = null;
                    // With verifyObjectName set to true, the root element must match the data
                    // contract name of Configuration. Any other root throws and goes to the
                    // fallback below.
                    this.FConfig = serializer.ReadObject(xmlReader, true) as Configuration;
                }
                catch (Exception)
                {
                    // On any read failure FConfig falls back to a default Configuration, while
                    // FSettings still holds the unreadable string. That string is only replaced
                    // once the configuration dialog writes new settings.
                    this.FConfig = new Configuration();
                    MessageBox.Show("Die Einstellungen konnten nicht geladen werden. Bitte schließen Sie cobra und versuchen Sie es erneut oder erstellen Sie eine neue Konfiguration.", "Fehler!");
                }
            }
        }

        /// <summary>
        /// The host context is used by Initialize and by the configuration dialog, so it has to be
        /// set before either of them runs.
        /// </summary>
        public IcobraInfo cobraContext { get; set; }
    }
}
