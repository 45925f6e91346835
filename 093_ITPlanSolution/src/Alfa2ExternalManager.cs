/*
 * Acts as the base for synchronising external records into the model. ReadXmlDef loads connection
 * settings and a list of class maps from the "Alfa2ExternalConfiguration" definition. It must run
 * before GetMapClass can find anything. Subclasses supply GetDataSet to fetch external rows for a
 * map. FindInstance matches a row to an existing instance through the map's compare key.
 * CreateOrUpdateExternalInstances and UpdateInstances then copy row values into instances inside
 * an in-memory transaction on the shared model source.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.IO;
using System.Xml;

namespace ITPlanSolution
{
    public abstract class Alfa2ExternalManager
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used. ReadXmlDef, FindInstance and both
        /// update methods read it.
        /// </summary>
        protected AlfaModelSource ms;

        protected string connString = "";

        protected string loginName = "";

        protected string loginPassword = "";

        protected string driver = "";

        /// <summary>
        /// Holds Alfa2ExternalClassMap objects. ReadXml appends without clearing, so loading twice
        /// adds duplicates, and GetMapClass keeps returning the earlier entry.
        /// </summary>
        protected AlfaObjectArray mapClasses = new();

        protected string authMode = "";

        protected bool bCreatePersonIfNotFound = true;

        protected bool bAdjustPersonToEmail = false;

        protected bool bSetExternalByPersonCN;

        protected string personExternalPrefix = "";

        public Alfa2ExternalManager()
        {
        }

        public Alfa2ExternalManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// The returned rows are read both by column name and by position. FindInstance indexes a
        /// row by the position of a key in ExternalAttributes, so the columns must appear in
        /// ExternalAttributes order.
        /// </summary>
        public abstract AlfaDataSet GetDataSet(Alfa2ExternalClassMap aMapClass, string aCondition);

        public string ConnectionString
        {
            get
            {
                return connString;
            }
            set
            {
                connString = value;
            }
        }

        public string LoginName
        {
            get
            {
                return loginName;
            }
            set
            {
                loginName = value;
            }
        }

        public string LoginPassword
        {
            get
            {
                return loginPassword;
            }
            set
            {
                loginPassword = value;
            }
        }

        public string AuthenticationMode
        {
            get
            {
                return authMode;
            }
            set
            {
                authMode = value;
            }
        }

        public string Driver
        {
            get
            {
                return driver;
            }
            set
            {
                driver = value;
            }
        }

        public bool CreatePersonIfNotFound
        {
            get
            {
                return bCreatePersonIfNotFound;
            }
            set
            {
                bCreatePersonIfNotFound = value;
            }
        }

        public bool AdjustPersonToEmail
        {
            get
            {
                return bAdjustPersonToEmail;
            }
            set
            {
                bAdjustPersonToEmail = value;
            }
        }

        public bool SetExternalByPersonCN
        {
            get
            {
                return bSetExternalByPersonCN;
            }
            set
            {
                bSetExternalByPersonCN = value;
            }
        }

        public string PersonExternalPrefix
        {
            get
            {
                return personExternalPrefix;
            }
            set
            {
                personExternalPrefix = value;
            }
        }

        /// <summary>
        /// Performs a linear search with exact string equality, returns the first match, and
        /// returns null when no map names the class.
        /// </summary>
        public Alfa2ExternalClassMap GetMapClass(string alfaClass)
        {
            for (int i = 0; i < mapClasses.Count; i++)
            {
                Alfa2ExternalClassMap cm = (Alfa2ExternalClassMap)mapClasses[i];
                if (cm.AlfaClass == alfaClass)
                    return cm;
            }
            return null;
        }

        public virtual void ReadXmlDef()
        {
            // If no definition exists or it is not an AlfaXmlObject, nothing is loaded and
            // mapClasses stays as it was.
            AlfaXmlObject obj = ms.ViewManager.GetXmlObjectDef("Alfa2ExternalConfiguration") as AlfaXmlObject;
            if (obj == null)
                return;
            string s = obj.XmlDef;
            ReadXml(s);
        }

        /// <summary>
        /// The text is written into a memory stream and rewound to position 0 so the reader starts
        /// at its beginning.
        /// </summary>
        protected virtual void ReadXml(string aStr)
        {
            MemoryStream stream = null;
            StreamWriter writer = null;
            XmlTextReader reader = null;
            try
            {
                stream = new MemoryStream();
                writer = new StreamWriter(stream);
                writer.Write(aStr);
                writer.Flush();
                stream.Position = 0;
                reader = new XmlTextReader(stream);
                // A null resolver stops the reader from fetching external DTDs or entities
                // referenced by the text.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "Alfa2ExternalConf")
                            {
                                this.ReadAttributesXml(reader);
                            }
                            else if (reader.Name == "Alfa2ExternalClassMap")
                            {
                                Alfa2ExternalClassMap mapClass = new Alfa2ExternalClassMap();
                                mapClass.ReadXml(reader);
                                mapClasses.Add(mapClass);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // Reading stops at the first end tag. Self-closing map elements
                            // produce no end tag, so with them this is the closing tag of the
                            // root. A map element written with a separate closing tag ends the
                            // read early.
                            return;
                    }
                }
            }
            finally
            {
                if (stream != null)
                    stream.Close();
                if (writer != null)
                    writer.Close();
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Unknown attributes are ignored. Unlike the class map, an unparsable boolean here makes
        /// XmlConvert.ToBoolean throw FormatException, and the exception leaves ReadXml after its
        /// cleanup.
        /// </summary>
        protected virtual void ReadAttributesXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "ConnectionString":
                        connString = reader.Value;
                        break;
                    case "LoginName":
                        loginName = reader.Value;
                        break;
                    case "LoginPassword":
                        loginPassword = reader.Value;
                        break;
                    case "Driver":
                        driver = reader.Value;
                        break;
                    case "AuthenticationMode":
                        authMode = reader.Value;
                        break;
                    case "CreatePersonIfNotFound":
                        bCreatePersonIfNotFound = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "AdjustPersonToEmail":
                        bAdjustPersonToEmail = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "SetExternalByPersonCN":
                        bSetExternalByPersonCN = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "PersonExternalPrefix":
                        personExternalPrefix = reader.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Each CompareKey entry is turned into its position in ExternalAttributes. That position
        /// then indexes both AlfaAttributes and the row. For example, with ExternalAttributes
        /// ["uid","mail"], AlfaAttributes ["Login","Email"] and CompareKey ["mail"], keyAttrs is
        /// [1], so an instance's Email is compared with row[1].
        /// </summary>
        public virtual AlfaReference FindInstance(AlfaDataSetRow aRow, Alfa2ExternalClassMap aMapClass)
        {
            AlfaIntArray keyAttrs = new();
            for (int i = 0; i < aMapClass.CompareKey.Count; i++)
            {
                int n = aMapClass.ExternalAttributes.IndexOf(aMapClass.CompareKey[i]);
                keyAttrs.Add(n);
            }

            AlfaInstArray arr = new AlfaInstArray();
            AlfaClass cls = ms.FindClassByName(aMapClass.AlfaClass);
            ms.GetClassInstances(cls, arr);
            // An instance matches only when every key value is defined and equal to the row's
            // value. The first match wins.
            for (int i = 0; i < arr.Count; i++)
            {
                bool ok = true;
                for (int j = 0; j < keyAttrs.Count; j++)
                {
                    string attr = aMapClass.AlfaAttributes[keyAttrs[j]];
                    AlfaValue val = arr[i].GetValue(attr);
                    AlfaValue val2 = aRow[keyAttrs[j]];
                    if (val == null || !val.Defined() || !val.Equals(val2))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                    return arr[i].Reference;
            }

            // If no listed instance matches, a query is built with one "Attr = value" term per
            // key, in prefix AND form. For example, key Email with the value O'Neil gives "(AND
            // Email = 'O''Neil' )", because quotes are doubled. Key values that are neither
            // Integer nor String add no term.
            AlfaSql searchSql = new AlfaSql(aMapClass.AlfaClass, "");
            string cnd = "";
            for (int i = 0; i < keyAttrs.Count; i++)
            {
                int n = keyAttrs[i];
                AlfaValue val = aRow[n];
                // An undefined key value throws here, instead of producing a query that could
                // match too broadly.
                if (!val.Defined())
                    throw new AlfaSolutionException(SolTr.Translate("Cannot find the external instance. The value is not defined."));
                AlfaValueType type = val.Type;
                if (type == AlfaValueType.Integer)
                    cnd += aMapClass.AlfaAttributes[n] + " = " + val.ToString() + " ";
                else if (type == AlfaValueType.String)
                {
                    string s = val.ToString();
                    s = s.Replace("'", "''");
                    cnd += aMapClass.AlfaAttributes[n] + " = '" + s + "' ";
                }
            }

            searchSql.Where = "(AND " + cnd + ")";
            AlfaDataSet instanceSet = ms.GetDataSet(searchSql);
            // Returns an empty reference when the query finds nothing, or the first row's
            // reference otherwise.
            if (instanceSet.Count == 0) return AlfaReference.Empty;
            return instanceSet[0].Reference;
        }

        /// <summary>
        /// Matches each eligible row to an instance. A missing instance is created when the map
        /// allows it, and its reference is also added to aNewRefs. The row's mapped values are then
        /// copied into the instance, and the instance's reference is written back into the row. Any
        /// exception clears the result and ends the transaction with a false result, so the caller
        /// gets an empty array. aNewRefs is not cleared in that case.
        /// </summary>
        public virtual AlfaRefArray CreateOrUpdateExternalInstances(AlfaDataSet ds, Alfa2ExternalClassMap aMapClass, AlfaRefArray aNewRefs, bool bOnlySelectedRows)
        {
            AlfaRefArray instArr = new();
            if (ds == null)
                return instArr;

            ms.GetActiveTransaction();
            ms.StartInMemoryTransaction(true);
            bool res = false;
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (bOnlySelectedRows && !ds[i].IsSelected)
                        continue;
                    // The first compare key column decides eligibility, so a map must define at
                    // least one compare key. Rows without that value are skipped rather than
                    // matched.
                    if (!ds.GetValue(i, aMapClass.CompareKey[0]).Defined())
                        continue;
                    AlfaReference r = FindInstance(ds[i], aMapClass);
                    AlfaInstance inst;
                    if (r.IsEmpty)
                    {
                        if (!aMapClass.CreateIfNotFound)
                            continue;
                        AlfaClass cls = ms.FindClassByName(aMapClass.AlfaClass);
                        inst = ms.CreateInstance(cls);
                        aNewRefs.Add(inst.Reference);
                    }
                    else
                    {
                        AlfaInstRef iref = new AlfaInstRef(r);
                        ms.GetInstanceForUpdate(iref);
                        inst = iref.Instance;
                    }
                    r = inst.Reference;
                    for (int j = 0; j < aMapClass.ExternalAttributes.Count; j++)
                    {
                        AlfaValue val = ds.GetValue(i, aMapClass.ExternalAttributes[j]);
                        // A column missing from the data set raises an exception. The catch below
                        // turns it into an empty result for the whole batch.
                        if (val == null)
                        {
                            string msg = string.Format(SolTr.Translate("Attribute {0} does not exist."), aMapClass.ExternalAttributes[j]);
                            throw new AlfaSolutionException(msg);
                        }
                        inst.PutValue(aMapClass.AlfaAttributes[j], val);
                    }
                    // Runs for updated instances as well as newly created ones.
                    AfterCreateInstance(inst, aMapClass);
                    // Storing the reference in the row lets callers link each processed row to its
                    // instance.
                    ds[i].Reference = r;
                    instArr.Add(inst.Reference);
                }
                res = true;
            }
            catch
            {
                instArr.Clear();
            }
            finally
            {
                ms.EndInMemoryTransaction(res, false);
            }
            return instArr;
        }

        /// <summary>
        /// Existing matches are only added to the result and are not modified. Every unmatched
        /// eligible row gets a new instance regardless of CreateIfNotFound. Failure handling is the
        /// same as in CreateOrUpdateExternalInstances.
        /// </summary>
        public virtual AlfaRefArray UpdateInstances(AlfaDataSet ds, Alfa2ExternalClassMap aMapClass, bool bOnlySelectedRows)
        {
            AlfaRefArray instArr = new();
            if (ds == null)
                return instArr;

            ms.StartInMemoryTransaction(true);
            bool res = false;
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (bOnlySelectedRows && !ds[i].IsSelected)
                        continue;
                    if (!ds.GetValue(i, aMapClass.CompareKey[0]).Defined())
                        continue;
                    AlfaReference r = FindInstance(ds[i], aMapClass);
                    if (!r.IsEmpty)
                    {
                        instArr.Add(r);
                        continue;
                    }
                    AlfaInstance inst = ms.CreateInstance(ms.FindClassByName(aMapClass.AlfaClass));

                    for (int j = 0; j < aMapClass.ExternalAttributes.Count; j++)
                    {
                        AlfaValue val = ds.GetValue(i, aMapClass.ExternalAttributes[j]);
                        if (val == null)
                        {
                            string msg = string.Format(SolTr.Translate("Attribute {0} does not exist."), aMapClass.ExternalAttributes[j]);
                            throw new AlfaSolutionException(msg);
                        }
                        inst.PutValue(aMapClass.AlfaAttributes[j], val);
                    }
                    AfterCreateInstance(inst, aMapClass);
                    ds[i].Reference = inst.Reference;
                    instArr.Add(inst.Reference);
                }
                res = true;
            }
            catch
            {
                instArr.Clear();
            }
            finally
            {
                ms.EndInMemoryTransaction(res, false);
            }
            return instArr;
        }

        /// <summary>
        /// Empty by default. Overrides run after the mapped values have been copied and while the
        /// in-memory transaction is still open.
        /// </summary>
        protected virtual void AfterCreateInstance(AlfaInstance anInst, Alfa2ExternalClassMap aMapClass)
        {
        }

        /// <summary>
        /// Fetches the map's data without an additional condition.
        /// </summary>
        public AlfaDataSet GetDataSet(Alfa2ExternalClassMap aMapClass)
        {
            return GetDataSet(aMapClass, "");
        }

    }

}
