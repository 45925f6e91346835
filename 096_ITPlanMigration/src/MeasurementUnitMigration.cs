/*
 * Design-script migration that converts IndicatorType.MeasurementUnit values from text into
 * references to Currency instances. It reads all currencies, keyed by their reference image, and
 * the stored unit texts before it applies the property override from the resource and saves the
 * meta model. It then rewrites each row whose text matches a currency image.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;
using System.Collections.Generic;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler", "Migration")]
    public class MeasurementUnitMigration : AlfaExecutable
    {
        //MEASUREMENTUNIT => Currency

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateMeasurementUnit(AlfaMMDesignHelper aHelper)
        {
            try
            {
                // Currencies and old values are read before the property override is applied, so
                // they are captured in their pre-migration form.
                IDictionary<String, AlfaReference> curDict = GetCurrencyDict();
                
                AlfaDataSet dataSet = GetIndTypesWhereMeasurementUnitNotNull();
                
                aHelper.AddOverrideClassPropertiesFromResource("IndicatorType", "MeasurementUnit");
                
                aHelper.SaveMetaModel();

                foreach (AlfaDataSetRow row in dataSet.Rows)
                {
                    // Column 1 is MEASUREMENTUNIT and column 0 is REFSTR, in the order of the
                    // SELECT.
                    String s = row.GetString(1, true);
                    AlfaReference rf = new AlfaReference(row.GetString(0, true));
                    AlfaReference cur;

                    // Texts that match no currency image are left as they are.
                    if (curDict.TryGetValue(s, out cur))
                    {
                        // A row whose text equals the image of currency reference C gets
                        // MEASUREMENTUNIT set to C's SQL form, matched on its own REFSTR.
                        String sql = "UPDATE INDICATORTYPE SET MEASUREMENTUNIT=" + cur.ToSqlString() + " WHERE REFSTR=" + rf.ToSqlString();
                        base.Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a duplicate currency image, is reported as an update
                // error; the upgrade goes on, as after its sibling steps.
                aHelper.DesignManager.Tracer.ReportError(e);
            }
        }

        /// <summary>
        /// Builds an image-to-reference map of all Currency instances. Dictionary.Add throws when
        /// two currencies have the same image.
        /// </summary>
        private IDictionary<String, AlfaReference> GetCurrencyDict()
        {
            AlfaSql sql = new AlfaSql("Currency", "");
            AlfaDataSet dataSet = base.Cntx.GetDataSet(sql);

            Dictionary<String, AlfaReference> dic = new Dictionary<String, AlfaReference>();
            foreach (AlfaDataSetRow row in dataSet.Rows)
            {
                String str = base.Cntx.ModelSource.GetRefImage(row.Reference).Image;
                dic.Add(str, row.Reference);
            }
            return dic;
        }

        /// <summary>
        /// Only rows with a non-null unit are read, so empty units are never updated.
        /// </summary>
        private AlfaDataSet GetIndTypesWhereMeasurementUnitNotNull()
        {
            String sql = "SELECT REFSTR,MEASUREMENTUNIT FROM INDICATORTYPE WHERE MEASUREMENTUNIT IS NOT NULL";
            return base.Cntx.ModelSource.GetDataSetSql(sql);
        }
    }
}
