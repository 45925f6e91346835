/*
 * Editor for SQL jobs that lets each user profile be marked Personal, Included or Excluded, and
 * saves the marks to the PROFILES and EXCLUDEDPROFILES relations. OnEnterView stores the current
 * relations. OnGetProfiles shows every profile with a State drop-down preset from those stored
 * relations. OnExitView reads the States back from the profileDS control and updates only the
 * relations that changed. States are matched by their translated labels, so the same three strings
 * must be used throughout.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	/// <summary>
	/// Sql job editor handler
	/// </summary>
	[AlfaClass("EditorHandler")]
    public class SqlJobEditorHandler : ArtifactEditorHandler
    {
		/// <summary>
		/// The relations as they stood on entry; they preset the States and serve as the baseline
		/// on exit.
		/// </summary>
		protected AlfaRefArray savedIncluded = new AlfaRefArray();
		protected AlfaRefArray savedExcluded = new AlfaRefArray();

		/// <summary>
		/// Translated once per handler; the State cells are compared to these exact strings.
		/// </summary>
		private string personal = SolTr.Translate("Personal");
		private string included = SolTr.Translate("Included");
		private string excluded = SolTr.Translate("Excluded");

		/// <summary>
		/// Constructor
		/// </summary>
		public SqlJobEditorHandler()
			: base()
        {
        }

        /// <summary>
        /// Called when entering the view
        /// </summary>
        /// <param name="aView">View</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);

                this.savedIncluded = this.Cntx.GetRefArrayValue(aView.BaseReference, "PROFILES");
                this.savedExcluded = this.Cntx.GetRefArrayValue(aView.BaseReference, "EXCLUDEDPROFILES");
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Called when the profile data is requested
        /// </summary>
        /// <param name="anObject">Presentation object</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetProfiles(AlfaPresentationDataSet anObject)
        {
            try
            {
                // All user profiles, sorted by name.
                AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
                AlfaDataSet ds = Cntx.GetDataSet(sql);

				AlfaStrArray listData = new AlfaStrArray();
				listData.Add(this.personal);
				listData.Add(this.included);
				listData.Add(this.excluded);

				AlfaDataSet stateDatSet = Cntx.CreateStringDataSet(listData, false, false, false);

                ds.AddColumn("State", AlfaValueType.String, false);

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaDataSetRow r = ds[i];
                    // Each State cell gets a drop-down with the three labels.
                    r.CreateCellInfo(ds.GetColIndex("State"), stateDatSet);

                    // A profile in both stored lists shows as Included; a profile in neither shows
                    // as Personal.
                    if (this.savedIncluded.Contains(r.Reference))
                    {
                        r.Values[ds.GetColIndex("State")].Set(this.included);
                    }
                    else if (this.savedExcluded.Contains(r.Reference))
                    {
                        r.Values[ds.GetColIndex("State")].Set(this.excluded);
                    }
                    else
                    {
                        r.Values[ds.GetColIndex("State")].Set(this.personal);
                    }
                }

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Called when the view is about to close
		/// </summary>
		/// <param name="aView">View</param>
		/// <param name="bRes">Editor result</param> 
		[AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                base.OnExitView(aView, bRes);

                IAlfaControl ctrl = aView.FindControl("profileDS");
                if (ctrl != null)
                {
                    AlfaRefArray includedNow = new AlfaRefArray();
                    AlfaRefArray excludedNow = new AlfaRefArray();

                    // The edited rows are read back from the profile control's presentation
                    // dataset.
                    AlfaDataSet ds = ((PageableDataSetBasedPO)((AlfaControl)ctrl).PresentationObject).DataSet;
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference id = ds[i].Reference;
                        // Personal rows go into neither list, so saving drops any relation they
                        // had.
                        string state = ds.GetString(i, "State");
                        if (state == this.included)
                        {
                            includedNow.Add(id);
                        }
                        else if (state == this.excluded)
                        {
                            excludedNow.Add(id);
                        }
                    }

                    if (!includedNow.Equals(this.savedIncluded))
                    {
                        // The full current list is added, and then entries missing from it are
                        // removed. For example, a stored list A, B and a current list B, C leaves
                        // B and C.
                        this.Cntx.AddRelations(aView.BaseReference, "PROFILES", includedNow);

                        for (int i = 0; i < this.savedIncluded.Count; i++)
                        {
                            if (!includedNow.Contains(this.savedIncluded[i]))
                            {
                                this.Cntx.RemoveRelation(aView.BaseReference, "PROFILES", this.savedIncluded[i]);
                            }
                        }
                    }
                    // The excluded list is updated in the same way, and only when it changed.
                    if (!excludedNow.Equals(this.savedExcluded))
                    {
                        this.Cntx.AddRelations(aView.BaseReference, "EXCLUDEDPROFILES", excludedNow);

                        for (int i = 0; i < this.savedExcluded.Count; i++)
                        {
                            if (!excludedNow.Contains(this.savedExcluded[i]))
                            {
                                this.Cntx.RemoveRelation(aView.BaseReference, "EXCLUDEDPROFILES", this.savedExcluded[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
