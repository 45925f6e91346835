/*
 * Edits a view scheme shown in a property grid through two tables: one lists classes with a chosen
 * class setting, the other lists the scheme's items so they can be deleted. OnEnterView must run
 * first, since it captures the view and the scheme that both table builders read. Each table is
 * built on its first request and cached in a field, so later requests and the action handler work
 * on the same rows and their edits. On a confirmed exit, OnExitView writes the table contents back
 * into the scheme and reports the scheme to the expand manager only if something was rewritten.
 */
using System;
using System.Drawing.Design;

using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
	[AlfaClass("EditorHandler")]
	public class PropGridViewSchemeEditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Captured in OnEnterView; viewScheme is the object being edited and is read by every
		/// later handler.
		/// </summary>
		private AlfaView view;
        private AlfaViewScheme viewScheme;
        /// <summary>
        /// Null until first built; OnExitView treats null as a table that was never shown and
        /// leaves that part of the scheme untouched.
        /// </summary>
        private AlfaDataSet classSetDS;
        private AlfaDataSet objCstmDS;

        private enum Modes
        {
            Class = 0
            , View = 1
            , ObjectView = 2
            , Presentation = 3
            , Report = 4
            , Explorer = 5
        }

        public PropGridViewSchemeEditorHandler() { }

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(AlfaView aView)
		{
			try
			{
				view = aView;

				// The grid's selected object is a descriptor wrapping the scheme; a failed cast or
				// null here lands in the catch and sets the view's error state, leaving viewScheme
				// unset.
				AlfaPresentationPropertyGrid grid = ((AlfaPresentationObject)aView).Activator as AlfaPresentationPropertyGrid;
				viewScheme = (grid.SelectedObject as AlfaObjDescriptor).BaseObject as AlfaViewScheme;

            }
			catch (Exception ex) 
			{
				((AlfaPresentationObject)aView).ErrorState.Set(ex, AppError.Error);
			}
		}

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetClassesDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Built only once per handler; later calls hand back the same dataset, so the
                // user's choices survive repeated requests.
                if (classSetDS == null)
                {
                    AlfaModelSource ms = Cntx.ModelSource;
                    AlfaViewManager viewManager = ms.ViewManager;

                    AlfaDataSet classesDS = new AlfaDataSet();
                    classesDS.IsTree = false;
                    classesDS.AddColumn("Name", AlfaValueType.String, true);
                    classesDS.AddColumn("Usage", AlfaValueType.String, true);

                    classesDS.Info = new AlfaDataSetInfo();
                    classesDS.Info.CreateColInfo(Tr.Translate("Name"), classesDS.GetColIndex("Name"));
                    // The Usage column holds the chosen class-setting name and is captioned "Class
                    // Setting".
                    classesDS.Info.CreateColInfo(Tr.Translate("Class Setting"), classesDS.GetColIndex("Usage"), 70, false);

                    // Sorted so the rows appear in alphabetical order.
                    AlfaStrArray classNames = ms.GetAllClassNames(true, ms.ExpandManager.IsExpand, false, false);
                    classNames.Sort();

                    for (int i = 0; i < classNames.Count; i++)
                    {
                        string modul = "";
                        // ParseClassName fills modul by reference; name and modul together are
                        // used to look up the class's settings.
                        string name = AlfaClass.ParseClassName(classNames[i], ref modul);

                        AlfaClassSettingsArray settings = new AlfaClassSettingsArray();
                        viewManager.ClassSettingsArray.FindByClass(name, modul, settings);
                        // Classes with no class settings are left out, since there would be
                        // nothing to choose for them.
                        if (settings.Count == 0)
                        {
                            continue;
                        }

                        // An existing customization is reused; otherwise a fresh one is made,
                        // which only joins the scheme if a setting is chosen before a confirmed
                        // exit.
                        AlfaClassCstm cstm = this.viewScheme.GetClassCustomization(classNames[i]);
                        if (cstm == null)
                        {
                            cstm = new AlfaClassCstm(classNames[i]);
                        }

                        AlfaDataSetRow row = classesDS.AddEmptyRow();
                        // The tag carries the customization to OnExitView, which assigns it the
                        // chosen setting.
                        row.Tag = cstm;

                        row.Values[classesDS.GetColIndex("Name")].Set(classNames[i]);

                        AlfaDataSet cstmClassSetDS = new AlfaDataSet();
                        cstmClassSetDS.AddColumn("Name", AlfaValueType.String, true);

                        cstmClassSetDS.Info = new AlfaDataSetInfo();
                        cstmClassSetDS.Info.CreateColInfo("Name", 0);

                        // A leading empty entry lets the user clear the choice; for example,
                        // settings A and B give the list "", "A", "B".
                        cstmClassSetDS.AddEmptyRow().Values[0].Set("");

                        for (int j = 0; j < settings.Count; j++)
                        {
                            AlfaClassSettings set = settings[j];
                            cstmClassSetDS.AddEmptyRow().Values[0].Set(set.Name);
                        }

                        // Attaches the list as the selectable values of this row's Usage cell.
                        row.CreateCellInfo(classesDS.GetColIndex("Usage"), cstmClassSetDS);
                        // Blank or whitespace settings are shown as empty, matching the empty
                        // first entry of the list.
                        if (cstm != null && !string.IsNullOrWhiteSpace(cstm.ClassSettings))
                        {
                            row.Values[classesDS.GetColIndex("Usage")].Set(cstm.ClassSettings);
                        }
                        else
                        {
                            row.Values[classesDS.GetColIndex("Usage")].Set("");
                        }
                    }

                    this.classSetDS = classesDS;

                    anObject.DataSet = classesDS;
                }
                else
                {
                    anObject.DataSet = this.classSetDS;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetObjectsData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Same one-time build and caching as the class table.
                if (this.objCstmDS == null)
                {
                    AlfaDataSet objDS = new AlfaDataSet();
                    objDS.Info = new AlfaDataSetInfo();
                    objDS.AddColumn("Name", AlfaValueType.String, true);
                    objDS.AddColumn("Type", AlfaValueType.String, true);

                    objDS.Info.CreateColInfo("Name", objDS.GetColIndex("Name"));
                    objDS.Info.CreateColInfo("Type", objDS.GetColIndex("Type"));

                    // One row per scheme item, tagged with that item so OnExitView can rebuild the
                    // collection from the rows that remain.
                    AlfaViewSchemeItemArray objs = this.viewScheme.Items.GetAsArray();
                    for (int i = 0; i < objs.Count; i++)
                    {
                        AlfaViewSchemeItem cstm = objs[i];
                        AlfaDataSetRow row = objDS.AddEmptyRow();
                        row.Tag = cstm;
                        row.Values[objDS.GetColIndex("Name")].Set(cstm.Name);
                        string objType = "";
                        // Checked in this order and the first match wins; an item of none of these
                        // types gets an empty Type.
                        if (cstm is AlfaObjectViewCstm)
                        {
                            objType = "ObjectView";
                        }
                        else if (cstm is AlfaViewCstm)
                        {
                            objType = "ViewDef";
                        }
                        else if (cstm is AlfaPresObjectCstm)
                        {
                            objType = "PresentationObject";
                        }
                        
                        row.Values[objDS.GetColIndex("Type")].Set(objType);
                    }

                    this.objCstmDS = objDS;
                    anObject.DataSet = objDS;
                }
                else
                {
                    anObject.DataSet = this.objCstmDS;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Sorted ascending and then removed from the highest index down, so each removal
                // leaves the lower indexes still pointing at their rows; for example, selected
                // rows 1 and 3 remove row 3 first, then row 1.
                AlfaIntArray idx = objCstmDS.SelectedIndexes;
                idx.Sort();

                for (int i = idx.Count - 1; i >= 0; i--)
                {
                    this.objCstmDS.Rows.RemoveAt(idx[i]);
                }

                // Selection moves to the last remaining row, or to -1 when the table is empty.
                if (this.objCstmDS.Rows.Count > 0)
                {
                    anObject.SelectedRow = this.objCstmDS.Rows.Count - 1;
                }
                else
                {
                    anObject.SelectedRow = -1;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is written back when the view is left without confirming.
            if(bRes)
            {
                try
                {
                    bool changed = false;
                    // The class list is rebuilt from scratch and only rows with a non-blank Usage
                    // go back in, so clearing a setting drops that class's customization from the
                    // scheme.
                    if (this.classSetDS != null && this.classSetDS.Changed)
                    {
                        this.viewScheme.Classes.Clear();

                        for (int i = 0; i < classSetDS.Count; i++)
                        {
                            AlfaClassCstm cstm = classSetDS[i].Tag as AlfaClassCstm;
                            string set = classSetDS.GetString(i, "Usage");

                            if (!string.IsNullOrWhiteSpace(set))
                            {
                                cstm.ClassSettings = set;
                                viewScheme.Classes.Add(cstm);
                            }
                        }

                        changed = true;
                    }

                    // This editor only removes rows, so a row count that differs from the scheme's
                    // item count is taken as the sign of deletions; the items are then replaced by
                    // the remaining rows' tags, in row order.
                    if (this.objCstmDS != null && this.viewScheme.Items.Count != this.objCstmDS.Count)
                    {
                        this.viewScheme.Items.Clear();
                        for (int i = 0; i < this.objCstmDS.Count; i++)
                        {
                            AlfaViewSchemeItem cstm = objCstmDS[i].Tag as AlfaViewSchemeItem;

                            if (cstm != null)
                            {
                                viewScheme.Items.Add(cstm);
                            }
                        }

                        changed = true;
                    }

                    // The expand manager is told about the scheme only when one of the two parts
                    // was rewritten.
                    if (changed)
                    {
                        this.Cntx.ModelSource.ExpandManager.SetChanges(viewScheme);
                    }
                }
                catch(Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }
}
