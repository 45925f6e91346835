/*
 * Static helpers for diagrams in the object model. The diagram helpers parse an XML diagram-info
 * string into static diagram information and use it to find, create, open or describe the diagram
 * that belongs to an object. Objects whose class derives from USERPROJECT count as their own
 * diagram. The link-property helpers walk dotted property paths through reference types to build
 * selection datasets and validate paths. The remaining helpers pick which classes and link classes
 * a diagram may hold, and shift or resize diagram contents to fit the space their objects occupy.
 */
using System;
using System.Linq;
using AlfaCore;
using ZendeLin;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds no state besides the layout constant, so every method works only on the context and
    /// arguments passed to it.
    /// </summary>
    public class DiagramUtility
    {
        /// <summary>
        /// Name of the layout treated as default. IsDefaultLayout also accepts the empty string for
        /// it, and GetLayoutNames offers the default under the empty value.
        /// </summary>
        public const string DefaultLayout = "Condensed";

        public static string GetDefaultLayoutCaption()
        {
            // Only the caption is translated; the stored layout name stays the untranslated
            // constant.
            return SolTr.Translate(DefaultLayout);
        }
        // ==============================================================================================
        public static double PointsToMM(double aPoints)
        {
            // A typographic point is 1/72 inch and an inch is 25.4 mm, so the factor is 25.4/72.
            // For example, 72 points gives 25.4 mm.
            return 0.35277777777777775 * aPoints;
        }

        // ==============================================================================================
        public static AlfaRefArray GetDiagramReferences(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            // The diagram-info XML is parsed again on each call through GetDiagramInfo.
            var staticInfo = GetDiagramInfo(cntx, objRef, aDiagramInfo);
            var diagramClassId = cntx.GetClassId(staticInfo.DiagramClassName);

            // A class id of 0 means the diagram class name did not resolve, so a translated
            // exception names the missing class instead of returning an empty result.
            if (diagramClassId == 0)
            {
                throw new QuanoLix.AlfaSolutionException(string.Format(SolTr.Translate("The diagram class {0} has not been found."), staticInfo.DiagramClassName));
            }

            var refs = new AlfaRefArray();
            // A forward property wins. The back-property lookup runs only when Property is empty,
            // and with neither set the empty array is returned.
            if (staticInfo.Property != "")
            {
                refs = new AlfaRefArray(cntx.GetRefArrayValue(objRef, staticInfo.Property));
                // The property's reference array is filtered by the diagram class id before it is
                // returned, so the result is not simply the raw property value.
                refs.RemoveIfClass(diagramClassId, false);
                return refs;
            }
            else if (staticInfo.BackProperty != "")
            {
                var sql = new AlfaSql(staticInfo.DiagramClassName, "");
                // The query filters the diagram class rows on the MASTEROBJECT column, using
                // objRef's SQL literal.
                sql.Where = "MASTEROBJECT = " + objRef.ToSqlString();
                var ds = cntx.GetDataSet(sql);
                // A null or empty dataset leaves refs as the empty array created above.
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                    refs = ds.GetRowsReferences();
            }

            return refs;
        }

        // ==============================================================================================
        public static AlfaReference GetDiagramReference(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            // This check runs before the empty-info test, so a USERPROJECT-derived object returns
            // itself even when aDiagramInfo is empty.
            var aClass = cntx.FindClassById(objRef.ClassId);
            if (aClass != null && aClass.HasParent("USERPROJECT"))
                return objRef;


            // Empty info returns Empty without parsing. Non-empty info whose diagram class does
            // not resolve throws from GetDiagramReferences.
            if (aDiagramInfo == "")
                return AlfaReference.Empty;
            var refs = GetDiagramReferences(cntx, objRef, aDiagramInfo);
            if (refs.Count == 0)
                return AlfaReference.Empty;
            // When several diagrams match, only the first reference is used.
            return refs[0];
        }

        public static AlfaDiagramOperationInfo GetCreateDiagramInfo(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo, string aDiagramName)
        {
            // Unlike GetDiagramReferences, this does not check that the diagram class exists in
            // the model. The class name is copied as parsed.
            var staticInfo = GetDiagramInfo(cntx, objRef, aDiagramInfo);

            var pData = new AlfaDiagramOperationInfo();

            AlfaDiagramCreateInfo createInfo = pData.CreateInfo;
            createInfo.DiagramClass = staticInfo.DiagramClassName;
            createInfo.DiagramName = aDiagramName;
            // The group name joins the per-diagram prefix and the shared StaticDiagramInfo suffix
            // with one space; a prefix "P" gives "P " followed by the suffix.
            createInfo.GroupName = staticInfo.GroupNamePrefix + " " + StaticDiagramInfo.GroupNameSuffix;
            // Both the forward and the back property are copied as parsed, and either may be
            // empty.
            createInfo.BaseProperty = staticInfo.Property;
            createInfo.BackProperty = staticInfo.BackProperty;

            return pData;
        }

        /// <summary>
        /// Wraps the diagram reference and mode in an operation info and returns its XML. The mode
        /// defaults to DiagramDesign.
        /// </summary>
        public static string GetOpenDiagramData(IAlfaContext cntx, AlfaReference diagramRef, AlfaDiagramOpenInfo.OpenMode aMode = QuanoLix.AlfaDiagramOpenInfo.OpenMode.DiagramDesign)
        {
            var pData = new AlfaDiagramOperationInfo();

            AlfaDiagramOpenInfo openInfo = pData.OpenInfo;
            openInfo.DiagramRef = diagramRef;
            openInfo.Mode = aMode;
            return pData.GetXmlString();
        }

        // ==============================================================================================
        public static string GetCreateDiagramData(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo, string aDiagramName)
        {
            // A diagram must be created.
            var createInfo = GetCreateDiagramInfo(cntx, objRef, aDiagramInfo, aDiagramName);
            // The XML returned here describes a create operation built by GetCreateDiagramInfo, as
            // opposed to the open operation of GetOpenDiagramData.
            return createInfo.GetXmlString();
        }

        // ==============================================================================================
        public static string GetDiagramClassName(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            var staticInfo = GetDiagramInfo(cntx, objRef, aDiagramInfo);
            // The name comes from the parsed XML and is not looked up in the model here.
            return staticInfo.DiagramClassName;
        }

        // ==============================================================================================
        public static string GetDiagramSource(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            // Goes through GetDiagramReference, so USERPROJECT-derived objects use themselves as
            // the diagram, and an empty result gives "".
            var diagramRef = GetDiagramReference(cntx, objRef, aDiagramInfo);
            if (!diagramRef.IsEmpty)
                return AlfaDiagramSource.GetStaticSourceString(diagramRef);
            return "";
        }

        // ==============================================================================================
        private static StaticDiagramInfo GetDiagramInfo(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            // Parses the XML, then resolves the static info for the given object.
            // GetDiagramReferences, GetCreateDiagramInfo and GetDiagramClassName all depend on
            // this.
            var dynamicInfo = new SolutionDiagramInfo(false);
            dynamicInfo.ReadXml(aDiagramInfo);
            return dynamicInfo.GetDiagramInfo(cntx, objRef);
        }

        // ==============================================================================================
        public static bool HasDiagramInfo(IAlfaContext cntx, AlfaReference objRef, string aDiagramInfo)
        {
            var dynamicInfo = new SolutionDiagramInfo(false);
            dynamicInfo.ReadXml(aDiagramInfo);
            // Parses the same way as GetDiagramInfo but only asks whether info exists for objRef,
            // so callers can test before calling the methods above.
            return dynamicInfo.HasDiagramInfo(cntx, objRef);
        }


        // ==============================================================================================
        public static void SetComplexLinkName(IAlfaContext aCntx, IAlfaDiagramLink aLink)
        {
            // The array order is From then To, and the rows of the fetched dataset are read in
            // that order below.
            var refArray = new AlfaRefArray(2);
            refArray.Add(aLink.From.ObjRef);
            refArray.Add(aLink.To.ObjRef);
            var propName = "Name";
            var checkSName = false;
            var aClass = aCntx.FindClassById(aLink.From.ObjRef.ClassId);
            // ShortName is fetched only when the From class has the property and the To class has
            // it too. Only then does column 1 exist in the dataset.
            if (aClass != null && aClass.HasProperty("ShortName"))
            {
                aClass = aCntx.FindClassById(aLink.To.ObjRef.ClassId);
                if (aClass != null && aClass.HasProperty("ShortName"))
                {
                    aClass = aCntx.FindClassById(aLink.To.ObjRef.ClassId);
                    if (aClass != null && aClass.HasProperty("ShortName"))
                    {
                        propName += ",ShortName";
                        checkSName = true;
                    }
                }
            }
            // propName is either "Name" or "Name,ShortName", so column 0 is Name and column 1,
            // when requested, is ShortName.
            var ds = aCntx.GetDataSet(refArray, propName, "");
            // The link is renamed only when exactly two rows come back; with any other count
            // nothing is written.
            if (ds.Count == 2)
            {
                var row1 = ds[0];
                var row2 = ds[1];

                // Builds the name as "from -> to"; endpoints named Billing and Ledger give
                // "Billing -> Ledger".
                var value = row1.GetString(0, true) + " -> " + row2.GetString(0, true);
                aCntx.PutValue(aLink.ObjRef, "Name", value);
                if (checkSName)
                {
                    var sValue = row1.GetString(1, true) + " -> " + row2.GetString(1, true);
                    aCntx.PutValue(aLink.ObjRef, "ShortName", sValue);
                }
            }
        }

        // ==============================================================================================
        public static AlfaDataSet GetLinkPropertiesDataSet(IAlfaContext aCntx, AlfaStrArray linkClassNames, bool bInsertEmptyRow = true)
        {
            // Stays null when no class yields a non-empty dataset, so callers must handle a null
            // result.
            AlfaDataSet ds = null;
            foreach (var clsName in linkClassNames)
            {
                // The class prefix is forced on so rows from different link classes stay distinct,
                // e.g. "InformationFlow:Name". The first non-empty dataset becomes the result and
                // later ones are appended to it.
                var defDs = GetLinkPropertiesDataSet(aCntx, clsName, true, bInsertEmptyRow);
                if (!AlfaDataSet.IsNullOrEmpty(defDs))
                {
                    if (ds == null)
                        ds = defDs;
                    else
                        ds.AddDataSet(defDs, false);
                }
            }
            return ds;
        }
        // ==============================================================================================
        public static AlfaDataSet GetLinkPropertiesDataSet(IAlfaContext aCntx, string aLinkClassName, bool bIncludeClassPrefix = false, bool bInsertEmptyRow = true)
        {
            var aClass = aCntx.ModelSource.FindClassByName(aLinkClassName);
            // An unknown class yields a fresh empty dataset without the Name column or the
            // optional empty row.
            if (aClass == null)
                return aCntx.CreateDataSet("", "");

            // The configured definition is a comma-separated list of entries, each a dotted path
            // optionally followed by "(note)". An empty string switches to deriving the list from
            // the model below.
            var linksDefs = DiagramInformationFlowDef.GetClassProperties(aCntx, aLinkClassName);

            var propNames = new AlfaStrArray();
            var propNotations = new AlfaStrArray();
            if (linksDefs != "")
            {
                var exProps = aCntx.ModelSource.Solution.GetClassExcludedProperties(aLinkClassName);

                propNames.Set(linksDefs, ',');
                // propNotations starts as a copy of propNames and runs parallel to it. Removals
                // below hit both arrays at the same index, so captions stay aligned with names.
                propNotations = new AlfaStrArray(propNames);

                //Clean props
                var propTokens = new AlfaStrArray();

                // The loop walks backwards so that RemoveAt(i) shifts only entries that were
                // already processed.
                for (int i = propNames.Count - 1; i >= 0; --i)
                {
                    var propString = propNames[i];


                    //Interface System Name & Interface System Short Name are virtual
                    if (aClass.Name == "InformationFlow" || aClass.Name == "SolutionInformationFlow")
                    {
                        // On these two classes, entries starting with InterfaceSystem are kept
                        // without any model check. Their caption is chosen by whether ShortName
                        // occurs anywhere in the entry.
                        if (propString.IndexOf("InterfaceSystem") == 0)
                        {
                            propNotations[i] = SolTr.Translate(propString.IndexOf("ShortName") >= 0 ? "Interface System Short Name" : "Interface System Name");
                            continue;
                        }
                    }

                    var tokens = new AlfaStrArray();

                    // "Owner.Name(Kind)" splits into the tokens "Owner.Name" and "Kind". Without
                    // both brackets the whole entry is one token. The search for ")" starts after
                    // "(", so a ")" placed earlier is ignored.
                    var openIx = propString.IndexOf('(');
                    var closeIx = propString.IndexOf(')', openIx+1);
                    if (openIx == -1 || closeIx == -1)
                    {
                        tokens.Add(propString);
                    }
                    else
                    {
                        var propPath = propString.Substring(0, openIx);
                        var propNote = propString.Substring(openIx + 1, closeIx - openIx - 1);

                        tokens.Add(propPath);
                        tokens.Add(propNote);
                    }

                    bool isPropChecked = false;

                    // Starts as a copy of the raw tokens; each token that validates is replaced by
                    // its caption path.
                    var translatedTokens = new AlfaStrArray(tokens);

                    // Every token must validate. The first failing token breaks out with
                    // isPropChecked false, which drops the whole entry below.
                    for (int j = 0; j < (int)tokens.Count; j++)
                    {
                        isPropChecked = false;
                        propTokens.Clear();
                        propTokens.Set(tokens[j], '.');
                        var transl = "";
                        var currentClass = aClass;
                        var exCurrent = exProps;
                        // Walks the dotted path one segment at a time. Each segment must exist in
                        // the current class and must not be in that class's excluded properties.
                        for(int k = 0; k < propTokens.Count; ++k)
                        {
                            var aProp = currentClass.GlobalProperties.Find(propTokens[k]); ;
                            if (aProp == null || exCurrent.Contains(aProp.Name))
                            {
                                break;
                            }

                            // A scalar segment must end the path; "Code.Name" where Code is scalar
                            // is rejected.
                            if (!aProp.IsReference())
                            {
                                //must be last
                                if (k < propTokens.Count - 1)
                                {
                                    break;
                                }
                                isPropChecked = true;
                                transl += aCntx.GetPropertyCaption(currentClass, aProp, true);
                                break;
                            }
                            else if (aProp.IsReference())
                            {
                                // A reference segment may end the path. Its caption is added
                                // without following it into the referenced class.
                                if (k==propTokens.Count -1)
                                {
                                    transl += aCntx.GetPropertyCaption(currentClass, aProp, true);
                                    isPropChecked = true;
                                    break;
                                }

                                // must have a single class in type info
                                if (aProp.TypeInfo.Count == 0)
                                {
                                    break;
                                }
                                // Only the first class in TypeInfo is followed. The excluded list
                                // is switched to that class's own list for the next segment.
                                var rClass = aCntx.ModelSource.FindClassByName(aProp.TypeInfo[0]);
                                if (rClass == null)
                                {
                                    break;
                                }

                                // Captions build up as "Owner." and then "Owner.Name"-style text,
                                // one caption per segment joined by dots.
                                transl += aCntx.GetPropertyCaption(currentClass, aProp, true);
                                transl += ".";
                                currentClass = rClass;
                                exCurrent = aCntx.ModelSource.Solution.GetClassExcludedProperties(rClass.Name);
                            }
                        }

                        if (isPropChecked)
                        {
                            translatedTokens[j] = transl;
                            continue;
                        }
                        break;
                    }

                    if (!isPropChecked)
                    {
                        propNames.RemoveAt(i);
                        propNotations.RemoveAt(i);
                    }
                    else
                    {
                        var propNotation = "";
                        // One token gives its caption path, and two give "path(note)" in captions;
                        // for example, "Owner.Name(Kind)" becomes the Owner caption, a dot, the
                        // Name caption, then the Kind caption in brackets.
                        if (translatedTokens.Count == 1)
                        {
                            propNotation = translatedTokens[0];
                        }
                        else if (translatedTokens.Count == 2)
                        {
                            propNotation = translatedTokens[0] + "(" + translatedTokens[1] + ")";
                        }
                        else
                        {
                            propNotation = propNames[i];
                        }
                        propNotations[i] = propNotation;
                    }

                }
            }
            else
            {
                // Without a configured list, every non-hidden scalar property of the class is
                // offered, then one level of scalar properties reached through each typed
                // reference property.
                var propList = GetScalarPropeties(aClass);
                for (int i = 0; i < propList.Count; ++i)
                {
                    propNames.Add(propList[i].Name);
                    propNotations.Add(aCntx.GetPropertyCaption(aClass, propList[i], true));
                }

                propList = GetReferencePropeties(aClass);
                for (int i = 0; i < propList.Count; ++i)
                {
                    var prop = propList[i];
                    if (prop.TypeInfo.Count > 0)
                    {
                        var classDef = aCntx.ModelSource.FindClassByName(prop.TypeInfo[0]);
                        if (classDef == null)
                            continue;

                        var expropList = GetScalarPropeties(classDef);
                        for (int j = 0; j < expropList.Count; ++j)
                        {
                            // The name is "Reference.Property", and the caption joins the
                            // reference's caption and the target property's caption with a dot.
                            propNames.Add(prop.Name + "." + expropList[j].Name);
                            propNotations.Add(aCntx.GetPropertyCaption(aClass, prop, true) + "." + aCntx.GetPropertyCaption(classDef, expropList[j], true));
                        }
                    }
                }
            }

            // This class caption is used only for the optional class prefix below.
            var classNotation = CommonUtil.GetClassTrCaption(aCntx, aLinkClassName);
            var propDs = aCntx.CreateDataSet("", "");
            propDs.AddColumn("Name", QuanoLix.AlfaValueType.String, false);
            // When requested, an empty row is added before any data rows, giving the list a blank
            // choice.
            if (bInsertEmptyRow)
            {
                propDs.AddEmptyRow();
            }
            for (int i = 0; i < propNames.Count; ++i)
            {
                var val = propNames[i];
                var trans = propNotations[i];
                if (bIncludeClassPrefix)
                {
                    // With the prefix, the value becomes e.g. "InformationFlow:Owner.Name" and the
                    // caption is prefixed with the translated class caption.
                    val = aLinkClassName + ":" + val;
                    trans = classNotation + ":" + trans;
                }
                propDs.AddRow(val)[0].TranslatedDatum = trans;
            }

            // Sorting is by the Name column, i.e. by value rather than by translated caption.
            propDs.SortByColumn("Name");


            return propDs;
        }

        // ==============================================================================================
        public static bool CheckLinkClassProperty(IAlfaContext aCntx, string aClassName, string aPropName)
        {
            // Uses the same path walk as the validation in GetLinkPropertiesDataSet, including the
            // excluded-property checks, but builds no captions. The two walks must be changed
            // together to keep their answers consistent.
            var aClass = aCntx.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
                return false;
            var tokens = new AlfaStrArray();
            tokens.Set(aPropName, '.');
            // A property name that yields no tokens is rejected before the walk.
            if (tokens.Count == 0)
                return false;
            var retVal = false;

            var exProps = aCntx.ModelSource.Solution.GetClassExcludedProperties(aClassName);

            AlfaClass currentClass = aClass;
            var exCurrent = exProps;
            for (int k = 0; k < tokens.Count; ++k)
            {
                var aProp = currentClass.GlobalProperties.Find(tokens[k]); ;
                // A missing or excluded segment anywhere in the path stops the walk with false.
                if (aProp == null || exCurrent.Contains(aProp.Name))
                {
                    break;
                }

                if (!aProp.IsReference())
                {
                    //must be last
                    if (k < tokens.Count - 1)
                    {
                        break;
                    }
                    retVal = true;
                    break;
                }
                else if (aProp.IsReference())
                {
                    // A reference as the final segment is accepted, just as in the dataset
                    // validation.
                    if (k == tokens.Count - 1)
                    {
                        retVal = true;
                        break;
                    }

                    // must have a single class in type info
                    if (aProp.TypeInfo.Count == 0)
                    {
                        break;
                    }
                    // Only the first TypeInfo class is followed, and the next segment is checked
                    // against that class's excluded properties.
                    var rClass = aCntx.ModelSource.FindClassByName(aProp.TypeInfo[0]);
                    if (rClass == null)
                    {
                        break;
                    }
                    currentClass = rClass;
                    exCurrent = aCntx.ModelSource.Solution.GetClassExcludedProperties(rClass.Name);
                }
            }

            return retVal;
        }

        // ==============================================================================================
        public static bool CheckPropertyAsTranslateMM(IAlfaContext aCntx, string aClassName, string aPropName)
        {
            // Walks the path like CheckLinkClassProperty but ignores excluded properties. The
            // result is the TranslatableMM flag of the final scalar property.
            var aClass = aCntx.ModelSource.FindClassByName(aClassName);
            if (aClass == null)
                return false;
            var tokens = new AlfaStrArray();
            tokens.Set(aPropName, '.');
            if (tokens.Count == 0)
                return false;
            var retVal = false;

            AlfaClass currentClass = aClass;

            for (int k = 0; k < tokens.Count; ++k)
            {
                var aProp = currentClass.GlobalProperties.Find(tokens[k]); ;
                if (aProp == null)
                {
                    break;
                }

                // A scalar segment that is not last gives false.
                if (!aProp.IsReference())
                {
                    //must be last
                    if (k < tokens.Count - 1)
                    {
                        break;
                    }
                    retVal = aProp.TranslatableMM;
                    break;
                }
                else if (aProp.IsReference())
                {
                    // must have a single class in type info
                    if (aProp.TypeInfo.Count == 0)
                    {
                        break;
                    }
                    var rClass = aCntx.ModelSource.FindClassByName(aProp.TypeInfo[0]);
                    if (rClass == null)
                    {
                        break;
                    }
                    currentClass = rClass;
                }
            }

            return retVal;
        }

        // ==============================================================================================
        public static bool IsDefaultLayout(string aLayoutName)
        {
            // Both the empty string and DefaultLayout count as the default, matching the
            // empty-valued row GetLayoutNames adds.
            return aLayoutName == "" || aLayoutName == DefaultLayout;
        }

        // ==============================================================================================
        public static AlfaDataSet GetLayoutNames(IAlfaContext aCntx)
        {
            var defDs = aCntx.ModelSource.Solution.DiagramLayouterManager.CreateLayouterDataSet();
            // The default layout appears as a row whose value is "" and whose caption is the
            // translated default name. Sorting happens after it is added.
            defDs.AddRow("")[0].TranslatedDatum = GetDefaultLayoutCaption();
            defDs.SortByColumn("Name");
            return defDs;
        }
        // ==============================================================================================
        public static AlfaDataSet GetDiagramFormats(IAlfaContext aCntx)
        {
            var names = AlfaDiagram.StandardFormats.GetNames();
            // Format names are sorted before the dataset is built; captions are then translated by
            // CommonUtil.TranslateMMDataSet.
            names.Sort();
            var defDs = aCntx.CreateStringDataSet(names, false, true, false);
            CommonUtil.TranslateMMDataSet(defDs);
            return defDs;
        }

        // ==============================================================================================
        public static string GetLinkClassName(IAlfaContext aCntx, AlfaReference baseRef)
        {
            var baseClassName = aCntx.GetClassName(baseRef);
            var aClassName = "";
            
            // Maps the base object's class name to the link class used on its diagrams. The
            // explicit InformationFlow cases give the same result as the default, which also
            // covers unknown and empty names.
            switch (baseClassName)
            {
                case "Application":
                case "DeviceGroup":
                case "ApplicationGroup":
                case "MarketProduct":
                case "MarketProductGroup":
                case "OrgaUnit":
                case "BusinessObject":
                case "BusinessData":
                case "Project":
                case "Device":
                case "Domain":
                case "BusinessService":
                    aClassName = "InformationFlow";
                    break;

                case "BusinessProcess":
                    aClassName = "BPInformationFlow";
                    break;

                case "PlatformDiagram":
                    aClassName = "PlatformInformationFlow";
                    break;
                case "MigrationDiagram":
                    aClassName = "MigrationLink";
                    break;

                case "Deployment":
                case "DeploymentDiagram":
                    aClassName = "DeploymentInformationFlow";
                    break;

                case "NetworkDiagram":
                case "Network":
                    aClassName = "NetworkRoute";
                    break;

                default:
                    aClassName = "InformationFlow";
                    break;
            }


            return aClassName;
        }

        // ==============================================================================================
        public static AlfaStrArray GetLinkClassNames(IAlfaContext aCntx, AlfaDiagramDescription aDef)
        {
            AlfaStrArray linkNames = new AlfaStrArray();

            string defClassName = "";

            foreach (AlfaConnectionDescription conDef in aDef.Connections)
            {

                // Connection descriptions without a link class are skipped.
                if (conDef.LinkClass == "")
                {
                    continue;
                }

                // defClassName is passed by ref and shared across iterations, so whatever
                // ParseClassName stores there is seen when later entries are parsed.
                var linkClassName = AlfaClass.ParseClassName(conDef.LinkClass, ref defClassName);

                var linkClass = aCntx.FindClassByName(linkClassName);
                if (linkClass != null)
                {
                    // Adds the class name found in the context rather than the raw parsed string;
                    // names that do not resolve are skipped.
                    linkNames.Adjoin(linkClass.Name);
                }
            }
            return linkNames;
        }

        // ==============================================================================================
        public static AlfaDataSet GetObjectPropertyValuesDataSet(IAlfaContext aCntx, AlfaStrArray aClasses)
        {
            var propValuesDs = aCntx.CreateDataSet("", "");
            propValuesDs.AddColumn("Name", QuanoLix.AlfaValueType.String, false);

            for (int i = 0; i < aClasses.Count; ++i)
            {
                AlfaClass aClass = aCntx.ModelSource.FindClassByName(aClasses[i]);
                if (aClass == null)
                {
                    continue; 
                }
                // Collects searchable properties that are either strings bound to a registered
                // enum or booleans. A class with none of these adds no rows.
                var propList = new AlfaPropertyArray();
                for (int j = 0; j < aClass.GlobalProperties.Count; ++j)
                {
                    var prop = aClass.GlobalProperties[j];
                    if (prop.Searchable)
                    {
                        if (prop.Type == QuanoLix.AlfaValueType.String && prop.EnumInfo != "")
                        {
                            if (aCntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo) != null)
                            {
                                propList.Add(prop);
                            }
                        }
                        if (prop.Type == QuanoLix.AlfaValueType.Boolean)
                        {
                            propList.Add(prop);
                        }
                    }
                }
                if (propList.Count == 0)
                {
                    continue;
                }

                for (int j = 0; j < propList.Count; ++j)
                {
                    var prop = propList[j];
                    // Values take the form "Class.Property" and captions the form
                    // "ClassCaption.PropertyCaption"; the item or boolean is appended to both
                    // below.
                    var pValue = aClass.Name + "." + prop.Name;
                    var pCaption = CommonUtil.GetClassTrCaption(aClass) + "." + aCntx.GetPropertyCaption(aClass, prop, true);

                    if (prop.Type == QuanoLix.AlfaValueType.String)
                    {
                        // The enum lookup cannot return null here, because only string properties
                        // whose enum was found were added to propList.
                        var aEnum = aCntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
                        for (int k = 0; k < aEnum.Content.Count; ++k)
                        {
                            var item = aEnum.Content[k];
                            var val = pValue + "." + item;
                            var capt = pCaption + " = " + item;
                            // For translatable properties only the caption shows the translated
                            // item; the row value keeps the raw enum item.
                            if (prop.TranslatableMM)
                            {
                                capt = pCaption + " = " + Tr.TranslateMM(item);
                            }
                            var newRow = propValuesDs.AddRow(val);
                            newRow[0].TranslatedDatum = capt;
                        }
                    }
                    if (prop.Type == QuanoLix.AlfaValueType.Boolean)
                    {
                        // Each boolean yields two rows, True then False; a property Active on
                        // Device gives "Device.Active.True" and "Device.Active.False".
                        var bVal = "True";
                        var val = pValue + "." + bVal;
                        var capt = pCaption + " = " + bVal;
                        var newRow = propValuesDs.AddRow(val);
                        newRow[0].TranslatedDatum = capt;

                        bVal = "False";
                        val = pValue + "." + bVal;
                        capt = pCaption + " = " + bVal;
                        newRow = propValuesDs.AddRow(val);
                        newRow[0].TranslatedDatum = capt;
                    }
                }
            }
            return propValuesDs;
        }

        // ==============================================================================================
        private static AlfaPropertyArray GetScalarPropeties(AlfaClass aClass)
        {
            // Scalar here means non-reference; hidden properties are left out, and all other
            // accessibility levels are kept.
            var propList = new AlfaPropertyArray();
            var gProps = aClass.GlobalProperties;
            for (int i = 0; i < gProps.Count; ++i)
            {
                var prop = gProps[i];
                if (!prop.IsReference())
                {
                    if (prop.Accessibility != QuanoLix.AlfaAccessibility.Hidden)
                    {
                        propList.Add(prop);
                    }
                }
            }
            return propList;
        }

        // ==============================================================================================
        private static AlfaPropertyArray GetReferencePropeties(AlfaClass aClass)
        {
            // Keeps only reference properties with at least one TypeInfo entry, since callers
            // follow TypeInfo[0]. Hidden references are not filtered out.
            var propList = new AlfaPropertyArray();
            var gProps = aClass.GlobalProperties;
            for (int i = 0; i < gProps.Count; ++i)
            {
                var prop = gProps[i];
                if (prop.IsReference())
                {
                    if (prop.TypeInfo.Count > 0)
                    {
                        propList.Add(prop);
                    }
                }
            }
            return propList;
        }

        // ==============================================================================================
        public static AlfaStrArray GetAvailableClasses(IAlfaContext aCntx, AlfaDiagramDescription aDef)
        {
            // Node classes are collected first, then link classes, and the result keeps that
            // insertion order.
            var aClassList = new AlfaClassArray();

            string defClassName = "";

            foreach (AlfaNodeDescription nodeDef in aDef.Nodes)
            {

                if (nodeDef.ClassName == "")
                {
                    continue;
                }

                var nodeClassName = AlfaClass.ParseClassName(nodeDef.ClassName, ref defClassName);

                var nodeClass = aCntx.FindClassByName(nodeClassName);
                if (nodeClass == null)
                {
                    continue;
                }

                //remove derived classs
                foreach (AlfaClass aClass in aClassList)
                {
                    if (aClass.HasParent(nodeClass.Name))
                    {
                        nodeClass = null;
                        break;
                    }
                }
                if (nodeClass != null)
                    aClassList.Add(nodeClass);
            }

            foreach (AlfaConnectionDescription conDef in aDef.Connections)
            {

                if (conDef.LinkClass == "")
                {
                    continue;
                }

                var linkClassName = AlfaClass.ParseClassName(conDef.LinkClass, ref defClassName);

                // Link classes go through the same lookup and the same parent check as node
                // classes, against the list that already holds the nodes.
                var linkClass = aCntx.FindClassByName(linkClassName);
                if (linkClass == null)
                {
                    continue;
                }

                //remove derived classs
                foreach (AlfaClass aClass in aClassList)
                {
                    if (aClass.HasParent(linkClass.Name))
                    {
                        linkClass = null;
                        break;
                    }
                }
                if (linkClass != null)
                    aClassList.Add(linkClass);
            }

            var retVal = new AlfaStrArray();

            foreach (AlfaClass aClass in aClassList)
            {
                retVal.Add(aClass.Name);
            }
            return retVal;
        }

        // ==============================================================================================
        public static AlfaStrArray GetAvailableClasses(IAlfaContext aCntx, AlfaReference aBaseRef, string anXmlDef)
        {
            var diagramClassName = "";

            // A USERPROJECT-derived object is itself the diagram, so its own class name selects
            // the class list.
            var aClass = aCntx.FindClassById(aBaseRef.ClassId);
            if (aClass != null && aClass.HasParent("USERPROJECT"))
            {
                diagramClassName = aClass.Name;
            }
            else
            {
                // Without XML, the list is fixed by the object's class. An unresolved class falls
                // through to the default list of GetAvailableClasses("").
                if (string.IsNullOrEmpty(anXmlDef))
                {
                    if (aClass == null)
                        return GetAvailableClasses(diagramClassName);

                    switch (aClass.Name)
                    {
                        case "Component":
                            return AlfaStrArray.FromCommaString("Component,LocalComponent,Peripheral,InformationFlow");
                        case "Device":
                        case "DeviceGroup":
                            return AlfaStrArray.FromCommaString("DeviceGroup,Device,InformationFlow");
                        default:
                            return AlfaStrArray.FromCommaString("ApplicationGroup,Peripheral,Application,LocalComponent,InformationFlow");
                    }
                }

                // With XML, the diagram class name is taken from the parsed info and mapped below.
                diagramClassName = GetDiagramClassName(aCntx, aBaseRef, anXmlDef);

            }

            return GetAvailableClasses(diagramClassName);
        }
        // ==============================================================================================
        public static AlfaStrArray GetAvailableClasses(string aClassName)
        {
            var classList = "";

            // Maps a diagram class name to its comma-separated class list. Unmatched names,
            // including "", get the application-group default list.
            switch (aClassName)
            {
                case "AsIsArchitectureDiagram":
                    classList = "Application,LocalComponent,Peripheral,InformationFlow";
                    break;
                case "ApplicationDiagram":
                    classList = "Application,ApplicationGroup,LocalComponent,Peripheral,InformationFlow";
                    break;
                case "DeviceDiagram":
                    classList = "DeviceGroup,Device,InformationFlow";
                    break;
                case "LocationDiagram":
                    classList = "Location,Device,InformationFlow";
                    break;
                case "BusinessProcessDiagram":
                    classList = "BusinessProcess,OrgaUnit,BPInformationFlow,BPRule";
                    break;
                case "MigrationDiagram":
                    classList = "Application,ICTObject,MigrationLink"; //Write here all the classes on your diagram
                    break;

                case "SolutionApplicationDiagram":
                    return new AlfaStrArray("ApplicationGroup,Peripheral,Application,LocalComponent,InformationFlow,SolutionApplication,SolutionLocalComponent,SolutionInformationFlow", ',');

                case "StandardPlatformDiagram":
                    return new AlfaStrArray("StandardPlatform,PlatformElement,PlatformInformationFlow", ',');

                case "PlatformDiagram":
                    return new AlfaStrArray("LocalComponent,StandardPlatform,PlatformElement,PlatformInformationFlow", ',');

                case "BusinessProcessServiceDiagram":
                    return new AlfaStrArray("BusinessFunction,BusinessObject,BFActivity,BFServiceActivity,BFEvent,BFGateway,BFSqeuenceFlow,BFMessageFlow,BFAssociation", ',');
                case "DomainApplicationDiagram":
                    return new AlfaStrArray("Domain,Peripheral,Application,LocalComponent,InformationFlow", ',');
                case "DomainFunctionDiagram":
                    return new AlfaStrArray("Domain,BusinessFunction", ',');
                case "SBBDiagram":
                    return new AlfaStrArray("SystemBuildingBlock,Peripheral,SBBInformationFlow", ',');
                case "DeploymentDiagram":
                    return new AlfaStrArray("Deployment,DeploymentElement,DeploymentInformationFlow", ',');
                case "NetworkDiagram":
                    return new AlfaStrArray("Network,Device,NetworkRoute", ',');

                default:
                    classList = "ApplicationGroup,Peripheral,Application,LocalComponent,InformationFlow";
                    break;
            }
            return new AlfaStrArray(classList, ',');
        }

        // ==============================================================================================
        public static void TruncateDiagramSize(AlfaDiagram aDiagram)
        {
            // Uses a margin of 5 by 5 beyond the occupied area.
            TruncateDiagramSize(aDiagram, new AlfaDSize(5, 5));
        }

        // ==============================================================================================
        public static void MoveItems(AlfaDiagram aDiagram)
        {
            // Moves content so its top-left corner lands at (2, 2).
            MoveItems(aDiagram, new AlfaDPoint(2, 2));
        }

        // ==============================================================================================
        public static void MoveItems(AlfaDiagram aDiagram, AlfaDPoint anInitialPoint)
        {
            var diagramRect = GetDiagramOccupiedRectangle(aDiagram);
            // The shift is the target minus the current top-left; content starting at (10, 30)
            // with target (2, 2) shifts by (-8, -28). Every object gets the same shift.
            var shift = anInitialPoint - diagramRect.TopLeft;
            foreach (var item in aDiagram.Objects.Cast<AlfaDiagramObject>())
            {
                item.Shift(ref shift);
            }
        }

        // ==============================================================================================
        public static void TruncateDiagramSize(AlfaDiagram aDiagram, AlfaDSize anAdditionalSize)
        {
            var diagramRect = GetDiagramOccupiedRectangle(aDiagram);
            // Each coordinate and margin is truncated to int separately; Right 120.7 with margin 5
            // gives 125, Bottom 80.2 gives 85.
            var diagramWidth = (int)diagramRect.Right + (int)anAdditionalSize.Width;
            var diagramHeight = (int)diagramRect.Bottom + (int)anAdditionalSize.Height;

            // The Size is built with height first and width second, and Landscape is set before
            // SetFormat switches the diagram to the custom format.
            aDiagram.CustomFormatSize = new System.Drawing.Size(diagramHeight, diagramWidth);
            aDiagram.Landscape = true;
            aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
        }

        // ==============================================================================================
        public static AlfaDRect GetDiagramOccupiedRectangle(AlfaDiagram aDiagram)
        {
            // The fold starts from the first object's rectangle, so the union covers only the
            // objects. With no objects the default rectangle itself is returned.
            return aDiagram.Objects.Cast<AlfaDiagramObject>().
                Select(item => item.OccupiedRectangle()).
                DefaultIfEmpty().
                Aggregate((rc, rect) => rc | rect);
        }

        // ==============================================================================================
        public static void UpdateSolutionClassObjectState(IAlfaContext aCntx, AlfaDataSet ds)
        {
            // Missing columns are added first so that the column indices read below are valid.
            if (!ds.Columns.Contains("ObjectState"))
                ds.AddColumn("ObjectState", QuanoLix.AlfaValueType.String, false);
            if (!ds.Columns.Contains("Deleted"))
                ds.AddColumn("Deleted", QuanoLix.AlfaValueType.Boolean, false);

            int deleteCol = ds.GetColIndex("Deleted");
            int colIndex = ds.GetColIndex("ObjectState");

            // Both state names are read once and reused for every row.
            string stateName = ObjectStateManager.GetPlanStateName(aCntx);
            string retiredName = ObjectStateManager.GetRetiredStateName(aCntx);

            for (int i = 0; i < ds.Count; ++i)
            {
                // Rows flagged Deleted get the retired state name, and all other rows get the plan
                // state name. Any existing ObjectState value is overwritten.
                var isDeleted = ds[i].GetBool(deleteCol);
                var stat = stateName;
                if (isDeleted)
                    stat = retiredName;

                ds[i][colIndex].Set(stat);
            }
        }

        // ==============================================================================================
        public static string GetItemSourceFromClassName(string aClassName)
        {
            var itemSource = "";
            // Maps a class name to a "Kind:Name" item source string. Unlisted class names give "".
            switch (aClassName)
            {
                case "ApplicationGroup":
                    itemSource = "ApplicationItem:ApplicationGroup";
                    break;
                case "Application":
                    itemSource = "ApplicationItem:Application";
                    break;
                // The item names differ from the class names in places: Component maps to
                // StandardComponent, LocalComponent maps to Component, and InformationFlow maps to
                // ConnectionDot.
                case "Component":
                    itemSource = "ApplicationItem:StandardComponent";
                    break;
                case "LocalComponent":
                    itemSource = "ApplicationItem:Component";
                    break;
                case "Peripheral":
                    itemSource = "ApplicationItem:Peripheral";
                    break;
                case "SolutionPeripheral":
                    itemSource = "ApplicationItem:SolutionPeripheral";
                    break;
                case "InformationFlow":
                    itemSource = "ConnectionItem:ConnectionDot";
                    break;
                case "ProposedInformationFlow":
                    itemSource = "ConnectionItem:IFP_Connection";
                    break;
                case "SolutionApplication":
                    itemSource = "ApplicationItem:SolutionApplication";
                    break;
                case "SolutionInformationFlow":
                    itemSource = "ConnectionItem:SolutionInformationFlow";
                    break;
            }
            return itemSource;
        }

    }
}
