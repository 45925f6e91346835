/*
 * Adds developer-menu handlers that move property group assignments between the loaded model and
 * pipe-separated text files, and that export or import the icon references of class settings. Each
 * export handler asks for a target file, walks MS.Classes or MS.ViewManager.ClassSettingsArray and
 * writes one line per record. Each import handler reads such a file, resolves class, property or
 * class settings by name, replaces their Group arrays and saves through MS.ExpandManager once
 * after the loop. Problems with single lines are gathered into a text buffer and offered for
 * saving after the run instead of stopping it. Both group exports write
 * ClassOrSettingsName|PropertyName|Kind|comma list, which the matching import reads back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using ZentaTro;
using BellaTra;
using System.Drawing.Printing;

using MSWinForms = System.Windows.Forms;

namespace EvlaVex
{
    #region  Type: TorlafenDeveloperMainForm

    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Writes the group assignments of every global property of every class to a chosen file,
        /// one line per non-empty group list. The kind field is "Group" for the property's own
        /// Group and "PropertyLocalSettings" for the class's local settings of that property. A
        /// property with both lists emits two lines, and a property with neither emits none, so
        /// OnParsePropertyPropertyGroupsInfoFile can read the result back.
        /// </summary>
        private void OnGeneratePropertyPropertyGroupsInfoFile(object sender, EventArgs ev)
        {
            // The finally block restores the default cursor on every exit, including the early
            // return when the dialog is cancelled.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Fields are joined with a pipe and group names with commas, so the four fields
                // stay apart only while no class or property name contains a pipe.
                string separator = "|";

                SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Filter = "CSV|*.csv";
                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                // Cancelling writes no file and shows no message.
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();


                for (int c = 0; c < MS.Classes.Count; c++)
                {
                    AlfaCore.AlfaClass ac = MS.Classes[c];
                    AlfaCore.AlfaPropertyArray pa = ac.GlobalProperties;
                    for (int p = 0; p < pa.Count; p++)
                    {
                        AlfaCore.AlfaProperty ap = pa[p];

                        string info = "";
                        if (ap.Group.Count > 0)
                        {
                            info = ac.Name + separator + ap.Name + separator + "Group" + separator + ap.Group.ToCommaString();
                            sb.AppendLine(info);
                        }
                        // The result may be null, which the check below handles; only a non-empty
                        // Group of these settings adds the second line.
                        var pls = ac.GetCreatePropertyLocalSettings(ap.Name);

                        if (pls != null && pls.Group.Count > 0)
                        {
                            info = ac.Name + separator + ap.Name + separator + "PropertyLocalSettings" + separator + pls.Group.ToCommaString();
                            sb.AppendLine(info);
                        }

                    }
                }
                string res = sb.ToString();
                // The whole text is written in one call, replacing any existing file; a model with
                // no grouped properties yields an empty file.
                File.WriteAllText(dialog.FileName, res);

            }
            catch (System.Exception exc)
            {
                // Any failure, including a file that cannot be written, is shown as a message and
                // nothing is rethrown.
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads a file in the format written by OnGeneratePropertyPropertyGroupsInfoFile and
        /// replaces the matching Group arrays in the model. Lines that do not split into exactly
        /// four fields, or whose group list is empty, are skipped without a warning. Lines naming a
        /// missing class or property are reported. Any kind other than "Group" targets the local
        /// settings of the property.
        /// </summary>
        private void OnParsePropertyPropertyGroupsInfoFile(object sender, EventArgs ev)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                string separator = "|";

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = Tr.Translate("CSV") + " |*.csv";
                dialog.CheckFileExists = true;
                dialog.RestoreDirectory = true;

                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string fileName = dialog.FileName;
                StringBuilder sb = new StringBuilder();


                // The file is read whole; FileInfo.FullName turns the chosen name into an absolute
                // path first.
                string[] lines = File.ReadAllLines(new FileInfo(fileName).FullName);
                for (int l = 0; l < lines.Count(); l++)
                {
                    string line = lines[l];
                    AlfaStrArray af = new AlfaStrArray(line, separator);
                    // A header line, or a name containing a pipe, yields a different field count
                    // and is passed over silently.
                    if (af.Count == 4)
                    {
                        string ClassName = af[0];
                        string PropName = af[1];
                        string type = af[2];
                        string gp = af[3];

                        // An empty group list is ignored, so an import cannot clear groups that
                        // already exist.
                        if (!string.IsNullOrEmpty(gp))
                        {


                            AlfaClass ac = this.MS.FindClassByName(ClassName);
                            if (ac == null)
                            {
                                string msg = "Error processing line: " + line + " => Class " + ClassName + " not found.";
                                sb.AppendLine(msg);
                                continue;
                            }
                            AlfaProperty ap = ac.GlobalProperties.Find(PropName);
                            if (ap == null)
                            {
                                string msg = "Error processing line: " + line + " => Property " + PropName + " not found.";
                                sb.AppendLine(msg);
                                continue;
                            }
                            // The comparison is exact and case-sensitive, so "group" or
                            // "PropertyLocalSettings" both take the local-settings branch.
                            if (type == "Group")
                            {
                                // The property's group list is replaced wholesale by the parsed
                                // list, not merged with it.
                                ap.Group = new AlfaStrArray(gp, ",");
                            }
                            else
                            {
                                AlfaCore.AlfaPropertyLocalSettings pls = ac.GetCreatePropertyLocalSettings(ap.Name);
                                if (pls != null)
                                {
                                    pls.Group = new AlfaStrArray(gp, ",");
                                }
                                else
                                {
                                    string msg = "Error processing line: " + line + " => Local Settings not found.";
                                    sb.AppendLine(msg);

                                    continue;
                                }
                            }
                            // Both flags are set only after a successful assignment; the
                            // ClassChanged flag is what triggers the single save after the loop.
                            ac.Changed = true;
                            MS.ExpandManager.ClassModelManager.ClassChanged = true;
                        }
                    }
                }
                // Saving once after all lines means a run where no line was applied triggers no
                // save from this loop.
                if (MS.ExpandManager.ClassModelManager.ClassChanged)
                {
                    MS.ExpandManager.SaveChanges(null);
                }
                string warnings = sb.ToString();
                // The warning file is offered only when at least one line failed.
                if (!string.IsNullOrEmpty(warnings))
                {
                    SaveFileDialog dialog2 = new System.Windows.Forms.SaveFileDialog();
                    dialog2.Filter = "TXT|*.txt";
                    DialogResult dr2 = dialog2.ShowDialog();
                    dialog2.Dispose();
                    if (dr2 != System.Windows.Forms.DialogResult.OK)
                    {
                        // Skipping the warning file also skips the final message, but the model
                        // changes are already saved at this point.
                        return;
                    }

                    File.WriteAllText(dialog2.FileName, warnings);
                }

                AlfaGui.ShowInfo("Operation finished.");
            }
            catch (System.Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Restores property groups from the text of the stored XML object
        /// MasterClassPropertiesBefore48781, whose lines use the same four-field pipe format as the
        /// group export. Unlike the file import, it clears each target list and adds entries one at
        /// a time, skipping repeats, so a field A,B,A leaves A and B. Each unresolved line becomes
        /// a row in the dataset ds with the step, the raw line and the reason.
        /// </summary>
        private void OnUndoMasterPropertyGroupChanges(object sender, EventArgs ev)
        {
            AlfaCore.AlfaDataSet ds = new AlfaCore.AlfaDataSet();
            ds.AddColumn("Step", AlfaValueType.String);
            ds.AddColumn("Processesed Data", AlfaValueType.String);
            ds.AddColumn("Warning", AlfaValueType.String);
            ds.CreateDefaultInfo();
            ds.Name = "AcceleratorPropertyGroupMigrationWarnings";
            ds.Caption = "Property Group Migration Warnings";
            AlfaXmlObject aXmlObject = MS.ViewManager.XmlObjects.FindByName("MasterClassPropertiesBefore48781");
            // When the stored object does not exist the method does nothing.
            if (aXmlObject != null)
            {
                // Lines must be separated by Environment.NewLine; RemoveEmptyEntries drops blank
                // lines before parsing.
                var infos = aXmlObject.XmlDef.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                string separator = "|";
                for (int l = 0; l < infos.Count(); l++)
                {
                    string line = infos[l];
                    AlfaStrArray af = new AlfaStrArray(line, separator);
                    if (af.Count == 4)
                    {
                        string ClassName = af[0];
                        string PropName = af[1];
                        string type = af[2];
                        string gp = af[3];

                        if (!string.IsNullOrEmpty(gp))
                        {


                            AlfaClass ac = this.MS.FindClassByName(ClassName);
                            if (ac == null)
                            {
                                // Each warning first appends an empty row, then fills it through
                                // ds.Count - 1, which is the index of the row just added.
                                ds.AddEmptyRow();
                                ds.PutValue(ds.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                ds.PutValue(ds.Count - 1, "Warning", string.Format("Class '{0}' not found.", ClassName));
                                ds.PutValue(ds.Count - 1, "Processesed Data", line);
                                continue;
                            }
                            AlfaProperty ap = ac.GlobalProperties.Find(PropName);
                            if (ap == null)
                            {
                                ds.AddEmptyRow();
                                ds.PutValue(ds.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                ds.PutValue(ds.Count - 1, "Warning", string.Format("Property '{0}' not found in Class '{1}'.", PropName, ClassName));
                                ds.PutValue(ds.Count - 1, "Processesed Data", line);

                                continue;
                            }
                            if (type == "Group")
                            {
                                AlfaStrArray gps = new AlfaStrArray(gp, ",");
                                // Clearing first makes the stored list the only source of the
                                // groups; the Contains check keeps each name once.
                                ap.Group.Clear();
                                for (int i = 0; i < gps.Count; i++)
                                {
                                    string grp = gps[i];
                                    if (!ap.Group.Contains(grp))
                                    {
                                        ap.Group.Add(grp);
                                    }
                                }
                            }
                            else
                            {
                                AlfaCore.AlfaPropertyLocalSettings pls = ac.GetCreatePropertyLocalSettings(ap.Name);
                                if (pls != null)
                                {
                                    AlfaStrArray gps = new AlfaStrArray(gp, ",");
                                    // Same clear-and-add rule as above, applied to the local
                                    // settings of the property.
                                    pls.Group.Clear();
                                    for (int i = 0; i < gps.Count; i++)
                                    {
                                        string grp = gps[i];
                                        if (!pls.Group.Contains(grp))
                                        {
                                            pls.Group.Add(grp);
                                        }
                                    }
                                }
                                else
                                {
                                    ds.AddEmptyRow();
                                    ds.PutValue(ds.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                    ds.PutValue(ds.Count - 1, "Warning", string.Format("Local Settings not found for '{0}'.", ClassName + "." + PropName));
                                    ds.PutValue(ds.Count - 1, "Processesed Data", line);

                                    continue;
                                }
                            }
                            // Flags are set only when a line was applied, and the save below runs
                            // once after the whole list.
                            ac.Changed = true;
                            MS.ExpandManager.ClassModelManager.ClassChanged = true;
                        }
                    }
                }
                if (MS.ExpandManager.ClassModelManager.ClassChanged)
                {
                    MS.ExpandManager.SaveChanges(null);
                }
            }

            return;
        }


        /// <summary>
        /// Exports the group lists kept on class settings entries, one pipe-separated line per
        /// property entry whose class and property both exist, written even when that entry's group
        /// list is empty. The first field is the class settings name, not the class name, which is
        /// what OnParseClassSettingsPropertyPropertyGroupsInfoFile looks up. Missing classes or
        /// properties go to a separate warning text.
        /// </summary>
        private void OnGenerateClassSettingsPropertyPropertyGroupsInfoFile(object sender, EventArgs ev)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                string separator = "|";
                SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Filter = "CSV|*.csv";
                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();
                StringBuilder warnings = new StringBuilder();


                for (int i = 0; i < MS.ViewManager.ClassSettingsArray.Count; i++)
                {
                    AlfaClassSettings acs = MS.ViewManager.ClassSettingsArray[i];
                    AlfaCore.AlfaClass ac = MS.FindClassByName(acs.ClassName);
                    if (ac == null)
                    {
                        warnings.AppendLine("Class " + acs.ClassName + " not found.");
                        // A missing class skips all property entries of these settings with a
                        // single warning.
                        continue;
                    }
                    AlfaClassPropSettingsArray apsa = acs.Properties;
                    for (int p = 0; p < apsa.Count; p++)
                    {
                        AlfaClassPropSettings aps = apsa[p];
                        AlfaCore.AlfaProperty ap = ac.GlobalProperties.Find(aps.PropName);


                        if (ap == null)
                        {
                            warnings.AppendLine("Property " + acs.ClassName + "." + aps.PropName + " not found.");
                            continue;
                        }
                        // The written group list comes from the settings entry aps; the class
                        // property ap only confirms that the property exists.
                        string info = acs.Name + separator + aps.PropName + separator + "Group" + separator + aps.Group.ToCommaString();
                        sb.AppendLine(info);
                    }
                }
                string res = sb.ToString();
                // The main file is written before the warnings dialog, so cancelling that dialog
                // keeps the export but skips the final message.
                File.WriteAllText(dialog.FileName, res);
                string warningsStr = warnings.ToString();
                if (!string.IsNullOrEmpty(warningsStr))
                {
                    SaveFileDialog dialog2 = new System.Windows.Forms.SaveFileDialog();
                    dialog2.Filter = "TXT|*.txt";
                    DialogResult dr2 = dialog2.ShowDialog();
                    dialog2.Dispose();
                    if (dr2 != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    File.WriteAllText(dialog2.FileName, warningsStr);
                }
                AlfaGui.ShowInfo("Groups from Class Settings have been exported to file " + dialog.FileName);
            }
            catch (System.Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Imports the file written by OnGenerateClassSettingsPropertyPropertyGroupsInfoFile into
        /// class settings entries. The kind field is read but not used to choose a target. Each
        /// line is resolved as settings name, then the class of those settings, then the property.
        /// A missing settings entry for the property is created, and the group list is replaced
        /// only when its string form differs from the stored one.
        /// </summary>
        private void OnParseClassSettingsPropertyPropertyGroupsInfoFile(object sender, EventArgs ev)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                string separator = "|";

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = Tr.Translate("CSV") + " |*.csv";
                dialog.CheckFileExists = true;
                dialog.RestoreDirectory = true;

                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string fileName = dialog.FileName;
                StringBuilder sb = new StringBuilder();


                string[] lines = File.ReadAllLines(new FileInfo(fileName).FullName);
                for (int l = 0; l < lines.Count(); l++)
                {
                    string line = lines[l];
                    AlfaStrArray af = new AlfaStrArray(line, separator);
                    if (af.Count == 4)
                    {
                        string ClassSettingsName = af[0];
                        string PropName = af[1];
                        string type = af[2];
                        // Unlike the class-level import, an empty fourth field is not filtered
                        // out; it is parsed and compared like any other list.
                        AlfaStrArray gps = new AlfaStrArray(af[3], ",");

                        AlfaClassSettings acs = this.MS.ViewManager.ClassSettingsArray.FindByName(ClassSettingsName);
                        if (acs == null)
                        {
                            string msg = "Error processing line: " + line + " => Class Settings " + ClassSettingsName + " not found.";
                            sb.AppendLine(msg);
                            continue;
                        }
                        AlfaCore.AlfaClass ac = this.MS.FindClassByName(acs.ClassName);
                        if (ac == null)
                        {
                            string msg = "Error processing line: " + line + " => Class " + acs.ClassName + " not found.";
                            sb.AppendLine(msg);
                            continue;
                        }
                        AlfaCore.AlfaProperty ap = ac.GlobalProperties.Find(p => p.Name == PropName);
                        if (ap == null)
                        {
                            string msg = "Error processing line: " + line + " => Property " + PropName + " not found.";
                            sb.AppendLine(msg);
                            continue;
                        }
                        QuanoLix.AlfaClassPropSettings cps = acs.Properties.Find(p => p.PropName == PropName);
                        if (cps == null)
                        {
                            // The new entry takes the property name and the class name of the
                            // settings and is added to acs.Properties before its group list is
                            // compared.
                            cps = new AlfaClassPropSettings();
                            cps.PropName = PropName;
                            cps.ClassName = acs.ClassName;
                            acs.Properties.Add(cps);
                        }
                        // Only a difference in the string forms replaces the list and raises both
                        // flags, so a file identical to the model causes no save.
                        if (cps.Group.ToString() != gps.ToString())
                        {
                            cps.Group = gps;
                            acs.Changed = true;
                            this.MS.ExpandManager.Changed = true;
                        }
                    }
                }
                // This import saves on ExpandManager.Changed, not on the ClassChanged flag used by
                // the class-level imports.
                if (MS.ExpandManager.Changed)
                {
                    MS.ExpandManager.SaveChanges(null);
                }
                string warnings = sb.ToString();
                if (!string.IsNullOrEmpty(warnings))
                {
                    SaveFileDialog dialog2 = new System.Windows.Forms.SaveFileDialog();
                    dialog2.Filter = "TXT|*.txt";
                    DialogResult dr2 = dialog2.ShowDialog();
                    dialog2.Dispose();
                    if (dr2 != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    File.WriteAllText(dialog2.FileName, warnings);
                }

                AlfaGui.ShowInfo("Operation finished.");
            }

            catch (System.Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Runs export, import, class-settings export and class-settings import in that order, each
        /// opening its own dialogs. Cancelling a dialog only returns from that step, so the next
        /// step still runs and asks for its own file.
        /// </summary>
        private void OnMigrateAcceleratorGroupsToMaster(object sender, EventArgs ev)
        {
            this.OnGeneratePropertyPropertyGroupsInfoFile(sender, ev);
            this.OnParsePropertyPropertyGroupsInfoFile(sender, ev);
            this.OnGenerateClassSettingsPropertyPropertyGroupsInfoFile(sender, ev);
            this.OnParseClassSettingsPropertyPropertyGroupsInfoFile(sender, ev);
        }

        /// <summary>
        /// Shows the current user's Teams profile as text. GetMe is called only when the user holds
        /// a refresh token and the Teams configuration is enabled; otherwise the text explains
        /// which condition failed.
        /// </summary>
        private void OnGetTeamsMeInfo(object sender, EventArgs ev)
        {
            string ms = "";
            try
            {
                if (!string.IsNullOrEmpty(MS.User.teamsInfo.TeamsRefreshToken))
                {
                    if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(MS).TeamsEnabled)
                    {
                        ms = new TeamsManager(MS).GetMe("", true, true, false);
                    }
                    else
                    {
                        ms = "Teams functionality is not enabled";
                    }
                }
                else
                {
                    ms = "Current user does not have refresh token";
                }
            }
            catch (Exception exc)
            {
                // An exception does not escape; its message becomes the displayed text, so the
                // window below opens in every case.
                ms = " Errors found: " + exc.Message;
            }
            AlfaGui.ShowText("MS Teams User Info from Token (https://graph.microsoft.com/v1.0/me endpoint)", ref ms, false);
        }

        /// <summary>
        /// Reads comma-separated lines of settings name, icon name and accessibility, and points
        /// each named class settings at that icon. Lines without exactly three fields or with an
        /// empty icon name are skipped silently. A missing settings entry or an icon unknown to
        /// IconManager is reported, and so is a line whose settings already use that icon.
        /// </summary>
        private void OnUpdateClassSettingsIconsFromFile(object sender, EventArgs ev)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                // A comma separates fields here, matching the file written by
                // OnGenerateClassSettingsIconsFile rather than the pipe used by the group files.
                string separator = ",";

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = Tr.Translate("CSV") + " |*.csv";
                dialog.CheckFileExists = true;
                dialog.RestoreDirectory = true;

                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string fileName = dialog.FileName;
                StringBuilder sb = new StringBuilder();


                string[] lines = File.ReadAllLines(new FileInfo(fileName).FullName);
                for (int l = 0; l < lines.Count(); l++)
                {
                    string line = lines[l];
                    AlfaStrArray af = new AlfaStrArray(line, separator);
                    if (af.Count == 3)
                    {
                        string ClassSettingsName = af[0];
                        string iconname = af[1];
                        string accessibility = af[2];

                        if (!string.IsNullOrEmpty(iconname))
                        {
                            AlfaClassSettings acs = this.MS.ViewManager.ClassSettingsArray.FindByName(ClassSettingsName);
                            if (acs == null)
                            {
                                string msg = "Error processing line: " + line + " => Class Settings " + ClassSettingsName + " not found.";
                                sb.AppendLine(msg);
                                continue;
                            }

                            QuanoLix.AlfaIcon icon = this.MS.IconManager.GetIcon(iconname);
                            if (icon == null)
                            {
                                string msg = "Error processing line: " + line + " => Icon " + iconname + " not found.";
                                sb.AppendLine(msg);
                                continue;
                            }

                            // Only a different picture name marks the settings as changed and
                            // passes them to ViewManager.ChangeObject; an equal one yields a note
                            // instead.
                            if (acs.Picture != iconname)
                            {
                                acs.Changed = true;
                                acs.Picture = iconname;
                                this.MS.ViewManager.ChangeObject(acs);
                            }
                            else
                            {
                                string msg = "Class Settings not changed: " + line + " => The class Settings " + ClassSettingsName + " already reference the icon.";
                                sb.AppendLine(msg);
                            }
                        }
                    }
                }
                if (MS.ExpandManager.Changed)
                {
                    MS.ViewManager.SaveIntoDatabase();
                }
                string warnings = sb.ToString();
                if (!string.IsNullOrEmpty(warnings))
                {
                    SaveFileDialog dialog2 = new System.Windows.Forms.SaveFileDialog();
                    dialog2.Filter = "TXT|*.txt";
                    DialogResult dr2 = dialog2.ShowDialog();
                    dialog2.Dispose();
                    if (dr2 != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    File.WriteAllText(dialog2.FileName, warnings);
                }

                // Reached after the optional warning file, or directly when every line applied
                // cleanly.
                AlfaGui.ShowInfo("Operation finished.");
            }
            catch (System.Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }


        }

        /// <summary>
        /// Writes one comma-separated line of settings name, picture name and icon accessibility
        /// for each class settings whose picture is set and resolves through IconManager. Settings
        /// whose picture names no known icon are left out without a warning. The output matches the
        /// three-field format read by OnUpdateClassSettingsIconsFromFile.
        /// </summary>
        private void OnGenerateClassSettingsIconsFile(object sender, EventArgs ev)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                string separator = ",";
                AlfaStrArray privates = new AlfaStrArray();
                SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Filter = "CSV|*.csv";
                DialogResult dr = dialog.ShowDialog();
                dialog.Dispose();
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();

                foreach (AlfaClassSettings acs in this.MS.ViewManager.ClassSettingsArray)
                {
                    if (!string.IsNullOrEmpty(acs.Picture))
                    {
                        AlfaIcon icon = MS.IconManager.GetIcon(acs.Picture);
                        if (icon != null)
                        {
                            sb.AppendLine(acs.Name + separator + acs.Picture + separator + icon.Accessibility.ToString());
                            // Pictures of private icons are also collected, each wrapped in single
                            // quotes, into privates.
                            if (icon.Accessibility == AlfaAccessibility.Private)
                            {
                                if (!privates.Contains(acs.Picture))
                                {
                                    privates.Add("'" + acs.Picture + "'");
                                }
                            }
                        }
                    }

                }
                string res = sb.ToString();
                File.WriteAllText(dialog.FileName, res);
                string listing = privates.ToCommaString();
            }
            catch (System.Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Exports icon data after checking that the model contains the class ALFA_ICON. Besides
        /// the XML file written by PropValueExportIcons at the chosen path, two pipe-separated text
        /// files with header lines are written next to it. Only default, non-private class settings
        /// are checked: those whose picture is empty or names an existing icon go to the update
        /// list, the rest to the warnings list.
        /// </summary>
        private void OnExportAlfaIconInstances(object sender, EventArgs ev)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                // The TORLAFEN_ICON class is required. Its absence raises an error before any file
                // dialog opens.
                AlfaCore.AlfaClass ac = this.MS.Classes.Find(c => c.Name == "ALFA_ICON");
                if (ac == null)
                {
                    throw new Exception("ALFA_ICON class not found");
                }

                SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Filter = "xml files (*.xml)|*.xml";
                dialog.RestoreDirectory = true;
                // Cancelling returns before any file is written; the finally block still resets
                // the cursor.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                dialog.Dispose();

                QuanoLix.AlfaIconArray icons = this.MS.IconManager.GetAllIcons();
                StringBuilder sbToUpdate = new StringBuilder();
                StringBuilder sbWarnings = new StringBuilder();

                this.Cursor = Cursors.WaitCursor;
                AlfaStrArray validIcons = new AlfaStrArray();
                sbToUpdate.AppendLine("ClassNameAndStereotype|ClassSettingsName|Picture");
                sbWarnings.AppendLine("ClassNameAndStereotype|ClassSettingsName|Picture|Message");
                foreach (AlfaClassSettings cs in MS.ViewManager.ClassSettingsArray)
                {
                    if (cs.IsDefault && !cs.IsPrivate)
                    {
                        // An empty picture also counts as valid, so an empty name can end up in
                        // validIcons and the update list.
                        if (icons.Find(i => i.Name == cs.Picture) != null || string.IsNullOrEmpty(cs.Picture))
                        {
                            validIcons.Add(cs.Picture);
                            sbToUpdate.AppendLine(cs.ClassNameAndStereotype + "|" + cs.Name + "|" + cs.Picture);
                        }
                        else
                        {
                            sbWarnings.AppendLine(cs.ClassNameAndStereotype + "|" + cs.Name + "|" + cs.Picture + "|Icon Not Found.");
                        }
                    }

                }
                // The side-file names append a suffix to the full chosen name, so icons.xml
                // produces icons.xml_TOUPDATE.txt and icons.xml_WARNINGS.txt.
                File.WriteAllText(dialog.FileName + "_TOUPDATE.txt", sbToUpdate.ToString());
                File.WriteAllText(dialog.FileName + "_WARNINGS.txt", sbWarnings.ToString());

                PropValueExportIcons peIcons = new PropValueExportIcons();
                // The XML export receives the ALFA_ICON class and the picture names collected
                // above, including any repeats.
                peIcons.ExportAllPropertyValues(dialog.FileName, AlfaCore.AlfaRunTimeEnv.ModelSource, ac, validIcons);
                AlfaGui.ShowInfo(string.Format("File {0} has been created.", dialog.FileName));
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }

    #endregion
}
