using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using PrideRen;
using MibeNor;
using QuanoLix;
using ZendeLin;

namespace ITPlanSolution
{
	/// <summary>
	/// InformationFlowDiagramContext represents a context for InformationFlowDiagram.
	/// Diagram context is used to handle filtering options of diagram's contents.
	/// </summary>
	public class InformationFlowDiagramContext
	{
		IAlfaContext cntx;
		PrideRen.UserItemPropDefArray linkProperties;
		
		/// <summary>
		/// Keys and values are the same state name and it works as a set. Add throws on a state
		/// that is already present, whether it is repeated in the Status value or was added by an
		/// earlier Init, because nothing here clears the dictionary.
		/// </summary>
		Dictionary<string, string> objectStates = new Dictionary<string, string>();
		bool bHideDisabled;
		/// <summary>
		/// DateTime.MinValue means no key date was chosen, and every date check below is skipped.
		/// </summary>
		DateTime activeDate = DateTime.MinValue;
		ObjectClassPropValueArray ocpvArray = new ObjectClassPropValueArray();
		
		DiagramInformationFlowDef ifDef;
		
		AlfaStrArray availableLinkClasses;
		AlfaDataSetArray dsArray = new AlfaDataSetArray();
		
		public AlfaReference ContextReference { get; set; } = AlfaReference.Empty;
		
		public InformationFlowDiagramContext(IAlfaContext aCntx)
		{
			cntx = aCntx;
			ifDef = DiagramInformationFlowDef.GetFromDB(cntx);
			// This is the fixed set of flow classes. UpdateAvailableLinkClasses can only add to
			// it.
			availableLinkClasses = new AlfaStrArray("InformationFlow,SolutionInformationFlow,BPInformationFlow,PlatformInformationFlow,MigrationLink,SBBInformationFlow,NetworkRoute", ',');
		}
		
		/// <summary>
		/// Gets hide disabled property.
		/// </summary>
		public bool HideDisabled
		{
			get { return bHideDisabled; }
		}
		
		/// <summary>
		/// Gets information flow diagram definition.
		/// </summary>
		public DiagramInformationFlowDef IFDef
		{
			get { return ifDef; }
		}
		
		/// <summary>
		/// Gets a list of available link classes.
		/// </summary>
		public AlfaStrArray AvailableLinkClasses
		{
			get { return availableLinkClasses; }
		}
		
		public bool LinkPropertiesSelected
		{
			get { return linkProperties != null && linkProperties.Count > 0; }
		}
		
		public void UpdateAvailableLinkClasses(AlfaDiagramDescription aDef)
		{
			if (aDef == null)
				return;
			
			foreach (AlfaConnectionDescription conn in aDef.Connections)
			{
				if (!(String.IsNullOrEmpty(conn.LinkClass)))
					availableLinkClasses.Adjoin(conn.LinkClass);
			}
		}
		
		/// <summary>
		/// Initializes the diagram context with information retrieved from the
		/// specified reference.
		/// </summary>
		/// <param name="contextRef">Diagram context object reference.</param>
		public void Init(AlfaReference contextRef)
		{
			ContextReference = contextRef;
			
			AlfaValue val = cntx.GetValue(contextRef, "LinkProperty");
			if (val != null)
				CreateLinkPropDefs(val.ToStringArray());
			
			string stateStr = "";
			stateStr = cntx.GetStrValue(contextRef, "Status", false);
			if (stateStr != "")
			{
				foreach(string state in new AlfaStrArray(stateStr, ','))
					objectStates.Add(state, state);
			}
			
			bHideDisabled = cntx.GetBoolValue(contextRef, "HideDisabled");
			activeDate = cntx.GetDateTimeValue(contextRef, "StartDate");
			
			stateStr = cntx.GetStrValue(contextRef, "ObjectPropertyValue");
			if (stateStr != "")
			{
				AlfaStrArray arr = new AlfaStrArray();
				arr.SetFromText(stateStr);
				
				for (int i = 0; i < arr.Count; ++i)
				{
					ocpvArray.AddFromString(cntx, arr[i]);
				}
			}
		}
		
