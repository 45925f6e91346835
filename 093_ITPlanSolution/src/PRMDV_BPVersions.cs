/*
 * Lists the business process versions assigned to the base model version whose processes belong to
 * the model given by the base object's VersionOf value. Attaching adds, and detaching removes, the
 * ModelVersion relation of each version to the base object. The picker receives that model as its
 * :Model parameter. Column headers are built from class and property captions.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
   [AlfaClass("PresentationObjectHandler")]
   public class PRMDV_BPVersions : ObjectRelationDataSet
   {
      public PRMDV_BPVersions()
      {
      }

      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public override void OnGetData(AlfaPresentationDataSet anObject)
      {
         try
         {
            ReadDefinition(anObject);
            // Names are qualified with the class because the query joins BusinessProcess.
            AlfaStrArray schema = new AlfaStrArray(vx.GetClassShowProps("BusinessProcessVersion"), ',');
            schema.AddPrefix("BusinessProcessVersion.");
            AlfaStrArray order = new AlfaStrArray(vx.GetClassSortProps("BusinessProcessVersion"), ',');
            order.AddPrefix("BusinessProcessVersion.");

            AlfaReference modelRef = Cntx.GetRefValue(anObject.BaseReference, "VersionOf");
            AlfaSql sql = new AlfaSql("BusinessProcessVersion", schema.ToCommaString(), order.ToCommaString());
            sql.Join = "INNERJOIN BusinessProcess ON BusinessProcess.REFSTR = BusinessProcessVersion.VersionOf";
            // Both conditions must hold: the process belongs to the model and the version lists
            // the base object under ModelVersion.
            sql.Where = $"(AND BusinessProcess.Model Contains {modelRef.ToSqlString()} " +
                        $" BusinessProcessVersion.ModelVersion Contains {anObject.BaseReference.ToSqlString()})";

            AlfaDataSet ds = Cntx.GetDataSet(sql);

            CreateDataSetInfo(ds, Cntx.ModelSource, "BusinessProcessVersion", false);

            anObject.DataSet = ds;
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
      public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            // Links only for the Select operation; each chosen version gains a ModelVersion
            // relation to the base object.
            if (anInfo.Operation == ButtonOperation.Select)
            {
               foreach (AlfaReference rf in anInfo.RefBlock)
                  Cntx.AddRelation(rf, "ModelVersion", anObject.BaseReference);
            }
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
      public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            // Only the relation is removed; the version object itself stays.
            Cntx.RemoveRelation(anInfo.Reference, "ModelVersion", anObject.BaseReference);
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
      public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            AlfaReference modelRef = Cntx.GetRefValue(anObject.BaseReference, "VersionOf");
            anInfo.SelectorInfo.SqlParams.Add(":Model", modelRef.ToSqlString());
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// For each column "Class.Prop", or a bare "Prop" read as a property of aBaseClassName, the
      /// header is the property caption, optionally preceded by the translated class caption. E.g.
      /// "BusinessProcessVersion.Name" with no prefix gives the caption of Name. An unknown class
      /// keeps the raw column name, and an unknown property keeps the raw property name.
      /// </summary>
      public void CreateDataSetInfo(AlfaDataSet ds, AlfaModelSource ms, string aBaseClassName, bool bAddClassPrefix)
      {
         ds.Info = new AlfaDataSetInfo();
         ds.Info.FixedColCount = vx.NumberOfFixedColumns;

         for (int i = 0; i < ds.Columns.Count; i++)
         {
            string s = ds.Columns[i];
            AlfaStrArray ar = new AlfaStrArray(s, '.');
            if (ar.Count == 1)
            {
               ar.Insert(0, aBaseClassName);
            }
            AlfaClass cls = ms.FindClassByName(ar[0]);
            if (cls != null)
            {
               s = "";
               if (bAddClassPrefix)
               {
                  s = Tr.TranslateMM(cls.Caption);
               }
               string attrName = ar[1];
               AlfaProperty property = cls.GetProperty(ar[1]);
               if (property != null)
               {
                  attrName = Cntx.GetPropertyCaption(cls, property, true);
               }
               if (s != "") s += " ";
               s += attrName;
            }

            ds.Info.CreateColInfo(s, i);
         }
      }
   }
}
