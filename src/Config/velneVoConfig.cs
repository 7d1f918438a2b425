/*
 * Edits a deep copy of the configuration, made by a DataContractSerializer round trip, so nothing
 * reaches the caller's object. The constructor fills the controls from the copy and loads the
 * rights and pairing lists from the ELOController instance and the host context. The list, rights
 * and pairing handlers change the copy at once through the selected Classification. OK runs Apply,
 * which writes the text controls into the copy and publishes it as Configuration. getConfiguration
 * serializes Configuration, or the untouched original when OK was never pressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Cobra.Common.DocumentManagement;
using velneVo.ELO;

namespace velneVo.Config
{
    /// <summary>
    /// The settings dialog. It edits a copy of the configuration; only OK hands the copy back
    /// through Configuration and getConfiguration, Cancel keeps the configuration it was given.
    /// </summary>
    public class velneVoConfig : Form
    {
        /// <summary>
        /// Never changed by the form; getConfiguration falls back to it when Apply has not run.
        /// </summary>
        private readonly Configuration FOriginal;
        /// <summary>
        /// The copy that every handler and Apply change.
        /// </summary>
        private readonly Configuration FEdit;
        private readonly IcobraInfo FCobraContext;
        private readonly TextBox FLicenseServer = new TextBox { Name = "LicenseServer" };
        /// <summary>
        /// Maximum is 65535 and Minimum keeps its default of 0, so a stored port outside 0..65535
        /// makes the Value assignment in the constructor throw ArgumentOutOfRangeException.
        /// </summary>
        private readonly NumericUpDown FLicensePort = new NumericUpDown { Name = "LicensePort", Maximum = 65535 };
        private readonly TextBox FIxUrl = new TextBox { Name = "IndexserverURL" };
        private readonly TextBox FIxUser = new TextBox { Name = "IndexserverUsername" };
        private readonly TextBox FIxPassword = new TextBox { Name = "IndexserverPassword", UseSystemPasswordChar = true };
        private readonly CheckBox FIxSSO = new CheckBox { Name = "IndexserverUseSSO", Text = "SSO" };
        private readonly TextBox FSerialPath = new TextBox { Name = "ArchiveSerialMasterDocPath" };
        /// <summary>
        /// The field id for NewConfig; Value is decimal and is cast to int where it is used.
        /// </summary>
        private readonly NumericUpDown FFieldId = new NumericUpDown { Name = "FieldID", Maximum = int.MaxValue };
        private readonly ListBox FConfigs = new ListBox { Name = "DocumentConfigurations" };
        private readonly CheckedListBox FRights = new CheckedListBox { Name = "ACLUsers", CheckOnClick = true };
        /// <summary>
        /// DropDownList allows only listed entries, so SelectedItem is a group name string or null.
        /// </summary>
        private readonly ComboBox FCrmGroups = new ComboBox { Name = "CrmGroups", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox FEloUsers = new ComboBox { Name = "EloUsers", DropDownStyle = ComboBoxStyle.DropDownList };

        public velneVoConfig(IDmsSettings settings, Configuration config, string cobraVersion, IcobraInfo cobraContext)
        {
            // A null configuration is edited as a default Configuration.
            FOriginal = config ?? new Configuration();
            FEdit = Copy(FOriginal);
            FCobraContext = cobraContext;
            Text = "Konfiguration " + PlugInParameters.GetCaption() + " (cobra " + cobraVersion + ")";
            Width = 640;
            Height = 640;

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Controls.Add(panel);
            // Each row gets a 180-pixel label; text boxes and combo boxes are widened to 300
            // pixels.
            void Row(string label, params Control[] controls)
            {
                var row = new FlowLayoutPanel { AutoSize = true };
                row.Controls.Add(new Label { Text = label, Width = 180 });
                foreach (var control in controls)
                {
                    if (control is TextBox || control is ComboBox) control.Width = 300;
                    row.Controls.Add(control);
                }
                panel.Controls.Add(row);
            }
            Button Button(string name, EventHandler click)
            {
                var button = new Button { Name = name, Text = name, AutoSize = true };
                button.Click += click;
                return button;
            }

            // The password property returns the decrypted text, so the box shows plain text behind
            // the password mask.
            FLicenseServer.Text = FEdit.LicenseServerURL;
            FLicensePort.Value = FEdit.LicenseServerPort;
            FIxUrl.Text = FEdit.IndexserverURL;
            FIxUser.Text = FEdit.IndexserverUsername;
            FIxPassword.Text = FEdit.IndexserverPassword;
            FIxSSO.Checked = FEdit.IndexserverUseSSO;
            FSerialPath.Text = FEdit.ArchiveSerialMasterDocPath;
            Row("Lizenzserver / Port", FLicenseServer, FLicensePort);
            Row("Indexserver", FIxUrl);
            Row("Benutzer / SSO", FIxUser, FIxSSO);
            Row("Passwort", FIxPassword);
            Row("Ablagepfad Serienbriefe", FSerialPath);
            FConfigs.Height = 100;
            FConfigs.Width = 300;
            FConfigs.SelectedIndexChanged += (s, e) => ShowRights();
            Row("Dokumentkonfigurationen", FConfigs);
            Row("Feld-ID", FFieldId, Button("Neu", NewConfig), Button("Umbenennen", RenameConfig));
            Row("", Button("Kopieren", CopyConfig), Button("Maske", EditMask));
            FRights.Height = 100;
            FRights.Width = 300;
            // ItemCheck fires before the checked state changes, so SaveRights is posted with
            // BeginInvoke to run once CheckedItems includes the click.
            FRights.ItemCheck += (s, e) => BeginInvoke((Action)SaveRights);
            Row("Rechte", FRights);
            Row("cobra-Gruppe / ELO", FCrmGroups, FEloUsers, Button("Zuordnen", PairGroup));
            // Apply runs before DialogResult is set, so Configuration is filled before the modal
            // dialog closes; Cancel leaves it null.
            var ok = Button("OK", (s, e) => { Apply(); DialogResult = DialogResult.OK; });
            var cancel = Button("Abbrechen", (s, e) => DialogResult = DialogResult.Cancel);
            Row("", ok, cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // The rights list takes users, groups and keys, the ELO pairing box only users and
            // groups; a null list from the controller is skipped.
            var elo = ELOController.GetInstance();
            FRights.Items.AddRange(new[] { elo.GetUsers(), elo.GetGroups(), elo.GetKeys() }.Where(l => l != null).SelectMany(l => l).ToArray());
            FEloUsers.Items.AddRange(new[] { elo.GetUsers(), elo.GetGroups() }.Where(l => l != null).SelectMany(l => l).ToArray());
            FCrmGroups.Items.AddRange((cobraContext?.GroupsOfUser ?? Enumerable.Empty<Cobra.Common.UserManagement.IPrincipal>()).Select(g => g.Longname).ToArray());
            // No ID equals null, so the first configuration is selected, and SelectedIndexChanged
            // then calls ShowRights.
            FillConfigs(null);
        }

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration as the provider-settings XML that velneVoPlugIn.SetSettings reads.
        /// </summary>
        public string getConfiguration()
        {
            // The XmlWriter is disposed before the StringWriter is read, so its buffered output is
            // flushed into the string.
            var serializer = new DataContractSerializer(typeof(Configuration));
            using (var writer = new StringWriter())
            {
                using (var xml = System.Xml.XmlWriter.Create(writer))
                    serializer.WriteObject(xml, Configuration ?? FOriginal);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Only data members take part in the round trip. The password travels as its encrypted
        /// backing field, and a property without DataMember is not carried over.
        /// </summary>
        private static Configuration Copy(Configuration config)
        {
            var serializer = new DataContractSerializer(typeof(Configuration));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, config);
                stream.Position = 0;
                return (Configuration)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Only the values held in text and check controls are written here; configurations, rights
        /// and pairings were already changed on FEdit.
        /// </summary>
        private void Apply()
        {
            FEdit.LicenseServerURL = FLicenseServer.Text;
            FEdit.LicenseServerPort = (int)FLicensePort.Value;
            FEdit.IndexserverURL = FIxUrl.Text;
            FEdit.IndexserverUsername = FIxUser.Text;
            FEdit.IndexserverPassword = FIxPassword.Text;
            FEdit.IndexserverUseSSO = FIxSSO.Checked;
            FEdit.ArchiveSerialMasterDocPath = FSerialPath.Text;
            Configuration = FEdit;
        }

        private Dictionary<int, Classification> Configs => FEdit.DocumentConfigurations.DocumentConfiguations;

        private Classification Selected => FConfigs.SelectedItem as Classification;

        /// <summary>
        /// Entries are shown by ascending ID. The entry whose ID equals selectId is selected,
        /// otherwise the first; an empty list leaves nothing selected.
        /// </summary>
        private void FillConfigs(int? selectId)
        {
            FConfigs.Items.Clear();
            FConfigs.Items.AddRange(Configs.Values.OrderBy(c => c.ID).ToArray());
            var select = Configs.Values.FirstOrDefault(c => c.ID == selectId);
            if (select != null) FConfigs.SelectedItem = select;
            else if (FConfigs.Items.Count > 0) FConfigs.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns null when the dialog was aborted or the name is empty, and callers then do
        /// nothing.
        /// </summary>
        private static string AskName(string name)
        {
            using (var dialog = new RenameDocType(name))
            {
                dialog.ShowDialog();
                return dialog.Aborted || string.IsNullOrEmpty(dialog.name) ? null : dialog.name;
            }
        }

        /// <summary>
        /// When creation reports false, a message is shown. Either way the list is refilled and
        /// selects the entry whose ID equals the field id.
        /// </summary>
        private void NewConfig(object sender, EventArgs e)
        {
            var name = AskName("Neue Dokumentkonfiguration");
            if (name == null) return;
            if (!FEdit.DocumentConfigurations.CreateNewDocumentConfiguration(name, (int)FFieldId.Value, out _))
                MessageBox.Show("Für das Feld " + FFieldId.Value + " gibt es schon eine Konfiguration.");
            FillConfigs((int)FFieldId.Value);
        }

        private void RenameConfig(object sender, EventArgs e)
        {
            var config = Selected;
            var name = config == null ? null : AskName(config.ClassificationName);
            if (name == null) return;
            config.ClassificationName = name;
            FillConfigs(config.ID);
        }

        /// <summary>
        /// The configuration chosen in the dialog takes the selected entry's ID and name before
        /// SaveChangedConfiguration gets it. int.MinValue or an unknown ID means nothing is copied.
        /// </summary>
        private void CopyConfig(object sender, EventArgs e)
        {
            var target = Selected;
            if (target == null) return;
            using (var dialog = new ChoseDocConfig(FEdit))
            {
                dialog.ShowDialog();
                if (dialog.ConfigID == int.MinValue || !FEdit.DocumentConfigurations.TryGetDocumentConfiguration(dialog.ConfigID, out var source)) return;
                source.ID = target.ID;
                source.ClassificationName = target.ClassificationName;
                FEdit.DocumentConfigurations.SaveChangedConfiguration(source);
                FillConfigs(target.ID);
            }
        }

        /// <summary>
        /// Each host keyword definition becomes a CobraField keyed by its Guid, with its name also
        /// used as the logical name; OK with a null LayerConfig stores an empty Mask.
        /// </summary>
        private void EditMask(object sender, EventArgs e)
        {
            var config = Selected;
            if (config == null) return;
            var fields = (FCobraContext?.KeywordDefs ?? Enumerable.Empty<Cobra.Common.DocumentManagement.Classes.KeywordDef>()).Select(k => new CobraField(k.ID, k.Name, k.Name)).ToList();
            using (var dialog = new LayerInformationDialog(config.Mask, fields))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    config.Mask = dialog.LayerConfig ?? new Mask();
            }
        }

        /// <summary>
        /// An item is checked only when the selected configuration has an ACL entry with the same
        /// ID, IsKey and IsGroup, so a user and a group sharing an ID stay apart. Each
        /// SetItemChecked raises ItemCheck and queues a SaveRights, which later rewrites the list
        /// from these same checks.
        /// </summary>
        private void ShowRights()
        {
            var config = Selected;
            for (int i = 0; i < FRights.Items.Count; i++)
            {
                var user = (ELOUser)FRights.Items[i];
                FRights.SetItemChecked(i, config != null && config.ACLUsers.Any(u => u.ID == user.ID && u.IsKey == user.IsKey && u.IsGroup == user.IsGroup));
            }
        }

        /// <summary>
        /// The ACL list is rebuilt from scratch: each checked entry becomes a new ELOUser granted
        /// Read, Write, Delete and Edit, so earlier ACL values are not kept.
        /// </summary>
        private void SaveRights()
        {
            var config = Selected;
            if (config == null) return;
            config.ACLUsers = FRights.CheckedItems.Cast<ELOUser>()
                .Select(u => new ELOUser { ID = u.ID, Name = u.Name, IsGroup = u.IsGroup, IsKey = u.IsKey, ACL = Acl.Read | Acl.Write | Acl.Delete | Acl.Edit }).ToList();
        }

        /// <summary>
        /// Nothing happens unless both boxes have a selection; pairing a group again replaces its
        /// earlier ELO user.
        /// </summary>
        private void PairGroup(object sender, EventArgs e)
        {
            if (FCrmGroups.SelectedItem is string group && FEloUsers.SelectedItem is ELOUser user)
                FEdit.UserGroupPairings[group] = user;
        }
    }
}