		/// <summary>
		/// With a view, only criteria that have a control on that view are read. The rest keep
		/// their current values. Without a view, all criteria are read through Init(contextRef).
		/// </summary>
		public void Init(AlfaPresentationObject anObject, AlfaReference contextRef)
		{
			if(anObject.View == null)
			{
				Init(contextRef);
				return;
			}
			
			ContextReference = contextRef;

			if (anObject.View.FindControlByProperty("LinkProperty") != null)
			{
				AlfaValue val = cntx.GetValue(contextRef, "LinkProperty");
				if (val != null)
					CreateLinkPropDefs(val.ToStringArray());
			}

			string stateStr = "";
			if (anObject.View.FindControlByProperty("Status") != null)
			{
				stateStr = cntx.GetStrValue(contextRef, "Status", false);
				if (stateStr != "")
				{
					foreach(string state in new AlfaStrArray(stateStr, ','))
						objectStates.Add(state, state);
				}
			}
			
			if (anObject.View.FindControlByProperty("HideDisabled") != null)
				bHideDisabled = cntx.GetBoolValue(contextRef, "HideDisabled");
			
			if (anObject.View.FindControlByProperty("StartDate") != null)
				activeDate = cntx.GetDateTimeValue(contextRef, "StartDate");
			
			if (anObject.View.FindControlByProperty("ObjectPropertyValue") != null)
			{
				stateStr = cntx.GetStrValue(contextRef, "ObjectPropertyValue");
				if (stateStr != "")
				{
					AlfaStrArray arr = new AlfaStrArray();
					arr.SetFromText(stateStr);
					
					for (int i = 0; i < arr.Count; ++i)
					{
						ocpvArray.AddFromString(cntx, arr[i]);
					}
				}
			}
		}
		
		/// <summary>
		/// Each entry is either "Property" or "Class:Property". Entries with an unknown class or
		/// more than one ':' are dropped. If no entry is valid, linkProperties is left unchanged,
		/// so it stays null, which callers treat as all properties selected.
		/// </summary>
		void CreateLinkPropDefs(AlfaStrArray linkProps)
		{
			PrideRen.UserItemPropDefArray defs = new PrideRen.UserItemPropDefArray();
			
			foreach (string def in linkProps)
			{
				PrideRen.UserItemPropDef propDef = null;
				AlfaStrArray nameSseg = new AlfaStrArray(def, ':');
				if (nameSseg.Count == 1)
					propDef = new PrideRen.UserItemPropDef(null, null, nameSseg[0]);
				
				if (nameSseg.Count == 2)
				{
					AlfaCore.AlfaClass clas = cntx.FindClassByName(nameSseg[0]);
					if (clas != null)
						propDef = new PrideRen.UserItemPropDef(clas, null, nameSseg[1]);
				}
				
				if (propDef != null)
					defs.Add(propDef);
			}
			
			if (defs.Count > 0)
				linkProperties = defs;
		}
		
		/// <summary>
		/// Loads specified objects.
		/// </summary>
		/// <param name="objRefs">Class objects with the same class and different ids.</param>
		public void LoadClassObjects(AlfaRefArray objRefs)
		{
			// All references are assumed to share the class of the first one.
			if (objRefs.Count == 0)
				return;
			
			string className = cntx.GetClassName(objRefs[0]);
			
			if (availableLinkClasses.Contains(className))
			{
				LoadIFClassObjects(objRefs);
				return;
			}
			
			string showProps = GetShowProperties(className);
			// An empty property list means no data set is stored. GetObjectDataSet then finds
			// nothing for these objects, and they are never disabled.
			if (showProps != "")
			{
				AlfaDataSet ds = cntx.GetDataSet(objRefs, showProps, "");
				
				if(IsSolutionClass(className))
					DiagramUtility.UpdateSolutionClassObjectState(cntx, ds);
				
				TranslateDataSet(className, showProps, ds);
				
				ds.Name = className;
				dsArray.Add(ds);
			}
		}
		
		bool IsSolutionClass(string aClassName)
		{
			if(aClassName == "SolutionApplication" || aClassName == "SolutionComponent" ||
			   aClassName == "SolutionPeripheral" || aClassName == "SolutionInformationFlow" ||
			   aClassName == "SolutionDevice" || aClassName == "SolutionStandardPlatform")
				return true;
			
			return false;
		}
		
		void TranslateDataSet(string aClassName, string aShowProps, AlfaDataSet ds)
		{
			AlfaStrArray props = new AlfaStrArray(aShowProps, ',');
			Hashtable attrPaths = new Hashtable();
			for (int i = 0; i < props.Count; ++i)
			{
				string prop = props[i];
				int index = ds.GetColIndex(prop);
				if (index != -1 &&
					DiagramUtility.CheckPropertyAsTranslateMM(cntx, aClassName, prop))
				{
					ds.TranslateEnumValues(index, attrPaths);
				}
			}
		}
		
