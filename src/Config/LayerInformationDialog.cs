/*
 * Lets the user pair the fields of one ELO mask with Cobra keyword fields and writes the pairing
 * into a Mask. On load the mask list is filled from the ELO controller, the mask with
 * LayerConfig's ID is selected, and the saved keyword of each mask line is put into the grid's
 * Cobra combo cell. Choosing another mask rebuilds the grid from that mask's fields and, after
 * startup, clears every mask line. OK writes one mask line per grid row. Closing without OK puts
 * back the line array copied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using velneVo.ELO;

namespace velneVo.Config
{
    public partial class LayerInformationDialog : Form
    {
        /// <summary>
        /// Cobra fields offered in the combo column; never null after either keyword-list
        /// constructor.
        /// </summary>
        private readonly List<CobraField> FListKeywordDefs;
        private ELOController FELO;
        /// <summary>
        /// True only while the mask list's DataSource is being set, so the SelectedIndexChanged
        /// that assignment raises does not clear LayerConfig's lines.
        /// </summary>
        private bool FStart;
        /// <summary>
        /// Copy of LayerConfig's line array taken at construction, restored on close without OK.
        /// Array.Clone is shallow, so the copy holds the same MaskLine objects. It stays null with
        /// the other constructors, and then nothing is restored.
        /// </summary>
        private MaskLine[] FSavedLines;

        public LayerInformationDialog()
        {
            InitializeComponent();
        }

        public LayerInformationDialog(Mask layerConfig, List<CobraField> keywordList)
        {
            InitializeComponent();

            LayerConfig = layerConfig;
            if (LayerConfig == null)
            {
                LayerConfig = new Mask();
            }
            // A null layerConfig gets a new Mask here, so LayerConfig is never null when the
            // dialog opens.
            FSavedLines = (MaskLine[])LayerConfig.MaskLinesList.Clone();

            FListKeywordDefs = keywordList;
            if (FListKeywordDefs == null)
            {
                FListKeywordDefs = new List<CobraField>();
            }

            DocGridKeywordsColumnCobra.Items.AddRange(FListKeywordDefs.ToArray());
        }

        public LayerInformationDialog(List<CobraField> keywordList)
        {
          InitializeComponent();

          // This constructor keeps no saved lines, so a cancelled dialog leaves its new Mask as
          // edited.
          LayerConfig = new Mask();

          FListKeywordDefs = keywordList;
          if(FListKeywordDefs == null)
          {
            FListKeywordDefs = new List<CobraField>();
          }

          DocGridKeywordsColumnCobra.Items.AddRange(FListKeywordDefs.ToArray());
        }

        internal Mask LayerConfig { get; set; }

        private void LayerInformationDialog_Load(object sender, EventArgs e)
        {
            FELO = ELOController.GetInstance();
            FStart = true;
            // Binding the list can select its first entry and raise SelectedIndexChanged, which
            // builds the grid before LoadLayerConfig fills it.
            DocELOMasken.DataSource = FELO.KeyformsOrdner();
            FStart = false;
            LoadLayerConfig();
        }

        private void LoadLayerConfig()
        {
            var found = false;
            var iIndex = -1;
            // Finds the position of the mask whose ID matches LayerConfig.ID; selecting it runs
            // SelectedIndexChanged, which does no clearing because the IDs match.
            foreach (MaskEntry item in DocELOMasken.Items)
            {
                iIndex++;
                if (item.ID.Equals(LayerConfig.ID))
                {
                    DocELOMasken.SelectedIndex = iIndex;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                MessageBox.Show("Die ELO Maske konnte nicht gefunden werden. Bitte überprüfen Sie Ihre Konfiguration.");
                // Without a matching mask the grid keeps whatever mask was selected, and no
                // keywords are filled in.
                return;
            }

            // alle Elementekonfigurationen durchgehen
          for (var i = 0; i < ELOController.MaxFieldNo; i++)
          {
            // The mask line at index i is written into grid row i, indexing from 0 up to
            // ELOController.MaxFieldNo.
            var focusedLine = LayerConfig.MaskLinesList[i];
            if (focusedLine != null) 
            {
              var keywordGuid = focusedLine.KeywordID;
              var kwCount = DocGridKeywordsColumnCobra.Items.Cast<CobraField>().Where(fld => fld.Guid.Equals(keywordGuid)).Count();
              if (kwCount > 0) // Wenn DocType noch verfügbar ist
              {
                var cell = LayerGridKeywords["DocGridKeywordsColumnCobra", i] as DataGridViewComboBoxCell;
                // The cell gets the Guid, not the CobraField, because the column's ValueMember is
                // "Guid".
                cell.Value = DocGridKeywordsColumnCobra.Items.Cast<CobraField>().Where(fld => fld.Guid.Equals(keywordGuid)).First().Guid;
              }
              else
              {
                // A keyword that is no longer offered is only reported; its cell stays empty, and
                // a later OK clears that line.
                MessageBox.Show(string.Format("Das Cobra Schlüsselwort  {0} konnte nicht gefunden werden. Bitte überprüfen Sie Ihre Konfiguration.", focusedLine.KeywordID));
              }
            }
          }
        }

        private void DocELOMasken_SelectedIndexChanged(object sender, EventArgs e)
        {
          try
          {
            // Empties the previous mask's rows before the table is replaced.
            if(LayerGridKeywords.DataSource != null)
              (LayerGridKeywords.DataSource as System.Data.DataTable).Rows.Clear();
           
            if(DocELOMasken.SelectedIndex < 0)
              return;

            var newELOform = DocELOMasken.Items[DocELOMasken.SelectedIndex] as MaskEntry;

            //если выбрали из списка другой ELO-шный тип - то убьем не соотвествующие параметры до того, как отрисоватть форму (если не было запущено окно)
            if(LayerConfig != null && newELOform != null && !LayerConfig.ID.Equals(newELOform.ID) && !FStart)
            {
              // Runs only when a different mask is chosen after startup: lines of the old mask are
              // cleared, and OnFormClosed can give them back if OK is not pressed.
              for(int i = 0; i < ELOController.MaxFieldNo; i++)
              {
                LayerConfig.ClearMaskLine(i);
              }
            }

            // The ELO and ELOID columns bind by name to the grid columns whose DataPropertyName is
            // "ELO" and "ELOID"; ELOID is typed int so SaveLayerConfig can read it as a field
            // number.
            var dt = new System.Data.DataTable("Zuordnungen");
            dt.Columns.Add("ELO");
            dt.Columns.Add("ELOID");
            dt.Columns[1].DataType = typeof(int);
            LayerGridKeywords.DataSource = dt;

            // Loads the fields of the mask named in the combo box; each field's Value is shown and
            // its Key is kept as the ELO id.
            FELO.LoadKeyformFields(DocELOMasken.Text);
            foreach (var fld in FELO.KeyformFields)
            {
              dt.Rows.Add(new object[] { fld.Value, fld.Key });
            }

            DocGridKeywordsColumnCobra.ValueMember = "Guid";             //GUID cobra поля
            DocGridKeywordsColumnCobra.DisplayMember = "Name";  
          }
          catch(Exception ex)
          {
            MessageBox.Show("Die Felder der ELO Maske konnten nicht geladen werden. " + ex.Message);
          }
        }

        private void DeleteLayerConfig_Click(object sender, EventArgs e)
        {
            // The caller sees a null LayerConfig; the button's DialogResult is OK, so OnFormClosed
            // restores nothing.
            LayerConfig = null;
            Close();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Lines cleared by a mask switch are given back in OnFormClosed.
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Closed without OK, by Abbrechen or the window's close box: LayerConfig may be the
            // caller's own object, so lines cleared by a mask switch are given back.
            if (DialogResult != DialogResult.OK && FSavedLines != null) LayerConfig.MaskLinesList = FSavedLines;
            base.OnFormClosed(e);
        }

        private void OK_Click(object sender, EventArgs e)
        {
            if (SaveLayerConfig())
            {
                Close();
            }
            else
            {
                MessageBox.Show("Beim Speichern der Ebenenverschlagwortung ist ein Fehler aufgetreten.");
            }
        }

        /// <summary>
        /// Returns true in each path shown; with no mask selected it returns without changing
        /// anything.
        /// </summary>
        private bool SaveLayerConfig()
        {
          // вибрано ли что-то из списка
            if (DocELOMasken.SelectedIndex < 0) 
                return true;
          
            var pMask = DocELOMasken.Items[DocELOMasken.SelectedIndex] as MaskEntry;
            if (pMask == null) 
                return true;

            LayerConfig.ID = pMask.ID;
            var t = LayerGridKeywords.DataSource as System.Data.DataTable;
            if (t != null)
            {
                var index = -1;
                foreach (System.Data.DataRow row in t.Rows)
                {
                  index++;
                  // alle ELO Schlagworte durchgehen
                    var dgKeywordCobraCell = LayerGridKeywords["DocGridKeywordsColumnCobra", index] as DataGridViewComboBoxCell;

                    // The cell holds a Guid through the combo column's ValueMember, or null if
                    // nothing was chosen, which becomes Guid.Empty.
                    var dgKeywordCobraCobraGUID = dgKeywordCobraCell.Value != null ? (Guid)dgKeywordCobraCell.Value : Guid.Empty;
                  
                    CobraField cobraDocType = null;
                    foreach (CobraField field in DocGridKeywordsColumnCobra.Items)
                    {
                        if (field.Guid.Equals(dgKeywordCobraCobraGUID))
                        {
                            cobraDocType = field;
                            break;
                        }
                    }

                    // Column 1 is ELOID, the field number used as the index into MaskLinesList.
                    var iELOID = Convert.ToInt32(row.ItemArray[1]); // ELO fld

                    if (iELOID < 0) // falscher ELO-keyword
                        continue;

                    if (cobraDocType != null && !cobraDocType.Name.Equals(String.Empty) && !cobraDocType.Guid.Equals(Guid.Empty)) // wenn cobra Keyword ausgewählt ist
                    {
                        // что добавилось - то добавилось
                        LayerConfig.IniMaskLine(iELOID);
                        // IniMaskLine runs first so that MaskLinesList[iELOID] is ready before its
                        // KeywordID is set.
                        LayerConfig.MaskLinesList[iELOID].KeywordID = cobraDocType.Guid;
                    }
                    else
                    {
                        // что убавилось - то убавилось
                        LayerConfig.ClearMaskLine(iELOID);
                    }
                }
            }

            return true;
        }
    }
}
