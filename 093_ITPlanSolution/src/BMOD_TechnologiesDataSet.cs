/*
 * Lists the technologies assigned to a business module as a two-level tree. It has one category
 * row for ICTObject entries and one for Technology entries, each holding the
 * BusinessModuleTechnology rows owned by the module with name, quantity and unit cost. OnGetData
 * also stores the module's model reference, which OnDuplicateInstance uses when linking a copied
 * entry to the source technology, the module and the model.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMOD_TechnologiesDataSet : AlfaExecutable
    {
        /// <summary>
        /// Empty until OnGetData runs; OnDuplicateInstance depends on it.
        /// </summary>
        AlfaReference modelRef = AlfaReference.Empty;

        public BMOD_TechnologiesDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
				AlfaDataSet resultDS = null;
				// The ICTObject group comes first, then the Technology group. Empty groups are
				// skipped, and if both are empty the data set is null.
				AlfaDataSet tmpDS = GetClassTechnologies(anObject.BaseReference,"ICTObject");
				if (!AlfaDataSet.IsNullOrEmpty(tmpDS))
				{
					if (resultDS == null)
						resultDS = tmpDS;
					else 
					{
						resultDS.AddDataSet(tmpDS);
						// Fonts owned by the appended group are moved to the merged set along with
						// its rows.
						resultDS.MoveDisposableFonts(tmpDS);
                    }
				}
				tmpDS = GetClassTechnologies(anObject.BaseReference,"Technology");
				if (!AlfaDataSet.IsNullOrEmpty(tmpDS))
				{
					if (resultDS == null)
						resultDS = tmpDS;
					else 
					{
						resultDS.AddDataSet(tmpDS);
						resultDS.MoveDisposableFonts(tmpDS);
                    }
				}

				if (resultDS != null)
				{
					resultDS.Info = new AlfaDataSetInfo();
					// Column positions are looked up by name. Only Name was renamed, so quantity
					// and cost keep their qualified column names.
					resultDS.Info.CreateColInfo( SolTr.Translate("Name"), resultDS.Columns.IndexOf("Name"), 70);
					resultDS.Info.CreateColInfo( SolTr.Translate("Quantity"), resultDS.Columns.IndexOf("BusinessModuleTechnology.Quantity"), 10);
					// With a monetary unit of EUR the caption reads "Unit Cost (EUR)".
					string colCaption = SolTr.Translate( "Unit Cost" ) + " (" + Cntx.CustomUnitManager.MonetaryUnit + ")";
					resultDS.Info.CreateColInfo( colCaption, resultDS.Columns.IndexOf("BusinessModuleTechnology.Cost"), 20);
					resultDS.IsTree = true;
                    resultDS.Info.TreeLevel = 2;
				}
				anObject.DataSet = resultDS;			
				
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                Cntx.AddRelation(anInfo.Reference, "Technology", aSrcRef);
                Cntx.AddRelation(anInfo.Reference, "Owner", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

		AlfaDataSet GetClassTechnologies( AlfaReference aBaseRef, string aClassName )
		{
			// The inner join on Technology = RefStr keeps only entries whose technology is of the
			// given class, sorted by its name.
			AlfaSql sql = new AlfaSql("BusinessModuleTechnology",aClassName + ".Name,BusinessModuleTechnology.Quantity,BusinessModuleTechnology.Cost",aClassName +".Name");
			sql.Join = "InnerJoin " + aClassName + " ON BusinessModuleTechnology.Technology = "+ aClassName+".RefStr";
			sql.Where = "BusinessModuleTechnology.Owner Contains " + aBaseRef.ToSqlString();
			AlfaDataSet ds =  Cntx.GetDataSet(sql);
			// Both groups share a Name column after this rename, so they can be merged into one
			// data set.
			ds.RenameColumn( aClassName + ".Name", "Name");

			AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo( ds );
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				// A row is inserted at 0 and then removed from the row list, keeping the row
				// object as a detached header. The header gets the class caption and category
				// style, takes every data row as a child and becomes the only top-level row, so
				// three entries become one header with three children.
				AlfaDataSetRow firstRow = ds.InsertRow(0);
				ds.Rows.RemoveAt(0);
				ds.SetValue( firstRow, "Name", CommonUtil.GetClassTrCaption( Cntx, aClassName) );
				firstRow.RowInfo = rowInfo;
				firstRow.AddRows( ds.Rows );
				ds.Rows.Clear();
				ds.AddRow( firstRow, false );
			}
			return ds;
		}			
    }
}
