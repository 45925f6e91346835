using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public static class GPDesignerContentHelper
    {
        /// <summary>
        /// ID of the combobox with list of projects.
        /// </summary>
        public const string PrjComboId = "gpd_prjcbx";

        /// <summary>
        /// ID of the HTML view pane.
        /// </summary>
        public const string ViewPaneId = "_gpdviewpane";

        /// <summary>
        /// ID of the error table.
        /// </summary>
        public const string ErrorTableId = "_gpderrortable";

        /// <summary>
        /// ID of Guide Page Designer embedded CSS style.
        /// </summary>
        public const string GPDesignCSSId = "_gpdesigncss";

        /// <summary>
        /// Builds the error table under aParent when given, otherwise as a detached control; the
        /// table always gets the fixed ErrorTableId, so only one should exist per page.
        /// </summary>
        public static GenericControl CreateErrorTable(GenericControl aParent)
        {
            GenericControl outcome = null;
            if (aParent != null)
                outcome = aParent.CreateControl("table");
            else
                outcome = new GenericControl("table");
            outcome.AddClass("gpd_error_table");
            outcome.ID = ErrorTableId;

            return outcome;
        }

        /// <summary>
        /// Creates combobox with list of projects.
        /// </summary>
        /// <param name="aContentProvider">Content provider - parent.</param>
        /// <param name="anOwnerDesigner">Owner Guide Page designer which startes Designer.</param>
        /// <param name="aParentControl">Parent content control.</param>
        public static GenericControl CreateProjectsCombo(TelbeVo.IContentProvider aContentProvider, ZendeLin.GPDesigner anOwnerDesigner, GenericControl aParentControl)
        {
            // With no projects the combo is still created but disabled.
            AlfaStrArray prjNames = anOwnerDesigner.GetProjectsForCombobox();

            Combobox prjSelectCombo = new Combobox(aContentProvider);
            aParentControl.Controls.Add(prjSelectCombo);
            prjSelectCombo.ID = PrjComboId;
            // Selection changes call ProjectSelected on the designer's client object, so that
            // object must exist under GPDesignerControl.JsVarName.
            prjSelectCombo.ClientSelChangedFuncName = GPDesignerControl.JsVarName + ".ProjectSelected";

            if (prjNames.Count == 0)
            {
                prjSelectCombo.Disabled = true;
            }
            else
            {
                for (int i = 0; i < prjNames.Count; i++)
                {
                    string prjName = prjNames[i];
                    // The item value is the position in prjNames, written with the invariant
                    // culture, not the project name.
                    ValuePair prjPair = prjSelectCombo.Items.AddItem(prjName, i.ToString(CultureInfo.InvariantCulture));

                    if (anOwnerDesigner.Project != null)
                    {
                        // Names are compared by exact ordinal string equality; only items matching
                        // the open project are marked selected.
                        if (prjName == anOwnerDesigner.Project.Name)
                        {
                            prjPair.Selected = true;
                        }
                    }

                    // The star is appended to the displayed text only after the name comparison
                    // above, so that comparison is unaffected by it.
                    AlfaCore.GPProject prj = aContentProvider.App.ModelSource.GPManager.FindProjectByName(prjName);
                    if (prj != null)
                        if (prj.Changed)
                            prjPair.Item += "*";
                }
            }

            prjSelectCombo.TabIndex = GPDesignerControl.PrjSelectorTabIndex;
            // Content is created after all items and the tab index are set.
            prjSelectCombo.CreateContent(true);
            return prjSelectCombo;
        }
    }
}
