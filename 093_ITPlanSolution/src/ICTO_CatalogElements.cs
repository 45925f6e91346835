/*
 * Shows the component catalogs an ICT object belongs to, with one row per ICTObjectCatalogElement
 * joined to its ComponentCatalog, and adds the ICT object to further catalogs. OnGetData takes the
 * displayed properties of both classes from the definition read by ReadDefinition and falls back
 * to fixed columns when none are configured. It builds each column's caption from the column's
 * class prefix. OnDuplicateInstance checks that the catalog and the ICT object exist and that no
 * element links them yet before creating one, and OnBeforeNavigate jumps from an element row to
 * its catalog.
 */
using System;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_CatalogElements : ObjectRelationDataSet
    {
        public ICTO_CatalogElements()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                this.ReadDefinition(anObject);

                AlfaClass clsElem = Cntx.FindClassByName("ICTObjectCatalogElement");
                AlfaClass clsCat = Cntx.FindClassByName("ComponentCatalog");
                AlfaStrArray colCaptions = new AlfaStrArray(vx.GetClassShowProps("ComponentCatalog"), ',');

                // Without configured properties, the catalog contributes only its Name column and
                // the element contributes only StartDate and EndDate.
                if (colCaptions.Count == 0) colCaptions = new AlfaStrArray("Name", ",");

                colCaptions.AddPrefix("ComponentCatalog.");

                AlfaStrArray strColsElements = new AlfaStrArray(vx.GetClassShowProps("ICTObjectCatalogElement"), ',');

                if (strColsElements.Count == 0) strColsElements = new AlfaStrArray("StartDate,EndDate", ",");

                strColsElements.AddPrefix("ICTObjectCatalogElement.");
                // Catalog columns come first and element columns follow, each prefixed with its
                // class name so that the caption loop below can tell them apart.
                colCaptions.Add(strColsElements);
                AlfaSql sql = new AlfaSql("ICTObjectCatalogElement", colCaptions.ToCommaString());
                sql.Join = "INNERJOIN ComponentCatalog ON ICTObjectCatalogElement.Catalog = ComponentCatalog.REFSTR\r\n";
                sql.Where = "ICTObjectCatalogElement.ICTObject = '" + anObject.BaseReference + "'";

                AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                int i = 0;

                while (i < ds.Columns.Count)
                {
                    // Splits a column name at the dot, for example "ComponentCatalog.Name" into
                    // "ComponentCatalog" and "Name". The colCaptions variable is reused to hold
                    // the two parts.
                    colCaptions = new AlfaStrArray(ds.Columns[i], '.');
                    string strCapt = "";

                    if (colCaptions[0].Equals("ComponentCatalog"))
                    {
                        // Catalog columns are captioned with the catalog class caption followed by
                        // the property caption, which keeps them apart from element properties of
                        // the same name.
                        strCapt = Tr.TranslateMM(clsCat.Caption);
                        AlfaProperty prop = clsCat.GetProperty(colCaptions[1]);
                        strCapt = strCapt + " " + Cntx.GetPropertyCaption(clsCat, prop, true);
                        int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                        ds.Info.CreateColInfo(strCapt, i, width);
                    }
                    else
                    {
                        if (colCaptions[0].Equals("ICTObjectCatalogElement"))
                        {
                            // Element columns carry only the property caption, and columns with
                            // any other prefix get no column info.
                            strCapt = "";
                            AlfaProperty prop = clsElem.GetProperty(colCaptions[1]);
                            strCapt = strCapt + " " + Cntx.GetPropertyCaption(clsElem, prop, true);
                            int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                            ds.Info.CreateColInfo(strCapt, i, width);
                        }
                    }

                    i++;
                }
                // Sorts by every column in select order, so catalog properties decide the order
                // before element dates do.
                ds.SortColumns.Set(ds.Columns);
                ds.Sort();
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // All checks run before anything is written, so a failed check leaves the new
                // instance unchanged and its message goes to ErrorState.
                if (Cntx.GetInstance(aSrcRef) == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The component catalog does not exist."));
                }

                AlfaInstance icto = Cntx.GetInstance(anObject.BaseReference);

                if (icto == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The ICT object does not exist."));
                }

                AlfaSql sql = new AlfaSql("ICTObjectCatalogElement", "");
                // Looks for an existing element that already links this catalog and this ICT
                // object.
                sql.Where = "(AND Catalog Contains '" + aSrcRef + "' ICTObject Contains '" + anObject.BaseReference + "')";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                if (ds.Count != 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The ICT object already exists in this catalog."));
                }

                string strName = Cntx.GetStrValue(icto, "Name");
                // The new element takes the ICT object's name before the catalog element is
                // created from it.
                anInfo.Instance.PutValue("Name", strName);
                CCManager.CreateCatalogElement(Cntx, aSrcRef, anInfo.Instance, anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "NavigateCatalog")
                {
                    // Redirects navigation to the catalog of the selected element row.
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Catalog");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
