/*
 * Edits how the response parameters of one API operation map onto the properties of a chosen
 * class, for an export assistant. Initialize takes the shared APICntx from the view's globals and
 * reads its Temp object as the ResMapData selection state. After that, picking a class rebuilds
 * the parameter grid, and presenting the grid replays any mappings already saved for that
 * operation and class. Leaving the view writes the grid's non-blank rows back into
 * data.ResMappings under the selected operation. All of these handlers depend on data having been
 * set by Initialize on entering the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using Newtonsoft.Json;
using Briritor.Extensions.APIIntegration;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class AzureDevOps_ExportResMap : ArtifactEditorHandler
    {
        /// <summary>
        /// Grid with one row per response parameter and a ClassProperty column. It is built for the
        /// selected resource and class, and OnExitView reads it back.
        /// </summary>
        private AlfaDataSet? dsResMap;
        /// <summary>
        /// Class list for the class combo. It is built once and then reused for every later
        /// request.
        /// </summary>
        private AlfaDataSet? dsClasses;
        private APICntx APICntx;
        /// <summary>
        /// Selection state shared through APICntx.Temp. ResMappings is keyed by operation, and each
        /// key holds a list with at most one mapping per class name.
        /// </summary>
        private ResMapData data;


        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            // Every other handler reads data, so this must run before any of them.
            Initialize(aView.Activator);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {

            var className = aView.GetControlValue("cbClass", false);
            // The class id is stored next to the name, so the mapping can refer to the class
            // either way.
            int classId = Cntx.FindClassByName(className).Id;

            // resource mapping
            var selectedResourceWithOP = data.SelectedResource;
            var selectedOperation = data.SelectedOperation;

            List<ResponseMapping>? reMaps;
            ResponseMapping? responseMapForClass;

            List<ParameterMapping>? parameterMaps;

            // The key is the selected operation, even though the grid was built from the selected
            // resource. On a first visit this creates a list holding a single mapping for this
            // class.
            if (!data.ResMappings.Keys.Contains(selectedOperation))
            {
                // No mapping for the resource yet, so create new
                reMaps = new List<ResponseMapping>();
                responseMapForClass = new ResponseMapping();

                responseMapForClass.AlfaClassName = className;
                responseMapForClass.AlfaClassId = classId;

                reMaps.Add(responseMapForClass);
                data.ResMappings.Add(selectedOperation, reMaps);
            }
            else
            {
                reMaps = data.ResMappings[selectedOperation];

                // A key can exist with a null list, so an empty list is created and stored back
                // under the same key.
                if (reMaps == null)
                {
                    reMaps = new List<ResponseMapping>();
                    data.ResMappings[selectedOperation] = reMaps;
                }

                // resource mapping already exists for some class
                responseMapForClass = reMaps.FirstOrDefault(m => m.AlfaClassName.Equals(className));

                // Each other class keeps its own entry. Only this class's entry is created or
                // reused.
                if (responseMapForClass == null)
                {
                    responseMapForClass = new ResponseMapping();

                    responseMapForClass.AlfaClassName = className;
                    responseMapForClass.AlfaClassId = classId;

                    reMaps.Add(responseMapForClass);
                }
            }

            // update parameter mapping
            responseMapForClass.ParameterMapping = parameterMaps = new List<ParameterMapping>();

            // The class's previous parameter list has already been replaced by an empty one, so
            // returning here leaves the class with no parameter mappings.
            if (dsResMap== null)
            {
                return;
            }

            // Rows with a blank ClassProperty are skipped, so only mapped parameters are stored.
            // For example, 5 rows with 2 properties chosen give 2 ParameterMapping entries.
            for (int i = 0; i < dsResMap.Count; i++)
            {
                ParameterMapping parameterMap = new ParameterMapping();

                parameterMap.ClassPropertyName = dsResMap.GetString(i, "ClassProperty", false);
                if (!string.IsNullOrWhiteSpace(parameterMap.ClassPropertyName))
                {
                    parameterMap.ParameterName = dsResMap.GetString(i, "ParameterName", false);
                    parameterMaps.Add(parameterMap);
                }
            }
        }

      

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void GetResponseMapDataSet(AlfaPresentationDataSet anObject)
        {
            // The grid is handed over even when nothing is stored yet, so unmapped parameters are
            // still shown.
            anObject.DataSet = dsResMap;

            if (data.ResMappings.Count == 0 || !data.ResMappings.Keys.Contains(data.SelectedOperation))
            {
                return;
            }

            var reMaps = data.ResMappings[data.SelectedOperation];

            if (reMaps == null)
            {
                return;
            }

            // resource mapping exists for class
            ResponseMapping? responseMapForClass = reMaps.FirstOrDefault(map => map.AlfaClassName.Equals(data.SelectedClass));

            if (responseMapForClass == null)
            {
                return;
            }

            // The column index is looked up once for use in every row. This line assumes dsResMap
            // exists whenever a stored mapping does.
            int targetProColIndex = dsResMap!.GetColIndex("ClassProperty");

            foreach (ParameterMapping parameter in responseMapForClass.ParameterMapping)
            {
                if (!string.IsNullOrWhiteSpace(parameter.ClassPropertyName))
                {
                    // Rows are matched by ParameterName. A saved mapping whose parameter is no
                    // longer in the grid is ignored.
                    AlfaDataSetRow? rowParameter = anObject.DataSet.FindRowByValue("ParameterName", parameter.ParameterName);
                    if (rowParameter != null)
                    {
                        // The value is both selected in the cell's drop-down range and set as the
                        // cell value, so the shown choice and the stored value agree.
                        rowParameter.GetCellInfo(targetProColIndex).Range.Select(parameter.ClassPropertyName, true);
                        rowParameter.Values[targetProColIndex].Set(parameter.ClassPropertyName);
                    }
                }
            }


        }

        /// <summary>
        /// Event Handler method for populating the list of classes
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResponseMappingClass(IAlfaView aView, IAlfaControl aCtrl)
        {
            // A cached list is returned without reselecting data.SelectedClass. The selection is
            // only applied when the list is first built.
            if (dsClasses!= null)
            {
                aCtrl.DataSet = dsClasses;
                return;
            }

            // Candidate classes are the keys of the class-property usage data of the report named
            // in data.AlfaReport.
            var reportUsingInfo = Cntx.ModelSource.ReportManager.GetReport(data.AlfaReport).ClassPropertiesUsageInfo.UsageData;
            // Get the list of classes from report
            dsClasses = Utility.GetResponseMappingClasses(Cntx, reportUsingInfo.Keys);
            aCtrl.DataSet = dsClasses;
            if (!string.IsNullOrWhiteSpace(data.SelectedClass))
            {
                aCtrl.DataSet.Select(data.SelectedClass, true);
            }
        }

     
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // generate the response mapping dataset that has all the parameters of the selected resource 
            // along with the class properties that are mapped to those fields
            var selectedResource = data.SelectedResource;
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            // The control's Data is taken as the class name. A blank value leaves both the
            // selection and the grid unchanged.
            var selectedClass =  aCtrl.Data;
            if (string.IsNullOrWhiteSpace(selectedClass))
            {
                return;
            }

            data.SelectedClass = selectedClass;

            // The old grid is cleared before a new one is built for the selected resource and
            // class.
            dsResMap?.Clear();
            dsResMap = Utility.GetResponseMappingDataSet(APICntx, selectedResource, selectedClass);
        }

        private void Initialize(IPresentationObject obj)
        {
            // get parameters mappings from previous invocation
            var APICntxObj = obj.Globals["APICntx"];
            // A context already in the view's globals wins. Failing that, the one held by this
            // handler is published there. If neither exists, the session is rejected.
            if (APICntxObj != null)
            {
                // If the global holds another type, the as cast yields null.
                APICntx = APICntxObj as APICntx;
            }
            else if (APICntx != null)
            {
                // In case of export, assistant has APICntx in intermediate phase
                obj.Globals["APICntx"] = APICntx;
            }
            else
            {
                throw new Exception("Invalid session");
            }

            // Temp must hold a ResMapData, otherwise this cast throws.
            data = (ResMapData)APICntx.Temp;
            // With no class chosen yet, no grid is built, and dsResMap stays null until
            // OnClassChange runs.
            if (string.IsNullOrWhiteSpace(data.SelectedClass))
            {
                return;
            }
            dsResMap = Utility.GetResponseMappingDataSet(APICntx, data.SelectedResource, data.SelectedClass);
        }
    }
}
