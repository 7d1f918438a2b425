/*
 * Connects the add-in to a running archive client through its COM automation object: it finds out
 * which client edition is logged on, then files local files or postbox lines into folder paths
 * built from classification levels, moves objects, adds references, and sets index values and
 * access lists. It also searches, opens, checks documents in and out, and reads masks, users,
 * groups, keys and postbox entries. One shared instance comes from GetInstance, and Initialize
 * must succeed first because it sets ELOType and the first client. Most methods then begin by
 * disposing and releasing FELOClient and creating a new client of the detected type, so each of
 * them starts from a fresh client. Mask, user, group and key lists are cached in fields after
 * their first load.
 */
using Cobra.Common.DocumentManagement;
using Cobra.Common.UserManagement;
using velneVo.Config;
using velneVo.Search;
using IDNET.COM.ELO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace velneVo.ELO
{
    internal class ELOController
    {
        #region private fields

        /// <summary>
        /// Set only by Initialize, to "ELO.office", "ELO.professional" or an empty string. When it
        /// is empty, the recreate step at the top of each method is skipped and whatever FELOClient
        /// holds is used as it is.
        /// </summary>
        private string ELOType = "";
        /// <summary>
        /// Every archive call goes through this automation object. It is replaced with a new
        /// instance at the start of most methods, and it is null after Initialize finds no running
        /// client.
        /// </summary>
        private IDNET.COM.ELO.Professional FELOClient = null;
        /// <summary>
        /// Supplies the CRM user's groups, which PutDocument maps to archive IDs when it expands a
        /// non-key access entry with ID int.MaxValue.
        /// </summary>
        private IcobraInfo FCobraContext;
        private readonly Cobra.Common.Logging.ICobraLogger FLogger = Cobra.Common.CobraMain.Logger;
        /// <summary>
        /// Holds UserGroupPairings, the lookup from CRM group long names to archive users that the
        /// access lists use.
        /// </summary>
        private Configuration FConfiguration = null;
        /// <summary>
        /// Filled on the first call of Keyforms and not reloaded for the lifetime of this instance.
        /// </summary>
        private List<MaskEntry> FListKeyforms = null;
        /// <summary>
        /// Filled on the first call of KeyformsOrdner and kept separately from FListKeyforms, even
        /// though both are built by the same scan.
        /// </summary>
        private List<MaskEntry> FListKeyformsOrdner = null;
        /// <summary>
        /// Replaced as a whole by LoadKeyformFields; it maps attribute position to field name for
        /// one mask.
        /// </summary>
        private Dictionary<int, string> FKeyformFields = new Dictionary<int, string>();
        /// <summary>
        /// FUsers and FGroups are filled together by ReadELOUsers, so loading either list loads
        /// both.
        /// </summary>
        private List<ELOUser> FUsers = null;
        private List<ELOUser> FGroups = null;
        /// <summary>
        /// GetKeys creates this list empty before reading, so it is not null after GetKeys has run,
        /// even if reading failed.
        /// </summary>
        private List<ELOUser> FKeys = null;
        #endregion private fields

        public Dictionary<int, string> KeyformFields
        {
            get { return FKeyformFields; }
        }

        /// <summary>
        /// Looks up the object ID for a document GUID. id gets whatever GetObjFromGuid returns, and
        /// the result is true only for a positive ID.
        /// </summary>
        public bool FindDocument(string identifier, out int id)
        {
            // Drops the current client and builds a new one of the detected type. The field is
            // nulled only when the object is a COM object, but it is overwritten right after in
            // either case. The same block opens most methods below.
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }
            id = -1;
            id = FELOClient.GetObjFromGuid(identifier);
            return (id > 0);
        }

        /// <summary>
        /// Translates the bit mask from CheckObjAcl into Acl flags. The code is read only after a
        /// fresh client has been created, and without a client the result is Acl.Error rather than
        /// no access.
        /// </summary>
        public Acl CheckACL(int objID)
        {
            Acl retval = 0; // default no access
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (FELOClient != null)
            {
                int retcode = FELOClient.CheckObjAcl(objID);
                // Bit 1 maps to Read, 2 to Write, 4 to Delete and 8 to Edit, and higher bits are
                // ignored. A code of 5, for example, gives Read | Delete, and 0 leaves the default
                // of no access.
                if ((retcode & 1) == 1) retval |= Acl.Read;
                if ((retcode & 2) == 2) retval |= Acl.Write;
                if ((retcode & 4) == 4) retval |= Acl.Delete;
                if ((retcode & 8) == 8) retval |= Acl.Edit;
            }
            else retval = Acl.Error;
            return retval;
        }

        /// <summary>
        /// Only positive object IDs are passed on, and deletion counts as done only when DeleteObj
        /// returns exactly 1.
        /// </summary>
        public bool DeleteDocument(int objID)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (objID > 0)
            {
                return FELOClient.DeleteObj(objID) == 1;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Probes mask numbers 0 to 199 and skips numbers that ReadObjMask rejects with a negative
        /// code. It keeps the masks whose MaskFlags has bit 8 set, pairing each mask name with the
        /// number LookupMaskName returns for it. The list is rebuilt and sorted with
        /// MaskEntry.compare on every call; null means there was no client.
        /// </summary>
        public List<MaskEntry> GetSearchForms()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            var masken = new List<MaskEntry>();
            if (FELOClient != null)
            {
                for (var i = 0; i < 200; i++)
                {
                    // ReadObjMask loads mask i into the client, so MaskFlags and ObjMName on the
                    // next line refer to that mask.
                    if (FELOClient.ReadObjMask(i) < 0) continue;
                    if ((FELOClient.MaskFlags & 8) == 8) masken.Add(new MaskEntry(FELOClient.ObjMName, FELOClient.LookupMaskName(FELOClient.ObjMName)));
                }
                masken.Sort(MaskEntry.compare);
                return masken;
            }
            return null;
        }

        /// <summary>
        /// Runs a hidden search from a filled Mask and turns each hit into a SearchResultItem. It
        /// returns null when the client is missing, when the search object cannot be prepared, or
        /// when the search reports a negative count. It returns an empty list when nothing matched.
        /// </summary>
        public List<SearchResultItem> Search(Mask searchValues)
        {
            List<SearchResultItem> retval = null;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (FELOClient != null)
            {
                // For preparing an empty search object with the mask searchValues.ID, only code 1
                // is accepted.
                int retCode = FELOClient.PrepareObjectEx(0, 0, searchValues.ID);
                if (retCode == 1)
                {
                    // Positions 0 to MaxFieldNo - 1, that is 0 to 48, are read from MaskLinesList,
                    // so the list must hold at least that many entries. Null lines stay unset, and
                    // a rejected value is only logged while the search goes on.
                    for (int i = 0; i < MaxFieldNo; i++)
                    {
                        MaskLine line = searchValues.MaskLinesList[i];
                        if (line != null)
                        {
                            retCode = FELOClient.SetObjAttrib(i, line.Value);
                            if (retCode != 1)
                                FLogger.Error($"Der Wert {i} der ELO-Suche konnte nicht gesetzt werden. SetObjAttrib={retCode}");
                        }
                    }
                    // Both dates are passed as short date strings of the current culture: DocDate
                    // fills ObjXDate and DocDateTo fills ObjSDate.
                    FELOClient.ObjXDate = searchValues.DocDate.ToShortDateString();
                    FELOClient.ObjSDate = searchValues.DocDateTo.ToShortDateString();

                    // The return value is the number of hits; a negative value makes the method
                    // give up with null.
                    int listCount = FELOClient.DoInvisibleSearch();
                    if (listCount < 0)
                    {
                        FLogger.Error("Beim Ausführen der ELO-Suche ist ein Fehler aufgetreten. DoSearchEx=" + retCode);
                        return retval;
                    }

                    var retList = new List<SearchResultItem>();
                    for (int i = 0; i < listCount; i++)
                    {
                        // The hit index i is added to 0x10000000 before GetEntryId is called, and
                        // only a positive result is treated as an object ID. For any other result
                        // the hit is skipped and logged at info level.
                        int objID = FELOClient.GetEntryId(0x10000000 + i);

                        if (objID > 0)
                        {
                            // Each hit is loaded into the client, and codes of 2 and above count
                            // as success. The Obj properties read below then belong to this hit.
                            retCode = FELOClient.PrepareObjectEx(objID, 0, 0);
                            if (retCode >= 2)
                            {
                                var item = new SearchResultItem();
                                item.Identifier = FELOClient.GetGuidFromObj(objID);

                                // The file suffix comes from the document attached to the object.
                                // If no document is found, the suffix is empty and the hit is
                                // still kept.
                                int docId = FELOClient.GetDocFromObj(objID, 0);
                                if (docId > 0)
                                    item.Suffix = FELOClient.GetDocumentExt(docId);
                                else
                                {
                                    FLogger.Error($"Fehler beim Auslesen der DokumentenId des Dokuments {objID}.");
                                    item.Suffix = string.Empty;
                                }
                                // The three fixed keys are set before the index fields, so an
                                // index field with the same name would overwrite them. Both dates
                                // are parsed in the current culture; a date that does not parse is
                                // left out.
                                item.SetValue("Dokument", FELOClient.ObjShort);
                                if (DateTime.TryParse(FELOClient.ObjXDate, out DateTime docDate)) item.SetValue("Dokumentendatum", docDate);
                                if (DateTime.TryParse(FELOClient.ObjIDate, out DateTime arcDate)) item.SetValue("Ablagedatum", arcDate);
                                // Every attribute position with a non-empty field name is copied
                                // under that name, so the keys of an item depend on the mask of
                                // its hit.
                                for (int j = 0; j < MaxFieldNo; j++)
                                {
                                    string fieldName = FELOClient.GetObjAttribName(j);
                                    if (!fieldName.Equals(string.Empty))
                                        item.SetValue(fieldName, FELOClient.GetObjAttrib(j));
                                }
                                retList.Add(item);
                            }
                            else FLogger.Error("Es ist ein Fehler beim Einlesen des Suchergebnisses aufgetreten. PrepareObjectEx=" + retCode);
                        }
                        else FLogger.Info("Keine Treffer gefunden. GetEntryId=" + objID);
                    }
                    retval = retList;
                }
                else FLogger.Error("Es ist ein Fehler beim Erstellen der internen ELO-Suche aufgetreten. PrepareObjectEx=" + retCode);
            }
            else FLogger.Error("Die ELO Automation ist nicht initialisiert gewesen.");
            return retval;
        }

        /// <summary>
        /// Initialize sets this to true once a logged-on view is found; GetInstance starts it at
        /// false.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// True for every ELOType other than "ELO.office", including the empty string left by a
        /// failed or missing Initialize.
        /// </summary>
        public bool isProf { get { return ELOType != "ELO.office"; } }

        /// <summary>
        /// Walks the postbox lines from 0 and stops at the first line whose selection state is 1.
        /// Codes -1 and -2 end the walk, and any other state moves on to the next line. line stays
        /// int.MinValue and filename stays empty unless a selected line is taken.
        /// </summary>
        public bool GetFirstSelectedPostboxFile(out string filename, out int line)
        {
            bool retval = false;
            line = int.MinValue;
            filename = string.Empty;
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }
            try
            {
                for (int i = 0; i < 99999; i++)
                {
                    int selected = FELOClient.PostBoxLineSelected(i);
                    if (selected.Equals(-2))
                    {
                        break;
                    }
                    if (selected.Equals(-1))
                    {
                        break;
                    }
                    if (selected.Equals(1))
                    {
                        int retcode = FELOClient.PrepareObjectEx(-1, i, 0);
                        // The selected line's file path is taken only when PrepareObjectEx returns
                        // 3 or -7. Otherwise the walk still ends here and the result is false.
                        if (retcode.Equals(3) || retcode.Equals(-7))
                        {
                            filename = FELOClient.ActivePostFile;
                            line = i;
                            retval = true;
                        }
                        break;
                    }
                }
            }
            catch (Exception x)
            {
                FLogger.Error("Das selektierte Postboxdokument konnte nicht gelesen werden.", x);
            }
            return retval;
        }

        /// <summary>
        /// Files a new file, or moves an existing object, into the folder path of each configured
        /// reference. oldObjId equal to int.MinValue marks a new file; any other value names an
        /// object whose references are removed first and which is then moved. Reference 0 decides
        /// the main location, and each later reference with a built path gets a link into its
        /// folder. The result is true when filing returned a GUID or a move was run.
        /// </summary>
        public bool DoArchive(string newFileName, int oldObjId, Classification docConfig, out string identifier, out string shortdescription)
        {
            bool retval = false;
            // Holds the moved object's ID or, after a successful filing, the new document's
            // object ID, which later references link to.
            int parentObjId = 0;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            // The out values start empty and are set only when reference 0 reaches PutDocument.
            identifier = "";
            shortdescription = "";
            //eventuell vorhandene Referenzen im Zielknoten lösen
            if (!oldObjId.Equals(int.MinValue))
            {
                DeleteAllRefs(oldObjId);
            }
            // Without references nothing is filed or moved and the result is false, although the
            // old references of oldObjId have already been removed by then.
            if (docConfig.ReferenceCount > 0)
            {
                int retcode = 0;
                string value, path;
                string[] objIDs;

                // referenceNO and levelNO start at -1 and are incremented first in each loop, so
                // the first reference and the first level are number 0.
                int referenceNO = -1;
                foreach (var refLine in docConfig.References)
                {
                    referenceNO++;

                    FLogger.Info("Ablagepfad erzeugen: Referenz=" + referenceNO);
                    // A reference without any configured level is skipped entirely. If that is
                    // reference 0, nothing is filed.
                    if (refLine.GetConfiguredCount() > 0)
                    {
                        // retcode has two roles: first it is a flag that stays 1 while every level
                        // yields a value, and later it holds the object ID of the deepest folder.
                        retcode = 1;
                        path = "";
                        int levelNO = -1;
                        foreach (var level in refLine.LevelList)
                        {
                            levelNO++;
                            FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}");
                            // Null levels are skipped without ending the path. Once a level
                            // returns an empty value, retcode drops to 0, no further levels are
                            // appended and this reference builds no structure.
                            if (level != null)
                            {
                                if (retcode >= 1)
                                {
                                    // Get full result. The if is to get only the left most part of the result
                                    value = level.GetEloValue(((docConfig.FullReferencesOnly) && (referenceNO > 0)));
                                    FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}");
                                    if (!value.Equals(string.Empty))
                                    {
                                        // Each value is followed by the ¶ separator except when
                                        // levelNO equals LevelCount, and a trailing separator is
                                        // cut off after the loop either way. For example, the
                                        // values Kunden and Meier give Kunden¶Meier¶ and then
                                        // Kunden¶Meier.
                                        if (!(levelNO == refLine.LevelCount)) path = $"{path}{value}¶";
                                        else path += value;
                                        FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}, Pfad={path}");
                                    }
                                    else
                                    {
                                        retcode = 0;
                                    }
                                }
                            }
                        }
                        if (path.EndsWith("¶"))
                        {
                            path = path.Remove(path.Length - 1);
                        }
                        if (retcode >= 1)
                        {
                            FLogger.Info("Ablagepfad erzeugen: Pfad=" + path);
                            if (CreateStructure(path, out objIDs))
                            {
                                // CreateStructure returns true only after it has set every entry,
                                // so the last entry is a number: the ID of the target folder.
                                // ChangeStructureInformation then writes mask data onto the
                                // folders whose levels ask for it.
                                retcode = int.Parse(objIDs[objIDs.GetUpperBound(0)]);
                                ChangeStructureInformation(refLine, objIDs);
                            }
                            else
                            {
                                // A failed structure sets retcode to 0, which the reference branch
                                // below checks before calling InsertRef.
                                retcode = 0;
                            }
                            FLogger.Info("Ablagepfad erzeugen: ParentID=" + retcode);
                            if (referenceNO > 0)
                            {
                                // Referenz erzeugen
                                if (parentObjId >= 0 && retcode >= 1)
                                {
                                    FLogger.Info($"Referenz erzeugen: ObjektID={parentObjId}, ParentID={retcode}");
                                    // InsertRef links the object in parentObjId into the folder in
                                    // retcode.
                                    FELOClient.InsertRef(parentObjId, -1, retcode, 1);
                                }
                            }
                            else
                            {
                                // From here parentObjId holds the moved object's ID, or -1 until
                                // a new document has been filed and its own ID is known, so the
                                // references built in later iterations link the document and
                                // never the folder.
                                parentObjId = oldObjId.Equals(int.MinValue) ? -1 : oldObjId;
                                //Dokument ablegen
                                if (oldObjId.Equals(int.MinValue))
                                {
                                    FLogger.Info("Dokument ablegen: ParentID=" + retcode);
                                    identifier = PutDocument(newFileName, retcode, docConfig);
                                    // The short description is computed from KurzBez with the same
                                    // arguments PutDocument used for ObjShort, so it matches what
                                    // was stored.
                                    shortdescription = docConfig.KurzBez.GetEloValue(false, true);
                                    FLogger.Info($"Dokument ablegen: Guid={identifier}, Kurzbezeichnung={shortdescription}");
                                    retval = !identifier.Equals(string.Empty);
                                    if (retval)
                                    {
                                        // FindDocument turns the returned GUID into the object ID,
                                        // and it also recreates the client.
                                        FindDocument(identifier, out parentObjId);
                                        FLogger.Info("Dokument ablegen: ObjektID=" + parentObjId);
                                    }
                                }
                                //Dokument bewegen
                                else
                                {
                                    FLogger.Info($"Dokument verschieben: ParentID={retcode}, ObjektID={oldObjId}");
                                    // retval becomes true once MoveDocument has run; a failure
                                    // inside it appears only in the log.
                                    MoveDocument(retcode, oldObjId, docConfig);
                                    retval = true;
                                }
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Performs the same filing or move as the reference-based overload, but into a single path
        /// given as a ¶-separated string, with no references and no mask data on the folders.
        /// lastParentId stays -1 when the structure cannot be built, and then nothing is filed or
        /// moved and the result is false. The existing references of oldObjId are still removed in
        /// that case.
        /// </summary>
        public bool DoArchive(string parentPath, string newFileName, int oldObjId, Classification docConfig, out string identifier, out string shortdescription)
        {
            bool retval = false;

            identifier = "";
            shortdescription = "";

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (!oldObjId.Equals(int.MinValue))
            {
                DeleteAllRefs(oldObjId);
            }

            // NormalizePath strips the outer separators and CreateStructure drops empty segments,
            // so ¶A¶¶B¶ ends up as the folders A and B.
            string path = NormalizePath(parentPath);
            int lastParentId = -1;
            FLogger.Info("Ablagepfad erzeugen: Pfad = " + path);
            if (CreateStructure(path, out var objIDs))
            {
                lastParentId = int.Parse(objIDs[objIDs.GetUpperBound(0)]);
            }

            if (lastParentId > -1)
            {

                //Dokument ablegen
                if ((oldObjId.Equals(int.MinValue)))
                {
                    FLogger.Info("Dokument ablegen: ParentID=" + lastParentId);
                    identifier = PutDocument(newFileName, lastParentId, docConfig);
                    shortdescription = docConfig.KurzBez.GetEloValue(false, true);
                    FLogger.Info($"Dokument ablegen: Guid={identifier}, Kurzbezeichnung={shortdescription}");
                    retval = !identifier.Equals(string.Empty);
                    if (retval)
                    {
                        // The object ID is looked up only for the log; the out values already hold
                        // the GUID and the short description.
                        FindDocument(identifier, out int id);
                        FLogger.Info("Dokument ablegen: ObjektID=" + id);
                    }
                }
                //Dokument bewegen
                else
                {
                    FLogger.Info($"Dokument verschieben: ParentID={lastParentId}, ObjektID={oldObjId}");
                    MoveDocument(lastParentId, oldObjId, docConfig);
                    retval = true;
                }
            }
            // nicht zu unernnen wenn lastParentId == -1
            return retval;
        }

        /// <summary>
        /// Prepares a search object for config.ID, sets each non-null mask line to the text of its
        /// KeywordID rather than its Value, and runs a hidden search. The result is true when the
        /// search returns a count of 0 or more. The hits stay in the client and no result list is
        /// built.
        /// </summary>
        public bool DoSearch(Mask config)
        {
            bool retval = false;
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }
            if (FELOClient != null && config != null)
            {
                int retCode = FELOClient.PrepareObjectEx(0, 0, config.ID);
                for (int i = 0; i < MaxFieldNo; i++)
                {
                    MaskLine line = config.MaskLinesList[i];
                    if (line != null)
                    {
                        FELOClient.SetObjAttrib(i, line.KeywordID.ToString());
                    }
                }
                retCode = FELOClient.DoInvisibleSearch();
                if (retCode >= 0) retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Trims every leading and trailing ¶ while keeping separators inside the path, so ¶A¶B¶
        /// becomes A¶B. An empty string stays empty.
        /// </summary>
        private string NormalizePath(string path)
        {
            return path.Trim(new[] { '¶' });
        }

        /// <summary>
        /// Loads the object with PrepareObject(objID, 4, mask ID of the classification), sets
        /// ObjMainParent to the target folder and saves. Only code 1 from PrepareObject and code 3
        /// from UpdateObject count as success. Other codes are logged, and nothing is reported back
        /// to the caller.
        /// </summary>
        private void MoveDocument(int parentObjId, int objID, Classification docConfig)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            int retCode = FELOClient.PrepareObject(objID, 4, docConfig.Mask.ID);
            if (retCode == 1)
            {
                FELOClient.ObjMainParent = parentObjId;
                retCode = FELOClient.UpdateObject();
                if (!retCode.Equals(3))
                    FLogger.Error($"Die Änderungen an dem Dokument {objID} konnten nicht gespeichert werden. UpdateObject={retCode}");
            }
            else
                FLogger.Error($"Das Dokument {objID} konnte nicht in den Speicher gelesen werden. PrepareObject={retCode}");
        }

        /// <summary>
        /// Creates a new archive entry from a local file. It prepares an object with the
        /// classification's mask and fills in the short description, document date, hidden and
        /// optional memo text, access list and index values. It then adds the file to the postbox,
        /// stores it under folder #parentObjId and returns the new entry's GUID. Each failing step
        /// is logged, and the result is then an empty string.
        /// </summary>
        private string PutDocument(string filename, int parentObjId, Classification docConfig)
        {
            string retval = "";

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            int retCode = FELOClient.PrepareObjectEx(0, 254, docConfig.Mask.ID);
            // Besides positive codes, -5, -6 and -7 from PrepareObjectEx are also accepted for
            // going on with the object.
            if (retCode > 0 || retCode == -6 || retCode == -5 || retCode == -7)
            {
                // ObjMemoInfo gets the mask's hidden text, and ObjShort gets the short description
                // from KurzBez. The document date is written as a short date string of the current
                // culture, and the memo only when WriteMemoText is set.
                FELOClient.ObjMemoInfo = docConfig.Mask.HiddenText;
                FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);
                FELOClient.ObjXDate = docConfig.Mask.DocDate.ToShortDateString();
                if (docConfig.Mask.WriteMemoText)
                {
                    FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;
                }

                // The access list is a comma-separated string. Each user entry is the letters R,
                // D, E and W, in that order, for the Read, Delete, Edit and Write flags it holds,
                // followed by the archive ID. For example, user 7 with Read and Write plus key 3
                // give RW7,K3. With no ACLUsers, ObjAcl is left untouched.
                if (docConfig.ACLUsers.Count >= 1)
                {
                    string acl = string.Empty;
                    foreach (var user in docConfig.ACLUsers)
                    {
                        // if user "User" not exits than get "cobra User" or "cobra Group"
                        if (!user.ID.Equals(int.MinValue) && !user.ID.Equals(int.MaxValue))
                        {
                            // A key with an ordinary ID becomes K plus the ID, with no rights
                            // letters; a key with ID int.MinValue or int.MaxValue adds nothing.
                            if (user.IsKey)
                            {
                                acl = $"{acl}K{user.ID},";
                            }
                            else
                            {
                                string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (user.ACL.HasFlag(Acl.Delete))
                                {
                                    acestring += "D";
                                }
                                if (user.ACL.HasFlag(Acl.Edit))
                                {
                                    acestring += "E";
                                }
                                if (user.ACL.HasFlag(Acl.Write))
                                {
                                    acestring += "W";
                                }
                                acestring = $"{acestring}{user.ID}";
                                acl = $"{acl}{acestring},";
                            }
                        }
                        else
                        {
                            // user is cobra Benuter
                            if (!user.IsKey && user.ID.Equals(int.MinValue))
                            {
                                // A non-key entry with ID int.MinValue is written with the
                                // client's ActiveUserId and keeps its own rights letters.
                                int userID = FELOClient.ActiveUserId;
                                string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (user.ACL.HasFlag(Acl.Delete))
                                {
                                    acestring += "D";
                                }
                                if (user.ACL.HasFlag(Acl.Edit))
                                {
                                    acestring += "E";
                                }
                                if (user.ACL.HasFlag(Acl.Write))
                                {
                                    acestring += "W";
                                }
                                acestring = $"{acestring}{userID}";
                                acl = $"{acl}{acestring},";
                            }
                            else
                            {
                                // A non-key entry with ID int.MaxValue becomes one entry for each
                                // CRM group of the current user that UserGroupPairings maps to a
                                // non-null archive user. Each of these entries carries the same
                                // rights letters. For ELO.office this branch adds nothing.
                                if (!user.IsKey && ELOType != "ELO.office")
                                {
                                    foreach (var item in FCobraContext.GroupsOfUser)
                                    {
                                        if (FConfiguration.UserGroupPairings.ContainsKey(item.Longname))
                                        {
                                            // A failure for one group is logged, and the remaining
                                            // groups are still processed.
                                            try
                                            {
                                                ELOUser eloUser = FConfiguration.UserGroupPairings[item.Longname];
                                                if (eloUser != null)
                                                {
                                                    string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                                    if (user.ACL.HasFlag(Acl.Delete))
                                                    {
                                                        acestring += "D";
                                                    }
                                                    if (user.ACL.HasFlag(Acl.Edit))
                                                    {
                                                        acestring += "E";
                                                    }
                                                    if (user.ACL.HasFlag(Acl.Write))
                                                    {
                                                        acestring += "W";
                                                    }
                                                    acestring = $"{acestring}{eloUser.ID}";
                                                    acl = $"{acl}{acestring},";
                                                }
                                            }
                                            catch (Exception x)
                                            {
                                                FLogger.Error("Beim Setzen der ACL ist ein Fehler aufgetreten. " + item.Longname, x);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every entry ends with a comma, so only the last comma is cut off; an empty
                    // list stays an empty string.
                    if (acl.EndsWith(","))
                    {
                        acl = acl.Substring(0, acl.Length - 1);
                    }

                    FELOClient.ObjAcl = acl;
                }
            }
            else
            {
                FLogger.Error($"Das Dokument {filename} konnte nicht vorbereitet werden. PrepareObjectEx={retCode}");
                return retval;
            }

            // Index values are set for positions 0 to MaxFieldNo - 1 whose mask line is not null.
            // A rejected value is logged, and filing continues.
            for (int i = 0; i < MaxFieldNo; i++)
            {
                if (docConfig.Mask.MaskLinesList[i] != null)
                {
                    retCode = FELOClient.SetObjAttrib(i, docConfig.Mask.MaskLinesList[i].Value);
                    if (retCode != 1)
                        FLogger.Error($"Der Indexwert des Dokumentes {filename} konnte nicht gesetzt werden. SetObjAttrib={retCode}");
                }
            }

            // The file is added to the postbox first. MoveToArchive with # and the folder ID then
            // stores it under that folder, and GetEntryId with the lastentry wildcard yields the
            // object ID, which is turned into the returned GUID.
            retCode = FELOClient.AddPostboxFile(filename);
            if (retCode == 1)
            {
                retCode = FELOClient.MoveToArchive("#" + parentObjId.ToString());
                if (retCode == 1)
                {
                    retCode = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
                    if (retCode > 0)
                        retval = FELOClient.GetGuidFromObj(retCode);
                    else
                        FLogger.Error($"Die ObjId des Dokuments {filename} konnte nicht ausgelesen werden. GetEntryId={retCode}");
                }
                else
                    FLogger.Error($"Das Dokument {filename} konnte nicht ins Archiv gespeichert werden. MoveToArchive={retCode}");
            }
            else
                FLogger.Error($"Das Dokument {filename} konnte nicht in die Postbox übertragen werden. Bitte überprüfen Sie Ihre Berechtigungen.");

            return retval;
        }

        /// <summary>
        /// Deletes the source file. A failed first attempt triggers a second one: the client is
        /// rebuilt if a type is known, LoadPostImg is called with a fresh temp .txt name, the
        /// thread sleeps for two seconds and File.Delete is tried again. The first failure is
        /// logged as an error and the second only as info. File.Delete does not throw for a missing
        /// file in an existing folder, so such a file counts as deleted.
        /// </summary>
        internal void DoDelete(string fileName)
        {
            bool isDeleted = false;
            try
            {
                File.Delete(fileName);
                isDeleted = true;
            }
            catch (Exception x)
            {
                FLogger.Error($"Das Originaldokument '{fileName}' konnte nicht gelöscht werden.", x);
                isDeleted = false;
            }
            if (!isDeleted)
            {
                try
                {
                    // Open with elo "ELO can not open the file [filename] Syntaktically incorrect or not defined.
                    // Delete file via windows? -1=No, 0=Yes, 1=Cancel"
                    if (!string.IsNullOrWhiteSpace(ELOType))
                    {
                        if (FELOClient != null)
                        {
                            FELOClient.Dispose();
                            if (Marshal.IsComObject(FELOClient))
                            {
                                Marshal.FinalReleaseComObject(FELOClient);
                                FELOClient = null;
                            }
                        }
                        FELOClient = (Professional)CELO.Create(ELOType);
                    }

                    // The temp name is the temp folder plus a new GUID with a .txt extension.
                    string fileTemp = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
                    FELOClient.LoadPostImg(fileTemp, 0);
                    Thread.Sleep(2000);

                    File.Delete(fileName);
                    FLogger.Info($"Datei '{fileName}' über Windows-Client freigegeben und gelöscht.");
                }
                catch (Exception x)
                {
                    FLogger.Info($"Datei '{fileName}' konnte nicht über Windows-Client freigegeben und gelöscht werden.", x);
                }
            }
        }


        /// <summary>
        /// Writes the mask data of each level that has UseMask set onto the folder at the same
        /// index in objIDs. The folder is loaded, switched to the level's mask if needed, each
        /// non-null mask line is written by the rules below, and the folder is saved. An ID that is
        /// not a number, or a load result other than 2, skips only that level.
        /// </summary>
        private void ChangeStructureInformation(Reference refConfig, string[] objIDs)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            // index counts only the non-null levels, since the path and so objIDs hold one entry
            // for each of them.
            int index = -1;
            foreach (var level in refConfig.LevelList)
            {
                if (level != null)
                {
                    index++;

                    if (level.UseMask)
                    {
                        int objID = int.MinValue;
                        if (!int.TryParse(objIDs[index], out objID))
                        {
                            FLogger.Error(string.Format("Die ObjektID {0} des Strukturelements ist keine gültige Zahl.", objIDs[index]));
                            continue;
                        }

                        int retcode = FELOClient.PrepareObjectEx(objID, 254, 0);
                        if (!retcode.Equals(2))
                        {
                            FLogger.Error($"Das Strukturelement {objIDs[index]} konnte nicht eingelesen werden. PrepareObjectEx={retcode}");
                            continue;
                        }

                        // The mask number is set only when it differs from the folder's current
                        // mask.
                        if (!(FELOClient.ObjMaskNo == level.Mask.ID))
                        {
                            FELOClient.ObjMaskNo = level.Mask.ID;
                        }

                        // pos is the attribute position of the mask line and counts null lines as
                        // well.
                        int pos = -1;
                        foreach (var line in level.Mask.MaskLinesList)
                        {
                            pos++;

                            if (line != null)
                            {
                                // An empty field, or OverwriteData, replaces the value; a null
                                // line value is written as an empty string.
                                if (FELOClient.GetObjAttrib(pos).Equals(string.Empty) || level.Mask.OverwriteData)
                                    FELOClient.SetObjAttrib(pos, line.Value != null ? line.Value : string.Empty);
                                else
                                    // accumulate multiple keywords
                                    if (level.Mask.SetToMultiIndex)
                                    {
                                        // With SetToMultiIndex, a filled field collects values
                                        // instead. A field without the leading ¶¶ becomes
                                        // ¶¶old¶new, a field that starts with ¶¶ gets ¶new
                                        // appended, and a field that is exactly ¶¶ gets the new
                                        // value directly after it. For example, X plus Y gives
                                        // ¶¶X¶Y, and adding Z then gives ¶¶X¶Y¶Z. The same value
                                        // is appended again on every call, and without either flag
                                        // a filled field stays unchanged.
                                        if (FELOClient.GetObjAttrib(pos).StartsWith("¶¶"))
                                        {
                                            if (!FELOClient.GetObjAttrib(pos).Equals("¶¶"))
                                                FELOClient.SetObjAttrib(pos, FELOClient.GetObjAttrib(pos) + "¶" + (line.Value != null ? line.Value : string.Empty));
                                            else
                                                FELOClient.SetObjAttrib(pos, FELOClient.GetObjAttrib(pos) + (line.Value != null ? line.Value : string.Empty));
                                        }
                                        else
                                        {
                                            FELOClient.SetObjAttrib(pos, "¶¶" + FELOClient.GetObjAttrib(pos) + "¶" + (line.Value != null ? line.Value : string.Empty));
                                        }
                                    }
                            }
                        }
                        FELOClient.UpdateObject();
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure every folder on a ¶-separated path exists, creating missing ones from the top
        /// down, and returns their object IDs in path order. It returns false at the first step
        /// that fails, which leaves the entries for the remaining segments null. An empty path
        /// yields an empty array and true.
        /// </summary>
        private bool CreateStructure(string path, out string[] parentIDs)
        {
            bool retval = false;
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            // get masked id from options
            int objId = 0;
            // The option text is parsed into objId, which becomes the mask number of new folders.
            // An empty or non-numeric option leaves objId at 0.
            string str = FELOClient.QueryOption(13);
            if (!str.Equals(string.Empty))
            {
                int.TryParse(str, out objId);
            }

            var ids = path.Split(new[] { '¶' }, StringSplitOptions.RemoveEmptyEntries);
            parentIDs = new string[ids.Length];
            // Top-level folders are created under object 1, and each folder that is found or
            // created becomes the parent for the next segment.
            int parentObjID = 1;
            string pathID = string.Empty;
            int idx = -1;
            foreach (string id in ids)
            {
                idx++;
                // pathID accumulates the full path with a leading separator, so for Kunden¶Meier
                // the lookups are ¶Kunden and then ¶Kunden¶Meier. LookupIndex is asked for the
                // whole path, not for the segment alone.
                pathID = string.Format("{0}¶{1}", pathID, id);

                int idTree = FELOClient.LookupIndex(pathID);
                if (idTree == (int)ELOReturnCode.noObject)
                {
                    // A new folder is prepared with idx + 1 as its second argument, which is 1 for
                    // the first segment and 2 for the second. It gets the segment as its short
                    // name and # plus the parent ID as its index. After a save with code 1,
                    // GetEntryId with the lastentry wildcard yields its object ID.
                    int retcode = FELOClient.PrepareObjectEx(0, idx + 1, objId);
                    if (retcode == 1)
                    {
                        FELOClient.ObjShort = id;
                        FELOClient.ObjIndex = "#" + parentObjID;
                        if (FELOClient.UpdateObject() == 1)
                        {
                            retcode = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
                            if (retcode > 0)
                            {
                                parentObjID = retcode;
                                parentIDs[idx] = parentObjID.ToString();
                            }
                            else
                            {
                                return retval;
                            }
                        }
                        else
                        {
                            return retval;
                        }
                    }
                    else
                    {
                        return retval;
                    }
                }
                else if (idTree != (int)ELOReturnCode.error)
                {
                    // Any lookup result other than ELOReturnCode.noObject and ELOReturnCode.error
                    // is taken as the ID of an existing folder.
                    parentObjID = idTree;
                    parentIDs[idx] = idTree.ToString();
                }
                else
                {
                    return retval;
                }
            }
            return true;
        }

        private void DeleteAllRefs(int ObjId)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            int lineNo = 1;
            int retCode = 0;

            while (retCode == 0)
            {
                retCode = FELOClient.RemoveRef(ObjId, lineNo);
                lineNo += 1;
            }
        }

        /// <summary>
        /// Works like the file-based reference overload, but files the postbox entry at index line
        /// through the line-based PutDocument. It has no oldObjId, so no references are removed and
        /// nothing is moved: reference 0 always leads to a new filing, and later references link to
        /// the new document.
        /// </summary>
        public bool DoArchive(int line, Classification docConfig, out string identifier, out string shortdescription)
        {
            bool retval = false;
            int parentObjId = 0;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            identifier = string.Empty;
            shortdescription = string.Empty;
            if (docConfig.ReferenceCount > 0)
            {
                int retcode = 0;
                string value, path;
                string[] objIDs;

                int referenceNO = -1;
                foreach (var refLine in docConfig.References)
                {
                    referenceNO++;

                    FLogger.Info("Ablagepfad erzeugen: Referenz=" + referenceNO);
                    if (refLine.GetConfiguredCount() > 0)
                    {
                        retcode = 1;
                        path = string.Empty;
                        int levelNO = -1;
                        foreach (var level in refLine.LevelList)
                        {
                            FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}");
                            if (level != null)
                            {
                                if (retcode >= 1)
                                {
                                    // Get full result. The if is to get only the left most part of the result
                                    value = level.GetEloValue(((docConfig.FullReferencesOnly) && (referenceNO > 0)));
                                    FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}");
                                    if (!value.Equals(string.Empty))
                                    {
                                        if (!(levelNO == refLine.LevelCount)) path = $"{path}{value}¶";
                                        else path += value;
                                        FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}, Pfad={path}");
                                    }
                                    else
                                    {
                                        retcode = 0;
                                    }
                                }
                            }
                        }
                        if (path.EndsWith("¶"))
                        {
                            path = path.Remove(path.Length - 1);
                        }
                        if (retcode >= 1)
                        {
                            FLogger.Info("Ablagepfad erzeugen: Pfad=" + path);
                            if (CreateStructure(path, out objIDs))
                            {
                                retcode = int.Parse(objIDs[objIDs.GetUpperBound(0)]);
                                ChangeStructureInformation(refLine, objIDs);
                            }
                            else
                            {
                                retcode = 0;
                            }
                            FLogger.Info("Ablagepfad erzeugen: ParentID=" + retcode);
                            if (referenceNO > 0)
                            {
                                // Referenz erzeugen
                                if (parentObjId >= 0 && retcode >= 1)
                                {
                                    FLogger.Info($"Referenz erzeugen: ObjektID={parentObjId}, ParentID={retcode}");
                                    FELOClient.InsertRef(parentObjId, -1, retcode, 1);
                                }
                            }
                            else
                            {
                                // -1 until the document is filed, so a failed filing links
                                // nothing into the later references.
                                parentObjId = -1;
                                //Dokument ablegen
                                FLogger.Info("Dokument ablegen: ParentID=" + retcode);
                                identifier = PutDocument(line, retcode, docConfig);
                                shortdescription = docConfig.KurzBez.GetEloValue(false, true);
                                FLogger.Info($"Dokument ablegen: Guid={identifier}, Kurzbezeichnung={shortdescription}");
                                retval = !identifier.Equals(string.Empty);
                                if (retval)
                                {
                                    FindDocument(identifier, out parentObjId);
                                    FLogger.Info("Dokument ablegen: ObjektID=" + parentObjId);
                                }
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Adds an existing object to the folder paths of all configured references without filing
        /// anything. Each built path gets its folders and mask data and then a reference from
        /// objIDOriginal into its deepest folder. Unlike the other overloads, this includes
        /// reference 0. The result is true on every path, and shortdescription is always empty.
        /// </summary>
        public bool DoArchive(int objIDOriginal, Classification docConfig, out string shortdescription)
        {
            shortdescription = string.Empty;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (docConfig.ReferenceCount > 0)
            {
                int retcode = 0;
                string value, path;
                string[] objIDs;

                int referenceNO = -1;
                foreach (var refLine in docConfig.References)
                {
                    referenceNO++;

                    FLogger.Info("Ablagepfad erzeugen: Referenz=" + referenceNO);
                    if (refLine.GetConfiguredCount() > 0)
                    {
                        retcode = 1;
                        path = string.Empty;
                        int levelNO = -1;
                        foreach (var level in refLine.LevelList)
                        {
                            levelNO++;

                            FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}");
                            if (level != null)
                            {
                                if (retcode >= 1)
                                {
                                    // Get full result. The if is to get only the left most part of the result
                                    value = level.GetEloValue(((docConfig.FullReferencesOnly) && (referenceNO > 0)));
                                    FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}");
                                    if (!value.Equals(string.Empty))
                                    {
                                        if (!(levelNO == refLine.LevelCount))
                                        {
                                            path = $"{path}{value}¶";
                                        }
                                        else
                                        {
                                            path += value;
                                        }
                                        FLogger.Info($"Ablagepfad erzeugen: Referenz={referenceNO}, Level={levelNO}, Wert={value}, Pfad={path}");
                                    }
                                    else
                                    {
                                        retcode = 0;
                                    }
                                }
                            }
                        }
                        if (path.EndsWith("¶"))
                        {
                            path = path.Remove(path.Length - 1);
                        }
                        if (retcode >= 1)
                        {
                            FLogger.Info("Ablagepfad erzeugen: Pfad=" + path);
                            if (CreateStructure(path, out objIDs))
                            {
                                retcode = int.Parse(objIDs[objIDs.GetUpperBound(0)]);
                                ChangeStructureInformation(refLine, objIDs);
                            }
                            else
                            {
                                retcode = 0;
                            }
                            FLogger.Info("Ablagepfad erzeugen: ParentID=" + retcode);
                            // ersten pfad ändern -> auch referenz ändern!
                            if ((referenceNO == 0) && (objIDOriginal > 0))
                            {
                                ChangeKeywords(objIDOriginal, docConfig);
                            }

                            // Referenz erzeugen
                            if (objIDOriginal > 0 && retcode >= 1)
                            {
                                // A non-positive objIDOriginal still builds the folders but adds
                                // no references.
                                FLogger.Info($"Referenz erzeugen: ObjektID={objIDOriginal}, ParentID={retcode}");
                                FELOClient.InsertRef(objIDOriginal, -1, retcode, 1);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the file in as a new version of objId through UpdateDocument with the
        /// xDokVersion_Checkin mode. Only code 1 is success; other codes and exceptions are logged
        /// and give false.
        /// </summary>
        public bool AddDocVersion(int objId, string fileName)
        {
            bool retval = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(ELOType))
                {
                    if (FELOClient != null)
                    {
                        FELOClient.Dispose();
                        if (Marshal.IsComObject(FELOClient))
                        {
                            Marshal.FinalReleaseComObject(FELOClient);
                            FELOClient = null;
                        }
                    }
                    FELOClient = (Professional)CELO.Create(ELOType);
                }

                int retCode = FELOClient.UpdateDocument(objId, (int)DocumentManagement.xDokVersion_Checkin, fileName);
                if (retCode == 1)
                {
                    retval = true;
                }
                else
                {
                    FLogger.Error($"Bei dem Update des Dokumentes objId {objId} ist ein Fehler aufgetreten. ErrorCode: {retCode}");
                }
            }
            catch (Exception x)
            {
                FLogger.Error("Bei der Ablage der neuen Dokumentenversion ist ein Fehler aufgetreten.", x);
            }
            return retval;
        }

        /// <summary>
        /// Merges docConfig into an existing object. Hidden text is appended after a ¶, and index
        /// values are added as multi-index. True only when UpdateObject returns 3.
        /// </summary>
        private bool ChangeKeywords(int objID, Classification docConfig)
        {
            bool docChanged = false;
            #region ELO Integration

            if (!String.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            int res1 = FELOClient.PrepareObjectEx(objID, 254, docConfig.Mask.ID);

            // Only PrepareObjectEx results 2 and 5 allow the update.
            if (res1 == 2 || res1 == 5)
            {
                FELOClient.ObjMaskNo = docConfig.Mask.ID;
                FELOClient.ObjMemoInfo = (FELOClient.ObjMemoInfo == null || FELOClient.ObjMemoInfo.Equals(string.Empty) ? docConfig.Mask.HiddenText : String.Format("{0}¶{1}", FELOClient.ObjMemoInfo, docConfig.Mask.HiddenText));
                FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);

                if (docConfig.Mask.WriteMemoText) FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;

                if (docConfig.ACLUsers.Count > 0)
                {
                    string sACL = string.Empty;

                    foreach (ELOUser elouser in docConfig.ACLUsers)
                    {
                        if (!(elouser.ID.Equals(Int32.MinValue) || elouser.ID.Equals(Int32.MaxValue)))
                        {
                            if (elouser.IsKey)
                            {
                                sACL = string.Format("{0}K{1},", sACL, elouser.ID);
                            }
                            else
                            {
                                string acl = elouser.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (elouser.ACL.HasFlag(Acl.Delete)) { acl += "D"; }
                                if (elouser.ACL.HasFlag(Acl.Edit)) { acl += "E"; }
                                if (elouser.ACL.HasFlag(Acl.Write)) { acl += "W"; }
                                acl = String.Concat(acl, elouser.ID);
                                sACL = String.Format("{0}{1},", sACL, acl);
                            }
                        }
                        else
                        {
                            //Aktueller Benutzer
                            if (!elouser.IsKey && elouser.ID.Equals(Int32.MinValue))
                            {
                                int activeUserID = FELOClient.ActiveUserId;

                                string acl = elouser.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (elouser.ACL.HasFlag(Acl.Delete)) { acl += "D"; }
                                if (elouser.ACL.HasFlag(Acl.Edit)) { acl += "E"; }
                                if (elouser.ACL.HasFlag(Acl.Write)) { acl += "W"; }
                                acl = String.Concat(acl, activeUserID);
                                sACL = String.Format("{0}{1},", sACL, acl);
                            }
                            else
                            {
                                // Unlike PutDocument(string, ...), groups are expanded here for both
                                // client types.
                                if (!elouser.IsKey)
                                {
                                    //Meine Gruppen
                                    foreach (var item in FCobraContext.GroupsOfUser)
                                    {
                                        if (FConfiguration.UserGroupPairings.ContainsKey(item.Longname))
                                        {
                                            try
                                            {
                                                ELOUser iGroup = FConfiguration.UserGroupPairings[item.Longname];
                                                if (iGroup != null)
                                                {
                                                    string acl = elouser.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                                    if (elouser.ACL.HasFlag(Acl.Delete)) { acl += "D"; }
                                                    if (elouser.ACL.HasFlag(Acl.Edit)) { acl += "E"; }
                                                    if (elouser.ACL.HasFlag(Acl.Write)) { acl += "W"; }
                                                    acl = String.Concat(acl, iGroup.ID);
                                                    sACL = String.Format("{0}{1},", sACL, acl);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                FLogger.Error("Beim Setzen der ACL ist ein Fehler aufgetreten. " + item.Longname, ex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (sACL.EndsWith(",")) sACL = sACL.Substring(0, sACL.Length - 1);
                    FELOClient.ObjAcl = sACL;
                }

                for (int no = 0; no < MaxFieldNo; no++)
                {
                    if (docConfig.Mask.MaskLinesList[no] != null)
                    {
                        string objAttribValue = FELOClient.GetObjAttrib(no);

                        // The value is compared with each ¶-separated term of the field, so a value
                        // that is already one of its terms, or empty, is not added again.
                        if (objAttribValue != null && docConfig.Mask.MaskLinesList[no].Value != null && !(docConfig.Mask.MaskLinesList[no].Value.Equals(String.Empty) || objAttribValue.Split('¶').Contains(docConfig.Mask.MaskLinesList[no].Value)))
                        {
                            if (!objAttribValue.Equals(String.Empty))
                                objAttribValue = String.Format(objAttribValue.StartsWith("¶¶") ? "{0}¶{1}" : "¶¶{0}¶{1}", objAttribValue, docConfig.Mask.MaskLinesList[no].Value); //Registermaske, dh. ¶¶Begriff1¶Begriff2
                            else
                                if (!docConfig.Mask.MaskLinesList[no].Value.Equals(String.Empty))
                                objAttribValue = String.Format("¶¶{0}", docConfig.Mask.MaskLinesList[no].Value);
                            else
                                objAttribValue = string.Empty;
                        }

                        // The field is written back even when unchanged.
                        res1 = FELOClient.SetObjAttrib(no, objAttribValue);
                        if (res1 != 1)
                            FLogger.Error(String.Format("Der Indexwert des Dokumentes {0} konnte nicht gesetzt werden. SetObjAttrib={1}", objID, res1));
                    }
                }

                res1 = FELOClient.UpdateObject();
                if (res1 == 3)
                {
                    docChanged = true;
                }
                else
                    FLogger.Error(String.Format("Die Änderungen des Dokuments {0} konnten nicht gespeichert werden. UpdateObject={1}", objID, res1));
            }

            #endregion

            return docChanged;
        }

        /// <summary>
        /// Checks a file back in through CheckIn, and any positive return code counts as success.
        /// Without a client the result is false and nothing is logged.
        /// </summary>
        public bool CheckInDocument(string filename)
        {
            bool retval = false;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (FELOClient != null)
            {
                // Each pair of backslashes collapses to one, so C:\Temp\\a.docx becomes
                // C:\Temp\a.docx; the leading \\ of a network path stays.
                filename = (filename.StartsWith(@"\\") ? @"\" : "") + filename.Replace(@"\\", @"\");
                int retcode = FELOClient.CheckIn(filename);

                retval = retcode > 0;
                if (!retval)
                    FLogger.Error($"Es ist ein Fehler beim Einchecken des Dokumentes {filename} aufgetreten.");
            }

            return retval;
        }

        /// <summary>
        /// Files an entry already in the postbox. The object is prepared from postbox line line
        /// with the classification's mask, accepting codes -5, -7, 3 and 5, and gets the same data
        /// and access list as in the file-based PutDocument. Unlike there, the int.MaxValue group
        /// expansion also runs for ELO.office, and index values are set only when preparing
        /// succeeded. The result is the GUID of the filed entry or an empty string.
        /// </summary>
        private string PutDocument(int line, int parentObjId, Classification docConfig)
        {
            string retval = "";

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            int retCode = FELOClient.PrepareObjectEx(-1, line, docConfig.Mask.ID);
            if (retCode == -5 || retCode == -7 || retCode == 3 || retCode == 5)
            {
                FELOClient.ObjMemoInfo = docConfig.Mask.HiddenText;
                FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);
                FELOClient.ObjXDate = docConfig.Mask.DocDate.ToShortDateString();
                if (docConfig.Mask.WriteMemoText)
                {
                    FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;
                }

                string acl = string.Empty;
                if (docConfig.ACLUsers.Count >= 1)
                {
                    foreach (var user in docConfig.ACLUsers)
                    {
                        // if user "User" not exits than get "cobra User" or "cobra Group"
                        if (!user.ID.Equals(int.MinValue) && !user.ID.Equals(int.MaxValue))
                        {
                            if (user.IsKey)
                            {
                                acl = $"{acl}K{user.ID},";
                            }
                            else
                            {
                                string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (user.ACL.HasFlag(Acl.Delete))
                                {
                                    acestring += "D";
                                }
                                if (user.ACL.HasFlag(Acl.Edit))
                                {
                                    acestring += "E";
                                }
                                if (user.ACL.HasFlag(Acl.Write))
                                {
                                    acestring += "W";
                                }
                                acestring = $"{acestring}{user.ID}";
                                acl = $"{acl}{acestring},";
                            }
                        }
                        else
                        {
                            // user is cobra Benuter
                            if (!user.IsKey && user.ID.Equals(int.MinValue))
                            {
                                int userID = FELOClient.ActiveUserId;
                                string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                if (user.ACL.HasFlag(Acl.Delete))
                                {
                                    acestring += "D";
                                }
                                if (user.ACL.HasFlag(Acl.Edit))
                                {
                                    acestring += "E";
                                }
                                if (user.ACL.HasFlag(Acl.Write))
                                {
                                    acestring += "W";
                                }
                                acestring = $"{acestring}{userID}";
                                acl = $"{acl}{acestring},";
                            }
                            else
                            {
                                if (!user.IsKey)
                                {
                                    foreach (var item in FCobraContext.GroupsOfUser)
                                    {
                                        if (FConfiguration.UserGroupPairings.ContainsKey(item.Longname))
                                        {
                                            try
                                            {
                                                ELOUser eloUser = FConfiguration.UserGroupPairings[item.Longname];
                                                if (eloUser != null)
                                                {
                                                    string acestring = user.ACL.HasFlag(Acl.Read) ? "R" : string.Empty;
                                                    if (user.ACL.HasFlag(Acl.Delete))
                                                    {
                                                        acestring += "D";
                                                    }
                                                    if (user.ACL.HasFlag(Acl.Edit))
                                                    {
                                                        acestring += "E";
                                                    }
                                                    if (user.ACL.HasFlag(Acl.Write))
                                                    {
                                                        acestring += "W";
                                                    }
                                                    acestring = $"{acestring}{eloUser.ID}";
                                                    acl = $"{acl}{acestring},";
                                                }
                                            }
                                            catch (Exception x)
                                            {
                                                FLogger.Error("Beim Setzen der ACL ist ein Fehler aufgetreten. " + item.Longname, x);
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

                    FELOClient.ObjAcl = acl;
                }
                for (int i = 0; i < MaxFieldNo; i++)
                {
                    if (docConfig.Mask.MaskLinesList[i] != null)
                    {
                        retCode = FELOClient.SetObjAttrib(i, docConfig.Mask.MaskLinesList[i].Value);
                        if (retCode != 1)
                            FLogger.Error("Der Indexwert des Dokumentes konnte nicht gesetzt werden. SetObjAttrib=" + retCode);
                    }
                }

                retCode = FELOClient.AddPostboxFile("");
                // MoveToArchive with # and the folder ID decides success. The GUID then comes from
                // the lastentry object, as in the file-based overload.
                retCode = FELOClient.MoveToArchive("#" + parentObjId.ToString());
                if (retCode == 1)
                {
                    retCode = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
                    if (retCode > 0)
                    {
                        retval = FELOClient.GetGuidFromObj(retCode);
                    }
                    else
                    {
                        FLogger.Error("Die ObjId des Dokuments konnte nicht ausgelesen werden. GetEntryId=" + retCode);
                    }
                }
                else
                {
                    FLogger.Error("Das Dokument konnte nicht ins Archiv gespeichert werden. MoveToArchive=" + retCode);
                }
            }

            return retval;
        }

        /// <summary>
        /// Copies the archive date, subject, document date and original file suffix of object objID
        /// into docValues when PrepareObjectEx returns 2 or more. The dates are parsed in the
        /// current culture; a date that does not parse, such as a missing document date, leaves
        /// docValues' date as it was. The result is true only when the values were read.
        /// </summary>
        public bool ReadDocumentValues(int objID, Mask docValues)
        {

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (docValues == null)
                docValues = new Mask();

            if (FELOClient != null)
            {
                int retcode = FELOClient.PrepareObjectEx(objID, 0, 0);
                if (retcode >= 2)
                {
                    if (DateTime.TryParse(FELOClient.ObjIDate, out DateTime arcDate)) docValues.ArcDate = arcDate;
                    docValues.Subject = FELOClient.ObjShort;
                    if (DateTime.TryParse(FELOClient.ObjXDate, out DateTime docDate)) docValues.DocDate = docDate;
                    docValues.FileSuffix = FELOClient.GetDocExt(objID, (int)FileType.original);
                    return true;
                }
                else
                    FLogger.Error($"Das Dokument {objID} konnte nicht in den Speicher geladen werden. Fehlernummer: PrepareObjectEx={retcode}");
            }
            else
                FLogger.Error($"Die Werte des Dokuments {objID} konnte nicht gelesen werden, da das ELO-Objekt nicht initialisiert war.");

            return false;
        }

        /// <summary>
        /// Bearbeitungscheckout
        /// </summary>
        public string CheckOutDocument(int objID, bool open)
        {
            // With open, the original file is checked out through CheckOut; otherwise only the
            // path from GetDocumentPath with 1 is returned and CheckOut is not called. An empty
            // string means there was no client.
            string retval = "";

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (FELOClient != null)
            {
                if (open)
                {
                    retval = FELOClient.CheckOut(objID, (int)FileType.original);
                }
                else
                {
                    retval = FELOClient.GetDocumentPath(objID, 1); //1 = cached version
                }
            }

            return retval;
        }

        /// <summary>
        /// Moves the client to objID with GotoId, where only 1 counts as success, and then tries to
        /// bring the client window forward. If BringToFront throws, the first process named Elo32
        /// is shown and set to the foreground through Win32Help. A missing process or another
        /// failure there is only logged and does not change the result.
        /// </summary>
        public bool OpenDocument(int objID)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            bool retval = FELOClient.GotoId(objID) == 1;

            try
            {
                FELOClient.BringToFront();
            }
            catch (Exception)
            {
                try
                {
                    //1 = normal,  3 = maximiert
                    Win32Help.ShowWindow(Process.GetProcessesByName("Elo32")[0].MainWindowHandle, 1);
                    Win32Help.SetForegroundWindow(Process.GetProcessesByName("Elo32")[0].MainWindowHandle);
                }
                catch (Exception x)
                {
                    FLogger.Error("velnevo -> Fehler beim Anzeigen von ELO über das Handle", x);
                }
            }
            return retval;
        }

        /// <summary>
        /// Stores the configuration and the CRM context, then loops until a logged-on client is
        /// found or the user cancels. Each round reads the client type from the registry, rebuilds
        /// FELOClient for it and checks SelectView(0). A value below 1 asks the user to log on,
        /// while a missing client or any exception asks the user to start the client. Retry repeats
        /// the round and Cancel ends it. The result is true only after a view was found, which also
        /// sets IsInitialized.
        /// </summary>
        public bool Initialize(Configuration config, IcobraInfo cobraContext)
        {
            FConfiguration = config;
            FCobraContext = cobraContext;
            DialogResult dr = DialogResult.Retry;

            while (dr == DialogResult.Retry)
            {
                try
                {
                    // ELOType is set only here, so every later recreate step builds a client of
                    // the type found in the last round.
                    switch (EloRunVersion())
                    {
                        case ELOVersion.ELOoffice:
                            ELOType = "ELO.office";
                            FLogger.Info("ELOoffice gefunden.");
                            if (FELOClient != null)
                            {
                                FELOClient.Dispose();
                                if (Marshal.IsComObject(FELOClient))
                                {
                                    Marshal.FinalReleaseComObject(FELOClient);
                                    FELOClient = null;
                                }
                            }
                            FELOClient = (Professional)CELO.Create("ELO.office");
                            break;
                        case ELOVersion.ELOprofessional:
                            ELOType = "ELO.professional";
                            FLogger.Info("ELOprofessional gefunden.");
                            if (FELOClient != null)
                            {
                                FELOClient.Dispose();
                                if (Marshal.IsComObject(FELOClient))
                                {
                                    Marshal.FinalReleaseComObject(FELOClient);
                                    FELOClient = null;
                                }
                            }
                            FELOClient = (Professional)CELO.Create("ELO.professional");
                            break;
                        case ELOVersion.NoELO:
                            ELOType = "";
                            FLogger.Info("Kein laufendes ELO gefunden.");
                            if (FELOClient != null)
                            {
                                FELOClient.Dispose();
                                if (Marshal.IsComObject(FELOClient))
                                {
                                    Marshal.FinalReleaseComObject(FELOClient);
                                    FELOClient = null;
                                }
                            }
                            FELOClient = null;
                            break;
                    }
                    if (FELOClient != null)
                    {
                        try
                        {
                            // GetEntryId(-1) is only logged; viewId alone decides whether a logon
                            // was found.
                            int viewId = FELOClient.SelectView(0);
                            FLogger.Debug("ELO Ansicht = " + viewId);
                            int parentObjID = FELOClient.GetEntryId(-1);
                            FLogger.Debug("ELO Eintrag = " + parentObjID);
                            if (viewId < 1)
                            {
                                FLogger.Info("Keine Anmeldung an ELO gefunden.");
                                dr = MessageBox.Show("Bitte melden Sie sich an ELO an.", "ELO", MessageBoxButtons.RetryCancel);
                            }
                            else
                            {
                                FLogger.Info("ELO Anmeldung gefunden.");
                                IsInitialized = true;
                                dr = DialogResult.OK;
                            }
                        }
                        catch (Exception x)
                        {
                            FLogger.Error("Fehler beim Auslesen der Anmeldung an ELO.", x);
                            dr = MessageBox.Show("Bitte melden Sie sich an ELO an.", "ELO", MessageBoxButtons.RetryCancel);
                        }
                    }
                    else
                    {
                        FLogger.Info("Kein laufendes ELO gefunden.");
                        dr = MessageBox.Show("Bitte starten Sie ELO.", "ELO", MessageBoxButtons.RetryCancel);
                    }
                }
                catch (Exception x)
                {
                    FLogger.Error("Fehler beim Starten von ELO.", x);
                    dr = MessageBox.Show("Bitte starten Sie ELO.", "ELO", MessageBoxButtons.RetryCancel);
                }
            }
            return dr == DialogResult.OK;
        }

        /// <summary>
        /// Reads HKEY_CURRENT_USER under Software\ELO Digital\Elo32. followed by 1, then by 2, and
        /// takes the first Options key whose ActiveUser value is a non-empty string. A hit under 1
        /// gives ELOprofessional and a hit under 2 gives ELOoffice, so professional wins when both
        /// are set, and with neither the result is NoELO. An exception while reading the first key
        /// reaches the caller, while one while reading the second key gives NoELO.
        /// </summary>
        private ELOVersion EloRunVersion()
        {
            char eloProfVers = '1';
            char eloOfficeVers = '2';
            //eloProf
            RegistryKey regKey = Registry.CurrentUser;
            FLogger.Debug($"Suche Registrypfad in HKEY_CURRENT_USER = {"Software\\ELO Digital\\Elo32."}{eloProfVers}{"\\Options"}");
            RegistryKey kULKey = regKey.OpenSubKey("Software\\ELO Digital\\Elo32." + eloProfVers + "\\Options");
            if (kULKey != null)
            {
                try
                {
                    FLogger.Debug($"Überprüfe ob Schlüssel {"ActiveUser"} existiert.");
                    if (kULKey.GetValueNames().Contains("ActiveUser"))
                    {
                        FLogger.Debug("Überprüfe Typ vom Schlüssel ActiveUser");
                        if (kULKey.GetValueKind("ActiveUser") == RegistryValueKind.String)
                        {
                            // The kind check above ensures ActiveUser is a string, so the as cast
                            // yields its text.
                            string value = kULKey.GetValue("ActiveUser", "") as string;
                            FLogger.Debug("Wert von Schlüssel = " + value);
                            if (!value.Equals(""))
                            {
                                // Elo Prof found
                                return ELOVersion.ELOprofessional;
                            }
                        }
                        else
                        {
                            FLogger.Debug("Typ ist nicht String");
                        }
                    }
                    else
                    {
                        FLogger.Debug("Schlüssel existiert nicht.");
                    }
                }
                finally
                {
                    kULKey.Close();
                }
            }
            else
            {
                FLogger.Debug("Pfad nicht gefunden");
            }

            //eloOffice
            FLogger.Debug($"Suche Registrypfad in HKEY_CURRENT_USER = {"Software\\ELO Digital\\Elo32."}{eloOfficeVers}{"\\Options"}");
            kULKey = regKey.OpenSubKey("Software\\ELO Digital\\Elo32." + eloOfficeVers + "\\Options");
            if (kULKey != null)
            {
                try
                {
                    FLogger.Debug($"Überprüfe ob Schlüssel {"ActiveUser"} existiert.");
                    if (kULKey.GetValueNames().Contains("ActiveUser"))
                    {
                        FLogger.Debug("Überprüfe Typ des Schlüssels ActiveUser");
                        if (kULKey.GetValueKind("ActiveUser") == RegistryValueKind.String)
                        {
                            string value = kULKey.GetValue("ActiveUser", "") as string;
                            FLogger.Debug("Wert von Schlüssel = " + value);
                            if (!value.Equals(""))
                            {
                                // Elo Office found
                                return ELOVersion.ELOoffice;
                            }
                        }
                        else
                        {
                            FLogger.Debug("Typ ist nicht String");
                        }
                    }
                    else
                    {
                        FLogger.Debug("Schlüssel existiert nicht.");
                    }
                }
                catch (Exception)
                {
                    // Elo is not running
                    return ELOVersion.NoELO;
                }
                finally
                {
                    kULKey.Close();
                }
            }
            else
            {
                FLogger.Debug("Pfad nicht gefunden");
            }
            return ELOVersion.NoELO;
        }


        /// <summary>
        /// Creates the shared controller on the first call with IsInitialized false and returns the
        /// same instance on later calls. Initialize still has to be called on it.
        /// </summary>
        public static ELOController GetInstance()
        {
            if (FInstance == null)
            {
                FInstance = new ELOController();
                FInstance.IsInitialized = false;
            }
            return FInstance;
        }

        /// <summary>
        /// Loads and sorts the mask list once and returns the cached list afterwards, so masks
        /// added later are not seen for the lifetime of this instance. Without a client the result
        /// is null, and the next call loads again.
        /// </summary>
        public List<MaskEntry> Keyforms()
        {
            if (FListKeyforms == null)
            {
                FListKeyforms = LoadKeyforms();
                FListKeyforms?.Sort(MaskEntry.compare);
            }
            return FListKeyforms;
        }

        private static ELOController FInstance = null;

        public static int MaxArchiveDepth = 35;

        /// <summary>
        /// Number of attribute positions that every loop over mask lines and fields visits,
        /// positions 0 to 48. It is public, static and writable, so a change affects all of these
        /// loops at once.
        /// </summary>
        public static int MaxFieldNo = 49;

        /// <summary>
        /// Uses the same caching as Keyforms, with its own list filled by LoadKeyFormsOrdner.
        /// </summary>
        public List<MaskEntry> KeyformsOrdner()
        {
            {
                if (FListKeyformsOrdner == null)
                {
                    FListKeyformsOrdner = LoadKeyFormsOrdner();
                    FListKeyformsOrdner?.Sort(MaskEntry.compare);
                }
                return FListKeyformsOrdner;
            }
        }

        /// <summary>
        /// Runs the same scan as LoadKeyforms and GetSearchForms: mask numbers 0 to 199 with bit 8
        /// of MaskFlags set, unsorted. Without a client it returns null.
        /// </summary>
        private List<MaskEntry> LoadKeyFormsOrdner()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            var masken = new List<MaskEntry>();
            if (FELOClient != null)
            {
                for (var i = 0; i < 200; i++)
                {
                    if (FELOClient.ReadObjMask(i) < 0) continue;
                    if ((FELOClient.MaskFlags & 8) == 8) masken.Add(new MaskEntry(FELOClient.ObjMName, FELOClient.LookupMaskName(FELOClient.ObjMName)));
                }
                return masken;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Private helper function. No encapulation for efficient accessing.
        /// </summary>
        /// <returns>list of mask or null</returns>
        private List<MaskEntry> LoadKeyforms()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            var masken = new List<MaskEntry>();
            if (FELOClient != null)
            {
                for (var i = 0; i < 200; i++)
                {
                    if (FELOClient.ReadObjMask(i) < 0) continue;
                    if ((FELOClient.MaskFlags & 8) == 8) masken.Add(new MaskEntry(FELOClient.ObjMName, FELOClient.LookupMaskName(FELOClient.ObjMName)));
                }
                return masken;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the mask name to its number, reads that mask, and records the position and name
        /// of every attribute with a non-empty name among positions 0 to 48.
        /// </summary>
        public void LoadKeyformFields(string keyform)
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            var fieldList = new Dictionary<int, string>();
            if (!keyform.Equals("") && FELOClient != null)
            {
                // A negative number from LookupMaskName is treated as an unknown mask name and
                // logged.
                int maskID = FELOClient.LookupMaskName(keyform);
                if (maskID >= 0)
                {
                    int retCode = FELOClient.ReadObjMask(maskID);
                    if (retCode == 1)
                    {
                        for (int i = 0; i < MaxFieldNo; i++)
                        {
                            string fieldName = FELOClient.GetObjAttribName(i);
                            if (!fieldName.Equals(""))
                            {
                                fieldList.Add(i, fieldName);
                            }
                        }
                    }
                    else
                    {
                        FLogger.Error($"Die ELO Ablagemaske {maskID} konnte nicht ausgelesen werden. ReadObjMask={retCode}");
                    }
                }
                else
                {
                    FLogger.Error($"Die ELO Ablagemaske {keyform} konnte nicht gefunden werden. LookupMaskName={maskID}");
                }
            }
            // FKeyformFields is replaced on every call, so an empty name, an unknown mask or a
            // failed read leaves an empty dictionary instead of the previous mask's fields.
            FKeyformFields = fieldList;
        }

        /// <summary>
        /// Asks for the document path with GetDocumentPath(objID, 0), where CheckOutDocument passes
        /// 1. An empty path or an exception gives false.
        /// </summary>
        public bool GetDocumentFile(int objID, out string filename)
        {
            bool retval = false;
            filename = "";

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            try
            {
                filename = FELOClient.GetDocumentPath(objID, 0);
                retval = !filename.Equals(string.Empty);
            }
            catch (Exception x)
            {
                FLogger.Error("Fehler in ELOController.GetDocumentFile", x);
            }
            return retval;
        }

        /// <summary>
        /// Returns the cached user list, loading users and groups together through ReadELOUsers on
        /// first use. After loading, a pseudo-user with ID int.MinValue is appended to the users
        /// and a pseudo-group with ID int.MaxValue to the groups, the two special IDs the access
        /// list code checks for. If the lists stay null because the archive name is empty, the Add
        /// throws, the error is logged and null is returned.
        /// </summary>
        public List<ELOUser> GetUsers()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            // Because both lists are filled together, if GetGroups ran first then FUsers is
            // already set here and nothing is reloaded or appended twice.
            if (FUsers == null)
            {
                try
                {
                    ReadELOUsers();
                    FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                    FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
                }
                catch (Exception x)
                {
                    FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", x);
                }
            }
            return FUsers;
        }

        /// <summary>
        /// Works like GetUsers, but for the group list. Whichever of the two runs first loads both
        /// lists and appends both pseudo-entries once.
        /// </summary>
        public List<ELOUser> GetGroups()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (FGroups == null)
            {
                try
                {
                    ReadELOUsers();
                    FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                    FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
                }
                catch (Exception x)
                {
                    FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", x);
                }
            }
            return FGroups;
        }

        /// <summary>
        /// Loads the keys once. The list is created before reading, so a failed read leaves an
        /// empty list cached, and later calls do not try again.
        /// </summary>
        public List<ELOUser> GetKeys()
        {
            if (FKeys == null)
            {
                FKeys = new List<ELOUser>();
                try
                {
                    ReadELOKeys();
                }
                catch (Exception x)
                {
                    FLogger.Error("Beim Auslesen der Schlüssel ist ein Fehler aufgetreten.", x);
                }
            }
            return FKeys;
        }

        /// <summary>
        /// Reads keys by number from 1 upward, up to 998 at most, and stops at the first empty name
        /// or exception, so keys after a gap are not read. Nothing is read when GetArcName returns
        /// an empty string.
        /// </summary>
        private void ReadELOKeys()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (!FELOClient.GetArcName().Equals(string.Empty))
            {
                if (FKeys == null)
                    FKeys = new List<ELOUser>();
                else FKeys.Clear();
                int i = 1;
                while (i < 999)
                {
                    try
                    {
                        string key = FELOClient.ReadKey(i);
                        if (!key.Equals(string.Empty))
                            FKeys.Add(new ELOUser(i, key));
                        else break;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Creates or clears both lists and reads user IDs 0 to 998, sorting each non-empty name
        /// into groups or users by the flag GetUserName returns. Unlike ReadELOKeys, gaps do not
        /// end this loop. For ELO.professional, ID 9999 is read as well. With an empty archive
        /// name, both lists keep their previous state, which is null on first use.
        /// </summary>
        private void ReadELOUsers()
        {
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            if (!FELOClient.GetArcName().Equals(string.Empty))
            {
                if (FUsers == null)
                    FUsers = new List<ELOUser>();
                else FUsers.Clear();
                if (FGroups == null)
                    FGroups = new List<ELOUser>();
                else FGroups.Clear();
                for (int i = 0; i < 999; i++)
                {
                    var grp = false;
                    // Each GetUserName call recreates the client, so this loop builds a new client
                    // for every ID.
                    var name = GetUserName(i, out grp);
                    if (!name.Equals(string.Empty))
                    {
                        var user = new ELOUser(name, i, grp);
                        if (grp)
                            FGroups.Add(user);
                        else
                            FUsers.Add(user);
                    }
                }
                if (ELOType.Equals("ELO.professional"))
                {
                    bool grp = false;
                    string names = GetUserName(9999, out grp);
                    if (!names.Equals(string.Empty))
                    {
                        var user = new ELOUser(names, 9999, grp);
                        if (grp)
                            FGroups.Add(user);
                        else
                            FUsers.Add(user);
                    }
                }
            }
        }

        /// <summary>
        /// When ReadUser returns 2, the group flag comes from UserGroup being 1 and the name from
        /// UserName, with LoadUserName as a fallback for a blank name. For any other code only
        /// LoadUserName is used and isGroup stays false. The callers treat an empty result as no
        /// user for that ID.
        /// </summary>
        private string GetUserName(int userID, out bool isGroup)
        {
            string retval = "";
            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }
            isGroup = false;
            if (FELOClient.ReadUser(userID) == 2)
            {
                isGroup = FELOClient.UserGroup == 1;
                retval = FELOClient.UserName;
                if (string.IsNullOrWhiteSpace(retval))
                {
                    retval = FELOClient.LoadUserName(userID);
                }
            }
            else
                retval = FELOClient.LoadUserName(userID);

            return retval;
        }

        public List<PostboxEntry> GetAllPostboxEntries()
        {
            List<PostboxEntry> retval = null;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            var retList = new List<PostboxEntry>();
            try
            {
                for (int i = 0; i < 9999; i++)
                {
                    int retCode = FELOClient.PrepareObjectEx(-1, i, 0);
                    if (retCode <= (int)ReturnCodes.access || retCode.Equals((int)ReturnCodes.denied) || retCode.Equals((int)ReturnCodes.argmissing))
                    {
                        break;
                    }
                    PostboxEntry postboxEntry = new PostboxEntry();
                    postboxEntry.FileName = FELOClient.ActivePostFile;
                    if (retCode.Equals((int)ReturnCodes.arref) || retCode.Equals((int)ReturnCodes.ariref))
                    {
                        postboxEntry.Name = FELOClient.ObjShort;
                    }
                    else
                    {
                        postboxEntry.Name = Path.GetFileNameWithoutExtension(postboxEntry.FileName);
                    }
                    postboxEntry.Line = i;
                    retList.Add(postboxEntry);
                }
                retval = retList;
            }
            catch (Exception x)
            {
                FLogger.Error("Fehler beim Auslesen der Liste der ELO Postboxeinträge.", x);
            }
            return retval;
        }

        /// <summary>
        /// Loads the object, accepting only code 2, and then calls LockObject(objID, 0), where only
        /// 1 counts as success. Other codes and exceptions are logged and give false.
        /// </summary>
        public bool AbortCheckOut(int objID)
        {
            bool retval = false;

            if (!string.IsNullOrWhiteSpace(ELOType))
            {
                if (FELOClient != null)
                {
                    FELOClient.Dispose();
                    if (Marshal.IsComObject(FELOClient))
                    {
                        Marshal.FinalReleaseComObject(FELOClient);
                        FELOClient = null;
                    }
                }
                FELOClient = (Professional)CELO.Create(ELOType);
            }

            try
            {
                int retCode = FELOClient.PrepareObjectEx(objID, 0, 0);
                if (retCode == 2)
                {
                    retCode = FELOClient.LockObject(objID, 0);
                    if (retCode == 1)
                        retval = true;
                    else
                        FLogger.Error("Fehler beim Verwerfen der Änderungen. LockObject = " + retCode);
                }
                else
                    FLogger.Error("Fehler beim Einlesen des ausgecheckten Dokuments. PrepareObjectEx = " + retCode);
            }
            catch (Exception x)
            {
                FLogger.Error("Fehler beim Zurücksetzen des Dokuments.", x);
            }
            return retval;
        }
    }
}
