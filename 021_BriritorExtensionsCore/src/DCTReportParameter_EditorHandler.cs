/*
 * Lets the user edit a report's query parameters in a property grid and stores them back as XML.
 * The report is named by Globals["ReportRef"] on the view's activator, and earlier values come
 * from Globals["ReportParameters"]. OnGetPropertyGrid fills the shared attrs dictionary from the
 * report's parameter infos and prefills any saved values. OnExitView turns attrs into a
 * DCTReportParameters object and writes its XML back to the same global. OnGetReportParams
 * supplies the parameters as a data set, and OnAttributeGetData builds a fixed date and selector
 * attribute grid.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.DCT;
using System.Linq;

namespace Briritor.Extensions.Core
{
    [AlfaClass("EditorHandler")]
    public class DCTReportParameter_EditorHandler : ITPlanSolution.ArtifactEditorHandler
    {
		protected PrideRen.AlfaPresentationPropertyGrid grid;
		protected PrideRen.AlfaObjDescriptor descriptor;
		/// <summary>
		/// Usage Type of the created object
		/// </summary>
		protected AlfaExecObjectUsage usage;
        /// <summary>
        /// Data Set where the references are kept for each of the existing properties
        /// </summary>
        protected AlfaDataSet refNamesDS;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetReportParams(AlfaPresentationDataSet anObject)
        {
            string filters = anObject.View.Activator.Globals["ReportRef"].ToString();
            // ReportParameters may be missing; the null-conditional then leaves resultDef null.
            string resultDef = anObject.View.Activator.Globals["ReportParameters"]?.ToString();
            AlfaReference _reportId =AlfaReference.Empty;

            // A blank ReportRef, or one that parses to an empty reference, returns without setting
            // a data set.
            if (!string.IsNullOrWhiteSpace(filters))
            {
                _reportId = new AlfaReference(filters);
                if (AlfaReference.IsNullOrEmpty(_reportId))
                    return;
            }
            else
            {
                return;
            }

            AlfaReport report= Cntx.ModelSource.ReportManager.GetReport(_reportId);
            // Parameter infos are resolved against the context's model source, then converted to a
            // UI data set by a helper extension.
            List<AlfaReportParamInfo> reportParamInfos = report.GetQueryParamerterInfos(Cntx.ModelSource);

            anObject.DataSet = reportParamInfos.GetReportParamUIDataSet();
        }

        /// <summary>
        /// Filled by OnGetPropertyGrid and read by OnExitView, so the grid must be built before
        /// exit for values to be saved. If it never was, nothing is written.
        /// </summary>
        private GenericAttributeDictionary attrs = null;
        
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            string filters = anObject.View.Activator.Globals["ReportRef"].ToString();
            string resultDef = anObject.View.Activator.Globals["ReportParameters"]?.ToString();
            AlfaReference _reportId = AlfaReference.Empty;

            if (!string.IsNullOrWhiteSpace(filters))
            {
                _reportId = new AlfaReference(filters);
                if (AlfaReference.IsNullOrEmpty(_reportId))
                    return;
            }
            else
            {
                return;
            }
            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(_reportId);
            List<AlfaReportParamInfo> reportParamInfos = report.GetQueryParamerterInfos(Cntx.ModelSource);

            DCTReportParameters reportParameters = null;
            bool isFilterReport=false;
            if (!string.IsNullOrWhiteSpace(resultDef))
            {
                // Saved XML is used only for this report: isFilterReport is true when its
                // ReportName equals report.Name, so values saved for report A are ignored when the
                // grid opens report B.
                reportParameters = resultDef.XmlDeserialize<DCTReportParameters>();
                isFilterReport = reportParameters.ReportName.Equals(report.Name);
            }

             // attrs is rebuilt on every call, so values from an earlier grid build are discarded.
             attrs = reportParamInfos.GetReportParams();

            foreach (string attrKey in attrs.Keys)
            {
                GenericAttribute anAttr = attrs[attrKey];
                DCTReportParameter param = null;
                if (isFilterReport)
                {
                    // Saved values are matched by parameter name and the first hit wins; a
                    // parameter with no saved entry keeps the default from GetReportParams.
                    param = reportParameters.Parameters.FirstOrDefault(s => s.Name.Equals(anAttr.Name));
                }
                if (param != null)
                {
                    anAttr.Value = param.Value;
                }
            }
             anObject.Caption = report.Caption;
            anObject.ViewType = PrideRen.AlfaPresentationPropertyGrid.ViewTypes.Alphabetical;
            anObject.HasMethodTab = false;
            // The grid edits a descriptor over a tech dictionary created from attrs, while
            // OnExitView saves from attrs itself.
            var techDictionary = attrs.CreateTechDictionary();
            var descriptor = new GenericAttributeDictionaryDescriptor(anObject, techDictionary);
            anObject.SelectedObject = descriptor;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Parameters are rewritten only when the view was confirmed (bRes) and the grid was built.
            base.OnExitView(aView, bRes);
            if (!bRes || attrs == null)
                return;


            string filters = aView.Activator.Globals["ReportRef"].ToString();
            if (string.IsNullOrWhiteSpace(filters))
            {
                return;
            }
            AlfaReference _reportId = new AlfaReference
                (filters);

            // The report is looked up again so that its current Name is stored, which is the value
            // OnGetPropertyGrid later compares against.
            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(_reportId);

            // A fresh object is built, so the saved parameters are exactly the current attrs;
            // entries for parameters the report no longer has are dropped.
            DCTReportParameters reportParameters = new DCTReportParameters();
            reportParameters.ReportName = report.Name;
            // ReportID is always the fixed string cbClassFilter, not the report reference.
            reportParameters.ReportID = "cbClassFilter";
            foreach (string attrKey in attrs.Keys)
            {
                // Each attribute becomes one parameter carrying its name, value and type.
                DCTReportParameter parameter = new DCTReportParameter();
                GenericAttribute anAttr = attrs[attrKey];
                parameter.Name = anAttr.Name;
                parameter.Value = anAttr.Value;
                parameter.Type = anAttr.Type;
                reportParameters.Parameters.Add(parameter);
            }

            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding the
            // xsi and xsd namespace declarations to the root.
            ns.Add("", "");
            // Overwriting the global makes these values the prefill source the next time
            // OnGetPropertyGrid runs.
            aView.Activator.Globals["ReportParameters"] = reportParameters.XmlSerialize<DCTReportParameters>(null, ns);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnAttributeGetData(AlfaAttributeDataSet anObject)
        {
            PrideRen.AttributeManager am = new PrideRen.AttributeManager(Cntx);
            PrideRen.AttributeValueArray values = new PrideRen.AttributeValueArray();
            PrideRen.AttributeValue value;

            // This Date value becomes row 0 of the attribute data set.
            value = new PrideRen.AttributeValue();
            value.Def = new PrideRen.AttributeDef("Date", AlfaCore.AttributeType.Date);
            value.Def.SetTrCaption("Date");
            value.Def.Type = AlfaCore.AttributeType.Date;
            values.Add(value);

            value = new PrideRen.AttributeValue();
            // This APP_SelectorDef selector becomes row 1, the row whose cell info is adjusted
            // below.
            value.Def = new PrideRen.AttributeDef("APP_SelectorDef", AlfaCore.AttributeType.Selector);
            value.Def.SetTrCaption("APP_SelectorDef");
            value.Def.ControlInfo = "StandardSelector:APP_SelectorDef";
            value.Def.Type = AlfaCore.AttributeType.Selector;

            values.Add(value);
            AlfaDataSet ds = am.CreateEmptyAttributesDataSet();
            ds = am.CreateAttributesDataSet(values, false);

            am.CreateColInfos(ds, true);

            // Cell (1, ValueImage) is the application selector row, the second value added; it is
            // given the tabular selector dialog and submit-on-change.
            AlfaDataSetCellInfo info = ds.GetCellInfo(1, ds.GetColIndex("ValueImage"));
            info.ChoicePresentationStyle = QuanoLix.InplaceEditChoicePresentationStyle.MultiselectFixedList;
            info.ObjectSelector = "StandardSelector:APP_SelectorDef";
            info.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
            anObject.DataSet = ds;
        }
    }
}
