/*
 * Stores serial-letter master templates in the document archive and links individual letters to
 * them, with one classification object kept in a field as shared working state between steps.
 * AddTemplate and AssignDocument each load the classification for the given document field into
 * FSerialDocumentConfig. FillSerialDocumentData then writes index values into that
 * classification's mask, short-designation parts and target-path references. Only after that do
 * AddMainSerialDocument or AddSerialDocument hand the filled classification to the archive
 * controller. ReplaceDocument adds a new file version to an archived template found by its
 * identifier, while GetReference and CopyReference resolve an archived template to a file and copy
 * it into a folder. Most failures are logged and shown in a message box and return null, false or
 * an empty reference; ReplaceDocument rethrows instead.
 */
using Cobra.Common;
using Cobra.Common.DocumentManagement;
using Cobra.Common.DocumentManagement.Classes;
using velneVo.ELO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace velneVo.SerialDocument
{
	/// <summary>
	/// Relies on members inherited from LogicController: settings, logger, archive controller,
	/// provider name, license check and message-reading helpers. The fields below are per-instance
	/// working state, so interleaved calls on one instance would overwrite each other's
	/// classification and dates.
	/// </summary>
	internal class SerialDocumentController : LogicController
	{
		/// <summary>
		/// Loaded by AddTemplate or AssignDocument and read by every later fill and archive step.
		/// It stays null until one of them finds a configuration, and the fill and archive helpers
		/// refuse to work while it is null.
		/// </summary>
		private Classification FSerialDocumentConfig = null;
		/// <summary>
		/// Creation and last-write times of the file last passed to AddTemplate. AssignDocument
		/// does not reset them, so the DocumentItem it builds carries these values, or the
		/// construction time if AddTemplate never ran. The creation time also seeds the mask's
		/// document date.
		/// </summary>
		private DateTime FSerialCreateDate = DateTime.Now;
		private DateTime FSerialModDate = DateTime.Now;
		private const string FSerialExt = "";

		/// <summary>
		/// Adds the specified template to the document management system.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="documentField">The document field.</param>
		/// <returns></returns>
		public IDocumentReference AddTemplate(string fileName, FieldInfo documentField)
		{
			IDocumentReference resultReference = null;

			try
			{
				// Pflicht-Konfiguration vorhanden? (Ablagepfade)
				if (string.IsNullOrWhiteSpace(this.FProviderSettings.ArchiveSerialMasterDocPath))
				{
					var msg = "Es ist kein Archiv-Ablagepfad für Serienbrief-Hauptdokumente konfiguriert!" + Environment.NewLine + "Die Anlage des Serienbriefes wird abgebrochen!";
					this.FLogger.Error(msg);
					MessageBox.Show(msg, "Fehler",MessageBoxButtons.OK, MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1,MessageBoxOptions.DefaultDesktopOnly);

					// Returning inside the try skips the generic message after the try block, so
					// the user sees only the specific message above.
					return resultReference;
				}
				
				// Konfiguration der Dokumentablage ermitteln
				if (!FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(documentField.ID, out FSerialDocumentConfig))
				{
					FLogger.Error(string.Format("Die Konfiguration des Dokumentenfeldes {0} konnte nicht gefunden werden.", documentField.FullName));
					// This early return also bypasses the closing message box, so a missing
					// configuration is only logged.
					return resultReference;
				}

				// Lizenz prüfen
				if (!CheckLicense(FELOController.isProf))
				{
					// On a failed license check the method returns null without showing the
					// closing message.
					return resultReference;
				}

				// The times are read before filling because FillSerialDocumentData copies the
				// creation time into the mask's document date.
				FSerialCreateDate = File.GetCreationTime(fileName);
				FSerialModDate = File.GetLastWriteTime(fileName);

				// An empty keyword list is passed, so every keyword lookup misses. Keyword-driven
				// fields become empty, while date, subject and file-name values are still derived
				// from the clock, the mask dates and the file itself.
				if (FillSerialDocumentData(new List<DmsKeyword>(), fileName))
				{
					// KurzBez is deleted, recreated and set to one fixed value after the fill,
					// with UseOneValue on. For a template file Brief.dotx, the short designation
					// therefore becomes Serienbrief-Brief.dotx regardless of the parts filled
					// above.
					FSerialDocumentConfig.DeleteKurzBez();
					FSerialDocumentConfig.CreateKurzBez();
					FSerialDocumentConfig.KurzBez.OneValue = string.Format("Serienbrief-{0}", Path.GetFileName(fileName));
					FSerialDocumentConfig.KurzBez.UseOneValue = true;

					// The identifier handed back is the caption the archive returned for the new
					// entry. AssignDocument, ReplaceDocument and GetReference later locate the
					// template through FindDocument with this string.
					var result = AddMainSerialDocument(fileName);
					bool blOK = result.success;
					string identifier = result.identifier;

					// Referenz auslesen
					if (blOK)
					{
						resultReference = new DocumentReference()
						{
							Filename = fileName,
							Identifier = identifier
						};
					}
				}
			}
			catch (Exception ex)
			{
				FLogger.Error("Beim Ablegen der Serienbriefvorlage ist ein unerwarteter Fehler aufgetreten.", ex);
			}

			// Reached only after the path, configuration and license checks passed. The message is
			// shown when filling or archiving failed or threw.
			if (resultReference == null)
			{
				MessageBox.Show("Beim Ablegen der Serienbriefvorlage ist ein unerwarteter Fehler aufgetreten. Das Dokument wurde nicht abgelegt.");
			}

			return resultReference;
		}

		/// <summary>
		/// Assigns the document.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="documentField">The document field.</param>
		/// <param name="keywords">The keywords.</param>
		/// <returns></returns>
		public DocumentItem AssignDocument(IDocumentReference reference, FieldInfo documentField,
			IEnumerable<DmsKeyword> keywords)
		{
			DocumentItem resultItem = null;

			try
			{
				// Null or empty identifiers are rejected. This includes the empty reference that
				// GetReference returns on failure.
				if (reference != null && reference.Identifier != null && !reference.Identifier.Equals(String.Empty))
				{
					// Konfiguration Dokumentenablage ermitteln
					if (
						!FProviderSettings.DocumentConfigurations.TryGetDocumentConfiguration(documentField.ID,
							out FSerialDocumentConfig))
					{
						var msg =
							string.Format("Die Konfiguration des Dokumentenfeldes {0} konnte nicht gefunden werden.",
								documentField.FullName);
						FLogger.Error(msg);
						MessageBox.Show("Es ist ein Fehler bei der Ablage des Seriendokuments aufgetreten: " + msg);
						return resultItem;
					}
					
					// Uses the caller's keywords, plus the reference's file name, which feeds the
					// subject and file-name values. A null keyword sequence makes the fill fail,
					// because its address-ID lookup always runs.
					if (FillSerialDocumentData(keywords, reference.Filename))
					{
						DocumentItem item = null;

						// Archives an entry for the existing template document found by
						// identifier. The item is returned only when the call succeeds and an item
						// was actually produced.
						if (AddSerialDocument(reference.Identifier, out item))
						{
							if (item != null)
								resultItem = item;
							else
								FLogger.Error("Das Dokumentenitem wurde nicht zugewiesen.");
						}
						else
							FLogger.Error("Bei dem Erzeugen der Seriendokumentenreferenz ist ein Fehler aufgetreten.");
					}
					else
						FLogger.Error(
							"Es ist ein Fehler beim Einlesen der Dokumentenverschlagwortung aufgetreten.");
				}
				else
					FLogger.Error(
						"Das Seriendokument konnte nicht referenziert werden, da die Vorlage nicht übergeben wurde.");
			}
			catch (Exception ex)
			{
				FLogger.Error("Es ist ein unerwarteter Fehler bei dem Referenzieren der Serienbriefvorlage aufgetreten.", ex);
			}

			// Every logged failure path above, including a caught exception, ends here with a
			// generic message. Only the missing-configuration path returns earlier with its own
			// message.
			if (resultItem == null)
				MessageBox.Show("Es ist ein Fehler bei der Ablage des Seriendokuments aufgetreten.");

			return resultItem;
		}

		/// <summary>
		/// Replaces the document.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <exception cref="System.Exception">
		/// Bei dem Ersetzen des Haupt-Seriendokumentes {0} in ELO ist ein Fehler aufgetreten. - Die Vorlage konnte nicht zugewiesen werden.
		/// or
		/// Das Haupt-Seriendokument {0} konnte nicht gefunden werden. - Die Vorlage konnte nicht zugewiesen werden.
		/// or
		/// Das Haupt-Seriendokument konnte nicht aktualisiert werden, da die Vorlage nicht übergeben wurde. - Die Vorlage konnte nicht zugewiesen werden.
		/// or
		/// Es ist ein unerwarteter Fehler bei dem Aktualisieren des Haupt-Seriendokumentes aufgetreten. - Die Vorlage konnte nicht zugewiesen werden.
		/// </exception>
		public void ReplaceDocument(IDocumentReference reference, string fileName)
		{
			try
			{
				// Each failure branch throws so the caller learns the template was not replaced.
				// Because the catch rethrows, the specific message reaches the caller unchanged.
				if (reference != null && reference.Identifier != null && !reference.Identifier.Equals(string.Empty))
				{
					// Overwritten by FindDocument and only used when FindDocument reports success.
					int docId = int.MinValue;

					if (FELOController.FindDocument(reference.Identifier, out docId))
					{
						// Adds fileName as a new version of the found document; success needs no
						// further work.
						if (FELOController.AddDocVersion(docId, fileName))
						{ }
						else
						{
							var msg = string.Format(
								"Bei dem Ersetzen des Haupt-Seriendokumentes {0} in ELO ist ein Fehler aufgetreten.",
								reference.Identifier);
							throw new Exception(msg);
						}
					}
					else
						throw new Exception(string.Format("Das Haupt-Seriendokument {0} konnte nicht gefunden werden.",
							reference.Identifier));
				}
				else
					throw new Exception(
						"Das Haupt-Seriendokument konnte nicht aktualisiert werden, da die Vorlage nicht übergeben wurde.");
			}
			catch (Exception ex)
			{
				FLogger.Error("Es ist ein unerwarteter Fehler bei dem Aktualisieren des Haupt-Seriendokumentes aufgetreten.",
					ex);
				// Bare throw keeps the original exception and its stack trace after logging it.
				throw;
			}
		}

		/// <summary>
		/// Adds the serial document.
		/// </summary>
		/// <param name="identification">The identification.</param>
		/// <param name="documentItem">The document item.</param>
		/// <returns></returns>
		private bool AddSerialDocument(string identification, out DocumentItem documentItem)
		{
			var resultBoolean = false;

			documentItem = null;

			try
			{
				// Requires a loaded classification. AssignDocument meets this by loading one just
				// before it calls here.
				if (FSerialDocumentConfig != null && identification != null && !identification.Equals(String.Empty))
				{
					int docId = int.MinValue;

					if (FELOController.FindDocument(identification, out docId))
					{
						string docKZ = string.Empty;

						// Archives under the found document ID using the filled classification;
						// docKZ receives the caption used as the item's Caption.
						if (FELOController.DoArchive(docId, FSerialDocumentConfig, out docKZ))
						{
							// The dates come from the shared fields, not from the archived
							// document, and the suffix is left empty.
							documentItem = new DocumentItem
							{
								Identifier = identification,
								HasDocumentReference = true,
								Caption = docKZ,
								DateCreate = FSerialCreateDate,
								DateModified = FSerialModDate,
								DocumentSuffix = "",
								Provider = FProviderName
							};

							resultBoolean = true;
						}
						else
							FLogger.Error("Bei dem Erstellen der Seriendokumentenreferenz in ELO ist ein Fehler aufgetreten.");
					}
					else
						FLogger.Error(string.Format("Das Haupt-Seriendokument {0} konnte nicht gefunden werden.", identification));
				}
				else
					FLogger.Error("Aufgrund ungültiger Parameter konnte die Seriendokumentenreferenz nicht abgelegt werden.");
			}
			catch (Exception ex)
			{
				FLogger.Error("Es ist ein unerwarteter Fehler bei der Ablage der Seriendokumentenreferenz aufgetreten.", ex);
			}

			// Exceptions are logged and reported as false, with documentItem left null.
			return resultBoolean;
		}

		/// <summary>
		/// Adds the main serial document.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		private (bool success, string identifier) AddMainSerialDocument(string fileName)
		{
			(bool success, string identifier) result = (false,null);

			try
			{
				// Requires a loaded classification and a non-blank file name. AddTemplate
				// satisfies the first by loading the classification beforehand.
				if (FSerialDocumentConfig != null && !string.IsNullOrWhiteSpace(fileName))
				{
					string elo_aufl = string.Empty;
					string masterTemplateCaption = string.Empty;
					// AddTemplate has already checked that this setting is not blank.
					string archivePath = this.FProviderSettings.ArchiveSerialMasterDocPath;

					// Master-Serienbrief ins Archiv ablegen
					if (this.FELOController.DoArchive(archivePath, fileName, int.MinValue, FSerialDocumentConfig, out masterTemplateCaption, out elo_aufl))
					{
						result.success = true;
						// This caption is the template identifier that AssignDocument,
						// ReplaceDocument and GetReference later resolve.
						result.identifier = masterTemplateCaption;
					}
					else
					{
						this.FLogger.Error("Bei der Ablage des Haupt-Seriendokumentes in ELO ist ein Fehler aufgetreten.");
					}
				}
				else
				{
					this.FLogger.Error("Aufgrund ungültiger Parameter konnte die Seriendokumentenreferenz nicht abgelegt werden.");
				}
			}
			catch (Exception ex)
			{
				this.FLogger.Error("Es ist ein unerwarteter Fehler bei der Ablage des Haupt-Seriendokumentes aufgetreten.", ex);
			}

			return result;
		}

		/// <summary>
		/// Fills the serial document data.
		/// </summary>
		/// <param name="keywords">The keywords.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		private bool FillSerialDocumentData(IEnumerable<DmsKeyword> keywords, string fileName)
		{
			// Stays false when the classification is null or any step throws; the callers then
			// skip archiving.
			bool resultBoolean = false;

			try
			{
				#region Maske

				if (FSerialDocumentConfig != null)
				{
					// The default document date is the file creation time. It is overwritten below
					// when a document-date field is configured.
					FSerialDocumentConfig.Mask.DocDate = FSerialCreateDate;
					if (FSerialDocumentConfig.Mask.DocDateField != null)
					{
						var curMaskLine = FSerialDocumentConfig.Mask.DocDateField;

						if (null != curMaskLine)
						{
							DmsKeyword curKeyword = null;
							try
							{
								// The keyword is matched by definition ID. Its value is read at
								// fixed positions: characters 0–3 as year, 5–6 as month and 8–9 as
								// day. A value in the form YYYY-MM-DD therefore parses, whatever
								// the separators are.
								curKeyword = keywords.FirstOrDefault(key => key.KeywordDef.ID.Equals(curMaskLine.KeywordID));

								curMaskLine.Value = curKeyword != null ? curKeyword.KeywordValue : String.Empty;
								// A missing keyword falls back to the current time, not the file
								// creation time. A short or non-numeric value, an invalid date, or
								// a null keyword sequence throws instead, and the catch applies
								// the same fallback with an empty field value.
								FSerialDocumentConfig.Mask.DocDate = curKeyword != null
									? new DateTime(int.Parse(curKeyword.KeywordValue.Substring(0, 4)),
										int.Parse(curKeyword.KeywordValue.Substring(5, 2)),
										int.Parse(curKeyword.KeywordValue.Substring(8, 2)))
									: DateTime.Now;
							}
							catch (Exception)
							{
								curMaskLine.Value = string.Empty;
								FSerialDocumentConfig.Mask.DocDate = DateTime.Now;
							}

							FLogger.InfoFormat("DocDate: Wert={0}, Name={1}", (curMaskLine != null && curMaskLine.Value != null)? curMaskLine.Value : String.Empty, curKeyword != null ? curKeyword.KeywordName : String.Empty);
						}
					}

					// Walks the short-designation parts. Only variable parts are written; the
					// others are just logged.
					for (int lvl = 0; lvl < FSerialDocumentConfig.KurzBez.PartsCount; lvl++)
					{
						LevelPart curPart = FSerialDocumentConfig.KurzBez.GetLevelPart(lvl);

						if (curPart != null && curPart.TypIsVar)
						{
							// An empty part takes the value of the keyword whose definition ID
							// equals the part's Typ. A miss is logged and leaves the part empty.
							if (String.IsNullOrWhiteSpace(curPart.Value))
							{
								DmsKeyword curKeyword = null;
								curKeyword =
									keywords.FirstOrDefault(
										key => key.KeywordDef.ID.Equals(curPart.Typ));
								if (curKeyword == null)
								{
									FLogger.Warn(String.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", curPart.Typ));
								}

								curPart.Value = curKeyword != null ? curKeyword.KeywordValue : String.Empty;
								FLogger.Info(String.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={2}", lvl, curPart.Value, curKeyword != null ? curKeyword.KeywordName : String.Empty));
							}
							else
							{
								#region CobraTypes

								// A part that already has a value is recomputed from its
								// CobraName, and unknown names clear it. Month and day are padded
								// to two digits, so month 3 gives 03, while the year is written as
								// is.
								switch (curPart.CobraName)
								{
									case ("Datum.Jahr"):
										{
											curPart.Value = DateTime.Now.Year.ToString();
											break;
										}

									case ("Datum.Monat"):
										{
											curPart.Value = DateTime.Now.Month.ToString("D2");
											break;
										}

									case ("Datum.Tag"):
										{
											curPart.Value = DateTime.Now.Day.ToString("D2");
											break;
										}

									case ("Datum.Ablagedatum"):
										{
											curPart.Value = FSerialDocumentConfig.Mask.ArcDate.ToShortDateString();
											break;
										}

									case ("Datum.Dokumentendatum"):
										{
											// Uses the document date set above, so the date step
											// must run before this loop.
											curPart.Value = FSerialDocumentConfig.Mask.DocDate.ToShortDateString();
											break;
										}

									case ("Datum.Dokumentendatum.Jahr"):
										{
											curPart.Value = FSerialDocumentConfig.Mask.DocDate.Year.ToString();
											break;
										}

									case ("Datum.Dokumentendatum.Monat"):
										{
											curPart.Value = FSerialDocumentConfig.Mask.DocDate.Month.ToString("D2");
											break;
										}

									case ("Datum.Dokumentendatum.Tag"):
										{
											curPart.Value = FSerialDocumentConfig.Mask.DocDate.Day.ToString("D2");
											break;
										}

									case ("E-Mail.Betreff"):
										{
											curPart.Value = string.Empty;
											string subject = string.Empty;

											// The subject is read with ReadMsgInfos first, then
											// with ReadTobitSoftwareLinkInfos. If both fail, the
											// part stays empty.
											if (this.ReadMsgInfos(fileName, out subject))
												curPart.Value = subject;
											else
											{
												if (this.ReadTobitSoftwareLinkInfos(fileName, out subject))
													curPart.Value = subject;
												else
													curPart.Value = string.Empty;
											}
											break;
										}

									case ("Datei.Dateiname"):
										{
											// Drops the folder and extension, so a file named
											// Angebot.docx gives Angebot.
											curPart.Value = Path.GetFileNameWithoutExtension(fileName);
											break;
										}

									default:
										{
											curPart.Value = string.Empty;
											break;
										}
								}
								FLogger.Info(String.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={2}", lvl,
									curPart.Value, curPart.CobraName));

								#endregion
							}
						}
						else
						{
							if (curPart != null)
								FLogger.Info(String.Format("Kurzbezeichnung: Level={0}, Wert={1}, Name={1}", lvl, curPart.Value));
						}
					}

					// Memo-Feld beschreiben
					if (FSerialDocumentConfig.Mask.WriteMemoText)
					{
						var curKeyword = keywords.FirstOrDefault(key => key.KeywordDef.ID.Equals(FSerialDocumentConfig.Mask.MemoField.KeywordID));
						FSerialDocumentConfig.Mask.MemoField.Value = curKeyword != null ? curKeyword.KeywordValue : string.Empty;
						FLogger.Debug(String.Format("Memofeld: Wert={0}, Name={1}", FSerialDocumentConfig.Mask.MemoField.Value, curKeyword != null ? curKeyword.KeywordName : String.Empty));
					}

					//Hidden-Text setzen
					DmsKeyword curSearchKeyword = null;
					// Matched by name, case-insensitively through ToUpper, rather than by
					// definition ID. This lookup always runs, so a null keyword sequence or a
					// keyword with a null name throws here and the fill fails.
					curSearchKeyword = keywords.FirstOrDefault(key => key.KeywordName.ToUpper().Equals("ADRESSEN.ID"));
					if (curSearchKeyword != null)
					{
						// The keyword's value is inserted into a fixed link format to form the
						// hidden text; without the keyword, the hidden text is cleared.
						FSerialDocumentConfig.Mask.HiddenText = string.Format("AdrID=cobra://goto/addresses/id={0}||", curSearchKeyword.KeywordValue);
					}
					else
					{
						FSerialDocumentConfig.Mask.HiddenText = string.Empty;
						FLogger.Warn(String.Format("Das DmsKeyword mit der Bezeichnung 'Datensatzlink' konnte nicht gefunden werden."));
					}

					// Verschlagwortung
					for (var i = 0; i <= ELOController.MaxFieldNo; i++)
					{
						var curMaskLine = FSerialDocumentConfig.Mask.MaskLinesList[i];

						if (curMaskLine != null)
						{
							DmsKeyword curKeyword = null;
							curKeyword = keywords.FirstOrDefault(key => key.KeywordDef.ID.Equals(curMaskLine.KeywordID));

							// A keyword matched by ID wins. Otherwise the line's logical name
							// picks a derived value, either the mail subject or the file name
							// without extension, and any other name is logged and cleared.
							if (curKeyword != null)
							{
								curMaskLine.Value = curKeyword != null ? curKeyword.KeywordValue : String.Empty;
							}
							else
							{
								switch (curMaskLine.LogicalKeywordName)
								{
									#region CobraTypes

									case ("E-Mail.Betreff"):
										{
											string subject = string.Empty;

											// Same subject order as for the short designation: the
											// message reader first, then the second reader, else
											// empty.
											if (this.ReadMsgInfos(fileName, out subject))
											{
												curMaskLine.Value = subject;
												break;
											}
											
											if (this.ReadTobitSoftwareLinkInfos(fileName, out subject))
												curMaskLine.Value = subject;
											else
												curMaskLine.Value = string.Empty;

											break;
										}

									case ("Datei.Dateiname"):
										{
											curMaskLine.Value = Path.GetFileNameWithoutExtension(fileName);

											break;
										}

									#endregion

									default:
										{
											FLogger.Warn(String.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", curMaskLine.KeywordID));
											curMaskLine.Value = string.Empty;
											break;
										}
								}
							}

							FLogger.InfoFormat("Maske: Feld={0}, Wert={1}, Name={2}", i, curMaskLine == null ? String.Empty : curMaskLine.Value, curKeyword != null ? curKeyword.KeywordName : String.Empty);
						}
					}
					
					// Zielpfad
					var referenceNo = -1;

					foreach (Reference curReference in FSerialDocumentConfig.References)
					{
						referenceNo++;

						var levelNo = -1;

						foreach (Level curLevel in curReference.LevelList)
						{
							levelNo++;

							if (curLevel != null)
							{
								// Level masks are filled from keywords only, without the derived
								// fallbacks of the main mask. Like the main mask loop, this loop
								// includes index MaxFieldNo.
								if (curLevel.UseMask)
								{
									for (int i = 0; i <= ELOController.MaxFieldNo; i++)
									{
										var curMaskLine = curLevel.Mask.MaskLinesList[i];

										if (curMaskLine != null)
										{
											DmsKeyword curKeyword = null;
											curKeyword =
												keywords.FirstOrDefault(key => key.KeywordDef.ID.Equals(curMaskLine.KeywordID));

											curMaskLine.Value = curKeyword != null ? curKeyword.KeywordValue : String.Empty;

											FLogger.Info(String.Format("Ablagepfadmaske: Referenz={0}, Level={1}, Feld={2}, Wert={3}, Name={4}", referenceNo, levelNo, i, curMaskLine.Value, curKeyword != null ? curKeyword.KeywordName : String.Empty));
										}
									}
								}

								// Kurzbezeichnung
								for (int i = 0; i < curLevel.PartsCount; i++)
								{
									LevelPart curPart = curLevel.GetLevelPart(i);

									if (curPart != null && curPart.TypIsVar)
									{
										if (curPart.Value == null || curPart.Value.Equals(String.Empty))
										{
											DmsKeyword curKeyword = null;

											curKeyword =
												keywords.FirstOrDefault(
													key => key.KeywordDef.ID.Equals(curPart.Typ));
											if (curKeyword == null)
											{
												FLogger.Warn(String.Format("Das DmsKeyword mit der ID {0} konnte nicht gefunden werden.", curPart.Typ));
											}

											curPart.Value = curKeyword != null ? curKeyword.KeywordValue : String.Empty;
											FLogger.Info(String.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={4}", referenceNo, levelNo, i, curPart.Value, curKeyword != null ? curKeyword.KeywordName : String.Empty));
										}
										else
										{
											#region CobraTypes

											switch (curPart.CobraName)
											{
												case ("Datum.Jahr"):
													{
														curPart.Value = DateTime.Now.Year.ToString();
														break;
													}

												case ("Datum.Monat"):
													{
														curPart.Value = DateTime.Now.Month.ToString("D2");
														break;
													}

												case ("Datum.Tag"):
													{
														curPart.Value = DateTime.Now.Day.ToString("D2");
														break;
													}

												case ("Datum.Ablagedatum"):
													{
														curPart.Value = FSerialDocumentConfig.Mask.ArcDate.ToShortDateString();
														break;
													}

												case ("Datum.Dokumentendatum"):
													{
														curPart.Value = FSerialDocumentConfig.Mask.DocDate.ToShortDateString();
														break;
													}

												case ("Datum.Dokumentendatum.Jahr"):
													{
														curPart.Value = FSerialDocumentConfig.Mask.DocDate.Year.ToString();
														break;
													}

												case ("Datum.Dokumentendatum.Monat"):
													{
														curPart.Value = FSerialDocumentConfig.Mask.DocDate.Month.ToString("D2");
														break;
													}

												case ("Datum.Dokumentendatum.Tag"):
													{
														curPart.Value = FSerialDocumentConfig.Mask.DocDate.Day.ToString("D2");
														break;
													}

												case ("E-Mail.Betreff"):
													{
														curPart.Value = string.Empty;

														string subject = string.Empty;

														if (this.ReadMsgInfos(fileName, out subject))
															curPart.Value = subject;
														else
														{
															if (this.ReadTobitSoftwareLinkInfos(fileName, out subject))
																curPart.Value = subject;
															else
																curPart.Value = string.Empty;
														}
														break;
													}

												case ("Datei.Dateiname"):
													{
														curPart.Value = Path.GetFileNameWithoutExtension(fileName);
														break;
													}

												default:
													{
														curPart.Value = string.Empty;
														break;
													}
											}
											FLogger.Info(String.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={4}", referenceNo, levelNo, i, curPart.Value, curPart.CobraName));

											#endregion
										}
									}
									else
									{
										if (curPart != null)
										{
											FLogger.Info(String.Format("Ablagepfad: Referenz={0}, Level={1}, Part={2}, Wert={3}, Name={4}", referenceNo, levelNo, i, curPart.Value, curPart.Value));
										}
									}
								}
							}
						}
					}

					// Reached only after every section ran without throwing.
					resultBoolean = true;
				}

				#endregion
			}
			catch (Exception ex)
			{
				FLogger.Fatal("Es ist ein unerwarteter Fehler beim Füllen der Verschlagwortungsinformationen aufgetreten.", ex);
			}

			return resultBoolean;
		}

		/// <summary>
		/// Gets the reference.
		/// </summary>
		/// <param name="documentItem">The document item.</param>
		/// <returns></returns>
		public IDocumentReference GetReference(DocumentItem documentItem)
		{
			IDocumentReference resultReference = null;

			try
			{
				{
					int docId = int.MinValue;

					// A null documentItem throws here and is caught like any other failure.
					if (FELOController.FindDocument(documentItem.Identifier, out docId))
					{
						string fileName = string.Empty;
						// GetDocumentFile supplies the file name for the found document; the
						// reference pairs it with the unchanged identifier.
						if (FELOController.GetDocumentFile(docId, out fileName))
							resultReference = new DocumentReference
							{
								Filename = fileName,
								Identifier = documentItem.Identifier
							};
						else
							FLogger.Error("Es ist ein Fehler beim Auslesen des Links des Dokuments aufgetreten.");
					}
					else
						FLogger.Error(string.Format("Die Referenz konnte nicht ausgelesen werden, da das Dokument {0} nicht gefunden werden konnte.", documentItem.Identifier));
				}
			}
			catch (Exception ex)
			{
				FLogger.Error("Es ist ein unerwarteter Fehler beim Auslesen der Serienmailreferenz aufgetreten.", ex);
			}
			finally
			{
				// Runs after the catch, so on any failure the caller gets an empty reference
				// rather than null. AssignDocument and ReplaceDocument reject that reference
				// because its identifier is empty.
				if (resultReference == null)
				{
					MessageBox.Show("Es ist ein Fehler beim Auslesen der Serienbriefvorlage aufgetreten.");
					resultReference = SerialDocumentController.CreateEmptyDocumentReference();
				}
			}

			return resultReference;
		}

		/// <summary>
		/// Creates the empty document reference.
		/// </summary>
		/// <returns></returns>
		private static IDocumentReference CreateEmptyDocumentReference()
		{
			// Both strings are empty rather than null, so callers can read them without null
			// checks.
			DocumentReference emptyDocumentReference = new DocumentReference
			{
				Filename = string.Empty,
				Identifier = string.Empty
			};

			return emptyDocumentReference;
		}
		
		/// <summary>
		/// Copies the exchange media to local disk.
		/// </summary>
		/// <param name="reference">The document reference.</param>
		/// <param name="destinationPath">The destination path.</param>
		/// <returns></returns>
		public bool CopyReference(IDocumentReference reference, string destinationPath)
		{
			bool resultBoolean = false;

			try
			{
				// A backslash is appended only when missing, then the source file name is added. A
				// destination Temp and a source named Brief.dotx give Temp\Brief.dotx.
				var destFile = destinationPath;
				if (!destFile.EndsWith("\\"))
					destFile += "\\";
				destFile += Path.GetFileName(reference.Filename);

				// File.Copy is called without overwrite, so an existing file with the same name
				// throws IOException and the method reports failure.
				File.Copy(reference.Filename, destFile);
				resultBoolean = true;
			}
			catch (Exception ex)
			{
				// Logs, shows a message and returns false straight away; the check after the try
				// block is not reached from this path.
				FLogger.Error(
					string.Format(
						"Es ist ein unerwarteter Fehler beim Kopieren der Datei {0} in das Verzeichnis {1} aufgetreten.",
						reference.Filename, destinationPath), ex);
				MessageBox.Show("Die Serienmaildatei konnte nicht in das cobra-Verzeichnis kopiert werden.");

				return resultBoolean;
			}

			if (!resultBoolean)
				MessageBox.Show("Es ist ein Fehler beim Kopieren der Seriendokumentdateien aufgetreten.");

			return resultBoolean;
		}
	}
}
