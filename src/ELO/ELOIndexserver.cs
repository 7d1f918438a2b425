/*
 * Wraps one shared index-server connection and uses it to file documents into folder paths, link
 * them under further paths, read their index data and rights, search, and check files out and in.
 * Callers get the single instance from GetInstance and must call Initialize before anything else,
 * because Login reads the configuration that Initialize stores. Most public methods start with
 * RefreshLogin, which pings the session and rebuilds it on failure. Filing takes each Reference of
 * a Classification, turns its levels into a folder chain, writes mask data into those folders,
 * places the document under the first chain and links it under the rest. CheckOutDocument,
 * CheckInDocument and AbortCheckOut share a table of checked-out documents, and the user, group,
 * key and mask lists are cached in fields after their first load.
 */
using Cobra.Common;
using Cobra.Common.DocumentManagement;
using Cobra.Common.Logging;
using EloixClient.IndexServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneVo.ELO
{
    /// <summary>
    /// Only GetInstance creates an object of this class, so the connection, the checkout table and
    /// the cached lists are shared by every caller. No member takes a lock around this shared
    /// state.
    /// </summary>
    class ELOIndexserver
    {
        #region Members

        /// <summary>
        /// The live index-server connection. Null means "not connected": Login builds a new one
        /// only in that case, and RefreshLogin sets it back to null when the session no longer
        /// answers. Every server call goes through FIx.Ix.
        /// </summary>
        private IXConnection FIx;
        /// <summary>
        /// The constant set of the current connection, taken again on each new login.
        /// </summary>
        private IXServicePortC FIxConst;

        /// <summary>
        /// Set by Initialize. PutDocument reads GroupsOfUser from it to expand the group
        /// placeholder into the user's groups.
        /// </summary>
        private IcobraInfo FCobraContext;

        /// <summary>
        /// Maps an object id to the Document returned by its checkout. CheckOutDocument adds the
        /// entry, CheckInDocument reuses and removes it, and AbortCheckOut removes it. Add throws
        /// on a duplicate key, so a second CheckOutDocument for the same id without a check-in or
        /// abort logs an error and returns an empty string, even though the file has already been
        /// downloaded.
        /// </summary>
        private Dictionary<int, Document> FCheckedOutDocuments = new Dictionary<int, Document>();

        private bool FIsInitialized = false;

        string ELOType = "";

        private IDNET.COM.ELO.Professional FELOClient = null;

        /// <summary>
        /// Created lazily by GetInstance and kept for the life of the process.
        /// </summary>
        static private ELOIndexserver FInstance = null;

        public static int MaxArchiveDepth = 35;
        /// <summary>
        /// Upper bound, exclusive, for index field positions in DoSearch and in the line-based
        /// PutDocument. With 49, fields 0 through 48 are visited.
        /// </summary>
        public static int MaxFieldNo = 49;

        /// <summary>
        /// The logger is read once from CobraMain when the singleton is constructed.
        /// </summary>
        private readonly ICobraLogger FLogger = CobraMain.Logger;

        /// <summary>
        /// Stored by Initialize. Login reads IndexserverUseSSO from it and PutDocument reads
        /// UserGroupPairings from it, so both fail while it is still null.
        /// </summary>
        private Config.Configuration FConfiguration = null;
        /// <summary>
        /// Mask list cache for Keyforms. Null means not loaded yet, or the last load failed.
        /// </summary>
        private List<MaskEntry> FListKeyforms = null;
        /// <summary>
        /// Line id to line name of the mask last passed to LoadKeyFormFields. The whole dictionary
        /// is swapped on each load, never merged.
        /// </summary>
        private Dictionary<int, string> FKeyformFields = new Dictionary<int, string>();
        /// <summary>
        /// FUsers and FGroups are loaded together by ReadELOUsers. Null means never loaded, and
        /// GetUsers and GetGroups use that to decide whether to read from the server.
        /// </summary>
        private List<ELOUser> FUsers = null;
        private List<ELOUser> FGroups = null;
        /// <summary>
        /// Key list cache for GetKeys. Once it is non-null it is never read from the server again.
        /// </summary>
        private List<ELOUser> FKeys = null;

        #endregion

        #region Constructors
        /// <summary>
        /// Private, so the only way to obtain an instance is GetInstance.
        /// </summary>
        private ELOIndexserver ()
        {            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the live dictionary rather than a copy. Before LoadKeyFormFields has run it is
        /// the empty dictionary created with the field.
        /// </summary>
        public Dictionary<int, string> KeyformFields
        {
            get
            {
                return this.FKeyformFields;
            }
        }

        /// <summary>
        /// Only read when Login builds a new connection. A changed value takes effect only after
        /// the current session has been dropped by RefreshLogin.
        /// </summary>
        public String URL
        {
            get;
            set;
        }

        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Kept unencrypted in memory. Login passes it through the client's encryptPassword each
        /// time it creates a connection, and an SSO login does not use it.
        /// </summary>
        public String Password
        {
            get;
            set;
        }
        #endregion       

        #region public Methodes                      

        /// <summary>
        /// Login an den Indexserver
        /// </summary>
        /// <returns></returns>
        private bool Login()
        {
            // Returns true without contacting the server when a connection object already exists.
            // Checking whether that session is still alive is RefreshLogin's job, not this
            // method's.
            bool retValue = false;

            try
            {
                // Builds a connection only when there is none. RefreshLogin nulls FIx first so
                // that a dead session is replaced here.
                if (FIx == null)
                {
                    // Connection properties come from the URL. The session options carry the
                    // plug-in caption and version returned by PlugInParameters.
                    var connectionInfo = IXConnFactoryBase.CreateConnProperties(this.URL);
                    var sessionInfo = IXConnFactoryBase.CreateSessionOptions(PlugInParameters.GetCaption(), PlugInParameters.GetVersion());

                    var connfactory = new IXConnFactory(connectionInfo, sessionInfo);

                    // The language, country and machine name sent with the login are all taken
                    // from PlugInParameters.
                    var clientInfo = new ClientInfo();
                    clientInfo.language = PlugInParameters.Language();
                    clientInfo.country = PlugInParameters.Country();

                    // With SSO the configured name and password are ignored. When Initialize has
                    // not run, FConfiguration is null, this line throws, and the catch makes the
                    // method return false.
                    if (this.FConfiguration.IndexserverUseSSO)
                        this.FIx = connfactory.CreateSso(clientInfo, PlugInParameters.MachineName());
                    else
                        this.FIx = connfactory.Create(clientInfo, this.Name, connfactory.IxClient.encryptPassword(this.Password), PlugInParameters.MachineName(), null);
                    
                    // Set only after Create succeeded, so a failed login leaves both fields as
                    // they were and FIx stays null for the next attempt.
                    this.FIxConst = this.FIx.CONST;
                }

                retValue = true;
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the caller sees false.
                FLogger.Error("Beim Login am Indexserver ist ein Fehler aufgetreten.", ex);
            }

            return retValue;
        }
        
        /// <summary>
        /// Creates the folder chain for one Reference in a single checkinSordPath call and returns
        /// the id of its deepest folder. It returns int.MinValue when the login cannot be refreshed
        /// and 0 on any other failure. DoArchive checks for id &gt; 0, so it treats both values as
        /// failure. fullOnly is passed to each level's GetEloValue to choose the folder name.
        /// </summary>
        private int CreateStructure(Reference referenceConfig, bool fullOnly)
        {
            int retValue = int.MinValue;

            if (!this.RefreshLogin())
                return retValue;

            try
            {
                if (referenceConfig != null)
                {
                    // The Sord array is sized by the non-null levels only.
                    int levelCount = 0;
                    foreach (Level level in referenceConfig.LevelList)
                    {
                        if (level != null)
                            levelCount += 1;
                    }

                    var sords = new Sord[levelCount];

                    // i follows the position in LevelList and also advances for null entries, so
                    // it matches the level's position rather than a count of created sords.
                    int i = -1;
                    foreach (Level level in referenceConfig.LevelList)
                    {
                        i += 1;

                        if (level != null)
                        {
                            var newSord = new Sord();

                            // The folder name is the level's value, chosen according to fullOnly.
                            newSord.name = level.GetEloValue(fullOnly);

                            // Maskenzuweisung
                            if (level.UseMask)
                            {
                                // A level with UseMask gives its folder the level mask and one
                                // index key per configured mask line.
                                newSord.mask = level.Mask.ID;

                                var objKeyList = new List<ObjKey>();
                                // j also advances for null lines, so each key id equals the field
                                // position in the mask. For example, lines [x, null, y] produce
                                // keys with ids 0 and 2.
                                int j = -1;
                                foreach (var maskLine in level.Mask.MaskLinesList)
                                {
                                    j += 1;

                                    if (maskLine != null)
                                    {
                                        var objKey = new ObjKey() { id = j, data = new string[] { maskLine.Value } };
                                        objKeyList.Add(objKey);
                                        
                                        // Logs every field written into a path folder. A missing
                                        // keyword name is logged as an empty string.
                                        this.FLogger.Info(string.Format("Ablagepfadmaske Feld: Level={0}, Feld={1}, Wert={2}, Name={3}", i, j, maskLine.Value, maskLine.KeywordName != null ? maskLine.KeywordName : string.Empty));
                                    }
                                }

                                newSord.objKeys = objKeyList.ToArray();
                            }

                            sords[i] = newSord;
                        }
                    }

                    if (sords.Length .Equals(levelCount))
                    {
                        // Checks in the whole chain under the object with id "1". The server
                        // returns one id per element, in path order, reusing folders that already
                        // exist.
                        var result = this.FIx.Ix.checkinSordPath("1", sords, SordC.mbLean);                    
                        // The result is accepted only when there is exactly one id per level,
                        // because ChangeStructureInformation pairs the ids with the levels by
                        // position.
                        if ((result != null) && result.Length.Equals(levelCount))
                        {
                            // Writes each masked level's index data into its folder. The ids are
                            // passed as strings because ChangeStructureInformation parses them
                            // back.
                            this.ChangeStructureInformation(referenceConfig, result.Select(id => id.ToString()).ToArray());

                            // The last element is the deepest folder, the one a document is filed
                            // or linked under.
                            retValue = result[result.GetUpperBound(0)];

                            return retValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FLogger.Error("Beim Erzeugen des Ablagepfads ist ein Fehler aufgetreten.", ex);
            }

            // Reached when referenceConfig is null, when the id count does not match, or after an
            // exception, so all of these return 0.
            return 0;
        }

        private bool RefreshLogin()
        {
            // The session counts as alive only when alive() returns without throwing. Any
            // exception, whether a timeout or an expired ticket, leads to a relogin.
            bool isAlive = false;

            if (this.FIx != null)
            {
                try
                {
                    this.FIx.Ix.alive();
                    isAlive = true;
                }
                catch(Exception ex)
                {
                    this.FLogger.Error("Refresh des Indexserverlogins konnte nicht durchgeführt werden.", ex);
                }
            }
            
            // Also reached when no connection has ever been made. In that case the logout block is
            // skipped and this becomes the first Login.
            if(!isAlive)
            {
                if (this.FIx != null)
                {
                    this.FLogger.Info("Relogin an Indexserver wird ausgeführt.");

                    try
                    {
                        // The logout is attempted so the old session is released on the server. A
                        // failure is only logged, because the old connection is discarded either
                        // way.
                        this.FIx.Logout();
                    }
                    catch (Exception ex)
                    {
                        this.FLogger.Error("Bei dem Logout von dem Indexserver vor dem Relogin ist ein Fehler aufgetreten.", ex);
                    }

                    // Nulling FIx is what makes Login build a new connection instead of returning
                    // early.
                    this.FIx = null;
                }
                // The result of this method is the result of the new login, so callers that get
                // false skip their server work.
                isAlive = this.Login();

            }

            return isAlive;
        }

        /// <summary>
        /// Files an existing document, given by its GUID, under every reference path in docConfig.
        /// The first path receives the document by a move and each later path only gets a reference
        /// to it. identifier receives oldGUID once the first path exists. The method returns false
        /// as soon as one path cannot be created, but paths already handled stay as they are.
        /// </summary>
        public bool DoArchive(Classification docConfig, string filename, string oldGUID, out string identifier)
        {
            bool retValue = false;
            identifier = string.Empty;
            
            
            try
            {
                // When oldGUID resolves to an object, every parent link except the first is
                // removed first, so the set of references is rebuilt from docConfig. FindDocument
                // returns false for unknown identifiers, and then nothing is deleted.
                if((oldGUID != null) && !oldGUID.Equals(string.Empty) && this.FindDocument(oldGUID, out int oldObjId))
                    this.DeleteAllRefs(oldObjId);

                int i = -1;
                foreach(Reference reference in docConfig.References)
                {
                    i += 1;

                    // Each reference gets its own folder chain, named according to
                    // FullReferencesOnly.
                    int id = this.CreateStructure(reference, docConfig.FullReferencesOnly);

                    // id > 0 rejects both failure values of CreateStructure, int.MinValue and 0.
                    if(id > 0)
                    {
                        if(i == 0)
                        {                           
                            if ((oldGUID != null) && !oldGUID.Equals(string.Empty))
                            {
                                // The MOVE mode of copySord changes the document's primary parent.
                                // A result of 0 or less is only logged, and identifier is still
                                // set below.
                                if (!(this.FIx.Ix.copySord(id.ToString(), oldGUID, null, CopySordC.MOVE) > 0))
                                {
                                    this.FLogger.Error("Das Dokument " + oldGUID + " konnte nicht an den Ablageort " + id.ToString() + " verschoben werden.");
                                }

                                identifier = oldGUID;
                            }
                        }
                        else
                        {                            
                            // The REFERENCE mode of copySord adds one more parent link without
                            // moving the document. A failure is logged and the loop goes on with
                            // the next reference.
                            if (!(this.FIx.Ix.copySord(id.ToString(), identifier, null, CopySordC.REFERENCE) > 0))
                            {
                                this.FLogger.Error("Von dem Dokument " + identifier + " konnte keine Referenz am Ablageort " + id.ToString() + " erzeugt werden.");
                            }
                        }
                    }
                    else
                    {
                        this.FLogger.Error("Das Dokument wurde nicht im Pfad abgelegt, da dieser nicht erzeugt werden konnte");
                        // Returning here skips the remaining references, and retValue is still
                        // false.
                        return retValue;
                    }   
                }

                // Reached only when every reference produced a folder chain, whatever the result
                // of the individual copySord calls.
                retValue = true;
            }                
            catch (Exception ex)
            {
                FLogger.Error("Beim der Ablage des Dokuments ist ein Fehler aufgetreten.", ex);
            }

            return retValue;
        }

        /// <summary>
        /// Entfernt alle Referenzen auf das Dokument
        /// </summary>
        /// <param name="ObjId"></param>
        private void DeleteAllRefs(int ObjId)
        {
            // Without a working session nothing is deleted and the caller is not told.
            if (!this.RefreshLogin())
                return;

            try
            {
                // Only the sord is read, without a lock, to get its parent list.
                var doc = this.FIx.Ix.checkoutSord(ObjId.ToString(), EditInfoC.mbSord, LockC.NO);

                // parentIds[0] is kept and every later parent link is removed. For example,
                // parents [10, 20, 30] leave the document under 10 and delete the links under 20
                // and 30. A document with one parent is left unchanged.
                if((doc != null) && (doc.sord != null) && doc.sord.parentIds.Length > 1)
                {
                    for (int i = 1; i < doc.sord.parentIds.Length; i++)
                    {
                        // deleteSord is called with the parent id and the document guid, so only
                        // that one link is removed. A failing entry is logged and the loop goes
                        // on.
                        if (!this.FIx.Ix.deleteSord(doc.sord.parentIds[i], doc.sord.guid, LockC.NO, null))
                            this.FLogger.Error("Beim Löschen der Referenz " + doc.sord.parentIds[i] + " des Dokuments " + doc.sord.guid + " ist ein Fehler aufgetreten.");
                    }
                }
            }
            catch(Exception ex)
            {
                this.FLogger.Error("Es ist Fehler beim Löschen der Referenzen des Dokumentes " + ObjId.ToString() + " aufgetreten.", ex);
            }
        }

        /// <summary>
        /// Creates a new document with one file version under parentId and returns the GUID the
        /// server assigns, or an empty string on any failure. It does not refresh the login itself,
        /// and the DoArchive overload that calls it has just done so.
        /// </summary>
        private string PutDocument(string filename, int parentId, Classification docConfig)
        {
            string retValue = string.Empty;
                
            try
            {
                
                // createDoc only prepares the entry from the mask. Nothing is stored until
                // checkinDocEnd at the end.
                var createInfo = this.FIx.Ix.createDoc(parentId.ToString(), docConfig.Mask.ID.ToString(), null, EditInfoC.mbAll);

                // Both the sord and the document part are required, because the version list and
                // the ACL are written into them below.
                if (!((createInfo != null) && (createInfo.sord != null)) || (createInfo.document == null))
                {
                    this.FLogger.Error("Beim Vorbereiten des neuen Archiveintrags ist ein Fehler aufgetreten.");
                    return retValue;
                }

                // Every index key the mask prepared is looked up in the mask lines by its id. Keys
                // with a configured line get that single value, and the others keep what the
                // server filled in.
                foreach (ObjKey key in createInfo.sord.objKeys)
                {
                    MaskLine line = docConfig.Mask.MaskLinesList[key.id];
                    if (line != null)
                    {
                        key.data = new string[1];
                        key.data[0] = line.Value;
                    }
                }

                // The short description becomes the object name, with the hidden text and the
                // document date taken from the mask. DateToIso converts the date into the server's
                // format.
                createInfo.sord.name = docConfig.KurzBez.GetEloValue(false, true);
                createInfo.sord.hiddenText = docConfig.Mask.HiddenText;
                createInfo.sord.XDateIso = this.FIx.DateToIso(docConfig.Mask.DocDate);                

                // ACL entries are built from docConfig.ACLUsers. The ids int.MinValue and
                // int.MaxValue are the user and group placeholders that GetUsers and GetGroups
                // append, and every id strictly between them is a real account or key id.
                var listAcl = new List<AclItem>();
                foreach (ELOUser aclElement in docConfig.ACLUsers)
                {
                    if ((int.MinValue < aclElement.ID) && (aclElement.ID < int.MaxValue))
                    {
                        // A key entry carries only its id and type 10, with no access bits.
                        if (aclElement.IsKey)
                        {
                            var item = new AclItem();
                            item.id = aclElement.ID;
                            item.type = 10;
                            listAcl.Add(item);
                        }
                        else
                            listAcl.Add(CreateELOACLItem(aclElement.ACL, aclElement.ID, false));

                    }
                    else
                    {
                        // The user placeholder becomes the user of this connection, with the
                        // placeholder's own flags.
                        if (!aclElement.IsKey && aclElement.ID.Equals(int.MinValue))
                        {
                            listAcl.Add(CreateELOACLItem(aclElement.ACL, this.FIx.UserId, false));
                        }
                        else
                        {
                            // The group placeholder (int.MaxValue, not a key) expands into one
                            // entry per group of the current CRM user that has a configured
                            // pairing. A key whose id is one of the two extremes adds nothing.
                            if (!aclElement.IsKey)
                            {
                                foreach (Cobra.Common.UserManagement.IPrincipal group in this.FCobraContext.GroupsOfUser)
                                {
                                    ELOUser eloUser = null;

                                    // The lookup goes by the group's long name, and groups without
                                    // a pairing are skipped. The entry takes the ACL stored on the
                                    // pairing, not the placeholder's.
                                    if (this.FConfiguration.UserGroupPairings.TryGetValue(group.Longname, out eloUser))
                                    {
                                        if(eloUser != null)
                                        {
                                            listAcl.Add(CreateELOACLItem(eloUser.ACL, eloUser.ID, true));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                createInfo.sord.aclItems = listAcl.ToArray();

                // The prepared document gets exactly one version. Its extension comes from the
                // file name and its storage path from the new sord.
                createInfo.document.docs = new DocVersion[1];
                createInfo.document.docs[0] = new DocVersion();
                createInfo.document.docs[0].ext = this.FIx.GetFileExt(filename);
                createInfo.document.docs[0].pathId = createInfo.sord.path;

                // Upload happens in three steps. checkinDocBegin returns the document with an
                // upload URL, Upload sends the file there, and checkinDocEnd commits the sord and
                // the version together. All three must run in this order.
                createInfo.document = this.FIx.Ix.checkinDocBegin(createInfo.document);

                // The upload result has to be stored on the version, or checkinDocEnd cannot
                // attach the file.
                createInfo.document.docs[0].uploadResult = this.FIx.Upload(createInfo.document.docs[0].url, filename);

                createInfo.document = this.FIx.Ix.checkinDocEnd(createInfo.sord, SordC.mbAll, createInfo.document, LockC.NO);

                // The GUID only exists after checkinDocEnd, so an exception in any earlier step
                // leaves the empty result.
                retValue = createInfo.sord.guid;

            }
            catch (Exception ex)
            {
                FLogger.Error("Beim Erstellen eines neuen Dokuments im Archiv über den Indexserver ist ei nFehler aufgetreten.", ex);                
            }

            return retValue;
        }

        public bool DeleteDocument(int objID)
        {
            if (!this.RefreshLogin())
                return false;

            try
            {
                // A null parent id together with the object id deletes the object itself rather
                // than a single link. The boolean comes straight from the server.
                return this.FIx.Ix.deleteSord(null, objID.ToString(), LockC.NO, null);
            }
            catch (Exception ex)
            {   
                this.FLogger.Error("Beim Löschen des Dokuments " + objID + " ist ein Fehler aufgetreten.", ex);
            }

            return false;
        }

        public bool ReadDocumentValues(int objID, out Mask docValues)
        {
            bool retValue = false;

            docValues = null;

            if(!this.RefreshLogin())
                return false;

            try
            {
                // Read without a lock, so this call neither blocks nor is blocked by another
                // user's checkout.
                var checkinfo = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbAll, LockC.NO);

                if(checkinfo != null)
                {
                    // docValues is created before the fields are read, so a failure after this
                    // point leaves it partly filled while the method returns false.
                    docValues = new Mask();

                    // GetUpperBound(0) selects the last entry of the version list. For three
                    // versions that is index 2.
                    docValues.FileSuffix = checkinfo.document.docs[checkinfo.document.docs.GetUpperBound(0)].ext;
                    docValues.Subject = checkinfo.sord.name;
                    // DateTime.Parse reads the ISO strings with the current culture. A value it
                    // cannot read throws, and the catch turns that into false.
                    docValues.DocDate = System.DateTime.Parse(checkinfo.sord.XDateIso);
                    docValues.ArcDate = System.DateTime.Parse(checkinfo.sord.IDateIso);
                    retValue = true;
                }
            }
            catch(Exception ex)
            {
                this.FLogger.Error("Beim Auslesen der Daten des Dokuments " + objID.ToString() + " ist ein Fehler aufgetreten.", ex);
            }

            return retValue;

        }

        public bool ReadDocumentValues(int objID, out Classification docValues)
        {
            bool retValue = false;

            docValues = null;

            if (!this.RefreshLogin())
                return false;

            try
            {
                var checkinfo = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbAll, LockC.NO);

                if (checkinfo != null)
                {
                    // Same reads as the Mask overload, but the values go into the Mask owned by
                    // the new Classification.
                    docValues = new Classification();

                    docValues.Mask.FileSuffix = checkinfo.document.docs[checkinfo.document.docs.GetUpperBound(0)].ext;
                    docValues.Mask.Subject = checkinfo.sord.name;
                    docValues.Mask.DocDate = System.DateTime.Parse(checkinfo.sord.XDateIso);
                    docValues.Mask.ArcDate = System.DateTime.Parse(checkinfo.sord.IDateIso);
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                this.FLogger.Error("Beim Auslesen der Daten des Dokuments " + objID.ToString() + " ist ein Fehler aufgetreten.", ex);
            }

            return retValue;

        }

        /// <summary>
        /// Searches documents by a date range and by the value of each configured mask line and
        /// returns one item per hit, with its index fields, name and dates. It uses FIx without
        /// RefreshLogin, so it needs a working connection. Any exception ends the search and
        /// returns the items collected so far.
        /// </summary>
        public List<Search.SearchResultItem> Search(Mask searchValues)
        {
            var result = new List<Search.SearchResultItem>();

            if (searchValues != null)
            {
                try
                {
                    var findInfo = new FindInfo();

                    findInfo.findByIndex = new FindByIndex();
                    findInfo.findOptions = new FindOptions();

                    // The date range is "from", the server's range delimiter and "to" in one
                    // string, with the delimiter taken from a default FindOptions.
                    findInfo.findByIndex.xDateIso = this.FIx.DateToIso(searchValues.DocDate) +  findInfo.findOptions.rangeDelimiter + this.FIx.DateToIso(searchValues.DocDateTo);

                    var objKeyList = new List<ObjKey>();
                    // i counts null lines too, so each condition's id is the field position in the
                    // mask.
                    int i = -1;
                    foreach(MaskLine line in searchValues.MaskLinesList)
                    {
                        i += 1;

                        if(line != null)
                        {
                            var key = new ObjKey();
                            key.id = i;
                            key.data = new string[1];
                            key.data[0] = line.Value;

                            objKeyList.Add(key);
                        }
                    }
                    findInfo.findByIndex.objKeys = objKeyList.ToArray();

                    findInfo.findByType = new FindByType();
                    // Only documents are returned, not folders.
                    findInfo.findByType.typeDocuments = true;
                    

                    // Requests up to 1000 lean sords per page.
                    var searchResult = this.FIx.Ix.findFirstSords(findInfo, 1000, SordC.mbLean);
                    // Running offset for paging. After two full pages of 1000 the next request
                    // starts at 2000.
                    int sordStartIndex = 0;

                    if (searchResult != null)
                    {
                        bool doSearch = true;
                        while (doSearch)
                        {
                            foreach (Sord foundDoc in searchResult.sords)
                            {
                                var item = new Search.SearchResultItem();
                                item.Identifier = foundDoc.guid;

                                // Each hit costs one more checkout, only to read the extension of
                                // its latest version.
                                var checkInfo = this.FIx.Ix.checkoutSord(foundDoc.guid, EditInfoC.mbDocument, LockC.NO);
                                if(checkInfo != null)
                                {
                                    item.Suffix = checkInfo.document.docs[checkInfo.document.docs.GetUpperBound(0)].ext;
                                }

                                // Multiple values of one field are joined with '¶' and the
                                // trailing mark is cut off. Data ["A", "B"] becomes "A¶B", and
                                // empty data gives an empty string.
                                foreach(ObjKey key in foundDoc.objKeys)
                                {
                                    string value = string.Empty;
                                    foreach(string val in key.data)
                                    {
                                        value += val + '¶';
                                    }

                                    if (value.EndsWith("¶"))
                                        value = value.Substring(0, value.Length - 1);

                                    // Values are stored under the field's name, not its position.
                                    // Two fields with the same name overwrite each other if
                                    // SetValue replaces values.
                                    item.SetValue(key.name, value);
                                }

                                // Sonderfälle
                                item.SetValue("Dokument", foundDoc.name);
                                // The dates are passed on in the server's raw ISO form.
                                item.SetValue("Dokumentendatum", foundDoc.XDateIso);
                                item.SetValue("Ablagedatum", foundDoc.IDateIso);

                                result.Add(item);
                            }

                            // Requests the next page from the same searchId until the server
                            // reports no more results.
                            if (!searchResult.moreResults)
                                doSearch = false;
                            else
                            {
                                sordStartIndex += searchResult.sords.Length;
                                searchResult = this.FIx.Ix.findNextSords(searchResult.searchId, sordStartIndex, 1000, SordC.mbLean);
                            }
                        }
                        
                        // The search is closed only after the last page. An exception inside the
                        // loop skips this call.
                        this.FIx.Ix.findClose(searchResult.searchId);
                    }
                }
                catch(Exception ex)
                {
                    this.FLogger.Error("Bei der Suche nach den Dokumenten ist ein Fehler aufgetreten.", ex);
                }
            }  
            
            return result;
        }

        /// <summary>
        /// Checks out the newest version with a server lock and downloads it to
        /// %TEMP%\velneVo\&lt;user&gt;\&lt;timestamp&gt;.&lt;ext&gt;. Returns that path, or an
        /// empty string on any error.
        /// </summary>
        public string CheckOutDocument(int objID, bool open)
        {
            string retValue = string.Empty;

            try
            {
                // Checks out the document with a server lock. The login is not refreshed first, so
                // a dead session ends in the catch with an empty result.
                var checkInfo = this.FIx.Ix.checkoutDoc(objID.ToString(), null, EditInfoC.mbDocument, LockC.YES);

                string tempPath = string.Empty;
                // When TEMP is not set this is null, EndsWith throws, and the method returns an
                // empty string.
                tempPath = System.Environment.GetEnvironmentVariable("TEMP");

                if (!tempPath.EndsWith("\\"))
                {
                    tempPath += "\\";
                }
                // A timestamp down to milliseconds makes the file name unique per checkout. For
                // example, a .pdf checked out at 14:03:07.123 gets a name ending in 140307123.pdf.
                tempPath = tempPath + "velneVo\\" + System.Environment.UserName + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + checkInfo.document.docs[checkInfo.document.docs.GetUpperBound(0)].ext;

                // The file is downloaded from the URL of the latest version.
                this.FIx.Download(checkInfo.document.docs[checkInfo.document.docs.GetUpperBound(0)].url, tempPath);

                // The stored Document is what CheckInDocument uploads the new version into later.
                this.FCheckedOutDocuments.Add(objID, checkInfo.document);

                retValue = tempPath;
            }
            catch(Exception ex)
            {
                this.FLogger.Error("Beim Auschecken des Dokuments " + objID.ToString() + " ist ein Fehler aufgetreten.", ex);
            }
            
            return retValue;
        }

        public bool CheckInDocument(int objID, string filename)
        {
            bool retValue = false;

            try
            {
                Document eloDoc = null;
                // Only documents checked out through this instance can be checked in.
                if (this.FCheckedOutDocuments.TryGetValue(objID, out eloDoc))
                {
                    // The version list is replaced by one new version, so only the new file goes
                    // up with this check-in.
                    eloDoc.docs = new DocVersion[1];
                    eloDoc.docs[0] = new DocVersion();
                    eloDoc.docs[0].ext = this.FIx.GetFileExt(filename);

                    
                    // Same three steps as in PutDocument: begin to get an upload URL, upload, then
                    // end to commit the version.
                    eloDoc = this.FIx.Ix.checkinDocBegin(eloDoc);

                    eloDoc.docs[0].uploadResult = this.FIx.Upload(eloDoc.docs[0].url, filename);

                    eloDoc = this.FIx.Ix.checkinDocEnd(null, null, eloDoc, LockC.YES);
                    // The entry is removed only after checkinDocEnd returned. After an exception
                    // it stays, so a retry or AbortCheckOut can still find it.
                    retValue = this.FCheckedOutDocuments.Remove(objID);
                }
                else
                    this.FLogger.Error("Es wurde versucht ein Dokument " + objID.ToString() + " einzuchecken, dass nicht ausgecheckt ist.");
            }
            catch(Exception ex)
            {
                this.FLogger.Error("Beim Einchecken des Dokumentes " + objID.ToString() + " ist ein Fehler aufgetreten.", ex);
            }
            

            return retValue;
        }

        /// <summary>
        /// Maps a CRM access flag set to one archive ACL entry. Each flag that is set adds its
        /// access bit: Read 1, Write 2, Delete 4, Edit 8, List 16. For example, Read|Write gives 3,
        /// and Read|List gives 17.
        /// </summary>
        private AclItem CreateELOACLItem(Cobra.Common.UserManagement.Acl acl, int userId, bool isGroup)
        {
            // access starts at 0, so an ACL without any of the five flags gives an entry with no
            // rights.
            var result = new AclItem();
            result.id = userId;

            if (acl.HasFlag(Cobra.Common.UserManagement.Acl.Read))
            {
                result.access |= 1;
            }
            if (acl.HasFlag(Cobra.Common.UserManagement.Acl.Write))
            {
                result.access |= 2;
            }
            if (acl.HasFlag(Cobra.Common.UserManagement.Acl.Edit))
            {
                result.access |= 8;
            }
            if (acl.HasFlag(Cobra.Common.UserManagement.Acl.Delete))
            {
                result.access |= 4;
            }
            if (acl.HasFlag(Cobra.Common.UserManagement.Acl.List))
            {
                result.access |= 16;
            }

            // Groups get type 0 and users type 1, the same values ReadELOUsers uses to sort the
            // server list into groups and users.
            result.type = isGroup ? 0 : 1;

            return result;
        }

        /// <summary>
        /// Re-files an existing object, given by its id, under every reference path of docConfig.
        /// Each path gets a reference link, and the first one also merges the mask's keywords into
        /// the document. The method stops with false at the first path that cannot be created.
        /// </summary>
        public bool DoArchive(int objID, Classification docConfig, out string shortdescription)
        {
            bool retValue = false;            
            shortdescription = string.Empty;

            try
            {                

                int i = -1;
                foreach (Reference reference in docConfig.References)
                {
                    i += 1;

                    int id = this.CreateStructure(reference, docConfig.FullReferencesOnly);

                    if (id > 0)
                    {
                        // Keywords are merged only once, on the first reference.
                        if(i == 0)
                            this.ChangeKeywords(objID, docConfig);

                        if (!objID.ToString().Equals(string.Empty) && id > 0)
                        {
                            // Every path, including the first, gets only a reference. The
                            // document's existing parent is kept.
                            if (!(this.FIx.Ix.copySord(id.ToString(), objID.ToString(), null, CopySordC.REFERENCE) > 0))
                            {
                                this.FLogger.Error("Von dem Dokument " + objID + " konnte keine Referenz am Ablageort " + id.ToString() + " erzeugt werden.");
                            }
                        }
                    }
                    else
                    {
                        this.FLogger.Error("Von dem Dokument wurde keine Referenz erzeugt, da der Ablagepfad nicht erzeugt werden konnte");
                        return retValue;
                    }
                }

                retValue = true;
            }
            catch (Exception ex)
            {
                FLogger.Error("Beim der Ablage des Dokuments ist ein Fehler aufgetreten.", ex);
            }

            return retValue;
        }

        private void ChangeKeywords(int objID, Classification docConfig)
        {
            try
             {
                // Checked out with a lock, and the final checkinSord is also called with
                // LockC.YES.
                var doc = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbSordLean, LockC.YES);

                if (doc != null && doc.sord != null)
                {
                    // The name is replaced by the subject. New hidden text is appended after a
                    // '¶', so "old" plus "new" gives "old¶new". An empty or null existing text is
                    // simply replaced.
                    doc.sord.name = docConfig.Mask.Subject;
                    doc.sord.hiddenText = ((doc.sord.hiddenText != null) && !doc.sord.hiddenText.Equals(string.Empty)) ? doc.sord.hiddenText + '¶' + docConfig.Mask.HiddenText : docConfig.Mask.HiddenText;

                                        
                    // An empty array lets First and Concat below run when the document has no keys
                    // yet.
                    if(doc.sord.objKeys == null)
                    {
                        doc.sord.objKeys = new ObjKey[0];
                    }

                    // The field loop is bounded by ELOController.MaxFieldNo, not by this class's
                    // MaxFieldNo.
                    for (int i = 0; i < ELOController.MaxFieldNo; i++)
                    {
                        if (docConfig.Mask.MaskLinesList[i] != null)
                        {
                            ObjKey objKey = null;

                            try
                            {
                                // First throws when no key with this id exists; objKey then stays
                                // null and a new key is added below.
                                objKey = doc.sord.objKeys.First(item => item.id.Equals(i));
                            }
                            catch (Exception) {
                            }

                            if (objKey != null)
                            {
                                string value = null;
                                try
                                {
                                    // First throws when the mask value is not among the key's
                                    // values. value then stays null and the new value is added.
                                    value = objKey.data.First(item => item.Equals(docConfig.Mask.MaskLinesList[i].Value));
                                }
                                catch (Exception) {   }
                                
                                if(value == null)                                
                                {
                                    string[] values = new string[1];
                                    values[0] = docConfig.Mask.MaskLinesList[i].Value;

                                    // Union appends without repeating values. Data ["A"] plus "B"
                                    // gives ["A", "B"], while a value already present never
                                    // reaches this line.
                                    objKey.data = objKey.data.Union(values).ToArray() ;
                                }
                            }
                            else
                            {

                                objKey = new ObjKey();
                                objKey.id = i;
                                objKey.data = new string[1];
                                objKey.data[0] = docConfig.Mask.MaskLinesList[i].Value;
                                // Keys are added by building a new array, because the sord's key
                                // list is a plain array.
                                doc.sord.objKeys = doc.sord.objKeys.Concat(new[] { objKey }).ToArray();
                            }
                        }
                    }

                    // A result of 0 or less from checkinSord counts as failure and is only logged.
                    if (!(this.FIx.Ix.checkinSord(doc.sord, SordC.mbLean, LockC.YES) > 0))
                        this.FLogger.Error("Beim Speichern der neuen Dokumentendaten ist ein Fehler aufgetreten.");
                }
                
            }
            catch (Exception ex)
            {
                this.FLogger.Error("Beim Ändern der Verschlagwortung für das Dokument " + objID + " ist ein Fehler aufgetreten.", ex);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Intialisiert den Indexserver
        /// </summary>
        /// <param name="cobraContext">Cobra Kontext</param>
        /// <returns>Gibt <see langword="true"/>, wenn die Verbindung erfolgreich hergestellt werden konnte und ansonsten <see langword="false" /> zurück.</returns>
        public bool Initialize(IcobraInfo cobraContext, Config.Configuration configuration)
        {
            // Credentials and context are stored before Login, which reads FConfiguration. Calling
            // Initialize again replaces them, but Login keeps an existing connection, so a new URL
            // or new credentials take effect only after RefreshLogin has dropped the session.
            this.URL = configuration.IndexserverURL;
            this.Password = configuration.IndexserverPassword;
            this.Name = configuration.IndexserverUsername;
            this.FCobraContext = cobraContext;
            this.FConfiguration = configuration;

            return Login();
        }

        /// <summary>
        /// Gibt die Instanz des ELOIndexservers in Form eines Singelton zurück.
        /// </summary>
        /// <returns></returns>
        public static ELOIndexserver GetInstance()
        {
            // The first call creates the instance. It stays unconnected until Initialize is
            // called.
            if (FInstance == null)
                FInstance = new ELOIndexserver();

            return FInstance;
        }

        /// <summary>
        /// Reloads FUsers and FGroups from the server's combined list of users and groups. Entries
        /// of type 1 become users and type 0 become groups, and any other type is skipped. Read
        /// errors are swallowed, which can leave the lists partly filled.
        /// </summary>
        private void ReadELOUsers()
        {
            if (!this.RefreshLogin())
                return;

            // Existing lists are cleared rather than replaced, so callers holding a reference to
            // them see the new content.
            if (FUsers == null)
                FUsers = new List<ELOUser>();
            else
                FUsers.Clear();

            if (FGroups == null)
                FGroups = new List<ELOUser>();
            else
                FGroups.Clear();

            try
            {
                // The server is asked for all users and groups in a single call.
                var userNames = this.FIx.Ix.getUserNames(null, CheckoutUsersC.ALL_USERS_AND_GROUPS);

                ELOUser newUser;
                for (int i = 0; i < userNames.Length; i++)
                {
                    if (userNames[i].type == 1)
                    {
                        newUser = new ELOUser(userNames[i].name, userNames[i].id, false);
                        FUsers.Add(newUser);
                    }

                    if (userNames[i].type == 0)
                    {
                        newUser = new ELOUser(userNames[i].name, userNames[i].id, true);
                        FGroups.Add(newUser);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public List<ELOUser> GetUsers()
        {
            if (!this.RefreshLogin())
                return null;

            // The first call loads both lists and appends the placeholders: the user "cobra
            // Benutzer" with int.MinValue and the group "cobra Gruppe" with int.MaxValue.
            // PutDocument maps them to the connection's user and to the CRM user's paired groups.
            // Since both lists are filled together, a later GetGroups sees a non-null FGroups and
            // does not add its placeholders again.
            if (FUsers == null)
            {
                try
                {
                    this.ReadELOUsers();
                    // When ReadELOUsers returned early after a failed login, FUsers is still null
                    // and this line throws. The catch logs the error and the method returns null.
                    this.FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                    this.FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
                }
                catch (Exception ex)
                {
                    this.FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", ex);
                }
            }

            return FUsers;
        }

        public List<ELOUser> GetGroups()
        {
            if (!this.RefreshLogin())
                return null;

            // Mirrors GetUsers. Whichever of the two runs first adds both placeholders, once.
            if (FGroups == null)
            {
                try
                {
                    this.ReadELOUsers();
                    this.FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                    this.FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
                }
                catch (Exception ex)
                {
                    this.FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", ex);
                }
            }

            return FGroups;
        }

        public List<MaskEntry> GetSearchForms()
        {
            if (!this.RefreshLogin())
                return null;

            var forms = new List<MaskEntry>();
            try
            {
                // createSord with no parent or mask is used only to get the server's list of mask
                // names.
                EditInfo checkinfo = this.FIx.Ix.createSord(null, null, EditInfoC.mbBasicData);

                for (int i = 0; i < checkinfo.maskNames.Length; i++)
                {
                    // Only masks flagged as search masks are kept. The list is sorted and not
                    // cached, unlike Keyforms.
                    if(checkinfo.maskNames[i].searchMask)
                        forms.Add(new MaskEntry(checkinfo.maskNames[i].name, checkinfo.maskNames[i].id));
                }

                forms.Sort(MaskEntry.compare);

                return forms;
            }
            catch (Exception ex)
            {
                // Errors are logged at Info level and the caller gets null instead of an empty
                // list.
                this.FLogger.Info("Es ist ein Fehler beim Auslesen der Masken aufgetreten. " + ex);
            }

            return null;
        }
        private List<MaskEntry> LoadKeyForms()
        {
            if (!this.RefreshLogin())
                return null;

            var forms = new List<MaskEntry>();
            try
            {
                // Same mask list as GetSearchForms, but every mask is kept.
                EditInfo checkinfo = this.FIx.Ix.createSord(null, null, EditInfoC.mbBasicData);

                for (int i = 0; i < checkinfo.maskNames.Length; i++)
                {
                    forms.Add(new MaskEntry(checkinfo.maskNames[i].name, checkinfo.maskNames[i].id));
                }

                forms.Sort(MaskEntry.compare);

                return forms;
            }
            catch (Exception ex)
            {
                this.FLogger.Info("Es ist ein Fehler beim Auslesen der Masken aufgetreten. " + ex);
            }

            return null;
        }

        /// <summary>
        /// Reads the lines of the named mask and replaces KeyformFields with a map from line id to
        /// line name. After a failure, whatever was collected before it (possibly nothing) still
        /// replaces the previous map. A duplicate line id makes Add throw and stops the read there.
        /// </summary>
        public void LoadKeyFormFields(string keyform)
        {
            if (!this.RefreshLogin())
                return;

            var keyFields = new Dictionary<int, string>();

            try
            {
                // Checked out without a lock, only to read the line definitions.
                DocMaskLine[] lines = this.FIx.Ix.checkoutDocMask(keyform, DocMaskC.mbAll, LockC.NO).lines;

                foreach (DocMaskLine line in lines)
                {
                    keyFields.Add(line.id, line.name);
                }
            }
            catch (Exception ex)
            {
                this.FLogger.Info("Es ist ein Fehler beim Auslesen der Indexzeilennamen der Maske \""+ keyform + "\" aufgetreten. " + ex);
            }
            this.FKeyformFields = keyFields;
        }

        public bool FindDocument(string identifier, out int id)
        {
            // id stays -1 when the login fails or the lookup throws, for example for an unknown
            // identifier.
            id = -1;

            if (!this.RefreshLogin())
                return false;          
            try
            {
                // The identifier can be anything checkoutSord accepts, such as a GUID or an id
                // string. Only the id is requested.
                id = this.FIx.Ix.checkoutSord(identifier, EditInfoC.mbOnlyId, LockC.NO).sord.id;
                return id > 0;
            }
            catch(Exception)
            {
                return false;
            }
            
        }

        public Cobra.Common.UserManagement.Acl CheckACL(int objID)
        {
            // 0 is the empty flag set, returned for an object with no access bits.
            Cobra.Common.UserManagement.Acl retValue = 0;

            if (!this.RefreshLogin())
                return Cobra.Common.UserManagement.Acl.Error;

            try
            {
                // Reads the access bits the server reports for this object and maps them back to
                // flags, the reverse of CreateELOACLItem. For example, 17 gives Read|List and 3
                // gives Read|Write.
                int eloAccess = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbAll, LockC.NO).sord.access;

                if ((eloAccess & 1) == 1)
                    retValue |= Cobra.Common.UserManagement.Acl.Read;
                if ((eloAccess & 2) == 2)
                    retValue |= Cobra.Common.UserManagement.Acl.Write;
                if ((eloAccess & 4) == 4)
                    retValue |= Cobra.Common.UserManagement.Acl.Delete;
                if ((eloAccess & 8) == 8)
                    retValue |= Cobra.Common.UserManagement.Acl.Edit;
                if ((eloAccess & 16) == 16)
                    retValue |= Cobra.Common.UserManagement.Acl.List;

                return retValue;
            }
            catch (Exception ex)
            {
                this.FLogger.Info("Beim Auslesen der Berechtigungen ist ein Fehler aufgetreten: " + ex.ToString());
                // Read errors and login failures both return Acl.Error, so callers can tell them
                // apart from "no rights".
                return Cobra.Common.UserManagement.Acl.Error;
            }

        }

        /// <summary>
        /// Main filing path. oldObjId int.MinValue means a new file, which is uploaded under the
        /// first reference. Any other id means a correction: the document's extra links are removed
        /// and it is moved. For each reference that has configured entries, a '¶'-separated path is
        /// built, created through the string overload of CreateStructure and given its folder index
        /// data. References after the first then get a link to the document.
        /// </summary>
        public bool DoArchive(string newFileName, int oldObjId, Classification docConfig, out string identifier, out string shortdescription)
        {
            bool retValue = false;

            // Holds the object that later references link to. It becomes -1 while a new file is
            // not yet filed, the found id once it is filed, or oldObjId for a correction.
            int lastObjId = 0;
            identifier = "";
            shortdescription = "";

            if (!this.RefreshLogin())
                return retValue;
            
            // For a correction, only the first parent link survives and the document is moved
            // below.
            if (!oldObjId.Equals(int.MinValue))
            {
                // Bei einer Korrektur müssen erst alle Links entfernt werden
                this.DeleteAllRefs(oldObjId);
            }

            if (docConfig.ReferenceCount > 0)
            {
                int parentId;
                string str;
                string path;

                int index = -1;
                foreach (Reference reference in docConfig.References)
                {
                    index += 1;

                    this.FLogger.Info("Ablagepfad erzeugen: Referenz=" + index);
                    if (reference.GetConfiguredCount() > 0) // Wenn die Referenz leer ist, muss sie nicht erzeugt werden
                    {
                        // Ablagepfad erzeugen
                        parentId = 1;
                        string paths = "";

                        int subIndex = -1;
                        foreach (Level level in reference.LevelList)
                        {
                            subIndex += 1;

                            this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}", index, subIndex));    
                            if (level != null)
                            {
                                if (parentId >= 1)
                                {
                                    // The full-only form of the value applies only to references
                                    // after the first.
                                    str = level.GetEloValue(docConfig.FullReferencesOnly && (index > 0));

                                    this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}", index, subIndex, str));
                                    if (!str.Equals(string.Empty))
                                    {
                                        // Each value is followed by '¶' unless its index equals
                                        // LevelCount. A trailing mark is stripped afterwards, so
                                        // "A" and "B" give "A¶B".
                                        if (subIndex != reference.LevelCount)
                                            paths = string.Format("{0}{1}¶", paths, str);
                                        else
                                            paths += str;

                                        this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}, Pfad={3}", index, subIndex, str, paths));
                                    }
                                    else
                                    {
                                        parentId = 0;
                                    }
                                }
                            }
                        }
                        
                        if(paths.EndsWith("¶"))
                        {
                            paths = paths.Remove(paths.Length - 1);
                        }

                        if (parentId >= 1)
                        {
                            string[] ids;

                            this.FLogger.Info("Ablagepfad erzeugen: Pfad=" + paths);
                            // The string overload splits the path on '¶' again and returns one id
                            // per element. The deepest id becomes the parent for the document or
                            // the link.
                            if (this.CreateStructure(paths, out ids))
                            {
                                parentId = int.Parse(ids[ids.GetUpperBound(0)]);
                                // The ids line up with the non-null levels because null levels add
                                // nothing to the path. ChangeStructureInformation relies on that
                                // order.
                                this.ChangeStructureInformation(reference, ids);
                            }
                            else
                            {
                                parentId = 0;
                            }

                            this.FLogger.Info("Ablagepfad erzeugen: ParentID=" + parentId);
                            // A reference after the first links the already filed document under
                            // its folder, but only when a parent exists and lastObjId is not -1.
                            if (index > 0)
                            {
                                if (lastObjId >= 0 && parentId > 0)
                                {                                   
                                    this.FLogger.Info(string.Format("Referenz erzeugen: ObjektID={0}, ParentID={1}", lastObjId, parentId));
                                    // refSord adds the link. Its result is not checked.
                                    this.FIx.Ix.refSord(null, parentId.ToString(), lastObjId.ToString(), 0);                                    
                                }
                                    
                            }
                            else
                            {
                                // A moved document is linked by its own id; a new one once it
                                // has been filed.
                                lastObjId = oldObjId.Equals(int.MinValue) ? -1 : oldObjId;
                                if (oldObjId.Equals(int.MinValue))
                                {

                                    this.FLogger.Info("Dokument ablegen: ParentID=" + parentId);
                                    // Uploads newFileName as a new document under the first path's
                                    // deepest folder.
                                    identifier = this.PutDocument(newFileName, parentId, docConfig);
                                    shortdescription = docConfig.KurzBez.GetEloValue(false, true);

                                    this.FLogger.Info(string.Format("Dokument ablegen: Guid={0}, Kurzbezeichnung={1}", identifier, shortdescription));
                                    // retValue follows only the first reference. Link failures on
                                    // later references do not change it.
                                    retValue = !identifier.Equals(string.Empty);

                                    if (retValue)
                                    {
                                        // lastObjId switches from -1 to the new document's
                                        // object id, so later references link the document
                                        // itself.
                                        this.FindDocument(identifier, out lastObjId);
                                        this.FLogger.Info("Dokument ablegen: ObjektID=" + lastObjId);
                                    }
                                        
                                }
                                else
                                {
                                    this.FLogger.Info(string.Format("Dokument verschieben: ParentID={0}, ObjektID={1}", parentId, oldObjId));
                                    // MoveDocument only logs failures, so this branch reports true
                                    // once the path exists.
                                    this.MoveDocument(parentId, oldObjId, docConfig);

                                    retValue = true;
                                }

                            }
                        }
                    }

                }
            }

            // False when there were no references, when the first reference had no usable path, or
            // when the upload failed.
            return retValue;
        }

        /// <summary>
        /// Tells whether at least one object matches the mask of config and, for each configured
        /// line, that line's KeywordID (not its Value). Only one hit is requested.
        /// </summary>
        public bool DoSearch(Mask config)
        {
            bool retValue = false;

            if (!this.RefreshLogin())
                return retValue;

            if (config != null)
            {
                FindInfo findInfo = new FindInfo();
                FindByIndex findIndex = new FindByIndex();

                findIndex.maskId = config.ID.ToString();

                // The array is MaxFieldNo long and keeps null slots for positions without a mask
                // line, so each condition sits at its field position.
                ObjKey[] conditions = new ObjKey[MaxFieldNo];
                for (int i = 0; i < MaxFieldNo; i++)
                {
                    MaskLine line = config.MaskLinesList[i];
                    if (line != null)
                    {
                        var element = new ObjKey();
                        var value = new string[1];
                        value[0] = line.KeywordID.ToString();
                        element.id = i;
                        element.data = value;
                        conditions[i] = element;
                    }
                }
                findIndex.objKeys = conditions;
                findInfo.findByIndex = findIndex;


                var searchInfo = this.FIx.Ix.findFirstSords(findInfo, 1, SordC.mbMin);
                // The search is closed right away. The first page is already in searchInfo.sords,
                // which is read below.
                this.FIx.Ix.findClose(searchInfo.searchId);

                if (searchInfo.sords.Length > 0)
                {
                    retValue = true;
                }
            }

            return retValue;
        }

        private void MoveDocument(int parentObjId, int objID, Classification docConfig)
        {
            if (!this.RefreshLogin())
                return;

            try
            {
                // The result of the move is not checked, and only exceptions are logged.
                this.FIx.Ix.copySord(parentObjId.ToString(), objID.ToString(), null, CopySordC.MOVE);
            }
            catch (Exception ex)
            {
                this.FLogger.Error(string.Format("Das Dokument mit der Objid " + objID.ToString() + " konnte auf Grund folgenden Fehlers nicht zur ParentID " + parentObjId.ToString() + " verschoben werden: " + ex));
            }

        }

        /// <summary>
        /// Writes the index data of each masked level into the folder created for it, pairing
        /// objIDs and the non-null levels by position. A folder with a different mask is switched to
        /// the level mask first. A failure on one folder is logged and the remaining levels go on.
        /// </summary>
        private void ChangeStructureInformation(Reference refConfig, string[] objIDs)
        {
            if (!this.RefreshLogin())
                return;

            // i advances only for non-null levels, because objIDs holds one id per created folder.
            // With levels [A, null, B] and ids ["101", "102"], A goes to 101 and B to 102.
            int i = -1;
            foreach (Level level in refConfig.LevelList)
            {
                if (level != null)
                {
                    i += 1;

                    // Levels without a mask keep their folders untouched.
                    if (level.UseMask)
                    {
                        int id = int.MinValue;
                        // An id that does not parse skips this level only.
                        if (!int.TryParse(objIDs[i], out id))
                        {
                            this.FLogger.Error(string.Format("Die ObjektID {0} des Strukturelements ist keine gültige Zahl.", objIDs));
                            continue;
                        }

                        try
                        {
                            // The folder is read in full and without a lock so that all its index
                            // keys can be changed.
                            Sord structureElement = this.FIx.Ix.checkoutSord(id.ToString(), EditInfoC.mbAll, LockC.NO).sord;

                            // When the folder has a different mask, it is switched to the level
                            // mask before any data is written, so the key positions match the mask
                            // lines.
                            if (!structureElement.mask.Equals(level.Mask.ID))
                            {
                               structureElement = this.FIx.Ix.changeSordMask(structureElement, level.Mask.ID.ToString(), EditInfoC.mbAll).sord;
                            }

                            // j counts null lines too, so j is the same field position that was
                            // used when the folder was created.
                            int j = -1;
                            foreach (MaskLine line in level.Mask.MaskLinesList)
                            {
                                j += 1;

                                if (line != null)
                                {
                                    // Only the first value of each key is touched. An empty value,
                                    // or OverwriteData, replaces it, with a null line value
                                    // written as an empty string.
                                    if (structureElement.objKeys[j].data[0].Equals(string.Empty) || level.Mask.OverwriteData)
                                        structureElement.objKeys[j].data[0] = line.Value != null ? line.Value : string.Empty;
                                    else
                                    {
                                        // A non-empty value without OverwriteData is changed only
                                        // when SetToMultiIndex is set, and then the new value is
                                        // appended. "X" plus "Y" gives "¶¶X¶Y", "¶¶X¶Y" plus "Z"
                                        // gives "¶¶X¶Y¶Z", and exactly "¶¶" plus "Z" gives "¶¶Z".
                                        if (level.Mask.SetToMultiIndex)
                                        {
                                            if (structureElement.objKeys[j].data[0].StartsWith("¶¶"))
                                                if (!structureElement.objKeys[j].data[0].Equals("¶¶"))
                                                    structureElement.objKeys[j].data[0] = structureElement.objKeys[j].data[0] + "¶" + (line.Value != null ? line.Value : string.Empty);
                                                else
                                                    structureElement.objKeys[j].data[0] = structureElement.objKeys[j].data[0] + (line.Value != null ? line.Value : string.Empty);
                                            else
                                            {
                                                structureElement.objKeys[j].data[0] = "¶¶" + structureElement.objKeys[j].data[0] + "¶" + (line.Value != null ? line.Value : string.Empty);
                                            }
                                            
                                        }
                                    }
                                }
                            }

                            // The folder is written back once, after all its lines have been
                            // handled.
                            this.FIx.Ix.checkinSord(structureElement, SordC.mbAll, LockC.NO);
                        }
                        catch (Exception ex)
                        {
                            this.FLogger.Info("Es ist ein Fehler beim Ändern der Strukturverschlagwortung aufgetreten: " + ex);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Turns a '¶'-separated path into a folder chain and returns the ids of its elements as
        /// strings, in path order. It returns true once checkinSordPath has returned. Server
        /// exceptions are not caught here and go to the caller. "A¶B" gives two folders named A and
        /// B, and ids such as 501 and 502 come back as ["501", "502"].
        /// </summary>
        private bool CreateStructure(string path, out string[] parentIDs)
        {
            parentIDs = null;
            if (!this.RefreshLogin())
                return false;

            int create = 0;
            string[] pathArray = path.Split('¶');
            Sord[] sords = new Sord[pathArray.Length];


            int i = -1;
            foreach (string p in pathArray)
            {
                i += 1;
                // Each element starts from a fresh sord template from the server and only gets its
                // name set.
                sords[i] = this.FIx.Ix.createSord(null, null, EditInfoC.mbAll).sord;
                sords[i].name = p;
            }

            // The chain is checked in under the object with id "1". The server returns one id per
            // element.
            int[] sordIds = this.FIx.Ix.checkinSordPath("1", sords, SordC.mbAll);
            parentIDs = sordIds.Select<int, string>(x => x.ToString()).ToArray();    
            
            return true;
        }

        private ELOVersion EloRunVersion()
        {
            // Always reports the same fixed version value, without asking the server.
            return ELOVersion.ELOprofessional;
        }

        /// <summary>
        /// Erzeugt die Referenz von einem Dokumenten zu einem anderen Dokument
        /// </summary>
        /// <param name="objId">Die EloID des Dokuments</param>
        /// <param name="linkObjID">Die EloID des gelinkten Dokuments</param>
        /// <returns></returns>
        public bool CreateDocumentAttachment(int objId, int linkObjID)
        {
            bool retValue = false;

            if (!this.RefreshLogin())
                return retValue;

            // Both ids must be positive. Otherwise nothing is sent and only an error is logged.
            if (objId > 0 && linkObjID > 0)
            {
                try
                {
                    var link = new string[1];
                    link[0] = linkObjID.ToString();
                    // Links objId to the other object using the NOTHING link option from the
                    // connection's constants.
                    this.FIx.Ix.linkSords(objId.ToString(), link, this.FIx.CONST.LINK_SORD.NOTHING);

                    retValue = true;
                }
                catch(Exception ex)
                {
                    this.FLogger.Error(string.Format("Der Link vom Dokument {0} zum Dokument {1} konnte nicht erzeugt werden. AddLink={2}", objId, linkObjID, ex));
                }
                
            }
            else
            {
                this.FLogger.Error("Der Link konnte nicht erzeugt werden, da eine der IDs ungültig war.");
            }

            return retValue;
        }

        /// <summary>
        /// Loads and caches the mask list on first use. Later calls return the cached list; when
        /// loading fails, null is returned and the next call loads again.
        /// </summary>
        public List<MaskEntry> Keyforms()
        {
            if (FListKeyforms == null)
            { 
                FListKeyforms = LoadKeyForms();
                FListKeyforms?.Sort(MaskEntry.compare);
            }

            return FListKeyforms;
        }

        public bool GetDocumentAttachment(int objID, out string filename, out string identifier)
        {
            filename = string.Empty;
            identifier = string.Empty;
            bool retValue = false;
            if (!this.RefreshLogin())
                return retValue;

            // Ids of 1 or below are rejected without a server call.
            if (objID > 1)
            {
                try
                {
                    // Reads the incoming links of the document. The unchanged sord is checked in
                    // again without a lock.
                    var sord = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbAll, LockC.NO).sord;
                    var links = sord.linksComeIn;
                    this.FIx.Ix.checkinSord(sord, SordC.mbAll, LockC.NO);

                    // If linksComeIn is null, Count() throws and the catch logs the id as invalid.
                    if (!(links.Count() < 1))
                    {
                        // Only the first incoming link is used. Its object's GUID becomes
                        // identifier, and filename is never set.
                        string refID = links[0].id;

                        var xDoc = this.FIx.Ix.checkoutSord(refID, EditInfoC.mbSord, LockC.NO).sord;
                        identifier = xDoc.guid;
                        this.FIx.Ix.checkinSord(xDoc, SordC.mbAll, LockC.NO);
                        retValue = true;
                    }                     
                    else
                        this.FLogger.Error("Der Link zur Referenz konnte nicht gefunden werden. CollectLinks=" + links.ToString());
                }
                catch (Exception)
                {
                    this.FLogger.Error(string.Format("Die ObjektId des Dokuments {0} ist ungültig.", objID));
                }
            }
            else
                this.FLogger.Error(string.Format("Die ObjektId des Dokuments {0} ist ungültig.", objID));
           
            return retValue;
        }

        public List<ELOUser> GetKeys()
        {
            // FKeys is created before the read, so a failed read leaves an empty list that stays
            // cached and is never read again.
            if (FKeys == null)
            {
                FKeys = new List<ELOUser>();
                try
                {
                    this.ReadELOKeys();
                }
                catch (Exception ex)
                {
                    FLogger.Error("Beim Auslesen der Schlüssel ist ein Fehler aufgetreten.", ex);
                }
            }

            return FKeys;
        }

        private void ReadELOKeys()
        {
            if (!this.RefreshLogin())
                return;

            if (FKeys == null)
                FKeys = new List<ELOUser>();
            else
                FKeys.Clear();

            // The keys are read without a lock.
            var elos = this.FIx.Ix.checkoutKeys(null, LockC.NO);

            // Ids are positions counting from 1, not values from the server. Keys [K1, K2] get ids
            // 1 and 2.
            int id = 1;
            foreach (var elo in elos)
            {
                FKeys.Add(new ELOUser(id, elo.name));
                id += 1;
            }
        }

        /// <summary>
        /// Same path building as the overload with oldObjId, but it always files a new document,
        /// through the line-based PutDocument. There is no correction branch. retValue again
        /// follows only the first reference.
        /// </summary>
        public bool DoArchive(int line, Classification docConfig, out string identifier, out string shortdescription)
        {
            bool retValue = false;

            int lastObjID = 0;
            identifier = "";
            shortdescription = "";

            if (!this.RefreshLogin())
                return retValue;

            identifier = string.Empty;
            shortdescription = string.Empty;
                        
            if (docConfig.ReferenceCount > 0)
            {
                int id;
                string str;
                string path;

                int index = -1;
                foreach (Reference reference in docConfig.References)
                {
                    index += 1;

                    this.FLogger.Info("Ablagepfad erzeugen: Referenz=" + index);
                    if (reference.GetConfiguredCount() > 0) // Wenn die Referenz leer ist, muss sie nicht erzeugt werden
                    {
                        // Ablagepfad erzeugen
                        id = 1;
                        var paths = string.Empty;

                        int subIndex = -1;
                        foreach (Level level in reference.LevelList)
                        {
                            // subIndex is never advanced here and stays -1, so every log line
                            // shows Level=-1.
                            this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}", index, subIndex));
                            if (level != null)
                            {
                                if (id >= 1)
                                {
                                    str = level.GetEloValue(docConfig.FullReferencesOnly && (index > 0));

                                    this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}", index, subIndex, str));
                                    if (!str.Equals(string.Empty))
                                    {
                                        // With subIndex fixed at -1, this comparison is true
                                        // unless LevelCount is -1, so each value gets a trailing
                                        // '¶'. The last one is cut off after the loop.
                                        if (subIndex != reference.LevelCount)
                                            paths = string.Format("{0}{1}¶", paths, str);
                                        else
                                            paths += str;

                                        this.FLogger.Info(string.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}, Pfad={3}", index, subIndex, str, paths));
                                    }
                                    else
                                    {
                                        id = 0;
                                    }
                                }
                            }
                        }

                        if (paths.EndsWith("¶"))
                        {
                            paths = paths.Remove(paths.Length - 1);
                        }

                        if (id >= 1)
                        {
                            string[] ids;

                            this.FLogger.Info("Ablagepfad erzeugen: Pfad=" + paths);
                            if (this.CreateStructure(paths, out ids))
                            {
                                id = int.Parse(ids[ids.GetUpperBound(0)]);
                                this.ChangeStructureInformation(reference, ids);
                            }
                            else
                            {
                                id = 0;
                            }

                            this.FLogger.Info("Ablagepfad erzeugen: ParentID=" + id);
                            if (index > 0)
                            {
                                if (lastObjID >= 0 && id > 0)
                                {
                                    this.FLogger.Info(string.Format("Referenz erzeugen: ObjektID={0}, ParentID={1}", lastObjID, id));
                                    this.FIx.Ix.refSord(null, id.ToString(), lastObjID.ToString(), 0);
                                }

                            }
                            else
                            {
                                // lastObjID first holds the folder id and is replaced by the
                                // document's id once filing succeeds.
                                lastObjID = id;

                                this.FLogger.Info("Dokument ablegen: ParentID=" + id);
                                identifier = this.PutDocument(line, id, docConfig);
                                shortdescription = docConfig.KurzBez.GetEloValue(false, true);

                                this.FLogger.Info(string.Format("Dokument ablegen: Guid={0}, Kurzbezeichnung={1}", identifier, shortdescription));
                                retValue = !identifier.Equals(string.Empty);

                                if (retValue)
                                {
                                    // Later references link the document itself through this id.
                                    this.FindDocument(identifier, out lastObjID);
                                    this.FLogger.Info("Dokument ablegen: ObjektID=" + lastObjID);
                                }
                            }
                        }
                    }

                }
            }

            return retValue;
        }

        private string PutDocument(int line, int parentObjId, Classification docConfig)
        {
            string retValue = "";

            if (!this.RefreshLogin())
                return retValue;

            // Prepares a new entry for the given line and mask. Only the return codes listed in
            // the condition lead to filling and storing it.
            int ret = this.FELOClient.PrepareObjectEx(-1, line, docConfig.Mask.ID);
            if ((ret == -5 || ret == -7 || ret == 3) || ret == 5)
            {
                this.FELOClient.ObjMemoInfo = docConfig.Mask.HiddenText;
                this.FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);
                // The date is passed as a short date string in the current culture.
                this.FELOClient.ObjXDate = docConfig.Mask.DocDate.ToShortDateString();

                if (docConfig.Mask.WriteMemoText)
                {
                    this.FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;
                }
                
                // Builds a comma-separated ACL string. A key becomes "K" plus its id. A user or
                // group becomes the letters R, D, E, L, W for its flags, in that order, followed
                // by its id. Users 7 with Read|Write and 12 with Read|Delete|List give
                // "RW7,RDL12". The trailing comma is removed at the end.
                string acl = string.Empty;
                if (!(docConfig.ACLUsers.Count < 1))
                {
                    foreach (ELOUser eloUser in docConfig.ACLUsers)
                    {
                        if (!eloUser.ID.Equals(int.MinValue) && !eloUser.ID.Equals(int.MaxValue))
                        {
                            if (eloUser.IsKey)
                            {
                                acl = string.Format("{0}K{1},", acl, eloUser.ID);
                            }
                            else
                            {
                                string strACL;
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Read))
                                    strACL = "R";
                                else
                                    strACL = string.Empty;

                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Delete))
                                {
                                    strACL += "D";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Edit))
                                {
                                    strACL += "E";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.List))
                                {
                                    strACL += "L";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Write))
                                {
                                    strACL += "W";
                                }
                                strACL += eloUser.ID;
                                acl = string.Format("{0}{1},", acl, strACL);
                            }
                        }
                        else
                        {
                            if (!eloUser.IsKey && eloUser.ID.Equals(int.MinValue))
                            {
                                // The user placeholder becomes the active user of the client.
                                int userID = this.FELOClient.ActiveUserId;
                                string strACL;
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Read))
                                    strACL = "R";
                                else
                                    strACL = string.Empty;

                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Delete))
                                {
                                    strACL += "D";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Edit))
                                {
                                    strACL += "E";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.List))
                                {
                                    strACL += "L";
                                }
                                if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Write))
                                {
                                    strACL += "W";
                                }
                                strACL += userID;

                                acl = string.Format("{0}{1},", acl, strACL);

                            }
                            else
                            {
                                if (!eloUser.IsKey)
                                {
                                    // The group placeholder expands to the CRM user's paired
                                    // groups. Here the placeholder's own flags are used with each
                                    // group's id, while the index-server PutDocument uses the
                                    // pairing's ACL.
                                    foreach (Cobra.Common.UserManagement.IPrincipal group in this.FCobraContext.GroupsOfUser)
                                    {
                                        if (this.FConfiguration.UserGroupPairings.ContainsKey(group.Longname))
                                        {
                                            try
                                            {
                                                ELOUser eloGroup = this.FConfiguration.UserGroupPairings[group.Longname];

                                                if (eloGroup != null)
                                                {
                                                    string strACL;
                                                    if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Read))
                                                        strACL = "R";
                                                    else
                                                        strACL = string.Empty;

                                                    if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Delete))
                                                    {
                                                        strACL += "D";
                                                    }
                                                    if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Edit))
                                                    {
                                                        strACL += "E";
                                                    }
                                                    if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.List))
                                                    {
                                                        strACL += "L";
                                                    }
                                                    if (eloUser.ACL.HasFlag(Cobra.Common.UserManagement.Acl.Write))
                                                    {
                                                        strACL += "W";
                                                    }
                                                    strACL += eloGroup.ID;

                                                    acl = string.Format("{0}{1},", acl, strACL);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                this.FLogger.Error("Beim Setzen der ACL ist ein Fehler aufgetreten. " + group.Longname, ex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (acl.EndsWith(","))
                    {
                        acl = acl.Substring(0, acl.Length - 1);
                    }

                    this.FELOClient.ObjAcl = acl;
                }

                // Sets each configured index field by position. A return of 1 is logged as an
                // error and the loop continues.
                for (int i = 0; i < MaxFieldNo; i++)
                {
                    if (docConfig.Mask.MaskLinesList[i] != null)
                    {
                        ret = this.FELOClient.SetObjAttrib(i, docConfig.Mask.MaskLinesList[i].Value);
                        if (ret == 1)
                        {
                            this.FLogger.Error("Der Indexwert des Dokumentes konnte nicht gesetzt werden. SetObjAttrib=" + ret);
                        }
                    }
                }


                // The entry is added as a postbox file and then moved into the archive under "#"
                // plus the parent id. A return of 1 from MoveToArchive counts as success.
                ret = this.FELOClient.AddPostboxFile("");
                ret = this.FELOClient.MoveToArchive("#" + parentObjId.ToString());
                if (ret == 1)
                {


                    // The id of the last postbox entry is taken as the new object, and its GUID is
                    // the result. Any id of 0 or below leaves the result empty.
                    ret = this.FELOClient.GetEntryId((int)IDNET.COM.ELO.PostboxWildCard.lastentry);
                    if (ret > 0)
                    {
                        retValue = this.FELOClient.GetGuidFromObj(ret);
                    }
                    else
                    {
                        this.FLogger.Error("Die ObjId des Dokuments konnte nicht ausgelesen werden. GetEntryId=" + ret);
                    }
                }
                else
                {
                    this.FLogger.Error("Das Dokument konnte nicht ins Archiv gespeichert werden. MoveToArchive=" + ret);
                }

            }

            return retValue;
        }

        public bool GetDocumentFile(int objID, out string filename)
        {
            bool retValue = false;

            filename = "";
            if (!this.RefreshLogin())
                return retValue;

            try
            {
                // Returns the URL of the first version (docs[0]), not a local file. Other methods
                // in this class use the last version.
                filename = this.FIx.Ix.checkoutDoc(objID.ToString(), null, EditInfoC.mbAll, LockC.NO).document.docs[0].url;
                retValue = !filename.Equals(string.Empty);                
            }
            catch(Exception ex)
            {
                this.FLogger.Error("Fehler in ELOIndexserver.GetDocumentFile", ex);
            }            

            return retValue;
        }

        public bool AbortCheckOut(int objID)
        {
            bool retValue = false;

            if (!this.RefreshLogin())
                return retValue;

            try
            {
                // The sord is read without a lock, then checked in with mbOnlyUnlock, which only
                // releases the lock.
                var checkInfo = this.FIx.Ix.checkoutSord(objID.ToString(), EditInfoC.mbAll, LockC.NO).sord;
                this.FIx.Ix.checkinSord(checkInfo, SordC.mbOnlyUnlock, LockC.YES);
                

                // The tracked entry is removed whether or not this instance checked the document
                // out. Remove on a missing key just returns false.
                this.FCheckedOutDocuments.Remove(objID);
                retValue = true;
            }
            catch (Exception ex)
            {
                this.FLogger.Error("Fehler beim Zurücksetzen des Dokuments.", ex);
            }

            return retValue;
        }

        #endregion
    }
}
