/*
 * Fills two list controls of an artifact capture view: an authorization list and a date search
 * mode list. From the top, the authorization list holds an optional blank row for the SYSTEM
 * parameter, then "My Objects" and "Deputy Objects" when a person is set, then that person's user
 * groups shown as an indented tree. GetUserGroups reads the groups and links each one to its
 * parent, and CreateNextGroup walks the children recursively. The selected row is kept in the
 * context field "Authorization".
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
#pragma warning disable 219	/* variable is assigned but its value is never used*/

namespace ITPlanSolution
{
   /// <summary>
    ///Class which creates ViewHandler interface.Contains standard requesterss for ViewHandler.
    /// </summary>
   [AlfaClass("ViewHandler")]
   public class ARTIFACT_CaptureObjects_ViewHandler : AlfaExecutable
   {
		public ARTIFACT_CaptureObjects_ViewHandler() {}

		[AlfaMethod("ViewHandler","OnGetControlData")]
		public void GetAuthorization(IAlfaView aView,IAlfaControl aCtrl)
		{
			try
			{
				// Without a rights manager the control gets no data set at all.
				if(Cntx.RightsManager != null)
				{
					AlfaReference pr = Cntx.RightsManager.PersonRef;
					AlfaDataSet ds = Cntx.CreateDataSet();
					ds.AddColumn("Name",AlfaValueType.String);
					GetUserGroups(aView,ds,pr);
					// Deputy Objects is inserted first, and My Objects then goes above it at index
					// 0, ahead of the groups already added.
					if(!pr.IsEmpty)
					{
						ds.InsertRow(0);
						ds.SetValue(0,"Name",SolTr.Translate("Deputy Objects"));
						ds[0].Reference = new AlfaReference(0,1,0);
						ds.InsertRow(0);
						ds.SetValue(0,"Name",SolTr.Translate("My Objects"));
						ds[0].Reference = pr;
					}
					// The blank row is inserted last at index 0, so it becomes row 0 and the
					// default choice.
					if(aView.Parameters == "SYSTEM")
						ds.InsertRow(0);
					if(ds.Count == 0)
						Cntx.ClearValue(aView.ContextReference,"Authorization");
					else
					{
						// A stored reference that is missing from the rows is replaced by row 0's
						// reference. When rows exist, the context therefore always ends up holding
						// a listed value.
						AlfaReference cr = Cntx.GetRefValue(aView.ContextReference,"Authorization");
						if(!ds.GetRowsReferences().Contains(cr))
						{
							ds.Select(0,true);
							Cntx.PutValue(aView.ContextReference,"Authorization",ds[0].Reference);
						}
						else
							ds.Select(cr,true);
					}
					aCtrl.DataSet = ds;
				}
			}
			catch(Exception exc)
			{
				aView.ErrorState.Set(exc,AppError.Error);
			}
		}

