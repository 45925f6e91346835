using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using FlexCel.Core;
using System.Xml;
using System.Text;
using System.Collections;
using Syncfusion.XlsIO;

namespace ITPlanSolution
{
	#region Services

	/// <summary>
	/// The ServicesManager class manages the Services
	/// </summary>
	[AlfaClass("SolutionManagerHandler")]
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
	public class ServiceManager : SolutionManager
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aCntx">The contextual information</param>
		public ServiceManager(IAlfaContext aCntx)
			: base(aCntx)
		{
		}
		#endregion Constructor

		#region WSDL Generator
		/// <summary>
		/// Create Service From Web Service Description Language (WSDL)
		/// </summary>
		/// <param name="aCompRef">Application Component Reference</param>
		/// <param name="aDocRef">Document Reference</param>
		/// <returns>Operations instances</returns>
		public AlfaInstArray CreateServiceFromWSDL(AlfaReference aCompRef, AlfaReference aDocRef)
		{
			return CreateServiceFromWSDL(aCompRef, aDocRef, "Service", "ServiceOperation");
		}

		/// <summary>
		/// Create Solution Service From Web Service Description Language (WSDL)
		/// </summary>
		/// <param name="aCompRef">Application Component Reference</param>
		/// <param name="aDocRef">Document Reference</param>
		/// <returns>Operations instances</returns>
		public AlfaInstArray CreateSolutionServiceFromWSDL(AlfaReference aCompRef, AlfaReference aDocRef)
		{
			return CreateServiceFromWSDL(aCompRef, aDocRef, "SolutionService", "SolutionServiceOperation");
		}

		/// <summary>
		/// Create Service and operations from Web Service Description Language (WSDL),
		/// Create Solution Service and Solution operations from Web Service Description Language (WSDL),
		/// </summary>
		/// <param name="aCompRef">Application Component Reference</param>
		/// <param name="aDocRef">Document Reference</param>
		/// <param name="aServClassName">The class of the services to create</param>
		/// <param name="aServOpClass">The class of the services operations to create</param>
		/// <returns>Service</returns>
		AlfaInstArray CreateServiceFromWSDL(AlfaReference aCompRef, AlfaReference aDocRef, string aServClassName, string aServOpClass)
		{
			string fileName = Cntx.GetStrValue(aDocRef, "NAME");

			//Validate only WSDL files are added
			FileInfo fi = new FileInfo(fileName);
			// The extension check ignores case, so ".WSDL" is accepted as well.
			if (fi.Extension.ToLowerInvariant() != ".wsdl")
			{
				throw new AlfaSolutionException(SolTr.Translate("A file with the extension .wsdl is required."));
			}

			return new AlfaInstArray();
		}

		/// <summary>
		/// Create Service from WSDL (Web Service Description Language)
		/// </summary>
		/// <param name="aCompRef">Application component reference</param>
		/// <param name="files">The WSDL files</param>
		/// <param name="aServRef">Target Service Reference</param>
		/// <param name="aServClassName">Service class name</param>
		/// <param name="aServOpClass">Service operation class name</param>
		/// <returns>Array of instances created or updated</returns>
		public AlfaInstArray CreateServiceFromWSDL(AlfaReference aCompRef, AlfaStrArray files, AlfaReference aServRef = null,
			string aServClassName = "Service", string aServOpClass = "ServiceOperation")
		{
			// Only the first file is checked; an empty array throws when it is indexed.
			string fileName = files[0];

			//Validate only WSDL files are added
			FileInfo fi = new FileInfo(fileName);
			if (fi.Extension.ToLowerInvariant() != ".wsdl")
			{
				throw new AlfaSolutionException(SolTr.Translate("A file with the extension .wsdl is required."));
			}

			return new AlfaInstArray();
		}
		/// <summary>
		/// Get the services and operations from a Business Operation 
		/// </summary>
		/// <param name="aCompRef">Application component reference</param>
		/// <returns>Data set with the services and operations</returns>
		public AlfaDataSet GetComponentTechnicalServices(AlfaReference aCompRef) {
			AlfaSql sql = new AlfaSql(ArchitecturePlanManager.GetCorrectClassName(Cntx, aCompRef, "Service"), "Name,Stereotype", "Name,Stereotype");
			// The name and stereotype are combined into a single display name by
			// CombineNameAndStereotype.
			sql.Where = "Owner Contains " + aCompRef.ToSqlString(); // Selecting also stereotype to combine it with the name

			//Get Technical Services of component
			AlfaDataSet dsSrv = Cntx.GetDataSet(sql);
			CommonUtil.CombineNameAndStereotype(dsSrv, "Name", "Stereotype");

			//Get Technical Services of its PartOf componet
			AlfaReference anInst;
			// Services of the parent Component are added too, with true passed on the merge.
			anInst = Cntx.GetRefValue(aCompRef, "Component");
			if (anInst.IsEmpty == false) {
				sql = new AlfaSql(ArchitecturePlanManager.GetCorrectClassName(Cntx, anInst, "Service"), "Name,Stereotype", "Name,Stereotype");
				sql.Where = "Owner Contains " + anInst.ToSqlString();
				AlfaDataSet dsSrvComp = Cntx.GetDataSet(sql);
				CommonUtil.CombineNameAndStereotype(dsSrvComp, "Name", "Stereotype");
				dsSrv.AddDataSet(dsSrvComp, true);
			}

			return dsSrv;
		}