		/// <summary>
		/// Loads specified information flow or migration link objects.
		/// </summary>
		/// <param name="objRefs">Class objects with the same class and different ids.</param>
		public void LoadIFClassObjects(AlfaRefArray objRefs)
		{
			if (objRefs.Count == 0)
				return;
			
			string className = cntx.GetClassName(objRefs[0]);
			
			string showProps = GetShowProperties(className);
			if (showProps != "")
			{
				AlfaStrArray arr = new AlfaStrArray(showProps, ',');
				
				string strIntSystem = "";
				// The loop runs backwards so RemoveAt does not skip the next entry.
				// InterfaceSystem columns are not read through GetDataSet. They are filled in
				// below from InformationFlowManager.
				for (int i = arr.Count - 1; i >= 0; --i)
				{
					string showProp = arr[i];
					if (showProp.IndexOf("InterfaceSystem") == 0)
					{
						strIntSystem = showProp;
						arr.RemoveAt(i);
					}
				}
				
				showProps = arr.ToCommaString();
				AlfaDataSet ds = cntx.GetDataSet(objRefs, showProps, "");
				
				if(IsSolutionClass(className))
					DiagramUtility.UpdateSolutionClassObjectState(cntx, ds);
				
				TranslateDataSet(className, showProps, ds);
				
				ds.Name = className;
				dsArray.Add(ds);
				
				if (strIntSystem != "")
				{
					// The column is added after TranslateDataSet, so enum translation never sees
					// it. It is ListString, not a reference type, so ResolveReferenceColumns
					// leaves it alone.
					ds.AddColumn(strIntSystem, AlfaValueType.StringArray, false);
					
					AlfaDataSet intSystemDs = InformationFlowManager.GetInterfaceSystemsWithNames(cntx, objRefs);
					// This maps each flow reference to the rows of intSystemDs that belong to it.
					// Flows with no entry keep the new column empty.
					Hashtable isHashTable = intSystemDs.CreateHashTableForColumn("InformationFlow");
					
					for (int i = 0; i < ds.Count; ++i)
					{
						AlfaReference iflRef = ds[i].Reference;
						AlfaIntArray indexArr = (AlfaIntArray)isHashTable[iflRef];
						if (indexArr != null)
						{
							AlfaStrArray nameArr = new AlfaStrArray();
							for (int j = 0; j < indexArr.Count; ++j)
							{
								int intSysIndex = indexArr[j];
								string name = intSystemDs.GetString(intSysIndex, "Name");
								
								nameArr.Add(name);
							}
							
							ds.SetValue(i, strIntSystem, nameArr);
						}
					}
				}
				
				// This runs last, so reference columns are already replaced by names when link
				// texts are built from this data set.
				ResolveReferenceColumns(ds);
			}
		}
		
		/// <summary>
		/// Loads specified objects.
		/// </summary>
		/// <param name="objRefs">Arbitrary references to objects.</param>
		public void LoadObjects(AlfaRefArray objRefs)
		{
			AlfaRefArray remRefArray = new AlfaRefArray(objRefs);
			// The loop ends only when remRefArray is empty. Nothing in the loop body removes
			// references itself, so each SortReferencesByClass call has to shrink it.
			while (remRefArray.Count > 0)
			{
				AlfaRefArray classObjRefs = new AlfaRefArray();
				int classId = cntx.ModelSource.SortReferencesByClass(remRefArray, classObjRefs);
				if (classId == 0)
					continue;
				

				if (cntx.ModelSource.FindClassById(classId) == null)
					continue;
				LoadClassObjects(classObjRefs);
			}
		}
		
		/// <summary>
		/// Checks enabled and visibility of specified diagram node.
		/// </summary>
		public void CheckNode(AlfaDiagramObject aNode)
		{
			string className = cntx.GetClassName(aNode.ObjRef);
			// Local components are checked before the no-criteria shortcut, because a disabled
			// group owner disables them even when no criteria are set.
			if (className == "LocalComponent" || className == "SolutionLocalComponent")
			{
				CheckLocalComponent(aNode);
				return;
			}
			
			//no state check
			if (objectStates.Count == 0 && ocpvArray.Count == 0 && activeDate == DateTime.MinValue)
				return;
			
			int rowIndex = -1;
			AlfaDataSet ds = GetObjectDataSet(aNode.ObjRef, ref rowIndex);
			//node's ds could not be found
			if (ds == null || rowIndex == -1)
				return;
			
			if (IsEnabled(ds, rowIndex) == false)
			{
				aNode.Enabled = false;
				if (bHideDisabled)
					aNode.Visible = false;
			}
		}
		
		/// <summary>
		/// Checks enabled and visibility of specified local component diagram node.
		/// </summary>
		public void CheckLocalComponent(AlfaDiagramObject aNode)
		{
			bool bEnabled = true;
			// A disabled owner disables the component without looking at its own data.
			if (aNode.GroupOwner != null) //taking that into account
			{
				bEnabled = aNode.GroupOwner.Enabled;
			}
			
			if (bEnabled)
			{
				int rowIndex = -1;
				AlfaDataSet ds = GetObjectDataSet(aNode.ObjRef, ref rowIndex);
				//node's ds could not be found
				if (ds != null && rowIndex != -1)
				{
					bEnabled = IsEnabled(ds, rowIndex);
				}
			}
			
			if (bEnabled == false)
			{
				aNode.Enabled = false;
				if (bHideDisabled)
					aNode.Visible = false;
			}
		}
		
