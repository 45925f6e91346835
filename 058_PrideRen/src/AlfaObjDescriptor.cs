/*
 * Builds the property-grid view of an object from a design template. The constructor reads the
 * template's fields and makes one member descriptor per field; a field whose attribute names its
 * own design template gets a nested descriptor, which links back to this one as its parent. Method
 * descriptors come from the template's methods, but only in developer mode, when design-light
 * events are requested, or in advanced mode. The grid reads visible members through
 * ICustomTypeDescriptor, and edits pass through ChangeMember, which checks the value, lets the
 * root owner veto it, stores it and writes value-type owners back. Value lists and editor hooks
 * that a descriptor can't answer are passed up the parent chain, so nested descriptors share the
 * root's behaviour.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace PrideRen
{
    /// <summary>
    /// Класс, содержащий описание внутренней структуры объекта.
    /// </summary>

	public class AlfaObjDescriptor:Component, ICustomTypeDescriptor, IAlfaObjDescriptor
	{
		/// <summary>
		/// Enclosing descriptor. Set by the constructor only when a parent is passed, otherwise
		/// later through Parent. The value-list and editor hooks fall back to it when this
		/// descriptor has no answer.
		/// </summary>
		protected IAlfaObjDescriptor parent = null;
		protected IAlfaPropertyGrid grid = null;
		protected string name = null;
		/// <summary>
		/// Members and methods lists. They stay null when the grid has no model source, because the
		/// constructor returns before creating them.
		/// </summary>
		protected PropertyDescriptorCollection p_members=null;
		protected PropertyDescriptorCollection p_methods=null;
		protected object baseObject = null;
		/// <summary>
		/// One of the three conditions under which the constructor builds method descriptors.
		/// </summary>
		protected bool showEventsInDesignLight = false;
		/// <summary>
		/// Computed once in the constructor. When true, RescanMemberForDesignLight leaves members
		/// untouched and methods are not enabled by accessibility.
		/// </summary>
		protected bool bAdvancedMode = false;
		/// <summary>
		/// Accessibility source for the edit matrix and for method enabling. Nested descriptors
		/// built by the constructor receive the base object or this value.
		/// </summary>
		protected IAlfaDesignLightInfo designLightInfo=null;
		/// <summary>
		/// Model source taken from the grid. When it is null the constructor stops early and the
		/// descriptor stays empty.
		/// </summary>
		protected AlfaModelSource ms = null;
		/// <summary>
		/// Nesting depth: 0 for a root and one more for each nested descriptor. It is part of every
		/// method id.
		/// </summary>
		protected int iLevel = 0;
		protected bool bHasCollapseButton=false;

		/// <summary>
		/// Raised through CallOnMemberChangeEvent(od, earg). The member-level
		/// CallOnMemberChangeEvent raises it on the topmost owner rather than on the descriptor
		/// where the edit happened.
		/// </summary>
		public event AlfaObjDescrEventHandler OnMemberChangeEvent;
		public event AlfaObjDescrEventHandler OnMethodChangeEvent;
        /// <summary>
        /// Derived from the template type by the code manager and handed to every member
        /// descriptor.
        /// </summary>
        protected string templateClassName="";
        /// <summary>
        /// Sets of category names seen while building members and methods. Only the keys carry
        /// meaning; the stored value is always true.
        /// </summary>
        protected Dictionary<string, bool> memCats = new Dictionary<string, bool>();
        protected Dictionary<string, bool> mthCats = new Dictionary<string, bool>();
        /// <summary>
        /// Root descriptor: design-light events off, no design-light info, level 0, no parent,
        /// advanced mode allowed.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType) :
            this(aGrid, aBaseObject, aName, aTemplType, false, null,0,null,true)
        {
        }
        /// <summary>
        /// As the four-argument form, but the caller decides whether advanced mode may apply.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, bool bAdvancedModeSupport) :
            this(aGrid, aBaseObject, aName, aTemplType, false, null, 0, null, bAdvancedModeSupport)
        {
        }
        public bool AdvancedModeSupport = true;
        /// <summary>
        /// Root descriptor with an explicit event flag and design-light info; advanced mode
        /// allowed.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, bool bShowEventsInDesignLight, IAlfaDesignLightInfo anInfo):
            this( aGrid,  aBaseObject,  aName,  aTemplType,  bShowEventsInDesignLight,  anInfo,0, null, true)
        {

        }
        /// <summary>
        /// As above, with the caller deciding advanced-mode support.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, bool bShowEventsInDesignLight, IAlfaDesignLightInfo anInfo, bool bAdvancedModeSupport) :
            this(aGrid, aBaseObject, aName, aTemplType, bShowEventsInDesignLight, anInfo, 0, null, bAdvancedModeSupport)
        {

        }
        /// <summary>
        /// Descriptor at a given nesting level, with no design-light info and no parent.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, int iLevel) :
            this(aGrid, aBaseObject, aName, aTemplType, false, null, iLevel, null, true)
        {

        }

        /// <summary>
        /// Child of objparent: it inherits the parent's design-light info, sits one level deeper
        /// and stores the parent link. The chained call reads objparent's properties, so objparent
        /// must not be null.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, AlfaObjDescriptor objparent) :
            this(aGrid, aBaseObject, aName, aTemplType, false, objparent.DesignLightInfo, objparent.Level + 1, objparent, true)
        {

        }
        
        /// <summary>
        /// The full constructor, which the other overloads reach through chaining. Members come
        /// from the template's fields and methods from its methods.
        /// </summary>
        public AlfaObjDescriptor(IAlfaPropertyGrid aGrid, object aBaseObject, string aName, string aTemplType, bool bShowEventsInDesignLight, IAlfaDesignLightInfo anInfo, int iLevel, AlfaObjDescriptor objparent = null, bool bAdvancedModeSupport = true)
        {
            this.iLevel = iLevel;
            grid = aGrid;
            // In a new instance parent is still null here, so in practice only objparent decides.
            if (objparent != null && parent == null)
            {
                parent = objparent;
            }
            // The grid is dereferenced here, so aGrid must not be null.
            ms = aGrid.ModelSource;

            // With no model source, name, base object and both collections stay null and Members
            // returns null.
            if (ms == null)
            {
                return;
            }
            name = aName;
            baseObject = aBaseObject;

            p_members = new PropertyDescriptorCollection(null);
            p_methods = new PropertyDescriptorCollection(null);
            showEventsInDesignLight = bShowEventsInDesignLight;
            designLightInfo = anInfo;
            templateClassName = AlfaPropGridCodeManager.GetTemplateClassName(aTemplType);
            // All three must hold: the caller allows it, the runtime is in advanced mode, and the
            // template class permits it. The && short-circuits, so the class is only loaded when
            // the first two hold.
            bAdvancedMode = bAdvancedModeSupport && AlfaRunTimeEnv.IsAdvancedMode && IsAllowedForAdvancedMode(aTemplType);
            FieldInfo[] minfos = AlfaPropGridCodeManager.GetTemplateMembers(aTemplType);

            if (minfos != null)
            {
                for (int i = 0; i < minfos.Length; i++)
                {
                    FieldInfo info = minfos[i];
                    // The attribute is used without a null check on the next lines.
                    AlfaDMemberAttribute attr = AlfaPropGridCodeManager.GetMemberAttribute(info);
                    AlfaMemberDescriptor pd = null;
                    // Each member gets a fresh id, which FindMemberById later searches for.
                    string id = AlfaGuid.New();

                    // A non-empty DesignTemplate marks a nested object. Its value is read through
                    // the public getter of the property named by attr.Getter on the base object's
                    // runtime type. The member is left out entirely when that property is missing,
                    // has no public getter, or returns null.
                    if (attr.DesignTemplate != "")
                    {
                        // descriptor

                        PropertyInfo pinfo = baseObject.GetType().GetProperty(attr.Getter);
                        if (pinfo == null)
                        {
                            continue;
                        }
                        MethodInfo getmethod = pinfo.GetGetMethod();
                        if (getmethod == null)
                        {
                            continue;
                        }
                        object o = getmethod.Invoke(baseObject, null);

                        if (o == null)
                        {
                            continue;
                        }
                        // The row that holds a nested descriptor is marked as not editable as a
                        // single value.
                        attr.IsEditable = false;

                        AlfaObjDescriptor od = null;
                        // The subclass hook is asked first. A descriptor it returns is moved to
                        // the level just below this one.
                        AlfaObjDescriptor sod = GetNextDescriptor(attr);
                        if (sod != null)
                        {
                            od = sod;
                            od.Level = (iLevel + 1);
                        }
                        else
                        {
                            // Design-light info for the child comes from the base object itself
                            // when it implements the interface, else from this descriptor's info,
                            // else it gets none. Events are off for every child built here.
                            if (aBaseObject is IAlfaDesignLightInfo)
                            {
                                od = new AlfaObjDescriptor(aGrid, o, AlfaCore.Tr.Translate(attr.DisplayName), attr.DesignTemplate, false, aBaseObject as IAlfaDesignLightInfo, iLevel + 1, null, true);
                            }
                            else if (designLightInfo!=null)
                            {
                                od = new AlfaObjDescriptor(aGrid, o, AlfaCore.Tr.Translate(attr.DisplayName), attr.DesignTemplate, false, designLightInfo, iLevel + 1, null, true);
                            }
                            else
                            {
                                od = new AlfaObjDescriptor(aGrid, o, AlfaCore.Tr.Translate(attr.DisplayName), attr.DesignTemplate, iLevel + 1);
                            }
                        }
                        // The nested constructors receive no parent, so the link is set here. The
                        // child's parent fallbacks depend on it.
                        od.Parent = this;
                        // The nested descriptor becomes the member's Data. FindMemberById,
                        // GetImage and recursive SetMemberEnabled walk through it.
                        pd = new AlfaMemberDescriptor(this, id, attr.Group, attr, info.FieldType, od, templateClassName, info.Name);
                        // In design-light mode each new member gets its visibility and editability
                        // set at once, rather than waiting for RescanForDesignLight.
                        if (InExpand)
                        {
                            if (ms.ExpandManager.IsExpand)
                            {
                                RescanMemberForDesignLight(pd);
                            }
                        }
                        // Nested IxviDexInfo values start expanded in the grid.
                        if (o is IxviDexInfo)
                        {
                            pd.IsExpanded = true;
                        }
                        // The child's members now point to this row as their parent. This forms
                        // the chain that ChangeMember and GetFirstParent climb, and it can disable
                        // them when the row is disabled.
                        od.SetMembersParent(pd);
                        AddMember(pd);
                    }
                    else
                    {
                        pd = new AlfaMemberDescriptor(this, id, attr.Group, attr, info.FieldType, null, templateClassName, info.Name);
                        AddMember(pd);
                        if (InExpand)
                        {
                            if (ms.ExpandManager.IsExpand)
                            {
                                RescanMemberForDesignLight(pd);
                            }
                        }
                    }
                    // Tags on an IxviDexInfo are shown only when the meta model allows tags for
                    // the owner's design-light info. This overrides any visibility the rescan set.
                    if (pd.Name == "Tags" && this.baseObject is IxviDexInfo && pd.Owner.DesignLightInfo != null)
                    {
                        pd.Visible = AlfaCore.AlfaMetaModel.IsTagsAllowed(pd.Owner.DesignLightInfo);
                    }
                    // Each non-blank category is recorded once.
                    if (!String.IsNullOrWhiteSpace(pd.Category))
                    {
                        if (!memCats.ContainsKey(pd.Category))
                        {
                            memCats.Add(pd.Category, true);
                        }
                    }
                }
            }

            // && binds tighter than ||, so this reads (ExpandManager present and developer) or
            // events requested or advanced mode. Otherwise the method list stays empty.
            if (ms.ExpandManager != null && ms.ExpandManager.IsDeveloper || showEventsInDesignLight || bAdvancedMode)
            {
                // methods

                MethodInfo[] minfos2 = AlfaPropGridCodeManager.GetTemplateMethods(aTemplType);
                if (minfos2 != null)
                {
                    for (int i = 0; i < minfos2.Length; i++)
                    {
                        MethodInfo info = minfos2[i];
                        // Example: the third method at level 1 gets "pg_meth_1_2". Ids are unique
                        // inside one descriptor.
                        string id = "pg_meth_" + iLevel.ToString() + "_" + i.ToString();

                        // Every method descriptor is placed in category "Common".
                        AlfaMethodDescriptor pd = new AlfaMethodDescriptor(this, id, "Common", info, "");

                        // Outside developer and advanced mode, a method is enabled only when the
                        // owning info is Public. The constructor's anInfo argument wins over the
                        // base object; with neither, the descriptor keeps its default.
                        if (!IsDesign && !bAdvancedMode)
                        {
                            if (anInfo != null)
                            {
                                pd.IsEnabled = anInfo.Accessibility == AlfaAccessibility.Public;
                            }
                            else
                            {
                                if (aBaseObject is IAlfaDesignLightInfo)
                                {
                                    pd.IsEnabled = ((IAlfaDesignLightInfo)baseObject).Accessibility == AlfaAccessibility.Public;
                                }
                            }
                        }
                        AddMethod(pd);
                        if (!String.IsNullOrWhiteSpace(pd.Category))
                        {
                            if (!mthCats.ContainsKey(pd.Category))
                            {
                                mthCats.Add(pd.Category, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hook for a ready-made nested descriptor. Returns null to let the constructor build a
        /// generic one. The base version handles only the "TechInfo" getter on IIxviDexInfo
        /// objects.
        /// </summary>
        public virtual AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            if (this.baseObject is IIxviDexInfo bo)
            {
                if (attr.Getter == "TechInfo")
                {
                    object o = bo.TechInfo;
                    // The ready-made descriptor wraps TechInfo. The constructor then sets its
                    // level and parent.
                    return new IxviDexInfoDescriptor(grid, bo.TechInfo, true, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns AllowAdvancedMode from the first AlfaClassAttribute (inherited ones included)
        /// whose ClassType is "AlfaDesignTemplate", and false when there is none. Type.GetType with
        /// throwOnError true throws when the name cannot be resolved, rather than returning null.
        /// </summary>
        public bool IsAllowedForAdvancedMode(string aClassName)
        {
            Type t = Type.GetType(aClassName, true, true);
            if (t == null)
            {
                return false;
            }
            object[] attrArray = t.GetCustomAttributes(typeof(AlfaClassAttribute), true);
            if (attrArray == null || attrArray.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < attrArray.Length; i++)
            {
                AlfaClassAttribute ca = (AlfaClassAttribute)attrArray[i];
                if (ca.ClassType == "AlfaDesignTemplate")
                {
                    return ca.AllowAdvancedMode;
                }
            }
            return false;
        }
        public IAlfaObjDescriptor Parent
        {
            set
            {
                parent = value;
            }
            get
            {
                return parent;
            }
        }
        public AlfaModelSource MS { get { return ms; } }
        /// <summary>
        /// True only when a model source and its expand manager both exist. IsDesign and
        /// IsDesignLight build on it, so they are false whenever this is.
        /// </summary>
        public bool InExpand
        {
            get
            {
                return ms!=null && ms.ExpandManager != null;
            }
        }
        public bool IsDesign { get { return InExpand && ms.ExpandManager.IsDeveloper; } }
        public int Level { get { return iLevel; } set { iLevel = value; } }
        public bool IsDesignLight { get 
            {
                return InExpand && ms.ExpandManager.IsExpand;
            } 
        }
        public IAlfaDesignLightInfo DesignLightInfo
        {
            get
            {
                return designLightInfo;
            }
            set
            {
                designLightInfo=value;
            }
        }
        public Dictionary<string, bool> MemberCategories { get { return memCats; } }
        public Dictionary<string, bool> MethodCategories { get { return mthCats; } }
        public bool HasCollapseButton { get { return bHasCollapseButton; } }
		/// <summary>
		/// Reapplies the design-light rules to every member in the list. Entries that are not
		/// member descriptors are skipped.
		/// </summary>
		public void RescanForDesignLight()
		{
			for(int i=0;i<Members.Count;i++)
			{
				if(Members[i] as AlfaMemberDescriptor !=null)
				{
					RescanMemberForDesignLight((AlfaMemberDescriptor)Members[i]);
				}
			}
		}

		/// <summary>
		/// Checks run in order. Advanced mode leaves the member as it is. Accessibility and
		/// Visibility are always hidden. Members not shown in expand are hidden. Web-only members
		/// outside a web service, and read-only members, are left unchanged. Only the rest reach
		/// the edit matrix.
		/// </summary>
		public void RescanMemberForDesignLight(AlfaMemberDescriptor md)
		{
			if( bAdvancedMode)
			{
				return;
			}
			QuanoLix.ExpandEditModes eem=md.MemberAttribute.EditInExpand;
			if(md.Name=="Accessibility" || md.Name == "Visibility")
			{
				md.Visible=false;
				return;
			}
			if( !md.MemberAttribute.ShowInExpand)
			{
				md.Visible=false;
				return;
			}
			if (md.MemberAttribute.ShowInWebOnly &&
				!AlfaRunTimeEnv.IsWebService)
				return;

			if(md.IsReadOnly)
			{
				return;
			}

			// The descriptor's own design-light info takes precedence over a base object that
			// implements the interface.
			bool bVal=false;
			IAlfaDesignLightInfo info=null;
			if(designLightInfo!=null)
			{
				info=designLightInfo;
			}
			else if(baseObject as IAlfaDesignLightInfo !=null)
			{
				info=(IAlfaDesignLightInfo)baseObject;
			}
			// Edit matrix. ReadOnly is never editable and All is always editable. The other modes
			// need design-light info. Protected info is editable only with mode ProtectedPublicOnly.
			// Public info is editable with mode ProtectedPublicOnly or PublicOnly. Example: Public info
			// with mode ProtectedPublicOnly gives true; Protected info with mode PublicOnly gives false. Any other
			// accessibility stays false.
			if(eem==ExpandEditModes.ReadOnly)
			{
				bVal=false;
			}
			else if(eem==ExpandEditModes.All)
			{
				bVal=true;
			}
			else if(info==null)
			{
				bVal=false;
			}
			else
			{
				AlfaAccessibility acc =info.Accessibility;
				if(acc ==AlfaAccessibility.Protected)
				{
					if(eem==ExpandEditModes.ProtectedPublicOnly)
					{
						bVal=true;
					}
					else
					{
						bVal=false;
					}
				}
				else if(acc ==AlfaAccessibility.Public)
				{
					if(eem==ExpandEditModes.ProtectedPublicOnly || eem==ExpandEditModes.PublicOnly)
					{
						bVal=true;
					}
					else
					{
						bVal=false;
					}
				}
			}			
			// Both flags get the same result, so a member judged not editable also cannot be
			// switched back by whatever honours IsEditable_CanChange.
			md.IsEditable=bVal;
			md.IsEditable_CanChange=bVal;

			// A member that is not editable is also disabled, unless its editor type equals the
			// text editor type loaded by name. If that type can't be loaded, Type.GetType yields
			// null, so any member with an editor type is disabled.
			if (!bVal)
			{
				if (md.MemberAttribute.EditorType == null || 
					md.MemberAttribute.EditorType != Type.GetType("BellaTra.AlfaPropGridTextEditor,BellaTra"))
				{
					md.IsEnabled = bVal;
				}
			}
		}

		public string TemplateClassName
		{
			get
			{
				return templateClassName;
			}
		}
		public PropertyDescriptorCollection Members
		{
			get
			{
				return p_members;
			}
		}
		public PropertyDescriptorCollection Methods
		{
			get
			{
				return p_methods;
			}
		}
		/// <summary>
		/// Appends in template field order. The grid keeps this order unless SortMembers replaces
		/// the collection.
		/// </summary>
		private AlfaMemberDescriptor AddMember(AlfaMemberDescriptor md)
		{
			((System.Collections.IList)p_members).Add(md);	
			return md;
		}
		private AlfaMethodDescriptor AddMethod(AlfaMethodDescriptor md)
		{
			((System.Collections.IList)p_methods).Add(md);	
			return md;
		}
		public object BaseObject
		{
			get
			{
				return baseObject;
			}
		}
        public IAlfaPropertyGrid Grid
        {
            get
            {
                return grid;
            }
        }

        public AlfaMemberDescriptor GetMember(int index)
		{
			return (AlfaMemberDescriptor)p_members[index];
		}
        public AlfaMethodDescriptor GetMethod(int index)
		{
			return (AlfaMethodDescriptor)p_methods[index];
		}
		public AlfaMemberDescriptor FindMemberById(string anId)
		{
			return FindMemberById(anId, p_members);
		}


        /// <summary>
        /// Depth-first: a member is checked first, then the members of its nested descriptor,
        /// before the next sibling. Returns the first match, or null. Every entry is cast, so all
        /// of them must be member descriptors.
        /// </summary>
        private AlfaMemberDescriptor FindMemberById(string anId, PropertyDescriptorCollection aMembers)
        {
            for (int i = 0; i < aMembers.Count; i++)
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)aMembers[i];
                if (md.Id == anId)
                {
                    return md;
                }
                if (md.Data is AlfaObjDescriptor)
                {
                    md = FindMemberById(anId, ((AlfaObjDescriptor)md.Data).Members);
                    if (md != null)
                    {
                        return md;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches ProgName at this level only; nested descriptors are not searched.
        /// </summary>
        public AlfaMemberDescriptor FindMember(string aName)
		{
			for(int i=0;i<p_members.Count;i++)
			{
				AlfaMemberDescriptor md=(AlfaMemberDescriptor)p_members[i];
				if(md.ProgName ==aName)
				{
					return md;
				}
			}
            return null;
		}
		/// <summary>Whether the Name member is shown in the grid (the designers hide it where names are fixed per node).</summary>
		public bool NameVisible
		{
			// Reports false when there is no Name member; the setter does nothing in that case.
			get { AlfaMemberDescriptor md = FindMember("Name"); return md != null && md.Visible; }
			set { AlfaMemberDescriptor md = FindMember("Name"); if (md != null) md.Visible = value; }
		}
		/// <summary>
		/// Matches the generated "pg_meth_…" id, at this level only.
		/// </summary>
		public AlfaMethodDescriptor FindMethodById(string anId)
		{
			for(int i=0;i<p_methods.Count;i++)
			{
				AlfaMethodDescriptor md=(AlfaMethodDescriptor)p_methods[i];
				if(md.Id==anId)
				{
					return md;
				}
			}
            return null;
		}
		public AlfaMethodDescriptor FindMethod(string aName)
		{
			for(int i=0;i<p_methods.Count;i++)
			{
				AlfaMethodDescriptor md=(AlfaMethodDescriptor)p_methods[i];
				if(md.ProgName==aName)
				{
					return md;
				}
			}
            return null;
		}

        /// <summary>
        /// Re-points every member at aParent. In design-light mode, when aParent is a disabled
        /// IDesignInfoObject, all members are also made non-editable and disabled. Nothing here
        /// re-enables them.
        /// </summary>
        public virtual void SetMembersParent(AlfaObjPropDescriptor aParent)
        {
            bool bReadOnly = InExpand && ms.ExpandManager.IsExpand && aParent is IDesignInfoObject && !aParent.IsEnabled;

            for (int i = 0; i < p_members.Count; i++)
            {
                AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)p_members[i];
                pd.Parent = aParent;
                if (bReadOnly)
                {
                    pd.IsEditable = false;
                    pd.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Set visibility for all members with given group 
        /// </summary>
        /// <param name="aCategory"></param>
        /// <param name="bVisible"></param>
        public void SetMembersVisibilityByCategory(string aCategory, bool bVisible){
             for(int i = 0; i < p_members.Count; i++){
                AlfaMemberDescriptor fd = (AlfaMemberDescriptor)p_members[i] as AlfaMemberDescriptor;
                if (fd.CategoryNative.Equals(aCategory)){
                    fd.Visible = bVisible;
                }
            }
        }
        /// <summary>
        /// GetFirstParent gives the topmost row above fd, and the event is raised on that row's
        /// owner. Handlers attached to the root therefore hear about edits in nested members. The
        /// arguments carry this descriptor, that top row and the changed member.
        /// </summary>
        public void CallOnMemberChangeEvent(AlfaObjPropDescriptor fd, object oldValue, object aNewValue)
		{
			// event to parent

			AlfaObjPropDescriptor pfd = fd.GetFirstParent();
			if(pfd.Owner.HasMemberChangeEvent())
			{
				AlfaDEventArgs evargs=new AlfaDEventArgs(this, pfd, fd, oldValue, aNewValue);
				pfd.Owner.CallOnMemberChangeEvent(this, evargs);
			}
		}
		/// <summary>
		/// Unlike member changes, method changes are raised on this descriptor's own event, not on
		/// the root's.
		/// </summary>
		public void CallOnMethodChangeEvent(AlfaObjPropDescriptor fd)
		{
			// event to parent

			AlfaObjPropDescriptor pfd = fd.GetFirstParent();
			if(OnMethodChangeEvent != null)
			{
				AlfaDEventArgs evargs=new AlfaDEventArgs(this, pfd, fd, null, null);
				OnMethodChangeEvent(this, evargs);
			}
		}
		/// <summary>
		/// Passing true to TypeDescriptor skips the custom type descriptor, so the lookup doesn't
		/// call back into this implementation. GetConverter and GetEditor do the same.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes() 
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		/// <summary>
		/// Class name and component name both report the display name given to the constructor.
		/// </summary>
		string ICustomTypeDescriptor.GetClassName() 
		{
			return name;
		}

		string ICustomTypeDescriptor.GetComponentName() 
		{
			return name;
		}

		TypeConverter ICustomTypeDescriptor.GetConverter() 
		{
			return TypeDescriptor.GetConverter(this, true);
		}

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) 
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

        /// <summary>
        /// The standard event list is always empty. Methods reach the grid as properties through
        /// GetAlfaEvents.
        /// </summary>
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }

        /// <summary>
        /// Invisible methods are removed from the stored list itself, walking backwards so that
        /// removals don't skip entries. A later SetMethodVisible(…, true) cannot bring back a
        /// method removed here.
        /// </summary>
        public PropertyDescriptorCollection GetAlfaEvents()
        {
            // remove invisible methods ( Advanced and device widgets )

            for (int i = p_methods.Count - 1; i >= 0; i--)
            {
                if (!((AlfaObjPropDescriptor)p_methods[i]).Visible)
                {
                    p_methods.RemoveAt(i);
                }
            }

            return p_methods;
        }

        /// <summary>
        /// Unlike the overload with attributes, this returns every member, hidden ones included.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() 
		{
			return p_members;
		}

        /// <summary>
        /// The attribute filter is ignored; only the Visible flag decides what is listed. The array
        /// is trimmed to the visible members.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) 
		{
			// filter properties...

			PropertyDescriptor[] arr=new PropertyDescriptor[p_members.Count];
			int cnt=0;
			for(int i = 0; i < p_members.Count; i++)
			{
				if (((AlfaObjPropDescriptor)p_members[i]).Visible)
				{
					arr[cnt++] = p_members[i];
				}
			}
            // Example: five members of which three are visible give a three-element array.
            Array.Resize(ref arr, cnt);
            return new PropertyDescriptorCollection(arr);
		}

        /// <summary>
        /// This descriptor is reported as the owner of every property it lists.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) 
		{
			return this;
		}
		/// <summary>
		/// Summary text such as "{...};12;Red": nested descriptors print as "{...}", others as
		/// their value, joined by ";". A null value prints as empty text.
		/// </summary>
		public virtual string GetImage()
		{
			string strImage="";
			for (int i = 0; i < p_members.Count; i++) 
			{
				AlfaMemberDescriptor pd = (AlfaMemberDescriptor)p_members[i];
				if(pd.Data as AlfaObjDescriptor !=null)
				{
					strImage+="{...}";
				}
				else
				{
					strImage+=pd.GetValue(null)?.ToString();
				}
				// A separator follows every entry but the last, so three members give two ";".
				if(i<p_members.Count-1)
				{
					strImage+=";";
				}
			}
			return strImage;
		}
		/// <summary>
		/// Overridable hooks with neutral defaults: no owned values, every child change accepted,
		/// no validation, no prompt.
		/// </summary>
		public virtual bool OwnsValue(AlfaMemberDescriptor md)
		{
			return false;
		}
		public virtual bool ChildChanged(string aFullName, AlfaObjPropDescriptor md, object aVal)
		{
			return true;
		}
		public virtual void ValidateMember(AlfaMemberDescriptor md, object aVal)
		{
			return;
		}
		public virtual string GetChangeMemberPrompt(AlfaMemberDescriptor md)
		{
			return string.Empty;
		}
		/// <summary>
		/// Runs the checks, lets the root owner veto the change, stores the value, then refreshes
		/// or writes back. A thrown AlfaSolutionException or a false result leaves the value
		/// unchanged.
		/// </summary>
		public virtual bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// check for EnableInExpand

			if (InExpand && ms.ExpandManager.IsExpand && md.MemberAttribute.Getter == "AssemblyName")
			{
				string currentAssemblyName = aVal as string;
				// If the Assembly exists it will return true, if the Assembly name was null or empty it will return false.
				if (!ms.AssemblyManager.Assemblies.ContainsKey(currentAssemblyName))
				{
					// We will drop the exception in UI since the AlfaWebApi uses UI to validate the Assembly
					throw new QuanoLix.AlfaSolutionException(Tr.Translate("Assembly not allowed."));
				}
			}

			// Members limited to ProtectedNotAllowed reject Protected. The cast assumes aVal is an
			// AlfaAccessibility.
			if (md.MemberAttribute.Getter == "Accessibility" && md.MemberAttribute.Accessibilities == Accessibilities.ProtectedNotAllowed)
			{
				if ((AlfaAccessibility)aVal == AlfaAccessibility.Protected)
				{
					// We will drop the exception in UI.
					throw new QuanoLix.AlfaSolutionException(Tr.Translate("Protected Accessibility not allowed."));
				}
			}
            // build fqn of memeber -- used by the WebApi

            if (md.Parent != null)
            {
                // Names are inserted at the front while climbing, so the path reads root first:
                // Left under Margin under Layout gives "Layout.Margin.Left". At the root row the
                // owner's ChildChanged can veto the change before any value is set. Top-level
                // members (Parent null) skip this check.
                AlfaStrArray memberNameFullPath = new AlfaStrArray();
                for (AlfaObjPropDescriptor member = md; member != null; member = member.Parent)
                {
                    memberNameFullPath.Insert(0, member.Name);
                    if (member.Parent == null && member.Owner.ChildChanged(memberNameFullPath.ToString("."), md, aVal) == false)
                    {
                        return false;
                    }
                }
            }

            // Always call the member setter, non-public getters/setters also work:
            md.SetValueInternal(aVal);

            // For a nested member whose owner wraps a value type, the changed copy is written back
            // into the parent row and the grid redrawn. Reference-type owners redraw only when the
            // attribute asks for it.
            if (md.Parent != null)
            {
                // value type
                if (md.Owner.BaseObject.GetType().IsValueType)
                {
                    md.Parent.SetValue(md.Owner, md.Owner.BaseObject);
                    grid.Refresh();
                }
                else
                {
                    if (md.MemberAttribute.RescanAfterChange )
                    {
                        grid.Refresh();
                    }
                }
            }
            // A new assembly clears AssemblyClass, because the class list depends on the chosen
            // assembly.
            if (md.Name == "AssemblyName")
			{
				AlfaMemberDescriptor class_md = FindMember("AssemblyClass");
				if (class_md != null)
				{
					class_md.SetValueInternal("");
				}
				grid.Refresh();
			}

			return true;
		}
		/// <summary>
		/// Methods are stored without any of the checks that ChangeMember applies.
		/// </summary>
		public virtual bool ChangeMethod(AlfaMethodDescriptor md, object aVal)
		{
			md.SetValueInternal(aVal);
			return true;
		}
		/// <summary>
		/// Decides which members get a value list. It must cover the same names as
		/// IsMemberCollectionExclusive and GetMemberCollection. Unknown members are asked of the
		/// parent, and a root answers false.
		/// </summary>
		public virtual bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "AssemblyName" || md.Name == "AssemblyClass")
			{
				return true;
			}
			else if (md.Name == "Extensions" && this.baseObject as IxviDexInfo != null)
			{
				return true;
			}
			else if (md.Name == "Assistant")
			{
				return true;
			}
            else if(md.MemberType == typeof(bool?))
            {
                return true;
            }
			else if (this.parent != null)
			{
				return this.parent.HasMemberCollection(md);
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// For AssemblyName and AssemblyClass inside an expand session, the answer is the
		/// design-light flag, which is also written into the attribute's IsReadOnly. Other members
		/// follow the same name tests as HasMemberCollection, then the parent.
		/// </summary>
		public virtual bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (InExpand)
			{
				if (md.Name == "AssemblyName" || md.Name == "AssemblyClass")
				{
					md.MemberAttribute.IsReadOnly = ms.ExpandManager.IsExpand;
					return ms.ExpandManager.IsExpand;
				}
			}
			if (md.Name == "Extensions" && this.baseObject as IxviDexInfo != null)
			{
				return true;
			}
			else if (md.Name == "Assistant")
			{
				return true;
			}
			else if (md.MemberType == typeof(bool?))
			{
				return true;
			}
			else if (this.parent != null)
			{
				return this.parent.IsMemberCollectionExclusive(md);
			}	
			else
			{
				return false;
			}
		}
		public virtual TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "AssemblyName")
			{
				// Example: assemblies B and A give "", A, B after sorting; the empty entry stays
				// first.
				AlfaStrArray tmpAssembliesCollection = new AlfaStrArray(ms.AssemblyManager.Assemblies.Keys);

				AlfaStrArray assembliesCollection = new AlfaStrArray(); // Null element will be first
				assembliesCollection.Add("");

				// Combine the "temp" collection with the "correct" collection
				for (int i = 0; i < tmpAssembliesCollection.Count; i++)
				{
					assembliesCollection.Add(tmpAssembliesCollection[i]);
				}
				assembliesCollection.Sort();

				TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(assembliesCollection);
				return coll;
			}
			else if (md.Name == "AssemblyClass")
			{
				// The class list holds only "" when the attribute names no class category or no
				// assembly is chosen. Any failure while listing classes also leaves just "".
				AlfaStrArray strArr = new AlfaStrArray();
				strArr.Add(""); // Null element will be first

				AlfaDMemberAttribute attr = md.MemberAttribute;
				if (attr == null || attr.CodeClassType == "")
				{
					TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(strArr);
					return coll;
				}

				AlfaMemberDescriptor alfaPropAsmName = FindMember("AssemblyName");
				object val = alfaPropAsmName?.GetValue(null); // Null string value will return null 
				if (alfaPropAsmName == null || val == null)
				{
					TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(strArr);
					return coll;
				}

                // The AssemblyName member's value is assumed to be a string here.
                string AssemblyName = (string)val;
				try
				{
					strArr = GetAssemblyClassesFromAssemblyManager(AssemblyName, attr.CodeClassType);
					strArr.Insert(0, ""); // Null element will be first
				}
				catch { }
				TypeConverter.StandardValuesCollection scl = new TypeConverter.StandardValuesCollection(strArr);

				return scl;
			}
			else if (md.Name == "Extensions" && this.baseObject as IxviDexInfo != null)
			{
				// Extension choices are the names of the AlfaExtensions enum.
				AlfaStrArray extensionsCollection = new AlfaStrArray(Enum.GetNames(typeof(AlfaExtensions)));

				TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(extensionsCollection);
				return coll;
			}
			else if (md.MemberType == typeof(bool?))
			{
				// A nullable bool offers "", True and False, so the empty entry stands for no
				// value.
				AlfaStrArray boolCollection = new AlfaStrArray();
				boolCollection.Add("");
				boolCollection.Add(bool.TrueString);
				boolCollection.Add(bool.FalseString);
				TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(boolCollection);
				return coll;
			}
			else if (this.parent != null)
			{
				// Members not handled here get the parent's list. A root with no parent returns an
				// empty collection.
				return this.parent.GetMemberCollection(md);
			}
			else
			{
				return new TypeConverter.StandardValuesCollection(null);
			}
		}
		/// <summary>
		/// Value conversion passes values through unchanged unless a subclass overrides it.
		/// </summary>
		public virtual object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
		{
			return val;
		}
		public virtual object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, Type aType)
		{
			return val;
		}
		/// <summary>
		/// Lists the methods of the base object's assembly class that carry a method attribute with
		/// the member's category and method type. Empty when there is no class or no attribute.
		/// </summary>
		public virtual AlfaStrArray GetMethodCollection(AlfaMethodDescriptor md)
		{
			string AssemblyClass=GetAssemblyClass();
			if(AssemblyClass !="")
			{
				AlfaDMethodAttribute attr=md.MethodAttribute;
				if(attr==null)
				{
					return new AlfaStrArray();
				}
                return GetClassMethodsFromAssemblyManager(AssemblyClass, attr.Category, attr.MethodType);
			}
			else
			{
                return new AlfaStrArray();
            }	
        }
		/// <summary>
		/// Any failure, such as a base object that is not an AlfaCodeHandler, is logged and gives
		/// "", which GetMethodCollection treats as no class.
		/// </summary>
		protected virtual string GetAssemblyClass()
		{
            try
            {
                // return form designer -- the path to the assembly class
                return ((AlfaCodeHandler)this.baseObject).AssemblyClass;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                return "";
            }
		}

		/// <summary>
		/// Same pattern as GetAssemblyClass: failures are logged and give "".
		/// </summary>
		protected virtual string GetAssemblyName()
        {
            // return form designer -- the path to the assembly
            try
            {
                return ((AlfaCodeHandler)this.baseObject).AssemblyName;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                return "";
            }
		}

		/// <summary>
		/// Scans public and non-public instance methods of the class. A method is listed at most
		/// once, even if several attributes match.
		/// </summary>
		protected AlfaStrArray GetClassMethodsFromAssemblyManager(string aClassName, string aCategory, string aMethodType)
		{
			AlfaStrArray arr=new AlfaStrArray();
			Type t = ms.AssemblyManager.GetClass(GetAssemblyName(), aClassName);
			if(t==null)
			{
				return arr;
			}
            // A second attribute type with the same shape, loaded by name and read through its
            // ClassType and MethodType getters. Type.GetType returns null when it can't be loaded,
            // which turns this path off.
            Type mat = Type.GetType("SaaS.Core.AlfaMethodAttribute, SaaS.Core");
            MethodInfo mithod_get_ClassType = null;
            MethodInfo mithod_get_MethodType = null;
            if(mat!=null )
                {
                PropertyInfo p = mat.GetProperty("ClassType");
                if (p != null)
                    mithod_get_ClassType = p.GetGetMethod();
                p = mat.GetProperty("MethodType");
                if (p != null)
                    mithod_get_MethodType = p.GetGetMethod();
            }

			MethodInfo[] minfos= t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach(MethodInfo minf in minfos)
			{

				object[] attrArray=minf.GetCustomAttributes(typeof(AlfaMethodAttribute),true);
			    if(attrArray==null || attrArray.Length==0)
			    {
                    // The by-name attribute is consulted only when the typed AlfaMethodAttribute
                    // is absent and both getters were found.
                    if (mat != null && mithod_get_ClassType !=null && mithod_get_MethodType!=null )
                    {
                        attrArray = minf.GetCustomAttributes(mat, true);
                        for (int i = 0; i < attrArray.Length; i++)
                        {
                            Object alfaVal = attrArray[i];
                            string val_CategoryName = (string)mithod_get_ClassType.Invoke(alfaVal,null);
                            string val_TypeName = (string)mithod_get_MethodType.Invoke(alfaVal, null);
                            if (val_CategoryName == aCategory && val_TypeName == aMethodType)
                            {
                                arr.Add(minf.Name);
                                break;
                            }
                        }
                    }
                    continue;
                }
                
				for(int i=0;i<attrArray.Length;i++)
				{
					AlfaMethodAttribute ca=(AlfaMethodAttribute)attrArray[i];
                    if (ca.ClassType == aCategory && ca.MethodType==aMethodType)
                    {
                        arr.Add(minf.Name);
                        break;
                    }
                }
			}
			return arr;
		}
		/// <summary>
		/// Full names of the assembly's design types whose AlfaClassAttribute ClassType equals the
		/// category, each listed once and sorted.
		/// </summary>
		protected AlfaStrArray GetAssemblyClassesFromAssemblyManager(string anAsmName, string aCategory)
		{
			AlfaStrArray arr=new AlfaStrArray();
			List<Type> tlist= ms.AssemblyManager.GetAssemblyTypesForDesign(anAsmName);
            for (int i = 0; i < tlist.Count; i++)
			{
				object[] attrArray=tlist[i].GetCustomAttributes(typeof(AlfaClassAttribute),true);
				for(int j=0;j<attrArray.Length;j++)
				{
					AlfaClassAttribute ca=(AlfaClassAttribute)attrArray[j];
					if(ca.ClassType==aCategory)
					{
						arr.Add(tlist[i].FullName);
						break;
					}
				}
			}
			arr.Sort();
			return arr;
		}
		/// <summary>
		/// Matches methods by Name against the comma-separated list. When the parsed list is empty,
		/// every method is changed.
		/// </summary>
		public void SetMethodVisible(string aNames, bool bFlag)
		{
			AlfaStrArray arr=new AlfaStrArray(aNames, ',');
			for(int i = 0; i < Methods.Count; i++)
			{
				AlfaMethodDescriptor memDesc = (AlfaMethodDescriptor)Methods[i];
                if (arr.Count == 0 || arr.Contains(memDesc.Name))
                {
                    memDesc.Visible = bFlag;
                }
            }
		}
		/// <summary>
		/// Same matching as SetMethodVisible, applied to IsEnabled.
		/// </summary>
		public void SetMethodEnabled(string aNames, bool bFlag)
		{
			AlfaStrArray arr=new AlfaStrArray(aNames, ',');
			for(int i = 0; i < Methods.Count; i++)
			{
				AlfaMethodDescriptor memDesc = (AlfaMethodDescriptor)Methods[i];
                if (arr.Count == 0 || arr.Contains(memDesc.Name))
                {
                    memDesc.IsEnabled = bFlag;
                }
            }
		}

        /// <summary>
        /// Double-click hook; the base version does nothing.
        /// </summary>
        public virtual void OnDoubleClick(AlfaObjPropDescriptor pd)
        {
            return;
        }
        /// <summary>
        /// The collection-editor, selector and editor hooks all forward to the parent. At the root
        /// they return an empty list, null, null, the initial object unchanged, and null
        /// respectively.
        /// </summary>
        public virtual System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            if (this.parent != null)
            {
                return this.parent.GetObjectsForCollectionEditor(pd, attrArray);
            }
            else
            {
                return new AlfaStrArray();
            }
        }
        public virtual object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            if (this.parent != null)
            {
                return this.parent.SetObjectsFromCollectionEditor(pd, resArray);
            }
            else
            {
                return null;
            }
        }
        public virtual AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (this.parent != null)
            {
                return this.parent.GetObjectsForSelector(pd);
            }
            return null;
        }
        public virtual object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            if (this.parent != null)
            {
                return this.parent.GetObjectForEditor(pd, iniObject);
            }
            return iniObject;
        }
        public virtual object SetObjectFromEditor(AlfaObjPropDescriptor pd, object edObject)
        {
            if (this.parent != null)
            {
                return this.parent.SetObjectFromEditor(pd, edObject);
            }
            return null;
        }
        /// <summary>
        /// Painting is supported only for member rows whose attribute has HasPicture.
        /// </summary>
        public virtual bool GetPaintValueSupported(AlfaObjPropDescriptor pd)
        {
            if (pd is AlfaMemberDescriptor)
            {
                AlfaMemberDescriptor mpd = (AlfaMemberDescriptor)pd;
                if (mpd.MemberAttribute != null)
                {
                    return mpd.MemberAttribute.HasPicture;
                }
            }
            return false;
        }
        public virtual AlfaIcon GetIcon(string aName)
        {
            return null;
        }
        /// <summary>
        /// An icon is looked up only for picture-capable members with a non-empty name. Any
        /// exception is logged and null is returned.
        /// </summary>
        public virtual AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
        {
            AlfaIcon icon = null;
            try
            {
                if (pd is AlfaMemberDescriptor && ((AlfaMemberDescriptor)pd).MemberAttribute.HasPicture && !string.IsNullOrEmpty(anIconName))
                {
                    icon = GetIcon(anIconName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
            return icon;
        }
        /// <summary>
        /// Looks the name up among the model source's small icons.
        /// </summary>
        protected AlfaIcon GetDefaultIcon(string anIconName)
        {
            return ms.IconManager.SmallIcons.FindByName(anIconName);
        }
        /// <summary>
        /// A null list counts as empty text before splitting.
        /// </summary>
        public void SetMemberEditable(string aNames, bool bFlag) => SetMemberEditable((aNames ?? string.Empty).Split(','), bFlag);
        public void SetMemberEditable(IEnumerable<string> memberNames, bool bFlag)
        {
            // Names rejected by IsEmptyOrNull are dropped. If none remain, every member is set;
            // otherwise only members whose Name is in the set.
            ICollection<string> nameSet = new HashSet<string>(memberNames.Where(n => !n.IsEmptyOrNull()));
            var setAllMembers = nameSet.Count == 0;
            // Cast throws if any member entry is not an AlfaMemberDescriptor.
            foreach (AlfaMemberDescriptor fd in Members.Cast<AlfaMemberDescriptor>().Where(m => setAllMembers || nameSet.Contains(m.Name)))
                fd.IsEditable = bFlag;
        }
        public void SetMemberVisible(string aNames, bool bFlag) => SetMemberVisible((aNames ?? string.Empty).Split(','), bFlag);
        public void SetMemberVisible(IEnumerable<string> memberNames, bool isVisible)
        {
            // Same filtering and fallback to all members as SetMemberEditable.
            ICollection<string> nameSet = new HashSet<string>(memberNames.Where(n => !n.IsEmptyOrNull()));
            var setAllMembers = nameSet.Count == 0;
            foreach (AlfaMemberDescriptor fd in Members.Cast<AlfaMemberDescriptor>().Where(m => setAllMembers || nameSet.Contains(m.Name)))
                fd.Visible = isVisible;
        }
        public void SetMemberEnabled(string aNames, bool bFlag)
        {
            SetMemberEnabled(aNames, bFlag, false);
        }
        /// <summary>
        /// With bRecursive, the same name list is applied inside every nested descriptor, whether
        /// or not the row itself matched.
        /// </summary>
        public void SetMemberEnabled(string aNames, bool bFlag, bool bRecursive)
        {
            AlfaStrArray arr=new AlfaStrArray(aNames, ',');
			for(int i = 0; i < Members.Count; i++)
			{
				AlfaMemberDescriptor memDesc = (AlfaMemberDescriptor)Members[i];
                if (arr.Count == 0 || arr.Contains(memDesc.Name))
                {
                    memDesc.IsEnabled = bFlag;
                }
                if (bRecursive && memDesc.Data is AlfaObjDescriptor)
                {
                    ((AlfaObjDescriptor)memDesc.Data).SetMemberEnabled(aNames, bFlag, bRecursive);
                }
            }
        }
        /// <summary>
        /// Installed font families plus the runtime fonts, sorted. A name present in both lists
        /// appears twice.
        /// </summary>
        public static AlfaStrArray GetAvailableFonts()
        {
            AlfaStrArray arr = new AlfaStrArray();
            foreach (FontFamily ffam in new System.Drawing.Text.InstalledFontCollection().Families)
            {
                arr.Add(ffam.Name);
            }
            List<string> aSpecialFonts = AlfaGuiScheme.GetRuntimeFonts();
            for (int i = 0; i < aSpecialFonts.Count; i++)
            {
                string sName = aSpecialFonts[i];
                arr.Add(sName);
            }
            arr.Sort();

            return arr;

        }
        /// <summary>
        /// PropertyDescriptorCollection.Sort returns a new collection, which replaces the stored
        /// list.
        /// </summary>
        public void SortMembers(System.Collections.IComparer comparer)
		{
            p_members = this.Members.Sort(comparer as System.Collections.IComparer);
        }
        public void SortMethods(System.Collections.IComparer comparer)
        {
            p_methods = this.Methods.Sort(comparer as System.Collections.IComparer);
        }
        /// <summary>
        /// For exclusive list members that are not editable, the text is an index into the value
        /// list. For a nullable bool, "2" gives "False" from "", True, False. int.Parse throws on
        /// non-numeric text. All other members return the text unchanged.
        /// </summary>
        public object GetStringValue(AlfaMemberDescriptor md, string aNewVal, bool bEditable)
		{
			object val;
			if(HasMemberCollection(md) && IsMemberCollectionExclusive(md))
			{
				if(bEditable)
				{
					val=(object)aNewVal;
				}
				else
				{
					int val2=int.Parse(aNewVal);
					val=GetMemberCollection(md)[val2].ToString();
				}
			}
			else
			{
				val=(object)aNewVal;
			}
			return val;
		}
		public bool HasMemberChangeEvent()
		{
			return (OnMemberChangeEvent !=null);
		}
		/// <summary>
		/// Raises without a null check, so callers test HasMemberChangeEvent first, as
		/// CallOnMemberChangeEvent above does.
		/// </summary>
		public void CallOnMemberChangeEvent(IAlfaObjDescriptor od, AlfaDEventArgs earg)
		{
			OnMemberChangeEvent(od, earg);
		}
        /// <summary>
        /// Returning false means no substitute display value is offered.
        /// </summary>
        public virtual bool GetDisplayMemberValue(AlfaObjPropDescriptor pd, object val, out object displayVal)
        {
            displayVal = null;
            return false;
        }
    }
}
