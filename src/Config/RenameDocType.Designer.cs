namespace velneVo.Config
{
    partial class RenameDocType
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenameDocType));
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Rename = new System.Windows.Forms.Button();
            this.txtbox_newName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(271, 36);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 8;
            this.btn_Cancel.Text = "Abbrechen";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Rename
            // 
            this.btn_Rename.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Rename.Location = new System.Drawing.Point(190, 36);
            this.btn_Rename.Name = "btn_Rename";
            this.btn_Rename.Size = new System.Drawing.Size(75, 23);
            this.btn_Rename.TabIndex = 7;
            this.btn_Rename.Text = "Übernehmen";
            this.btn_Rename.UseVisualStyleBackColor = true;
            this.btn_Rename.Click += new System.EventHandler(this.btn_Rename_Click);
            // 
            // txtbox_newName
            // 
            this.txtbox_newName.Location = new System.Drawing.Point(12, 11);
            this.txtbox_newName.Name = "txtbox_newName";
            this.txtbox_newName.Size = new System.Drawing.Size(334, 20);
            this.txtbox_newName.TabIndex = 10;
            this.txtbox_newName.TextChanged += new System.EventHandler(this.txtbox_newName_TextChanged);
            // 
            // RenameDocType
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(358, 71);
            this.Controls.Add(this.txtbox_newName);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Rename);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RenameDocType";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dokumentenfeld umbenennen:";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Rename;
        private System.Windows.Forms.TextBox txtbox_newName;
    }
}
