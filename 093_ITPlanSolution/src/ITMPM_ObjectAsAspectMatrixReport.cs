/*
 * Shows, as a report matrix, the business supports whose Aspects relation points to the base
 * object, reusing the base report's OnGetData and replacing only the map source. CreateObjectMap
 * creates a temporary ITMasterPlanMap instance and queries the business support, tactical and
 * strategic tables for that aspect. It writes the X and Y objects found onto the instance before
 * the map reads them. With ShowBaseItemOnly set in the context, the map keeps only the base object
 * as its aspect.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPM_ObjectAsAspectMatrixReport : ITMPM_MatrixReport
    {
		public ITMPM_ObjectAsAspectMatrixReport()
			: base()
		{
		}

		#region Property OnGetData

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaMatrix anObject)
		{
            // The flag has to be read before the base OnGetData, which calls CreateObjectMap,
            // where the flag is used.
            bShowBaseItemOnly = Cntx.GetBoolValue(anObject.ContextReference, "ShowBaseItemOnly");
			base.OnGetData(anObject);
		}

        protected override ITMap CreateObjectMap(AlfaPresentationObject anObject)
        {
            // The master plan comes from the context instance, and a temporary ITMasterPlanMap
            // instance carrying it backs the new map.
            AlfaReference masterPlanRef = Cntx.GetRefValue(anObject.ContextInstance, "ITMasterPlan");
            AlfaClass objectClass = Cntx.ModelSource.FindClassByName("ITMasterPlanMap") as AlfaClass;

            AlfaInstance instance = Cntx.ModelSource.CreateTmpInstance(objectClass);
            instance.PutValue("ITMasterPlan", masterPlanRef);

            ITMasterMap result = new ITMasterMap(Cntx, instance.Reference, masterPlanRef);
            result.ReadSettings(anObject.ContextReference, null);
            // Notepad, appraisal and ShowBaseItemOnly are forced off whatever the settings say;
            // restricting to the base item is done through the aspects below instead.
            result.ShowNotepad = false;
            result.ShowBusinessAppraisal = false;
            result.ShowBaseItemOnly = false;

            // Clearing the aspects leaves the base object, added below, as the only possible
            // aspect.
            result.Aspects.Clear();
            AlfaDataSet dstmp = null;

            // The first query takes every business support tagged with the base object, without a
            // plan filter. Its result becomes dstmp, and later results are appended to it.
            string strSql = "SELECT BS.XOBJECT XOBJECT, BS.YOBJECT YOBJECT FROM BUSINESSSUPPORT BS\r\n" +
            "INNER JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n" +
                "WHERE RELATIONS.TOREF = '{0}'";
            strSql = string.Format(strSql, anObject.BaseReference);
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);
            if (dstmp == null)
                dstmp = ds;
            else
                dstmp.AddDataSet(ds, false);

			// Tactical rows are added only when a master plan is set, and only for that plan.
			if (!masterPlanRef.IsEmpty)
			{
				strSql = "SELECT BS.XOBJECT XOBJECT, BS.YOBJECT YOBJECT FROM TACTICALBUSINESSSUPPORT BS\r\n" +
					"INNER JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n" +
					"WHERE RELATIONS.TOREF = '{0}' AND BS.ITMASTERPLAN = '{1}'";
				strSql = string.Format(strSql, anObject.BaseReference, masterPlanRef);
				ds = Cntx.ModelSource.GetDataSetSql(strSql);
				if (dstmp == null)
					dstmp = ds;
				else
					dstmp.AddDataSet(ds, false);
			}

			// Strategic rows are added only when StrategyRef, as left by ReadSettings, is
			// non-empty, and only for that strategy.
			if (!result.StrategyRef.IsEmpty)
			{
				strSql = "SELECT BS.XOBJECT XOBJECT, BS.YOBJECT YOBJECT FROM STRATEGICBUSINESSSUPPORT BS\r\n" +
					"INNER JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n" +
					"WHERE RELATIONS.TOREF = '{0}' AND BS.ITSTRATEGY = '{1}'";
				strSql = string.Format(strSql, anObject.BaseReference, result.StrategyRef);
				ds = Cntx.ModelSource.GetDataSetSql(strSql);
				if (dstmp == null)
					dstmp = ds;
				else
					dstmp.AddDataSet(ds, false);
			}

            AlfaRefArray refX = new AlfaRefArray();
            AlfaRefArray refY = new AlfaRefArray();
            refX.Adjoin(dstmp.GetColumnRefArray("XOBJECT"));
            refY.Adjoin(dstmp.GetColumnRefArray("YOBJECT"));

            // Each axis list is copied twice and each copy narrowed by a different class id,
            // giving the two X lists and two Y lists stored on the temporary instance.
            AlfaRefArray departmentsRef = new AlfaRefArray(refX);
            int classId = Cntx.GetClassId("BusinessProcess");
            departmentsRef.RemoveIfClass(classId, false);

            AlfaRefArray processRef = new AlfaRefArray(refX);
            classId = Cntx.GetClassId("Domain");
            processRef.RemoveIfClass(classId, false);

            AlfaRefArray productRef = new AlfaRefArray(refY);
            classId = Cntx.GetClassId("OrgaUnit");
            productRef.RemoveIfClass(classId, false);

            AlfaRefArray servicesRef = new AlfaRefArray(refY);
            classId = Cntx.GetClassId("MarketProduct");
            servicesRef.RemoveIfClass(classId, false);

            instance.PutValue("XObjects1", departmentsRef);
            instance.PutValue("XObjects2", processRef);
            instance.PutValue("YObjects1", productRef);
            instance.PutValue("YObjects2", servicesRef);

            // Restricts the map to the base object as its aspect and sets HideMissmatchedAspects.
            if (bShowBaseItemOnly)
            {
                result.Aspects.Add(anObject.BaseReference);
                result.HideMissmatchedAspects = true;
            }
         
            // Read runs only after the instance holds the four lists and the aspects are set.
            result.Read();

            return result;
        }

        #endregion
    }
}
