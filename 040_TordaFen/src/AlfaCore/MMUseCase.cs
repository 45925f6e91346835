/*
 * Reads the categories assigned to each use case, per scope, from the XML definition named
 * UseCaseCategories in the model's view manager. ReadUseCaseInfo scans that XML for UseCaseInfo
 * elements and lets MMUseCase.ReadXml read each one, with its ScopeInfo children read by
 * MMUseCaseScope.ReadXml. It then adds the standard BriritorBatchUtilities ADIF category.
 * GetAllCategories, GetCategories and the Check methods all call ReadUseCaseInfo, so the XML is
 * parsed again on every query. WriteXml writes a UseCaseInfo element with ScopeInfo children, a
 * layout ReadXml accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public class MMUseCaseManager
    {
        public enum Scopes
        {
            Unspecified = 0, Report, Workflow, ADIF, Event, Condition, CategorizedVisualItem
        }

        /// <summary>
        /// Use Cases
        /// </summary>
        public enum UseCases
        {
            Unspecified = 0,
            Compliance,
            QuestionnairePolicies,
            Events,
            Conditions,
            ADIFSchemes,
            UIPresentations,
            DataCaptureTemplates,
            ServiceNowExport,
            JIRAIntegration,
            BriritorDatabaseReportConnection,
            JobScheduler,
            Diagrams,
            BriritorBatchUtilities,
            ADOIntegration,
            CustomChartViews,
            ApptioExport,
            GenericOASIntegration,
            ContentRepository,
        }

        public enum StandardCategories
        {
            BriritorBatchUtilities
        }

        public static List<MMUseCase> ReadUseCaseInfo(AlfaModelSource ms)
        {
            List<MMUseCase> infos = new List<MMUseCase>();

            AlfaXmlObject xml = ms.ViewManager.GetXmlObjectDef("UseCaseCategories");
            if (xml != null && !string.IsNullOrWhiteSpace(xml.XmlDef))
            {
                using (var stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xml.XmlDef)))
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        // A null XmlResolver stops the reader from resolving external resources
                        // referenced by the XML, such as an external DTD.
                        reader.XmlResolver = null;
                        while (reader.Read())
                        {
                            // Tag names are matched case-insensitively here, while
                            // MMUseCase.ReadXml matches ScopeInfo children by exact case.
                            if (reader.NodeType == XmlNodeType.Element && string.Compare(reader.Name, MMUseCase.XMLTAG, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                MMUseCase info = new MMUseCase();
                                info.ReadXml(reader);
                                infos.Add(info);
                            }
                        }
                    }
                }
            }

            // The merge runs even when the definition is missing or empty, so the result always
            // contains a BriritorBatchUtilities entry.
            MergeStandard(infos);

            return infos;
        }

        /// <summary>
        /// Ensures the BriritorBatchUtilities use case always has an ADIF scope containing its
        /// standard category. Adjoin keeps this from adding a duplicate.
        /// </summary>
        private static void MergeStandard(List<MMUseCase> infos)
        {
            // Only the first BriritorBatchUtilities entry and its first ADIF scope receive the
            // standard category.
            MMUseCase info = infos.Find((m) => { return m.UseCase == UseCases.BriritorBatchUtilities; });
            if (info == null)
            {
                info = new MMUseCase() { UseCase = UseCases.BriritorBatchUtilities };
                infos.Add(info);
            }
            MMUseCaseScope scope = info.Scopes.Find((s) => { return s.Scope == Scopes.ADIF; });
            if (scope == null)
            {
                scope = new MMUseCaseScope() { Scope = Scopes.ADIF };
                info.Scopes.Add(scope);
            }
            scope.Categories.Adjoin(StandardCategories.BriritorBatchUtilities.ToString());
        }

        /// <summary>
        /// Merges the categories of the given scope from every use case into one array.
        /// </summary>
        public static AlfaStrArray GetAllCategories(AlfaModelSource ms, Scopes scope)
        {
            AlfaStrArray categories = new AlfaStrArray();
            foreach (MMUseCase uci in ReadUseCaseInfo(ms))
            {
                foreach (MMUseCaseScope scp in uci.Scopes)
                {
                    if (scp.Scope == scope)
                    {
                        categories.Adjoin(scp.Categories);
                    }
                }
            }

            return categories;
        }

        /// <summary>
        /// Unions the categories of all matching scopes on all entries for useCase, so repeated
        /// UseCaseInfo or ScopeInfo elements add to each other rather than the first one winning.
        /// </summary>
        public static AlfaStrArray GetCategories(AlfaModelSource ms, UseCases useCase, Scopes scope)
        {
            AlfaStrArray categories = new AlfaStrArray();
            foreach (var cat in ReadUseCaseInfo(ms).Where(it => it.UseCase == useCase).SelectMany(it => it.Scopes.Where(s => s.Scope == scope)).Select(s => s.Categories))
            {
                categories.Adjoin(cat);
            }

            return categories;
        }

        public static bool CheckReportCategory(AlfaModelSource ms, UseCases useCase, string aCategory)
        {
            return CheckCategory(ms, useCase, Scopes.Report, aCategory);
        }

        public static bool CheckADIFCategory(AlfaModelSource ms, UseCases useCase, string aCategory)
        {
            return CheckCategory(ms, useCase, Scopes.ADIF, aCategory);
        }

        public static bool CheckConditionCategory(AlfaModelSource ms, UseCases useCase, string aCategory)
        {
            return CheckCategory(ms, useCase, Scopes.Condition, aCategory);
        }

        public static bool CheckEventCategory(AlfaModelSource ms, UseCases useCase, string aCategory)
        {
            return CheckCategory(ms, useCase, Scopes.Event, aCategory);
        }

        public static bool CheckWorkflowCategory(AlfaModelSource ms, UseCases useCase, string aCategory)
        {
            return CheckCategory(ms, useCase, Scopes.Workflow, aCategory);
        }

        /// <summary>
        /// Any exception while reading or parsing the definition is caught and reported as false,
        /// so a definition that fails to load denies every category.
        /// </summary>
        private static bool CheckCategory(AlfaModelSource ms, UseCases useCase, Scopes scope, string aCategory)
        {
            try
            {
                return GetCategories(ms, useCase, scope).Contains(aCategory);
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    public class MMUseCase : IAlfaXmlSerializable
    {
        public const string XMLOBJECT = "UseCaseCategories";
        public const string XMLTAG = "UseCaseInfo";

        #region Properties

        public MMUseCaseManager.UseCases UseCase;
        #endregion

        public MMUseCaseScopeArray Scopes = new MMUseCaseScopeArray();

    #region IAlfaXmlSerializable Members

    public string XmlElementTag
    {
        get
        {
            return XMLTAG;
        }
    }

    /// <summary>
    /// A Categories attribute directly on UseCaseInfo is read as a Report scope, added before any
    /// ScopeInfo children. A missing or unparsed UseCase attribute becomes Unspecified.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        if (!XmlSerializableUtils.GetEnumValue(reader, "UseCase", out UseCase))
            UseCase = MMUseCaseManager.UseCases.Unspecified;
        AlfaStrArray categories = new AlfaStrArray();
        if (XmlSerializableUtils.GetStrArrayValue(reader, "Categories", categories, ','))
        {
            MMUseCaseScope scopeInfo = new MMUseCaseScope() { Scope = MMUseCaseManager.Scopes.Report, Categories = categories };
            Scopes.Add(scopeInfo);
        }

        // An empty element has no end tag, so reading on would consume the following UseCaseInfo
        // elements.
        if (reader.IsEmptyElement)
        {
            return;
        }
        // The loop ends at the first end tag, because MMUseCaseScope.ReadXml reads only attributes
        // and does not move the reader. A ScopeInfo with an end tag of its own therefore stops
        // reading here, and any later ScopeInfo children are left to the outer loop, which ignores
        // them.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == MMUseCaseScope.XMLTAG)
            {
                MMUseCaseScope scopeInfo = new MMUseCaseScope();
                scopeInfo.ReadXml(reader);
                Scopes.Add(scopeInfo);
            }
            else if (reader.NodeType == XmlNodeType.EndElement)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Writes only UseCase and the ScopeInfo children, so categories read from a Categories
    /// attribute come back out as a ScopeInfo with Scope Report.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(XMLTAG);
        writer.WriteAttributeString("UseCase", UseCase.ToString());
        Scopes.ForEach((s) => { s.WriteXml(writer); });
        writer.WriteEndElement();
    }

    #endregion
}

public class MMUseCaseScope : IAlfaXmlSerializable
{
    public const string XMLTAG = "ScopeInfo";

    #region Properties

    public MMUseCaseManager.Scopes Scope;
    public AlfaStrArray Categories = new AlfaStrArray();

    #endregion

    #region IAlfaXmlSerializable Members

    public string XmlElementTag
    {
        get
        {
            return XMLTAG;
        }
    }

    /// <summary>
    /// Missing or unparsed attributes fall back to Unspecified and an empty category list; the
    /// reader is left on this element.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        if (!XmlSerializableUtils.GetEnumValue(reader, "Scope", out Scope))
            Scope = MMUseCaseManager.Scopes.Unspecified;
        if (!XmlSerializableUtils.GetStrArrayValue(reader, "Categories", Categories, ','))
            Categories = new AlfaStrArray();
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(XMLTAG);
        writer.WriteAttributeString("Scope", Scope.ToString());
        // The categories are joined with ToCommaString, and ReadXml splits them again on ','.
        writer.WriteAttributeString("Categories", Categories.ToCommaString());
        writer.WriteEndElement();
    }

    #endregion

}

    public class MMUseCaseArray : List<MMUseCase>
    {
    }
}
