/*
 * Loads the project stereotype configuration from an XML definition, builds it into a parent/child
 * graph, and provides operations on projects and their linked records. Init fetches the definition
 * and hands it to ReadXml, which reads the settings attributes, collects Stereotype elements and
 * passes them to CreateParentsStructure; that method fills the shared root list and the name
 * lookup stDict, and SetAdditionalProperties then copies captions from the model. The stereotype
 * lookups return meaningful results only after a definition has been read. The remaining methods
 * work directly on database records: reusing, splitting and shifting skill requests and IT
 * resources, swapping a project with one of its solutions, and copying whole project trees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Syncfusion.XlsIO;

namespace ITPlanSolution
{
/// <summary>
/// Serialized as one element named by XMLTAG: settings are stored as attributes and the root
/// stereotypes as child elements, and ReadXml and WriteXml use the same attribute names so a
/// written definition can be read back.
/// </summary>
public class ProjectManager:IAlfaXmlSerializable
{
    /// <summary>
    /// Used as the element name on write, as the name matched on read, and as the key for fetching
    /// the stored definition in Init.
    /// </summary>
    public const string XMLTAG = "ProjectManager";
    /// <summary>
    /// Empty until a ProjectClassName attribute is read; WriteXml writes it back unchanged.
    /// </summary>
    private string projectClassName = "";
    private IAlfaContext cntx;
    /// <summary>
    /// Resolved from projectClassName when the attribute is read and stays null if the attribute is
    /// absent or no class has that name.
    /// </summary>
    private AlfaClass projectClass;
    /// <summary>
    /// After CreateParentsStructure this holds only the stereotypes without parents; their
    /// descendants are reachable through each stereotype's Stereotypes list and through stDict.
    /// </summary>
    private ProjectStereotypeArray stereotypes = new ProjectStereotypeArray();
    /// <summary>
    /// Defaults apply when the attributes are missing; ReadXml turns bScenarios off whenever it and
    /// bSolutions are both true.
    /// </summary>
    private bool bSolutions = true;
    private bool bScenarios = false;
    private bool bBaselines = false;
    /// <summary>
    /// Accepted from XML only in the range (0, 24]; otherwise the previous value, initially 8, is
    /// kept.
    /// </summary>
    private double workdayHours = 8.0;
    /// <summary>
    /// Replaced by ReadXml only when the attribute holds non-blank text, so an empty attribute
    /// keeps the current list.
    /// </summary>
    private AlfaStrArray conflictStatuses = new AlfaStrArray();

    public string XmlElementTag { get { return XMLTAG; } }


    /// <summary>
    /// Maps each stereotype name, roots and descendants alike, to the single primary instance
    /// chosen for that name; rebuilt together with stereotypes in CreateParentsStructure.
    /// </summary>
    Dictionary<string, ProjectStereotype> stDict = new Dictionary<string, ProjectStereotype>();


    /// <summary>
    /// Stores the context only; the stereotype structure stays empty until Init or ReadXml runs.
    /// </summary>
    public ProjectManager(IAlfaContext aCntx)
    {
        cntx = aCntx;
    }

    /// <summary>
    /// Every later model or database call goes through this context, so replacing it redirects all
    /// following lookups and writes.
    /// </summary>
    public IAlfaContext Cntx
    {
        get
        {
            return cntx;
        }
        set
        {
            cntx = value;
        }
    }

    public string ProjectClassName { get { return projectClassName; } }

    public AlfaClass ProjectClass { get { return projectClass; } }

    /// <summary>
    /// Returns the live root list, so changes a caller makes to it affect this manager and what
    /// WriteXml writes.
    /// </summary>
    public ProjectStereotypeArray Roots
    {
        get { return stereotypes; }
    }

    public bool SolutionsActive
    {
        get { return bSolutions; }
    }

    public bool ScenariosActive
    {
        get { return bScenarios; }
    }

    public bool BaselinesActive
    {
        get { return bBaselines; }
    }

    public double WorkdayHours
    {
        get { return workdayHours; }
    }

    public AlfaStrArray ConflictStatuses
    {
        get { return conflictStatuses; }
        // The replacement list is what WriteXml writes next.
        set { conflictStatuses = value; }
    }


    /// <summary>
    /// Default architecture classes, used by GetArchitectureClasses for stereotypes that define
    /// none of their own; written to XML only when non-empty.
    /// </summary>
    AlfaStrArray architectureClasses = new AlfaStrArray();
    public AlfaStrArray ArchitectureClasses 
    {
        get { return architectureClasses; }
        set { architectureClasses = value; }
    }

    /// <summary>
    /// Clears only the root list before reading; stDict is rebuilt only when a definition reaches
    /// CreateParentsStructure, so with no stored definition GetStereotype can still return entries
    /// from an earlier read.
    /// </summary>
    public void Init()
    {
        stereotypes.Clear();
        string xmlTag = ProjectManager.XMLTAG;
        // The stored definition is looked up by the element tag and must be an AlfaXmlObject,
        // otherwise the cast throws InvalidCastException.
        AlfaXmlObject xmlObjDef = (AlfaXmlObject)cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlTag);
        if (xmlObjDef != null)
            ReadXml(xmlObjDef.XmlDef);
    }

    /// <summary>
    /// Scans the text for the first element named XMLTAG and passes the reader, positioned on that
    /// element, to the XmlReader overload, which consumes its content.
    /// </summary>
    public void ReadXml(string aDef)
    {
        // Only the empty string is skipped here; the text must not be null, because the
        // StringReader constructor throws ArgumentNullException for null.
        if (aDef == "")
            return;

        System.Xml.XmlTextReader reader = null;
        System.IO.StringReader textReader = null;
        // The finally block closes both readers even when a malformed definition makes
        // XmlTextReader throw part way through.
        try
        {
            textReader = new System.IO.StringReader(aDef);
            reader = new System.Xml.XmlTextReader(textReader);
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == ProjectManager.XMLTAG)
                            ReadXml(reader);
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // The first end element this loop sees ends the scan; after the inner
                        // ReadXml has consumed a ProjectManager element, any further sibling
                        // elements are not read.
                        return;
                }
            }
        }
        finally
        {
            if (textReader != null)
                textReader.Close();
            if (reader != null)
                reader.Close();
        }
    }

    /// <summary>
    /// Expects the reader on the ProjectManager start element: attributes are read first, then
    /// child Stereotype elements up to the matching end element, and finally the graph is rebuilt.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Attributes are visited by index; unknown names fall through to the default case and are
        // ignored.
        for (int i = 0; i < reader.AttributeCount; i++)
        {
            reader.MoveToAttribute(i);
            string attrName = reader.Name;
            switch (attrName)
            {
                case "ProjectClassName":
                    projectClassName = reader.Value;
                    // The class lookup runs once, when the attribute is read; if the name is
                    // unknown, projectClass becomes null.
                    projectClass = cntx.ModelSource.FindClassByName(projectClassName);
                    break;
                case "Solutions":
                    // The value is lowercased before parsing, so "True" and "TRUE" are accepted as
                    // well as "1" and "0"; invalid text is swallowed and the previous flag value
                    // stays in effect.
                    try { bSolutions = System.Xml.XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); } catch { }
                    break;
                case "Scenarios":
                    try { bScenarios = System.Xml.XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); } catch { }
                    break;
                case "Baselines":
                    try { bBaselines = System.Xml.XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); } catch { }
                    break;
                case "WorkdayHours":
                    double parsed = 8.0;
                    var styles = System.Globalization.NumberStyles.Float;
                    // Parsed with the invariant culture so "7.5" means seven and a half hours
                    // whatever the UI culture; for example "7.5" sets 7.5, while "0", "25" or
                    // "abc" leave the previous value.
                    if (double.TryParse(reader.Value, styles, System.Globalization.CultureInfo.InvariantCulture, out parsed))
                    {
                        if (parsed > 0 && parsed <= 24) workdayHours = parsed;
                    }
                    break;
                case "ConflictStatuses":
                    string statusesStr = reader.Value.Trim();
                    if (!string.IsNullOrEmpty(statusesStr))
                    {
                        // Split on commas; blank text leaves the existing list in place rather
                        // than clearing it.
                        conflictStatuses = new AlfaStrArray(statusesStr, ',');
                    }
                    break;
                case "ArchitectureClasses":
                    string archClassesStr = reader.Value.Trim();
                    if (!string.IsNullOrEmpty(archClassesStr))
                    {
                        architectureClasses = AlfaStrArray.FromCommaString(archClassesStr);
                    }
                    break;
                default: break;
            }
        }
        // Solutions and Scenarios are mutually exclusive, and Solutions wins: with both attributes
        // "true", only bSolutions stays set.
        if (bScenarios && bSolutions) bScenarios = false; // cannot be both
        cntx.ModelSource.FindClassByName("Project");

        // Moves the reader off the last attribute and back to the element, so IsEmptyElement and
        // Read apply to the element itself.
        reader.MoveToElement();

        // A self-closing element has no stereotypes; CreateParentsStructure is not called, so the
        // root list stays as Init left it and stDict keeps its previous entries.
        if (reader.IsEmptyElement)
            return;

        // Collects the Stereotype elements this loop meets, each read by ProjectStereotype.ReadXml
        // from its own start element.
        ProjectStereotypeArray initArray = new ProjectStereotypeArray();

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case System.Xml.XmlNodeType.Element:
                    if (reader.Name == "Stereotype")
                    {
                        ProjectStereotype stereotype = new ProjectStereotype();
                        stereotype.ReadXml(reader);
                        initArray.Add(stereotype);
                    }
                    break;
                // The first end element the loop sees is treated as the end of ProjectManager, so
                // nested stereotype elements must be fully consumed by ProjectStereotype.ReadXml
                // for this to close the right element.
                case System.Xml.XmlNodeType.EndElement:
                    CreateParentsStructure(initArray);
                    return;
            }
        }
        // Also builds the structure when the reader runs out without meeting an end element.
        CreateParentsStructure(initArray);
    }

    /// <summary>
    /// Reduces every stereotype occurrence in the XML to one primary per name, then rebuilds all
    /// parent/child links among the primaries only. Duplicates are marked, StereotypeRefs are
    /// resolved to primaries, each name gets the union of parent names from all of its occurrences,
    /// the old links are cleared, and the graph is re-linked by name. Roots (no parents) go to
    /// stereotypes and every primary goes to stDict.
    /// </summary>
    private void CreateParentsStructure(ProjectStereotypeArray initArray)
    {
        // Maps each name to its primary and the parent names it will be re-linked to.
        Dictionary<string, Tuple<ProjectStereotype, AlfaStrArray>> children = new Dictionary<string, Tuple<ProjectStereotype, AlfaStrArray>>();

        // Groups every occurrence, nested or top-level, by stereotype name.
        Dictionary<string, ProjectStereotypeArray> dict0 = new Dictionary<string, ProjectStereotypeArray>();
        // Maps each name to all of its occurrences together with the one chosen as primary.
        Dictionary<string, Tuple<ProjectStereotypeArray, ProjectStereotype>> dict1 = new Dictionary<string, Tuple<ProjectStereotypeArray, ProjectStereotype>>();
        ProjectStereotypeArray allArray = new ProjectStereotypeArray();

        // allArray is filled by GetAllChildren for each parsed stereotype, and everything grouped
        // below comes from that list.
        foreach (ProjectStereotype stereotype in initArray)
            stereotype.GetAllChildren(allArray);
        foreach (ProjectStereotype stereotype in allArray)
        {
            ProjectStereotypeArray stereotypeArray;
            if (!dict0.TryGetValue(stereotype.Name, out stereotypeArray))
            {
                stereotypeArray = new ProjectStereotypeArray();
                dict0.Add(stereotype.Name, stereotypeArray);
            }
            stereotypeArray.Add(stereotype);
        }
        // Example: two "Phase" entries where only the second lists child stereotypes or refs give
        // index 1, so the second becomes the primary and the first is marked; if no entry defines
        // children, the first one seen (index 0) is kept.
        foreach (string key in dict0.Keys)    // select only one template vor all same stereotypes, prefer one that defines children
        {
            ProjectStereotypeArray sameStereotypes = dict0[key];
            int index = 0;
            for (int i = 0; i < sameStereotypes.Count; i++)
                if (sameStereotypes[i].Stereotypes.Count > 0 || sameStereotypes[i].StereotypeRefs.Count > 0)
                {
                    index = i;
                    break;
                }
            for (int i = 0; i < sameStereotypes.Count; i++)
            {
                if (i == index) continue;
                // Marked occurrences are left out of ref linking and drop out of parent collection
                // through HasMarkedParent below.
                sameStereotypes[i].Mark(true);
            }
            dict1[key] = new Tuple<ProjectStereotypeArray, ProjectStereotype>(sameStereotypes, sameStereotypes[index]);
        }
        // Resolves each unmarked primary's StereotypeRefs by name to other primaries; a ref naming
        // an unknown stereotype is ignored, and one is linked only when the target is unmarked and
        // primary.HasParent(child) is false.
        foreach (string key in dict1.Keys)    // process children
        {
            var dtp = dict1[key];
            var sameStereotypes = dtp.Item1;
            ProjectStereotype primary = dtp.Item2;
            if (!primary.Marked)
            {
                foreach (string child in primary.StereotypeRefs)
                {
                    Tuple<ProjectStereotypeArray, ProjectStereotype> childTuple;
                    if (dict1.TryGetValue(child, out childTuple))
                    {
                        ProjectStereotype childStereotype = childTuple.Item2;
                        if (!childStereotype.Marked && !primary.HasParent(child))
                        {
                            primary.Stereotypes.Add(childStereotype);
                            childStereotype.Parents.Add(primary);
                        }
                    }
                }
            }
        }

        // Gathers parent names from every occurrence of a name, not just from the primary, so a
        // stereotype nested under several parents in the XML keeps all of them; parents that lie
        // below a marked node are left out.
        foreach (string key in dict1.Keys)
        {
            var dtp = dict1[key];
            var sameStereotypes = dtp.Item1;
            ProjectStereotype primary = dtp.Item2;
            if (!primary.Marked)
            {
                AlfaStrArray parentsReplacement = new AlfaStrArray();
                foreach (ProjectStereotype s in sameStereotypes)
                {
                    foreach (ProjectStereotype p in s.Parents)
                    {
                        if (!p.HasMarkedParent())
                            parentsReplacement.Adjoin(p.Name);
                    }
                }
                children.Add(key, new Tuple<ProjectStereotype, AlfaStrArray>(primary, parentsReplacement));
            }
        }
        // All links are cleared before re-linking, because the links from parsing point at
        // occurrences that are no longer used; after this the graph is rebuilt only from the name
        // lists.
        foreach (string key in children.Keys)
        {
            var dtp = children[key];
            dtp.Item1.Stereotypes.Clear();
            dtp.Item1.Parents.Clear();
        }
        // The public structures are cleared only here, after the new graph is computed; if no
        // primary survived they stay empty.
        stereotypes.Clear();
        stDict.Clear();
        if (children.Count == 0)
            return;

        string[] keys = new string[children.Count];
        children.Keys.CopyTo(keys, 0);
        // Walks the names in reverse order of the copied key list; this order decides the order in
        // which children are appended to each parent's Stereotypes list.
        for (int i = keys.Length - 1; i >= 0; i--)
        {
            string name = keys[i];
            var item = children[name];
            ProjectStereotype stereotype = item.Item1;
            // The foreach reads item.Item2 once before the loop starts, so reusing item as the out
            // variable inside does not change the parent list being walked.
            foreach (string parent in item.Item2)
            {
                if (children.TryGetValue(parent, out item))
                {
                    ProjectStereotype p = item.Item1;
                    // Skips a parent link when p.HasParent reports the stereotype's name, and a
                    // parent that already has the link is not added again.
                    if (!p.HasParent(stereotype.Name))
                    {
                        stereotype.Parents.Add(p);
                        p.Stereotypes.Add(stereotype);
                    }
                }
            }
        }
        // Keys are unique because they come from a dictionary, so Add cannot hit a duplicate; a
        // primary with no parent after re-linking becomes a root.
        foreach (string key in children.Keys)
        {
            ProjectStereotype stereotype = children[key].Item1;
            stDict.Add(key, stereotype);
            if (stereotype.Parents.Count == 0)
                stereotypes.Add(stereotype);
        }
        SetAdditionalProperties();
    }

    /// <summary>
    /// Enriches each registered stereotype with caption, plural caption, mandate flag and
    /// description from the model stereotype of the same name on the "Project" class; names that
    /// the model lacks keep their parsed values. The model must contain a "Project" class, since
    /// its Stereotypes list is read without a null check.
    /// </summary>
    private void SetAdditionalProperties()
    {
        // This local variable hides the projectClass field and is always looked up by the fixed
        // name "Project", not by projectClassName.
        AlfaClass projectClass = cntx.ModelSource.FindClassByName("Project");
        foreach (string name in stDict.Keys)
        {
            AlfaStereotype adsStereotype = projectClass.Stereotypes.Find(name);
            if (adsStereotype != null)
            {
                ProjectStereotype stereotype = stDict[name];
                stereotype.Caption = adsStereotype.Caption;
                stereotype.CaptionPlural = adsStereotype.CaptionPlural;
                stereotype.HasMandates = adsStereotype.HasMandates;
                stereotype.Description = adsStereotype.Description;
            }
        }
    }

    /// <summary>
    /// Clears marks on the roots first so that marks left from parsing do not carry into the
    /// output, then writes the settings attributes and delegates each root to its own WriteXml.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        foreach (ProjectStereotype stereotype in stereotypes)
            stereotype.Mark(false);
        writer.WriteStartElement(XMLTAG);
        writer.WriteAttributeString("ProjectClassName", projectClassName);
        writer.WriteAttributeString("Solutions", System.Xml.XmlConvert.ToString(bSolutions));
        writer.WriteAttributeString("Scenarios", System.Xml.XmlConvert.ToString(bScenarios));
        writer.WriteAttributeString("Baselines", System.Xml.XmlConvert.ToString(bBaselines));
        // XmlConvert writes the number in invariant form, which matches the invariant-culture
        // parse in ReadXml, so 7.5 is read back as 7.5.
        writer.WriteAttributeString("WorkdayHours", System.Xml.XmlConvert.ToString(workdayHours));
        // ConflictStatuses is written even when empty, while ArchitectureClasses is written only
        // when it has entries.
        writer.WriteAttributeString("ConflictStatuses", conflictStatuses.ToCommaString());
        if (architectureClasses.Count > 0)
            writer.WriteAttributeString("ArchitectureClasses", architectureClasses.ToCommaString());

        foreach (ProjectStereotype stereotype in stereotypes)
            stereotype.WriteXml(writer);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Returns the objects linked to a project through ProjectArch rows of type 'Input', with
    /// repeated objects removed.
    /// </summary>
    public static AlfaRefArray GetArchitectureElements(AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aPrjRef)
    {
        AlfaSql sql = new AlfaSql("ProjectArch", "Object");
        sql.Where = "(AND Type = 'Input' Project CONTAINS '" + aPrjRef + "')";
        AlfaDataSet ds = aCntx.GetDataSet(sql);
        AlfaRefArray objRefs = ds.GetColumnRefArray("Object");
        objRefs.RemoveDuplications();
        return objRefs;
    }

    /// <summary>
    /// Inverse of GetArchitectureElements: returns projects having an 'Input' ProjectArch link to
    /// any of the given objects, which are passed as one comma-joined list to CONTAINSOR; repeated
    /// projects are removed.
    /// </summary>
    public static AlfaRefArray GetProjectsByArchitecture(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaRefArray anArchRefs)
    {
        AlfaSql sql = new AlfaSql("ProjectArch", "Project");
        sql.Where = "(AND Type = 'Input' Object CONTAINSOR '" + anArchRefs.ToCommaString() + "')";
        AlfaDataSet ds = aCntx.GetDataSet(sql);
        AlfaRefArray objRefs = ds.GetColumnRefArray("Project");
        objRefs.RemoveDuplications();
        return objRefs;
    }

    /// <summary>
    /// Returns null for an unknown name, because TryGetValue leaves the out value at its default.
    /// </summary>
    public ProjectStereotype GetStereotype (string aName)
    {
        ProjectStereotype ret;
        stDict.TryGetValue(aName, out ret);
        return ret;
    }

    /// <summary>
    /// Returns a new array filled with every registered stereotype, descendants included; changing
    /// the array does not change stDict.
    /// </summary>
    public ProjectStereotypeArray GetAllStereotypes()
    {
        ProjectStereotypeArray ret = new ProjectStereotypeArray();
        foreach (string name in stDict.Keys)
        {
            ret.Add(stDict[name]);
        }
        return ret;
    }

    /// <summary>
    /// Returns the direct children of the named stereotype, or null, not an empty array, when the
    /// name is unknown or has no children; callers must check for null.
    /// </summary>
    public ProjectStereotypeArray GetNextStereotypes(string aName)
    {
        ProjectStereotypeArray ret = new ProjectStereotypeArray();
        ProjectStereotype stereotype;
        if (stDict.TryGetValue(aName, out stereotype))
        {
            foreach (ProjectStereotype child in stereotype.Stereotypes)
            {
                ret.Add(child);
            }
        }
        if (ret.Count > 0)
            return ret;
        return null;
    }

    /// <summary>
    /// Union of the direct children of several stereotypes, deduplicated by name so the first
    /// occurrence wins; null when there are none. The parameter hides the stereotypes field.
    /// </summary>
    public ProjectStereotypeArray GetNextStereotypes(ProjectStereotypeArray stereotypes)
    {
        ProjectStereotypeArray ret = new ProjectStereotypeArray();
        Dictionary<string, string> addedStereotype = new Dictionary<string, string>();
        foreach (ProjectStereotype stereotype in stereotypes)
            foreach (ProjectStereotype child in stereotype.Stereotypes)
            {
                string ad;
                if (!addedStereotype.TryGetValue(child.Name, out ad))
                {
                    ret.Add(child);
                    addedStereotype.Add(child.Name, child.Name);
                }
            }
        if (ret.Count > 0)
            return ret;
        return null;
    }

    /// <summary>
    /// Direct parents of the named stereotype; a root or an unknown name yields null.
    /// </summary>
    public ProjectStereotypeArray GetPreviousStereotypes(string aName)
    {
        ProjectStereotypeArray ret = new ProjectStereotypeArray();
        ProjectStereotype stereotype;
        if (stDict.TryGetValue(aName, out stereotype))
        {
            foreach (ProjectStereotype parent in stereotype.Parents)
            {
                ret.Add(parent);
            }
        }
        if (ret.Count > 0)
            return ret;
        return null;
    }

    /// <summary>
    /// Unlike the Next/Previous lookups this returns an empty array, not null, when nothing
    /// matches. Each stereotype is checked as the qualified class name "Project:&lt;name&gt;".
    /// </summary>
    public ProjectStereotypeArray GetSearchableStereotypes()
    {
        ProjectStereotypeArray ret = new ProjectStereotypeArray();
        foreach (string name in stDict.Keys)
        {
            string stereotypeName = "Project:" + name;
            if (Cntx.ModelSource.Solution.IsClassSearchable(stereotypeName))
                ret.Add(stDict[name]);
        }
        return ret;
    }

    /// <summary>
    /// A stereotype's own list replaces the manager-wide default only when it is non-empty; an
    /// unknown name also falls back to the default. The chosen list is returned wrapped in a new
    /// AlfaStrArray.
    /// </summary>
    public AlfaStrArray GetArchitectureClasses(string aStereotypeName)
    {
        AlfaStrArray ret = ArchitectureClasses;
        ProjectStereotype crStereotype = GetStereotype(aStereotypeName);
        if (crStereotype != null && crStereotype.ArchitectureClasses.Count > 0)
        {
            ret = crStereotype.ArchitectureClasses;
        }
        return new AlfaStrArray(ret);
    }

    /// <summary>
    /// Rewrites a project's bucket allocation percentages. With equal allocation every row gets 100
    /// / n; otherwise the stored values are rescaled to sum to 100. Example: stored 10 and 30 give
    /// a sum of 40 and unit 0.4, so 10 / 0.4 = 25 and 30 / 0.4 = 75.
    /// </summary>
    public static void UpdateBucketAllocation(IAlfaContext aCntx, AlfaReference aPrjRef)
    {
        bool bEqual = aCntx.GetBoolValue(aPrjRef, "BucketEqualAllocation");
        AlfaClass prjBucketAlloc = aCntx.FindClassByName("ProjectBucketAllocation");
        string sqlStr = string.Format("SELECT REFSTR, ALLOCATION FROM {0} WHERE PROJECT = '{1}'", prjBucketAlloc.DBTableName, aPrjRef);
        AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlStr);
        // No allocation rows means nothing to rewrite; this also ensures ds.Count is non-zero for
        // the division below.
        if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
        if (bEqual)
        {
            // Example: three buckets each get 100 / 3 = 33.33…, written in one UPDATE for all rows
            // of the project.
            double alloc = 100.0 / ds.Count;
            AlfaNativeSql nativeSql = new AlfaNativeSql(string.Format("UPDATE {0} SET ALLOCATION = {1} WHERE PROJECT = '{2}'", prjBucketAlloc.DBTableName, AlfaSql.GetRealNumberSql(alloc), aPrjRef));
            aCntx.ModelSource.ExecuteCommandSqlDirect(nativeSql, true);
        }
        else // not Equal
        {
            double sumAlloc = 0;
            for (int i = 0; i < ds.Count; i++)
            {
                double crAlloc = ds.GetReal(i, "ALLOCATION");
                // double.MinValue marks an undefined allocation; it is left out of the sum and
                // later becomes 0.
                if (crAlloc != double.MinValue)
                    sumAlloc += crAlloc;
            }
            double unit = sumAlloc / 100.0;
            sqlStr = "";
            for (int i = 0; i < ds.Count; i++)
            {
                string valueRef = ds.GetString(i, "REFSTR");
                double crAlloc = ds.GetReal(i, "ALLOCATION");
                if (crAlloc == double.MinValue)
                    crAlloc = 0;
                else if (unit == 0)
                    crAlloc = 0;
                else
                    crAlloc = crAlloc / unit;
                // One UPDATE per row, addressed by REFSTR and joined with line breaks, so all rows
                // are written in a single batch.
                sqlStr += string.Format("UPDATE {0} SET ALLOCATION = {1} WHERE REFSTR = '{2}'", prjBucketAlloc.DBTableName, AlfaSql.GetRealNumberSql(crAlloc), valueRef) + "\r\n";
            }
            AlfaNativeSql nativeSql = new AlfaNativeSql(sqlStr);
            aCntx.ModelSource.ExecuteCommandSqlDirect(nativeSql, true);
        }
    }

    /// <summary>
    /// Copies the given skill requests into project aPrj, clipped to the project's date range.
    /// Requests whose name and skill already exist in the project are skipped, and man-day counts
    /// are prorated to the clipped days. With bSubstruct the copied period is also taken out of the
    /// source: it is deleted, trimmed, or split around the project range.
    /// </summary>
    public void ReuseSkillRequests(AlfaReference aPrj, AlfaRefArray aSkillRequests, bool bSubstruct)
    {
        AlfaInstance prjInst = cntx.GetInstance(aPrj);
        if (prjInst == null)
            throw new AlfaSolutionException(SolTr.Translate("The project has been deleted."));
        // Refreshes the given references to their current instances and drops those that no longer
        // exist.
        AlfaInstRefArray instRefs = new AlfaInstRefArray(aSkillRequests);
        cntx.ModelSource.GetActualInstances(instRefs);
        instRefs.RemoveNullInstances();
        var sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.Skill", "");
        sql.Join = "INNERJOIN Skill ON Skill.REFSTR = SkillRequest.Skill";
        sql.Where = string.Format("SkillRequest.Project = '{0}'", aPrj);
        var ds = cntx.GetDataSet(sql);
        // Keyed by "Name Skill" of the requests already in the target project; only key presence
        // is used, to skip duplicates.
        Hashtable startEndHash = new Hashtable();
        for (int i = 0; i < ds.Count; i++)
        {
            string key = ds.GetString(i, "SkillRequest.Name") + " " + ds.GetReference(i, "SkillRequest.Skill");
            startEndHash[key] = ds[i];
        }
        DateTime mainStart = cntx.GetDateTimeValue(prjInst, "StartDate");
        DateTime mainEnd = cntx.GetDateTimeValue(prjInst, "EndDate");
        // Both project dates must be set and in order, because every source request is clipped
        // against them.
        if (mainStart == DateTime.MinValue || mainEnd == DateTime.MinValue || mainStart > mainEnd)
            throw new AlfaSolutionException(SolTr.Translate("The project has invalid start/end dates."));
        for (int i = 0; i < instRefs.Count; i++)
        {
            AlfaInstance srcInst = instRefs[i].Instance;
            string srcKey = cntx.GetStrValue(srcInst, "Name") + " " + cntx.GetRefValue(srcInst, "Skill").ToString();
            // A source matching an existing request by name and skill is skipped entirely: nothing
            // is copied and nothing is subtracted.
            if (startEndHash.ContainsKey(srcKey))
                continue;
            double count = cntx.GetRealValue(srcInst, "Count");
            string skillType = cntx.GetStrValue(srcInst, "Type");
            DateTime start = cntx.GetDateTimeValue(srcInst, "StartDate");
            // A missing source date defaults to the project's own, so an undated request is
            // treated as covering the project period.
            if (start == DateTime.MinValue) start = mainStart;
            DateTime end = cntx.GetDateTimeValue(srcInst, "EndDate");
            if (end == DateTime.MinValue) end = mainEnd;
            // Requests that do not overlap the project are skipped; touching counts as no overlap,
            // e.g. a source of 1–10 Mar and a project starting 10 Mar.
            if (end <= mainStart || start >= mainEnd)
                continue;
            AlfaInstance inst = cntx.CreateInstance("SkillRequest");

            // The same property list is passed to CopyInstance for the new request and for the
            // split-off piece created below.
            string excludeProps = "Name,Description,StartDate,EndDate,Skill,CostType,Count,Rate,Template,Organization,Type,Currency,Person";
            cntx.ModelSource.CopyInstance(srcInst, inst, excludeProps);
            cntx.ModelSource.CopyInstancePublicProperties(srcInst, inst);
            inst.PutValue("Project", aPrj);
            TimeSpan srcInterval = end.Subtract(start);
            // Count per inclusive calendar day of the source period: a count of 20 over 1–10 Mar
            // (9-day span + 1) gives 2 per day.
            double countUnit = count / (srcInterval.TotalDays + 1);
            DateTime usStart = start;
            DateTime usEnd = end;
            // Clips the new request to the intersection with the project period.
            if (mainStart >= usStart)
                usStart = mainStart;
            if (mainEnd <= usEnd)
                usEnd = mainEnd;
            inst.PutValue("StartDate", usStart);
            inst.PutValue("EndDate", usEnd);
            double dCount = count;
            // Only man-day requests get a prorated count. Example: a source of 1–10 Mar with count
            // 20 and a project of 6–31 Mar give 6–10 Mar, so 5 days × 2 = 10. Other types keep
            // whatever count the copy carried.
            if (skillType == SkillRequest.ManDaysType)
            {
                srcInterval = usEnd.Subtract(usStart);
                dCount = (srcInterval.TotalDays + 1) * countUnit;
                inst.PutValue("Count", dCount);
            }
            // Substraction cases: a source inside the project is deleted; otherwise the source is
            // re-read for update, its man-day count is reduced by the copied part, and its dates
            // are trimmed or split.
            if (bSubstruct)
            {
                if (start >= mainStart && end <= mainEnd)
                {
                    cntx.DeleteInstance(srcInst.Reference);
                    continue;
                }
                srcInst = cntx.GetInstanceForUpdate(srcInst.Reference);
                if (srcInst == null)
                    continue;
                if (skillType == SkillRequest.ManDaysType)
                    srcInst.PutValue("Count", count - dCount);
                // Source starts before the project and ends inside it: it is cut to end the day
                // before the project starts, e.g. 1–10 Mar against a project from 6 Mar becomes
                // 1–5 Mar with count 20 - 10 = 10.
                if (start <= mainStart && end <= mainEnd)
                {
                    srcInst.PutValue("EndDate", usStart.AddDays(-1));
                    continue;
                }
                // Source starts inside the project and ends after it: it now starts the day after
                // the clipped end.
                if (start >= mainStart && end >= mainEnd)
                {
                    srcInst.PutValue("StartDate", usEnd.AddDays(1));
                    continue;
                }
                // Source spans the whole project: it keeps the part before and a new request takes
                // the part after. Example: 1–30 Jun with count 30 (1 per day) against 11–20 Jun
                // gives 1–10 Jun with 10, and 21–30 Jun with 30 - 10 - 10 = 10.
                if (start < mainStart && end > mainEnd)
                {
                    srcInst.PutValue("EndDate", usStart.AddDays(-1));
                    AlfaInstance inst1 = cntx.CreateInstance("SkillRequest");
                    cntx.ModelSource.CopyInstance(srcInst, inst1, excludeProps);
                    // Also copies "Project", so the after-piece stays with the source request's
                    // project rather than with aPrj.
                    cntx.ModelSource.CopyInstance(srcInst, inst1, "Project");
                    cntx.ModelSource.CopyInstancePublicProperties(srcInst, inst1);
                    inst1.PutValue("StartDate", mainEnd.AddDays(1));
                    inst1.PutValue("EndDate", end);
                    if (skillType == SkillRequest.ManDaysType)
                    {
                        srcInterval = usStart.AddDays(-1).Subtract(start);
                        double nDaysCount = (srcInterval.TotalDays + 1) * countUnit;
                        srcInst.PutValue("Count", nDaysCount);
                        srcInterval = end.Subtract(mainEnd.AddDays(1));
                        inst1.PutValue("Count", count - dCount - nDaysCount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same reuse procedure as ReuseSkillRequests applied to IT resources: duplicates are matched
    /// by name and provider, the owner property is Requestor, and counts are never prorated, so a
    /// trimmed or split source keeps its full count.
    /// </summary>
    public void ReuseITResources(AlfaReference aPrj, AlfaRefArray aResources, bool bSubstruct)
    {
        AlfaInstance prjInst = cntx.GetInstance(aPrj);
        if (prjInst == null)
            throw new AlfaSolutionException(SolTr.Translate("The project has been deleted."));
        AlfaInstRefArray instRefs = new AlfaInstRefArray(aResources);
        cntx.ModelSource.GetActualInstances(instRefs);
        instRefs.RemoveNullInstances();
        var sql = new AlfaSql("ITResource", "Name,Count,Provider", "");
        // Existing resources of the target project are found through Requestor, the property the
        // copies are linked by.
        sql.Where = string.Format("Requestor = '{0}'",aPrj);

        var ds = cntx.GetDataSet(sql);
        Hashtable startEndHash = new Hashtable();
        for (int i = 0; i < ds.Count; i++)
        {
            string key = ds.GetString(i, "Name") + " " + ds.GetReference(i, "Provider");
            startEndHash[key] = ds[i];
        }
        DateTime mainStart = cntx.GetDateTimeValue(prjInst, "StartDate");
        DateTime mainEnd = cntx.GetDateTimeValue(prjInst, "EndDate");
        if (mainStart == DateTime.MinValue || mainEnd == DateTime.MinValue || mainStart > mainEnd)
            throw new AlfaSolutionException(SolTr.Translate("The project has invalid start/end dates."));
        for (int i = 0; i < instRefs.Count; i++)
        {
            AlfaInstance srcInst = instRefs[i].Instance;
            string srcKey = cntx.GetStrValue(srcInst, "Name") + " " + cntx.GetRefValue(srcInst, "Provider").ToString();
            if (startEndHash.ContainsKey(srcKey))
                continue;
            double count = cntx.GetRealValue(srcInst, "Count");
            DateTime start = cntx.GetDateTimeValue(srcInst, "StartDate");
            if (start == DateTime.MinValue) start = mainStart;
            DateTime end = cntx.GetDateTimeValue(srcInst, "EndDate");
            if (end == DateTime.MinValue) end = mainEnd;
            // As for skill requests, a resource that only touches the project boundary is not
            // copied.
            if (end <= mainStart || start >= mainEnd)
                continue;
            AlfaInstance inst = cntx.CreateInstance("ITResource");

            string excludeProps = "Stereotype,Name,Description,StartDate,EndDate,CostType,Provider,Currency,Count,Rate";
            cntx.ModelSource.CopyInstance(srcInst, inst, excludeProps);
            cntx.ModelSource.CopyInstancePublicProperties(srcInst, inst);
            inst.PutValue("Requestor", aPrj);
            DateTime usStart = start;
            DateTime usEnd = end;
            if (mainStart >= usStart)
                usStart = mainStart;
            if (mainEnd <= usEnd)
                usEnd = mainEnd;
            inst.PutValue("StartDate", usStart);
            inst.PutValue("EndDate", usEnd);
            // Same delete, trim and split cases as for skill requests, applied to the dates only.
            if (bSubstruct)
            {
                if (start >= mainStart && end <= mainEnd)
                {
                    cntx.DeleteInstance(srcInst.Reference);
                    continue;
                }
                srcInst = cntx.GetInstanceForUpdate(srcInst.Reference);
                if (srcInst == null)
                    continue;
                if (start <= mainStart && end <= mainEnd)
                {
                    srcInst.PutValue("EndDate", usStart.AddDays(-1));
                    continue;
                }
                if (start >= mainStart && end >= mainEnd)
                {
                    srcInst.PutValue("StartDate", usEnd.AddDays(1));
                    continue;
                }
                if (start < mainStart && end > mainEnd)
                {
                    srcInst.PutValue("EndDate", usStart.AddDays(-1));
                    AlfaInstance inst1 = cntx.CreateInstance("ITResource");
                    cntx.ModelSource.CopyInstance(srcInst, inst1, excludeProps);
                    // The after-piece keeps the source resource's Requestor.
                    cntx.ModelSource.CopyInstance(srcInst, inst1, "Requestor");
                    cntx.ModelSource.CopyInstancePublicProperties(srcInst, inst1);
                    inst1.PutValue("StartDate", mainEnd.AddDays(1));
                    inst1.PutValue("EndDate", end);
                }
            }
        }
    }

    /// <summary>
    /// Adds an 'Input' ProjectArch link for each given object not yet linked; each new object is
    /// added to the existing list, so a repeated entry in refs creates only one link.
    /// </summary>
    public void AssignAffectedArchitecture(AlfaReference aPrjRef, AlfaRefArray refs)
    {
        AlfaSql sql = new AlfaSql("ProjectArch", "Object");
        sql.Where = "(AND Type = 'Input' Project CONTAINS '" + aPrjRef + "')";
        AlfaRefArray existingArchElems = cntx.GetDataSet(sql).GetColumnRefArray("Object");
        for (int i = 0; i < refs.Count; i++)
            if (!existingArchElems.Contains(refs[i]))
            {
                AlfaInstance inst = cntx.CreateInstance("ProjectArch");
                inst.PutValue("Project", aPrjRef);
                inst.PutValue("Object", refs[i]);
                inst.PutValue("Type", "Input");
                existingArchElems.Add(refs[i]);
            }
    }

    /// <summary>
    /// Mirror of AssignAffectedArchitecture: links one object to each listed project not yet linked
    /// to it, creating at most one link per project even if prjRefs repeats.
    /// </summary>
    public void AssignAffectedArchitectureObjectToProjects(AlfaReference anObjRef, AlfaRefArray prjRefs)
    {
        AlfaSql sql = new AlfaSql("ProjectArch", "Project");
        sql.Where = "(AND Type = 'Input' Object CONTAINS '" + anObjRef + "')";
        AlfaRefArray existingPrjRefs = cntx.GetDataSet(sql).GetColumnRefArray("Project");
        for (int i = 0; i < prjRefs.Count; i++)
            if (!existingPrjRefs.Contains(prjRefs[i]))
            {
                AlfaInstance inst = cntx.CreateInstance("ProjectArch");
                inst.PutValue("Project", prjRefs[i]);
                inst.PutValue("Object", anObjRef);
                inst.PutValue("Type", "Input");
                existingPrjRefs.Add(prjRefs[i]);
            }
    }

    /// <summary>
    /// Copies 'Input' architecture links from the parent project (Parent, or else SolutionOf) to
    /// this project, but only for objects listed in refs and not already linked. Each new link also
    /// gets the parent link's public properties and Comments.
    /// </summary>
    public void AssignAffectedArchitectureFromParent(AlfaReference aPrjRef, AlfaRefArray refs)
    {
        AlfaSelectSql qsql = new AlfaSelectSql("Project", aPrjRef, "Parent,SolutionOf");
        AlfaDataSet ds = cntx.GetDataSet(qsql);
        // No row means the project does not exist, and with neither Parent nor SolutionOf set
        // there is nothing to inherit.
        if (ds.Count == 0)
            return;
        AlfaReference prntRef = ds.GetReference(0, "Parent");
        if (prntRef.IsEmpty)
            prntRef = ds.GetReference(0, "SolutionOf");
        if (prntRef.IsEmpty)
            return;

        AlfaSql sql = new AlfaSql("ProjectArch", "Object");
        sql.Where = "(AND Type = 'Input' Project CONTAINS '" + prntRef + "')";
        ds = cntx.GetDataSet(sql);

        sql = new AlfaSql("ProjectArch", "Object");
        sql.Where = "(AND Type = 'Input' Project CONTAINS '" + aPrjRef + "')";
        AlfaRefArray existingArchElems = cntx.GetDataSet(sql).GetColumnRefArray("Object");

        for (int i = 0; i < ds.Count; i++)
        {
            AlfaReference refRef = ds.GetReference(i, "Object");
            if (refs.Contains(refRef) && !existingArchElems.Contains(refRef))
            {
                AlfaInstance inst = cntx.CreateInstance("ProjectArch");
                inst.PutValue("Project", aPrjRef);
                inst.PutValue("Object", refRef);
                inst.PutValue("Type", "Input");
                existingArchElems.Add(refRef);

                // ds[i] is the parent's ProjectArch row, so its field values are what the new link
                // receives.
                AlfaInstance pinst = cntx.GetInstance(ds[i].Reference);
                if (pinst != null)
                {
                    AlfaStrArray iProps = pinst.Class.PublicPropertyNames;
                    iProps.Adjoin("Comments");
                    cntx.ModelSource.CopyInstance(pinst, inst, iProps.ToCommaString());
                }
            }
        }

    }

    /// <summary>
    /// Deletes every 'Input' architecture link of the project in one statement.
    /// </summary>
    public void RemoveAffectedArchitecture(AlfaReference aPrjRef)
    {
        AlfaDeleteSql delSql = new AlfaDeleteSql("ProjectArch");
        delSql.Where = "(AND Type = 'Input' Project CONTAINS '" + aPrjRef + "')";
        cntx.ModelSource.ExecuteCommandSql(delSql);
    }

    /// <summary>
    /// Deletes only the 'Input' link between this project and the one object.
    /// </summary>
    public void RemoveObjectAffectedArchitecture(AlfaReference aPrjRef, AlfaReference anObjRef)
    {
        AlfaDeleteSql delSql = new AlfaDeleteSql("ProjectArch");
        delSql.Where = "(AND Type = 'Input' Project CONTAINS '" + aPrjRef + "' Object CONTAINS '" + anObjRef + "')";
        cntx.ModelSource.ExecuteCommandSql(delSql);
    }

    /// <summary>
    /// Loads one project row and builds its node tree through CreateChildNodes; returns null if the
    /// reference matches no project.
    /// </summary>
    public ProjectNode GetProjectStructure(AlfaReference aRef)
    {
        AlfaSql sql = new AlfaSql("Project", "Name,Stereotype,Status,StartDate,EndDate,Type,Parent", "Name");
        sql.Where = "REFSTR = '" + aRef + "'";
        AlfaDataSet ds = cntx.GetDataSet(sql);
        if (ds.Count == 0)
            return null;
        ProjectNode ret = new ProjectNode(ds[0].Reference, ds.GetString(0, "Name"), ds.GetString(0, "Stereotype", false));
        ret.Status = ds.GetString(0, "Status", false);
        ret.Start = ds.GetDate(0, "StartDate");
        ret.End = ds.GetDate(0, "EndDate");
        ret.Type = ds.GetString(0, "Type");
        ret.ParentRef = ds.GetReference(0, "Parent");
        ret.CreateChildNodes(cntx);
        return ret;
    }

    /// <summary>
    /// Propagates a mandate change to the direct children of the project through
    /// ParentMandateChanged, passing this manager; the project itself is not updated here, and a
    /// missing project is ignored.
    /// </summary>
    public void ProjectMandantChanged(AlfaReference aRef, int aMask)
    {
        ProjectNode root = GetProjectStructure(aRef);
        if (root == null)
            return;
        for (int i = 0; i < root.Children.Count; i++)
            root.Children[i].ParentMandateChanged(this, aMask);
    }

    /// <summary>
    /// For a new project with a parent, copies the parent's StartDate and EndDate and, when the
    /// project's stereotype is found among the roots and does not define its own mandates, also the
    /// parent's mandates. A missing parent instance leaves the project unchanged.
    /// </summary>
    public void OnCreateNewProject(AlfaInstance aPrjInst)
    {
        string stereotypeName = cntx.GetStrValue(aPrjInst, "Stereotype");
        ProjectStereotype stereotype = stereotypes.Find(stereotypeName);

        AlfaReference parent = cntx.GetRefValue(aPrjInst, "Parent");
        if (!parent.IsEmpty)
        {
            AlfaInstance original = cntx.GetInstance(parent);
            if (original == null)
                return;
            cntx.ModelSource.CopyInstance(original, aPrjInst, "StartDate,EndDate");
            if (stereotype != null && !stereotype.HasMandates)
                aPrjInst.Mandates = original.Mandates;
        }
        return;
    }

    /// <summary>
    /// Falls back to the raw stereotype name when the "Project" class or the stereotype is missing;
    /// otherwise the model caption is passed through Tr.TranslateMM.
    /// </summary>
    public string GetStereotypeCaption(string aStereotypeName)
    {
        AlfaClass projectClass = cntx.ModelSource.FindClassByName("Project");
        if (projectClass == null)
            return aStereotypeName;
        AlfaStereotype projectStereotype = projectClass.Stereotypes.Find(aStereotypeName);
        if (projectStereotype == null)
            return aStereotypeName;
        return Tr.TranslateMM(projectStereotype.Caption);
    }

    /// <summary>
    /// Creates one SkillRequest for the project from each skill request of the template, with the
    /// project's dates and, if none is set, its currency. Any providing organization not yet in the
    /// project's ProjectOrgaPool is added to it. Throws without edit rights, without both project
    /// dates, or when the template has no skill requests.
    /// </summary>
    public AlfaInstArray CreateProjectSkillRequestFromTemplate(AlfaReference aPrjRef, AlfaReference aPrjTempl)
    {
        if (!cntx.RightsManager.HasEditRights(aPrjRef))
            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected project."));
        AlfaSql sql = new AlfaSql("ProjectOrgaPool", "Organization");
        sql.Where = "Project = '" + aPrjRef + "'";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        AlfaRefArray orgRefs = ds.GetColumnRefArray("Organization");
        DateTime start = cntx.GetDateTimeValue(aPrjRef, "StartDate");
        DateTime end = cntx.GetDateTimeValue(aPrjRef, "EndDate");
        if (start == DateTime.MinValue || end == DateTime.MinValue)
            throw new AlfaSolutionException(SolTr.Translate("You must define a start and/or end date for the project."));
        AlfaReference prjCur = cntx.GetRefValue(aPrjRef, "Currency");
        sql = new AlfaSql("SkillRequest", "");
        sql.Where = "Template = '" + aPrjTempl + "'";
        ds = cntx.GetDataSet(sql);
        if (ds.Count == 0)
            throw new AlfaSolutionException(SolTr.Translate("The selected project template does not have a skill request template associated with it."));
        AlfaInstArray ret = new AlfaInstArray();
        for (int i = 0; i < ds.Count; i++)
        {
            AlfaInstance srcInst = cntx.GetInstance(ds[i].Reference);
            if (srcInst != null)
            {
                // Each new instance is added to the result before it is filled, so the returned
                // array matches the created requests one for one.
                AlfaInstance inst = cntx.CreateInstance("SkillRequest");
                ret.Add(inst);
                // The ID generated for the new request is saved and put back after the copy, so
                // the new request does not keep the template's ID.
                string id = cntx.GetStrValue(inst, "ID");
                AlfaStrArray props = inst.Class.GetGlobalPropertiesNames();
                // Template and Project are removed from the copy list so the new request is not
                // tied to the template and its project is set only from aPrjRef.
                props.Remove("Template");
                props.Remove("Project");
                cntx.ModelSource.CopyInstance(srcInst, inst, props.ToCommaString());
                inst.PutValue("Project", aPrjRef);
                inst.PutValue("ID", id);
                inst.PutValue("StartDate", start);
                inst.PutValue("EndDate", end);
                if (cntx.GetRefValue(inst, "Currency").IsEmpty)
                    inst.PutValue("Currency", prjCur);
                AlfaReference orgRef = cntx.GetRefValue(inst, "Organization");
                // Adjoining the organization to orgRefs keeps a second template row with the same
                // organization from creating another pool entry in this run.
                if (!orgRef.IsEmpty && !orgRefs.Contains(orgRef))
                {
                    AlfaInstance pinst = cntx.CreateInstance("ProjectOrgaPool");
                    pinst.PutValue("Project", aPrjRef);
                    pinst.PutValue("Organization", orgRef);
                    orgRefs.Adjoin(orgRef);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Builds the editable grid for group editing: a Project column, a Skill column, the skill
    /// request display properties (fixed ones followed by the class's public properties, with
    /// Currency placed after Rate), then Organization and Person. It is filled recursively from the
    /// project tree, and the Type values are translated after filling.
    /// </summary>
    public AlfaDataSet CreateSkillRequestEditDataSet(ProjectNode aPrjNode, AlfaReference aResourcePlan, bool bSubProjects, bool bSkills, bool bResources)
    {
        AlfaDataSet strTypeDs = cntx.CreateEnumDataSet("SkillRequestType", false, false);
        Hashtable capacityTypeHash = SkillRequest.CreateCapacityTypeHash(cntx.ModelSource);
        // The Type enumeration values are translated through the capacity type table so the
        // dropdown range shows the same texts as the translated cells.
        strTypeDs.TranslateEnumValues(0, capacityTypeHash);

        CurrencyManager cm = new CurrencyManager(cntx);
        AlfaDataSet currencyDs = cm.CreateSymbolsDataSet(AlfaReference.Empty);
        AlfaDataSet dsTmp = Cntx.CreateDataSet();
        dsTmp.Info = new AlfaCore.AlfaDataSetInfo();
        dsTmp.AddColumn("Project", AlfaValueType.Text, false);
        dsTmp.Info.CreateColInfo(SolTr.Translate("Project"), dsTmp.GetColIndex("Project"), 15);
        dsTmp.AddColumn("Skill", AlfaValueType.Text, false);
        AlfaCore.AlfaDataSetColInfo ci = dsTmp.Info.CreateColInfo(SolTr.Translate("Skill/Resource"), dsTmp.GetColIndex("Skill"), 10);

        AlfaClass skillReqClass = cntx.ModelSource.FindClassByName("SkillRequest");
        AlfaStrArray showProps = new AlfaStrArray("Name,StartDate,EndDate,Count,Type,Rate,Description", ',');
        showProps.Adjoin(skillReqClass.PublicPropertyNames);
        // Currency is inserted directly after Rate; if Rate is not in the list, Currency is added
        // only if the class's public properties contain it.
        int idx = showProps.IndexOf("Rate");
        if (idx != -1)
            showProps.Insert(idx + 1, "Currency");
        // The display properties share a width budget of 65 by integer division, e.g. 10
        // properties get 6 each; Math.Max keeps an empty list from dividing by zero.
        int width = 65 / Math.Max(1, showProps.Count);
        for (int i = 0; i < showProps.Count; i++)
        {
            AlfaProperty prop = skillReqClass.GetProperty(showProps[i]);
            if (prop != null)
            {
                AlfaValueType type = prop.Type;
                // Currency is typed as a reference column because its cells hold AlfaRefImage
                // values that pair a reference with a symbol.
                if (prop.Name == "Currency")
                    type = AlfaValueType.Reference;
                // Names with no matching property on SkillRequest get no column, so later lookups
                // of such a column return -1.
                dsTmp.AddColumn(prop.Name, type, false);
                ci = dsTmp.Info.CreateColInfo(Tr.TranslateMM(cntx.GetPropertyCaption(skillReqClass, prop, false)), dsTmp.GetColIndex(prop.Name), width, false);
                if (prop.Name == "Type")
                    ci.Range = strTypeDs;
                if (prop.Name == "Currency")
                    ci.Range = currencyDs;
            }
        }
        dsTmp.AddColumn("Organization", AlfaValueType.Reference, false);
        ci = dsTmp.Info.CreateColInfo(SolTr.Translate("Providing Resource"), dsTmp.GetColIndex("Organization"), 10);
        dsTmp.AddColumn("Person", AlfaValueType.Reference, false);
        ci = dsTmp.Info.CreateColInfo(SolTr.Translate("Providing Person"), dsTmp.GetColIndex("Person"), 10);

        FillSkillRequestEditDateSet(dsTmp, aPrjNode, aResourcePlan, showProps, bSubProjects, bSkills, bResources);
        if (dsTmp.Columns.Contains("Type"))
            dsTmp.TranslateEnumValues(dsTmp.GetColIndex("Type"), capacityTypeHash); // do it after all values are filled
        return dsTmp;
    }

    /// <summary>
    /// Appends one header row for the project, then its skill request rows, its resource rows, and,
    /// if requested, the rows of each subproject by recursion. Editability is decided per project
    /// from the user's edit rights.
    /// </summary>
    private void FillSkillRequestEditDateSet(AlfaDataSet dsTmp, ProjectNode aPrjNode, AlfaReference aResourcePlan, AlfaStrArray aShowProps,
                                        bool bSubProjects, bool bSkills, bool bResources)
    {
        bool bCanEdit = cntx.RightsManager.HasEditRights(aPrjNode.Reference);

        dsTmp.AddEmptyRow(aPrjNode.Reference);
        dsTmp.PutValue(dsTmp.Count - 1, "Project", aPrjNode.Name);
        dsTmp.PutValue(dsTmp.Count - 1, "StartDate", aPrjNode.Start);
        dsTmp.PutValue(dsTmp.Count - 1, "EndDate", aPrjNode.End);
        // The header row gets the default category formatting before any grey colouring for
        // missing rights is applied.
        dsTmp[dsTmp.Count - 1].RowInfo = new AlfaDataSetRowInfo(DSStyle.GetCategoryInfo(dsTmp));  // inits the default formatting

        if (!bCanEdit)
        {
            dsTmp[dsTmp.Count - 1].RowInfo.FgColor = System.Drawing.Color.DarkGray;
            dsTmp.Caption = SolTr.Translate("You do not have the access permissions required to edit all of the projects displayed.");
        }
        // In the header row only StartDate and EndDate are editable, and only with edit rights;
        // every other header cell is read-only.
        for (int j = 0; j < dsTmp.Columns.Count; j++)
        {
            if (dsTmp.Columns[j] == "StartDate" || dsTmp.Columns[j] == "EndDate")
                dsTmp.CreateCellInfo(dsTmp.Count - 1, j, !bCanEdit);
            else
                dsTmp.CreateCellInfo(dsTmp.Count - 1, j, true);
        }
        if (bSkills)
        {
            // The query columns are the display properties prefixed with "SkillRequest.", plus the
            // joined skill name and the organization, person and currency fields needed to build
            // reference images.
            AlfaStrArray showProps = new AlfaStrArray(aShowProps);
            showProps.AddPrefix("SkillRequest.");
            showProps.Insert(0, "Skill.Name");

            showProps.Add("OrgaUnit.Name");
            showProps.Add("OrgaUnit.REFSTR");
            showProps.Add("Person.Name");
            showProps.Add("Person.FirstName");
            showProps.Add("Person.REFSTR");
            showProps.Add("Currency.Symbol");
            showProps.Add("Currency.REFSTR");
            var sql = new AlfaSql("SkillRequest", showProps.ToCommaString(), "Skill.Name");
            sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\n";
            sql.Join += "LEFTJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR\r\n";
            sql.Join += "LEFTJOIN Person ON SkillRequest.Person = Person.REFSTR\r\n";
            sql.Join += "LEFTJOIN Currency ON SkillRequest.Currency = Currency.REFSTR";

            // With a resource plan given, the skill requests are read from the plan rather than
            // from the project itself.
            if (aResourcePlan.IsEmpty)
                sql.Where = string.Format("SkillRequest.Project = '{0}'", aPrjNode.Reference);
            else
                sql.Where = string.Format("SkillRequest.Project = '{0}'", aResourcePlan);
            var ds = Cntx.GetDataSet(sql);

            sql = new AlfaSql("OrgaUnit", "OrgaUnit.Name", "OrgaUnit.Name");
            sql.Join = "INNERJOIN ProjectOrgaPool ON ProjectOrgaPool.Organization = OrgaUnit.REFSTR";
            sql.Where = "ProjectOrgaPool.Project = '" + aPrjNode.Reference + "'";
            var orgUnitDs = cntx.GetDataSet(sql);
            // Organizations from the project's pool become the dropdown range for the Organization
            // cells; duplicates are removed and an extra row is inserted at index 0 in front of
            // the pool entries.
            if (orgUnitDs.Count != 0)
            {
                orgUnitDs = orgUnitDs.RemoveDuplications();
                orgUnitDs.InsertRow(0);
            }

            sql = new AlfaSql("Person", "Person.Name,Person.FirstName", "Person.Name");
            sql.Join = "INNERJOIN ProjectOrgaPool ON ProjectOrgaPool.Person = Person.REFSTR";
            sql.Where = "ProjectOrgaPool.Project = '" + aPrjNode.Reference + "'";
            var personDs = cntx.GetDataSet(sql);
            if (personDs.Count != 0)
            {
                // First and last name are joined into Person.Name, so the range shows one combined
                // name per person.
                personDs.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
                personDs = personDs.RemoveDuplications();
                personDs.InsertRow(0);
            }
            int colIdxCur = dsTmp.GetColIndex("Currency");
            int colIdxOrg = dsTmp.GetColIndex("Organization");
            int colIdxPers = dsTmp.GetColIndex("Person");
            for (int j = 0; j < ds.Count; j++)
            {
                dsTmp.AddEmptyRow(ds[j].Reference);

                if (!bCanEdit)
                {
                    dsTmp[dsTmp.Count - 1].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.DarkGray);
                }

                dsTmp.PutValue(dsTmp.Count - 1, "Skill", ds.GetString(j, "Skill.Name"));
                if (colIdxOrg != -1)
                {
                    string orgUnitName = ds.GetString(j, "OrgaUnit.Name");
                    var orgUnitRef = ds.GetReference(j, "OrgaUnit.REFSTR");
                    dsTmp.PutValue(dsTmp.Count - 1, "Organization", new AlfaRefImage(orgUnitRef, orgUnitName));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, colIdxOrg, !bCanEdit).Range = orgUnitDs;
                    // If the request's current organization is not in the pool list it is appended
                    // to the shared range dataset, so the existing value stays selectable; later
                    // rows then find it and do not add it again.
                    if (orgUnitDs.Rows.IndexOf(orgUnitRef) == -1)
                    {
                        orgUnitDs.AddEmptyRow();
                        orgUnitDs[orgUnitDs.Count - 1].Reference = orgUnitRef;
                        orgUnitDs.PutValue(orgUnitDs.Count - 1, "OrgaUnit.Name", orgUnitName);
                    }
                }
                if (colIdxPers != -1)
                {
                    string personName = ds.GetCombinedString(j, "Person.Name,Person.FirstName", " ", true);
                    var personRef = ds.GetReference(j, "Person.REFSTR");
                    dsTmp.PutValue(dsTmp.Count - 1, "Person", new AlfaRefImage(personRef, personName));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, colIdxPers, !bCanEdit).Range = personDs;
                    // Same as for organizations: a current person not in the pool is appended to
                    // the shared range once.
                    if (personDs.Rows.IndexOf(personRef) == -1)
                    {
                        personDs.AddEmptyRow();
                        personDs[personDs.Count - 1].Reference = personRef;
                        personDs.PutValue(personDs.Count - 1, "Person.Name", personName);
                    }
                }
                if (colIdxCur != -1)
                {
                    string currencyName = ds.GetString(j, "Currency.Symbol");
                    var currencyRef = ds.GetReference(j, "Currency.REFSTR");
                    dsTmp.PutValue(dsTmp.Count - 1, "Currency", new AlfaRefImage(currencyRef, currencyName));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, colIdxCur, !bCanEdit);
                }

                // Copies each display property from its prefixed query column; cells are editable
                // only when the user has edit rights on the project.
                for (int k = 0; k < aShowProps.Count; k++)
                {
                    dsTmp.PutValue(dsTmp.Count - 1, aShowProps[k], ds.GetValue(j, "SkillRequest." + aShowProps[k]));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex(aShowProps[k]), !bCanEdit);
                }
            }
        }
        // IT resources use the same grid with a fixed property set: the Skill column holds a
        // translated "Resource" label and the Type cell is forced read-only.
        if (bResources)
        {
            ResourceManager crtManager = new ResourceManager(cntx);
            AlfaStrArray showProps = new AlfaStrArray("Name,StartDate,EndDate,Count,Rate,Description", ',');
            AlfaDataSet ds = null;
            if (aResourcePlan.IsEmpty)
                ds = crtManager.GetResourceDataSetByRequestor(aPrjNode.Reference, showProps);
            else
                ds = crtManager.GetResourceDataSetByRequestor(aResourcePlan, showProps);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int j = 0; j < ds.Count; j++)
                {
                    dsTmp.AddEmptyRow(ds[j].Reference);
                    if (!bCanEdit)
                    {
                        dsTmp[dsTmp.Count - 1].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.DarkGray);
                    }
                    dsTmp.PutValue(dsTmp.Count - 1, "Skill", SolTr.Translate("Resource"));
                    dsTmp.PutValue(dsTmp.Count - 1, "Name", ds.GetValue(j, "ITResource.Name"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Name"), !bCanEdit);
                    dsTmp.PutValue(dsTmp.Count - 1, "StartDate", ds.GetValue(j, "ITResource.StartDate"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("StartDate"), !bCanEdit);
                    dsTmp.PutValue(dsTmp.Count - 1, "EndDate", ds.GetValue(j, "ITResource.EndDate"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("EndDate"), !bCanEdit);
                    dsTmp.PutValue(dsTmp.Count - 1, "Count", ds.GetValue(j, "ITResource.Count"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Count"), !bCanEdit);
                    dsTmp.PutValue(dsTmp.Count - 1, "Rate", ds.GetValue(j, "ITResource.Rate"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Rate"), !bCanEdit);
                    dsTmp.PutValue(dsTmp.Count - 1, "Description", ds.GetValue(j, "ITResource.Description"));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Description"), !bCanEdit);
                    // The column names here are those of the dataset returned by
                    // GetResourceDataSetByRequestor.
                    var orgRef = ds.GetReference(j, "Object.RefStr");
                    var orgName = ds.GetString(j, "Object.Name");
                    dsTmp.PutValue(dsTmp.Count - 1, "Organization", new AlfaRefImage(orgRef, orgName));
                    var currRef = ds.GetReference(j, "Currency.Ref");
                    var currName = ds.GetString(j, "ITResource.Currency");
                    dsTmp.PutValue(dsTmp.Count - 1, "Currency", new AlfaRefImage(currRef, currName));
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Currency"), !bCanEdit);
                    dsTmp.CreateCellInfo(dsTmp.Count - 1, dsTmp.GetColIndex("Type"), true);
                }
            }
        }
        // With a resource plan, each subproject is filled from its own plan found through
        // RESOURCEPLAN; a subproject without a plan, or any subproject when no plan was given, is
        // filled from the subproject's own requests.
        if (bSubProjects)
        {
            for (int i = 0; i < aPrjNode.Children.Count; i++)
            {
                AlfaReference subPrjResPlanRef = AlfaReference.Empty;
                if (!aResourcePlan.IsEmpty)
                {
                    string ssql = string.Format("SELECT REFSTR FROM RESOURCEPLAN WHERE PROJECT = '{0}'", aPrjNode.Children[i].Reference);
                    AlfaDataSet nds = Cntx.ModelSource.GetDataSetSql(ssql);
                    if (nds.Count > 0)
                        subPrjResPlanRef = nds.GetReference(0, "REFSTR");
                }
                FillSkillRequestEditDateSet(dsTmp, aPrjNode.Children[i], subPrjResPlanRef, aShowProps, bSubProjects, bSkills, bResources);
            }
        }
    }

    /// <summary>
    /// Writes back changed grid rows: for each changed row, every editable end column that maps to
    /// a property of the row's instance is stored. Reference images are unpacked for Currency and,
    /// on skill requests, for Organization and Person. A row with its end before its start is still
    /// saved, but afterwards an exception reports the last such row.
    /// </summary>
    public void UpdateGroupEditResult(AlfaDataSet ds)
    {
        if (ds.Count == 0)
            return;
        AlfaDataSetColInfoArray endCols = ds.Info.GetEndColumns();
        string errMsg = "";
        for (int i = 0; i < ds.Count; i++)
        {
            // Header rows and untouched rows are skipped through the Changed flag.
            if (ds[i].Changed)
            {
                try
                {
                    AlfaInstance inst = cntx.GetInstanceForUpdate(ds[i].Reference);
                    DateTime dtStart = DateTime.MinValue;
                    DateTime dtEnd = DateTime.MinValue;
                    for (int j = 0; j < endCols.Count; j++)
                    {
                        AlfaDataSetColInfo ci = endCols[j];
                        AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(i, ci.ColIndex);
                        // Read-only cells, such as header cells other than the dates or cells of
                        // projects without edit rights, are never written.
                        if (cellInfo != null && !cellInfo.ReadOnly)
                        {
                            AlfaValue val = ds[i][ci.ColIndex];
                            string propName = ds.Columns[ci.ColIndex];
                            if (propName == "StartDate" && val.Defined())
                                dtStart = ((AlfaCore.AlfaDateTimeValue)val).Datum;
                            if (propName == "EndDate" && val.Defined())
                                dtEnd = ((AlfaCore.AlfaDateTimeValue)val).Datum;
                            // Grid columns that are not properties of the instance's class, such
                            // as Skill or Project, are skipped.
                            if (inst.Class.GetProperty(propName) != null)
                            {
                                if (propName == "Currency")
                                {
                                    // An undefined Currency cell leaves the stored currency as it
                                    // is, while an undefined Organization or Person cell on a
                                    // skill request clears the value.
                                    if (val.Defined())
                                    {
                                        AlfaReference curRef = ((AlfaRefImageValue)val).Datum.Reference;
                                        inst.PutValue("Currency", curRef);
                                    }
                                }
                                else if (inst.Class.Name == "SkillRequest" && propName == "Organization")
                                {
                                    if (val.Defined())
                                    {
                                        AlfaReference orgRef = ((AlfaRefImageValue)val).Datum.Reference;
                                        inst.PutValue("Organization", orgRef);
                                    }
                                    else
                                        inst.ClearValue("Organization", false);
                                }
                                else if (inst.Class.Name == "SkillRequest" && propName == "Person")
                                {
                                    if (val.Defined())
                                    {
                                        AlfaReference prsRef = ((AlfaRefImageValue)val).Datum.Reference;
                                        inst.PutValue("Person", prsRef);
                                    }
                                    else
                                        inst.ClearValue("Person", false);
                                }
                                else
                                    inst.PutValue(propName, val);
                            }
                        }
                    }
                    if (dtStart != DateTime.MinValue && dtEnd != DateTime.MinValue && dtEnd < dtStart)
                    {
                        string name = Tr.TranslateMM(inst.Class.Caption);
                        // Each offending row overwrites errMsg, so only the last row's message is
                        // reported.
                        errMsg = string.Format(SolTr.Translate("The end date for {0} must be after the start date. Please adjust the dates accordingly."), name);
                        // show warning at the end of the loop, but save data for time being
                    }
                }
                catch
                {
                }
            }
        }
        if (errMsg != "")
            throw new AlfaSolutionException(errMsg);
    }

    // editing
    public static void PrepareSplitInTimeOperation(IAlfaContext aCntx, AlfaActionInfo anInfo)
    {
        // Checks that the request has both dates, a positive span and at least seven days, then
        // fills a temporary CntxShiftTime instance with its name, dates and reference for the
        // split editor view.
        AlfaClass contextClass = aCntx.ModelSource.FindClassByName("CntxShiftTime");
        if (contextClass == null)
            throw new AlfaSolutionException(SolTr.Translate("Class <CntxShiftTime> does not exist"));
        AlfaInstance inst = aCntx.GetInstance(anInfo.Reference);
        if (inst == null)
            throw new AlfaSolutionException(SolTr.Translate("The skill request has not been found."));
        DateTime start = aCntx.GetDateTimeValue(inst, "StartDate");
        DateTime end = aCntx.GetDateTimeValue(inst, "EndDate");
        if (start == DateTime.MinValue || end == DateTime.MinValue)
            throw new AlfaSolutionException(SolTr.Translate("Start date and end date must be defined for the skill request."));
        if (end <= start)
            throw new AlfaSolutionException(SolTr.Translate("The end date of the skill request/resource request must be greater than the start date."));
        TimeSpan ts = end.Subtract(start);
        // Example: 1–7 Mar spans 6 days and is rejected; 1–8 Mar spans 7 days and is accepted.
        if (ts.TotalDays < 7)
            throw new AlfaSolutionException(SolTr.Translate("The skill request/resource request with a split period that is less than a week cannot be defined."));
        AlfaInstance tmpInst = aCntx.ModelSource.CreateTmpInstance(contextClass);
        tmpInst.PutValue("Name", aCntx.GetStrValue(inst, "Name"));
        tmpInst.PutValue("StartDate", start);
        tmpInst.PutValue("EndDate", end);
        tmpInst.PutValue("Objects", new AlfaRefArray(anInfo.Reference));

        // The caller opens the view named here with the prepared temporary instance.
        anInfo.View = "PRJ_SplitRequest_Editor";
        anInfo.Instance = tmpInst;
    }

    /// <summary>
    /// Splits a skill request or IT resource into consecutive pieces by week, month or quarter. New
    /// instances are created for the pieces from aStart up to the period end, plus a lead-in piece
    /// for any days between the request start and the first piece boundary. The original then keeps
    /// only the remainder after the last piece, or is deleted when the pieces reach its end.
    /// </summary>
    public static void SplitRequest(IAlfaContext aCntx, AlfaReference aRequest, DateTime aStart, DateTime anEnd, string aSplitPeriod, string aSplitStep)
    {
        if (aStart == DateTime.MinValue)
            throw new AlfaSolutionException(SolTr.Translate("The start date must be defined for the split period."));
        AlfaInstance inst = aCntx.GetInstanceForUpdate(aRequest);
        // An instance that cannot be obtained for update ends the operation without a message.
        if (inst == null)
            return;
        DateTime reqStart = aCntx.GetDateTimeValue(inst, "StartDate");
        DateTime reqEnd = aCntx.GetDateTimeValue(inst, "EndDate");
        double count = aCntx.GetRealValue(inst, "Count");
        DateTime end = anEnd;
        // A named split period replaces anEnd with aStart plus one month, three months or one
        // year; any other text keeps anEnd.
        if (!string.IsNullOrEmpty(aSplitPeriod))
        {
            switch (aSplitPeriod)
            {
                case "Month":
                    end = aStart.AddMonths(1);
                    break;
                case "Quarter":
                    end = aStart.AddMonths(3);
                    break;
                case "Year":
                    end = aStart.AddYears(1);
                    break;
                default:
                    break;
            }
        }
        // The split never runs past the request end; with no end and no period the whole remaining
        // request is split.
        if (end == DateTime.MinValue || end > reqEnd)
            end = reqEnd;

        TimeSpan timeSpan = reqEnd.Subtract(reqStart);
        // Count per inclusive day of the whole request, e.g. 30 over 1–30 Jun gives 1 per day;
        // pieces get dt × countUnit.
        double countUnit = count / (timeSpan.TotalDays + 1);
        string className = inst.Class.Name;
        // Classes other than SkillRequest keep this default type, but counts are only prorated
        // when the class is SkillRequest, so IT resource pieces all carry the full count.
        string skillType = SkillRequest.ManDaysType;
        if (className == "SkillRequest")
            skillType = aCntx.GetStrValue(aRequest, "Type");

        List<RequestSplit> splits = new List<RequestSplit>();
        RequestSplit crSplit = null;

        switch (aSplitStep)
        {
            case "Week":
                // DayOfWeek numbers Sunday as 0 and Monday as 1; a non-Monday start moves to the
                // next Monday (Sunday +1, otherwise 8 - day, e.g. Wednesday 3 + 5), unless that
                // passes the end.
                int workDay = Convert.ToInt32(aStart.DayOfWeek);
                if (workDay != 1)
                {
                    int addDays = 1; if (workDay != 0) addDays = 8 - workDay;
                    DateTime tmp = aStart.AddDays(addDays);
                    if (tmp <= end)
                        aStart = tmp;
                }
                // A non-Sunday end is pushed forward to the following Sunday (7 - day, e.g.
                // Wednesday + 4) when that stays within the request end.
                workDay = Convert.ToInt32(end.DayOfWeek);
                if (workDay > 0)
                {
                    DateTime tmp = end.AddDays(7 - workDay);
                    if (tmp <= reqEnd)
                        end = tmp;
                }

                double nCount = count;
                // Lead-in piece for the days before the first Monday: its length is the plain
                // difference because aStart is excluded, e.g. request 1 Mar, aStart 8 Mar gives
                // 1–7 Mar with 7 days.
                if (aStart > reqStart)
                {
                    timeSpan = aStart.Subtract(reqStart);
                    double dt = timeSpan.TotalDays;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        nCount = dt * countUnit;
                    crSplit = new RequestSplit(reqStart, aStart.AddDays(-1), nCount);
                    splits.Add(crSplit);
                }
                // Consecutive pieces of at most 7 days: aStart 8, end 20 gives 8–14 (7 days) and
                // 15–20 (6 days); after that aStart 21 is past the end.
                while (aStart < end)
                {
                    timeSpan = end.Subtract(aStart);
                    double dt = timeSpan.TotalDays + 1;
                    if (dt > 7) dt = 7;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        nCount = dt * countUnit;
                    crSplit = new RequestSplit(aStart, aStart.AddDays(dt - 1), nCount);
                    splits.Add(crSplit);
                    aStart = aStart.AddDays(dt);
                }
                break;
            case "Month":
                // The first day of the following month; the split start moves there when it is
                // before the end, leaving the partial first month to the lead-in, e.g. aStart 10
                // Mar becomes 1 Apr.
                DateTime monthEnd = new DateTime(aStart.Year, aStart.Month, 1);
                monthEnd = monthEnd.AddMonths(1);
                if (monthEnd < end)
                    aStart = monthEnd;
                nCount = count;
                if (aStart > reqStart)
                {
                    timeSpan = aStart.Subtract(reqStart);
                    double dt = timeSpan.TotalDays;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        nCount = dt * countUnit;
                    crSplit = new RequestSplit(reqStart, aStart.AddDays(-1), nCount);
                    splits.Add(crSplit);
                }
                while (aStart < end)
                {
                    // Each piece runs to the day before the same day of the next month, clipped to
                    // the end: 1 Apr with end 15 Jun gives 1–30 Apr, 1–31 May and 1–15 Jun.
                    DateTime ds = aStart.AddMonths(1);
                    monthEnd = ds.AddDays(-1);
                    if (monthEnd >= end)
                        monthEnd = end;
                    timeSpan = monthEnd.Subtract(aStart);
                    double dt = timeSpan.TotalDays + 1;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        nCount = dt * countUnit;
                    crSplit = new RequestSplit(aStart, monthEnd, nCount);
                    splits.Add(crSplit);
                    aStart = aStart.AddMonths(1);
                }
                break;
            case "Quarter":
                // Steps from 1 Jan in three-month blocks to find the quarter holding aStart;
                // quarterEnd is the first day of the following quarter, e.g. aStart 10 May gives 1
                // Apr and 1 Jul.
                DateTime quarterStart = new DateTime(aStart.Year, 1, 1); ;
                DateTime quarterEnd = DateTime.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    quarterEnd = quarterStart.AddMonths(3);
                    if (aStart >= quarterStart && aStart <= quarterEnd)
                        break;
                    quarterStart = quarterEnd;
                }
                double rNCount = count;
                // The start moves to the next quarter boundary when that boundary is before the
                // request end, so the rest of the current quarter goes to the lead-in piece.
                if (quarterEnd < reqEnd)
                    aStart = quarterEnd;
                if (aStart > reqStart)
                {
                    timeSpan = aStart.Subtract(reqStart);
                    double dt = timeSpan.TotalDays;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        rNCount = dt * countUnit;
                    crSplit = new RequestSplit(reqStart, aStart.AddDays(-1), rNCount);
                    splits.Add(crSplit);
                }
                while (aStart < end)
                {
                    // Each piece runs to the day before the date three months on, clipped to the
                    // end, and the next piece starts three months later.
                    DateTime qs = aStart.AddMonths(3);
                    quarterEnd = qs.AddDays(-1);
                    if (quarterEnd >= end)
                        quarterEnd = end;
                    timeSpan = quarterEnd.Subtract(aStart);
                    double dt = timeSpan.TotalDays + 1;
                    if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                        rNCount = dt * countUnit;
                    crSplit = new RequestSplit(aStart, quarterEnd, rNCount);
                    splits.Add(crSplit);
                    aStart = aStart.AddMonths(3);
                }
                break;
            default:
                break;
        }
        // Each piece becomes a new instance of the same class, filled from the original by
        // CopyInstance with an empty property list, then given the piece's dates and count.
        if (splits.Count > 0)
        {
            double createdCount = 0;
            DateTime crvEnd = DateTime.MinValue;
            for (int i = 0; i < splits.Count; i++)
            {
                AlfaInstance newInst = aCntx.CreateInstance(className);
                if (newInst == null)
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("{0} cannot be created."),className));
                // The new instance's generated ID is saved before the copy and restored after it,
                // so the copy does not leave the original's ID on it.
                string nid = aCntx.GetStrValue(newInst, "ID");
                aCntx.ModelSource.CopyInstance(inst, newInst, "");
                newInst.PutValue("StartDate", splits[i].Start);
                newInst.PutValue("EndDate", splits[i].End);
                newInst.PutValue("Count", splits[i].Count);
                if (!string.IsNullOrEmpty(nid))
                    newInst.PutValue("ID", nid);
                createdCount += splits[i].Count;
                crvEnd = splits[i].End;
            }
            // Example: a man-day request with count 30 over 1–30 Jun whose pieces reach 20 Jun
            // with count 20 continues from 21 Jun with count 10; pieces reaching 30 Jun delete the
            // original.
            if (crvEnd < reqEnd)
            {
                inst.PutValue("StartDate", crvEnd.AddDays(1));
                if (className == "SkillRequest" && skillType == SkillRequest.ManDaysType)
                    inst.PutValue("Count", count - createdCount);
            }
            else
            {
                aCntx.DeleteInstance(aRequest);
            }
        }
    }

    public static void PrepareShiftOperation(IAlfaContext aCntx, AlfaRefArray refs, AlfaActionInfo anInfo)
    {
        AlfaClass contextClass = aCntx.ModelSource.FindClassByName("CntxShiftTime");
        if (contextClass == null)
            throw new AlfaSolutionException(SolTr.Translate("Class <CntxShiftTime> does not exist"));
        AlfaInstance tmpInst = aCntx.ModelSource.CreateTmpInstance(contextClass);
        tmpInst.PutValue("Objects", refs);

        anInfo.View = "PRJ_Shift_Editor";
        anInfo.Instance = tmpInst;
    }

    // shifting
    public void ShiftItem(AlfaReference anItem, int iYears, int iMonths, int iDays, bool bShiftArchitecture, bool bShiftMilestones=false)
    {
        // int.MinValue is treated as "not entered" and becomes zero.
        if (iYears == int.MinValue) iYears = 0;
        if (iMonths == int.MinValue) iMonths = 0;
        if (iDays == int.MinValue) iDays = 0;

        // Projects shift their whole tree together with dependent records; a single skill request
        // or IT resource shifts alone but must stay within its project; other classes are not
        // changed.
        string className = cntx.GetClassName(anItem);

        if (className == "Project")
        {
            // The project must exist, since itemRoot is used without a null check.
            ProjectNode itemRoot = GetProjectStructure(anItem);
            DateTime prjStart = DateTime.MinValue;
            DateTime prjEnd = DateTime.MinValue;

            // The node list includes the root itself, as GetAllChildProjects relies on when it
            // removes the root.
            ProjectNodeArray allNodes = itemRoot.GetAllChildren();
            for (int i = 0; i < allNodes.Count; i++)
            {
                ProjectNode node = allNodes[i];
                // A node without edit rights is skipped together with its requests and business
                // case, but its descendants are still handled one by one.
                if (!cntx.RightsManager.HasEditRights(node.Reference))
                    continue;  // skip projects that cannot be edited
                prjStart = node.Start;
                prjEnd = node.End;
                if (prjStart == DateTime.MinValue || prjEnd == DateTime.MinValue)
                    continue;
                // Years, months and days are added in that order, so 31 Jan 2023 shifted by one
                // month and one day gives 28 Feb, then 1 Mar.
                prjStart = prjStart.AddYears(iYears);
                prjStart = prjStart.AddMonths(iMonths);
                prjStart = prjStart.AddDays(iDays);
                prjEnd = prjEnd.AddYears(iYears);
                prjEnd = prjEnd.AddMonths(iMonths);
                prjEnd = prjEnd.AddDays(iDays);

                AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql("Project", node.Reference);
                updateSql.Update = "StartDate = " + AlfaSql.GetDateSql(prjStart, cntx.ModelSource.DatabaseDriver) + ", EndDate = " + AlfaSql.GetDateSql(prjEnd, cntx.ModelSource.DatabaseDriver); ;
                cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);

                // Every skill request of the node that has both dates is shifted by the same
                // amount; requests missing a date are left alone.
                AlfaSql skSql = new AlfaSql("SkillRequest", "StartDate,EndDate");
                skSql.Where = "Project CONTAINS '" + node.Reference + "'";
                AlfaDataSet skDs = cntx.GetDataSet(skSql);
                for (int j = 0; j < skDs.Count; j++)
                {
                    prjStart = skDs.GetDate(j, "StartDate");
                    prjEnd = skDs.GetDate(j, "EndDate");
                    if (prjStart == DateTime.MinValue || prjEnd == DateTime.MinValue)
                        continue;
                    prjStart = prjStart.AddYears(iYears);
                    prjStart = prjStart.AddMonths(iMonths);
                    prjStart = prjStart.AddDays(iDays);
                    prjEnd = prjEnd.AddYears(iYears);
                    prjEnd = prjEnd.AddMonths(iMonths);
                    prjEnd = prjEnd.AddDays(iDays);

                    updateSql = new AlfaObjectUpdateSql("SkillRequest", skDs[j].Reference);
                    updateSql.Update = "StartDate = " + AlfaSql.GetDateSql(prjStart, cntx.ModelSource.DatabaseDriver) + ", EndDate = " + AlfaSql.GetDateSql(prjEnd, cntx.ModelSource.DatabaseDriver); ;
                    cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);
                }

                // business case of project
                AlfaReference bcRef = cntx.GetRefValue(node.Reference, "BusinessCase");
                // The business case's dates move with the project; if the move crosses a fiscal
                // year, its budget values are renumbered to the new years.
                if (!bcRef.IsEmpty)
                {
                    AlfaDataSet tds = cntx.GetDataSet(bcRef, "StartDate,EndDate", "");
                    if (tds.Count > 0)
                    {
                        DateTime tStart = tds.GetDate(0, "StartDate");
                        DateTime tEnd = tds.GetDate(0, "EndDate");

                        DateTime dTmp = tStart.AddYears(iYears);  // pure date no validity timestamp
                        dTmp = dTmp.AddMonths(iMonths);
                        prjStart = dTmp.AddDays(iDays);
                        dTmp = tEnd.AddYears(iYears);  // pure date no validity timestamp
                        dTmp = dTmp.AddMonths(iMonths);
                        prjEnd = dTmp.AddDays(iDays);

                        updateSql = new AlfaObjectUpdateSql("BusinessCase", bcRef);
                        updateSql.Update = "StartDate = " + AlfaSql.GetDateSql(prjStart, cntx.ModelSource.DatabaseDriver) + ", EndDate = " + AlfaSql.GetDateSql(prjEnd, cntx.ModelSource.DatabaseDriver); ;
                        cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);

                        // modify the budget values
                        MonetaryManagerDef mDef = MonetaryManagerDef.GetDefinition(cntx);
                        // The fiscal-year difference is taken from the business case start, and
                        // the years renumbered run from the start's to the end's fiscal year.
                        int dif = mDef.GetFiscalYear(prjStart) - mDef.GetFiscalYear(tStart);
                        if (dif != 0)
                        {
                            int begYear = mDef.GetFiscalYear(tStart);
                            int endYear = mDef.GetFiscalYear(tEnd);
                            // For a forward move the years are renumbered from last to first, so a
                            // year is moved only after the year it moves into has already been
                            // moved. Example: 2024–2026 with dif 1 gives 2026→2027, then
                            // 2025→2026, then 2024→2025; a backward move goes first to last for
                            // the same reason.
                            if (dif > 0)
                            {
                                for (int year = endYear; year >= begYear; year--)
                                {
                                    int newYear = year + dif;
                                    AlfaUpdateSql uSql = new AlfaUpdateSql("BudgetValue");
                                    uSql.Where = "(AND Owner Contains " + bcRef.ToSqlString() + " Year = '" + year.ToString(CultureInfo.InvariantCulture) + "')";
                                    uSql.Update = "Year = '" + newYear.ToString(CultureInfo.InvariantCulture) + "'";
                                    cntx.ModelSource.ExecuteCommandSqlDirect(uSql, true);
                                }
                            }
                            else
                            {
                                for (int year = begYear; year <= endYear; year++)
                                {
                                    int newYear = year + dif;
                                    AlfaUpdateSql uSql = new AlfaUpdateSql("BudgetValue");
                                    uSql.Where = "(AND Owner Contains " + bcRef.ToSqlString() + " Year = '" + year.ToString(CultureInfo.InvariantCulture) + "')";
                                    uSql.Update = "Year = '" + newYear.ToString(CultureInfo.InvariantCulture) + "'";
                                    cntx.ModelSource.ExecuteCommandSqlDirect(uSql, true);
                                }
                            }
                        }
                    }
                }
                // To-be architecture and milestones are shifted per node only when the caller asks
                // for them.
                if (bShiftArchitecture)
                    ShiftToBeArchitecture(node.Reference, iYears, iMonths, iDays);
                if (bShiftMilestones)
                    MilestoneManager.ShiftMilestones(cntx, node.Reference, iYears, iMonths, iDays);
            }
            return;
        }

        if (className == "SkillRequest" || className == "ITResource")
        {
            AlfaInstance inst = cntx.GetInstance(anItem);
            if (inst == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            AlfaReference prjRef = AlfaReference.Empty;
            if (className == "SkillRequest")
                prjRef = cntx.GetRefValue(inst, "Project");
            else
                prjRef = cntx.GetRefValue(inst, "Requestor");
            // A request owned by a resource plan is checked against the plan's project.
            if (cntx.GetClassName(prjRef) == "ResourcePlan")
                prjRef = cntx.GetRefValue(prjRef, "Project");
            if (prjRef.IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("The project is not defined."));
            if (!cntx.RightsManager.HasEditRights(prjRef))
                throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected project."));
            DateTime start = cntx.GetDateTimeValue(inst, "StartDate");
            DateTime end = cntx.GetDateTimeValue(inst, "EndDate");
            if (start == DateTime.MinValue || end == DateTime.MinValue)
                return;
            start = start.AddYears(iYears);
            start = start.AddMonths(iMonths);
            start = start.AddDays(iDays);
            end = end.AddYears(iYears);
            end = end.AddMonths(iMonths);
            end = end.AddDays(iDays);
            if (!prjRef.IsEmpty)
            {
                DateTime prjStart = cntx.GetDateTimeValue(prjRef, "StartDate");
                DateTime prjEnd = cntx.GetDateTimeValue(prjRef, "EndDate");
                // Both shifted dates must lie within the project interval; otherwise an exception
                // is thrown before anything is written.
                if (!DateTimeUtil.IsInInterval(start, prjStart, prjEnd))
                    throw new AlfaSolutionException(SolTr.Translate("The object's start date does not correspond to the start date of the project. Please adjust the start date of the object accordingly."));
                if (!DateTimeUtil.IsInInterval(end, prjStart, prjEnd))
                    throw new AlfaSolutionException(SolTr.Translate("The object's end date does not correspond to the end date of the project. Please adjust the end date of the object accordingly."));
            }
            AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql(className, anItem);
            updateSql.Update = "StartDate = " + AlfaSql.GetDateSql(start, cntx.ModelSource.DatabaseDriver) + ", EndDate = " + AlfaSql.GetDateSql(end, cntx.ModelSource.DatabaseDriver);
            cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);
        }
    }

    /// <summary>
    /// Shifts the dates of the project's to-be architecture elements across the listed classes; a
    /// failure for one class, such as a class missing from the model, is skipped and the next class
    /// is processed.
    /// </summary>
    public void ShiftToBeArchitecture(AlfaReference aPrjRef, int iYears, int iMonths, int iDays)
    {
        AlfaStrArray tbaClasses = new AlfaStrArray("SolutionApplication,SolutionInformationFlow,SolutionComponent,SolutionPlatform,SolutionBusinessSupport,SolutionDevice,SolutionPeripheral,SolutionStandardPlatform", ',');
        for (int i = 0; i < tbaClasses.Count; i++)
        {
            try
            {
                string className = tbaClasses[i];
                AlfaSql sql = new AlfaSql(className, "StartDate,EndDate");
                sql.Where = "Project CONTAINS '" + aPrjRef + "'";
                AlfaDataSet ds = cntx.GetDataSet(sql);
                for (int j = 0; j < ds.Count; j++)
                {
                    DateTime start = ds.GetDate(j, "StartDate");
                    DateTime end = ds.GetDate(j, "EndDate");
                    // Elements missing either date keep their dates.
                    if (start == DateTime.MinValue || end == DateTime.MinValue)
                        continue;
                    start = start.AddYears(iYears);
                    start = start.AddMonths(iMonths);
                    start = start.AddDays(iDays);
                    end = end.AddYears(iYears);
                    end = end.AddMonths(iMonths);
                    end = end.AddDays(iDays);
                    AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql(className, ds[j].Reference);
                    updateSql.Update = "StartDate = " + AlfaSql.GetDateSql(start, cntx.ModelSource.DatabaseDriver) + ", EndDate = " + AlfaSql.GetDateSql(end, cntx.ModelSource.DatabaseDriver);
                    cntx.ModelSource.ExecuteCommandSqlDirect(updateSql, true);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Marks the new instance as a solution and copies every ProjectArch and ProjectOrgaPool row of
    /// the project to it. Each kind of copy runs in its own transaction, so a failure in the second
    /// leaves the first committed.
    /// </summary>
    public void CreateProjectSolution(AlfaInstance aPrjInst, AlfaInstance aSolInst)
    {
        aSolInst.PutValue("Type", "Solution");

        // project arch
        AlfaSql sql1 = new AlfaSql("ProjectArch", "");
        sql1.Where = "Project CONTAINS '" + aPrjInst.Reference + "'";
        AlfaDataSet ds1 = cntx.GetDataSet(sql1);
        // bSucc is set only after the loop completes, so an exception ends the transaction with
        // false.
        Cntx.StartTransaction();
        bool bSucc = false;
        try
        {
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaInstance pAInst = cntx.GetInstance(ds1[i].Reference);
                if (pAInst != null)
                {
                    AlfaInstance nAInst = cntx.CreateInstance("ProjectArch");
                    cntx.ModelSource.CopyInstance(pAInst, nAInst, "");
                    nAInst.PutValue("Project", aSolInst.Reference);
                }
            }
            bSucc = true;
        }
        finally
        {
            cntx.EndTransaction(bSucc);
        }

        // project org pool
        sql1 = new AlfaSql("ProjectOrgaPool", "");
        sql1.Where = "Project CONTAINS '" + aPrjInst.Reference + "'";
        ds1 = cntx.GetDataSet(sql1);
        Cntx.StartTransaction();
        bSucc = false;
        try
        {
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaInstance pAInst = cntx.GetInstance(ds1[i].Reference);
                if (pAInst != null)
                {
                    AlfaInstance nAInst = cntx.CreateInstance("ProjectOrgaPool");
                    cntx.ModelSource.CopyInstance(pAInst, nAInst, "");
                    nAInst.PutValue("Project", aSolInst.Reference);
                }
            }
            bSucc = true;
        }
        finally
        {
            cntx.EndTransaction(bSucc);
        }
    }

    /// <summary>
    /// Makes the chosen solution the project: all solutions of the original become plain solutions
    /// without a parent, the chosen one becomes type Project under the original's parent, and the
    /// original becomes Obsolete. Attachments, roles, groups, demands, bucket and the related
    /// records are then moved from the original to the chosen solution.
    /// </summary>
    public void SelectSolution(AlfaReference aPrjRef, AlfaReference aSolRef)
    {
        AlfaReference parent = cntx.GetRefValue(aPrjRef, "Parent");
        AlfaSql sql = new AlfaSql("Project", "");
        sql.Where = "(AND CheckInStatus = 'CheckedIn' (OR SolutionOf CONTAINS '" + aPrjRef + "' REFSTR = '" + aPrjRef + "'))";
        AlfaDataSet ds = cntx.GetDataSet(sql);
        // Refused when the original or any of its solutions is checked in.
        if (ds.Count != 0)
            throw new AlfaSolutionException(SolTr.Translate("You cannot select this solution because another solution has already been checked in to the inventory. The check-in of a solution may only be undone one time. To undo the check-in, navigate to the Check-In Inventory page of the solution and withdraw it from the inventory."));

        AlfaUpdateSql ui = new AlfaUpdateSql("Project");
        ui.Where = "SolutionOf CONTAINS '" + aPrjRef + "'";
        ui.Update = "Type = N'Solution', Parent = NULL";
        cntx.ModelSource.ExecuteCommandSql(ui);
        AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql("Project", aSolRef);
        updateSql.Update = "Type = 'Project'";
        // The parent read at the start, before the original is detached, is passed on to the
        // chosen solution.
        if (!parent.IsEmpty)
            updateSql.Update = updateSql.Update + ", Parent = '" + parent + "'";
        cntx.ModelSource.ExecuteCommandSql(updateSql);

        updateSql = new AlfaObjectUpdateSql("Project", aPrjRef);
        updateSql.Update = "Type = 'Obsolete', Parent = NULL";
        cntx.ModelSource.ExecuteCommandSql(updateSql);

        AlfaInstance prjInst = cntx.GetInstance(aPrjRef);
        AlfaInstance solInst = cntx.GetInstance(aSolRef);

        ArtifactManager aManager = new ArtifactManager(cntx);
        aManager.CopyAttachments(prjInst, solInst);
        aManager.CopyRoles(prjInst, solInst);
        cntx.ModelSource.CopyInstance(prjInst, solInst, "ResponsibleUserGroups");

        AlfaRefArray pgrps = cntx.GetRefArrayValue(prjInst, "ProjectGroups");
        for (int i = 0; i < pgrps.Count; i++)
        {
            cntx.RemoveRelation(aPrjRef, "ProjectGroups", pgrps[i]);
            cntx.AddRelation(aSolRef, "ProjectGroups", pgrps[i]);
        }
        AlfaNativeSql uSql = new AlfaNativeSql(string.Format("UPDATE DEMAND SET ASSIGNEDTOPROJECT = '{0}' WHERE ASSIGNEDTOPROJECT = '{1}'", aSolRef, aPrjRef));
        // These record moves are issued with execution type OnTransactionEnd.
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        uSql = new AlfaNativeSql(string.Format("UPDATE DEMAND SET PROJECTCREATOR = '{0}' WHERE PROJECTCREATOR = '{1}'", aSolRef, aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);

        AlfaReference bucket = cntx.GetRefValue(prjInst, "Bucket");
        if (!bucket.IsEmpty)
        {
            cntx.RemoveRelation(aPrjRef, "Bucket", bucket);
            cntx.AddRelation(aSolRef, "Bucket", bucket);
        }

        // apo
        uSql = new AlfaNativeSql(string.Format("UPDATE VALUENODEARCH SET OBJECT = '{0}' WHERE OBJECT = '{1}'", aSolRef, aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        // col
        uSql = new AlfaNativeSql(string.Format("UPDATE COLLABORATION SET ARTIFACT = '{0}' WHERE ARTIFACT = '{1}'", aSolRef, aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);

        // budget values, should be only one behold
        uSql = new AlfaNativeSql(string.Format("DELETE FROM BUDGETVALUE WHERE OWNER = '{0}' AND MONETARYCODEID = 'Current' ", aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        uSql = new AlfaNativeSql(string.Format("UPDATE BUDGETVALUE SET OWNER = '{0}' WHERE OWNER = '{1}' AND MONETARYCODEID = 'Current' ", aSolRef, aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);

        // cost center allocations
        uSql = new AlfaNativeSql(string.Format("UPDATE COSTCENTREALLOCATION SET OBJECT = '{0}' WHERE OBJECT = '{1}'", aSolRef, aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
    }

    /// <summary>
    /// Reverses SelectSolution: the parent is read from the solution before the bulk update below
    /// detaches every solution, and is then given back to the original project. Groups, demands,
    /// bucket and the related records move back to the project. Refused once the solution is
    /// checked in.
    /// </summary>
    public void UnselectSolution(AlfaReference aPrjRef, AlfaReference aSolRef)
    {
        if (cntx.GetStrValue(aSolRef, "CheckInStatus") == "CheckedIn")
            throw new AlfaSolutionException(SolTr.Translate("The solution has already been checked in. You cannot undo the check-in of the solution."));

        AlfaReference parent = cntx.GetRefValue(aSolRef, "Parent");

        // This also resets the previously selected solution to type Solution without a parent,
        // provided its SolutionOf points at the project.
        AlfaUpdateSql ui = new AlfaUpdateSql("Project");
        ui.Where = "SolutionOf CONTAINS '" + aPrjRef + "'";
        ui.Update = "Type = N'Solution', Parent = NULL";
        cntx.ModelSource.ExecuteCommandSql(ui);
        AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql("Project", aPrjRef);
        updateSql.Update = "Type = 'Project'";
        if (!parent.IsEmpty)
            updateSql.Update = updateSql.Update + ", Parent = '" + parent + "'";
        cntx.ModelSource.ExecuteCommandSql(updateSql);

        AlfaInstance prjInst = cntx.GetInstance(aPrjRef);
        AlfaInstance solInst = cntx.GetInstance(aSolRef);

        AlfaRefArray pgrps = cntx.GetRefArrayValue(solInst, "ProjectGroups");
        for (int i = 0; i < pgrps.Count; i++)
        {
            cntx.RemoveRelation(aSolRef, "ProjectGroups", pgrps[i]);
            cntx.AddRelation(aPrjRef, "ProjectGroups", pgrps[i]);
        }
        AlfaNativeSql uSql = new AlfaNativeSql(string.Format("UPDATE DEMAND SET ASSIGNEDTOPROJECT = '{0}' WHERE ASSIGNEDTOPROJECT = '{1}'", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        uSql = new AlfaNativeSql(string.Format("UPDATE DEMAND SET PROJECTCREATOR = '{0}' WHERE PROJECTCREATOR = '{1}'", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);

        AlfaReference bucket = cntx.GetRefValue(solInst, "Bucket");
        if (!bucket.IsEmpty)
        {
            cntx.RemoveRelation(aSolRef, "Bucket", bucket);
            cntx.AddRelation(aPrjRef, "Bucket", bucket);
        }
        // apo
        uSql = new AlfaNativeSql(string.Format("UPDATE VALUENODEARCH SET OBJECT = '{0}' WHERE OBJECT = '{1}'", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        // col
        uSql = new AlfaNativeSql(string.Format("UPDATE COLLABORATION SET ARTIFACT = '{0}' WHERE ARTIFACT = '{1}'", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        // budget values, should be only one behold
        uSql = new AlfaNativeSql(string.Format("DELETE FROM BUDGETVALUE WHERE OWNER = '{0}' AND MONETARYCODEID = 'Current' ", aPrjRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        uSql = new AlfaNativeSql(string.Format("UPDATE BUDGETVALUE SET OWNER = '{0}' WHERE OWNER = '{1}' AND MONETARYCODEID = 'Current' ", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
        // cost center allocations
        uSql = new AlfaNativeSql(string.Format("UPDATE COSTCENTREALLOCATION SET OBJECT = '{0}' WHERE OBJECT = '{1}'", aPrjRef, aSolRef));
        uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
        cntx.ModelSource.ExecuteCommandSql(uSql);
    }

    /// <summary>
    /// Lists the project's 'Input' architecture elements for each comma-separated class name, with
    /// a display text built from name, optional version and class caption. Each class name must
    /// exist in the model, since cls is used unchecked. Returns null when no class yields rows.
    /// </summary>
    public AlfaDataSet GetArchitectureElementsDataSet(AlfaReference aPrjRef, string aClassNames)
    {
        var classNames = new AlfaStrArray(aClassNames, ',');
        AlfaDataSet ds = null;
        for (int i = 0; i < classNames.Count; i++)
        {
            AlfaClass cls = cntx.ModelSource.FindClassByName(classNames[i]);
            var showProps = new AlfaStrArray("Name");
            if (cls.HasProperty("Version")) showProps.Add("Version");
            showProps.AddPrefix(cls.Name + ".");
            var sql = new AlfaSql(cls.Name, showProps.ToCommaString(), showProps.ToCommaString());
            sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = " + cls.Name + ".REFSTR\r\n" +
                            "INNERJOIN Project ON ProjectArch.Project = Project.REFSTR";
            sql.Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINS '" + aPrjRef + "')";
            var elemDs = Cntx.GetDataSet(sql);
            if (elemDs.Count == 0)
                continue;
            elemDs.AddColumn("ClassName", AlfaValueType.Text, false);
            for (int j = 0; j < elemDs.Count; j++)
                elemDs.PutValue(j, "ClassName", Tr.TranslateMM(cls.Caption));
            // JoinColumns merges the version into the Name column with " v." and then appends the
            // caption with " - ".
            if (cls.HasProperty("Version"))
                elemDs.JoinColumns(cls.Name + ".Name," + cls.Name + ".Version", cls.Name + ".Name", " v.");
            elemDs.JoinColumns(cls.Name + ".Name,ClassName", cls.Name + ".Name", " - ");

            // The first non-empty result becomes the returned dataset and later ones are appended
            // to it.
            if (ds == null)
                ds = elemDs;
            else
                ds.AddDataSet(elemDs, false);
        }
        return ds;
    }

    public AlfaInstance CreateProjectDeliverable(AlfaReference aPrjRef, AlfaReference anObjRef)
    {
        AlfaInstance ret = cntx.CreateInstance("ProjectDeliverable");
        ret.PutValue("Project", aPrjRef);
        ret.PutValue("Object", anObjRef);
        return ret;
    }

    /// <summary>
    /// Union of the statuses of the root stereotypes, each looked up as "Project:&lt;name&gt;";
    /// descendant stereotypes are not included.
    /// </summary>
    public AlfaStrArray GetCommonStatusSet()
    {
        AlfaStrArray ret = new AlfaStrArray();
        for (int i=0; i<stereotypes.Count; i++)
        {
            AlfaStrArray statuses = cntx.ReleaseStatusManager.GetObjectAllStatuses("Project:" + stereotypes[i].Name);
            ret.Adjoin(statuses);
        }
        return ret;
    }

    /// <summary>
    /// Union of the RoleTypes configurations of the root stereotypes, again excluding descendants.
    /// </summary>
    public AlfaRefArray GetCommonRoleTypes()
    {
        var clsConfMgr = new ClassConfigurationManager(cntx);
        var ret = new AlfaRefArray();
        for (int i = 0; i < stereotypes.Count; i++)
        {
            var refs = clsConfMgr.GetConfRefArray("Project:" + stereotypes[i].Name, "RoleTypes");
            ret.Adjoin(refs);
        }
        return ret;
    }

    /// <summary>
    /// Deletes dependent projects, not aPrjRef itself. For a scenario or baseline, all projects
    /// below it through Parent are deleted. For a solution, the project it belongs to is deleted
    /// and then that project's solutions; for a project, its solutions of type Solution are
    /// deleted.
    /// </summary>
    public static void DeleteProject(IAlfaContext aCntx, AlfaReference aPrjRef)
    {
        AlfaSql sql = null;
        AlfaDataSet ds = null;
        string type = aCntx.GetStrValue(aPrjRef, "Type");
        if (type == "Scenario" || type == "Baseline")
        {
            sql = new AlfaSql("Project", "", "");
            sql.Where = string.Format("Parent = '{0}'", aPrjRef);
            ds = aCntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                AlfaRefArray refs = ds.GetRowsReferences();
                // Starting from the direct children, GetAllObjectsRecursiveBack collects the
                // further projects reachable through Parent.
                refs = aCntx.GetAllObjectsRecursiveBack(refs, "Parent");
                for (int i = 0; i < refs.Count; i++)
                    aCntx.DeleteInstance(refs[i]);
            }
            return;
        }

        // else it is a solution or a project
        AlfaReference solOfRef = aCntx.GetRefValue(aPrjRef, "SolutionOf");
        if (!solOfRef.IsEmpty)
        {
            aCntx.DeleteInstance(solOfRef);
            // From here on the original project stands in for the solution, so its remaining
            // solutions are deleted too.
            aPrjRef = solOfRef;
        }

        sql = new AlfaSql("Project", "");
        sql.Where = "(AND SolutionOf CONTAINS '" + aPrjRef + "' Type = 'Solution')";
        ds = aCntx.GetDataSet(sql);
        for (int i = 0; i < ds.Count; i++)
            aCntx.DeleteInstance(ds[i].Reference);
    }

    /// <summary>
    /// Collects the projects in the trees under the given projects; references that match no
    /// project are skipped, and roots are left out unless bWithRoots. Results are gathered in a
    /// RefHashArray.
    /// </summary>
    public AlfaRefArray GetAllChildProjects(AlfaRefArray prjRefs, bool bWithRoots)
    {
        RefHashArray ret = new RefHashArray();
        for (int i = 0; i < prjRefs.Count; i++)
        {
            var baseRef = prjRefs[i];
            ProjectNode base0 = GetProjectStructure(baseRef);
            if (base0 == null) continue;
            ProjectNodeArray allChildren = base0.GetAllChildren();
            if (!bWithRoots)
                allChildren.Remove(base0);
            var childRefs = allChildren.GetReferences();
            ret.Adjoin(childRefs);
        }
        return ret.RefArray;
    }

    /// <summary>
    /// Returns the name of the first registered stereotype flagged DefaultForDemand in stDict
    /// order, or an empty string when none is flagged.
    /// </summary>
    public string GetDefaultDemandProjectStereotype()
    {
        var stereotypes = GetAllStereotypes();
        for (int i=0;i < stereotypes.Count;i++)
        {
            if (stereotypes[i].DefaultForDemand)
                return stereotypes[i].Name;
        }
        return "";
    }

    /// <summary>
    /// Moves ProjectArch links from the source objects to the target object. A link whose project
    /// is not yet linked to the target is repointed; otherwise it is deleted, so each project ends
    /// with one link to the target. Each repointed project is recorded in prjsHash, so two sources
    /// linked to the same project also leave one link.
    /// </summary>
    public static void MergeProjectArch(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs)
    {
        AlfaSql sql = new AlfaSql("ProjectArch", "Object,Project");
        sql.Where = "Object = '" + aTargetRef + "'";
        AlfaDataSet ds = aCntx.GetDataSet(sql);
        Hashtable prjsHash = ds.CreateHashTableForColumn("Project");

        sql = new AlfaSql("ProjectArch", "Object,Project");
        sql.Where = "Object IN " + aSrcRefs.ToString_AQL();
        ds = aCntx.GetDataSet(sql);
        for (int i = 0; i < ds.Count; i++)
        {
            AlfaReference prjRef = ds.GetReference(i,"Project");
            if (prjsHash[prjRef] == null)
            {
                AlfaNativeSql nSql = new AlfaNativeSql(string.Format("UPDATE PROJECT_ARCH SET OBJECT = '{0}' WHERE REFSTR = '{1}'", aTargetRef, ds[i].Reference));
                nSql.ExecutionType = AQLExecutionType.DBMS;
                aCntx.ModelSource.ExecuteCommandSql(nSql);
                prjsHash[prjRef] = prjRef;
            }
            else
            {
                AlfaNativeSql nSql = new AlfaNativeSql(string.Format("DELETE FROM PROJECT_ARCH WHERE REFSTR = '{0}'", ds[i].Reference));
                nSql.ExecutionType = AQLExecutionType.DBMS;
                aCntx.ModelSource.ExecuteCommandSql(nSql);
            }
        }
        
    }

    /// <summary>
    /// Prepares a copy target from a source project: mandates, artifact properties and the listed
    /// fields are copied, and the name becomes "Copy of " plus the source name, e.g. "Alpha" gives
    /// "Copy of Alpha".
    /// </summary>
    public void FillInitialProjectCopy(AlfaReference aFromRef, AlfaReference aToRef)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;

        AlfaInstance fromInst = modelSource.GetActualInstance(new AlfaInstRef(aFromRef));
        if (fromInst == null)
            throw new AlfaSolutionException(SolTr.Translate("Source instance not found"));

        AlfaInstance toInst = Cntx.GetInstance(aToRef);
        if (toInst == null)
            throw new AlfaSolutionException(SolTr.Translate("Target instance not found"));
        toInst.Mandates = fromInst.Mandates;

        ArtifactManager artfMgr = SolutionFactory.CreateArtifactManager(Cntx);
        artfMgr.CopyArtifactProperties(fromInst, toInst, false);

        modelSource.CopyInstance(fromInst, toInst, "Stereotype,Number,Type,StartDate,EndDate,Currency");
        modelSource.CopyInstance(fromInst, toInst, "ProjectGroups,PrimaryObject,BucketEqualAllocation");

        string name = Cntx.GetStrValue(fromInst, "Name");
        name = "Copy of " + name;
        toInst.PutValue("Name", name);
    }

    /// <summary>
    /// Recursively copies a project's dependent records and subprojects onto an existing target.
    /// refHash maps each source project to its copy and is shared through the recursion, so a
    /// copied subproject's Parent resolves to the new parent copy.
    /// </summary>
    public void CopyProjectStructure(AlfaReference aFromRef, AlfaReference aToRef, Hashtable refHash = null)
    {
        AlfaModelSource ds = Cntx.ModelSource;
        if (refHash == null)
            refHash = new Hashtable();
        // The mapping is registered before subprojects are processed so their parent lookup finds
        // this copy.
        refHash[aFromRef] = aToRef;

        AlfaInstance fromInst = ds.GetActualInstance(new AlfaInstRef(aFromRef));
        if (fromInst == null)
            throw new AlfaSolutionException(SolTr.Translate("Source instance not found"));
        AlfaInstance toInst = Cntx.GetInstance(aToRef);
        if (toInst == null)
            throw new AlfaSolutionException(SolTr.Translate("Target instance not found"));

        // parent if needed
        if (Cntx.GetRefValue(toInst, "Parent").IsEmpty)
        {
            AlfaReference fromPrntRef = Cntx.GetRefValue(fromInst, "Parent");
            if (!fromPrntRef.IsEmpty)
            {
                fromPrntRef = ArchitecturePlanManager.GetHashReference(fromPrntRef, refHash);
                Cntx.AddRelation(aToRef, "Parent", fromPrntRef);
            }
        }

        // deputies - yes, especially for migration and migratable requests!
        ResponsibilitiesManager.CopyObjectDeputies(Cntx, aFromRef, aToRef);

        // migration
        AlfaRefArray fromMigs = Cntx.GetRefArrayValue(fromInst, "Migrations");
        // Migrations owned by the source are duplicated and owned by the target; migrations only
        // linked to the source (fromMigs minus the owned ones) are linked to the target as they
        // are.
        AlfaRefArray procMigs = new AlfaRefArray();
        AlfaSql msql = new AlfaSql("Migration", "");
        msql.Where = "Owner = " + aFromRef.ToSqlString();
        AlfaDataSet mds = Cntx.GetDataSet(msql);
        if (!AlfaDataSet.IsNullOrEmpty(mds))
        {
            foreach (AlfaDataSetRow mRow in mds.Rows)
            {
                procMigs.Add(mRow.Reference);
                AlfaInstance mInst = Cntx.CreateInstance("Migration");
                MigrationManager.CopyMigration(Cntx, mRow.Reference, mInst.Reference);
                Cntx.AddRelation(aToRef, "Migrations", mInst.Reference);
                Cntx.AddRelation(mInst.Reference, "Owner", aToRef);
            }
        }
        foreach(AlfaReference re in fromMigs.Difference(procMigs))
        {
            Cntx.AddRelation(aToRef, "Migrations", re);
        }

        // skill requests
        string skillReqCopyProps = "Name,Description,StartDate,EndDate,Skill,CostType,Count,Rate,Template,Organization,Type,Requestor,Currency,Person";
        // Skill requests are duplicated with the listed properties plus public ones and assigned
        // to the target project through CopyInstances.
        CopyInstances(aFromRef, aToRef, "SkillRequest", "Project", skillReqCopyProps);

        // project bucket allocation -> bucket.allocation is for initiating bucket allocation -> project bucket allocation has to be there
        CopyInstances(aFromRef, aToRef, "ProjectBucketAllocation", "Project", "Bucket,Allocation");

        // indicator
        string ldiCopyProps = "Name,Value,IndicatorType,EvaluationType,Comments,Aspect,SemanticValue,UpdateTime";
        CopyInstances(aFromRef, aToRef, "Indicator", "Object", ldiCopyProps);

        // cost type its maybe overwritten in project solution wizard
        AlfaSql sql = new AlfaSql("CostTypeReadOnly", "CostType", "");
        // Each CostTypeReadOnly entry of the source is recreated for the target from its first and
        // only selected column, CostType.
        sql.Where = "Owner Contains " + aFromRef.ToSqlString();
        AlfaDataSet ds10 = Cntx.GetDataSet(sql);
        if (!AlfaDataSet.IsNullOrEmpty(ds10))
        {
            for(int i=0;i < ds10.Count;i++)
            {
                AlfaInstance inst1 = Cntx.CreateInstance("CostTypeReadOnly");
                inst1.PutValue("CostType",ds10[i][0]);
                inst1.PutValue("Owner", aToRef);
            }
        }

        // business case, do not create or copy if not applicable
        AlfaReference bcRef = Cntx.GetRefValue(fromInst, "BusinessCase");
        // A source business case gets a fresh BusinessCase owned by the target, filled by
        // CopyBusinessCase; without one, none is created.
        if (!bcRef.IsEmpty)
        {
            AlfaInstance bci = Cntx.CreateInstance("BusinessCase");
            bci.PutValue("Owner", aToRef);
            toInst.PutValue("BusinessCase", bci.Reference);
            BusinessCaseManager.CopyBusinessCase(Cntx, bcRef, bci.Reference);
        }

        // orga pool
        CopyInstances(aFromRef, aToRef, "ProjectOrgaPool", "Project", "Organization,Person" );

        // arch elements and components
        CopyInstances(aFromRef, aToRef, "ProjectArch", "Project", "Object,Type,Comments,ChangeCategory,ChangeComments");
        // VMMeasureTypeArch
        CopyInstances(aFromRef, aToRef, "VMMeasureTypeArch", "Object", "MeasureType,Comments");

        // valuenodearch
        CopyInstances(aFromRef, aToRef, "ValueNodeArch", "Object", "ValueNode,ChangeCategory,ChangeComments,Comments");

        // elements with an owner property project -> sub projects
        sql = new AlfaSql("Project", "");
        // Each subproject gets a new Project instance, is prepared by FillInitialProjectCopy and
        // copied recursively with the shared refHash; milestones are copied last, after the
        // subproject copies have been registered in refHash.
        sql.Where = "Parent = " + aFromRef.ToSqlString();
        AlfaDataSet ds1 = Cntx.GetDataSet(sql);
        if (!AlfaDataSet.IsNullOrEmpty(ds1))
        {
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaInstance cInst = Cntx.CreateInstance("Project");
                FillInitialProjectCopy(ds1[i].Reference, cInst.Reference);
                CopyProjectStructure(ds1[i].Reference, cInst.Reference, refHash);
            }
        }

        // milestones
        MilestoneManager.CopyMilestones(Cntx, aFromRef, aToRef, refHash);
    }

    /// <summary>
    /// Duplicates every instance of aClassName whose owner property points at the source: the
    /// listed properties and the public properties are copied, and the owner is set to the target.
    /// Instances that can no longer be loaded are dropped.
    /// </summary>
    private void CopyInstances(AlfaReference aFromRef, AlfaReference aToRef, string aClassName, string anOwnerProp, string copyProps)
    {
        AlfaSql sql = new AlfaSql(aClassName, "");
        sql.Where = anOwnerProp + " = " + aFromRef.ToSqlString();
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        if (!AlfaDataSet.IsNullOrEmpty(ds))
        {
            AlfaInstRefArray allIRefs = new AlfaInstRefArray(ds.GetRowsReferences());
            Cntx.ModelSource.GetInstances(allIRefs);
            allIRefs.RemoveNullInstances();
            for (int i = 0; i < allIRefs.Count; i++)
            {
                AlfaInstance sInst = Cntx.CreateInstance(aClassName);
                Cntx.ModelSource.CopyInstance(allIRefs[i].Instance, sInst, copyProps);
                Cntx.ModelSource.CopyInstancePublicProperties(allIRefs[i].Instance, sInst);
                sInst.PutValue(anOwnerProp, aToRef);
            }
        }
    }
    

}
}
