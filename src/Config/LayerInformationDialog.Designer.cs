namespace velneVo.Config
{
    partial class LayerInformationDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayerInformationDialog));
            this.LayerGridKeywords = new System.Windows.Forms.DataGridView();
            this.DocGridKeywordsColumnELO = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DocGridKeywordsColumnCobra = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DocGridKeywordsColumnELOID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.DeleteLayerConfig = new System.Windows.Forms.Button();
            this.DocELOMasken = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.LayerGridKeywords)).BeginInit();
            this.SuspendLayout();
            // 
            // LayerGridKeywords
            // 
            this.LayerGridKeywords.AllowUserToAddRows = false;
            this.LayerGridKeywords.AllowUserToDeleteRows = false;
            this.LayerGridKeywords.AllowUserToResizeRows = false;
            this.LayerGridKeywords.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.LayerGridKeywords.BackgroundColor = System.Drawing.SystemColors.Window;
            this.LayerGridKeywords.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.LayerGridKeywords.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LayerGridKeywords.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DocGridKeywordsColumnELO,
            this.DocGridKeywordsColumnCobra,
            this.DocGridKeywordsColumnELOID});
            this.LayerGridKeywords.Location = new System.Drawing.Point(11, 49);
            this.LayerGridKeywords.Name = "LayerGridKeywords";
            this.LayerGridKeywords.RowHeadersVisible = false;
            this.LayerGridKeywords.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.LayerGridKeywords.Size = new System.Drawing.Size(743, 470);
            this.LayerGridKeywords.StandardTab = true;
            this.LayerGridKeywords.TabIndex = 22;
            // 
            // DocGridKeywordsColumnELO
            // 
            this.DocGridKeywordsColumnELO.DataPropertyName = "ELO";
            this.DocGridKeywordsColumnELO.HeaderText = "ELO Indexfeld";
            this.DocGridKeywordsColumnELO.Name = "DocGridKeywordsColumnELO";
            this.DocGridKeywordsColumnELO.ReadOnly = true;
            // 
            // DocGridKeywordsColumnCobra
            // 
            this.DocGridKeywordsColumnCobra.DataPropertyName = "Name";
            this.DocGridKeywordsColumnCobra.DropDownWidth = 5;
            this.DocGridKeywordsColumnCobra.HeaderText = "Cobra Verschlagwortungsfeld";
            this.DocGridKeywordsColumnCobra.Name = "DocGridKeywordsColumnCobra";
            this.DocGridKeywordsColumnCobra.Sorted = true;
            // 
            // DocGridKeywordsColumnELOID
            // 
            this.DocGridKeywordsColumnELOID.DataPropertyName = "ELOID";
            this.DocGridKeywordsColumnELOID.HeaderText = "ELOID";
            this.DocGridKeywordsColumnELOID.Name = "DocGridKeywordsColumnELOID";
            this.DocGridKeywordsColumnELOID.ReadOnly = true;
            this.DocGridKeywordsColumnELOID.Visible = false;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Location = new System.Drawing.Point(679, 525);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 25;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(598, 525);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 24;
            this.Cancel.Text = "Abbrechen";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // DeleteLayerConfig
            // 
            this.DeleteLayerConfig.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.DeleteLayerConfig.Location = new System.Drawing.Point(410, 525);
            this.DeleteLayerConfig.Name = "DeleteLayerConfig";
            this.DeleteLayerConfig.Size = new System.Drawing.Size(182, 23);
            this.DeleteLayerConfig.TabIndex = 23;
            this.DeleteLayerConfig.Text = "Ebenenverschlagwortung löschen";
            this.DeleteLayerConfig.UseVisualStyleBackColor = true;
            this.DeleteLayerConfig.Click += new System.EventHandler(this.DeleteLayerConfig_Click);
            // 
            // DocELOMasken
            // 
            this.DocELOMasken.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DocELOMasken.FormattingEnabled = true;
            this.DocELOMasken.Location = new System.Drawing.Point(241, 12);
            this.DocELOMasken.Name = "DocELOMasken";
            this.DocELOMasken.Size = new System.Drawing.Size(252, 21);
            this.DocELOMasken.TabIndex = 21;
            this.DocELOMasken.SelectedIndexChanged += new System.EventHandler(this.DocELOMasken_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(150, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 20;
            this.label1.Text = "Ablagemaske:";
            // 
            // LayerInformationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 561);
            this.Controls.Add(this.LayerGridKeywords);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.DeleteLayerConfig);
            this.Controls.Add(this.DocELOMasken);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LayerInformationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Ebenenverschlagwortung";
            this.Load += new System.EventHandler(this.LayerInformationDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.LayerGridKeywords)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.DataGridView LayerGridKeywords;
        private System.Windows.Forms.DataGridViewTextBoxColumn DocGridKeywordsColumnELO;
        private System.Windows.Forms.DataGridViewComboBoxColumn DocGridKeywordsColumnCobra;
        private System.Windows.Forms.DataGridViewTextBoxColumn DocGridKeywordsColumnELOID;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button DeleteLayerConfig;
        private System.Windows.Forms.ComboBox DocELOMasken;
        private System.Windows.Forms.Label label1;
    }
}
