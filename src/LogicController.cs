/*
 * Connects the plug-in to the ELO archive. Initialize builds the Configuration from a serialized
 * XML string unless one was already assigned, creates the shared license checker and sets up the
 * ELOController, and the document methods depend on those fields. OpenDocument and DeleteDocument
 * turn an identifier into a numeric ELO id, read the document's access flags and act only when the
 * needed flag is present, logging each failure and showing a message box. CheckLicense tries a
 * fixed order of product IDs on one license checker. The protected helpers build empty
 * DocumentItem values or read a subject line from a registry entry or an MSG file.
 */
using Cobra.Common.DocumentManagement;
using Cobra.Common.Logging;
using Cobra.Common;
using velneVo.Config;
using velneVo.ELO;
using IDNET.CLASSES.LICENSESERVER;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace velneVo
{
    /// <summary>
    /// Initialize must run before OpenDocument or DeleteDocument, because FELOController stays null
    /// until then and the resulting exception is only logged.
    /// </summary>
    internal class LogicController
    {    
        /// <summary>
        /// Assigned in Initialize from ELOController.GetInstance and stays null until then.
        /// </summary>
        protected ELOController FELOController = null;
        /// <summary>
        /// Set either through the ProviderSettings setter or by Initialize. CheckLicense and
        /// Initialize read the license server URL and port from it, so it must be non-null before
        /// either of them creates the license checker.
        /// </summary>
        protected Configuration FProviderSettings = null;
        protected String FProviderName = "";
        protected ICobraLogger FLogger = CobraMain.Logger;

        /// <summary>
        /// Created once, by whichever of Initialize or CheckLicense runs first, and then reused.
        /// CheckLicense changes its ProductID before each check, so the value left behind is the
        /// last ID tried.
        /// </summary>
        protected LicenseCheck FLicenseServer;

        /// <summary>
        /// Returns a blank item with no document reference, tagged with the provider name, with
        /// each date taken from its own DateTime.Now call.
        /// </summary>
        protected DocumentItem CreateEmptyDocumentItem()
        {
            DocumentItem item = new DocumentItem 
            {
                Identifier = "",
                Provider = FProviderName,
                HasDocumentReference = false,
                DocumentSuffix = "",
                Caption = "",
                DateCreate = DateTime.Now,
                DateModified = DateTime.Now
            };
            return item;
        }

        /// <summary>
        /// Returns true as soon as one license rule passes. With isProf, either of two product IDs
        /// is enough. Otherwise the IDs are tried in a fixed order. Most are pairs, where the first
        /// ID must pass and then a second one (BT or BR) must pass too, while BS and BQ stand
        /// alone. For example, if AU passes but BT fails, the failure is logged and the search
        /// moves on to AV.
        /// </summary>
        protected bool CheckLicense( bool isProf )
        {
            // Holds the error text of the most recent failed check, which the user sees in the
            // message box when all rules fail. It is still empty if an exception occurs before any
            // check has returned.
            String LError = "";
            if (FLicenseServer == null)
            { //bitte nicht das alte Objekt hier löschen und ein neues erzeugen!
                // Runs outside the try block, so a null FProviderSettings or a failing constructor
                // throws to the caller instead of being logged.
                this.FLicenseServer = new LicenseCheck(this.FProviderSettings.LicenseServerURL, this.FProviderSettings.LicenseServerPort, "AU");
            }

            try
            {
                if (FLicenseServer != null)
                {
                    if (isProf)
                    { //ELO_Prof-Version
                        FLicenseServer.ProductID = "BU";
                        if (FLicenseServer.checkLicense(out LError))
                            return true;
                        else
                        {
                            FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));
                        }

                        FLicenseServer.ProductID = "BN";
                        if (FLicenseServer.checkLicense(out LError))
                            return true;
                        else
                        {
                            FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));
                        }
                    }
                    else
                    {//Basic-version
                        // The second check reuses the same ProductID field. So the log line after
                        // a pair names BT when the primary ID passed and BT failed, and names the
                        // primary ID when that one failed.
                        FLicenseServer.ProductID = "AU";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BT";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        FLicenseServer.ProductID = "AV";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BT";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        FLicenseServer.ProductID = "BJ";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BT";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        FLicenseServer.ProductID = "BK";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BT";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        // Unlike the pairs, BS is checked alone, with no second ID required.
                        FLicenseServer.ProductID = "BS";
                        if (FLicenseServer.checkLicense(out LError))
                            return true;
                        else
                        {
                            FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));
                        }

                        // From here on, the second ID each pair requires is BR instead of BT.
                        FLicenseServer.ProductID = "AW";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BR";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));
                        
                        FLicenseServer.ProductID = "AX";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BR";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        FLicenseServer.ProductID = "BE";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BR";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        FLicenseServer.ProductID = "BF";
                        if (FLicenseServer.checkLicense(out LError))
                        {
                            FLicenseServer.ProductID = "BR";
                            if (FLicenseServer.checkLicense(out LError))
                                return true;
                        }
                        FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));

                        // Last rule tried; if it fails, its error text is what the message box
                        // shows.
                        FLicenseServer.ProductID = "BQ";
                        if (FLicenseServer.checkLicense(out LError))
                            return true;
                        else
                        {
                            FLogger.Debug(String.Format("Keine Lizenz für {0}: {1}", FLicenseServer.ProductID, LError));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the search at once: later IDs are not tried, and execution
                // falls through to the message box and a false result.
                FLogger.Error("Beim Überprüfen der Lizenz ist ein Fehler aufgetreten.", ex);
            }
            // Shown on every failure path, including after an exception, so the user always sees
            // the last license error text, even if it is empty.
            MessageBox.Show(LError);
            return false;
        }

        /// <summary>
        /// Walks HKCU\Software\dorvorix\cobra Link for TobitSoftware\2013 one level at a time and
        /// returns false as soon as a level is missing. It succeeds only when that key's Mailfile
        /// value equals the file-name part of filename. The Subject value is then returned through
        /// shortdescription, with unwanted characters removed.
        /// </summary>
        protected bool ReadTobitSoftwareLinkInfos( string filename, out String shortdescription )
        {
            // Set first so the out value is empty on every false return.
            shortdescription = "";
            RegistryKey rootRegkey = null;
            try
            {
                FLogger.Debug("Read Tobit-Regs 1");
                rootRegkey = Registry.CurrentUser;
                FLogger.Debug("Read Tobit-Regs 2");
                if (!rootRegkey.GetSubKeyNames().Contains("Software"))
                {
                    return false; 
                }
                FLogger.Debug("Read Tobit-Regs 3");
                // Each level opens the subkey and disposes its parent through the using block,
                // keeping only the child in rootRegkey. The finally block then closes whichever
                // key was reached last.
                using (RegistryKey parentKey = rootRegkey) rootRegkey = parentKey.OpenSubKey("Software");    
                if (!rootRegkey.GetSubKeyNames().Contains("dorvorix"))
                {
                  return false;
                }
                FLogger.Debug("Read Tobit-Regs 4");
                using (RegistryKey parentKey = rootRegkey) rootRegkey = parentKey.OpenSubKey("dorvorix");    
                if (!rootRegkey.GetSubKeyNames().Contains("cobra Link for TobitSoftware"))
                {
                 return false;
                }
                FLogger.Debug("Read Tobit-Regs 5");
                using (RegistryKey parentKey = rootRegkey) rootRegkey = parentKey.OpenSubKey("cobra Link for TobitSoftware");    
                if (!rootRegkey.GetSubKeyNames().Contains("2013"))
                {
                 return false;
                }
                FLogger.Debug("Read Tobit-Regs 6");
                using (RegistryKey parentKey = rootRegkey) rootRegkey = parentKey.OpenSubKey("2013");
                FLogger.Debug("Read Tobit-Regs 7: "+rootRegkey.GetValue("Mailfile"));
                FLogger.Debug("Read Tobit-Regs 7: " + System.IO.Path.GetFileName(filename));
                // Compares only the file name, so a file with the same name in any folder matches,
                // and the == comparison is case-sensitive. If Mailfile or Subject is missing,
                // GetValue returns null, ToString throws, and the catch returns false.
                if (rootRegkey.GetValue("Mailfile").ToString() == System.IO.Path.GetFileName(filename))
                {
                    FLogger.Debug("Read Tobit-Regs 8");
                    shortdescription = rootRegkey.GetValue("Subject").ToString();
                    FLogger.Debug("Read Tobit-Regs 9: "+shortdescription);
                    // Removes / : * ? " < > | and # from the subject; for example, "Re: Offer #5"
                    // becomes "Re Offer 5".
                    Regex r = new Regex(@"[\/:\*\?\""<>|#]");
                    shortdescription = r.Replace(shortdescription, "");
                    
                    return true;
                }
                else
                {
                    FLogger.Debug("Read Tobit-Regs 10");
                    return false;
                }
                
            }
            catch ( Exception ex)
            {
                FLogger.Error("velnevo -> Fehler beim Auslesen der Daten aus TobitSoftware Link for cobra",ex);
                return false;
            }
            finally
            {
                // Each opened subkey is closed once it is read; the root key is left as it is.
                rootRegkey?.Close();
            }
        }	

        /// <summary>
        /// Returns the subject of an MSG file through the mail manager resolved from the cobra
        /// container on each call. The extension test is a substring match, so any extension
        /// containing msg qualifies. For other files the method returns false without opening the
        /// file.
        /// </summary>
        protected bool ReadMsgInfos( string filename, out String shortdescription )
        {
            shortdescription = "";
            bool ReturnValue = false;
            if ( System.IO.Path.GetExtension(filename).Contains( "msg" ) )
            {//die Datei ist eine MSG
                try 
                {
                    Cobra.Common.MailManager.Interfaces.IMailManagerController MailManagerController =
                        Cobra.Common.CobraMain.Container.ResolveType<Cobra.Common.MailManager.Interfaces.IMailManagerController>();
                    // A failure to resolve the service or read the mail is logged and leaves the
                    // result false with an empty subject.
                    Cobra.Common.MailManager.Interfaces.IMail mmail = MailManagerController.GetMail(filename);
                    shortdescription = mmail.Subject;
                    ReturnValue = true;
                }
                catch (Exception ex)
                {
                    FLogger.Error("Fehler beim Lesen der Msg-Daten aus der Datei "+filename,ex);
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Write-only. Assigning settings before Initialize makes Initialize skip parsing its
        /// settings string.
        /// </summary>
        public Configuration ProviderSettings
        {
            set { FProviderSettings = value; }
        }

        /// <summary>
        /// Returns true only when the document is found, its ACL can be read, the ACL carries the
        /// Delete flag and ELO reports success. Every other outcome is logged and returns false.
        /// </summary>
        public bool DeleteDocument(String identifier)
        {
            try 
            {
                // The inner catch logs unexpected errors and falls through to return false. The
                // outer catch handles only exceptions that escape it, such as one thrown while
                // logging, and tells the user with a message box.
                try 
                {
                    Int32 TheId = Int32.MinValue;
                    //das Dokument finden
                    if ( !this.FELOController.FindDocument( identifier, out TheId ) )
                    {
                        FLogger.Error( String.Format( "Das Dokument {0} konnte nicht gefunden werden.", identifier ) );
                        return false;
                    }
                    //die Löschrechte prüfen
                    Acl DocAcl;
                    //Prüfung auf Dokument
                    DocAcl = this.FELOController.CheckACL( TheId );
                    // The Error flag is tested first, so a failed ACL read stops the call even if
                    // the returned value also has other flags set.
                    if ( DocAcl.HasFlag( Acl.Error ) )
                    {
                        FLogger.Error( String.Format( "Es ist ein Fehler beim Lesen der Berechtigungen des Dokuments {0} aufgetreten.", identifier ) );
                        return false;
                    }
                    if ( DocAcl.HasFlag( Acl.Delete ) )
                    { 
                        // löschen das Dokuments!
                        if ( !this.FELOController.DeleteDocument( TheId ) )
                        {
                            FLogger.Error( String.Format( "Das Dokument {0} konnte nicht gelöscht werden.", identifier ) );
                            return false;
                        }
                        else
                            return true;
                    }
                    else
                    {
                        FLogger.Error( String.Format( "Aufgrund fehlender Berechtigungen konnte das Dokument {0} nicht gelöscht werden.", identifier ) );
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    this.FLogger.Fatal("Es ist ein unerwarteter Fehler beim Löschen des Dokuments aufgetreten.", ex);
                }
                return false;
            }
            catch (Exception ) //Absichern, man weiß ja nie!
            {
                System.Windows.Forms.MessageBox.Show("Das Dokument konnte nicht gelöscht werden.");
		        return false;
            }
        }

        /// <summary>
        /// Has no return value. Every failure (document not found, ACL error, missing Read flag,
        /// ELO refusal or exception) is logged and then reported by a single message box in the
        /// finally block.
        /// </summary>
        public void OpenDocument(String identifier)
        {
            // Set only after ELO reports a successful open. The finally block reads it, so early
            // returns and exceptions all end in the message box.
            Boolean Flag = false;
            try 
            {
                try
                {
                    Int32 TheId = Int32.MinValue;
                    //das Dokument finden
                    if( !this.FELOController.FindDocument( identifier, out TheId ) )
                    {
                            FLogger.Error( String.Format( "Das Dokument {0} konnte nicht gefunden werden.", identifier ) );
                            return;
                    }

                    //die Öffnungsrechte prüfen

                    Acl MyAcl = this.FELOController.CheckACL( TheId );
                    if( MyAcl.HasFlag( Acl.Error ) )
                    {
                            FLogger.Error( String.Format( "Es ist ein Fehler beim Lesen der Berechtigungen des Dokuments {0} aufgetreten.", identifier ) );
                            return ;
                    }
                    // Opening needs the Read flag, whereas DeleteDocument checks Delete.
                    if( MyAcl.HasFlag( Acl.Read ) )
                    { 
                        // öffnen des Dokuments!
                        if( !this.FELOController.OpenDocument( TheId ) )
                        {
                            FLogger.Error( String.Format( "Das Dokument {0}konnte nicht geöffnet werden.", identifier ) );
                        }
							else
                        Flag = true;
                    }
                    else
                    {
                        FLogger.Error( String.Format( "Aufgrund fehlender Berechtigungen konnte das Dokument {0} nicht geöffnet werden.", identifier ) );

                    }
                }
                catch (Exception ex)
                {
                    this.FLogger.Fatal("Es ist ein unerwarteter Fehler beim Öffnen des Dokuments aufgetreten.", ex);
                }
            }
            finally
            {//zur Sicherheit einfach irgendwas machen wenn es zu Except. kommt!
                if (!Flag)
                    MessageBox.Show("Das Dokument konnte nicht geöffnet werden.");
            }
        }


        /// <summary>
        /// Returns true once the configuration, license checker and ELO controller are ready. Each
        /// step runs only when its part is still missing, so repeated calls reuse the existing
        /// objects. A false result is always paired with a message box from the finally block.
        /// </summary>
        public bool Initialize(String settings, IcobraInfo cobraContext )
        {
            Boolean result = false;
            try
            {

                //Konfiguration initialisieren
                if ( FProviderSettings == null )
                {
                    // A null settings string throws here and is caught by the outer handler, which
                    // gives false. An empty string yields default settings.
                    if (!settings.Equals(""))
                    {
                        try
                        {
                            // Reads the Configuration data contract from the XML string. If the
                            // text does not parse, the error is logged and default settings are
                            // used instead.
                            DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));
                            XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(settings));
                            FProviderSettings = serializer.ReadObject(reader, true) as Configuration;
                        }
                        catch (Exception ex)
                        {
                            FLogger.Error("Die gespeicherte Konfiguration konnte nicht wiederhergestellt werden.", ex);
                            FProviderSettings = new Configuration();
                        }

                    }
                    else
                    {
                        FProviderSettings = new Configuration();
                    }

                    // Only logged. With null settings, the license step below throws on
                    // FProviderSettings, and the outer catch turns that into a false result.
                    if ( FProviderSettings == null )
                    {
                        FLogger.Error("Es ist ein Fehler beim Lesen der Konfiguration aufgetreten.");
                    }
                }

                //LiceseServer 
                if (FLicenseServer == null )
                {
                    // Created only if CheckLicense has not already made one. CheckLicense reuses
                    // this object and sets ProductID before each of its checks.
                    FLicenseServer = new LicenseCheck(FProviderSettings.LicenseServerURL, FProviderSettings.LicenseServerPort , "3434" );
                }

                //ELO-Controller initialisieren
                if ( FELOController == null )
                {
                    FELOController = ELO.ELOController.GetInstance();
                }

                // The IsInitialized test lets a controller that is already set up skip a second
                // Initialize call.
                if ( !FELOController.IsInitialized )
                {
                    if ( !FELOController.Initialize( FProviderSettings , cobraContext ) )
                    {
                        FLogger.Error("ELO konnte nicht initialisiert werden.");
                        // Returning from inside the try still runs the finally block, so the user
                        // sees the message box when ELO initialization fails.
                        return result;
                    }

                }
                result = true;
            }
            catch (Exception ex)
            {
                FLogger.Fatal("Der LogicController konnte nicht initialisiert werden.", ex);
            }
            finally
            {
                if (!result)
                {
                    System.Windows.Forms.MessageBox.Show("Es ist ein Fehler bei der Initialisierung der Schnittstelle aufgetreten.");
                }
            }
            return result;
                            
        }
    }
}