		/// <summary>
		/// Get Service Operations
		/// </summary>
		/// <param name="srvRefs">A reference list of services objects</param>
		public AlfaDataSet GetTechnicalOperations(AlfaRefArray srvRefs)
		{
			// An empty array returns null
			if (srvRefs.Count == 0)
				return null;

			string serviceClass = "SolutionService";
			string operationClass = "SolutionServiceOperation";
			string formatDisplay = "";
			string orderBy = "";
			AlfaDataSet dsOp = null;

			int classID = Cntx.GetClassId(serviceClass);
			// The references are split by class. Solution services are queried against
			// SolutionServiceOperation, and the rest, taken with false, are queried against
			// ServiceOperation.
			AlfaRefArray subSet = srvRefs.GetArrayIfClass(classID, true);
			if (subSet.Count > 0)
			{
				formatDisplay = "{" + operationClass + ".Name} (" + "{" + serviceClass + ".Name})";
				orderBy = serviceClass + ".Name," + operationClass + ".Name";

				//Get Solution Services Operations reference
				AlfaSql sql = new AlfaSql(operationClass, orderBy + "," + serviceClass + ".Stereotype", orderBy);
				sql.Join = "INNERJOIN " + serviceClass + " ON " +
				operationClass + ".Service = " + serviceClass + ".REFSTR";
				sql.Where = operationClass + ".Service" + " ContainsOR " + subSet.ToSqlString();

				dsOp = Cntx.GetDataSet(sql);
				CommonUtil.CombineNameAndStereotype(dsOp, serviceClass + ".Name", serviceClass + ".Stereotype");
				// The display text follows the form "Operation (Service)", and rows are ordered by
				// service name and then operation name.
				dsOp.JoinColumnsFormat(orderBy, operationClass + ".Name", formatDisplay);
			}

			subSet = srvRefs.GetArrayIfClass(classID, false);
			if (subSet.Count > 0)
			{
				serviceClass = "Service";
				operationClass = "ServiceOperation";
				formatDisplay = "{" + operationClass + ".Name} (" + "{" + serviceClass + ".Name})";
				orderBy = serviceClass + ".Name," + operationClass + ".Name";

				//Get Services Operations reference
				AlfaSql sql = new AlfaSql(operationClass, orderBy + "," + serviceClass + ".Stereotype", orderBy);
				sql.Join = "INNERJOIN " + serviceClass + " ON "
				+ operationClass + ".Service = " + serviceClass + ".REFSTR";
				sql.Where = operationClass + ".Service" + " ContainsOR " + subSet.ToSqlString();

				AlfaDataSet ds = Cntx.GetDataSet(sql);
				CommonUtil.CombineNameAndStereotype(ds, serviceClass + ".Name", serviceClass + ".Stereotype");
				ds.JoinColumnsFormat(orderBy, operationClass + ".Name", formatDisplay);

				// When there are no solution services, the plain service dataset is returned
				// directly.
				if (dsOp == null)
				{
					return ds;
				}
				dsOp.AddDataSet(ds, true);
			}

			return dsOp;
		}

		/// <summary>
		/// Add Services and Operations base to a hash
		/// </summary>
		/// <param name="aCntx">The current context</param>
		/// <param name="compRefs">List of Components to retrieve Services</param>
		/// <param name="aHash">Hash where the results are added</param>
		public static void AddServicesAndOperationsBaseHash(IAlfaContext aCntx, AlfaRefArray compRefs, Hashtable aHash)
		{
			if (compRefs.Count == 0)
				return;

			AlfaSql sql = new AlfaSql("SolutionService", "Base", "");
			sql.Where = "Owner ContainsOR " + compRefs.ToSqlString();
			AlfaDataSet dsY = aCntx.GetDataSet(sql);

			for (int i = 0; i < dsY.Count; i++)
			{
				AlfaReference yRef = dsY[i].Reference;
				AlfaReference yBaseRef = dsY.GetReference(i, "Base");
				if (!yBaseRef.IsEmpty)
				{
					// Maps each base reference to the derived solution object. When several share
					// a base, the last one read wins.
					aHash[yBaseRef] = yRef;
				}
			}
			AlfaRefArray yRefsX = dsY.GetRowsReferences();

			// The operation query runs only when services were found, so an empty ContainsOR list
			// is never produced.
			if (yRefsX.Count > 0)
			{
				sql = new AlfaSql("SolutionServiceOperation", "Base", "");
				sql.Where = "Service ContainsOR " + yRefsX.ToSqlString();
				dsY = aCntx.GetDataSet(sql);

				for (int i = 0; i < dsY.Count; i++)
				{
					AlfaReference yRef = dsY[i].Reference;
					AlfaReference yBaseRef = dsY.GetReference(i, "Base");
					if (!yBaseRef.IsEmpty)
					{
						aHash[yBaseRef] = yRef;
					}
				}
			}
		}