		string GetShowProperties(string aClassName)
		{
			AlfaCore.AlfaClass clas = cntx.ModelSource.FindClassByName(aClassName);
			
			AlfaStrArray showProps = new AlfaStrArray();
			// PlatformElement and local components carry no state of their own. They are filtered
			// by the state of their Component.
			if (objectStates.Count > 0)
			{
				switch (aClassName)
				{
					case "Application":
					case "Component":
					case "Peripheral":
					case "InformationFlow":
					case "Device":
					case "StandardPlatform":
					{
						showProps.Add("ObjectState");
						break;
					}
					case "PlatformElement":
					case "LocalComponent":
					case "SolutionLocalComponent":
					{
						showProps.Add("Component");
						showProps.Add("Component.ObjectState");
						break;
					}
				}
			}
			
			//solution object properties
			if(IsSolutionClass(aClassName))
			{
				showProps.Add("Deleted");
			}
			
			// Date columns are added only when the class has both StartDate and EndDate. Otherwise
			// IsEnabled applies no date check to it.
			if (activeDate != DateTime.MinValue && clas != null)
			{
				if (clas.Name == "PlatformElement")
				{
					showProps.Add("Component.StartDate");
					showProps.Add("Component.EndDate");
				}
				else
				{
					if ((clas.HasProperty("StartDate") && clas.HasProperty("EndDate")))
					{
						showProps.Add("StartDate");
						showProps.Add("EndDate");
					}
				}
			}
			
			showProps.Adjoin(ocpvArray.GetProperties(aClassName));
			
			if (linkProperties != null && availableLinkClasses.Contains(aClassName))
			{
				AlfaStrArray linkProps = new AlfaStrArray();
				linkProperties.GetShowProperties(clas, linkProps);
				
				for (int i = 0; i < linkProps.Count; ++i)
				{
					string prop = linkProps[i];
					//skip InterfaceSystemXX
					if (prop.IndexOf("InterfaceSystem") == 0)
						showProps.Adjoin(prop);
					else
						if (DiagramUtility.CheckLinkClassProperty(cntx, aClassName, prop))
						showProps.Adjoin(prop);
				}
			}
			
			return showProps.ToCommaString();
		}
		
		/// <summary>
		/// The checks run in order: object state, then property values, then key date. Each later
		/// check runs only while the object is still enabled. A missing column means that check
		/// does not apply.
		/// </summary>
		bool IsEnabled(AlfaDataSet ds, int rowIndex)
		{
			bool bEnabled = true;
			if (objectStates.Count > 0)
			{
				if (ds.Columns.Contains("ObjectState"))
				{
					string state = ds.GetString(rowIndex, "ObjectState", false);
					if (objectStates.ContainsKey(state) == false)
						bEnabled = false;
				}
				else if (ds.Columns.Contains("Component.ObjectState"))
				{
					AlfaReference comRef = ds.GetReference(rowIndex, "Component");
					// An empty Component reference is not filtered by state.
					if (comRef.IsEmpty == false)
					{
						string state = ds.GetString(rowIndex, "Component.ObjectState");
						if (objectStates.ContainsKey(state) == false)
							bEnabled = false;
					}
				}
			}
			
			if (bEnabled)
				bEnabled = ocpvArray.IsEnabled(ds, rowIndex);
			
			if (bEnabled && activeDate != DateTime.MinValue)
			{
				string strPropSD = "StartDate";
				string strPropED = "EndDate";
				if (ds.Name == "PlatformElement")
				{
					strPropSD = "Component.StartDate";
					strPropED = "Component.EndDate";
				}
				
				if (ds.Columns.Contains(strPropSD) && ds.Columns.Contains(strPropED))
				{
					DateTime startDate = ds.GetDate(rowIndex, strPropSD);
					DateTime endDate = ds.GetDate(rowIndex, strPropED);
					// Both ends are inclusive. A key date equal to StartDate or EndDate keeps the
					// object enabled.
					bEnabled = activeDate >= startDate && activeDate <= endDate;
				}
			}
			
			return bEnabled;
		}
		
