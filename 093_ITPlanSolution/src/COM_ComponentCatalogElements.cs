/*
 * Lists the catalog entries that link one component to its component catalogs, and adds new
 * entries for that component. OnGetData builds one joined query over catalog and catalog-entry
 * columns, filtered by the base reference. It then gives each column a caption and width, sorts
 * the rows and hands the set to the presentation object. OnDuplicateInstance checks that the
 * chosen catalog and the component exist and are not yet linked, names the new entry, and passes
 * it to CCManager.CreateCatalogElement. OnBeforeNavigate sends navigation from an entry to its
 * catalog.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("PresentationObjectHandler")]
	public class COM_ComponentCatalogElements : ObjectRelationDataSet
	{		
        public COM_ComponentCatalogElements()
		: base() 
		{

		}


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // Runs before any vx lookup below, because the show-property lists and the fixed
                // column count are read from vx afterwards.
                ReadDefinition(anObject);
                AlfaClass lcElementClass = Cntx.FindClassByName("ComponentCatalogElement");
                AlfaClass lcCatalogClass = Cntx.FindClassByName("ComponentCatalog");
                AlfaStrArray propsHeader = new AlfaStrArray(vx.GetClassShowProps("ComponentCatalog"), ',');
                // An empty show-property setting for the catalog class falls back to its Name
                // column alone.
                if (propsHeader.Count == 0) propsHeader = new AlfaStrArray("Name", ",");
                // Each property gets its class as a prefix, so "Name" becomes
                // "ComponentCatalog.Name"; the column loop later splits on '.' to tell the two
                // classes apart.
                propsHeader.AddPrefix("ComponentCatalog.");
                AlfaStrArray propsAdd = new AlfaStrArray(vx.GetClassShowProps("ComponentCatalogElement"), ',');
                if (propsAdd.Count == 0) propsAdd = new AlfaStrArray("StartDate,EndDate", ",");
                propsAdd.AddPrefix("ComponentCatalogElement.");
                // Catalog columns come first, then entry columns; with both defaults this gives
                // "ComponentCatalog.Name,ComponentCatalogElement.StartDate,ComponentCatalogElement.EndDate".
                propsHeader.Add(propsAdd);

                AlfaSql lcElementSql = new AlfaSql("ComponentCatalogElement", propsHeader.ToCommaString());
                lcElementSql.Join = $"INNERJOIN ComponentCatalog ON ComponentCatalogElement.Catalog = ComponentCatalog.REFSTR\r\n";
                // Only entries whose Component equals the base reference are read, so the list
                // shows the catalogs of this one component.
                lcElementSql.Where = $"ComponentCatalogElement.Component = '{anObject.BaseReference}'";
                AlfaDataSet lcElementSet = Cntx.ModelSource.GetDataSet(lcElementSql);

                //3. Additional information.
                lcElementSet.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
                for (int i = 0; i < lcElementSet.Columns.Count; i++)
                {
                    // Reuses propsHeader, which is no longer needed once the SQL text is built, to
                    // hold the class name and the property name of column i.
                    propsHeader = new AlfaStrArray (lcElementSet.Columns[i], '.');
                    string lcColumn = "";
                    //3.1 Catalog Properties.
                    if (propsHeader[0].Equals("ComponentCatalog"))
                    {
                        // Catalog columns get the catalog class caption in front of the property
                        // caption, so a catalog Name column is not confused with an entry column
                        // that has the same property caption.
                        lcColumn = Tr.TranslateMM(lcCatalogClass.Caption);
                        AlfaProperty lcProperty = lcCatalogClass.GetProperty(propsHeader[1]);
                        lcColumn = lcColumn + " " + Cntx.GetPropertyCaption(lcCatalogClass, lcProperty, true);
                        int lcColDefaultWidth = AlfaDataSet.GetDataSetColDefaultWidth(lcProperty);
                        lcElementSet.Info.CreateColInfo(lcColumn, i, lcColDefaultWidth);
                    }
                    //3.2 Element Properties.
                    else if (propsHeader[0].Equals("ComponentCatalogElement"))
                    {
                        lcColumn = "";
                        AlfaProperty lcProperty = lcElementClass.GetProperty(propsHeader[1]);
                        lcColumn += Cntx.GetPropertyCaption(lcElementClass, lcProperty, true);
                        int lcColDefaultWidth = AlfaDataSet.GetDataSetColDefaultWidth(lcProperty);
                        lcElementSet.Info.CreateColInfo(lcColumn, i, lcColDefaultWidth);
                    }
                }
                // Sorts by every column, in column order, so rows are ordered first by the catalog
                // columns.
                lcElementSet.SortColumns.Set(lcElementSet.Columns);
                lcElementSet.Sort();
                ((PageableDataSetBasedPO)anObject).DataSet = lcElementSet;
            }
            catch (Exception e)
			{
                // On any failure the DataSet stays null, as set at the start, and the error is
                // shown through ErrorState.
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}


        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Here aSrcRef is the catalog the component is being added to, not an existing
                // entry.
                AlfaInstance lcCatalogIns = Cntx.GetInstance(aSrcRef);
                if (lcCatalogIns == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The component catalog does not exist."));
                }
                AlfaInstance lcComponent = Cntx.GetInstance(anObject.BaseReference);
                if(lcComponent == null)
				{
                    throw new AlfaSolutionException(SolTr.Translate("The component does not exist."));
                }
                // Looks for an entry that already links this catalog to this component, so the
                // same pair is never stored twice.
                AlfaSql lcCheckSql = new AlfaSql("ComponentCatalogElement", "")
                {
                    Where = $"(AND Catalog Contains '{aSrcRef}' Component Contains '{anObject.BaseReference}')"
                };
                AlfaDataSet lcCheckSet = Cntx.GetDataSet(lcCheckSql);
                if (lcCheckSet.Count != 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The component already exists in this component catalog."));
                }
                string lcStrName = Cntx.GetStrValue(lcComponent, "Name");
                string lcStrVersion = Cntx.GetStrValue(lcComponent, "Version");
                // A non-empty version is appended after a space, so "Server" with version "2.1"
                // gives the entry name "Server 2.1"; an empty version leaves the name alone.
                if (lcStrVersion != "")
                {
                    lcStrName = lcStrName + " " + lcStrVersion;
                }
                anInfo.Instance.PutValue("Name", lcStrName);
                CCManager.CreateCatalogElement(Cntx,aSrcRef,anInfo.Instance,anObject.BaseReference);
            }
            catch(Exception e)
			{
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                //NavigateComponentCatalog
                if (anInfo.Name == "NavigateComponentCatalog")
                {
                    // Swaps the target from the selected entry to the catalog it belongs to, so
                    // navigation opens the catalog.
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Catalog");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
