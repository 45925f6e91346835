/*
 * Shows the component catalogs that a standard platform is listed in, and adds the platform to a
 * further catalog as a catalog element. The data comes from one query on PlatformCatalogElement
 * joined to ComponentCatalog and limited to the base platform. Columns are named "Class.Property"
 * and are captioned from those parts. Navigation from a row is redirected from the element to its
 * catalog.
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
	public class SPL_CatalogElements : ObjectRelationDataSet
	{
		public SPL_CatalogElements()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO) anObject).DataSet = null;
				ReadDefinition(anObject);

				AlfaClass elementClass = Cntx.FindClassByName("PlatformCatalogElement");

				// obtain other props to display
				AlfaClass compCatalogClass = Cntx.FindClassByName("ComponentCatalog");
				// Show properties come from the view definition. Catalogs fall back to "Name" and
				// elements to "StartDate,EndDate" when none are configured.
				AlfaStrArray valueFromCatalog = new AlfaStrArray(vx.GetClassShowProps("ComponentCatalog"), ',');
				if (valueFromCatalog.Count == 0)
				{
					valueFromCatalog = new AlfaStrArray("Name",",");
				}
				// Prefixing with the class name lets the joined query tell the two classes'
				// columns apart, e.g. "ComponentCatalog.Name".
				valueFromCatalog.AddPrefix("ComponentCatalog.");

				AlfaStrArray elementProps = new AlfaStrArray(vx.GetClassShowProps("PlatformCatalogElement"), ',');
				if (elementProps.Count == 0)
				{
					elementProps = new AlfaStrArray("StartDate,EndDate", ",");
				}
				elementProps.AddPrefix("PlatformCatalogElement.");
				valueFromCatalog.Add(elementProps);

				AlfaSql optimaSql = new AlfaSql("PlatformCatalogElement", valueFromCatalog.ToCommaString());
				optimaSql.Join = "INNERJOIN ComponentCatalog ON PlatformCatalogElement.Catalog = ComponentCatalog.REFSTR\r\n";
				optimaSql.Where = "PlatformCatalogElement.Platform = '" + anObject.BaseReference + "'";

				// The query goes through Cntx.ModelSource rather than Cntx.
				AlfaDataSet resultDS = Cntx.ModelSource.GetDataSet(optimaSql);
				resultDS.Info = new AlfaDataSetInfo();
				resultDS.Info.FixedColCount = vx.NumberOfFixedColumns;

				// apply proper colNames
				for (int i = 0; i < resultDS.Columns.Count; i++)
				{
					// Each column name is split on '.' into class and property. Catalog columns
					// get the class caption plus the property caption, e.g. "<catalog caption>
					// <property caption>". Element columns get only the property caption, after a
					// leading space.
					valueFromCatalog = new AlfaStrArray(resultDS.Columns[i], '.');
					String colName = "";
					if (valueFromCatalog[0].Equals("ComponentCatalog"))
					{
						colName = Tr.TranslateMM(compCatalogClass.Caption);
						AlfaProperty prop = compCatalogClass.GetProperty(valueFromCatalog[1]);
						colName = colName + " " + Cntx.GetPropertyCaption(compCatalogClass, prop, true);
						int colWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
						resultDS.Info.CreateColInfo(colName, i, colWidth);
					}
					else if (valueFromCatalog[0].Equals("PlatformCatalogElement"))
					{
						colName = "";
						AlfaProperty prop = elementClass.GetProperty(valueFromCatalog[1]);
						colName = colName + " " + Cntx.GetPropertyCaption(elementClass, prop, true);
						int colWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
						resultDS.Info.CreateColInfo(colName, i, colWidth);
					}
				}

				// Every column becomes a sort key in column order, so rows are ordered by catalog
				// fields first.
				resultDS.SortColumns.Set(resultDS.Columns);
				resultDS.Sort();

				((PageableDataSetBasedPO) anObject).DataSet = resultDS;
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
				// aSrcRef is the catalog chosen for the new element, and the base reference is the
				// platform.
				if (Cntx.GetInstance(aSrcRef) == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("The component catalog does not exist."));
				}

				AlfaInstance platformInstance = Cntx.GetInstance(anObject.BaseReference);
				if (platformInstance == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("The standard platform does not exist."));
				}

				AlfaSql optimaSql = new AlfaSql("PlatformCatalogElement", "");
				// An existing element for the same catalog and platform blocks a second one.
				optimaSql.Where = "(AND Catalog Contains '" + aSrcRef + "' Platform Contains '" + anObject.BaseReference + "')";
				AlfaDataSet resultDS = Cntx.GetDataSet(optimaSql);
				if (resultDS.Count != 0)
				{
					throw new AlfaSolutionException(SolTr.Translate("The standard platform already exists in this catalog."));
				}

				// source component exists, fill element name etc.

				String coreName = Cntx.GetStrValue(platformInstance, "Name");
				String coreVersion = Cntx.GetStrValue(platformInstance, "Version");
				// The element name is the platform name plus its version when the version is not
				// empty, e.g. "Base 2". Otherwise it is just "Base".
				if (coreVersion != "")
				{
					coreName = coreName + " " + coreVersion;
				}

				anInfo.Instance.PutValue("Name", coreName);

				// The new element is written to anInfo.Instance and linked to both the catalog and
				// the platform by CCManager.
				CCManager.CreateCatalogElement(Cntx, aSrcRef, anInfo.Instance, anObject.BaseReference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "NavigateCatalog")
				{
					// For "NavigateCatalog" the target is swapped from the element to its
					// "Catalog" reference; other navigations are left as they are.
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Catalog");
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
