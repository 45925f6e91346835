/*
 * Lets a property grid edit a presentation item definition tied to a model class by ClassName.
 * ImageProperties and PreviewProperties are stored as comma-separated strings.
 * GetObjectsForCollectionEditor splits the stored string into the caller's attrArray and returns
 * the class properties that may be picked. SetObjectsFromCollectionEditor joins the result back
 * into a string. EditView, WizardView and Preview get lists of values drawn from the view manager.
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
	/// Summary description for AlfaPresentationItemDescriptor.
	/// </summary>
	public class AlfaPresentationItemDescriptor : AlfaObjDescriptor
	{
		public AlfaPresentationItemDescriptor( IAlfaPropertyGrid aGrid, AlfaPresentationItemDef aView, bool bAdvancedModeSupport)
			:base( aGrid, aView, "Briritor Presentation Item", "ZendeLin.AlfaPresentationItemTemplate,ZendeLin", bAdvancedModeSupport)
		{
		}

		public AlfaPresentationItemDescriptor( IAlfaPropertyGrid aGrid, AlfaPresentationItemDef aView, bool bShowEventsInDesignLihts, IAlfaDesignLightInfo aParent)
			: base(aGrid, aView, "Briritor Presentation Item", "ZendeLin.AlfaPresentationItemTemplate,ZendeLin", bShowEventsInDesignLihts, aParent)
		{
		}

		public override AlfaIcon GetIconForValue( string anIconName, AlfaObjPropDescriptor pd)
		{
			// The property descriptor is ignored; every icon name resolves through the default
			// icon lookup.
			return GetDefaultIcon( anIconName);
		}

		public override IList GetObjectsForCollectionEditor( AlfaObjPropDescriptor pd, IList attrArray)
		{
			// If the item's class is unknown, an empty candidate list is returned and attrArray is
			// left unchanged.
			if( pd.Name.Equals( "ImageProperties"))
			{
				AlfaPresentationItemDef vd = (AlfaPresentationItemDef)this.BaseObject;
				AlfaClass alafClass = ms.FindClassByName( vd.ClassName);
				if( alafClass == null)
					return new AlfaStrArray();

				AlfaStrArray sa = new AlfaStrArray();
				if( pd.Name.Equals( "ImageProperties"))
                {
                    // The stored value is split on commas. For example, "Photo,Thumb" adds "Photo"
                    // and "Thumb" to attrArray as the current selection.
                    sa.Set( vd.ImageProperties, ',');
                }

				for( int i=0; i<sa.Count; i++)
				{
					attrArray.Add( sa[i]);
				}

				AlfaStrArray res = new AlfaStrArray();
				AlfaPropertyArray progSet = alafClass.GlobalProperties;
				for( int j=0; j<progSet.Count; j++)
				{
					// Image candidates are the class's global properties for which IsSimple is
					// true and IsText is false.
					if( !progSet[j].IsSimple())
						continue;
                    if( !progSet[j].IsText())
					    res.Add( progSet[j].Name);
				}
				return res;
			}
            // This follows the ImageProperties branch, except that text properties are also
            // candidates here.
            if (pd.Name.Equals("PreviewProperties"))
            {
                AlfaPresentationItemDef vd = (AlfaPresentationItemDef)this.BaseObject;
                AlfaClass alafClass = ms.FindClassByName(vd.ClassName);
                if (alafClass == null)
                    return new AlfaStrArray();
                AlfaStrArray sa = new AlfaStrArray();
                if (pd.Name.Equals("PreviewProperties"))
                {
                    sa.Set(vd.PreviewProperties, ',');
                }
                for (int i = 0; i < sa.Count; i++)
                {
                    attrArray.Add(sa[i]);
                }
                AlfaStrArray res = new AlfaStrArray();
                AlfaPropertyArray progSet = alafClass.GlobalProperties;
                for (int j = 0; j < progSet.Count; j++)
                {
                    if (!progSet[j].IsSimple() )
                        continue;
                    res.Add(progSet[j].Name);
                }
                return res;
            }   
            return new AlfaStrArray();  // empty
		}

		/*
         * Transfer back data from attribute editor window to property grid
         */
		public override object SetObjectsFromCollectionEditor( AlfaObjPropDescriptor pd, IList resArray)
		{
			// Joins the entries with commas and puts no separator before the first, so ["A","B"]
			// gives "A,B" and an empty list gives "". Other properties return null.
			if( pd.Name == "ImageProperties" || pd.Name == "PreviewProperties")
			{
				string res = "";
				for( int i=0; i<resArray.Count; i++)
				{
					if( i>0)
						res +=",";
					res += (string) resArray[i];
				}
				return res;
			}
			return null;
		}

		/*
         * Specify members that support a collection editor
         */
		public override bool HasMemberCollection( AlfaMemberDescriptor md)
		{
			if( md.Name == "EditView")
				return true;
			if( md.Name == "WizardView")
				return true;
			if( md.Name == "Preview")
				return true;
			return base.HasMemberCollection( md);
		}

		/*
         * Specify members that support a collection editor
         */
		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md)
		{
			// EditView and WizardView are exclusive; Preview is not.
			if( md.Name == "EditView")
				return true;
			if( md.Name == "WizardView")
				return true;
			if( md.Name == "Preview")
				return false;
			return base.IsMemberCollectionExclusive( md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md)
		{
			if( md.Name == "EditView")
			{
				// Every edit view name, in the view manager's order, with no empty entry.
				AlfaViewDefArray views = (AlfaViewDefArray)grid.ModelSource.ViewManager.EditViews;
				AlfaStrArray sa = new AlfaStrArray();
				for( int i=0; i<views.Count; i++)
				{
					sa.Add( views[i].Name);
				}
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( sa);
			}

			if( md.Name == "WizardView")
			{
				AlfaPresentationItemDef ivd = (AlfaPresentationItemDef)this.BaseObject;
				AlfaViewManager viewManager = grid.ModelSource.ViewManager;
				AlfaStrArray res = new AlfaStrArray();
				// A wizard is listed when the item's class is unknown, when the wizard has no
				// ClassName, or when HasParent on the item's class accepts the wizard's class. An
				// empty entry is then put at index 0.
				AlfaClass alafClass = grid.ModelSource.FindClassByName( ivd.ClassName);
				for( int i=0; i<viewManager.Wizards.Count; i++)
				{
					if( alafClass == null || viewManager.Wizards[i].ClassName == ""  ||  alafClass.HasParent( viewManager.Wizards[i].ClassName))
					{
						res.Add( viewManager.Wizards[i].Name);
					}
				}
				res.AddAt( "", 0);
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( res);
			}
			if( md.Name == "Preview")
			{
				// Preview choices are the view manager's XML objects in the "ObjectProfiles"
				// group.
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( grid.ModelSource.ViewManager.GetXmlObjectsByGroup( "ObjectProfiles"));
			}
			return base.GetMemberCollection( md);
		}
	}
}
