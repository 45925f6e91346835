/*
 * Lets a user pick which local components and platform elements that point at one component
 * (fromInst) should be switched over to another (baseInst) during a merge. OnEnterView queries
 * both lists once and keeps them in two fields. The presentation callbacks hand those same data
 * sets to the view, and the button handlers mark rows selected. OnExitView then walks the selected
 * rows and re-points each referenced instance to baseInst. The row references set up in the query
 * helpers are the instances OnExitView opens for update, so the helpers and the exit step must
 * agree on which column supplies the reference.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class COM_MergeEditorHandler : APP_MergeEditorHandler
	{
		/// <summary>
		/// Rows from Application and Component owners merged into one list. Each row's reference is
		/// a LocalComponent instance. It is null when neither query returned a data set or when
		/// OnEnterView stopped early.
		/// </summary>
		protected AlfaDataSet dsDerivedComps;
		/// <summary>
		/// Platform element rows for fromInst. Each row's reference is a PlatformElement instance.
		/// </summary>
		protected AlfaDataSet dsDerivedElements;
		
		public COM_MergeEditorHandler() : base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
			// Stops when the base handler reported an error, so no lists are loaded after a failed
			// entry.
			if (aView.ErrorState.IsError)
				return;
			
			// Both instances must be known, since fromInst drives the queries and baseInst is the
			// new target. Otherwise both lists stay unset, and the later handlers have nothing to
			// show or change.
			if (baseInst == null || fromInst == null)
				return;

			try {
				AlfaDataSet dsTemp = GetComponentObjects("Application");
				dsDerivedComps = dsTemp;
				// The Component query runs even when the Application query gave null. Whichever
				// result is non-null becomes the list, and when both exist the Component rows are
				// appended to the Application rows.
				dsTemp = GetComponentObjects("Component");
				if (dsDerivedComps == null)
					dsDerivedComps = dsTemp;
				else
					dsDerivedComps.AddDataSet(dsTemp, false);
				// Sorting after the merge orders the combined rows by the sort columns set in
				// GetComponentObjects: Stereotype, Name, then LocalComponent.Name.
				if (dsDerivedComps != null)
					dsDerivedComps.Sort();
				this.dsDerivedElements = GetDerivedElements();
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Hands the stored list to the presentation. If anObject is not a PageableDataSetBasedPO
		/// the cast throws, and the message is shown in the caption bar as well as in the error
		/// state.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnGetDerivedComponents(AlfaPresentationDataSet anObject)
		{
			try {
				((PageableDataSetBasedPO)anObject).DataSet = dsDerivedComps;
			} catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
				anObject.CaptionBarString = ex.Message;
			}
		}
		
		/// <summary>
		/// Marks the rows of the component list through SelectDataSet with the clicked button. It
		/// then clears the runtime settings of the control named dsDerivedComps, if the view has
		/// one.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnSelectAllDerivedComponents(IAlfaView aView, IAlfaControl aBtn)
		{
			try {
				this.SelectDataSet(dsDerivedComps, aBtn);
				AlfaControl ctrl = (AlfaControl)aView.FindControl("dsDerivedComps");
				if (ctrl != null)
					ctrl.ClearCoreRunTimeSettings();
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnGetDerivedElements(AlfaPresentationDataSet anObject)
		{
			try {
				((PageableDataSetBasedPO)anObject).DataSet = dsDerivedElements;
			} catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);
				anObject.CaptionBarString = ex.Message;
			}
		}
		
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnSelectAllDerivedElements(IAlfaView aView, IAlfaControl aBtn)
		{
			try {
				this.SelectDataSet(dsDerivedElements, aBtn);
				AlfaControl ctrl = (AlfaControl)aView.FindControl("dsDerivedElements");
				if (ctrl != null)
					ctrl.ClearCoreRunTimeSettings();
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Lets the base handler apply the global selection first, then applies the same button to
		/// both derived lists. Any list that was not loaded is skipped.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public override void OnGlobalSelect(IAlfaView aView, IAlfaControl aBtn)
		{
			base.OnGlobalSelect(aView, aBtn);
			try {
				if (dsDerivedComps != null)
					this.SelectDataSet(dsDerivedComps, aBtn);
				if (dsDerivedElements != null)
					this.SelectDataSet(dsDerivedElements, aBtn);
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled exit returns before the base exit step runs and before any reference is
			// changed.
			if (!bRes)
				return;
			
			base.OnExitView(aView, bRes);
			if (aView.ErrorState.IsError)
				return;

			try {
				if (fromInst == null)
					return;

				if (dsDerivedComps != null) {
					for (int i = 0; i < dsDerivedComps.Count; i++) {
						if (dsDerivedComps[i].IsSelected) {
							// Each selected row's reference is the LocalComponent set in
							// GetComponentObjects; it is opened for update and re-pointed to
							// baseInst. An exception on one row ends the loop, and the remaining
							// rows, including all platform elements, are left unchanged.
							ComponentManager.ChangeReferenceComponent(Cntx.GetInstanceForUpdate(dsDerivedComps[i].Reference), baseInst);
						}
					}
				}
				
				if (dsDerivedElements != null) {
					for (int i = 0; i < dsDerivedElements.Count; i++) {
						if (dsDerivedElements[i].IsSelected) {
							// Same step for selected platform elements. Their row references are
							// PlatformElement instances from GetDerivedElements, and the change
							// goes through PlatformManager instead.
							PlatformManager.ChangeReferenceComponent(Cntx.GetInstanceForUpdate(dsDerivedElements[i].Reference), baseInst);
						}
					}
				}

			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
    	}
		
		/// <summary>
		/// Returns the LocalComponent rows owned by instances of the given class whose Component is
		/// fromInst, or null when GetDataSet returns null.
		/// </summary>
		private AlfaDataSet GetComponentObjects(string anOwnerClassName)
		{
			string ownerPrefix = anOwnerClassName + ".";
			// For "Application" the column list becomes Application.Stereotype, Application.Name
			// and Application.Version, followed by the three LocalComponent columns. The join
			// below ties each LocalComponent to its owner through Owner = Application.REFSTR.
			AlfaStrArray props = AlfaStrArray.FromCommaString("Stereotype,Name,Version");
			props.AddPrefix(ownerPrefix);
			AlfaStrArray localProps = AlfaStrArray.FromCommaString("LocalComponent.Name,LocalComponent.Version,LocalComponent.REFSTR");
			props.Add(localProps);
			AlfaSql sql = new AlfaSql(anOwnerClassName, props.ToCommaString(), "");
			sql.Join = "InnerJoin LocalComponent ON LocalComponent.Owner = " + ownerPrefix + "REFSTR";
			sql.Where = "LocalComponent.Component = " + this.fromInst.Reference.ToSqlString();
			AlfaDataSet res = Cntx.GetDataSet(sql);
			if (res != null) {
				// Name and Version are combined into the Name column with the " v." separator, for
				// the owner and for the local component alike.
				res.JoinColumns(ownerPrefix + "Name," + ownerPrefix + "Version", ownerPrefix + "Name", " v.");
				res.JoinColumns("LocalComponent.Name,LocalComponent.Version", "LocalComponent.Name", " v.");
				res.TranslateStereotype(Cntx.ModelSource, "", ownerPrefix + "Stereotype");
				// The row reference comes from the LocalComponent column, which is what OnExitView
				// updates for selected rows.
				res.SetRowReferenceFromColumn("LocalComponent.REFSTR");
				// Renaming the owner columns to plain Stereotype and Name gives the Application
				// and Component results the same column names. OnEnterView appends one to the
				// other, so they must match.
				res.RenameColumn(ownerPrefix + "Stereotype", "Stereotype");
				res.RenameColumn(ownerPrefix + "Name", "Name");
				res.SortColumns.Add("Stereotype");
				res.SortColumns.Add("Name");
				res.SortColumns.Add("LocalComponent.Name");
				// Column info with translated captions is created for three columns: Type, Object
				// and Local Component.
				res.Info = new AlfaDataSetInfo();
				res.Info.CreateColInfo(SolTr.Translate("Type"), res.GetColIndex("Stereotype"));
				res.Info.CreateColInfo(SolTr.Translate("Object"), res.GetColIndex("Name"));
				res.Info.CreateColInfo(SolTr.Translate("Local Component"), res.GetColIndex("LocalComponent.Name"));
			}
			return res;
		}
		
		/// <summary>
		/// Returns the PlatformElement rows whose Component is fromInst. Each row is joined to its
		/// owning StandardPlatform and to the component.
		/// </summary>
		private AlfaDataSet GetDerivedElements()
		{
			AlfaClass spClass = Cntx.FindClassByName("StandardPlatform");
			AlfaSql sql = new AlfaSql("StandardPlatform", "StandardPlatform.Stereotype,StandardPlatform.Name,StandardPlatform.Version,PlatformElement.REFSTR,Component.Name,Component.Version", "StandardPlatform.Name,StandardPlatform.Version");
			sql.Join = "InnerJoin PlatformElement ON PlatformElement.Owner = StandardPlatform.REFSTR";
			sql.Join += " InnerJoin Component ON PlatformElement.Component = Component.REFSTR";
			sql.Where = "PlatformElement.Component = " + this.fromInst.Reference.ToSqlString();
			AlfaDataSet res = Cntx.GetDataSet(sql);
			res.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v.");
			res.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
			res.TranslateStereotype(Cntx.ModelSource, "", "StandardPlatform.Stereotype");
			res.SetRowReferenceFromColumn("PlatformElement.REFSTR");
			res.RenameColumn("StandardPlatform.Stereotype", "Stereotype");
			res.RenameColumn("StandardPlatform.Name", "Name");
			res.SortColumns.Add("Stereotype");
			res.SortColumns.Add("Name");
			res.SortColumns.Add("Component.Name");
			res.Info = new AlfaDataSetInfo();
			// The Type column gets column info only when the StandardPlatform class has
			// stereotypes; Object and Component always get it.
			if (spClass.HasStereotypes)
				res.Info.CreateColInfo(SolTr.Translate("Type"), res.GetColIndex("Stereotype"));
			res.Info.CreateColInfo(SolTr.Translate("Object"), res.GetColIndex("Name"));
			res.Info.CreateColInfo(SolTr.Translate("Component"), res.GetColIndex("Component.Name"));
			return res;
		}
	}
}
