/*
 * Drives the "ICTObjectCategory" admin desktop: its columns are the categories stored on the
 * desktop, and its dimensions are "Sub-Categories", "ICTObjects" and any custom relations. The
 * protected overrides pass the current context and dimension to public methods that take them as
 * arguments. Sub-category moves rewrite ConsistsOf, object moves rewrite ICTObjects, and custom
 * relations go to AdminDesktopManager.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ICTOC_AdminDesktop_ViewHandler : BaseAdminDesktop_ViewHandler
	{
		//##########################################################################
		//## Constructor
		//##########################################################################
		public ICTOC_AdminDesktop_ViewHandler() : base()
		{
			// Used in the WHERE clause of ReadDesktopXObjects so that only this desktop type's
			// rows are read.
			desktopType = "ICTObjectCategory";
		}

		protected override void ReadDesktopXObjects()
		{
			// Loads only while xObjects is empty. Categories are ordered by name, and rows where
			// the LEFTJOIN found no category are skipped.
			if (xObjects.Count > 0) return;

			var mobCommand = new AlfaSelectSql("AdminDesktop", desktopRef,
				"ICTObjectCategory.REFSTR,ICTObjectCategory.Name", "ICTObjectCategory.Name");
			mobCommand.Join = "LEFTJOIN ICTObjectCategory ON AdminDesktop.XObjects = ICTObjectCategory.REFSTR";
			mobCommand.Where = "AdminDesktop.Type = '" + desktopType + "'";

			var mobXDataset = Cntx.GetDataSet(mobCommand);
			for (int i = 0; i < mobXDataset.Count; i++)
			{
				var mobXRef = mobXDataset.GetReference(i, "ICTObjectCategory.REFSTR");
				if (!mobXRef.IsEmpty)
				{
					string mstrXName = mobXDataset.GetString(i, "ICTObjectCategory.Name");
					var mobXObject = new AlfaRefImage(mobXRef, mstrXName);
					xObjects.Add(mobXObject);
				}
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

		/// <summary>
		/// The internal and translated name lists are filled in the same order, so position i of
		/// one matches position i of the other. Custom-relation dimensions are appended after the
		/// two fixed ones.
		/// </summary>
		public AlfaDataSet GetGroupDimensionsDataSet(IAlfaContext aCntx)
		{
			var mobInternalNames = new AlfaStrArray();
			var mobTranslatedNames = new AlfaStrArray();

			mobInternalNames.Add("Sub-Categories");
			mobTranslatedNames.Add(SolTr.Translate("Sub-Categories"));

			mobInternalNames.Add("ICTObjects");
			mobTranslatedNames.Add(SolTr.Translate("ICT Objects"));

			var mobDimensions = aCntx.CreateStringDataSet(mobInternalNames, false, false);
			CommonUtil.TranslateStringDataSet(mobDimensions, mobTranslatedNames);

			var mobCustomRelations = AdminDesktopManager.CR_GetDimensionsDataSet(aCntx, "ICTObjectCategory");
			if (AlfaDataSet.IsNullOrEmpty(mobCustomRelations) == false)
			{
				mobDimensions.AddDataSet(mobCustomRelations, false);
			}

			return mobDimensions;
		}

		/// <summary>
		/// Sub-Categories returns the categories whose BelongsTo contains the group. ICTObjects
		/// returns the objects listed in the group's ICTObjects. Both end with a "Name" column. A
		/// dimension "CustomRelation:X" is passed on as "X", and any other dimension returns null.
		/// </summary>
		public AlfaDataSet GetGroupDesktopElements(IAlfaContext aCntx, AlfaReference aGroup, string aDimension)
		{
			switch (aDimension)
			{
				case "Sub-Categories":
					var mobSubCategories = new AlfaSql("ICTObjectCategory", "Name", "Name");
					mobSubCategories.Where = "BelongsTo CONTAINS '" + aGroup + "'";
					return aCntx.GetDataSet(mobSubCategories);

				case "ICTObjects":
					var mobIctObjects = new AlfaSql("ICTObject", "ICTObject.Name", "ICTObject.Name");
					mobIctObjects.Join = "INNERJOIN ICTObjectCategory ON ICTObjectCategory.ICTObjects = ICTObject.REFSTR";
					mobIctObjects.Where = "ICTObjectCategory.REFSTR = '" + aGroup + "'";
					var mobDataset = aCntx.GetDataSet(mobIctObjects);
					mobDataset.RenameColumn("ICTObject.Name", "Name");
					return mobDataset;

				default:
					if (aDimension.StartsWith("CustomRelation:"))
					{
						string mstrCRName = aDimension.Replace("CustomRelation:", "");
						return AdminDesktopManager.CR_GetDesktopElements(aCntx, aGroup, mstrCRName);
					}
					return null;
			}
		}
		/// <summary>
		/// An empty anObjRef means every element of the source column is moved, and otherwise only
		/// that one object is moved. Custom relations are handled after the switch, which does
		/// nothing for them.
		/// </summary>
		public void MoveObject(IAlfaContext aCntx, string aDimension, AlfaReference aSrcGroup, AlfaReference aTargetGroup, AlfaReference anObjRef)
		{
			switch (aDimension)
			{
				case "Sub-Categories":
					// Holds everything reached from the target through BelongsTo, which is used to
					// keep moves from creating a cycle.
					var mobCategories = aCntx.GetAllObjectsRecursive(aTargetGroup, "BelongsTo");
					if (anObjRef.IsEmpty)
					{
						var mobElements = new AlfaSql("ICTObjectCategory", "Name", "Name");
						mobElements.Where = "BelongsTo CONTAINS '" + aSrcGroup + "'";
						var mobDataset = aCntx.GetDataSet(mobElements);

						// Sub-categories are taken from the source and added under the target;
						// the target itself and groups above it stay in the source.
						for (int i = 0; i < mobDataset.Count; i++)
						{
							var mobSubRef = mobDataset[i].Reference;
							if (aTargetGroup.Equals(mobSubRef) || mobCategories.Contains(mobSubRef)) continue;
							aCntx.RemoveRelation(aSrcGroup, "ConsistsOf", mobSubRef);
							aCntx.AddRelation(aTargetGroup, "ConsistsOf", mobSubRef);
						}
					}
					else
					{
						// A single move is refused when the moved category is the target itself or
						// is reached from the target through BelongsTo.
						if (aTargetGroup.Equals(anObjRef))
							throw new AlfaSolutionException(SolTr.Translate("The inserted group is identical with the target group."));
						
						if (mobCategories.Contains(anObjRef))
							throw new AlfaSolutionException(SolTr.Translate("The inserted group is the parent of the target group."));

						aCntx.RemoveRelation(aSrcGroup, "ConsistsOf", anObjRef);
						aCntx.AddRelation(aTargetGroup, "ConsistsOf", anObjRef);
					}
					break;

				case "ICTObjects":
					if (anObjRef.IsEmpty)
					{
						// The source's ICTObjects are all moved to the target one by one.
						var mobElements = aCntx.GetRefArrayValue(aSrcGroup, "ICTObjects");
						for (int i = 0; i < mobElements.Count; i++)
						{
							aCntx.RemoveRelation(aSrcGroup, "ICTObjects", mobElements[i]);
							aCntx.AddRelation(aTargetGroup, "ICTObjects", mobElements[i]);
						}
					}
					else
					{
						aCntx.RemoveRelation(aSrcGroup, "ICTObjects", anObjRef);
						aCntx.AddRelation(aTargetGroup, "ICTObjects", anObjRef);
					}
					break;

				default:
					break;
			}

			// The prefix is removed by Replace, so "CustomRelation:X" passes "X" on.
			if (aDimension.StartsWith("CustomRelation:"))
			{
				string mstrCRName = aDimension.Replace("CustomRelation:", "");
				AdminDesktopManager.CR_MoveObject(aCntx, mstrCRName, aSrcGroup, aTargetGroup, anObjRef);
			}
		}

	}
}
