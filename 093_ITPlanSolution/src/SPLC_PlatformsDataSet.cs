/*
 * Lists standard platforms inside a category and handles deleting, copying and versioning them
 * through StandardPlatformManager. The PreviousVersion and NextVersion properties are always
 * fetched into the dataset but hidden from display. After the base class loads the data, the
 * dataset is passed to ICTObjectVersionManager for interim version operations.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using ObdaLix;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SPLC_PlatformsDataSet : ObjectRelationDataSet
	{
		public SPLC_PlatformsDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				base.OnGetData(anObject);
				// The base loader may leave the dataset null, and in that case the interim version
				// step is skipped.
				if (((PageableDataSetBasedPO) anObject).DataSet != null)
				{
					ICTObjectVersionManager.SetCategoryForInterimOperations(((PageableDataSetBasedPO) anObject).DataSet, "");
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		protected override String GetClassShowProperties(AlfaClass aClass)
		{
			// The base show properties are split on commas so the two version links can be
			// appended before joining them again.
			AlfaStrArray showProps = new AlfaStrArray(base.GetClassShowProperties(aClass), ',');

			showProps.Adjoin("PreviousVersion");
			showProps.Adjoin("NextVersion");

			return showProps.ToCommaString();
		}

		protected override AlfaStrArray GetHiddenColumns(AlfaClass aClass)
		{
			// These two names match the properties added in GetClassShowProperties, so they are
			// loaded but not shown as columns.
			AlfaStrArray result = new AlfaStrArray("PreviousVersion,NextVersion", ',');
			return result;
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				StandardPlatformManager.DeleteStandardPlatform(Cntx, anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Each action name is handled separately, and unknown names do nothing. A plain
				// new version goes only through the static manager call. The interim cases build a
				// manager instance, pass true for a predecessor and false for a successor, then
				// run the base duplicate handling.
				switch (anInfo.Name)
				{
					case "CreateNewVersion":
						StandardPlatformManager.CreateNewVersion(Cntx, aSrcRef, anInfo.Reference);
						break;
					case "CreateNewVersionPredecessor":
						{
							StandardPlatformManager spmHelper = new StandardPlatformManager(Cntx);
							spmHelper.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
							base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
						}
						break;
					case "CreateNewVersionSuccessor":
						{
							StandardPlatformManager spmHelper = new StandardPlatformManager(Cntx);
							spmHelper.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
							base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// "CreateAsCopy" builds a new platform from the selected one. Every other add
				// action falls through to the base handler.
				if (anInfo.Name == "CreateAsCopy")
				{
					AlfaInstance sourcePlatform = Cntx.GetInstance(anInfo.Reference);
					if (sourcePlatform == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("Selected standard platform no longer exists."));
					}

					AlfaInstance platformInst = Cntx.CreateInstance("StandardPlatform");
					// The new instance is handed back through anInfo before it is filled.
					anInfo.Instance = platformInst;
					StandardPlatformManager.CreatePlatformAsCopy(Cntx, sourcePlatform, platformInst);
					// After the manager copies the source's content, the name, version and short
					// name are overwritten. For example, "Base" becomes "Copy of Base" with
					// version "1".
					platformInst.PutValue("Name", "Copy of " + Cntx.GetStrValue(sourcePlatform, "Name"));
					platformInst.PutValue("Version", "1");
					platformInst.PutValue("ShortName", "");
					
					// Any category taken over from the source is removed first, so the copy
					// belongs only to the category this list is shown under.
					AlfaReference catRef = Cntx.GetRefValue(platformInst, "Category");
					if (!catRef.IsEmpty)
					{
						Cntx.RemoveRelation(platformInst.Reference, "Category", catRef);
					}
					Cntx.AddRelation(platformInst.Reference, "Category", anObject.BaseReference);
				}
				else
				{
					base.OnAddInstance(anObject, anInfo);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
