/*
 * Property-grid descriptors for editing a diagram definition, its nodes and its connections, plus
 * attribute-annotated template classes that lay out button members for the grid. Each descriptor
 * derives from AlfaObjDescriptor and overrides its hooks by member name. ChangeMember checks or
 * reacts to an edit before handing it to the base class. HasMemberCollection,
 * IsMemberCollectionExclusive and GetMemberCollection supply fixed dropdown lists.
 * GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor move lists out to a collection
 * editor and back. All three descriptors reach the diagram manager, designer and definition
 * through the AlfaDesignDiagramDefInfo passed to their constructors.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using System.Xml.Serialization;
using AlfaCore;
using System.ComponentModel;
using PrideRen;
using System.ComponentModel.Design.Serialization;

#endregion

namespace ZendeLin
{
	/// <summary>
	/// Button layout for the grid. No shown code reads these fields. Each field carries an
	/// AlfaDMemberAttribute that pairs a caption with a member name. Named settings such as
	/// IsEditable, HasConverter, ShowInExpand and EditInExpand tune how that member is shown and
	/// edited.
	/// </summary>
	[AlfaClass ("AlfaDesignTemplate")]
	public class AlfaDiagramDefButtonTemplate
	{
		[AlfaDMemberAttribute("Class Name", "ClassName",
		IsEditable=true, HasConverter=true,
		EditInExpand=ExpandEditModes.ReadOnly)]
		public  string className;
		[AlfaDMemberAttribute("Name", "Name")]
		public  string name;
		[AlfaDMemberAttribute("Caption", "Caption")]
		public  string Caption;
		[AlfaDMemberAttribute("Icon", "Picture",
		Group="Graphic",
		IsEditable=true, HasPicture=true,EditStyle="DropDown",
		DesignEditorType=AlfaPropGridEditorTypes.IconSelector,
		Description="Defines the name of the icon (16x16).")]
		public  int icon;
		[AlfaDMemberAttribute("Hint", "Hint")]
		public  string hint;
		[AlfaDMemberAttribute("Parameter", "Parameters",
		ShowInExpand=false)]
		public  string parameters;
		[AlfaDMemberAttribute("Operation", "OperationDesign",
		 HasConverter=true)]
		public  string operation;
		[AlfaDMemberAttribute("Edit after Create", "EditAfterCreate")]
		public  bool bEditAfterCreate;
		[AlfaDMemberAttribute("Multi-Select", "MultiSelect")]
		public  bool selMode;
		[AlfaDMemberAttribute("Diagram Item Template", "ShapeTemplate",
		HasConverter=true)]
		public  string ShapeTemplate;
		[AlfaDMemberAttribute("Object Selector", "ObjSelector",
		HasConverter=true,
		EditInExpand=ExpandEditModes.ReadOnly)]
		public string objSelector;
		[AlfaDMemberAttribute("Selected Class", "SelectedClass",
		IsEditable=true,
		HasConverter=true,
		EditInExpand=ExpandEditModes.ReadOnly)]
		public  string SelectedClass;
		[AlfaDMemberAttribute("Expand Derivatives", "ExpandDerivatives")]
		public  bool ExpandDerivated;
		[AlfaDMemberAttribute("Show Stereotype Dialog", "ShowStereotypeDlg",
		EditInExpand=ExpandEditModes.ReadOnly,
		Description="If True, a dialog box will be displayed asking the user to select the stereotype that the new object is based on before the object is created/created as copy.")]
		public bool bShowStereotypeDlg;
		[AlfaDMemberAttribute("Relation To Base", "RelationToBase",
		IsEditable=true,
		HasConverter=true,
		EditInExpand=ExpandEditModes.ReadOnly)]
			public string RelationToBase;

	}
	/// <summary>
	/// Standard-button layout that exposes only the Name member, marked IsEditable=false.
	/// </summary>
	[AlfaClass ("AlfaDesignTemplate")]
	public class AlfaDiagramDefStdButtonTemplate
	{
		[AlfaDMemberAttribute("Name", "Name", IsEditable=false)]
		public  string name;
	}
	/// <summary>
	/// Designed-button layout. Name is neither editable nor shown in expand mode, and the shape
	/// template and substitute description map to members whose names end in "Design".
	/// </summary>
	[AlfaClass ("AlfaDesignTemplate")]
	public class AlfaDiagramDefDesignedButtonTemplate
	{
		[AlfaDMemberAttribute("Name", "Name", IsEditable=false, ShowInExpand=false)]
		public  string name;
		[AlfaDMemberAttribute("Caption", "Caption")]
		public  string Caption;
		[AlfaDMemberAttribute("Icon", "Picture",
		Group="Graphic",
		IsEditable=true, HasPicture=true,EditStyle="DropDown",
		DesignEditorType=AlfaPropGridEditorTypes.IconSelector,
		Description="Defines the name of the icon (16x16).")]
		public  int icon;
		[AlfaDMemberAttribute("Hint", "Hint")]
		public  string hint;
		[AlfaDMemberAttribute("Parameter", "Parameters",
		ShowInExpand=false)]
		public  string parameters;
		[AlfaDMemberAttribute("Diagram Item Template", "ShapeTemplateDesign",
		HasConverter=true)]
		public  string ShapeTemplate;
		[AlfaDMemberAttribute("Substitute Description", "SubstituteDescrDesign",
		HasConverter=true)]
		public  string SubstituteDescr;
	}

	/// <summary>
	/// Grid descriptor for a whole AlfaDiagramDescription. It checks renames for uniqueness and
	/// feeds the Group and HelpIndex dropdowns and the button, node, connection and custom-action
	/// list editors.
	/// </summary>
	public  class AlfaDiagramDefDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Used without a null check for the name lookup, the group list and the custom-action
		/// names, so it must be set before those members are edited.
		/// </summary>
		AlfaDesignDiagramDefInfo ddInfo;
			
		public AlfaDiagramDefDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramDescription anObject, AlfaDesignDiagramDefInfo anInfo)
   		: base(aGrid, anObject, "Briritor Diagram Description", "ZendeLin.AlfaDiagramDefTemplate,ZendeLin")
		{
			ddInfo = anInfo;
		}
		public AlfaDiagramDescription DiagramDef
		{	
			get {return (AlfaDiagramDescription)baseObject;}
		}
		protected override string GetAssemblyClass()
		{
			// With no definition the method returns an empty string, never null. GetAssemblyName
			// follows the same rule.
			string s = "";
			if (DiagramDef != null)
			{
				s = DiagramDef.AssemblyClass;
			}
			return s;
		}
		protected override string GetAssemblyName()
		{
			string s = "";
			if (DiagramDef != null)
			{
				s = DiagramDef.AssemblyName;
			}
			return s;
		}
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Only Name is checked. The check throws before base.ChangeMember runs, so a rejected
			// name is never stored.
			if (md.Name == "Name")
			{
				CheckDiagramDefName(md, (string) aVal);
			}
			return base.ChangeMember (md, aVal);
		}
		/// <summary>
		/// Looks the name up among all diagram definitions. No match means the name is free. A
		/// match that is the object being edited is also allowed. For example, renaming "A" to "A"
		/// passes, but renaming "A" to "B" while another definition "B" exists throws.
		/// </summary>
		private void CheckDiagramDefName(AlfaMemberDescriptor md, string aName)
		{
			AlfaDiagramDescription dd = ddInfo.DiagramManager.DiagramDefs.FindByName(aName);
			if (dd == null)
			{
				return;
			}
			// The cast assumes the member descriptor is an AlfaObjPropDescriptor, whose Owner
			// leads back to the edited object.
			if (dd != ((AlfaObjPropDescriptor) md).Owner.BaseObject)
			{
				throw(new ArgumentException(Tr.Translate("A diagram definition with the same name already exists."),Tr.Translate("Name")));
			}
		}
		public override bool OwnsValue(AlfaMemberDescriptor md)
		{
			return base.OwnsValue (md);
		}
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// Group and HelpIndex are both listed here and in IsMemberCollectionExclusive, so the
			// grid offers a list for them and the value must come from it.
			if (md.Name == "Group")
			{
				return true;
			}
			if (md.Name == "HelpIndex")
			{
				return true;
			}	
			return base.HasMemberCollection (md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "Group")
			{
				return true;
			}
			if (md.Name == "HelpIndex")
			{
				return true;
			}	
			return base.IsMemberCollectionExclusive (md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Group")
			{
				// Group choices are the keys of the group dictionary for the current IsDesign
				// mode. They are sorted and an empty entry is put in front so the group can be
				// cleared. For example, keys {"Flow","Data"} give ["", "Data", "Flow"].
				List<string> dict = new List<string>(ddInfo.DiagramManager.GetDescriptionGroupDictionary(IsDesign).Keys);
				dict.Sort();
				if (!dict.Contains(""))
				{
					dict.Insert(0, "");
				}
				return new StandardValuesCollection(dict);
			}
			else if (md.Name == "HelpIndex")
			{
				// HelpIndex choices come straight from the HelpIndexArray of the environment
				// options, unsorted.
				return new StandardValuesCollection(ms.EnvOptions.HelpIndexArray);
			}
			return base.GetMemberCollection (md);
		}
		/// <summary>
		/// For the four object lists the editor gets a new ArrayList that holds the definition's
		/// current entries. The definition's own arrays are only replaced through
		/// SetObjectsFromCollectionEditor. Any other name yields an empty AlfaStrArray.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			if (pd.Name == "CustomButtons")
			{
				ArrayList result = new ArrayList();
				result.AddRange(DiagramDef.CustomButtons);

				return result;
			}
			if (pd.Name == "Buttons")
			{
				ArrayList result = new ArrayList();
				result.AddRange(DiagramDef.Buttons);

				return result;
			}
			if (pd.Name == "Nodes")
			{
				ArrayList result = new ArrayList();
				result.AddRange (DiagramDef.Nodes);
				
				return result;
			}		
			if (pd.Name == "Connections")
			{
				ArrayList result = new ArrayList();
				result.AddRange (DiagramDef.Connections);
				
				return result;
			}
			// For custom actions the current selection is appended to attrArray, and the return
			// value is the full set of action names known to the XML designer, from which the user
			// picks.
			if (pd.Name == "CustomActions")
			{
				AlfaStrArray sa = new AlfaStrArray();
				sa.Set(DiagramDef.CustomActions);
				for (int i = 0; i < sa.Count; i++)
				{	
					attrArray.Add(sa[i]);
				}
				return ddInfo.XmlDiagramDesigner.GetCustomActionsNames();
			}
			return new AlfaStrArray();
		}
		/// <summary>
		/// Reverse of GetObjectsForCollectionEditor. It wraps the edited list in the typed array
		/// the definition uses for that member. Unknown names return null.
		/// </summary>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{	
			if (pd.Name == "CustomButtons")
			{
				CustomButtonDescriptionArray result = new CustomButtonDescriptionArray();
				result.AddRange(resArray);
				
				return result;
			}
			if (pd.Name == "Buttons")
			{
				AlfaButtonDescriptionArray result = new AlfaButtonDescriptionArray();
				result.AddRange(resArray);
				
				return result;
			}
			if (pd.Name == "Nodes")
			{
				AlfaNodeDescriptionArray result = new AlfaNodeDescriptionArray();
				result.AddRange(resArray);
				
				return result;
			}
			if (pd.Name == "Connections")
			{
				AlfaConnectionDescriptionArray result = new AlfaConnectionDescriptionArray();
				result.AddRange(resArray);
				
				return result;
			}
			if (pd.Name == "CustomActions")
			{
				// Each edited custom action is cast to string, so a non-string item throws
				// InvalidCastException.
				AlfaStrArray sa = new AlfaStrArray(resArray.Count);
				for (int i = 0; i < resArray.Count; i++)
				{	
					sa.Add((string)resArray[i]);
				}
				return sa;
			}
			return null;
		}
	}

	/// <summary>
	/// Grid descriptor for one node of a diagram definition. It supplies the shape-template and
	/// group-owner dropdowns and the Images editor.
	/// </summary>
	public class AlfaDiagramDefNodeDescriptor : AlfaObjDescriptor, IAlfaCollectionObjDescriptor
	{
		AlfaDesignDiagramDefInfo ddInfo;
		AlfaDiagramDescription def;
		/// <summary>
		/// Looked up once in the constructor from the node's ClassName. ChangeMember does not
		/// refresh it.
		/// </summary>
		AlfaClass nodeClass;
			
		public AlfaDiagramDefNodeDescriptor(IAlfaPropertyGrid aGrid, AlfaNodeDescription anObject, AlfaDesignDiagramDefInfo anInfo)
   		: base(aGrid, anObject, "Briritor Diagram Node Description", "ZendeLin.AlfaDiagramDefNodeTemplate,ZendeLin")
		{
			ddInfo = anInfo;
			// With no info object, def and nodeClass stay null and both assembly getters return an
			// empty string.
			if (ddInfo != null)
			{
				def = ddInfo.DiagramDef;
				nodeClass = ms.FindClassByName(Node.ClassName);
			}
		}
		protected override string GetAssemblyClass()
		{
			string s = "";
			if (def != null)
			{
				s = def.AssemblyClass;
			}
			return s;
		}
		protected override string GetAssemblyName()
		{
			string s = "";
			if (def != null)
			{
				s = def.AssemblyName;
			}
			return s;
		}	
		public AlfaDiagramDescription DiagramDef
		{
			get {return def;}
		}
		public AlfaNodeDescription Node
		{
			get {return (AlfaNodeDescription) BaseObject;}
		}
		public AlfaClass NodeClass
		{	
			get {return nodeClass;}
		}
		public override bool OwnsValue(AlfaMemberDescriptor md)
		{
			// Images is reported as owned by this descriptor and is not left to the base class.
			if (md.Name == "Images")
			{
				return true;
			}
			return base.OwnsValue (md);
		}
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember (md, aVal);
		}
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// ShapeTemplate and GroupOwner get exclusive dropdowns. GetMemberCollection may still
			// fall back to the base list for GroupOwner.
			if (md.Name == "ShapeTemplate")
			{
				return true;
			}
			if (md.Name == "GroupOwner")
			{
				return true;
			}
			return base.HasMemberCollection (md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{	
			if (md.Name == "ShapeTemplate")
			{
				return true;
			}
			if (md.Name == "GroupOwner")
			{
				return true;
			}
			return base.IsMemberCollectionExclusive (md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ShapeTemplate")
			{
				AlfaStrArray sa = new AlfaStrArray();
				// Shape-template choices are whatever the designer lists as available for the
				// current context, in its own order.
				sa.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true));
				return new StandardValuesCollection(sa);
			}
			if (md.Name == "GroupOwner")
			{
				// GroupOwner offers the reference properties of the node's class. When there are
				// none, the base collection is used.
				AlfaStrArray refProperties = GetRefProperties(md.Name);
				if (refProperties != null && refProperties.Count > 0)
				{
					return new StandardValuesCollection(refProperties);
				}
			}
			return base.GetMemberCollection (md);
		}
		/// <summary>
		/// Builds the Images editor list. The node's existing images are kept and added to
		/// attrArray as the current selection. One new image is then made for each available shape
		/// template that has no image yet. For example, with an existing "Box" image and templates
		/// ["Box","Circle"], the list holds the existing Box image plus a new Circle image.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			if (pd.Name == "Images")
			{
				AlfaNodeDescription nd = (AlfaNodeDescription) BaseObject;
				Dictionary <string, AlfaDiagramObjectImage> dict = new Dictionary <string, AlfaDiagramObjectImage>();
				for (int i = 0; i < nd.Images.Count; i++)
				{
					AlfaDiagramObjectImage img = nd.Images[i];
					// Keyed by ItemSource. If two images share a source, the later one wins in the
					// dictionary, but both are still added to attrArray.
					dict[img.ItemSource] = img;
					attrArray.Add(img);
				}
				// Copies everything attrArray holds, including items the caller placed there, not
				// only the images added above.
				ArrayList list = new ArrayList(attrArray);
				List<string> stList = AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true);
				foreach (string name in stList)
				{
					AlfaDiagramObjectImage img;
					if (!dict.TryGetValue(name, out img))
					{
						img = AlfaDiagramObjectImage.FromItemSource(name);
						list.Add(img);
					}
				}
				// ArrayList.Sort uses the default comparer, so it relies on AlfaDiagramObjectImage
				// being comparable.
				list.Sort();
				return (IList)list;
			}
			return null;
		}
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			return null;
		}
		#region IAlfaCollectionObjDescriptor Members
		object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection)
		{
			return null;
		}
		object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj)
		{
			return null;
		}
		#endregion
		/// <summary>
		/// Only GroupOwner maps to a class, the node's ClassName. The method gathers the names of
		/// that class's reference properties from GlobalProperties, sorted. It returns null when
		/// there is no class name, the class is unknown, or it has no reference properties.
		/// </summary>
		private AlfaStrArray GetRefProperties (string mdName)
		{
			String className = "";
			if (mdName == "GroupOwner")
			{
				className = this.Node.ClassName;
			}
			if (className == "")
			{
				return null;
			}
			AlfaClass myClass = ms.FindClassByName(className);
			if (myClass == null)
			{
				return null;
			}
			AlfaPropertyArray pa = myClass.GlobalProperties;
			AlfaStrArray result = new AlfaStrArray(pa.Count);
			for (int i = 0; i < pa.Count; i++)
			{
				AlfaProperty p = pa[i];
				if (p.IsReference())
				{
					result.Add(p.Name);
				}
			}
			result.Sort();
			if (result.Count > 0)
			{
				return result;
			}
			return null;
		}
	}

	/// <summary>
	/// Grid descriptor for one connection of a diagram definition. It tracks the link class to show
	/// or hide the From/To property members and feeds their dropdowns.
	/// </summary>
	public  class AlfaDiagramDefConnectionDescriptor : AlfaObjDescriptor, IAlfaCollectionObjDescriptor
	{
		AlfaDesignDiagramDefInfo ddInfo;
		AlfaDiagramDescription def;
		/// <summary>
		/// Cached from the connection's LinkClass and updated by ChangeMember. It decides whether
		/// FromProperty and ToProperty are visible.
		/// </summary>
		AlfaClass linkClass;

		public AlfaDiagramDefConnectionDescriptor(IAlfaPropertyGrid aGrid, AlfaConnectionDescription anObject, AlfaDesignDiagramDefInfo anInfo)
   		: base(aGrid, anObject, "Briritor Diagram Connection", "ZendeLin.AlfaDiagramDefConnectionTemplate,ZendeLin")
		{
			ddInfo = anInfo;
			if (ddInfo != null)
			{
				def = ddInfo.DiagramDef;
				linkClass = ms.FindClassByName(Connection.LinkClass);
				// Visibility is set once at construction so the grid opens in a state that matches
				// the stored link class.
				CheckLinkClassPropertiesVisibility();
			}
		}
		protected override string GetAssemblyClass()
		{
			string s = "";
			if (def != null)
			{
				s = def.AssemblyClass;
			}
			return s;
		}
		protected override string GetAssemblyName()
		{
			string s = "";
			if (def != null)
			{
				s = def.AssemblyName;
			}
			return s;
		}	
		public AlfaConnectionDescription Connection
		{
			get {return (AlfaConnectionDescription) BaseObject;}
		}
		public AlfaClass LinkClass
		{	
			get {return linkClass;}
		}
		public  AlfaDiagramDescription DiagramDef
		{	
			get {return def;}
		}
		/// <summary>
		/// Shows both FromProperty and ToProperty when a link class is resolved and hides both
		/// otherwise. A member that FindMember does not return is skipped.
		/// </summary>
		private void CheckLinkClassPropertiesVisibility()
		{
			bool bVisible = true;
			if (linkClass == null)
			{
				bVisible = false;
			}
			AlfaMemberDescriptor md = FindMember("FromProperty");
			if (md != null)
			{
				((AlfaObjPropDescriptor) md).Visible = bVisible;
			}
			md = FindMember("ToProperty");
			if (md != null)
			{
				((AlfaObjPropDescriptor) md).Visible = bVisible;
			}
		}
		/// <summary>
		/// FromProperty and ToProperty draw on the link class, InputProperty on the ToClass and
		/// OutputProperty on the FromClass. For example, InputProperty with ToClass "Order" lists
		/// Order's reference properties. Other names, or an empty or unknown class, give null.
		/// </summary>
		private AlfaStrArray GetRefProperties (string mdName)
		{
			String className = "";
			if (mdName == "FromProperty")
			{
				className = this.Connection.LinkClass;
			}
			if (mdName == "ToProperty")
			{
				className = this.Connection.LinkClass;
			}
			if (mdName == "InputProperty")
			{
				className = this.Connection.ToClass;
			}
			if (mdName == "OutputProperty")
			{
				className = this.Connection.FromClass;
			}
			if (className == "")
			{
				return null;
			}
			AlfaClass myClass = ms.FindClassByName(className);
			if (myClass == null)
			{
				return null;
			}
			AlfaPropertyArray pa = myClass.GlobalProperties;
			AlfaStrArray result = new AlfaStrArray(pa.Count);
			for (int i = 0; i < pa.Count; i++)
			{
				AlfaProperty p = pa[i];
				if (p.IsReference())
				{
					result.Add(p.Name);
				}
			}
			result.Sort();
			if (result.Count > 0)
			{
				return result;
			}
			return null;
		}
		public override bool OwnsValue(AlfaMemberDescriptor md)
		{
			return base.OwnsValue (md);
		}
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Only string values for LinkClass are handled here. An empty string clears the link
			// class, and an unknown class name throws before base.ChangeMember stores anything.
			if (md.Name == "LinkClass" && (aVal is string))
			{
				string s = (string) aVal;
				if (s == "")
				{
					linkClass = null;
				}
				else
				{
					linkClass = ms.FindClassByName(s);
					if (linkClass == null)
					{
						throw (new ArgumentException(Tr.Translate("Invalid link class name."),Tr.Translate("Link Class")));
					}
				}
				// Visibility is updated before the value is stored by the base call.
				CheckLinkClassPropertiesVisibility();
			}
			return base.ChangeMember (md, aVal);
		}
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// All six members get exclusive lists. FromProperty through OutputProperty are filled
			// by GetRefProperties, and LinkClass by the class-name list.
			if (md.Name == "ShapeTemplate")
			{
				return true;
			}
			if (md.Name == "FromProperty")
			{
				return true;
			}
			if (md.Name == "ToProperty")
			{
				return true;
			}
			if (md.Name == "InputProperty")
			{
				return true;
			}
			if (md.Name == "OutputProperty")
			{
				return true;
			}
			if (md.Name == "LinkClass")
			{
				return true;
			}	
			return base.HasMemberCollection (md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ShapeTemplate")
			{
				return true;
			}
			if (md.Name == "FromProperty")
			{
				return true;
			}
			if (md.Name == "ToProperty")
			{
				return true;
			}
			if (md.Name == "InputProperty")
			{
				return true;
			}
			if (md.Name == "OutputProperty")
			{
				return true;
			}
			if (md.Name == "LinkClass")
			{
				return true;
			}		
			return base.IsMemberCollectionExclusive (md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ShapeTemplate")
			{
				AlfaStrArray sa = new AlfaStrArray();
				sa.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true));
				return new StandardValuesCollection(sa);
			}
			if (md.Name == "LinkClass")
			{
				// LinkClass choices are all class names that GetAllClassNames returns for these
				// flags and the IsDesignLight setting, sorted. An empty list falls back to the
				// base collection.
				AlfaStrArray refProperties = ms.GetAllClassNames(false, IsDesignLight, true, false);
				refProperties.Sort();
				if (refProperties.Count > 0)
				{
					return new StandardValuesCollection(refProperties);
				}
				return base.GetMemberCollection (md);
			}
			// Every other member name goes through GetRefProperties. Names it does not map return
			// null and fall through to the base class.
			AlfaStrArray refProperties2 = GetRefProperties(md.Name);
			if (refProperties2 != null && refProperties2.Count > 0)
			{
				return new StandardValuesCollection(refProperties2);
			}
			return base.GetMemberCollection (md);
		}
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			// Same merge as the node's Images editor. The connection's existing images are kept
			// and selected, and each unused available shape template gets a new image. The result
			// is sorted.
			if (pd.Name == "Images")
			{
				AlfaConnectionDescription cd = (AlfaConnectionDescription) BaseObject;
				Dictionary <string, AlfaDiagramObjectImage> dict = new Dictionary <string, AlfaDiagramObjectImage>();
				for (int i = 0; i < cd.Images.Count; i++)
				{
					AlfaDiagramObjectImage img = cd.Images[i];
					dict[img.ItemSource] = img;
					attrArray.Add(img);
				}
				ArrayList list = new ArrayList(attrArray);
				List<string> stList = AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true);
				foreach (string name in stList)
				{
					AlfaDiagramObjectImage img;
					if (!dict.TryGetValue(name, out img))
					{
						img = AlfaDiagramObjectImage.FromItemSource(name);
						list.Add(img);
					}
				}
				list.Sort();
				return (IList)list;
			}
			return null;
		}
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			return null;
		}
		#region IAlfaCollectionObjDescriptor Members

		object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection)
		{
			return null;
		}

		object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj)
		{
			return null;
		}

		#endregion
	}

}
