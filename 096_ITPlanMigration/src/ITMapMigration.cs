/*
 * Two design scripts move ITMap aspect data into the model. UpdateITMapAspects_TO_71 fills a
 * helper class ITMapAspectOld with one instance per aspect value taken from the ITMap definition,
 * then writes Aspects relations from the three business-support classes straight into RELATIONS.
 * UpdateBusinessAppraisal_TO_71 reads those instances to turn the text column
 * BusinessAppraisal.Aspect into a reference property. It returns at once when ITMapAspectOld is
 * missing, so it does nothing until the first script has created that class.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ITPlan;
using ITPlanSolution;
using System;
using System.Collections;
using System.Data;
using System.Security.Cryptography;
using System.Text;
namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class ITMapMigration : AlfaExecutable
    {
        /// <summary>
        /// Model source, set again at the start of each script before use.
        /// </summary>
        AlfaModelSource ms;
        /// <summary>
        /// Updates ITMap Aspects for 7.1
        /// </summary>
        /// <param name="aHelper"></param>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateITMapAspects_TO_71(AlfaMMDesignHelper aHelper)
        {
            ms = this.Cntx.ModelSource;

            // Gets/Creates class
            AlfaClass oldClass = ms.FindClassByName("ITMapAspectOld");
            if (oldClass == null)
            {
                oldClass = aHelper.CreateClass("ITMapAspectOld", true); ;
                aHelper.SaveMetaModel();
            }
            // Only create instances if class is empty
            AlfaSql asql = new AlfaSql(oldClass.Name, "");
            AlfaDataSet ds = Cntx.GetDataSet(asql);
            if (ds.Count > 0) return;

            // Creates instances
            ITMapDef oldDef = ITMapDef.CreateMapDef(Cntx); ;
            // Maps "group_value" keys to the references of the created instances. The relation
            // pass reads this map, so relations are only written in the same run that created the
            // instances.
            Hashtable ht = new Hashtable();
            // finished turns true only after every instance is created, so an exception makes
            // EndTransaction receive false for the whole batch.
            Cntx.StartTransaction();
            bool finished = false;
            try
            {
                for (int i=0;i < oldDef.AspectGroups.Count;i++)
                {
                    ITMapAspectGroup g = oldDef.AspectGroups[i];
                    for (int j = 0; j < g.Aspects.Count; j++)
                    {
                        ITMapAspect o = g.Aspects[j];
                        for (int k = 0; k < o.Values.Count; k++)
                        { 
                            String v = o.Values[k];
                            AlfaInstance inst = Cntx.CreateInstance(oldClass.Name);
                            // ID repeats the new instance's own instance id.
                            inst.PutValue("ID",inst.Reference.InstanceId);
                            inst.PutValue("Name", o.Name + ":" + v);
                            inst.PutValue("ShortName", v);
                            inst.PutValue("AspectGroup", g.Name);

                            // For group "Risk" and value "High" the key is "Risk_High". If two
                            // aspects in one group share a value, the later instance replaces the
                            // earlier one in the map.
                            String key = g.Name + "_" + v;
                            ht[key] = inst.Reference;
                        }
                    }
                }
                finished = true;
            }
            finally
            {
                Cntx.EndTransaction(finished);
            }


            // Creates relation between models and aspects
            AlfaStrArray arr = new AlfaStrArray("StrategicBusinessSupport,TacticalBusinessSupport,BusinessSupport", ',');
            for (int i = 0; i < arr.Count; i++)
            {
                // Each of the three classes is read for its group and two aspect-list columns.
                asql = new AlfaSql(arr[i], "AspectGroup,AspectOne,AspectTwo");
                // Prefix form: AspectGroup is set, and AspectOne or AspectTwo is set.
                asql.Where = "(AND AspectGroup IS NOT NULL (OR AspectOne IS NOT NULL AspectTwo IS NOT NULL))";
                ds = Cntx.GetDataSet(asql);
                AlfaSlimRelationArray psra = new AlfaSlimRelationArray(500);
                for (int j = 0; j < ds.Count; j++)
                {
                    String group = ds.GetString(j, "AspectGroup");
                    AlfaStrArray aa = new AlfaStrArray(ds.GetString(j, "AspectOne"), ',');
                    AlfaStrArray sa = new AlfaStrArray(ds.GetString(j, "AspectTwo"), ',');
                    // The entries of aa, after Adjoin with the AspectTwo list, are looked up
                    // against the map under the row's group.
                    aa.Adjoin(sa);

                    for (int k = 0; k < aa.Count; k++)
                    {
                        string key = group + "_" + aa[k];
                        AlfaReference tref = (AlfaReference)ht[key];
                        // Values with no instance created in this run are skipped without a
                        // relation.
                        if (tref == null) continue;
                        String sqlRel = String.Format(
                          "INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES( '{0}', 'Aspects', '{1}' )",
                          ds[j].Reference, tref);
                        // An exception from one insert is discarded, and the remaining relations
                        // are still attempted.
                        try
                        {
                            ms.ExecuteNativeSqlDirect(sqlRel, true);
                        }
                        catch { }
                    }
                }
            }
        }
        /// <summary>
        /// Updates Business Appraisal for 7.1
        /// </summary>
        /// <param name="aHelper"></param>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateBusinessAppraisal_TO_71(AlfaMMDesignHelper aHelper)
        {
            ms = this.Cntx.ModelSource;

            // Old data should exist
            AlfaClass oldClass = ms.FindClassByName("ITMapAspectOld");
            // Depends on UpdateITMapAspects_TO_71 having created ITMapAspectOld first.
            if (oldClass == null) return;

            AlfaClass appraisalClass = ms.FindClassByName("BusinessAppraisal");
            // Aspect already holds references once the migration has completed.
            AlfaProperty aspectProp = appraisalClass.GetProperty("Aspect");
            // Also makes a second run a no-op once Aspect has become a reference.
            if (aspectProp != null && aspectProp.Type == AlfaValueType.Reference) return;
            // AspectRef is created only once, so a run stopped after this point reuses the
            // existing property.
            if (appraisalClass.GetProperty("AspectRef") == null)
            {
                aHelper.CreateClassProperties("BusinessAppraisal", "AspectRef");
                AlfaProperty p = appraisalClass.GetProperty("AspectRef");
                p.Type = AlfaValueType.Reference;
                p.TechName = "ASPECTREF";
                aHelper.SaveMetaModel();
            }
            
            // Get Instances
            AlfaSql asql = new AlfaSql(oldClass.Name, "ShortName");
            AlfaDataSet ds = ms.GetDataSet(asql);


            // Updates
            for (int i = 0; i < ds.Count; i++)
            {
                String name = ds.GetString(i, "ShortName");
                AlfaReference tref = ds[i].Reference;
                // Quotes in the name are doubled for the SQL literal: O'Neil becomes 'O''Neil'. A
                // ShortName that occurs in several groups matches the same rows each time, so the
                // last matching instance in ds ends up stored.
                String sqlUpdate =
                  String.Format(
                    "UPDATE BUSINESSAPPRAISAL SET ASPECTREF = '{0}' WHERE ASPECT = '{1}'",
                    tref, name?.Replace("'", "''"));
                ms.ExecuteNativeSqlDirect(sqlUpdate, true);
            }

            // The old text property is deleted and saved before AspectRef is renamed to Aspect.
            // The TechName is then set back to ASPECT and saved again.
            aHelper.DeleteClassProperties("BusinessAppraisal", "Aspect");
            aHelper.SaveMetaModel();
            aHelper.RenameClassProperty("BusinessAppraisal", "AspectRef", "Aspect");
            appraisalClass.GetProperty("Aspect").TechName = "ASPECT";
            aHelper.SaveMetaModel();

        }


    }
}
