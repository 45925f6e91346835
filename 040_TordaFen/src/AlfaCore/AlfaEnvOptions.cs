using System;
using System.Linq;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Environment options of the meta-model: product and configuration info, SQL dialect,
    /// solution handler, help file, extra assemblies and the concurrent user limit. Stored as one
    /// "EnvOptions" row of the view definition class (ALFA_GUIDEF), whose CONTENT holds the
    /// options as XML.
    /// </summary>
    public partial class AlfaEnvOptions : IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaEnvOptions";

        /// <summary>
        /// NAME and TYPE of the row that stores the options.
        /// </summary>
        public const string DB_TYPE = "EnvOptions";

        private readonly AlfaProductInfo productInfo = new AlfaProductInfo();
        private AlfaStrArray assemblies = new AlfaStrArray();

        public AlfaEnvOptions()
        {
        }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>
        /// Product name, version and configuration of the meta-model.
        /// </summary>
        public AlfaProductInfo ProductInfo
        {
            get { return productInfo; }
        }

        /// <summary>
        /// Version of the product that last saved the meta-model ("major.minor.build.revision.customer").
        /// </summary>
        public string ProductVersion
        {
            get { return productInfo.Version.ToString(); }
            set { productInfo.Version.Set(value ?? ""); }
        }

        public string ConfigName
        {
            get { return productInfo.ConfigName; }
            set { productInfo.ConfigName = value ?? ""; }
        }

        public string ConfigVersion
        {
            get { return productInfo.ConfigVersion; }
            set { productInfo.ConfigVersion = value ?? ""; }
        }

        /// <summary>
        /// SQL dialect the meta-model is restricted to.
        /// </summary>
        public SqlStandards SqlStandard
        {
            get { return productInfo.SqlStandard; }
            set { productInfo.SqlStandard = value; }
        }

        /// <summary>
        /// Assembly and class of the solution handler; empty for none.
        /// </summary>
        public string SolutionHandlerAssembly { get; set; } = "";

        public string SolutionHandlerClass { get; set; } = "";

        public string HelpFile { get; set; } = "";

        /// <summary>
        /// Assemblies loaded for the dynamic code in LOCAL or DEFAULT environments.
        /// </summary>
        public AlfaStrArray Assemblies
        {
            get { return assemblies; }
            set { assemblies = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// Most sessions allowed at once; -1 for no limit.
        /// </summary>
        public int ConcurrentUserLimit { get; set; } = -1;

        /// <summary>Name of the solution (the product name of the meta-model).</summary>
        public string Name
        {
            get { return productInfo.Name ?? ""; }
            set { productInfo.Name = value ?? ""; }
        }

        /// <summary>The solution's logo and icon images (image file content), set by the standard meta-model.</summary>
        public byte[] SolutionLogo { get; set; }

        public byte[] SolutionIcon { get; set; }

        /// <summary>The logo image a configuration (customer) adds to the solution.</summary>
        public byte[] CustomerLogo { get; set; }

        /// <summary>Removes the solution logo, the solution icon and the customer's logo, as the flags say.</summary>
        public void ClearImages(bool bSolutionLogo, bool bSolutionIcon, bool bCustomerLogo)
        {
            if (bSolutionLogo)
                SolutionLogo = null;
            if (bSolutionIcon)
                SolutionIcon = null;
            if (bCustomerLogo)
                CustomerLogo = null;
        }

        /// <summary>Takes the product info (name, version, SQL standard...) of the standard meta-model's options.</summary>
        public void UpdateProductInfo(AlfaEnvOptions anOptions)
        {
            productInfo.UpdateInfo(anOptions.productInfo);
        }

        /// <summary>Takes the customer part of the product info (configuration name and version when asked) of a configuration's options.</summary>
        public void UpdateCustomerProductInfo(AlfaEnvOptions anOptions, bool bIncludeConfigurationNameAndVersion)
        {
            productInfo.UpdateCustomerInfo(anOptions.productInfo, bIncludeConfigurationNameAndVersion);
        }

        /// <summary>
        /// True when a configuration written for the other options' SQL standard may be taken: it
        /// uses the common standard or the same one as this meta-model.
        /// </summary>
        public bool CheckSqlStandards(AlfaEnvOptions aConfigOptions)
        {
            return aConfigOptions.SqlStandard == SqlStandards.Common || aConfigOptions.SqlStandard == SqlStandard;
        }

        public void Clear()
        {
            productInfo.Clear();
            productInfo.ConfigName = "";
            productInfo.ConfigVersion = "";
            SolutionHandlerAssembly = "";
            SolutionHandlerClass = "";
            HelpFile = "";
            HelpIndexFile = Source = NameSpace = AssemblyPath = "";
            assemblies.Clear();
            ConcurrentUserLimit = -1;
            ClearImages(true, true, true);
        }

        #region Database

        /// <summary>
        /// Loads the options from the "EnvOptions" row of the view definition class. Without such
        /// a row (or class) the options are only cleared.
        /// </summary>
        public void ReadFromDatabase(AlfaModelSource ms)
        {
            Clear();
            AlfaClass viewClass = ms.FindClassByName(AlfaViewManager.VIEW_CLASS);
            if (viewClass == null)
                return;

            AlfaSql sql = new AlfaSql(viewClass.Name, "CONTENT");
            sql.Where = "TYPE = '" + DB_TYPE + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds == null || ds.Count == 0)
                return;

            string content = ds[0].GetString(0, false);
            if (!string.IsNullOrWhiteSpace(content))
                XmlSerializableUtils.ReadXml(this, XMLTAG, content);
        }

        /// <summary>
        /// Writes the options into the "EnvOptions" row of the view definition class, creating the
        /// row when it does not exist. A transaction is opened only when none is active.
        /// </summary>
        public void SaveIntoDatabase(AlfaModelSource ms)
        {
            AlfaClass viewClass = ms.FindClassByName(AlfaViewManager.VIEW_CLASS);
            if (viewClass == null)
                throw new AlfaCoreException(Tr.Translate("The class <" + AlfaViewManager.VIEW_CLASS + "> has not been found"));

            AlfaSql sql = new AlfaSql(viewClass.Name, "NAME");
            sql.Where = "TYPE = '" + DB_TYPE + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            AlfaReference rowRef = (ds != null && ds.Rows != null && ds.Rows.Any()) ? ds.Rows.First().Reference : AlfaReference.Empty;

            bool newTransStarted = ms.GetActiveTransaction() == null;
            if (newTransStarted)
                ms.StartInMemoryTransaction(true);
            bool isSuccess = false;
            try
            {
                AlfaInstance inst = rowRef.IsEmpty ? ms.Context.CreateInstance(viewClass.Name) : ms.GetInstanceForUpdate(rowRef);
                inst.PutValue("NAME", DB_TYPE);
                inst.PutValue("TYPE", DB_TYPE);
                inst.PutValue("CONTENT", XmlSerializableUtils.WriteXml(this));
                isSuccess = true;
            }
            finally
            {
                if (newTransStarted)
                    ms.EndInMemoryTransaction(isSuccess, false);
            }
        }

        #endregion

        #region Xml

        public void ReadXml(XmlReader reader)
        {
            Clear();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "SolutionHandlerAssembly":
                        SolutionHandlerAssembly = reader.Value;
                        break;
                    case "SolutionHandlerClass":
                        SolutionHandlerClass = reader.Value;
                        break;
                    case "HelpFile":
                        HelpFile = reader.Value;
                        break;
                    case "HelpIndexFile":
                        HelpIndexFile = reader.Value;
                        break;
                    case "Source":
                        Source = reader.Value;
                        break;
                    case "NameSpace":
                        NameSpace = reader.Value;
                        break;
                    case "AssemblyPath":
                        AssemblyPath = reader.Value;
                        break;
                    case "Assemblies":
                        assemblies = new AlfaStrArray(reader.Value, ';');
                        break;
                    case "ConcurrentUserLimit":
                        ConcurrentUserLimit = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "SolutionLogo":
                        SolutionLogo = Convert.FromBase64String(reader.Value);
                        break;
                    case "SolutionIcon":
                        SolutionIcon = Convert.FromBase64String(reader.Value);
                        break;
                    case "CustomerLogo":
                        CustomerLogo = Convert.FromBase64String(reader.Value);
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaProductInfo")
                    productInfo.ReadXml(reader);
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("SolutionHandlerAssembly", SolutionHandlerAssembly);
            xmlWriter.WriteAttributeString("SolutionHandlerClass", SolutionHandlerClass);
            xmlWriter.WriteAttributeString("HelpFile", HelpFile);
            xmlWriter.WriteAttributeString("HelpIndexFile", HelpIndexFile);
            xmlWriter.WriteAttributeString("Source", Source);
            xmlWriter.WriteAttributeString("NameSpace", NameSpace);
            xmlWriter.WriteAttributeString("AssemblyPath", AssemblyPath);
            xmlWriter.WriteAttributeString("Assemblies", string.Join(";", assemblies));
            xmlWriter.WriteAttributeString("ConcurrentUserLimit", XmlConvert.ToString(ConcurrentUserLimit));
            if (SolutionLogo != null)
                xmlWriter.WriteAttributeString("SolutionLogo", Convert.ToBase64String(SolutionLogo));
            if (SolutionIcon != null)
                xmlWriter.WriteAttributeString("SolutionIcon", Convert.ToBase64String(SolutionIcon));
            if (CustomerLogo != null)
                xmlWriter.WriteAttributeString("CustomerLogo", Convert.ToBase64String(CustomerLogo));
            productInfo.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
