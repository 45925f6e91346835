/*
 * Runs an admin desktop for application groups. It loads the groups placed on the desktop, offers
 * the dimensions along which a group can be expanded, lists a group's elements per dimension, and
 * carries out drag-and-drop moves between groups. The base-class overrides only forward to the
 * public methods, passing the inherited context and, for moves, the currently selected dimension.
 * The keys "Sub-Groups" and "Applications" are handled here, while keys prefixed with
 * "CustomRelation:" go to AdminDesktopManager. Group references are placed into quoted filter text
 * through SqlValue.
 */
using System;

using PrideRen;
using MibeNor;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class APPG_AdminDesktop_ViewHandler : BaseAdminDesktop_ViewHandler
	{
		public APPG_AdminDesktop_ViewHandler()
		{
			// The type string picks out the AdminDesktop rows read in ReadDesktopXObjects, where
			// it is concatenated into the query as a quoted literal.
			desktopType = "ApplicationGroup";
		}

		protected override void ReadDesktopXObjects()
		{
			// The loaded list is kept in xObjects, so the query runs only while that list is still
			// empty.
			if(xObjects.Count > 0)
				return;

			AlfaSql lSql = new AlfaSelectSql("AdminDesktop", desktopRef, "ApplicationGroup.REFSTR,ApplicationGroup.Name", "ApplicationGroup.Name");
			// With a left join, a desktop entry that matches no group still yields a row; its
			// group reference is empty and the loop below skips it.
			lSql.Join = "LEFTJOIN ApplicationGroup ON AdminDesktop.XObjects = ApplicationGroup.REFSTR"; 
			lSql.Where = "AdminDesktop.Type = '"+desktopType+"'";
			AlfaDataSet lDs = Cntx.GetDataSet(lSql);
			
			for (int i = 0; i < lDs.Count; i++)  
			{
				AlfaReference lRef = lDs.GetReference(i, "ApplicationGroup.REFSTR");
				if (lRef.IsEmpty)
					continue;
				string lName = lDs.GetString(i, "ApplicationGroup.Name");
				AlfaRefImage lImage = new AlfaRefImage(lRef, lName);
				xObjects.Add(lImage);
			}
		}

		protected override AlfaDataSet GetDesktopDimensions()
		{
			return GetGroupDimensionsDataSet(Cntx);
		}

		protected override AlfaDataSet GetDesktopElements(AlfaReference aXObject, string aDimension)
		{
			return GetGroupDesktopElements(Cntx, aXObject, aDimension);
		}

		protected override void MoveObjects(AlfaReference aSrcObj, AlfaReference aTargetObj, AlfaReference anObjRef)
		{
			MoveObject(Cntx, dimension, aSrcObj, aTargetObj, anObjRef);
		}

		#region Specific Methods

		public AlfaDataSet GetGroupDimensionsDataSet(IAlfaContext aCntx)
		{
			AlfaStrArray lDimensions = new AlfaStrArray();
			AlfaStrArray lDims = new AlfaStrArray();

			// Keys and translated labels are added in pairs, so index i of both arrays names the
			// same dimension; the untranslated strings are what the switches in
			// GetGroupDesktopElements and MoveObject compare against.
			lDimensions.Add("Sub-Groups");
			lDims.Add(SolTr.Translate("Sub-Groups"));
			lDimensions.Add("Applications");
			lDims.Add(SolTr.Translate("Applications"));

			AlfaDataSet lDs = aCntx.CreateStringDataSet(lDimensions, false, false, false);

			CommonUtil.TranslateStringDataSet(lDs, lDims);

			// Custom relation dimensions configured for ApplicationGroup are appended after the
			// two fixed ones; a null or empty result leaves only the fixed pair.
			AlfaDataSet lCustomDimensions = AdminDesktopManager.CR_GetDimensionsDataSet(Cntx, "ApplicationGroup");
			if (!AlfaDataSet.IsNullOrEmpty(lCustomDimensions))
				lDs.AddDataSet(lCustomDimensions, false);

			return lDs;
		}

		public AlfaDataSet GetGroupDesktopElements(IAlfaContext aCntx, AlfaReference aGroup, string aDimension)
		{
			// A dimension that is neither fixed nor prefixed with "CustomRelation:" falls through
			// to the null return at the end.
			switch (aDimension)
			{
				case "Sub-Groups":

					AlfaSql lSql = new AlfaSql("ApplicationGroup", "Name", "Name");
					// Sub-groups are the groups whose BelongsTo list contains this group, ordered
					// by name.
					lSql.Where = "BelongsTo CONTAINS '" + SqlValue(aGroup) + "'";
					return aCntx.GetDataSet(lSql);

				case "Applications":

					AlfaSql lSql2 = new AlfaSql("Application", "Application.Name,Application.Version", "Application.Name,Application.Version");
					lSql2.Join = "INNERJOIN ApplicationGroup ON ApplicationGroup.Applications = Application.REFSTR";
					lSql2.Where = "ApplicationGroup.REFSTR = '" + SqlValue(aGroup) + "'";
					AlfaDataSet lDs = aCntx.GetDataSet(lSql2);

					// Name and version are merged with a space, e.g. "Editor" and "2.1" become
					// "Editor 2.1", and the column then carries the same "Name" header as the
					// sub-group result.
					lDs.JoinColumns("Application.Name,Application.Version", "Application.Name", " ");
					//change reference to Application.Name
					lDs.RenameColumn("Application.Name", "Name");

					return lDs;

				default:

					if(aDimension.StartsWith("CustomRelation:"))
					{
						// For "CustomRelation:Owners" the relation name passed on is "Owners".
						string lRelation = aDimension.Replace("CustomRelation:", "");
						return AdminDesktopManager.CR_GetDesktopElements(aCntx, aGroup, lRelation);
					}

					break;
			}

			return null;
		}

		/// <summary>
		/// Implement function for the drag and drop
		/// </summary>
		public void MoveObject(IAlfaContext aCntx, string aDimension, AlfaReference aSrcGroup, AlfaReference aTargetGroup, AlfaReference anObjRef)
		{
			// Each branch removes the relation from the source group before adding it to the
			// target. An empty anObjRef means the source's whole content in that dimension moves
			// rather than one dragged object. An unknown dimension without the custom prefix
			// changes nothing.
			switch (aDimension)
			{
				case "Sub-Groups":
					// Computed before the branch because both the single-object case and the
					// loop below check against it.
					AlfaRefArray lAllRec = aCntx.GetAllObjectsRecursive(aTargetGroup, "BelongsTo");
					
					// lAllRec holds the groups reachable from the target through BelongsTo.
					// Placing one of them, or the target itself, under the target would make a
					// group contain itself, so both cases throw before any relation is touched.
					if(!anObjRef.IsEmpty)
					{
						if(aTargetGroup.Equals(anObjRef))
							throw new AlfaSolutionException(SolTr.Translate("The inserted group is identical with the target group."));
						
						if(lAllRec.Contains(anObjRef))
							throw new AlfaSolutionException(SolTr.Translate("The inserted group is the parent of the target group."));

						aCntx.RemoveRelation(aSrcGroup, "ConsistsOf", anObjRef);
						aCntx.AddRelation(aTargetGroup, "ConsistsOf", anObjRef);
						break;
					}

					//When the sub-folder is selected and it's dragged over another sub-group, the whole ConsistsOf branch from one group is merged to another group
					AlfaSql lSql = new AlfaSql("ApplicationGroup", "Name", "Name");
					lSql.Where = "BelongsTo CONTAINS '" + SqlValue(aSrcGroup) + "'";
					AlfaDataSet lDs = aCntx.GetDataSet(lSql);

					for (int i = 0; i < lDs.Count; i++)
					{
						var lSubRef = lDs[i].Reference;
						// A bulk move applies the same two checks but skips the offending
						// sub-groups instead of failing. For example, if target T is itself a
						// sub-group of source S, T stays put while its siblings move under T.
						if (aTargetGroup.Equals(lSubRef) || lAllRec.Contains(lSubRef)) continue;
						aCntx.RemoveRelation(aSrcGroup, "ConsistsOf", lSubRef);
						aCntx.AddRelation(aTargetGroup, "ConsistsOf", lSubRef);
					}
					break;
				case "Applications":
					//When group au apps are expand and one application is dragged, MoveObject needs to be called only once
					if(!anObjRef.IsEmpty)
					{
						aCntx.RemoveRelation(aSrcGroup, "Applications", anObjRef);
						aCntx.AddRelation(aTargetGroup, "Applications", anObjRef);
						break;
					}

					// Moves every application linked to the source group, one relation pair per
					// application.
					AlfaRefArray lApplications = aCntx.GetRefArrayValue(aSrcGroup, "Applications");
					for (int i = 0; i < lApplications.Count; i++)
					{
						aCntx.RemoveRelation(aSrcGroup, "Applications", lApplications[i]);
						aCntx.AddRelation(aTargetGroup, "Applications", lApplications[i]);
					}
					break;

				default:

					if(aDimension.StartsWith("CustomRelation:"))
					{
						string lRelation = aDimension.Replace("CustomRelation:", "");
						AdminDesktopManager.CR_MoveObject(aCntx, lRelation, aSrcGroup, aTargetGroup, anObjRef);
					}

					break;
			}

		}

		private static string SqlValue(AlfaReference aRef)
		{
			// Doubles each apostrophe, e.g. a'b becomes a''b, so the reference stays inside the
			// single-quoted literal of the filters that use it.
			return Convert.ToString(aRef).Replace("'", "''");
		}
		
		#endregion
	}
}
