using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.Widget;
using PrideRen;
using System.Linq;

namespace ZendeLin
	{
	/// <summary>
	/// TorlafenViewDescriptor
	/// </summary>
	public class TorlafenViewDescriptor: TorlafenObjDescriptor
		{
		public TorlafenViewDescriptor(ITorlafenPropertyGrid aGrid, TorlafenViewDef aView,bool bShowEvents,ITorlafenDesignLightInfo aParent, bool bEnabled = true):
			base(aGrid,aView,"Briritor Class View", "ZendeLin.TorlafenViewTemplate,ZendeLin",bShowEvents,aParent)
			{
			Init(aView);
			if(!bEnabled)
				{
				// An empty name applies to every member and method, so a disabled descriptor is
				// fully read-only. Init has already run by this point.
				SetMemberEnabled("", bEnabled, true);
				SetMethodEnabled("", bEnabled);
				}
			}

		public TorlafenViewDescriptor(ITorlafenPropertyGrid aGrid, TorlafenViewDef aView,bool bEnabled = true):
		base(aGrid,aView,"Briritor Class View", "ZendeLin.TorlafenViewTemplate,ZendeLin")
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
		private void Init(TorlafenViewDef aView)
			{
			// Editor views are grouped as "EditorHandler" and all other view types as
			// "ViewHandler". Every member and method gets the same value.
			string sHandler = "ViewHandler";
			if(aView.Type == TorlafenViewDef.Types.Editor)
				sHandler = "EditorHandler";
			for(int i = 0; i < Members.Count; i++)
				((TorlafenMemberDescriptor)Members[i]).MemberAttribute.CodeClassType = sHandler;
			for(int i = 0; i < Methods.Count; i++)
				((TorlafenMethodDescriptor)Methods[i]).MethodAttribute.Category = sHandler;

			// Visibility is set after the handler category is assigned, and the grid is refreshed
			// last so it shows both changes.
			EnableFields();

			grid.Refresh();
			}


		////////////////////////////////////////////////////////////////////////////////////
		//
		protected override string GetAssemblyClass() 
			{
			return ((TorlafenViewDef)BaseObject).AssemblyClass;
			}

		protected override string GetAssemblyName() 
			{
			return ((TorlafenViewDef)BaseObject).AssemblyName;
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		protected void EnableFields()
			{
			TorlafenViewDef aView = (TorlafenViewDef)BaseObject;
			
			// A view owned by a selector keeps its name locked. Its name can only be changed
			// through the selector.
			if(aView.OwnerTag is TorlafenSelectorDef)
				{
				SetMemberEnabled("Name", false);
				}

			SetMemberVisible("ViewEntry", aView.ViewEntry != null);
			// Group is only shown for Editor and CustomEditor views, the two types whose Group
			// pick-list is filled from existing definitions.
			SetMemberVisible("Group", aView.Type == TorlafenViewDef.Types.Editor || aView.Type == TorlafenViewDef.Types.CustomEditor);
			// KeepTraditionalLayout starts hidden and only the Editor and CustomEditor branches
			// show it again, so every other type keeps it hidden.
			SetMemberVisible("KeepTraditionalLayout", false);

			if(aView.Type == TorlafenViewDef.Types.Report)
				{
				SetMemberVisible("AutomatedHelpIndex", false);
				}
			else if(aView.Type == TorlafenViewDef.Types.Editor)
				{
				SetMemberVisible("HasObjectCaption", false);
				SetMemberVisible("CanCreateBookmark", false);
				SetMemberVisible("CanCreateExpressView", false);

				SetMemberVisible("Type", true);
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
			else if(aView.Type == TorlafenViewDef.Types.CustomEditor)
				{
				SetMemberVisible("AddCustomEditor", false);
				if(IsDesignLight)
					{
					SetMemberVisible("ClassName", true); 
					SetMemberEnabled("ClassName", false);
					}
				SetMemberVisible("CanCreateBookmark", false);
				SetMemberVisible("CanCreateExpressView", false);

				SetMemberVisible("CustomHelpIndex", false); 
				SetMemberVisible("HelpIndex", false); 
				SetMemberVisible("StandardHelpVisible", false); 
				SetMemberVisible("AutomatedHelpIndex", false); 
				SetMemberVisible("KeepTraditionalLayout", true);
				}
			else if(aView.Type == TorlafenViewDef.Types.GraphicView)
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
					// For Themize and Report graphic views in DesignLight, this fixed list of
					// members is forced visible. The list is split on commas, so a member name
					// must not contain one.
					if(aView.DesignType == TorlafenViewDef.DesignTypes.Themize || aView.DesignType == TorlafenViewDef.DesignTypes.Report) 
						{
						TorlafenStrArray sa = new TorlafenStrArray("AssemblyName,AssemblyClass,BaseClasses,FormatString,CanCreateBookmark," + 
							"CheckRights,ContextDependent,DesignType,HasObjectCaption,Icon,InlineNavigation," +
							"ObjectViewFilter,Parameters,Protected,PresentationMode,SaveContext,SubType,UseForArchive,Visible,XmlDef,Name,HelpIndex", ',');
						for(int i = 0; i < sa.Count; i++)
							SetMemberVisible(sa[i], true);
						}
					}
				}

			
			// Outside design mode the DesignLight rescan runs after all the per-type visibility
			// above, so it has the final say on those members; for Themize or Report graphic views
			// ClassName is then made read-only as well.
			if(!IsDesign)
				{
				//Hide DesignLight fields
				RescanForDesignLight();
				if(aView.Type == TorlafenViewDef.Types.GraphicView)
					{
					if(aView.DesignType == TorlafenViewDef.DesignTypes.Themize || aView.DesignType == TorlafenViewDef.DesignTypes.Report) 
						{
						TorlafenMemberDescriptor md = FindMember("ClassName");
						if(md != null) 
							((TorlafenObjPropDescriptor)md).IsEditable = false;
						}
					}
				}
			}



		///////////////////////////////////////////////////////////////////////////////////////
		//
		public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
			{
			// Validation throws before the base sees the value, so a rejected name is never
			// stored.
			if(md.Name == "Name")
				{
				CheckViewName(md, (string)aVal);
				}

			if(md.Name == "Accessibility")
				{
				CheckAccessibility((TorlafenAccessibility)aVal);
				}

			return base.ChangeMember(md, aVal);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public void CheckViewName(TorlafenMemberDescriptor md, string aName)
			{
			// Length and character rules are checked first (at most 128 characters), before any
			// lookup of other views.
			MMDesignUtils.CheckName(aName, false, 128);
			TorlafenViewDef aDef = (TorlafenViewDef)((TorlafenObjPropDescriptor)md).Owner.BaseObject;
			TorlafenViewDef nDef = null;
			if(aDef.Type == TorlafenViewDef.Types.Editor)
				nDef = grid.ModelSource.ViewManager.EditViews.FindByName(aName);
			else if(aDef.Type == TorlafenViewDef.Types.CustomEditor)
				nDef = grid.ModelSource.ViewManager.CustomEditors.FindByName(aName);
			else if(aDef.Type == TorlafenViewDef.Types.Report)
				{
				// Report names are not checked for duplicates here. If no widget already has the
				// new name, dependent reports are repointed from the old name held in Data to the
				// new one. nDef stays null, so the method returns without an error.
				if(grid.ModelSource.ViewManager.Widgets.FindByName(aName) == null)
					TorlafenWidgetManager.UpdateDependentReports(ms, (string)((TorlafenObjPropDescriptor)md).Data , aName);
				}
			else
				nDef = grid.ModelSource.ViewManager.Views.FindByName(aName);

			if(nDef == null)  //new name is not in the model
				return;
			// Finding the edited view itself under the new name is allowed; only a different view
			// with that name is rejected.
			if(nDef != ((TorlafenObjPropDescriptor)md).Owner.BaseObject)
				throw new ArgumentException("A view with the same name already exists.".Translate(), "Name".Translate());
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public void CheckAccessibility(TorlafenAccessibility newAcs)
			{
			}

		/// <summary>
		/// Does this member have values collection?
		/// </summary>
		public override bool HasMemberCollection(TorlafenMemberDescriptor md)
			{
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

		public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
			{
			if(md.Name == "Type" || md.Name == "HelpIndex")
				return true;

			if(md.Name == "Group")
				return false;

			if(md.Name == "Style")
				return true;
			if(md.Name == "SubType")
				return false;
			// In design mode ClassName accepts any typed text. Elsewhere only the listed values
			// ("" or UserGlobalData) are accepted.
			if(md.Name == "ClassName")
				return !IsDesign;
			if(md.Name == "AssistantCategory")
				return true;
			return base.IsMemberCollectionExclusive(md);
			}		//IsMemberCollectionExclusive

		///////////////////////////////////////////////////////////////////////////////////////
		//
		public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
			{
			TorlafenViewDef vDef = (TorlafenViewDef)BaseObject;
			if(md.Name == "ClassName")
				{
				TorlafenStrArray sa = new TorlafenStrArray();
				// System classes, meaning those with a SYSTEMCLASS parent, are left out of the
				// list.
				if(IsDesign) //for design all classes
					{
					for(int i = 0; i < grid.ModelSource.Classes.Count; i++)
						if(!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
							sa.Add(grid.ModelSource.Classes[i].Name);
					}
				else   // for user UserGlobalData only
					sa.Add("UserGlobalData");
				
				sa.Sort();
				// The empty entry is inserted after sorting, so "no value" always stays first.
				sa.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "Type")
				{
				// Only these two type names are offered, even though other types such as Editor
				// exist.
				TorlafenStrArray sa = new TorlafenStrArray(2);
				sa.Add("GraphicView");
				sa.Add("InstanceEditor");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "SubType")
				{
				TorlafenStrArray sa = new TorlafenStrArray(2);
				sa.Add("");
				sa.Add("Selector");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "HelpIndex")
				{
				TorlafenStrArray sa = grid.ModelSource.EnvOptions.HelpIndexArray;
				// An empty help index list triggers one rebuild, then the list is read again. If
				// it is still empty, an empty list is returned.
				if(sa.Count == 0) // no information in db
					{
					grid.ModelSource.EnvOptions.CreateHelpIndexes();
					sa = grid.ModelSource.EnvOptions.HelpIndexArray;
					}
				return new TypeConverter.StandardValuesCollection(sa);
				}					
			
			if(md.Name == "Style")
				{
				TorlafenViewManager vm = grid.ModelSource.ViewManager;
				TorlafenStrArray sa = new TorlafenStrArray(vm.Styles.Count);
				for(int i = 0; i < vm.Styles.Count; i++)
					sa.Add(vm.Styles[i].Name);
				sa.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(sa);
				}

			if(md.Name == "Group")
				{
				TorlafenViewManager vm = grid.ModelSource.ViewManager;
				TorlafenStrArray sa = new TorlafenStrArray();
				if(vDef.Type == TorlafenViewDef.Types.Editor)
					{
					for(int i = 0; i < vm.EditViews.Count; i++)
						{
						string s = vm.EditViews[i].Group;
						// Empty group names are skipped, and duplicates across views are removed
						// before sorting, so each group appears once after the leading blank.
						if(s != "")
							sa.Add(s);
						}
					}
				if(vDef.Type == TorlafenViewDef.Types.CustomEditor)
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
				TorlafenStrArray sa = new TorlafenStrArray();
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
		public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
			{
			TorlafenViewDef vd = (TorlafenViewDef)BaseObject;
			// attrArray receives the currently selected base classes, and the return value is the
			// sorted list of candidates. The two lists are separate.
			if(pd.Name == "BaseClasses")
				{
				TorlafenStrArray sa = new TorlafenStrArray();
				for(int i = 0; i < vd.BaseClasses.Count; i++)
					attrArray.Add(vd.BaseClasses[i]);
				for(int i = 0; i < grid.ModelSource.Classes.Count; i++)
					if(!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
						sa.Add(grid.ModelSource.Classes[i].Name);
				sa.Sort();
				return sa;
				}
			// For other properties an empty candidate list is returned, and attrArray is left
			// unchanged.
			return new TorlafenStrArray();
			}		//GetObjectsForCollectionEditor

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
			{
			if(pd.Name == "BaseClasses")
				{
				TorlafenStrArray sa = new TorlafenStrArray();
				sa.Set(resArray);
				return sa;
				}
			// Returning null signals that this descriptor has no collection result for the
			// property.
			return null;
			}		//SetObjectsFromCollectionEditor

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override TorlafenObjDescriptor GetNextDescriptor(TorlafenDMemberAttribute attr)
			{
			if(attr.Getter == "TechInfo")
				{
				TorlafenViewDef d = baseObject as TorlafenViewDef;
				// Tech info is editable only when the view has no owner tag.
				bool bEnabled = d.OwnerTag == null;
				return new IxviDexInfoDescriptor(grid, d.TechInfo, bEnabled, false);
				}
			return null;
			}		

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override TorlafenIcon GetIconForValue(string anIconName, TorlafenObjPropDescriptor pd)
			{
			return GetDefaultIcon(anIconName);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object GetObjectForEditor(TorlafenObjPropDescriptor pd, object iniObject)
			{
			// The code source editor is given the whole view definition, not the property value.
			if(pd.Name == "DynamicCodeSource")
				return BaseObject;

			return iniObject;
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override bool OwnsValue(TorlafenMemberDescriptor md)
			{
			if(md.Name == "DynamicCodeSource")
				return true;
			return base.OwnsValue(md);
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object ConvertMemberFrom(TorlafenMemberDescriptor md, CultureInfo ci, object val)
			{
			if(md.Name == "Type" && val is string)
				{
				// Text that does not parse as a type is logged and becomes GraphicView, so a bad
				// value never throws here. For example, "Foo" gives GraphicView.
				TorlafenViewDef.Types t = TorlafenViewDef.Types.GraphicView;
				try
					{
					t = (TorlafenViewDef.Types)Enum.Parse(typeof(TorlafenViewDef.Types), (string)val);
					}
				catch(Exception e)
					{
					LogHelper.WriteDebug(LogSubjects.ModelImportMessage, e.Message, e);
					}
				return t;
				}
			return base.ConvertMemberFrom(md, ci, val);
			}


		////////////////////////////////////////////////////////////////////////////////////
		//
		public override object ConvertMemberTo(TorlafenMemberDescriptor md, CultureInfo ci, object val, Type aType)
			{
			// Writes the enum name, the same form Enum.Parse reads back above.
			if(md.Name == "Type" && val is TorlafenViewDef.Types)
				return ((TorlafenViewDef.Types)val).ToString();
			return base.ConvertMemberTo(md, ci, val, aType);
			}

		} //class TorlafenViewDescriptor
	}
