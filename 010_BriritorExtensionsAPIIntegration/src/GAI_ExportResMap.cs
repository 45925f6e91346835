/*
 * Editor for mapping one API operation's response parameters onto properties of a chosen class.
 * Initialize reads the shared API context from the globals and the ResMapData held in its Temp.
 * OnClassChange records the class and rebuilds the grid dsResMap. The presentation handler marks
 * type matches and, on its first pass after each load, restores the saved pairs. A confirmed exit
 * writes the grid back into data.ResMappings, keyed by operation and then by class name. The class
 * list is built once and cached.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlan;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Briritor.Extensions.APIIntegration
{
    public class GAI_ExportResMap : ArtifactEditorHandler
    {
        /// <summary>
        /// True until the first presentation pass after the grid is loaded; OnClassChange sets it
        /// back so saved mappings are applied to the new grid.
        /// </summary>
        private bool _initialLoad = true;
        /// <summary>
        /// Grid with ParameterName, ParameterType, ClassProperty, ClassPropertyType and MapStatus
        /// columns, rebuilt whenever the class changes.
        /// </summary>
        private AlfaDataSet  dsResMap;
        /// <summary>
        /// Cached after the first build so later control-data requests reuse the same list and
        /// selection.
        /// </summary>
        private AlfaDataSet  dsClasses;
        private APICntx APICntx;
        /// <summary>
        /// Taken from APICntx.Temp in Initialize; it holds the selected operation and class and the
        /// saved mappings.
        /// </summary>
        private ResMapData data;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            Initialize(aView.Activator);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            String currentOperation = data.SelectedOperation;
            String className = aView.GetControlValue("cbClass", false);
            // The class Id is stored with a new mapping entry so the entry carries both the class
            // name and its Id.
            int classId = base.Cntx.FindClassByName(className).Id;


            List<ResponseMapping> mappings = null;
            ResponseMapping previous = null;
            List<ParameterMapping> paramMappings = null;

            // Three cases: an unknown operation gets a new list holding one entry for this class.
            // A known operation with a null list gets an empty list. A known list reuses this
            // class's entry or appends one. For example, if "op1" holds [Customer], choosing Order
            // appends a second entry, while choosing Customer again reuses the first.
            if (!data.ResMappings.Keys.Contains(currentOperation))
            {
                mappings = new List<ResponseMapping>();
                previous = new ResponseMapping();
                previous.AlfaClassName = className;
                previous.AlfaClassId = classId;
                mappings.Add(previous);
                data.ResMappings.Add(currentOperation, mappings);
            }
            else
            {
                mappings = data.ResMappings[currentOperation];

                if (mappings is null)
                {
                    mappings = new List<ResponseMapping>();
                    data.ResMappings[currentOperation] = mappings;
                }

                previous = mappings.FirstOrDefault(m => m.AlfaClassName.Equals(className));

                if (previous is null)
                {
                    previous = new ResponseMapping();
                    previous.AlfaClassName = className;
                    previous.AlfaClassId = classId;
                    mappings.Add(previous);
                }
            }
            // The pairs are replaced with a fresh list on every exit, so a pair cleared in the
            // grid does not survive from an earlier save.
            previous.ParameterMapping = paramMappings = new List<ParameterMapping>();

            // With no grid loaded, the class entry is kept with an empty parameter list.
            if (dsResMap is null)
            {
                return;
            }
            for (int i = 0; i < dsResMap.Count; i++)
            {
                ParameterMapping mapping = new ParameterMapping();
                mapping.ClassPropertyName = dsResMap.GetString(i, "ClassProperty", false);

                // Only rows with a chosen class property become pairs; a grid of five rows with
                // two choices saves two pairs.
                if (!String.IsNullOrWhiteSpace(mapping.ClassPropertyName))
                {
                    mapping.ParameterName = dsResMap.GetString(i, "ParameterName", false);
                    paramMappings.Add(mapping);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void GetResponseMapDataSet(AlfaPresentationDataSet anObject)
        {
            // Nothing is shown until a class has been chosen.
            if (String.IsNullOrWhiteSpace(data.SelectedClass))
            {
                return;
            }
            if (dsResMap.Count == 0)
            {
                anObject.CaptionBarException = new Exception(APIIntegrationErrorMsg.NoResponseMap);
                return;
            }

            anObject.DataSet = dsResMap;

            if (dsResMap == null || dsResMap.Count == 0)
            {
                return;
            }

            int colClassProperty = dsResMap.GetColIndex("ClassProperty");
            int colParameterType = dsResMap.GetColIndex("ParameterType");
            int colClassPropertyType = dsResMap.GetColIndex("ClassPropertyType");
            int colMapStatus = dsResMap.GetColIndex("MapStatus");

            // Only primitive properties of the selected class are matched. A chosen name that is
            // not among them leaves that row's type and status as they were.
            AlfaPropertyArray array = AlfaClassUtils.GetAlfaPrimitiveProperties(this.Cntx, data.SelectedClass);

            foreach (AlfaDataSetRow row in dsResMap.Rows)
            {
                String parameterType = row.GetString(colParameterType, false);
                String classProperty = row.GetString(colClassProperty, false);

                if (!String.IsNullOrWhiteSpace(classProperty))
                {
                    AlfaProperty property = array.Find(classProperty);

                    if (property is not null)
                    {
                        row.Values[colClassPropertyType].Set(property.Type.ToString());

                        // Compares the property type's name with the parameter's type text;
                        // "String" against "Int32" gives the mismatch status.
                        if (!property.Type.ToString().Equals(parameterType))
                        {
                            row.Values[colMapStatus].Set("Mismatch in data type");
                        }
                        else
                        {
                            row.Values[colMapStatus].Set("OK");
                        }
                    }
                }
            }

            // Saved mappings are applied once per loaded class; later refreshes keep the
            // user's edits in the grid instead of overwriting them.
            if (_initialLoad)
            {
                _initialLoad = false;
            }
            else
            {
                return;
            }

            // The saved pairs are found by the selected operation and then by the selected class
            // name. Any missing level ends the pass without changes.
            if (!data.ResMappings.Keys.Contains(data.SelectedOperation))
            {
                return;
            }

            List<ResponseMapping> mappings = data.ResMappings[data.SelectedOperation];

            if (mappings is null)
            {
                return;
            }

            ResponseMapping map = mappings.FirstOrDefault(m => m.AlfaClassName.Equals(data.SelectedClass));

            if (map is null)
            {
                return;
            }

            foreach (ParameterMapping mapping in map.ParameterMapping)
            {
                if (String.IsNullOrWhiteSpace(mapping.ClassPropertyName))
                {
                    continue;
                }

                // Rows are matched by parameter name, so a saved pair whose parameter is no longer
                // in the grid is skipped.
                AlfaDataSetRow matchedRow = dsResMap.FindRowByValue("ParameterName", mapping.ParameterName);

                if (matchedRow != null)
                {
                    AlfaDataSetCellInfo cell = matchedRow.GetCellInfo(colClassProperty);

                    // Sets both the cell's selected choice and its stored value, so the saved
                    // property shows as selected.
                    cell.Range.Select(mapping.ClassPropertyName, true);

                    matchedRow.Values[colClassProperty].Set(mapping.ClassPropertyName);
                }
            }

            anObject.DataSet = dsResMap;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResponseMappingClass(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (dsClasses is not null)
            {
                aCtrl.DataSet = dsClasses;
                return;
            }

            // The candidate classes are the keys of the report's class-property usage data for
            // data.AlfaReport.
            ICollection<String> reportClasses = base.Cntx.ModelSource.ReportManager.GetReport(data.AlfaReport)
                                            .ClassPropertiesUsageInfo.UsageData.Keys;

            dsClasses = OpenAPIUtility.GetResponseMappingClasses(base.Cntx, reportClasses);

            aCtrl.DataSet = dsClasses;

            // Preselects the class already stored in the data, which matters when the editor
            // reopens with a class set.
            if (!String.IsNullOrWhiteSpace(data.SelectedClass))
            {
                aCtrl.DataSet.Select(data.SelectedClass, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // A class only takes effect once an operation has been selected.
            if (String.IsNullOrWhiteSpace(data.SelectedOperation))
            {
                return;
            }

            String sel = aCtrl.Data;

            if (String.IsNullOrWhiteSpace(sel))
            {
                return;
            }

            data.SelectedClass = sel;

            // The previous grid is cleared before its replacement is built.
            dsResMap?.Clear();

            dsResMap = OpenAPIUtility.GetResponseMappingDataSet(APICntx, this.data);
            _initialLoad = true;
        }

        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        private void Initialize(IPresentationObject obj)
        {
            // Uses the context in the globals if it is present. Otherwise it writes back a context
            // this handler already holds. If neither exists, it throws.
            object session = obj.Globals["APICntx"];

            if (session is not null)
            {
                APICntx = session as APICntx;
            }
            else
            {
                if (APICntx is not null)
                {
                    obj.Globals["APICntx"] = APICntx;
                }
                else
                {
                    throw new Exception("Invalid session");
                }
            }

            data = (ResMapData)this.APICntx.Temp;

            // Without a selected class the grid stays unloaded until OnClassChange builds it.
            if (String.IsNullOrWhiteSpace(data.SelectedClass))
            {
                return;
            }

            dsResMap = OpenAPIUtility.GetResponseMappingDataSet(this.APICntx, data);
        }
    }
}