		/// <summary>
		/// Checks enabled, visibility and decoration of specified diagram link.
		/// </summary>
		/// <param name="aLink">Diagram link to check.</param>
		/// <param name="bCheckNodeEnabled">True if enabled state of nodes must be checked.</param>
		/// <param name="linkText">Text created using visible link properties (output only).</param>
		public void CheckLink(AlfaDiagramLink aLink, bool bCheckNodeEnabled, ref string linkText)
		{
			// A link to a hidden node is hidden. It returns before the data and text steps, so
			// linkText keeps the caller's value.
			if (aLink.From != null && aLink.From.Visible == false)
			{
				aLink.Visible = false;
				return;
			}
			if (aLink.To != null && aLink.To.Visible == false)
			{
				aLink.Visible = false;
				return;
			}
			
			bool bEnabled = true;
			// When bCheckNodeEnabled is true, a link to a disabled node is disabled as well.
			if (bCheckNodeEnabled)
			{
				if (aLink.From != null && aLink.From.Enabled == false)
					bEnabled = false;
				if (bEnabled && aLink.To != null && aLink.To.Enabled == false)
					bEnabled = false;
			}
			
			int rowIndex = -1;
			AlfaDataSet ds = GetObjectDataSet(aLink.ObjRef, ref rowIndex);
			bool bDSFound = (ds != null && rowIndex != -1);
			
			if (bEnabled && bDSFound == true)
				bEnabled = IsEnabled(ds, rowIndex);
			
			//disabling
			if (bEnabled == false)
			{
				aLink.Enabled = false;
				if (bHideDisabled)
					aLink.Visible = false;
			}
			
			//visible decoration (text) stuff
			if (aLink.Visible && linkProperties != null && bDSFound == true)
			{
				AlfaCore.AlfaClass clas = cntx.FindClassById(aLink.ObjRef.ClassId);
				PrideRen.UserItemPropDefArray filtDefs = linkProperties.GetFilteredList(clas);
				linkText = filtDefs.GetImage(ds, rowIndex);
			}
		}
		
		/// <summary>
		/// Checks enabled, visibility and decoration of specified diagram link.
		/// If diagram fails to find an appropriate common view for the link, link decoration is set
		/// instead. Use when diagram link is being loaded or re-created.
		/// </summary>
		/// <param name="aDiagram">Diagram used to display link.</param>
		/// <param name="aLink">Diagram link to check.</param>
		/// <param name="bCheckNodeEnabled">True if enabled state of nodes must be checked.</param>
		public void CheckLinkAndDecoration(AlfaDiagram aDiagram, AlfaDiagramLink aLink, bool bCheckNodeEnabled)
		{
			string linkText = "";
			
			CheckLink(aLink, bCheckNodeEnabled, ref linkText);
			
			if (linkText != "")
			{
				//common views (AlfaDiagramUserItems) take the precedence
				if (aLink.DependentObjects != null)
				{
					(aLink.DependentObjects[0] as AlfaDiagramUserItem).SetText("LinkProperty", linkText);
					return;
				}
				
				LinkDecoration def = GetLinkDecorationDef(aLink, linkText);
				aDiagram.CreateLinkDecoration(aLink, def);
			}
		}
		
		/// <summary>
		/// Checks enabled, visibility and decoration of specified diagram link.
		/// If diagram fails to find an appropriate common view for the link, link decoration is set
		/// instead. Use when diagram link is being checked.
		/// </summary>
		/// <param name="aLink">Diagram link to check.</param>
		/// <param name="bCheckNodeEnabled">True if enabled state of nodes must be checked.</param>
		public void CheckLinkAndDecoration(AlfaDiagramLink aLink, bool bCheckNodeEnabled)
		{
			string linkText = "";
			
			CheckLink(aLink, bCheckNodeEnabled, ref linkText);
			
			if (linkText != "")
			{
				//common views (AlfaDiagramUserItems) take the precedence
				if (aLink.DependentObjects != null)
				{
					(aLink.DependentObjects[0] as AlfaDiagramUserItem).SetText("LinkProperty", linkText);
					return;
				}
				
				LinkDecoration def = GetLinkDecorationDef(aLink, linkText);
				aLink.SetDecoration(def);
			}
		}
		
		/// <summary>
		/// Gets new link decoration def for the specified link with specified text.
		/// </summary>
		/// <param name="aLink">Diagram link used to get diagram object's class.</param>
		/// <param name="aLinkText">Link text displayed in decoration.</param>
		/// <returns>Link decoration.</returns>
		public LinkDecoration GetLinkDecorationDef(AlfaDiagramLink aLink, string aLinkText)
		{
			//link decoration def
			LinkDecoration def = new LinkDecoration(AlfaDecorationPosition.End, aLinkText);
			def.AlwaysNew = true;
			
			InformationFlowClassDef classDef = GetIFClassDef(cntx.GetClassName(aLink.ObjRef));
			if (classDef != null)
			{
				def.Position = classDef.Position;
				def.BackColor = classDef.BackColor;
				// The disabled colour is set to the normal background, so the label keeps its
				// colour on a disabled link.
				def.DisabledBackColor = classDef.BackColor;
				def.BorderColor = classDef.BorderColor;
			}
			
			//user defined textbox position has precedence
			if (aLink.HasUserDefinedTextBox())
			{
				// A text box placed by the user keeps its manual position instead of the class
				// default.
				def.Position = AlfaDecorationPosition.UserDefined;
				def.AlwaysNew = false;
			}
			
			return def;
		}
		
