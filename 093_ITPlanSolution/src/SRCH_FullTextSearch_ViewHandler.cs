/*
 * Drives a full-text search view: on entry it shows the result control, decides whether the
 * index-creation button stays visible, loads the search groups and shows the state of the selected
 * group's index. The groups dataset shows translated names, while groupNames maps each translated
 * name back to its native one, so the "SearchGroup" context value is kept in native form.
 * OnGetSearchGroups hands out a dataset only after GetSearchGroups has filled dsGroups.
 * SetGroupInfo re-reads the query instances after entry, a group change or an index build, and
 * updates the info text and the search button.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution
{
	//--------------------------------------------------------------------------------

	[AlfaClass  ("ViewHandler")]
	public class SRCH_FullTextSearch_ViewHandler : AlfaExecutable
	{
		/// <summary>
		/// Groups offered to the selection control, with names already replaced by their
		/// translations; stays null until GetSearchGroups finds at least one group.
		/// </summary>
		AlfaDataSet dsGroups;
		AlfaDataSet dsInstances;
		/// <summary>
		/// Translated group name to native name; when two native names translate to the same text,
		/// the first one is kept.
		/// </summary>
		Dictionary<string, string> groupNames = new Dictionary<string, string>();

		//----------------------------------------------------------------------------
		public SRCH_FullTextSearch_ViewHandler()
		{
		}

		//----------------------------------------------------------------------------
		[AlfaMethod ("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				ToggleViews(aView);
			
				//Only in admin mode
				var btnCtrl = aView.FindControl("btnCreateIndex");
				
				// With no base reference this is the global search, and the button is kept only
				// when the current function is ADMIN_FullTextSearch.
				if ( btnCtrl != null &&  aView.BaseReference.IsEmpty )
				{
					var function = Cntx.ModelSource.Solution.CurrentFunction;
					if ( function == null  ||  function.Name != "ADMIN_FullTextSearch" )
						btnCtrl.Visible = false;
				}
				else if(btnCtrl != null && !aView.BaseReference.IsEmpty)
				{
					// For an object-bound view the button is hidden only when the view has no view
					// mode.
					if (((AlfaView)aView).ViewMode == AppViewMode.None)
					{
						btnCtrl.Visible = false;
					}
				}

				Cntx.PutValue(aView.ContextReference, "DoSearch", true);
				
				// Groups must be loaded first, because SetGroupInfo returns early while dsGroups
				// is null or empty.
				GetSearchGroups(aView);
				SetGroupInfo(aView);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//----------------------------------------------------------------------------
		[AlfaMethod ("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if ( dsGroups != null )
					aCtrl.DataSet = dsGroups;
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//----------------------------------------------------------------------------
		[AlfaMethod ("ViewHandler", "OnPutControlData")]
		public virtual void OnSelectSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The control delivers the translated name the user sees; it is mapped back so the
				// context holds the native name.
				string groupName = GetNativeSearchGroupName(aCtrl.Data);
				Cntx.PutValue(aView.ContextReference, "SearchGroup", groupName);
				SetGroupInfo(aView);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <param name="nameTr">The name of the group of which to get the native alias</param>
		string GetNativeSearchGroupName(string nameTr)
		{
			string name = "";
			// On a miss TryGetValue leaves name null, so the check below returns the given name
			// unchanged.
			groupNames.TryGetValue(nameTr, out name);
			if(string.IsNullOrEmpty(name))
			{
				name = nameTr;
			}

			return name;
		}

		//----------------------------------------------------------------------------
		[AlfaMethod ("ViewHandler", "OnButtonClick")]
		public void OnCreateIndex(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSearchManager sm = Cntx.ModelSource.SearchManager;

				string groupName = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
				// Builds the index for the group stored in context, scoped to the view's base
				// reference, then SetGroupInfo refreshes the last-update text.
				sm.CreateGroupIndex(Cntx.ModelSource, groupName, aView.BaseReference);
				SetGroupInfo(aView);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//----------------------------------------------------------------------------
		void ToggleViews(IAlfaView aView)
		{
			AlfaControl dsResult = (AlfaControl)aView.FindControl("dsResult");
			if ( dsResult == null )
				return;
			
			dsResult.Dock    = "Fill";
			dsResult.Visible = true;
		}

		//----------------------------------------------------------------------------
		[AlfaMethod ("ViewHandler", "OnButtonClick")]
		public void OnSearch(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				ToggleViews(aView);
				Cntx.PutValue(aView.ContextReference, "DoSearch", true);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		
		//----------------------------------------------------------------------------
		void GetSearchGroups(IAlfaView aView)
		{
			AlfaSearchManager sm = Cntx.ModelSource.SearchManager;

			string userProfileName = Cntx.GetCurrentUserProfileName();
			// The Admin profile is passed on as an empty profile name.
			if ( userProfileName == "Admin" )
				userProfileName = "";
			
			AlfaStrArray names = new AlfaStrArray();
			// The global view lists groups of type "Sql"; an object-bound view lists the groups
			// for its base object.
			if(aView.BaseReference.IsEmpty)
			{
				names = sm.GetSearchGroupNamesByType("Sql", userProfileName);
			}
			else
			{
				names = sm.GetSearchGroupNamesByObject(Cntx.ModelSource, aView.BaseReference, userProfileName);
			}

			AlfaDataSet ds = Cntx.CreateStringDataSet(names, true, false, false);
			// With no groups dsGroups keeps its earlier value, which is null on first entry.
			if ( ds.Count == 0 )
				return;
			
			string name = Cntx.GetStrValue( aView.ContextReference, "SearchGroup" );
			// Names in ds are still native here, so the stored native name can match directly.
			AlfaDataSetRow row = ds.FindRowByValue("Name", name);
			
			if ( row != null )
			{
				int index = ds.Rows.IndexOfObject(row);
				ds.Select(index, true);
			}
			else
			{
				// If the stored name is not found, the first group is selected and written back to
				// context as the new current group.
				ds.Select(0, true);
				name = ds.GetString(0, "Name");

				name = GetNativeSearchGroupName(name);
				Cntx.PutValue(aView.ContextReference, "SearchGroup", name);
			}

			// The map is rebuilt on each call, and each row's name is then overwritten in place
			// with its translation.
			groupNames.Clear();
			for(int i = 0; i < ds.Count; i++)
			{
				string nativeName = ds.GetString(i, "Name");
				string trName = Tr.TranslateMM(nativeName);
				if(!groupNames.ContainsKey(trName))
				{
					groupNames.Add(trName, nativeName);
				}
				ds.PutValue(i, "Name", trName);
			}

			dsGroups = ds;
		}
		
		//----------------------------------------------------------------------------
		void SetGroupInfo(IAlfaView aView)
		{
			IAlfaControl aSearch = aView.FindControl("btnSearch");
			if ( aSearch != null )   
				aSearch.Enabled = true;

			AlfaSearchManager sm = Cntx.ModelSource.SearchManager;
			// Instances are re-read on every call, even when there is no info control to update.
			dsInstances = sm.GetQueryInstances( Cntx.ModelSource, aView.BaseReference );

			IAlfaControl info = aView.FindControl("groupInfo");
			if ( info == null )
				return;

			info.Data = "";
			if ( dsGroups == null  ||  dsGroups.Count == 0 )
				return;
		
			// No instances at all, or none whose NAME equals the current group, gives the "does
			// not exist" text and disables searching.
			if ( dsInstances == null  ||  dsInstances.Count == 0 )
			{
				info.Data = SolTr.Translate("The index does not exist.");
				if ( aSearch != null )   
					aSearch.Enabled = false;

				return;
			}
		
			string name = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
			AlfaDataSetRow row = dsInstances.FindRowByValue("NAME", name);
			if(row == null)
			{
				info.Data = SolTr.Translate("The index does not exist.");
				if ( aSearch != null )   
					aSearch.Enabled = false;
			}
			else
			{
				int index = dsInstances.Rows.IndexOfObject(row);
				AlfaValue val = dsInstances.GetValue(index, "LAST_UPDATE");
				// The LAST_UPDATE value of the matching instance fills the translated template.
				info.Data = String.Format(SolTr.Translate("Last Index Update {0}"), val.ToString());
			}
		}
	}
}
