/*
 * Lists the standard platforms a user may maintain, chosen by the class of the "Authorization"
 * reference in the context. A Person sees platforms where they are the responsible user, and a
 * UserGroup sees platforms assigned to that group. An empty-class reference is treated as "All"
 * and yields the platforms where the current user is a deputy. PreviousVersion and NextVersion are
 * always queried as extra columns for the interim version handling that runs after loading.
 */
using System;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using ObdaLix;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_CaptureStandardPlatforms : SPL_UserStandardPlatforms
	{
		public SPL_CaptureStandardPlatforms()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO) anObject).DataSet = null;
				ReadDefinition(anObject);

				AlfaReference authRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
				if (authRef.IsEmpty)
				{
					// With no authorization chosen, the cleared dataset stays null.
					return;
				}

				AlfaDataSet resultDS = null;

				AlfaStrArray columnList = new AlfaStrArray(vx.GetDataSetColumns(), ',');
				// These are added to the queried columns and later passed to CreateDataSetInfo as
				// a separate list.
				AlfaStrArray sourceOnlyPropertiesList = new AlfaStrArray("PreviousVersion,NextVersion", ',');

				columnList.Adjoin(sourceOnlyPropertiesList);

				// Each query is limited by the user's mandate mask.
				if (authRef.ClassId == Cntx.GetClassId("Person"))
				{
					AlfaSql optimaSql = new AlfaSql("StandardPlatform", columnList.ToCommaString(), vx.SortProps);
					optimaSql.Where = "ResponsibleUser Contains '" + authRef + "'";
					optimaSql.Mandates = Cntx.UserMandateMask;

					resultDS = Cntx.GetDataSet(optimaSql);
				}

				if (authRef.ClassId == 0)
				{
					// works as "All", standard platforms for which one is a deputy

					authRef = Cntx.GetCurrentUser().Reference;

					AlfaSql deputySql = new AlfaSql("Deputy", "Object");
					deputySql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("StandardPlatform") + "' Deputy Contains '" + authRef + "')";
			
					resultDS = Cntx.GetDataSet(deputySql);

					AlfaRefArray stdPlatformRefs = resultDS.GetColumnRefArray("Object");
					// One deputy record per platform is not assumed, so repeats are removed before
					// selecting the platforms.
					stdPlatformRefs.RemoveDuplications();

					if (stdPlatformRefs.Count == 0)
					{
						// No deputized platforms means an early return, leaving the dataset null.
						return;
					}

					AlfaSelectSql stdPlatformSql = new AlfaSelectSql("StandardPlatform", stdPlatformRefs, columnList.ToCommaString(), vx.SortProps);
					stdPlatformSql.Mandates = Cntx.UserMandateMask;

					resultDS = Cntx.GetDataSet(stdPlatformSql);
				}

				if (authRef.ClassId == Cntx.GetClassId("UserGroup"))
				{
					AlfaSql optimaSql = new AlfaSql("StandardPlatform", columnList.ToCommaString(), vx.SortProps);
					optimaSql.Where = "ResponsibleUserGroups Contains '" + authRef + "'";
					optimaSql.Mandates = Cntx.UserMandateMask;

					resultDS = Cntx.GetDataSet(optimaSql);
				}

				// If the authorization class matches none of the three branches, resultDS is still
				// null at this point.
				CommonUtil.TranslateStereotype(Cntx, resultDS);

				vx.CreateDataSetInfo(resultDS, sourceOnlyPropertiesList);

				ICTObjectVersionManager.SetCategoryForInterimOperations(resultDS, "");

				((PageableDataSetBasedPO) anObject).DataSet = resultDS;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
