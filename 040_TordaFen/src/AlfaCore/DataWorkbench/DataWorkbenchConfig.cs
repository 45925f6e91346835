/*
 * Holds the saved setup of a data workbench: owner, base class, visible columns overall and per
 * class, the list of perspectives with the current one flagged, and client-side state per
 * perspective type. ReadXml walks the child elements and dispatches each by name to the matching
 * perspective or column reader, while WriteXml emits the same element names so that a written
 * config reads back. Client-side state travels as JSON inside a CDATA section. The static helpers
 * parse a content string into a fresh config to answer one question, such as which visualization
 * is current. Client-side state is fetched and stored by perspective type, and fetching it clears
 * filters when the UI culture has changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;

using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;
using static QuanoLix.XmlSerializableUtils;
using static QuanoLix.Utils;

using QuanoLix;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench.DataWorkbenchCard;

using Newtonsoft.Json;

namespace AlfaCore.DataWorkbench
{
    public class DataWorkbenchConfig : IAlfaXmlSerializable
    {
        public const string XMLTAG = "DataWorkbenchConfig";
        /// <summary>
        /// Neither WriteXml nor ReadXml handles this property, so its value is kept only in memory.
        /// </summary>
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;
        /// <summary>
        /// Written as its string form and restored only when AlfaReference.TryParse accepts the
        /// value read back; otherwise it stays Empty.
        /// </summary>
        public AlfaReference Owner = AlfaReference.Empty;
        public string BaseClass { get; set; } = "";
        /// <summary>
        /// ReadXml appends here without clearing, so reading into a new instance, as the static
        /// helpers do, avoids doubled perspectives.
        /// </summary>
        public List<DataWorkbenchPerspectiveDef> Perspectives = new List<DataWorkbenchPerspectiveDef>();
        /// <summary>
        /// Keyed by perspective type, so perspectives of the same type share one state, and values
        /// may be null. ReadClientSideSettingsXml replaces the whole map from JSON.
        /// </summary>
        private Dictionary<DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType, DatasetClientSideStateInternal> _perspectiveClientSideStates =
                 new Dictionary<DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType, DatasetClientSideStateInternal> ();
        public string XmlElementTag => XMLTAG;
        /// <summary>
        /// Keyed by the ClassStereotypeName of each group; ReadXml resets it before reading the
        /// groups.
        /// </summary>
        public Dictionary<string, AlfaQueryPropArray> VisibleColumnsPerClass { get; set; } = new Dictionary<string, AlfaQueryPropArray>();
        
        public bool IsUserContentRepositoryDwbInstance { get; set; }
        public DataWorkbenchPerspectiveType? ParentPrototypePerspectiveType { get; set; } //When DWB is Copied, the copied bject should behave like prototype (e.g. Delete)

        /// <summary>
        /// The chart members carry the same names as the ChartType strings, because
        /// GetCurrentVisualizationType maps ChartType through Enum.TryParse on the name.
        /// </summary>
        public enum DataWorkbenchVisualizationTypes
        {
             None,  PortfolioReport, Card, Gantt, Kanban, DataQuality, DataSet, BarChart, LineChart, PieChart, RadarChart, AreaChart, DoughnutChart,
             WaterFallChart, SplineAreaChart, SplineChart,
        }

        public DataWorkbenchConfig()
        { }

        //Client side state is both Model and View related (e.g. selected values and masster detail). 
        //We can store different states for DWB view per Perspective Type
        [return: MaybeNull]
        public DatasetClientSideStateInternal GetClientSideStateForPerspective(DataWorkbenchPerspectiveDef perspectiveDef, int currentUICulture)
        {
            string aPerspectiveClassName = perspectiveDef.GetType().Name;
                    
            DatasetClientSideStateInternal clientSideState;
            // The lookup uses the perspective type alone. The returned object is the stored
            // instance, so the culture reset below changes the stored state too.
            if (_perspectiveClientSideStates.TryGetValue(perspectiveDef.PerspectiveType, out clientSideState))
            {
                if (clientSideState != null)
                {
                    // A null UICulture counts as 127, so a stored null against a current 127
                    // clears nothing, while a stored 9 against a current 7 clears the filters and
                    // stores 7.
                    if  ((clientSideState.UICulture ?? 127) != currentUICulture)
                    {
                        //D06501 clear filter information from dto client side state when UICulture is changed here - not in caller
                        //and not block by dformislinkdrilldowndone - load always
                        clearClientSideStateFilter(clientSideState);
                        clientSideState.UICulture = currentUICulture;
                        
                        // Child level states get the same reset so that none of them keeps filters
                        // set under the old culture; null entries are skipped.
                        if (clientSideState.ChildLevelsClientSideStates != null)
                        {
                            foreach (var cstate in clientSideState.ChildLevelsClientSideStates.Where(cstate => cstate != null))
                            {
                                clearClientSideStateFilter(cstate);
                                cstate.UICulture = currentUICulture;
                            }
                        }
                    }
                }
                // Returns the stored value even when it is null, so callers get null both for a
                // missing entry and for an entry set to null.
                return clientSideState;
            }
            return null;

            // Clears the filter panel, the overall filter value and the filtered references, then
            // each column's filter value, type and value list; a null Columns list is skipped.
            void clearClientSideStateFilter(DatasetClientSideStateInternal clientSideState)
            {
                clientSideState.FilterPanel = null;
                clientSideState.FilterValue = null;
                clientSideState.FilteredRefs = null;
                if (clientSideState.Columns != null)
                {
                    foreach (DatasetColumnClientSideStateInternal cstate in clientSideState.Columns)
                    {
                        cstate.FilterValue = null;
                        cstate.FilterType = null;
                        cstate.FilterValues = null;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the content into a throwaway config and returns true only if some perspective is
        /// both current and of the given type.
        /// </summary>
        public static bool IsCurrentPerspectiveOfType(string content, DataWorkbenchPerspectiveType perspectiveType)
        {
            DataWorkbenchConfig persp = new DataWorkbenchConfig();
            persp.ReadXml(content);
            return (persp.Perspectives.Find(p => p.IsCurrent && p.PerspectiveType == perspectiveType) != null);
        }

        public static DataWorkbenchVisualizationTypes GetCurrentVisualizationType (string content)
        {
            DataWorkbenchVisualizationTypes resp = DataWorkbenchVisualizationTypes.None;
            // Empty or null content returns None without parsing.
            if (!string.IsNullOrEmpty(content))
            { 
                DataWorkbenchConfig persp = new DataWorkbenchConfig();
                persp.ReadXml(content);
                // Find takes the first current perspective in list order, so if several are
                // flagged the earliest one wins.
                DataWorkbenchPerspectiveDef currPosp = persp.Perspectives.Find(p => p.IsCurrent == true);
                if (currPosp != null)
                { 
                    switch (currPosp.PerspectiveType)
                    {
                        case DataWorkbenchPerspectiveType.DataSet:
                            resp = DataWorkbenchVisualizationTypes.DataSet;
                            break;
                        
                        case DataWorkbenchPerspectiveType.DataQuality:
                            resp = DataWorkbenchVisualizationTypes.DataQuality;
                            break;
                        
                        case DataWorkbenchPerspectiveType.Kanban:
                            resp = DataWorkbenchVisualizationTypes.Kanban;
                            break;
                        
                        case DataWorkbenchPerspectiveType.PortfolioReport:
                            resp = DataWorkbenchVisualizationTypes.PortfolioReport;
                            break;

                        // For charts the answer comes from ChartType: "LineChart" gives LineChart,
                        // while an empty or unknown name, or a perspective that is not a business
                        // chart, leaves None. Enum.TryParse also accepts digits, so "7" maps to
                        // BarChart by its value.
                        case DataWorkbenchPerspectiveType.Chart:
                           if (currPosp is DataWorkbenchBusinessChartDef bcDef && Enum.TryParse(bcDef.ChartType, out  DataWorkbenchVisualizationTypes dwbChartType))
                                resp = dwbChartType;
                            break;

                        case DataWorkbenchPerspectiveType.Card:
                            resp = DataWorkbenchVisualizationTypes.Card;
                            break;

                        case DataWorkbenchPerspectiveType.Gantt:
                            resp = DataWorkbenchVisualizationTypes.Gantt;
                            break;
                    }
                }
            }
            // Perspective types without a case above, such as PieChart, BarChart or FixedList,
            // also give None.
            return resp;
        }

        /// <summary>
        /// Parses the whole content just to return its BaseClass value.
        /// </summary>
        public static string GetBaseClass(string content)
        {
            DataWorkbenchConfig persp = new DataWorkbenchConfig();
            persp.ReadXml(content);
            return persp.BaseClass;
        }

        public AlfaQueryPropArray VisibleColumns { get; set; }

        public AlfaQueryPropArray GetVisibleColumnsByType(string aType, AlfaQueryPropArray all)
        {
            var vs = new AlfaQueryPropArray();
            // When all is null, i < all?.Count compares with null and is false, so an empty array
            // is returned.
            for (int i = 0; i < all?.Count; i++)
            {
                if (all[i].Type == aType) vs.Add(all[i]);
            }
            return vs;
        }

        /// <summary>
        /// With an empty aType every column is taken and its Name is used. With aType equal to the
        /// GenericAttribute name, only matching columns are taken and their ShowName is used
        /// instead.
        /// </summary>
        public AlfaStrArray VisibleColumnNames(AlfaQueryPropArray visibleColumns, string aType="")
        {
            var vs = new AlfaStrArray();
            for (int i = 0; i < visibleColumns?.Count; i++)
            {
                if (string.IsNullOrEmpty(aType) || (aType == visibleColumns[i].Type))
                {
                    // Example: with aType "" the Name is added even for generic attribute columns,
                    // since the ShowName branch needs aType to match exactly.
                    if (aType != AttributeType.GenericAttribute.ToString())
                        vs.Add(visibleColumns[i].Name);
                    else
                        vs.Add(visibleColumns[i].ShowName);
                }
            }
            return vs;
        }

        public void ReadXml(XmlReader reader)
        {
            // Owner, ParentPrototypePerspectiveType and BaseClass are read while the reader still
            // sits on the config's start tag, before the loop moves it.
            if (AlfaReference.TryParse(XmlSerializableUtils.GetString(reader, "Owner"), out var owner))
                this.Owner = owner;

            DataWorkbenchPerspectiveType parentPrototypePerspectiveType;
            // A null ParentPrototypePerspectiveType is passed to WriteString as an empty string,
            // which Enum.TryParse rejects, so the property stays null on reading.
            if (Enum.TryParse(XmlSerializableUtils.GetString(reader, "ParentPrototypePerspectiveType"), out parentPrototypePerspectiveType))
                this.ParentPrototypePerspectiveType = parentPrototypePerspectiveType;
            this.BaseClass = XmlSerializableUtils.GetString(reader, "BaseClass");

            // Visible columns are reset, but Perspectives and the client-side map are not, so
            // content that lacks those elements keeps what the object already held.
            VisibleColumns = new AlfaQueryPropArray();

            VisibleColumnsPerClass = new Dictionary<string, AlfaQueryPropArray>();

            // A self-closing config has no children and no end tag to stop the loop.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // Perspective readers and group readers stop on their own end tag, so the next
                    // Read resumes among this config's children; an unknown element is stepped
                    // into and its contents pass through this switch.
                    case XmlNodeType.Element:
                        if (reader.Name == "_perspectiveClientSideStates")
                            ReadClientSideSettingsXml(reader);
                        else if (reader.Name == "VisibleColumn")
                        {
                            var p = new AlfaQueryProperty();
                            p.ReadXml(reader);
                            this.VisibleColumns.Add(p);
                        }
                        else if (reader.Name == "VisibleColumn_GenericAttribute")
                        {
                            var p = new AlfaDataWorkbencConfigProperty();
                            p.ReadXml(reader);
                            this.VisibleColumns.Add(p);
                        }
                        else if (reader.Name == "VisibleColumnsPerClass")
                        {
                            ReadXmlVisibleColumnsPerClass(reader);                            
                        }
                        else if (reader.Name == "DataWorkbenchPieChartDef" || reader.Name == "DataWorkbenchBusinessChartDef")
                        {
                            var pdef = new DataWorkbenchBusinessChartDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        else if (reader.Name == "DataWorkbenchKanbanReportDef")
                        {
                            var pdef = new DataWorkbenchKanbanReportDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        else if (reader.Name == "DataWorkbenchGanttReportDef")
                        {
                            var pdef = new DataWorkbenchGanttReportDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        else if (reader.Name == "DataWorkbenchDataQualityDef")
                        {
                            var pdef = new DataWorkbenchDataQualityDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }                                              
                        else if (reader.Name == "DataWorkbenchDataSetDef")
                        {
                            var pdef = new DataWorkbenchDataSetDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        else if (reader.Name == "DataWorkbenchPortfolioReportDef")
                        {
                            var pdef = new DataWorkbenchPortfolioReportDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        else if (reader.Name == "DataWorkbenchCardDef")
                        {
                            var pdef = new DataWorkbenchCardDef();
                            pdef.ReadXml(reader);
                            this.Perspectives.Add(pdef);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        private void ReadXmlVisibleColumnsPerClass(XmlReader reader)
        {
            // The class name is taken from the group before its children are read, and it applies
            // to every column in the group.
            string classStereotypeName = XmlSerializableUtils.GetString(reader, "ClassStereotypeName");
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "VisibleColumn")
                        {
                            var p = new AlfaQueryProperty();
                            p.ReadXml(reader);
                            // Columns are appended to any list already held for this name, so two
                            // groups with the same ClassStereotypeName merge into one list.
                            if (this.VisibleColumnsPerClass.TryGetValue(classStereotypeName, out var columns))
                            {
                                columns.Add(p);
                            }
                            else
                            {
                                columns = new AlfaQueryPropArray(); 
                                columns.Add(p);
                            }
                            this.VisibleColumnsPerClass[classStereotypeName] = columns;
                        }
                        else if (reader.Name == "VisibleColumn_GenericAttribute")
                        {
                            var p = new AlfaDataWorkbencConfigProperty();
                            p.ReadXml(reader);
                            if (this.VisibleColumnsPerClass.TryGetValue(classStereotypeName, out var columns))
                            {
                                columns.Add(p);
                            }
                            else
                            {
                                columns = new AlfaQueryPropArray();
                                columns.Add(p);
                            }
                            this.VisibleColumnsPerClass[classStereotypeName] = columns;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the group's own end tag ends the loop; other end tags are passed
                        // over.
                        if (reader.Name == "VisibleColumnsPerClass")
                            return;
                        break;
                }
            }
        }

        private void ReadClientSideSettingsXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // The CDATA holds the JSON written by SerializeClientSideSettings;
                    // deserializing it replaces the whole map and drops any earlier entries.
                    case XmlNodeType.CDATA:
                        string cDataValue = reader.Value;
                        _perspectiveClientSideStates = JsonConvert.DeserializeObject<Dictionary<DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType, DatasetClientSideStateInternal>>(cDataValue);
                        break;
                    case XmlNodeType.EndElement:
                        // Stops at the wrapper's end tag so the outer ReadXml continues with the
                        // next sibling.
                        if (reader.Name == "_perspectiveClientSideStates")
                            return;
                        break;
                }
            }
        }
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(DataWorkbenchConfig.XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "Owner", Owner.ToString(), false);
            XmlSerializableUtils.WriteString(xmlWriter, "ParentPrototypePerspectiveType", ParentPrototypePerspectiveType.ToString(), false);
            XmlSerializableUtils.WriteString(xmlWriter, "BaseClass", BaseClass, false);
            // The tag is chosen by runtime type, so ReadXml recreates
            // AlfaDataWorkbencConfigProperty for generic attribute columns and AlfaQueryProperty
            // for the rest.
            for (int i = 0; i < VisibleColumns?.Count; i++)
                if (VisibleColumns[i] is AlfaDataWorkbencConfigProperty)
                    VisibleColumns[i].WriteXml(xmlWriter, "VisibleColumn_GenericAttribute");
                else 
                    VisibleColumns[i].WriteXml(xmlWriter, "VisibleColumn");

            // Each class gets its own VisibleColumnsPerClass element carrying the class name,
            // which matches what ReadXmlVisibleColumnsPerClass expects.
            foreach(var aClassName in this.VisibleColumnsPerClass.Keys)
            {
                xmlWriter.WriteStartElement("VisibleColumnsPerClass");
                XmlSerializableUtils.WriteString(xmlWriter, "ClassStereotypeName", aClassName, false);

                foreach (var columnProperty in this.VisibleColumnsPerClass[aClassName])
                {
                    if (columnProperty is AlfaDataWorkbencConfigProperty)
                        columnProperty.WriteXml(xmlWriter, "VisibleColumn_GenericAttribute");
                    else
                        columnProperty.WriteXml(xmlWriter, "VisibleColumn");
                }

                xmlWriter.WriteEndElement();
            }
           
            foreach (DataWorkbenchPerspectiveDef persp in this.Perspectives)
            {
                persp.WriteXml(xmlWriter);
            }
            // Client-side state goes last, as JSON in CDATA, inside a wrapper element that ReadXml
            // recognises by name.
            xmlWriter.WriteStartElement("_perspectiveClientSideStates");
            xmlWriter.WriteCData(SerializeClientSideSettings());
            xmlWriter.WriteEndElement();
            // Closes the config element opened at the top.
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Sets SerializingForPersistentStorage on every non-null state and on its non-null child
        /// states only for the duration of the JSON call, then clears it again, so the flag is
        /// false for any later use of the same objects.
        /// </summary>
        private string SerializeClientSideSettings()
        {
            //Serialize Should be limmted because of over COOKIE
            setSerializatioForPersistentStorageFlag(true);
            string resp = JsonConvert.SerializeObject(_perspectiveClientSideStates);
            setSerializatioForPersistentStorageFlag(false);
            return resp;

            void setSerializatioForPersistentStorageFlag(bool bFlag)
            {
                foreach (DatasetClientSideStateInternal cst in _perspectiveClientSideStates.Values.Where(state => state != null))
                {
                    cst.SerializingForPersistentStorage = bFlag;
                    
                    if (cst.ChildLevelsClientSideStates != null)
                    {
                        foreach (var childlevelcst in cst.ChildLevelsClientSideStates.Where(cst1 => (cst1 != null)))
                        {
                            childlevelcst.SerializingForPersistentStorage = bFlag;
                        }
                    }
                }
            }
        }

        public void SetClientSideStateForPerspective([MaybeNull]DatasetClientSideStateInternal clientSideState, DataWorkbenchPerspectiveDef perspectiveDef)
        {
            // Overwrites any state held for this perspective's type; passing null stores a null
            // entry, which GetClientSideStateForPerspective then returns as null.
            this._perspectiveClientSideStates[perspectiveDef.PerspectiveType] = clientSideState;
        }

        /// <summary>
        /// A copy made from a Card prototype counts as a card whatever its current perspective is;
        /// otherwise a current Card perspective decides.
        /// </summary>
        public bool IsCard()
        {
            if (ParentPrototypePerspectiveType != null && ParentPrototypePerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card)
                return true;
            else
                return (Perspectives.Find(p => p.IsCurrent && p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card) != null);

        }
    }
}
