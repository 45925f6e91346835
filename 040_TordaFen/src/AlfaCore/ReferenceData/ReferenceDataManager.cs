using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore.ContentAreaRepository;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.ReferenceData
{
    /// <summary>
    /// An instance of ReferenceDataManager hold a set of ReferenceDataObjects
    /// The ReferenceDataObjects represents instances of the Bootstrap model
    /// that is deployed with AlfaCore to create the database schema.
    /// The Bootstrap instances are "customized" by users using the Briritor
    /// Designer GUIs. Reference Data comprises this user design specifications
    /// after customization, which are considered as extra sets of instances
    /// that will get deployed after a database schema was loaded to create
    /// new configuration/synchronized data.
    /// To produce the model deployment script, the script generator first
    /// reads the reference data then reads the Bootstrap instances, then
    /// the reference data overrides existing bootstrap model to produce
    /// the customized model that will be used for deployment.
    /// The data integration tool and Designer usually ReadFromDatabase.
    /// Then they manipulate the instances to manage the deployed data.
    /// </summary>
    public class ReferenceDataManager : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that WriteXml opens and closes, and the end tag at which ReadXml stops
        /// reading.
        /// </summary>
        public const string XMLTAG = "ReferenceDataManager";
        public const string ContentAreaUsageClassName = "ALFA_CONTENTAREA_USAGE";
        /// <summary>
        /// AddContentAreaDefaultItemViews only parses an instance's CONTENT grid when the instance
        /// belongs to the class with this name.
        /// </summary>
        public const string ALFA_GUIDEF_ClassName = "ALFA_GUIDEF";
        /// <summary>
        /// First part of the synthetic Name that AddContentAreaDefaultItemViews builds from
        /// "___"-separated parts. MergeViewConfighUsages recognises the prefix and splits on the
        /// same separator to recover the view name, the type and the parent config name.
        /// </summary>
        public const string ContentRepositoryItemDefaultSettings_Prefix = "ContentRepositoryItemDefaultSettings";
        public string XmlElementTag => XMLTAG;
        /// <summary>
        /// Model source for every query, instance read and instance write in this class, unless a
        /// method is given another source explicitly.
        /// </summary>
        AlfaModelSource ms;
        /// <summary>
        /// View configuration table bound to the same model source. It supplies the SQL for data
        /// workbench defaults and content repository items, and it creates and fills view
        /// configuration instances during merge.
        /// </summary>
        ContentAreaRepository.ViewConfigurationTable ct;
        /// <summary>
        /// Translates between instance references and ReferenceDataIDs for each class. Add methods
        /// use it to express relations as IDs, Merge methods look up and register references in it,
        /// and Rescan methods resolve relation IDs through it. Relations are therefore only as
        /// complete as this mapping is when the readers run.
        /// </summary>
        ObjectMaps mapping;
        /// <summary>
        /// Class name mapped to a ReferenceDataObjectArray; Add fills it and creates each list on
        /// first use. A Hashtable returns null for a missing key, so lookups here can yield null
        /// instead of an empty list.
        /// </summary>
        Hashtable content = new Hashtable();
        /// <summary>
        /// indicates the database is not case sensitive
        /// </summary>
        bool bCaseSensitiveDB;

        /// <summary>
        /// Builds the mapping and the view configuration table over the same model source, so IDs
        /// and references always refer to one model. Content starts empty.
        /// </summary>
        public ReferenceDataManager(AlfaModelSource aModelSource)
        {
            this.ms = aModelSource;
            mapping = new ObjectMaps(this.ms);
            ct = new ContentAreaRepository.ViewConfigurationTable(this.ms);
        }
        public ViewConfigurationTable ViewConfigurationTable => ct;
        public AlfaModelSource MS => ms;
        /// <summary>
        /// Empties the per-class lists only. The mapping keeps every reference registered by
        /// earlier merges, so those stay resolvable after a clear.
        /// </summary>
        public void Clear()
        {
            content.Clear();
        }
        /// <summary>
        /// Passes the view configuration table to the mapping's own rescan, which lets the mapping
        /// refresh its reference and ID entries. Call it after the model changed outside this
        /// object so later ID lookups see the current instances.
        /// </summary>
        public void Rescan()
        {
            mapping.Rescan(ct);
        }
        /// <summary>
        /// Builds the full flattened list just to count it, so the cost grows with the content. The
        /// result is true both when no class was ever added and when every list is empty.
        /// </summary>
        public bool IsEmpty => GetAllObjects().Count == 0;

        /// <summary>
        /// read all the deployed instances and store them as Reference Data
        /// these instances will be the basis for the database design as
        /// we did not start with an empty database configuration but
        /// configuration is obtained from previous deployments
        /// </summary>
        public void ReadFromDatabase()
        {
            // Each block below follows the same steps: select every instance of one class with an
            // empty filter, collect the row references, convert them with the matching Add method,
            // then attach design info to the objects just added. Evaluation types come first, and
            // AddEvaluations also pulls in each evaluation's indicator types as IndicatorType
            // objects, so no separate indicator block follows.
            AlfaSql sql = new AlfaSql(ObjectMaps.Classes.EvaluationType.ToString(), "");
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            AddEvaluations(refs);
            // ReadDesignInfo looks up the list that the preceding Add call created under this
            // class name. Each Add call must therefore come before its ReadDesignInfo call.
            ReadDesignInfo(ObjectMaps.Classes.EvaluationType.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.ALFA_USERPROFILE.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddUserProfiles(refs);
            ReadDesignInfo(ObjectMaps.Classes.ALFA_USERPROFILE.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.ConsistencyMonitor.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddConsistencyMonitors(refs);
            ReadDesignInfo(ObjectMaps.Classes.ConsistencyMonitor.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.SystemDateMonitor.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddSystemDateMonitors(refs);
            ReadDesignInfo(ObjectMaps.Classes.SystemDateMonitor.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.NotificationMonitor.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddNotificationMonitors(refs);
            ReadDesignInfo(ObjectMaps.Classes.NotificationMonitor.ToString(), refs);

            // AddClassConfigurations also adds the diagram view items its configurations
            // reference. Those items are already in the DiagramViewItem list before that class's
            // own block runs, and the later block skips them by Name.
            sql = new AlfaSql(ObjectMaps.Classes.ClassConfiguration.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddClassConfigurations(refs);
            ReadDesignInfo(ObjectMaps.Classes.ClassConfiguration.ToString(), refs);

            // Groups are read before rules: AddColorRuleGroups pulls in every rule of each group,
            // and the ColorRule block that follows only adds rules not already found by Name.
            sql = new AlfaSql(ObjectMaps.Classes.ColorRuleGroup.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddColorRuleGroups(refs);
            ReadDesignInfo(ObjectMaps.Classes.ColorRuleGroup.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.ColorRule.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddColorRules(refs);
            ReadDesignInfo(ObjectMaps.Classes.ColorRule.ToString(), refs);

            // AddDiagramViews pulls in each view's items. The DiagramViewItem block below then
            // adds only the items no view referenced, because AddDiagramViewItems skips names
            // already present.
            sql = new AlfaSql(ObjectMaps.Classes.DiagramView.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDiagramViews(refs);
            ReadDesignInfo(ObjectMaps.Classes.DiagramView.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.DiagramViewItem.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDiagramViewItems(refs);
            ReadDesignInfo(ObjectMaps.Classes.DiagramViewItem.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.ITPortfolio.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddITPortfolios(refs);
            ReadDesignInfo(ObjectMaps.Classes.ITPortfolio.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.PrioritizationScheme.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddPrioritizationSchemes(refs);
            ReadDesignInfo(ObjectMaps.Classes.PrioritizationScheme.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.RoleType.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddRoles(refs);
            ReadDesignInfo(ObjectMaps.Classes.RoleType.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.CostType.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddCostTypes(refs);
            ReadDesignInfo(ObjectMaps.Classes.CostType.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.IncomeType.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddIncomeTypes(refs);
            ReadDesignInfo(ObjectMaps.Classes.IncomeType.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.BusinessQuestionGroup.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddBusinessQuestionGroups(refs);
            ReadDesignInfo(ObjectMaps.Classes.BusinessQuestionGroup.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.BusinessQuestion.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddBusinessQuestions(refs);
            ReadDesignInfo(ObjectMaps.Classes.BusinessQuestion.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.DataQualityRuleGroup.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDataQualityRuleGroups(refs);
            ReadDesignInfo(ObjectMaps.Classes.DataQualityRuleGroup.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.DataQualityRule.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDataQualityRules(refs);
            ReadDesignInfo(ObjectMaps.Classes.DataQualityRule.ToString(), refs);

            // View configuration rows are limited to data workbench entries that have neither a
            // user nor a config name. The filter uses the AlfaSql prefix form "(AND a b c)", which
            // combines all three conditions.
            sql = new AlfaSql("ALFA_VIEW_CONFIG", "");
            sql.Where = "(AND USER_REF IS NULL VIEW_TYPE = '" + AlfaCore.ContentAreaRepository.ViewConfigurationTable.EntryType.DataWorkbench.ToString() + "' CONFIG_NAME IS NULL)";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            // Called with only refs, so AddDataWorkbenchUsages asks the view configuration table
            // for the names of exactly these rows, and only named rows become objects.
            AddDataWorkbenchUsages(refs);
            ReadDesignInfo("ALFA_VIEW_CONFIG", refs);

            // The query uses the help content manager's class name, but the design info is looked
            // up under the ObjectMaps name. Both must name the same class, or the lookup finds no
            // list.
            sql = new AlfaSql(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class, "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddHelpContextContents(refs);
            ReadDesignInfo(ObjectMaps.Classes.ALFA_HELPCONTEXTCONTENT.ToString(), refs);

            // Data action groups, actions and rules are read in that order. The one-argument group
            // reader does not pull in actions, and AddDataActions skips any action whose
            // TechnicalName is already stored, so no action is stored twice.
            sql = new AlfaSql(ObjectMaps.Classes.DataActionGroup.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDataActionGroups(refs);
            ReadDesignInfo(ObjectMaps.Classes.DataActionGroup.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.DataAction.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDataActions(refs);
            ReadDesignInfo(ObjectMaps.Classes.DataAction.ToString(), refs);

            sql = new AlfaSql(ObjectMaps.Classes.DataActionRule.ToString(), "");
            refs = ms.GetDataSet(sql).GetRowsReferences();
            AddDataActionRules(refs);
            ReadDesignInfo(ObjectMaps.Classes.DataActionRule.ToString(), refs);

            // Themes come from the theme manager's loaded themes rather than from a query. Their
            // references feed the same Add and ReadDesignInfo pair as the other classes.
            refs = new AlfaRefArray(ms.ThemeManager.Themes.Select(x => x.Reference).ToList());
            AddUIThemes(refs);
            ReadDesignInfo(ObjectMaps.Classes.ALFA_UI_THEME.ToString(), refs);
        }

        /// <summary>
        /// Reads the design info records for the given references and stores each one on the object
        /// of this class that has the same instance reference. Records with no matching object are
        /// dropped. The class list must already exist, so call this after the matching Add method.
        /// </summary>
        private void ReadDesignInfo(string aClassName, AlfaRefArray refs)
        {
            ReferenceDataObjectArray objectArray = (ReferenceDataObjectArray)content[aClassName];
            foreach (ObjectDesignInfo designInfo in ObjectDesignInfoManager.ReadObjectInfo(ms, refs))
            {
                ReferenceDataObject refData = objectArray.FindByReference(designInfo.Object);
                if (refData != null)
                    refData.DesignInfo = designInfo;
            }
        }

        /// <summary>
        /// Returns 0 for a class that was never added, rather than failing.
        /// </summary>
        public int GetCount(string aClassName)
        {
            ReferenceDataObjectArray objectArray = (ReferenceDataObjectArray)content[aClassName];
            if (objectArray != null)
            {
                return objectArray.Count;
            }

            return 0;
        }

        /// <summary>
        /// Takes a snapshot of the class names. Hashtable order is unspecified, so GetAllObjects
        /// and the written XML follow no fixed class order.
        /// </summary>
        public AlfaStrArray GetAllClasses()
        {
            return new AlfaStrArray(content.Keys);
        }

        /// <summary>
        /// A null or empty className selects every class; otherwise only an exact, case-sensitive
        /// match on the class name is taken. The returned array is new, but it holds the same
        /// object instances as this manager, so changing an element changes the stored data.
        /// </summary>
        public ReferenceDataObjectArray GetAllObjects(string? className = null)
        {
            ReferenceDataObjectArray result = new ReferenceDataObjectArray();
            AlfaStrArray classes = GetAllClasses();
            for (int i = 0; i < classes.Count; i++)
            {
                if (String.IsNullOrEmpty(className) || classes[i] == className)
                {
                    ReferenceDataObjectArray objectArray = (ReferenceDataObjectArray)content[classes[i]];
                    if (objectArray != null && objectArray.Count > 0)
                    {
                        result.AddRange(objectArray);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null rather than an empty array for a class never added. Every Merge method
        /// accepts null and treats it as nothing to do.
        /// </summary>
        public ReferenceDataObjectArray this[string aClassName]
        {
            get
            {
                return (ReferenceDataObjectArray)content[aClassName];
            }
        }

        /// <summary>
        /// this method is used by design and configuration checking to 
        /// overlay user changes instead of writing back to the database
        /// </summary>
        public void CopyFrom(ReferenceDataManager srcMan)
        {
            ReferenceDataObjectArray srcObjects = srcMan.GetAllObjects();
            for (int i = 0; i < srcObjects.Count; i++)
            {
                Add(srcObjects[i]);
            }
        }

        /// <summary>
        /// Groups objects by their own ClassName and creates the class list on first use. Add has
        /// no duplicate check, so readers that must avoid duplicates call FindByID first.
        /// </summary>
        public void Add(ReferenceDataObject refData)
        {
            ReferenceDataObjectArray objectArray = (ReferenceDataObjectArray)content[refData.ClassName];
            if (objectArray == null)
            {
                objectArray = new ReferenceDataObjectArray();
                content[refData.ClassName] = objectArray;
            }
            objectArray.Add(refData);
        }

        /// <summary>
        /// Builds the ID from the entries in the given order and searches with it. An ID of the
        /// form IndicatorType plus EvaluationType, for instance, must be passed in that same order.
        /// </summary>
        public ReferenceDataObject? FindByID(string aClassName, params IDEntry[] entries)
        {
            ReferenceDataID anID = new ReferenceDataID(entries);
            return FindByID(aClassName, anID);
        }

        /// <summary>
        /// Returns null when the class is missing or empty; otherwise the list decides how IDs are
        /// compared.
        /// </summary>
        public ReferenceDataObject? FindByID(string aClassName, ReferenceDataID anID)
        {
            ReferenceDataObjectArray objectArray = (ReferenceDataObjectArray)content[aClassName];
            if (objectArray == null || objectArray.Count == 0)
            {
                return null;
            }
            else
            {
                return objectArray.FindByID(anID);
            }
        }

        /// <summary>
        /// Reads forward until the end tag of this manager's element. Each ReferenceDataObject
        /// element is parsed by a new object, which reads its own content, and is then added; other
        /// elements are ignored. Loaded objects are added to any existing content, so call Clear
        /// first for a clean load.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XMLTAG)
                {
                    break;
                }

                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ReferenceDataObject")
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ReadXml(xmlReader);
                    Add(refData);
                }
            }
        }

        /// <summary>
        /// Writes one wrapper element holding every stored object. Each object writes its own
        /// properties, relations and sub-objects.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            ReferenceDataObjectArray allObjects = GetAllObjects();
            for (int i = 0; i < allObjects.Count; i++)
            {
                allObjects[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a complete UTF-8 document with a header comment. The finally block closes the
        /// writer even when writing throws, so a failure can leave a partial file on disk.
        /// </summary>
        public void WriteXml(String aFileName)
        {
            AlfaXmlWriter xmlWriter = null;
            try
            {
                xmlWriter = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteBriritorComment();
                WriteXml(xmlWriter);
                xmlWriter.WriteEndDocument();
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
        }

        /// <summary>
        /// return the depended on objects of the selected questions
        /// </summary>
        public void GetBusinessQuestionsDependedObjects(AlfaRefArray selected, AlfaRefArray depended)
        {
            if (selected.Count == 0)
            {
                return;
            }
            AlfaSql sql = new AlfaSql(ObjectMaps.Classes.BusinessQuestionGroup.ToString(), "BusinessQuestions", "");
            // The selection is joined into one comma-separated string and compared with the
            // multi-valued property by the CONTAINSOR operator.
            sql.Where = "BusinessQuestions CONTAINSOR '" + selected.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }
        }

        /// <summary>
        /// return the depended on objects of the selected business question groups
        /// </summary>
        public void GetBusinessQuestionGroupsDependedObjects(AlfaRefArray selected, AlfaRefArray depended)
        {
            if (selected.Count == 0)
            {
                return;
            }
            AlfaSql sql = new AlfaSql(ObjectMaps.Classes.BusinessQuestion.ToString(), "Groups", "");
            sql.Where = "Groups CONTAINSOR '" + selected.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }
        }

        /// <summary>
        /// Return the depended on objects of the selected rules
        /// </summary>
        public void GetDataQualityRuleDependedObjects(AlfaRefArray selected, AlfaRefArray depended)
        {
            if (selected.Count == 0)
            {
                return;
            }
            AlfaSql sql = new AlfaSql(ObjectMaps.Classes.DataQualityRuleGroup.ToString(), "DataQualityRules", "");
            sql.Where = "DataQualityRules CONTAINSOR '" + selected.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

        }
        /// <summary>
        /// Return the depended on objects of the selected rule groups
        /// </summary>
        public void GetDataQualityRuleGroupDependedObjects(AlfaRefArray selected, AlfaRefArray depended)
        {
            if (selected.Count == 0)
            {
                return;
            }
            AlfaSql sql = new AlfaSql(ObjectMaps.Classes.DataQualityRule.ToString(), "DataQualityRuleGroups", "");
            sql.Where = "DataQualityRuleGroups CONTAINSOR '" + selected.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // also include the parents
            sql = new AlfaSql(ObjectMaps.Classes.DataQualityRuleGroup.ToString(), "ConsistsOf", "");
            // This filter compares the group rows' own RefStr against the selection, so the rows
            // returned are those selected groups themselves.
            sql.Where = "RefStr CONTAINSOR '" + selected.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }
        }

        /// <summary>
        /// Collects every object that refers to any selected evaluation type, either directly or
        /// through one of its indicator types. These are schemes through their weights, portfolios
        /// through their axes, diagram view items through their indicator slots, and class
        /// configurations. Many queries can hit the same object, so duplicates are removed at the
        /// end.
        /// </summary>
        public void GetEvaluationDependedObjects(AlfaRefArray selectedEvals, AlfaRefArray depended)
        {
            if (selectedEvals.Count == 0)
            {
                return;
            }
            // Selects weights whose Type is a selected evaluation, then takes their Scheme column,
            // so depended receives the schemes rather than the weight rows.
            AlfaSql sql = new AlfaSql("PrioWeight", "Scheme,Type", "");
            sql.Where = "Type CONTAINSOR '" + selectedEvals.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetColumnRefArray("Scheme");
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // Second route to schemes: weight to scheme, scheme to the indicator types in its
            // EvaluationTypes, indicator type to its EvaluationType. A scheme matches when one of
            // those indicator types belongs to a selected evaluation.
            sql = new AlfaSql("PrioWeight", "PrioWeight.Scheme,IndicatorType.EvaluationType");
            sql.Join = "INNERJOIN PrioritizationScheme ON PrioWeight.Scheme = PrioritizationScheme.REFSTR " +
                "INNERJOIN IndicatorType ON PrioritizationScheme.EvaluationTypes = IndicatorType.REFSTR";

            sql.Where = "IndicatorType.EvaluationType CONTAINSOR ";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";

            refs = ms.GetDataSet(sql).GetColumnRefArray("PrioWeight.Scheme");
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // Portfolios whose X, Y or Z axis points directly at a selected evaluation. The OR
            // prefix form combines the three tests.
            sql = new AlfaSql("ITPortfolio", "");
            sql.Where = "(OR XAxis CONTAINSOR '" + selectedEvals.ToCommaString() + "' " +
                " YAxis CONTAINSOR '" + selectedEvals.ToCommaString() + "' " +
                " ZAxis CONTAINSOR '" + selectedEvals.ToCommaString() + "')";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // The same ITPortfolio query object is reused: each of the three passes replaces Join
            // and Where, so each pass tests one axis through the indicator type attached to it.
            sql.Join = "LEFTJOIN IndicatorType ON ITPortfolio.XAxis = IndicatorType.REFSTR ";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql.Join = "LEFTJOIN IndicatorType ON ITPortfolio.YAxis = IndicatorType.REFSTR ";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql.Join = "LEFTJOIN IndicatorType ON ITPortfolio.ZAxis = IndicatorType.REFSTR ";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // Diagram view items have four indicator slots, and each slot is joined and tested in
            // its own query, the same way as the portfolio axes.
            sql = new AlfaSql("DiagramViewItem", "");

            sql.Join = "LEFTJOIN IndicatorType ON DiagramViewItem.IndicatorType1 = IndicatorType.REFSTR";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR ";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql.Join = "LEFTJOIN IndicatorType ON DiagramViewItem.IndicatorType2 = IndicatorType.REFSTR";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR ";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql.Join = "LEFTJOIN IndicatorType ON DiagramViewItem.IndicatorType3 = IndicatorType.REFSTR";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR ";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql.Join = "LEFTJOIN IndicatorType ON DiagramViewItem.IndicatorType4 = IndicatorType.REFSTR";
            sql.Where = "IndicatorType.EvaluationType CONTAINSOR ";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // Class configurations that list a selected evaluation type directly in
            // EvaluationTypes.
            sql = new AlfaSql("ClassConfiguration", "");
            sql.Where = "EvaluationTypes CONTAINSOR";
            sql.Where += " '" + selectedEvals.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            // Removes duplicates from everything in depended, including entries the caller put
            // there before this call.
            depended.RemoveDuplications();
        }

        /// <summary>
        /// Adds the portfolios that use a selected scheme on any axis and the class configurations
        /// that list it, then removes duplicates. An empty selection does nothing.
        /// </summary>
        public void GetPrioritizationSchemeDependedObjects(AlfaRefArray selectedSchemes, AlfaRefArray depended)
        {
            if (selectedSchemes.Count == 0)
            {
                return;
            }

            AlfaSql sql = new AlfaSql("ITPortfolio", "");
            sql.Where = "(OR XAxis CONTAINSOR '" + selectedSchemes.ToCommaString() + "' " +
                " YAxis CONTAINSOR '" + selectedSchemes.ToCommaString() + "' " +
                " ZAxis CONTAINSOR '" + selectedSchemes.ToCommaString() + "')";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }

            sql = new AlfaSql("ClassConfiguration", "");
            sql.Where = "PrioritizationSchemes CONTAINSOR '" + selectedSchemes.ToCommaString() + "'";
            refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }
            depended.RemoveDuplications();
        }

        /// <summary>
        /// Adds only the class configurations whose ITPortfolios property lists a selected
        /// portfolio, then removes duplicates from depended.
        /// </summary>
        public void GetITPortfolioDependedObjects(AlfaRefArray selectedPortfolios, AlfaRefArray depended)
        {
            if (selectedPortfolios.Count == 0)
            {
                return;
            }

            AlfaSql sql = new AlfaSql("ClassConfiguration", "");
            sql.Where = "ITPortfolios CONTAINSOR '" + selectedPortfolios.ToCommaString() + "'";
            AlfaRefArray refs = ms.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                depended.AddRange(refs);
            }
            depended.RemoveDuplications();
        }

        /// <summary>
        /// Writes every object of srcManager into the model. With no active transaction it opens an
        /// in-memory one and ends it with the success flag, so an exception ends it with false.
        /// With a transaction already open, the caller decides the outcome.
        /// </summary>
        public void MergeContent(ReferenceDataManager srcManager)
        {
            bool bLocalTransaction = ms.GetActiveTransaction() == null;
            if (bLocalTransaction)
                ms.StartInMemoryTransaction();
            bool bSuccess = false;
            try
            {
                // The Merge calls only create or update instances and register new references in
                // the mapping. Links between classes wait for the Rescan calls below, so every
                // target created in this merge can be found before any relation is set.
                ReferenceDataObjectArray source = srcManager[ObjectMaps.Classes.RoleType.ToString()];
                MergeRoles(source);

                source = srcManager[ObjectMaps.Classes.IncomeType.ToString()];
                MergeIncomeTypes(source);

                source = srcManager[ObjectMaps.Classes.CostType.ToString()];
                MergeCostTypes(source);

                // Indicator types are merged together with evaluation types, because a new
                // indicator must be attached to its evaluation, which is found by name among the
                // evaluations merged here.
                ReferenceDataObjectArray srcEvalTypes = srcManager[ObjectMaps.Classes.EvaluationType.ToString()];
                ReferenceDataObjectArray srcIndTypes = srcManager[ObjectMaps.Classes.IndicatorType.ToString()];
                MergeEvaluations(srcEvalTypes, srcIndTypes);

                ReferenceDataObjectArray srcSchemes = srcManager[ObjectMaps.Classes.PrioritizationScheme.ToString()];
                MergePrioritizationSchemes(srcSchemes);

                ReferenceDataObjectArray srcPortfolios = srcManager[ObjectMaps.Classes.ITPortfolio.ToString()];
                MergeITPortfolios(srcPortfolios);

                ReferenceDataObjectArray srcDiagramViews = srcManager[ObjectMaps.Classes.DiagramView.ToString()];
                MergeDiagramViews(srcDiagramViews);

                ReferenceDataObjectArray srcDiagramViewItems = srcManager[ObjectMaps.Classes.DiagramViewItem.ToString()];
                MergeDiagramViewItems(srcDiagramViewItems);

                ReferenceDataObjectArray srcColorRuleGroups = srcManager[ObjectMaps.Classes.ColorRuleGroup.ToString()];
                MergeColorGroups(srcColorRuleGroups);

                ReferenceDataObjectArray srcColorRules = srcManager[ObjectMaps.Classes.ColorRule.ToString()];
                MergeColorRules(srcColorRules);

                ReferenceDataObjectArray srcUserProfiles = srcManager[ObjectMaps.Classes.ALFA_USERPROFILE.ToString()];
                MergeUserProfiles(srcUserProfiles);

                ReferenceDataObjectArray srcConsistencyMonitors = srcManager[ObjectMaps.Classes.ConsistencyMonitor.ToString()];
                MergeConsistencyMonitors(srcConsistencyMonitors);

                ReferenceDataObjectArray srcSystemDateMonitors = srcManager[ObjectMaps.Classes.SystemDateMonitor.ToString()];
                MergeSystemDateMonitors(srcSystemDateMonitors);

                ReferenceDataObjectArray srcNotificationMonitors = srcManager[ObjectMaps.Classes.NotificationMonitor.ToString()];
                MergeNotificationMonitors(srcNotificationMonitors);


                ReferenceDataObjectArray srcClassConfigurations = srcManager[ObjectMaps.Classes.ClassConfiguration.ToString()];
                MergeClassConfigurations(srcClassConfigurations);

                ReferenceDataObjectArray srcBusinessQuestionGroups = srcManager[ObjectMaps.Classes.BusinessQuestionGroup.ToString()];
                MergeBusinessQuestionGroups(srcBusinessQuestionGroups);
                ReferenceDataObjectArray srcBusinessQuestions = srcManager[ObjectMaps.Classes.BusinessQuestion.ToString()];
                MergeBusinessQuestions(srcBusinessQuestions);

                ReferenceDataObjectArray srcDataQualityRuleGroups = srcManager[ObjectMaps.Classes.DataQualityRuleGroup.ToString()];
                MergeDataQualityRuleGroups(srcDataQualityRuleGroups);
                ReferenceDataObjectArray srcDataQualityRules = srcManager[ObjectMaps.Classes.DataQualityRule.ToString()];
                MergeDataQualityRules(srcDataQualityRules);

                ReferenceDataObjectArray srcDataActionGroups = srcManager[ObjectMaps.Classes.DataActionGroup.ToString()];
                MergeDataActionGroups(srcDataActionGroups);
                ReferenceDataObjectArray srcDataActions = srcManager[ObjectMaps.Classes.DataAction.ToString()];
                MergeDataActions(srcDataActions);
                ReferenceDataObjectArray srcDataActionRules = srcManager[ObjectMaps.Classes.DataActionRule.ToString()];
                MergeDataActionRules(srcDataActionRules);

                // View configuration usages are stored under this literal class name by the
                // readers, so the same key fetches them here.
                ReferenceDataObjectArray srcViewConfigUsages = srcManager["ALFA_VIEW_CONFIG"];
                MergeViewConfighUsages(srcViewConfigUsages);

                ReferenceDataObjectArray srcHelpContextContents = srcManager[AlfaHelpContentManager.HELPCONTEXTCONTENT_Class];
                MergeHelpContextContents(srcHelpContextContents);

                ReferenceDataObjectArray uiThemes = srcManager[ObjectMaps.Classes.ALFA_UI_THEME.ToString()];
                MergeUIThemes(uiThemes);

                // after all classes have been merged, do the relations resolution
                RescanDataQualityRuleGroups(srcDataQualityRuleGroups);
                // Rules are relinked to their groups after the groups have had their own children
                // relinked. Both steps resolve IDs only through the mapping, which by now holds
                // every instance created above.
                RescanDataQualityRules(srcDataQualityRules);

                RescanDataActionGroups(srcDataActionGroups);
                RescanDataActions(srcDataActions);
                RescanDataActionRules(srcDataActionRules);

                RescanBusinessQuestionGroups(srcBusinessQuestionGroups);
                RescanBusinessQuestions(srcBusinessQuestions);

                // Indicator links, computation rules and user profile links are restored here;
                // those steps need the indicator and evaluation references set during
                // MergeEvaluations.
                RescanEvaluations(srcEvalTypes, srcIndTypes);
                RescanITPortfolios(srcPortfolios);
                RescanPrioritizationSchemes(srcSchemes);
                RescanDiagramViews(srcDiagramViews);
                RescanDiagramViewItems(srcDiagramViewItems);
                RescanColorRules(srcColorRules);
                RescanUserProfiles(srcUserProfiles);
                RescanConsistencyMonitors(srcConsistencyMonitors);
                RescanClassConfigurations(srcClassConfigurations);

                // Set only after every merge and rescan returned, so any exception leaves it false
                // for the transaction end below.
                bSuccess = true;
            }
            finally
            {
                // Only a transaction opened by this call is ended here.
                if (bLocalTransaction)
                    ms.EndInMemoryTransaction(bSuccess);
            }
        }
        /// <summary>
        /// Loads the instances for all references in one batch from this manager's model source, or
        /// from aMS when one is given. Data culture is switched off during the read and restored in
        /// the finally block even on failure. An entry whose instance could not be loaded has a
        /// null Instance, and every caller skips those entries.
        /// </summary>
        AlfaInstRefArray GetInstances(AlfaRefArray refs, AlfaModelSource? aMS = null)
        {
            AlfaModelSource contextMs = ms;
            if (aMS != null)
                contextMs = aMS;

            int oldCulture = contextMs.SetDataCulture(-1); // prevent translation of property values

            try
            {
                AlfaInstRefArray result = new AlfaInstRefArray(refs);
                contextMs.GetInstances(result);
                return result;
            }
            finally
            {
                contextMs.SetDataCulture(oldCulture);
            }
        }
        /// <summary>
        /// add a relation given ClassName.PropertyName and referenced object
        /// if the relation already exists, does nothing.
        /// </summary>
        bool AddRelation(QuanoLix.AlfaReference fromRef, string aPropName, QuanoLix.AlfaReference newToRef)
        {
            if (newToRef.IsEmpty || fromRef.IsEmpty)
            {
                return false;
            }
            // A relation is added only when the value read back for the property differs from the
            // target, so running the same single-link rescan twice does not add the link again.
            // The return value tells whether a relation was added, but callers here ignore it.
            if (!ms.Context.GetRefValue(fromRef, aPropName).Equals(newToRef))
            {
                ms.AddRelation(fromRef, aPropName, newToRef);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each cost type becomes one object keyed by Name with all its property values. No
        /// duplicate check is made, so passing the same references twice stores two objects.
        /// </summary>
        public void AddCostTypes(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Skeleton shared by the simple Merge methods. The ID is looked up in the mapping. An
        /// unmapped ID creates a new instance, stores its reference on the source object and
        /// registers it so later rescans can resolve it. A mapped ID loads the design info, skips
        /// the object when the multi-config manager refuses the update, and otherwise opens the
        /// instance for update. Properties and design info are then written in both cases.
        /// </summary>
        private void MergeCostTypes(ReferenceDataObjectArray? srcCostTypes)
        {
            if (srcCostTypes == null || srcCostTypes.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcCostTypes.Count; i++)
            {
                ReferenceDataObject refObj = srcCostTypes[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.CostType, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("CostType");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.CostType, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    // An instance with no design info is always updated; only an existing design
                    // info that fails IsUpdateAllowed causes a skip.
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    // Carries the existing design info reference into the object written below, or
                    // Empty when the instance has none.
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                // Copies the stored property values onto the new or updated instance. Relations
                // are not set here; they are set later by the rescan pass.
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Each business question is keyed by Name. Its Groups are stored as group IDs taken from
        /// the mapping, and a group reference with no mapped ID is dropped without notice.
        /// </summary>
        public void AddBusinessQuestions(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray probRefs = ms.Context.GetRefArrayValue(inst, "Groups");
                    for (int k = 0; k < probRefs.Count; k++)
                    {
                        ReferenceDataID probID = mapping.GetIDByRef(ObjectMaps.Classes.BusinessQuestionGroup, probRefs[k]);
                        if (!probID.IsEmpty)
                        {
                            refData.AddRelation("Groups", probID);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Mirror of AddBusinessQuestions: each group is keyed by Name, and its BusinessQuestions
        /// are stored as question IDs. Unmapped questions are left out of the relations.
        /// </summary>
        public void AddBusinessQuestionGroups(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray probRefs = ms.Context.GetRefArrayValue(inst, "BusinessQuestions");
                    for (int k = 0; k < probRefs.Count; k++)
                    {
                        ReferenceDataID probID = mapping.GetIDByRef(ObjectMaps.Classes.BusinessQuestion, probRefs[k]);
                        if (!probID.IsEmpty)
                        {
                            refData.AddRelation("BusinessQuestions", probID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two modes. With dwRefs, the query returns the default views of those workbenches, and
        /// each view reference found is appended to refs, which is created when null, so the
        /// caller's array grows. Without dwRefs, the query names exactly the given refs. Only
        /// instances with a name in the result become objects, keyed by that name.
        /// </summary>
        public void AddDataWorkbenchUsages(AlfaRefArray refs, AlfaRefArray? dwRefs = null, AlfaModelSource? aMS = null)
        {
            Dictionary<AlfaReference, string?> dataWorkbenchDefaultViews = new();

            // With nothing on either list the name map stays empty. Any refs given are still
            // loaded below, but none of them gets a name, so nothing is added.
            if ((refs != null && refs.Count > 0) || (dwRefs != null && dwRefs.Count > 0))
            {
                try
                {
                    string query = "";
                    if (dwRefs != null)
                    {
                        query = ct.GetDataWorkbenchDefaultViewsQuery(null, false, dwRefs);
                    }
                    else
                    {
                        query = ct.GetDataWorkbenchDefaultViewsQuery(refs, true);
                    }

                    // The same optional source is used for the query here and for the instance
                    // load below, so a manager can read from a model other than its own.
                    AlfaModelSource contextMs = ms;
                    if (aMS != null)
                        contextMs = aMS;

                    // executed sql
                    AlfaDataSet defaultViewsData = contextMs.GetDataSetSql(query);
                    for (int i = 0; i < defaultViewsData.Count; i++)
                    {
                        AlfaReference reference = defaultViewsData.GetReference(i, "REFSTR");
                        string? name = defaultViewsData.GetString(i, "NAME");
                        // Dictionary.Add throws when a reference appears twice in the result. That
                        // lands in the catch below and stops reading further rows, so only the
                        // names read before the duplicate are used.
                        dataWorkbenchDefaultViews.Add(reference, name);
                        if (dwRefs != null)
                        {
                            if (refs == null)
                                refs = new AlfaRefArray();
                            refs.Add(reference);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged under Import and not rethrown. The method then goes
                    // on with whatever names were collected, possibly none.
                    LogHelper.WriteError(LogSubjects.Import, ex.Message, ex);
                }
            }

            AlfaInstRefArray instances = new AlfaInstRefArray();
            if (refs != null)
                instances = GetInstances(refs, aMS);

            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    string? name;


                    // An instance without a name in the result is skipped entirely, so the query
                    // decides which instances are kept.
                    if (dataWorkbenchDefaultViews.TryGetValue(inst.Reference, out name))
                    {
                        refData.ID.Add("Name", name);
                        refData.GetFromInstance(inst);
                        Add(refData);
                    }
                }
            }
        }

        /// <summary>
        /// For each instance of the GUI definition class, parses its CONTENT XML as an object view
        /// definition and collects the sub-entries of its ObjectView entries that have a config
        /// name. It then queries the matching view and report rows together with their parents and
        /// creators, and adds each view as an object keyed by a synthetic prefixed name. Any
        /// failure inside one instance is logged at debug level and skips only that instance.
        /// </summary>
        public void AddContentAreaDefaultItemViews(AlfaRefArray? refs, AlfaModelSource? aMS = null)
        {
            AlfaModelSource contextMs = ms;
            if (aMS != null)
                contextMs = aMS;

            AlfaInstRefArray instances = new AlfaInstRefArray();
            if (refs != null)
            {
                instances = GetInstances(refs, aMS);
            }

            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null && inst.Class.Name == ALFA_GUIDEF_ClassName)
                {
                    AlfaViewEntryArray defaultItemEntries = new AlfaViewEntryArray();

                    try
                    {
                        AlfaValue? data = inst.GetValue("CONTENT");
                        if (data != null)
                        {
                            AlfaObjectViewDef? grid = new AlfaObjectViewDef();
                            // The stored content is XML text, read into a fresh view definition
                            // before its entries are walked.
                            QuanoLix.XmlSerializableUtils.ReadXml(grid, data.Datum.ToString());

                            // get all default content area item views
                            for (int c = 0; c < grid.Entries.Count; c++)
                            {
                                // get the sub areas and the properties
                                if (grid.Entries[c].Type == AlfaViewEntry.Types.ObjectView)
                                {
                                    for (int l = 0; l < grid.Entries[c].SubEntries.Count; l++)
                                    {
                                        // Add the Alfa OOTB configs to the list.
                                        var subEntry = grid.Entries[c].SubEntries[l];
                                        // Only Grid, GraphicView, Custom and nested ObjectView
                                        // sub-entries are kept; any other type is ignored.
                                        if (subEntry.Type == AlfaViewEntry.Types.Grid || subEntry.Type == AlfaViewEntry.Types.GraphicView || subEntry.Type == AlfaViewEntry.Types.Custom || subEntry.Type == AlfaViewEntry.Types.ObjectView)
                                        {
                                            // only add ones with a config name set, will default to an Alfa OOTB config set
                                            if (!String.IsNullOrEmpty(subEntry.ConfigName))
                                            {
                                                defaultItemEntries.Add(subEntry);
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // and create the query
                        string query = "";
                        // One query per collected entry, joined with UNION so that a single SQL
                        // call returns all of them. For three entries the text reads q1 UNION q2
                        // UNION q3.
                        for (int c = 0; c < defaultItemEntries.Count; c++)
                        {
                            if (!String.IsNullOrWhiteSpace(query))
                                query += "UNION\r\n";
                            query += ViewConfigurationTable.GetDefaultItemsQuery(defaultItemEntries[c]);
                        }

                        // With no qualifying entries the query stays empty and the instance adds
                        // nothing.
                        if (!String.IsNullOrEmpty(query))
                        {
                            // executed sql
                            AlfaDataSet defaultItemViews = contextMs.GetDataSetSql(query);

                            // refsViews gathers the views to load, each row's own reference plus
                            // its parent, each only once. typesViews maps each of them to the
                            // row's VIEW_TYPE, so a parent takes the type of the first row that
                            // named it.
                            AlfaRefArray refsViews = new AlfaRefArray();
                            Hashtable typesViews = new Hashtable();

                            AlfaRefArray userRefs = new AlfaRefArray();
                            AlfaRefArray parentRefs = new AlfaRefArray();

                            // get the references of the Views/Reports and the type
                            for (int d = 0; d < defaultItemViews.Count; d++)
                            {

                                // get person reference that created this view/report - we then need to go and get the name 
                                AlfaReference? userRef = defaultItemViews.GetReference(d, "CREATOR");
                                // Creator references are gathered once each, for the name lookup
                                // against PERSON further down.
                                if (!AlfaReference.IsNullOrEmpty(userRef))
                                {
                                    if (!userRefs.Contains(userRef))
                                        userRefs.Add(userRef);
                                }

                                AlfaReference reference = defaultItemViews.GetReference(d, "REFSTR");
                                AlfaReference? parentReference = defaultItemViews.GetReference(d, "PARENT_REP_ITEM");
                                if (!AlfaReference.IsNullOrEmpty(parentReference))
                                {
                                    if (!parentRefs.Contains(parentReference))
                                        parentRefs.Add(parentReference);
                                }

                                string? viewType = defaultItemViews.GetString(d, "VIEW_TYPE");
                                if (!AlfaReference.IsNullOrEmpty(parentReference) && !refsViews.Contains(parentReference))
                                {
                                    refsViews.Add(parentReference);
                                    typesViews[parentReference] = viewType;
                                }

                                if (!refsViews.Contains(reference))
                                    refsViews.Add(reference);

                                typesViews[reference] = viewType;
                            }

                            // now get the parent views/reports - this will be so we can suffix the systemname with their name
                            Hashtable parentItemViews = new Hashtable();
                            // A second query fetches the parent rows, so each parent's CONFIG_NAME
                            // can become the last part of the child's synthetic name.
                            if (parentRefs.Count > 0)
                            {
                                defaultItemViews = contextMs.GetDataSetSql(ViewConfigurationTable.GetParentsQuery(parentRefs));

                                for (int p = 0; p < defaultItemViews.Count; p++)
                                {
                                    // get the details
                                    AlfaReference r = defaultItemViews.GetReference(p, "REFSTR");
                                    AlfaReference? userRef = defaultItemViews.GetReference(p, "CREATOR");

                                    if (!AlfaReference.IsNullOrEmpty(userRef))
                                    {
                                        if (!userRefs.Contains(userRef))
                                            userRefs.Add(userRef);
                                    }

                                    string? cn = defaultItemViews.GetString(p, "CONFIG_NAME");
                                    parentItemViews[r] = cn;
                                }
                            }

                            // now find all the users that created the views/reports
                            Hashtable names = new Hashtable();
                            if (userRefs.Count > 0)
                            {
                                // The creator references are placed in a native IN list, and the
                                // result maps each person reference to its USER_NAME.
                                defaultItemViews = contextMs.GetDataSetSql("SELECT REFSTR, USER_NAME FROM PERSON WHERE REFSTR IN " + userRefs.ToString_NativeSql() + " ");
                                for (int d = 0; d < defaultItemViews.Count; d++)
                                {
                                    // get the details
                                    AlfaReference r = defaultItemViews.GetReference(d, "REFSTR");
                                    string? name = defaultItemViews.GetString(d, "USER_NAME");
                                    names[r] = name;
                                }
                            }

                            // and get the views/reports for this content entries
                            AlfaInstRefArray instanceRefs = GetInstances(refsViews, aMS);
                            for (int d = 0; d < instanceRefs.Count; d++)
                            {
                                AlfaInstance? instView = instanceRefs[d].Instance;
                                if (instView != null)
                                {
                                    ReferenceDataObject refData = new ReferenceDataObject();

                                    AlfaStrValue? viewNameData = instView.GetStrValue("VIEW_NAME");
                                    AlfaStrValue? viewConfiNameData = instView.GetStrValue("CONFIG_NAME");
                                    if (viewNameData != null && viewNameData.Defined() && viewConfiNameData != null && viewConfiNameData.Defined())
                                    {
                                        AlfaValue? parentItemViewData = instView.GetValue("PARENT_REP_ITEM");
                                        AlfaReference? parentItemReference = null;
                                        // The parent may come back as a typed reference value or
                                        // as another defined value whose text is parsed into a
                                        // reference. If parsing fails the reference stays null and
                                        // the parent part of the name is empty.
                                        if (parentItemViewData is AlfaRefValue _parentItemViewData && _parentItemViewData.Defined())
                                        {
                                            parentItemReference = _parentItemViewData.Datum;
                                        }
                                        else if (parentItemViewData != null && parentItemViewData.Defined())
                                        {
                                            AlfaReference.TryParse(parentItemViewData.ToString(), out parentItemReference);
                                        }

                                        // get the values to suffix the system name with
                                        string? viewType = (string?)typesViews[instView.Reference];
                                        // Remains empty when there is no parent, and becomes null
                                        // when the parent was not among the rows of the parents
                                        // query. Either way the fifth part of the name is blank.
                                        string? parentName2 = "";
                                        if (!AlfaReference.IsNullOrEmpty(parentItemReference))
                                        {
                                            parentName2 = (string?)parentItemViews[parentItemReference];
                                        }

                                        // add to the database
                                        string systemName = ContentRepositoryItemDefaultSettings_Prefix + "___" + viewNameData.Datum + "___" + viewConfiNameData + "___" + viewType + "___" + parentName2 + "___";

                                        refData.ID.Add("Name", systemName);
                                        // USER_REF is cleared on the instance before its values
                                        // are copied, so the stored object carries no owning user.
                                        instView.ClearValue("USER_REF");
                                        refData.GetFromInstance(instView);
                                        Add(refData);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Same create-or-update path as the other simple merges, under the BusinessQuestion class.
        /// Links to groups are set later by RescanBusinessQuestions.
        /// </summary>
        private void MergeBusinessQuestions(ReferenceDataObjectArray? srcBusinessQuestions)
        {
            if (srcBusinessQuestions == null || srcBusinessQuestions.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcBusinessQuestions.Count; i++)
            {
                ReferenceDataObject refObj = srcBusinessQuestions[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestion, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("BusinessQuestion");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.BusinessQuestion, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }

        /// <summary>
        /// Matches each incoming view configuration usage to an existing report, view or data
        /// workbench by type and name, and skips the usage if none exists. It then creates or
        /// updates the usage record, attaching the parent content entry that the encoded name
        /// refers to when one can be found. Content entries created here are remembered by config
        /// name, so later usages in the same list can use them as parents.
        /// </summary>
        private void MergeViewConfighUsages(ReferenceDataObjectArray? src)
        {
            if (src == null || src.Count == 0)
            {
                return;
            }

            // Will need this to lookup the entry ones
            var existingViewsReports = new Dictionary<string, AlfaReference>();

            // Query existing in database - this will be used to lookup if to create or update
            string query = "SELECT REFSTR,NAME, 'Report' A_TYPE FROM ALFA_REPORT \r\n UNION\r\n" +
                "SELECT REFSTR, NAME, 'View' A_TYPE FROM ALFA_GUIDEF WHERE A_TYPE = '" + AlfaCore.ContentAreaRepository.ViewConfigurationTable.EntryType.View.ToString() + "' UNION\r\n" +
                "SELECT REFSTR, NAME, 'DataWorkbench' A_TYPE FROM ALFA_DATAWORKBENCH ";
            AlfaDataSet defaultViewsData = ms.GetDataSetSql(query);
            for (int i = 0; i < defaultViewsData.Count; i++)
            {
                AlfaReference reference = defaultViewsData.GetReference(i, "REFSTR");
                string? name = defaultViewsData.GetString(i, "NAME");
                string? type = defaultViewsData.GetString(i, "A_TYPE");
                if (!bCaseSensitiveDB)
                {
                    name = name.ToUpperInvariant();
                    type = type.ToUpperInvariant();
                }
                // Dictionary.Add throws if two rows give the same key, which ends the whole merge.
                existingViewsReports.Add(type + "___" + name, reference);
            }

            // Query existing in database - this will be used to lookup if to create or update
            var existingParents = new Dictionary<string, AlfaReference>();

            // Existing content repository items, keyed by their config name, serve as possible
            // parents.
            query = ViewConfigurationTable.GetQueryContentRepoItemsDefaultViews();
            defaultViewsData = ms.GetDataSetSql(query);
            for (int i = 0; i < defaultViewsData.Count; i++)
            {
                AlfaReference reference = defaultViewsData.GetReference(i, "REFSTR");

                // Now get the config details and type
                string? cn = defaultViewsData.GetString(i, "CONFIG_NAME");
                if (!bCaseSensitiveDB)
                {
                    cn = cn.ToUpperInvariant();
                }

                existingParents.Add(cn, reference);
            }

            for (int i = 0; i < src.Count; i++)
            {
                ReferenceDataObject refObj = src[i];
                AlfaInstance? newInst = null;
                bool isDefaultName = false;


                // get all the prefixed parts for to lookup type and view/report name and the existing some of the system name 
                string name = refObj.ID["Name"];
                // Grid is the type used for names without the prefix. Both it and the prefix are
                // upper-cased to match the upper-cased keys when names are compared without case.
                string type = AlfaViewEntry.Types.Grid.ToString();
                string parentname = "";
                string suffixed = "";
                string prefix = ContentRepositoryItemDefaultSettings_Prefix;
                if (!bCaseSensitiveDB)
                {
                    prefix = prefix.ToUpperInvariant();
                    type = type.ToUpperInvariant();
                }
                var startsWithPrefix = name.StartsWith(prefix) ? true : false;
                if (startsWithPrefix)
                {
                    // Splits the prefixed name into parts. A name with no more than four parts
                    // lacks the parent position and is skipped.
                    AlfaStrArray strarray = new AlfaStrArray(name, "___");

                    if (strarray.Count <= 4)
                        continue;

                    name = strarray[1];
                    type = strarray[3];
                    parentname = strarray[4];
                    // Blanks the parent part and rejoins the parts, so that suffixed is the same
                    // name with an empty parent. It serves as a second ID to look up below.
                    strarray[4] = "";
                    suffixed = strarray.ToDelimeterString("___") + "___";
                }
                else
                {
                    isDefaultName = true;
                }

                QuanoLix.AlfaReference instRef;
                // The incoming usage is merged only when its target view, report or workbench
                // exists. Other usages are skipped silently, with nothing logged.
                if (existingViewsReports.TryGetValue(type + "___" + name, out instRef))
                {
                    QuanoLix.AlfaReference itemParentRef;
                    // When the parent config name is not known, itemParentRef stays unset and no
                    // parent value is written.
                    existingParents.TryGetValue(parentname, out itemParentRef);

                    // The reference found above only proves that the target exists. It is cleared
                    // here, so that the mapping lookups below decide between creating and
                    // updating.
                    instRef = null;
                    if (isDefaultName)
                    {
                        // Usages without the prefix are looked up as data workbench usages; those
                        // with the prefix are looked up as view configuration usages.
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.DataWorkbenchUsage, refObj.ID);
                    }
                    else
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.ViewConfigUsage, refObj.ID);
                        if (QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                        {
                            // Could be a suffix name, so try that
                            ReferenceDataID refDataId = new ReferenceDataID("Name", suffixed);
                            instRef = mapping.GetRefByID(ObjectMaps.Classes.ViewConfigUsage, refDataId);
                        }
                    }

                    var addingContentArea = false;
                    var addingNow = false;
                    if (instRef.IsEmpty)
                    {
                        addingNow = true;
                        // New usages are created by the view configuration table and registered
                        // under ViewConfigUsage whatever lookup was tried. The type taken from the
                        // name, or the default Grid, is written onto the new instance.
                        newInst = ViewConfigurationTable.CreateInstance();
                        instRef = newInst.Reference;
                        refObj.Reference = instRef;
                        mapping.Add(ObjectMaps.Classes.ViewConfigUsage, instRef, refObj.ID);
                        ViewConfigurationTable.PutTypeValue(newInst, type);

                        if (!QuanoLix.AlfaReference.IsNullOrEmpty(itemParentRef))
                        {
                            ViewConfigurationTable.PutParentItemValue(newInst, itemParentRef);
                        }
                        addingContentArea = true;
                    }
                    else
                    {
                        ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                        if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                            continue; // not allowed to update this instance
                        refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                        newInst = ms.GetInstanceForUpdate(instRef);

                        // clear the share with in anticipation of getting given new ones from the deployment file
                        ViewConfigurationTable.ClearSharedWith(newInst);
                        if (!QuanoLix.AlfaReference.IsNullOrEmpty(itemParentRef))
                        {
                            ViewConfigurationTable.PutParentItemValue(newInst, itemParentRef);
                        }
                    }
                    // Source values are copied after the type and parent are set. A value in the
                    // source can therefore overwrite them.
                    refObj.PutIntoInstance(newInst);

                    // get rid if creator info so we update last updater person reference
                    if (addingNow)
                    {
                        // This runs after PutIntoInstance, so it removes the creator value just
                        // copied from the source.
                        newInst.ClearValue("CREATOR");
                    }

                    // if just new, remember content entries by their config name so later entries can refer to them as parent
                    if (addingContentArea)
                    {
                        // A new entry flagged as a content repository item is recorded under its
                        // config name. Only the first entry with a given name is kept, so later
                        // usages in the same list can attach to it as parent.
                        AlfaBoolValue? isContentEntry = newInst.GetBoolValue("CONT_REP_ITEM");
                        if (isContentEntry != null && isContentEntry.Defined() && isContentEntry.Datum == true)
                        {
                            // is a content entry
                            AlfaStrValue? currentConfigName = newInst.GetStrValue("CONFIG_NAME");
                            if (currentConfigName != null && currentConfigName.Defined())
                            {
                                string? cn = currentConfigName.Datum;
                                if (!bCaseSensitiveDB)
                                {
                                    cn = cn.ToUpperInvariant();
                                }
                                if (!existingParents.ContainsKey(cn))
                                {
                                    existingParents.Add(cn, newInst.Reference);
                                }
                            }
                        }
                    }

                    // Design info is written only for usages that reached this point; skipped
                    // usages leave their records unchanged.
                    ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
                }
            }
        }

        /// <summary>
        /// Create-or-update of business question groups by ID. The links to questions are set later
        /// by RescanBusinessQuestionGroups.
        /// </summary>
        private void MergeBusinessQuestionGroups(ReferenceDataObjectArray? srcBusinessQuestionGroups)
        {
            if (srcBusinessQuestionGroups == null || srcBusinessQuestionGroups.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcBusinessQuestionGroups.Count; i++)
            {
                ReferenceDataObject refObj = srcBusinessQuestionGroups[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestionGroup, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("BusinessQuestionGroup");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.BusinessQuestionGroup, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Links each merged question to its groups. Each stored group ID is resolved through the
        /// mapping, which now also holds groups created in this merge. IDs that do not resolve are
        /// skipped, and AddRelation avoids adding a link that is already there.
        /// </summary>
        public void RescanBusinessQuestions(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                ReferenceDataRelationArray relations = refObj.GetRelations("Groups");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestionGroup, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "Groups", instRef);
                    }
                }
            }
        }
        /// <summary>
        /// Rule groups are keyed by TechnicalName. Two relation sets are stored, the member rules
        /// and the child groups, each as IDs from the mapping; unmapped references are dropped.
        /// </summary>
        public void AddDataQualityRuleGroups(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray ruleRefs = ms.Context.GetRefArrayValue(inst, "DataQualityRules");
                    for (int k = 0; k < ruleRefs.Count; k++)
                    {
                        ReferenceDataID ruleID = mapping.GetIDByRef(ObjectMaps.Classes.DataQualityRule, ruleRefs[k]);
                        if (!ruleID.IsEmpty)
                        {
                            refData.AddRelation("DataQualityRules", ruleID);
                        }
                    }

                    ruleRefs = ms.Context.GetRefArrayValue(inst, "ConsistsOf");
                    for (int k = 0; k < ruleRefs.Count; k++)
                    {
                        ReferenceDataID ruleID = mapping.GetIDByRef(ObjectMaps.Classes.DataQualityRuleGroup, ruleRefs[k]);
                        if (!ruleID.IsEmpty)
                        {
                            refData.AddRelation("ConsistsOf", ruleID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rules are keyed by TechnicalName, and only their parent groups are recorded as
        /// relations.
        /// </summary>
        public void AddDataQualityRules(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray parentRefs = ms.Context.GetRefArrayValue(inst, "DataQualityRuleGroups");
                    for (int k = 0; k < parentRefs.Count; k++)
                    {
                        ReferenceDataID parentID = mapping.GetIDByRef(ObjectMaps.Classes.DataQualityRuleGroup, parentRefs[k]);
                        if (!parentID.IsEmpty)
                        {
                            refData.AddRelation("DataQualityRuleGroups", parentID);
                        }
                    }
                }
            }
        }

        private void MergeDataQualityRules(ReferenceDataObjectArray? src)
        {
            if (src == null || src.Count == 0)
            {
                return;
            }

            for (int i = 0; i < src.Count; i++)
            {
                ReferenceDataObject refObj = src[i];
                AlfaInstance? newInst = null;


                // Rule IDs must not contain a Name key. This throws and aborts the whole merge,
                // and a transaction opened by MergeContent is then ended as failed.
                if (refObj.ID.ContainsKey("Name"))
                {
                    throw new Exception(String.Format(Tr.Translate(AlfaError.CONTENTMANAGER_DATA_QUALITY_RULE_NAME_FORBIDDEN), "Name"));
                }

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DataQualityRule, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("DataQualityRule");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.DataQualityRule, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }

        /// <summary>
        /// Same Name check and create-or-update as for rules, under the DataQualityRuleGroup class.
        /// </summary>
        private void MergeDataQualityRuleGroups(ReferenceDataObjectArray? src)
        {
            if (src == null || src.Count == 0)
            {
                return;
            }

            for (int i = 0; i < src.Count; i++)
            {
                ReferenceDataObject refObj = src[i];
                AlfaInstance? newInst = null;


                if (refObj.ID.ContainsKey("Name"))
                {
                    throw new Exception(String.Format(Tr.Translate(AlfaError.CONTENTMANAGER_DATA_QUALITY_RULE_GROUP_NAME_FORBIDDEN), "Name"));
                }

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DataQualityRuleGroup, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("DataQualityRuleGroup");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.DataQualityRuleGroup, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Restores each rule's links to its parent groups by resolving the stored group IDs; IDs
        /// that do not resolve are skipped.
        /// </summary>
        public void RescanDataQualityRules(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                // for the parents
                ReferenceDataRelationArray relations = refObj.GetRelations("DataQualityRuleGroups");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataQualityRuleGroup, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "DataQualityRuleGroups", instRef);
                    }
                }
            }
        }

        /// <summary>
        /// Restores each group's links to its member questions, the counterpart of
        /// RescanBusinessQuestions, which sets the links from the question side.
        /// </summary>
        public void RescanBusinessQuestionGroups(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                // for the children
                ReferenceDataRelationArray relations = refObj.GetRelations("BusinessQuestions");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestion, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "BusinessQuestions", instRef);
                    }
                }
            }
        }

        /// <summary>
        /// Restores two kinds of link per group: member rules and child groups through ConsistsOf.
        /// Both resolve IDs through the mapping after every class has been merged.
        /// </summary>
        public void RescanDataQualityRuleGroups(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                // for the children
                ReferenceDataRelationArray relations = refObj.GetRelations("DataQualityRules");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataQualityRule, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "DataQualityRules", instRef);
                    }
                }

                // for the children
                relations = refObj.GetRelations("ConsistsOf");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataQualityRuleGroup, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "ConsistsOf", instRef);
                    }
                }
            }
        }
        /// <summary>
        /// Like the one-argument overload, but it also stores the group's actions that are not in
        /// selectedDARefs. For a group with actions {A, B, C} and {B} selected, only A and C are
        /// added here; B is expected to be added by the caller.
        /// </summary>
        public void AddDataActionGroups(AlfaRefArray dagRefs, AlfaRefArray selectedDARefs)
        {
            AlfaInstRefArray instances = GetInstances(dagRefs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray daRefs = ms.Context.GetRefArrayValue(inst, "DataActions");
                    IEnumerable<AlfaReference> actionRefsNotSelected = daRefs.Except(selectedDARefs);
                    // The actions are added before the relation loop, but the relation IDs come
                    // from the mapping, not from content, so this order does not change the
                    // relations.
                    AddDataActions(new AlfaRefArray(actionRefsNotSelected));

                    for (int k = 0; k < daRefs.Count; k++)
                    {
                        ReferenceDataID actID = mapping.GetIDByRef(ObjectMaps.Classes.DataAction, daRefs[k]);
                        if (!actID.IsEmpty)
                        {
                            refData.AddRelation("DataActions", actID);
                        }
                    }

                    daRefs = ms.Context.GetRefArrayValue(inst, "ConsistsOf");
                    for (int k = 0; k < daRefs.Count; k++)
                    {
                        ReferenceDataID ruleID = mapping.GetIDByRef(ObjectMaps.Classes.DataActionGroup, daRefs[k]);
                        if (!ruleID.IsEmpty)
                        {
                            refData.AddRelation("ConsistsOf", ruleID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads groups without pulling in their actions. ReadFromDatabase uses it, since it reads
        /// all actions in a block of its own.
        /// </summary>
        public void AddDataActionGroups(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the relations 
                    AlfaRefArray daRefs = ms.Context.GetRefArrayValue(inst, "DataActions");
                    for (int k = 0; k < daRefs.Count; k++)
                    {
                        ReferenceDataID actID = mapping.GetIDByRef(ObjectMaps.Classes.DataAction, daRefs[k]);
                        if (!actID.IsEmpty)
                        {
                            refData.AddRelation("DataActions", actID);
                        }
                    }

                    daRefs = ms.Context.GetRefArrayValue(inst, "ConsistsOf");
                    for (int k = 0; k < daRefs.Count; k++)
                    {
                        ReferenceDataID ruleID = mapping.GetIDByRef(ObjectMaps.Classes.DataActionGroup, daRefs[k]);
                        if (!ruleID.IsEmpty)
                        {
                            refData.AddRelation("ConsistsOf", ruleID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Actions are keyed by TechnicalName and skipped when already stored, so group and rule
        /// readers can pass overlapping sets safely. Parent groups are kept as relations.
        /// </summary>
        public void AddDataActions(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataID refID = new ReferenceDataID();
                    refID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    if (FindByID(ObjectMaps.Classes.DataAction.ToString(), refID) == null)
                    {

                        ReferenceDataObject refData = new ReferenceDataObject();
                        refData.ID.Add(refID);
                        refData.GetFromInstance(inst);
                        Add(refData);

                        // get the relations 
                        AlfaRefArray groupRefs = ms.Context.GetRefArrayValue(inst, "DataActionGroups");
                        for (int j = 0; j < groupRefs.Count; j++)
                        {
                            ReferenceDataID groupID = mapping.GetIDByRef(ObjectMaps.Classes.DataActionGroup, groupRefs[j]);
                            if (!groupID.IsEmpty)
                            {
                                refData.AddRelation("DataActionGroups", groupID);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Besides the rule itself, this pulls in the actions its details use, except those in
        /// selectedDARefs. Each detail is stored as a DataActionRuleDetail sub-object keyed by its
        /// action's TechnicalName, which RescanDataActionRules later uses to find the action again.
        /// </summary>
        public void AddDataActionRules(AlfaRefArray refs, AlfaRefArray selectedDARefs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get the actions for the rule and add if they do not exist
                    IEnumerable<AlfaReference> actionRefsNotSelected = GetDataActionsForRule(inst.Reference).Except(selectedDARefs);
                    AddDataActions(new AlfaRefArray(actionRefsNotSelected));


                    // Each entry maps a detail reference to its action's technical name, so a
                    // detail whose action is missing from the join does not appear.
                    Dictionary<AlfaReference, string> ruleDetails = GetDataActionRuleDetails(inst.Reference);
                    foreach (var ruleDetail in ruleDetails)
                    {
                        //get the rule detail properties
                        var actionReference = ruleDetail.Key;
                        AlfaInstance? detail = ms.GetInstance(actionReference);
                        if (detail != null)
                        {
                            ReferenceDataObject refDataSub = new ReferenceDataObject();
                            refDataSub.ClassName = ObjectMaps.Classes.DataActionRuleDetail.ToString();
                            refDataSub.ID.Add("TechnicalName", ruleDetail.Value);
                            refDataSub.GetFromInstance(detail);
                            refData.SubObjects.Add(refDataSub);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Joins detail to rule to action, using the class names upper-cased as table names, and
        /// returns one action reference per detail row. An action used by two details of one rule
        /// therefore appears twice.
        /// </summary>
        private AlfaRefArray GetDataActionsForRule(AlfaReference ruleRef)
        {
            StringBuilder query = new StringBuilder();
            query.Append(@$"SELECT DA.REFSTR FROM {ObjectMaps.Classes.DataActionRuleDetail.ToString().ToUpperInvariant()} DARD");
            query.Append(@$" JOIN {ObjectMaps.Classes.DataActionRule.ToString().ToUpperInvariant()} DAR ON DARD.A_RULE = DAR.REFSTR");
            query.Append(@$" JOIN {ObjectMaps.Classes.DataAction.ToString().ToUpperInvariant()} DA ON DARD.ACTION = DA.REFSTR");
            query.Append(@$" WHERE DAR.REFSTR = '{ruleRef.ToString()}'");
            AlfaDataSet ruleDetailsDataSet = ms.GetDataSetSql(query.ToString());
            var actionRefs = new AlfaRefArray();
            for (int i = 0; i < ruleDetailsDataSet.Count; i++)
            {
                var actionRef = ruleDetailsDataSet.GetReference(i, "REFSTR");
                actionRefs.Add(actionRef);
            }
            return actionRefs;
        }
        /// <summary>
        /// Returns each detail of the rule with the TechnicalName of its action. A detail without a
        /// matching action row is left out by the inner join.
        /// </summary>
        private Dictionary<AlfaReference, string> GetDataActionRuleDetails(AlfaReference ruleRef)
        {
            StringBuilder query = new StringBuilder();
            query.Append(@$"SELECT DRED.REFSTR, DA.TECHNICALNAME FROM {ObjectMaps.Classes.DataActionRuleDetail.ToString().ToUpperInvariant()} DRED");
            query.Append(@$" JOIN {ObjectMaps.Classes.DataAction.ToString().ToUpperInvariant()} DA ON DRED.ACTION = DA.REFSTR");
            query.Append(@$" WHERE A_RULE = '{ruleRef.ToString()}'");
            AlfaDataSet ruleDetailsDataSet = ms.GetDataSetSql(query.ToString());
            var details = new Dictionary<AlfaReference, string>();
            for (int i = 0; i < ruleDetailsDataSet.Count; i++)
            {
                var detailRef = ruleDetailsDataSet.GetReference(i, "REFSTR");
                string actionTechName = ruleDetailsDataSet.GetString(i, "TECHNICALNAME");
                details.Add(detailRef, actionTechName);
            }
            return details;
        }
        /// <summary>
        /// Same as the two-argument overload but without pulling in actions; the actions are read
        /// in their own block.
        /// </summary>
        public void AddDataActionRules(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("TechnicalName", ms.Context.GetStrValue(inst, "TechnicalName", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    Dictionary<AlfaReference, string> ruleDetails = GetDataActionRuleDetails(inst.Reference);
                    foreach (var ruleDetail in ruleDetails)
                    {
                        //get the rule detail properties
                        var actionReference = ruleDetail.Key;
                        AlfaInstance? detail = ms.GetInstance(actionReference);
                        if (detail != null)
                        {
                            ReferenceDataObject refDataSub = new ReferenceDataObject();
                            refDataSub.ClassName = ObjectMaps.Classes.DataActionRuleDetail.ToString();
                            refDataSub.ID.Add("TechnicalName", ruleDetail.Value);
                            refDataSub.GetFromInstance(detail);
                            refData.SubObjects.Add(refDataSub);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data actions must be identified without a Name key. This throws on the first offending
        /// object and aborts the whole merge.
        /// </summary>
        private void MergeDataActions(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }

            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;


                if (refObj.ID.ContainsKey("Name"))
                {
                    throw new Exception(String.Format(Tr.Translate(AlfaError.CONTENTMANAGER_DATA_ACTION_NAME_FORBIDDEN), "Name"));
                }

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DataAction, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("DataAction");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.DataAction, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }

        /// <summary>
        /// Restores each action's links to its parent groups, the counterpart of the DataActions
        /// links set from the group side.
        /// </summary>
        public void RescanDataActions(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                // for the parents
                ReferenceDataRelationArray relations = refObj.GetRelations("DataActionGroups");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataActionGroup, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "DataActionGroups", instRef);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike actions and rules, data action groups are not checked for a Name key before the
        /// create-or-update.
        /// </summary>
        private void MergeDataActionGroups(ReferenceDataObjectArray? src)
        {
            if (src == null || src.Count == 0)
            {
                return;
            }

            for (int i = 0; i < src.Count; i++)
            {
                ReferenceDataObject refObj = src[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DataActionGroup, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("DataActionGroup");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.DataActionGroup, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }

        /// <summary>
        /// Restores each group's links to its actions and to its child groups, resolving IDs in the
        /// DataAction and DataActionGroup mappings.
        /// </summary>
        public void RescanDataActionGroups(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference instRef;

                // for the actions
                ReferenceDataRelationArray relations = refObj.GetRelations("DataActions");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataAction, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "DataActions", instRef);
                    }
                }

                // for the children
                relations = refObj.GetRelations("ConsistsOf");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DataActionGroup, relations[j].ID);
                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(instRef))
                    {
                        this.AddRelation(refObj.Reference, "ConsistsOf", instRef);
                    }
                }
            }
        }

        /// <summary>
        /// Create-or-update of rules only. Their details are replaced later in
        /// RescanDataActionRules.
        /// </summary>
        private void MergeDataActionRules(ReferenceDataObjectArray? src)
        {
            if (src == null || src.Count == 0)
            {
                return;
            }

            for (int i = 0; i < src.Count; i++)
            {
                ReferenceDataObject refObj = src[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DataActionRule, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("DataActionRule");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.DataActionRule, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Replaces each rule's details. All details whose Rule is this rule are deleted, then one
        /// is created per sub-object with Rule set. Action is set only when the sub-object's ID
        /// resolves in the DataAction mapping. The rescan runs after MergeDataActions, so actions
        /// created in this merge are found.
        /// </summary>
        public void RescanDataActionRules(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                // delete all existing rule details
                AlfaSql ruleSql = new AlfaSql(ObjectMaps.Classes.DataActionRuleDetail.ToString(), "");
                // The filter compares the Rule property with the rule's reference written as a
                // literal string.
                ruleSql.Where = "(AND Rule = '" + refObj.Reference.ToString() + "')";
                AlfaRefArray ruleInstances = ms.GetDataSet(ruleSql).GetRowsReferences();
                if (ruleInstances.Count > 0)
                {
                    ms.DeleteInstances(ruleInstances);
                }
                // and create new ones
                for (int c = 0; c < refObj.SubObjects.Count; c++)
                {
                    ReferenceDataObject refDataSub = refObj.SubObjects[c];
                    AlfaInstance? newInst = ms.Context.CreateInstance(ObjectMaps.Classes.DataActionRuleDetail.ToString());
                    refDataSub.PutIntoInstance(newInst);
                    newInst.PutValue("Rule", refObj.Reference);

                    QuanoLix.AlfaReference actionRef = mapping.GetRefByID(ObjectMaps.Classes.DataAction, refDataSub.ID);
                    if (actionRef != null && !actionRef.IsEmpty)
                        newInst.PutValue("Action", actionRef);
                }
            }
        }

        /// <summary>
        /// Stores each theme keyed by Name with a tree of sub-objects: style groups, then styles,
        /// then attributes, then one attribute value each. The tree is walked on the theme
        /// manager's loaded copy of the theme, and any node whose instance is missing from the
        /// context is skipped together with everything below it.
        /// </summary>
        public void AddUIThemes(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    string themeName = ms.Context.GetStrValue(inst, "Name", false);
                    refData.ID.Add("Name", themeName);
                    refData.GetFromInstance(inst);
                    Add(refData);

                    foreach (var themeStyleGroup in ms.ThemeManager.GetTheme(themeName).UIThemeStyleGroups)
                    {
                        AddUIStyleGroup(refData, themeStyleGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Style group IDs are the bare group name.
        /// </summary>
        private void AddUIStyleGroup(ReferenceDataObject themeRefObj, UIStyleGroup styleGroup)
        {
            AlfaInstance? styleGroupInst = ms.Context.GetInstance(styleGroup.Reference);
            if (styleGroupInst == null)
                return;

            ReferenceDataObject refData = new ReferenceDataObject();
            refData.ClassName = ObjectMaps.Classes.ALFA_UI_STYLEGROUP.ToString();

            refData.ID.Add("Name", styleGroup.Name);
            refData.GetFromInstance(styleGroupInst);
            themeRefObj.SubObjects.Add(refData);

            foreach (var style in styleGroup.UIStyles)
            {
                AddUIStyle(refData, style, styleGroup.Name);
            }
        }

        /// <summary>
        /// Style IDs combine group and style names. Style Title in group Header, for example, gets
        /// Header_Title, so styles with the same name in different groups stay distinct.
        /// </summary>
        private void AddUIStyle(ReferenceDataObject styleGroupRefObj, UIStyle style, string styleGroupName)
        {
            AlfaInstance? styleInst = ms.Context.GetInstance(style.Reference);
            if (styleInst == null)
                return;

            ReferenceDataObject refData = new ReferenceDataObject();
            refData.ClassName = ObjectMaps.Classes.ALFA_UI_STYLE.ToString();
            refData.ID.Add("Name", styleGroupName + "_" + style.Name);
            refData.GetFromInstance(styleInst);
            styleGroupRefObj.SubObjects.Add(refData);

            foreach (var styleAttribute in style.UIStyleAttributes)
            {
                AddUIStyleAttributes(refData, styleAttribute, styleGroupName, style.Name);
            }
        }

        /// <summary>
        /// Attribute IDs extend the style ID; attribute Color of that style gets
        /// Header_Title_Color.
        /// </summary>
        private void AddUIStyleAttributes(ReferenceDataObject styleRefObj, UIStyleAttribute styleAttr, string styleGroupName, string styleName)
        {
            AlfaInstance? styleAttrInst = ms.Context.GetInstance(styleAttr.Reference);
            if (styleAttrInst == null)
                return;

            ReferenceDataObject refData = new ReferenceDataObject();
            refData.ClassName = ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTE.ToString();
            refData.ID.Add("Name", styleGroupName + "_" + styleName + "_" + styleAttr.Name);
            refData.GetFromInstance(styleAttrInst);
            styleRefObj.SubObjects.Add(refData);

            AddUIStyleAttributeValues(refData, styleAttr, styleGroupName, styleName);
        }

        /// <summary>
        /// An attribute holds at most one value, and its ID is the attribute ID plus _Value, for
        /// example Header_Title_Color_Value. A null value or a missing instance adds nothing.
        /// </summary>
        private void AddUIStyleAttributeValues(ReferenceDataObject styleAttrRefObj, UIStyleAttribute styleAttr, string styleGroupName, string styleName)
        {
            if (styleAttr.StyleAttributeValue == null)
                return;
            AlfaInstance? styleAttrValueInst = ms.Context.GetInstance(styleAttr.StyleAttributeValue.Reference);
            if (styleAttrValueInst == null)
                return;

            ReferenceDataObject refData = new ReferenceDataObject();
            refData.ClassName = ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTEVALUE.ToString();
            refData.ID.Add("Name", $"{styleGroupName}_{styleName}_{styleAttr.Name}_Value");
            refData.GetFromInstance(styleAttrValueInst);
            styleAttrRefObj.SubObjects.Add(refData);
        }

        /// <summary>
        /// Merges the theme itself with the usual create-or-update, then rebuilds its style tree. A
        /// theme whose update is refused is skipped together with its whole tree.
        /// </summary>
        private void MergeUIThemes(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
                return;

            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;
                AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_UI_THEME, refObj.ID);

                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ALFA_UI_THEME.ToString());
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.ALFA_UI_THEME, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }

                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);

                // Every attribute value linked to this theme is deleted before the tree is walked,
                // because the walk always creates new values. Values of other themes are not
                // touched.
                DeleteStyleAttributeValues(instRef);
                MergeUIStyleGroupsForTheme(refObj, instRef);
            }
        }

        private void MergeUIStyleGroupsForTheme(ReferenceDataObject srcObj, AlfaReference themeRef)
        {
            // for the children
            foreach (var styleGroup in srcObj.SubObjects)
            {
                MergeUIStyleGroupForTheme(styleGroup, themeRef);
            }
        }

        /// <summary>
        /// A style group is created only when its ID is unmapped; an existing group is left
        /// unchanged. Either way its styles are processed under the resolved reference.
        /// </summary>
        private void MergeUIStyleGroupForTheme(ReferenceDataObject srcObj, AlfaReference themeRef)
        {
            AlfaInstance? newInst = null;
            AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_UI_STYLEGROUP, srcObj.ID);
            if (instRef.IsEmpty)
            {
                newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ALFA_UI_STYLEGROUP.ToString());
                instRef = newInst.Reference;
                srcObj.Reference = instRef;
                mapping.Add(ObjectMaps.Classes.ALFA_UI_STYLEGROUP, instRef, srcObj.ID);
                srcObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, srcObj.DesignInfo);


            }
            MergeUIStylesForTheme(srcObj, instRef, themeRef);
        }

        private void MergeUIStylesForTheme(ReferenceDataObject srcObj, AlfaReference styleGroupRef, AlfaReference themeRef)
        {
            // for the children
            foreach (var style in srcObj.SubObjects)
            {
                MergeUIStyleForTheme(style, styleGroupRef, themeRef);
            }
        }

        /// <summary>
        /// New styles are created linked to their group through STYLEGROUP. Existing styles are not
        /// updated, but their attributes are still walked.
        /// </summary>
        private void MergeUIStyleForTheme(ReferenceDataObject srcObj, AlfaReference styleGroupRef, AlfaReference themeRef)
        {
            AlfaInstance? newInst = null;
            AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_UI_STYLE, srcObj.ID);
            if (instRef.IsEmpty)
            {
                newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ALFA_UI_STYLE.ToString());
                instRef = newInst.Reference;
                srcObj.Reference = instRef;
                mapping.Add(ObjectMaps.Classes.ALFA_UI_STYLE, instRef, srcObj.ID);
                srcObj.PutIntoInstance(newInst);
                newInst.PutValue("STYLEGROUP", styleGroupRef);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, srcObj.DesignInfo);


            }
            MergeUIStyleAttributesForTheme(srcObj, instRef, themeRef);
        }

        private void MergeUIStyleAttributesForTheme(ReferenceDataObject styleRefObj, AlfaReference styleRef, AlfaReference themeRef)
        {
            // for the children
            foreach (var styleAttribute in styleRefObj.SubObjects)
            {
                MergeUIStyleAttributeForTheme(styleAttribute, styleRef, themeRef);
            }
        }

        /// <summary>
        /// New attributes are linked to their style through STYLE, and existing ones are left
        /// unchanged before their values are processed.
        /// </summary>
        private void MergeUIStyleAttributeForTheme(ReferenceDataObject srcObj, AlfaReference styleRef, AlfaReference themeRef)
        {
            AlfaInstance? newInst = null;
            AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTE, srcObj.ID);
            if (instRef.IsEmpty)
            {
                newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTE.ToString());
                instRef = newInst.Reference;
                srcObj.Reference = instRef;
                mapping.Add(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTE, instRef, srcObj.ID);
                srcObj.PutIntoInstance(newInst);
                newInst.PutValue("STYLE", styleRef);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, srcObj.DesignInfo);

            }
            MergeUIStyleAttributeValuesForTheme(srcObj, instRef, themeRef);
        }

        private void MergeUIStyleAttributeValuesForTheme(ReferenceDataObject styleAttributeRefObj, AlfaReference styleAttrRef, AlfaReference themeRef)
        {
            // for the children
            foreach (var styleAttributeValue in styleAttributeRefObj.SubObjects)
            {
                MergeUIStyleAttributeValueForTheme(styleAttributeValue, styleAttrRef, themeRef);
            }
        }

        private void DeleteStyleAttributeValues(AlfaReference themeRef)
        {
            AlfaSql themeSql = new AlfaSql(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTEVALUE.ToString(), "");
            themeSql.Where = "(AND Theme = '" + themeRef.ToString() + "')";
            AlfaRefArray styleAttributeValueInstances = ms.GetDataSet(themeSql).GetRowsReferences();
            if (styleAttributeValueInstances.Count > 0)
            {
                ms.DeleteInstances(styleAttributeValueInstances);
            }
        }
        /// <summary>
        /// Always creates a new value, linked to both its attribute and the theme, and registers it
        /// in the mapping. The deletion done earlier for the theme keeps repeated merges from
        /// piling up values.
        /// </summary>
        private void MergeUIStyleAttributeValueForTheme(ReferenceDataObject srcObj, AlfaReference styleAttrRef, AlfaReference themeRef)
        {
            AlfaReference instRef = new AlfaReference();
            AlfaInstance? newInst = null;
            newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTEVALUE.ToString());
            instRef = newInst.Reference;
            srcObj.Reference = instRef;
            mapping.Add(ObjectMaps.Classes.ALFA_UI_STYLEATTRIBUTEVALUE, instRef, srcObj.ID);
            srcObj.PutIntoInstance(newInst);
            newInst.PutValue("STYLEATTRIBUTE", styleAttrRef);
            newInst.PutValue("THEME", themeRef);
            ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, srcObj.DesignInfo);
        }

        /// <summary>
        /// Income types are keyed by Name with no relations, the same shape as cost types.
        /// </summary>
        public void AddIncomeTypes(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Create-or-update of income types by Name. Class configurations link to them later, in
        /// RescanClassConfigurations.
        /// </summary>
        private void MergeIncomeTypes(ReferenceDataObjectArray? srcIncomeTypes)
        {
            if (srcIncomeTypes == null || srcIncomeTypes.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcIncomeTypes.Count; i++)
            {
                ReferenceDataObject refObj = srcIncomeTypes[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.IncomeType, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("IncomeType");
                    instRef = newInst.Reference;
                    refObj.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.IncomeType, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }

        /// <summary>
        /// Role types are keyed by Name with no relations. Class configurations refer to them
        /// through DefaultRoleType and through their role type configs.
        /// </summary>
        public void AddRoles(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Create-or-update under RoleType. The new reference is registered in the mapping, which
        /// is where the class configuration rescan looks it up.
        /// </summary>
        private void MergeRoles(ReferenceDataObjectArray? srcRoles)
        {
            if (srcRoles == null || srcRoles.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcRoles.Count; i++)
            {
                ReferenceDataObject refObj = srcRoles[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.RoleType, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("RoleType");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.RoleType, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Evaluations are keyed by Name and skipped when one with the same name is already stored.
        /// Each keeps its Indicators and UserProfiles as relation IDs, and its indicator types are
        /// added as separate objects.
        /// </summary>
        public void AddEvaluations(AlfaRefArray evalTypes)
        {
            AlfaInstRefArray instances = GetInstances(evalTypes);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    ReferenceDataID refID = new ReferenceDataID("Name", name);
                    ReferenceDataObject? refObj = FindByID(ObjectMaps.Classes.EvaluationType.ToString(), refID);
                    if (refObj == null)
                    {
                        refObj = new ReferenceDataObject(refID);
                        refObj.GetFromInstance(inst);
                        Add(refObj);

                        // get the indicators
                        AlfaRefArray refIndTypes = ms.Context.GetRefArrayValue(inst, "Indicators");
                        for (int k = 0; k < refIndTypes.Count; k++)
                        {
                            ReferenceDataID indID = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, refIndTypes[k]);
                            if (!indID.IsEmpty)
                            {
                                refObj.AddRelation("Indicators", indID);
                            }
                        }

                        if (refIndTypes.Count > 0)
                        {
                            // Called after Add, because AddIndicators reads the evaluation's Name
                            // from its ID to build the indicator IDs.
                            AddIndicators(refObj, refIndTypes);
                        }

                        refIndTypes = ms.Context.GetRefArrayValue(inst, "UserProfiles");
                        for (int k = 0; k < refIndTypes.Count; k++)
                        {
                            ReferenceDataID indID = mapping.GetIDByRef(ObjectMaps.Classes.ALFA_USERPROFILE, refIndTypes[k]);
                            if (!indID.IsEmpty)
                            {
                                refObj.AddRelation("UserProfiles", indID);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Indicator IDs pair the indicator name with its evaluation's name, so indicators with the
        /// same name under different evaluations stay distinct. Each indicator's computation rules
        /// become sub-objects, and the indicator types each rule refers to are kept as relations.
        /// </summary>
        public void AddIndicators(ReferenceDataObject evalObj, AlfaRefArray indRefs)
        {
            AlfaInstRefArray instances = GetInstances(indRefs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string evalName = evalObj.ID["Name"];
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    // For indicator Cost under evaluation Risk, the ID is IndicatorType=Cost,
                    // EvaluationType=Risk. MergeEvaluations reads the second entry as the
                    // evaluation name.
                    ReferenceDataID refID = new ReferenceDataID(new IDEntry("IndicatorType", name), new IDEntry("EvaluationType", evalName));
                    ReferenceDataObject? refObj = FindByID(ObjectMaps.Classes.IndicatorType.ToString(), refID);
                    if (refObj == null)
                    {
                        refObj = new ReferenceDataObject(refID);
                        refObj.GetFromInstance(inst);
                        Add(refObj);

                        // get the computations
                        AlfaRefArray refCompTypes = ms.Context.GetRefArrayValue(inst, "ComputationRules");
                        AlfaInstRefArray compInstances = GetInstances(refCompTypes);
                        for (int j = 0; j < compInstances.Count; j++)
                        {
                            AlfaInstance? compInst = compInstances[j].Instance;
                            if (compInst != null)
                            {
                                ReferenceDataObject refObjSub = new ReferenceDataObject();
                                refObjSub.ClassName = ObjectMaps.Classes.IndicatorTypeComputationRule.ToString();
                                refObjSub.ID.Add("Name", ms.Context.GetStrValue(compInst, "Name", false));
                                refObjSub.GetFromInstance(compInst);
                                refObj.SubObjects.Add(refObjSub);

                                AlfaRefArray indTypes = ms.Context.GetRefArrayValue(compInst, "IndicatorTypes");
                                for (int k = 0; k < indTypes.Count; k++)
                                {
                                    ReferenceDataID indID = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, indTypes[k]);
                                    if (!indID.IsEmpty)
                                    {
                                        refObjSub.AddRelation("IndicatorTypes", indID);
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// First merges the evaluation types and records each one's reference by Name. Then merges
        /// the indicator types: a new indicator is created only when its evaluation can be found,
        /// and is linked to it both ways. Existing indicators are updated without that lookup.
        /// </summary>
        private void MergeEvaluations(ReferenceDataObjectArray? srcEvalTypes, ReferenceDataObjectArray? srcIndTypes)
        {
            Dictionary<string, AlfaReference> evalDict = new Dictionary<string, AlfaReference>();
            bool bLoadedEval = false;

            if (srcEvalTypes != null)
            {
                for (int i = 0; i < srcEvalTypes.Count; i++)
                {
                    ReferenceDataObject refObj = srcEvalTypes[i];
                    AlfaInstance? newInst = null;

                    QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.EvaluationType, refObj.ID);
                    if (instRef.IsEmpty)
                    {
                        newInst = ms.Context.CreateInstance("EvaluationType");
                        instRef = newInst.Reference;
                        mapping.Add(ObjectMaps.Classes.EvaluationType, instRef, refObj.ID);
                    }
                    else
                    {
                        ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                        if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                            continue; // not allowed to update this instance
                        refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                        newInst = ms.GetInstanceForUpdate(instRef);
                    }
                    // Only evaluations that were created or updated land in the dictionary; a
                    // refused one is skipped above, so its new indicators fall back to the
                    // database lookup.
                    evalDict[refObj.ID["Name"]] = instRef;
                    refObj.PutIntoInstance(newInst);
                    ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
                }
            }

            if (srcIndTypes != null)
            {
                for (int i = 0; i < srcIndTypes.Count; i++)
                {
                    ReferenceDataObject refObj = srcIndTypes[i];
                    AlfaInstance? newInst = null;

                    QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, refObj.ID);
                    if (instRef.IsEmpty)
                    {
                        // find the evaluation
                        QuanoLix.AlfaReference evalRef;
                        // The cast exposes the ID's entries by position, and position 1 holds the
                        // evaluation name in the order AddIndicators builds.
                        if (!evalDict.TryGetValue(((NameValueCollection)refObj.ID)[1], out evalRef))
                        {
                            // Loads every evaluation type from the database at most once per call.
                            // The names are upper-cased when the indicator ID ignores case, so
                            // they match the IDs being looked up.
                            if (!bLoadedEval)
                            {
                                bLoadedEval = true;
                                // not found among the current - check the database
                                string query = "SELECT REFSTR,NAME FROM EVALUATIONTYPE";
                                AlfaDataSet defaultViewsData = ms.GetDataSetSql(query);
                                for (int d = 0; d < defaultViewsData.Count; d++)
                                {
                                    AlfaReference reference = defaultViewsData.GetReference(d, "REFSTR");
                                    string? name = defaultViewsData.GetString(d, "NAME");
                                    if (!String.IsNullOrEmpty(name))
                                    {
                                        if (!refObj.ID.CaseSensitive)
                                        {
                                            name = name.ToUpperInvariant();
                                        }
                                        evalDict[name] = reference;
                                    }
                                }
                            }

                            if (!evalDict.TryGetValue(((NameValueCollection)refObj.ID)[1], out evalRef))
                            {
                                // The indicator is skipped with a warning that gives the
                                // evaluation name (position 1) and the indicator name (position
                                // 0). The rest of the merge goes on.
                                LogHelper.WriteWarning(LogSubjects.Import, String.Format(Tr.Translate("Evaluation Type '{0}' not found. The indicator type '{1}' will not be created."), ((NameValueCollection)refObj.ID)[1], ((NameValueCollection)refObj.ID)[0]));
                                continue;
                            }
                        }

                        newInst = ms.Context.CreateInstance("IndicatorType");
                        instRef = newInst.Reference;
                        refObj.Reference = newInst.Reference;
                        mapping.Add(ObjectMaps.Classes.IndicatorType, refObj.Reference, refObj.ID);

                        if (!QuanoLix.AlfaReference.IsNullOrEmpty(evalRef))
                        {
                            // set the refer to the eval
                            newInst.PutValue("EvaluationType", evalRef);
                            // Sets both sides of the link at once: the indicator's EvaluationType
                            // and the evaluation's Indicators list.
                            ms.Context.AddRelation(evalRef, "Indicators", newInst.Reference);
                        }
                    }
                    else
                    {
                        ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                        if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                            continue; // not allowed to update this instance
                        refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                        newInst = ms.GetInstanceForUpdate(instRef);
                    }
                    refObj.PutIntoInstance(newInst);
                    ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
                }
            }
        }
        /// <summary>
        /// Links each indicator back to its evaluation and each evaluation to its user profiles. It
        /// then rebuilds computation rules: all rules based on an indicator are deleted and
        /// recreated from its sub-objects. IDs that do not resolve yield empty references, which
        /// AddRelation ignores.
        /// </summary>
        private void RescanEvaluations(ReferenceDataObjectArray? evalObjs, ReferenceDataObjectArray? indObjs)
        {
            // first the indicators
            QuanoLix.AlfaReference instRef;
            if (evalObjs != null)
            {
                for (int i = 0; i < evalObjs.Count; i++)
                {
                    ReferenceDataObject refObj = evalObjs[i];
                    ReferenceDataRelationArray relations = refObj.GetRelations("Indicators");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relations[j].ID);
                        // set the evaluation on the indicator
                        this.AddRelation(instRef, "EvaluationType", refObj.Reference);
                    }

                    relations = refObj.GetRelations("UserProfiles");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_USERPROFILE, relations[j].ID);
                        this.AddRelation(refObj.Reference, "UserProfiles", instRef);
                    }
                }
            }

            // then the computation rules
            if (indObjs != null)
            {
                for (int i = 0; i < indObjs.Count; i++)
                {
                    ReferenceDataObject refObj = indObjs[i];
                    // delete all existing computation rules
                    AlfaSql compSql = new AlfaSql(ObjectMaps.Classes.IndicatorTypeComputationRule.ToString(), "");
                    // Selects the computation rules whose BaseIndicatorType contains this
                    // indicator, so only that indicator's rules are deleted.
                    compSql.Where = "BaseIndicatorType CONTAINS " + refObj.Reference.ToSqlString();
                    AlfaRefArray compInstances = ms.GetDataSet(compSql).GetRowsReferences();
                    if (compInstances.Count > 0)
                    {
                        ms.DeleteInstances(compInstances);
                    }
                    // and create new ones
                    for (int c = 0; c < refObj.SubObjects.Count; c++)
                    {
                        ReferenceDataObject refObjSub = refObj.SubObjects[c];
                        AlfaInstance? newInst = ms.Context.CreateInstance(ObjectMaps.Classes.IndicatorTypeComputationRule.ToString());
                        refObjSub.PutIntoInstance(newInst);
                        // The rule's base is the indicator being rebuilt; its other IndicatorTypes
                        // relations are resolved below.
                        this.AddRelation(newInst.Reference, "BaseIndicatorType", refObj.Reference);

                        // add all the referred indicator types
                        ReferenceDataRelationArray relations = refObjSub.Relations.GetRelations("IndicatorTypes");
                        for (int j = 0; j < relations.Count; j++)
                        {
                            instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relations[j].ID);
                            this.AddRelation(newInst.Reference, "IndicatorTypes", instRef);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Portfolio axes can point to objects of different classes. Each axis relation therefore
        /// stores the target's ID plus a ClassName entry taken from the model, and axes whose
        /// target has no mapped ID are dropped. User profiles are kept as plain relation IDs.
        /// </summary>
        public void AddITPortfolios(AlfaRefArray srcPortfolios)
        {
            AlfaInstRefArray instances = GetInstances(srcPortfolios);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // add the heatmap properties
                    QuanoLix.AlfaReference refID = ms.Context.GetRefValue(inst, "XAxis");
                    if (!refID.IsEmpty)
                    {
                        // find out the class 
                        string className = ms.GetClassName(refID);
                        // Looked up without a class, because the axis target's class is only known
                        // from the model.
                        ReferenceDataID id = mapping.GetIDByRef(refID);
                        if (!id.IsEmpty)
                        {
                            ReferenceDataID refDataId = new ReferenceDataID(id);
                            refDataId.Add("ClassName", className);
                            refData.AddRelation("XAxis", refDataId);
                        }
                    }
                    refID = ms.Context.GetRefValue(inst, "YAxis");
                    if (!refID.IsEmpty)
                    {
                        // find out the class 
                        string className = ms.GetClassName(refID);
                        ReferenceDataID id = mapping.GetIDByRef(refID);
                        if (!id.IsEmpty)
                        {
                            ReferenceDataID refDataId = new ReferenceDataID(id);
                            refDataId.Add("ClassName", className);
                            refData.AddRelation("YAxis", refDataId);
                        }
                    }
                    refID = ms.Context.GetRefValue(inst, "ZAxis");
                    if (!refID.IsEmpty)
                    {
                        // find out the class 
                        string className = ms.GetClassName(refID);
                        ReferenceDataID id = mapping.GetIDByRef(refID);
                        if (!id.IsEmpty)
                        {
                            ReferenceDataID refDataId = new ReferenceDataID(id);
                            refDataId.Add("ClassName", className);
                            refData.AddRelation("ZAxis", refDataId);
                        }
                    }

                    AlfaRefArray refIndTypes = ms.Context.GetRefArrayValue(inst, "UserProfiles");
                    for (int k = 0; k < refIndTypes.Count; k++)
                    {
                        ReferenceDataID indID = mapping.GetIDByRef(ObjectMaps.Classes.ALFA_USERPROFILE, refIndTypes[k]);
                        if (!indID.IsEmpty)
                        {
                            refData.AddRelation("UserProfiles", indID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create-or-update of portfolios by Name. Axis and user profile links wait for
        /// RescanITPortfolios.
        /// </summary>
        private void MergeITPortfolios(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ITPortfolio, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ITPortfolio.ToString());
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ITPortfolio, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// For each axis relation, reads the stored ClassName, removes it from the relation ID so
        /// the rest matches the mapping's key, and resolves the reference in that class. The
        /// removal changes the stored relation itself, so these objects carry no ClassName entry
        /// afterwards.
        /// </summary>
        private void RescanITPortfolios(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                ReferenceDataRelation? relation = refObj.GetRelation("XAxis");
                if (relation != null)
                {
                    // get the class and remove it from the keys as it is not a property
                    string className = relation.ID["ClassName"];
                    relation.ID.Remove("ClassName");
                    if (relation != null)
                    {
                        QuanoLix.AlfaReference relationRef = mapping.GetRefByID(className, relation.ID);
                        AddRelation(refObj.Reference, "XAxis", relationRef);
                    }
                }
                relation = refObj.GetRelation("YAxis");
                if (relation != null)
                {
                    // get the class and remove it from the keys as it is not a property
                    string className = relation.ID["ClassName"];
                    relation.ID.Remove("ClassName");
                    if (relation != null)
                    {
                        QuanoLix.AlfaReference relationRef = mapping.GetRefByID(className, relation.ID);
                        AddRelation(refObj.Reference, "YAxis", relationRef);
                    }
                }
                relation = refObj.GetRelation("ZAxis");
                if (relation != null)
                {
                    // get the class and remove it from the keys as it is not a property
                    string className = relation.ID["ClassName"];
                    relation.ID.Remove("ClassName");
                    if (relation != null)
                    {
                        QuanoLix.AlfaReference relationRef = mapping.GetRefByID(className, relation.ID);
                        AddRelation(refObj.Reference, "ZAxis", relationRef);
                    }
                }


                // User profile links are resolved like the other plain relations; unresolved IDs
                // give an empty reference, which AddRelation ignores.
                ReferenceDataRelationArray relations = refObj.GetRelations("UserProfiles");
                for (int j = 0; j < relations.Count; j++)
                {
                    QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_USERPROFILE, relations[j].ID);
                    this.AddRelation(refObj.Reference, "UserProfiles", instRef);
                }
            }
        }
        /// <summary>
        /// Each scheme is keyed by Name. Its weights become PrioWeight sub-objects holding the
        /// Weight property and a Type relation made of the target's ID plus ClassName, the same
        /// pattern as portfolio axes. A weight whose type has no mapped ID is still stored, but
        /// without a Type.
        /// </summary>
        public void AddPrioritizationSchemes(AlfaRefArray srcSchemes)
        {
            AlfaInstRefArray instances = GetInstances(srcSchemes);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    // get all the detail objects
                    AlfaSql weightSql = new AlfaSql("PrioWeight", "Weight,Type", "");
                    weightSql.Where = "Scheme CONTAINS " + inst.Reference.ToSqlString();
                    AlfaDataSet prioWeightData = ms.GetDataSet(weightSql);
                    for (int j = 0; j < prioWeightData.Count; j++)
                    {
                        ReferenceDataObject refDataSub = new ReferenceDataObject();
                        refDataSub.ClassName = "PrioWeight";
                        refData.SubObjects.Add(refDataSub);

                        AlfaValue? weightData = prioWeightData.GetValue(j, "Weight");
                        if (weightData != null)
                        {
                            refDataSub.AddProperty("Weight", weightData);
                        }
                        QuanoLix.AlfaReference typeRef = prioWeightData.GetReference(j, "Type");
                        // find out the class 
                        string className = ms.GetClassName(typeRef);
                        ReferenceDataID id = mapping.GetIDByRef(typeRef);
                        if (!id.IsEmpty)
                        {
                            ReferenceDataID refDataId = new ReferenceDataID(id);
                            refDataId.Add("ClassName", className);
                            refDataSub.AddRelation("Type", refDataId);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Existing schemes lose all their weights through a direct SQL delete, because
        /// RescanPrioritizationSchemes recreates every weight from the sub-objects. A scheme whose
        /// update is refused keeps its weights.
        /// </summary>
        private void MergePrioritizationSchemes(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.PrioritizationScheme, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("PrioritizationScheme");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.PrioritizationScheme, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);

                    // all the prio weights will be recreated - delete the old ones
                    AlfaDeleteSql deleteSql = new AlfaDeleteSql("PrioWeight");
                    deleteSql.Where = "Scheme CONTAINS " + instRef.ToSqlString();
                    ms.ExecuteCommandSql(deleteSql);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Creates one weight per sub-object whose Type resolves, linking it to the scheme and the
        /// type and copying the Weight value. Sub-objects without a resolvable Type create nothing.
        /// </summary>
        private void RescanPrioritizationSchemes(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                for (int j = 0; j < refObj.SubObjects.Count; j++)
                {
                    ReferenceDataObject refObjSub = refObj.SubObjects[j];
                    QuanoLix.AlfaReference evalRef = QuanoLix.AlfaReference.Empty;
                    ReferenceDataRelation? relation = refObjSub.GetRelation("Type");
                    if (relation != null)
                    {
                        // get the class and remove it from the keys as it is not a property
                        string className = relation.ID["ClassName"];
                        relation.ID.Remove("ClassName");
                        evalRef = mapping.GetRefByID(className, relation.ID);
                    }
                    if (!evalRef.IsEmpty)
                    {
                        AlfaInstance? newInst = ms.Context.CreateInstance("PrioWeight");
                        refObjSub.PutIntoInstance(newInst);
                        this.AddRelation(newInst.Reference, "Scheme", refObj.Reference);
                        this.AddRelation(newInst.Reference, "Type", evalRef);
                        AlfaValue? weightTextData = refObjSub.GetPropertyValue("Weight");
                        if (weightTextData != null)
                        {
                            newInst.PutValue("Weight", weightTextData);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Class configurations are keyed by the pair ClassName plus Stereotype. Their links to
        /// role types, evaluation types, schemes, portfolios and diagram view items are stored as
        /// IDs, and the referenced diagram view items are added too. Role type configs become
        /// RoleTypeConfig sub-objects, holding the selected columns and a RoleType relation.
        /// </summary>
        public void AddClassConfigurations(AlfaRefArray srcClassCnfgs)
        {
            AlfaInstRefArray instances = GetInstances(srcClassCnfgs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string className = ms.Context.GetStrValue(inst, "ClassName", false);
                    string stereotype = ms.Context.GetStrValue(inst, "Stereotype", false);
                    ReferenceDataObject refObj = new ReferenceDataObject();
                    // For class Application with stereotype Service the ID is
                    // ClassName=Application, Stereotype=Service. An empty stereotype still takes
                    // part in the key.
                    refObj.ID.Add(new IDEntry("ClassName", className), new IDEntry("Stereotype", stereotype));
                    refObj.GetFromInstance(inst);
                    Add(refObj);

                    // add the relations and subobjects
                    // default role type
                    QuanoLix.AlfaReference roleRef = ms.Context.GetRefValue(inst, "DefaultRoleType");
                    ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.RoleType, roleRef);
                    if (!id.IsEmpty)
                    {
                        refObj.AddRelation("DefaultRoleType", id);
                    }
                    // evaluation types
                    AlfaRefArray refArray = ms.Context.GetRefArrayValue(inst, "EvaluationTypes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.EvaluationType, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("EvaluationTypes", id);
                        }
                    }
                    // aspect evaluation types
                    refArray = ms.Context.GetRefArrayValue(inst, "AspectEvaluationTypes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.EvaluationType, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("AspectEvaluationTypes", id);
                        }
                    }
                    // project evaluation types
                    refArray = ms.Context.GetRefArrayValue(inst, "ProjectEvaluationTypes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.EvaluationType, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("ProjectEvaluationTypes", id);
                        }
                    }
                    // time series evaluation types
                    refArray = ms.Context.GetRefArrayValue(inst, "TimeSeriesEvaluationTypes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.EvaluationType, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("TimeSeriesEvaluationTypes", id);
                        }
                    }
                    // prioritization schemes
                    refArray = ms.Context.GetRefArrayValue(inst, "PrioritizationSchemes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.PrioritizationScheme, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("PrioritizationSchemes", id);
                        }
                    }
                    // portfolios
                    refArray = ms.Context.GetRefArrayValue(inst, "ITPortfolios");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.ITPortfolio, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("ITPortfolios", id);
                        }
                    }
                    // aspect schemes
                    refArray = ms.Context.GetRefArrayValue(inst, "AspectPrioritizationSchemes");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.PrioritizationScheme, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("AspectPrioritizationSchemes", id);
                        }
                    }
                    // aspect portfolios
                    refArray = ms.Context.GetRefArrayValue(inst, "AspectPortfolios");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.ITPortfolio, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("AspectPortfolios", id);
                        }
                    }
                    // diagram view items
                    refArray = ms.Context.GetRefArrayValue(inst, "DiagramViewItems");
                    for (int j = 0; j < refArray.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.DiagramViewItem, refArray[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("DiagramViewItems", id);
                        }
                    }
                    // At this point refArray holds the DiagramViewItems references, so the items
                    // are added (skipping known names) right after their relations are recorded.
                    if (refArray.Count > 0)
                    {
                        AddDiagramViewItems(refArray);
                    }

                    // get the role type configs
                    AlfaSql configSql = new AlfaSql("RoleTypeConfig", "RoleType,PersonAvailable,PersonPlurality,OrgaUnitAvailable,OrgaUnitPlurality,AllowDuplicated,ManageTransitions,RoleTransitioningWorkflow,DisableDeletion", "");
                    configSql.Where = "ClassConfiguration CONTAINS " + inst.Reference.ToSqlString();
                    AlfaDataSet roleTypeConfigData = ms.GetDataSet(configSql);
                    for (int j = 0; j < roleTypeConfigData.Count; j++)
                    {
                        ReferenceDataObject refDataSub = new ReferenceDataObject();
                        refDataSub.ClassName = "RoleTypeConfig";
                        QuanoLix.AlfaReference typeRef = roleTypeConfigData.GetReference(j, "RoleType");
                        id = mapping.GetIDByRef(ObjectMaps.Classes.RoleType, typeRef);
                        // A config whose role type has no mapped ID is dropped entirely; it is not
                        // even added as a sub-object.
                        if (!id.IsEmpty)
                        {
                            refDataSub.AddRelation("RoleType", id);
                            refObj.SubObjects.Add(refDataSub);

                            AlfaValue? prop = roleTypeConfigData.GetValue(j, "PersonAvailable");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("PersonAvailable", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "PersonPlurality");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("PersonPlurality", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "OrgaUnitAvailable");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("OrgaUnitAvailable", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "OrgaUnitPlurality");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("OrgaUnitPlurality", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "AllowDuplicated");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("AllowDuplicated", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "ManageTransitions");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("ManageTransitions", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "RoleTransitioningWorkflow");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("RoleTransitioningWorkflow", prop);
                            }
                            prop = roleTypeConfigData.GetValue(j, "DisableDeletion");
                            if (prop != null)
                            {
                                refDataSub.AddProperty("DisableDeletion", prop);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create-or-update of class configurations by their two-part ID. All links and role type
        /// configs are handled in RescanClassConfigurations.
        /// </summary>
        private void MergeClassConfigurations(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ClassConfiguration, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("ClassConfiguration");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ClassConfiguration, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Only objects with a non-empty reference are processed. For each, the links to role,
        /// cost, income, question, evaluation, scheme, portfolio and diagram item classes are
        /// restored, then the role type configs are synchronised. Some link kinds are resolved
        /// twice, but AddRelation does not add a link already present.
        /// </summary>
        private void RescanClassConfigurations(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                if (!refObj.Reference.IsEmpty)
                {
                    QuanoLix.AlfaReference instRef;
                    ReferenceDataRelation? relation = refObj.GetRelation("DefaultRoleType");
                    if (relation != null)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.RoleType, relation.ID);
                        this.AddRelation(refObj.Reference, "DefaultRoleType", instRef);
                    }
                    ReferenceDataRelationArray relations = refObj.GetRelations("AspectEvaluationTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.EvaluationType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "AspectEvaluationTypes", instRef);
                    }
                    relations = refObj.GetRelations("CostTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.CostType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "CostTypes", instRef);
                    }
                    relations = refObj.GetRelations("IncomeTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.IncomeType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "IncomeTypes", instRef);
                    }
                    relations = refObj.GetRelations("BusinessQuestions");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestion, relations[j].ID);
                        this.AddRelation(refObj.Reference, "BusinessQuestions", instRef);
                    }
                    relations = refObj.GetRelations("EvaluationTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.EvaluationType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "EvaluationTypes", instRef);
                    }
                    relations = refObj.GetRelations("ProjectEvaluationTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.EvaluationType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "ProjectEvaluationTypes", instRef);
                    }
                    relations = refObj.GetRelations("TimeSeriesEvaluationTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.EvaluationType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "TimeSeriesEvaluationTypes", instRef);
                    }
                    relations = refObj.GetRelations("PrioritizationSchemes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.PrioritizationScheme, relations[j].ID);
                        this.AddRelation(refObj.Reference, "PrioritizationSchemes", instRef);
                    }
                    relations = refObj.GetRelations("ITPortfolios");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.ITPortfolio, relations[j].ID);
                        this.AddRelation(refObj.Reference, "ITPortfolios", instRef);
                    }
                    relations = refObj.GetRelations("AspectPrioritizationSchemes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.PrioritizationScheme, relations[j].ID);
                        this.AddRelation(refObj.Reference, "AspectPrioritizationSchemes", instRef);
                    }
                    relations = refObj.GetRelations("AspectPortfolios");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.ITPortfolio, relations[j].ID);
                        this.AddRelation(refObj.Reference, "AspectPortfolios", instRef);
                    }
                    relations = refObj.GetRelations("DiagramViewItems");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.DiagramViewItem, relations[j].ID);
                        this.AddRelation(refObj.Reference, "DiagramViewItems", instRef);
                    }

                    // role type configs part
                    AlfaSql configSql = new AlfaSql("RoleTypeConfig", "RoleType", "");
                    configSql.Where = "ClassConfiguration CONTAINS " + refObj.Reference.ToSqlString();
                    AlfaDataSet refCurrentConfigs = ms.GetDataSet(configSql);
                    AlfaRefArray refCurrentConfigRefs = refCurrentConfigs.GetRowsReferences();

                    for (int j = 0; j < refObj.SubObjects.Count; j++)
                    {
                        ReferenceDataObject refSubObj = refObj.SubObjects[j];

                        relation = refSubObj.GetRelation("RoleType");
                        if (relation != null)
                        {
                            instRef = mapping.GetRefByID(ObjectMaps.Classes.RoleType, relation.ID);
                            if (!instRef.IsEmpty)
                            {
                                // Example: existing configs for roles Owner and Sponsor, incoming
                                // ones for Owner and Editor. Owner is updated, Editor is created
                                // and linked, and Sponsor stays on the list and is deleted below.
                                AlfaDataSetRow? foundRow = refCurrentConfigs.FindRowByValue("RoleType", instRef);
                                if (foundRow == null)
                                {
                                    AlfaInstance? newInst = ms.Context.CreateInstance("RoleTypeConfig");
                                    refSubObj.PutIntoInstance(newInst);
                                    this.AddRelation(newInst.Reference, "ClassConfiguration", refObj.Reference);
                                    this.AddRelation(newInst.Reference, "RoleType", instRef);
                                }
                                else
                                {
                                    AlfaInstance? newInst = ms.Context.GetInstanceForUpdate(foundRow.Reference);
                                    refSubObj.PutIntoInstance(newInst);
                                    // Removing the match from the list is what keeps an updated
                                    // config out of the deletion below.
                                    refCurrentConfigRefs.Remove(foundRow.Reference); // remove from current so it is not deleted at the end
                                }
                            }
                        }
                    }

                    // the remaining need to be deleted
                    if (refCurrentConfigRefs.Count > 0)
                    {
                        // With multiple configurations active, only leftovers that have design
                        // info are deleted, one at a time; the others are kept.
                        if (ms.MultiConfigManager.Active)
                        {
                            // for mulltiple config, need to remove versions as the generator cannot remove it
                            for (int j = 0; j < refCurrentConfigRefs.Count; j++)
                            {
                                if (ObjectDesignInfoManager.ReadObjectInfo(ms, refCurrentConfigRefs[j]) != null)
                                {
                                    ms.DeleteInstance(refCurrentConfigRefs[j]);
                                }
                            }
                        }
                        else
                        {
                            ms.DeleteInstances(refCurrentConfigRefs);
                        }
                    }

                    // These link kinds are resolved a second time here, and BusinessQuestionGroups
                    // only here.
                    relations = refObj.GetRelations("IncomeTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.IncomeType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "IncomeTypes", instRef);
                    }
                    relations = refObj.GetRelations("CostTypes");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.CostType, relations[j].ID);
                        this.AddRelation(refObj.Reference, "CostTypes", instRef);
                    }
                    relations = refObj.GetRelations("BusinessQuestionGroups");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestionGroup, relations[j].ID);
                        this.AddRelation(refObj.Reference, "BusinessQuestionGroups", instRef);
                    }
                    relations = refObj.GetRelations("BusinessQuestions");
                    for (int j = 0; j < relations.Count; j++)
                    {
                        instRef = mapping.GetRefByID(ObjectMaps.Classes.BusinessQuestion, relations[j].ID);
                        this.AddRelation(refObj.Reference, "BusinessQuestions", instRef);
                    }
                }
            }
        }
        /// <summary>
        /// Diagram views are keyed by Name. Their items, user profiles and colour rules are stored
        /// as relation IDs, and the item objects are added as well, skipping names already stored.
        /// </summary>
        public void AddDiagramViews(AlfaRefArray srcObjs)
        {
            AlfaInstRefArray instances = GetInstances(srcObjs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    ReferenceDataObject refObj = new ReferenceDataObject();
                    refObj.ID.Add(new IDEntry("Name", name));
                    refObj.GetFromInstance(inst);
                    Add(refObj);

                    // add the diagram items
                    AlfaRefArray refs = ms.Context.GetRefArrayValue(inst, "Items");
                    ReferenceDataID? id = null;
                    for (int j = 0; j < refs.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.DiagramViewItem, refs[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("Items", id);
                        }
                    }
                    if (refs.Count > 0)
                    {
                        AddDiagramViewItems(refs);
                    }

                    // user profiles
                    refs = ms.Context.GetRefArrayValue(inst, "UserProfiles");
                    for (int j = 0; j < refs.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.ALFA_USERPROFILE, refs[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("UserProfiles", id);
                        }
                    }
                    // color rules
                    refs = ms.Context.GetRefArrayValue(inst, "ColorRules");
                    for (int j = 0; j < refs.Count; j++)
                    {
                        id = mapping.GetIDByRef(ObjectMaps.Classes.ColorRule, refs[j]);
                        if (!id.IsEmpty)
                        {
                            refObj.AddRelation("ColorRules", id);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Items are keyed by Name and skipped when already stored, so views, class configurations
        /// and the item block can all pass overlapping references. Each of the four indicator slots
        /// is stored only when it holds a reference with a mapped ID.
        /// </summary>
        public void AddDiagramViewItems(AlfaRefArray srcObjs)
        {
            AlfaInstRefArray instances = GetInstances(srcObjs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    ReferenceDataID refID = new ReferenceDataID(new IDEntry("Name", name));
                    ReferenceDataObject? refObj = FindByID(ObjectMaps.Classes.DiagramViewItem.ToString(), refID);
                    if (refObj == null)
                    {
                        // get the indicator type references
                        refObj = new ReferenceDataObject(refID);
                        refObj.GetFromInstance(inst);
                        Add(refObj);

                        QuanoLix.AlfaReference refIndType = ms.Context.GetRefValue(inst, "IndicatorType1");
                        if (!refIndType.IsEmpty)
                        {
                            ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, refIndType);
                            if (!id.IsEmpty)
                            {
                                refObj.AddRelation("IndicatorType1", id);
                            }
                        }
                        refIndType = ms.Context.GetRefValue(inst, "IndicatorType2");
                        if (!refIndType.IsEmpty)
                        {
                            ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, refIndType);
                            if (!id.IsEmpty)
                            {
                                refObj.AddRelation("IndicatorType2", id);
                            }
                        }
                        refIndType = ms.Context.GetRefValue(inst, "IndicatorType3");
                        if (!refIndType.IsEmpty)
                        {
                            ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, refIndType);
                            if (!id.IsEmpty)
                            {
                                refObj.AddRelation("IndicatorType3", id);
                            }
                        }
                        refIndType = ms.Context.GetRefValue(inst, "IndicatorType4");
                        if (!refIndType.IsEmpty)
                        {
                            ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.IndicatorType, refIndType);
                            if (!id.IsEmpty)
                            {
                                refObj.AddRelation("IndicatorType4", id);
                            }
                        }
                    }



                }
            }
        }
        /// <summary>
        /// Create-or-update of diagram views by Name. Their item, profile and colour rule links are
        /// set in RescanDiagramViews.
        /// </summary>
        private void MergeDiagramViews(ReferenceDataObjectArray? srcViews)
        {
            if (srcViews == null || srcViews.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcViews.Count; i++)
            {
                ReferenceDataObject refObj = srcViews[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DiagramView, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.DiagramView.ToString());
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.DiagramView, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Create-or-update of diagram view items. Their indicator slots are filled in
        /// RescanDiagramViewItems.
        /// </summary>
        private void MergeDiagramViewItems(ReferenceDataObjectArray? srcItems)
        {
            if (srcItems == null || srcItems.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcItems.Count; i++)
            {
                ReferenceDataObject refObj = srcItems[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.DiagramViewItem, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.DiagramViewItem.ToString());
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.DiagramViewItem, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Restores each view's items, user profiles and colour rules. IDs that do not resolve give
        /// empty references, and AddRelation ignores those.
        /// </summary>
        private void RescanDiagramViews(ReferenceDataObjectArray? srcViews)
        {
            if (srcViews == null || srcViews.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcViews.Count; i++)
            {
                ReferenceDataObject refObj = srcViews[i];
                QuanoLix.AlfaReference instRef;

                ReferenceDataRelationArray relations = refObj.GetRelations("Items");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.DiagramViewItem, relations[j].ID);
                    this.AddRelation(refObj.Reference, "Items", instRef);
                }
                relations = refObj.GetRelations("UserProfiles");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_USERPROFILE, relations[j].ID);
                    this.AddRelation(refObj.Reference, "UserProfiles", instRef);
                }
                relations = refObj.GetRelations("ColorRules");
                for (int j = 0; j < relations.Count; j++)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.ColorRule, relations[j].ID);
                    this.AddRelation(refObj.Reference, "ColorRules", instRef);
                }
            }
        }
        /// <summary>
        /// Restores each item's four indicator slots independently; a slot with no stored relation
        /// is left as it is in the model.
        /// </summary>
        private void RescanDiagramViewItems(ReferenceDataObjectArray? srcItems)
        {
            if (srcItems == null || srcItems.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcItems.Count; i++)
            {
                ReferenceDataObject refObj = srcItems[i];
                QuanoLix.AlfaReference instRef = null;
                ReferenceDataRelation? relation = refObj.GetRelation("IndicatorType1");
                if (relation != null)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relation.ID);
                    this.AddRelation(refObj.Reference, "IndicatorType1", instRef);
                }
                relation = refObj.GetRelation("IndicatorType2");
                if (relation != null)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relation.ID);
                    this.AddRelation(refObj.Reference, "IndicatorType2", instRef);
                }
                relation = refObj.GetRelation("IndicatorType3");
                if (relation != null)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relation.ID);
                    this.AddRelation(refObj.Reference, "IndicatorType3", instRef);
                }
                relation = refObj.GetRelation("IndicatorType4");
                if (relation != null)
                {
                    instRef = mapping.GetRefByID(ObjectMaps.Classes.IndicatorType, relation.ID);
                    this.AddRelation(refObj.Reference, "IndicatorType4", instRef);
                }
            }
        }
        /// <summary>
        /// Groups are keyed by Name, and every rule whose Group is this group is added right after
        /// it, skipping names already stored.
        /// </summary>
        public void AddColorRuleGroups(AlfaRefArray srcObjs)
        {
            AlfaInstRefArray instances = GetInstances(srcObjs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    ReferenceDataObject refObj = new ReferenceDataObject();
                    refObj.ID.Add(new IDEntry("Name", name));
                    refObj.GetFromInstance(inst);
                    Add(refObj);

                    AlfaSql rulesSql = new AlfaSql(ObjectMaps.Classes.ColorRule.ToString(), "");
                    rulesSql.Where = "Group CONTAINS " + inst.Reference.ToSqlString();
                    AlfaRefArray rules = ms.GetDataSet(rulesSql).GetRowsReferences();
                    if (rules.Count > 0)
                    {
                        AddColorRules(rules);
                    }
                }
            }
        }
        /// <summary>
        /// Rules are keyed by Name and skipped when already stored. The group relation is set
        /// before Add, so the stored object is complete when it goes into the list.
        /// </summary>
        public void AddColorRules(AlfaRefArray srcObjs)
        {
            AlfaInstRefArray instances = GetInstances(srcObjs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    string name = ms.Context.GetStrValue(inst, "Name", false);
                    ReferenceDataID refID = new ReferenceDataID(new IDEntry("Name", name));
                    ReferenceDataObject? refObj = FindByID(ObjectMaps.Classes.ColorRule.ToString(), refID);
                    if (refObj == null)
                    {
                        refObj = new ReferenceDataObject(refID);
                        refObj.GetFromInstance(inst);
                        // get the color rule group
                        QuanoLix.AlfaReference refGroup = ms.Context.GetRefValue(inst, "Group");
                        if (!refGroup.IsEmpty)
                        {
                            ReferenceDataID id = mapping.GetIDByRef(ObjectMaps.Classes.ColorRuleGroup, refGroup);
                            if (!id.IsEmpty)
                            {
                                refObj.AddRelation("Group", id);
                            }
                        }
                        Add(refObj);
                    }
                }
            }
        }
        /// <summary>
        /// Create-or-update of colour rule groups; rules are linked to them in RescanColorRules.
        /// </summary>
        public void MergeColorGroups(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ColorRuleGroup, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ColorRuleGroup.ToString());
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ColorRuleGroup, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// Create-or-update of colour rules by Name; their group link is replaced during rescan.
        /// </summary>
        public void MergeColorRules(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ColorRule, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(ObjectMaps.Classes.ColorRule.ToString());
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ColorRule, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        /// <summary>
        /// First removes the rule's current group link, then adds the one from the source. A rule
        /// whose source names no group, or names one that does not resolve, ends up with no group.
        /// </summary>
        public void RescanColorRules(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                QuanoLix.AlfaReference currentRef = ms.Context.GetRefValue(refObj.Reference, "Group");
                if (!currentRef.IsEmpty)
                {
                    ms.RemoveRelation(refObj.Reference, "Group", currentRef);
                }
                ReferenceDataRelation? relation = refObj.GetRelation("Group");
                if (relation != null)
                {
                    QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ColorRuleGroup, relation.ID);
                    this.AddRelation(refObj.Reference, "Group", instRef);
                }
            }
        }
        /// <summary>
        /// The ID key is Name, but its value is read from the NAME property of the profile
        /// instance.
        /// </summary>
        public void AddUserProfiles(AlfaRefArray srcProfiles)
        {
            AlfaInstRefArray instances = GetInstances(srcProfiles);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "NAME", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// New profiles are created under the user profile class name, and their references are
        /// registered in the mapping, where evaluations, views and portfolios look them up during
        /// rescan.
        /// </summary>
        private void MergeUserProfiles(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_USERPROFILE, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(AlfaUserProfile.AlfaClass);
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ALFA_USERPROFILE, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        private void RescanUserProfiles(ReferenceDataObjectArray? srcObjects)
        {
        }
        /// <summary>
        /// Consistency monitors are keyed by Name with no relations.
        /// </summary>
        public void AddConsistencyMonitors(AlfaRefArray srcConsistencyMonitors)
        {
            AlfaInstRefArray instances = GetInstances(srcConsistencyMonitors);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Create-or-update of consistency monitors by Name, with no rescan step for relations.
        /// </summary>
        private void MergeConsistencyMonitors(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ConsistencyMonitor, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("ConsistencyMonitor");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.ConsistencyMonitor, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        private void RescanConsistencyMonitors(ReferenceDataObjectArray? srcObjects)
        {
        }

        /// <summary>
        /// System date monitors are keyed by Name with no relations.
        /// </summary>
        public void AddSystemDateMonitors(AlfaRefArray srcSystemDateMonitors)
        {
            AlfaInstRefArray instances = GetInstances(srcSystemDateMonitors);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Create-or-update of system date monitors. MergeContent has no rescan call for this
        /// class.
        /// </summary>
        private void MergeSystemDateMonitors(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.SystemDateMonitor, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("SystemDateMonitor");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.SystemDateMonitor, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        private void RescanSystemDateMonitors(ReferenceDataObjectArray? srcObjects)
        {
        }

        /// <summary>
        /// Notification monitors are keyed by Name with no relations.
        /// </summary>
        public void AddNotificationMonitors(AlfaRefArray srcNotificationMonitors)
        {
            AlfaInstRefArray instances = GetInstances(srcNotificationMonitors);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();
                    refData.ID.Add("Name", ms.Context.GetStrValue(inst, "Name", false));
                    refData.GetFromInstance(inst);
                    Add(refData);
                }
            }
        }
        /// <summary>
        /// Create-or-update of notification monitors. MergeContent has no rescan call for this
        /// class.
        /// </summary>
        private void MergeNotificationMonitors(ReferenceDataObjectArray? srcObjects)
        {
            if (srcObjects == null || srcObjects.Count == 0)
            {
                return;
            }
            for (int i = 0; i < srcObjects.Count; i++)
            {
                ReferenceDataObject refObj = srcObjects[i];
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.NotificationMonitor, refObj.ID);
                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance("NotificationMonitor");
                    instRef = newInst.Reference;
                    mapping.Add(ObjectMaps.Classes.NotificationMonitor, instRef, refObj.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(refObj.DesignInfo, instInfo))
                        continue; // not allowed to update this instance
                    refObj.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }
                refObj.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, refObj.DesignInfo);
            }
        }
        private void RescanNotificationMonitors(ReferenceDataObjectArray? srcObjects)
        {
        }

        /// <summary>
        /// Help context contents are keyed by CONTEXTID, and the references in HelpContextContent
        /// are kept as relation IDs. No rescan step restores those links during merge.
        /// </summary>
        public void AddHelpContextContents(AlfaRefArray refs)
        {
            AlfaInstRefArray instances = GetInstances(refs);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance? inst = instances[i].Instance;
                if (inst != null)
                {
                    ReferenceDataObject refData = new ReferenceDataObject();

                    refData.ID.Add("CONTEXTID", ms.Context.GetStrValue(inst, "CONTEXTID", false));
                    refData.GetFromInstance(inst);
                    Add(refData);

                    AlfaRefArray helpContents = ms.Context.GetRefArrayValue(inst, "HelpContextContent");

                    for (int k = 0; k < helpContents.Count; k++)
                    {
                        ReferenceDataID refID = mapping.GetIDByRef(ObjectMaps.Classes.ALFA_HELPCONTEXTCONTENT, helpContents[k]);
                        if (!refID.IsEmpty)
                        {
                            refData.AddRelation("HelpContextContent", refID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same create-or-update as the other merges, written as a lambda passed to ForEach.
        /// </summary>
        private void MergeHelpContextContents(ReferenceDataObjectArray? srcHelpContextContents)
        {
            if (srcHelpContextContents == null || !srcHelpContextContents.Any())
            {
                return;
            }
            srcHelpContextContents.ForEach(item =>
            {
                AlfaInstance? newInst = null;

                QuanoLix.AlfaReference instRef = mapping.GetRefByID(ObjectMaps.Classes.ALFA_HELPCONTEXTCONTENT, item.ID);

                if (instRef.IsEmpty)
                {
                    newInst = ms.Context.CreateInstance(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class);
                    instRef = newInst.Reference;
                    item.Reference = instRef;
                    mapping.Add(ObjectMaps.Classes.ALFA_HELPCONTEXTCONTENT, instRef, item.ID);
                }
                else
                {
                    ObjectDesignInfo? instInfo = ObjectDesignInfoManager.ReadObjectInfo(ms, instRef);
                    if (instInfo != null && !ms.MultiConfigManager.IsUpdateAllowed(item.DesignInfo, instInfo))
                        return; // not allowed to update this instance
                    item.DesignInfo.Reference = instInfo?.Reference ?? QuanoLix.AlfaReference.Empty;
                    newInst = ms.GetInstanceForUpdate(instRef);
                }

                item.PutIntoInstance(newInst);
                ObjectDesignInfoManager.WriteObjectInfo(ms, instRef, item.DesignInfo);
            });
        }
    }
}