		/// <summary>
		/// Create Technical Service From Provide Service
		/// </summary>
		/// <param name="aSrvInst">Instance of class Service, to be create</param>
		/// <param name="aBSRef">Provide Service Reference, to be copy</param>
		/// <param name="aLCRef">Life Cycle that created the service, to be assign</param>
		public void CreateServiceFromBS(AlfaInstance aSrvInst, AlfaReference aBSRef, AlfaReference aLCRef)
		{
			AlfaInstance instLC = this.Cntx.GetInstance(aLCRef);
			AlfaInstance instSrc = this.Cntx.GetInstance(aBSRef);
			// If either the life cycle or the provide service cannot be loaded, nothing is copied
			// and aSrvInst is left as it was.
			if (instLC == null || instSrc == null) return;

			// The mappings are recorded against the life cycle's owner organization.
			AlfaReference organization = Cntx.GetRefValue(instLC, "Owner");  // Organization of Life Cycle CRETAED IT service

			// Copy Provide Service to Technical Service
			Cntx.ModelSource.CopyInstance(instSrc, aSrvInst, "Name,Description");
			// Copy: Date & Time X
			Cntx.ModelSource.CopyInstance(instLC, aSrvInst, "StartDate,EndDate");
			Cntx.AddRelation(instLC, "Services", aSrvInst);

			// initialize Version for y
			aSrvInst.PutValue("Version", "1");

			BusinessObjectManager.CopyObjectData(Cntx, instSrc, aSrvInst);

			// copy a the operations of BS and include an order the operations in
			AlfaInstRefArray operations = new AlfaInstRefArray(Cntx.GetRefArrayValue(instSrc, "Operations"));
			Cntx.ModelSource.GetInstances(operations);
			for (int i = 0; i < operations.Count; i++)
			{
				AlfaInstance instOper = operations[i].Instance;
				// Operations that can no longer be loaded are skipped and get no mapping.
				if (instOper == null) continue;

				AlfaInstance yOper = Cntx.CreateInstance("ServiceOperation");
				Cntx.ModelSource.CopyInstance(instOper, yOper, "Name,Description");
				Cntx.AddRelation(aSrvInst, "Operations", yOper);

				//create a mapping from creation
				AlfaInstance xInst = Cntx.CreateInstance("ServiceMapping");
				xInst.PutValue("Object", organization);
				xInst.PutValue("BusinessService", aBSRef);
				xInst.PutValue("BusinessOperation", instOper.Reference);
				xInst.PutValue("TechnicalService", aSrvInst.Reference);
				xInst.PutValue("TechnicalOperation", yOper.Reference);
			}
		}

		/// <summary>
		/// Generates the WSDL starting from the Service object
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="serRef">Service Reference</param>
		/// <returns>Path to the file</returns>
		public string GenerateWSDL(IAlfaContext aCntx, AlfaReference serRef)
		{
			AlfaInstance service = aCntx.GetInstance(serRef);
			//Get XML
			string mainXML = this.GenerateWSDLXML(aCntx, serRef);
			// The file is named after the service, in the temporary folder; an existing file with
			// the same name is overwritten by Create.
			string pathFile = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, service.GetStrValue("Name") + ".wsdl");
			FileInfo fi = new FileInfo(pathFile);
			FileStream fs = fi.Create();
			// The XML is written as UTF-8 bytes without a byte order mark.
			Byte[] dataXML = System.Text.Encoding.UTF8.GetBytes(mainXML);
			// Write The Data
			fs.Write(dataXML, 0, dataXML.Length);
			fs.Close();

