/*
 * Adapts a Gantt report definition to a data workbench, and supplies the property-grid template
 * and descriptor used to edit it. The constructor takes the report name from the workbench. If the
 * current perspective is a Gantt perspective, it either restores settings from that perspective's
 * stored XML or picks default caption columns and start and end date columns from the workbench's
 * visible columns. For the report view it then replaces all items with one rectangle item and
 * builds that item's query in GetDefaultQuery. The properties ending in DW expose base settings
 * under designer names, with -1 meaning an unset year. The descriptor hides the base members and
 * offers choice lists for the date columns, caption columns and calendar step, built from the
 * workbench's chart-visible properties.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using static System.ComponentModel.TypeConverter;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using System.Security.Principal;
using System.Collections.Generic;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using System.Reflection.Metadata;
using System.Security.Claims;
using System.Data.Common;
using System.Reflection.Emit;

namespace ITPlanSolution
{
    public class GanttDataWorkbenchReportDef : GanttReportDef // Dataworkbench Gantt
    {
        // start/end dates used in DW Gantt
        public static string defaultStartDateProp = "StartDate";
        public static string defaultEndDateProp = "EndDate";

        /// <summary>
        /// An empty value means no column is chosen; GetDefaultQuery then adds no date column for
        /// it.
        /// </summary>
        public string startDateProperty = ""; // DW Gantt
        public string endDateProperty = ""; // DW Gantt

        private PrideRen.DataWorkbench.AlfaDataWorkbench _dw; // DW dataworkbench
        public PrideRen.DataWorkbench.AlfaDataWorkbench DW { get { return _dw; } } // gantt dataworkbench

        /// <summary>
        /// Designer alias that reads and writes the inherited bAllColumnsAsCaption flag directly.
        /// </summary>
        public bool AllObjectIdentifierColumnsAsCaptionDW
        {
            get
            {
                return bAllColumnsAsCaption;
            }
            set 
            { 
                bAllColumnsAsCaption = value; 
            } 
        }
        private AlfaStrArray dataSetProperties = new AlfaStrArray(); 
        public AlfaStrArray DataSetProperties // DW Gantt
        {
            get { return dataSetProperties; }
            set { dataSetProperties = value; }
        }
        /// <summary>
        /// Returns a new list on every read, so changing the returned list never changes the stored
        /// names. A null stored list gives an empty result.
        /// </summary>
        public AlfaStrArray DataSetPropertiesDesigner // DW Gantt
        {
            get
            {
                AlfaStrArray newStringArr = new AlfaStrArray();
                // When dataSetProperties is null, the lifted comparison with a null Count is false
                // and the loop does not run.
                for (int i = 0; i < dataSetProperties?.Count; i++)
                {
                    string s = dataSetProperties[i];
                    // Drops everything up to and including the first dot. "Project.Name" becomes
                    // "Name". With no dot, IndexOf gives -1 and Substring(0) keeps the whole
                    // string. A leading dot (position 0) leaves the string unchanged.
                    int dotpos = s.IndexOf('.');
                    if (dotpos != 0)
                        s = s.Substring(dotpos + 1);
                    newStringArr.Add(s);
                }
                return newStringArr;
            }
            // Stores the list as given, without stripping any prefix.
            set
            {
                DataSetProperties = value;
            }
        }

        /// <summary>
        /// Maps the -1 sentinel to an empty string for display; any other year is written with
        /// invariant digits.
        /// </summary>
        public string StartYearDW
        {
            get
            {
                if (StartYear == -1)
                    return "";
                return StartYear.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Blank input clears the year back to the -1 sentinel.
                if (string.IsNullOrWhiteSpace(value))
                {
                    StartYear = -1;
                    return;
                }
                int res;
                // Parsed numbers below zero are also stored as -1, so "-5" clears the year rather
                // than raising an error.
                if (Int32.TryParse(value, out res))
                {
                    if (res < 0)
                        StartYear = -1;
                    else
                        StartYear = res;
                    return;
                }

                // Only text that is neither blank nor an integer reaches this throw, for example
                // "abc".
                throw new AlfaSolutionException(SolTr.Translate("Star Year not valid."));
            }
        }

        /// <summary>
        /// Same rules as StartYearDW: blank or negative values become -1, and non-numeric text
        /// throws.
        /// </summary>
        public string EndYearDW
        {
            get
            {
                if (EndYear == -1)
                    return "";
                return EndYear.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    EndYear = -1;
                    return;
                }
                int res;
                if (Int32.TryParse(value, out res))
                {
                    if (res < 0)
                        EndYear = -1;
                    else
                        EndYear = res;
                    return;
                }

                throw new AlfaSolutionException(SolTr.Translate("End Year not valid."));
            }
        }

        public string CalendarStepDW
        {
            get { return CalendarStep; }
            set { CalendarStep = value; }
        }

        public bool TodayBasedDW
        {
            get { return TodayBased; }
            set { TodayBased = value; }
        }

        public bool ShowProjectMilestonesDW
        {
            get
            {
                return ShowProjectMilestones;
            }
            set
            {
                ShowProjectMilestones = value;
            }
        }

        /// <summary>
        /// Maps to the base ShowMilestones flag, which SetMembersVisibility hides so that this name
        /// is shown instead.
        /// </summary>
        public bool ShowEnterpriseMilestonesDW
        {
            get
            {
                return ShowMilestones;
            }
            set
            {
                ShowMilestones = value;
            }
        }


        public string StartDateProperty //DW Gantt
        {
            get
            {
                return startDateProperty;
            }
            set
            {
                startDateProperty = value;
            }
        }

        public string EndDateProperty //DW Gantt
        {
            get
            {
                return endDateProperty;
            }
            set
            {
                endDateProperty = value;
            }
        }

        /// <summary>
        /// Shares the startDateProperty field with StartDateProperty; the template and descriptor
        /// use this name.
        /// </summary>
        public string StartDatePropertyDW //DW Gantt
        {
            get
            {
                return startDateProperty;
            }
            set
            {
                startDateProperty = value;
            }
        }

        /// <summary>
        /// Shares the endDateProperty field with EndDateProperty.
        /// </summary>
        public string EndDatePropertyDW //DW Gantt
        {
            get
            {
                return endDateProperty;
            }
            set
            {
                endDateProperty = value;
            }
        }

        /// <summary>
        /// Reads return the dot-stripped names, while writes store the list unchanged into
        /// DataSetProperties.
        /// </summary>
        public AlfaStrArray DataSetPropertiesDesignerDW //DW Gantt
        {
            get
            {
                return DataSetPropertiesDesigner;
            }
            set 
            { 
                DataSetPropertiesDesigner = value; 
            }
        }

        /// <summary>
        /// With a null workbench, or a current perspective that is not a Gantt perspective, only
        /// the base setup and (for a non-null workbench) the name assignment happen.
        /// </summary>
        public GanttDataWorkbenchReportDef(IAlfaContext cntx, AlfaDataWorkbench dw, bool bForReportView)
            : base(cntx)
        {
            _dw = dw;

            if (_dw != null)
            {
                base.Name = _dw.Def.Name;
                if (_dw.CurrentPerspective is DataWorkbenchGanttReportDef dwperspective)
                {
                    // A saved definition in the perspective takes precedence. The defaults below
                    // run only when nothing was saved.
                    if (!string.IsNullOrEmpty(dwperspective.ReportDef))
                    {
                        this.ReadXml(dwperspective.ReportDef);
                    }
                    else
                    {
                        // When the workbench has no class, the caption and date columns keep their
                        // field values.
                        AllColumnsAsCaption = false;
                        if (_dw.GetClass() != null)
                        {
                            //Get All visible props
                            AlfaStrArray dataSetProps = new AlfaStrArray();
                            // Caption candidates in fixed order. Because of the prohibited list,
                            // at most ID, Name and Version are kept, and only those that are
                            // visible. For example, with visible columns Name, StartDate and Cost,
                            // the caption list becomes [Name], StartDateProperty becomes
                            // "StartDate", and EndDateProperty stays empty.
                            AlfaStrArray DataSetPropsDesigner = new AlfaStrArray("ID,Name,Version,StartDate,EndDate", ",");
                            AlfaStrArray prohibitedProps = new AlfaStrArray("StartDate,EndDate", ",");
                            AlfaQueryPropArray visiblePropsForGantt = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(_dw?.MS, _dw);
                            // A missing config gives null here, and the lifted Count comparison
                            // below is then false, so the caption list ends up empty.
                            AlfaStrArray visibleProps = _dw.Cnfg?.VisibleColumnNames(visiblePropsForGantt);
                            if (visibleProps?.Count > 0)
                            {
                                for (int i = 0; i < DataSetPropsDesigner.Count; i++)
                                {
                                    if (visibleProps.Contains(DataSetPropsDesigner[i]) && !prohibitedProps.Contains(DataSetPropsDesigner[i]))
                                        dataSetProps.Add(DataSetPropsDesigner[i]);
                                }

                                if (visibleProps.Contains(defaultStartDateProp))
                                    this.StartDateProperty = defaultStartDateProp;
                                if (visibleProps.Contains(defaultEndDateProp))
                                    this.EndDateProperty = defaultEndDateProp;
                            }

                            // Goes through the designer setter, which stores the list into
                            // DataSetProperties.
                            DataSetPropertiesDesigner = dataSetProps;
                        }
                    }


                    // This also runs after ReadXml, so any items read from the stored XML are
                    // discarded here.
                    if (bForReportView)
                    {
                        GanttReportItem reportItem = new GanttReportItem();
                        // Leaves exactly one GanttReportItem at Items[0]; GetDefaultQuery depends
                        // on this.
                        Items.Clear();
                        reportItem.Name = Items.GetUniqueName("Main Query");
                        reportItem.GanttItemType = AlfaGanttItemType.Rectangle;
                        reportItem.Color = ColorTranslator.FromHtml(DataWorkbenchCustomGanttReport.DEFAULT_HTML_COLOR_DWGANTT);

                        Items.Add(reportItem);

                        GetDefaultQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Collects the query columns in this order: the caption columns, then the start date
        /// column, then the end date column. Each name is resolved through the workbench's first
        /// visible property of that name. Requires a non-null workbench and a GanttReportItem at
        /// Items[0], both of which the constructor ensures on the report-view path.
        /// </summary>
        public void GetDefaultQuery()
        {
            AlfaQueryPropArray columns = new AlfaQueryPropArray();

            try
            {
                // Each access to DataSetPropertiesDesigner rebuilds the stripped list. Names with
                // no visible property are skipped.
                for (int i = 0; i < DataSetPropertiesDesigner?.Count; i++)
                {
                    if (_dw.GetFirstVisibleProperty(DataSetPropertiesDesigner[i], null) is AlfaQueryProperty prop)
                    {
                        columns.Add(prop);
                    }
                }

                // Adds the start date column only if no column of that name is already in the
                // list. With captions [StartDate] and StartDateProperty "StartDate", the column
                // appears once.
                if (!string.IsNullOrEmpty(StartDateProperty) && _dw.GetFirstVisibleProperty(columns, StartDateProperty, null) == null)
                {
                    if (_dw.GetFirstVisibleProperty(StartDateProperty, null) is AlfaQueryProperty prop)
                    {
                        columns.Add(prop);
                    }
                }

                // Same duplicate check for the end date column.
                if (!string.IsNullOrEmpty(EndDateProperty) && _dw.GetFirstVisibleProperty(columns, EndDateProperty, null) == null)
                {
                    if (_dw.GetFirstVisibleProperty(EndDateProperty, null) is AlfaQueryProperty prop)
                    {
                        columns.Add(prop);
                    }
                }
            }
            catch { }


            // Any exception above is swallowed, keeping the columns gathered before it. An empty
            // list is passed on as null.
            if (columns?.Count == 0)
                columns = null;

            ((GanttReportItem)(Items[0])).Query = _dw.GetQueryForGantt(columns);
        }

    }

    /// <summary>
    /// The descriptor loads this type by its name string. The second argument of each attribute is
    /// a property name on GanttDataWorkbenchReportDef.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttDataWorkbenchReportTemplate : GanttReportTemplate
    {
        [AlfaDMember("Object Attributes in One Column", "AllObjectIdentifierColumnsAsCaptionDW", Group = "Common")] 
        public int AllObjectIdentifierColumnsAsCaptionDW;

        [AlfaDMember("Object Attributes to Display", "DataSetPropertiesDesignerDW", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Group ="Common")] 
        public AlfaStrArray DataSetPropertiesDesignerDW;

        /// <summary>
        /// The two date members, CalendarStepDW and DataSetPropertiesDesignerDW are the four
        /// members for which the descriptor reports a choice list.
        /// </summary>
        [AlfaDMember("1. Start Date", "StartDatePropertyDW", HasConverter = true, Group = "TimeLine")] 
        public string StartDatePropertyDW;

        [AlfaDMember("2. End Date", "EndDatePropertyDW", HasConverter = true, Group = "TimeLine")]
        public string EndDatePropertyDW;

        [AlfaDMember("Calendar View", "CalendarStepDW", Group = "Common", HasConverter =true)]
        public bool CalendarStepDW;

        [AlfaDMember("Start with Current Date", "TodayBasedDW", Group = "Common")]
        public int TodayBasedDW;

        [AlfaDMember("3. Start Year", "StartYearDW", Group = "TimeLine")] 
        public int StartYearDW;

        [AlfaDMember("4. End Year", "EndYearDW", Group = "TimeLine")] 
        public int EndYearDW;

        [AlfaDMember("Show Enterprise Milestones", "ShowEnterpriseMilestonesDW", Group = "Milestones")] 
        public int ShowEnterpriseMilestonesDW;

        [AlfaDMember("Show Project Milestones", "ShowProjectMilestonesDW", Group = "Milestones")] 
        public int ShowProjectMilestonesDW;

    }

    /// <summary>
    /// Keeps the workbench so that the choice lists can be built from its visible properties.
    /// </summary>
    public class GanttDataWorkbenchReportDescriptor : GanttReportDescriptor 
    {
        AlfaDataWorkbench dataWorkbench;

        public GanttDataWorkbenchReportDescriptor(IAlfaPropertyGrid aGrid, GanttDataWorkbenchReportDef anObject, AlfaDataWorkbench dw) :
            base(aGrid, anObject, "Report Description", "ITPlanSolution.GanttDataWorkbenchReportTemplate,ITPlan")
        {
            dataWorkbench = dw;
            // Runs after the base constructor, so the members it looks up have already been set up
            // by the base.
            SetMembersVisibility();
        }

        private void SetMembersVisibility() 
        {
            // Hides the base members that the DW aliases replace, along with other base settings.
            // The aliases themselves stay visible.
            AlfaStrArray restarrays = new AlfaStrArray("ShowProjectMilestones,ShowMilestones,StartYear,EndYear,HeaderBackColorColumn,HeaderTextColorColumn,BarBackColorColumn,BarTextColorColumn,GanttStyle,AllColumnsAsCaption,ShowLegend,CaptionWidth,MaxDataSetWidth,GanttRowHeaderStyle,CalendarStep,TodayBased", ",");
            
            for (int i = 0; i < restarrays.Count; ++i)
            {
                AlfaMemberDescriptor md = this.FindMember(restarrays[i]);
                // Names with no matching member are skipped.
                if (md != null) {
                    md.Visible = false;
                }
            }
        }


        /// <summary>
        /// The date members list plain properties of type DateTime or Date, and generic attributes
        /// that match the DateTime type. Generic attributes are listed by their attribute name
        /// rather than their query name. Results are sorted.
        /// </summary>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "StartDatePropertyDW" || md.Name == "EndDatePropertyDW")
            {
                // When the workbench has no class, control falls through to the base list.
                AlfaClass datetimeclass = dataWorkbench.GetClass();
                AlfaStrArray properties = new AlfaStrArray();
                if (datetimeclass != null)
                {
                    foreach (AlfaQueryProperty qp in AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(ms, dataWorkbench))
                    {
                        if (qp.IsProperty)
                        {
                            AlfaProperty p = qp.GetProperty(ms);
                            if (p.Type == AlfaValueType.DateTime || p.Type == AlfaValueType.Date)
                                properties.Add(qp.Name);
                        }
                        else if (qp.Type == "GenericAttribute")
                        {
                            AlfaDataWorkbencConfigProperty dwcProp = qp as AlfaDataWorkbencConfigProperty;
                            if (dwcProp != null && dataWorkbench.GenericAttributeTypeMatch(dwcProp, AttributeType.DateTime))
                                properties.Add(dwcProp.GenericAttributeName);
                        }
                    }
                    properties.Sort();
                    return new StandardValuesCollection(properties);
                }
            }
            else if(md.Name == "DataSetPropertiesDesignerDW")
            {
                // Caption candidates are plain properties that are not containers or are
                // string-typed, plus generic attributes of the five types listed below.
                AlfaStrArray properties = new AlfaStrArray();

                foreach (AlfaQueryProperty qp in AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(ms, dataWorkbench))
                {
                    if (qp.IsProperty)
                    {
                        AlfaProperty p = qp.GetProperty(ms);
                        if (!p.IsContainer() || p.Type == AlfaValueType.String)
                            properties.Add(qp.Name);
                    }
                    else if (qp.Type == "GenericAttribute")
                    {
                        List<AttributeType> possibleAttributeTypes = new List<AttributeType>() { AttributeType.DateTime, AttributeType.Real, AttributeType.StringEnum, AttributeType.Text, AttributeType.Boolean };
                        AlfaDataWorkbencConfigProperty dwcProp = qp as AlfaDataWorkbencConfigProperty;
                        if (dwcProp != null && dataWorkbench.GenericAttributeTypeMatch(qp, possibleAttributeTypes))
                            properties.Add(dwcProp.GenericAttributeName);
                    }
                }
                properties.Sort();
                return new StandardValuesCollection(properties);
            }
            else if (md.Name == "CalendarStepDW")
            {
                // Fixed set of calendar steps offered for CalendarStepDW.
                AlfaStrArray calendarSteps = new AlfaStrArray("Yearly,Quarterly,Monthly,Weekly", ',');

                if (calendarSteps.Count > 0)
                {
                    return new StandardValuesCollection(calendarSteps);
                }
            }

            // Any other member falls back to the base list.
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// For the caption editor, this fills the caller's attrArray with the current selection and
        /// returns every candidate. It uses the same filter as GetMemberCollection but does not
        /// sort. For other members it returns an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "DataSetPropertiesDesignerDW")
            {
                // The current selection comes back dot-stripped through the designer getter.
                AlfaStrArray restarrays = (AlfaStrArray)(this.baseObject as GanttDataWorkbenchReportDef).DataSetPropertiesDesigner;

                for (int i = 0; i < restarrays?.Count; i++)
                    attrArray.Add(restarrays[i]);

                AlfaStrArray allprops = new AlfaStrArray();

                foreach (AlfaQueryProperty qp in AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(ms, dataWorkbench))
                {
                    if (qp.IsProperty)
                    {
                        AlfaProperty p = qp.GetProperty(ms);
                        if (!p.IsContainer() || p.Type == AlfaValueType.String)
                            allprops.Add(qp.Name);
                    }
                    else if (qp.Type == "GenericAttribute")
                    {
                        AlfaDataWorkbencConfigProperty dwcProp = qp as AlfaDataWorkbencConfigProperty;
                        List<AttributeType> possibleAttributeTypes = new List<AttributeType>() { AttributeType.DateTime, AttributeType.Real, AttributeType.StringEnum, AttributeType.Text, AttributeType.Boolean };
                        if(dwcProp != null && dataWorkbench.GenericAttributeTypeMatch(qp, possibleAttributeTypes))
                            allprops.Add(dwcProp.GenericAttributeName);
                    }
                }

                return allprops;
            }

            return new AlfaStrArray();
        }

        /// <summary>
        /// Copies the editor result into a new string array. Entries that are not strings become
        /// null through the as cast.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "DataSetPropertiesDesignerDW")
            {
                AlfaStrArray propsArray = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    propsArray.Add(resArray[i] as string);
                }
                return (propsArray);
            }

            // Returns null for any member other than the caption list.
            return null;
        }

        /// <summary>
        /// Reports a choice list for the four members that GetMemberCollection handles; any other
        /// member falls back to the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "DataSetPropertiesDesignerDW")
                return true;
            else if (md.Name == "StartDatePropertyDW")
                return true;
            else if (md.Name == "EndDatePropertyDW")
                return true;
            else if (md.Name == "CalendarStepDW")
                return true;

            return base.HasMemberCollection(md);
        }
        /// <summary>
        /// The same four members are reported as exclusive; any other member falls back to the
        /// base.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "DataSetPropertiesDesignerDW")
                return true;
            else if (md.Name == "StartDatePropertyDW")
                return true;
            else if (md.Name == "EndDatePropertyDW")
                return true;
            else if (md.Name == "CalendarStepDW")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }
    }
}
