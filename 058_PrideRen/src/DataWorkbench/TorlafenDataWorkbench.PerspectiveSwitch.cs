/*
 * Changes a data workbench's current perspective (dataset, Gantt, data quality, Kanban, chart or
 * card) from an event-name string, and builds the workbench itself. The constructor loads the
 * config and the initial config through supplied delegates, switches to the requested perspective,
 * and falls back to a shared config when the loaded one has no reference or no perspectives. It
 * then makes sure one perspective is marked current. Most switches find or create the matching
 * definition in Cnfg.Perspectives, make it current, record usage and copy the returned reference
 * back into Cnfg. Column helpers work on the visible columns: they drop properties, indicators,
 * roles and generic attributes the user may not see, find a column by name or generic attribute,
 * and build captions and alias.name column names.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.PresentationDataSet;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;

#nullable enable

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        public AlfaRefArray MainRefs { get; set; } = new AlfaRefArray();
        public string RefsKey { get; set; } = "";

        /// <summary>
        /// Takes a string of the form EventName or EventName_Param. For example,
        /// "OnSwitchToChart_Bar" gives event OnSwitchToChart and param "Bar". Only the first two
        /// parts separated by '_' are read. Empty names, and names that don't parse to EventType,
        /// are ignored. Most cases return early when their perspective is already current, so a
        /// repeated event does no work.
        /// </summary>
        void SwitchDataWorkbenchPerspective(string perspectiveName)
        {
            if (String.IsNullOrEmpty(perspectiveName))
                return;
            var splitPerspective = new AlfaStrArray(perspectiveName, "_");
            string param = "";
            if (splitPerspective.Count > 1)
            {
                param = splitPerspective[1];
            }
            perspectiveName = splitPerspective[0];
            var evntType = AlfaDataWorkbench.EventType.Unknown;
            // Enum.TryParse is case-sensitive here, so "onswitchtogantt" is ignored just like an
            // unknown name.
            if (!Enum.TryParse<AlfaDataWorkbench.EventType>(perspectiveName, out evntType))
                return;
            // OnSwitchToPortfolioReport and Unknown have no case here, so they change nothing,
            // even though IsSwitchPerspectiveEvent accepts the former.
            switch (evntType)
            {
                case AlfaDataWorkbench.EventType.OnSwitchToDataSet:
                    {
                        // Reuses the first dataset definition, so an already-current dataset
                        // perspective returns without a usage update.
                        var datasetPerspective = (AlfaCore.DataWorkbench.DataWorkbenchDataSetDef?)Cnfg.Perspectives.Find((p) => { return p is DataWorkbenchDataSetDef; });
                        if (datasetPerspective != null && datasetPerspective.IsCurrent)
                            return;
                        if (datasetPerspective == null)
                            datasetPerspective = new DataWorkbenchDataSetDef();
                        SetCurrentPerspective(datasetPerspective);
                        // Only this case passes PersistChanges as the last argument; the other
                        // cases that record usage pass false. When the result is not null, its
                        // Reference is copied into Cnfg.Reference.
                        var config = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, PersistChanges);
                        if (config != null)
                            Cnfg.Reference = config.Reference;
                    }
                    break;
                case AlfaDataWorkbench.EventType.OnSwitchToGantt:
                    {
                        // Only a Gantt report definition whose PerspectiveType is Gantt matches,
                        // so a DataWorkbenchGanttReportDef of another type is not reused here.
                        var ganttPerspective = Cnfg.Perspectives.Find((p) => { return p is DataWorkbenchGanttReportDef && p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt; });
                        if (ganttPerspective != null && ganttPerspective.IsCurrent)
                            return;
                        if (ganttPerspective == null)
                            ganttPerspective = new DataWorkbenchGanttReportDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt);
                        SetCurrentPerspective(ganttPerspective);
                        var config = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, false);
                        if (config != null)
                            Cnfg.Reference = config.Reference;
                    }
                    break;
                case AlfaDataWorkbench.EventType.OnSwitchToDataQuality:
                    {
                        var qualityPerspective = Cnfg.Perspectives.Find((p) => { return p is DataWorkbenchDataQualityDef; });
                        if (qualityPerspective != null && qualityPerspective.IsCurrent)
                            return;
                        if (qualityPerspective == null)
                            qualityPerspective = new DataWorkbenchDataQualityDef();
                        SetCurrentPerspective(qualityPerspective);
                        var config = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, false);
                        if (config != null)
                            Cnfg.Reference = config.Reference;
                    }
                    break;
                case AlfaDataWorkbench.EventType.OnSwitchToKanban:
                    {
                        var kanbanPerspective = Cnfg.Perspectives.Find((p) => { return p is DataWorkbenchKanbanReportDef; });
                        if (kanbanPerspective != null && kanbanPerspective.IsCurrent)
                            return;
                        if (kanbanPerspective == null)
                            kanbanPerspective = new DataWorkbenchKanbanReportDef();
                        SetCurrentPerspective(kanbanPerspective);
                        var config = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, false);
                        if (config != null)
                            Cnfg.Reference = config.Reference;
                    }
                    break;
                case AlfaDataWorkbench.EventType.OnSwitchToChart:
                    {
                        // The first business chart definition is reused as it is when its
                        // ChartType equals the requested type or no type was given. In that case
                        // no usage update is made.
                        var chartPerspective = Cnfg.Perspectives.Find((p) => { return p is DataWorkbenchBusinessChartDef; }) as DataWorkbenchBusinessChartDef;
                        if (chartPerspective != null && (chartPerspective.ChartType == param || string.IsNullOrEmpty(param)))
                        {
                            if (chartPerspective.IsCurrent)
                                return;
                            SetCurrentPerspective(chartPerspective);
                            return;
                        }
                        // With no param and no matching chart definition, nothing happens.
                        // Otherwise the definition is taken from an XML round-trip copy of Cnfg,
                        // so changing its ChartType or chart XML doesn't touch the definitions
                        // held by Cnfg.
                        if(!string.IsNullOrEmpty(param))
                        {
                            var cnfgxml = XmlSerializableUtils.WriteXmlContent(Cnfg);
                            var origConfig = new DataWorkbenchConfig(); //Do it this way if we don't want to change current presentation's config
                            XmlSerializableUtils.ReadXml(origConfig, cnfgxml);
                            // Unlike the lookup above, this one also requires PerspectiveType
                            // Chart.
                            var businessChartPerspective = origConfig.Perspectives.Find((p) => { return p is DataWorkbenchBusinessChartDef && p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart; });
                            var businessChartDef = businessChartPerspective as DataWorkbenchBusinessChartDef;
                            if (businessChartDef == null)
                            {
                                businessChartDef = new DataWorkbenchBusinessChartDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart);
                                businessChartDef.ChartType = param;

                            }
                            else 
                            {
                                // An empty ChartType gets its chart XML adapted through
                                // ReuseChartDefinition only when that XML is non-empty and lacks
                                // the text bgType="param". For example, param "Pie" and XML
                                // without bgType="Pie" is adapted, while empty XML or XML already
                                // of that type is left alone. A different non-empty ChartType is
                                // always adapted.
                                if (string.IsNullOrEmpty(businessChartDef.ChartType))
                                {
                                    if (!string.IsNullOrEmpty(businessChartDef.BusinessChartXmlDef) && !businessChartDef.BusinessChartXmlDef.Contains($" bgType=\"{param}\" "))
                                    {
                                        businessChartDef.ChartType = param;
                                        ReuseChartDefinition(ref businessChartDef, param);
                                    }
                                }
                                else if (businessChartDef.ChartType != param) 
                                {
                                    businessChartDef.ChartType = param;
                                    ReuseChartDefinition(ref businessChartDef, param);
                                }
                                // Whichever branch ran, the copy ends with ChartType equal to
                                // param.
                                businessChartDef.ChartType = param;
                            }
                            businessChartPerspective = businessChartDef;
                            // The chart switch makes the copied definition current without calling
                            // UpdateUsage.
                            SetCurrentPerspective(businessChartPerspective);
                        }
                    }
                    break;
                case AlfaDataWorkbench.EventType.OnSwitchToCard:
                    // The first card definition is reused, otherwise a new one is created. Here
                    // the already-current check wraps the update instead of returning.
                    var cardPerspective = Cnfg.Perspectives.OfType<AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef>().FirstOrDefault() ?? new AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef();
                    if (!cardPerspective.IsCurrent)
                    {
                        SetCurrentPerspective(cardPerspective);
                        var config = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, false);
                        if (config != null)
                            Cnfg.Reference = config.Reference;
                    }
                    break;
            }
        }

        /// <summary>
        /// Re-applies a perspective to an existing workbench, with the same precedence as the
        /// constructor. An embedded card config forces the card perspective. Otherwise a workbench
        /// flagged FromCard goes back to the dataset perspective and clears the flag, so the next
        /// call honours perspectiveName. An invalid Def leaves the workbench unchanged, and the
        /// same instance is returned.
        /// </summary>
        public static AlfaDataWorkbench SetupDataWorkbenchFromExisting(AlfaDataWorkbench dw, bool bEmbedded = false, string perspectiveName = "")
        {
            if (dw.Def.IsValid())
            {
                if (bEmbedded && dw.Cnfg.IsCard())
                {
                    dw.SwitchDataWorkbenchPerspective(EventType.OnSwitchToCard.ToString());
                }
                else if (dw.FromCard)
                {
                    dw.SwitchDataWorkbenchPerspective(EventType.OnSwitchToDataSet.ToString());
                    dw.FromCard = false;
                }
                else
                    dw.SwitchDataWorkbenchPerspective(perspectiveName);
            }
            return dw;
        }

        /// <summary>
        /// Builds a workbench with the standard settings-manager factory and config providers. The
        /// config provider asks for the config by Def.Name, aMS.User.Reference and ConfigName. The
        /// initial-config provider fetches that same config again and passes it, with
        /// Def.Reference, to GetInitialConfig. Passing null as the last argument makes the
        /// constructor compute visible columns with GetVisibleColumnsByPerspectiveBaseImpl.
        /// </summary>
        public AlfaDataWorkbench(AlfaModelSource aMS, DataWorkbenchDef aDef, bool bEmbedded = false, string perspectiveName = "", bool bFromCard = false) :
            this(aMS, aDef, bEmbedded, perspectiveName, bFromCard,
                 (dwb) => new DatasetClientSideSettingsManagerForDataWorkbench(dwb, true),
                  () => aMS.RuntimeDataWorkbenchManager.GetConfig(aMS.DataWorkbenchManager, aDef.Name, aMS.User.Reference, true, aDef.ConfigName),
                  () => aMS.RuntimeDataWorkbenchManager.GetInitialConfig(aMS.RuntimeDataWorkbenchManager.GetConfig(aMS.DataWorkbenchManager, aDef.Name, aMS.User.Reference, true, aDef.ConfigName), aDef.Reference),
                   null)
        {
        }

        /// <summary>
        /// Order matters here. MS and Def are set before the configuration helper and the
        /// settings-manager factory use them. The factory receives this object before Cnfg is
        /// loaded, and Cnfg is loaded before any perspective switch. The delegates let derived
        /// classes supply other configs and their own visible-column logic.
        /// </summary>
        protected AlfaDataWorkbench(AlfaModelSource aMS, DataWorkbenchDef aDef, bool bEmbedded,
            string perspectiveName, bool bFromCard,
            Func<AlfaDataWorkbench, IDatasetClientSideSettingsManager> clientSideSettingsManagerFactoryMethod,
            Func<DataWorkbenchConfig> configProviderMethod,
            Func<DataWorkbenchConfig> intialConfigProviderMethod,
             [MaybeNull] Func<AlfaQueryPropArray>? getVisibleColumnsByCurrentPerspectiveForConstructor)
        {
            MS = aMS;
            Def = aDef;
            _configurationHelper = new DataWorkbenchConfigurationHelper(MS, Def.ClassName);
            ClientSideSettingsManager = clientSideSettingsManagerFactoryMethod(this);
            FromCard = bFromCard;
            gaMgr = new GenericAttributeManager(MS);
            evaluationManager = new EvaluationManager(MS.Context);
            EditManager = new DataWorkbenchEditionManager(MS.Context, this);

            // All available columns are computed once, on first use; ExecutionAndPublication lets
            // only one thread run the factory.
            _allVisibleColumns = new Lazy<AlfaQueryPropArray>(() => AllAvailableColumns(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

            Cnfg = configProviderMethod();
            InitialCnfg = intialConfigProviderMethod();
            InitialEmbedded = bEmbedded;
            PersistChanges = bEmbedded || !InitialEmbedded;
            // With an invalid Def, no switch, column filtering or config fallback happens; only
            // the semantic handler and the current perspective are set up.
            if (aDef.IsValid())
            {
                // An embedded workbench whose config is a card always opens as a card, whatever
                // perspectiveName says.
                if (bEmbedded && Cnfg.IsCard())
                {
                    SwitchDataWorkbenchPerspective(EventType.OnSwitchToCard.ToString());
                }
                else
                    SwitchDataWorkbenchPerspective(perspectiveName);

                // Maps each non-empty class-stereotype name to the additional entries for that
                // class and stereotype, built once on first use. A name that appears twice
                // overwrites its earlier entry.
                _rolesAndIndicatorsEntries = new Lazy<Dictionary<string, AlfaQueryPropArray>>(() =>
                {
                    var dict = new Dictionary<string, AlfaQueryPropArray>();
                    foreach (var n in GetAllClassStereotypeNames())
                    {
                        if (String.IsNullOrEmpty(n))
                            continue;
                        (string className, string stereotypeName) = AlfaCore.AlfaClass.ParseClassName(n);
                        var aClass = MS.FindClassByName(className);
                        var entries = new AlfaQueryShowPropsFilterEx().GetAdditionalEntries(MS, aClass, "", stereotypeName);
                        dict[n] = entries;
                    }
                    return dict;

                }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);


                // Runs when the config has no reference or no perspectives. A config that has a
                // reference but no perspectives is first reset with CreateDefaultConfig. The
                // config is then looked up with an empty user reference. If none is found, only
                // VisibleColumns is reset to the defaults. Otherwise its perspectives are cleared
                // and its content is copied over, while Cnfg keeps its own reference and gets the
                // current user as owner.
                if (AlfaReference.IsNullOrEmpty(Cnfg.Reference) || Cnfg.Perspectives.Count == 0)
                {
                    var reference = Cnfg.Reference;
                    if ((!AlfaReference.IsNullOrEmpty(reference)) && Cnfg.Perspectives.Count == 0)
                    {
                        //This means that user has deleted all perspectives - reinit config
                        MS.DataWorkbenchManager.CreateDefaultConfig(Cnfg);
                    }
                    var firstOrDefault = MS.RuntimeDataWorkbenchManager.GetConfig(MS.DataWorkbenchManager, Def.Name, AlfaReference.Empty, false, Def.ConfigName);
                    if (firstOrDefault == null)
                        Cnfg.VisibleColumns = GetDefaultProperties();
                    else
                    {
                        Cnfg.Perspectives.Clear();
                        XmlSerializableUtils.CopyTo(firstOrDefault, Cnfg);
                        // An empty reference is normalised to AlfaReference.Empty; a non-empty one
                        // is restored after the copy.
                        Cnfg.Reference = AlfaReference.IsNullOrEmpty(reference) ? AlfaReference.Empty : reference;
                        Cnfg.Owner = MS.User.Reference;
                    }
                }

                // The chosen visible columns are then filtered in place by
                // RemoveNotAllowedProperties.
                var props = getVisibleColumnsByCurrentPerspectiveForConstructor is not null ?
                    getVisibleColumnsByCurrentPerspectiveForConstructor() :
                    GetVisibleColumnsByPerspectiveBaseImpl(CurrentPerspective);
                RemoveNotAllowedProperties(MS, Def.ClassName, props, evaluationManager, this);
            }
            // The handler's Init receives this workbench after its config has been set up.
            _semanticHandler = CreateSemanticHandler(MS.Context);

            // CurrentPerspective comes from the IsCurrent flag, read after all switching and
            // config replacement. If no perspective is flagged, the first one is flagged and used.
            // With no perspectives it stays null.
            CurrentPerspective = Cnfg.Perspectives.Find((p) => { return p.IsCurrent; });
            if (CurrentPerspective == null && Cnfg.Perspectives.Count > 0)
            {
                Cnfg.Perspectives[0].IsCurrent = true;
                CurrentPerspective = Cnfg.Perspectives[0];
            }
        }

        /// <summary>
        /// Filters props in place to what the user may see, by prop.Type: "Property", "Indicator",
        /// "RoleType" or "GenericAttribute". Any other type is kept, and a null props returns at
        /// once. The indicator, role and generic-attribute lists are fetched from dw only when a
        /// prop of that type is met, and at most once per call.
        /// </summary>
        public static void RemoveNotAllowedProperties(AlfaModelSource ms, string classAndStereotype, AlfaQueryPropArray? props, EvaluationManager evaluationManager, AlfaDataWorkbench dw)
        {
            //Possibly filter
            AlfaQueryPropArray? indicators = null;
            AlfaQueryPropArray? roleTypes = null;
            AlfaQueryPropArray? generics = null;
            if (props == null)
                return;
            // Walking backwards lets RemoveAt run without skipping items. With five items, i runs
            // 4 down to 0; removing index 3 shifts only the old item 4, which was already checked.
            for (int i = props.Count - 1; i >= 0; i--)
            {
                AlfaQueryProperty prop = props[i];
                if (prop.Type == "Property")
                {
                    // A property is dropped when access is NoAccess, when it no longer resolves to
                    // an AlfaProperty, or when its workspaces don't match the class and
                    // stereotype.
                    if (ms.Solution.GetClassPropertyAccessRight(classAndStereotype, prop.Name) == PropAccessRight.NoAccess)
                        props.RemoveAt(i);
                    else
                    {
                        AlfaProperty? aProp = prop.GetProperty(ms);
                        if (aProp == null)
                        {
                            props.RemoveAt(i);
                        }
                        else
                        {
                            if (!ms.Solution.IsMatchWorkspaces(aProp, classAndStereotype))
                            {
                                props.RemoveAt(i);
                            }
                        }
                    }
                }
                else if (prop.Type == "Indicator")
                {
                    // An indicator is kept only if dw lists it by name, it has a visualization,
                    // that visualization's indicator type resolves to an evaluation type, and the
                    // user has access to that type. Failing any of these steps removes it.
                    var bFound = false;
                    indicators ??= dw.GetIndicators();
                    if (indicators.FindByName(prop.Name) != null)
                    {
                        var indType = ms.Solution.GetIndicatorVisualization(prop.Name);
                        if (indType != null)
                        {
                            var evalIndType = evaluationManager.GetIndicatorType(indType.IndTypeRef);
                            if (evalIndType != null)
                            {
                                bFound = evaluationManager.HasAccessToEvaluationType(evalIndType.EvTypeReference);
                            }
                        }
                    }
                    if (!bFound)
                        props.RemoveAt(i);
                }
                else if (prop.Type == "RoleType")
                {
                    // A role column is kept only when dw.GetRoles lists a role with the same name.
                    var bFound = false;
                    roleTypes ??= dw.GetRoles();
                    if (roleTypes.FindByName(prop.Name) != null)
                    {
                        bFound = true;
                    }
                    if (!bFound)
                        props.RemoveAt(i);
                }
                else if (prop.Type == "GenericAttribute")
                {
                    // Generic attributes are matched by GenericAttributeName, not by Name. The
                    // prop and each entry of generics are cast to AlfaDataWorkbencConfigProperty,
                    // so they must be of that type.
                    var bFound = false;
                    generics ??= dw.GetGenericAttributes();
                    for (int j = 0; j < generics.Count; j++)
                    {
                        if (((AlfaDataWorkbencConfigProperty)generics[j]).GenericAttributeName == ((AlfaDataWorkbencConfigProperty)prop).GenericAttributeName)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                        props.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns EventType.Unknown for any string that does not parse, instead of failing.
        /// </summary>
        public static EventType GetEventType(string aTypeStr)
        {
            EventType result = EventType.Unknown;
            EventType eventType;
            if (Enum.TryParse(aTypeStr, out eventType))
                result = eventType;

            return result;
        }

        /// <summary>
        /// True for the seven perspective-switch event types, including OnSwitchToPortfolioReport;
        /// a null ActionInfo or an empty name gives false.
        /// </summary>
        public static bool IsSwitchPerspectiveEvent(PresentationEvent e)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(e.ActionInfo?.Name))
            {
                var eventType = GetEventType(e.ActionInfo.Name);
                switch (eventType)
                {
                    case EventType.OnSwitchToGantt:
                    case EventType.OnSwitchToDataSet:
                    case EventType.OnSwitchToDataQuality:
                    case EventType.OnSwitchToKanban:
                    case EventType.OnSwitchToChart:
                    case EventType.OnSwitchToCard:
                    case EventType.OnSwitchToPortfolioReport:
                        result = true;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces Cnfg's visible columns with the defaults, the same call the constructor makes
        /// when no shared config is found.
        /// </summary>
        public void ResetVisibleColumns()
        {
            Cnfg.VisibleColumns = GetDefaultProperties();
        }

        /// <summary>
        /// Loads the handler type by assembly and class name through the assembly manager, and
        /// returns null if the type is not found. InvokeMember with CreateInstance, an empty name
        /// and null arguments calls the parameterless constructor. The instance gets the context
        /// when it is an AlfaExecutable, and is then initialised with this workbench.
        /// </summary>
        internal IDataWorkbenchSemanticHandler? CreateSemanticHandler(IAlfaContext aCntx)
        {
            var alglibAssembly = "ITPlan";
            var alglibClass = "ITPlanSolution.StandardDataWorkbenchSemanticHandler";

            Type? LinearRegressionType = aCntx.ModelSource.AssemblyManager.GetClass(alglibAssembly, alglibClass);
            if (LinearRegressionType == null)
                return null;

            var datSlope = (IDataWorkbenchSemanticHandler)LinearRegressionType.InvokeMember("",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, null);

            if ((datSlope) != null)
            {
                if ((datSlope) is AlfaExecutable slopeExe)
                    slopeExe.SetContext(aCntx);
            }

            datSlope?.Init(this);
            return datSlope;
        }

        /// <summary>
        /// The class comes from the first row's Tag, read as "Class" or "Class:Stereotype". With no
        /// rows, no tag, or an unknown class name, the workbench's own class and stereotype are
        /// used instead, replacing any stereotype taken from the tag. Without a class, the result
        /// is the Object text. Captions win over names: class caption "Project" and stereotype
        /// caption "Internal" give "Project:Internal" with bAppendSt, and just "Internal" without
        /// it. An unknown stereotype leaves the class name.
        /// </summary>
        public string GetObjectColumnCaption(AlfaDataSet? ds = null, bool bAppendSt = false, bool bTranslate = true)
        {
            AlfaClass? cl = null;
            string stereotype = "";
            if (ds != null && ds.Count > 0)
            {
                var tag = ds.Rows[0].Tag as string;
                if (tag != null && !String.IsNullOrEmpty(tag))
                {
                    var split = new AlfaStrArray(tag, ":");
                    cl = MS.FindClassByName(split[0]);
                    if (split.Count > 1)
                        stereotype = split[1];
                }
            }
            if (cl == null)
            {
                cl = GetClass();
                stereotype = GetStereotype();
            }

            var name = AlfaUIControlTexts.Object.GetDescription();
            if (bTranslate)
                name = Tr.Translate(name);
            if (cl != null)
            {
                name = string.IsNullOrEmpty(cl.Caption) ? cl.Name : cl.Caption;
                if (bTranslate)
                    name = Tr.TranslateMM(name);
                if (!String.IsNullOrEmpty(stereotype))
                {
                    var ste = cl.Stereotypes.Find(stereotype);
                    if (ste != null)
                    {
                        var stName = String.IsNullOrEmpty(ste.Caption) ? ste.Name : ste.Caption;
                        if (bTranslate)
                            stName = Tr.TranslateMM(stName);
                        if (bAppendSt)
                            name += ":" + stName;
                        else
                            name = stName;
                    }
                }
            }
            return name;
        }

        public AlfaClass? GetClass()
        {
            return _configurationHelper.GetClass();
        }

        public string GetStereotype()
        {
            // Item2 of ParseClassName is the stereotype part of Def.ClassName.
            return AlfaCore.AlfaClass.ParseClassName(Def.ClassName).Item2;
        }

        /// <summary>
        /// Gets stereotype name on the index
        /// </summary>
        public string GetInstanceStereotypeName(int index)
        {
            // Returns "" for a negative or out-of-range index, a missing class or stereotype list,
            // a null entry, or any exception thrown during the lookup.
            try
            {
                if (index < 0)
                    return "";
                AlfaClass? cls = GetClass();
                if (cls != null)
                {
                    if (cls.Stereotypes?.Count > index)
                    {
                        var ste = cls.Stereotypes[index];
                        if (ste != null)
                            return ste.Name;
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        public AlfaQueryProperty? GetFirstVisibleProperty(string aName, string? stereotype = null)
        {
            var selectedProps = GetVisibleColumnsByCurrentPerspective();
            return GetFirstVisibleProperty(selectedProps, aName, stereotype);
        }

        /// <summary>
        /// An exact Name match wins first, in column order. Only when nothing matches is the name
        /// treated as a generic attribute name.
        /// </summary>
        public AlfaQueryProperty? GetFirstVisibleProperty(AlfaQueryPropArray selectedProps, string aName, string? stereotype)
        {
            for (var i = 0; i < selectedProps.Count; i++)
            {
                AlfaQueryProperty selectedProp = selectedProps[i];
                if (selectedProp.Name == aName)
                    return selectedProp;
            }
            return GetFirstGenericAttributeColumn(selectedProps, aName, stereotype);
        }

        public string GetFirstVisiblePropertyColName(string aName, string? stereotype = null)
        {
            var selectedProps = GetVisibleColumnsByCurrentPerspective();
            var firstVisibleProperty = GetFirstVisibleProperty(selectedProps, aName, stereotype);
            return GetAQLColName(firstVisibleProperty);
        }

        /// <summary>
        /// Builds the query column name as alias.name, using ClassName when ClassAlias is empty.
        /// For example, alias "", ClassName "Task" and Name "Title" give "Task.Title". A null
        /// property gives "".
        /// </summary>
        public string GetAQLColName(AlfaQueryProperty? qp)
        {
            if (qp == null)
                return "";
            var classAlias = qp.ClassAlias;
            if (string.IsNullOrEmpty(classAlias))
                classAlias = qp.ClassName;
            return $"{classAlias}.{qp.Name}";
        }

        /// <summary>
        /// A column counts as a generic attribute column only when its Type and ClassName are
        /// "GenericAttribute", its Name is "Value", its ClassAlias starts with "TmpGA", and its
        /// GenericAttributeName equals gaName. It is returned only if that attribute is also
        /// available for the stereotype; otherwise the search goes on. A null selectedProps makes
        /// the loop condition false, so null is returned.
        /// </summary>
        public AlfaDataWorkbencConfigProperty? GetFirstGenericAttributeColumn(AlfaQueryPropArray selectedProps, string gaName, string? stereotype = null)
        {
            for (var i = 0; i < selectedProps?.Count; i++)
            {
                var selectedProp = selectedProps[i] as AlfaDataWorkbencConfigProperty;
                if (selectedProp != null)
                {
                    if (selectedProp.Type != "GenericAttribute")
                        continue;
                    if (selectedProp.ClassName != "GenericAttribute")
                        continue;
                    if (selectedProp.Name != "Value")
                        continue;
                    if (!selectedProp.ClassAlias.StartsWith("TmpGA"))
                        continue;
                    if (selectedProp.GenericAttributeName != gaName)
                        continue;
                    var (aGa, sts) = GetFirstGenericAttributeFromAvailable(gaName, stereotype);
                    if (aGa != null)
                        return selectedProp;
                }
            }
            return null;
        }

        public AlfaDataWorkbencConfigProperty? GetFirstGenericAttributeColumn(string gaName, string stereotype)
        {
            var selectedProps = GetVisibleColumnsByCurrentPerspective();
            return GetFirstGenericAttributeColumn(selectedProps, gaName, stereotype);
        }

        public GenericAttributeDataWorkbench? GetFirstGenericAttributeFromStereotypeDictionary(Dictionary<string, GenericAttributeDataWorkbench> dict, string? stereotype = null)
        {
            return _configurationHelper.GetFirstGenericAttributeFromStereotypeDictionary(dict, stereotype);
        }

        /// <summary>
        /// Looks up the attribute by name, then by stereotype in its per-stereotype dictionary. A
        /// null stereotype picks the dictionary's first key; an empty string is looked up as it is.
        /// Returns (null, null) if the name is unknown, there are no stereotypes, or the stereotype
        /// is missing. Otherwise it returns the attribute with the list of all its stereotype keys.
        /// </summary>
        public Tuple<GenericAttributeDataWorkbench?, List<string>?> GetFirstGenericAttributeFromAvailable(string name, string? stereotype = null, string fullClassStereotypeName = "")
        {
            var availableAttributesDict = GetAvailableGenericAttributes(fullClassStereotypeName);
            if (!availableAttributesDict.TryGetValue(name, out var dict))
                return new Tuple<GenericAttributeDataWorkbench?, List<string>?>(null, null);
            var selectedStereotype = stereotype;
            var allStereotypes = new List<string>(dict.Keys);
            if (selectedStereotype is null)
            {
                if (allStereotypes.Count()==0)
                    return new Tuple<GenericAttributeDataWorkbench?, List<string>?>(null, null);
                selectedStereotype = allStereotypes[0];
            }
            if (!dict.TryGetValue(selectedStereotype, out var res))
                return new Tuple<GenericAttributeDataWorkbench?, List<string>?>(null, null);
            return new Tuple<GenericAttributeDataWorkbench?, List<string>?>(res, allStereotypes);
        }
    }
}
#nullable restore
