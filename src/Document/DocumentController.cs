/*
 * Files documents into an ELO archive and reads them back for the document fields of the host
 * application. It can add a file from disk or from the ELO postbox, change an archived document's
 * keywords, read its metadata, delete it by configuration, and check it out for preview. Each
 * operation first looks up a Classification configured for the document field's id in
 * FProviderSettings. Adding a document and changing its keywords both run FillDocValues, which
 * copies keyword values into that classification before FELOController.DoArchive is called.
 * Reading, changing and checking out first resolve the identifier to an object id with
 * FindDocument and then check the ACL flags. Failures are mostly logged through FLogger and turned
 * into empty items, null or false, and some paths also show a message box.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Cobra.Common;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using velneVo.ELO;

namespace velneVo.Document
{
	/// <summary>
	/// Declares no fields of its own. Every public method reads the field configuration again on
	/// each call.
	/// </summary>
	internal class DocumentController : LogicController
	{
		/// <summary>
		/// Fills the classification in place, in this order: dates, memo, short name parts, hidden
		/// address reference, mask lines, then each reference's level masks and path parts. It
		/// returns false only when docValues is null. Any later exception is logged as fatal and
		/// the method still returns true, so a fill that stopped partway also reports true.
		/// </summary>
		private bool FillDocValues(IEnumerable<DmsKeyword> keywords, velneVo.ELO.Classification docValues, DateTime docDate, string filename)
		{
			FLogger.Info("Fülle Verschlagwortungsinformationen");

			try
			{
				if (docValues == null)
					return false;

				// DocDate starts as the passed date and is replaced only if the doc-date keyword
				// parses below. ArcDate is the current time. The date-based short name and path
				// parts read both values later, so they must be set before those loops.
				docValues.Mask.DocDate = docDate;
				docValues.Mask.ArcDate = DateTime.Now;

				// Dokumentendatum-Feld belegen
				if (docValues.Mask.DocDateField != null)
				{
					MaskLine docDateMaskLine = docValues.Mask.DocDateField;
					if (docDateMaskLine != null)
					{
						DmsKeyword key = null;
						try
						{
							// First throws when no keyword has the mask line's id. The empty catch
							// then leaves the line's value untouched and DocDate at the passed
							// date, and the log shows an empty name.
							key = keywords.First(key1 => key1.KeywordDef.ID.Equals(docDateMaskLine.KeywordID));

							if (key != null)
							{
								docDateMaskLine.Value = key.KeywordValue;
							}
							else
							{
								docDateMaskLine.Value = "";
							}

							// Expects the keyword value to hold the year at positions 0–3, the
							// month at 5–6 and the day at 8–9, as in yyyy-MM-dd. A shorter or
							// non-numeric value throws and is swallowed. DocDate then keeps its
							// earlier value, while the mask line keeps the raw text already
							// assigned.
							docValues.Mask.DocDate = new DateTime(int.Parse(key.KeywordValue.Substring(0, 4)), int.Parse(key.KeywordValue.Substring(5, 2)), int.Parse(key.KeywordValue.Substring(8, 2)));
						}
						catch (Exception ex)
						{
						}

						string keyName = "";
						if (key != null)
							keyName = key.KeywordName;
						else
							keyName = "";
						FLogger.Info(string.Format("DocDate: Wert={0}, Name={1}", docDateMaskLine.Value, keyName));
					}
				}

				// The memo lookup uses FirstOrDefault, so a missing keyword clears the memo field
				// instead of throwing. A null MemoField would throw into the outer catch and end
				// the whole fill.
				if (docValues.Mask.WriteMemoText)
				{
					DmsKeyword key = keywords.FirstOrDefault(key1 => key1.KeywordDef.ID.Equals(docValues.Mask.MemoField.KeywordID));
					if (key != null)
					{
						docValues.Mask.MemoField.Value = key.KeywordValue;
					}
					else
					{
						docValues.Mask.MemoField.Value = "";
					}
					string keyName = "";
					if (key != null)
						keyName = key.KeywordName;
					else
						keyName = "";
					FLogger.Debug("Memofeld: Wert=" + docValues.Mask.MemoField.Value + ", Name=" + keyName);
				}

				// Makes the short name be built from its parts instead of one fixed value.
				docValues.KurzBez.UseOneValue = false;
				docValues.KurzBez.OneValue = "";

				// Kurzbezeichnung belegen
				for (int ix = 0; ix < docValues.KurzBez.PartsCount; ix++)
				{
					LevelPart lp = docValues.KurzBez.GetLevelPart(ix);
					// Only variable parts are filled; fixed parts are just logged.
					if (lp != null && lp.TypIsVar)
					{
						// An empty variable part is filled from the keyword whose definition id
						// equals the part's Typ. A missing keyword is caught and leaves the part
						// empty, so the loop goes on to the next part.
						if (null == lp.Value || lp.Value.Equals(string.Empty))
						{
							DmsKeyword key = null;
							try
							{
								key = keywords.First(key1 => key1.KeywordDef.ID.Equals(lp.Typ));
							}
							catch (Exception ex)
							{
								FLogger.Error("Das DmsKeyword mit der ID " + lp.GetType().ToString() + " konnte nicht gefunden werden.", ex);
								key = null;
							}

							if (key != null)
							{
								lp.Value = key.KeywordValue;
							}
							else
							{
								lp.Value = "";
							}
							string keyName = "";
							if (key != null)
								keyName = key.KeywordName;
							FLogger.Info("Kurzbezeichnung: Level=" + ix.ToString() + ", Wert=" + lp.Value + ", Name=" + keyName);
						}
						else
						{
							// A part that already has a value is recomputed according to its
							// CobraName, and names not listed keep their value. D2 pads to two
							// digits, so month 4 becomes "04". The year is written unpadded, and
							// short date strings follow the current culture.
							switch (lp.CobraName)
							{
								case "Datum.Jahr":
									lp.Value = DateTime.Now.Year.ToString(); break;
								case "Datum.Monat":
									lp.Value = DateTime.Now.Month.ToString("D2"); break;
								case "Datum.Tag":
									lp.Value = DateTime.Now.Day.ToString("D2"); break;
								case "Datum.Ablagedatum":
									lp.Value = docValues.Mask.ArcDate.ToShortDateString(); break;
								case "Datum.Dokumentendatum":
									lp.Value = docValues.Mask.DocDate.ToShortDateString(); break;
								case "Datum.Dokumentendatum.Jahr":
									lp.Value = docValues.Mask.DocDate.Year.ToString(); break;
								case "Datum.Dokumentendatum.Monat":
									lp.Value = docValues.Mask.DocDate.Month.ToString("D2"); break;
								case "Datum.Dokumentendatum.Tag":
									lp.Value = docValues.Mask.DocDate.Day.ToString("D2"); break;
								// The subject is read from the file as a message first, then
								// through ReadTobitSoftwareLinkInfos. If neither succeeds, the
								// part is empty.
								case "E-Mail.Betreff":
									lp.Value = "";
									string tmpValue = "";
									if (ReadMsgInfos(filename, out tmpValue))
									{
										lp.Value = tmpValue;
									}
									else if ( ReadTobitSoftwareLinkInfos( filename, out tmpValue ) )
										{
										lp.Value = tmpValue;
										}
										else
										{
										lp.Value = "";
										}
									break;
								case "Datei.Dateiname":
									lp.Value = Path.GetFileNameWithoutExtension(filename);
									break;
							}

							FLogger.Info("Kurzbezeichnung: Level=" + ix + ", Wert=" + lp.Value + ", Name=" + lp.CobraName);
						}
					}
					else
					{
						if (lp != null)
						{
							FLogger.Info("Kurzbezeichnung: Level=" + ix.ToString() + ", Wert=" + lp.Value + ", Name=" + lp.Value);
						}
					}
				}

				DmsKeyword addID = null;
				try
				{
					// Upper-casing makes the name match case-insensitive, so "Adressen.ID" and
					// "ADRESSEN.ID" both match. A keyword with a null name would throw here; that
					// is logged and HiddenText is then cleared.
					addID = keywords.FirstOrDefault(key1 => key1.KeywordName.ToUpper().Equals("ADRESSEN.ID"));
				}
				catch (System.Exception ex)
				{
					FLogger.Error("Das DmsKeyword mit der Bezeichnung 'Adressen.ID' konnte nicht gefunden werden.", ex);
				}

				if (null != addID)
				{
					// Puts the address id into a back-reference string that ends in two pipes: id
					// 42 gives the fixed prefix followed by "42||". Without the keyword HiddenText
					// is emptied, so no reference from an earlier fill remains.
					docValues.Mask.HiddenText = "AdrID=cobra://goto/addresses/id=" + addID.KeywordValue + "||";
				}
				else
				{
					docValues.Mask.HiddenText = "";
				}

				// Maske belegen
				for (int j = 0; j < ELOController.MaxFieldNo; j++)
				{
					MaskLine ml = docValues.Mask.MaskLinesList[j];
					if (ml != null)
					{
						DmsKeyword key = null;
						try
						{
							// A keyword match always wins. Only when none matches does the line's
							// logical name supply a value, and logical names not listed keep the
							// line's previous value.
							key = keywords.FirstOrDefault(key1 => key1.KeywordDef.ID.Equals(ml.KeywordID));
							if (key != null)
							{
								if (key != null)
								{
									ml.Value = key.KeywordValue;
								}
								else
								{
									ml.Value = "";
								}
							}
							else
							{
								switch (ml.LogicalKeywordName)
								{
									// Unlike short name and path parts, mask lines try only
									// ReadMsgInfos for the subject.
									case "E-Mail.Betreff":
										string tmpValue = "";
										if (ReadMsgInfos(filename, out tmpValue))
										{
											ml.Value = tmpValue;
										}
										else
										{
											ml.Value = "";
										}
										break;
									case "Datei.Dateiname":
										ml.Value = Path.GetFileNameWithoutExtension(filename);
										break;
								}
							}
						}
						catch (Exception exception)
						{
							// A failure in one line clears only that line, and the loop moves on
							// to the next field.
							ml.Value = "";
						}
						string keyName = "";
						if (key != null)
							keyName = key.KeywordName;
						else
							keyName = "";
						FLogger.Info(string.Format("Maske: Feld={0}, Wert={1}, Name={2}", j, ml.Value, keyName));
					}
				}

				// Referenz- und Ablagestruktur belegen

				int numref = 0;
				// numref and levelcounter are used only in log messages. levelcounter also
				// advances past null levels, so logged indexes match positions in the list.
				foreach (Reference refe in docValues.References)
				{
					int levelcounter = 0;
					foreach (Level lvl in refe.LevelList)
					{
						if (lvl != null)
						{
							// Arbeitsmaske belegen

							if (lvl.UseMask)
							{
								// Level masks use First, so an id with no keyword throws and the
								// catch clears the line. Unlike the document mask, there is no
								// fallback by logical name here.
								for (int j = 0; j < ELOController.MaxFieldNo; j++)
								{
									MaskLine ml2 = lvl.Mask.MaskLinesList[j];
									if (ml2 != null)
									{
										DmsKeyword key = null;
										try
										{
											key = keywords.First(key1 => key1.KeywordDef.ID.Equals(ml2.KeywordID));

											if (key != null)
											{
												ml2.Value = key.KeywordValue;
											}
											else
											{
												ml2.Value = "";
											}
										}
										catch (Exception exception)
										{
											ml2.Value = "";
											key = null;
										}

										FLogger.Info("Ablagepfadmaske: Referenz=" + numref.ToString() + ", Level=" + levelcounter.ToString() + ", Feld=" + j.ToString() + ", Wert=" + ml2.Value + ", Name=" + (key != null ? key.KeywordName : string.Empty));
									}
								}
							}

							// Folgestruktur belegen

							for (int i = 0; i < lvl.PartsCount; i++)
							{
								LevelPart lp = lvl.GetLevelPart(i);
								if (lp != null && lp.TypIsVar)
								{
									// Same rule as for the short name: empty variable parts come
									// from the keyword with id Typ, and filled parts are
									// recomputed by their CobraName.
									if ((null == lp.Value) || (lp.Value.Equals("")))
									{
										DmsKeyword key = null;
										try
										{
											key = keywords.First(key1 => key1.KeywordDef.ID.Equals(lp.Typ));

										}
										catch (Exception ex)
										{
											FLogger.Error("Das DmsKeyword mit der ID " + lp.Typ.ToString() + " konnte nicht gefunden werden.", ex);
											key = null;
										}

										if (key != null)
										{
											lp.Value = key.KeywordValue;
										}
										else
										{
											lp.Value = "";
										}
										FLogger.Info("Ablagepfad: Referenz=" + numref.ToString() + ", Level=" + levelcounter.ToString() + ", Part=" + i.ToString() + ", Wert=" + lp.Value + ", Name=" + (key != null ? key.KeywordName : ""));
									}
									else
									{
										switch (lp.CobraName)
										{
											case "Datum.Jahr":
												lp.Value = DateTime.Now.Year.ToString(); break;
											case "Datum.Monat":
												lp.Value = DateTime.Now.Month.ToString("D2"); break;
											case "Datum.Tag":
												lp.Value = DateTime.Now.Day.ToString("D2"); break;
											case "Datum.Ablagedatum":
												lp.Value = docValues.Mask.ArcDate.ToShortDateString(); break;
											case "Datum.Dokumentendatum":
												lp.Value = docValues.Mask.DocDate.ToShortDateString(); break;
											case "Datum.Dokumentendatum.Jahr":
												lp.Value = docValues.Mask.DocDate.Year.ToString(); break;
											case "Datum.Dokumentendatum.Monat":
												lp.Value = docValues.Mask.DocDate.Month.ToString("D2"); break;
											case "Datum.Dokumentendatum.Tag":
												lp.Value = docValues.Mask.DocDate.Day.ToString("D2"); break;
											// The subject comes from the message file first, then
											// from the Tobit link info, and is otherwise empty.
											case "E-Mail.Betreff":
												FLogger.Debug("Read E-Mail Subject");
												lp.Value = "";
												string tmpValue = "";
												FLogger.Debug( "Read E-Mail Subject from msg" );
												if (ReadMsgInfos(filename, out tmpValue))
												{
													FLogger.Debug( "Read E-Mail Subject from msg done" );
													lp.Value = tmpValue; 
												}
												else
												{
												FLogger.Debug( "Read E-Mail from Tobit" );
												if ( ReadTobitSoftwareLinkInfos( filename, out tmpValue ) )
													{
													FLogger.Debug( "Read E-Mail Subject from Tobit done: " + tmpValue ); 
													lp.Value = tmpValue;
													}
													else
													{
													FLogger.Debug( "Read E-Mail Subject no Tobit" );
													lp.Value = "";
													}
												}
												break;
											case "Datei.Dateiname":
												lp.Value = Path.GetFileNameWithoutExtension(filename);
												break;
										}

										FLogger.Info("Ablagepfad: Referenz=" + numref.ToString() + ", Level=" + levelcounter + ", Part=" + i + ", Wert=" + lp.Value + ", Name=" + lp.CobraName);
									}
								}
								else
								{
									if (lp != null)
									{
										FLogger.Info("Ablagepfad: Referenz=" + numref.ToString() + ", Level=" + levelcounter + ", Part=" + i + ", Wert=" + lp.Value + ", Name=" + lp.Value);
									}
								}
							}
						}
						levelcounter++;
					}
					numref++;
				}
			}
			catch (Exception ex)
			{
				FLogger.Fatal("Es ist ein unerwarteter Fehler beim Füllen der Verschlagwortungsinformationen aufgetreten.", ex);
			}
			return true;
		}

		/// <summary>
		/// Archives a file into ELO under the classification configured for documentField. Without
		/// a file name, the first selected postbox entry is used, and its object id decides which
		/// DoArchive overload runs. Successful paths return documentItem directly. Reaching the end
		/// with result still null therefore always means failure, and the user gets a message box
		/// and an empty item.
		/// </summary>
		public DocumentItem AddDocument(string fileName, FieldInfo documentField, IEnumerable<DmsKeyword> keywords)
		{
			DocumentItem result = null;

			try
			{
				// A failed license check returns an empty item without the message box shown for
				// later failures.
				if (!CheckLicense(FELOController.isProf))
					return CreateEmptyDocumentItem();
				// int.MinValue means "no postbox object". It stays so when a file name is passed
				// in, and later selects the file-based archive path.
				int objId = int.MinValue;
				if (string.IsNullOrWhiteSpace(fileName))
				{
					if (!FELOController.GetFirstSelectedPostboxFile(out fileName, out objId))
					{
						FLogger.Error("Fehler beim Auslesen des ersten Postboxeintrags.");
						return CreateEmptyDocumentItem();
					}
				}

				DocumentItem documentItem = new DocumentItem();

				documentItem.Provider = FProviderName;

				try
				{
					// A failure to read the timestamps is only logged; archiving goes on with the
					// item's default dates.
					documentItem.DateCreate = File.GetCreationTime(fileName);
					documentItem.DateModified = File.GetLastWriteTime(fileName);
				}
				catch (System.Exception ex)
				{
					FLogger.Error("Das Erstell- und Änderungsdatum der Originaldatei konnte nicht gelesen werden.", ex);
				}
				documentItem.HasDocumentReference = false;

				string ident = "";
				string caption = "";
				velneVo.ELO.Classification docValues;

				if (FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(documentField.ID, out docValues))
				{

					// The file's last write time serves as the default document date. A false
					// result here can only mean a null configuration.
					if (FillDocValues(keywords, docValues, File.GetLastWriteTime(fileName), fileName))
					{
						if (objId.Equals(int.MinValue))
						{
							// Archives from the file path with int.MinValue as object id. If
							// configured, the original is then removed through
							// FELOController.DoDelete. A failed delete is logged at info level and
							// the archived item is still returned.
							if (FELOController.DoArchive(fileName, int.MinValue, docValues, out ident, out caption))
							{
								documentItem.Identifier = ident;
								documentItem.Caption = caption;
								documentItem.DocumentSuffix = Path.GetExtension(fileName);
								if (docValues.DeleteDocumentOnAdd)
								{
									try
									{
										FELOController.DoDelete(fileName);
									}
									catch (System.Exception ex)
									{
										FLogger.Info("Das Original Dokument konnte nicht gelöscht werden. Es wurde aber in ELO abgelegt.", ex);
									}
								}
								return documentItem;
							}

							FLogger.Error("Es ist ein Fehler beim Ablegen des Dokuments " + fileName + " in ELO aufgetreten.");
						}
						else
						if (FELOController.DoArchive(objId, docValues, out ident, out caption))
						{
							// On the postbox path the existing object is archived by its id, and
							// the local file is removed with File.Delete, not DoDelete.
							documentItem.Identifier = ident;
							documentItem.Caption = caption;
							documentItem.DocumentSuffix = Path.GetExtension(fileName);
							if (docValues.DeleteDocumentOnAdd)
							{
								try
								{
									File.Delete(fileName);
								}
								catch (System.Exception ex)
								{
									FLogger.Info("Das Original Dokument konnte nicht gelöscht werden. Es wurde aber in ELO abgelegt.", ex);
								}
							}
							return documentItem;
						}
						else
						{
							FLogger.Error("Es ist ein Fehler beim Ablegen des Postboxdokuments in ELO aufgetreten.");
						}
					}
					else
					{
						FLogger.Error("Es ist ein Fehler beim Auslesen der cobra-Verschlagwortung für das Dokument " + fileName + " aufgetreten.");
					}
				}
				else
				{
					FLogger.Error("Für das Dokumentenfeld " + documentField.ID.ToString() + " konnte Konfiguration gefunden werden. Das Dokument wurde daher nicht in ELO gespeichert.");
				}
			}
			catch (System.Exception ex)
			{
				FLogger.Fatal("Es ist ein unerwarteter Fehler bei der Ablage des Dokuments " + fileName + " aufgetreten.", ex);
			}

			// Reached only after a config lookup, fill, archive or unexpected failure; the license
			// and postbox failures returned earlier.
			if (result == null)
			{
				MessageBox.Show("Bei der Ablage des Dokuments ist ein Fehler aufgetreten.");
				return CreateEmptyDocumentItem();
			}

			return result;
		}

		/// <summary>
		/// Deletes only when the field's configuration has DeleteDocumentsOnEntry set, passing the
		/// identifier to the single-argument DeleteDocument. Otherwise it returns silently; a
		/// missing configuration is logged and nothing is deleted.
		/// </summary>
		public void DeleteDocument(string identifier, int fieldID)
		{
			velneVo.ELO.Classification docValues = null;
			if (FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(fieldID, out docValues))
			{
				if (docValues != null && docValues.DeleteDocumentsOnEntry)
				{
					DeleteDocument(identifier);
				}
			}
			else
			{
				FLogger.Error("Für das Dokumentenfeld " + fieldID.ToString() + " konnte keine Konfiguration gefunden werden. Das Dokument " + identifier + " wurde daher nicht gelöscht.");
			}
		}

		/// <summary>
		/// Returns null when the identifier cannot be resolved or the ACL reports an error. Returns
		/// an empty item when read permission is missing or the values cannot be read, and a filled
		/// item otherwise.
		/// </summary>
		public DocumentItem GetDocument(string identifier)
		{
			DocumentItem result = CreateEmptyDocumentItem();

			int objId = int.MinValue;
			if (!FELOController.FindDocument(identifier, out objId))
			{
				FLogger.Error("Das Dokument " + identifier + ", zu dem die Werte ausgelesen werden sollten, konnte nicht gefunden werden.");
				return null;
			}

			Acl acl = FELOController.CheckACL(objId);

			// Error is checked before Read, so an ACL carrying both flags counts as an error.
			if (acl.HasFlag(Acl.Error))
			{
				FLogger.Error("Es ist ein Fehler beim Lesen der Berechtigungen des Dokuments " + identifier + " aufgetreten.");
				return null;
			}

			if (acl.HasFlag(Acl.Read))
			{
				velneVo.ELO.Mask objMask = new velneVo.ELO.Mask();

				if (FELOController.ReadDocumentValues(objId, objMask))
				{
					DocumentItem di = new DocumentItem();

					di.Identifier = identifier;
					di.HasDocumentReference = false;
					di.DocumentSuffix = objMask.FileSuffix;
					di.Caption = objMask.Subject;
					// The archive's document date becomes the item's creation date and its archive
					// date the modification date.
					di.DateCreate = objMask.DocDate;
					di.DateModified = objMask.ArcDate;
					di.Provider = FProviderName;

					return di;

				}
				else
				{
					FLogger.Error("Die Werte des Dokuments " + identifier + " konnten nicht gelesen werden.");
				}
			}
			else
			{
				FLogger.Error("Aufgrund fehlender Berechtigungen konnte die Verschlagwortung des Dokuments " + identifier + " nicht gelesen werden.");
			}

			return result;

		}

		/// <summary>
		/// Re-keywords an existing archive object. It resolves the id, requires Edit permission,
		/// refills the field's classification from the keywords of the field's first
		/// keyword-definition entry, and re-archives by object id with an empty file name. Only the
		/// caption is written back to document. All exceptions, including an empty
		/// KeywordDefFieldInfos, are logged and swallowed.
		/// </summary>
		public void ChangeDocumentKeyword(FieldInfo field, DocumentItem document, DmsKeyword newKeyword)
		{
			try {
			int objId = int.MinValue;
			if (!FELOController.FindDocument(document.Identifier, out objId))
			{
				FLogger.Error("Das Dokument " + document.Identifier + ", dessen Verschlagwortung geändert werden sollte, konnte nicht gefudnen werden.");
				return;
			}

			Acl acl = FELOController.CheckACL(objId);

			if (acl.HasFlag(Acl.Error))
			{
				FLogger.Error("Es ist ein Fehler beim Lesen der Berechtigungen des Dokuments " + document.Identifier + " aufgetreten.");
				return;
			}

			if (acl.HasFlag(Acl.Edit))
			{
				velneVo.ELO.Classification docValues = null;

				if (FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(field.ID, out docValues))
				{
					if (docValues != null)
					{
						// With an empty file name, "Datei.Dateiname" parts come out empty through
						// Path.GetFileNameWithoutExtension. The item's stored modified date serves
						// as the default document date.
						if (FillDocValues(field.KeywordDefFieldInfos.First().DmsKeywords, docValues, document.DateModified, ""))
						{
							string ident = "";
							string caption = "";
							if (FELOController.DoArchive("", objId, docValues, out ident, out caption))
							{
								document.Caption = caption;
							}
							else
							{
								FLogger.Error("Es ist ein Fehler beim Neuverschlagworten des Dokuments " + document.Identifier + " in ELO aufgetreten.");
							}
						}
						else
						{
							FLogger.Error("Die Werte des Dokuments " + document.Identifier + " konnten nicht gelesen werden.");
						}
					}
					else
					{
						FLogger.Error("Es ist ein Fehler beim Auslesen der Konfiguration für das Dokumentenfeld " + field.ID.ToString() + " aufgetreten.");
					}
				}
				else
				{
					FLogger.Error("Für das Dokumentenfeld " + field.ID.ToString() + " konnte Konfiguration gefunden werden. Die Dokumente werden daher nicht gelöscht.");
				}
			}
			else
			{
				FLogger.Error("Aufgrund fehlender Berechtigungen konnte die Verschlagwortung des Dokuments " + document.Identifier + " nicht geändert werden.");
			}
			}
			catch (System.Exception ex)
			{
				FLogger.Error("Es ist ein unerwarteter Fehler beim Ändern der Verschlagwortung des Dokuments " + document.Identifier + " aufgetreten.", ex);
			}
		}

		/// <summary>
		/// Returns false only when the field's configuration has ExternalFromPostbox set and the
		/// user answers Yes to taking the selected postbox document. A No answer, a configuration
		/// without that flag, or a missing configuration all return true.
		/// </summary>
		public bool RequiresExternalFromPostbox(FieldInfo documentField)
		{
			velneVo.ELO.Classification cls;

			if (FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(documentField.ID, out cls))
			{
				if (cls.ExternalFromPostbox)
				{
					DialogResult answer = MessageBox.Show("Soll das aktuell selektierte Dokument aus der ELO Postbox übernommen werden?", "Externes Dokument", MessageBoxButtons.YesNo);
					if (answer == DialogResult.No)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				FLogger.Error(string.Format("Für das Dokumentenfeld {0} konnte keine Konfiguration gefunden werden. Das Dokument wurde daher nicht in ELO gespeichert.", documentField.ID));
			}

			return true;
		}

		/// <summary>
		/// Checks out the document and passes back the local path for preview. Returns true only
		/// for a non-blank path. A null identifier, an id that cannot be resolved, missing Read
		/// permission, a blank path or an exception all give false.
		/// </summary>
		public bool GetFileName(string identifier, out string filename)
		{
			bool result = false;

			filename = "";

			try
			{
				if (identifier != null)
				{
					int objId = int.MinValue;
					if (!FELOController.FindDocument(identifier, out objId))
					{
						FLogger.Error(string.Format("Das Dokument {0} konnte nicht gefunden werden.", identifier));
						return false;
					}

					Acl acl = FELOController.CheckACL(objId);

					if (acl.HasFlag(Acl.Read))
					{
						filename = FELOController.CheckOutDocument(objId,false);
						if (!string.IsNullOrWhiteSpace(filename))
						{
							result = true;
						}
						else
						{
							FLogger.Error(string.Format("Es ist ein Fehler beim Auschecken des Dokuments {0} aufgetreten.", identifier));
						}
					}
					else
					{
						FLogger.Error(string.Format("Das Dokument {0} konnte aufgrund fehlender Berechtigungen nicht angezeigt werden.", identifier));
					}
				}
			}
			catch (Exception ex)
			{
				FLogger.Error(string.Format("Es ist ein unerwarteter Fehler beim auschecken des Dokuments {0} aufgetreten.", identifier),ex);
			}
			finally
			{
				// The finally runs for every false result, including the early return after a
				// failed lookup, so the user always sees the preview message. The TopMost owner
				// form keeps the box above other windows and is disposed afterwards.
				if (!result)
				{
					Form parentForm = new Form();
					parentForm.TopMost = true;
					using (parentForm)
					{
						MessageBox.Show(parentForm, "Das Dokument konnte nicht zur Vorschau geladen werden.");
					}
				}
			}

			return result;
		}
	}
}
