/*
 * Presents a view definition (AlfaViewDef) in a property grid, building on AlfaObjDescriptor.
 * Construction tags every member and method with a handler name chosen from the view type. It then
 * shows, hides or locks members by view type, design mode and design-light mode. Edits pass
 * through ChangeMember, which checks a new name against the view manager's collection for that
 * view type before the base class applies the change. Dropdown lists are built from the model
 * source on request, the Type member is converted between enum and string, and TechInfo opens a
 * nested descriptor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using AlfaCore.Widget;
using PrideRen;
using System.Linq;

namespace ZendeLin
	{
	/// <summary>
	/// TorlafenViewDescriptor
	/// </summary>
	public class AlfaViewDescriptor: AlfaObjDescriptor
		{
		/// <summary>
		/// Init needs the base constructor's Members and Methods to exist, so it runs first. When
		/// bEnabled is false, SetMemberEnabled and SetMethodEnabled are then called with an empty
		/// name after Init has applied its own visibility settings.
		/// </summary>
		public AlfaViewDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aView,bool bShowEvents,IAlfaDesignLightInfo aParent, bool bEnabled = true):
			base(aGrid,aView,"Briritor Class View", "ZendeLin.AlfaViewTemplate,ZendeLin",bShowEvents,aParent)
			{
			Init(aView);
			if(!bEnabled)
				{
				SetMemberEnabled("", bEnabled, true);
				SetMethodEnabled("", bEnabled);
				}
			}

		/// <summary>
		/// Same as the other constructor, but uses the base overload without the events flag and
		/// parent.
		/// </summary>
		public AlfaViewDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aView,bool bEnabled = true):
		base(aGrid,aView,"Briritor Class View", "ZendeLin.AlfaViewTemplate,ZendeLin")
			{
			Init(aView);
			if(!bEnabled)
				{
				SetMemberEnabled("", bEnabled, true);
				SetMethodEnabled("", bEnabled);
				}
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		private void Init(AlfaViewDef aView)
			{
			// Only InstanceEditor views get "EditorHandler"; every other type, including
			// CustomEditor, gets "ViewHandler".
			string sHandler = "ViewHandler";
			if(aView.Type == AlfaViewDef.Types.InstanceEditor)
				sHandler = "EditorHandler";
			// The casts expect every entry to be an AlfaMemberDescriptor or an
			// AlfaMethodDescriptor; any other entry throws InvalidCastException.
			for(int i = 0; i < Members.Count; i++)
				((AlfaMemberDescriptor)Members[i]).MemberAttribute.CodeClassType = sHandler;
			for(int i = 0; i < Methods.Count; i++)
				((AlfaMethodDescriptor)Methods[i]).MethodAttribute.Category = sHandler;

			EnableFields();

			// Refresh runs after EnableFields so the grid redraws with the new visibility.
			grid.Refresh();
			}


		////////////////////////////////////////////////////////////////////////////////////
		//
		protected override string GetAssemblyClass() 
			{
			// The assembly class and name come from the wrapped view definition, not from the
			// descriptor.
			return ((AlfaViewDef)BaseObject).AssemblyClass;
			}

		protected override string GetAssemblyName() 
			{
			return ((AlfaViewDef)BaseObject).AssemblyName;
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		protected void EnableFields()
			{
			AlfaViewDef aView = (AlfaViewDef)BaseObject;
			
			// A view owned by a selector keeps its name fixed.
			if(aView.OwnerTag is AlfaSelectorDef)
				{
				SetMemberEnabled("Name", false);
				}

			SetMemberVisible("ViewEntry", aView.ViewEntry != null);
			// Group is shown only for the two editor types. KeepTraditionalLayout is hidden first
			// and shown again only in the InstanceEditor and CustomEditor branches.
			SetMemberVisible("Group", aView.Type == AlfaViewDef.Types.InstanceEditor || aView.Type == AlfaViewDef.Types.CustomEditor);
			SetMemberVisible("KeepTraditionalLayout", false);

			if(aView.Type == AlfaViewDef.Types.ReportView)
				{
				SetMemberVisible("AutomatedHelpIndex", false);
				}
			else if(aView.Type == AlfaViewDef.Types.InstanceEditor)
				{
				SetMemberVisible("HasObjectCaption", false);
				SetMemberVisible("CanCreateBookmark", false);
				SetMemberVisible("CanCreateExpressView", false);

				SetMemberVisible("Type", true);
				// In design-light mode ClassName is shown but read-only.
				if(IsDesignLight)
					{
					SetMemberVisible("ClassName", true); 
					SetMemberEnabled("ClassName", false);
					}

				SetMemberVisible("CustomHelpIndex", true); 
				SetMemberVisible("HelpIndex", true); 
				SetMemberVisible("StandardHelpVisible", true); 
				SetMemberVisible("AutomatedHelpIndex", true);
				SetMemberVisible("KeepTraditionalLayout", true);
				}
			else if(aView.Type == AlfaViewDef.Types.CustomEditor)
				{
				SetMemberVisible("AddCustomEditor", false);
				if(IsDesignLight)
					{
					SetMemberVisible("ClassName", true); 
					SetMemberEnabled("ClassName", false);
					}
				SetMemberVisible("CanCreateBookmark", false);
				SetMemberVisible("CanCreateExpressView", false);

				// The help members are hidden here but shown in the InstanceEditor and GraphicView
				// branches.
				SetMemberVisible("CustomHelpIndex", false); 
				SetMemberVisible("HelpIndex", false); 
				SetMemberVisible("StandardHelpVisible", false); 
				SetMemberVisible("AutomatedHelpIndex", false); 
				SetMemberVisible("KeepTraditionalLayout", true);
				}
			else if(aView.Type == AlfaViewDef.Types.GraphicView)
				{
				SetMemberVisible("HasOKButton", false);
				SetMemberVisible("HasCancelButton", false);
				SetMemberVisible("PopupWindow", false);
				SetMemberVisible("ViewPosition", false);
				SetMemberVisible("ShowHelpIconInCaption", false);
				SetMemberVisible("CancelButtonCaption", false);
				SetMemberVisible("OkButtonCaption", false);

				SetMemberVisible("Type", true);
				SetMemberVisible("CustomHelpIndex", true); 
				SetMemberVisible("HelpIndex", true); 
				SetMemberVisible("StandardHelpVisible", true); 
				SetMemberVisible("AutomatedHelpIndex", true);

				if(IsDesignLight) 
					{
					// Themize and ReportView designs show again a fixed list of 22 comma-separated
					// members, whatever an earlier call hid.
					if(aView.DesignType == AlfaViewDef.DesignTypes.Themize || aView.DesignType == AlfaViewDef.DesignTypes.ReportView) 
						{
						AlfaStrArray sa = new AlfaStrArray("AssemblyName,AssemblyClass,BaseClasses,FormatString,CanCreateBookmark," + 
							"CheckRights,ContextDependent,DesignType,HasObjectCaption,Icon,InlineNavigation," +
							"ObjectViewFilter,Parameters,Protected,PresentationMode,SaveContext,SubType,UseForArchive,Visible,XmlDef,Name,HelpIndex", ',');
						for(int i = 0; i < sa.Count; i++)
							SetMemberVisible(sa[i], true);
						}
					}
				}

			
			// This runs after all the per-type settings. Outside design mode, RescanForDesignLight
			// is called, and a graphic view with a Themize or ReportView design gets a
			// non-editable ClassName.
			if(!IsDesign)
				{
				//Hide DesignLight fields
				RescanForDesignLight();
				if(aView.Type == AlfaViewDef.Types.GraphicView)
					{
					if(aView.DesignType == AlfaViewDef.DesignTypes.Themize || aView.DesignType == AlfaViewDef.DesignTypes.ReportView) 
						{
						AlfaMemberDescriptor md = FindMember("ClassName");
						if(md != null) 
							((AlfaObjPropDescriptor)md).IsEditable = false;
						}
					}
				}
			}



		///////////////////////////////////////////////////////////////////////////////////////
		//
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
			{
			// Both checks run before base.ChangeMember, so an exception from CheckViewName stops
			// the change before it is applied.
			if(md.Name == "Name")
				{
				CheckViewName(md, (string)aVal);
				}

			if(md.Name == "Accessibility")
				{
				CheckAccessibility((AlfaAccessibility)aVal);
				}

			return base.ChangeMember(md, aVal);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public void CheckViewName(AlfaMemberDescriptor md, string aName)
			{
			// The name's form is checked before any lookup, so a malformed name is rejected before
			// the duplicate search.
			MMDesignUtils.CheckName(aName, false, 128);
			AlfaViewDef aDef = (AlfaViewDef)((AlfaObjPropDescriptor)md).Owner.BaseObject;
			AlfaViewDef nDef = null;
			// The name is looked up only in the collection that matches the view type. Editors and
			// views use separate namespaces.
			if(aDef.Type == AlfaViewDef.Types.InstanceEditor)
				nDef = grid.ModelSource.ViewManager.EditViews.FindByName(aName);
			else if(aDef.Type == AlfaViewDef.Types.CustomEditor)
				nDef = grid.ModelSource.ViewManager.CustomEditors.FindByName(aName);
			else if(aDef.Type == AlfaViewDef.Types.ReportView)
				{
				// A report view never gets a duplicate check, because nDef stays null. Dependent
				// reports are updated with the descriptor's Data and the new name, but only when
				// no widget already has that name.
				if(grid.ModelSource.ViewManager.Widgets.FindByName(aName) == null)
					AlfaWidgetManager.UpdateDependentReports(ms, (string)((AlfaObjPropDescriptor)md).Data , aName);
				}
			else
				nDef = grid.ModelSource.ViewManager.Views.FindByName(aName);

			if(nDef == null)  //new name is not in the model
				return;
			// Finding the view itself, as when a name is set to its current value, is allowed. Any
			// other view with that name throws.
			if(nDef != ((AlfaObjPropDescriptor)md).Owner.BaseObject)
				throw new ArgumentException("A view with the same name already exists.".Translate(), "Name".Translate());
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public void CheckAccessibility(AlfaAccessibility newAcs)
			{
			}

		/// <summary>
		/// Does this member have values collection?
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
			{
			// Each name listed here is answered with a list in GetMemberCollection. Other names go
			// to the base class.
			if(md.Name == "ClassName" || md.Name == "Type" || md.Name == "HelpIndex")
				return true;

			if(md.Name == "Style")
				return true;

			if(md.Name == "SubType")
				return true;

			if(md.Name == "Group")
				return true;

			if(md.Name == "AssistantCategory")
				return true;

			return base.HasMemberCollection(md);
			}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
			{
			// Group and SubType return false, so their lists act as suggestions. The other listed
			// members return true.
			if(md.Name == "Type" || md.Name == "HelpIndex")
				return true;

			if(md.Name == "Group")
				return false;

			if(md.Name == "Style")
				return true;
			if(md.Name == "SubType")
				return false;
			if(md.Name == "ClassName")
				return !IsDesign;
			if(md.Name == "AssistantCategory")
				return true;
			return base.IsMemberCollectionExclusive(md);
			}		//IsMemberCollectionExclusive

		///////////////////////////////////////////////////////////////////////////////////////
		//
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
			{
			AlfaViewDef vDef = (AlfaViewDef)BaseObject;
			if(md.Name == "ClassName")
				{
				AlfaStrArray sa = new AlfaStrArray();
				// In design mode every class without a SYSTEMCLASS parent is listed. For example,
				// Order and Customer give ["", "Customer", "Order"], with the blank entry inserted
				// after sorting so it stays first.
				if(IsDesign) //for design all classes
					{
					for(int i = 0; i < grid.ModelSource.Classes.Count; i++)
						if(!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
							sa.Add(grid.ModelSource.Classes[i].Name);
					}
				else   // for user UserGlobalData only
					sa.Add("UserGlobalData");
				
				sa.Sort();
				sa.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "Type")
				{
				// Only these two names are offered. ConvertMemberFrom parses the chosen string
				// back into the enum.
				AlfaStrArray sa = new AlfaStrArray(2);
				sa.Add("GraphicView");
				sa.Add("InstanceEditor");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "SubType")
				{
				AlfaStrArray sa = new AlfaStrArray(2);
				sa.Add("");
				sa.Add("Selector");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "HelpIndex")
				{
				AlfaStrArray sa = grid.ModelSource.EnvOptions.HelpIndexArray;
				// An empty help index list makes CreateHelpIndexes fill it, and the array is then
				// read again from the options.
				if(sa.Count == 0) // no information in db
					{
					grid.ModelSource.EnvOptions.CreateHelpIndexes();
					sa = grid.ModelSource.EnvOptions.HelpIndexArray;
					}
				return new TypeConverter.StandardValuesCollection(sa);
				}					
			
			if(md.Name == "Style")
				{
				AlfaViewManager vm = grid.ModelSource.ViewManager;
				// Styles keep the view manager's order, with a blank entry first.
				AlfaStrArray sa = new AlfaStrArray(vm.Styles.Count);
				for(int i = 0; i < vm.Styles.Count; i++)
					sa.Add(vm.Styles[i].Name);
				sa.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "Group")
				{
				AlfaViewManager vm = grid.ModelSource.ViewManager;
				AlfaStrArray sa = new AlfaStrArray();
				// Groups are taken only from views of the same editor type, with blanks skipped.
				// For example, groups "B", "", "A", "B" give ["", "A", "B"]. Other view types get
				// only the blank entry.
				if(vDef.Type == AlfaViewDef.Types.InstanceEditor)
					{
					for(int i = 0; i < vm.EditViews.Count; i++)
						{
						string s = vm.EditViews[i].Group;
						if(s != "")
							sa.Add(s);
						}
					}
				if(vDef.Type == AlfaViewDef.Types.CustomEditor)
					{
					for(int i = 0; i < vm.CustomEditors.Count; i++)
						{
						string s = vm.CustomEditors[i].Group;
						if(s != "")
							sa.Add(s);
						}
					}
				sa.RemoveDuplications();
				sa.Sort();
				sa.Insert(0, "");				
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "AssistantCategory")
				{
				// A fixed set of three categories, sorted, with a blank entry first.
				AlfaStrArray sa = new AlfaStrArray();
				sa.Add("ADIFScheme");
				sa.Add("XmlObject");
				sa.Add("Report");
				sa.Sort();
				sa.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			return base.GetMemberCollection(md);
			}



		/// <summary>
		/// Add objects required by collection editor 
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
			{
			AlfaViewDef vd = (AlfaViewDef)BaseObject;
			if(pd.Name == "BaseClasses")
				{
				AlfaStrArray sa = new AlfaStrArray();
				// The current base classes go into the caller's attrArray. The returned list holds
				// the candidate class names, without system classes.
				for(int i = 0; i < vd.BaseClasses.Count; i++)
					attrArray.Add(vd.BaseClasses[i]);
				for(int i = 0; i < grid.ModelSource.Classes.Count; i++)
					if(!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
						sa.Add(grid.ModelSource.Classes[i].Name);
				sa.Sort();
				return sa;
				}
			// Other properties get an empty candidate list.
			return new AlfaStrArray();
			}		//GetObjectsForCollectionEditor

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
			{
			if(pd.Name == "BaseClasses")
				{
				// The editor's result is copied into a new AlfaStrArray. Properties other than
				// BaseClasses return null.
				AlfaStrArray sa = new AlfaStrArray();
				sa.Set(resArray);
				return sa;
				}
			return null;
			}		//SetObjectsFromCollectionEditor

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
			{
			// TechInfo opens a nested descriptor. It is editable only when the view has no
			// OwnerTag, which matches the name lock on selector-owned views.
			if(attr.Getter == "TechInfo")
				{
				AlfaViewDef d = baseObject as AlfaViewDef;
				bool bEnabled = d.OwnerTag == null;
				return new IxviDexInfoDescriptor(grid, d.TechInfo, bEnabled, false);
				}
			return null;
			}		

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
			{
			// The property is ignored; the icon is chosen by name alone.
			return GetDefaultIcon(anIconName);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
			{
			// The DynamicCodeSource editor gets the whole view definition instead of the member's
			// value. OwnsValue also claims this member.
			if(pd.Name == "DynamicCodeSource")
				return BaseObject;

			return iniObject;
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override bool OwnsValue(AlfaMemberDescriptor md)
			{
			if(md.Name == "DynamicCodeSource")
				return true;
			return base.OwnsValue(md);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
			{
			// Enum.Parse is case-sensitive. An unknown string such as "Foo" is logged and becomes
			// GraphicView instead of failing.
			if(md.Name == "Type" && val is string)
				{
				AlfaViewDef.Types t = AlfaViewDef.Types.GraphicView;
				try
					{
					t = (AlfaViewDef.Types)Enum.Parse(typeof(AlfaViewDef.Types), (string)val);
					}
				catch(Exception e)
					{
					LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
					}
				return t;
				}
			return base.ConvertMemberFrom(md, ci, val);
			}


		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
			{
			// This is the reverse of ConvertMemberFrom: the enum is written as its name, for
			// example GraphicView becomes "GraphicView".
			if(md.Name == "Type" && val is AlfaViewDef.Types)
				return ((AlfaViewDef.Types)val).ToString();
			return base.ConvertMemberTo(md, ci, val, aType);
			}

		} //class TorlafenViewDescriptor
	}