		/// <summary>
		/// Gets definition of information flow class from specified class name.
		/// This function is used to determine how a link decoration will look in the
		/// information flow diagram (color, position...).
		/// </summary>
		/// <param name="aClassName">Class name.</param>
		/// <returns>Information flow class def.</returns>
		public InformationFlowClassDef GetIFClassDef(string aClassName)
		{
			if (ifDef == null)
				return null;
			
			// Solution flows share the styling of InformationFlow.
			if (aClassName == "SolutionInformationFlow")
				return ifDef.GetClassDef("InformationFlow");
			
			return ifDef.GetClassDef(aClassName);
		}
		
		/// <summary>
		/// Gets data set containing object and index of the row where the object is loaded.
		/// </summary>
		/// <param name="aRef">Object's reference.</param>
		/// <param name="rowIndex">Row index of the object (output only).</param>
		/// <returns>Data set or null if not found.</returns>
		AlfaCore.AlfaDataSet GetObjectDataSet(QuanoLix.AlfaReference aRef, ref int rowIndex)
		{
			string className = cntx.GetClassName(aRef);
			for (int i = 0; i < dsArray.Count; ++i)
			{
				AlfaDataSet ds = dsArray[i];
				// Several data sets can have the same class name when LoadClassObjects runs more
				// than once for a class, so the search goes on past the first match. If no data
				// set has the name, rowIndex keeps the caller's value.
				if (ds.Name != className)
					continue;
				
				rowIndex = ds.Rows.IndexOf(aRef);
				if (rowIndex != -1)
					return ds;
			}
			
			return null;
		}
		
		/// <summary>
		/// Sets LinkProperty viewItem on all available link classes.
		/// </summary>
		/// <param name="aDiagramView">Diagram view used to get classes to set viewItem LinkProperty.</param>
		public void SetLinkPropertyViewItem(DiagramView aDiagramView)
		{
			for (int i = 0; i < availableLinkClasses.Count; ++i)
			{
				AlfaClass clas = cntx.FindClassByName(availableLinkClasses[i]);
				
				DiagramViewItem classViewItem = aDiagramView.Items.FindByClassName(AvailableLinkClasses[i]);
				if (classViewItem != null)
				{
					DiagramViewItemPropDef propDef = new DiagramViewItemPropDef("LinkProperty");
					
					// An empty ObjectProperty stands for all properties.
					if (linkProperties == null) //selected all
						propDef.ObjectProperty = "";
					else
					{
						PrideRen.UserItemPropDefArray aliasDefs = linkProperties.GetFilteredList(clas);
						AlfaStrArray showProps = new AlfaStrArray();
						
						foreach (PrideRen.UserItemPropDef def in aliasDefs)
						{
							showProps.Adjoin(def.ShowString);
						}
						
						propDef.ObjectProperty = showProps.ToCommaString();
					}
					
					classViewItem.Properties.Add(propDef);
				}
			}
		}
		
