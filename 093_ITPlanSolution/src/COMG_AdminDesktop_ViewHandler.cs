/*
 * Runs an admin desktop for component groups. It lists the groups placed on the desktop, the
 * dimensions a group can be opened along, the elements in each dimension, and it moves sub-groups
 * or components between groups by drag and drop. The protected overrides delegate to the public
 * methods with the inherited context and, when moving, the inherited current dimension.
 * "Sub-Groups" and "Components" are handled locally, and "CustomRelation:" keys are passed to
 * AdminDesktopManager. References enter the quoted filter strings only after going through
 * SqlValue.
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
	public class COMG_AdminDesktop_ViewHandler : BaseAdminDesktop_ViewHandler
	{
		public COMG_AdminDesktop_ViewHandler()
		{
			// Used as the literal in the AdminDesktop.Type filter of ReadDesktopXObjects.
			desktopType = "ComponentGroup";
		}

		protected override void ReadDesktopXObjects()
		{
			// Returning early once xObjects holds entries means the desktop objects are queried a
			// single time.
			if(xObjects.Count > 0)
				return;

			AlfaSql lSql = new AlfaSelectSql("AdminDesktop", desktopRef, "ComponentGroup.REFSTR,ComponentGroup.Name", "ComponentGroup.Name");
			// The left join keeps desktop rows without a matching component group; those carry an
			// empty reference and are dropped in the loop.
			lSql.Join = "LEFTJOIN ComponentGroup ON AdminDesktop.XObjects = ComponentGroup.REFSTR"; 
			lSql.Where = "AdminDesktop.Type = '"+desktopType+"'";
			AlfaDataSet lDs = Cntx.GetDataSet(lSql);
			
			for (int i = 0; i < lDs.Count; i++)  
			{
				AlfaReference lRef = lDs.GetReference(i, "ComponentGroup.REFSTR");
				if (lRef.IsEmpty)
					continue;
				string lName = lDs.GetString(i, "ComponentGroup.Name");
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

			// The raw keys and their translated labels share indexes, and the raw keys are the
			// strings matched in GetGroupDesktopElements and MoveObject.
			lDimensions.Add("Sub-Groups");
			lDims.Add(SolTr.Translate("Sub-Groups"));
			lDimensions.Add("Components");
			lDims.Add(SolTr.Translate("Components"));

			AlfaDataSet lDs = aCntx.CreateStringDataSet(lDimensions, false, false, false);

			CommonUtil.TranslateStringDataSet(lDs, lDims);

			// Extra dimensions defined as custom relations on ComponentGroup follow the two fixed
			// ones, and are added only when the returned set is non-null and non-empty.
			AlfaDataSet lCustomDimensions = AdminDesktopManager.CR_GetDimensionsDataSet(Cntx, "ComponentGroup");
			if (!AlfaDataSet.IsNullOrEmpty(lCustomDimensions))
				lDs.AddDataSet(lCustomDimensions, false);

			return lDs;
		}

		public AlfaDataSet GetGroupDesktopElements(IAlfaContext aCntx, AlfaReference aGroup, string aDimension)
		{
			// Any other dimension without the "CustomRelation:" prefix ends at the null return
			// below.
			switch (aDimension)
			{
				case "Sub-Groups":

					AlfaSql lSql = new AlfaSql("ComponentGroup", "Name", "Name");
					// Children are found through their BelongsTo list containing the given group,
					// sorted by name.
					lSql.Where = "BelongsTo CONTAINS '" + SqlValue(aGroup) + "'";
					return aCntx.GetDataSet(lSql);
				case "Components":

					AlfaSql lSql2 = new AlfaSql("Component", "Component.Name,Component.Version", "Component.Name,Component.Version");
					lSql2.Join = "INNERJOIN ComponentGroup ON ComponentGroup.Components = Component.REFSTR";
					lSql2.Where = "ComponentGroup.REFSTR = '" + SqlValue(aGroup) + "'";
					AlfaDataSet lDs = aCntx.GetDataSet(lSql2);

					// Combines name and version, e.g. "Parser" and "3" into "Parser 3", then
					// exposes it under the column "Name" like the sub-group result.
					lDs.JoinColumns("Component.Name,Component.Version", "Component.Name", " ");
					lDs.RenameColumn("Component.Name", "Name");

					return lDs;

				default:

					if(aDimension.StartsWith("CustomRelation:"))
					{
						// The prefix is stripped, so "CustomRelation:Owners" is looked up as
						// "Owners".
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
			// An empty anObjRef moves everything the source holds in the chosen dimension;
			// otherwise only the dragged object moves. Each move removes from the source first,
			// then adds to the target.
			switch (aDimension)
			{
				case "Sub-Groups":

					AlfaRefArray lAllRec = aCntx.GetAllObjectsRecursive(aTargetGroup, "BelongsTo");
					
					// The target and every group reachable from it through BelongsTo are refused
					// as the moved group, since nesting them under the target would create a
					// cycle; the exception is thrown before either relation changes.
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
					AlfaSql lSql = new AlfaSql("ComponentGroup", "Name", "Name");
					lSql.Where = "BelongsTo CONTAINS '" + SqlValue(aSrcGroup) + "'";
					AlfaDataSet lDs = aCntx.GetDataSet(lSql);

					for (int i = 0; i < lDs.Count; i++)
					{
						var lSubRef = lDs[i].Reference;
						// During a bulk move these same cases are skipped rather than thrown, so
						// the remaining sub-groups of the source still move to the target.
						if (aTargetGroup.Equals(lSubRef) || lAllRec.Contains(lSubRef)) continue;
						aCntx.RemoveRelation(aSrcGroup, "ConsistsOf", lSubRef);
						aCntx.AddRelation(aTargetGroup, "ConsistsOf", lSubRef);
					}

					break;
				case "Components":
					//When group au apps are expand and one application is dragged, MoveObject needs to be called only once
					if(!anObjRef.IsEmpty)
					{
						aCntx.RemoveRelation(aSrcGroup, "Components", anObjRef);
						aCntx.AddRelation(aTargetGroup, "Components", anObjRef);
						break;
					}

					// Despite the variable name, this holds the source group's Components
					// references, which are moved one by one.
					AlfaRefArray lApplications = aCntx.GetRefArrayValue(aSrcGroup, "Components");
					for (int i = 0; i < lApplications.Count; i++)
					{
						aCntx.RemoveRelation(aSrcGroup, "Components", lApplications[i]);
						aCntx.AddRelation(aTargetGroup, "Components", lApplications[i]);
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
			// Doubles apostrophes, e.g. x'y becomes x''y, so the reference cannot end the quoted
			// literal early.
			return Convert.ToString(aRef).Replace("'", "''");
		}
		
		#endregion
	}
}
