/*
 * Lets a property grid edit a presentation definition. The object being edited is always read by
 * casting baseObject or BaseObject to AlfaPresentationDef, and the model's view manager is reached
 * through grid.ModelSource. ChangeMember checks a new Name before handing the change to the base
 * class. The HasMemberCollection, IsMemberCollectionExclusive and GetMemberCollection overrides
 * work as a set: the first marks which members get a list of values, the second sets whether each
 * list is exclusive, and the third builds the list. ButtonNames goes to the collection editor and
 * comes back as a string array. TechInfo is edited through a nested descriptor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Summary description for AlfaPresentationDescriptor.
	/// </summary>
	public class AlfaPresentationDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Both constructors give the base the same caption and template type string; they differ
		/// only in the flags and optional parent they pass on.
		/// </summary>
		public AlfaPresentationDescriptor( IAlfaPropertyGrid aGrid, AlfaPresentationDef aView, bool bAdvacendModeSupport)
			:base( aGrid, aView, "Briritor Presentation", "ZendeLin.AlfaPresentationTemplate,ZendeLin", bAdvacendModeSupport)
		{
		}

		public AlfaPresentationDescriptor( IAlfaPropertyGrid aGrid, AlfaPresentationDef aView, bool bShowEventsInDesignLihts, IAlfaDesignLightInfo aParent)
			: base(aGrid, aView, "Briritor Presentation", "ZendeLin.AlfaPresentationTemplate,ZendeLin", bShowEventsInDesignLihts, aParent)
		{
		}

		protected override string GetAssemblyClass()
		{
			return ((AlfaPresentationDef)this.baseObject).AssemblyClass;
		}

		protected override string GetAssemblyName()
		{
			return ((AlfaPresentationDef)this.baseObject).AssemblyName;
		}

		/*
         * Automatically called by AlfaPropertyGrid to validate user values
         */
		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal)
		{
			// Only a Name edit is checked here. If CheckPresentationName throws, base.ChangeMember
			// is never reached and the value is not applied.
			if( md.Name == "Name")
				CheckPresentationName( md, (string)aVal);
			return base.ChangeMember( md, aVal);
		}

		/// <summary>
		/// There are three outcomes. No presentation has the name: only the general name check
		/// runs. The match is the object being edited: the same check runs, so keeping the current
		/// name passes. The match is another presentation: ArgumentException.
		/// </summary>
		public void CheckPresentationName( AlfaMemberDescriptor md, string aName)
		{
			AlfaPresentationDef presViewDef = grid.ModelSource.ViewManager.Presentations.FindByName( aName); 
			if( presViewDef == null)
			{
				MMDesignUtils.CheckName( aName, false, 128);
				return;
			}
			// This is a reference comparison against the owner of the edited member, not a
			// comparison of names.
			if( presViewDef != ((AlfaObjPropDescriptor)md).Owner.BaseObject)
			{
				throw new ArgumentException( Tr.Translate( "A presentation object with the same name already exists."), Tr.Translate( "Name"));
			}
			MMDesignUtils.CheckName( aName, false, 128);
		}

		public override IList GetObjectsForCollectionEditor( AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaPresentationDef aView = (AlfaPresentationDef)this.BaseObject;
			// Only ButtonNames has collection-editor data; every other property gets a new empty
			// array.
			if( pd.Name == "ButtonNames")
			{
				return aView.ButtonNames;
			}
			return new AlfaStrArray(); // empty
		}

		/*
         * Transfer back data from attribute editor window to property grid
         */
		public override object SetObjectsFromCollectionEditor( AlfaObjPropDescriptor pd, IList resArray)
		{
			AlfaPresentationDef aView = (AlfaPresentationDef)this.BaseObject;
			if( pd.Name == "ButtonNames")
			{
				// A new array is built from the edited list. Each element is cast to string, so a
				// non-string element throws InvalidCastException. Properties other than
				// ButtonNames return null.
				AlfaStrArray sa = new AlfaStrArray();
				for( int i=0; i<resArray.Count; i++)
				{
					sa.Add( (string) resArray[i]);
				}
				return sa;
			}
			return null;
		}

		/*
         * Specify members that support a collection editor
         */
		public override bool HasMemberCollection( AlfaMemberDescriptor md)
		{
			// Six members get a list of values; any other member is decided by the base class.
			if( md.Name == "Group")
				return true;
			if( md.Name == "Style")
				return true;
			if( md.Name == "DoubleClickAction")
				return true;
			if( md.Name == "ClickNavigationAction")
				return true;
			if( md.Name == "Profile")
				return true;
			if( md.Name == "SubType")
				return true;
			return base.HasMemberCollection( md);
		}

		/*
         * Specify members that support a collection editor
         */
		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md)
		{
			if( md.Name == "Group")
				return false;
			// Of the six members, only Style is marked exclusive.
			if( md.Name == "Style")
				return true;
			if( md.Name == "DoubleClickAction")
				return false;
			if( md.Name == "ClickNavigationAction")
				return false;
			if( md.Name == "Profile")
				return false;
			if( md.Name == "SubType")
				return false;
			return base.IsMemberCollectionExclusive( md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md)
		{
			if( md.Name == "Group")
			{
				// The existing presentation groups, with an empty entry placed first.
				AlfaStrArray names = grid.ModelSource.ViewManager.GetPresentationGroups();
				names.Insert( 0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( names);
			}

			if( md.Name == "Style")
			{
				AlfaViewManager viewManager = grid.ModelSource.ViewManager;
				// The capacity is set to the style count. The names keep the view manager's order
				// and get an empty first entry.
				AlfaStrArray sa = new AlfaStrArray( viewManager.Styles.Count);
				for( int i=0; i<viewManager.Styles.Count; i++)
				{
					sa.Add( viewManager.Styles[i].Name);
				}
				sa.Insert( 0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( sa);
			}
			if( md.Name == "SubType")
			{
				// SubType offers just two fixed choices: empty or "Profile".
				AlfaStrArray sa = new AlfaStrArray( 2);
				sa.Add( "");
				sa.Add( "Profile");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( sa);
			}
			// A button with menu items adds only its item names, not its own name. For example,
			// "Save" with no items and "More" with items "A" and "B", with HasEditButton set,
			// gives A, B, Edit, Save after sorting. No empty entry is added.
			if( md.Name == "DoubleClickAction" || md.Name == "ClickNavigationAction")
			{
				AlfaButtonArray buttons = ((AlfaPresentationDef)this.baseObject).Buttons;
				AlfaStrArray sArray = new AlfaStrArray();
				for( int j=0; j<buttons.Count; j++)
				{
					AlfaButton but = buttons[j];
					if( but.MenuItems == null || buttons[j].MenuItems.Count == 0)
					{
						sArray.Add( but.Name);
					}
					else
					{
						for( int k=0; k<but.MenuItems.Count; k++)
						{
							sArray.Add( but.MenuItems[k].Name);
						}
					}
				}
				if( ((AlfaPresentationDef)this.baseObject).HasEditButton)
				{
					sArray.Add( "Edit");
				}
				if( ((AlfaPresentationDef)this.baseObject).HasShowButton)
				{
					sArray.Add( "Show");
				}
				if( ((AlfaPresentationDef)this.baseObject).HasNavigateButton)
				{
					sArray.Add( "Navigate");
				}
			
				sArray.Sort();
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( sArray);
			}
			return base.GetMemberCollection( md);
		}

		/*
        * Allow editing of the technical information inside the same window
        */
		public override AlfaObjDescriptor GetNextDescriptor( AlfaDMemberAttribute attr)
		{
			// Only the TechInfo getter opens a nested descriptor; any other attribute returns
			// null. Deletion is allowed only when the presentation has no OwnerTag.
			if( attr.Getter == "TechInfo")
			{
				AlfaPresentationDef viewDef = this.baseObject as AlfaPresentationDef;
				bool bCanDelete = viewDef.OwnerTag == null;
				return new IxviDexInfoDescriptor( grid, viewDef.TechInfo, bCanDelete, false); // techInfoSupport
			}
			return null;
		}
	}
}
