/*
 * Copies and deletes IT strategy data in the Alfa model. A strategy copy clones its maps, map
 * folders and strategic business support records, then rebuilds the folder-to-folder and
 * folder-to-map relations between the clones by matching source positions or hashtable keys. Full
 * map copies go through CopyMap and CopyMapFull, so they also carry preferred objects and map
 * views. Notes trigger a templated mail that includes a bookmark link from CreateObjectViewLink.
 * The file also declares XML-serializable license classes: a license holds products, and each
 * product holds named rules.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	//====================================================================
	public class ITStrategyManager
	{
		//////////////////////////////////////////////////////////////////
		public static void CreateITStrategyAsCopy(IAlfaContext aCntx,AlfaInstance toInst,AlfaReference fromRef)
		{
			// toInst must already exist when this is called. If the source cannot be resolved, the
			// method throws before anything has been written.
			AlfaInstance fromInst = aCntx.GetInstance(fromRef);
			if (fromInst == null)
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the source of the IT strategy object."));
			// PutValue runs after CopyArtifactProperties, so the prefixed name replaces whatever
			// the property copy wrote. A source named "Core" gives the translated "Copy of "
			// prefix plus "Core".
			string fromName = SolTr.Translate("Copy of ") + aCntx.GetStrValue(fromInst,"Name");
			ArtifactManager.CopyArtifactProperties(aCntx,fromInst,toInst,true);
			toInst.PutValue("Name",fromName);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx,toInst);
			// fromMaps and toMaps are filled in step, so index i in one matches index i in the
			// other. The folder relinking loop below relies on this pairing.
			AlfaInstArray fromMaps = new AlfaInstArray();
			AlfaInstArray toMaps = new AlfaInstArray();
			AlfaSql query = new AlfaSql("ITStrategyMap","");
			query.Where = "ITStrategy Contains '" + fromRef + "'";
			AlfaDataSet aDataSet = aCntx.GetDataSet(query);
			if (aDataSet.Count > 0)
			{
				// Dataset rows become references, and their instances are loaded in one batch.
				// References that yield no instance are dropped, so the loop sees only loaded
				// instances.
				AlfaInstRefArray aInstances = new AlfaInstRefArray(aDataSet.GetRowsReferences());
				aCntx.ModelSource.GetInstances(aInstances);
				aInstances.RemoveNullInstances();
				for (int i = 0;i < aInstances.Count;i++)
				{
					AlfaInstance newMap = aCntx.CreateInstance("ITStrategyMap");
					CopyMap(aCntx,aInstances[i].Instance,newMap);
					// Each new map is related to the new strategy, and the source map keeps its
					// own strategy link.
					aCntx.AddRelation(newMap.Reference,"ITStrategy",toInst.Reference);
					fromMaps.Add(aInstances[i].Instance);
					toMaps.Add(newMap);
				}
			}

			// These are parallel lists like the map pair, so each source folder and its copy share
			// an index.
			AlfaInstArray fromMapFolders = new AlfaInstArray();
			AlfaInstArray toMapFolders = new AlfaInstArray();
			query = new AlfaSql("ITStrategyMapFolder","");
			query.Where = "ITStrategy Contains '" + fromRef + "'";
			aDataSet = aCntx.GetDataSet(query);
			if (aDataSet.Count > 0)
			{
				AlfaInstRefArray aInstances = new AlfaInstRefArray(aDataSet.GetRowsReferences());
				aCntx.ModelSource.GetInstances(aInstances);
				aInstances.RemoveNullInstances();
				for (int i = 0;i < aInstances.Count;i++)
				{
					AlfaInstance newMapFolder = aCntx.CreateInstance("ITStrategyMapFolder");
					// Only Name is copied here. ConsistsOf and Maps are rebuilt in the next loop
					// so that they point at the copies.
					aCntx.ModelSource.CopyInstance(aInstances[i].Instance,newMapFolder,"Name");
					aCntx.AddRelation(newMapFolder.Reference,"ITStrategy",toInst.Reference);
					fromMapFolders.Add(aInstances[i].Instance);
					toMapFolders.Add(newMapFolder);
				}
			}

			// For each source folder, children and maps are looked up among the objects queried
			// above, and each hit is related through the copy at the same index. Example: folder A
			// at index 0 consists of B at index 1, so A's copy gets ConsistsOf to B's copy. A
			// reference not found gives -1 and is skipped.
			AlfaRefArray refArr = new AlfaRefArray();
			for (int i = 0;i < fromMapFolders.Count;i++)
			{
				refArr = aCntx.GetRefArrayValue(fromMapFolders[i],"ConsistsOf");
				for (int j = 0;j < refArr.Count;j++)
				{
					int idx = fromMapFolders.IndexOf(refArr[j]);
					if (idx != -1)
						aCntx.ModelSource.AddRelation(toMapFolders[i],"ConsistsOf",toMapFolders[idx]);
				}
				// Maps are matched against fromMaps, so a folder's copy points only at maps copied
				// for this strategy.
				refArr = aCntx.GetRefArrayValue(fromMapFolders[i],"Maps");
				for (int j = 0;j < refArr.Count;j++)
				{
					int idx = fromMaps.IndexOf(refArr[j]);
					if (idx != -1)
						aCntx.ModelSource.AddRelation(toMapFolders[i],"Maps",toMaps[idx]);
				}
			}

			// No lists are kept for these records because nothing else links to their copies
			// afterwards.
			query = new AlfaSql("StrategicBusinessSupport","");
			query.Where = "ITStrategy Contains '" + fromRef + "'";
			aDataSet = aCntx.GetDataSet(query);
			if (aDataSet.Count > 0)
			{
				AlfaInstRefArray aInstances = new AlfaInstRefArray(aDataSet.GetRowsReferences());
				aCntx.ModelSource.GetInstances(aInstances);
				aInstances.RemoveNullInstances();
				for (int i = 0;i < aInstances.Count;i++)
				{
					AlfaInstance newObj = aCntx.CreateInstance("StrategicBusinessSupport");
					CopyMapState(aCntx,aInstances[i].Instance,newObj);
					aCntx.AddRelation(newObj.Reference,"ITStrategy",toInst.Reference);
				}
			}
		}
		//////////////////////////////////////////////////////////////////
		public static void CopyMap(IAlfaContext aCntx,AlfaInstance fromInst,AlfaInstance toInst)
		{
			// The artifact properties go through a manager from SolutionFactory with false, then
			// the listed axis, status and reference fields are copied. No strategy or folder
			// relation is set, so callers link the new map themselves.
			SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst,toInst,false);
			aCntx.ModelSource.CopyInstance(fromInst,toInst,"XObjects1,XObjects2,YObjects1,YObjects2,Status,XObjects1Refs,XObjects2Refs,YObjects1Refs,YObjects2Refs");
		}
		//////////////////////////////////////////////////////////////////
		public static void CopyMapState(IAlfaContext aCntx,AlfaInstance fromInst,AlfaInstance toInst)
		{
			// Unlike CopyMap, this uses the static ArtifactManager with true, then copies the
			// XObject, YObject, Object and Status fields.
			ArtifactManager.CopyArtifactProperties(aCntx,fromInst,toInst,true);
			aCntx.ModelSource.CopyInstance(fromInst,toInst,"XObject,YObject,Object,Status");
		}
		//////////////////////////////////////////////////////////////////
		public static void DeleteITStrategy(IAlfaContext aCntx,AlfaReference aStrategyRef)
		{
			// Removes the folder, map and strategic business support rows whose strategy column
			// equals the reference. Table and column names come from class metadata. All three
			// statements go in one ExecuteNativeSqlDirect call. The strategy instance itself is
			// not deleted here.
			AlfaStrArray aSqls = new AlfaStrArray();
			// Doubling single quotes keeps the reference text inside the quoted SQL literal. A
			// null reference gives a null string, which concatenation turns into an empty literal.
			string aRefLiteral = aStrategyRef?.ToString()?.Replace("'","''");
			AlfaClass aClass = aCntx.ModelSource.FindClassByName("ITStrategyMapFolder");
			string sql = "DELETE FROM " + aClass.DBTableName +
				" WHERE " + aClass.DBFieldName("ITStrategy") + " = '" + aRefLiteral + "'";
			aSqls.Add(sql);
			aClass = aCntx.ModelSource.FindClassByName("ITStrategyMap");
			sql = "DELETE FROM " + aClass.DBTableName +
				" WHERE " + aClass.DBFieldName("ITStrategy") + " = '" + aRefLiteral + "'";
			aSqls.Add(sql);
			aClass = aCntx.ModelSource.FindClassByName("StrategicBusinessSupport");
			sql = "DELETE FROM " + aClass.DBTableName +
				" WHERE " + aClass.DBFieldName("ITStrategy") + " = '" + aRefLiteral + "'";
			aSqls.Add(sql);
			aCntx.ModelSource.ExecuteNativeSqlDirect(aSqls,true);
		}

		///////////////////////////////////////////////////////////////////
		public static void SendNotepadMail(IAlfaContext aCntx,AlfaInstance aNotepadInst,AlfaReference fromPersonRef)
		{
			// Sends nothing when assignment mails are switched off. It also returns silently at
			// each later missing piece: no sender info, an empty sender address, no responsible
			// user, or no recipient info.
			if (!SolutionOptionsManager.GetOptions(aCntx).SendAssignmentMails)
				 return;
            EMailInfo aMailInfo = new EMailInfo();
			PersonInfo fromInfo = PersonManager.GetPersonInfo(aCntx,fromPersonRef);
			if (fromInfo == null)
				return;
			aMailInfo.FromEMail = fromInfo.GetSenderMail();
			if (aMailInfo.FromEMail == "")
				return;

			// The note points at an object and its X and Y axis objects. The recipient is the
			// ResponsibleUser of Object.
			AlfaReference objRef = aCntx.GetRefValue(aNotepadInst,"Object");
			AlfaReference xObjRef = aCntx.GetRefValue(aNotepadInst,"XObject");
			AlfaReference yObjRef = aCntx.GetRefValue(aNotepadInst,"YObject");

			AlfaReference personRef = aCntx.GetRefValue(objRef,"ResponsibleUser");
			if (personRef.IsEmpty == true)
				return;
			PersonInfo aPersonInfo = PersonManager.GetPersonInfo(aCntx,personRef);
			if (aPersonInfo == null)
				return;
			aMailInfo.ToEMail = aPersonInfo.GetSenderMail();

            string objectLink = CreateObjectViewLink(aCntx, objRef);
			AlfaRefImage aImage1 = aCntx.ModelSource.GetRefImage(objRef);
			AlfaRefImage aImage2 = aCntx.ModelSource.GetRefImage(xObjRef);
			AlfaRefImage aImage3 = aCntx.ModelSource.GetRefImage(yObjRef);

            // The ITMapNoteCreated template gets these placeholders plus the recipient's locale.
            // Each AddObjectPrefix lets the template read properties of that object under the
            // given prefix.
            TextTemplateConverter aTemplate = new TextTemplateConverter(aCntx.ModelSource,"ITMapNoteCreated");
			aTemplate["Note:Text"] = aCntx.GetStrValue(aNotepadInst,"NoteText");
			aTemplate["Object:RefImage"] = aCntx.GetClassCaption(objRef) + " : " + aImage1.Image;
			aTemplate["XObject:RefImage"] = aCntx.GetClassCaption(xObjRef) + " : " + aImage2.Image;
			aTemplate["YObject:RefImage"] = aCntx.GetClassCaption(yObjRef) + " : " + aImage3.Image;
			aTemplate["Link:ObjectView"] = objectLink;
			aTemplate.SetLocale(aPersonInfo.Locale);
			aTemplate.AddObjectPrefix(objRef,"Object");
			aTemplate.AddObjectPrefix(personRef,"Person");
			aTemplate.AddObjectPrefix(fromPersonRef,"Sender");
			aTemplate.AddObjectPrefix(aNotepadInst.Reference,"Note");
			aTemplate.AddObjectPrefix(xObjRef,"XObject");
			aTemplate.AddObjectPrefix(yObjRef,"YObject");
			aMailInfo.Subject = aTemplate.Caption;
			aMailInfo.Body = aTemplate.Convert();
			aMailInfo.IsHtml = aTemplate.IsHtml;
			try 
			{
				// A sending failure is written to the log when a log writer exists and is not
				// rethrown, so callers never see mail errors.
				aCntx.SendMail("",aMailInfo.FromEMail,aMailInfo.ToEMail, aTemplate.Caption, aTemplate.Convert(), "", "", aTemplate.IsHtml);
			}
			catch (Exception anEx)
			{
				if (aCntx.LogWriter != null)
					aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anEx.Message);
			}
		}
		//////////////////////////////////////////////////////////////////////
		public static string CreateObjectViewLink(IAlfaContext aCntx,AlfaReference aRef)
		{
			// Builds a version 5 bookmark to the class's navigation view with aRef as its base
			// reference. The XML is stored as an ITMapMessage web message, and the returned key is
			// wrapped in a WorkMessage express view link.
			AppBookMark aBookmark = new AppBookMark();
			aBookmark.Version = 5;
			string aClassName = aCntx.GetClassName(aRef);
			BookmarkType aBmType = BookmarkType.GraphicView;
			var (aViewType,aViewName) = aCntx.ModelSource.Solution.GetClassNavigationView(aClassName);
			
			if (aViewType == AlfaViewType.ObjectGraphView)
				aBmType = BookmarkType.GraphicView;
			// The current function name is recorded only when a function is active.
			if (aCntx.ModelSource.Solution.CurrentFunction != null)
				aBookmark.Function = aCntx.ModelSource.Solution.CurrentFunction.Name;

			aBookmark.BookmarkType = aBmType;
			aBookmark.View = aViewName;
			aBookmark.BaseReference = aRef.ToString();
			aBookmark.Caption = aClassName;

			string aKey = AppBookMarkManager.CreateWebMessage(aCntx.ModelSource,"ITMapMessage",aBookmark.WriteXml());
			return aCntx.ModelSource.CreateExpressViewLink("WorkMessage",aKey);
		}
		//////////////////////////////////////////////////////////////////
		public static void CreateMapAsCopy(IAlfaContext aCntx,AlfaInstance aFromInst,AlfaInstance aToInst)
		{
			// The full copy runs first, then the name is overwritten, then the default release
			// status is applied. For example, "Plan" becomes the translated "Copy of" plus "
			// Plan". No strategy relation is added here.
			CopyMapFull(aCntx,aFromInst,aToInst);
			string aName = aCntx.GetStrValue(aFromInst,"Name");
			aName = SolTr.Translate("Copy of") + " " + aName;
			aCntx.PutValue(aToInst,"Name",aName);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx,aToInst);
		}
		//////////////////////////////////////////////////////////////////
		public static void CopyMapFull(IAlfaContext aCntx,AlfaInstance aFromInst,AlfaInstance aToInst)
		{
			// Preferred objects are related to the same targets, not cloned. Map views are then
			// cloned and attached to the new map.
			AlfaReference aToRef = aToInst.Reference;
			CopyMap(aCntx,aFromInst,aToInst);
			AlfaRefArray prefArr = aCntx.GetRefArrayValue(aFromInst,"PreferedObjects");
			for (int i = 0;i < prefArr.Count;i++)
			    aCntx.AddRelation(aToRef,"PreferedObjects",prefArr[i]);

			// Copy map views:
			AlfaSql query = new AlfaSql("ITMapView","");
			// Selects views whose ITMap equals the source map reference.
			query.Where = "ITMap = '" + aFromInst.Reference + "'";
			AlfaInstRefArray mapViews = new AlfaInstRefArray(aCntx.GetDataSet(query).GetRowsReferences());
			if (mapViews.Count > 0)
			{
				// Views whose instance cannot be loaded are skipped by the null check below.
				aCntx.ModelSource.GetActualInstances(mapViews);
				for (int i = 0;i < mapViews.Count;i++)
				{
					AlfaInstRef aRef = mapViews[i];
					if (aRef.Instance != null)
					{
						AlfaInstance aMapView = aCntx.CreateInstance("ITMapView");
						aCntx.ModelSource.CopyInstance(aRef.Instance,aMapView,"Name,Description");
						// Copies the hidden object lists and aspect fields in addition to name and
						// description, so the view shows the same selection for the new map.
						aCntx.ModelSource.CopyInstance(aRef.Instance,aMapView,
							"HiddenXObjects1,HiddenXObjects2,HiddenYObjects1,HiddenYObjects2,HiddenObjects,AspectBusinessProcess,AspectOrgaUnit,AspectMarketProduct");
						aCntx.AddRelation(aMapView,"ITMap",aToInst);
					}
				}
			}
		}
		//////////////////////////////////////////////////////////////////
		public static void CopyMapFolderFull(IAlfaContext aCntx,AlfaInstance aFromInst,
			AlfaInstance aToInst,AlfaReference aStrategyRef,bool bRecursive)
		{
			// folderTable maps each source folder to its new folder, and mapTable maps each source
			// map to its new map. The relinking loop reads both tables, and a lookup that returns
			// null is skipped.
			AlfaReference aToRef = aToInst.Reference;
			Hashtable folderTable = new Hashtable();
			Hashtable mapTable = new Hashtable();

			// The target folder gets only name and description, plus a relation to aStrategyRef,
			// which may differ from the source folder's strategy.
			aCntx.ModelSource.CopyInstance(aFromInst,aToInst,"Name,Description");
			aCntx.AddRelation(aToInst.Reference,"ITStrategy",aStrategyRef);
			AlfaInstRefArray fromFolders = new AlfaInstRefArray();
			AlfaRefArray allMaps = new AlfaRefArray(100);
			// allMaps gathers the start folder's maps and, when recursive, those of every
			// descendant, so each is copied once below.
			allMaps.Add(aCntx.GetRefArrayValue(aFromInst,"Maps"));
			if (bRecursive == true)
			{
				AlfaRefArray childrenRefArr = aCntx.GetAllObjectsRecursive(aFromInst.Reference,"ConsistsOf");
				// The first returned entry is dropped. The start folder is added to fromFolders
				// and folderTable separately after this block.
				childrenRefArr.RemoveAt(0);
				if (childrenRefArr.Count > 0)
				{
					fromFolders = new AlfaInstRefArray(childrenRefArr);
					aCntx.ModelSource.GetActualInstances(fromFolders);
					for (int i = 0;i < fromFolders.Count;i++)
					{
						AlfaInstRef aChildRef = fromFolders[i];
						if (aChildRef.Instance != null)
						{
							allMaps.Add(aCntx.GetRefArrayValue(aChildRef.Instance,"Maps"));
							AlfaInstance aNewChild = aCntx.CreateInstance("ITStrategyMapFolder");
							aCntx.ModelSource.CopyInstance(aChildRef.Instance,aNewChild,"Name,Description");
							aCntx.AddRelation(aNewChild.Reference,"ITStrategy",aStrategyRef);
							folderTable.Add(aChildRef,aNewChild);
						}
					}
				}
			}
			// The start folder is appended last and mapped to aToInst, so the relinking loop
			// treats it like any copied child.
			AlfaInstRef aRef = new AlfaInstRef(aFromInst);
			fromFolders.Add(aRef);
			folderTable.Add(aRef,aToInst);
			// Every collected map that still loads is copied in full, including its views, and
			// attached to aStrategyRef.
			AlfaInstRefArray localMaps = new AlfaInstRefArray(allMaps);
			aCntx.ModelSource.GetActualInstances(localMaps);
			for (int i = 0;i < localMaps.Count;i++)
			{
				AlfaInstRef aLocRef = localMaps[i];
				if (aLocRef.Instance != null)
				{
					AlfaInstance aNewMap = aCntx.CreateInstance("ITStrategyMap");
					CopyMapFull(aCntx,aLocRef.Instance,aNewMap);
					mapTable.Add(aLocRef,aNewMap);
					aCntx.AddRelation(aNewMap.Reference,"ITStrategy",aStrategyRef);
				}
			}
			AlfaRefArray allRefArr = new AlfaRefArray();
			// Rebuilds relations among the copies. Example: if source folder F consists of G and
			// lists map M, then F's copy gets ConsistsOf to G's copy and Maps to M's copy. Targets
			// outside the copied set have no table entry and are not linked.
			for (int i = 0;i < fromFolders.Count;i++)
			{
				AlfaInstRef aLocRef = fromFolders[i];
				AlfaInstance importConfigInst = (AlfaInstance)folderTable[aLocRef];
				allRefArr = aCntx.GetRefArrayValue(aLocRef.Instance,"ConsistsOf");
				for (int j = 0;j < allRefArr.Count;j++)
				{
					AlfaReference childRef = (AlfaReference)allRefArr[j];
					AlfaInstance newChild = (AlfaInstance)folderTable[childRef];
					if (newChild != null)
					    aCntx.ModelSource.AddRelation(importConfigInst,"ConsistsOf",newChild);
				}
				allRefArr = aCntx.GetRefArrayValue(aLocRef.Instance,"Maps");
				for (int j = 0;j < allRefArr.Count;j++)
				{
					AlfaReference mapRef = (AlfaReference)allRefArr[j];
					AlfaInstance newMap = (AlfaInstance)mapTable[mapRef];
					if (newMap != null)
					    aCntx.ModelSource.AddRelation(importConfigInst,"Maps",newMap);
				}
			}
		}
		
	}
	
///////////////////////// Licensing Model //////////////////////////////////
	    //////////////////////////////////////////////////////////////////////
    [System.Xml.Serialization.XmlRoot(ElementName = "ProductLicense")]
    public class LcsProductLicense
    {
        /// <summary>
        /// Serialized under the ProductLicense root element, where these attributed properties
        /// become XML attributes.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "EnvType")]
        public AlfaCore.Licensing.EnvTypes EnvType { get; set; }

        /// <summary>
        /// Stays DateTime.MinValue until it is assigned or read from XML.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "ActivationDate")]
        public System.DateTime ActivationDate { get; set; } = System.DateTime.MinValue;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "SerialNumber")]
        public string SerialNumber { get; set; } = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "EnvID")]
        public string EnvID { get; set; } = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "EnvName")]
        public string EnvName { get; set; } = "";

        /// <summary>
        /// Defaults to "ALF" when it is neither set nor present in the XML.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "ProductFamily")]
        public string ProductFamily { get; set; } = "ALF";

		/// <summary>
		/// These are public fields without attributes, so XmlSerializer writes them as child
		/// elements rather than attributes.
		/// </summary>
		public DateTime StartDate = DateTime.MinValue;
		public DateTime EndDate = DateTime.MinValue;
        /// <summary>
        /// This is get-only and created once, so the list is never null, and readers add to it
        /// instead of replacing it.
        /// </summary>
        public LcsProductArray Products { get; } = new LcsProductArray();
        /// <summary>
        /// Gets the LcsProductLicense
        /// </summary>
        public LcsProductLicense() : base()
        {
        }
    }

    /// <summary>
    /// Each product carries its own dates and rule list. A product with no dates in the XML keeps
    /// DateTime.MinValue for both.
    /// </summary>
    public class LcsProduct
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; } = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Version")]
        public string Version { get; set; } = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ProductID")]
        public string ProductID { get; set; } = "";

        /// <summary>
        /// The XML attribute is spelled StatDate, so documents must use that name for the start
        /// date.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "StatDate")]
        public System.DateTime StatDate { get; set; } = System.DateTime.MinValue;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "EndDate")]
        public System.DateTime EndDate { get; set; } = System.DateTime.MinValue;

        public LcsProductRuleArray Rules { get; } = new LcsProductRuleArray();
        /// <summary>
        /// Gets the LcsProduct
        /// </summary>
        public LcsProduct() : base()
        {
        }
    }

    /// <summary>
    /// A strongly-typed collection of 'LcsProduct' object.
    /// </summary>
    public class LcsProductArray : System.Collections.Generic.List<LcsProduct>
    {
        /// <summary>
        /// Instatiates an empty 'LcsProductArray' object.
        /// </summary>
        public LcsProductArray() : base()
        {
        }
    }
    /// <summary>
    /// Name and Constraint are public fields marked as XML attributes and default to empty strings.
    /// </summary>
    public class LcsProductRule
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Constraint")]
        public string Constraint = "";
        /// <summary>
        /// Gets the LcsProductRule
        /// </summary>
        public LcsProductRule() : base()
        {
        }
    }

    /// <summary>
    /// A strongly-typed collection of 'LcsProductRule' object.
    /// </summary>
    public class LcsProductRuleArray : System.Collections.Generic.List<LcsProductRule>
    {
        /// <summary>
        /// Instatiates an empty 'LcsProductRuleArray' object.
        /// </summary>
        public LcsProductRuleArray() : base()
        {
        }
    }
///////////////////////////////////////////////////////////////////////////////
}
