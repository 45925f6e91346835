/*
 * Edits the Windows domain authorization list of one alias. Each grid row shows a domain's name
 * with its allowed and denied users and keeps the domain object in its Tag. Create, edit, delete
 * and the Allow All toggle change alias.ServerOptions.AuthorizationDef directly, then write the
 * whole alias manager back to its XML file. After a create or edit the grid is rebuilt from the
 * domain list with the changed domain selected, while a delete removes rows from the existing
 * grid.
 */
using System;
using System.Windows.Forms;
using AlfaDesign;
using AlfaCore;
using QuanoLix;
using BellaTra;

namespace ZalraNo
{
    public class AlfaAdminAuthorizationConfigDataSetPanel : AlfaDataSetPanel
    {
        AlfaMSAlias alias;
        AlfaMSAliasManager aliasManager;
        /// <summary>
        /// Read once in the constructor to set the starting check state of the Allow All menu item.
        /// </summary>
        bool bAllowAll;

        public AlfaAdminAuthorizationConfigDataSetPanel(AlfaMSAliasManager aliasManager, AlfaMSAlias alias)
            : base(true, false)
        {
            this.alias = alias;
            this.aliasManager = aliasManager;
            bAllowAll = alias.ServerOptions.AuthorizationDef.AllowAll;
            // The button setup reads bAllowAll, so it runs only after the fields above are set.
            AddActionBarButtons();
            DataSet = GetDataSet();
        }

        protected override void AddActionBarButtons()
        {
            ToolStripDropDownButton btnNew =
                AddDropDownButton(ButtonOperation.Create, Tr.Translate("New"), true, true);
            AddDropDownItem(btnNew, Tr.Translate("Create..."), true, true).Click +=
                aCreateBtn_Click;
            AddButton(ButtonOperation.Edit, null, false, false).Click +=
                anEditBtn_Click;
            ToolStripDropDownButton actions = AddDropDownButton(ButtonOperation.Action, Tr.Translate("Action"), true, true);
            ToolStripItem allowAllItem = AddDropDownItem(actions, Tr.Translate("Allow All Domains"), true, false);
            ((ToolStripMenuItem)allowAllItem).Checked = bAllowAll;
            allowAllItem.Click += anActionAllowAllBtn_Click;
            AddButton(ButtonOperation.Delete, null, false, true).Click +=
                aDeleteBtn_Click;
        }

        private void aCreateBtn_Click(object sender, EventArgs e)
        {
            AlfaAdminDomainAuthorizationDialog accessPointDlg = new
                AlfaAdminDomainAuthorizationDialog(alias.ServerOptions.AuthorizationDef.Domains);
            if (accessPointDlg.ShowDialog(this) == DialogResult.OK)
            {
                AlfaMSAliasWinAthorization.WinDomain domain = accessPointDlg.DomainDef;
                alias.ServerOptions.AuthorizationDef.Domains.Add(domain);
                // Each change is saved to AlfaMSAliasManager.FileFullName at once, and the grid is
                // rebuilt with the new domain selected.
                aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);
                DataSet = GetDataSet(domain);
            }
        }

        private void anEditBtn_Click(object sender, EventArgs e)
        {
            // Editing acts on the first selected row and reads its domain from the row's Tag.
            int index = grid.DataSet.SelectedIndexes[0];
            AlfaMSAliasWinAthorization.WinDomain domain = (AlfaMSAliasWinAthorization.WinDomain)grid.DataSet[index].Tag;
            AlfaMSAliasWinAthorization.WinDomainArray domains = alias.ServerOptions.AuthorizationDef.Domains;

            AlfaAdminDomainAuthorizationDialog accessPointDlg = new AlfaAdminDomainAuthorizationDialog(domains, domain.Name);

            if (accessPointDlg.ShowDialog(this) == DialogResult.OK)
            {
                AlfaMSAliasWinAthorization.WinDomain accessPointNew = accessPointDlg.DomainDef;

                // The matching entry is replaced, saved and reselected; if no entry matches,
                // nothing is saved and the grid keeps its data.
                for (int i = 0; i < domains.Count; i++)
                    if (domains[i] == accessPointNew) //found it
                    {
                        domains[i] = accessPointNew;
                        aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);
                        DataSet = GetDataSet(accessPointNew);
                        return;
                    }
            }
        }

        private void aDeleteBtn_Click(object sender, EventArgs e)
        {
            if (AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected item(s) permanently?")))
            {
                // Walks the selected indexes from last to first; each domain is taken from its
                // row's Tag and removed from the alias before the row is removed from the grid.
                for (int i = grid.DataSet.SelectedIndexes.Count - 1; i >= 0; i--)
                {
                    int index = grid.DataSet.SelectedIndexes[i];
                    AlfaMSAliasWinAthorization.WinDomain domain = (AlfaMSAliasWinAthorization.WinDomain)grid.DataSet[index].Tag;
                    alias.ServerOptions.AuthorizationDef.Domains.RemoveObject(domain);
                    grid.DataSet.Rows.RemoveAt(index);
                    grid.Refresh();
                }
                // The file is written once, after all selected domains are removed.
                aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);
                AlfaGui.ShowInfo(Tr.Translate("The selected item(s) has been deleted successfully."));
            }
        }

        private void anActionAllowAllBtn_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = ((ToolStripMenuItem)sender);
            // The menu item's check state is flipped, copied into AllowAll and saved, so the item
            // and the setting stay in step.
            item.Checked = !item.Checked;
            alias.ServerOptions.AuthorizationDef.AllowAll = item.Checked;
            aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);
        }

        private AlfaDataSet GetDataSet(AlfaMSAliasWinAthorization.WinDomain toSelect)
        {
            int select = -1;
            AlfaDataSet ds = new AlfaDataSet(new AlfaStrArray(new string[]
                {"Name","Allowed Users","Denied Users"}));
            // The new data set is also stored in the panel's ds field, which SetDomainToRow uses
            // to look up column indexes.
            this.ds = ds;
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(Tr.Translate("Allowed Users"), ds.GetColIndex("Allowed Users"));
            ds.Info.CreateColInfo(Tr.Translate("Denied Users"), ds.GetColIndex("Denied Users"));

            for (int i = 0; i < alias.ServerOptions.AuthorizationDef.Domains.Count; i++)
            {
                AlfaMSAliasWinAthorization.WinDomain domain = alias.ServerOptions.AuthorizationDef.Domains[i];
                AlfaDataSetRow dsRow = ds.AddEmptyRow();
                // The row whose domain Equals toSelect is remembered; with null nothing is
                // selected, and if several match, the last index wins.
                if (toSelect != null)
                    if (domain.Equals(toSelect))
                        select = i;

                SetDomainToRow(dsRow, domain);
            }
            if (select != -1)
                ds.Select(select, true);
            return ds;
        }

        private AlfaDataSet GetDataSet()
        {
            return GetDataSet(null);
        }

        private void SetDomainToRow(AlfaDataSetRow aRow, AlfaMSAliasWinAthorization.WinDomain aDomain)
        {
            aRow.Values[ds.GetColIndex("Name")].Set(aDomain.Name);
            // Allowed and denied user lists are shown as comma-joined strings.
            aRow.Values[ds.GetColIndex("Allowed Users")].Set(aDomain.AllowUsers.ToCommaString());
            aRow.Values[ds.GetColIndex("Denied Users")].Set(aDomain.DenyUsers.ToCommaString());
            // The Tag links the row back to its domain object, which the edit and delete handlers
            // read.
            aRow.Tag = aDomain;
        }
    }
}
