/*
 * Drives a running ELO client through its automation interface: one shared ELOController, obtained
 * from GetInstance and prepared by Initialize, detects the ELO variant from the registry and then
 * files, searches, reads, opens, checks out and deletes archive objects and postbox entries. Most
 * methods first discard the current client and create a new one from ELOType, then call the client
 * in a prepare, set, commit order. The DoArchive overloads build a ¶-separated folder path per
 * reference and let CreateStructure find or create the folders. They then fill the folders' index
 * data, file or move the document under the first reference and link it under the rest. Failures
 * mostly surface as false, empty strings or null together with log entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cobra.Common;
using Cobra.Common.DocumentManagement;
using velneVo.Config;
using velneVo.Search;
using Microsoft.Win32;
using IDNET.COM.ELO;

namespace velneVo.ELO
{
  internal class ELOController
  {
    /// <summary>
    /// Set only by Initialize, to "ELO.office", "ELO.professional" or empty. When it is non-empty,
    /// most methods rebuild the client from it. isProf, ReadELOUsers and the group ACL branch of
    /// PutDocument(string, ...) compare against these exact spellings.
    /// </summary>
    private string ELOType = "";
    /// <summary>
    /// Created on the first GetInstance call and handed to every later caller; Initialize fills its
    /// ELOType, configuration and context.
    /// </summary>
    private static ELOController FInstance = null;
    /// <summary>
    /// The automation client that all ELO calls go through. It is null after Initialize finds no
    /// running ELO, and most methods replace it on entry, so an object prepared during one method
    /// call is not carried over on this field into the next.
    /// </summary>
    private IDNET.COM.ELO.Professional FELOClient = null;
    private readonly Cobra.Common.Logging.ICobraLogger FLogger = Cobra.Common.CobraMain.Logger;
    /// <summary>
    /// Set by Initialize together with FCobraContext. Both are read only while building ACL
    /// strings, where the current user's groups from FCobraContext are looked up in
    /// UserGroupPairings to find the matching ELO group.
    /// </summary>
    private Configuration FConfiguration = null;
    private IcobraInfo FCobraContext;
    public static int MaxArchiveDepth = 35;
    /// <summary>
    /// Number of index fields walked by each field loop, indexes 0 through 48. The loops index
    /// Mask.MaskLinesList directly, so those lists need at least this many entries, and ELO field
    /// number i corresponds to list entry i.
    /// </summary>
    public static int MaxFieldNo = 49;
    /// <summary>
    /// Cache for Keyforms; it stays null until the first call and also after a load that returned
    /// null, in which case the next call loads again.
    /// </summary>
    List<MaskEntry> FListKeyforms = null;
    /// <summary>
    /// Same caching rule as FListKeyforms, filled through KeyformsOrdner.
    /// </summary>
    List<MaskEntry> FListKeyformsOrdner = null;
    /// <summary>
    /// Maps field index to field name for the keyform last passed to LoadKeyformFields; each load
    /// replaces the whole dictionary rather than adding to it, and KeyformFields hands out the
    /// current instance.
    /// </summary>
    Dictionary<int, String> FKeyformFields = new Dictionary<int, string>();
    /// <summary>
    /// Users and groups are filled together by ReadELOUsers and cached by GetUsers and GetGroups;
    /// FKeys is filled by ReadELOKeys and cached by GetKeys.
    /// </summary>
    private List<ELOUser> FUsers = null;
    private List<ELOUser> FGroups = null;
    private List<ELOUser> FKeys = null;
    public Dictionary<int, string> KeyformFields { get { return FKeyformFields; } }

    /// <summary>
    /// Turns a GUID string into an archive object id with GetObjFromGuid and reports whether that
    /// id is positive. The DoArchive overloads call it right after filing, so that the new
    /// document's id can be the target of further references.
    /// </summary>
    public bool FindDocument(string identifier, out int id)
    {
      #region ELO Integration

      // Client refresh step repeated by most methods: the old client is disposed and, if it is a
      // COM object, fully released with FinalReleaseComObject, which drops the runtime wrapper's
      // reference count to zero. A fresh client is then created for the stored ELOType. The step
      // is skipped when ELOType is empty, so the field then keeps whatever Initialize left in it.
      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      // Only a positive id from GetObjFromGuid counts as found; zero and negative values make the
      // method return false, but the value is still passed out through id.
      id = -1;
      id = FELOClient.GetObjFromGuid(identifier);
      return id > 0;

      #endregion
    }

    /// <summary>
    /// Deletes a local file in up to two attempts. A plain File.Delete comes first, and only when
    /// it throws does the method ask the ELO client to release the file and try once more. Neither
    /// attempt rethrows: the first failure is logged as an error, the second only as information,
    /// and the caller gets no result.
    /// </summary>
    internal void DoDelete(string fileName)
    {
      var delete = false;

      #region Datei im Windows-Clienten freigeben für das Löschen

      try
      {
        File.Delete(fileName);
        delete = true;
      }
      catch (Exception ex)
      {
        FLogger.Error("Das Originaldokument '" + fileName + "' konnte nicht gelöscht werden.", ex);
        delete = false;
      }

      if (!delete)
      {
        try
        {
          #region ELO Integration

          if (!String.IsNullOrWhiteSpace(ELOType))
          {
            if (FELOClient != null)
            {
              FELOClient.Dispose();
              if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
              {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                FELOClient = null;
              }
            }
            FELOClient = CELO.Create(ELOType);
          }

          // A new GUID in the temp folder gives a file name that does not exist, so the
          // LoadPostImg call below cannot pick up or change a real file.
          var templateFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
          FELOClient.LoadPostImg(templateFile, 0); //Postbox deaktivieren - befreit die Datei und liefert ein Error, da die Datei nicht existiert - weil es sich um eine leere Datei handelt
          // Blocks the calling thread for two seconds so the client has time to let go of the file
          // before the second delete.
          System.Threading.Thread.Sleep(2000);

          //Datei ist nun frei, also Löschen
          File.Delete(fileName);
          FLogger.Info("Datei '" + fileName + "' über Windows-Client freigegeben und gelöscht.");
          #endregion
        }
        catch (Exception ex2)
        {
          FLogger.Info("Datei '" + fileName + "' konnte nicht über Windows-Client freigegeben und gelöscht werden.", ex2);
        }
      }

      #endregion
    }

    /// <summary>
    /// Reads the current user's rights on an object and maps the bits returned by CheckObjAcl onto
    /// Acl flags: 1 to Read, 2 to Write, 4 to Delete and 8 to Edit; other bits are ignored.
    /// Acl.Error comes back only when no client exists, and an object without any of these bits
    /// yields the empty flag set.
    /// </summary>
    public Acl CheckACL(int objID)
    {
        #region ELO Integration

        Acl aclResult = 0;

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        if (FELOClient != null)
        {
            // Example: 11 is 1 + 2 + 8, so the result is Read | Write | Edit; 4 alone gives only
            // Delete.
            int checkObjACL = FELOClient.CheckObjAcl(objID);
            if ((checkObjACL & 1) == 1) aclResult |= Acl.Read;
            if ((checkObjACL & 2) == 2) aclResult |= Acl.Write;
            if ((checkObjACL & 4) == 4) aclResult |= Acl.Delete;
            if ((checkObjACL & 8) == 8) aclResult |= Acl.Edit;
        }
        else aclResult = Acl.Error;

        return aclResult;

        #endregion
    }

    /// <summary>
    /// Deletes an archive object by id. Ids of zero or below are refused without calling ELO, and
    /// only a DeleteObj result of exactly 1 counts as success.
    /// </summary>
    public bool DeleteDocument(int objID)
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }


        if (objID > 0)
            return (FELOClient.DeleteObj(objID) == 1);
        else
            return false;

        #endregion
    }

    /// <summary>
    /// Lists the masks that carry flag bit 8 by probing mask numbers 0 to 199 one by one. A
    /// ReadObjMask result of zero or more means the number exists. Each kept mask becomes a
    /// MaskEntry of its name and the number LookupMaskName finds for that name. The list is sorted
    /// with MaskEntry.compare, and null is returned when there is no client.
    /// </summary>
    public List<MaskEntry> GetSearchForms()
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      var searchList = new List<MaskEntry>();

      if (FELOClient != null)
      {
        // Mask numbers of 200 and above are never probed, and gaps in the numbering are skipped.
        for (int dfLauf = 0; dfLauf < 200; dfLauf++)
        {
          if (FELOClient.ReadObjMask(dfLauf) >= 0)
          {
            // MaskFlags and ObjMName describe the mask loaded by the ReadObjMask call just before,
            // so that read has to stay ahead of these reads. Example: flags 12 include bit 8 and
            // the mask is kept; flags 4 do not, and it is left out.
            if ((FELOClient.MaskFlags & 8) == 8)
              searchList.Add(new MaskEntry(FELOClient.ObjMName,
                                           FELOClient.LookupMaskName(FELOClient.ObjMName)));
          }
        }

        searchList.Sort(MaskEntry.compare);

        return searchList;
      }
      else return null;

      #endregion
    }

    /// <summary>
    /// Runs an ELO search from the values of a Mask and reads each hit into a SearchResultItem. The
    /// order matters: PrepareObjectEx creates an empty object of the search mask, SetObjAttrib and
    /// the date properties fill it, DoInvisibleSearch runs it, and only then are hits fetched by
    /// position. Null means the search could not be set up or failed; an empty list means it ran
    /// without usable hits.
    /// </summary>
    public List<SearchResultItem> Search(Mask searchValues)
    {
        #region ELO Integration

        List<SearchResultItem> itemsFound = null;

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        if (FELOClient != null)
        {
            // Object id 0 with mask searchValues.ID prepares a blank object that holds the search
            // terms; any result other than 1 is logged and null is returned.
            int res = FELOClient.PrepareObjectEx(0, 0, searchValues.ID);

            if (res == 1)
            {
                // Null mask lines leave their fields unset. A failed SetObjAttrib is logged, and
                // the search still runs with the remaining values.
                for (var line = 0; line < MaxFieldNo; line++)
                {
                    var item = searchValues.MaskLinesList[line];
                    if (item != null)
                    {
                        res = FELOClient.SetObjAttrib(line, item.Value);
                        if (res != 1) FLogger.Error(String.Format("Der Wert {0} der ELO-Suche konnte nicht gesetzt werden. SetObjAttrib={1}", line, res));
                    }
                }

                // DocDate goes into ObjXDate and DocDateTo into ObjSDate, both as short date
                // strings in the current culture.
                FELOClient.ObjXDate = searchValues.DocDate.ToShortDateString();
                FELOClient.ObjSDate = searchValues.DocDateTo.ToShortDateString();

                // num is the number of hits: a negative value ends the method with null, and zero
                // gives an empty list.
                int num = FELOClient.DoInvisibleSearch();
                if (num < 0)
                {
                    FLogger.Error("Beim Ausführen der ELO-Suche ist ein Fehler aufgetreten. DoSearchEx=" + res);
                    return itemsFound;
                }

                List<SearchResultItem> itemsResult = new List<SearchResultItem>();

                for (int i = 0; i < num; i++)
                {
                    // Each hit is fetched by adding the fixed offset 268435456 to its position i.
                    // An id of zero or below is logged at Info level, and the loop moves on to the
                    // next position.
                    int fobjid = FELOClient.GetEntryId(i + 268435456);
                    if (fobjid > 0)
                    {
                        // Reading an existing object counts as successful from result 2 upwards,
                        // the same threshold ReadDocumentValues uses; lower results skip this hit.
                        res = FELOClient.PrepareObjectEx(fobjid, 0, 0);
                        if (res >= 2)
                        {
                            SearchResultItem item = new SearchResultItem();
                            item.Identifier = FELOClient.GetGuidFromObj(fobjid);
                            // The file extension is looked up through the object's document id.
                            // When that id is not positive, Suffix is set to an empty string
                            // instead of being left unset.
                            int documentId = FELOClient.GetDocFromObj(fobjid, 0);
                            if (documentId > 0)
                                item.Suffix = FELOClient.GetDocumentExt(documentId);
                            else
                            {
                                FLogger.Error(String.Format("Fehler beim Auslesen der DokumentenId des Dokuments {0}.", fobjid));
                                item.Suffix = String.Empty;
                            }
                            item.SetValue("Dokument", FELOClient.ObjShort);
                            // Dates are parsed in the current culture; an empty or unparsable date
                            // is left out.
                            if (DateTime.TryParse(FELOClient.ObjXDate, out DateTime docDate)) item.SetValue("Dokumentendatum", docDate);
                            if (DateTime.TryParse(FELOClient.ObjIDate, out DateTime arcDate)) item.SetValue("Ablagedatum", arcDate);
                            // All 49 fields are read and stored under their ELO field names;
                            // fields with an empty name are skipped.
                            for (int iFields = 0; iFields < ELOController.MaxFieldNo; iFields++)
                            {
                                string eloKeyword = FELOClient.GetObjAttribName(iFields);
                                if (!eloKeyword.Equals(String.Empty))
                                    item.SetValue(eloKeyword, FELOClient.GetObjAttrib(iFields));
                            }

                            itemsResult.Add(item);
                        }
                        else
                            FLogger.Error("Es ist ein Fehler beim Einlesen des Suchergebnisses aufgetreten. PrepareObjectEx=" + res);
                    }
                    else
                        FLogger.Info("Keine Treffer gefunden. GetEntryId=" + fobjid);
                }

                // The list is handed out only after every position was processed; hits that failed
                // to load are missing from it but do not turn the result into null.
                itemsFound = itemsResult;
            }
            else
                FLogger.Error("Es ist ein Fehler beim Erstellen der internen ELO-Suche aufgetreten. PrepareObjectEx=" + res);
        }
        else
            FLogger.Error("Die ELO Automation ist nicht initialisiert gewesen.");

        return itemsFound;

        #endregion
    }


    /// <summary>
    /// Set to false by GetInstance and to true by Initialize once a login is detected; nothing in
    /// this class resets it.
    /// </summary>
    public bool IsInitialized { get; set; }

    /// <summary>
    /// True for every ELOType other than "ELO.office", including the empty string before Initialize
    /// has run or when no ELO was found.
    /// </summary>
    public bool isProf
    {
      get
      {
        #region ELO Integration

        return (ELOType != "ELO.office"); //wenn nicht ELO office, dann ist ELO Prof

        #endregion
      }
    }

    /// <summary>
    /// Finds the first selected postbox line by probing lines from 0 upwards. A PostBoxLineSelected
    /// result of -1 or -2 ends the scan, 1 marks the selected line, and any other value moves on.
    /// For the selected line, only PrepareObjectEx results 3 or -7 yield its file name and line,
    /// and the scan ends at that line either way. Without a hit, filename stays empty, line stays
    /// int.MinValue and the result is false. Exceptions are logged.
    /// </summary>
    public bool GetFirstSelectedPostboxFile(out string filename, out int line)
    {
      var retval = false;
      line = int.MinValue;
      filename = String.Empty;

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      try
      {
        for (int i = 0; i < 99999; i++)
        {
          int res = FELOClient.PostBoxLineSelected(i);

          if (res.Equals(-2)) { break; }
          else if (res.Equals(-1)) { break; }
          else if (res.Equals(1))
          {
            //selektierte Zeile gefunden => Dokument lesen
            int res1 = FELOClient.PrepareObjectEx(-1, i, 0);
            if (res1.Equals(3) || res1.Equals(-7))
            {
              filename = FELOClient.ActivePostFile;
              line = i;
              retval = true;
            }
            break;
          }
        }
      }
      catch (Exception ex)
      {
        FLogger.Error("Das selektierte Postboxdokument konnte nicht gelesen werden.", ex);
      }

      #endregion

      return retval;
    }

    //returns true, falls Dokument abgelegt oder verschoben wurde
    public bool DoArchive(string newFileName, int oldObjId, Classification docConfig, out string identifier, out string shortdescription)
    {
      // Files a new file or moves an existing object according to the references in docConfig.
      // oldObjId equal to int.MinValue means newFileName is filed as a new document; any other
      // value names an existing object, which is moved. The first reference decides where the
      // document itself goes, and each later reference with a complete path only adds a reference
      // to it.
      var retVal = false;
      // Object id of the filed or moved document. It is set only while the first reference is
      // handled, and later references link to it only when it is not negative.
      var workId = 0;

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      identifier = "";
      shortdescription = "";

      // An existing object loses its old references before refiling, so after the run it sits only
      // where the current references put it.
      if (!oldObjId.Equals(int.MinValue))
      {
        DeleteAllRefs(oldObjId);
      }

      // Without references, nothing is filed or moved and false is returned.
      if (docConfig.ReferenceCount > 0) //Struktur gesetzt
      {
        int structureLevelCount;
        string structurePath, structurePathLevel;
        string[] structureArray;

        // Counts every reference, skipped ones included, so the first reference is always index 0.
        // If that one is skipped because it has no configured level or an empty level value, the
        // document is neither filed nor moved in this call.
        var refCount = -1;
        foreach (Reference structureItem in docConfig.References) //Durchlaufe Strukturelemente / Verknüpfungen
        {
          refCount++;
          FLogger.Info("Ablagepfad erzeugen: Referenz=" + refCount);

          if (structureItem.GetConfiguredCount() > 0)
          {
            // Starts as 1 and serves as a flag that the path is complete; an empty level value
            // sets it to 0. After CreateStructure it is reused for the id of the deepest folder,
            // and 0 then means the folders could not be set up.
            structureLevelCount = 1;
            structurePath = string.Empty;

            int iLevelCount = -1;

            foreach (var item in structureItem.LevelList) //Durchlaufe die Ebenen
            {
              iLevelCount++;
              FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}", refCount, iLevelCount));

              if (item != null)
              {
                // After the first empty value, the remaining levels are not evaluated, so the path
                // never skips a level; the whole reference is then passed over further down.
                if (structureLevelCount < 1) continue;
                // Placeholders are allowed only for references after the first and only when
                // FullReferencesOnly is set; the first reference always asks for full values.
                structurePathLevel = item.GetEloValue((docConfig.FullReferencesOnly && refCount > 0)); //Bei der ersten Verknüpfung werden keine Platzhalter geschickt, da immmer eine vollständige Ablage im Register erzeugt wird wenn möglich. GetEloValue(false)
                FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}", refCount, iLevelCount, structurePathLevel));

                if (!structurePathLevel.Equals(String.Empty))
                {
                  // Levels are joined with ¶, and the level whose index equals LevelCount gets
                  // none after it. Example: values A, B and C at indexes 0 to 2 with LevelCount 2
                  // give A¶B¶C. Null entries still advance iLevelCount but add nothing.
                  if (iLevelCount.Equals(structureItem.LevelCount))
                    structurePath = string.Format("{0}{1}", structurePath, structurePathLevel);
                  else
                    structurePath = String.Format("{0}{1}¶", structurePath, structurePathLevel);

                  FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}, Pfad={3}", refCount, iLevelCount, structurePathLevel, structurePath));
                }
                else
                { structureLevelCount = 0; }
              }
            }

            // Drops a trailing ¶ left when the last added level was not the one at LevelCount, so
            // CreateStructure never sees an empty last segment.
            if (structurePath.EndsWith("¶"))
            {
              structurePath = structurePath.Remove(structurePath.Length - 1);
            }

            if (structureLevelCount < 1) continue;
            FLogger.Info("Ablagepfad erzeugen: Pfad=" + structurePath);

            // CreateStructure returns one folder id per path segment, and the last entry is the
            // folder the document goes into. ChangeStructureInformation then writes the configured
            // index data into each folder of that path.
            if (CreateStructure(structurePath, out structureArray))
            {
              structureLevelCount = int.Parse(structureArray[structureArray.GetUpperBound(0)]);
              ChangeStructureInformation(structureItem, structureArray);
            }
            else
            { structureLevelCount = 0; }

            FLogger.Info("Ablagepfad erzeugen: ParentID=" + structureLevelCount);

            // References after the first become extra references of the document, but only when
            // its id is not negative and the folder path could be set up.
            if (refCount > 0)
            {
              if (!(workId < 0) && !(structureLevelCount < 1))
              {
                FLogger.Info(String.Format("Referenz erzeugen: ObjektID={0}, ParentID={1}", workId, structureLevelCount));
                FELOClient.InsertRef(workId, -1, structureLevelCount, 1);
              }
            }
            else
            {
              // The moved document's id, or -1 until filing succeeds and the new document's object
              // id replaces it, so later references never link the folder.
              workId = oldObjId.Equals(int.MinValue) ? -1 : oldObjId;

              if (oldObjId.Equals(int.MinValue))
              {
                FLogger.Info("Dokument ablegen: ParentID=" + structureLevelCount);
                // PutDocument returns the GUID of the new object or an empty string; the empty
                // string makes this call return false.
                identifier = PutDocument(newFileName, structureLevelCount, docConfig);
                shortdescription = docConfig.KurzBez.GetEloValue(false, true);
                FLogger.Info(String.Format("Dokument ablegen: Guid={0}, Kurzbezeichnung={1}", identifier, shortdescription));

                retVal = !identifier.Equals(String.Empty);
                if (retVal)
                {
                  // FindDocument sets workId to whatever GetObjFromGuid returned, so a lookup that
                  // yields a negative id also stops all later references.
                  FindDocument(identifier, out workId);
                  FLogger.Info("Dokument ablegen: ObjektID=" + workId);
                }
              }
              else
              {
                // For a move, the result is true once MoveDocument has run, because MoveDocument
                // only logs its failures and returns nothing.
                FLogger.Info(String.Format("Dokument verschieben: ParentID={0}, ObjektID={1}", structureLevelCount, oldObjId));
                MoveDocument(structureLevelCount, oldObjId, docConfig);
                retVal = true;
              }
            }
          }
        }
      }

      #endregion


      return retVal;
    }

    /// <summary>
    /// Runs an ELO search that uses the KeywordID of each non-null mask line as its search term,
    /// not the line's Value. It returns true when DoInvisibleSearch reports zero or more hits, so a
    /// search without hits still counts as done. The hits are not read here, and resPrepare is
    /// overwritten by the search result without being evaluated.
    /// </summary>
    public bool DoSearch(Mask config)
    {
      var docValues = false;
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      if (FELOClient != null && config != null)
      {
        int resPrepare = FELOClient.PrepareObjectEx(0, 0, config.ID);

        for (int no = 0; no < MaxFieldNo; no++)
        {
          MaskLine line = config.MaskLinesList[no];
          if (line != null)
          {
            FELOClient.SetObjAttrib(no, line.KeywordID.ToString());
          }
        }

        resPrepare = FELOClient.DoInvisibleSearch();
        if (resPrepare >= 0)
        {
          docValues = true;
        }
      }

      #endregion

      return docValues;
    }

    /// <summary>
    /// Gives an existing object a new main parent folder. PrepareObject must return 1;
    /// ObjMainParent is then set and UpdateObject commits it, with only a result of 3 treated as
    /// saved. Each failure is logged, and the caller is not told.
    /// </summary>
    private void MoveDocument(int parentObjId, int objID, Classification docConfig)
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      int res1 = FELOClient.PrepareObject(objID, 4, docConfig.Mask.ID);
      if (res1 == 1)
      {
        FELOClient.ObjMainParent = parentObjId;
        int res = FELOClient.UpdateObject();
        if (res != 3) FLogger.Error(String.Format("Die Änderungen an dem Dokument {0} konnten nicht gespeichert werden. UpdateObject={1}", objID, res));
      }
      else FLogger.Error(String.Format("Das Dokument {0} konnte nicht in den Speicher gelesen werden. PrepareObject={1}", objID, res1));

      #endregion
    }

    /// <summary>
    /// Files a local file as a new object with the mask, short name, dates, memo, ACL and index
    /// fields from docConfig, places it under folder parentObjId and returns its GUID. The calls
    /// run in a fixed order: PrepareObjectEx, the property setters, AddPostboxFile, MoveToArchive,
    /// then GetEntryId. A failure along the way is logged, and an empty string is returned.
    /// </summary>
    private string PutDocument(string filename, int parentObjId, Classification docConfig)
    {
      string sFileId = "";

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }


      // Object id 0 with 254 and the mask id prepares a new object with the mask already set.
      int i = FELOClient.PrepareObjectEx(0, 254, docConfig.Mask.ID); //Maske vordefiniert
      // Proceeds for any positive result and for -5, -6 or -7. Otherwise nothing is filed.
      if (!(i <= 0 && i != -6 && i != -5) || i == -7)
      {
        FELOClient.ObjMemoInfo = docConfig.Mask.HiddenText;
        FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);
        // The document date is written as a short date string in the current culture.
        FELOClient.ObjXDate = docConfig.Mask.DocDate.ToShortDateString();

        if (docConfig.Mask.WriteMemoText)
        {
          FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;
        }

        // Builds the ELO ACL string as comma-separated entries. A key becomes K followed by its
        // id, and a user or group becomes its rights letters followed by the id. Example: user 12
        // with Read and Write plus key 3 give "RW12,K3". The id Int32.MinValue stands for the
        // current user and Int32.MaxValue for the current user's groups; these are the ids of the
        // placeholder entries that GetUsers and GetGroups add.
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
                        // The letters always come in the order R, D, E, W; an entry with none of
                        // the four flags yields just the id, such as "12".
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
                        // Reached for a non-key Int32.MaxValue entry and for keys carrying either
                        // placeholder id. Only the non-key case adds anything, and under
                        // ELO.office even that case adds nothing.
                        if (!elouser.IsKey && ELOType != "ELO.office")
                        {
                            //Meine Gruppen
                            foreach (var item in FCobraContext.GroupsOfUser)
                            {
                                // Each cobra group of the current user that has an entry in
                                // UserGroupPairings adds one ACL entry with the placeholder's
                                // rights and the paired ELO group's id. Unpaired groups and null
                                // pairings add nothing, and an exception is logged before the next
                                // group is tried.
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

            // Removes the comma after the last entry. If no entry was produced, the string stays
            // empty and an empty ObjAcl is set.
            if (sACL.EndsWith(",")) { sACL = sACL.Substring(0, sACL.Length - 1); }
            FELOClient.ObjAcl = sACL;
        }
      }
      else
      {
        FLogger.Error(String.Format("Das Dokument {0} konnte nicht vorbereitet werden. PrepareObjectEx={1}", filename, i));
        return sFileId;
      }

      // Index fields are written only after a successful prepare, because the failure branch above
      // has already returned. A rejected value is logged, and filing continues.
      for (int no = 0; no < MaxFieldNo; no++)
      {
        if (docConfig.Mask.MaskLinesList[no] != null)
        {
          i = FELOClient.SetObjAttrib(no, docConfig.Mask.MaskLinesList[no].Value);
          if (i != 1) FLogger.Error(String.Format("Der Indexwert des Dokumentes {0} konnte nicht gesetzt werden. SetObjAttrib={1}", filename, i));
        }
      }

      // AddPostboxFile must return 1 before MoveToArchive is tried. The archive target is #
      // followed by the folder id, for example #4711 for folder 4711.
      i = FELOClient.AddPostboxFile(filename);
      if (i == 1)
      {
        i = FELOClient.MoveToArchive("#" + parentObjId);
        if (i == 1)
        {
          // GetEntryId with the lastentry wildcard yields the id of the object just created.
          i = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
          if (i > 0)
            sFileId = FELOClient.GetGuidFromObj(i);
          else FLogger.Error(String.Format("Die ObjId des Dokuments {0} konnte nicht ausgelesen werden. GetEntryId={1}", filename, i));
        }
        else FLogger.Error(String.Format("Das Dokument {0} konnte nicht ins Archiv gespeichert werden. MoveToArchive={1}", filename, i));
      }
      else FLogger.Error(String.Format("Das Dokument {0} konnte nicht in die Postbox übertragen werden. Bitte überprüfen Sie Ihre Berechtigungen.", filename));

      #endregion

      return sFileId;
    }

    /// <summary>
    /// Fills archive date, short name, document date and file extension of an existing object into
    /// docValues. The result is true only when the values were read.
    /// </summary>
    public bool ReadDocumentValues(int objID, Mask docValues)
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        // A null docValues is replaced by a new local Mask that the caller never receives; the
        // call then only tells whether the object could be read.
        if (docValues == null) docValues = new Mask();

        if (FELOClient != null)
        {
            int resPrepare = FELOClient.PrepareObjectEx(objID, 0, 0);

            // Results of 2 and above count as a successful read of an existing object.
            if (resPrepare >= 2)
            {
                // Parsing uses the current culture; an empty or unparsable date is left as it was.
                if (DateTime.TryParse(FELOClient.ObjIDate, out DateTime arcDate)) docValues.ArcDate = arcDate; // = Ablagedatum
                docValues.Subject = FELOClient.ObjShort; // = Bezeichnung
                if (DateTime.TryParse(FELOClient.ObjXDate, out DateTime docDate)) docValues.DocDate = docDate; // = Dokumentdatum
                // The extension is read with GetDocExt by object id, while Search goes through the
                // document id instead.
                docValues.FileSuffix = FELOClient.GetDocExt(objID, 1); //Dateiendung
                return true;

            }
            else FLogger.Error(String.Format("Das Dokument {0} konnte nicht in den Speicher geladen werden. Fehlernummer: PrepareObjectEx={1}", objID, resPrepare));
        }
        else FLogger.Error(String.Format("Die Werte des Dokuments {0} konnte nicht gelesen werden, da das ELO-Objekt nicht initialisiert war.", objID));

        #endregion

        return false;
    }

    /// <summary>
    /// Same read as the Mask overload, but the values go into docValues.Mask, which has to be
    /// non-null.
    /// </summary>
    public bool ReadDocumentValues(int objID, Classification docValues)
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        // As in the Mask overload, the caller does not see a Classification created here.
        if (docValues == null) docValues = new Classification();

        if (FELOClient != null)
        {
            int resPrepare = FELOClient.PrepareObjectEx(objID, 0, 0);

            if (resPrepare >= 2)
            {
                if (DateTime.TryParse(FELOClient.ObjIDate, out DateTime arcDate)) docValues.Mask.ArcDate = arcDate; // = Ablagedatum
                docValues.Mask.Subject = FELOClient.ObjShort; // = Bezeichnung
                if (DateTime.TryParse(FELOClient.ObjXDate, out DateTime docDate)) docValues.Mask.DocDate = docDate; //= Dokumentdatum
                docValues.Mask.FileSuffix = FELOClient.GetDocExt(objID, 1); //Dateiendung
                return true;

            }
            else FLogger.Error(String.Format("Das Dokument {0} konnte nicht in den Speicher geladen werden. Fehlernummer: PrepareObjectEx={1}", objID, resPrepare));
        }
        else FLogger.Error(String.Format("Die Werte des Dokuments {0} konnte nicht gelesen werden, da das ELO-Objekt nicht initialisiert war.", objID));

        #endregion

        return false;
    }

    /// <summary>
    /// Returns a local path for an object: with open set, the document is checked out first;
    /// otherwise only the path of its file is requested. An empty string comes back when there is
    /// no client, and whatever the ELO calls return is passed on unchanged.
    /// </summary>
    public string CheckOutDocument(int objID, bool open)
    {
        string fileName = "";

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }


        if (FELOClient != null)
        {
            if (open)
            {
                fileName = FELOClient.CheckOut(objID, 1); //Dokument immer Auschecken (1)
            }
            else
            {
                fileName = FELOClient.GetDocumentPath(objID, 1); //Den Dateipfadpfad des Dokuments holen
            }
        }

        #endregion

        return fileName;
    }

    /// <summary>
    /// Moves the ELO client to an object and brings its window forward. The result reflects only
    /// whether GotoId returned 1; the window steps never change it.
    /// </summary>
    public bool OpenDocument(int objID)
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      var onError = FELOClient.GotoId(objID) == 1;

      try
      {
        FELOClient.BringToFront();
      }
      catch (Exception)
      {
          // When BringToFront throws, the window is raised through the main window handle of the
          // first process named Elo32. If no such process exists, indexing [0] throws, and that
          // exception is logged.
          try
          {
              // Handle ermitteln und nach vorne holen. Das macht ELOoffice irgendwie nicht selbst
              Win32Help.ShowWindow(Process.GetProcessesByName("Elo32")[0].MainWindowHandle, 1);
              Win32Help.SetForegroundWindow(Process.GetProcessesByName("Elo32")[0].MainWindowHandle);
          }
          catch (Exception exc)
          {
              FLogger.Error("velnevo -> Fehler beim Anzeigen von ELO über das Handle", exc);
          }
      }

      return onError;

      #endregion
    }

    /// <summary>
    /// Prüft die Verfügbarkeit des ELO Automation Servers
    /// </summary>
    public bool Initialize(Configuration config, IcobraInfo cobraContext)
    {
      // Connects to the running ELO client and keeps asking the user until it works or the user
      // cancels. Each pass detects the variant from the registry, recreates the client for it and
      // treats a SelectView(0) result of 1 or more as a logged-in client. Otherwise a modal
      // Retry/Cancel box asks the user to start ELO or to log in. Retry runs the whole detection
      // again, and Cancel ends the loop. The result is true only after a login was found.
      FConfiguration = config;
      FCobraContext = cobraContext;
      DialogResult retDialog = DialogResult.Retry;

      while (retDialog == DialogResult.Retry)
      {
        try
        {
          switch (EloRunVersion())
          {
            case ELOVersion.ELOoffice:
              ELOType = "ELO.office";
              FLogger.Info("ELOoffice gefunden.");
              // Same refresh as in the other methods, but with the type string fixed by the
              // detected variant.
              if (FELOClient != null)
              {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                  System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                  FELOClient = null;
                }
              }
              FELOClient = CELO.Create("ELO.office");
              break;
            case ELOVersion.ELOprofessional:
              ELOType = "ELO.professional";
              FLogger.Info("ELOprofessional gefunden.");
              if (FELOClient != null)
              {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                  System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                  FELOClient = null;
                }
              }
              FELOClient = CELO.Create("ELO.professional");
              break;
            // No ELO found: the type is cleared and the client is released and set to null, so the
            // check below asks the user to start ELO.
            case ELOVersion.NoELO:
              ELOType = "";
              FLogger.Info("Kein laufendes ELO gefunden.");
              if (FELOClient != null)
              {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                  System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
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
              // SelectView(0) serves as the login test; the GetEntryId(-1) result is only written
              // to the debug log.
              var res = FELOClient.SelectView(0);
              FLogger.Debug("ELO Ansicht = " + res);
              int archivId = FELOClient.GetEntryId(-1);
              FLogger.Debug("ELO Eintrag = " + archivId);

              if (res < 1)
              {
                FLogger.Info("Keine Anmeldung an ELO gefunden.");
                retDialog = MessageBox.Show("Bitte melden Sie sich an ELO an.", "ELO", MessageBoxButtons.RetryCancel);
              }
              else
              {
                FLogger.Info("ELO Anmeldung gefunden.");
                IsInitialized = true;
                retDialog = DialogResult.OK;
              }
            }
            catch (Exception exc)
            {
              FLogger.Error("Fehler beim Auslesen der Anmeldung an ELO.", exc);
              retDialog = MessageBox.Show("Bitte melden Sie sich an ELO an.", "ELO", MessageBoxButtons.RetryCancel);
            }
          }
          else
          {
            FLogger.Info("Kein laufendes ELO gefunden.");
            retDialog = MessageBox.Show("Bitte starten Sie ELO.", "ELO", MessageBoxButtons.RetryCancel);
          }
        }
        catch (Exception exc)
        {
          FLogger.Error("Fehler beim Starten von ELO.", exc);
          retDialog = MessageBox.Show("Bitte starten Sie ELO.", "ELO", MessageBoxButtons.RetryCancel);
        }
      }
      // Cancel in any of the message boxes returns false, and IsInitialized then keeps its
      // previous value.
      return retDialog.Equals(DialogResult.OK);
    }

    /// <summary>
    /// Detects the running ELO variant from HKEY_CURRENT_USER. A non-empty string value ActiveUser
    /// under Software\ELO Digital\Elo32.1\Options means ELOprofessional, and the same under Elo32.2
    /// means ELOoffice. The professional key is checked first and wins when both are set. A missing
    /// key, a missing value, a value of another kind or an empty value falls through to the next
    /// check and finally to NoELO.
    /// </summary>
    private ELOVersion EloRunVersion()
    {
      char profMajorCharacter = '1';
      char officeMajorCharacter = '2';

      RegistryKey rkCurrentUser = Registry.CurrentUser;
      FLogger.Debug(String.Format("Suche Registrypfad in HKEY_CURRENT_USER = {0}{1}{2}", @"Software\ELO Digital\Elo32.", profMajorCharacter, @"\Options"));
      RegistryKey regKey = rkCurrentUser.OpenSubKey(@"Software\ELO Digital\Elo32." + profMajorCharacter + @"\Options");
      if (regKey != null)
      {
        // Exceptions here are not caught; the finally block only closes the key, so they reach the
        // catch in Initialize.
        try
        {
          FLogger.Debug(String.Format("Überprüfe ob Schlüssel {0} existiert.", "ActiveUser"));
          if (regKey.GetValueNames().Contains("ActiveUser"))
          {
            FLogger.Debug("Überprüfe Typ vom Schlüssel ActiveUser");
            if (regKey.GetValueKind("ActiveUser") == RegistryValueKind.String)
            {
              // The kind was checked to be String just above, so the cast yields the stored text.
              string sValue = regKey.GetValue("ActiveUser", "") as string;
              FLogger.Debug("Wert von Schlüssel = " + sValue);
              if (!sValue.Equals(""))
              {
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
          regKey.Close();
        }
      }
      else
      {
        FLogger.Debug("Pfad nicht gefunden");
      }

      FLogger.Debug(String.Format("Suche Registrypfad in HKEY_CURRENT_USER = {0}{1}{2}", @"Software\ELO Digital\Elo32.", officeMajorCharacter, @"\Options"));
      regKey = rkCurrentUser.OpenSubKey(@"Software\ELO Digital\Elo32." + officeMajorCharacter + @"\Options");
      if (regKey != null)
      {
        try
        {
          // Unlike in the professional check, an exception while reading the office key ends
          // detection with NoELO; the outer finally block still closes the key.
          try
          {
            FLogger.Debug(String.Format("Überprüfe ob Schlüssel {0} existiert.", "ActiveUser"));
            if (regKey.GetValueNames().Contains("ActiveUser"))
            {
              FLogger.Debug("Überprüfe Typ des Schlüssels ActiveUser");
              if (regKey.GetValueKind("ActiveUser") == RegistryValueKind.String)
              {
                string sValue = regKey.GetValue("ActiveUser", "") as string;
                FLogger.Debug("Wert von Schlüssel = " + sValue);
                if (!sValue.Equals(""))
                {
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
          catch (Exception) { return ELOVersion.NoELO; }
        }
        finally
        {
          regKey.Close();
        }
      }
      else
      {
        FLogger.Debug("Pfad nicht gefunden");
      }
      return ELOVersion.NoELO;
    }

    /// <summary>
    /// Creates the shared controller on the first call, with IsInitialized false, and returns that
    /// same object on every later call.
    /// </summary>
    public static ELOController GetInstance()
    {
      if (FInstance == null)
      {
        FInstance = new ELOController() { IsInitialized = false };
      }
      return FInstance;
    }

    /// <summary>
    /// Links two objects with AddLink. Both ids must be positive; otherwise nothing is called and
    /// the failure is logged. Only an AddLink result of 1 returns true.
    /// </summary>
    public bool CreateDocumentAttachment(int objId, int linkObjID)
    {
      bool linkCreated = false;

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      if (objId > 0 && linkObjID > 0)
      {
        int i = FELOClient.AddLink(objId, linkObjID);
        linkCreated = i == 1;
        if (!linkCreated)
        {
          FLogger.Error(String.Format("Der Link vom Dokument {0} zum Dokument {1} konnte nicht erzeugt werden. AddLink={2}", objId, linkObjID, i));
        }
      }
      else
      {
        FLogger.Error("Der Link konnte nicht erzeugt werden, da eine der IDs ungültig war.");
      }

      #endregion

      return linkCreated;
    }

    /// <summary>
    /// Loads the mask list once and sorts it with MaskEntry.compare. A null result from loading is
    /// not cached, so the next call tries again.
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

    /// <summary>
    /// Same caching as Keyforms, for the list from LoadKeyFormsOrdner.
    /// </summary>
    public List<MaskEntry> KeyformsOrdner()
    {
      if (FListKeyformsOrdner == null)
      {
        FListKeyformsOrdner = LoadKeyFormsOrdner();
        FListKeyformsOrdner?.Sort(MaskEntry.compare);
      }
      return FListKeyformsOrdner;
    }

    /// <summary>
    /// Probes mask numbers 0 to 199 and keeps those with flag bit 8, with the same test as
    /// GetSearchForms and LoadKeyforms. The list is returned unsorted; KeyformsOrdner sorts it.
    /// </summary>
    private List<MaskEntry> LoadKeyFormsOrdner()
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      List<MaskEntry> ordnerSuchMaske = new List<MaskEntry>();

      if (FELOClient != null)
      {
        for (int dfLauf = 0; dfLauf < 200; dfLauf++)
        {
          if (FELOClient.ReadObjMask(dfLauf) >= 0)
          {
            if ((FELOClient.MaskFlags & 8) == 8)
              ordnerSuchMaske.Add(new MaskEntry(FELOClient.ObjMName,
                                           FELOClient.LookupMaskName(FELOClient.ObjMName)));
          }
        }

        return ordnerSuchMaske;
      }
      else
      {
        return null;
      }

      #endregion
    }

    /// <summary>
    /// Same scan and flag test as LoadKeyFormsOrdner; it returns null only when there is no client.
    /// </summary>
    private List<MaskEntry> LoadKeyforms()
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      List<MaskEntry> sucheMaske = new List<MaskEntry>();

      if (FELOClient != null)
      {
        for (int dfLauf = 0; dfLauf < 200; dfLauf++)
        {
          if (FELOClient.ReadObjMask(dfLauf) >= 0)
          {
            if ((FELOClient.MaskFlags & 8) == 8)
              sucheMaske.Add(new MaskEntry(FELOClient.ObjMName, FELOClient.LookupMaskName(FELOClient.ObjMName)));
          }
        }
        return sucheMaske;
      }
      else
      {
        return null;
      }

      #endregion
    }

    /// <summary>
    /// Loads the field names of one mask into FKeyformFields. The name is resolved with
    /// LookupMaskName, where a negative number means not found, and ReadObjMask must then return
    /// exactly 1. Fields 0 to 48 with a non-empty name are stored by index. FKeyformFields is
    /// replaced in every case, with an empty dictionary when the name is empty, unknown or
    /// unreadable, or when there is no client.
    /// </summary>
    public void LoadKeyformFields(string keyform)
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }

      //Lade alle KeyformFelder zur übergebenen ELO Ablagemaskenart
      Dictionary<int, String> iFieldList = new Dictionary<int, string>();

      if (!keyform.Equals("") && FELOClient != null)
      {
        int objMaskNo = FELOClient.LookupMaskName(keyform);
        if (objMaskNo >= 0)
        {
          int iResult = FELOClient.ReadObjMask(objMaskNo);
          if (iResult == 1)
          {
            for (int iFields = 0; iFields < ELOController.MaxFieldNo; iFields++)
            {
              string eloKeyword = FELOClient.GetObjAttribName(iFields);
              if (!eloKeyword.Equals(""))
              {
                // Each index is visited once per call, so Add never meets a duplicate key.
                iFieldList.Add(iFields, eloKeyword);
              }
            }
          }
          else
          {
            FLogger.Error(String.Format("Die ELO Ablagemaske {0} konnte nicht ausgelesen werden. ReadObjMask={1}", objMaskNo, iResult));
          }
        }
        else
        {
          FLogger.Error(String.Format("Die ELO Ablagemaske {0} konnte nicht gefunden werden. LookupMaskName={1}", keyform, objMaskNo));
        }
      }

      FKeyformFields = iFieldList;
      #endregion
    }

    /// <summary>
    /// Writes index data into the folders just created or found. counter advances only over
    /// non-null levels, as objIDs holds one entry for each of them.
    /// </summary>
    private void ChangeStructureInformation(Reference refConfig, string[] objIDs)
    {
        #region ELO Integration
        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }
        #endregion

        // Example: LevelList A, null, B with objIDs 17 and 42 gives A folder 17 and B folder 42.
        int counter = -1;
        foreach (var item in refConfig.LevelList)
        {
            if (item != null)
            {
                counter++;
                // Levels without UseMask still use up their entry in objIDs, which keeps later
                // levels aligned with their folders.
                if (!item.UseMask) continue;
                int id = int.MinValue;
                if (!int.TryParse(objIDs[counter], out id))
                {
                    FLogger.Error(String.Format("Die ObjektID {0} des Strukturelements ist keine gültige Zahl.", objIDs));
                    continue;
                }

                // The folder must prepare with a result of exactly 2; any other result skips this
                // level without writing anything.
                int resPrepare = FELOClient.PrepareObjectEx(id, 254, 0);
                if (resPrepare != 2)
                {
                    FLogger.Error(String.Format("Das Strukturelement {0} konnte nicht eingelesen werden. PrepareObjectEx={1}", objIDs[counter], resPrepare));
                    continue;
                }

                #region ELO Integration
                // The folder's mask is switched only when it differs, and before its fields are
                // written.
                if (FELOClient.ObjMaskNo != item.Mask.ID)
                {
                    FELOClient.ObjMaskNo = item.Mask.ID;
                }

                int iMaskLine = -1;

                foreach (var maskItem in item.Mask.MaskLinesList)
                {
                    iMaskLine++;
                    if (maskItem != null)
                    {
                        // A field is overwritten when it is empty in the folder or OverwriteData
                        // is set, and a null value is written as empty. Otherwise, with
                        // SetToMultiIndex, value V is appended as a further term: X becomes ¶¶X¶V,
                        // ¶¶X becomes ¶¶X¶V, and a bare ¶¶ becomes ¶¶V. Without SetToMultiIndex,
                        // the folder keeps its value.
                        if (FELOClient.GetObjAttrib(iMaskLine).Equals(string.Empty) || item.Mask.OverwriteData)
                            FELOClient.SetObjAttrib(iMaskLine, (maskItem.Value != null) ? maskItem.Value : string.Empty); //leeren Wert nicht schreiben
                        else
                        {
                            //MultiIndex
                            if (item.Mask.SetToMultiIndex)
                            {
                                if (FELOClient.GetObjAttrib(iMaskLine).StartsWith(@"¶¶"))
                                {
                                    if (!FELOClient.GetObjAttrib(iMaskLine).Equals(@"¶¶"))
                                        FELOClient.SetObjAttrib(iMaskLine, FELOClient.GetObjAttrib(iMaskLine) + @"¶" + (maskItem.Value != null ? maskItem.Value : string.Empty));
                                    else
                                        FELOClient.SetObjAttrib(iMaskLine, FELOClient.GetObjAttrib(iMaskLine) + (maskItem.Value != null ? maskItem.Value : string.Empty));
                                }
                                else
                                {
                                    FELOClient.SetObjAttrib(iMaskLine, @"¶¶" + FELOClient.GetObjAttrib(iMaskLine) + @"¶" + (maskItem.Value != null ? maskItem.Value : string.Empty));
                                }
                            }
                        }
                    }
                }
                // Commits this folder before the next level prepares another object; the result is
                // not checked.
                FELOClient.UpdateObject();
                #endregion
            }
        }
    }

    /// <summary>
    /// Finds or creates the folders of a ¶-separated path, level by level. Each prefix, written
    /// with a leading ¶, is looked up with LookupIndex: -2 creates the folder under the previous
    /// one, -1 aborts, and any other value is taken as the id of an existing folder. parentIDs gets
    /// one id per segment. On any failure, false is returned and the later entries stay null.
    /// </summary>
    private bool CreateStructure(string path, out string[] parentIDs)
    {
        bool retVal = false;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        int iUserId = 0;
        // Client option 13, parsed as a number when possible, is passed as the third argument when
        // folders are created; it stays 0 when the option is empty or not a number.
        string userId = FELOClient.QueryOption(13);
        if (!userId.Equals(""))
        {
            int.TryParse(userId, out iUserId);
        }

        // Example: A¶B gives the lookups ¶A and ¶A¶B. If ¶A exists as 17 and ¶A¶B is missing, a
        // level 2 folder named B is created under #17. With new id 42, parentIDs becomes 17 and
        // 42, and the caller files under 42.
        string[] parts = path.Split(new char[] { '¶' });
        parentIDs = new String[parts.Length];
        // A missing top-level folder is created under #1.
        int parentID = 1;
        string partsCompare = "";
        int counter = -1;

        foreach (var part in parts)
        {
            counter++;
            partsCompare = partsCompare + "¶" + part; //Level ist Element des Strukturpfades
            int archiveId = FELOClient.LookupIndex(partsCompare); //Element in Strukturpfad suchen

            if (archiveId == -2) //Elementpfad 
            {
                // Level counter + 1 makes the first segment level 1; any result other than 1
                // aborts.
                int iOnError = FELOClient.PrepareObjectEx(0, counter + 1, iUserId);

                if (iOnError == 1)
                {
                    // The new folder takes the segment as its short name and is placed under the
                    // previous folder through # and its id, such as #17.
                    FELOClient.ObjShort = part; //Bezeichnung wird gesetzt
                    FELOClient.ObjIndex = "#" + parentID; // Registerplatzhalter

                    if (FELOClient.UpdateObject() == 1)
                    {
                        // The new folder's id becomes the parent of the next segment.
                        iOnError = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
                        if (iOnError > 0)
                        {
                            parentID = iOnError;
                            parentIDs[counter] = parentID.ToString();
                        }
                        else
                        {
                            return retVal;
                        }
                    }
                    else
                    {
                        return retVal;
                    }
                }
                else
                {
                    return retVal;
                }
            }
            else if (archiveId != -1)
            {
                parentID = archiveId;
                parentIDs[counter] = archiveId.ToString();
            }
            else
            {
                return retVal;
            }
        }

        #endregion

        return true;
    }

    /// <summary>
    /// Removes the object's references from parent ids 1, 2, 3 and upward, one RemoveRef call each,
    /// for as long as the result is 0; the first non-zero result ends the loop. Example: results 0,
    /// 0 and -1 remove parents 1 and 2 and stop at 3.
    /// </summary>
    private void DeleteAllRefs(int ObjId)
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        var parentId = 1;
        int onError = 0;

        while (onError == 0)
        {
            onError = FELOClient.RemoveRef(ObjId, parentId);
            parentId++;
        }

        #endregion

    }

    /// <summary>
    /// Files the postbox entry at line under the first reference and adds the remaining complete
    /// references, with the same path building as the file overload. There is no move case: the
    /// entry is always filed through PutDocument(int, ...), and the result is true only when that
    /// call returns a GUID.
    /// </summary>
    public bool DoArchive(int line, Classification docConfig, out string identifier, out string shortdescription)
    {
        var retVal = false;
        var workId = 0;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        identifier = String.Empty;
        shortdescription = String.Empty;

        if (docConfig.ReferenceCount > 0) //Struktur gesetzt
        {
            int structureLevelCount;
            string structurePath, structurePathLevel;
            string[] structureArray;

            var refCount = -1;
            foreach (Reference structureItem in docConfig.References) //Durchlaufe Strukturelemente / Verknüpfungen
            {
                refCount++;
                FLogger.Info("Ablagepfad erzeugen: Referenz=" + refCount);

                if (structureItem.GetConfiguredCount() > 0)
                {
                    structureLevelCount = 1;
                    structurePath = string.Empty;

                    int iLevelCount = -1;

                    foreach (var item in structureItem.LevelList) //Durchlaufe die Ebenen
                    {
                        iLevelCount++;
                        FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}", refCount, iLevelCount));

                        if (item != null)
                        {
                            if (structureLevelCount < 1) continue;
                            structurePathLevel = item.GetEloValue((docConfig.FullReferencesOnly && refCount > 0)); //Bei der ersten Verknüpfung werden keine Platzhalter geschickt, da immmer eine vollständige Ablage im Register erzeugt wird wenn möglich. GetEloValue(false)
                            FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}", refCount, iLevelCount, structurePathLevel));

                            if (!structurePathLevel.Equals(String.Empty))
                            {
                                if (!iLevelCount.Equals(structureItem.LevelCount))
                                    structurePath = String.Format("{0}{1}¶", structurePath, structurePathLevel);
                                else
                                    structurePath = string.Format("{0}{1}", structurePath, structurePathLevel);
                                

                                FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}, Pfad={3}", refCount, iLevelCount, structurePathLevel, structurePath));
                            }
                            else
                            { structureLevelCount = 0; }
                        }
                    }

                    if (structurePath.EndsWith("¶"))
                    {
                        structurePath = structurePath.Remove(structurePath.Length - 1);
                    }

                    if (structureLevelCount < 1) continue;
                    FLogger.Info("Ablagepfad erzeugen: Pfad=" + structurePath);

                    if (CreateStructure(structurePath, out structureArray))
                    {
                        structureLevelCount = int.Parse(structureArray[structureArray.GetUpperBound(0)]);
                        ChangeStructureInformation(structureItem, structureArray);
                    }
                    else
                    { structureLevelCount = 0; }

                    FLogger.Info("Ablagepfad erzeugen: ParentID=" + structureLevelCount);

                    if (refCount > 0)
                    {
                        if (!(workId < 0) && !(structureLevelCount < 1))
                        {
                            FLogger.Info(String.Format("Referenz erzeugen: ObjektID={0}, ParentID={1}", workId, structureLevelCount));
                            FELOClient.InsertRef(workId, -1, structureLevelCount, 1);
                        }
                    }
                    else
                    {
                        // -1 blocks the later references until FindDocument supplies the id of the
                        // filed entry.
                        workId = -1;

                        FLogger.Info("Dokument ablegen: ParentID=" + structureLevelCount);
                        identifier = PutDocument(line, structureLevelCount, docConfig);
                        shortdescription = docConfig.KurzBez.GetEloValue(false, true);
                        FLogger.Info(String.Format("Dokument ablegen: Guid={0}, Kurzbezeichnung={1}", identifier, shortdescription));

                        retVal = !identifier.Equals(String.Empty);
                        if (retVal)
                        {
                            FindDocument(identifier, out workId);
                            FLogger.Info("Dokument ablegen: ObjektID=" + workId);
                        }
                    }
                }
            }
        }

        #endregion

        return retVal;
    }


    /// <summary>
    /// Refiles an existing object without moving it. For each reference with a complete path, the
    /// folders and their index data are set up and objIDOriginal is added there as a reference. On
    /// the first reference, the object's own keywords are rewritten before its reference is added.
    /// An objIDOriginal of zero or below still builds the folders but changes and links nothing.
    /// The result is true whatever happened.
    /// </summary>
    public bool DoArchive(int objIDOriginal, Classification docConfig, out string shortdescription)
    {
        shortdescription = String.Empty;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        if (docConfig.ReferenceCount > 0) //Struktur gesetzt
        {
            int structureLevelCount;
            string structurePath, structurePathLevel;
            string[] structureArray;

            var refCount = -1;
            foreach (Reference structureItem in docConfig.References) //Durchlaufe Strukturelemente / Verknüpfungen
            {
                refCount++;
                FLogger.Info("Ablagepfad erzeugen: Referenz=" + refCount);

                if (structureItem.GetConfiguredCount() > 0)
                {
                    structureLevelCount = 1;
                    structurePath = string.Empty;

                    int iLevelCount = -1;

                    foreach (var item in structureItem.LevelList) //Durchlaufe die Ebenen
                    {
                        iLevelCount++;
                        FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}", refCount, iLevelCount));

                        if (item != null)
                        {
                            if (structureLevelCount < 1) continue;
                            structurePathLevel = item.GetEloValue((docConfig.FullReferencesOnly && refCount > 0)); //Bei der ersten Verknüpfung werden keine Platzhalter geschickt, da immmer eine vollständige Ablage im Register erzeugt wird wenn möglich. GetEloValue(false)
                            FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}", refCount, iLevelCount, structurePathLevel));

                            if (!structurePathLevel.Equals(String.Empty))
                            {
                                if (!iLevelCount.Equals(structureItem.LevelCount))
                                    structurePath = String.Format("{0}{1}¶", structurePath, structurePathLevel);
                                else
                                    structurePath = string.Format("{0}{1}", structurePath, structurePathLevel);

                                FLogger.Info(String.Format("Ablagepfad erzeugen: Referenz={0}, Level={1}, Wert={2}, Pfad={3}", refCount, iLevelCount, structurePathLevel, structurePath));
                            }
                            else
                            { structureLevelCount = 0; }
                        }
                    }

                    if (structurePath.EndsWith("¶"))
                    {
                        structurePath = structurePath.Remove(structurePath.Length - 1);
                    }

                    if (structureLevelCount < 1) continue;
                    FLogger.Info("Ablagepfad erzeugen: Pfad=" + structurePath);

                    if (CreateStructure(structurePath, out structureArray))
                    {
                        structureLevelCount = int.Parse(structureArray[structureArray.GetUpperBound(0)]);
                        ChangeStructureInformation(structureItem, structureArray);
                    }
                    else
                    { structureLevelCount = 0; }

                    FLogger.Info("Ablagepfad erzeugen: ParentID=" + structureLevelCount);

                    // ChangeKeywords runs only while index 0 is handled, and only if that
                    // reference had no empty level; its result is not used.
                    if (refCount == 0 && objIDOriginal > 0) ChangeKeywords(objIDOriginal, docConfig);

                    //Übergeordnete Verknüpfungen erstellen, falls möglich, dh. falls Strukturdaten vollständig waren
                    if (!(objIDOriginal > 0) || (structureLevelCount < 1)) continue;
                    FLogger.Info(String.Format("Referenz erzeugen: ObjektID={0}, ParentID={1}", objIDOriginal, structureLevelCount));
                    FELOClient.InsertRef(objIDOriginal, -1, structureLevelCount, 1);
                }
            }
        }



        #endregion

        return true;
    }

    /// <summary>
    /// Rewrites the metadata of an existing object: mask, memo info, short name, optional memo, ACL
    /// and index fields, then commits with UpdateObject. PrepareObjectEx with 254 must return 2 or
    /// 5; otherwise nothing changes and false is returned. True means UpdateObject returned 3.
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
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        int res1 = FELOClient.PrepareObjectEx(objID, 254, docConfig.Mask.ID);

        if (res1 == 2 || res1 == 5)
        {
            FELOClient.ObjMaskNo = docConfig.Mask.ID;
            // The hidden text is appended: empty memo info becomes the hidden text, and otherwise
            // the old info, a ¶ and the hidden text are joined.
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
                            // The group expansion here has no ELO.office exclusion, unlike
                            // PutDocument(string, ...).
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
                        // Examples with value V: X becomes ¶¶X¶V, ¶¶X¶Y becomes ¶¶X¶Y¶V, and an
                        // empty field becomes ¶¶V. When V is empty or already a term, or either
                        // side is null, the field is written back as read.
                        if (!objAttribValue.Equals(String.Empty))
                            objAttribValue = String.Format(objAttribValue.StartsWith("¶¶") ? "{0}¶{1}" : "¶¶{0}¶{1}", objAttribValue, docConfig.Mask.MaskLinesList[no].Value); //Registermaske, dh. ¶¶Begriff1¶Begriff2
                        else
                            if (!docConfig.Mask.MaskLinesList[no].Value.Equals(String.Empty))
                            objAttribValue = String.Format("¶¶{0}", docConfig.Mask.MaskLinesList[no].Value);
                        else
                            objAttribValue = string.Empty;
                    }

                    // Every non-null mask line is written, even when unchanged; a failure is
                    // logged and the remaining fields continue.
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
    /// Checks in a local file whose path may carry doubled backslashes; a positive CheckIn result
    /// counts as success.
    /// </summary>
    public bool CheckInDocument(string filename)
    {
        bool checkedIn = false;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        if (FELOClient != null)
        {
            // Every doubled backslash is collapsed, except the leading "\\" of a network path.
            filename = (filename.StartsWith(@"\\") ? @"\" : "") + filename.Replace(@"\\", @"\");
            // Example: \\srv\share\a.txt stays as it is, since Replace shortens the leading pair
            // to one backslash and the prefix adds it back; C:\\dir\\a.txt becomes C:\dir\a.txt.
            int res = FELOClient.CheckIn(filename);
            checkedIn = (res > 0);
            if (!checkedIn) FLogger.Error(String.Format("Es ist ein Fehler beim Einchecken des Dokumentes {0} aufgetreten.", filename));
        }

        #endregion

        return checkedIn;
    }

    /// <summary>
    /// Files the postbox entry at line with the settings of docConfig and returns its GUID, or an
    /// empty string. The metadata, ACL and field steps follow PutDocument(string, ...), except that
    /// the group expansion has no ELO.office exclusion.
    /// </summary>
    private string PutDocument(int line, int parentObjId, Classification docConfig)
    {
      string sFileId = "";

    #region ELO Integration

    if (!String.IsNullOrWhiteSpace(ELOType))
    {
      if (FELOClient != null)
      {
        FELOClient.Dispose();
        if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
          FELOClient = null;
        }
      }
      FELOClient = CELO.Create(ELOType);
    }

    
    // -1 together with the line number prepares the postbox entry at that line with the mask
    // applied.
    int i = FELOClient.PrepareObjectEx(-1, line, docConfig.Mask.ID); //Maske vordefiniert
    // Proceeds only for results -5, -7, 3 and 5; any other result returns an empty string without
    // a log entry.
    if (!(i != -5 && i != -7 && i != 3) || i == 5)
    {
      FELOClient.ObjMemoInfo = docConfig.Mask.HiddenText;
      FELOClient.ObjShort = docConfig.KurzBez.GetEloValue(false, true);
      FELOClient.ObjXDate = docConfig.Mask.DocDate.ToShortDateString();

      if (docConfig.Mask.WriteMemoText)
      {
        FELOClient.ObjMemo = docConfig.Mask.MemoField.Value;
      }


      string sACL = string.Empty;
      if (docConfig.ACLUsers.Count > 0)
      {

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

        if (sACL.EndsWith(",")) { sACL = sACL.Substring(0, sACL.Length - 1); }
        FELOClient.ObjAcl = sACL;
      }


      for (int no = 0; no < MaxFieldNo; no++)
      {
        if (docConfig.Mask.MaskLinesList[no] != null)
        {
          i = FELOClient.SetObjAttrib(no, docConfig.Mask.MaskLinesList[no].Value);
          if (i != 1)
          {
            FLogger.Error("Der Indexwert des Dokumentes konnte nicht gesetzt werden. SetObjAttrib=" + i);
          }
        }
      }
      

      // The AddPostboxFile result is overwritten by MoveToArchive, so only the archive step
      // decides success.
      i = FELOClient.AddPostboxFile("");
      i = FELOClient.MoveToArchive("#" + parentObjId);
      if (i == 1)
      {
        i = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
        if (i > 0)
        {
          sFileId = FELOClient.GetGuidFromObj(i);
        }
        else
        {
          FLogger.Error("Die ObjId des Dokuments konnte nicht ausgelesen werden. GetEntryId=" + i);
        }
      }
      else
      {
        FLogger.Error("Das Dokument konnte nicht ins Archiv gespeichert werden. MoveToArchive=" + i);
      }
    }

    #endregion

    return sFileId;
  }

  /// <summary>
  /// Files a file with only a short name and a document date. PrepareObjectEx is called with mask 0
  /// and MoveToArchive gets an empty target, so no folder or index fields are set. The GUID of the
  /// new object is returned, or an empty string after a logged failure.
  /// </summary>
  public string PutDocumentToChaos(string filename, string shortdescription, DateTime docDate)
    {
        string identifier = "";

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        int i = FELOClient.PrepareObjectEx(0, 254, 0);

        // Same acceptance rule as in PutDocument(string, ...): positive results and -5, -6 and -7
        // continue, and other results return an empty string without a log entry.
        if (!(i <= 0 && i != -6 && i != -5) || i == -7)
        {
            FELOClient.ObjShort = shortdescription;
            FELOClient.ObjXDate = docDate.ToShortDateString();

            i = FELOClient.AddPostboxFile(filename);
            if (i == 1)
            {
                i = FELOClient.MoveToArchive(string.Empty);
                if (i == 1)
                {
                    i = FELOClient.GetEntryId((int)PostboxWildCard.lastentry);
                    if (i > 0)
                    {
                        identifier = FELOClient.GetGuidFromObj(i);
                    }
                    else
                    {
                        FLogger.Error(String.Format("Die ObjId des Dokuments {0} konnte nicht ausgelesen werden. GetEntryId={1}", filename, i));
                    }
                }
                else
                {
                    FLogger.Error(String.Format("Das Dokument {0} konnte nicht ins Archiv gespeichert werden. MoveToArchive={1}", filename, i));
                }
            }
            else FLogger.Error(String.Format("Das Dokument {0} konnte nicht in die Postbox übertragen werden. Bitte überprüfen Sie Ihre Berechtigungen.", filename));
        }

        #endregion

        return identifier;
    }

    /// <summary>
    /// Finds the first object linked to objID and returns its GUID and file path; ids of 1 and
    /// below are rejected. CollectLinks yields a comma-separated list, and an empty list or -1
    /// means there is no link. Example: 57,58 makes 57 the result. onError is true only when an id
    /// was parsed.
    /// </summary>
    public bool GetDocumentAttachment(int objID, out string filename, out string identifier)
    {
        filename = string.Empty;
        identifier = string.Empty;

        bool onError = false;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        if (objID > 1)
        {
            string linkArray = FELOClient.CollectLinks(objID, 0); //nach verknüpften Dokumenten suchen
            if (!linkArray.Equals(string.Empty) && !linkArray.Equals("-1"))
            {
                string[] iLinks = linkArray.Split(new char[] { ',' });

                // String.Split always returns at least one element, so this check holds whenever
                // it is reached.
                if (iLinks.Count() >= 1)
                {
                    string iLink = iLinks.First();
                    int iLinkObjID = int.MinValue;

                    if (int.TryParse(iLink, out iLinkObjID))
                    {
                        identifier = FELOClient.GetGuidFromObj(iLinkObjID);
                        filename = FELOClient.GetDocumentPath(iLinkObjID, 0);

                        onError = true;
                    }
                    else
                        FLogger.Error(String.Format("Die ObjektID {0} des Links ist ungültig.", iLink));
                }
                else
                    FLogger.Error("Der Link zur Referenz konnte nicht gefunden werden. CollectLinks=" + linkArray);

            }
            else
                FLogger.Error("Der Link zur Referenz konnte nicht gefunden werden. CollectLinks=" + linkArray);
        }
        else
            FLogger.Error(String.Format("Die ObjektId des Dokuments {0} ist ungültig.", objID));

        #endregion

        return onError;
    }

    /// <summary>
    /// Gets the path of an object's document file and returns true when the path is non-empty.
    /// Exceptions from the client are logged and give false.
    /// </summary>
    public bool GetDocumentFile(int objID, out string filename)
    {
        bool onError = false;
        filename = "";

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        try
        {
            filename = FELOClient.GetDocumentPath(objID, 0);
            onError = !filename.Equals(String.Empty);
        }
        catch (Exception ex)
        {
            FLogger.Error("Fehler in ELOController.GetDocumentFile", ex);
        }

        #endregion

        return onError;
    }

    /// <summary>
    /// Returns the cached user list, loading users and groups together on the first call. Two
    /// placeholder entries are appended: a user with id int.MinValue and a group with id
    /// int.MaxValue, which the ACL builders turn into the current user and the current user's
    /// groups. If loading throws, for example because ReadELOUsers left the lists null when the
    /// client reported no archive name, the error is logged, null is returned and the next call
    /// tries again.
    /// </summary>
    public List<ELOUser> GetUsers()
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        // Only a successful load fills the cache. GetGroups shares it, so calling either method
        // loads both lists.
        if (FUsers == null)
        {
            try
            {
                ReadELOUsers();

                //Eigene Einträge für den cobra.ECM BenutzerService
                FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
            }
            catch (Exception ex)
            {
                FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", ex);
            }
        }

        #endregion

        return FUsers;

    }

    public List<ELOUser> GetGroups()
    {
        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }


        // Shares the load with GetUsers: whichever is called first fills both lists and their
        // placeholders.
        if (FGroups == null)
        {
            try
            {
                ReadELOUsers();

                //Eigene Einträge für den cobra.ECM BenutzerService
                FUsers.Add(new ELOUser("cobra Benutzer", int.MinValue, false));
                FGroups.Add(new ELOUser("cobra Gruppe", int.MaxValue, true));
            }
            catch (Exception ex)
            {
                FLogger.Error("Beim Auslesen der ELO Benutzer ist ein Fehler aufgetreten.", ex);
            }
        }

        #endregion

        return FGroups;
    }

    public List<ELOUser> GetKeys()
    {
        #region ELO Integration

        // FKeys gets an empty list before reading, so even a failed read is cached and not tried
        // again. No placeholder entry is added for keys.
        if (FKeys == null)
        {
            FKeys = new List<ELOUser>();
            try
            {
                ReadELOKeys();
            }
            catch (Exception ex)
            {
                FLogger.Error("Beim Auslesen der Schlüssel ist ein Fehler aufgetreten.", ex);
            }
        }

        #endregion

        return FKeys;
    }

    /// <summary>
    /// Reads key names for ids 1 to 998 into FKeys, stopping at the first empty name or exception;
    /// this runs only when the client reports a non-empty archive name.
    /// </summary>
    private void ReadELOKeys()
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }


      if (!FELOClient.GetArcName().Equals(string.Empty))
      {
        if (FKeys == null) FKeys = new List<ELOUser>();
        else FKeys.Clear();

        int iUserNameID = 1;
        while (iUserNameID < 999)
        {
          try
          {
            string sKeyName = FELOClient.ReadKey(iUserNameID);
            if (!sKeyName.Equals(String.Empty))
            {
              FKeys.Add(new ELOUser(iUserNameID, sKeyName));
            }
            else break;
          }
          catch (Exception) { break; }
          iUserNameID++;
        }
      }

      #endregion
    }

    /// <summary>
    /// Probes user ids 0 to 998 without stopping at gaps and sorts each name found into groups or
    /// users by the flag GetUserName returns; ELO.professional adds id 9999. The lists are created
    /// or cleared first, so a second call does not duplicate entries. When the archive name is
    /// empty, nothing happens and the lists keep their state.
    /// </summary>
    private void ReadELOUsers()
    {
      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }


      if (!FELOClient.GetArcName().Equals(string.Empty))
      {
        if (FUsers == null) FUsers = new List<ELOUser>();
        else FUsers.Clear();

        if (FGroups == null) FGroups = new List<ELOUser>();
        else FGroups.Clear();

        int iUserID = 0;
        while (iUserID < 999)
        {
          bool iIsGroup = false;
          string eloUser = GetUserName(iUserID, out iIsGroup);

          if (!eloUser.Equals(string.Empty))
          {
            ELOUser u = new ELOUser(eloUser, iUserID, iIsGroup);

            if (iIsGroup) FGroups.Add(u);
            else FUsers.Add(u);
          }

          iUserID++;
        }

        if (ELOType.Equals("ELO.professional"))
        {
          bool iIsGroup = false;
          string eloUser = GetUserName(9999, out iIsGroup); //KeyUser - It's contained in profs only
          if (!eloUser.Equals(string.Empty))
          {
              ELOUser u = new ELOUser(eloUser, 9999, iIsGroup);

              if (iIsGroup) FGroups.Add(u);
              else FUsers.Add(u);
          }
        }
      }

      #endregion
    }

    /// <summary>
    /// Reads one user entry. When ReadUser returns 2, UserGroup 1 marks a group and UserName gives
    /// the name, with LoadUserName as the fallback when it is blank. Otherwise LoadUserName alone
    /// supplies the name and isGroup stays false. An empty name tells ReadELOUsers that the id is
    /// unused.
    /// </summary>
    private string GetUserName(int userID, out bool isGroup)
    {
      string sUserName = "";

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }


      isGroup = false;
      if (FELOClient.ReadUser(userID) == 2)
      {
        isGroup = (FELOClient.UserGroup == 1);
        sUserName = FELOClient.UserName;
        if (String.IsNullOrWhiteSpace(sUserName))
        {
          sUserName = FELOClient.LoadUserName(userID);
        }
      }
      else sUserName = FELOClient.LoadUserName(userID);

      #endregion
      return sUserName;
    }

    public List<PostboxEntry> GetAllPostboxEntries()
    {
      List<PostboxEntry> entries = null;

      #region ELO Integration

      if (!String.IsNullOrWhiteSpace(ELOType))
      {
        if (FELOClient != null)
        {
          FELOClient.Dispose();
          if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
          {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
            FELOClient = null;
          }
        }
        FELOClient = CELO.Create(ELOType);
      }



      List<PostboxEntry> retVal = new List<PostboxEntry>();

      try
      {
        for (int i = 0; i < 9999; i++)
        {
          int res = FELOClient.PrepareObjectEx(-1, i, 0);

          if (res > -4 && !res.Equals(-6) && !res.Equals(-8))
          {
            PostboxEntry entry = new PostboxEntry();
            entry.FileName = FELOClient.ActivePostFile;
            if (res.Equals(4))
            {
              entry.Name = FELOClient.ObjShort;
            }
            else
            {
              entry.Name = Path.GetFileNameWithoutExtension(entry.FileName);
            }
            entry.Line = i;
            retVal.Add(entry);
          }
          else break;
        }

        entries = retVal;
      }
      catch (Exception ex)
      {
        FLogger.Error("Fehler beim Auslesen der Liste der ELO Postboxeinträge.", ex);
      }

      #endregion

      return entries;
    }

    /// <summary>
    /// Prepares the object, which must give result 2, then calls LockObject(objID, 0), which must
    /// return 1 for the result to be true. Failures and exceptions are logged and give false.
    /// </summary>
    public bool AbortCheckOut(int objID)
    {
        bool abort = false;

        #region ELO Integration

        if (!String.IsNullOrWhiteSpace(ELOType))
        {
            if (FELOClient != null)
            {
                FELOClient.Dispose();
                if (System.Runtime.InteropServices.Marshal.IsComObject(FELOClient))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(FELOClient);
                    FELOClient = null;
                }
            }
            FELOClient = CELO.Create(ELOType);
        }

        try
        {
            int res = FELOClient.PrepareObjectEx(objID, 0, 0); //(Dokument(hash),0,0)

            if (res == 2)
            {
                res = FELOClient.LockObject(objID, 0); //(objId, 0)

                if (res == 1) abort = true;
                else FLogger.Error("Fehler beim Verwerfen der Änderungen. LockObject = " + res);
            }
            else FLogger.Error("Fehler beim Einlesen des ausgecheckten Dokuments. PrepareObjectEx = " + res);
        }
        catch (Exception ex)
        {
            FLogger.Error("Fehler beim Zurücksetzen des Dokuments.", ex);
        }


        #endregion

        return abort;

    }

  }
}
