/*
 * Dialog that lists the document configurations of a Configuration in a drop-down and hands back
 * the chosen one's ID through ConfigID. Übernehmen takes the selected Classification's ID and
 * closes with OK, or shows a message if nothing is selected. Abbrechen closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace velneVo.Config
{
	/// <summary>
	/// Description of ChoseDocConfig.
	/// </summary>
	internal class ChoseDocConfig : Form
	{
		private Button Transfer;
		private Button Abbrechen;
		private ComboBox ChoseConfig;
		private System.ComponentModel.Container components = null;
		private Configuration FMyConfig;
		private int FConfigID;

		private void InitializeComponent()
		{
			this.Transfer = new Button();
			this.Abbrechen = new Button();
			this.ChoseConfig = new ComboBox();
			this.SuspendLayout();
			// 
			// Transfer
			// 
			// No DialogResult of its own, so the dialog stays open until a configuration is chosen.
			this.Transfer.DialogResult = DialogResult.None;
			this.Transfer.Location = new System.Drawing.Point(161, 39);
			this.Transfer.Name = "Transfer";
			this.Transfer.Size = new System.Drawing.Size(75, 23);
			this.Transfer.TabIndex = 0;
			this.Transfer.Text = "Übernehmen";
			this.Transfer.UseVisualStyleBackColor = true;
			this.Transfer.Click += new EventHandler(this.Transfer_Click);
			// 
			// Abbrechen
			// 
			this.Abbrechen.DialogResult = DialogResult.Cancel;
			this.Abbrechen.Location = new System.Drawing.Point(242, 39);
			this.Abbrechen.Name = "Abbrechen";
			this.Abbrechen.Size = new System.Drawing.Size(75, 23);
			this.Abbrechen.TabIndex = 1;
			this.Abbrechen.Text = "Abbrechen";
			this.Abbrechen.UseVisualStyleBackColor = true;
			this.Abbrechen.Click += new EventHandler(this.Abbrechen_Click);
			// 
			// ChoseConfig
			// 
			this.ChoseConfig.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ChoseConfig.FormattingEnabled = true;
			this.ChoseConfig.Location = new System.Drawing.Point(12, 12);
			this.ChoseConfig.Name = "ChoseConfig";
			this.ChoseConfig.Size = new System.Drawing.Size(305, 21);
			this.ChoseConfig.TabIndex = 3;
			// 
			// ChoseDocConfig
			// 
			this.ClientSize = new System.Drawing.Size(329, 71);
			this.Controls.Add(this.ChoseConfig);
			this.Controls.Add(this.Abbrechen);
			this.Controls.Add(this.Transfer);
			this.Name = "ChoseDocConfig";
			this.Text = "ChoseDocConfig";
			this.Load += new EventHandler(this.ChoseDocConfig_Load);
			this.ResumeLayout(false);
		}

		internal ChoseDocConfig(Configuration config)
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			FMyConfig = config;
			// Transfer_Click casts each selected item to velneVo.ELO.Classification, so any value
			// of another type would throw there.
			ChoseConfig.Items.AddRange(FMyConfig.DocumentConfigurations.DocumentConfiguations.Values.ToArray());
		}
		private void ChoseDocConfig_Load(object sender, EventArgs e)
		{
		}
		private void Transfer_Click(object sender, EventArgs e)
		{
			if (ChoseConfig.SelectedIndex >= 0) {
				// Übernehmen drückt
				// ID Der gewählten Dokumentenkonfiguration übergeben
				velneVo.ELO.Classification dc = (velneVo.ELO.Classification)ChoseConfig.SelectedItem;
				if (dc != null) {
					FConfigID = dc.ID;
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			} else {
				MessageBox.Show("Sie müssen eine Konfiguration aus der Liste auswählen.");
			}
		}
		private void Abbrechen_Click(object sender, EventArgs e)
		{
			// int.MinValue marks that no configuration was chosen.
			FConfigID = int.MinValue;
			this.Close();
		}

		protected override void Dispose(bool aDisposing)
		{
			if (aDisposing && components != null) {
				components.Dispose();
			}
			base.Dispose(aDisposing);
		}
		
		public int ConfigID {
			get { return this.FConfigID; }
			set { this.FConfigID = value; }
		}
	}
}
