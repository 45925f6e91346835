/*
 * Restricts a project selector to one project stereotype, either fixed by the caller or chosen by
 * the user. On view entry, a stereotype passed through the activator's "SelectorStereotype" global
 * is stored, and it then takes precedence everywhere. The stereotype combo gets only that option,
 * or else all searchable stereotypes plus a leading row. The simple-search SQL gets an extra
 * Stereotype condition. The explorer tree removes nodes of the selector's class that carry a
 * different stereotype.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJ_Selector : StandardObjectSelector
    {
        /// <summary>
        /// Empty means no stereotype is fixed, and the user's combo choice (or the base class's
        /// stereotype in the explorer) is used instead.
        /// </summary>
        string predefinedStereotype = "";

        public PRJ_Selector()
            : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base entry logic runs first, so its setup is done before the stereotype is read.
            base.OnEnterView(aView);
            try
            {
                // soll nur noch Projekte eines bestimmten Stereotyps ausgewählt werden können?
                if (aView.SelectorInfo.Activator != null)
                {
                    string ste = aView.SelectorInfo.Activator.Globals["SelectorStereotype"] as string;
                    // A null or empty global leaves any earlier value unchanged.
                    if (!string.IsNullOrEmpty(ste))
                    {
                        predefinedStereotype = ste;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ProjectManager pm = new ProjectManager(Cntx);
                pm.Init();

                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.AddColumn("Name", AlfaValueType.String, false);

                // Fixed-stereotype path: the combo gets that single option, and its name is also
                // written into the context, so later search code reads the same value.
                if (!string.IsNullOrEmpty(predefinedStereotype))
                {
                    // Stereotype wird vorgegeben: ComboBox anzeigen mit nur dieser Option
                    if (pm.GetStereotype(predefinedStereotype) is not ProjectStereotype ste)
                    {
                        // If the stereotype is unknown to the project manager, the control is left
                        // without a data set.
                        return;
                    }

                    ds.AddEmptyRow();
                    ds.PutValue(0, "Name", ste.Name);
                    ds[0][0].TranslatedDatum = Tr.TranslateMM(ste.Caption);

                    Cntx.PutValue(aView.ContextReference, "Stereotype", ste.Name);
                    ds.Select(0, true);
                    aCtrl.DataSet = ds;
                    return;
                }

                // alle Stereotypen holen
                ProjectStereotypeArray arr = pm.GetAllStereotypes();
                // Only stereotypes whose "Project:<name>" class is searchable in the solution are
                // offered.
                for (int i = 0; i < arr.Count; i++)
                {
                    string st = "Project:" + arr[i].Name;
                    if (Cntx.ModelSource.Solution.IsClassSearchable(st))
                    {
                        ds.AddEmptyRow();
                        int row = ds.Count - 1;
                        ds.PutValue(row, "Name", arr[i].Name);
                        ds[row][0].TranslatedDatum = Tr.TranslateMM(arr[i].Caption);
                    }
                }

                // With no searchable stereotype, the control is not given a data set at all.
                if (ds.Count == 0)
                    return;

                // Inserts a leading row ahead of the stereotype rows.
                ds.InsertRow(0);

                string s = Cntx.GetStrValue(aView.ContextReference, "Stereotype");
                // The row that matches the stereotype already in the context is preselected, so
                // the choice survives a refresh.
                ds.Select(s, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }

        }

        protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
        {
            AlfaSql sql = base.GetSimpleSql(anObject, aShowProps);

            // Only queries on the Project class are narrowed, and queries on other classes pass
            // through unchanged.
            if (sql.Class != "Project")
                return sql;

            // wenn ein bestimmtes Stereotypen erwartet wird, dann wird nur danach gesucht.
            string ste = predefinedStereotype;
            if (string.IsNullOrEmpty(ste))
            {
                ste = Cntx.GetStrValue(anObject.ContextReference, "Stereotype").Trim();
            }
            if (ste != "")
            {
                // Example: stereotype "Server" with Where "Name like 'a*'" gives "(AND Stereotype
                // = 'Server' Name like 'a*')". The escaped stereotype name is placed before the
                // existing filter.
                sql.Where = "(AND Stereotype = '" + AlfaSql.GetSqlString(ste) + "' " + sql.Where + ")";
            }

            return sql;
        }

        [AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
        public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {

            try
            {
                // At level 0, one root node is created per explorer definition, skipping those
                // whose base classes include an excluded class.
                if (aNode.Level == 0)
                {
                    for (int i = 0; i < explorers.Count; i++)
                    {
                        ExplorerBaseDef exp = explorers[i];
                        if (Cntx.ModelSource.Solution.IsAnyClassExcluded(exp.BaseClasses))
                        {
                            continue;
                        }

                        // The second reference component is the explorer's index plus one, so each
                        // root node gets its own reference. The definition is stored in Tag.
                        AlfaRefImage ri = new AlfaRefImage(new AlfaReference(999, i + 1, 0), exp.TranslatedName);
                        IAlfaExplNode root = aNode.CreateNode(ri);
                        root.Picture = "Explorer";
                        root.Tag = exp;
                    }
                }
                else
                {
                    ExplorerBaseDef def = GetExplorerDef(aNode);
                    if (def == null)
                    {
                        return;
                    }

                    // The child nodes are built by the matching ExplorerManager overload,
                    // depending on whether the definition is a group definition.
                    if (def is GroupExplorerDef)
                    {
                        ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, def as GroupExplorerDef, selInfo.SqlParams, 1);
                    }
                    else
                    {
                        ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, def as ExplorerDef, selInfo.SqlParams, 1);
                    }

                    // Stereotype einfiltern
                    string ste = predefinedStereotype;
                    if (string.IsNullOrEmpty(ste))
                    {
                        ste = stereotype;
                    }

                    AlfaClass cls = Cntx.FindClassByName(className);
                    // nur Objekte die den Stereotyp haben werden angezeigt bei gegebenem Stereotyp
                    if (cls != null && ste != "" && aNode.Parent != null)
                    {
                        AlfaExplNode explNode = (AlfaExplNode)aNode;
                        int classId = cls.Id;
                        int ind = cls.GetStereotypeIndex(ste);
                        // The loop walks backwards, so RemoveAt does not shift the nodes that are
                        // still to be checked. Nodes of other classes are always kept.
                        for (int i = explNode.Nodes.Count - 1; i >= 0; i--)
                        {
                            int knotensClassId = explNode.Nodes[i].Reference.ClassId;
                            int knotensStereotype = explNode.Nodes[i].Stereotype;
                            if (knotensClassId == classId && knotensStereotype != ind)
                            {
                                explNode.Nodes.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ((AlfaExplorer)anExplorer).PresentationObject.CaptionBarException = ex;
            }
        }
    }
}