		/// <summary>
		/// For all reference columns, a new string column is added containing a comma-delimitated
		/// list of objects refrenced in each row. The reference column is then renamed.
		/// </summary>
		/// <param name="ds">Dataset to filter.</param>
		public void ResolveReferenceColumns(AlfaDataSet ds)
		{
			//each column can contain different types (multi-valued and single-valued) of reference columns, 
			//so we store references individually and use this info to attach resolved names
			AlfaCore.RefHashArray refs = new AlfaCore.RefHashArray();
			
			//column index ... string column index
			Dictionary<int, int> strColDict = new Dictionary<int, int>();
			
			// prepare the columns
			int nColCnt = ds.Columns.Count;
			// nColCnt is taken before columns are added, so the new string columns are not
			// revisited.
			for (int nColIndex = 0; nColIndex < nColCnt; ++nColIndex)
			{
				AlfaValueType valType = ds.GetColumnType(nColIndex);
				if (valType == AlfaValueType.Reference || valType == AlfaValueType.ReferenceArray)
				{
					string sColName = ds.Columns[nColIndex];
					// The reference column is renamed so the new string column can take its
					// original name. Readers that look up the name then get display names.
					ds.Columns[nColIndex] = sColName + "_old_";
					
					//create new string column of the same name
					AlfaValueType nResType = AlfaValueType.String;
					if (valType == AlfaValueType.ReferenceArray)
						nResType = AlfaValueType.StringArray;
					ds.AddColumn(sColName, nResType, false);
					
					strColDict.Add(nColIndex, ds.GetColIndex(sColName));
					AlfaRefArray colRefArray = ds.GetColumnRefArray(nColIndex);
					refs.Adjoin(colRefArray);
				}
			}
			
			//resolve ref images and set new columns
			if ((strColDict.Count == 0) || (refs.Count == 0))
				return;
			
			// All references from all columns are resolved in one call.
			AlfaRefImageArray refImages = cntx.ModelSource.GetRefImages(refs.RefArray, " ");
			
			//convert it into a dictionary to speed things up
			Dictionary<AlfaReference, string> refDict = new Dictionary<AlfaReference, string>();
			foreach (AlfaRefImage refImage in refImages)
				refDict[refImage.Reference] = refImage.Image;
			
			AlfaStrArray strList = new AlfaStrArray();
			
			// for each reference column
			foreach (int nColIndex in strColDict.Keys)
			{
				AlfaValueType valType = ds.GetColumnType(nColIndex);
				int strColIndex = strColDict[nColIndex];
				
				for (int nRowIndex = 0; nRowIndex < ds.Count; ++nRowIndex)
				{
					AlfaRefArray referencesInField = ds[nRowIndex][nColIndex].GetReferences();
					
					//the image list has to be in the same order as the references
					strList.Clear();
					foreach (AlfaReference reference in referencesInField)
					{
						string sRefImage;
						// References without an image are dropped. The order of the rest is kept.
						if (refDict.TryGetValue(reference, out sRefImage) == true)
							strList.Add(sRefImage);
					}
					
					// if list is empty, attribute was probably null and we do not want to set an empty string
					if (strList.Count > 0)
					{
						if (valType == AlfaValueType.Reference)
							ds[nRowIndex][strColIndex].Set(strList[0]);
						else
							ds[nRowIndex][strColIndex].Set(strList);
					}
				}
			}
			
			// This rebuilds the name lookup after the renames and added columns.
			ds.CreateColumnIndexDictionary();
		}
	}
	
	/// <summary>
	/// ObjectClassPropValue class represents list of ObjectPropValue objects. 
	/// It is used as member in ObjectClassPropValueArray.
	/// </summary>
	public class ObjectClassPropValue
	{
		string className = "";
		AlfaStrArray properties = new AlfaStrArray();
		ObjectPropValueArray propValues = new ObjectPropValueArray();
		
		public ObjectClassPropValue(string aClassName)
		{
			className = aClassName;
		}
		
		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}
		
		public AlfaStrArray Properties
		{
			get { return properties; }
		}
		
		/// <summary>
		/// Repeating a property adds another accepted value for it instead of a new entry.
		/// </summary>
		public void AddPropertyValue(string aPropName, AlfaValueType aPropType, string aPropValue)
		{
			ObjectPropValue propVal = propValues.Find(aPropName);
			if (propVal == null)
			{
				propVal = new ObjectPropValue(aPropName, aPropType);
				propValues.Add(propVal);
				properties.Add(aPropName);
			}
			propVal.AddValue(aPropValue);
		}
		
