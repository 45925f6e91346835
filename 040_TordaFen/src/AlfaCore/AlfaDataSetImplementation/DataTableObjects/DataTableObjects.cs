/*
 * Generates SQL Server views or inline table functions that flatten model classes, roles, generic
 * attributes and indicators into rows, and builds filtered, sorted and paged queries over them.
 * CreateDataSetObjects loads the existing ALFA_DATATABLE_OBJECTS rows into the refsByClass and
 * instsByClass maps, then runs the main, role, generic-attribute and indicator generators. Each
 * generator executes a CREATE OR ALTER statement and stamps a tracking instance obtained through
 * GetInstance. RegisterInstancesInDB must run last, because only it writes the Created and Updated
 * lists gathered on the way, inside one in-memory transaction. GetDataSet is the read side: it
 * derives the same object names from culture and view scheme, joins the auxiliary objects onto
 * MAIN_DATA, turns the serialized grid filter into a WHERE clause with alias placeholders and
 * regroups joined multi-row values with STRING_AGG.
 */
using System.Collections;
using QuanoLix;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlfaCore.AlfaDataSetImplementation.DataTableObjects
{
    /// <summary>
    /// The caches and the Created and Updated lists fill during a generation run. GetDataSet reads
    /// none of them; of the instance state it uses only ms and gaClass.
    /// </summary>
    public class DataTableObjects
    {

        /// <summary>
        /// Appended to a column alias that holds the current culture's value, so a translatable
        /// property NAME comes out as NAME with the base text and NAME_TR with the translated text;
        /// GetDataSet selects exactly these names.
        /// </summary>
        public static string trColSuffix = "_TR";
        /// <summary>
        /// Suffix of the column that holds a Text property's rich-text form, so a rich-text
        /// DESCRIPTION is read as DESCRIPTION_RT next to the plain DESCRIPTION.
        /// </summary>
        public static string richTextColSuffix = "_RT";
        /// <summary>
        /// Marks columns with raw reference strings. In generated objects the unsuffixed alias of a
        /// reference property holds its display text and the _REF alias holds the reference itself.
        /// Each main object exposes its own key as REFSTR_REF, which GetDataSet joins, groups and
        /// sorts on.
        /// </summary>
        public static string refColSuffix = "_REF";
        /// <summary>
        /// Name of the single parameter of the generated main and role functions. Their CASE
        /// branches and subqueries compare it with a literal view scheme name, so one function
        /// covers every scheme, and GetDataSet chooses the scheme by passing the current scheme
        /// name as the argument.
        /// </summary>
        public static string PARAM_VIEWSCHEMENAME = "@VIEW_SCHEME_NAME";
        /// <summary>
        /// Table aliases GetDataSet uses when it assembles its query: MAIN_DATA for the class
        /// object, TMP_GROUPPED for the grouping wrapper, and the other three for the joined role,
        /// indicator and generic-attribute objects.
        /// </summary>
        public static string MAIN_DATA_RESULT_ALIAS = "MAIN_DATA";
        public static string GROUPPED_RESULT_ALIAS = "TMP_GROUPPED";
        public static string ROLES_RESULT_ALIAS = "ROLES_RESULT";
        public static string INDICATORS_RESULT_ALIAS = "INDICATORS_RESULT";
        public static string GA_RESULT_ALIAS = "GA_RESULT";

        /// <summary>
        /// Separator that STRING_AGG places between values gathered from several joined rows. Two
        /// role names Owner and Reviewer come back as Owner___Reviewer, so whoever reads the data
        /// set must split on this exact string.
        /// </summary>
        public static string MULTIVALUESEP = "___";
        /// <summary>
        /// Prefixes of the generated object names. GetFcName and GetViewName complete them with a
        /// class tech name or one of the ASSIGNED_ keys, the culture and, for views, a
        /// configuration.
        /// </summary>
        public static string FN_PREFIX = "FN_DATATABLE_";
        public static string V_PREFIX = "V_DATATABLE_";

        /// <summary>
        /// Fixed name parts used instead of a class tech name for the shared role, indicator and
        /// generic-attribute objects, both when they are created and when GetDataSet joins them.
        /// </summary>
        public static string ASSIGNED_ROLES = "ASSIGNED_ROLES";
        public static string ASSIGNED_IT = "ASSIGNED_IT";
        public static string ASSIGNED_GA = "ASSIGNED_GA";

        /// <summary>
        /// Model classes resolved by fixed names in the constructor. The generators dereference
        /// them, so each named class has to exist in the model when the matching Create method
        /// runs.
        /// </summary>
        AlfaClass dataTableObjectsClass;
        AlfaClass gaClass;
        AlfaClass itrClass;
        AlfaClass itClass;
        AlfaClass etClass;
        AlfaClass iClass;
        AlfaClass roleClass;
        AlfaClass roleTypeClass;
        AlfaModelSource ms;

        /// <summary>
        /// Tracking instances collected by GetInstance: new ones go to Created, ones already stored
        /// go to Updated. RegisterInstancesInDB writes both lists.
        /// </summary>
        AlfaInstArray Updated = new AlfaInstArray();
        AlfaInstArray Created = new AlfaInstArray();

        /// <summary>
        /// Maps a generated object name (the function name, or the view name including its quotes)
        /// to the reference of its ALFA_DATATABLE_OBJECTS row. It is filled from the database first
        /// and then by GetInstance.
        /// </summary>
        Dictionary<string, AlfaReference> refsByClass = new Dictionary<string, AlfaReference>();

        /// <summary>
        /// Second step of the lookup, from reference to the loaded or newly created instance. A
        /// name whose instance could not be read is in refsByClass but has no entry here.
        /// </summary>
        Dictionary<AlfaReference, AlfaInstance> instsByClass = new Dictionary<AlfaReference, AlfaInstance>();

        /// <summary>
        /// Cache for GetViewSchemes, keyed by class name followed by the comma-joined names of the
        /// properties that were examined.
        /// </summary>
        Dictionary<string, AlfaViewSchemeArray> viewSchemesPerClass = new Dictionary<string, AlfaViewSchemeArray>();
        /// <summary>
        /// Chooses functions over views for every generator called from CreateDataSetObjects.
        /// GetDataSet has its own parameter of the same name, which hides this field inside that
        /// method.
        /// </summary>
        public bool bUseFunctions = true;
        /// <summary>
        /// Nothing is generated until CreateDataSetObjects runs; the constructor only stores ms and
        /// the flag and resolves the class handles.
        /// </summary>
        public DataTableObjects(AlfaModelSource ms, bool bUseFunctions)
        {
            this.ms = ms;
            dataTableObjectsClass = ms.FindClassByName( "ALFA_DATATABLE_OBJECTS");
            gaClass = ms.FindClassByName("GenericAttribute");
            roleClass = ms.FindClassByName("Role");
            iClass = ms.FindClassByName("Indicator");
            itClass = ms.FindClassByName("IndicatorType");
            etClass = ms.FindClassByName("EvaluationType");
            itrClass = ms.FindClassByName("IndicatorTypeRange");
            roleTypeClass = ms.FindClassByName("RoleType");

            this.bUseFunctions = bUseFunctions;

        }

        /// <summary>
        /// Returns the tracking instance for a generated object name. When both map lookups succeed
        /// it reuses the instance loaded by ReadDataTableObjectsFromDB; otherwise it reserves a new
        /// id and creates a fresh instance. Either way the instance is queued for
        /// RegisterInstancesInDB, so callers only fill in values. If ReadDataTableObjectsFromDB has
        /// not run, every name counts as new and is inserted again.
        /// </summary>
        private AlfaInstance GetInstance(string aKey)
        {


            AlfaInstance result = null;

            AlfaReference foundRef;
            if (refsByClass.TryGetValue(aKey, out foundRef))
            { 
                instsByClass.TryGetValue(foundRef, out result); 
            }

            if (result == null)
            {
                // Reserves a block of one id for the tracking class. The instance is built in
                // memory and reaches the database only through the Created list.
                long id=ms.ReserveInstanceId(dataTableObjectsClass.Id, 1);
                result = dataTableObjectsClass.CreateInstance(id);
                refsByClass.Add(aKey, result.Reference);
                instsByClass.Add(result.Reference, result);

                Created.Add(result);
            }
            else
            {
                // The same name can be requested more than once in a run, for example when a
                // generator is called twice. This check keeps the batch update from carrying one
                // instance twice.
                if (!Updated.ContainsObject( result))
                {
                    Updated.Add(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Full regeneration. It loads the existing tracking rows, rebuilds the main objects of
        /// every data-workbench class, then the role, generic-attribute and indicator objects for
        /// each culture, and finally stores the tracking rows. Each generator catches its own
        /// exceptions, so one failing object does not stop the others. The returned array holds one
        /// message per failure and is empty when everything was created.
        /// </summary>
        public AlfaStrArray CreateDataSetObjects()
        {
            AlfaStrArray result = new AlfaStrArray();

            // Has to come first so GetInstance finds the rows of objects generated in an earlier
            // run and updates them instead of inserting duplicates.
            ReadDataTableObjectsFromDB();



            CreateDataTableMainObjectsByViewScheme(ref result);
            CreateDataTableRoleObjectsByViewScheme(ref result);
            CreateDataTableGenericAttributeObjects(ref result);
            CreateDataTableIndicatorTypeObjects(ref result);

            // Comes after all generators because they only queue instances; nothing is persisted
            // before this call.
            RegisterInstancesInDB();
            return result;
            
        }


        /// <summary>
        /// Loads every ALFA_DATATABLE_OBJECTS row into the two lookup maps. Only the Name column is
        /// selected to build the keys; the full instances are then read in one bulk call.
        /// </summary>
        private void  ReadDataTableObjectsFromDB()
        { 
            string paramStr = "Name";
            AlfaSql sql = new AlfaSql(dataTableObjectsClass.Name, paramStr, paramStr);
            AlfaDataSet ds=ms.GetDataSet(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                // The key is the stored Name. For views this includes the surrounding double
                // quotes, which matches what the generators pass to GetInstance.
                string key= ds.GetCombinedString(i, "Name", ",",true);
                // When two rows share a name, the first row read wins and the later rows are not
                // reused.
                if (!refsByClass.ContainsKey(key))
                {
                    refsByClass.Add(key, ds[i].Reference);
                }
            }
            // All instances are read in a single call. References whose instance comes back null
            // are left out of instsByClass, and GetInstance then treats their names as missing.
            AlfaInstRefArray arr=new AlfaInstRefArray( ds.GetRowsReferences());
            ms.ReadInstancesFromDatabaseDirect(arr);
            for (int i = 0; i < arr.Count; i++)
            {
                var inst = arr[i].Instance;
                if (inst != null)
                {
                    if (!instsByClass.ContainsKey(arr[i])) 
                    { 
                        instsByClass.Add(inst.Reference, inst);
                    }
                }
            }
        }
        /// <summary>
        /// Persists the queued tracking instances inside one in-memory transaction, inserting
        /// Created before updating Updated, in batches of at most 500. With 1,203 created instances
        /// the inserts go out as 500, 500 and 203. If any batch throws, bCommit stays false, so the
        /// transaction ends without commit before the exception propagates.
        /// </summary>
        public void RegisterInstancesInDB()
        {
            ms.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstArray pages = new AlfaInstArray();
                // The index is advanced inside the loop body. A page is flushed as soon as it
                // reaches 500 entries.
                for (int i = 0; i < Created.Count;)
                {
                    var curr = Created[i++];
                    pages.Add(curr);
                    if (pages.Count >= 500)
                    {
                        ms.InsertInstancesIntoDatabase(pages);
                        pages.Clear();
                    }
                }
                // Flushes the last partial page. With an exact multiple of 500 the page is empty
                // and this is skipped.
                if (pages.Count > 0)
                {
                    ms.InsertInstancesIntoDatabase(pages);
                }
                // Clears the leftover page so the update loop does not send created instances
                // again.
                pages.Clear();

                for (int i = 0; i < Updated.Count;)
                {
                    var curr = Updated[i++];
                    pages.Add(curr);
                    if (pages.Count >= 500)
                    {
                        ms.UpdateInstancesDirect(pages, false, false, null);
                        pages.Clear();
                    }
                }
                if (pages.Count > 0)
                {
                    ms.UpdateInstancesDirect(pages, false, false, null);
                }
                // Reached only when every insert and update batch returned normally.
                bCommit = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bCommit, false);
            }
        }

        /// <summary>
        /// One generic-attribute object per culture, built as a function or a view according to
        /// bUseFunctions. Failures are appended to errors separately for each culture.
        /// </summary>
        public void CreateDataTableGenericAttributeObjects(ref AlfaStrArray errors)
        {
            foreach (var culture in ms.MultiCultureManager.MMCultures)
            {
                CreateDataTableGenericAttributeObject(culture, ref errors,bUseFunctions);
            }
        }

        /// <summary>
        /// One indicator object per culture, built as a function or a view according to
        /// bUseFunctions. Failures are appended to errors separately for each culture.
        /// </summary>
        public void CreateDataTableIndicatorTypeObjects(ref AlfaStrArray errors)
        {
            foreach (var culture in ms.MultiCultureManager.MMCultures)
            {
                CreateDataTableIndicatorTypeObject(culture, ref errors,bUseFunctions);
            }
        }

        /// <summary>
        /// In function mode this makes one role object per culture; in view mode one per culture
        /// and view scheme (see CreateDataTableRoleObjectByViewScheme).
        /// </summary>
        public void CreateDataTableRoleObjectsByViewScheme(ref AlfaStrArray errors)
        {
            foreach (var culture in ms.MultiCultureManager.MMCultures)
            {
                CreateDataTableRoleObjectByViewScheme(culture, ref errors, bUseFunctions);
            }
        }

        /// <summary>
        /// Function name for a prefix and culture. The default culture adds nothing; any other
        /// culture adds an underscore and its base culture. Prefix PROJECT with a non-default
        /// culture whose base culture is de gives FN_DATATABLE_PROJECT_de, and the default culture
        /// gives FN_DATATABLE_PROJECT. Unlike view names, the result is not quoted.
        /// </summary>
        public string GetFcName(string prefix, AlfaMMCulture mmCulture)
        {
            string cultureStr = "";
            if (!mmCulture.IsDefault)
            {
                cultureStr=$"_{mmCulture.BaseCulture}";
            }
            return $"{FN_PREFIX}{prefix}{cultureStr}";

        }
        /// <summary>
        /// View name built from prefix, optional configuration and culture, in that order, and
        /// wrapped in double quotes. ASSIGNED_ROLES with configuration Standard and base culture de
        /// gives V_DATATABLE_ASSIGNED_ROLES_Standard_de inside quotes. An empty or null
        /// configuration adds nothing. The quotes let configuration names with spaces act as
        /// identifiers, and they are kept in the Name stored on the tracking row.
        /// </summary>
        public static string GetViewName(string prefix, AlfaMMCulture mmCulture, string config)
        {
            string cultureStr = "";
            if (!mmCulture.IsDefault)
            {
                cultureStr = $"_{mmCulture.BaseCulture}";
            }
            string configStr=config;
            if (!string.IsNullOrEmpty(config))
            {
                configStr = "_" + config;
            }
            return $"\"{V_PREFIX}{prefix}{configStr}{cultureStr}\"";
        }
        /// <summary>
        /// Tells whether any of the given properties (by default all global properties) is a stored
        /// reference to a class that exists in the model. For a shadow property, the
        /// back-referenced property on the target class must itself point to an existing class.
        /// GetViewSchemes uses the answer to decide whether display texts depend on view schemes at
        /// all; false means no scheme-specific output is produced.
        /// </summary>
        private bool ContainsTypeInfoProps(AlfaClass aClass, AlfaModelSource ms, AlfaPropertyArray propsToInclude = null)
        {

            if (propsToInclude == null)
            {
                propsToInclude = aClass.GlobalProperties;
            }

            // Null entries are dropped here because callers build the list from Find results,
            // which may be null.
            var refs = propsToInclude.FindAll(p => p != null && ( p.Type == AlfaValueType.Reference || p.Type == AlfaValueType.ReferenceArray ));

            foreach (var refProp in refs)
            {
                foreach (string typeInfoProp in refProp.TypeInfo)
                {
                    // Calculated references have no column to join on, so they never make the
                    // class depend on view schemes.
                    if (!refProp.IsCalculated)
                    {
                        AlfaClass typeInfoClass = ms.FindClassByName(typeInfoProp);
                        if (typeInfoClass != null)
                        {
                            // A shadow property is stored on the other side. Its back reference on
                            // the target class decides whether a resolvable class is involved.
                            if (refProp.IsShadow)
                            {
                                var targetProp = typeInfoClass.GlobalProperties.Find(refProp.BackReference);
                                if (targetProp != null)
                                {
                                    foreach (string typeInfoProp1 in targetProp.TypeInfo)
                                    {
                                        AlfaClass typeInfoClass1 = ms.FindClassByName(typeInfoProp1);
                                      
                                        if (typeInfoClass1 != null)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return true;
                            }

                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Join alias for one property and one target class. OWNER pointing to PERSON gives
        /// OWNER_PERSON, so two references to the same table, or one reference with several target
        /// classes, get distinct aliases.
        /// </summary>
        private string GetPropTypeInfoAlias(AlfaProperty aProp, AlfaClass aTypeInfoClass)
        {
            string aliasPrefix = aProp.TechName;
            string aliasPostfix = aTypeInfoClass.TechName;
            return aliasPrefix + "_" + aliasPostfix;
        }

        /// <summary>
        /// Alias of a reference's display column. A null tech name yields an empty alias.
        /// </summary>
        private string GetPropAlias(AlfaClass aClass, AlfaProperty aProp)
        {

            return aProp.TechName==null?"":aProp.TechName;
        }

        private string GetPropAlias(AlfaClass aClass, string techName)
        {

            return techName == null ? "" : techName;
        }


        /// <summary>
        /// Builds a SQL expression for a row's display text from a comma-separated list of property
        /// names, resolved by Name on the class; names that are not found are skipped. Translatable
        /// string and text properties read the culture column first. No match gives '', one match
        /// COALESCE(col,''), several CONCAT_WS with a space inside COALESCE. For example,
        /// FirstName,LastName on alias P becomes COALESCE(CONCAT_WS('
        /// ',P.FIRSTNAME,P.LASTNAME),''). CONCAT_WS skips NULL parts, so a missing first name
        /// leaves no leading space.
        /// </summary>
        private string ConcatImageProps(string imageprops, AlfaClass aClass, AlfaMMCulture mmCulture, string classAlias = "")
        {
            string result = "";
            // Without an explicit alias the expression names the table by its tech name. The
            // reference-array subqueries rely on this because they do not alias the table.
            if (string.IsNullOrEmpty(classAlias))
            {
                classAlias = aClass.TechName;
            }
            var props = new AlfaStrArray(imageprops, ",");
            AlfaStrArray concatProps = new AlfaStrArray();
            foreach (var prop in props)
            {
                var metaProp = aClass.GlobalProperties.Find(p => p.Name == prop);
                if (metaProp != null)
                {

                    string col = classAlias + "." + metaProp.TechName;
                    if (metaProp.Type == AlfaValueType.String || metaProp.Type == AlfaValueType.Text)
                    {
                        // Applies only when the culture uses instance translation, the class
                        // enables it and the property is translatable. The culture column is named
                        // TechName_BaseCulture, and COALESCE falls back to the base column when it
                        // is NULL.
                        if (mmCulture.IsInstTrans && aClass.EnableInstanceTranslation && metaProp.IsTranslatable)
                        {
                            col = $"COALESCE({classAlias}.{metaProp.TechName}_{mmCulture.BaseCulture},{col})";
                        }
                    }
                    concatProps.Add(col);
                }
            }

            if (concatProps.Count == 0)
            {
                result = "''";
            }else if (concatProps.Count == 1)
            {
                result = "COALESCE("+concatProps[0]+",'')";
            }
            else
            {
                result = "COALESCE(CONCAT_WS(' '," + concatProps.ToCommaString() + "),'')";
            }
            return result;
        }

        /// <summary>
        /// Creates the generic-attribute object for one culture: a function without parameters, or
        /// a view without configuration, so the same object serves all view schemes. Only Name and
        /// Range of GenericAttribute are added to the fixed columns. The tracking instance is
        /// stamped only after the CREATE OR ALTER statement has run. Any exception, whether from
        /// building the select or from executing it, is logged and added to errors instead of being
        /// thrown.
        /// </summary>
        public void CreateDataTableGenericAttributeObject(AlfaMMCulture mmCulture, ref AlfaStrArray errors, bool bCreateFunction = false)
        {
            try
            {

                // GetSelectForGenericAttributeObject reads both entries, so both properties have
                // to exist on GenericAttribute for the object to be built.
                var aPropsToInclude= new AlfaPropertyArray();
                aPropsToInclude.Add(gaClass.GlobalProperties.Find(p => p.Name == "Name"));
                aPropsToInclude.Add(gaClass.GlobalProperties.Find(p => p.Name == "Range"));


                var sqlSelect = GetSelectForGenericAttributeObject(gaClass, mmCulture,aPropsToInclude );

                if (!bCreateFunction)
                {
                    
                    // Uses an empty configuration, which matches the name GetDataSet computes for
                    // generic attributes.
                    var viewName = GetViewName(ASSIGNED_GA, mmCulture, "" );
                    var dropViewSql = "CREATE OR ALTER VIEW " + viewName + " AS\r\n";
                    dropViewSql = dropViewSql + sqlSelect + " \r\n";
                    ms.ExecuteNativeSqlDirect(dropViewSql);
                    
                    // Keyed by the quoted view name, which is also the value stored as Name.
                    var inst = GetInstance(viewName);
                    inst.PutValue("Name", viewName);
                    inst.PutValue("Type", DataTableObjectType.View.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", gaClass.Name);
                }
                else
                {
                    // The function takes no parameters, and GetDataSet calls it with empty
                    // parentheses.
                    var fcName = GetFcName(ASSIGNED_GA, mmCulture);
                    var fcSql = "CREATE OR ALTER FUNCTION " + fcName + "() \r\n";
                    fcSql += "RETURNS TABLE AS \r\n";
                    fcSql += "RETURN \r\n";

                    fcSql = fcSql + sqlSelect + " \r\n";
                    ms.ExecuteNativeSqlDirect(fcSql);

                    var inst = GetInstance(fcName);

                    inst.PutValue("Name", fcName);
                    inst.PutValue("Type", DataTableObjectType.Function.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", gaClass.Name);

                }


            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                if (errors != null)
                {
                    errors.Add(string.Format("Create DB GenericAttribute Object :{0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Same pattern as the generic-attribute object, built from Indicator rows with only Name
        /// added to the fixed indicator columns. The function takes no parameters and the view has
        /// no configuration part.
        /// </summary>
        public void CreateDataTableIndicatorTypeObject(AlfaMMCulture mmCulture, ref AlfaStrArray errors, bool bCreateFunction = false)
        {
            try
            {

                var aPropsToInclude = new AlfaPropertyArray();
                aPropsToInclude.Add(iClass.GlobalProperties.Find(p => p.Name == "Name"));

                var sqlSelect = GetSelectForIndicatorTypeView(iClass, mmCulture, aPropsToInclude);
                if (bCreateFunction)
                {
                    var fcName = GetFcName(ASSIGNED_IT, mmCulture);
                    var fcSql = "CREATE OR ALTER FUNCTION " + fcName + "() \r\n";
                    fcSql += "RETURNS TABLE AS \r\n";
                    fcSql += "RETURN \r\n";

                    fcSql = fcSql + sqlSelect + " \r\n";
                    ms.ExecuteNativeSqlDirect(fcSql);

                    var inst = GetInstance(fcName);

                    inst.PutValue("Name", fcName);
                    inst.PutValue("Type", DataTableObjectType.Function.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", iClass.Name);
                }
                else
                {

                    var viewName = GetViewName(ASSIGNED_IT, mmCulture, "" );
                    var dropViewSql = "CREATE OR ALTER VIEW " + viewName + " AS\r\n";
                    dropViewSql = dropViewSql + sqlSelect + " \r\n";
                    ms.ExecuteNativeSqlDirect(dropViewSql);
                    var inst = GetInstance(viewName);

                    inst.PutValue("Name", viewName);
                    inst.PutValue("Type", DataTableObjectType.View.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", iClass.Name);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                if (errors != null)
                {
                    errors.Add(string.Format("Create DB Indicator Object :{0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Select for generic attributes. It always emits the key as GENERICATTRIBUTE_REF, OWNER
        /// (which GetDataSet joins main rows on), A_TYPE, A_VALUE and PROPERTYGROUP, then each
        /// included persistent property. A translatable property with tech name NAME, under an
        /// instance-translated culture with base de, becomes C.NAME_de AS NAME_TR plus C.NAME AS
        /// NAME; this gives GetDataSet both NAME and NAME_TR.
        /// </summary>
        private string GetSelectForGenericAttributeObject(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaPropertyArray propsToInclude)
        {
            string from = " FROM " + aClass.TechName + " C \r\n";

            string select = "SELECT C.REFSTR AS GENERICATTRIBUTE" + refColSuffix + ", C.OWNER, C.A_TYPE, C.A_VALUE, C.PROPERTYGROUP\r\n";
         
            
            foreach (var prop in propsToInclude)
            {
                // Non-persistent properties have no column and are skipped.
                if (prop.IsPersistent)
                {
                    if(prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text)
                    {
                        if (mmCulture.IsInstTrans && aClass.EnableInstanceTranslation && prop.IsTranslatable)
                        {
                            select += $", C.{prop.TechName}_{mmCulture.BaseCulture} AS {prop.TechName}{trColSuffix} \r\n";
                            select += $", C.{prop.TechName} AS {prop.TechName} \r\n";
                            // Rich text gets the same pair. The culture column, named tech name
                            // plus _RT plus the base culture with no separator, is aliased _RT_TR,
                            // and the base _RT column keeps its name.
                            if(prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                            {
                                select += $", C.{prop.TechName}{richTextColSuffix}{mmCulture.BaseCulture} AS {prop.TechName}{richTextColSuffix}{trColSuffix} \r\n";
                                select += $", C.{prop.TechName}{richTextColSuffix} AS {prop.TechName}{richTextColSuffix} \r\n";
                            }

                            // Skips the plain emission below, which would otherwise select the
                            // base column a second time.
                            continue;
                        }
                    }

                    select  = select+", C." + prop.TechName + "\r\n";
                    // Outside the translated case, the rich-text column is added next to the plain
                    // one under its own name.
                    if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                    {
                        select = select + ", C." + prop.TechName + richTextColSuffix + "\r\n";
                    }
                }
            }

            return select + from;
        }


        /// <summary>
        /// Select for indicators joined to their evaluation type and indicator type.
        /// COMBINED_IT_NAME is the evaluation type name, a slash and the indicator type name, for
        /// example Risk/Impact; GetDataSet compares its itNames against this value.
        /// SEMANTICVALUE_TR holds the translated range label when translation applies and the raw
        /// semantic value otherwise, so the column exists in both cases.
        /// </summary>
        private string GetSelectForIndicatorTypeView(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaPropertyArray propsToInclude)
        {

          

            // Both properties are dereferenced below, so IndicatorTypeRange has to define
            // RangeItem and RangeItem_HideNumber.
            var itr_RangeItemProp= itrClass.GlobalProperties.Find("RangeItem");
            var itr_RangeItemProp_HideNumber = itrClass.GlobalProperties.Find("RangeItem_HideNumber");


            string from = " FROM " + aClass.TechName + " C \r\n";

            // Translating range labels requires the culture, the range class and both label
            // properties to be translatable. Otherwise no range join is added.
            bool bTranslatableIT = mmCulture.IsInstTrans && itrClass.EnableInstanceTranslation && itr_RangeItemProp.Translatable && itr_RangeItemProp_HideNumber.Translatable;

            if(bTranslatableIT)
            {
                // The LEFT JOIN keeps indicators whose semantic value matches no range row. A
                // range row matches through either its normal label or its hide-number label.
                from = from+ "LEFT JOIN " + itrClass.TechName + " ITR ON C.INDICATORTYPE = ITR.INDICATORTYPE AND (ITR.RANGEITEM = C.SEMANTICVALUE OR ITR.RANGEITEM_HIDENUMBER = C.SEMANTICVALUE)\r\n";
            }

            // The inner joins drop indicators that have no existing evaluation type or indicator
            // type, and those whose indicator type belongs to a different evaluation type than the
            // indicator.
            from = from +"INNER JOIN EVALUATIONTYPE ET ON C.EVALUATIONTYPE = ET.REFSTR\r\n";
            from = from + "INNER JOIN INDICATORTYPE IT ON C.INDICATORTYPE = IT.REFSTR AND IT.EVALUATIONTYPE = ET.REFSTR\r\n";


            string select = $"SELECT C.REFSTR AS INDICATOR{refColSuffix}, C.INDICATORTYPE AS INDICATORTYPE{refColSuffix}, C.EVALUATIONTYPE AS EVALUATIONTYPE{refColSuffix},\r\n" +
                $" ET.NAME ET_NAME, IT.NAME IT_NAME, C.VALUE, C.SEMANTICVALUE, C.ASPECT, C.OBJECT, \r\n" +
                $" ET.NAME+'/'+ IT.NAME AS COMBINED_IT_NAME, \r\n";
            if (bTranslatableIT)
            {
             // Takes the hide-number label when the indicator type has HIDENUMBERS = 1 and the
             // normal label otherwise, both from the culture column. If no range row matched, the
             // raw semantic value is used.
             select = select + $"COALESCE(CASE WHEN IT.HIDENUMBERS = 1 THEN ITR.RANGEITEM_HIDENUMBER_{mmCulture.BaseCulture} ELSE ITR.RANGEITEM_{mmCulture.BaseCulture} END,C.SEMANTICVALUE) AS SEMANTICVALUE{trColSuffix}\r\n";
            }
            else
            {
                select = select + "C.SEMANTICVALUE AS SEMANTICVALUE" + trColSuffix + "\r\n";
            }
            foreach (var prop in propsToInclude)
            {
                if (prop.IsPersistent)
                {
                    if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text)
                    {
                        if (mmCulture.IsInstTrans && aClass.EnableInstanceTranslation && prop.IsTranslatable)
                        {
                            select += $", C.{prop.TechName}_{mmCulture.BaseCulture} AS {prop.TechName}{trColSuffix} \r\n";
                            select += $", C.{prop.TechName} AS {prop.TechName} \r\n";
                            if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                            {
                                select += $", C.{prop.TechName}{richTextColSuffix}{mmCulture.BaseCulture} AS {prop.TechName}{richTextColSuffix}{trColSuffix} \r\n";
                                select += $", C.{prop.TechName}{richTextColSuffix} AS {prop.TechName}{richTextColSuffix} \r\n";
                            }

                            continue;
                        }
                    }

                    select = select + ", C." + prop.TechName + "\r\n";
                    if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                    {
                        select = select + ", C." + prop.TechName + richTextColSuffix + "\r\n";
                    }
                }
            }
            return select + from;
        }

        /// <summary>
        /// Turns a list into a SQL IN list: each element is quoted, single quotes inside are
        /// doubled, and elements are joined by commas. Owner and O'Neil give 'Owner','O''Neil'. An
        /// empty list yields '' so the IN clause stays valid; GetDataSet calls this only with
        /// non-empty lists.
        /// </summary>
        private string GetInString(List<string> elements)
        {

            string result="";
            if (elements.Count == 0)
            {
                return "''";
            }

            for (int i = 0; i < elements.Count; i++)
            {
                // A comma goes before every element except the first. Testing result works because
                // even an empty element adds its two quotes.
                if (!string.IsNullOrEmpty(result))
                {
                    result = result + ",";
                }
                result = result + "'" + elements[i].Replace("'", "''") + "'";
            }

            return result;

        }

        /// <summary>
        /// Parses the grid filter JSON into a list of strings, Int64, Double and nested JArray
        /// values. DateParseHandling.None keeps ISO date strings as strings. Parsed as DateTime,
        /// they would match none of the type tests in GetDataSet and the condition would be
        /// dropped.
        /// </summary>
        private IList DeserializeFilter(string serializedFilter)
        {
            return JsonConvert.DeserializeObject<IList>(serializedFilter, new JsonSerializerSettings {
                DateParseHandling = DateParseHandling.None
            });
        }

        /// <summary>
        /// Maps a filter or sort column name to a SQL column plus flags that choose the value
        /// format and the alias placeholder. c_object means the row's REFSTR. Other names are split
        /// on underscores and the second part indexes qProps, so c_3 refers to qProps[3]. A
        /// Property yields its tech name with number and date flags, an Indicator an ISNULL
        /// expression, a RoleType R_RESPONSIBLE, a GenericAttribute GA_A_VALUE. A bad index,
        /// unknown type or unresolved property gives an empty name, which callers ignore.
        /// </summary>
        private (string dbPropTechName, bool isNumber, bool isDate, bool isProp, bool isI_Prop, bool isRole_prop, bool isGA_Prop) GetDBColName(string filterColName, AlfaQueryPropArray qProps, bool bCounterSelect)
        {

            if (filterColName == "c_object")
            {
                return (dbPropTechName: "REFSTR", isNumber: false, isDate: false, isProp:false, isI_Prop: false, isRole_prop: false, isGA_Prop:false);
            }
            var partsCol = new AlfaStrArray(filterColName, "_");
            if (partsCol.Count > 1)
            {
                int iColIndex = 0;
                if (int.TryParse(partsCol[1], out iColIndex))
                {
                    if (qProps.Count > iColIndex)
                    {
                        string colProp = "";
                        var curQProp = qProps[iColIndex];

                        if (curQProp.Type == "Property")
                        {
                            var dbProp = curQProp.GetProperty(ms);
                            if (dbProp != null)
                            {
                                colProp = dbProp.TechName;
                                bool bIsNumber = dbProp.Type == AlfaValueType.Real || dbProp.Type == AlfaValueType.Integer;
                                bool bIsDate = dbProp.Type == AlfaValueType.Date || dbProp.Type == AlfaValueType.DateTime;
                                return (dbPropTechName: colProp, isNumber: bIsNumber, isDate: bIsDate,isProp: true, isI_Prop: false, isRole_prop: false, isGA_Prop: false);
                            }
                        }
                        else if (curQProp.Type == "Indicator")
                        {
                            // The indicator expression carries its own {1} placeholder for the
                            // indicator alias. bCounterSelect, which is true for the row query,
                            // selects the SEMANTICVALUE names instead of the I_SEMANTICVALUE
                            // names.
                            if (bCounterSelect)
                            {
                                colProp = "ISNULL({1}.SEMANTICVALUE" + trColSuffix + ", {1}.SEMANTICVALUE)";
                            }
                            else
                            {
                                colProp = "ISNULL({1}.I_SEMANTICVALUE" + trColSuffix + ", {1}.I_SEMANTICVALUE)";
                            }
                            return (dbPropTechName: colProp, isNumber: false, isDate: false, isProp: false, isI_Prop: true, isRole_prop: false, isGA_Prop: false);
                        }
                        else if (curQProp.Type == "RoleType")
                        {
                            colProp = "R_RESPONSIBLE";
                            return (dbPropTechName: colProp, isNumber: false, isDate: false, isProp: false, isI_Prop: false, isRole_prop: true, isGA_Prop: false);
                        }
                        else if (curQProp.Type == "GenericAttribute")
                        {
                            colProp = "GA_A_VALUE";
                            return (dbPropTechName: colProp, isNumber: false, isDate: false, isProp: false, isI_Prop: false, isRole_prop: false, isGA_Prop: true);
                        }
                    }
                }
            }
            return (dbPropTechName: "", isNumber: false, isDate: false, isProp: false, isI_Prop: false, isRole_prop: false, isGA_Prop: false);
        }

        /// <summary>
        /// Converts a grid operation and its values into a SQL operator and right-hand side. Text
        /// is quoted with single quotes doubled. Dates become CONVERT(DATETIME, '...', 126), which
        /// reads ISO 8601 text. Numbers keep only digits, dots, commas, e, E, plus and minus, so 1
        /// 200.5 becomes 1200.5. isblank and isnotblank need no value. An unknown operation returns
        /// an empty operator, which ProcessFilter treats as no condition.
        /// </summary>
        private (string dbOp, string valFilter) DecodeFilterOperation(string op, bool bIsNumber, bool bIsDate, string val, string val2 = "")
        {
            string valx = "";
            string val2x = "";
            if (!bIsNumber && !bIsDate)
            {
                if (!string.IsNullOrEmpty(val))
                {
                    val = val.Replace("'", "''");
                    valx = "'" + val + "'";
                }
                if (!string.IsNullOrEmpty(val2))
                {
                    val2 = val2.Replace("'", "''");
                    val2x = "'" + val2 + "'";
                }
            }
            else if (bIsDate)
            {
                
                val = "CONVERT(DATETIME, '" + val?.Replace("'", "''") + "', 126)";
                valx = val;
                if (!string.IsNullOrEmpty(val2))
                {
                    val2 = "CONVERT(DATETIME, '" + val2.Replace("'", "''") + "', 126)";
                    val2x = val2;
                }
            }
            else
            {
                val = Regex.Replace(val ?? "", @"[^0-9.,eE+\-]", "");
                val2 = Regex.Replace(val2 ?? "", @"[^0-9.,eE+\-]", "");
            }
            // The LIKE forms put val inside their own quotes. For text, val is already escaped but
            // not quoted, so contains O'Neil gives LIKE '%O''Neil%'.
            if (op == "contains")
            {
                return (dbOp: "LIKE", valFilter: "'%" + val + "%'");
            }
            if (op == "notcontains")
            {
                return (dbOp: "NOT LIKE", valFilter: "'%" + val + "%'");
            }
            if (op == "startswith")
            {
                return (dbOp: "LIKE", valFilter: "'" + val + "%'");
            }
            if (op == "endswith")
            {
                return (dbOp: "LIKE", valFilter: "'%" + val + "'");
            }
            // Comparison operators take the raw number for numbers, and the quoted text or the
            // CONVERT expression otherwise.
            if (op == "=")
            {
                return (dbOp: "=", valFilter: bIsNumber ? val : valx);
            }
            if (op == "<>")
            {
                return (dbOp: "!=", valFilter: bIsNumber ? val : valx);
            }
            if (op == "<")
            {
                return (dbOp: "<", valFilter: bIsNumber ? val : valx);
            }
            if (op == ">")
            {
                return (dbOp: ">", valFilter: bIsNumber ? val : valx);
            }
            if (op == ">=")
            {
                return (dbOp: ">=", valFilter: bIsNumber ? val : valx);
            }
            if (op == "<=")
            {
                return (dbOp: "<=", valFilter: bIsNumber ? val : valx);
            }
            // For numbers 10 and 20 this gives BETWEEN 10 AND 20; for text values a and m it gives
            // BETWEEN 'a' AND 'm'.
            if (op == "between")
            {
                return (dbOp: "BETWEEN", valFilter: (bIsNumber ? val : valx) + " AND " + (bIsNumber ? val2 : val2x));
            }
            if (op == "isblank")
            {
                return (dbOp: "IS NULL", valFilter: "");
            }
            if (op == "isnotblank")
            {
                return (dbOp: "IS NOT NULL", valFilter: "");
            }
            return (dbOp: "", valFilter: "");
        }

        /// <summary>
        /// Appends one decoded condition to where. The first condition opens with WHERE and later
        /// ones with AND, so all conditions of a filter are combined with AND whatever connector
        /// the filter holds. Column prefixes are placeholders: {0} for main or grouped data, {2}
        /// for roles, {3} for generic attributes, while the indicator expression already contains
        /// {1}. GetDataSet fills them with string.Format. An unresolvable column or operation
        /// leaves where and the ref arguments unchanged.
        /// </summary>
        private void ProcessFilter(ref string colFilter, ref string op, ref string valFilter, ref string valFilter2, ref string where, AlfaQueryPropArray qPropArray, bool bCounterSelect)
        {

            var (dbPropTechName, isNumber, isDate, isProp, isI_Prop, isRole_prop, isGA_Prop) = GetDBColName(colFilter, qPropArray, bCounterSelect);
            if (string.IsNullOrEmpty(dbPropTechName))
            {
                return;
            }

            var (dbOp, valCorrect) = DecodeFilterOperation(op, isNumber, isDate, valFilter, valFilter2);
            if (string.IsNullOrEmpty(dbOp))
            {
                return;
            }
            if (string.IsNullOrEmpty(where))
            {
                where = where + " WHERE ";
            }
            else
            {
                where = where + " AND ";
            }
            // IS NULL and IS NOT NULL conditions get no alias prefix. Every other condition is
            // prefixed according to the kind of column.
            if(dbOp != "IS NULL" && dbOp != "IS NOT NULL")
            {

                if (isProp)
                {
                    where = where + " {0}.";
                }
                else if (isI_Prop)
                {
                    where = where + "";
                }
                else if (isRole_prop)
                {
                    where = where + " {2}.";
                }
                else if (isGA_Prop)
                {
                    where = where + " {3}.";
                }

            }

            where = where+ dbPropTechName + " " + dbOp + " " + valCorrect + "\r\n";

            // Clears the pieces after a condition has been appended, so the next condition is
            // collected from scratch.
            colFilter = "";
            op = "";
            valFilter = "";
            valFilter2 = "";


        }
        /// <summary>
        /// Builds and runs one SQL query over the generated objects for aClass. It returns the
        /// result, or null after logging any exception. With bCount the result is one A_TOTAL row
        /// counting distinct main rows. With bGetMainRefs it is one REFS row with their references
        /// joined by commas. Otherwise it returns a page of rows with the requested properties and
        /// the joined role, indicator and attribute values. The name lists must not be null; an
        /// empty list skips its join.
        /// </summary>
        public AlfaDataSet GetDataSet(AlfaClass aClass, string aFilterQuery,
            AlfaPropertyArray props,
            DatasetDataDemandParameters shapingParameters,
            List<string> roleTypeNames,
            List<string> gaNames,
            List<string> itNames,
            bool bCount = false,
            bool bGetMainRefs = false,
            bool bUseFunctions = true,
            AlfaQueryPropArray qPropArray = null
            )
        {

            try
            {
                bool bHasRoles = roleTypeNames.Count > 0;
                bool bHasGa = gaNames.Count > 0;
                bool bHasIndicators = itNames.Count > 0;
                // Uses the culture whose base culture equals ms.DataCulture, or the default
                // culture when none matches. This choice decides the object names and which _TR
                // columns are selected.
                AlfaMMCulture mmCulture = ms.MultiCultureManager.DefaultCulture;

                var mmCultureX = ms.MultiCultureManager.MMCultures.Find(c => c.BaseCulture == ms.DataCulture);
                if (mmCultureX != null)
                {
                    mmCulture = mmCultureX;
                }

                string viewSchemeName = "";

                AlfaViewScheme viewScheme = ms.Solution.CurrentViewScheme;
                if (viewScheme != null)
                {

                    viewSchemeName = viewScheme.Name;
                }

                // Main object name for the class: one function per culture, or one view per
                // culture and current view scheme, mirroring
                // CreateDataTableMainObjectByViewScheme.
                string mainFunction = "";
                if (bUseFunctions)
                {
                    mainFunction = GetFcName(aClass.TechName, mmCulture);
                }
                else
                {
                    mainFunction = GetViewName(aClass.TechName, mmCulture, viewSchemeName);

                }




                string rolesFunction = "";
                if (bHasRoles)
                {
                    if (bUseFunctions)
                    {
                        rolesFunction = GetFcName(ASSIGNED_ROLES, mmCulture);
                    }
                    else
                    {
                        rolesFunction = GetViewName(ASSIGNED_ROLES, mmCulture,  viewSchemeName);
                    }
                }

                string gaFunction = "";
                if (bHasGa)
                {
                    if (bUseFunctions)
                    {
                        gaFunction = GetFcName(ASSIGNED_GA, mmCulture);
                    }
                    else
                    {
                        // Generic-attribute and indicator views have no configuration part, which
                        // matches how their generators name them.
                        gaFunction = GetViewName(ASSIGNED_GA, mmCulture, "" );
                    }

                }

                string iFunction = "";
                if (bHasIndicators)
                {
                    if (bUseFunctions)
                    {
                        iFunction = GetFcName(ASSIGNED_IT, mmCulture);
                    }
                    else
                    {
                        iFunction = GetViewName(ASSIGNED_IT, mmCulture, "" );
                    }

                }

                // Same value as viewSchemeName. It is passed as the function argument that selects
                // the scheme's display texts, and it is empty when no scheme is current.
                string viewScheme1Name = "";
                if (ms.Solution.CurrentViewScheme != null)
                {
                    viewScheme1Name = ms.Solution.CurrentViewScheme.Name;
                }
                string joins = "";

                if (bUseFunctions)
                {
                    // With class tech name PROJECT, base culture de and current scheme Standard,
                    // this gives FROM FN_DATATABLE_PROJECT_de('Standard') MAIN_DATA.
                    joins = joins + $"FROM {mainFunction}('{viewScheme1Name}') {MAIN_DATA_RESULT_ALIAS}\r\n";
                }
                else
                {
                    joins = joins + $"FROM {mainFunction} {MAIN_DATA_RESULT_ALIAS}\r\n";
                }


                
                if (bHasRoles)
                {
                    if (bUseFunctions)
                    {
                        // Role rows join on the object they belong to. Only the role function
                        // takes the view scheme argument; the generic-attribute and indicator
                        // functions are called with empty parentheses.
                        joins = joins + $"LEFT JOIN {rolesFunction}('{viewScheme1Name}') {ROLES_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {ROLES_RESULT_ALIAS}.OBJECT \r\n";
                    }
                    else
                    {
                        joins = joins + $"LEFT JOIN {rolesFunction} {ROLES_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {ROLES_RESULT_ALIAS}.OBJECT \r\n";
                    }
                    // The role-name filter sits in the ON clause, so main rows that have none of
                    // the requested roles are still returned, with NULL role columns.
                    joins = joins + $" AND {ROLES_RESULT_ALIAS}.ROLENAME IN ({GetInString(roleTypeNames)}) \r\n";
                }

                if (bHasGa)
                {
                    if (bUseFunctions)
                    {
                        joins = joins + $"LEFT JOIN {gaFunction}() {GA_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {GA_RESULT_ALIAS}.OWNER \r\n";
                    }
                    else
                    {
                        joins = joins + $"LEFT JOIN {gaFunction} {GA_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {GA_RESULT_ALIAS}.OWNER \r\n";
                    }
                    // Generic attributes join on OWNER, and the ON clause restricts them to the
                    // requested names, so main rows without those attributes are kept.
                    joins = joins + $" AND {GA_RESULT_ALIAS}.NAME IN ({GetInString(gaNames)}) \r\n";
                }

                if (bHasIndicators)
                {
                    if (bUseFunctions)
                    {
                        joins = joins + $"LEFT JOIN {iFunction}() {INDICATORS_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {INDICATORS_RESULT_ALIAS}.OBJECT \r\n";
                    }
                    else
                    {
                        joins = joins + $"LEFT JOIN {iFunction} {INDICATORS_RESULT_ALIAS} ON {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} = {INDICATORS_RESULT_ALIAS}.OBJECT \r\n";
                    }
                    // Indicator names are compared with COMBINED_IT_NAME, so callers pass the
                    // evaluation type and indicator type joined by a slash.
                    joins = joins + $" AND {INDICATORS_RESULT_ALIAS}.COMBINED_IT_NAME IN ({GetInString(itNames)}) \r\n";
                }

                string where = "";
                // The filter query, AQL or SQL, becomes a subquery of allowed main references.
                // GetNativeSqlQuery returns empty text for anything that is not a select
                // statement. A result containing ORDER BY anywhere is also dropped, since SQL
                // Server rejects ORDER BY inside an IN subquery without TOP. In both cases no
                // filter is applied.
                if (!string.IsNullOrEmpty(aFilterQuery))
                {
                    var aqlQuery = GetNativeSqlQuery(ms, aFilterQuery);
                    if (aqlQuery.Contains("ORDER BY", StringComparison.InvariantCultureIgnoreCase))
                    {
                        aqlQuery = "";
                    }
                    // This WHERE carries no placeholders. Grid filter conditions added later
                    // continue it with AND.
                    if (!string.IsNullOrEmpty(aqlQuery))
                    {
                        
                        where = where + $" WHERE {MAIN_DATA_RESULT_ALIAS}.REFSTR{refColSuffix} IN ({aqlQuery})\r\n";
                    }
                }

                string sortBy = "";
                string takeSkip = "";
                if (shapingParameters != null)
                {

                    // Paging and sorting apply only to the row query; the count and reference
                    // queries must see every matching row.
                    if (!bCount && !bGetMainRefs)
                    {
                        int skip = shapingParameters.Skip;
                        int take = shapingParameters.Take;
                        // Skip 40 and take 20 give OFFSET 40 ROWS FETCH FIRST 20 ROWS ONLY. OFFSET
                        // needs an ORDER BY, which is why the row query later adds a default order
                        // on REFSTR_REF when no sort is given.
                        if (skip >= 0 && take >= 0)
                        {
                            takeSkip = $"OFFSET {skip} ROWS FETCH FIRST {take} ROWS ONLY\r\n";
                        }

                        if (shapingParameters.Sort != null && shapingParameters.Sort.Length > 0)
                        {
                            // Only the first sort entry is used.
                            string sortByX = shapingParameters.Sort[0].SortBy;
                            bool isDescending = shapingParameters.Sort[0].IsDescending;
                            string desc = "DESC";
                            if (!isDescending)
                            {
                                desc = "ASC";
                            }
                            // The sort column goes through the same mapping as filter columns. A
                            // column that cannot be resolved leaves the query unsorted.
                            var (dbPropTechName, _, _, _, _, _, _) = GetDBColName(sortByX, qPropArray, !bCount && !bGetMainRefs);
                            if (!string.IsNullOrEmpty(dbPropTechName))
                            {
                                // The doubled braces put a literal {0} into the text, which is
                                // later replaced by the main or grouped alias. The case-sensitive,
                                // accent-sensitive collation fixes the order of values that differ
                                // only in case.
                                sortBy = $"ORDER BY {{0}}.{dbPropTechName} COLLATE Latin1_General_CS_AS {desc}\r\n";
                            }
                        }
                    }

                    // Walks the deserialized filter in three shapes: a flat [column, operation,
                    // value, value2] list collected across iterations, a list of condition arrays,
                    // and one more level of nested condition arrays handled as they are met. Each
                    // resolved condition goes through ProcessFilter, so groups are flattened and
                    // their connectors play no part.
                    if (!string.IsNullOrEmpty(shapingParameters.SerializedFilter))
                    {
                        var des = DeserializeFilter(shapingParameters.SerializedFilter);
                        string colFilter = "";
                        string op = "";
                        string valFilter = "";
                        string valFilter2 = "";
                       
                        // Position within the current flat condition: 0 is the column, 1 the
                        // operation, 2 the value and 3 the second value.
                        int iWhereIndex = 0;
                        foreach (var de in des)
                        {
                            var str = de as string;
                            if (str != null)
                            {
                                if (iWhereIndex == 0)
                                {
                                    colFilter = str.ToString();
                                }
                                else if (iWhereIndex == 1)
                                {
                                    op = str.ToString();
                                }
                                else if (iWhereIndex == 2)
                                {
                                    valFilter = str.ToString();
                                }
                                else if (iWhereIndex == 3)
                                {
                                    valFilter2 = str.ToString();
                                }
                                iWhereIndex = iWhereIndex + 1;
                                continue;
                            }

                            // Numbers are taken only at the value positions; a number anywhere
                            // else just advances the position.
                            if (de is Double)
                            {
                                var doubleValue = (Double)de;
                                if (iWhereIndex == 2)
                                {
                                    valFilter = doubleValue.ToString();
                                }
                                else if (iWhereIndex == 3)
                                {
                                    valFilter2 = doubleValue.ToString();
                                }
                                iWhereIndex = iWhereIndex + 1;
                                continue;
                            }

                            // Integers are handled the same way as doubles.
                            if (de is Int64)
                            {
                                var intValue = (Int64)de;
                                if (iWhereIndex == 2)
                                {
                                    valFilter = intValue.ToString();
                                }
                                else if (iWhereIndex == 3)
                                {
                                    valFilter2 = intValue.ToString();
                                }
                                iWhereIndex = iWhereIndex + 1;
                                continue;
                            }

                            // A nested array holds either one condition as plain values or a group
                            // of condition arrays. The flat position restarts because the array is
                            // handled on its own.
                            var jarr = de as JArray;
                            if (jarr != null)
                            {
                                iWhereIndex = 0;
                                try
                                {
                                    var iWhereIndex1 = 0;
                                    foreach (var jarrToken in jarr)
                                    {
                                        var jarrr = jarrToken as JArray;
                                        if (jarrr != null)
                                        {
                                            // Each inner array is one condition. Its elements fill
                                            // the pieces by position, and the condition is added
                                            // straight away.
                                            iWhereIndex1 = 0;
                                            var enumerator = jarrr.GetEnumerator();
                                            int i = 0;
                                            while (enumerator.MoveNext())
                                            {

                                                if (i == 0)
                                                {
                                                    colFilter = enumerator.Current.ToString();
                                                }
                                                else if (i == 1)
                                                {
                                                    op = enumerator.Current.ToString();
                                                }
                                                else if (i == 2)
                                                {
                                                    valFilter = enumerator.Current.ToString();
                                                }
                                                else if (i == 3)
                                                {
                                                    valFilter2 = enumerator.Current.ToString();
                                                }
                                                i = i + 1;

                                            }
                                            if (i > 0)
                                            {
                                                //chose property
                                                ProcessFilter(ref colFilter, ref op, ref valFilter, ref valFilter2, ref where, qPropArray, !bCount && !bGetMainRefs);

                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Plain values directly in this array form one
                                            // condition, added after the loop. A plain string
                                            // between inner arrays only sets colFilter until the
                                            // next inner array overwrites it, and a trailing one
                                            // is dropped by GetDBColName.
                                            var jValue = jarrToken as JValue;
                                            if (jValue != null)
                                            {
                                                if (iWhereIndex1 == 0)
                                                {
                                                    colFilter = jValue.ToString();
                                                }
                                                else if (iWhereIndex1 == 1)
                                                {
                                                    op = jValue.ToString();
                                                }
                                                else if (iWhereIndex1 == 2)
                                                {
                                                    valFilter = jValue.ToString();
                                                }
                                                else if (iWhereIndex1 == 3)
                                                {
                                                    valFilter2 = jValue.ToString();
                                                }
                                                iWhereIndex1 = iWhereIndex1 + 1;
                                            }
                                        }
                                    }
                                    if (iWhereIndex1 > 0)
                                    {
                                        //chose property

                                        ProcessFilter(ref colFilter, ref op, ref valFilter, ref valFilter2, ref where, qPropArray, !bCount && !bGetMainRefs);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A malformed group is logged at debug level and skipped.
                                    // Conditions already added stay in where.
                                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                }
                                continue;
                            }
                            // Any other element, such as null, a boolean or an object, resets the
                            // position. A condition whose value is null is therefore dropped.
                            iWhereIndex = 0;

                        }

                        // A flat top-level condition is complete only once the loop has finished.
                        if (iWhereIndex > 0)
                        {
                            //chose property

                            ProcessFilter(ref colFilter, ref op, ref valFilter, ref valFilter2, ref where, qPropArray, !bCount && !bGetMainRefs);

                        }
                    }
                }

                string sql = "";

                // Count query. The inner select yields one row per main row and joined match.
                // Grouping by REFSTR_REF collapses rows multiplied by the role, indicator or
                // attribute joins, and the outer select counts the groups. Only the main alias is
                // supplied to the WHERE placeholders here.
                if (bCount)
                {
                    sql = "SELECT COUNT(1) AS A_TOTAL \r\n"+
                        "FROM (SELECT TMPCOUNT.REFSTR"+ refColSuffix + " \r\n"+
                        " FROM (SELECT "+ MAIN_DATA_RESULT_ALIAS + ".REFSTR" + refColSuffix + " \r\n" +
                        joins + string.Format(where, MAIN_DATA_RESULT_ALIAS) + ") TMPCOUNT\r\n" +
                        " GROUP BY TMPCOUNT.REFSTR"+ refColSuffix + "\r\n" +
                        ") TMPCOUNT1";
                }else if (bGetMainRefs)
                {
                    // Same grouping as the count, but the distinct references are joined into one
                    // comma-separated REFS value. The cast to nvarchar(MAX) matters because
                    // STRING_AGG over shorter types fails once the result passes 8000 bytes.
                    sql = "SELECT STRING_AGG(CAST(TMPCOUNT1.REFSTR" + refColSuffix + " as nvarchar(MAX)),',') AS REFS \r\n" +
                        "FROM (SELECT TMPCOUNT.REFSTR" + refColSuffix + " \r\n" +
                        " FROM (SELECT " + MAIN_DATA_RESULT_ALIAS + ".REFSTR" + refColSuffix + " \r\n" +
                        joins + string.Format(where, MAIN_DATA_RESULT_ALIAS ,INDICATORS_RESULT_ALIAS,ROLES_RESULT_ALIAS,GA_RESULT_ALIAS) + ") TMPCOUNT\r\n" +
                        " GROUP BY TMPCOUNT.REFSTR" + refColSuffix + "\r\n" +
                        ") TMPCOUNT1";
                }
                else
                {
                    // aggGroup lists every main-data column of the inner select. When joins are
                    // present, these columns form the wrapper's GROUP BY so each main row comes
                    // back once.
                    AlfaStrArray aggGroup = new AlfaStrArray();
                    string nameFieldGroup = "";
                    // Every row starts with the raw key REFSTR_REF and the display text REFSTR.
                    sql = "SELECT " + MAIN_DATA_RESULT_ALIAS + ".REFSTR" + refColSuffix + " \r\n";
                    aggGroup.Add("REFSTR" + refColSuffix);
                    sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + ".REFSTR \r\n";
                    aggGroup.Add("REFSTR");

                    // Classes without stereotypes still get an INST_STEREOTYPE column set to NULL,
                    // so results keep the same leading columns.
                    if (aClass.HasStereotypes)
                    {
                        sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + ".STEREOTYPE AS INST_STEREOTYPE\r\n";
                    }
                    else
                    {
                        sql = sql + ", NULL AS INST_STEREOTYPE\r\n";
                    }
                    aggGroup.Add("INST_STEREOTYPE");

                    foreach (var prop in props)
                    {
                        sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + "\r\n";
                        aggGroup.Add(prop.TechName);
                        // The translated companions follow the names written by
                        // GetFunctionSelectByViewScheme. A string named Status gets its _TR column
                        // under any instance-translated culture. Translatable strings and texts on
                        // a class with translation enabled get _TR, plus _RT_TR for rich text.
                        // Other strings with enum info get their vocabulary _TR.
                        if (mmCulture.IsInstTrans)
                        {
                            if ((prop.Type == AlfaValueType.String && prop.Name == "Status"))
                            {
                                sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + trColSuffix + "\r\n";
                                aggGroup.Add(prop.TechName + trColSuffix);
                            }
                            else
                            {
                                if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
                                {
                                    if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text)
                                    {
                                        sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + trColSuffix + "\r\n";
                                        aggGroup.Add(prop.TechName + trColSuffix);

                                        if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                                        {
                                            sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + richTextColSuffix + trColSuffix + "\r\n";
                                            aggGroup.Add(prop.TechName + richTextColSuffix + trColSuffix);
                                        }
                                    }
                                }
                                else if (prop.Type == AlfaValueType.String && !string.IsNullOrEmpty(prop.EnumInfo))
                                {
                                    // Enum-valued strings get the vocabulary translation column
                                    // even when the property is not itself translatable.
                                    sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + trColSuffix + "\r\n";
                                    aggGroup.Add(prop.TechName + trColSuffix);
                                }
                            }
                           
                        }


                        // Rich-text texts add their _RT column. References and reference arrays
                        // add the _REF column with raw reference strings, while the plain column
                        // holds the display text.
                        if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                        {
                            sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + richTextColSuffix + "\r\n";
                            aggGroup.Add(prop.TechName + richTextColSuffix );
                        }
                        else if(prop.Type == AlfaValueType.Reference ||  prop.Type == AlfaValueType.ReferenceArray)
                        { 
                            sql = sql + ", " + MAIN_DATA_RESULT_ALIAS + "." + prop.TechName + refColSuffix + "\r\n";
                            aggGroup.Add(prop.TechName + refColSuffix);
                        }
                    }

                    if (bHasGa)
                    {
                        // Generic-attribute columns are renamed with a GA_ prefix so they cannot
                        // clash with main columns of the same name.
                        sql = sql + ", " + GA_RESULT_ALIAS + ".GENERICATTRIBUTE"+ refColSuffix + " AS GA_REFSTR"+ refColSuffix+" \r\n";
                        sql = sql + ", " + GA_RESULT_ALIAS + ".A_VALUE AS GA_A_VALUE \r\n";
                        sql = sql + ", " + GA_RESULT_ALIAS + ".NAME AS GA_NAME\r\n";

                        if (mmCulture.IsInstTrans && gaClass.EnableInstanceTranslation)
                        {
                            // When the attribute Name is translatable, its culture column comes
                            // along as GA_ plus the tech name plus _TR, for example GA_NAME_TR. It
                            // is remembered so the wrapper aggregates it too.
                            var prop = gaClass.GlobalProperties.Find("Name");
                            if (prop.IsTranslatable)
                            {
                                sql = sql + ", " + GA_RESULT_ALIAS + "." + prop.TechName + trColSuffix+ " AS GA_" + prop.TechName + trColSuffix + "\r\n";
                                nameFieldGroup = "GA_" + prop.TechName + trColSuffix;
                            }

                        }
                    }

                    if (bHasIndicators)
                    {
                        // Indicator columns carry an I_ prefix. I_SEMANTICVALUE_TR is the
                        // translated or raw label from the indicator object.
                        sql = sql + ", " + INDICATORS_RESULT_ALIAS + ".INDICATOR"+ refColSuffix + " AS I_REFSTR"+ refColSuffix+ " \r\n";
                        sql = sql + ", " + INDICATORS_RESULT_ALIAS + ".COMBINED_IT_NAME AS I_COMBINED_IT_NAME \r\n";
                        sql = sql + ", " + INDICATORS_RESULT_ALIAS + ".SEMANTICVALUE AS I_SEMANTICVALUE \r\n";
                        sql = sql + ", " + INDICATORS_RESULT_ALIAS + ".SEMANTICVALUE"+ trColSuffix+ " AS I_SEMANTICVALUE"+ trColSuffix + " \r\n";

                    }


                    // Role columns are the role type name, the raw responsible references and
                    // their display texts, each as one aggregated row per role type from the role
                    // object.
                    if (bHasRoles)
                    {
                        sql = sql + ", " + ROLES_RESULT_ALIAS + ".ROLENAME \r\n";
                        sql = sql + ", " + ROLES_RESULT_ALIAS + ".RESPONSIBLE"+ refColSuffix + " \r\n";
                        sql = sql + ", " + ROLES_RESULT_ALIAS + ".RESPONSIBLE \r\n";

                    }
                    // The inner query is complete here except for WHERE, ORDER BY and paging.
                    // Where these go depends on whether grouping follows.
                    sql = sql +joins;
                    string aggGroupStr = "";
                    // Qualifies each grouped column with the wrapper alias, for example
                    // TMP_GROUPPED.REFSTR_REF,TMP_GROUPPED.REFSTR,TMP_GROUPPED.INST_STEREOTYPE.
                    // The same string serves as the select list and as the GROUP BY.
                    foreach (var s in aggGroup)
                    {
                        if (!string.IsNullOrEmpty(aggGroupStr))
                        {
                            aggGroupStr =aggGroupStr+ ",";
                        }
                        aggGroupStr = aggGroupStr + GROUPPED_RESULT_ALIAS + "." + s;
                    }

                    // Aggregate columns are added only when a join was requested. Joins can return
                    // several rows per main row, and grouping folds them back into one.
                    string selectAgg = "";


                    if (bHasRoles)
                    {
                        // Each STRING_AGG merges the joined values of one main row using
                        // MULTIVALUESEP. Without WITHIN GROUP, SQL Server does not fix the order
                        // of the values within a row.
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.ROLENAME as nvarchar(MAX)),'{MULTIVALUESEP}') AS R_ROLENAME\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.RESPONSIBLE_REF as nvarchar(MAX)),'{MULTIVALUESEP}') AS R_RESPONSIBLE_REF\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.RESPONSIBLE as nvarchar(MAX)),'{MULTIVALUESEP}') AS R_RESPONSIBLE\r\n";

                    }
                    if (bHasIndicators)
                    {
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.I_REFSTR{refColSuffix} as nvarchar(MAX)),'{MULTIVALUESEP}') AS I_REFSTR{refColSuffix}\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.I_COMBINED_IT_NAME as nvarchar(MAX)),'{MULTIVALUESEP}') AS I_COMBINED_IT_NAME\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.I_SEMANTICVALUE as nvarchar(MAX)),'{MULTIVALUESEP}') AS I_SEMANTICVALUE\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.I_SEMANTICVALUE{trColSuffix} as nvarchar(MAX)),'{MULTIVALUESEP}') AS I_SEMANTICVALUE{trColSuffix}\r\n";

                    }

                    if (bHasGa)
                    {
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.GA_REFSTR{refColSuffix} as nvarchar(MAX)),'{MULTIVALUESEP}') AS GA_REFSTR{refColSuffix}\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.GA_A_VALUE as nvarchar(MAX)),'{MULTIVALUESEP}') AS GA_A_VALUE\r\n";
                        selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.GA_NAME as nvarchar(MAX)),'{MULTIVALUESEP}') AS GA_NAME\r\n";

                        if (!string.IsNullOrEmpty(nameFieldGroup))
                        {
                            selectAgg = selectAgg + $", STRING_AGG(CAST({GROUPPED_RESULT_ALIAS}.{nameFieldGroup} as nvarchar(MAX)),'{MULTIVALUESEP}') AS {nameFieldGroup}\r\n";

                        }
                    }


                    if (!string.IsNullOrEmpty(selectAgg))
                    {
                        // The wrapper selects from the inner query as TMP_GROUPPED, applies WHERE
                        // to its rows before grouping, and groups by the main columns.
                        selectAgg = "SELECT " + aggGroupStr + "\r\n" + selectAgg;
                        selectAgg = selectAgg + $"FROM ({sql}) {GROUPPED_RESULT_ALIAS}\r\n";
                        // Only the grouped alias is supplied, so {0} placeholders in WHERE refer
                        // to TMP_GROUPPED.
                        selectAgg = selectAgg + string.Format(where, GROUPPED_RESULT_ALIAS);

                        selectAgg = selectAgg + "GROUP BY " + aggGroupStr + "\r\n";
                        // Sorting is bound to the grouped alias as well.
                        sortBy = string.Format(sortBy, GROUPPED_RESULT_ALIAS);
                        selectAgg =  selectAgg +sortBy;
                        if (!string.IsNullOrEmpty(takeSkip))
                        {
                            // OFFSET/FETCH requires an ORDER BY, so paging without a sort orders
                            // by REFSTR_REF.
                            if (string.IsNullOrEmpty(sortBy))
                            {
                                selectAgg =selectAgg+("ORDER BY "+GROUPPED_RESULT_ALIAS +".REFSTR_REF COLLATE Latin1_General_CS_AS\r\n");
                            }
                            selectAgg = selectAgg + takeSkip;
                        }
                        sql = selectAgg;
                    }
                    else
                    {
                        // Without joins no grouping is needed. WHERE and ORDER BY are appended to
                        // the inner query, with all four aliases supplied for the placeholders.
                        sql = sql + string.Format(where, MAIN_DATA_RESULT_ALIAS, INDICATORS_RESULT_ALIAS, ROLES_RESULT_ALIAS, GA_RESULT_ALIAS);
                        sortBy = string.Format(sortBy, MAIN_DATA_RESULT_ALIAS, INDICATORS_RESULT_ALIAS, ROLES_RESULT_ALIAS, GA_RESULT_ALIAS);
                        sql = sql + sortBy;
                        if (string.IsNullOrEmpty(sortBy) && !string.IsNullOrEmpty(takeSkip))
                        {
                            sql = sql + ("ORDER BY "+ MAIN_DATA_RESULT_ALIAS +".REFSTR" + refColSuffix + " COLLATE Latin1_General_CS_AS\r\n");
                        }
                        sql = sql + takeSkip;
                    }
                }
                return ms.GetDataSetSql(sql);
            }
            catch (Exception ex)
            {

                // Any failure ends here, from unusable filter values to SQL errors. Callers
                // receive null instead of an exception.
                LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                return null;
            }



        }

        /// <summary>
        /// Returns the filter as native SQL when it is a select statement, allowing a leading WITH,
        /// and empty text otherwise. AQL is first translated by its parser; plain SQL is checked as
        /// given.
        /// </summary>
        public string GetNativeSqlQuery(AlfaModelSource ms, string query)
        {
            var result = query;
            if (AlfaSqlParser.IsAQL(query))
            {
                var sql = AlfaSqlParser.GetParser(query, ms).CreateQuery(query);

                // Default sorting is switched off so the generated SQL carries no ORDER BY.
                // Otherwise GetDataSet would discard the whole filter.
                sql.SortByDefault = false;
             


                result = sql.GetSqlText();
            }



            if (NativeSqlParser.IsSelectStatement(result, ms, new List<string>() {"WITH"}))
            {
                return result;
            }

            return "";

        }
        /// <summary>
        /// Generates the main objects for every class that a data workbench points at, for each
        /// culture. The class name is the part before a colon, so Project:Internal uses class
        /// Project. Names that resolve to no class are skipped, and a class shared by several
        /// workbenches is generated only once per culture.
        /// </summary>
        public void CreateDataTableMainObjectsByViewScheme(ref AlfaStrArray errors)
        {
            bool bfunc = bUseFunctions;
            List<string> names = new List<string>();
            foreach (var dw in ms.DataWorkbenchManager.DataWorkbenches)
            {
                var parts = new AlfaStrArray(dw.ClassName, ":");
                string name = parts[0];
                AlfaClass aClass = ms.FindClassByName(name);
                if (aClass != null)
                {
                    if (!names.Contains(aClass.Name))
                    {
                        names.Add(aClass.Name);
                        foreach (var culture in ms.MultiCultureManager.MMCultures)
                        {
                            CreateDataTableMainObjectByViewScheme(aClass, culture, ref errors, bfunc);
                        }
                    }
                }
            }
        }

        private void AddFunctionSelectFieldForRefByViewScheme(ref string selectProps, ref string from, AlfaClass aClass, AlfaProperty aProp, AlfaMMCulture mmCulture, bool bIsMainRef = false, bool bRole = false)
        {
            var aPropsToInclude = new AlfaPropertyArray();
            if (aProp != null)
            {
                aPropsToInclude.Add(aProp);
            }
            else
            {
                // The row itself has no property, so a temporary reference property typed to the
                // class lets GetViewSchemes decide whether view schemes matter for it.
                AlfaProperty prop = new AlfaProperty();
                prop.Type = AlfaValueType.Reference;
                prop.TypeInfo = new AlfaStrArray(aClass.Name);
                aPropsToInclude.Add(prop);
            }
            AlfaViewSchemeArray viewSchemes = GetViewSchemes(ms, aClass, aPropsToInclude);
            // A real reference keeps its raw value as the _REF column. In role selects this value
            // is aggregated with CR LF, because the role query is grouped by role type and object.
            if (!bIsMainRef)
            {
                if (bRole)
                {
                    selectProps = selectProps + $", STRING_AGG(C.{aProp.TechName}, CHAR(13) + CHAR(10)) AS {aProp.TechName}{refColSuffix}\r\n";

                }
                else
                {
                    selectProps = selectProps + $", C.{aProp.TechName} AS {aProp.TechName}{refColSuffix}\r\n";
                }
            }
            AlfaStrArray typeInfos = new AlfaStrArray();
            if (aProp != null)
            {
                typeInfos = aProp.TypeInfo;
            }
            else
            {
                typeInfos.Add(aClass.Name);
            }

            string propImageName = "";
            if (bIsMainRef)
            {
                propImageName = GetPropAlias(aClass, "REFSTR");
            }
            else
            {
                propImageName = GetPropAlias(aClass, aProp);
            }
            string concats = "";
            foreach (var typeInfoProp in typeInfos)
            {
                AlfaClass aTypeInfoClass = ms.FindClassByName(typeInfoProp);
                if (aTypeInfoClass != null)
                {
                    string aliasPostfix = "";
                    if (bIsMainRef)
                    {
                        aliasPostfix = "C";
                    }
                    else
                    {
                        aliasPostfix = GetPropTypeInfoAlias(aProp, aTypeInfoClass);
                    }

                    Dictionary<string, AlfaClassSettings> classStereotypeConfig = GetClassStereotypeConfig(viewSchemes, aTypeInfoClass);


                    foreach (var aKey in classStereotypeConfig.Keys)
                    {
                        (string stereotypeString, string imageProps, string viewSchemeName) = GetConfigFromClassStereotypeConfigDict(classStereotypeConfig, aKey);
                        // Configurations without image properties add no branch.
                        if (!string.IsNullOrEmpty(imageProps))
                        {
                            string stereotypeWhere = "";
                            // Stereotyped classes get one branch per stereotype. A configuration
                            // on the plain class name applies to rows whose stereotype is NULL.
                            if (aTypeInfoClass.HasStereotypes)
                            {
                                string op = "='" + stereotypeString + "'";
                                if (string.IsNullOrEmpty(stereotypeString))
                                {
                                    op = "IS NULL";
                                }

                                stereotypeWhere = $"AND {aliasPostfix}.STEREOTYPE {op} ";
                            }

                            // For property OWNER to class PERSON in scheme Standard with image
                            // FirstName,LastName, this writes WHEN OWNER_PERSON.REFSTR IS NOT NULL
                            // AND @VIEW_SCHEME_NAME = 'Standard' THEN COALESCE(CONCAT_WS('
                            // ',OWNER_PERSON.FIRSTNAME,OWNER_PERSON.LASTNAME),''). The REFSTR test
                            // lets only the joined class that actually matched supply the text
                            // when a reference has several target classes.
                            concats = concats + $"WHEN {aliasPostfix}.REFSTR IS NOT NULL {stereotypeWhere} AND {PARAM_VIEWSCHEMENAME} = '{viewSchemeName}' THEN {ConcatImageProps(imageProps, aTypeInfoClass, mmCulture, aliasPostfix)} \r\n";
                        }
                    }

                    // Target classes are joined only for real references; for the row itself the
                    // branches read the main table directly.
                    if (!bIsMainRef)
                    {
                        from = from + $"LEFT OUTER JOIN {aTypeInfoClass.TechName} {aliasPostfix} ON {aliasPostfix}.REFSTR = C.{aProp.TechName}\r\n";
                    }
                }

            }

            if (!string.IsNullOrEmpty(concats))
            {
                if (bRole)
                {
                    // Role objects aggregate the display texts of all responsibles in a group with
                    // CR LF, in the same way as their reference strings.
                    selectProps = selectProps + $", STRING_AGG(CASE {concats} END, CHAR(13) + CHAR(10)) AS {propImageName} ";
                }
                else
                {
                    selectProps = selectProps + ", CASE " + concats + " END AS " + propImageName;
                }
            }
            else
            {
                // With no configured image properties or no view schemes, the alias is still
                // emitted, so the column is always present.
                selectProps = selectProps + ", NULL AS " + propImageName;

            }
        }

        /// <summary>
        /// Collects display settings for a class and each of its stereotypes, per view scheme,
        /// skipping null settings. Keys carry the scheme after ___. Class Person with stereotype
        /// Employee and scheme Standard gives Person___Standard and Person:Employee___Standard.
        /// GetConfigFromClassStereotypeConfigDict splits the keys again.
        /// </summary>
        private Dictionary<string, AlfaClassSettings> GetClassStereotypeConfig(AlfaViewSchemeArray viewSchemes, AlfaClass aClass)
        {
            Dictionary<string, AlfaClassSettings> classStereotypeConfig = new Dictionary<string, AlfaClassSettings>();
            foreach (AlfaViewScheme aViewScheme in viewSchemes)
            {
                AlfaClassSettings classConfig = ms.Solution.GetClassSettings(aViewScheme, aClass.Name);
                if (classConfig != null)
                {
                    classStereotypeConfig[aClass.Name + "___" + aViewScheme.Name] = classConfig;
                }

                foreach (AlfaStereotype aStereotype in aClass.Stereotypes)
                {
                    string classAndStereotpeName = aClass.Name + ":" + aStereotype.Name + "___" + aViewScheme.Name;
                    classConfig = ms.Solution.GetClassSettings(aViewScheme, classAndStereotpeName);
                    if (classConfig != null)
                    {
                        classStereotypeConfig[classAndStereotpeName] = classConfig;
                    }
                }
            }

            return classStereotypeConfig;
        }

        /// <summary>
        /// Splits a key from GetClassStereotypeConfig into stereotype, scheme name and that entry's
        /// image properties. Person:Employee___Standard gives Employee and Standard;
        /// Person___Standard gives an empty stereotype.
        /// </summary>
        private (string stereotypeString, string imageProps, string viewSchemeName) GetConfigFromClassStereotypeConfigDict(Dictionary<string, AlfaClassSettings> classStereotypeConfig, string aKey)
        {
            string stereotypeString = "";
            AlfaStrArray parts = new AlfaStrArray(aKey, "___");
            string classKeyName = parts[0];
            string viewSchemeNameName = "";
            if (parts.Count > 1)
            {
                viewSchemeNameName = parts[1];
            }

            AlfaStrArray parts1 = new AlfaStrArray(classKeyName, ":");

            if (parts1.Count > 1)
            {
                stereotypeString = parts1[1];
            }
            // Rebuilds the key from its two parts to fetch the settings. A missing entry leaves
            // imageProps empty.
            classStereotypeConfig.TryGetValue(classKeyName+"___"+ viewSchemeNameName, out var classConfig);
            string imageProps = "";
            if (classConfig != null)
            {
                imageProps = classConfig.ImageProperties;
            }

            return (stereotypeString: stereotypeString, imageProps: imageProps, viewSchemeName: viewSchemeNameName);
        }

        /// <summary>
        /// Adds two columns to a view select for a reference array, or for a shadow property's
        /// single reference on the other side. One holds the display texts of the related rows and
        /// the other their reference strings, each joined with CR LF. Every class and stereotype
        /// configuration of the single view scheme adds a correlated subquery; the subqueries are
        /// combined with UNION ALL and then aggregated. If the property does not qualify or nothing
        /// is configured, both columns are NULL.
        /// </summary>
        private void AddViewSelectFieldForRefArrayByViewScheme(ref string selectProps, AlfaClass aClass, AlfaProperty aProp, AlfaMMCulture mmCulture, AlfaViewScheme aViewScheme, string shadowPropTechName = "")
        {

            // For a shadow property, the columns are named after the property on the main class,
            // not after the back reference used to find the rows.
            string aliasPrefix = aProp.TechName;
            if (!string.IsNullOrEmpty(shadowPropTechName))
            {
                aliasPrefix = shadowPropTechName;
            }

            string concats = "";
            string concatsIds = "";
            // Because && binds tighter than ||, a reference array is expanded only when
            // HasRefSupport is set, while a single Reference is expanded regardless.
            if (aProp.HasRefSupport && aProp.Type == AlfaValueType.ReferenceArray || aProp.Type == AlfaValueType.Reference)
            {
                foreach (string typeInfoProp in aProp.TypeInfo)
                {
                    AlfaClass typeInfoClass = ms.FindClassByName(typeInfoProp);
                    if (typeInfoClass != null)
                    {
                        

                       AlfaViewSchemeArray viewSchemes = new AlfaViewSchemeArray();
                        viewSchemes.Add(aViewScheme);
                        Dictionary<string, AlfaClassSettings> classStereotypeConfig = GetClassStereotypeConfig(viewSchemes, typeInfoClass);


                        foreach (var aKey in classStereotypeConfig.Keys)
                        {
                            (string stereotypeString, string imageProps, string viewSchemeName) = GetConfigFromClassStereotypeConfigDict(classStereotypeConfig, aKey);

                            // Unlike the single-reference helpers, a configuration without image
                            // properties still adds a subquery; its display value is the literal
                            // ''.
                            string imageWhere = ConcatImageProps(imageProps, typeInfoClass, mmCulture);

                            if (!string.IsNullOrEmpty(concats))
                            {
                                concats = concats + "UNION ALL \r\n";
                                concatsIds = concatsIds + "UNION ALL \r\n";
                            }
                            string stereotypeWhere = "";
                            if (typeInfoClass.HasStereotypes)
                            {
                                string op = "='" + stereotypeString + "'";
                                if (string.IsNullOrEmpty(stereotypeString))
                                {
                                    op = "IS NULL";
                                }
                                stereotypeWhere = $" AND {typeInfoClass.TechName}.STEREOTYPE {op} ";

                            }

                            // Array members are found through RELATIONS rows whose FROMREF is the
                            // current row and whose PROPERTY is the property name. The target
                            // class rows are then matched by TOREF.
                            if (aProp.Type == AlfaValueType.ReferenceArray)
                            {
                                concats = concats + $"SELECT {imageWhere} AS IMAGE \r\n" +
                                $"\tFROM {typeInfoClass.TechName} INNER JOIN RELATIONS ON {typeInfoClass.TechName}.REFSTR = RELATIONS.TOREF \r\n" +
                                $"\tWHERE RELATIONS.PROPERTY = '{aProp.Name}' AND RELATIONS.FROMREF=C.REFSTR\r\n";
                                concats = concats + stereotypeWhere + " \r\n";
                                concatsIds = concatsIds + $"SELECT {typeInfoClass.TechName}.REFSTR \r\n" +
                                    $"\tFROM {typeInfoClass.TechName} INNER JOIN RELATIONS ON {typeInfoClass.TechName}.REFSTR = RELATIONS.TOREF \r\n" +
                                    $"\tWHERE RELATIONS.PROPERTY = '{aProp.Name}' AND RELATIONS.FROMREF=C.REFSTR\r\n";

                                concatsIds = concatsIds + stereotypeWhere + " \r\n";
                            }
                            else
                            {
                                concats = concats + $"SELECT {imageWhere} AS IMAGE \r\n" +
                                                              $"\tFROM {typeInfoClass.TechName} WHERE {typeInfoClass.TechName}.REFSTR = C.REFSTR \r\n";
                                concats = concats + stereotypeWhere + " \r\n";


                                concatsIds = concatsIds + $"SELECT {typeInfoClass.TechName}.REFSTR \r\n" +
                                              $"\tFROM {typeInfoClass.TechName} WHERE {typeInfoClass.TechName}.REFSTR = C.REFSTR\r\n";
                                concatsIds = concatsIds + stereotypeWhere + " \r\n";

                            }
                        }
                    }

                }
                // WITHIN GROUP sorts the texts and the references alphabetically, each on its own
                // values, so the two columns need not line up position by position.
                string selectConcats = "SELECT STRING_AGG(COALESCE(TMP.IMAGE,'') , CHAR(13) + CHAR(10)) WITHIN GROUP ( ORDER BY TMP.IMAGE ) FROM \r\n";
                string selectConcatsIds = "SELECT STRING_AGG(TMP.REFSTR , CHAR(13) + CHAR(10)) WITHIN GROUP ( ORDER BY TMP.REFSTR ) FROM \r\n";
                if (!string.IsNullOrEmpty(concats))
                {
                    concats = "(\r\n" + concats + "\r\n) TMP \r\n";
                    selectConcats = selectConcats + concats;

                    concatsIds = "(\r\n" + concatsIds + "\r\n) TMP \r\n";
                    selectConcatsIds = selectConcatsIds + concatsIds;


                }
                else
                {
                    // No subquery was built, so both columns become NULL literals.
                    selectConcats = "NULL";
                    selectConcatsIds = "NULL";

                }

                // The display column takes the alias and the reference column takes the alias plus
                // _REF, the same pair GetDataSet reads for reference arrays.
                selectProps = selectProps + $", ({selectConcats}) AS {aliasPrefix}\r\n ";
                selectProps = selectProps + $", ({selectConcatsIds}) AS {aliasPrefix}{refColSuffix}\r\n";

            }
            else
            {
                selectProps = selectProps + $", NULL AS {aliasPrefix}\r\n ";
                selectProps = selectProps + $", NULL AS {aliasPrefix}{refColSuffix}\r\n";
            }

        }

        /// <summary>
        /// View counterpart of AddFunctionSelectFieldForRefByViewScheme for one fixed view scheme.
        /// The CASE branches carry no scheme test and nothing is aggregated, because each view is
        /// generated for one scheme.
        /// </summary>
        private void AddViewSelectFieldForRefByViewScheme(ref string selectProps, ref string from, AlfaClass aClass, AlfaProperty aProp, AlfaMMCulture mmCulture, AlfaViewScheme aViewScheme, bool bIsMainRef = false)
        {
            var aPropsToInclude = new AlfaPropertyArray();
            if (aProp != null)
            {
                aPropsToInclude.Add(aProp);
            }
            else
            {
                AlfaProperty prop = new AlfaProperty();
                prop.Type = AlfaValueType.Reference;
                prop.TypeInfo = new AlfaStrArray(aClass.Name);
                aPropsToInclude.Add(prop);
            }
            // For the row itself no _REF column is added here, because the select already starts
            // with REFSTR_REF.
            if (!bIsMainRef)
            {
                selectProps = selectProps + $", C.{aProp.TechName} AS {aProp.TechName}{refColSuffix}\r\n";
            }
            
            AlfaStrArray typeInfos = new AlfaStrArray();
            if (aProp != null)
            {
                typeInfos = aProp.TypeInfo;
            }
            else
            {
                typeInfos.Add(aClass.Name);
            }

            string propImageName = "";
            if (bIsMainRef)
            {
                propImageName = GetPropAlias(aClass, "REFSTR");
            }
            else
            {
                propImageName = GetPropAlias(aClass, aProp);
            }


            string concats = "";
            foreach (var typeInfoProp in typeInfos)
            {
                
                AlfaClass aTypeInfoClass = ms.FindClassByName(typeInfoProp);
                if (aTypeInfoClass != null)
                {
                    string aliasPostfix = "";
                    if (bIsMainRef)
                    {
                        aliasPostfix = "C";
                    }
                    else
                    {
                        aliasPostfix = GetPropTypeInfoAlias(aProp, aTypeInfoClass);
                    }

                    
                    // Only the view's own scheme is looked at, so the settings of other schemes
                    // never reach this view.
                    AlfaViewSchemeArray viewSchemes = new AlfaViewSchemeArray();
                    viewSchemes.Add(aViewScheme);
                    Dictionary<string, AlfaClassSettings> classStereotypeConfig = GetClassStereotypeConfig(viewSchemes, aTypeInfoClass);


                    foreach (var aKey in classStereotypeConfig.Keys)
                    {
                        (string stereotypeString, string imageProps, string viewSchemeName) = GetConfigFromClassStereotypeConfigDict(classStereotypeConfig, aKey);
                        if (!string.IsNullOrEmpty(imageProps))
                        {
                            string stereotypeWhere = "";
                            if (aTypeInfoClass.HasStereotypes)
                            {
                                string op = "='" + stereotypeString + "'";
                                if (string.IsNullOrEmpty(stereotypeString))
                                {
                                    op = "IS NULL";
                                }

                                stereotypeWhere = $"AND {aliasPostfix}.STEREOTYPE {op} ";
                            }

                            concats = concats + $"WHEN {aliasPostfix}.REFSTR IS NOT NULL {stereotypeWhere} THEN {ConcatImageProps(imageProps, aTypeInfoClass, mmCulture, aliasPostfix)} \r\n";
                        }
                    }

                    if (!bIsMainRef)
                    {
                        from = from + $"LEFT OUTER JOIN {aTypeInfoClass.TechName} {aliasPostfix} ON {aliasPostfix}.REFSTR = C.{aProp.TechName}\r\n";

                    }
                }

            }

            if (!string.IsNullOrEmpty(concats))
            {
                selectProps = selectProps + ", CASE " + concats + " END AS " + propImageName;
            }
            else
            {
                selectProps = selectProps + ", NULL AS " + propImageName;

            }
        }

        private void AddFunctionSelectFieldForRefArrayByViewScheme(ref string selectProps, AlfaClass aClass, AlfaProperty aProp, AlfaMMCulture mmCulture, string shadowPropTechName = "")
        {

            var aPropsToInclude = new AlfaPropertyArray();
            if (aProp != null)
            {
                aPropsToInclude.Add(aProp);
            }

            // The view schemes come from the class and property passed in; for a shadow property
            // these are the target class and its back reference.
            AlfaViewSchemeArray viewSchemes = GetViewSchemes(ms, aClass, aPropsToInclude);
            string aliasPrefix = aProp.TechName;
            if (!string.IsNullOrEmpty(shadowPropTechName))
            {
                aliasPrefix = shadowPropTechName;
            }

            string concats = "";
            string concatsIds = "";
            if (aProp.HasRefSupport && aProp.Type == AlfaValueType.ReferenceArray || aProp.Type == AlfaValueType.Reference)
            {
                foreach (string typeInfoProp in aProp.TypeInfo)
                {
                    AlfaClass typeInfoClass = ms.FindClassByName(typeInfoProp);
                    if (typeInfoClass != null)
                    {

                        Dictionary<string, AlfaClassSettings> classStereotypeConfigFull = GetClassStereotypeConfig(viewSchemes, typeInfoClass);


                        foreach (var aKey in classStereotypeConfigFull.Keys)
                        {
                            (string stereotypeString, string imageProps, string viewSchemeName) = GetConfigFromClassStereotypeConfigDict(classStereotypeConfigFull, aKey);

                            string imageWhere = ConcatImageProps(imageProps, typeInfoClass,mmCulture);

                            if (!string.IsNullOrEmpty(concats))
                            {
                                concats = concats + "UNION ALL \r\n";
                                concatsIds = concatsIds + "UNION ALL \r\n";
                            }
                            string stereotype_plus = "";
                            if (typeInfoClass.HasStereotypes)
                            {
                                string op = "='" + stereotypeString + "'";
                                if (string.IsNullOrEmpty(stereotypeString))
                                {
                                    op = "IS NULL";
                                }
                                // Ends with AND so it chains into the scheme test, giving for
                                // example AND PERSON.STEREOTYPE ='Employee' AND @VIEW_SCHEME_NAME
                                // = 'Standard'. Without stereotypes only the scheme test remains.
                                stereotype_plus = typeInfoClass.TechName + ".STEREOTYPE " + op + " AND ";

                            }

                            if (aProp.Type == AlfaValueType.ReferenceArray)
                            {
                                concats = concats + $"SELECT {imageWhere} AS IMAGE \r\n" +
                                $"\tFROM {typeInfoClass.TechName} INNER JOIN RELATIONS ON {typeInfoClass.TechName}.REFSTR = RELATIONS.TOREF \r\n" +
                                $"\tWHERE RELATIONS.PROPERTY = '{aProp.Name}' AND RELATIONS.FROMREF=C.REFSTR\r\n";
                                concats = concats + $"AND {stereotype_plus} {PARAM_VIEWSCHEMENAME} = '{viewSchemeName}'\r\n";
                                concatsIds = concatsIds + $"SELECT {typeInfoClass.TechName}.REFSTR \r\n" +
                                    $"\tFROM {typeInfoClass.TechName} INNER JOIN RELATIONS ON {typeInfoClass.TechName}.REFSTR = RELATIONS.TOREF \r\n" +
                                    $"\tWHERE RELATIONS.PROPERTY = '{aProp.Name}' AND RELATIONS.FROMREF=C.REFSTR\r\n";

                                concatsIds = concatsIds + $"AND {stereotype_plus} {PARAM_VIEWSCHEMENAME} = '{viewSchemeName}'\r\n";
                            }
                            else
                            {
                                concats = concats + $"SELECT {imageWhere} AS IMAGE \r\n" +
                                                              $"\tFROM {typeInfoClass.TechName} WHERE {typeInfoClass.TechName}.REFSTR = C.REFSTR \r\n";
                                concats = concats +$"AND {stereotype_plus} {PARAM_VIEWSCHEMENAME} = '{viewSchemeName}'\r\n";


                                concatsIds = concatsIds + $"SELECT {typeInfoClass.TechName}.REFSTR \r\n" +
                                              $"\tFROM {typeInfoClass.TechName} WHERE {typeInfoClass.TechName}.REFSTR = C.REFSTR\r\n";
                                concatsIds = concatsIds +$"AND {stereotype_plus} {PARAM_VIEWSCHEMENAME} = '{viewSchemeName}'\r\n";

                            }
                        }
                    }

                }
                string selectConcats = "SELECT STRING_AGG(COALESCE(TMP.IMAGE,'') , CHAR(13) + CHAR(10)) WITHIN GROUP ( ORDER BY TMP.IMAGE ) FROM \r\n";
                string selectConcatsIds = "SELECT STRING_AGG(TMP.REFSTR , CHAR(13) + CHAR(10)) WITHIN GROUP ( ORDER BY TMP.REFSTR ) FROM \r\n";
                if (!string.IsNullOrEmpty(concats))
                {
                    concats = "(\r\n" + concats + "\r\n) TMP \r\n";
                    selectConcats = selectConcats + concats;

                    concatsIds = "(\r\n" + concatsIds + "\r\n) TMP \r\n";
                    selectConcatsIds = selectConcatsIds + concatsIds;


                }
                else
                {
                    selectConcats = "NULL";
                    selectConcatsIds = "NULL";

                }

                selectProps = selectProps + $", ({selectConcats}) AS {aliasPrefix}\r\n ";
                selectProps = selectProps + $", ({selectConcatsIds}) AS {aliasPrefix}{refColSuffix}\r\n";

            }
            else
            {
                selectProps = selectProps + $", NULL AS {aliasPrefix}\r\n ";
                selectProps = selectProps + $", NULL AS {aliasPrefix}{refColSuffix}\r\n";
            }

        }
        private string GetFunctionSelectByViewScheme(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaPropertyArray propsToInclude = null)
        {
            string from = " FROM " + aClass.TechName + " C \r\n";

            string select = "SELECT C.REFSTR AS REFSTR"+refColSuffix+", C.MANDATEMASK, C.ALFA_INSTID\r\n";

            // The row's own display text comes from the class's configured image properties, per
            // scheme, and is named REFSTR.
            AddFunctionSelectFieldForRefByViewScheme(ref select, ref from, aClass, null, mmCulture, true);

            // A null list and an empty list both mean all global properties.
            if (propsToInclude == null || propsToInclude.Count == 0)
            {
                propsToInclude = aClass.GlobalProperties;
            }

            foreach (var prop in propsToInclude)
            {
                if (prop.IsPersistent)
                {
                    switch (prop.Type)
                    {
                        case AlfaValueType.Reference:
                            {
                                AddFunctionSelectFieldForRefByViewScheme(ref select, ref from, aClass, prop, mmCulture);
                                // The reference columns are complete; continue skips the generic
                                // column emission after the switch.
                                continue;
                            }
                        case AlfaValueType.ReferenceArray:
                            {
                                // A shadow array is stored on the target side. The first target
                                // class that has the back-referenced property supplies the rows
                                // and the loop stops there; target classes without it add NULL
                                // columns.
                                if (prop.IsShadow)
                                {
                                    if (!string.IsNullOrEmpty(prop.BackReference))
                                    {
                                        foreach (string typeInfoProp in prop.TypeInfo)
                                        {
                                            AlfaClass typeInfoClass = ms.FindClassByName(typeInfoProp);
                                            if (typeInfoClass != null)
                                            {
                                                var aProp = typeInfoClass.GlobalProperties.Find(prop.BackReference);
                                                if (aProp == null)
                                                {
                                                    select = select + ", NULL AS " + prop.TechName + "\r\n ";
                                                    select = select + ", NULL AS " + prop.TechName + refColSuffix + "\r\n";
                                                }
                                                else
                                                {
                                                    AddFunctionSelectFieldForRefArrayByViewScheme(ref select, typeInfoClass, aProp, mmCulture, prop.TechName);
                                                    // This break leaves the loop over target classes,
                                                    // not the switch. The continue below then skips the
                                                    // generic emission.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        select = select + ", NULL AS " + prop.TechName + "\r\n ";
                                        select = select + ", NULL AS " + prop.TechName  + refColSuffix+ "\r\n";

                                    }

                                }
                                else
                                {
                                    AddFunctionSelectFieldForRefArrayByViewScheme(ref select, aClass, prop, mmCulture);

                                }
                                continue;
                            }


                        case AlfaValueType.String:
                            {
                                // Under an instance-translated culture, enum-valued strings and a
                                // property named Status are translated through the metamodel
                                // vocabulary. The translation comes out as _TR and the stored
                                // value stays unchanged under its own name.
                                if (!string.IsNullOrEmpty(prop.EnumInfo) && mmCulture.IsInstTrans || (prop.Name == "Status" && mmCulture.IsInstTrans))
                                {
                                    select = select + $", {prop.TechName}_VOC.TRANSLATION AS {prop.TechName}{trColSuffix}";
                                    select = select + ", C." + prop.TechName + " AS " + prop.TechName;
                                    // The vocabulary join compares the original text
                                    // case-sensitively, so an entry translates only values spelled
                                    // with exactly the same case.
                                    from = from + $"LEFT OUTER JOIN ALFA_VOCABULARIES {prop.TechName}_VOC ON {prop.TechName}_VOC.ORIGINAL = C.{prop.TechName} COLLATE Latin1_General_CS_AS AND {prop.TechName}_VOC.SOURCE = 'METAMODEL' AND {prop.TechName}_VOC.CULTURE = {mmCulture.BaseCulture}\r\n";

                                    continue;
                                }
                                // Other strings leave the switch and fall through to the
                                // translated or plain handling below.
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                 

                    // Translatable strings and texts, under an instance-translated culture on a
                    // class with translation enabled, give the culture column as _TR plus the base
                    // column, and the same pair for rich text.
                    if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text)
                    {
                        if (mmCulture.IsInstTrans && aClass.EnableInstanceTranslation && prop.IsTranslatable)
                        {
                            select += $", C.{prop.TechName}_{mmCulture.BaseCulture} AS {prop.TechName}{trColSuffix} \r\n";
                            select += $", C.{prop.TechName} AS {prop.TechName} \r\n";
                            if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                            {
                                select += $", C.{prop.TechName}{richTextColSuffix}{mmCulture.BaseCulture} AS {prop.TechName}{richTextColSuffix}{trColSuffix} \r\n";
                                select += $", C.{prop.TechName}{richTextColSuffix} AS {prop.TechName}{richTextColSuffix} \r\n";
                            }

                            continue;
                        }
                    }

                    select = select + ", C." + prop.TechName + "\r\n";
                    if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                    {
                        select = select + ", C." + prop.TechName + richTextColSuffix + "\r\n";
                    }
                }
            }

            return select + from;
        }
        /// <summary>
        /// Creates the main object of one class for one culture. As a function it is one object
        /// that takes the view scheme name. As views it is one view per scheme returned by
        /// GetViewSchemes, each with that scheme's display texts built in and the scheme stored as
        /// Configuration. A class without references to existing classes gets no view schemes and
        /// so no views. Errors are logged and reported together with the class name.
        /// </summary>
        public void CreateDataTableMainObjectByViewScheme(AlfaClass aClass, AlfaMMCulture mmCulture, ref AlfaStrArray errors, bool bCreateAsFunction)
        {

            try
            {
                DataTableObjectType type = DataTableObjectType.Function;
                string dropSql = "";
                string objectName = "";
                string viewScheme = "";
                if (bCreateAsFunction)
                {
                    viewScheme = PARAM_VIEWSCHEMENAME;
                    objectName = GetFcName(aClass.TechName, mmCulture);
                    // The VARCHAR(512) parameter receives the scheme name from GetDataSet and is
                    // compared in every scheme-dependent expression of the body.
                    dropSql = "CREATE OR ALTER FUNCTION " + objectName + " \r\n";
                    dropSql = dropSql + "(" + PARAM_VIEWSCHEMENAME + " VARCHAR(512)) \r\n";
                    dropSql += "RETURNS TABLE AS \r\n";
                    dropSql += "RETURN \r\n";

                    var sqlSelect = GetFunctionSelectByViewScheme(aClass, mmCulture);

                    dropSql = dropSql + sqlSelect + " \r\n";

                    ms.ExecuteNativeSqlDirect(dropSql);
                    var inst = GetInstance(objectName);
                    inst.PutValue("Name", objectName);
                    inst.PutValue("Type", type.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", aClass.Name);
                }
                else
                {
                    // The schemes come from all of the class's global properties, so the class has
                    // one view per model view scheme or none at all.
                    var viewSchemes = GetViewSchemes(ms, aClass);
                    foreach (var viewScheme1 in viewSchemes)
                    {
                        type = DataTableObjectType.View;
                        objectName = GetViewName(aClass.TechName, mmCulture, viewScheme1.Name);
                        viewScheme = viewScheme1.Name;
                        dropSql = "CREATE OR ALTER VIEW " + objectName + " AS \r\n";
                        var sqlSelect = GetViewSelectByViewScheme(aClass, mmCulture, viewScheme1);
                        dropSql = dropSql + sqlSelect + " \r\n";

                        ms.ExecuteNativeSqlDirect(dropSql);
                        var inst = GetInstance(objectName);
                        inst.PutValue("Name", objectName);
                        inst.PutValue("Type", type.ToString());
                        // An empty scheme name leaves Configuration unset.
                        if (!string.IsNullOrEmpty(viewScheme))
                        {
                            inst.PutValue("Configuration", viewScheme);
                        }
                        inst.PutValue("Culture", mmCulture.BaseCulture);
                        inst.PutValue("ClassName", aClass.Name);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                if (errors != null)
                {
                    errors.Add(string.Format("Create Data Table Object by View Scheme for {0}:{1}", aClass.Name, ex.Message));
                }
            }

        }

        /// <summary>
        /// Select body of a main view for one scheme. It has the same structure as the function
        /// body but folds translations into the base column name. Translatable strings and texts
        /// read COALESCE of the culture and base columns; enum and Status strings read COALESCE of
        /// the vocabulary translation and the stored value; so no _TR columns are produced. All
        /// global properties are included.
        /// </summary>
        private string GetViewSelectByViewScheme(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaViewScheme aViewScheme)
        {
            string from = " FROM " + aClass.TechName + " C \r\n";

            string select = "SELECT C.REFSTR AS REFSTR" + refColSuffix + ", C.MANDATEMASK, C.ALFA_INSTID\r\n";

            // The row's display text uses only this scheme's settings, with no parameter test.
            AddViewSelectFieldForRefByViewScheme(ref select, ref from, aClass, null, mmCulture, aViewScheme, true);
            foreach (var prop in aClass.GlobalProperties)
            {
                if (prop.IsPersistent)
                {
                    switch (prop.Type)
                    {
                        case AlfaValueType.Reference:
                            {
                                AddViewSelectFieldForRefByViewScheme(ref select, ref from, aClass, prop, mmCulture, aViewScheme);

                                continue;
                            }
                        case AlfaValueType.ReferenceArray:
                            {
                                if (prop.IsShadow)
                                {
                                    if (!string.IsNullOrEmpty(prop.BackReference))
                                    {
                                        foreach (string typeInfoProp in prop.TypeInfo)
                                        {
                                            AlfaClass typeInfoClass = ms.FindClassByName(typeInfoProp);
                                            if (typeInfoClass != null)
                                            {
                                                var aProp = typeInfoClass.GlobalProperties.Find(prop.BackReference);
                                                if (aProp == null)
                                                {
                                                    select = select + ", NULL AS " + prop.TechName + "\r\n ";
                                                    select = select + ", NULL AS " + prop.TechName + refColSuffix + "\r\n";
                                                }
                                                else
                                                {
                                                    AddViewSelectFieldForRefArrayByViewScheme(ref select, typeInfoClass, aProp, mmCulture, aViewScheme, prop.TechName);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        select = select + ", NULL AS " + prop.TechName + "\r\n ";
                                        select = select + ", NULL AS " + prop.TechName + refColSuffix + "\r\n";

                                    }

                                }
                                else
                                {
                                    AddViewSelectFieldForRefArrayByViewScheme(ref select, aClass, prop, mmCulture, aViewScheme);

                                }
                                continue;
                            }
                        case AlfaValueType.String:
                            {
                                if (!string.IsNullOrEmpty(prop.EnumInfo) && mmCulture.IsInstTrans || (prop.Name == "Status" && mmCulture.IsInstTrans))
                                {
                                    // Here the translation replaces the stored value under the
                                    // plain name instead of adding a _TR column.
                                    select =select+ $",COALESCE({prop.TechName}_VOC.TRANSLATION, C.{prop.TechName}) AS {prop.TechName}";
                                    from = from+ $"LEFT OUTER JOIN ALFA_VOCABULARIES {prop.TechName}_VOC ON {prop.TechName}_VOC.ORIGINAL = C.{prop.TechName} COLLATE Latin1_General_CS_AS AND {prop.TechName}_VOC.SOURCE = 'METAMODEL' AND {prop.TechName}_VOC.CULTURE = {mmCulture.BaseCulture}\r\n";

                                    continue;
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }

                    if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text)
                    {
                        if (mmCulture.IsInstTrans && aClass.EnableInstanceTranslation && prop.IsTranslatable)
                        {
                            // Falls back to the base column when the culture column is NULL.
                            select += $", COALESCE( C.{prop.TechName}_{mmCulture.BaseCulture},C.{prop.TechName}) AS {prop.TechName} \r\n";
                        }
                        else
                        {
                            select = select + ", C." + prop.TechName + "\r\n";
                        }
                    }
                    else
                    {
                        select = select + ", C." + prop.TechName + "\r\n";
                    }
             
                    if (prop.Type == AlfaValueType.Text && aClass.GetEffectiveHasRichText(prop))
                    {
                        select = select + ", C." + prop.TechName + richTextColSuffix + "\r\n";
                    }
                }
            }

            return select + from;
        }

        /// <summary>
        /// Returns all view schemes of the model when the given properties include a reference to
        /// an existing class, and an empty array otherwise. Results are cached per class and
        /// property names. The cached array itself is handed out, so callers must not change it.
        /// </summary>
        private AlfaViewSchemeArray GetViewSchemes(AlfaModelSource ms, AlfaClass aClass, AlfaPropertyArray propsToInclude = null)
        {

            if (propsToInclude == null)
            {
                propsToInclude = aClass.GlobalProperties;
            }

            string selectPropsStr = propsToInclude.Select(p => p.Name).ToList().ToCommaString();

            // Class name and property names are joined without a separator, so Role with
            // Responsible,ProposedResponsible gives RoleResponsible,ProposedResponsible.
            string hashKey = aClass.Name + selectPropsStr;

            AlfaViewSchemeArray res;
            if (viewSchemesPerClass.TryGetValue(hashKey, out res))
            {
                return res;
            }

            bool contains = ContainsTypeInfoProps(aClass, ms, propsToInclude);

            res = new AlfaViewSchemeArray();
            if (contains)
            {
                foreach (var viewScheme in this.ms.ViewManager.ViewSchemes)
                {
                   
                        res.Add(viewScheme);
                }
            }
            // Empty results are cached too, so a class without scheme-dependent references is
            // examined only once.
            viewSchemesPerClass[hashKey] = res;
            return res;
        }

        /// <summary>
        /// Creates the role object for one culture from Role rows and their Responsible and
        /// ProposedResponsible references. In view mode there is one view per view scheme of those
        /// properties, stored with the scheme as Configuration, which is the name GetDataSet looks
        /// up for the current scheme. In function mode one function takes the scheme as its
        /// parameter.
        /// </summary>
        public void CreateDataTableRoleObjectByViewScheme(AlfaMMCulture mmCulture, ref AlfaStrArray errors, bool bCreateAsFunction = false)
        {

            try
            {

                // Both properties are read in the select builders, so Role has to define
                // Responsible and ProposedResponsible.
                var aPropsToInclude = new AlfaPropertyArray();
                aPropsToInclude.Add(roleClass.GlobalProperties.Find(p => p.Name == "Responsible"));
                aPropsToInclude.Add(roleClass.GlobalProperties.Find(p => p.Name == "ProposedResponsible"));

                if (!bCreateAsFunction)
                {
                    var viewSchemes = GetViewSchemes(ms, roleClass, aPropsToInclude);

                    foreach (var aViewScheme in viewSchemes)
                    {
                        var sqlSelect = GetViewSelectForRoleByViewScheme(roleClass, mmCulture, aViewScheme, aPropsToInclude);

                        var viewScheme = aViewScheme.Name;
                        var viewName = GetViewName(ASSIGNED_ROLES, mmCulture, viewScheme );
                        var dropViewSql = "CREATE OR ALTER VIEW " + viewName + " AS\r\n";
                        dropViewSql = dropViewSql + sqlSelect + " \r\n";
                        ms.ExecuteNativeSqlDirect(dropViewSql);
                        
                        var inst = GetInstance(viewName);
                        inst.PutValue("Name", viewName);
                        inst.PutValue("Type", DataTableObjectType.View.ToString());
                        inst.PutValue("Configuration", viewScheme);
                        inst.PutValue("Culture", mmCulture.BaseCulture);
                        inst.PutValue("ClassName", roleClass.Name);
                    }
                }
                else
                {
                    var sqlSelect = GetFunctionSelectForRoleByViewScheme(roleClass, mmCulture, aPropsToInclude);

                    var fcName = GetFcName(ASSIGNED_ROLES, mmCulture );
                    var fcSql = "CREATE OR ALTER FUNCTION " + fcName + " \r\n";
                    fcSql = fcSql + "(" + PARAM_VIEWSCHEMENAME + " VARCHAR(512)) \r\n";
                    fcSql += "RETURNS TABLE AS \r\n";
                    fcSql += "RETURN \r\n";
                    fcSql = fcSql + sqlSelect + " \r\n";
                    ms.ExecuteNativeSqlDirect(fcSql);
                    var inst = GetInstance(fcName);
                    inst.PutValue("Name", fcName);
                    inst.PutValue("Type", DataTableObjectType.Function.ToString());
                    inst.PutValue("Culture", mmCulture.BaseCulture);
                    inst.PutValue("ClassName", roleClass.Name);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
                if (errors != null)
                {
                    errors.Add(string.Format("Create DB Role Object :{0}", ex.Message));
                }
            }
        }

        private string GetFunctionSelectForRoleByViewScheme(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaPropertyArray propsToInclude)
        {
            string from = " FROM " + aClass.TechName + " C \r\n";
            from = from + "INNER JOIN ROLETYPE rt ON C.ROLETYPE = rt.REFSTR\r\n";
            // Grouping by role type and object merges several Role rows of the same type on the
            // same object. Two owners A and B of one object become a single row whose
            // RESPONSIBLE_REF holds A and B separated by CR LF.
            string groupByAdd = "GROUP BY C.ROLETYPE, C.OBJECT";
            // MIN over the role type name is needed because the name is not in the GROUP BY;
            // within one role type it has a single value. The case-sensitive collation also
            // applies to the ROLENAME IN filter that GetDataSet adds.
            string select = "SELECT C.ROLETYPE AS ROLETYPE" + refColSuffix + ", C.OBJECT AS OBJECT, \r\n" +
                             "MIN(rt.NAME) COLLATE Latin1_General_CS_AS AS ROLENAME\r\n";

            foreach (var prop in propsToInclude)
            {
                if (prop.IsPersistent)
                {
                    AddFunctionSelectFieldForRefByViewScheme(ref select, ref from, aClass, prop, mmCulture,false,true);
                }
            }
            return select + from+ groupByAdd;
        }

        /// <summary>
        /// View counterpart for one view scheme; the display texts use only that scheme's settings.
        /// </summary>
        private string GetViewSelectForRoleByViewScheme(AlfaClass aClass, AlfaMMCulture mmCulture, AlfaViewScheme aViewScheme, AlfaPropertyArray propsToInclude)
        {
            string from = " FROM " + aClass.TechName + " C \r\n";
            from = from + "INNER JOIN ROLETYPE rt ON C.ROLETYPE = rt.REFSTR\r\n";
            string groupByAdd = "GROUP BY C.ROLETYPE, C.OBJECT";
            string select = "SELECT C.ROLETYPE AS ROLETYPE" + refColSuffix + ", C.OBJECT AS OBJECT, \r\n" +
                             "MIN(rt.NAME) COLLATE Latin1_General_CS_AS AS ROLENAME\r\n";
  
            foreach (var prop in propsToInclude)
            {
                if (prop.IsPersistent)
                {
                     AddViewSelectFieldForRefRolePerViewScheme(ref select, ref from, aClass, prop, mmCulture, aViewScheme);
                }
            }
            return select + from+ groupByAdd;
        }

        /// <summary>
        /// Adds the aggregated reference strings and display texts of one role property for a
        /// single view scheme. Settings are keyed by class name or class:stereotype without a
        /// scheme part, because only one scheme is involved. Each target class is left-joined under
        /// its property-and-class alias and adds CASE branches, which STRING_AGG merges with CR LF.
        /// </summary>
        private void AddViewSelectFieldForRefRolePerViewScheme(ref string selectProps, ref string from, AlfaClass aClass, AlfaProperty aProp, AlfaMMCulture mmCulture, AlfaViewScheme aViewScheme)
        {
            selectProps = selectProps + $", STRING_AGG(C.{aProp.TechName}, CHAR(13) + CHAR(10)) AS {aProp.TechName}{refColSuffix}\r\n";

            AlfaStrArray typeInfos = new AlfaStrArray();
            if (aProp != null)
            {
                typeInfos = aProp.TypeInfo;
            }
            else
            {
                typeInfos.Add(aClass.Name);
            }

         
            string concats = "";
          
            string propImageName = GetPropAlias(aClass, aProp);
           
            foreach (var typeInfoProp in typeInfos)
            {
                AlfaClass aTypeInfoClass = ms.FindClassByName(typeInfoProp);
                // The settings map is rebuilt for each target class, so branches of different
                // classes are never mixed.
                Dictionary<string, AlfaClassSettings> classStereotypeConfigFull = new Dictionary<string, AlfaClassSettings>();
                if (aTypeInfoClass != null)
                {
                    var classConfig = ms.Solution.GetClassSettings(aViewScheme, aTypeInfoClass.Name);
                    if (classConfig != null)
                    {
                        classStereotypeConfigFull[aTypeInfoClass.Name] = classConfig;
                    }
                    foreach (AlfaStereotype aStereotype in aTypeInfoClass.Stereotypes)
                    {
                        string classAndStereotpeName = aTypeInfoClass.Name + ":" + aStereotype.Name;
                        classConfig = ms.Solution.GetClassSettings(aViewScheme, classAndStereotpeName);
                        if (classConfig != null)
                        {
                            classStereotypeConfigFull[classAndStereotpeName] = classConfig;
                        }
                    }
                    

                    var aliasPostfix = GetPropTypeInfoAlias(aProp, aTypeInfoClass);
                    foreach (var aKey in classStereotypeConfigFull.Keys)
                    {
                        string stereotypeString = "";
                        AlfaStrArray parts1 = new AlfaStrArray(aKey, ":");

                        if (parts1.Count > 1)
                        {
                            stereotypeString = parts1[1];
                        }
                        classStereotypeConfigFull.TryGetValue(aKey, out var classConfig1);
                        string imageProps = "";
                        if (classConfig1 != null)
                        {
                            imageProps = classConfig1.ImageProperties;
                        }
                        if (!string.IsNullOrEmpty(imageProps))
                        {
                            string stereotypeWhere = "";
                            if (aTypeInfoClass.HasStereotypes)
                            {
                                string op = "='" + stereotypeString + "'";
                                if (string.IsNullOrEmpty(stereotypeString))
                                {
                                    op = "IS NULL";
                                }

                                stereotypeWhere = $"AND {aliasPostfix}.STEREOTYPE {op} ";
                            }

                            concats = concats + $"WHEN {aliasPostfix}.REFSTR IS NOT NULL {stereotypeWhere} THEN {ConcatImageProps(imageProps, aTypeInfoClass, mmCulture, aliasPostfix)} \r\n";
                        }
                    }

                    // The join is added even when no branch was written, so the alias used by any
                    // branch always exists.
                    from = from + $"LEFT OUTER JOIN {aTypeInfoClass.TechName} {aliasPostfix} ON {aliasPostfix}.REFSTR = C.{aProp.TechName}\r\n";
                }

            }

            if (!string.IsNullOrEmpty(concats))
            {

                selectProps = selectProps + $", STRING_AGG(CASE {concats} END, CHAR(13) + CHAR(10)) AS {propImageName} ";

            }
            else
            {
                selectProps = selectProps + ", NULL AS " + propImageName + " ";

            }
        }

        /// <summary>
        /// Stored by name, View or Function, in the Type value of each tracking instance.
        /// </summary>
        public enum DataTableObjectType
        {
            View,
            Function
        }
    }
}
