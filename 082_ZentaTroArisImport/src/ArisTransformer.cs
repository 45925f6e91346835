using System;
using AlfaCore;
using QuanoLix;
using System.Xml;
using System.Data;
using System.IO;
using System.Collections;
using System.Text;

namespace ZentaTro.ArisImport
{
	/// <summary>
	/// ArisTransformer - class for transforming ARIS XML file into Briritor instances
	/// </summary>
	/// 
	public class ArisTransformer
	{
		/// <summary>
		/// Gets or Sets bool flag which specifies should objects are deleted if they are not in the aris file
		/// </summary>
		/// 
		public bool RemoveNotImportingObjects { get; set; }

		#region Variables and Properties

		protected AlfaModelSource ms; // AlfaCom session
		protected bool bWriteConsole = false; // Gets or Sets bool flag which specifies if we should write log messages in console
		protected StreamWriter mainLogStr; // Import log writer
		protected int companyImportID = 1; // Specifies company of imported objects
		protected string runAfterCreateMethod = ""; // Specifies the method, which should be executed after all imports are performed

		/// To optimize it the algorithm it holds for every briritor class a mapping between Guids and AlfaReferences
		protected Hashtable guidRefMap = new Hashtable(); // Gets Guid-AlfaRef mapping
		/// guidRefMap is cleared in the beginning of every transformation

		protected Hashtable conInstsRefMap = new Hashtable(); // Maintains all created connections
		protected Hashtable conInstsTypeRefMap = new Hashtable(); // Maintains all created connections types

		// Gets or Sets a list of classes which are managed by ARIS
		public AlfaStrArray ArisManagedClasses { get; set; } = new AlfaStrArray();

		// Gets list with not yet updated/created objects (all objects read from XML)
		public ArisObjectElementArray ArisObjects { get; protected set; } = new ArisObjectElementArray();

		// Gets list with settings for every class from transformation xml
		public ArisDefArray ArisClasses { get; protected set; } = new ArisDefArray();

		public string TransformationFile { get; set; } = ""; // Gets or Sets a name of xml file where the transformation code is   
		public string ArisFile { get; set; } = ""; // Gets or Sets a name of ARIS xml file (which contains exported data) 
		public string AlfaFile { get; set; } = ""; // Gets or Sets a name of Briritor file (where new instances are to be stored) 

		#endregion Variables and Properties

		#region Constructor

		/**
		* ArisTransformer constructor
		* @param aSM AlfaCom session
		*/
		public ArisTransformer(AlfaModelSource ms)
		{
			this.ms = ms;
		}

		/// ArisTransformer constructor
		public ArisTransformer()
		{
			ms = new AlfaModelSource(true);
		}

		/**
		* ArisTransformer constructor
		* @param transFile - transformation xml file name
		* @param arisFile - xml file name with Aris exported data
		* @param alfaFile - Briritor exported model file
		*/
		public ArisTransformer(string transFile, string arisFile, string alfaFile)
		{
			TransformationFile = transFile;
			ArisFile = arisFile;
			AlfaFile = alfaFile;
			ms = new AlfaModelSource(true);
		}

		/**
		* ArisTransformer constructor
		* @param transFile - transformation xml file name
		* @param arisFile - xml file name with Aris exported data
		* @param aSM AlfaCom session
		*/
		public ArisTransformer(AlfaModelSource ms, string transFile, string arisFile)
		{
			TransformationFile = transFile;
			ArisFile = arisFile;
			this.ms = ms;
		}

		/**
		* CreateGUIDHash - method which creates the mapping between the value of
		* guid attribute of briritor instances and briritor references
		* @param alfaClassName - briritor class name
		*/

		protected void CreateGUIDHash(string alfaClassName)
		{
			/// Before application is run it creates mapping for every briritor class 
			/// which is managed by Aris application
			AlfaClass alfaClass = ms.FindClassByName(alfaClassName);
			if (alfaClass == null)
				return;
			ms.CreateGuidReferenceMap(alfaClass, guidRefMap);
		}

		/// GetInstanceByGuid - method which find briritor instance by its guid
		/// @param aGuid - guid of instance
		/// @return - briritor instance
		protected AlfaInstance GetInstanceByGuid(string aGuid)
		{
			AlfaReference alfaRef = (AlfaReference)guidRefMap[aGuid];
			if (alfaRef != null)
				return ms.GetInstance(alfaRef);

			return null;
		}

		// GetDateTimeLogFileExt - method which builds an extension part of import log file
		protected virtual string GetDateTimeLogFileExt()
		{
			// Month, day, hour and minute are zero-padded to two digits, so each date and minute
			// gives a distinct name.
			string dateStr = $"{DateTime.Now.Year}{DateTime.Now.Month:D2}{DateTime.Now.Day:D2}";
			string timeStr = $"{DateTime.Now.Hour:D2}{DateTime.Now.Minute:D2}";
			return dateStr + $"_{timeStr}";
		}

		#endregion Constructor

		#region Main Methods

