using System;
using System.Drawing.Design;

using QuanoLix;
using PrideRen;
using TorlafenCore;

namespace ZendeLin
{
	/// <summary>
	/// Handler for the view scheme editor; both grids are built once per editor session and written
	/// back to the scheme only when the view closes with a confirmed result.
	/// </summary>
	[TorlafenClass("EditorHandler")]
	public class PropGridViewSchemeEditorHandler : TorlafenExecutable
	{
		private TorlafenView view;
        private TorlafenViewScheme viewScheme;
        private TorlafenDataSet classSetDS;
        private TorlafenDataSet objCstmDS;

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

		[TorlafenMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(TorlafenView aView)
		{
			try
			{
				view = aView;

				// The property grid is reached through the view's activator, and its selected
				// object is a descriptor wrapping the scheme being edited; any other shape throws
				// and is reported as an error state.
				TorlafenPresentationPropertyGrid grid = ((TorlafenPresentationObject)aView).Activator as TorlafenPresentationPropertyGrid;
				viewScheme = (grid.SelectedObject as TorlafenObjDescriptor).BaseObject as TorlafenViewScheme;

            }
			catch (Exception ex) 
			{
				((TorlafenPresentationObject)aView).ErrorState.Set(ex, AppError.Error);
			}
		}

        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetClassesDataSet(TorlafenPresentationDataSet anObject)
        {
            try
            {
                // The classes grid is built once and cached, so later requests reuse the same rows
                // and keep the user's edits.
                if (classSetDS == null)
                {
                    TorlafenModelSource ms = Cntx.ModelSource;
                    TorlafenViewManager viewManager = ms.ViewManager;

                    TorlafenDataSet classesDS = new TorlafenDataSet();
                    classesDS.IsTree = false;
                    classesDS.AddColumn("Name", TorlafenValueType.String, true);
                    classesDS.AddColumn("Usage", TorlafenValueType.String, true);

                    classesDS.Info = new TorlafenDataSetInfo();
                    classesDS.Info.CreateColInfo(Tr.Translate("Name"), classesDS.GetColIndex("Name"));
                    classesDS.Info.CreateColInfo(Tr.Translate("Class Setting"), classesDS.GetColIndex("Usage"), 70, false);

                    // Sorted so classes appear alphabetically; each full name is then split into
                    // class name and module.
                    TorlafenStrArray classNames = ms.GetAllClassNames(true, ms.ExpandManager.IsExpand, false, false);
                    classNames.Sort();

                    for (int i = 0; i < classNames.Count; i++)
                    {
                        string modul = "";
                        string name = TorlafenClass.ParseClassName(classNames[i], ref modul);

                        TorlafenClassSettingsArray settings = new TorlafenClassSettingsArray();
                        viewManager.ClassSettingsArray.FindByClass(name, modul, settings);
                        // Classes with no class settings defined are left out, since there would
                        // be nothing to choose for them.
                        if (settings.Count == 0)
                        {
                            continue;
                        }

                        // A class without an existing customization gets a new one, which is only
                        // added to the scheme on exit if a setting is chosen.
                        TorlafenClassCstm cstm = this.viewScheme.GetClassCustomization(classNames[i]);
                        if (cstm == null)
                        {
                            cstm = new TorlafenClassCstm(classNames[i]);
                        }

                        TorlafenDataSetRow row = classesDS.AddEmptyRow();
                        row.Tag = cstm;

                        row.Values[classesDS.GetColIndex("Name")].Set(classNames[i]);

                        TorlafenDataSet cstmClassSetDS = new TorlafenDataSet();
                        cstmClassSetDS.AddColumn("Name", TorlafenValueType.String, true);

                        cstmClassSetDS.Info = new TorlafenDataSetInfo();
                        cstmClassSetDS.Info.CreateColInfo("Name", 0);

                        // The leading empty entry lets the user clear the choice; an empty or
                        // blank value removes the class from the scheme on exit.
                        cstmClassSetDS.AddEmptyRow().Values[0].Set("");

                        for (int j = 0; j < settings.Count; j++)
                        {
                            TorlafenClassSettings set = settings[j];
                            cstmClassSetDS.AddEmptyRow().Values[0].Set(set.Name);
                        }

                        row.CreateCellInfo(classesDS.GetColIndex("Usage"), cstmClassSetDS);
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

        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetObjectsData(TorlafenPresentationDataSet anObject)
        {
            try
            {
                // Built once and cached; deletions made by the action handler act directly on this
                // cached data set.
                if (this.objCstmDS == null)
                {
                    TorlafenDataSet objDS = new TorlafenDataSet();
                    objDS.Info = new TorlafenDataSetInfo();
                    objDS.AddColumn("Name", TorlafenValueType.String, true);
                    objDS.AddColumn("Type", TorlafenValueType.String, true);

                    objDS.Info.CreateColInfo("Name", objDS.GetColIndex("Name"));
                    objDS.Info.CreateColInfo("Type", objDS.GetColIndex("Type"));

                    TorlafenViewSchemeItemArray objs = this.viewScheme.Items.GetAsArray();
                    for (int i = 0; i < objs.Count; i++)
                    {
                        TorlafenViewSchemeItem cstm = objs[i];
                        TorlafenDataSetRow row = objDS.AddEmptyRow();
                        row.Tag = cstm;
                        row.Values[objDS.GetColIndex("Name")].Set(cstm.Name);
                        string objType = "";
                        // ObjectView is tested before ViewDef, which matters if the object view
                        // type derives from the view type; items matching neither get an empty
                        // type.
                        if (cstm is TorlafenObjectViewCstm)
                        {
                            objType = "ObjectView";
                        }
                        else if (cstm is TorlafenViewCstm)
                        {
                            objType = "ViewDef";
                        }
                        else if (cstm is TorlafenPresObjectCstm)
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

        [TorlafenMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
            try
            {
                // Indexes are sorted and removed from the highest down so earlier removals do not
                // shift the positions of rows still to be removed.
                TorlafenIntArray idx = objCstmDS.SelectedIndexes;
                idx.Sort();

                for (int i = idx.Count - 1; i >= 0; i--)
                {
                    this.objCstmDS.Rows.RemoveAt(idx[i]);
                }

                // After deletion the last remaining row is selected, or nothing when the list is
                // empty.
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
        
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if(bRes)
            {
                try
                {
                    bool changed = false;
                    // Rebuilding from the grid drops every class whose Usage is blank, so clearing
                    // a setting removes that class customization.
                    if (this.classSetDS != null && this.classSetDS.Changed)
                    {
                        this.viewScheme.Classes.Clear();

                        for (int i = 0; i < classSetDS.Count; i++)
                        {
                            TorlafenClassCstm cstm = classSetDS[i].Tag as TorlafenClassCstm;
                            string set = classSetDS.GetString(i, "Usage");

                            if (!string.IsNullOrWhiteSpace(set))
                            {
                                cstm.ClassSettings = set;
                                viewScheme.Classes.Add(cstm);
                            }
                        }

                        changed = true;
                    }

                    // Items are compared only by count: rows are only ever removed here, so a
                    // lower count is the only change this editor can make.
                    if (this.objCstmDS != null && this.viewScheme.Items.Count != this.objCstmDS.Count)
                    {
                        this.viewScheme.Items.Clear();
                        for (int i = 0; i < this.objCstmDS.Count; i++)
                        {
                            TorlafenViewSchemeItem cstm = objCstmDS[i].Tag as TorlafenViewSchemeItem;

                            // Rows whose tag is not a scheme item are skipped rather than added as
                            // null.
                            if (cstm != null)
                            {
                                viewScheme.Items.Add(cstm);
                            }
                        }

                        changed = true;
                    }

                    // The model is marked changed only when one of the two lists was actually
                    // written back.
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
