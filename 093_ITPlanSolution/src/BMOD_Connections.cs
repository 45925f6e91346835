/*
 * Shows every connection that enters or leaves the base business module in one five-column grid.
 * Incoming connections fill From Module, From Business Service and Selected Module Service, and
 * outgoing ones fill Selected Module Service, To Business Service and To Module. Two queries fetch
 * the connections, and service references from both are gathered so their display names come from
 * a single lookup. Incoming rows are sorted as a block ahead of the separately sorted outgoing
 * rows. The model stored by OnGetData is reused when OnDuplicateInstance links new connections and
 * when OnGetSelector passes a parameter to the selector.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMOD_Connections : AlfaExecutable
    {
        AlfaReference modelRef = AlfaReference.Empty;
        public BMOD_Connections()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a failure leaves no stale grid.
                anObject.DataSet = null;

                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");

                BusinessModuleManager bmm = new BusinessModuleManager(Cntx);

                // Outgoing connections: the base module is the From end, and the join supplies the
                // name of the module at the To end.
                AlfaSql aSql = new AlfaSql("BusinessModuleConnection", "BusinessModule.LevelID,BusinessModule.Name,BusinessModuleConnection.FromService,BusinessModuleConnection.ToService", "BusinessModule.Name");
                aSql.Join = "InnerJoin BusinessModule ON BusinessModuleConnection.To = BusinessModule.RefStr";
                aSql.Where = "BusinessModuleConnection.From Contains " + anObject.BaseReference.ToSqlString();

                AlfaDataSet outDS = Cntx.GetDataSet(aSql);

                // The join targets BusinessModule.Name, the only module column read when the grid
                // rows are filled.
                outDS.JoinColumns("BusinessModule.LevelID,BusinessModule.Name", "BusinessModule.Name");

                // Incoming connections run the same query with the roles swapped, so the joined
                // module is the one at the From end.
                aSql = new AlfaSql("BusinessModuleConnection", "BusinessModule.LevelID,BusinessModule.Name,BusinessModuleConnection.FromService,BusinessModuleConnection.ToService", "BusinessModule.Name");
                aSql.Join = "InnerJoin BusinessModule ON BusinessModuleConnection.From = BusinessModule.RefStr";
                aSql.Where = "BusinessModuleConnection.To Contains " + anObject.BaseReference.ToSqlString();

                AlfaDataSet inDS = Cntx.GetDataSet(aSql);

                inDS.JoinColumns("BusinessModule.LevelID,BusinessModule.Name", "BusinessModule.Name");

                AlfaRefArray srvRefs = null;
                // Service references from all four columns go into one collection so
                // GetServiceImages is called once for every service the grid shows.
                RefHashArray refs = new RefHashArray();
                srvRefs = outDS.GetColumnRefArray("BusinessModuleConnection.FromService");
                refs.Adjoin(srvRefs);
                srvRefs = outDS.GetColumnRefArray("BusinessModuleConnection.ToService");
                refs.Adjoin(srvRefs);

                srvRefs = inDS.GetColumnRefArray("BusinessModuleConnection.FromService");
                refs.Adjoin(srvRefs);
                srvRefs = inDS.GetColumnRefArray("BusinessModuleConnection.ToService");
                refs.Adjoin(srvRefs);
                AlfaRefImageArray refImages = bmm.GetServiceImages(refs.RefArray);

                AlfaDataSetRowComparer comparer = null;
                AlfaDataSet grDS = Cntx.CreateDataSet("", "");
                grDS.AddColumn("From", AlfaValueType.String);
                grDS.AddColumn("FromService", AlfaValueType.String);
                grDS.AddColumn("ThisService", AlfaValueType.String);
                grDS.AddColumn("ToService", AlfaValueType.String);
                grDS.AddColumn("To", AlfaValueType.String);
                // Incoming rows are added first, and each is keyed by its connection reference so
                // a row selection refers to a connection instance.
                for (int i = 0; i < inDS.Count; i++)
                {
                    AlfaDataSetRow newRow = grDS.AddEmptyRow(inDS[i].Reference);
                    grDS.SetValue(newRow, "From", inDS.GetString(i, "BusinessModule.Name"));
                    AlfaReference srcRef = inDS.GetReference(i, "BusinessModuleConnection.FromService");
                    grDS.SetValue(newRow, "FromService", GetServiceName(srcRef, refImages));
                    srcRef = inDS.GetReference(i, "BusinessModuleConnection.ToService");
                    grDS.SetValue(newRow, "ThisService", GetServiceName(srcRef, refImages));
                }
                // inCount marks where the incoming rows end and the outgoing ones begin, so each
                // block can be sorted on its own columns.
                int inCount = grDS.Count;
                if (inCount > 0)
                {
                    comparer = new AlfaDataSetRowComparer(new AlfaIntArray {
                        grDS.GetColIndex("From"),
                        grDS.GetColIndex("FromService"),
                        grDS.GetColIndex("ThisService") }, false);
                    grDS.Rows.Sort(comparer);
                }

                for (int i = 0; i < outDS.Count; i++)
                {
                    AlfaDataSetRow newRow = grDS.AddEmptyRow(outDS[i].Reference);
                    grDS.SetValue(newRow, "To", outDS.GetString(i, "BusinessModule.Name"));
                    AlfaReference trgRef = outDS.GetReference(i, "BusinessModuleConnection.ToService");
                    grDS.SetValue(newRow, "ToService", GetServiceName(trgRef, refImages));
                    trgRef = outDS.GetReference(i, "BusinessModuleConnection.FromService");
                    grDS.SetValue(newRow, "ThisService", GetServiceName(trgRef, refImages));
                }

                if (grDS.Count > inCount)
                {
                    comparer = new AlfaDataSetRowComparer(new AlfaIntArray {
                        grDS.GetColIndex("To"),
                        grDS.GetColIndex("ToService"),
                        grDS.GetColIndex("ThisService") }, false);
                    // Sorts only the outgoing block: with 3 incoming and 2 outgoing rows, this
                    // sorts rows 3 and 4 by To, ToService and ThisService and leaves rows 0 to 2
                    // as sorted above.
                    grDS.Rows.Sort(inCount, grDS.Count - inCount, comparer);
                }

                grDS.Info = new AlfaDataSetInfo();
                grDS.Info.CreateColInfo(SolTr.Translate("From Module"), grDS.GetColIndex("From"), 20);
                grDS.Info.CreateColInfo(SolTr.Translate("From Business Service"), grDS.GetColIndex("FromService"), 20);
                grDS.Info.CreateColInfo(SolTr.Translate("Selected Module Service"), grDS.GetColIndex("ThisService"), 20);
                grDS.Info.CreateColInfo(SolTr.Translate("To Business Service"), grDS.GetColIndex("ToService"), 20);
                grDS.Info.CreateColInfo(SolTr.Translate("To Module"), grDS.GetColIndex("To"), 20);

                anObject.DataSet = grDS;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the display image of a service, or an empty string when the reference is empty
        /// or not among the looked-up images, so a connection without that service shows a blank
        /// cell.
        /// </summary>
        string GetServiceName(AlfaReference aServRef, AlfaRefImageArray refImages)
        {
            if (aServRef.IsEmpty)
                return "";

            int pos = refImages.IndexOf(aServRef);
            if (pos != -1)
                return refImages[pos].Image;
            else
                return "";
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The action name sets the direction: CreateOutput makes the base module the From
                // end and the chosen module the To end, and CreateInput reverses them; any other
                // name adds no relations.
                switch (anInfo.Name)
                {
                    case "CreateOutput":
                        Cntx.AddRelation(anInfo.Reference, "From", anObject.BaseReference);
                        Cntx.AddRelation(anInfo.Reference, "To", aSrcRef);
                        Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
                        break;

                    case "CreateInput":
                        Cntx.AddRelation(anInfo.Reference, "From", aSrcRef);
                        Cntx.AddRelation(anInfo.Reference, "To", anObject.BaseReference);
                        Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The caption names the button's class; a button class BusinessModule gives
                // "Select BusinessModule".
                anInfo.SelectorInfo.Caption = "Select " + anInfo.Button.ClassName;
                // Binds :Model to the model stored by the last OnGetData, so the selector's query
                // can use it.
                anInfo.SelectorInfo.SqlParams.Add(":Model", modelRef.ToSqlString());
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
