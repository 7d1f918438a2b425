/*
 * Implements the serial-document provider. AddTemplate records a template file's creation and
 * write times. AssignDocument looks up the field's Classification into FSerialDocumentConfig and
 * fills it from the keywords via FillSerialDocumentData. It then either archives the file as a new
 * main document (when Identifier is empty) or archives a further reference to an already stored
 * one. GetReference turns a stored item back into a file path, and CopyReference copies that file
 * into a target directory. The three instance fields carry state between these calls, so the dates
 * taken by AddTemplate are stamped on every item AssignDocument produces afterwards, and
 * FSerialDocumentConfig is changed in place while it is filled.
 */
namespace velneVo.SerialDocument
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;

  using velneVo.ELO;

  using Cobra.Common.Database.Schema;
  using Cobra.Common.DocumentManagement;
  using Cobra.Common.DocumentManagement.Classes;

  /// <summary>
  /// Stellt di Klasse für den Provider "Serienmail" dar.
  /// </summary>
  internal class SerialDocumentController : LogicController
  {
    private const string FSerialExt = ".serialdocs";
    /// <summary>
    /// Classification of the document field currently being handled. AddTemplate resets it, and
    /// AssignDocument sets it through TryGetDocumentConfiguration. AddSerialDocument,
    /// AddMainSerialDocument and FillSerialDocumentData all refuse to work while it is null.
    /// </summary>
    private Classification FSerialDocumentConfig = null; 
    /// <summary>
    /// Holds the construction time until AddTemplate replaces it with the template file's creation
    /// time. It is the preset DocDate and the DateCreate of produced items.
    /// </summary>
    private DateTime FSerialCreateDate = DateTime.Now;
    /// <summary>
    /// Last write time of the template file, written into DateModified of each item produced by the
    /// archive helpers.
    /// </summary>
    private DateTime FSerialModDate = DateTime.Now;

    /// <summary>
    /// Ablage der Serienbriefvorlage
    /// </summary>
    /// <param name="filename">Kompletter Dateiname des Seriendokuments</param>
    /// <returns>Gibt einen DocumentReference-Wert für das Serienmaildokument zurück</returns>
    public IDocumentReference AddTemplate(string filename)
    {
      DocumentReference documentReference = null;
      
      try
      {
        // A reference is built only when the license check with FELOController.isProf passes.
        // Otherwise documentReference stays null and the finally block shows the error message.
        if (CheckLicense(FELOController.isProf))
        {
          FSerialDocumentConfig = null;
          // For a missing file, File.GetCreationTime and File.GetLastWriteTime return a
          // placeholder time instead of throwing, so no exception signals that case here.
          FSerialCreateDate = File.GetCreationTime(filename);
          FSerialModDate = File.GetLastWriteTime(filename);
          // Identifier is left empty so that AssignDocument later treats this template as new and
          // archives it as the main document.
          documentReference = new DocumentReference()
            {
              Filename = filename,
              Identifier = string.Empty
            };
        }
      }
      catch (Exception e)
      {
        FLogger.Error("Beim Ablegen der Serienbriefvorlage ist ein unerwarteter Fehler aufgetreten.", e);
      }
      finally
      {
        // The finally block runs on both the license-failure path and the exception path, so the
        // user sees the message in either case and the method returns null.
        if (documentReference == null)
          MessageBox.Show("Beim Ablegen der Serienbriefvorlage ist ein unerwarteter Fehler aufgetreten. Das Dokument wurde nicht abgelegt.");
      }
      
      return documentReference;
    }

    /// <summary>
    /// Baut ein DocumentItem für das Archivieren eines Serienmaildokuments zusammen.
    /// </summary>
    /// <param name="reference">Referenz an das Seriendokument</param>
    /// <param name="documentField">Feldinformation zu dem Document-Feld, an dem die ursprüngliche DocumentReference hängt</param>
    /// <param name="keywords">Verschlagwortungsinformationen aus der cobra-Datenbank</param>
    /// <returns>Gibt das initialisierte DocumentItem zurück bzw. ein leeres, wenn ein Fehler aufgetreten ist</returns>
    public DocumentItem AssignDocument(IDocumentReference reference, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
    {
      DocumentItem documentItem = null;
      
      try
      {
        // An empty Filename means there is no template. A null Filename throws on Equals and ends
        // in the catch block, which also yields an empty item.
        if ((reference != null) && (!reference.Filename.Equals(string.Empty)))
        {
          // The out argument writes straight into the shared field that the later helpers read.
          // The early return still passes through finally, which replaces the null item with an
          // empty one and shows a message.
          if (!FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(documentField.ID, out FSerialDocumentConfig))
          {
            FLogger.Error(string.Format("Die Konfiguration des Dokumentenfeldes {0} konnte nicht gefunden werden.", documentField.FullName));
            return documentItem;
          }

          // Keywords must be merged into the configuration before archiving, because both archive
          // helpers hand FSerialDocumentConfig to FELOController.DoArchive.
          if (FillSerialDocumentData(keywords, reference))
          {
            // An empty identifier marks the first document of a series, as produced by
            // AddTemplate. A set identifier means the main document already exists, so only a
            // reference to it is archived.
            if (string.IsNullOrWhiteSpace(reference.Identifier))
            {
              // Neue Referenz ablegen ...
              DocumentItem mainDocumentItem = null;
              if (AddMainSerialDocument(out mainDocumentItem, reference.Filename))
              {
                if (mainDocumentItem != null)
                {
                  // Den eindeutigen ELO-Identifier festhalten
                  var dref = reference as DocumentReference;
                  dref.Identifier = mainDocumentItem.Identifier;                  
                  documentItem = mainDocumentItem;
                }
                else
                  FLogger.Error("Das Dokumentitem wurde nicht zugewiesen.");
              }
              else
                FLogger.Error("Bei dem Erzeugen des Serienhauptdokuments ist ein Fehler aufgetreten.");
            }
            else
            {
              // Vorhandene Referenz nutzen ...
              DocumentItem newDocumentItem = null;
              if (AddSerialDocument(reference.Identifier, out newDocumentItem))
              {
                if (newDocumentItem != null)
                  documentItem = newDocumentItem;
                else
                  FLogger.Error("Das Dokumentenitem wurde nicht zugewiesen.");
              }
              else
                FLogger.Error("Bei dem Erzeugen der Seriendokumentenreferenz ist ein Fehler aufgetreten.");
            }
          }
          else
            FLogger.Error("Es ist ein Fehler beim Einlesen der Dokumentenverschlagwortung aufgetreten.");
        }
        else
          FLogger.Error("Das Seriendokument konnte nicht abgelegt werden, da die Vorlage nicht gefunden werden konnte.");
      }
      catch (Exception e)
      {
        FLogger.Error("Es ist ein unerwarteter Fehler beim Ablegen des Dokuments aufgetreten.", e);
      }
      finally
      {
        // Every path that produced no item ends here, including the early return and exceptions.
        // The message is skipped for a null reference, but the caller still receives an empty item
        // from CreateEmptyDocumentItem rather than null.
        if (documentItem == null)
        {
          if (reference != null)
            MessageBox.Show("Es ist ein Fehler bei der Ablage des Seriendokuments aufgetreten.");

          documentItem = CreateEmptyDocumentItem();
        }
      }
      
      return documentItem;
    }

    /// <summary>
    /// Legt die Seriendokumentenreferenz im ELO und cobra ab
    /// </summary>
    /// <param name="identification">ELO-Identifier zum Dekument</param>
    /// <param name="documentItem">Gefülltes DocumentItem</param>
    /// <returns>Gibt true/false für OK/Fehler zurück</returns>
    private bool AddSerialDocument(string identification, out DocumentItem documentItem)
    {
      var result = false;
      documentItem = null;
      
      try
      {
        // All three preconditions must hold: a loaded configuration, and an identifier that is
        // neither null nor empty.
        if ((FSerialDocumentConfig != null) && (identification != null) && (!identification.Equals(string.Empty)))
        {
          int documentID = int.MinValue;
          // FindDocument turns the string identifier into the numeric document id. int.MinValue is
          // only the starting value before the out assignment.
          if (FELOController.FindDocument(identification, out documentID))
          {
            string captionOut = string.Empty;
            // Archives another entry pointing at the existing document, using the current
            // configuration. captionOut becomes the item's caption.
            if (FELOController.DoArchive(documentID, FSerialDocumentConfig, out captionOut))
            {
              // Identifier stays the main document's identifier, so every item in a series shares
              // it. The dates are the template times recorded by AddTemplate, not the time of this
              // call.
              documentItem = new DocumentItem()
                {
                  Identifier = identification, 
                  HasDocumentReference = true, 
                  Caption = captionOut, 
                  DateCreate = FSerialCreateDate, 
                  DateModified = FSerialModDate, 
                  DocumentSuffix = String.Empty, 
                  Provider = FProviderName
                };
              result = true;
            }
            else
              FLogger.Error("Bei dem Erstellen der Seriendokumentenreferenz in ELO ist ein Fehler aufgetreten.");
          }
          else
            FLogger.Error(string.Format("Die original Seriendokumentenreferenz {0} konnte nicht gefunden werden.", identification));
        }
        else
          FLogger.Error("Aufgrund ungültiger Parameter konnte die Seriendokumentenreferenz nicht abgelegt werden.");
      }
      catch (Exception e)
      {
        FLogger.Error("Es ist ein unerwarteter Fehler bei der Ablage der Seriendokumentenreferenz aufgetreten.", e);
      }
      
      return result;
    }

    /// <summary>
    /// Legt die Seriendokumentenreferenz im ELO ab
    /// </summary>
    /// <param name="documentItem">Gefülltes DocumentItem</param>
    /// <param name="filename">Komplette Dateiname des Seriendokuments</param>
    /// <returns>Gibt true/false für OK/Fehler zurück</returns>
    private bool AddMainSerialDocument(out DocumentItem documentItem, string filename)
    {
      var result = false;
      documentItem = null;

      try
      {
        // Whitespace-only filenames are rejected the same way as null or empty ones.
        if ((FSerialDocumentConfig != null) && (!string.IsNullOrWhiteSpace(filename)))
        {
          string captionOut = string.Empty;
          string identifier = string.Empty;
          // This overload stores the file itself, passing int.MinValue as the id argument. The new
          // identifier comes back through identifier, and AssignDocument writes it into the
          // reference.
          if (FELOController.DoArchive(filename, int.MinValue, FSerialDocumentConfig, out identifier, out captionOut))
          {
            documentItem = new DocumentItem()
            {
              Identifier = identifier,
              HasDocumentReference = true,
              Caption = captionOut,
              DateCreate = FSerialCreateDate,
              DateModified = FSerialModDate,
              DocumentSuffix = String.Empty,
              Provider = FProviderName
            };
            result = true;
          }
          else
            FLogger.Error("Bei dem Erstellen der Seriendokumentenreferenz in ELO ist ein Fehler aufgetreten.");
        }
        else
          FLogger.Error("Aufgrund ungültiger Parameter konnte die Seriendokumentenreferenz nicht abgelegt werden.");
      }
      catch (Exception e)
      {
        FLogger.Error("Es ist ein unerwarteter Fehler bei der Ablage der Seriendokumentenreferenz aufgetreten.", e);
      }

      return result;
    }
    
    /// <summary>
    /// Füllt die Seriendokumentenkonfiguration mit den Verschlagwortungsinformationen.
    /// </summary>
    /// <param name="keywords">Verschlagwortungsinformationen aus der cobra-Datenbank</param>
    /// <param name="reference">Referenz auf das Seriendokument</param>
    /// <returns>Gibt true/false für OK/False zurück</returns>
    private bool FillSerialDocumentData(IEnumerable<DmsKeyword> keywords, IDocumentReference reference)
    {
      // The result is true only when the whole fill runs without an uncaught exception. Per-field
      // lookup failures are caught locally and leave empty values, so they do not make the result
      // false.
      var result = false;

      try
      {
        if (FSerialDocumentConfig == null)
          return false;

        // Ablagedatum voreinstellen
        FSerialDocumentConfig.Mask.DocDate = FSerialCreateDate;

        // Die Serienmaildokumenteneigenschaften auslesen
        if (FSerialDocumentConfig.Mask.DocDateField != null)
        {
          // Copied into a local so that the lambda below captures this mask line.
          MaskLine mDocDateField = FSerialDocumentConfig.Mask.DocDateField;
          if (mDocDateField != null)
          {
            DmsKeyword key = null;

            try
            {
              // FirstOrDefault yields null when no keyword carries the field's KeywordID. In that
              // case the field is cleared and DocDate falls back to now, replacing the template
              // creation time set above.
              key = keywords.FirstOrDefault(key1 => key1.KeywordDef.ID.Equals(mDocDateField.KeywordID));
              // The keyword value is then parsed by position: characters 0–3 are the year, 5–6 the
              // month and 8–9 the day. A value shaped like yyyy-MM-dd or yyyy.MM.dd therefore
              // works, and the separator characters are never checked. A shorter or non-numeric
              // value throws and lands in the catch below.
              mDocDateField.Value = key != null ? key.KeywordValue : string.Empty;

              // Sonderbehandlung Dokumentendatum
              FSerialDocumentConfig.Mask.DocDate = key != null ? new DateTime(Int32.Parse(key.KeywordValue.Substring(0, 4)), Int32.Parse(key.KeywordValue.Substring(5, 2)), Int32.Parse(key.KeywordValue.Substring(8, 2))) : DateTime.Now;
            }
            catch (Exception)
            {
              // After any lookup or parse failure, both the field value and DocDate are reset, so
              // DocDate becomes now rather than the template time.
              mDocDateField.Value = string.Empty;
              FSerialDocumentConfig.Mask.DocDate = DateTime.Now;
            }

            FLogger.InfoFormat("DocDate: Wert={0}, Name={1}", (mDocDateField != null) && (mDocDateField.Value != null) ? mDocDateField.Value : string.Empty, key != null ? key.KeywordName : string.Empty);
          }
        }

        // Kurzbezeichnung
        for (int i = 0; i < FSerialDocumentConfig.KurzBez.PartsCount; i++)
        {
          // Only variable parts (TypIsVar) receive values. Fixed parts are merely logged.
          LevelPart levelPart = FSerialDocumentConfig.KurzBez.GetLevelPart(i);
          if ((levelPart != null) && levelPart.TypIsVar)
          {
            // An empty part is filled from the keyword whose ID equals Typ. A part that already
            // has a value is instead recomputed from its CobraName, so the existing value only
            // selects the branch and is then overwritten.
            if (string.IsNullOrWhiteSpace(levelPart.Value))
            {
              DmsKeyword key = null;

              try
              {
                // First throws when nothing matches. The catch logs the failure, and the part ends
                // up empty.
                key = keywords.First(key1 => key1.KeywordDef.ID.Equals(levelPart.Typ));
              }
              catch (Exception e)
              {
                FLogger.Error(string.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", levelPart.Typ), e);
                key = null;
              }

              levelPart.Value = key != null ? key.KeywordValue : string.Empty;
              FLogger.Info(string.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={2}", i, levelPart.Value, key != null ? key.KeywordName : string.Empty));
            }
            else
            {
              // Datum.* names take today's date or the mask's ArcDate or DocDate. D2 pads month
              // and day to two digits, e.g. month 3 becomes 03, while the year stays unpadded. Any
              // unknown name clears the part.
              switch (levelPart.CobraName)
              {
                case "Datum.Jahr":
                  levelPart.Value = DateTime.Now.Year.ToString();
                  break;
                case "Datum.Monat":
                  levelPart.Value = DateTime.Now.Month.ToString("D2");
                  break;
                case "Datum.Tag":
                  levelPart.Value = DateTime.Now.Day.ToString("D2");
                  break;
                case "Datum.Ablagedatum":
                  // ToShortDateString follows the current culture, so the text format depends on
                  // the machine's regional settings.
                  levelPart.Value = FSerialDocumentConfig.Mask.ArcDate.ToShortDateString();
                  break;
                case "Datum.Dokumentendatum":
                  // DocDate is the value computed in the DocDate block above, so this step relies
                  // on running after that block.
                  levelPart.Value = FSerialDocumentConfig.Mask.DocDate.ToShortDateString();
                  break;
                case "Datum.Dokumentendatum.Jahr":
                  levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Year.ToString();
                  break;
                case "Datum.Dokumentendatum.Monat":
                  levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Month.ToString("D2");
                  break;
                case "Datum.Dokumentendatum.Tag":
                  levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Day.ToString("D2");
                  break;
                case "E-Mail.Betreff":
                  levelPart.Value = string.Empty;
                  var msgSubjekt = string.Empty;

                  // OUTLOOK
                  if (ReadMsgInfos(reference.Filename, out msgSubjekt))
                  {                    
                    levelPart.Value = msgSubjekt;
                  }
                  else
                  {
                    // TOBIT Software Link
                    if (ReadTobitSoftwareLinkInfos(reference.Filename, out msgSubjekt))
                    {
                      levelPart.Value = msgSubjekt;
                    }
                    else
                    {
                      levelPart.Value = string.Empty;
                    }
                  }
                  break;
                case "Datei.Dateiname":
                  // The directory and extension are dropped, e.g. a path ending in Brief.docx
                  // gives Brief.
                  levelPart.Value = Path.GetFileNameWithoutExtension(reference.Filename);
                  break;
                default:
                  levelPart.Value = string.Empty;
                  break;
              }

              FLogger.Info(string.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={2}", i, levelPart.Value, levelPart.CobraName));
            }
          }
          else
          {
            if (levelPart != null)
              FLogger.Info(string.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={1}", i, levelPart.Value));
          }
        }

        // Memofeld
        if (FSerialDocumentConfig.Mask.WriteMemoText)
        {
          // MemoField is looked up only when WriteMemoText is set. A missing keyword gives an
          // empty memo rather than an error.
          var key = keywords.FirstOrDefault(key1 => key1.KeywordDef.ID.Equals(FSerialDocumentConfig.Mask.MemoField.KeywordID));
          FSerialDocumentConfig.Mask.MemoField.Value = key != null ? key.KeywordValue : string.Empty;
          FLogger.Debug(string.Format("Memofeld: Wert={0}, Name={1}", FSerialDocumentConfig.Mask.MemoField.Value, key != null ? key.KeywordName : string.Empty));
        }

        // HiddenText
        DmsKeyword mKey = null;
        try
        {
          // Matches by KeywordName, ignoring case through ToUpper, rather than by ID. First throws
          // if no such keyword exists, and the catch then only warns, leaving HiddenText as it was
          // in the configuration.
          mKey = keywords.First(key1 => key1.KeywordName.ToUpper().Equals("ADRESSEN.ID"));
          if (mKey != null)
          {
            // HiddenText receives a link text carrying the address keyword's value.
            FSerialDocumentConfig.Mask.HiddenText = string.Format("AdrID=cobra://goto/addresses/id={0}||", mKey.KeywordValue);
          }
          else
          { 
            FSerialDocumentConfig.Mask.HiddenText = string.Empty;
          }
        }
        catch (Exception ex)
        {
          FLogger.Warn("Das DmsKeyword mit der Bezeichnung 'Datensatzlink' konnte nicht gefunden werden.", ex);
        }

        // Masken
        for (int i = 0; i <= ELOController.MaxFieldNo; i++)
        {
          MaskLine mLine = FSerialDocumentConfig.Mask.MaskLinesList[i];
          if (mLine != null)
          {
            DmsKeyword key = null;
            try
            {
              // A keyword with the line's KeywordID wins. Only when none exists does
              // LogicalKeywordName select a computed value, using the same subject and file-name
              // rules as the short name. Any other name clears the line.
              key = keywords.FirstOrDefault(key1 => key1.KeywordDef.ID.Equals(mLine.KeywordID));
              if (key != null)
              {
                mLine.Value = key != null ? key.KeywordValue : string.Empty;
              }
              else
              {
                switch (mLine.LogicalKeywordName)
                {
                  case "E-Mail.Betreff":
                    var msgSubjekt = string.Empty;

                    // OUTLOOK
                    if (ReadMsgInfos(reference.Filename, out msgSubjekt))
                    {
                      mLine.Value = msgSubjekt;
                    }
                    else
                    {
                      // TOBIT Software Link
                      if (ReadTobitSoftwareLinkInfos(reference.Filename, out msgSubjekt))
                      {
                        mLine.Value = msgSubjekt;
                      }
                      else
                      {
                        mLine.Value = string.Empty;
                      }
                    }
                    break;
                  case "Datei.Dateiname":
                    mLine.Value = Path.GetFileNameWithoutExtension(reference.Filename);
                    break;
                  default:
                    mLine.Value = string.Empty;
                    break;
                }
              }

            }
            catch (Exception e)
            {
              FLogger.Error(string.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", mLine.KeywordID), e);
              mLine.Value = string.Empty;
            }

            FLogger.InfoFormat("Maske: Feld={0}, Wert={1}, Name={2}", i, mLine == null ? string.Empty : mLine.Value, (key != null) ? key.KeywordName : string.Empty);
          }
        }

        // Referenzen
        var refNo = -1;
        // refNo and levelNo start at -1 and are incremented before use, so the log output counts
        // references and levels from 0.
        foreach (Reference reference1 in FSerialDocumentConfig.References)
        {
          refNo++;

          var levelNo = -1;
          foreach (Level pLevel in reference1.LevelList)
          {
            levelNo++;
            if (pLevel != null)
            {
              // Levels with UseMask get their own mask lines filled by keyword ID before the
              // level's path parts are handled.
              if (pLevel.UseMask)
              {
                // The bound is inclusive, like the main mask loop above, so the field at index
                // MaxFieldNo is filled for path masks too.
                for (int i = 0; i <= ELOController.MaxFieldNo; i++)
                {
                  MaskLine mPfadLine = pLevel.Mask.MaskLinesList[i];
                  if (mPfadLine != null)
                  {
                    DmsKeyword key = null;

                    try
                    {
                      // Unlike the main mask, a missing keyword here throws from First and simply
                      // clears the line, with no LogicalKeywordName fallback. key then stays null,
                      // so the log shows an empty name.
                      key = keywords.First(key1 => key1.KeywordDef.ID.Equals(mPfadLine.KeywordID));
                      mPfadLine.Value = key != null ? key.KeywordValue : string.Empty;
                    }
                    catch (Exception)
                    {
                      mPfadLine.Value = string.Empty;
                    }

                    FLogger.Info(string.Format("Ablagepfadmaske: Referenz={0}, Level={1}, Feld={2}, Wert={3}, Name={4}", refNo, levelNo, i, mPfadLine.Value, key != null ? key.KeywordName : string.Empty));
                  }
                }
              }

              // Path parts follow the same rules as the short-name parts: empty variable parts
              // come from the keyword whose ID is Typ, and filled ones are recomputed from
              // CobraName.
              for (int i = 0; i < pLevel.PartsCount; i++)
              {
                LevelPart levelPart = pLevel.GetLevelPart(i);

                if ((levelPart != null) && levelPart.TypIsVar)
                {
                  // A whitespace-only value counts as filled here and goes to the CobraName
                  // switch, whereas the short-name loop treats such a value as empty.
                  if ((levelPart.Value == null) || (levelPart.Value.Equals(string.Empty)))
                  {
                    DmsKeyword key = null;
                    try
                    {
                      key = keywords.First(key1 => key1.KeywordDef.ID.Equals(levelPart.Typ));
                    }
                    catch (Exception e)
                    {
                      FLogger.Error(string.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", levelPart.Typ), e);
                      key = null;
                    }

                    levelPart.Value = key != null ? key.KeywordValue : string.Empty;
                    FLogger.Info(string.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={4}", refNo, levelNo, i, levelPart.Value, key != null ? key.KeywordName : string.Empty));
                  }
                  else
                  {
                    switch (levelPart.CobraName)
                    {
                      case "Datum.Jahr":
                        levelPart.Value = DateTime.Now.Year.ToString();
                        break;
                      case "Datum.Monat":
                        levelPart.Value = DateTime.Now.Month.ToString("D2");
                        break;
                      case "Datum.Tag":
                        levelPart.Value = DateTime.Now.Day.ToString("D2");
                        break;
                      case "Datum.Ablagedatum":
                        levelPart.Value = FSerialDocumentConfig.Mask.ArcDate.ToShortDateString();
                        break;
                      case "Datum.Dokumentendatum":
                        levelPart.Value = FSerialDocumentConfig.Mask.DocDate.ToShortDateString();
                        break;
                      case "Datum.Dokumentendatum.Jahr":
                        levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Year.ToString();
                        break;
                      case "Datum.Dokumentendatum.Monat":
                        levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Month.ToString("D2");
                        break;
                      case "Datum.Dokumentendatum.Tag":
                        levelPart.Value = FSerialDocumentConfig.Mask.DocDate.Day.ToString("D2");
                        break;
                      case "E-Mail.Betreff":
                        levelPart.Value = string.Empty;
                        var msgSubjekt = string.Empty;

                        // OUTLOOK
                        if (ReadMsgInfos(reference.Filename, out msgSubjekt))
                        {
                          levelPart.Value = msgSubjekt;
                        }
                        else
                        {
                          // TOBIT Software Link
                          if (ReadTobitSoftwareLinkInfos(reference.Filename, out msgSubjekt))
                          {
                            levelPart.Value = msgSubjekt;
                          }
                          else
                          {
                            levelPart.Value = string.Empty;
                          }
                        }
                        break;
                      case "Datei.Dateiname":
                        levelPart.Value = Path.GetFileNameWithoutExtension(reference.Filename);
                        break;
                      default:
                        levelPart.Value = string.Empty;
                        break;
                    }

                    FLogger.Info(string.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={4}", refNo, levelNo, i, levelPart.Value, levelPart.CobraName));
                  }
                }
                else
                {
                  if (levelPart != null)
                    FLogger.Info(string.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={3}", refNo, levelNo, i, levelPart.Value));
                }
              }
            }
          }
        }

        // Reached only when no exception escaped the sections above.
        result = true;
      }
      catch (Exception e)
      {
        FLogger.Fatal("Es ist ein unerwarteter Fehler beim Füllen der Verschlagwortungsinformationen aufgetreten.", e);
      }
      
      return result;
    }

    /// <summary>
    /// Liest die DocumentReference eines Seriendokuments, welches vor als Vorlage genutzt wird.
    /// </summary>
    /// <param name="documentItem">DocumentItem eines vorhandenen Dokuments</param>
    /// <returns>Gibt die einem Seriendokument zugewiesene Referenz 'DocumentReference' zurück</returns>
    public IDocumentReference GetReference(DocumentItem documentItem)
    {
      IDocumentReference documentReference = null;
      
      try
      {
        // Das Objekt holen ..
        int  id = int.MinValue;
        // documentItem must be non-null. A null item throws into the catch, and the caller then
        // receives an empty reference.
        if (FELOController.FindDocument(documentItem.Identifier, out id))
        {
          // ... den Link auslesen
          string fileName = string.Empty;
          // GetDocumentFile supplies the path of the stored file, which becomes Filename. The
          // identifier is carried over, so a later AssignDocument with this reference takes the
          // existing-reference branch.
          if (FELOController.GetDocumentFile(id, out fileName))
          {
            documentReference = new DocumentReference()
              {
                Filename = fileName, 
                Identifier = documentItem.Identifier
              };
          }
          else
            FLogger.Error("Es ist ein Fehler beim Auslesen des Links des Dokuments aufgetreten.");
        }
        else
          FLogger.Error(string.Format("Die Referenz konnte nicht ausgelesen werden, da das Dokument {0} nicht gefunden werden konnte.", documentItem.Identifier));
      }
      catch (Exception e)
      {
        FLogger.Error("Es ist ein unerwarteter Fehler beim Auslesen der Serienmailreferenz aufgetreten.", e);
      }
      finally
      {
        // The method never returns null. On any failure the user is told, and an empty reference
        // is returned instead.
        if (documentReference == null)
        {
          MessageBox.Show("Es ist ein Fehler beim Auslesen der Serienbriefvorlage aufgetreten.");

          documentReference = CreateEmptyDocumentReference();
        }
      }

      return documentReference;
    }

    /// <summary>
    /// Erzeugt eine leere Referenz
    /// </summary>
    /// <returns>LEere Referenz</returns>
    private static IDocumentReference CreateEmptyDocumentReference()
    {
      // Both fields are empty strings rather than null, so callers can call Equals or
      // IsNullOrWhiteSpace on them. AssignDocument treats such a reference as having no template.
      DocumentReference result = new DocumentReference()
      {
        Filename = string.Empty,
        Identifier = string.Empty
      };

      return result;
    }

    /// <summary>
    /// Kopiert das Seriendokument in das cobra-Verzeichnis
    /// </summary>
    /// <param name="reference">Referenz auf das Seriendokument</param>
    /// <param name="destinationPath">Zielverzeichnis</param>
    /// <returns>Gibt true/false für OK/Fehler zurück</returns>
    public bool CopyReference(IDocumentReference reference, string destinationPath)
    {
      bool result = false;

      try
      {
        // Zielpfad zusammenstellen
        var ziel = destinationPath;

        // A missing trailing backslash is added, e.g. a directory Ziel becomes Ziel\ before the
        // file name is appended.
        if (!ziel.EndsWith(@"\"))
          ziel += @"\";

        ziel += Path.GetFileName(reference.Filename);
        // File.Copy without overwrite throws IOException when the target file already exists. That
        // case is reported like any other failure.
        File.Copy(reference.Filename, ziel);

        result = true;
      }
      catch (Exception e)
      {
        FLogger.Error(string.Format("Es ist ein unerwarteter Fehler beim Kopieren der Datei {0} in das Verzeichnis {1} aufgetreten.", reference.Filename, destinationPath), e);
        MessageBox.Show("Die Serienmaildatei konnte nicht in das cobra-Verzeichnis kopiert werden.");
        // The catch shows its own message and returns false directly, so the check below is not
        // reached on this path.
        return result;
      }

      if (!result)
        MessageBox.Show("Es ist ein Fehler beim Kopieren der Seriendokumentdateien aufgetreten.");

      return result;
    }

  }
}
