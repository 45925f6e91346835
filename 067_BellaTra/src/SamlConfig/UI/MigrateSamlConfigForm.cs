using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AlfaCore;

namespace BellaTra.SamlConfig.UI
{
    /// <summary>
    /// Opens a saml.config file for migration and shows which configuration format it holds (a
    /// single SAMLConfiguration, the V0 models, or a SAMLConfigurations list, V1 and later) with
    /// its text. How a format's settings map onto the next one's is in no part, so the form
    /// writes nothing.
    /// </summary>
    public class MigrateSamlConfigForm : Form
    {
        private readonly Label lblFormat;
        private readonly TextBox edtContent;

        public MigrateSamlConfigForm(string aFileName)
        {
            Text = Tr.Translate("Configure SAML Integration") + " - " + Path.GetFileName(aFileName);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(640, 480);

            lblFormat = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            edtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Controls.Add(edtContent);
            Controls.Add(lblFormat);

            string content = File.ReadAllText(aFileName);
            edtContent.Text = content;
            lblFormat.Text = GetFormat(content);
        }

        private static string GetFormat(string aContent)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(aContent);
            string root = doc.DocumentElement.LocalName;
            if (root == "SAMLConfiguration")
                return Tr.Translate("Format: SAMLConfiguration (V0)");
            if (root == "SAMLConfigurations")
                return Tr.Translate("Format: SAMLConfigurations (V1 or later)");
            return string.Format(Tr.Translate("Unknown SAML configuration format: {0}"), root);
        }
    }
}