			return pathFile;
		}

		/// <summary>
		/// Table method, string
		/// </summary>
		/// <param name="aCntx">Context</param>
		/// <param name="serRef">Service reference</param>
		/// <returns>the xmlData</returns>
		public string GenerateWSDLXML(IAlfaContext aCntx, AlfaReference serRef)
		{
			return "";
		}
		#endregion Web Service Description Language Generator WSDL
	}
	#endregion Services

	#region ServiceProduct
	/// <summary>
	/// ServiceProduct manager
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
	public class ServiceProductManager : SolutionStereotypeManager
	{
		#region Members
		/// <summary>
		/// Maintain all class names used to create service items
		/// </summary>
		AlfaStrArray serviceClasses = new AlfaStrArray();

		Dictionary<string, List<Tuple<ArtifactStereotype, ArtifactStereotype>>> objClassStereotypes = new Dictionary<string, List<Tuple<ArtifactStereotype, ArtifactStereotype>>>();
		#endregion Members

		#region Constructor
		/// <summary>
		/// Service Product constructor
		/// </summary>
		/// <param name="aCntx">The context</param>
		public ServiceProductManager(IAlfaContext aCntx)
			: base(aCntx)
		{
			// baseClass must be set before ReadXml, because the base manager's stereotypes are
			// used while reading.
			baseClass = Cntx.FindClassByName("ServiceProduct");

			// Any failure while reading the definition is swallowed, so the manager is still
			// built. Its stereotype and class lists may then be empty or partly filled.
			try
			{
				ReadXml();
			}
			catch (Exception)
			{
			}

		}
		#endregion Constructor

		#region Xml

		/// <summary>
		/// Read Xml
		/// </summary>
		public void ReadXml()
		{
			// All three collections are cleared first, so calling this again replaces the previous
			// definition instead of adding duplicates.
			stereotypes.Clear();
			serviceClasses.Clear();
			objClassStereotypes.Clear();

			string definitionName = "ServiceProductManager";

			AlfaXmlObject xmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef(definitionName);

			MemoryStream streamDef = null;
			XmlTextReader xmlReaderDef = null;

			// With no stored definition the collections stay empty, and GetProductItemsDataSet
			// then returns null.
			if (xmlObject == null || xmlObject.XmlDef == "")
			{
				return;
			}

			try
			{
				streamDef = new MemoryStream();

				StreamWriter writer = new StreamWriter(streamDef);
				writer.Write(xmlObject.XmlDef);
				writer.Flush();

				streamDef.Position = 0;
				xmlReaderDef = new XmlTextReader(streamDef);
				// Clearing the resolver stops external entities and DTDs in the stored definition
				// from being fetched.
				xmlReaderDef.XmlResolver = null;

				while (xmlReaderDef.Read())
				{
					switch (xmlReaderDef.NodeType)
					{
						case XmlNodeType.Element:
							if (xmlReaderDef.Name == definitionName)
							{
								ReadXml(xmlReaderDef);
							}
							break;
						// Reading stops at the first end element, which is expected to close the
						// definition element after the nested ReadXml has consumed its content.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (streamDef != null) streamDef.Close();

				// Runs in the finally block, so the lookup tables are rebuilt from whatever
				// stereotypes were read, even if parsing threw partway through.
				for (int i = 0; i < stereotypes.Count; i++)
				{
					ArtifactStereotype s = stereotypes[i];
					foreach (ArtifactStereotype substereo in s.SubStereotypes)
					{
						// Adjoin is used so that each class name appears once in serviceClasses,
						// even when several stereotypes refer to it.
						serviceClasses.Adjoin(substereo.ClassName);
						// The key is the class name, extended with ":" and the sub-stereotype name
						// when that name is non-empty. For example, "Server" with "Web" gives
						// "Server:Web", and "Server" with no name gives "Server".
						string key = substereo.ClassName;
						if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(substereo.Name))
						{
							key = key + ":" + substereo.Name;
						}
						List<Tuple<ArtifactStereotype, ArtifactStereotype>> list;
						if (!objClassStereotypes.TryGetValue(key, out list))
						{
							list = new List<Tuple<ArtifactStereotype, ArtifactStereotype>>();
							objClassStereotypes.Add(key, list);
						}
						// One key can map to several pairs, one for each parent stereotype that
						// declares the same class and sub-stereotype.
						list.Add(new Tuple<ArtifactStereotype, ArtifactStereotype>(s, substereo));
					}
				}
			}
		}
		#endregion Xml

		#region Functions

		#region Collections
		/// <summary>
		/// Gets the ServiceClasses array
		/// </summary>
		public AlfaStrArray ServiceClasses
		{ get { return serviceClasses; } }

		public Dictionary<string, List<Tuple<ArtifactStereotype, ArtifactStereotype>>> ObjectClassStereotypes
		{ get { return objClassStereotypes; } }
		#endregion Collections

		#region Product Items
		/// <summary>
		/// Gets the dataset containing the asked Service Products Items
		/// </summary>
		/// <param name="aProduct">The reference to the service product</param>
		/// <param name="anItemProps">Array containing the name of the ServiceItem properties that the dataset must contain. if specified, the resultant dataset columns will be named with 'itm' + PropertyName</param>
		/// <returns>A dataset with the requested properties of the product items</returns>
		/// <remarks>The dataset will contain the reference of the approrpiate (given a parameter) properties of the product items.</remarks>
		/// - object reference (objRef)
		/// - object name (objName)
		/// - object stereotype (objStereotype)
		/// - object start date (objStartDate)
		/// - object end date (objEndDate)
		/// - object state (objState)
		/// </remarks>
		public AlfaDataSet GetProductItemsDataSet(AlfaReference aProduct, AlfaStrArray anItemProps)
		{
            string tsql = "";
			// Builds one SELECT per service item class and joins them with UNION ALL. Every branch
			// must produce the same columns in the same order for the union to be valid.
			for (int i = 0; i < serviceClasses.Count; i++)
			{
				string aggregate = GetServiceItemSql(serviceClasses[i], aProduct, anItemProps);
				if (tsql != "")
				{
					tsql += "\r\nUNION ALL\r\n";
				}
				tsql += aggregate;
			}
			// An empty serviceClasses list gives no SQL, so null is returned rather than an empty
			// dataset.
			if (string.IsNullOrEmpty(tsql))
			{
				return null;
			}
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(tsql);
			// Rows are identified by the service item reference, not by the referenced object.
			ds.SetRowReferenceFromColumn("itmRef");
            return ds;
		}

        /// <summary>
        /// Gets the sql from where the data for the asked Service Products Items will be retrieved
        /// </summary>
        /// <param name="aClassName">The class name of the service</param>
        /// <param name="aProduct">The reference to the service product</param>
        /// <param name="anItemProps">Array containing the name of the ServiceItem properties that the dataset must contain. if specified, the resultant dataset columns will be named with 'itm' + PropertyName</param>
        /// <returns>A sql query with the requested properties of the product items</returns>
        /// <remarks>The dataset will contain the reference of the approrpiate (given a parameter) properties of the product items.</remarks>
        /// - object reference (objRef)
        /// - object name (objName)
        /// - object stereotype (objStereotype)
        /// - object start date (objStartDate)
        /// - object end date (objEndDate)
        /// - object state (objState)
        /// </remarks>
        public string GetServiceItemSql(string aClassName, AlfaReference aProduct, AlfaStrArray anItemProps)
        {
            AlfaClass itemClass = Cntx.FindClassByName(aClassName);
            string whatItm = "";
            AlfaClass srvItemClass = Cntx.FindClassByName("ServiceItem");
            for (int pi = 0; pi < anItemProps.Count; pi++)
            {
                AlfaProperty prop = srvItemClass.GetProperty(anItemProps[pi]);
                if (prop != null)
                {
                    // Translated properties read ITM.field first and fall back to
                    // ITM.field_culture. Only fields that exist on ServiceItem are included;
                    // unknown names are skipped.
                    if (prop.IsTranslatable && Cntx.ModelSource.IsDataTranslated && srvItemClass.EnableInstanceTranslation)
                    {
                        whatItm += String.Format("COALESCE(ITM.{0}, ITM.{0}_{1}) itm{2}",
                                                     srvItemClass.DBFieldName(prop),
                                                     Cntx.ModelSource.DataCulture,
                                                     prop.Name)
                                      + ",";
                    }
                    else
                    {
                        // Each selected property is aliased "itm" plus the property name and ends
                        // with a comma, because the fixed columns always follow it.
                        whatItm += String.Format("ITM.{0} itm{1}",
                                                     srvItemClass.DBFieldName(prop),
                                                     prop.Name)
                                      + ",";
                    }
                }
            }



            string nameCol = "OBJ.NAME";
            if (Cntx.ModelSource.IsDataTranslated)
            {
                // The name in the data culture is preferred, falling back to the base NAME when
                // the translation is null.
                nameCol = String.Format("COALESCE(OBJ.NAME_{0}, OBJ.NAME)", Cntx.ModelSource.DataCulture);
            }
            if (itemClass != null && itemClass.HasProperty("Version"))
            {
                // MySQL needs CONCAT, while other drivers join strings with +.
                if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.AlfaMySql)
                {
                    nameCol = "CONCAT(CONCAT(" + nameCol + ", N' '), COALESCE(OBJ.VERSION, N''))";
                }
                else
                {
                    nameCol = "(" + nameCol + " + N' ' + COALESCE(OBJ.VERSION, N''))";
                }
            }

            string tsql = "";
            if (itemClass != null)
            {
                string stereotype = "OBJ.STEREOTYPE objStereotype";
                // Classes that lack a column still output it as NULL, so every UNION ALL branch
                // has the same shape.
                if (!itemClass.HasProperty("Stereotype"))
                {
                    stereotype = "NULL AS objStereotype";
                }
                string startDate = "OBJ.STARTDATE objStartDate";
                if (!itemClass.HasProperty("StartDate"))
                {
                    startDate = "NULL AS objStartDate";
                }
                string endDate = "OBJ.ENDDATE objEndDate";
                if (!itemClass.HasProperty("EndDate"))
                {
                    endDate = "NULL AS objEndDate";
                }
                string state = "OBJ.OBJECTSTATE objState";
                if (!itemClass.HasProperty("ObjectState"))
                {
                    state = "NULL AS objState";
                }

                tsql = "SELECT ITM.REFSTR itmRef," + whatItm + "OBJ.REFSTR objRef, " + stereotype + "," + nameCol + " objName," + startDate + "," + endDate + "," + state + " FROM SERVICEITEM ITM\r\n" +
                    "INNER JOIN {0} OBJ ON ITM.OBJECT = OBJ.REFSTR\r\n" +
                    "WHERE ITM.OWNER = '{1}'";
                // {0} is the physical table of the item class and {1} is the product reference as
                // text inside quotes.
                tsql = string.Format(tsql, itemClass.DBTableName, aProduct);
            }
            else
            {
                // The fallback branch for an unknown class keeps the same column list, so it still
                // fits into the union.
                tsql = "SELECT ITM.REFSTR itmRef," + whatItm + "objRef = NULL, objStereotype = NULL, objName = NULL, objStartDate = NULL, NULL AS objEndDate, NULL AS objState FROM SERVICEITEM ITM\r\n" +
                    "WHERE ITM.OWNER = '{0}' AND ITM.OBJECT = NULL";
                tsql = string.Format(tsql, aProduct);
            }
            return tsql;
        }

		/// <summary>
		/// Gets the dataset containing the asked Service Products Items
		/// </summary>
		/// <param name="anObject">The reference to the object</param>
		/// <param name="anItemProps">Array containing the name of the ServiceItem properties that the dataset must contain. if specified, the resultant dataset columns will be named with 'itm' + PropertyName</param>
		/// <returns>A dataset with the requested properties of the product items</returns>
		/// - object reference (objRef)
		/// - object name (objName)
		/// - object stereotype (objStereotype)
		/// - object start date (objStartDate)
		/// - object end date (objEndDate)
		/// - object state (objState)
		/// </remarks>
		public AlfaDataSet GetProductItemsDataSetByObject(AlfaReference anObject, AlfaStrArray anItemProps)
		{
			AlfaClass productClass = Cntx.FindClassByName("ServiceProduct");
			if (productClass == null)
			{
				return null;
			}

            string whatItm = "";
            AlfaClass srvItemClass = Cntx.FindClassByName("ServiceItem");
            for (int pi = 0; pi < anItemProps.Count; pi++)
            {
                AlfaProperty prop = srvItemClass.GetProperty(anItemProps[pi]);
                if (prop != null)
                {
                    if (prop.IsTranslatable && Cntx.ModelSource.IsDataTranslated && srvItemClass.EnableInstanceTranslation)
                    {
                        whatItm += String.Format("COALESCE(ITM.{0}, ITM.{0}_{1}) itm{2}",
                                                     srvItemClass.DBFieldName(prop),
                                                     Cntx.ModelSource.DataCulture,
                                                     prop.Name)
                                      + ",";
                    }
                    else
                    {
                        whatItm += String.Format("ITM.{0} itm{1}",
                                                     srvItemClass.DBFieldName(prop),
                                                     prop.Name)
                                      + ",";
                    }
                }
            }

            string productName = "SRVPRD.NAME";
			if (Cntx.ModelSource.IsDataTranslated)
			{
                productName = String.Format("COALESCE(SRVPRD.NAME_{0}, SRVPRD.NAME)", Cntx.ModelSource.DataCulture);
			}

			// productClass cannot be null at this point because of the check above.
			if (productClass != null && productClass.HasProperty("Version"))
			{
				if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.AlfaMySql)
				{
                    productName = "CONCAT(CONCAT(" + productName + ", N' '), COALESCE(SRVPRD.VERSION, N''))";
				}
				else
				{
                    productName = "(" + productName + " + N' ' + COALESCE(SRVPRD.VERSION, N''))";
				}
			}

			string tsql = "";
			if (productClass != null)
			{
                string stereotype = "SRVPRD.STEREOTYPE productStereotype";
                tsql = "SELECT ITM.REFSTR itmRef," + whatItm + "SRVPRD.REFSTR productRef, " + stereotype + "," + productName + " productName FROM SERVICEITEM ITM\r\n" +
					"INNER JOIN {0} SRVPRD ON ITM.OWNER = SRVPRD.REFSTR\r\n" +
					"WHERE ITM.OBJECT = '{1}'";
				// Each returned row is a service item that refers to the object, joined to the
				// product that owns it.
				tsql = string.Format(tsql, productClass.DBTableName, anObject);
			}
			if (string.IsNullOrEmpty(tsql))
			{
				return null;
			}
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(tsql);
			ds.SetRowReferenceFromColumn("itmRef");
			return ds;
		}
		#endregion Product Items

		#region Product Support
		/// <summary>
		/// Creates a new instance of a service product as a copy of another one
		/// </summary>
		/// <param name="aNewInst">The new instance</param>
		/// <param name="aSrcRef">The source reference</param>
		public void CreateProductAsCopy(AlfaInstance aNewInst, AlfaReference aSrcRef)
		{
			AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);

			if (srcInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service product no longer exists."));
			}

			// The copy is made first, and the state and name are then overwritten, so the source's
			// ObjectState and Name do not survive.
			CopyProduct(aNewInst, srcInst);
			aNewInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
			string name = Cntx.GetStrValue(srcInst, "Name");
			aNewInst.PutValue("Name", "Copy of " + name);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, aNewInst);
		}
		/// <summary>
		/// Copy source services product properties to aleady created destination product
		/// </summary>
		/// <param name="aNewInst">New service product instance</param>
		/// <param name="aSrcInst">Source service product instance</param>
		public void CopyProduct(AlfaInstance aNewInst, AlfaInstance aSrcInst)
		{
			SolutionFactory.CreateArtifactManager(Cntx).CopyArtifactProperties(aSrcInst, aNewInst, false);
			Cntx.ModelSource.CopyInstance(aSrcInst, aNewInst, "Provider,ShortName,Version,StartDate,EndDate,ObjectState");

			CopyServiceItems(aSrcInst.Reference, aNewInst.Reference);

			// An SLA is copied only when the source has one, because CopySLA throws when the
			// source SLA is missing.
			if (!Cntx.GetRefValue(aSrcInst, "SLA").IsEmpty)
			{
				// CopySLA takes the destination first and the source second, the reverse of this
				// method's parameters.
				CopySLA(aNewInst.Reference, aSrcInst.Reference);
			}
		}

		/// <summary>
		/// Create new product variant
		/// </summary>
		/// <param name="aNewInst">New product</param>
		/// <param name="aSrcRef">Source product reference</param>
		public void CreateProductVariant(AlfaInstance aNewInst, AlfaReference aSrcRef)
		{
			AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);

			if (srcInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service product no longer exists."));
			}

			CopyProduct(aNewInst, srcInst);
			aNewInst.PutValue("VariantOf", aSrcRef);
			aNewInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
			string name = Cntx.GetStrValue(srcInst, "Name");
			// The new variant records its source through VariantOf. Its name gets a literal "
			// Variant ?" suffix for the user to edit.
			aNewInst.PutValue("Name", name + " Variant ?");
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, aNewInst);
		}

		/// <summary>
		/// Create new product version
		/// </summary>
		/// <param name="aNewInst">New product</param>
		/// <param name="aSrcRef">Source product reference</param>
		public void CreateProductVersion(AlfaInstance aNewInst, AlfaReference aSrcRef)
		{
			AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);
			DateTime srcEndDate;

			if (srcInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service product no longer exists."));
			}

			// Only one next version is allowed per product, so versions form a chain rather than a
			// tree.
			if (!Cntx.GetRefValue(srcInst, "NextVersion").IsEmpty)
			{
				throw new AlfaSolutionException(SolTr.Translate("Source service product already has a next version."));
			}

			CopyProduct(aNewInst, srcInst);
			Cntx.ModelSource.AddRelation(srcInst, "NextVersion", aNewInst);
			aNewInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
			string version = Cntx.GetStrValue(srcInst, "Version");
			// The version is extended rather than incremented, e.g. "2" becomes "2.1" and "2.1"
			// becomes "2.1.1". An empty version gives ".1".
			aNewInst.PutValue("Version", version + ".1");

			srcEndDate = Cntx.GetDateTimeValue(srcInst, "EndDate");
			// MinValue stands for an unset end date; in that case the copied dates are kept.
			// Otherwise the new version starts the day after the source ends and runs five years.
			// For example, an end date of 2024-12-31 gives a start of 2025-01-01 and an end of
			// 2030-01-01.
			if (srcEndDate != DateTime.MinValue)
			{
				srcEndDate = srcEndDate.AddDays(1);
				Cntx.PutValue(aNewInst, "StartDate", srcEndDate);
				Cntx.PutValue(aNewInst, "EndDate", srcEndDate.AddYears(5));
			}

			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, aNewInst);
		}

		/// <summary>
		/// Creates new service items and copy them from another product
		/// </summary>
		/// <param name="aFromProduct">Source product reference</param>
		/// <param name="aToProduct">Destination product reference</param>
		public void CopyServiceItems(AlfaReference aFromProduct, AlfaReference aToProduct)
		{
			AlfaSql sql = new AlfaSql("ServiceItem", "Name");
			sql.Where = string.Format("Owner = '{0}'", aFromProduct);

			// Items whose instances can no longer be loaded are dropped before copying.
			AlfaInstRefArray items = new AlfaInstRefArray(this.Cntx.GetDataSet(sql).GetRowsReferences());
			Cntx.ModelSource.GetInstances(items);
			items.RemoveNullInstances();

			ArtifactManager manager = SolutionFactory.CreateArtifactManager(Cntx);
			for (int i = 0; i < items.Count; i++)
			{
				AlfaInstance inst = items[i].Instance;
				AlfaInstance newInst = Cntx.CreateInstance("ServiceItem");
				// Every property is copied, and then Owner is pointed at the destination so the
				// new item belongs to the new product.
				Cntx.ModelSource.CopyInstance(inst, newInst, "");
				newInst.PutValue("Owner", aToProduct);
				manager.CopyAttachments(inst, newInst);
			}
		}

		/// <summary>
		/// Create a Service Level Agreement instance and link it to a service product instance
		/// </summary>
		/// <param name="aSLAInst">New SLA instance, it does not has to exists in the database</param>
		/// <param name="aProductRef">Service product reference</param>
		public void CreateSLA(AlfaInstance aSLAInst, AlfaReference aProductRef)
		{
			AlfaClass SLAClass = Cntx.FindClassByName("SLA");

			if (SLAClass == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The class SLA (Service Level Agreement) has not been found."));
			}

			AlfaInstance productInst = Cntx.GetInstanceForUpdate(aProductRef);

			if (productInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service product no longer exists."));
			}

			string productStereotype = this.Cntx.GetStrValue(productInst, "Stereotype");
			// The SLA stereotype comes from the product's stereotype definition, under the
			// property SLA_Stereotype.
			ArtifactStereotype stereotype = Stereotypes.Find(productStereotype, false);

			if (stereotype == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The stereotype of the service product cannot be found."));
			}

			string SLAStereotype = stereotype.GetStringProperty("SLA_Stereotype");

			// An empty SLA_Stereotype is allowed; only a named stereotype that is missing on SLA
			// is rejected.
			if (!string.IsNullOrEmpty(SLAStereotype) && SLAClass.Stereotypes.Find(SLAStereotype) == null)
			{
				throw new AlfaSolutionException(
							string.Format(
							SolTr.Translate("The stereotype '{0}' has not been defined for the class SLA (Service Level Agreement)."),
							SLAStereotype));
			}

			// The product is loaded for update because its SLA reference is changed here.
			productInst.PutValue("SLA", aSLAInst.Reference);
			aSLAInst.SetStereotypeAndID(SLAStereotype);
			aSLAInst.PutValue("Object", aProductRef);
			// The SLA name is the product name, followed by its version when one is set, e.g.
			// "Hosting" and "3" give "Hosting 3".
			string slaName = Cntx.GetStrValue(productInst, "Name");
			string productVersion = Cntx.GetStrValue(productInst, "Version");
			if (!string.IsNullOrEmpty(productVersion))
			{
				slaName = slaName + " " + productVersion;
			}
			aSLAInst.PutValue("Name", slaName);
		}

		/// <summary>
		/// Copy a Service Level Agreement instance and link it to a service product instance
		/// </summary>
		/// <param name="aProductRef">Destination service product reference</param>
		/// <param name="aSrcProduct">Source service product reference</param>
		/// <returns>The instance of the Service Level Agreement</returns>
		public AlfaInstance CopySLA(AlfaReference aProductRef, AlfaReference aSrcProduct)
		{
			AlfaClass SLAClass = Cntx.FindClassByName("SLA");

			if (SLAClass == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The class SLA (Service Level Agreement) has not been found."));
			}

			AlfaInstance srcProductInst = Cntx.GetInstance(aSrcProduct);

			if (srcProductInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service product no longer exists."));
			}

			AlfaReference srcSLARef = Cntx.GetRefValue(srcProductInst, "SLA");

			if (srcSLARef.IsEmpty)
			{
				throw new AlfaSolutionException(SolTr.Translate("Selected service product does not have service level agreement."));
			}

			AlfaInstance srcSLAInst = Cntx.GetInstance(srcSLARef);

			if (srcSLAInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The source service level agreement no longer exists."));
			}

			AlfaInstance productInst = Cntx.GetInstanceForUpdate(aProductRef);

			if (productInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The selected service product no longer exists."));
			}

			string stereotypeStr = Cntx.GetStrValue(productInst, "Stereotype");
			ArtifactStereotype stereotype = Stereotypes.Find(stereotypeStr, false);

			if (stereotype == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The stereotype of the service product cannot be found."));
			}

			string SLAStereotype = stereotype.GetStringProperty("SLA_Stereotype");

			if (!string.IsNullOrEmpty(SLAStereotype) && SLAClass.Stereotypes.Find(SLAStereotype) == null)
			{
				throw new AlfaSolutionException(
							string.Format(
							SolTr.Translate("The stereotype '{0}' has not been defined for the class SLA (Service Level Agreement)."),
							SLAStereotype));
			}

			AlfaReference SLARef = Cntx.GetRefValue(productInst, "SLA");

			// An SLA the destination already has is deleted before a new one is created, so the
			// product keeps only one SLA.
			if (!SLARef.IsEmpty)
			{
				Cntx.DeleteInstance(SLARef);
			}

			AlfaInstance newSLAInst = Cntx.CreateInstance("SLA");
			Cntx.AddRelation(newSLAInst.Reference, "Object", aProductRef);
			newSLAInst.SetStereotypeAndID(SLAStereotype);
			string slaName = Cntx.GetStrValue(productInst, "Name");
			string productVersion = Cntx.GetStrValue(productInst, "Version");
			if (!string.IsNullOrEmpty(productVersion))
			{
				slaName = slaName + " " + productVersion;
			}
			newSLAInst.PutValue("Name", slaName);
			// Name and stereotype are set from the destination product. Only Description and
			// public properties come from the source SLA.
			Cntx.ModelSource.CopyInstance(srcSLAInst, newSLAInst, "Description");
			Cntx.ModelSource.CopyInstancePublicProperties(srcSLAInst, newSLAInst);
			ArtifactManager manager = new ArtifactManager(Cntx);
			manager.CopyAttachments(srcSLAInst, newSLAInst);

			return newSLAInst;
		}

		/// <summary>
		/// Method to retrieve all the references with their names
		/// </summary>
		/// <param name="refs">References to get the names from</param>
		/// <returns>A hashtable with the references as keys and the names as values</returns>
		public Hashtable GetObjectsHash(AlfaRefArray refs)
		{
			Hashtable table = new Hashtable();
			// Loops until refs is empty, so SortReferencesByClass must remove from refs the
			// references it moves into subset. If it returns 0 while refs still holds entries, the
			// loop never ends.
			while (refs.Count > 0)
			{
				AlfaRefArray subset = new AlfaRefArray();
				// Each pass handles the references of one class. Those references are queried with
				// one IN statement against that class's table; other classes wait for later
				// passes.
				int classId = Cntx.ModelSource.SortReferencesByClass(refs, subset);
				if (classId != 0)
				{
					AlfaClass actsClass = Cntx.FindClassById(classId);
					if (actsClass != null && actsClass.HasTable)
					{
						string orderBy = "OBJ.NAME";
						if (Cntx.ModelSource.IsDataTranslated)
						{
							orderBy = String.Format("COALESCE(OBJ.NAME_{0}, OBJ.NAME)", Cntx.ModelSource.DataCulture);
						}
						// This is the select expression for objName, despite its variable name.
						// For versioned classes the version is appended after a space, e.g. "Mail"
						// and "2.0" give "Mail 2.0". A null version adds only the trailing space.
						if (actsClass != null && actsClass.HasProperty("Version"))
						{
							if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.AlfaMySql)
							{
								orderBy = "CONCAT(CONCAT(" + orderBy + ", N' '), COALESCE(OBJ.VERSION, N''))";
							}
							else
							{
								orderBy = "(" + orderBy + " + N' ' + COALESCE(OBJ.VERSION, N''))";
							}
						}
						string tsql = string.Format(
								@"SELECT REFSTR objRef, {0} objName FROM {1} OBJ WHERE {2}",
								orderBy,
								actsClass.DBTableName,
								AlfaSql.GetSQLStatement_IN("OBJ.REFSTR", subset));
						AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(tsql);
						for (int i = 0; i < dataSet.Count; i++)
						{
							// Keys are references and values are the trimmed display names. A
							// reference that comes back twice keeps the last name read.
							table[dataSet.GetReference(i, "objRef")] = dataSet.GetString(i, "objName").Trim();
						}
					}
				}
			}

			return table;
		}

		#endregion Product Support
		#endregion Functions
	}
	#endregion ServiceProduct
}