		/// <summary>
		/// Finds the groups whose Persons include the person. With MyObjectsFlag set, the list is
		/// widened through the rights manager's virtual groups before names and parents are read.
		/// </summary>
		private void GetUserGroups(IAlfaView aView,AlfaDataSet ds,AlfaReference aPersonRef)
		{
			AlfaSql sq = new AlfaSql("UserGroup","Name","Name");
			sq.Where = "Persons CONTAINS '" + aPersonRef + "'";
			AlfaDataSet rds = (AlfaDataSet) Cntx.GetDataSet(sq);
			AlfaRefArray ugRefs = rds.GetRowsReferences();
			if(ugRefs.Count == 0)
				return;
			if(Cntx.GetBoolValue(aView.ContextReference,"MyObjectsFlag"))
				ugRefs = Cntx.ModelSource.RightsManager.GetUserVirtualUserGroups(ugRefs);
			rds = (AlfaDataSet) Cntx.GetDataSet(ugRefs,"Name,BelongsTo","Name");
			Hashtable ht = new Hashtable();
			for(int i=0;i<rds.Count;i++)
			{
				// Keyed by group reference, so a reference that appears twice yields a single
				// node.
				UserGroupNode ugn = (UserGroupNode) ht[rds[i].Reference];
				if(ugn == null)
				{
					ugn = new UserGroupNode(rds.GetRefImage(i,"Name",""));
					ht[rds[i].Reference] = ugn;
				}
			}
			// A group is linked under its BelongsTo parent only if that parent is in the same
			// list; otherwise it stays a root.
			for(int i=0;i<rds.Count;i++)
			{
				UserGroupNode ugn = (UserGroupNode) ht[rds[i].Reference]; 
				if(ugn != null)
				{
					AlfaReference ref_ = rds.GetReference(i,"BelongsTo");
					if(!ref_.IsEmpty && ugRefs.Contains(ref_))
					{
						UserGroupNode pugn = (UserGroupNode) ht[ref_];
						if(pugn != null)
						{
							pugn.children.Add(ugn);
							ugn.parent = pugn;
						}
					}
				}
			}
			// Hashtable order is not the query's name order, so root groups may appear in any
			// order, while children keep the order of the reread rows.
			IDictionaryEnumerator e = ht.GetEnumerator();
			while(e.MoveNext())
			{
				UserGroupNode ugn = (UserGroupNode) e.Value;
				if(ugn.parent == null)
				{
					ds.AddEmptyRow();
					ds[ds.Count-1].Reference = ugn.image.Reference;
					ds.PutValue(ds.Count-1,"Name",ugn.image.Image);
					CreateNextGroup(ugn,ds,1);
				}
			}
		}

		/// <summary>
		/// Indents four spaces per level: a child of a root gets 4 spaces, and its own child gets
		/// 8.
		/// </summary>
		private void CreateNextGroup(UserGroupNode aUserGroup,AlfaDataSet ds,int aLevel)
		{
			for(int i=0;i<aUserGroup.children.Count;i++)
			{
				UserGroupNode ugn = (UserGroupNode) aUserGroup.children[i];
				ds.AddEmptyRow();	
				ds[ds.Count-1].Reference = ugn.image.Reference;
				ds.PutValue(ds.Count-1,"Name",new string(' ',aLevel*4) + ugn.image.Image);
				CreateNextGroup(ugn,ds,aLevel+1);
			}
		}

		[AlfaMethod("ViewHandler","OnGetControlData")]
		public void OnGetDateSearchMode(IAlfaView aView,IAlfaControl aCtrl)
		{
			// ds1 holds the stored values and ds2 their translated captions. Both must keep the
			// same order, because an index into ds1 selects the row that shows the caption at the
			// same index in ds2.
			AlfaStrArray ds1 = new AlfaStrArray();
			AlfaStrArray ds2 = new AlfaStrArray();
			ds1.Add("Start date before");
			ds1.Add("Start date after");
			ds1.Add("End date before");
			ds1.Add("End date after");
			ds1.Add("Creation date before");
			ds1.Add("Creation date after");
			ds2.Add(SolTr.Translate("Start Date Before"));
			ds2.Add(SolTr.Translate("Start Date After"));
			ds2.Add(SolTr.Translate("End Date Before"));
			ds2.Add(SolTr.Translate("End Date After"));
			ds2.Add(SolTr.Translate("Creation Date Before"));
			ds2.Add(SolTr.Translate("Creation Date After"));
			try
			{
				AlfaDataSet ds = (AlfaDataSet) Cntx.CreateStringDataSet(ds1,false);
				PrideRen.CommonUtil.TranslateStringDataSet(ds,ds2);
				string dm = Cntx.GetStrValue(aView.ContextReference,"DateSearchMode");
				// A stored value not in ds1 leaves no row selected.
				int i = ds1.IndexOf(dm);
				if(i != -1)
					ds.Select(i,true);
				aCtrl.DataSet = ds;
			}
			catch(Exception exc)
			{
				aView.ErrorState.Set(exc,AppError.Error);
			}
		}

   }
}
