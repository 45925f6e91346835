/*
 * Handles the editor dialog for a table report definition held as XML in a report view's DataSet
 * presentation control. On entry it initialises the inherited designer state and makes sure the
 * report has a view definition. It then labels the X/Y/Z combos with translated class captions,
 * locates the first Presentation/DataSet control definition, parses it into reportDef, fills in
 * defaults for empty queries and axes, and copies everything into the view's base instance. The
 * three axis handlers fill their combos from a fixed list and select the stored value. On a
 * positive exit the values are read back, MaxColLength is normalised, the definition is serialised
 * into the control's XML, and the designer is told the report changed.
 */
using System;
using ITPlanSolution;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class ITMAP_TableReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Starts as an empty definition so OnExitView always has an object to fill. OnEnterView
        /// replaces it only when a matching control definition is found.
        /// </summary>
        ITMAP_TableReportDef reportDef = new ITMAP_TableReportDef();

        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aIView)
        {
            try
            {
                AlfaView? view = aIView as AlfaView;

                // Runs before alfaReport and ms are used below. Those inherited members serve as
                // the report and its context here.
                InitBase(view);

                // A report without a view definition gets a custom report view created from ms, so
                // the control search below has something to scan.
                AlfaViewDef t_aView_Structure = alfaReport.ViewDef;
                if (t_aView_Structure == null)
                    t_aView_Structure = alfaReport.CreateCustomReportView(ms);

                // Each caption fills a translated template with the translated captions of two
                // classes. The X combo, for instance, reads "X-Object (" + BusinessProcess caption
                // + "/" + Domain caption + ")".
                string zttrcap = string.Format(SolTr.Translate("Z-Object ({0}/{1})"),
                    CommonUtil.GetClassTrCaption(ms.Context, "Application"),
                    CommonUtil.GetClassTrCaption(ms.Context, "ICTObject"));
                string yttrcap = string.Format(SolTr.Translate("Y-Object ({0}/{1})"),
                    CommonUtil.GetClassTrCaption(ms.Context, "OrgaUnit"),
                    CommonUtil.GetClassTrCaption(ms.Context, "MarketProduct"));
                string xttrcap = string.Format(SolTr.Translate("X-Object ({0}/{1})"),
                    CommonUtil.GetClassTrCaption(ms.Context, "BusinessProcess"),
                    CommonUtil.GetClassTrCaption(ms.Context, "Domain"));

                // A combo missing from the view is skipped, and its caption stays as defined.
                var xObjCtrl = view.FindControlByName("cmbXObject");
                if (xObjCtrl != null)
                    xObjCtrl.Caption = xttrcap;
                var yObjCtrl = view.FindControlByName("cmbYObject");
                if (yObjCtrl != null)
                    yObjCtrl.Caption = yttrcap;
                var zObjCtrl = view.FindControlByName("cmbZObject");
                if (zObjCtrl != null)
                    zObjCtrl.Caption = zttrcap;

                #region Template_Code
                if (t_aView_Structure != null)
                {
                    // Stops at the first control whose Type is "Presentation" and SubType is
                    // "DataSet", storing it in controlDef. If no control matches, controlDef keeps
                    // whatever value it already had.
                    var allControls = t_aView_Structure.GetAllControls();
                    for (int i = 0; i < allControls.Count; i++)
                    {
                        AlfaControlDef aCtrlDefTemp = allControls[i];

                        if (aCtrlDefTemp.Type.Equals("Presentation") && aCtrlDefTemp.SubType.Equals("DataSet"))
                        {
                            string s = aCtrlDefTemp.XmlDef;
                            controlDef = aCtrlDefTemp;
                            break;
                        }
                    }
                }
                #endregion

                // Without a control definition, nothing is copied into the base instance and
                // reportDef stays as it was.
                if (controlDef != null)
                {
                    // A fresh definition is parsed from the control's XML on every entry into the
                    // view.
                    reportDef = new ITMAP_TableReportDef();
                    reportDef.ReadXml(controlDef.XmlDef);

                    // A query that is empty or only whitespace is replaced by a default. The
                    // horizontal default finds root BusinessProcess objects and their direct
                    // children, sorted by level number.
                    if (reportDef.HorzQuery.Trim() == "")
                    {
                        reportDef.HorzQuery = "BRIRITOR_QUERY_500 FIND BusinessProcess AS B1\r\nInnerJoin BusinessProcess AS B2 ON B2.BelongsTo = B1.REFSTR\r\nWHERE B1.BelongsTo IS NULL\r\nInstructions\r\n  JOINCOLUMNS(\"B1.LevelID,B1.Name\",\"B1.Name\",\" \");\r\n  JOINCOLUMNS(\"B2.LevelID,B2.Name\",\"B2.Name\",\" \");\r\n  REMOVECOLUMNS(\"B1.LevelIDNum\");\r\n  REMOVECOLUMNS(\"B2.LevelIDNum\");\r\n  GROUPBY_EX(\"B1.REFSTR\",\"B1.REFSTR\",\"B1\", 0);\r\n  REMOVECOLUMNS(\"B1.REFSTR\");\r\nEndOfInstructions\r\nAUTODSINFO\r\nQUERY_XML\r\n<QueryDef>\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"REFSTR\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelIDNum\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelID\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"Name\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelIDNum\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelID\" />\r\n   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"Name\" />\r\n   <SortProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelIDNum\" />\r\n   <SortProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelIDNum\" />\r\n</QueryDef>";
                    }
                    // The vertical default finds root OrgaUnit objects, their sub-units, and the
                    // ICTObject objects owned by those sub-units, grouped by both unit levels and
                    // sorted by name.
                    if (reportDef.VertQuery.Trim() == "")
                    {
                        reportDef.VertQuery = "BRIRITOR_QUERY_500\r\nFIND OrgaUnit AS B1\r\n  InnerJoin OrgaUnit AS B2 ON B2.BelongsTo = B1.REFSTR\r\n  InnerJoin ICTObject ON ICTObject.Owner = B2.REFSTR\r\nWHERE B1.BelongsTo IS NULL\r\nInstructions\r\n  GROUPBY_EX(\"B1.REFSTR\",\"B1.REFSTR\",\"B1\", 0);\r\n  GROUPBY_EX(\"B2.REFSTR\",\"B2.REFSTR\",\"B2\", 1);\r\n  REMOVECOLUMNS(\"B1.REFSTR\");\r\n  REMOVECOLUMNS(\"B2.REFSTR\");\r\nEndOfInstructions\r\nAUTODSINFO\r\nQUERY_XML\r\n<QueryDef>\r\n  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"REFSTR\" />\r\n  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"Name\" ShowName=\"Root Organizations\" />\r\n  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"REFSTR\" />\r\n  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"Name\" ShowName=\"Sub-Organizations\" />\r\n  <ShowProperty Type=\"Property\" ClassName=\"ICTObject\" Name=\"Name\" ShowName=\"ICT Object\" />\r\n  <SortProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"Name\" ShowName=\"Root Organizations\" />\r\n  <SortProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"Name\" ShowName=\"Sub-Organizations\" />\r\n  <SortProperty Type=\"Property\" ClassName=\"ICTObject\" Name=\"Name\" ShowName=\"ICT Object\" />\r\n</QueryDef>";
                    }

                    // The dialog's fields are bound to these base-instance values, and OnExitView
                    // reads them back from there.
                    view.BaseInstance.PutValue("VertQuery", reportDef.VertQuery);
                    view.BaseInstance.PutValue("VertInstructions", reportDef.VertQueryInstructions);
                    view.BaseInstance.PutValue("HorzQuery", reportDef.HorzQuery);
                    view.BaseInstance.PutValue("HorzInstructions", reportDef.HorzQueryInstructions);
                    // Empty axis assignments get defaults taken from the same list the combos
                    // offer: X becomes COL:2, Y becomes ROW:2 and Z becomes ROW:3.
                    if (reportDef.XObject == "")
                        reportDef.XObject = "COL:2";
                    if (reportDef.YObject == "")
                        reportDef.YObject = "ROW:2";
                    if (reportDef.ZObject == "")
                        reportDef.ZObject = "ROW:3";
                    view.BaseInstance.PutValue("XObject", reportDef.XObject);
                    view.BaseInstance.PutValue("YObject", reportDef.YObject);
                    view.BaseInstance.PutValue("ZObject", reportDef.ZObject);

                    view.BaseInstance.PutValue("Strategic", reportDef.Strategic);
                    view.BaseInstance.PutValue("Tactical", reportDef.Tactical);
                    view.BaseInstance.PutValue("Operational", reportDef.Operational);


                    // The instance field is named MaxLenVerCol, while the definition property is
                    // MaxColLength. OnExitView maps it back the same way.
                    view.BaseInstance.PutValue("MaxLenVerCol", reportDef.MaxColLength);

                }
            }
            catch (Exception ex)
            {
                aIView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetXObjectData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //Create the list control data
                var dsTemp = new AlfaStrArray("BASE,COL:1,COL:2,COL:3,COL:4,COL:5,ROW:1,ROW:2,ROW:3,ROW:4,ROW:5,ROW:6");
                string strVal = Cntx.GetStrValue(aView.BaseReference, "XObject");
                aCtrl.DataSet = Cntx.CreateStringDataSet(dsTemp, false, false, false);
                aCtrl.DataSet.Select(strVal, true);


            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYObjectData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //Create the list control data              
                var dsTemp = new AlfaStrArray("BASE,COL:1,COL:2,COL:3,COL:4,COL:5,ROW:1,ROW:2,ROW:3,ROW:4,ROW:5,ROW:6");
                // Same fixed list as the X handler; only the stored field read for preselection
                // differs.
                string strVal = Cntx.GetStrValue(aView.BaseReference, "YObject");
                aCtrl.DataSet = Cntx.CreateStringDataSet(dsTemp, false, false, false);
                aCtrl.DataSet.Select(strVal, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetZObjectData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //Create the list control data              
                var dsTemp = new AlfaStrArray("BASE,COL:1,COL:2,COL:3,COL:4,COL:5,ROW:1,ROW:2,ROW:3,ROW:4,ROW:5,ROW:6");
                // Same fixed list again, preselected from the stored ZObject value.
                string strVal = Cntx.GetStrValue(aView.BaseReference, "ZObject");
                aCtrl.DataSet = Cntx.CreateStringDataSet(dsTemp, false, false, false);
                aCtrl.DataSet.Select(strVal, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aIView, bool bRes)
        {
            // On a negative result nothing is read back, so the control's XML keeps its previous
            // definition.
            if (!bRes)
                return;
            try
            {
                AlfaView? view = aIView as AlfaView;

                // Queries, instructions and axes are read as strings through BaseReference. The
                // level flags and column length are read from BaseInstance.
                reportDef.VertQuery = Cntx.GetStrValue(view.BaseReference, "VertQuery");
                reportDef.VertQueryInstructions = Cntx.GetStrValue(view.BaseReference, "VertInstructions");

                reportDef.HorzQuery = Cntx.GetStrValue(view.BaseReference, "HorzQuery");
                reportDef.HorzQueryInstructions = Cntx.GetStrValue(view.BaseReference, "HorzInstructions");

                reportDef.XObject = Cntx.GetStrValue(view.BaseReference, "XObject");
                reportDef.YObject = Cntx.GetStrValue(view.BaseReference, "YObject");
                reportDef.ZObject = Cntx.GetStrValue(view.BaseReference, "ZObject");

                reportDef.Strategic = Cntx.GetBoolValue(view.BaseInstance, "Strategic");
                reportDef.Tactical = Cntx.GetBoolValue(view.BaseInstance, "Tactical");
                reportDef.Operational = Cntx.GetBoolValue(view.BaseInstance, "Operational");

                reportDef.MaxColLength = Cntx.GetIntValue(view.BaseInstance, "MaxLenVerCol");

                // Zero and any value below -1 are normalised to -1, and positive values are kept.
                // For example, 0 → -1, -7 → -1, -1 → -1 and 40 → 40.
                if (reportDef.MaxColLength < -1 || reportDef.MaxColLength == 0)
                    reportDef.MaxColLength = -1;

                // The definition is written back into the control's XML only when OnEnterView
                // found a control. Otherwise the edited values go no further than reportDef.
                if (controlDef != null)
                    controlDef.XmlDef = reportDef.GetDefAsString();

                // Hands the report to the designer through SetChanges so the modified control XML
                // is picked up.
                reportDesigner.SetChanges(alfaReport);

            }
            catch (Exception ex)
            {
                // Exceptions are recorded on the view's error state, so the dialog does not fail
                // outright.
                aIView.ErrorState.Set(ex, AppError.Error);
            }
        }


        #endregion
    }
}
