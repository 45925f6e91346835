/*
 * Lists, for one person, the open data quality findings they should be notified about, and hands
 * the result to a presentation data set. OnGetData picks the person on its first call and reads
 * any class filter from the view. It finds the classes that have findings without a granted
 * waiver. For each class and stereotype group it runs three queries: one where a notified role's
 * responsible is the person, one where that responsible is an organizational unit the person is
 * contact of, and one where the person is the object's responsible user. Rows are deduplicated by
 * finding and capped at 300, and ResolutionView supplies the navigation link for the resolution
 * hint cell.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.DataQualityRules;
using ZendeLin;
using PrideRen;
using MibeNor;
using Lucene.Net.Documents;
using ITPlanSolution;

namespace ITPlanSolution
{
    /// <summary>
    /// Instance fields hold state between calls: bInit and userRef keep the person chosen by the
    /// first OnGetData for every later call on the same instance.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class USER_NotifiedDataQualityFindings : AlfaExecutable
    {
        // **************************************************************
        //                         Events Customization
        // **************************************************************
        bool bInit = false;
        /// <summary>
        /// Person whose notifications are listed; stays Empty until the first OnGetData resolves
        /// it.
        /// </summary>
        AlfaReference userRef = AlfaReference.Empty;
        /// <summary>
        /// Names of the rows selected in the Classes control, rebuilt from scratch at the start of
        /// each OnGetData.
        /// </summary>
        AlfaStrArray selClasses = new AlfaStrArray();

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The person is resolved only once, so later refreshes keep showing the same
                // person's findings even if the view's base object or the logged-in user differs.
                if (!bInit)
                {
                    // Opened on a Person object, the view lists that person's notifications;
                    // opened anywhere else, it lists the current user's.
                    if (Cntx.IsA(anObject.BaseReference, "Person"))
                    {
                        userRef = anObject.BaseReference;
                    }
                    else
                    {
                        userRef = Cntx.GetCurrentUser().Reference;
                    }

                    bInit = true;
                }

                // Classes filter
                selClasses = new AlfaStrArray();
                // Without a Classes control or its data set, selClasses stays empty and the first
                // query below covers every class.
                IAlfaControl classCtrl = anObject.View.FindControlByProperty("Classes");
                if (classCtrl != null && classCtrl.DataSet != null)
                {
                    for (int i = 0; i < classCtrl.DataSet.Count; i++)
                    {
                        if (classCtrl.DataSet[i].IsSelected)
                        {
                            // A selected row whose Name is missing or undefined still adds an
                            // empty string to selClasses.
                            string className = "";
                            AlfaValue nameValue = classCtrl.DataSet.GetValue(i, "Name");
                            if (nameValue != null && nameValue.Defined())
                            {
                                className = ((AlfaStrValue) nameValue).Datum;
                            }
                            selClasses.Add(className);
                        }
                    }
                }

                // Classes filter
                string classFilterValue = Cntx.GetStrValue(anObject.ContextReference, "Classes", false);
                string classes = "";
                // Ids of the selected classes that exist in the model; they become the IN filter
                // of the class query.
                AlfaIntArray classRefs = new AlfaIntArray();
                if (selClasses.Count > 0)
                {
                    classes = "(";
                    for (int i = 0; i < selClasses.Count; i++)
                    {
                        AlfaClass cls = Cntx.ModelSource.FindClassByName(selClasses[i]);
                        // Names the model doesn't know are dropped and restrict nothing.
                        if (cls != null)
                        {
                            classRefs.Add(cls.Id);
                            if (i > 0)
                            {
                                classes += ",'" + selClasses[i] + "'";
                            }
                            else
                            {
                                classes += "'" + selClasses[i] + "'";
                            }
                        }
                    }
                    classes += ")";
                }

                // These model classes supply the column names for rule name, description,
                // resolution and role type name used in the finding queries.
                AlfaClass ruleClass = Cntx.ModelSource.FindClassByName("DataQualityRule");
                AlfaClass roleTypeClass = Cntx.ModelSource.FindClassByName("RoleType");

                // Create dataset
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = false;
                
                ds.AddColumn("OBJECT_ID", AlfaValueType.String, true);
                ds.AddColumn("OBJECT_IMAGE", AlfaValueType.String, true);
                ds.AddColumn("SEVERITY", AlfaValueType.String, true);
                ds.AddColumn("DATA_QUALITY_RULE", AlfaValueType.String, true);
                ds.AddColumn("DATA_QUALITY_RULE_DESCRIPTION", AlfaValueType.Text, true);
                ds.AddColumn("RESOLUTION_HINT", AlfaValueType.String, true);
                ds.AddColumn("RESPONSIBILITY", AlfaValueType.String, true);
                // SeverityId holds the numeric severity that the final sort uses; unlike the seven
                // columns above it, it gets no caption below.
                ds.AddColumn("SeverityId", AlfaValueType.Integer, true);
                
                // Captions are translated into the user's language when the data set is built.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Object.GetDescription()), ds.GetColIndex("OBJECT_ID"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ObjectImage.GetDescription()), ds.GetColIndex("OBJECT_IMAGE"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Severity.GetDescription()), ds.GetColIndex("SEVERITY"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.DataQualityRule.GetDescription()), ds.GetColIndex("DATA_QUALITY_RULE"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Description.GetDescription()), ds.GetColIndex("DATA_QUALITY_RULE_DESCRIPTION"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ResolutionHint.GetDescription()), ds.GetColIndex("RESOLUTION_HINT"));
                ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Responsibility.GetDescription()), ds.GetColIndex("RESPONSIBILITY"));
                
                // Get the classes with non waived data quality findings
                string sql = "";
                // The OBJECT column holds a reference string whose text before the first '-' is
                // the class id. SUBSTRING from position 0 returns that prefix, so '12-abc' gives
                // 12. Grouping yields one row per class that has at least one finding without a
                // granted waiver.
                sql += " SELECT CLASSID " + Environment.NewLine +
                    " FROM (SELECT CAST(SUBSTRING(O.OBJECT,0, CHARINDEX('-', O.OBJECT) ) AS INT) AS CLASSID " + Environment.NewLine +
                    " FROM OBJECTDATAQUALITYFINDING O " + Environment.NewLine +
                    " WHERE ISNULL(O.WAIVERGRANTED,0) = 0) T " + Environment.NewLine +
                    " ";
                // The class id filter is applied only when at least one selected class name was
                // found in the model; otherwise all classes with findings are scanned.
                if (classRefs.Count > 0)
                {
                    sql += " WHERE T.CLASSID IN (" + classRefs.ToCommaString() + ") " + Environment.NewLine;
                }
                sql += " GROUP BY T.CLASSID ";
                
                // Finding references already added, so a finding matched by more than one of the
                // three queries appears once, with the responsibility text from the first query
                // that returned it.
                Hashtable existingFindings = new Hashtable();
                // Set once the result holds 300 rows; every loop level checks it and stops issuing
                // further queries.
                bool bReachedLimit = false;
                bool bMultiCultureData = false;
                
                // When the data culture is neither 127 nor the base culture of the default
                // culture, translatable columns are read from culture-suffixed columns, falling
                // back to the base column.
                if ((Cntx.ModelSource.DataCulture != 127) 
                    && (Cntx.ModelSource.DataCulture != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture))
                {
                    bMultiCultureData = true;
                }
                AlfaDataSet rds = Cntx.ModelSource.GetDataSetSql(sql);
                
                // The person reference is embedded as a SQL string literal, so its single quotes
                // are doubled.
                string userRefSql = userRef.ToString().Replace("'", "''");
                
                for (int i = 0; i < rds.Count; i++)
                {
                    if (bReachedLimit)
                    {
                        break;
                    }
                    
                    int classId = rds.GetInt(i, "CLASSID");
                    AlfaClass targetClass = Cntx.ModelSource.FindClassById(classId);
                    // Class ids not in the model and classes without their own table are skipped,
                    // since the queries join that table by name.
                    if ((targetClass != null) && (targetClass.HasTable))
                    {
                        string stereotypeFieldName = "";
                        bool bHasStereotypeProp = false;
                        // Only a persistent Stereotype property gives a column to group by.
                        // Otherwise the NULL literal makes the grouping query return a single
                        // group, which is then handled as having no stereotype.
                        AlfaProperty stereotypeProp = targetClass.GlobalProperties.Find("Stereotype");
                        if (stereotypeProp != null && stereotypeProp.IsPersistent)
                        {
                            stereotypeFieldName = "C." + stereotypeProp.TechName;
                            bHasStereotypeProp = true;
                        }
                        
                        if (String.IsNullOrEmpty(stereotypeFieldName))
                        {
                            stereotypeFieldName = "NULL";
                        }

                        // The Stereotype columns are used to get the picture and other configured class settings
                        sql = " SELECT T.STEREOTYPE " + Environment.NewLine +
                            " FROM (SELECT " + stereotypeFieldName + " AS STEREOTYPE " + Environment.NewLine;
                        // Joins the class table to its unwaived findings by reference and groups
                        // by stereotype, giving one pass per distinct stereotype that has
                        // findings.
                        sql += " FROM OBJECTDATAQUALITYFINDING O, " + targetClass.TechName + " C " + Environment.NewLine + 
                            " WHERE ISNULL(O.WAIVERGRANTED,0) = 0 AND C.REFSTR = O.OBJECT ) T " + Environment.NewLine +
                            " ";
                        sql += " GROUP BY T.STEREOTYPE ";
                        
                        AlfaDataSet subRds = Cntx.ModelSource.GetDataSetSql(sql);
                        for (int j = 0; j < subRds.Count; j++)
                        {
                            if (bReachedLimit)
                            {
                                break;
                            }
                            
                            // Key for class settings, for example class Server with stereotype
                            // Physical gives "Server:Physical"; with no stereotype it is just the
                            // class name.
                            string classAndStereotype = targetClass.Name;
                            string stereotype = subRds.GetString(j, "STEREOTYPE");
                            if (!String.IsNullOrEmpty(stereotype))
                            {
                                classAndStereotype +=  ":" + stereotype;
                            }

                            // Class settings may be absent; then the image columns are NULL and no
                            // picture is shown.
                            AlfaClassSettings acs = Cntx.GetClassSettings(classAndStereotype);
                            
                            // Create the image properties filter using the configured properties
                            AlfaProperty prop = null;
                            string imageProps = "";
                            if (acs != null)
                            {
                                // ImageProperties is a comma-separated list. Every listed property
                                // that exists and has a tech name adds an expression, and names
                                // that don't resolve are skipped.
                                AlfaStrArray imagePropsArray = new AlfaStrArray(acs.ImageProperties, ",");
                                foreach (string propName in imagePropsArray)
                                {
                                    prop = targetClass.GlobalProperties.Find(propName);
                                    if (prop != null && !String.IsNullOrEmpty(prop.TechName))
                                    {
                                        string cultureSql = "";
                                        // Suffixing the tech name with "_" and the data culture
                                        // reads the translated column; ISNULL falls back to the
                                        // untranslated one when it is empty.
                                        if (bMultiCultureData && targetClass.EnableInstanceTranslation && prop.Translatable)
                                        {
                                            cultureSql = "_" + Cntx.ModelSource.DataCulture.ToString();
                                        }
                                        if (String.IsNullOrEmpty(imageProps))
                                        {
                                            // The first property is used alone. Each further
                                            // property is nested into CONCAT with a space, so Name
                                            // then Version gives CONCAT(ISNULL(C.NAME..),CONCAT('
                                            // ',ISNULL(C.VERSION..))).
                                            imageProps += $"ISNULL(C.{prop.TechName}{cultureSql},C.{prop.TechName})";
                                        }
                                        else
                                        {
                                            imageProps = 
                                                $"CONCAT({imageProps},CONCAT(' ',ISNULL(C.{prop.TechName}{cultureSql},C.{prop.TechName})))";
                                        }
                                    }
                                }
                            }
                            if (String.IsNullOrEmpty(imageProps))
                            {
                                // The NULL literal keeps the select list valid when no image
                                // property applies.
                                imageProps = "NULL";
                            }
                            
                            string ruleName = "";
                            // Rule name, description and resolution read the DATAQUALITYRULE table
                            // through alias R; the same culture fallback applies to each.
                            prop = ruleClass.GlobalProperties.Find("Name");
                            if (prop != null && !String.IsNullOrEmpty(prop.TechName))
                            {
                                string cultureSql = "";
                                if (bMultiCultureData && ruleClass.EnableInstanceTranslation && prop.Translatable)
                                {
                                    cultureSql = "_" + Cntx.ModelSource.DataCulture.ToString();
                                }
                                ruleName += $"ISNULL(R.{prop.TechName}{cultureSql},R.{prop.TechName})";
                            }
                            if (String.IsNullOrEmpty(ruleName))
                            {
                                ruleName = "NULL";
                            }
                            
                            string ruleDescription = "";
                            prop = ruleClass.GlobalProperties.Find("Description");
                            if (prop != null && !String.IsNullOrEmpty(prop.TechName))
                            {
                                string cultureSql = "";
                                if (bMultiCultureData && ruleClass.EnableInstanceTranslation && prop.Translatable)
                                {
                                    cultureSql = "_" + Cntx.ModelSource.DataCulture.ToString();
                                }
                                
                                ruleDescription += $"ISNULL(R.{prop.TechName}{cultureSql},R.{prop.TechName})";
                            }
                            if (String.IsNullOrEmpty(ruleDescription))
                            {
                                ruleDescription = "NULL";
                            }
                            
                            string roleName = "";
                            // Role type name uses alias RT, which only the two role-based queries
                            // join.
                            prop = roleTypeClass.GlobalProperties.Find("Name");
                            if (prop != null && !String.IsNullOrEmpty(prop.TechName))
                            {
                                string cultureSql = "";
                                if (bMultiCultureData && roleTypeClass.EnableInstanceTranslation && prop.Translatable)
                                {
                                    cultureSql = "_" + Cntx.ModelSource.DataCulture.ToString();
                                }
                                roleName += $"ISNULL(RT.{prop.TechName}{cultureSql},RT.{prop.TechName})";
                            }
                            if (String.IsNullOrEmpty(roleName))
                            {
                                roleName = "NULL";
                            }
                            
                            string ruleResolution = "";
                            prop = ruleClass.GlobalProperties.Find("Resolution");
                            if (prop != null && !String.IsNullOrEmpty(prop.TechName))
                            {
                                string cultureSql = "";
                                if (bMultiCultureData && ruleClass.EnableInstanceTranslation && prop.Translatable)
                                {
                                    cultureSql = "_" + Cntx.ModelSource.DataCulture.ToString();
                                }

                                // The hint is prefixed with the rule id, for example rule DQ12
                                // gives "DQ12: Fill in owner". CONCAT treats NULL as empty, so a
                                // rule without resolution text yields just "DQ12: ", which the
                                // link code later replaces.
                                ruleResolution += $"CONCAT(CONCAT(R.ID,': '),ISNULL(R.{prop.TechName}{cultureSql},R.{prop.TechName})) ";
                            }
                            if (String.IsNullOrEmpty(ruleResolution))
                            {
                                ruleResolution = "NULL";
                            }
                            
                            // The three query variants run in the order added; with deduplication,
                            // the first one to return a finding decides its responsibility text.
                            AlfaStrArray sqlArray = new AlfaStrArray();

                            // To notify the role or incharge organizational unit
                            //////////////////////////////////////////////////////
                            sql = "";
                            // Role query: findings whose rule names a role type through the
                            // NotifyRoles relation and whose object has a role of that type with
                            // the person as responsible.
                            sql = $" SELECT O.REFSTR FINDING_REF, O.OBJECT OBJECT_REF, R.TARGETPROPERTIES, R.SEVERITY, R.ID, {
                                ruleResolution
                            } RESOLUTION, R.RESOLUTIONVIEW, C.ID OBJECT_ID, {
                                roleName
                            } AS RESPONSIBILITY " + Environment.NewLine;
                            sql += ", " + imageProps + " IMAGE_PROPS";
                            sql += $", {ruleName} RULE_NAME, {ruleDescription} RULE_DESCRIPTION" + Environment.NewLine;
                            sql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, ROLE RO, RELATIONS REL, " +
                                "ROLETYPE RT, " + targetClass.TechName + " C, PERSON P " + Environment.NewLine;
                            sql += " WHERE O.DATAQUALITYRULE = R.REFSTR " + Environment.NewLine;
                            sql += " AND O.OBJECT = C.REFSTR " + Environment.NewLine;
                            sql += " AND RO.ROLETYPE = RT.REFSTR " + Environment.NewLine;
                            sql += " AND RO.OBJECT = O.OBJECT " + Environment.NewLine;
                            sql += " AND RT.REFSTR = REL.TOREF " + Environment.NewLine;
                            sql += " AND REL.FROMREF = R.REFSTR " + Environment.NewLine;
                            sql += " AND P.REFSTR = RO.RESPONSIBLE " + Environment.NewLine;
                            sql += " AND REL.PROPERTY = 'NotifyRoles' " + Environment.NewLine;
                            sql += " AND P.REFSTR = '" + userRefSql + "' " + Environment.NewLine;
                            sql += " AND R.ISACTIVE = 1 " + Environment.NewLine;
                            // Role-based notification covers only active rules whose
                            // NOTIFYRESPONSIBLEUSER flag is null or 0.
                            sql += " AND ISNULL(R.NOTIFYRESPONSIBLEUSER,0) = 0 " + Environment.NewLine;
                            
                            // Findings are limited to objects of the current stereotype group, so
                            // each row is built with that group's class settings; an empty
                            // stereotype matches only NULL.
                            if (bHasStereotypeProp)
                            {
                                if (!String.IsNullOrEmpty(stereotype))
                                {
                                    sql += " AND C.STEREOTYPE = '" + stereotype.Replace("'", "''") + "' " + Environment.NewLine;
                                }
                                else
                                {
                                    sql += " AND C.STEREOTYPE IS NULL " + Environment.NewLine;
                                }
                            }
                            
                            // Waived findings are excluded here too, as in the class and
                            // stereotype queries.
                            sql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
                            
                            sqlArray.Add(sql);


                            // Same as above but to notify the role person for the incharge orgunit
                            ///////////////////////////////////////////////////////////////////////
                            sql = "";
                            // Same as the role query, except the role's responsible is an
                            // organizational unit whose CONTACT is the person.
                            sql = $" SELECT O.REFSTR FINDING_REF, O.OBJECT OBJECT_REF, R.TARGETPROPERTIES, R.SEVERITY, R.ID, {
                                ruleResolution
                            } RESOLUTION, R.RESOLUTIONVIEW, C.ID OBJECT_ID, {
                                roleName
                            } AS RESPONSIBILITY " + Environment.NewLine;
                            sql += ", " + imageProps + " IMAGE_PROPS";
                            sql += $", {ruleName} RULE_NAME, {ruleDescription} RULE_DESCRIPTION" + Environment.NewLine;
                            sql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, ROLE RO, RELATIONS REL, ORGAUNIT OU, ROLETYPE RT, " + 
                                targetClass.TechName + " C, PERSON P " + Environment.NewLine;
                            sql += " WHERE O.DATAQUALITYRULE = R.REFSTR " + Environment.NewLine;
                            sql += " AND O.OBJECT = C.REFSTR " + Environment.NewLine;
                            sql += " AND RO.ROLETYPE = RT.REFSTR " + Environment.NewLine;
                            sql += " AND RO.OBJECT = O.OBJECT " + Environment.NewLine;
                            sql += " AND RT.REFSTR = REL.TOREF " + Environment.NewLine;
                            sql += " AND REL.FROMREF = R.REFSTR " + Environment.NewLine;
                            sql += " AND OU.CONTACT = P.REFSTR " + Environment.NewLine;
                            sql += " AND OU.REFSTR = RO.RESPONSIBLE " + Environment.NewLine;
                            sql += " AND REL.PROPERTY = 'NotifyRoles' " + Environment.NewLine;
                            sql += " AND P.REFSTR = '" + userRefSql + "' " + Environment.NewLine;
                            sql += " AND R.ISACTIVE = 1 " + Environment.NewLine;
                            sql += " AND ISNULL(R.NOTIFYRESPONSIBLEUSER,0) = 0 " + Environment.NewLine;
                            
                            if (bHasStereotypeProp)
                            {
                                if (!String.IsNullOrEmpty(stereotype))
                                {
                                    sql += " AND C.STEREOTYPE = '" + stereotype.Replace("'", "''") + "' " + Environment.NewLine;
                                }
                                else
                                {
                                    sql += " AND C.STEREOTYPE IS NULL " + Environment.NewLine;
                                }
                            }
                            
                            sql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
                            
                            sqlArray.Add(sql);


                            // To notify the responsible user of the object
                            ////////////////////////////////////////////////////////////////////////////////////
                            string ownerStr = AlfaUIControlTexts.ResponsibleUser.GetDescription();
                            
                            sql = "";
                            // Responsible-user query: the object's RESPONSIBLEUSER is the person.
                            // It doesn't depend on roles or the NOTIFYRESPONSIBLEUSER flag, and
                            // RESPONSIBILITY is the fixed responsible-user text, translated when
                            // written. It also selects TARGETCLASSES, which the role queries
                            // don't.
                            sql = $" SELECT O.REFSTR FINDING_REF, O.OBJECT OBJECT_REF, R.TARGETPROPERTIES, R.TARGETCLASSES, R.SEVERITY, R.ID, {
                                ruleResolution
                            } RESOLUTION, R.RESOLUTIONVIEW, C.ID OBJECT_ID, '{ownerStr}' AS RESPONSIBILITY " + Environment.NewLine;
                            sql += ", " + imageProps + " IMAGE_PROPS";
                            sql += $", {ruleName} RULE_NAME, {ruleDescription} RULE_DESCRIPTION" + Environment.NewLine;
                            sql += " FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE R, " +
                                targetClass.TechName + " C, PERSON P " + Environment.NewLine;
                            sql += " WHERE O.DATAQUALITYRULE = R.REFSTR " + Environment.NewLine;
                            sql += " AND O.OBJECT = C.REFSTR " + Environment.NewLine;
                            sql += " AND C.RESPONSIBLEUSER = P.REFSTR " + Environment.NewLine;
                            sql += " AND P.REFSTR = '" + userRefSql + "' " + Environment.NewLine;
                            sql += " AND R.ISACTIVE = 1 " + Environment.NewLine;
                            
                            if (bHasStereotypeProp)
                            {
                                if (!String.IsNullOrEmpty(stereotype))
                                {
                                    sql += " AND C.STEREOTYPE = '" + stereotype.Replace("'", "''") + "' " + Environment.NewLine;
                                }
                                else
                                {
                                    sql += " AND C.STEREOTYPE IS NULL " + Environment.NewLine;
                                }
                            }
                            
                            sql += " AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
                            
                            sqlArray.Add(sql);

                            
                            // A query is skipped once the limit was reached by an earlier one.
                            for (int k = 0; k < sqlArray.Count; k++)
                            {
                                if (bReachedLimit)
                                {
                                    break;
                                }
                                
                                AlfaDataSet batchRds = Cntx.ModelSource.GetDataSetSql(sqlArray[k]);
                                for (int l = 0; l < batchRds.Count; l++)
                                {
                                    // The check comes before adding, so the table never exceeds
                                    // 300 rows. The flag is set only when a 301st candidate row
                                    // appears, even if that row would have been a duplicate.
                                    if (ds.Count >= 300)
                                    {
                                        bReachedLimit = true;
                                        break;
                                    }

                                    AlfaReference findingRef = batchRds.GetReference(l, "FINDING_REF");
                                    // The Hashtable indexer yields null for a key not yet added.
                                    if (existingFindings[findingRef] == null)
                                    {
                                        existingFindings[findingRef] = true;

                                        AlfaReference objectRef = batchRds.GetReference(l, "OBJECT_REF");
                                        // The row's reference is the object with the finding, not
                                        // the finding itself.
                                        ds.AddEmptyRow().Reference = objectRef;

                                        // Class name plus stereotype, such as "Server:Physical",
                                        // passed to ResolutionView to look up the resolution view.
                                        string classInfo = targetClass.Name;
                                        string classInfoCaption = Tr.TranslateMM(targetClass.Caption);

                                        if (!String.IsNullOrEmpty(stereotype))
                                        {
                                            classInfo += ":" + stereotype;
                                            string stCaption = stereotype;
                                            if (targetClass.Stereotypes != null)
                                            {
                                                AlfaStereotype st = targetClass.Stereotypes.Find(stereotype);
                                                if (st != null)
                                                {
                                                    stCaption = !String.IsNullOrEmpty(st.Caption) ? st.Caption : st.Name;
                                                }
                                                classInfoCaption += ":" + Tr.TranslateMM(stCaption);
                                            }
                                        }

                                        // Object
                                        string id = batchRds.GetString(l, "OBJECT_ID");
                                        ds.PutValue(ds.Count - 1, "OBJECT_ID", id);

                                        // Show picture if configured
                                        if (acs != null && !String.IsNullOrEmpty(acs.Picture))
                                        {
                                            // The picture is attached to the OBJECT_ID cell,
                                            // creating the cell info if the row has none yet.
                                            AlfaDataSetCellInfo col = ds[ds.Count - 1].GetCellInfo(ds.GetColIndex("OBJECT_ID"));
                                            if (col == null)
                                            {
                                                col = ds[ds.Count - 1].CreateCellInfo(ds.GetColIndex("OBJECT_ID"), true);
                                            }

                                            if (!String.IsNullOrEmpty(acs.Picture))
                                            {
                                                col.SubType = AlfaDataSetColSubType.Picture;
                                                col.Data = acs.Picture;
                                            }
                                        }

                                        // Rule name
                                        ds.PutValue(ds.Count - 1, "DATA_QUALITY_RULE", batchRds.GetString(l, "RULE_NAME"));

                                        // Rule description
                                        string ruleDescr = batchRds.GetString(l, "RULE_DESCRIPTION");
                                        // An empty description leaves the text cell unset instead
                                        // of writing an empty value.
                                        if (!String.IsNullOrEmpty(ruleDescr))
                                        {
                                            ds.PutValue(ds.Count - 1, "DATA_QUALITY_RULE_DESCRIPTION", ruleDescr);
                                        }

                                        // Image properties
                                        string imagePropsString = batchRds.GetString(l, "IMAGE_PROPS");
                                        ds.PutValue(ds.Count - 1, "OBJECT_IMAGE", imagePropsString);

                                        // Target properties & target classes
                                        AlfaStrArray targetProperties = new AlfaStrArray(batchRds.GetString(l,"TARGETPROPERTIES"),"\r\n");
                                        // Target properties and classes are stored as
                                        // CRLF-separated lists; ResolutionView uses them to find a
                                        // view when the rule configures none.
                                        AlfaStrArray targetClasses = new AlfaStrArray(batchRds.GetString(l,"TARGETCLASSES"),"\r\n");

                                        // Severity
                                        string sev = batchRds.GetString(l, "SEVERITY");
                                        ds.PutValue(ds.Count - 1, "SEVERITY", sev);

                                        // Sort value
                                        DataQualityRulesManager.DataQualityRuleSeverity sevEnum = DataQualityRulesManager.GetSeverityEnum(sev);
                                        sev = DataQualityRulesManager.GetEnumName(Cntx.ModelSource, sevEnum, true);
                                        // The severity enum's integer value is stored for sorting;
                                        // the SEVERITY column keeps the raw text, which the
                                        // ShowEnumeration instruction renders.
                                        ds.PutValue(ds.Count - 1, "SeverityId", (int)sevEnum);

                                        // Responsibility
                                        ds.PutValue(ds.Count - 1, "RESPONSIBILITY", Tr.Translate(batchRds.GetString(l, "RESPONSIBILITY")));
                                        
                                        // Resolution hint
                                        string resolution = batchRds.GetString(l, "RESOLUTION");
                                        // The rule id is needed to recognise a hint that is only
                                        // the "ID: " prefix.
                                        string ruleId = batchRds.GetString(l, "ID");

                                        ds.PutValue(ds.Count - 1, "RESOLUTION_HINT", resolution);
                                        
                                        // Resolution view
                                        string resolutionView = batchRds.GetString(l, "RESOLUTIONVIEW");
                                        (string, string) linkQueryResult = 
                                            ResolutionView(resolutionView, objectRef, targetProperties, targetClasses, classInfo);
                                        
                                        // Item1 is a view link of the form "Type:Name" or empty;
                                        // Item2 is the object to navigate to, or null.
                                        resolutionView = linkQueryResult.Item1;
                                        string linkTargetObject = linkQueryResult.Item2;
                                            
                                        if (!String.IsNullOrEmpty(resolutionView))
                                        {
                                            // The link needs a view type and a name:
                                            // "Diagram:Overview" splits into Diagram and Overview.
                                            // A text without a colon, or whose first part doesn't
                                            // parse to an AlfaViewType name, leaves the hint as
                                            // plain text.
                                            string[] parts = resolutionView.Split(":");
                                            if (parts.Length > 1 && 
                                                Enum.TryParse(parts[0], out AlfaViewType viewType))
                                            {
                                                if (viewType != AlfaViewType.None)
                                                {
                                                    AlfaDataSetCellInfo acol = ds[ds.Count - 1].GetCellInfo(ds.GetColIndex("RESOLUTION_HINT"));
                                                    if (acol == null)
                                                    {
                                                        acol = ds[ds.Count - 1].CreateCellInfo(ds.GetColIndex("RESOLUTION_HINT"), true);
                                                    }
                                                    // The hint cell becomes a NAVIGATETORESOLUTION link
                                                    // on the object, carrying the target object found by
                                                    // ResolutionView.
                                                    acol.SubType = AlfaDataSetColSubType.Link;

                                                    acol.LinkFilter = new AlfaDsFilter("NAVIGATETORESOLUTION");
                                                    acol.LinkFilter.LinkType = viewType;
                                                    acol.Reference = objectRef;
                                                    acol.Data = linkTargetObject;
                                                    
                                                    // A hint with no text, or only "DQ12: ", becomes
                                                    // "DQ12: " followed by the translated
                                                    // navigate-to-resolution text, so the link has a
                                                    // visible label.
                                                    if (String.IsNullOrEmpty(resolution) || resolution == (ruleId + ": "))
                                                    {
                                                        resolution = ruleId + ": " + Tr.Translate(AlfaUIControlTexts.NavigateToResolution.GetDescription());
                                                        ds.PutValue(ds.Count - 1, "RESOLUTION_HINT", resolution);
                                                    }
                                                    
                                                    // Use the translated text for the resolution view link filter
                                                    acol.LinkFilter.LegendText = resolution;
                                                    // Most view types take a built view link as
                                                    // argument; for DQADetail and Diagram it is replaced
                                                    // below by the bare view name.
                                                    acol.LinkFilter.Arg = AlfaObjectDef.CreateViewLink(acol.LinkFilter.LinkType, parts[1]);

                                                    if (viewType == AlfaViewType.DQADetail || viewType == AlfaViewType.Diagram)
                                                    {
                                                        acol.LinkFilter.Arg = parts[1];
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                if (ds.Count > 0)
                {
                    // The SEVERITY column is shown through the DataQualityRuleSeverity
                    // enumeration; this runs only when there are rows.
                    string function = "ShowEnumeration(\"SEVERITY\",\"DataQualityRuleSeverity\",\"true\",\"true\");\r\n";
                    ds.ExecuteInstructions(function);
                }
                
                // On reaching the limit the caption bar warns that only the first 300 results are
                // shown; otherwise it reports the row count.
                if (bReachedLimit)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = string.Format(Tr.Translate(AlfaInfo.ALFA_DS_FIRST_RESULTS.GetDescription()), 300);
                }
                else
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = string.Format(Tr.Translate(AlfaInfo.ALFA_DS_RESULTS.GetDescription()), ds.Count);
                }

                // Rows are ordered by numeric severity only after all queries are done, so the
                // 300-row cut follows query order, not severity.
                ds.SortByColumn("SeverityId", true);
                
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Any exception is reported through the presentation object's error state, and its
                // data set isn't replaced.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        ////////////// Helper methods ////////////////////////
        /// <summary>
        /// Get action to display Data Rule that produce current finding
        /// </summary>
        /// <param name="resolutionView"></param>
        /// <param name="objectRef"></param>
        /// <param name="targetProperties"></param>
        /// <param name="targetClasses"></param>
        /// <param name="classAndStereotype"></param>
        /// <returns></returns>
        private (string,string) ResolutionView(
            string resolutionView, 
            AlfaReference objectRef, 
            AlfaStrArray targetProperties, 
            AlfaStrArray targetClasses,
            string classAndStereotype)
        {
            // A rule's configured view is returned unchanged, without a target object. Otherwise
            // FindResolutionView searches using the object, its target properties and classes and
            // the class:stereotype key. A hit gives "Type:Name", such as "Diagram:Overview", plus
            // the target object reference; a miss returns the empty input and null.
            string viewLink = resolutionView;

            // A throwaway data set on the current model source, needed only to call
            // FindResolutionView.
            AlfaDataSet ruleDataSet = new AlfaDataSet();
            ruleDataSet.ModelSource = Cntx.ModelSource;
            
            if (!String.IsNullOrEmpty(resolutionView))
            {
                return (viewLink, null);
            }
            else if (ruleDataSet.FindResolutionView(objectRef, targetProperties, 
                targetClasses, false, out AlfaViewType viewTypeFound,  
                out string viewName, out string targetObjectRef, classAndStereotype))
            {
                viewLink = viewTypeFound + ":" + viewName;
                return (viewLink, targetObjectRef);
            }
            else
            {
                return (viewLink, null);
            }
        }

        private void FilterNewReferences(AlfaPresentationObject anObject)
        {
        }

        // **************************************************************
        //                         Action Customization
        // **************************************************************

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (anInfo.Name == "XXX")
            {
            }
        }
    }
}