		public bool IsEnabled(AlfaDataSet ds, int rowIndex)
		{
			return propValues.IsEnabled(ds, rowIndex);
		}
	}
	
	/// <summary>
	/// ObjectClassPropValueArray represents list of ObjectClassPropValue objects.
	/// </summary>
	public class ObjectClassPropValueArray : ArrayList
	{
		public ObjectClassPropValueArray() {}
		public ObjectClassPropValueArray(int aSize) : base(aSize) {}
		
		/// <summary>
		/// Accesses the item at the specified index in the array.
		/// </summary>
		public new ObjectClassPropValue this[int index]
		{
			get { return (ObjectClassPropValue) base[index]; }
			set { base[index] = value; }
		}
		
		public ObjectClassPropValue FindByClassName(string aClassName)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (this[i].ClassName == aClassName)
					return this[i];
			}
			return null;
		}
		
		public AlfaStrArray GetProperties(string aClassName)
		{
			for (int i = 0; i < Count; ++i)
			{
				ObjectClassPropValue ocpv = this[i];
				if (ocpv.ClassName == aClassName)
					return ocpv.Properties;
			}
			
			return new AlfaStrArray();
		}
		
		public bool IsEnabled(AlfaDataSet ds, int rowIndex)
		{
			// Only the first entry for the data set's class is used. Classes without criteria are
			// never disabled here.
			for (int i = 0; i < Count; ++i)
			{
				ObjectClassPropValue ocpv = this[i];
				if (ocpv.ClassName == ds.Name)
					return ocpv.IsEnabled(ds, rowIndex);
			}
			
			return true;
		}
		
		/// <summary>
		/// The format is "Class.Property.Value", split at the first two dots only, so the value may
		/// contain dots. For example, "Application.ObjectState.A.B" gives the value "A.B". A
		/// missing dot, an unknown class or an unknown property makes the whole entry silently
		/// ignored.
		/// </summary>
		public void AddFromString(IAlfaContext aCntx, string aDefString)
		{
			//[class name]['.'][property name]'.'[value]
			int index = aDefString.IndexOf(".", 0);
			if (index == -1)
				return;
			
			int startIndex = 0;
			string className = aDefString.Substring(0, index);
			AlfaClass clas = aCntx.ModelSource.FindClassByName(className);
			if (clas == null)
				return;
			string sClassName = className;
			
			startIndex = index + 1;
			index = aDefString.IndexOf(".", index + 1);
			if (index == -1)
				return;
			
			className = aDefString.Substring(startIndex, index - startIndex);
			AlfaProperty prop = clas.GlobalProperties.Find(className);
			if (prop == null)
				return;
			string sPropertyName = className;
			
			startIndex = index + 1;
			className = aDefString.Substring(startIndex);
			
			AlfaValueType type = prop.Type;
			string sPropValue = className;
			
			ObjectClassPropValue ocpv = FindByClassName(sClassName);
			if (ocpv == null)
			{
				ocpv = new ObjectClassPropValue(sClassName);
				Add(ocpv);
			}
			ocpv.AddPropertyValue(sPropertyName, type, sPropValue);
		}
	}
	
	/// <summary>
	/// ObjectPropValue class encapsulates one property and it's possible values
	/// corresponding to that property. Function ContainsValue is used to determine if
	/// any of associated values are related to class object's property specified as argument to that function.
	/// </summary>
	public class ObjectPropValue
	{
		string propName = "";
		AlfaValueType valueType = AlfaValueType.String;
		AlfaValue propValue;
		AlfaValArray values;
		
		//used only for list values
		string strPropValue = "";
		bool bHasVariants = false;
		AlfaStrArray strValues;
		
		public ObjectPropValue(string aPropName, AlfaValueType aType)
		{
			propName = aPropName;
			valueType = aType;
		}
		
		public string PropName
		{
			get { return propName; }
			set { propName = value; }
		}
		
		public AlfaValue PropValue
		{
			get { return propValue; }
			set { propValue = value; }
		}
		
		public void AddValue(string aPropValue)
		{
			// The value is converted to the property's type. The raw string is also kept for the
			// comma matching in ContainsValue.
			AlfaValue val = AlfaValue.MakeValue(valueType);
			val.Set(aPropValue);
			
			if (propValue == null)
			{
				propValue = val;
				strPropValue = aPropValue;
				return;
			}
			
			bHasVariants = true;
			// On the second value, both lists are created and seeded with the first value, so they
			// hold every value from then on.
			if (values == null)
			{
				values = new AlfaValArray();
				strValues = new AlfaStrArray();
				
				values.Add(propValue);
				strValues.Add(strPropValue);
			}
			
			values.Add(val);
			strValues.Add(aPropValue);
		}
		
		public bool ContainsValue(AlfaValue aVal)
		{
			// An undefined object value never matches.
			if (aVal.Defined() == false)
				return false;
			
			if (valueType == AlfaValueType.String)
			{
				// A string value is split on commas and matches if any part equals any accepted
				// value. For example, an object value "A,B" matches the accepted value "B".
				AlfaStrArray strArr = new AlfaStrArray(aVal.ToString(), ',');
				
				//this.propertyValue is single value
				if (bHasVariants == false)
				{
					for (int i = 0; i < strArr.Count; ++i)
					{
						if (strArr[i] == strPropValue)
							return true;
					}
					return false; //string not found
				}
				
				//this.propertyValue has variants
				for (int i = 0; i < strArr.Count; ++i)
				{
					string s1 = strArr[i];
					for (int j = 0; j < strValues.Count; ++j)
					{
						string s2 = strValues[j];
						if (s1 == s2)
							return true;
					}
				}
				
				return false;
			}
			
			//this.propertyValue is single value
			if (bHasVariants == false)
				return aVal.Equals(propValue);
			
			//this.propertyValue has variants
			for (int i = 0; i < values.Count; ++i)
			{
				if (aVal.Equals(values[i]))
					return true;
			}
			
			return false;
		}
	}
}
