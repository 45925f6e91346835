using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor for Application
	/// </summary>
	public class AlfaApplicationDescriptor: AlfaObjDescriptor 
	{
		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aGrid">PropertyGrid where this descriptor is used</param>
		/// <param name="aView">XMMLTreeNode containing associated XMML object</param>
		public AlfaApplicationDescriptor(IAlfaPropertyGrid aGrid, AlfaAppDef aView): base(aGrid, aView, "Briritor Application", "ZendeLin.AlfaApplicationTemplate,ZendeLin") {}
		#endregion constructors

		#region overrides	

		/// <summary>
		/// Assembly class
		/// </summary>
		protected override string GetAssemblyClass()
		{
			return ((AlfaAppDef)baseObject).AssemblyClass;
		}

		/// <summary>
		/// Assembly name
		/// </summary>
		protected override string GetAssemblyName()
		{
			return ((AlfaAppDef)baseObject).AssemblyName;
		}

		/// <summary>
		/// Checks the validity of the member. If valid (md.canChangeAndExtraValidation == true), really changes the value.
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		/// <param name="aVal">New value of the member</param>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name=="Name")
			{	
				CheckAppName(md, (string)aVal);
			}
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Checks the validity of an application's name
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for name</see></param>
		/// <param name="aName">Application Name</param>
		/// <exception cref="ArgumentException">When it is another application with the same name</exception>
		public void CheckAppName(AlfaMemberDescriptor md, string aName)
		{
			// A name already used by this same application is allowed, so saving an unchanged name
			// does not throw.
			AlfaAppDef app = grid.ModelSource.ViewManager.Applications.FindByName(aName);
			if (app == null)
				return;
			if (app != md.Owner.BaseObject)
				throw new ArgumentException(Tr.Translate("An application with the same name already exists."), Tr.Translate("Name"));
			MMDesignUtils.CheckName(aName, false, 128);
		}
		
		/// <summary>
		/// Returns the right icon according to instance named anIcon
		/// </summary>
		/// <param name="anIconName">Icon Name</param>
		public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
		{
			return GetDefaultIcon(anIconName);
		}
		
		/// <summary>
		/// True when it has a collection editor
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// Style is listed both as having a collection and as exclusive, so it shows only a
			// drop-down of the style names plus the empty entry.
			if(md.Name == "Style")
				return true;
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// For members with collection, this determines it it's non editable (only a ComboBoxList is visible)
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name=="Style")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// For members with a combo box: gets the values to be shown
		/// </summary>
		///<param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for which you want to get the list of values</see></param>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name=="Style")
			{
				AlfaViewManager vm=grid.ModelSource.ViewManager;
				AlfaStrArray saa=new AlfaStrArray(vm.Styles.Count);
				for (int i=0; i<vm.Styles.Count; i++)
					saa.Add(vm.Styles[i].Name);
				// The empty entry is inserted after the style names are filled, so it always sits
				// at the top and lets the user clear the style. With styles "A" and "B" the list
				// becomes "", "A", "B".
				saa.Insert(0, "");
				return new StandardValuesCollection(saa);
			}
			return base.GetMemberCollection(md);
		}
		
		/// <summary>
		/// Gets objects for the corresponding collection editor
		/// </summary>
		///<param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		///<param name="attrArray">Current values for this collection</param>
		/// <returns>List of current + available objects for this Xmml object</returns>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaAppDef app=(AlfaAppDef)BaseObject;
			if(pd.Name=="Explorers")
				return app.Explorers;
			if (pd.Name=="BaseClasses")
			{
				AlfaStrArray validBase=new AlfaStrArray();
				// Current base classes are appended to attrArray, which the caller passes in and
				// reads after the call, while the returned list holds only the candidates the
				// editor offers.
				for (int i=0; i<app.BaseClasses.Count; i++)
					attrArray.Add(app.BaseClasses[i]);
				
				for (int i=0; i<grid.ModelSource.Classes.Count; i++)
				{
					// Classes that have SYSTEMCLASS as a parent never appear as candidates, so the
					// editor offers only model classes defined by the user.
					if (!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
						validBase.Add(grid.ModelSource.Classes[i].Name);
				}
				// Candidates are sorted by name for the picker, and attrArray keeps the order
				// stored on the application.
				validBase.Sort();
				return validBase;
			}
			return new AlfaStrArray();
		}

		/// <summary>
		/// Sets the list of objects from the corresponding collection editor
		/// </summary>
		/// <param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		/// <param name="resArray">List of new selected objects</param>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            AlfaAppDef app = (AlfaAppDef)BaseObject;
            if (pd.Name == "Explorers")
            {
                AlfaStrArray arr = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; i++)
                    arr.Add((string)resArray[i]);
                return arr;
            }
            if (pd.Name == "BaseClasses")
            {
                AlfaStrArray arr = new AlfaStrArray();
                // The editor result is copied into a new array, so the returned value does not
                // share storage with resArray.
                arr.Set(resArray);
                return arr;
            }
            return null;
		}
		#endregion overrides
	}
	//--------------------------------------------------------------
	/// <summary>
	/// Descriptor for TorlafenExplorerDef
	/// </summary>
	public class AlfaExplorerDescriptor: AlfaObjDescriptor 
	{
		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aGrid">PropertyGrid where this descriptor is used</param>
		/// <param name="aView">XMMLTreeNode containing associated XMML object</param>
		public AlfaExplorerDescriptor(IAlfaPropertyGrid aGrid, AlfaExplorerDef  aView): base(aGrid, aView, "Briritor Explorer", "ZendeLin.AlfaExplorerTemplate,ZendeLin") {}
		#endregion constructors

		#region overrides	
		/// <summary>
		/// Assembly class
		/// </summary>
		protected override string GetAssemblyClass()
		{
			return ((AlfaExplorerDef)baseObject).AssemblyClass;
		}

		/// <summary>
		/// Assembly name
		/// </summary>
		protected override string GetAssemblyName()
		{
			return ((AlfaExplorerDef)baseObject).AssemblyName;
		}

		/// <summary>
		/// Checks the validity of the member. If valid (md.canChangeAndExtraValidation == true), really changes the value.
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		/// <param name="aVal">New value of the member</param>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name=="Name")
			{	
				CheckExplorerName(md, (string)aVal);
			}
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Checks the validity of an explorer's name
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for name</see></param>
		/// <param name="aName">Explorer Name</param>
		/// <exception cref="ArgumentException">When it is another explorer with the same name</exception>
		public void CheckExplorerName(AlfaMemberDescriptor md, string aName)
		{
			// Format and length, up to 128 characters, are checked before the duplicate search, so
			// a malformed name fails here even when no other explorer uses it.
			MMDesignUtils.CheckName(aName, false, 128);
			AlfaExplorerDef explr = grid.ModelSource.ViewManager.Explorers.FindByName(aName);
			if (explr == null)
				return;
			// A match that is the edited explorer itself is accepted, so renaming it to its
			// current name passes.
			if (explr != md.Owner.BaseObject)
				throw new ArgumentException(Tr.Translate("An explorer with the same name already exists."), Tr.Translate("Name"));
		}

		/// <summary>
		/// True when it has a collection editor
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "SearchView")
				return true;
			if (md.Name== "ContextClass")
				return true;
			if (md.Name == "Style")
				return true;
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// For members with collection, this determines it it's non editable (only a ComboBoxList is visible)
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name=="SearchView")
				return true;

			if (md.Name=="ContextClass")
				return true;

			if (md.Name == "Style")
				return true;

			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// For members with a combo box: gets the values to be shown
		/// </summary>
		///<param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for which you want to get the list of values</see></param>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name=="SearchView")
			{
				AlfaViewManager vm=grid.ModelSource.ViewManager;
				AlfaStrArray saa=new AlfaStrArray(vm.Views.Count);
				for(int i=0; i<vm.Views.Count; i++)
					saa.Add(vm.Views[i].Name);
				// The search view list has no empty entry, and the member is exclusive, so the
				// user can only pick an existing view.
				return new StandardValuesCollection(saa);
			}
			
			if(md.Name=="ContextClass")
			{
				AlfaStrArray saa=new AlfaStrArray();
				for (int i=0; i<grid.ModelSource.Classes.Count; i++)
				{
					if (!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
						saa.Add(grid.ModelSource.Classes[i].Name);
				}
				saa.Sort();
				// The empty entry is added after sorting so it stays first and not wherever ""
				// would sort. It lets the user clear the context class.
				saa.Insert(0, "");
				return new StandardValuesCollection(saa);
			}

			if (md.Name=="Style")
			{
				AlfaViewManager vm=grid.ModelSource.ViewManager;
				AlfaStrArray saa=new AlfaStrArray(vm.Styles.Count);
				for (int i=0; i<vm.Styles.Count; i++)
					saa.Add(vm.Styles[i].Name);
				saa.Insert(0, "");
				return new StandardValuesCollection(saa);
			}

			return base.GetMemberCollection(md);
		}
		
		/// <summary>
		/// Gets objects for the corresponding collection editor
		/// </summary>
		///<param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		///<param name="attrArray">Current values for this collection</param>
		/// <returns>List of current + available objects for this Xmml object</returns>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaExplorerDef explorer=(AlfaExplorerDef)BaseObject;
			if (pd.Name=="BaseClasses")
			{
				AlfaStrArray validBase=new AlfaStrArray();
				for (int i=0; i<explorer.BaseClasses.Count; i++)
					attrArray.Add(explorer.BaseClasses[i]);
				
				for (int i=0; i<grid.ModelSource.Classes.Count; i++)
				{
					if (!grid.ModelSource.Classes[i].HasParent("SYSTEMCLASS"))
						validBase.Add(grid.ModelSource.Classes[i].Name);
				}
				validBase.Sort();
				return validBase;
			}
			return new AlfaStrArray();
		}

		/// <summary>
		/// Sets the list of objects from the corresponding collection editor
		/// </summary>
		/// <param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		/// <param name="resArray">List of new selected objects</param>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			if (pd.Name=="BaseClasses")
			{
				AlfaStrArray arr=new AlfaStrArray();
				arr.Set(resArray);
				return arr;
			}
			return null;
		}
		#endregion overrides
	}
	//--------------------------------------------------------------

	/// <summary>
	/// Descriptor for TorlafenExplNodeDef
	/// </summary>
	public class AlfaExplNodeDescriptor: AlfaObjDescriptor 
	{
		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aGrid">PropertyGrid where this descriptor is used</param>
		/// <param name="aView">XMMLTreeNode containing associated XMML object</param>
		public AlfaExplNodeDescriptor(IAlfaPropertyGrid aGrid, AlfaExplNodeDef  aView): base(aGrid, aView, "Briritor Explorer", "ZendeLin.AlfaExplNodeTemplate,ZendeLin") {}
		#endregion constructors

		#region overrides	
		/// <summary>
		/// Assembly class
		/// </summary>
		protected override string GetAssemblyClass()
		{
			// Node assembly data comes from the owning explorer, so a node has no assembly class
			// or name of its own and needs a non-null Explorer.
			return ((AlfaExplNodeDef)baseObject).Explorer.AssemblyClass;
		}

		/// <summary>
		/// Assembly name
		/// </summary>
		protected override string GetAssemblyName()
		{
			return ((AlfaExplNodeDef)baseObject).Explorer.AssemblyName;
		}


		/// <summary>
		/// Returns the right icon according to instance named anIcon
		/// </summary>
		/// <param name="anIconName">Icon Name</param>
		public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
		{
			return GetDefaultIcon(anIconName);
		}

		/// <summary>
		/// Checks the validity of the member. If valid (md.canChangeAndExtraValidation == true), really changes the value.
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		/// <param name="aVal">New value of the member</param>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name=="ClassName")
			{	
				// The class name goes through an empty hook, so every value reaches
				// base.ChangeMember unchanged.
				CheckExplNodeName(md, (string)aVal); 
			}
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Hook for checking the class name of an explorer node; every name is accepted
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for class name</see></param>
		/// <param name="aClassName">Class Name</param>
		public void CheckExplNodeName(AlfaMemberDescriptor md, string aClassName)
		{
		}

		/// <summary>
		/// Gets objects for the corresponding collection editor
		/// </summary>
		///<param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		///<param name="attrArray">Current values for this collection</param>
		/// <returns>List of current + available objects for this Xmml object</returns>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			if (pd.Name=="ImageProperties")
			{
				AlfaExplNodeDef explnode = (AlfaExplNodeDef)BaseObject;
				// If the node's class cannot be found, an empty candidate list is returned and
				// attrArray is left as passed, so the editor shows no current values either.
				AlfaClass lclass=ms.FindClassByName(explnode.ClassName);
				if (lclass==null)
					return new AlfaStrArray();

				AlfaStrArray al=new AlfaStrArray();
				// ImageProperties is stored as one comma-separated string and split here into the
				// current values.
				al.Set(explnode.ImageProperties, ',');
				for (int i=0; i<al.Count; i++)
					attrArray.Add(al[i]);

				AlfaStrArray saa=new AlfaStrArray();
				AlfaPropertyArray pa=lclass.GlobalProperties;
				for (int i=0; i<pa.Count; i++)
				{
					// Image properties must be simple and not text properties.
					if (pa[i].IsSimple() && !pa[i].IsText())
						saa.Add(pa[i].Name);
				}
				return saa;
			}
			if (pd.Name=="PreviewProperties")
			{
				AlfaExplNodeDef explnode = (AlfaExplNodeDef)BaseObject;
				AlfaClass lclass=ms.FindClassByName(explnode.ClassName);
				if (lclass==null)
					return new AlfaStrArray();

				AlfaStrArray al=new AlfaStrArray();
				al.Set(explnode.PreviewProperties, ',');
				for (int i=0; i<al.Count; i++)
					attrArray.Add(al[i]);

				AlfaStrArray saa=new AlfaStrArray();
				AlfaPropertyArray pa=lclass.GlobalProperties;
				for (int i=0; i<pa.Count; i++)
				{
					// Preview properties accept any simple property, text properties included.
					if (pa[i].IsSimple())
						saa.Add(pa[i].Name);
				}
				return saa;
			}
			if (pd.Name == "ChildProperties")
			{
				AlfaExplNodeDef explnode = (AlfaExplNodeDef)BaseObject;
				AlfaClass lclass=ms.FindClassByName(explnode.ClassName);
				if (lclass==null)
					return new AlfaStrArray();

				AlfaStrArray al=new AlfaStrArray();
				al.Set(explnode.ChildProperties, ',');
				for (int i=0; i<al.Count; i++)
					attrArray.Add(al[i]);

				AlfaStrArray saa=new AlfaStrArray();
				AlfaPropertyArray pa=lclass.GlobalProperties;
				for (int i=0; i<pa.Count; i++)
				{
					// Child properties accept only reference properties.
					if (pa[i].IsReference())
						saa.Add(pa[i].Name);
				}
				return saa;
			}
			return new AlfaStrArray();
		}

		/// <summary>
		/// Sets the list of objects from the corresponding collection editor
		/// </summary>
		/// <param name="pd"><see cref="TorlafenObjPropDescriptor">Object Member Descriptor</see></param>
		/// <param name="resArray">List of new selected objects</param>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			if (pd.Name == "ImageProperties" || pd.Name == "PreviewProperties" || pd.Name == "ChildProperties")
			{
				AlfaExplNodeDef explnode = (AlfaExplNodeDef)BaseObject;
				// Selections are joined back into the comma-separated form the split above reads.
				// For "A", "B" and "C" the result is "A,B,C", and an empty selection gives "".
				string s = "";
				for (int i=0; i<resArray.Count; i++)
				{
					if (i>0)
						s += ",";
					s += (string)resArray[i];
				}
				return s;
			}
			return null;
		}

		/// <summary>
		/// True when it has a collection editor
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "EditView")
				return true;
			if(md.Name == "ShowView")
				return true;
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// For members with collection, this determines it it's non editable (only a ComboBoxList is visible)
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name=="EditView")
				return true;
			// ShowView is not exclusive, so besides the object profile names the user may type a
			// free value.
			if(md.Name=="ShowView")
				return false;
			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// For members with a combo box: gets the values to be shown
		/// </summary>
		///<param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor for which you want to get the list of values</see></param>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name=="EditView")
			{
				AlfaViewManager vm=grid.ModelSource.ViewManager;
				AlfaStrArray saa=new AlfaStrArray(vm.EditViews.Count);
				for(int i=0; i<vm.EditViews.Count; i++)
					saa.Add(vm.EditViews[i].Name);
				return new StandardValuesCollection(saa);
			}
			if(md.Name=="ShowView")
				return new StandardValuesCollection(grid.ModelSource.ViewManager.GetXmlObjectsByGroup("ObjectProfiles"));

			return base.GetMemberCollection(md);
		}
		#endregion overrides
	}
	//--------------------------------------------------------------
	/// <summary>
	/// Descriptor for view schemes
	/// </summary>
	public class AlfaViewSchemeDescriptor: AlfaObjDescriptor 
	{
		#region attributes
		/// <summary>
		/// View Manager
		/// </summary>
		private AlfaViewManager vm;
		#endregion attributes

		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aGrid">PropertyGrid where this descriptor is used</param>
		/// <param name="aDef">XMML Object</param>
		public AlfaViewSchemeDescriptor(IAlfaPropertyGrid aGrid, AlfaViewScheme aDef): base(aGrid, aDef, "Briritor Class Settings", "ZendeLin.AlfaViewSchemeTemplate,ZendeLin")
		{
			// The view manager is cached when the descriptor is built, so later view lists are
			// read through this reference.
			this.vm=ms.ViewManager;
		}
		#endregion constructors

		#region overrides
		/// <summary>
		/// Checks the validity of the member. If valid (md.canChangeAndExtraValidation == true), really changes the value.
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		/// <param name="aVal">New value of the member</param>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name.Equals("Name"))
			{
				// The uniqueness check runs before the format check, so a duplicate name is
				// reported first. The scheme being edited is passed so that its own current name
				// is not treated as a duplicate.
				if(!MMDesignUtils.CheckNameUniqueness(aVal as string, baseObject as AlfaViewScheme, ms.ViewManager.ViewSchemes))
					throw new ArgumentException(Tr.Translate("A View Scheme with the same name already exists"));
				MMDesignUtils.CheckName(aVal as string, false);
			}
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Gets objects for the corresponding collection editor
		/// </summary>
		///<param name="pd">Object Member Descriptor</param>
		///<param name="attrArray">List of current objects for this collection</param>
		/// <returns>List of current + available objects for this Xmml object</returns>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaViewScheme def=(AlfaViewScheme)baseObject;
			if (pd.Name=="ExcludedViews") 
			{
				// Current excluded views go into attrArray, and every view in the manager is
				// offered as a candidate, unsorted and in manager order.
				for (int i=0; i<def.ExcludedViews.Count; i++)
					attrArray.Add(def.ExcludedViews[i]);
				AlfaStrArray availViews = new AlfaStrArray();
				for (int i = 0; i < vm.Views.Count; i++)
				{
					AlfaViewDef viewDef = vm.Views[i];
					availViews.Add(viewDef.Name);
				}
				return availViews;
			}
			return new AlfaStrArray();
		}

		/// <summary>
		/// Sets the list of objects from the corresponding collection editor
		/// </summary>
		/// <param name="pd">Object Member Descriptor</param>
		/// <param name="resArray">List of new selected objects</param>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			AlfaViewScheme def=(AlfaViewScheme)baseObject;
			if (pd.Name=="ExcludedViews")
			{
				AlfaStrArray arr=new AlfaStrArray();
				for (int i=0; i<resArray.Count; i++)
					arr.Add(resArray[i] as String);
				return arr;
			}
			// Unknown properties give an empty array here, while the other descriptors return
			// null.
			return new AlfaStrArray();
		}
		#endregion overrides
	}
	//--------------------------------------------------------------
	/// <summary>
	/// Descriptor for TorlafenSelectorDef.
	/// </summary>
	public class AlfaSelectorDefDescriptor : AlfaObjDescriptor 
	{
		///<summary>
		///Constructor
		///</summary>
		///<param name="aGrid"> parent's propertyGrid </param>
		///<param name="aDef">TorlafenSelectorDef to be shown in the PropertyGrid</param>
		public AlfaSelectorDefDescriptor(IAlfaPropertyGrid aGrid, AlfaSelectorDef aDef):base(aGrid, aDef, "Briritor Selector", "ZendeLin.AlfaSelectorDefTemplate,ZendeLin")
		{
		}

		#region overrides
	
		/// <summary>
		/// Checks the validity of the member. If valid (md.canChangeAndExtraValidation == true), really changes the value.
		/// </summary>
		/// <param name="md"><see cref="TorlafenMemberDescriptor">Member Descriptor</see></param>
		/// <param name="aVal">New value of the member</param>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Protected accessibility is refused for selectors before any other check, and aVal
			// must then be a TorlafenAccessibility value or the cast throws.
			if(md.Name == "Accessibility" && (AlfaAccessibility)aVal == AlfaAccessibility.Protected)
				throw new Exception(Tr.Translate("Selector cannot be set to protected"));

			if(md.Name == "Name")
			{
				string sName = (string)aVal;
				if(!MMDesignUtils.CheckNameUniqueness(sName, baseObject as AlfaSelectorDef, ms.ViewManager.Selectors))
					throw new ArgumentException(Tr.Translate("A Selector with the same name already exists"));
				// The colon is rejected before the general name check, so a name with ':' fails
				// with this message even when CheckName would also reject it.
				if (sName.Contains(":"))
					throw new Exception(Tr.Translate("Name may not contain ':'"));
				// Selector names are limited to 128 characters.
				MMDesignUtils.CheckName(sName, false, 128);
			}
			return base.ChangeMember(md, aVal);
		}
		/// <summary>
		/// Gets objects for the collection editor
		/// </summary>
		///<param name="pd"> Descriptor for this xmml object</param>
		///<param name="attrArray"> List of current objects for this collection</param>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaSelectorDef def=(AlfaSelectorDef)baseObject;
			if (pd.Name == "IncludedSelectors") 
			{
				AlfaViewManager vm=grid.ModelSource.ViewManager;
				// The included selectors are appended to attrArray as the current values.
				attrArray.AddRange(def.IncludedSelectors);
				AlfaStrArray saa=new AlfaStrArray();
				for (int i = 0; i < vm.Selectors.Count; i++)
				{
					AlfaSelectorDef selDef = vm.Selectors[i];

					// The selector being edited is skipped so it cannot include itself. The match
					// is by name.
					if (selDef.Name == def.Name)
						continue;

					// Outside design mode, only visible selectors are offered. In design mode
					// every selector except this one is listed.
					if (IsDesign || selDef.Visibility == Visibility.Visible)
						saa.Add(selDef.Name);
				}
				saa.Sort();
				return saa;
			}
			return new AlfaStrArray();
		}

		/// <summary>
		/// Sets objects from the collection editor
		/// </summary>
		///<param name="pd"> Descriptor for this xmml object</param>
		///<param name="resArray">List of new selections</param>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			if(pd.Name == "IncludedSelectors")
			{
				AlfaStrArray arr=new AlfaStrArray();
				((IList)arr).AddRange(resArray);
				return arr;
			}

			return null;
		}

		/// <summary>
		/// Checks member value is valid
		/// </summary>
		/// <param name="md">pass a valid <see cref="TorlafenMemberDescriptor"/></param>
		/// <param name="aVal">value of member</param>
		public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
		{
			// Base validation runs first, so the SQL check only sees values the base already
			// accepted.
			base.ValidateMember(md, aVal);

			// The lookahead query is checked as SQL against the model source, and aVal must be a
			// string for this member.
			if (md.Name == "LookaheadQuery")
				AlfaSql.CheckSql(ms, (string)aVal, false); 
		}
		#endregion overrides
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Descriptor for TorlafenSelectorClassEntry.
	/// </summary>
	public class AlfaSelectorClassEntryDescriptor : AlfaObjDescriptor 
	{
		///<summary>
		///Constructor
		///</summary>
		///<param name="aGrid"> parent's propertyGrid </param>
		///<param name="aDef">The <see cref="TorlafenSelectorDef"/> containing this class entry</param>
		///<param name="anEntry">The class entry</param>
		public AlfaSelectorClassEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaSelectorDef aDef, AlfaSelectorClassEntry anEntry):base(aGrid, anEntry, "Briritor Selector Class Entry", "ZendeLin.AlfaSelectorClassEntryTemplate,ZendeLin", false, aDef)
		{
		}
	}
	//--------------------------------------------------------------
	/// <summary>
	/// Descriptor for class views
	/// </summary>
	public class AlfaViewSimpleDescriptor : AlfaObjDescriptor 
	{

		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aGrid">PropertyGrid where this descriptor is used</param>
		/// <param name="aView">XMML Object</param>
		public AlfaViewSimpleDescriptor (IAlfaPropertyGrid aGrid, AlfaViewDef aView): base(aGrid, aView, "Briritor Class View", "ZendeLin.AlfaViewSimpleTemplate,ZendeLin") {}
		#endregion constructors
	}
}
