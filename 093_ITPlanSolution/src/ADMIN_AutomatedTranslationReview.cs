/*
 * Builds an admin review tree of the records stored in ALFA_INSTANCE_VOC_AUTO, and removes or
 * accepts the records the user selects. OnGetData reads filter fields from the context and
 * refreshes the caption maps, first with InitClasses and then with InitProps. It then builds one
 * SQL query and turns its rows into a tree of class, object and property rows, keeping a copy in
 * lastDataset. OnExecuteAction handles the remove and accept actions inside a transaction and sets
 * the view Tag to "B". On the next call OnGetData sees that tag and rebuilds the tree; any other
 * tag makes it return the cached copy. The classes and properties dictionaries are shared state,
 * and InitProps depends on classes already being filled.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a presentation object handler. The two methods marked AlfaMethod below are its
    /// entry points.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_AutomatedTranslationReview : AlfaExecutable
    {
        /// <summary>
        /// The parameterless constructor turns admin mode on by default.
        /// </summary>
        public ADMIN_AutomatedTranslationReview()
        {
            bAdminMode = true;
        }


        /// <summary>
        /// Lets the caller choose the admin flag explicitly.
        /// </summary>
        public ADMIN_AutomatedTranslationReview(bool admin)
        {
            bAdminMode = admin;
        }


        // Initialize properties
        //
        public void InitProps(IAlfaContext Cntx, String aClassCaption)
        {
            // Clearing first means that every early return leaves the map empty. A later property
            // filter in OnGetData then finds no match and adds no PROP_NAME condition.
            properties.Clear();

            if (String.IsNullOrEmpty(aClassCaption))
                return;

            String aClassName = "";

            // Finds the class name for the given caption in classes, comparing both sides after
            // Tr.TranslateMM; the first match wins. If InitClasses has not filled classes, nothing
            // matches and the method returns with properties empty.
            var en = classes.GetEnumerator();
            while (en.MoveNext())
            {
                if (Tr.TranslateMM(en.Current.Key) == Tr.TranslateMM(aClassCaption))
                {
                    aClassName = en.Current.Value.ToString();
                    break;
                }

            }

            if (String.IsNullOrEmpty(aClassName))
                return;

            //Search for the class info
            AlfaClass vClass = Cntx.FindClassByName(aClassName);
            if (vClass == null)
                return;

            // Lists the distinct PROP_NAME values recorded for this class id. Only properties that
            // actually have records are offered in the map.
            String pSQL = " SELECT DISTINCT PROP_NAME AS PROP_NAME FROM ALFA_INSTANCE_VOC_AUTO ";
            pSQL += " WHERE A_CLASS_ID =" + vClass.Id.ToString();
            AlfaStrArray vPropNames = base.Cntx.ModelSource.GetDataSetSql(pSQL).GetColumnStrArray(0, false);

            // Walks the class's translatable properties and keeps only those whose name appears in
            // the recorded list.
            AlfaPropertyArray vProps = vClass.GetTranslatableProperties();
            for (var i = 0; i < vProps.Count; i++)
            {
                AlfaProperty p = vProps[i];

                if (!vPropNames.Contains(p.Name))
                    continue;
                // Uses the property caption when there is one, and otherwise the name passed
                // through Tr.TranslateMM.
                var pCaption = Cntx.GetPropertyCaption(vClass, p, true);
                if (String.IsNullOrEmpty(pCaption))
                    pCaption = Tr.TranslateMM(p.Name);

                // Unlike InitClasses, there is no ContainsKey check here. Two kept properties with
                // the same caption make Dictionary.Add throw, and OnGetData then reports the error
                // through its catch.
                properties.Add(pCaption, p.Name);
            }

        }


        // Initialize Classes
        //
        public void InitClasses(IAlfaContext Cntx)
        {
            // Properties are cleared as well because they belong to one class filter and would
            // otherwise be left over from an earlier class.
            classes.Clear();
            properties.Clear();
            // Joins ALFACLASS to the record table to get the distinct names of classes that have
            // at least one record.
            String vSQL = " SELECT DISTINCT A.CLASSNAME AS CLASSNAME FROM ALFACLASS A, ALFA_INSTANCE_VOC_AUTO T ";
            vSQL += " WHERE A.CLASSID = T.A_CLASS_ID ";
            AlfaStrArray vClassNames = base.Cntx.ModelSource.GetDataSetSql(vSQL).GetColumnStrArray(0, false);
            // Walks every model class and keeps those whose name is in the list returned by the
            // query.
            for (var i = 0; i < Cntx.ModelSource.Classes.Count; i++)
            {
                AlfaClass vClass = Cntx.ModelSource.Classes[i] as AlfaClass;
                if (vClassNames.Contains(vClass.Name))
                {
                    // The caption passed through Tr.TranslateMM is the key; if it comes out empty,
                    // the class name passed through Tr.TranslateMM is used instead.
                    String vCaption = Tr.TranslateMM(vClass.Caption);
                    if (String.IsNullOrEmpty(vCaption))
                        vCaption = Tr.TranslateMM(vClass.Name);

                    // When two classes share a caption, the first one keeps the entry and later
                    // ones are skipped.
                    if (!classes.ContainsKey(vCaption))
                        classes.Add(vCaption, vClass.Name);
                }
            }
        }


        #region AdminMode

        /// <summary>
        /// Exposes the flag that the constructors set.
        /// </summary>
        public bool AdminMode
        {
            get { return bAdminMode; }
            set { bAdminMode = value; }
        }
        private bool bAdminMode;

        #endregion






        #region Get Value Of Control

        /// <summary>
        /// Returns a control's value as trimmed text. Boolean controls give "Y" or "N", all other
        /// types go through the view's GetControlValue, and a missing control or a null value gives
        /// "".
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            IAlfaControl control = aView.FindControl(aCtrlName);
            if (control == null)
                return "";
            String s = "";
            switch (control.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    Boolean valBool;
                    valBool = aView.GetCntxBoolValue(aCtrlName);
                    s = "N";
                    if (valBool)
                        s = "Y";
                    break;
                default:
                    s = aView.GetControlValue(aCtrlName, true);
                    break;
            }



            if (s == null)
                return "";
            return s.Trim();
        }
        #endregion

        #region OnGetData


        /// <summary>
        /// The last tree that was built. OnGetData returns it whenever the view Tag is not "B", and
        /// it stays null until a build has run.
        /// </summary>
        private AlfaDataSet lastDataset;
        /// <summary>
        /// Maps a class caption to its class name. InitClasses fills it, and OnGetData and
        /// InitProps use it to resolve the class entered in the filter.
        /// </summary>
        private Dictionary<String, String> classes = new Dictionary<string, string>();
        /// <summary>
        /// Maps a property caption to its property name for the class currently in the filter.
        /// InitProps fills it.
        /// </summary>
        private Dictionary<String, String> properties = new Dictionary<string, string>();

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {

                // "B" is the rebuild signal set by OnExecuteAction. Any other value returns the
                // cached tree unchanged.
                if ((string)anObject.View.Tag != "B")
                {
                    anObject.DataSet = this.lastDataset;
                    return;
                }
                // Resetting the tag means later refreshes reuse the cache until an action asks for
                // a rebuild again.
                anObject.View.Tag = "";



                // field from the context
                String pClass = base.Cntx.GetStrValue(anObject.ContextReference, "Class", false);
                String pProperty = base.Cntx.GetStrValue(anObject.ContextReference, "Property", false);
                String pCulture = base.Cntx.GetStrValue(anObject.ContextReference, "Culture", false);
                String pOrigString = base.Cntx.GetStrValue(anObject.ContextReference, "OriginalString", false);
                String pTransString = base.Cntx.GetStrValue(anObject.ContextReference, "TranslatedString", false);
                AlfaReference pObjectRef = base.Cntx.GetRefValue(anObject.ContextReference, "ObjectRef");
                String pObjectReference = base.Cntx.GetStrValue(anObject.ContextReference, "ObjectReference");

                //adding wild cards.

                if (base.Cntx.ModelSource.SearchManager.AutoWildCard)
                {
                    if (!String.IsNullOrEmpty(pOrigString) && pOrigString.IndexOf("*") == -1)
                        pOrigString = "*" + pOrigString + "*";

                    if (!String.IsNullOrEmpty(pTransString) && pTransString.IndexOf("*") == -1)
                        pTransString = "*" + pTransString + "*";

                    if (!String.IsNullOrEmpty(pObjectReference) && pObjectReference.IndexOf("*") == -1)
                        pObjectReference = "*" + pObjectReference + "*";
                }

                // Single quotes are doubled because these values are later placed inside quoted
                // SQL literals. "*" is turned into the LIKE wildcard "%".
                pOrigString = pOrigString.Replace("'", "''");
                pOrigString = pOrigString.Replace("*", "%");

                pTransString = pTransString.Replace("'", "''");
                pTransString = pTransString.Replace("*", "%");

                pObjectReference = pObjectReference.Replace("'", "''");
                pObjectReference = pObjectReference.Replace("*", "%");


                //translate values UI > DB
                pClass = Tr.TranslateMM(pClass);
                pProperty = Tr.TranslateMM(pProperty);

                //get classes and properties to be able to translate the class names and props names
                InitClasses(base.Cntx);
                InitProps(base.Cntx, pClass);

                // This is the result dataset, shown as a tree. TreeNode holds the node label, and
                // "Data Source" is set to "Target" on every row at the end.
                AlfaDataSet dsInd = base.Cntx.CreateDataSet("", "");
                dsInd.IsTree = true;
                dsInd.AddColumn("PROP_NAME", AlfaValueType.String, true);
                dsInd.AddColumn("CULTURE", AlfaValueType.String, true);
                dsInd.AddColumn("TEXT", AlfaValueType.String, true);
                dsInd.AddColumn("Data Source", AlfaValueType.String, true);
                dsInd.AddColumn("TreeNode", AlfaValueType.String, true);
                dsInd.Info = new AlfaDataSetInfo();
                dsInd.TreeInfoType = DSTreeInfoType.RowId;
                dsInd.Info.TreeLevel = 3;

                // Column captions and widths. The TreeNode column has a blank caption because it
                // only carries the tree labels.
                dsInd.Info.CreateColInfo(SolTr.Translate(" "), dsInd.GetColIndex("TreeNode"), 30);
                dsInd.Info.CreateColInfo(SolTr.Translate("Property"), dsInd.GetColIndex("PROP_NAME"), 50);
                dsInd.Info.CreateColInfo(SolTr.Translate("Culture"), dsInd.GetColIndex("CULTURE"), 6);
                dsInd.Info.CreateColInfo(SolTr.Translate("Automated Translation"), dsInd.GetColIndex("TEXT"), 100);

                // This row style is used only for the root row created below.
                AlfaDataSetRowInfo rowInfo = DSStyle.GetObjectGroupInfo(dsInd);

                AlfaDataSet ds = null;

                String sql = "";
                String strFirst = "";

                string vExtensionsFilter = "";
                // The default culture's base is used to pair each non-default-culture record with
                // the default-culture record for the same object and property.
                int vDefaultCulture = this.Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

                // The first SELECT returns the records that match the filter. The second joins T2
                // to return the default-culture records of the same objects and properties, so the
                // default text appears next to each automated one.
                String strFirstSelectExtended = "SELECT C.CLASSNAME, T.* FROM ALFA_INSTANCE_VOC_AUTO T, ALFACLASS C ";
                String strSecondSelectExtended = " UNION SELECT C.CLASSNAME, T2.* FROM ALFA_INSTANCE_VOC_AUTO T, ALFACLASS C , ALFA_INSTANCE_VOC_AUTO T2 ";


                // The vocabulary table TR is joined only when a text filter is given. Its join
                // condition is added further down, together with the text conditions.
                if (!String.IsNullOrEmpty(pOrigString) || !String.IsNullOrEmpty(pTransString))
                {
                    vExtensionsFilter += " , ALFA_INSTANCE_VOCABULARY TR ";
                }


                // The WHERE clause starts after the optional extra table, so every later condition
                // can simply be appended with AND.
                vExtensionsFilter += " WHERE C.CLASSID = T.A_CLASS_ID ";


                if (!String.IsNullOrEmpty(pCulture))
                {
                    // The culture name is turned into its LCID, the number stored in T.CULTURE.
                    // GetCultureInfo throws for an unknown name, and the outer catch reports that.
                    int culture = System.Globalization.CultureInfo.GetCultureInfo(pCulture).LCID;
                    vExtensionsFilter = vExtensionsFilter + " AND T.CULTURE = " + culture.ToString();
                }


                // The property caption is resolved through the properties map. If no entry
                // matches, no property condition is added and all properties are shown.
                if (!String.IsNullOrEmpty(pProperty))
                {
                    String propName = "";
                    var en = properties.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (Tr.TranslateMM(en.Current.Key) == Tr.TranslateMM(pProperty))
                        {
                            propName = en.Current.Value.ToString();
                            break;
                        }

                    }

                    if (!String.IsNullOrEmpty(propName))
                        vExtensionsFilter = vExtensionsFilter + " AND T.PROP_NAME = '" + propName.Replace("'", "''") + "' ";


                }


                // The class caption is resolved through the classes map and then to a class id. An
                // unknown caption or an id of 0 adds no class condition.
                if (!String.IsNullOrEmpty(pClass))
                {
                    String className = "";
                    var en = classes.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (Tr.TranslateMM(en.Current.Key) == Tr.TranslateMM(pClass))
                        {
                            className = en.Current.Value.ToString();
                            break;
                        }

                    }

                    int classid = 0;
                    if (!String.IsNullOrEmpty(className))
                    {
                        AlfaClass aClass = base.Cntx.FindClassByName(className);
                        if (aClass != null)
                            classid = aClass.Id;
                        if (classid != 0)
                            vExtensionsFilter = vExtensionsFilter + " AND T.A_CLASS_ID = " + classid.ToString() + " ";
                    }

                }



                // Links each record to its vocabulary entry through A_TR_REF, then filters on the
                // original or translated text with LIKE.
                if (!String.IsNullOrEmpty(pOrigString) || !String.IsNullOrEmpty(pTransString))
                {
                    vExtensionsFilter += " AND TR.REFSTR = T.A_TR_REF ";

                    if (!String.IsNullOrEmpty(pOrigString))
                    {
                        vExtensionsFilter = vExtensionsFilter + " AND TR.ORIGINAL LIKE  '" + pOrigString + "' ";
                    }
                    if (!String.IsNullOrEmpty(pTransString))
                    {
                        vExtensionsFilter = vExtensionsFilter + " AND TR.TRANSLATION LIKE  '" + pTransString + "' ";
                    }

                }



                // A chosen object reference limits the records to that object.
                if (!AlfaReference.IsNullOrEmpty(pObjectRef))
                {
                    vExtensionsFilter = vExtensionsFilter + " AND T.A_REF LIKE  " + pObjectRef.ToSqlString() + " ";
                }



                // The typed reference text may match either the object reference or the instance
                // id.
                if (!String.IsNullOrEmpty(pObjectReference))
                {
                    vExtensionsFilter = vExtensionsFilter + " AND ( T.A_REF LIKE  '" + pObjectReference + "' ";
                    vExtensionsFilter = vExtensionsFilter + " OR T.A_INSTANCE_ID LIKE  '" + pObjectReference + "') ";

                }


                // Records without an object reference are left out. Every later tree step reads
                // A_REF and its ClassId.
                vExtensionsFilter += " AND T.A_REF IS NOT NULL ";


                // The same filter text follows both SELECTs, so the filter always applies to table
                // T in each of them.
                strFirst = strFirstSelectExtended + vExtensionsFilter;

                sql = strFirst + strSecondSelectExtended + vExtensionsFilter;

                // These conditions come after the second SELECT's filter, so they apply only to
                // it. They pair a non-default-culture row T with the default-culture row T2 of the
                // same object and property.
                sql += " AND T.A_REF = T2.A_REF ";
                sql += " AND T.PROP_NAME = T2.PROP_NAME ";
                sql = sql + " AND T.UIDATACULTURE != " + vDefaultCulture.ToString();
                sql = sql + " AND T2.UIDATACULTURE = " + vDefaultCulture.ToString();

                // Wrapping the UNION lets the whole result be ordered by class, object, property
                // and culture, which gives the tree its sibling order.
                sql = " SELECT TMP.* FROM ( " + sql + " )  TMP ORDER BY TMP.CLASSNAME, TMP.A_REF, TMP.PROP_NAME, TMP.CULTURE ";

                AlfaNativeSql nSQL = new AlfaNativeSql(sql);
                ds = base.Cntx.ModelSource.GetDataSetSql(nSQL);


                // At most 300 rows are used. For example, 450 found rows show a warning, MaxRows
                // becomes 300, and the root reads "Records found: 300(450)".
                int totalRows = ds.Count;
                int MaxRows = totalRows;

                if (totalRows > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                    MaxRows = 300;
                }

                //+++ Add nodes
                //
                AlfaDataSetRow catRow = dsInd.AddEmptyRow();
                catRow.RowInfo = rowInfo;

                String strValue = SolTr.Translate("Records found:") + " " + MaxRows.ToString() + "(" + totalRows.ToString() + ")";
                catRow.Values[dsInd.GetColIndex("TreeNode")].Set(strValue);
                catRow.IsExpanded = true;
                catRow.Reference = AlfaReference.Empty;
                catRow.IsExpanded = true;

                // First pass: adds one class row per distinct class among the used rows. A class
                // row's Tag is its class id as a string, and the rows already below the root are
                // searched for that tag.
                for (int i = 0; i < MaxRows; i++)
                {
                    AlfaReference mainRef = ds.GetReference(i, "A_REF");
                    AlfaClass lastClass = base.Cntx.ModelSource.FindClassById(mainRef.ClassId);

                    AlfaDataSetRowArray reactSubGparentRows = new AlfaDataSetRowArray();
                    catRow.GetAllChildRows(reactSubGparentRows);
                    Boolean existClass = false;
                    for (int j = 0; j < reactSubGparentRows.Count; j++)
                    {
                        if ((string)reactSubGparentRows[j].Tag == lastClass.Id.ToString())
                        {
                            existClass = true;
                            break;
                        }
                    }
                    if (!existClass)
                    {
                        AlfaDataSetRow rowClass = catRow.CreateSubRow();
                        rowClass.IsExpanded = true;
                        rowClass.RowInfo = new AlfaDataSetRowInfo(Color.Black, ColorTranslator.FromHtml("#F5F5F5"));
                        rowClass.Reference = lastClass.Reference;
                        rowClass.Tag = lastClass.Id.ToString();

                        String strClass = lastClass.Caption;
                        if (String.IsNullOrEmpty(strClass))
                            strClass = lastClass.Name;
                        rowClass.Values[dsInd.GetColIndex("TreeNode")].Set(Tr.TranslateMM(strClass));
                    }


                }


                // Second pass: adds one object row per distinct A_REF, tagged with the reference
                // string. It goes under the class row whose tag matches the class id, and under
                // the root if none is found.
                for (int i = 0; i < MaxRows; i++)
                {

                    AlfaReference mainRef = ds.GetReference(i, "A_REF");
                    AlfaClass lastClass = base.Cntx.ModelSource.FindClassById(mainRef.ClassId);

                    AlfaDataSetRowArray subGparentRows = new AlfaDataSetRowArray();
                    catRow.GetAllChildRows(subGparentRows);
                    Boolean exist = false;
                    for (int j = 0; j < subGparentRows.Count; j++)
                    {
                        if ((string)subGparentRows[j].Tag == mainRef.ToString())
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {

                        AlfaDataSetRow gparentRow = null;

                        AlfaDataSetRow classRow = null;
                        for (int j = 0; j < subGparentRows.Count; j++)
                        {
                            if ((string)subGparentRows[j].Tag == lastClass.Id.ToString())
                            {
                                classRow = subGparentRows[j];
                                break;
                            }
                        }
                        if (classRow != null)
                        {

                            gparentRow = classRow.CreateSubRow();
                        }
                        else
                        {
                            gparentRow = catRow.CreateSubRow();
                        }
                        gparentRow.IsExpanded = true;
                        gparentRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, ColorTranslator.FromHtml("#F5F5F5"));
                        gparentRow.Reference = ds.GetReference(i, "A_REF");
                        gparentRow.Tag = mainRef.ToString();
                        AlfaInstance lastinstance = base.Cntx.ModelSource.GetInstance(mainRef);

                        //ObjectName From instance.
                        String lastinstanceName = "";
                        // The label is Name, replaced by its translation in the data culture when
                        // one is defined, followed by ID. For example, "Pump" and "P-7" give "Pump
                        // P-7". With neither value, the reference string is used.
                        if (lastinstance != null)
                        {
                            var namevalue = lastinstance.GetValue("Name");
                            var idvalue = lastinstance.GetValue("ID");
                            if ((namevalue != null) && (namevalue.Defined()))
                            {
                                lastinstanceName = (String)namevalue.Datum;
                                var trname = namevalue.GetTranslation(base.Cntx.ModelSource.DataCulture);
                                if ((trname != null) && (trname.Defined()))
                                    lastinstanceName = trname.Datum;
                            }
                            if ((idvalue != null) && (idvalue.Defined()))
                            {
                                if (!String.IsNullOrEmpty(lastinstanceName))
                                    lastinstanceName += " ";
                                lastinstanceName += (String)idvalue.Datum;
                            }

                        }
                        if (String.IsNullOrEmpty(lastinstanceName))
                            lastinstanceName = mainRef.ToString();

                        gparentRow.Values[dsInd.GetColIndex("TreeNode")].Set(lastinstanceName);
                    }

                }




                // Third pass: adds one leaf per result row. Each leaf goes under the object row
                // whose tag equals the row's A_REF, and under the root if none is found.
                for (int i = 0; i < MaxRows; i++)
                {
                    AlfaReference mainRef = ds.GetReference(i, "A_REF");
                    AlfaClass lastClass = base.Cntx.ModelSource.FindClassById(mainRef.ClassId);
                    AlfaDataSetRow gparentRow = null;


                    AlfaDataSetRow classRow = null;
                    AlfaDataSetRowArray subGparentRows = new AlfaDataSetRowArray();
                    catRow.GetAllChildRows(subGparentRows);
                    for (int j = 0; j < subGparentRows.Count; j++)
                    {
                        if ((string)subGparentRows[j].Tag == mainRef.ToString())
                        {
                            classRow = subGparentRows[j];
                            break;
                        }
                    }
                    if (classRow != null)
                    {
                        gparentRow = classRow.CreateSubRow();
                    }
                    else
                    {
                        gparentRow = catRow.CreateSubRow();
                    }

                    // The leaf carries the record's own REFSTR reference. OnExecuteAction loads
                    // the selected references as record instances and reads A_TR_REF and A_REF
                    // from them.
                    gparentRow.Reference = ds.GetReference(i, "REFSTR");
                    gparentRow.Tag = ds.GetReference(i, "REFSTR").ToString();
                    gparentRow.IsExpanded = true;

                    // The label falls back to the stored property name when the class has no such
                    // property. When the class is found, the label is also passed through
                    // Tr.TranslateMM.
                    String propName = ds.GetString(i, "PROP_NAME");
                    String propLabel = propName;
                    if (!String.IsNullOrEmpty(propName) && lastClass != null)
                    {
                        // Find can return nothing for a property no longer on the class; the
                        // stored property name is then kept as the label.
                        var aProp = lastClass.GlobalProperties.Find(propName);
                        if (aProp != null)
                        {
                            propLabel = this.Cntx.GetPropertyCaption(lastClass, aProp, true);
                            if (String.IsNullOrEmpty(propLabel))
                                propLabel = aProp.Name;
                        }

                        propLabel = Tr.TranslateMM(propLabel);
                    }
                    gparentRow.Values[dsInd.GetColIndex("PROP_NAME")].Set(propLabel);


                    // The stored LCID is turned into its culture name for display.
                    int cultureDB = ds.GetInt(i, "CULTURE");
                    String culture = System.Globalization.CultureInfo.GetCultureInfo(cultureDB).Name;
                    gparentRow.Values[dsInd.GetColIndex("CULTURE")].Set(culture);



                    String propValue = "";

                    // Reads the object's current text for that property in the record's culture.
                    propValue = this.GetPropertyValue(mainRef, propName, cultureDB);

                    gparentRow.Values[dsInd.GetColIndex("TEXT")].Set(propValue);

                }



                // All rows are marked "Target", TreeNode is set as the tree column, and the whole
                // tree starts expanded.
                dsInd.SetColumnValue("Data Source", "Target");
                dsInd.SetTreeColumns("TreeNode");
                dsInd.ExpandAllRows();

                // The stored copy is what later calls return while the Tag is not "B".
                this.lastDataset = new AlfaDataSet();
                this.lastDataset.CopyFrom(dsInd);

                anObject.DataSet = dsInd;
            }
            catch (Exception ex)
            {
                // Any failure is reported on the presentation object. In that case neither the
                // DataSet nor the cache is set by this call.
                anObject.ErrorState.Set(ex, AppError.Error);
            }


        }

        /// <summary>
        /// When the record's culture equals the default base culture, the untranslated value is
        /// returned. Otherwise it returns the translation for that culture. A missing instance,
        /// value or translation gives "". A base culture of 127 is compared as 1033.
        /// </summary>
        private string GetPropertyValue(AlfaReference aRef, String propName, int culture)
        {
            String result = "";
            int baseCulture = this.Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
            if (baseCulture == 127)
                baseCulture = 1033;
            AlfaInstance instance = base.Cntx.GetInstance(aRef);
            if (instance == null)
                return result;

            AlfaValue propVAlue = instance.GetValue(propName);
            if (propVAlue != null)
            {
                if (baseCulture == culture)
                {
                    if (propVAlue.Defined())
                        result = (String)propVAlue.Datum;
                }
                else
                {
                    AlfaTrValue tranValue = propVAlue.GetTranslation(culture);
                    if (tranValue != null && tranValue.Defined())
                        result = tranValue.Datum;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the class caption, or the class name when the caption is empty, and passes the
        /// class out. With no instance, it returns "" and a null class.
        /// </summary>
        private string GetInstanceClassName(AlfaReference aRef, IAlfaContext cntx, out AlfaClass lastClass)
        {
            lastClass = null;
            String result = "";
            AlfaInstance instance = cntx.GetInstance(aRef);
            if (instance == null)
                return result;
            if (instance != null)
            {
                lastClass = instance.Class;

                result = instance.Class.Name;
                if (!String.IsNullOrEmpty(instance.Class.Caption))
                    result = instance.Class.Caption;
            }

            return result;
        }

        /// <summary>
        /// Reads "Name" and falls back to "NAME". With no instance or no value, the result is "".
        /// </summary>
        private String GetInstanceName(AlfaReference aRef, IAlfaContext cntx)
        {
            AlfaInstance instance = cntx.GetInstance(aRef);
            String result = "";
            if (instance != null)
            {
                result = cntx.GetStrValue(instance, "Name");
                if (String.IsNullOrEmpty(result))
                    result = cntx.GetStrValue(instance, "NAME");
            }

            return result;
        }


        #endregion








        #region OnActionExecute


        /// <summary>
        /// Runs the button actions. Each branch ends by setting the Tag to "B" so the next
        /// OnGetData rebuilds the tree. Exceptions reaching the outer catch are dropped without
        /// being reported.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            Boolean someDuplicates = true;
            try
            {

                String actionName = anInfo.Name;

                switch (actionName)
                {
                    // Both remove actions share one path, and the action name decides whether a
                    // manual marker is written.
                    case "RemoveAutoTranslationNoMark":
                    case "RemoveAutoTranslationAndMark":
                        AlfaRefArray selectedRowKeys = anObject.GetSelection();

                        Boolean success = false;
                        // success becomes true only if the whole loop finishes, and EndTransaction
                        // receives that flag. Errors are reported on ErrorState.
                        this.Cntx.StartTransaction();
                        try
                        {

                            //Verify if structured Voc were choosen.

                            AlfaStrArray checkedVoc = new AlfaStrArray();
                            // With marking, the key and the clearing query both work per object.
                            // Without marking, they work per shared translation.
                            Boolean bMark = (anInfo.Name == "RemoveAutoTranslationAndMark");


                            for (int i = 0; i < selectedRowKeys.Count; i++)
                            {

                                AlfaInstance instance = this.Cntx.ModelSource.GetInstance(selectedRowKeys[i]);
                                if (instance != null)
                                {
                                    AlfaReference altRef = AlfaReference.Empty;
                                    AlfaRefValue vRef = instance.GetRefValue("A_TR_REF");
                                    if (vRef != null && vRef.Defined())
                                        altRef = vRef.Datum;
                                    if (bMark)
                                    {
                                        // Marking processes all records of one object, so the
                                        // object reference is the key.
                                        altRef = AlfaReference.Empty;
                                        AlfaRefValue vObjRef = instance.GetRefValue("A_REF");
                                        if (vObjRef != null && vObjRef.Defined())
                                            altRef = vObjRef.Datum;
                                    }
                                    // Without marking, records sharing an A_TR_REF are handled once, since one call
                                    // already processes every record linked to that translation. A
                                    // record with no A_TR_REF uses the empty reference as its key,
                                    // so only the first such record is processed.
                                    if (!checkedVoc.Contains(altRef.ToString()))
                                    {
                                        checkedVoc.Add(altRef.ToString());
                                        // ClearAutoTranslation is called once per distinct key,
                                        // with the first selected record that has that key.
                                        ClearAutoTranslation(selectedRowKeys[i], bMark);
                                    }
                                }

                            }

                            success = true;
                        }
                        catch (Exception ex)
                        {
                            anObject.ErrorState.Set(ex, AppError.Error);
                        }
                        this.Cntx.EndTransaction(success);

                        // The Tag is set even after a failure, so the view is still rebuilt.
                        anObject.View.Tag = "B";

                        break;
                    // This action only forces a rebuild of the tree.
                    case "EditTranslation":

                        anObject.View.Tag = "B";
                        break;
                    // Accepting dedupes the selection by A_TR_REF, so each shared translation is
                    // accepted once.
                    case "AcceptData":

                        AlfaRefArray selectedRowKeys2 = anObject.GetSelection();

                        Boolean success2 = false;
                        this.Cntx.StartTransaction();
                        try
                        {

                            //Verify if structured Voc were choosen.

                            AlfaStrArray checkedVoc = new AlfaStrArray();
                            for (int i = 0; i < selectedRowKeys2.Count; i++)
                            {

                                AlfaInstance instance = this.Cntx.ModelSource.GetInstance(selectedRowKeys2[i]);
                                if (instance != null)
                                {
                                    AlfaReference altRef = AlfaReference.Empty;
                                    AlfaRefValue vRef = instance.GetRefValue("A_TR_REF");

                                    if (vRef != null && vRef.Defined())
                                        altRef = vRef.Datum;
                                    if (!checkedVoc.Contains(altRef.ToString()))
                                    {
                                        checkedVoc.Add(altRef.ToString());
                                        // someDuplicates is set to true at the start of the
                                        // method. This test therefore sends each key to
                                        // AcceptInstancesAutomatedText.
                                        if (someDuplicates)
                                            AcceptInstancesAutomatedText(selectedRowKeys2[i]);
                                        else
                                            this.Cntx.ModelSource.GetInstanceForUpdate(selectedRowKeys2[i]).PutValue("AUTOMATED_TRANSLATION", false);
                                    }
                                }

                            }



                            success2 = true;
                        }
                        catch (Exception ex)
                        {
                            anObject.ErrorState.Set(ex, AppError.Error);
                        }
                        this.Cntx.EndTransaction(success2);

                        anObject.View.Tag = "B";

                        break;


                }


            }

            catch (Exception)
            {
            }

        }



        /// <summary>
        /// Deletes every record that shares aRef's A_TR_REF, including aRef itself, and then sets
        /// AUTOMATED_TRANSLATION to false on that translation. If aRef has no A_TR_REF, the SQL
        /// equality join matches no rows and nothing changes.
        /// </summary>
        private void AcceptInstancesAutomatedText(AlfaReference aRef)
        {
            String vSQL = "";
            vSQL = " SELECT B.A_TR_REF, B.REFSTR ";
            vSQL += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOC_AUTO B ";
            vSQL += " WHERE A.A_TR_REF = B.A_TR_REF ";
            vSQL += " AND A.REFSTR = " + aRef.ToSqlString();

            AlfaDataSet ds = base.Cntx.ModelSource.GetDataSetSql(vSQL);

            AlfaReference transRef = AlfaReference.Empty;

            if (ds.Count > 0)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // The join guarantees that every row has the same A_TR_REF, so reading it from
                    // the first row is enough.
                    if (i == 0)
                        transRef = ds.GetReference(i, "A_TR_REF");

                    AlfaReference varRef = ds.GetReference(i, "REFSTR");
                    base.Cntx.ModelSource.DeleteInstance(varRef);
                }


                // This runs after the deletions and only when at least one row was found.
                this.Cntx.ModelSource.GetInstanceForUpdate(transRef).PutValue("AUTOMATED_TRANSLATION", false);
            }

        }


        /// <summary>
        /// -Remove Automated Translation of the selected Reference and the associated ones (if existing) without changing the value.
        /// -Remove Automated Translation of the selected Reference and the associated ones (if existing) 
        /// and restore the original value before the automated translation.
        /// </summary>
        /// <param name="aRef">The selected Reference</param>
        private void ClearAutoTranslation(AlfaReference aRef, Boolean bMark)
        {

            // The default culture decides whether a record's base value or only its translation is
            // cleared.
            int defaultCulture = this.Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

            String vSQL = "";
            // With marking, every record of the same object as aRef is selected, across all
            // properties and cultures.
            if (bMark)
            {
                vSQL = " ";
                vSQL += " SELECT B.A_TR_REF, B.A_REF, B.REFSTR, B.PROP_NAME, B.CULTURE ";
                vSQL += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOC_AUTO B ";
                vSQL += " WHERE A.REFSTR = " + aRef.ToSqlString() + " AND A.A_REF = B.A_REF ";
            }
            else
            {
                // Without marking, the query takes the records sharing aRef's A_TR_REF. Through
                // the UNION it adds the default-culture record of the same object and property as
                // each non-default one.
                vSQL = " SELECT B.A_TR_REF, B.A_REF, B.REFSTR, B.PROP_NAME, B.CULTURE ";
                vSQL += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOC_AUTO B ";
                vSQL += " WHERE A.A_TR_REF = B.A_TR_REF ";
                vSQL += " AND A.REFSTR = " + aRef.ToSqlString();
                vSQL += " UNION ";
                vSQL += " SELECT C.A_TR_REF, C.A_REF, C.REFSTR, C.PROP_NAME, C.CULTURE ";
                vSQL += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOC_AUTO B , ALFA_INSTANCE_VOC_AUTO C ";
                vSQL += " WHERE A.A_TR_REF = B.A_TR_REF AND C.PROP_NAME = B.PROP_NAME AND C.A_REF = B.A_REF";
                vSQL += " AND C.UIDATACULTURE = " + defaultCulture.ToString();
                vSQL += " AND B.UIDATACULTURE != " + defaultCulture.ToString();
                vSQL += " AND A.REFSTR = " + aRef.ToSqlString();
            }

            AlfaDataSet ds = base.Cntx.ModelSource.GetDataSetSql(vSQL);

            // instRef and lastInstance track the object of the current row, so one update instance
            // serves consecutive rows of that object.
            AlfaReference instRef = AlfaReference.Empty;

            AlfaInstance lastInstance = null;

            if (ds.Count > 0)
            {
                for (int i = 0; i < ds.Count; i++)
                {

                    // Each row's object is loaded for update whenever it differs from the
                    // object of the previous row.
                    AlfaReference rowRef = ds.GetReference(i, "A_REF");
                    // The i == 0 test is needed because instRef starts out empty. An empty
                    // reference leaves lastInstance null, so only the record is deleted.
                    if (i == 0 || Convert.ToString(rowRef) != Convert.ToString(instRef))
                    {
                        instRef = rowRef;
                        lastInstance = null;

                        if (!AlfaReference.IsNullOrEmpty(instRef))
                        {
                            lastInstance = this.Cntx.ModelSource.GetInstanceForUpdate(instRef);
                        }
                    }

                    //Remove automated Association
                    AlfaReference varRef = ds.GetReference(i, "REFSTR");
                    // The link record is deleted even when no object could be loaded.
                    base.Cntx.ModelSource.DeleteInstance(varRef);
                    //

                    if (lastInstance != null)
                    {
                        int culture = ds.GetInt(i, "CULTURE");
                        String propName = ds.GetString(i, "PROP_NAME");

                        // A non-mandatory value in the default culture is cleared completely.
                        // Otherwise only the translation for that culture is cleared, which keeps
                        // a mandatory base value in place.
                        AlfaProperty aProp = lastInstance.Class.GetProperty(propName);
                        //Clear Translation

                        if (culture == defaultCulture && !aProp.Mandatory)
                            lastInstance.ClearValue(propName, false);
                        else
                            lastInstance.ClearValueTranslation(propName, culture);

                        // Only the first row is checked, so each call writes at most one marker,
                        // for the first row's property.
                        if (bMark && i == 0)
                        {
                            //Mark as Manual the Property Configuration
                            AlfaClass aClass = this.Cntx.ModelSource.FindClassByName("ALFA_INSTANCE_PROP_CONFIG");
                            if (aClass != null)
                            {
                                // Counts existing Manual DataTranslation markers for this object
                                // and property. A count of 0 lets a new marker be created.
                                vSQL = "SELECT COUNT(1) AS TOTAL FROM ALFA_INSTANCE_PROP_CONFIG";
                                vSQL += " WHERE INSTANCE_REF = " + lastInstance.Reference.ToSqlString() + " AND PROP_NAME = '" + (propName ?? "").Replace("'", "''") + "'";
                                vSQL += " AND A_VALUE = 'Manual' AND PROP_ATTRIBUTE = 'DataTranslation'";
                                bool confgExist = false;
                                // A marker is created only when this instance has no Manual
                                // DataTranslation marker for this property name yet.
                                if (this.Cntx.ModelSource.GetDataSetSql(vSQL).GetInt(0, "TOTAL") == 0)
                                    confgExist = true;
                                if (confgExist)
                                {
                                    // The marker records the object, the property name, the value
                                    // "Manual", the attribute "DataTranslation" and the current
                                    // time.
                                    AlfaInstance newInstance = this.Cntx.ModelSource.CreateInstance(aClass);
                                    newInstance.PutValue("INSTANCE_REF", lastInstance.Reference);
                                    newInstance.PutValue("PROP_NAME", propName);
                                    newInstance.PutValue("A_VALUE", "Manual");
                                    newInstance.PutValue("LAST_CHANGED", DateTime.Now);
                                    newInstance.PutValue("PROP_ATTRIBUTE", "DataTranslation");

                                }
                            }
                        }
                    }
                }




            }
        }



        #endregion


    }

}