		// StartTransformation - the main method which is responsible for the whole transformation
		public virtual void StartTransformation()
		{
			try
			{
				// The log file goes to the current working directory. If opening it throws,
				// mainLogStr is still null, so nothing is written to a log and the exception is
				// rethrown.
				FileStream mainLogFs = new FileStream("ARIS2ALFA_IMP_" + GetDateTimeLogFileExt() + "_LOG.txt", FileMode.Create);
				mainLogStr = new StreamWriter(mainLogFs);

				ArisClasses.Clear();
				ArisObjects.Clear();

				conInstsRefMap.Clear();
				conInstsTypeRefMap.Clear();
				guidRefMap.Clear();

				ReadArisSettingsAndClasses();
				Log($"Begin import from {ArisFile}. Time:{DateTime.Now}");

				// The map is cleared again after reading settings so that it holds only the guids
				// of the classes listed in the transformation file, which are added in the loop
				// below.
				guidRefMap.Clear();

				for (int i = 0; i < ArisClasses.Count; i++)
				{
					ArisClassDef acd = (ArisClassDef)ArisClasses[i];
					// SetImportPropNames must run before ReadArisObjects, which parses objects
					// against these class definitions.
					acd.SetImportPropNames();
					CreateGUIDHash(acd.alfaName);
				}

				ReadArisObjects();

				CreateBriritorInstances();

				Log($"Import successfully finished. Time:{DateTime.Now}");
			}
			catch (Exception ex)
			{
				Log(ex);
				Log("There are errors during import");
				// The exception is rethrown after logging; the finally block still flushes and
				// closes the log.
				throw;
			}
			finally
			{
				if (mainLogStr != null)
				{
					mainLogStr.Flush();
					mainLogStr.Close();
				}
			}
		}

		#endregion Main Methods

		#region Read XML Methods

		// ReadSettings - method reads transformation settings from xml
		// @param rd - (in) xml reader
		protected virtual void ReadSettings(XmlTextReader rd)
		{
			// iterate over all attributes
			for (int i = 0; i < rd.AttributeCount; ++i)
			{
				rd.MoveToAttribute(i);
				if (rd.Name == "ArisManagedClasses")
					ArisManagedClasses = new AlfaStrArray(rd.Value, new char[] { ',' });
				else if (rd.Name == "RunAfterCreateMethod")
					runAfterCreateMethod = rd.Value;
			}
			rd.MoveToElement();
		}

		// ReadArisSettingsAndClasses - method which reads aris settings and classes from transformation xml file
		/// It creates list with all briritor classes to be processed
		/// and for every class it reads mapping between attributest in ARIS and Briritor
		protected virtual void ReadArisSettingsAndClasses()
		{
			if (TransformationFile == "")
				return;

			ArisClasses = new ArisDefArray();
			StreamReader streamReader = new StreamReader(TransformationFile, Encoding.UTF8);
			XmlTextReader rd = new XmlTextReader(streamReader);
			// With the resolver set to null, external DTDs and entities are not fetched while
			// parsing.
			rd.XmlResolver = null;
			ArisClassDef currentClassDef = null;
			try
			{
				while (rd.Read())
				{
					if (rd.NodeType == XmlNodeType.Element)
					{
						if (rd.Name.Equals("ArisClass"))
						{
							// An ArisClass element also becomes the owner of the ArisAttr and
							// ArisTagAttr elements that follow it, until the next ArisClass.
							// Attributes that appear before the first class are read and then
							// dropped.
							currentClassDef = new ArisClassDef();
							currentClassDef.ReadXml(rd);
							ArisClasses.Add(currentClassDef);
						}

						// This is a separate if, not an else, so an ArisClass element is never
						// also treated as Settings or ArisAttr.
						if (rd.Name.Equals("Settings")) /// if read xml Transformation Settings
							ReadSettings(rd);
						else if (rd.Name.Equals("ArisAttr")) /// if read xml Aris Attributes
						{
							ArisAttrDef arisAttrDef = new ArisAttrDef();
							arisAttrDef.ReadXml(rd);
							if (currentClassDef != null)
								currentClassDef.attributes.Add(arisAttrDef);
						}
						else if (rd.Name.Equals("ArisTagAttr") && currentClassDef != null) /// read tag attributes
						{
							for (int i = 0; i < rd.AttributeCount; ++i)
							{
								rd.MoveToAttribute(i);
								if (rd.Name == "ArisName")
									currentClassDef.tagAttributes.Add(rd.Value);
							}
							rd.MoveToElement();
						}
					}
				}
			}
			finally
			{
				rd.Close();
			}
		}

		// ReadArisObjects - method which reads in memory xml file with all Aris objects
		protected virtual void ReadArisObjects()
		{
			if (ArisFile == "")
				return;
			ArisObjects = new ArisObjectElementArray();
			StreamReader streamReader = new StreamReader(ArisFile, Encoding.UTF8);
			XmlTextReader rd = new XmlTextReader(streamReader);
			rd.XmlResolver = null;
			try
			{
				ReadArisObjects(rd);
			}
			finally
			{
				rd.Close();
			}
		}


		/// <summary>
		/// This method is used to gather additional data before the main re-scanning process
		/// </summary>
		protected virtual void ReadAdditionalObjects(XmlTextReader rd)
		{ }

