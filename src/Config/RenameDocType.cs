/*
 * Small dialog that asks for a new name: Übernehmen stores the text in name with Aborted false,
 * Abbrechen sets Aborted true, and Übernehmen is off while the box is empty.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace velneVo.Config
{
    public partial class RenameDocType : Form
    {
        /// <summary>
        /// Holds the text only after Übernehmen; unset otherwise.
        /// </summary>
        public string name;
        public bool Aborted = false;

        public RenameDocType(string s)
        {
            InitializeComponent();
            // Setting the text raises TextChanged when it differs from the empty starting text, so
            // the button state matches the initial name.
            txtbox_newName.Text = s;
            txtbox_newName.Select();
        }
        private void btn_Rename_Click(object sender, EventArgs e)
        {
            this.name = txtbox_newName.Text;
            Aborted = false;
        }
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Aborted = true;
        }

        private void txtbox_newName_TextChanged(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtbox_newName.Text))
            { this.btn_Rename.Enabled = false; }
            else
            { this.btn_Rename.Enabled = true; }
        }
    }
}
