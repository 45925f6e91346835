using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using AlfaCore;
using QuanoLix;
using PrideRen;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    /// <summary>
    /// Helpers shared by the chat bot: text sanitizing for matching and training, keywords, and
    /// the captions and names of classes and stereotypes of the meta-model.
    /// </summary>
    public static class Utilities
    {
        private static readonly Regex MultipleSpaces = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Lower-cased text with every character that is not a letter or a digit turned into a
        /// space and the spaces collapsed, so that two captions compare on their words only.
        /// </summary>
        public static string SanitizeForCosineSimilarity(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return SanitizeNonAlfaNumChars(text).ToLowerInvariant();
        }

        /// <summary>
        /// Every character that is not a letter, a digit or a white space becomes a space; runs of
        /// spaces become one, and the result is trimmed. The case is kept.
        /// </summary>
        public static string SanitizeNonAlfaNumChars(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
                sb.Append(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) ? c : ' ');
            return MultipleSpaces.Replace(sb.ToString(), " ").Trim();
        }

        /// <summary>
        /// A training phrase as the NLP engine and the processed samples store it: lower-cased,
        /// with only letters, digits, apostrophes and single spaces left. The result holds no
        /// regular-expression metacharacters, so it can be used inside a pattern.
        /// </summary>
        public static string SanitizeTrainingPhrase(string phrase)
        {
            if (string.IsNullOrEmpty(phrase))
                return string.Empty;
            var sb = new StringBuilder(phrase.Length);
            foreach (char c in phrase)
                sb.Append(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '\'' ? c : ' ');
            return MultipleSpaces.Replace(sb.ToString(), " ").Trim().ToLowerInvariant();
        }

        /// <summary>
        /// The user's message with line breaks and runs of white space collapsed to one space and
        /// trimmed; null gives an empty text.
        /// </summary>
        public static string SanitizeQueryText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return MultipleSpaces.Replace(text, " ").Trim();
        }

        /// <summary>
        /// The distinct words of the text (letters and digits only, lower-cased), in their order
        /// of appearance.
        /// </summary>
        public static List<string> ExtractKeywords(string text)
        {
            return SanitizeForCosineSimilarity(text)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The translated caption of the class, or of its stereotype when a stereotype name is
        /// given; the name stands in for an empty caption. Empty when the class is not found.
        /// </summary>
        public static string GetClassOrStereotypeCaption(AlfaModelSource ms, string className, string stereotypeName)
        {
            return GetClassOrStereotypeCaption(ms?.FindClassByName(className), stereotypeName);
        }

        /// <summary>
        /// The translated caption of alfaClass, or of its stereotype stereotypeName when given and
        /// found; the name stands in for an empty caption.
        /// </summary>
        public static string GetClassOrStereotypeCaption(AlfaClass alfaClass, string stereotypeName)
        {
            if (alfaClass == null)
                return string.Empty;
            AlfaStereotype stereotype = FindStereotype(alfaClass, stereotypeName);
            if (stereotype != null)
                return Tr.TranslateMM(string.IsNullOrEmpty(stereotype.Caption) ? stereotype.Name : stereotype.Caption);
            return Tr.TranslateMM(string.IsNullOrEmpty(alfaClass.Caption) ? alfaClass.Name : alfaClass.Caption);
        }

        /// <summary>
        /// The translated plural caption of the class or of its stereotype; the singular caption
        /// stands in where no plural is set.
        /// </summary>
        public static string GetClassOrStereotypeCaptionPlural(AlfaModelSource ms, string className, string stereotypeName)
        {
            AlfaClass alfaClass = ms?.FindClassByName(className);
            if (alfaClass == null)
                return string.Empty;
            AlfaStereotype stereotype = FindStereotype(alfaClass, stereotypeName);
            string plural = stereotype != null ? stereotype.CaptionPlural : alfaClass.CaptionPlural;
            if (string.IsNullOrEmpty(plural))
                return GetClassOrStereotypeCaption(alfaClass, stereotypeName);
            return Tr.TranslateMM(plural);
        }

        /// <summary>
        /// The class and the stereotype joined as a full class name ("Class:Stereotype"), the form
        /// in which workflow templates name their base classes.
        /// </summary>
        public static string GetClassAndStereotypeCombinedCaption(AlfaModelSource ms, string className, string stereotypeName)
        {
            return AlfaClass.ToFullClassName(className, stereotypeName);
        }

        /// <summary>
        /// The full class name ("Class:Stereotype") of classOrStereotype.
        /// </summary>
        public static string GetClassAndStereotypeCombinedCaption(AlfaModelSource ms, ClassOrStereotype classOrStereotype)
        {
            if (classOrStereotype == null)
                return string.Empty;
            return GetClassAndStereotypeCombinedCaption(ms, classOrStereotype.ClassName, classOrStereotype.StereotypeName);
        }

        /// <summary>
        /// The class or stereotype named by a full class name ("Class:Stereotype" or "Class"),
        /// with its captions.
        /// </summary>
        public static ClassOrStereotype GetClassOrStereotype(AlfaModelSource ms, string fullClassName)
        {
            string stereotypeName = string.Empty;
            string className = AlfaClass.ParseClassName(fullClassName, ref stereotypeName);
            return new ClassOrStereotype(ms, className, stereotypeName);
        }

        /// <summary>
        /// The stereotype name of the referenced object ("" when none); its class name goes to
        /// className.
        /// </summary>
        public static string GetObjectClassAndStereotype(AlfaModelSource ms, AlfaReference objRef, out string className)
        {
            string stereotypeName = string.Empty;
            className = AlfaClass.ParseClassName(ms.GetClassAndStereotypeName(objRef), ref stereotypeName);
            return stereotypeName;
        }

        /// <summary>
        /// The column that holds the translated values of a multi-culture column in the current
        /// data culture (e.g. NAME_9), or the column itself when the data culture is the base one.
        /// </summary>
        public static string GetColumnNameForCulture(AlfaModelSource ms, string columnName)
        {
            if (ms != null && ms.IsTranslationCulture())
                return columnName + "_" + ms.DataCulture;
            return columnName;
        }

        /// <summary>
        /// The entry of the set that is closest to value by cosine similarity of their sanitized
        /// texts (bigrams, unigrams for a single character), when its score is above the
        /// threshold; otherwise a match with a null item and a score of 0.
        /// </summary>
        public static FuzzyMatch<string> SpellCheck(IEnumerable<string> candidates, string value, double threshold)
        {
            var best = new FuzzyMatch<string>(null, 0);
            string sanitizedValue = SanitizeForCosineSimilarity(value);
            if (candidates == null || string.IsNullOrEmpty(sanitizedValue))
                return best;

            int ngramSize = sanitizedValue.Length > 1 ? 2 : 1;
            foreach (string candidate in candidates)
            {
                string sanitizedCandidate = SanitizeForCosineSimilarity(candidate);
                if (string.IsNullOrEmpty(sanitizedCandidate))
                    continue;
                double score = CosineSimilarity.Calc(sanitizedValue, sanitizedCandidate, ngramSize);
                if (score > threshold && score > best.Score)
                {
                    best.Item = candidate;
                    best.Score = score;
                }
            }
            return best;
        }

        /// <summary>
        /// The display text of the referenced object: the values of the image properties set for
        /// the class or stereotype (the class's default image properties where none are set),
        /// joined by spaces.
        /// </summary>
        public static string GetObjRefImage(AlfaModelSource ms, AlfaReference objRef, string className, string stereotypeName)
        {
            if (ms == null || AlfaReference.IsNullOrEmpty(objRef))
                return string.Empty;
            string imageProperties = AlfaClassUtils.GetClassSettings(ms, className, stereotypeName)?.ImageProperties;
            if (string.IsNullOrEmpty(imageProperties))
                imageProperties = ms.ViewManager.GetDefaultImageProperties(className);
            return ms.GetInstanceImage(objRef, imageProperties ?? string.Empty, " ");
        }

        /// <summary>
        /// Validates the stored configuration object against its XSD; the errors (message, line,
        /// position) are listed in one AlfaException. XML that cannot be read throws it with the
        /// reader's message.
        /// </summary>
        public static void ValidateConfigAgainstXsd(AlfaXmlObject config)
        {
            if (config == null || string.IsNullOrEmpty(config.XmlXsd))
                return;
            try
            {
                var errors = new List<string>();
                XmlHelper.ValidateXmlAgainstXsd(config.XmlDef, config.XmlXsd, (o, a) =>
                {
                    if (a.Severity == XmlSeverityType.Error)
                        errors.Add(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorDetails), a.Message, a.Exception.LineNumber, a.Exception.LinePosition));
                });
                if (errors.Count > 0)
                {
                    var message = new StringBuilder();
                    message.AppendLine(ExtensionsTr.Tr(Constants.Messages.Error.XmlValidationErrorIntro));
                    foreach (string error in errors)
                        message.AppendLine(error);
                    throw new AlfaException(message.ToString());
                }
            }
            catch (XmlException ex)
            {
                throw new AlfaException(ex.Message);
            }
        }

        /// <summary>
        /// The translated captions of the artifact classes and of their stereotypes: the values
        /// the user names a class or stereotype by.
        /// </summary>
        public static List<string> GetClassOrStereotypeCaptions(AlfaModelSource ms)
        {
            var captions = new List<string>();
            foreach (string className in ms.GetAllSubClassesNames("Artifact"))
            {
                AlfaClass alfaClass = ms.FindClassByName(className);
                if (alfaClass == null)
                    continue;
                captions.Add(Tr.TranslateMM(alfaClass.Caption));
                foreach (AlfaStereotype stereotype in alfaClass.Stereotypes)
                    captions.Add(Tr.TranslateMM(stereotype.Caption));
            }
            return captions;
        }

        public static HashSet<string> GetClassAndStereotypeHashSet(AlfaModelSource ms)
        {
            return ToHashSet(GetClassOrStereotypeCaptions(ms));
        }

        /// <summary>
        /// The translated captions of the aspects (views of the object views of the current view
        /// scheme) that can be navigated to (wizard steps left out) and that can be edited.
        /// </summary>
        public static (List<string>, List<string>) GetAspectEntitiesCaptions(AlfaModelSource ms)
        {
            var navCaptions = new List<string>();
            var editCaptions = new List<string>();
            foreach (Aspect aspect in new ObjViewAspectFinder(ms).Find(ms.Solution.CurrentViewScheme))
            {
                string caption = Tr.TranslateMM(aspect.ViewCaption);
                if (string.IsNullOrEmpty(caption))
                    continue;
                if (aspect.ViewType != ObjectViewType.WizardStep)
                    navCaptions.Add(caption);
                editCaptions.Add(caption);
            }
            return (navCaptions, editCaptions);
        }

        public static HashSet<string> GetNavAspectHashSet(AlfaModelSource ms)
        {
            return ToHashSet(GetAspectEntitiesCaptions(ms).Item1);
        }

        public static HashSet<string> GetEditAspectHashSet(AlfaModelSource ms)
        {
            return ToHashSet(GetAspectEntitiesCaptions(ms).Item2);
        }

        /// <summary>
        /// The translated captions of the diagram definitions: the class of a standard diagram
        /// (left out when it is one of the excluded classes), the definition itself for a report
        /// (custom) diagram.
        /// </summary>
        public static HashSet<string> GetDiagramDefHashSet(AlfaModelSource ms, List<string> excludedDiagramClasses)
        {
            return ToHashSet(GetDiagramDefs(ms, excludedDiagramClasses).Select(def => def.Item2));
        }

        public static HashSet<string> GetBusinessFunctionHashSet(AlfaModelSource ms)
        {
            return ToHashSet(ms.ViewManager.BusinessFunctions.Cast<AlfaBFunction>().Select(function => Tr.TranslateMM(function.Caption)));
        }

        /// <summary>
        /// The translated captions of the user's active workflow templates that can be started by
        /// hand.
        /// </summary>
        public static HashSet<string> GetWorkflowTemplatesHashSet(AlfaModelSource ms)
        {
            return ToHashSet(GetManualWorkflowTemplates(ms).Select(template => Tr.TranslateMM(template.Caption)));
        }

        /// <summary>
        /// The user's active workflow templates that can be started by hand, as chat workflows.
        /// </summary>
        public static List<Workflow> FindAllWorkflows(AlfaModelSource ms)
        {
            return GetManualWorkflowTemplates(ms)
                .Select(template => new Workflow(template.Name) { Caption = template.Caption })
                .ToList();
        }

        /// <summary>
        /// The text that stands for an entity of the given type in a sample phrase, the same
        /// sample words the training phrases use.
        /// </summary>
        public static string GetChatBotEntitySampleValue(string entityName)
        {
            switch (entityName)
            {
                case "classorstereotypecaption":
                    return "application";
                case "navigationaspect":
                case "editaspect":
                    return "information flows";
                case "diagramdefcaption":
                    return "meta-model diagram";
                case "businessfunctioncaption":
                    return "capture applications";
                case "workflowtemplatecaption":
                    return "demand management";
                default:
                    return "free-form text";
            }
        }

        /// <summary>
        /// The objects of the class (of the stereotype when one is given) whose name is the given
        /// caption, ignoring case: the name in column 0, each row referencing its object.
        /// </summary>
        public static AlfaDataSet FindArtifactsByName(AlfaModelSource ms, string className, string stereotypeName, string caption)
        {
            return FindArtifacts(ms, className, stereotypeName, new[] { caption }, false);
        }

        /// <summary>
        /// All objects of the class (of the stereotype when one is given): the name in column 0,
        /// each row referencing its object.
        /// </summary>
        public static AlfaDataSet FindAllArtifacts(AlfaModelSource ms, string className, string stereotypeName)
        {
            return FindArtifacts(ms, className, stereotypeName, new string[0], false);
        }

        /// <summary>
        /// The objects of the class (of the stereotype when one is given) whose name holds every
        /// keyword, ignoring case.
        /// </summary>
        public static AlfaDataSet FindArtifactsByKeywords(AlfaModelSource ms, string className, string stereotypeName, List<string> keywords)
        {
            return FindArtifacts(ms, className, stereotypeName, keywords ?? new List<string>(), true);
        }

        /// <summary>
        /// The settings of a customized class ("Class" or "Class:Stereotype") in the view scheme.
        /// </summary>
        public static AlfaClassSettings GetClassSettingsForCstm(AlfaModelSource ms, AlfaViewScheme viewScheme, AlfaClassCstm classCstm)
        {
            return ms.Solution.GetClassSettings(viewScheme, classCstm.Name);
        }

        /// <summary>
        /// True when the class settings exclude the view, when the current view scheme excludes it
        /// for the class's object view, or when the solution hides it.
        /// </summary>
        public static bool IsViewEntryExcluded(AlfaModelSource ms, AlfaClassSettings cs, AlfaViewEntry entry, string stereotypeName)
        {
            if (cs == null || entry == null)
                return true;
            if (new AlfaStrArray(cs.ExcludedViews, ',').Contains(entry.Name))
                return true;
            AlfaObjectViewCstm cstm = GetObjectViewCstm(ms, cs, stereotypeName);
            if (cstm != null && cstm.IsEntryExcluded(entry.Name, entry.Type))
                return true;
            return entry.Type == AlfaViewEntry.Types.GraphicView && ms.Solution.IsViewExcluded(entry.Name);
        }

        /// <summary>
        /// As above, for an entry of a workspace of the object view: the view scheme may exclude
        /// it within that workspace.
        /// </summary>
        public static bool IsViewEntryExcluded(AlfaModelSource ms, AlfaClassSettings cs, AlfaWorkSpaceDef workSpace, AlfaViewEntry entry, string stereotypeName)
        {
            if (IsViewEntryExcluded(ms, cs, entry, stereotypeName))
                return true;
            AlfaObjectViewCstm cstm = GetObjectViewCstm(ms, cs, stereotypeName);
            return cstm != null && workSpace != null && cstm.IsViewExcluded(workSpace.Name, entry.Name, entry.Type);
        }

        /// <summary>
        /// True when the current view scheme excludes the cockpit from the class's object view.
        /// </summary>
        public static bool IsCockpitExcluded(AlfaModelSource ms, AlfaClassSettings cs, string cockpitName)
        {
            AlfaObjectViewCstm cstm = GetObjectViewCstm(ms, cs, null);
            return cstm != null && cstm.ExcludedCockpits != null && cstm.ExcludedCockpits.Contains(cockpitName);
        }

        /// <summary>
        /// For each explorer, the names of the business functions that hold it.
        /// </summary>
        public static Dictionary<string, List<string>> GetAllBusinessFunctionsForExplorers(AlfaModelSource ms)
        {
            var explorerFunctions = new Dictionary<string, List<string>>();
            foreach (AlfaBFunction function in ms.ViewManager.BusinessFunctions)
            {
                foreach (string item in function.Items)
                {
                    if (ms.ViewManager.Explorers.FindByName(item) == null)
                        continue;
                    if (!explorerFunctions.TryGetValue(item, out List<string> functions))
                        explorerFunctions[item] = functions = new List<string>();
                    if (!functions.Contains(function.Name))
                        functions.Add(function.Name);
                }
            }
            return explorerFunctions;
        }

        /// <summary>
        /// The diagrams of every diagram definition (or of the one whose caption is given): the
        /// rows hold REFSTR, NAME, the diagram class, MASTEROBJECT and the definition's caption,
        /// in the column order of DiagramFinder. A caption or a master object, when given, must
        /// match (the caption ignoring case); the names, when given, must all be in the caption.
        /// </summary>
        public static AlfaDataSet FindDiagram(AlfaModelSource ms, string caption, List<string> keywords, string defCaption, AlfaReference masterObjRef)
        {
            var result = CreateDataSet("REFSTR", "NAME", "DIAGRAM_CLASSNAME", "MASTER_OBJECT", "DEF_CAPTION");
            var excluded = new AlfaChatBotManager(ms.Context).ExcludedDiagramClasses;
            foreach (var def in GetDiagramDefs(ms, excluded))
            {
                if (!string.IsNullOrEmpty(defCaption) && !string.Equals(def.Item2, defCaption, StringComparison.OrdinalIgnoreCase))
                    continue;
                bool isReportDiagram = def.Item1 == ReportDiagramClass;
                AlfaDataSet ds = ms.GetDataSet(new AlfaSql(def.Item1, isReportDiagram ? "NAME,MASTEROBJECT,DIAGRAMDEF_CAPTION" : "NAME,MASTEROBJECT"));
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    string name = row.Values[0].ToString();
                    if (isReportDiagram && !string.Equals(Tr.TranslateMM(row.Values[2].ToString()), def.Item2, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (!string.IsNullOrEmpty(caption) && !string.Equals(name, caption, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (keywords != null && !keywords.All(k => name.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0))
                        continue;
                    string master = row.Values[1].ToString();
                    if (!AlfaReference.IsNullOrEmpty(masterObjRef) && master != masterObjRef.ToString())
                        continue;
                    string diagramClass = ms.FindClassById(row.Reference.ClassId)?.Name ?? def.Item1;
                    AddRow(result, row.Reference, row.Reference.ToString(), name, diagramClass, master, def.Item2);
                }
            }
            return result;
        }

        /// <summary>
        /// The diagrams whose name holds every keyword, ignoring case.
        /// </summary>
        public static AlfaDataSet FindDiagramByKeywords(AlfaModelSource ms, List<string> keywords)
        {
            return FindDiagram(ms, string.Empty, keywords ?? new List<string>(), string.Empty, new AlfaReference());
        }

        /// <summary>
        /// The report that shows a custom (report) diagram: the report named by the diagram's
        /// definition, REFSTR in column 0; no row when there is none.
        /// </summary>
        public static AlfaDataSet FindCustomDiagramReport(AlfaModelSource ms, string diagramRef)
        {
            var result = CreateDataSet("REFSTR");
            string diagramDef = ms.Context.GetStrValue(new AlfaReference(diagramRef), "DIAGRAMDEF");
            AlfaReport report = string.IsNullOrEmpty(diagramDef) ? null : ms.ReportManager.GetReport(diagramDef);
            if (report != null)
                AddRow(result, report.Reference, report.Reference.ToString());
            return result;
        }

        /// <summary>
        /// The text shown for a diagram: its caption with the definition's caption.
        /// </summary>
        public static string GetDiagramCaption(AlfaModelSource ms, Diagram diagram)
        {
            if (string.IsNullOrEmpty(diagram.DefCaption))
                return diagram.Caption;
            return diagram.Caption + " (" + Tr.TranslateMM(diagram.DefCaption) + ")";
        }

        public static List<string> GetDiagramCaptions(AlfaModelSource ms, IEnumerable<Diagram> diagrams)
        {
            return diagrams.Select(diagram => GetDiagramCaption(ms, diagram)).ToList();
        }

        /// <summary>
        /// The display texts of the objects, as GetObjRefImage gives them.
        /// </summary>
        public static List<string> GetObjRefImages(AlfaModelSource ms, IEnumerable<AlfaObject> objects)
        {
            return objects.Select(obj => GetObjRefImage(ms, obj.Ref, obj.ClassOrStereotype.ClassName, obj.ClassOrStereotype.StereotypeName)).ToList();
        }

        /// <summary>
        /// The reports open to the chat bot whose translated caption holds every keyword,
        /// ignoring case.
        /// </summary>
        public static List<Report> SearchReportByKeywords(AlfaModelSource ms, List<string> keywords)
        {
            var reports = new List<Report>();
            if (keywords == null || keywords.Count == 0)
                return reports;
            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (!report.ApplicableForAlfaBot)
                    continue;
                string caption = Tr.TranslateMM(report.Caption);
                if (keywords.All(k => caption.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0))
                    reports.Add(new Report(report.Reference, caption, report.BusinessComment));
            }
            return reports;
        }

        /// <summary>
        /// The references of the reports the configured AnalyzeIntentUserPermissionReport returns
        /// for the user; empty (no filtering) when none is configured or found.
        /// </summary>
        public static HashSet<string> GetAnalyzeIntentUserReleveantReportsHash(AlfaModelSource ms)
        {
            var refs = new HashSet<string>();
            string reportName = new AlfaChatBotConfig(ms).AnalyzeIntentUserPermissionReport;
            AlfaReport report = string.IsNullOrEmpty(reportName) ? null : ms.ReportManager.GetReport(reportName);
            if (report == null)
                return refs;
            AlfaDataSet ds = new CustomReportExecutor(ms).ExecuteQuery(report.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, new AlfaNameValueCollection());
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                if (!row.Reference.IsEmpty)
                    refs.Add(row.Reference.ToString());
            }
            return refs;
        }

        /// <summary>
        /// The names of the indicator types open to the profile: those that name no user
        /// profile, and those that name this one.
        /// </summary>
        public static HashSet<string> GetAllowedIndicatorsForUserProfile(AlfaModelSource ms, AlfaReference profileRef)
        {
            var names = ToHashSet(new string[0]);
            bool hasProfiles = ms.FindClassByName("INDICATORTYPE")?.HasProperty("UserProfiles") == true;
            AlfaDataSet ds = ms.GetDataSet(new AlfaSql("INDICATORTYPE", hasProfiles ? "Name,UserProfiles" : "Name"));
            for (int i = 0; i < ds.Count; i++)
            {
                if (hasProfiles)
                {
                    AlfaRefArray profiles = ds.GetRefArray(i, "UserProfiles");
                    if (profiles.Count > 0 && !profiles.Contains(profileRef))
                        continue;
                }
                names.Add(ds.Rows[i].Values[0].ToString());
            }
            return names;
        }

        private const string ReportDiagramClass = "ReportDiagram";

        private static HashSet<string> ToHashSet(IEnumerable<string> values)
        {
            return new HashSet<string>(values.Where(v => !string.IsNullOrEmpty(v)), StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<AlfaWorkflowTemplate> GetManualWorkflowTemplates(AlfaModelSource ms)
        {
            return AlfaWorkflowManager.GetUserWorkflowTemplates(ms, ms.User, default(MMUseCaseManager.UseCases))
                .Cast<AlfaWorkflowTemplate>()
                .Where(template => template.IsActive && template.ManualStart);
        }

        /// <summary>
        /// The diagram definitions as (class of their diagrams, translated caption): a definition
        /// named after a class is a standard diagram of that class (left out when the class is
        /// excluded); any other is a report diagram of that definition.
        /// </summary>
        private static List<Tuple<string, string>> GetDiagramDefs(AlfaModelSource ms, List<string> excludedDiagramClasses)
        {
            var defs = new List<Tuple<string, string>>();
            foreach (var diagramDef in ms.DiagramManager.DiagramDefs)
            {
                AlfaClass ownerClass = ms.FindClassByName(diagramDef.Name);
                if (ownerClass == null)
                    defs.Add(Tuple.Create(ReportDiagramClass, Tr.TranslateMM(diagramDef.Caption)));
                else if (excludedDiagramClasses == null || !excludedDiagramClasses.Contains(ownerClass.Name))
                    defs.Add(Tuple.Create(ownerClass.Name, Tr.TranslateMM(ownerClass.Caption)));
            }
            return defs;
        }

        private static AlfaObjectViewCstm GetObjectViewCstm(AlfaModelSource ms, AlfaClassSettings cs, string stereotypeName)
        {
            if (cs == null || string.IsNullOrEmpty(cs.ObjectView))
                return null;
            string name = cs.ObjectView + ":" + cs.ClassName + (string.IsNullOrEmpty(stereotypeName) ? "" : ":" + stereotypeName);
            return ms.Solution.CurrentViewScheme?.GetObjectViewCustomization(name, false);
        }

        /// <summary>
        /// The objects of the class table (of the stereotype when given) as NAME (in the data
        /// culture) and REFSTR, each row referencing its object. The values are sent as query
        /// parameters: with bContains each must be in the name, else each must be the name.
        /// </summary>
        private static AlfaDataSet FindArtifacts(AlfaModelSource ms, string className, string stereotypeName, IEnumerable<string> values, bool bContains)
        {
            var result = CreateDataSet("NAME", "REFSTR");
            AlfaClass alfaClass = ms.FindClassByName(className);
            if (alfaClass == null || !alfaClass.HasTable)
                return result;

            AlfaDatabase db = ms.DB;
            string nameColumn = GetColumnNameForCulture(ms, "NAME");
            var sql = new StringBuilder("SELECT " + nameColumn + ", REFSTR FROM " + alfaClass.DBTableName + " WHERE " + nameColumn + " IS NOT NULL");
            var parameters = new List<string>();
            if (!string.IsNullOrEmpty(stereotypeName))
            {
                sql.Append(" AND STEREOTYPE = " + db.ParamPrefix + "P" + parameters.Count);
                parameters.Add(stereotypeName);
            }
            foreach (string value in values)
            {
                sql.Append(bContains
                    ? " AND UPPER(" + nameColumn + ") LIKE UPPER(" + db.ParamPrefix + "P" + parameters.Count + ")"
                    : " AND UPPER(" + nameColumn + ") = UPPER(" + db.ParamPrefix + "P" + parameters.Count + ")");
                parameters.Add(bContains ? "%" + value + "%" : value);
            }
            sql.Append(" ORDER BY " + nameColumn);

            AlfaDataSet ds;
            using (IDbCommand command = db.CreateCommandObject(sql.ToString()))
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    IDbDataParameter param = db.CreateParameterObject();
                    param.ParameterName = db.ParamPrefix + "P" + i;
                    param.DbType = DbType.String;
                    param.Direction = ParameterDirection.Input;
                    param.Value = parameters[i];
                    command.Parameters.Add(param);
                }
                ds = db.GetDataSet(command);
            }
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                string refStr = row.Values[1].ToString();
                AddRow(result, new AlfaReference(refStr), row.Values[0].ToString(), refStr);
            }
            return result;
        }

        private static AlfaDataSet CreateDataSet(params string[] columns)
        {
            var ds = new AlfaDataSet();
            foreach (string column in columns)
                ds.Columns.Add(column);
            return ds;
        }

        private static void AddRow(AlfaDataSet ds, AlfaReference reference, params string[] values)
        {
            AlfaDataSetRow row = ds.AddEmptyRow();
            for (int i = 0; i < values.Length; i++)
                row.Values[i] = new AlfaStrValue(values[i]);
            row.Reference = reference;
        }

        private static AlfaStereotype FindStereotype(AlfaClass alfaClass, string stereotypeName)
        {
            if (string.IsNullOrEmpty(stereotypeName))
                return null;
            int index = alfaClass.GetStereotypeIndex(stereotypeName);
            return index >= 0 ? alfaClass.Stereotypes[index] : null;
        }
    }
}