		/**
		* ReadArisObjectConnAttributes - method which reads connection attributes from Aris xml file
		* Connection attributes are the briritor connections
		* @param arisObj - (out) current/new Aris Object to which these attributes belong to
		* @param rd - (in) xml reader
		*/
		protected virtual void ReadArisObjectConnAttributes(ArisObjectElement arisObj, XmlTextReader rd)
		{
			// create a new ArisAttr instance
			ArisAttrElement arisAttr = new ArisAttrElement(arisObj);
			arisAttr.ReadXml(rd);
			// CxnDefs with no mapping for this class are skipped without consuming their content;
			// the outer loop then keeps reading inside them, but only AttrDef, CxnDef and GUID
			// elements are acted on.
			if (arisAttr.attrDefs == null)
				return;

			// add ArisAttr to the list (of all ArisAttrs) maintained in ArisObject
			arisObj.attributes.Add(arisAttr);

			bool bGUID = false;
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.Element)
				{
					/// Read cxnDef object GUID
					if (rd.Name.Equals("GUID"))
						bGUID = true;
				}
				else if (rd.NodeType == XmlNodeType.Text)
				{
					if (bGUID)
					{
						arisAttr.arisGuid = rd.Value;
						/// create briritor guid and save it in arisAttr
						arisAttr.alfaGuid = CreateAlfaGuid(arisAttr.arisGuid);
						bGUID = false;
					}
				}
				else
				{
					// Only the GUID text inside this CxnDef is taken; the loop reads up to the end
					// of the CxnDef and then returns.
					if (rd.NodeType == XmlNodeType.EndElement && rd.Name.Equals("CxnDef"))
						break;
				}
			}
		}

		/**
		* ReadArisAttribute - method reads attribute from Aris xml file
		* @param rd - (in) xml reader
		* @param attrDefType - (in) aris attribute type (G,C,W ...)
		* @param [out] aVal - attribute value
		* @return bool - if attribute  was found returns true otherwise false
		*/
		protected virtual bool ReadArisAttribute(XmlReader rd, string attrDefType, ref string aVal)
		{
			/// Iterate over all attributes of current node
			int i;
			for (i = 0; i < rd.AttributeCount; ++i)
			{
				rd.MoveToAttribute(i);
				/// if attribute AttrDef.Type is what we are looking for
				if (rd.Name == "AttrDef.Type" && rd.Value == attrDefType)
					break;
			}
			// Returns false when no attribute carries the requested AttrDef.Type; the reader is
			// then left positioned on the last attribute.
			if (i == rd.AttributeCount)
				return false;

			rd.MoveToElement();

			if (rd.IsEmptyElement)
				return false;

			bool bAttr = false;
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.Element)
				{
					/// Read AttrValue - we have found it
					if (rd.Name.Equals("AttrValue"))
						bAttr = true;
				}
				else if (rd.NodeType == XmlNodeType.Text)
				{
					/// read aris attribute value
					if (bAttr)
					{
						aVal = rd.Value;
						// The first text under AttrValue wins, and the reader is left inside the
						// element.
						return true;
					}
				}
				else
				{
					/// end of aris attribute and we haven't been found AttrValue, return
					if (rd.NodeType == XmlNodeType.EndElement && rd.Name.Equals("AttrDef"))
						break;
				}
			}

			return false;
		}

		/**
		* ReadArisObjectAttributes - method which reads attributes of Aris xml object
		* It create a new ArisAttr instance and add it to the list of ArisAttr objects for current ArisObject
		* @param arisObj - (out) current/new Aris Object to which these attributes belong to
		* @param rd - (in) xml reader
		*/
		protected virtual void ReadArisObjectAttributes(ArisObjectElement arisObj, XmlTextReader rd)
		{
			// create a new ArisAttr instance
			ArisAttrElement arisAttr = new ArisAttrElement(arisObj);
			arisAttr.ReadXml(rd);
			if (arisAttr.attrDefs == null)
				return;

			/// add ArisAttr to the list (of all ArisAttrs) maintained in ArisObject
			arisObj.attributes.Add(arisAttr);

			bool bAttr = false;
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.Element)
				{
					/// Read AttrValue - in this node lies aris attribute value
					if (rd.Name.Equals("AttrValue"))
						bAttr = true;
				}
				else if (rd.NodeType == XmlNodeType.Text)
				{
					/// read aris attribute value
					if (bAttr)
					{
						arisAttr.val = rd.Value;
						// When there are several AttrValue texts, the last one is kept.
						bAttr = false;
					}
				}
				else
				{
					/// end of aris attribute, return
					if (rd.NodeType == XmlNodeType.EndElement && rd.Name.Equals("AttrDef"))
						break;
				}
			}
		}

		/**
		* ReadArisObjects - method which reads each object from Aris xml file
		*		dispatches further calls to read attributes
		* @param rd - (in) xml reader
		*/
		protected virtual void ReadArisObjects(XmlTextReader rd)
		{
			ArisObjectElement cur = null;
			bool bGUID = false;

			while (rd.Read())
			{
				// The hook runs on every node before normal handling, so overrides see each node
				// but must not move the reader.
				ReadAdditionalObjects(rd);

				if (rd.NodeType == XmlNodeType.Element)
				{
					if (rd.Name.Equals("ObjDef"))
					{
						/// Read aris object
						ArisObjectElement arisObjDef = new ArisObjectElement(this);
						arisObjDef.ReadXml(rd);
						// Objects of classes with no mapping are dropped, and cur is reset so
						// their child AttrDef, CxnDef and GUID elements are ignored.
						if (arisObjDef.classDef == null)
						{
							cur = null;
							continue;
						}

						/// add it to the list which contains all aris objects read
						ArisObjects.Add(arisObjDef);
						cur = arisObjDef;
					}
					else if (cur != null)
					{
						/// read aris object attribute
						if (rd.Name.Equals("AttrDef"))
							ReadArisObjectAttributes(cur, rd);
						/// read connection attribute
						else if (rd.Name.Equals("CxnDef"))
							ReadArisObjectConnAttributes(cur, rd);
						/// Read GUID - we are looking for gui attribute
						else if (rd.Name.Equals("GUID"))
							bGUID = true;
					}
				}
				else if (rd.NodeType == XmlNodeType.Text)
				{
					/// read gui attribute value
					if (bGUID)
					{
						if (cur != null)
						{
							cur.arisGuid = rd.Value;
							/// create briritor guid and save it in arisObject
							cur.alfaGuid = CreateAlfaGuid(cur.arisGuid);
						}
						bGUID = false;
					}
				}
				else
				{
					/// end of aris object, return
					if (rd.NodeType == XmlNodeType.EndElement && rd.Name.Equals("ObjDef"))
						cur = null;
				}
			}

			Log("Readed objects :");
			for (int i = 0; i < ArisClasses.Count; ++i)
			{
				ArisClassDef cd = (ArisClassDef)ArisClasses[i];
				Log($"{cd.objectsCount} {cd.alfaName} ({cd.arisName})");
			}
		}

		#endregion Read XML Methods

		#region Create Briritor Instances

		// CreateAlfaGuid - method creates briritor guid
		/// It simply removes "-" 
		/// @param aGuid - aris guid
		/// @return - briritor guid
		protected virtual string CreateAlfaGuid(string aGuid)
		{
			// Only dashes are removed, e.g. "1a-2b" becomes "1a2b"; case and braces are kept as
			// they are.
			return aGuid.Replace("-", "");
		}

		// CreateBriritorInstance - method which create a new (or updates existing) instance in briritor model
		// @param arisObj - aris object read from Aris xml file
		// @return - created briritor instance
		protected virtual AlfaInstance CreateBriritorInstance(ArisObjectElement arisObj)
		{
			AlfaClass alfaClass = ms.FindClassByName(arisObj.classDef.alfaName);
			if (alfaClass == null)
				return null;

			int companyId = 0;
			bool bCreate = true;
			bool bGetUpdate = false;

			/// If class is managed by Aris, we have to use it's company id when creating an object
			if (ArisManagedClasses.IndexOf(arisObj.classDef.alfaName) == -1 && !arisObj.alwaysUpdateable)
			{
				if (GetInstanceByGuid(arisObj.alfaGuid) != null)
					bCreate = false;
			}
			else
			{
				companyId = companyImportID;
			}

			if (!bCreate)
				return null;

			bool bNewInst = false;
			AlfaInstance alfaObj = GetInstanceByGuid(arisObj.alfaGuid);
			if (alfaObj == null)
			{
				alfaObj = ms.CreateInstance(alfaClass);
				if (alfaObj == null)
					return null;

				bNewInst = true;
				alfaObj.Guid = arisObj.alfaGuid;
				alfaObj.CompanyId = companyId;
				// Registering the new guid here lets a later ObjDef with the same guid resolve to
				// this instance instead of creating a duplicate; Hashtable.Add would throw if the
				// key were already present.
				guidRefMap.Add(alfaObj.Guid, alfaObj.Reference);
			}

			// Now iterate over all ArisAttrs and for each ArisAttr iterate over all associated ArisAttrDefs
			/// For now not all attributes exported from Aris have mapping defined in the transformation xml
			/// Filter them out and the writes aris attribute value to briritor value
			for (int i = 0; i < arisObj.attributes.Count; ++i)
			{
				ArisAttrElement arisAttr = arisObj.attributes[i];
				if (!arisAttr.bConnection && arisAttr.attrDefs != null)
				{
					for (int j = 0; j < arisAttr.attrDefs.Count; ++j)
					{
						ArisAttrDef arisAttrDef = arisAttr.attrDefs[j];
						// AlfaValue init
						AlfaValue val = alfaObj.GetValue(arisAttrDef.alfaName);
						if (val != null)
						{
							if (val.Type == AlfaValueType.Text)
							{
								// Text values are flattened to a single line, and a missing value
								// becomes an empty string, e.g. "a\nb" becomes "a b".
								arisAttr.val = arisAttr.val?.Replace('\n', ' ') ?? "";
							}

							// The instance is fetched for update at most once per object, and only
							// when at least one mapped value is actually written.
							if (!bGetUpdate)
							{
								bGetUpdate = true;
								ms.GetInstanceForUpdate(new AlfaInstRef(alfaObj));
							}
							val.Set(arisAttr.val);
						}
					}
				}
			}

			arisObj.instance = alfaObj;
			if (bNewInst)
			{
				AfterCreateNewInstance(arisObj);
				arisObj.classDef.createdObjectsCount++;
			}
			else
				arisObj.classDef.updatedObjectsCount++;
			AfterCreateInstanceMethod(arisObj);
			return alfaObj;
		}

		/**
		* GetOrCreateConnectionTypeInstance - method creates connection type instances
		* @param arisAttrDef - (in) arisAttrDef which is associated to this connection
		* @return AlfaInstance - created/found connection type instance
		*/
		protected virtual AlfaInstance GetOrCreateConnectionTypeInstance(ArisAttrDef arisAttrDef)
		{
			// Each of the three settings must be set; when any is empty, the connection is built
			// without a type.
			if (arisAttrDef.conTypeClass == "" || arisAttrDef.conTypeKeyVal == "" || arisAttrDef.conTypeKeyProp == "")
				return null;

			AlfaClass alfaClass = ms.FindClassByName(arisAttrDef.conTypeClass);
			if (alfaClass == null)
			{
				Log("Connection type class " + arisAttrDef.conTypeClass + " has not been found. All connections types are ignored");
				return null;
			}

			string typeGUID = arisAttrDef.conTypeKeyVal;
			// First check if we already have this connection type instance
			if (conInstsTypeRefMap.Contains(typeGUID))
				return (AlfaInstance)conInstsTypeRefMap[typeGUID];

			AlfaSql sql = new AlfaSql(arisAttrDef.conTypeClass, arisAttrDef.conTypeKeyProp);
			// The key value is placed between quotes unescaped, so a quote character inside it
			// changes the where clause.
			sql.Where = arisAttrDef.conTypeKeyProp + " = " + "'" + arisAttrDef.conTypeKeyVal + "'";
			AlfaDataSet ds = ms.GetDataSet(sql); // Get connection types instances

			AlfaInstance typeInst = null;
			// if type not found
			if (ds == null || ds.Count == 0)
			{
				// if we can create it - connection type instance is not found, so create it
				if (arisAttrDef.createTypeIfNotExist)
				{
					typeInst = CreateTypeInstance(alfaClass, arisAttrDef);
					// Only created types are cached; types found by the query are fetched again
					// for every connection. A failed creation caches null, so later lookups for
					// that key return null without another attempt.
					conInstsTypeRefMap.Add(typeGUID, typeInst);
				}
			}
			else
			{
				typeInst = ms.GetInstance(ds[0].Reference); // if type found, get instance
			}

			return typeInst;
		}


		protected virtual AlfaInstance CreateTypeInstance(AlfaClass typeCl, ArisAttrDef attrDef)
		{
			AlfaInstance instTypeInst = ms.CreateInstance(typeCl);
			if (instTypeInst == null)
			{
				Log("Instance of connection type class " + typeCl.Name + " cannot be created. Connection Type is ignored.");
				return null;
			}
			instTypeInst.PutValue(attrDef.conTypeKeyProp, attrDef.conTypeKeyVal); // Put definition type guid

			return instTypeInst;
		}

		/**
		* Log - method which writes string in to log file
		* @param aMsg - string to write
		*/
		public virtual void Log(string aMsg)
		{
			mainLogStr?.WriteLine(aMsg);
			if (bWriteConsole)
				Console.WriteLine(aMsg);
		}

		/**
		* Log - method which writes exception message and stack trace in to log file
		* @param ex - exception
		*/
		public virtual void Log(Exception ex)
		{
			if (mainLogStr != null)
			{
				mainLogStr.WriteLine(ex.Message);
				mainLogStr.WriteLine(ex.StackTrace);
			}
			if (bWriteConsole)
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
		}

		/**
		* FindArisObjectByID - method which find Aris object by ID attribute which is unique among all aris objects
		* @param sourceObj - source object
		* @param arisID - aris object ID
		* @return found aris object or null if object wasn't found
		*/
		protected virtual ArisObjectElement FindArisObjectByID(ArisObjectElement sourceObj, string arisID)
		{
			ArisObjectElement resultObj = ArisObjects.FindByArisID(arisID);

			return resultObj;
		}

		/**
		* FindArisObjectByID - method which find Aris object by ID attribute which is unique among all aris objects
		* @param arisID - aris object ID
		* @return found aris object or null if object wasn't found
		*/
		protected virtual ArisObjectElement FindArisObjectByID(string arisID)
		{
			ArisObjectElement resultObj = ArisObjects.FindByArisID(arisID);

			return resultObj;
		}

		/// RescanReferences - method rescans all references read in aris xml files 
		/// and creates corresponding references in briritor
		/// @param arisObj - aris object read from Aris xml file
		protected virtual void RescanReferences(ArisObjectElement arisObj)
		{
			AlfaInstance alfaObj = arisObj.instance;
			if (alfaObj == null)
				return;

			/// For each ARis object attribute
			for (int i = 0; i < arisObj.attributes.Count; ++i)
			{
				ArisAttrElement arisAttr = arisObj.attributes[i];
				/// if it is a connection attribute
				if (arisAttr.bConnection && arisAttr.attrDefs != null)
				{
					/// val (for aris connections) is the GUID of the target briritor object
					ArisObjectElement refObj = FindArisObjectByID(arisObj, arisAttr.val);
					// We have to go in each ArisAttrDef, because a connection can be mapped on briritor connection
					/// and also on briritor property
					for (int j = 0; j < arisAttr.attrDefs.Count; ++j)
					{
						ArisAttrDef arisAttrDef = arisAttr.attrDefs[j];
						string conName = arisAttrDef.conClass;
						/// if it is a connection
						if (conName != "")
						{
							// The target is looked up by the aris ID stored in the attribute
							// value; targets whose class had no mapping were never kept, so
							// references to them are logged and skipped.
							if (refObj?.instance == null)
							{
								Log($"Reference '{arisAttrDef.alfaName}' from '{arisObj.classDef.alfaName}:{arisObj.arisId}' to {arisAttr.val} over {conName} cannot be created. Target Object has not been found.");
								continue;
							}
							// Get the connection class
							AlfaClass conClass = ms.FindClassByName(conName);
							if (conClass == null)
							{
								Log("Connection class " + conName + " has not been found. All connections using this are ignored");
								continue;
							}
							// Business logic for setting the import company
							int conCompId = 0;
							if (ArisManagedClasses.IndexOf(conName) != -1)
								conCompId = companyImportID;

							bool bConHasFromStr = false;
							bool bConHasToStr = false;
							bool bConHasTypeStr = false;
							// The string "ID" properties are looked up by exact, case-sensitive
							// name; only when they exist does the query filter on them and the new
							// connection get them filled.
							if (conClass.GetGlobalPropertiesNames().IndexOf(arisAttrDef.conFromProp + "ID") != -1)
								bConHasFromStr = true;
							if (conClass.GetGlobalPropertiesNames().IndexOf(arisAttrDef.conToProp + "ID") != -1)
								bConHasToStr = true;
							if (conClass.GetGlobalPropertiesNames().IndexOf(arisAttrDef.conTypeProp + "ID") != -1)
								bConHasTypeStr = true;

							// Create connection Types
							AlfaInstance conTypeInst = GetOrCreateConnectionTypeInstance(arisAttrDef);

							// create connection instance
							AlfaInstance conInst = GetOrCreateConnectionInstance(conClass, arisAttrDef, arisObj, refObj,
									conTypeInst, bConHasFromStr, bConHasToStr, bConHasTypeStr);
							// A null return from GetOrCreateConnectionInstance cannot happen here,
							// because both instances were checked just above.
							conInst.CompanyId = conCompId;
							// Every connection built from the same CxnDef gets the guid of that
							// CxnDef, even when one connection attribute maps onto several
							// connection classes.
							conInst.Guid = arisAttr.alfaGuid;
							arisAttr.inst = conInst;
							// Create Relations

							if (arisAttrDef.alfaName != "")
								ms.AddRelation(alfaObj, arisAttrDef.alfaName, conInst);

							if (arisAttrDef.conFromProp != "")
								ms.AddRelation(conInst, arisAttrDef.conFromProp, alfaObj);

							if (arisAttrDef.conToProp != "")
								ms.AddRelation(conInst, arisAttrDef.conToProp, refObj.instance);

							if (arisAttrDef.conInputProp != "")
								ms.AddRelation(refObj.instance, arisAttrDef.conInputProp, conInst);
						}
						/// it is not a connection but a simple reference attribute
						else
						{
							if (refObj?.instance == null)
							{
								Log($"Reference '{arisAttrDef.alfaName}' from '{arisObj.classDef.alfaName}:{arisObj.arisId}' to {arisAttr.val} cannot be created. Target Object has not been found.");
								continue;
							}

							AlfaInstRef alfaRef = new AlfaInstRef(alfaObj);
							AlfaInstRef refRef = new AlfaInstRef(refObj.instance);
							if (arisAttrDef.alfaName != "")
							{
								ms.AddRelation(alfaRef, arisAttrDef.alfaName, refRef);
								AfterAddSimpleReference(arisObj, arisAttrDef, refObj);
							}
							if (arisAttrDef.conInputProp != "")
								ms.AddRelation(refRef, arisAttrDef.conInputProp, alfaRef);

						}
					}
				}
			}
		}

		protected virtual void AfterAddSimpleReference(ArisObjectElement fromObj, ArisAttrDef arisAttrDef, ArisObjectElement toObj)
		{

		}

		// GetOrCreateConnectionInstance - method creates connection between instances
		/// @param conClass - (in) connection class
		/// @param arisAttrDef - (in) arisAttrDef which is associated to this connection
		/// @param arisObj - (in) aris object from which the connection starts (parent)
		/// @param refObj - (in) aris object to which the connection belongs to (child)
		/// @param conTypeInst - (in) connection type instance
		/// @param bHasFromStr - (in) specifies if we have to write FromId value
		/// @param bHasToStr - (in) specifies if we have to write ToId value
		/// @param bHasTypeStr - (in) specifies if we have to write TypeId value
		/// @return AlfaInstance - created connection instance
		protected virtual AlfaInstance GetOrCreateConnectionInstance(AlfaClass conClass, ArisAttrDef arisAttrDef, ArisObjectElement arisObj,
				ArisObjectElement refObj, AlfaInstance conTypeInst, bool bHasFromStr, bool bHasToStr, bool bHasTypeStr)
		{
			AlfaInstance conInst = null;

			// The caller treats the result as non-null and sets properties on it directly.
			if (arisObj?.instance == null || refObj?.instance == null)
				return null;

			string instRef = arisObj.instance.Reference.ToString();
			string refRef = refObj.instance.Reference.ToString();
			string tmpRef = "";
			if (conTypeInst != null)
				tmpRef = conTypeInst.Reference.ToString();

			// The cache key is type key value, source reference and target reference joined by
			// spaces, e.g. "T1 R10 R20"; the same pair under another type key value gives a
			// separate connection.
			string conTypeKeyProp = arisAttrDef.conTypeKeyVal + " ";
			string conRefStr = conTypeKeyProp + instRef + " ";
			conRefStr += refRef;

			/// We've already created the connection
			if (conInstsRefMap.Contains(conRefStr))
				return (AlfaInstance)conInstsRefMap[conRefStr];

			/// We'll try to get the connection by it's from and to properties
			string sFields = "";
			if (arisAttrDef.conFromProp != "")
				sFields = arisAttrDef.conFromProp;
			if (arisAttrDef.conToProp != "")
			{
				if (sFields != "")
					sFields = sFields + "," + arisAttrDef.conToProp;
				else
					sFields = arisAttrDef.conToProp;
			}
			if (arisAttrDef.conTypeProp != "")
			{
				if (sFields != "")
					sFields = sFields + "," + arisAttrDef.conTypeProp;
				else
					sFields = arisAttrDef.conTypeProp;
			}
			AlfaSql sql = new AlfaSql(conClass.Name, sFields);
			// for optimization add such where statements
			if (bHasFromStr)
				sql.Where = arisAttrDef.conFromProp + "ID like '" + instRef + "' ";

			if (bHasToStr)
				sql.Where += arisAttrDef.conToProp + "ID like '" + refRef + "' ";

			if (bHasTypeStr && tmpRef != "")
				sql.Where += arisAttrDef.conTypeProp + "ID like '" + tmpRef + "' ";

			// If where has even condition
			if (sql.Where != "")
				sql.Where = "(AND " + sql.Where + " )";

			AlfaDataSet ds = ms.GetDataSet(sql);
			// if we found the connection to which this attribute connected
			if (ds != null)
			{
				bool found = false;
				for (int i = 0; i < ds.Count; ++i)
				{
					/// Iterate the found connection reference
					AlfaReference val;
					found = arisAttrDef.conToProp != "" || arisAttrDef.conFromProp != "" || arisAttrDef.conTypeProp != "";
					if (arisAttrDef.conToProp != "")
					{
						val = ds.GetReference(i, arisAttrDef.conToProp);
						if (val == null || val.ToString() != refRef)
							found = false;
					}

					// A row matches only when every configured property matches. When several
					// rows match, the last matching row wins.
					if (arisAttrDef.conFromProp != "")
					{
						val = ds.GetReference(i, arisAttrDef.conFromProp);
						if (val == null || val.ToString() != instRef)
							found = false;
					}

					if (arisAttrDef.conTypeProp != "")
					{
						val = ds.GetReference(i, arisAttrDef.conTypeProp);

						if (val == null || val.ToString() != tmpRef)
							found = false;
					}

					if (found)
					{
						AlfaInstRef ar = new AlfaInstRef(ds[i].Reference);
						ms.GetInstanceForUpdate(ar);
						conInst = ar.Instance;
					}
				}
			}

			if (conInst == null)
			{
				// Create a new connection instance, because there is no briritor conn which this aris attr is connected to
				conInst = ms.CreateInstance(conClass);
				if (bHasFromStr)
					conInst.PutValue(arisAttrDef.conFromProp + "ID", instRef);
				if (bHasToStr)
					conInst.PutValue(arisAttrDef.conToProp + "ID", refRef);
				if (bHasTypeStr)
					conInst.PutValue(arisAttrDef.conTypeProp + "ID", tmpRef);


				if (conTypeInst != null && arisAttrDef.conTypeProp != "")
					ms.AddRelation(conInst, arisAttrDef.conTypeProp, conTypeInst);

				// Now create Connection Instance name
				CreateConnectionInstanceName(conInst, arisObj, arisAttrDef, refObj);

				// Add created connection to the map of already created connections
				conInstsRefMap.Add(conRefStr, conInst);
			}

			return conInst;
		}

		// CreateConnectionInstanceName - method creates connection instance name
		// It is a virtual function with some default implementation
		// The goal is to make some improvement in output tabular data
		// Can be overridden by inherited class
		/// This implementaion sets the Name of the connection if it is InformationFlow or Role
		/// @param conInst - (in) connection instance
		/// @param arisObj - (in) aris object from which the connection starts
		/// @param arisAttrDef - (in) arisAttrDef which is associated to this connection
		/// @param refObj - (in) aris object to which the connection ends
		protected virtual void CreateConnectionInstanceName(AlfaInstance conInst, ArisObjectElement arisObj, ArisAttrDef arisAttrDef, ArisObjectElement refObj)
		{
			String name = "";

			/// it is an InformationFlow connection
			if (conInst.Class.Name == "InformationFlow")
			{
				// Ends up as "->" when neither side has an instance; a missing Name value on
				// either side would throw.
				if (arisObj.instance != null)
					name = arisObj.instance.GetStrValue("Name").Datum;
				name += "->";
				if (refObj.instance != null)
					name += refObj.instance.GetStrValue("Name").Datum;
			}
			else if (conInst.Class.Name == "Role" && arisAttrDef.conTypeKeyVal != "")
			{
				name = arisAttrDef.conTypeKeyVal;
			}

			conInst.PutValue("Name", name);
		}

		// CreateInformationFlowName - create connection name for InformationFlow connection class
		// @param aCon - connection instance
		// @param from - from connection instance
		// @param to - to connection instance
		protected virtual void CreateInformationFlowName(AlfaInstance aCon, AlfaInstance from, AlfaInstance to)
		{
			string name = from.GetStrValue("Name").Datum + "->" + to.GetStrValue("Name").Datum;
			aCon.PutValue("Name", name);
		}

		/// RemoveAllNotImportingObjects - remove all objects (previously imported) that does not exist in aris model any more
		protected virtual void RemoveAllNotImportingObjects()
		{
			for(int i = 0; i < ArisManagedClasses.Count; ++i)
            {
				AlfaSql sql = new AlfaSql(ArisManagedClasses[i], "");
				AlfaDataSet ds = ms.GetDataSet(sql);
				if(ds != null)
                {
					for(int j = 0; j < ds.Count; ++j)
                    {
						// Only objects whose company matches companyImportID are candidates;
						// objects in a managed class that were created under another company are
						// never deleted here.
						AlfaReference r = ds[j].Reference;
						if(r.CompanyId == companyImportID)
						{
							var obj = ms.GetInstance(r);
							string guid = obj.Guid;
							/// Found an object in the briritor, that is not in the  target system anymore
							if(ArisObjects.FindByAlfaGUID(guid)==null)
							{
								ms.DeleteInstanceCascade(r);
							}
						}
					}
                }
            }
        }

		protected virtual void AfterRescanMethod()
		{

		}

		protected virtual void BeforeRescanMethod()
		{

		}

		protected virtual void AfterCreateInstanceMethod(ArisObjectElement arisObj)
		{

		}

		protected virtual void AfterCreateNewInstance(ArisObjectElement arisObj)
        {

        }

		// CreateBriritorInstances - method which iterates over each read aris object and dispatches calls for creating
		// an instances and build references among them

		protected virtual void CreateBriritorInstances()
		{
			// With no objects read, nothing is deleted, even when RemoveNotImportingObjects is
			// set.
			if (ArisObjects.Count == 0)
				return;

			/// StartInMemoryTransaction
			ms.StartInMemoryTransaction(true);
			bool completed = false;
			try
			{
				if (RemoveNotImportingObjects)
				{
					RemoveAllNotImportingObjects();
				}
				// Deletion of stale objects runs in its own transaction before any instance is
				// created, so a failure while creating or rescanning leaves those deletions
				// committed.
				completed = true;/// if everything is ok, set complete to true
			}
			finally
			{
				/// EndInMemoryTransaction
				ms.EndInMemoryTransaction(completed, false);
			}

			/// StartInMemoryTransaction
			ms.StartInMemoryTransaction(true);
			completed = false;
			try
			{
				/// For each Aris object, create briritor instance
				for (int i = 0; i < ArisObjects.Count; ++i)
					CreateBriritorInstance(ArisObjects[i]);

				/// The do second iteration - rescan aris references
				BeforeRescanMethod();
				for (int i = 0; i < ArisObjects.Count; ++i)
					RescanReferences(ArisObjects[i]);


				// Do a user setting execution
				AfterRescanMethod();
				if (!string.IsNullOrEmpty(runAfterCreateMethod))
                {
					ArisTransfAfterCreateMethods trAfterCreateMethods = new(ms, this);
					// The method name comes from the transformation file and is looked up by exact
					// public name; a misspelt or non-public name makes GetMethod return null and
					// the Invoke call throws, which rolls back the whole create/rescan
					// transaction.
					typeof(ArisTransfAfterCreateMethods).GetMethod(runAfterCreateMethod).Invoke(trAfterCreateMethods, System.Array.Empty<object>());
				}

				// completed is set before the summary is logged, so an error while logging still
				// commits the transaction.
				completed = true; // if everything is ok, set complete to true
				Log("Created/Updated objects :");
				for (int i = 0; i < ArisClasses.Count; ++i)
				{
					ArisClassDef cd = (ArisClassDef)ArisClasses[i];
					Log($"{cd.createdObjectsCount} {cd.alfaName} ({cd.arisName}) created objects");
					Log($"{cd.updatedObjectsCount} {cd.alfaName} ({cd.arisName}) updated objects");
				}
			}
			finally
			{
				/// EndInMemoryTransaction
				ms.EndInMemoryTransaction(completed, false);
			}
		}

		#endregion Create Briritor Instances
	}
}
