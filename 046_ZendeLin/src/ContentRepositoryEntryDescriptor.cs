/*
 * Lets a property grid edit one entry of a content-repository view, scoped by the class settings
 * it was created with. The constructor hides all members except Name, Caption, Type,
 * TargetContentArea and TargetContentPage, and makes Name read-only. The page choices depend on
 * the area choice: the TargetContentPage list is built from the entries of the selected area.
 * Clearing the area also clears the page.
 */
using System;
using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Summary description for ContentRepositoryEntryDescriptor.
	/// </summary>
	public class ContentRepositoryEntryDescriptor : AlfaViewEntryDescriptor
	{
		/// <summary>
		/// Null settings turn off the TargetContentArea list, which then comes from the base class.
		/// </summary>
		AlfaClassSettings csDef;
		public ContentRepositoryEntryDescriptor( IAlfaPropertyGrid aGrid, AlfaViewEntry anEntry, AlfaClassSettings aDef)
			: base( aGrid, anEntry, "Briritor Content Repository View Entry", "ZendeLin.AlfaViewEntryTemplate,ZendeLin", false)
		{
			csDef = aDef;
			// The order inside the loop matters: the first check hides the two target members
			// because they are not in this list, and the last check shows them again.
			AlfaStrArray visibleProps = new AlfaStrArray("Name,Caption,Type", ",");
			for( int i=0; i< Members.Count; i++)
			{
				PropertyDescriptor pd = Members[i];
				if( !visibleProps.Contains( pd.Name))
					SetMemberVisible( pd.Name, false);
				if( pd.Name == "Name")
					SetMemberEditable( pd.Name, false);
				if( pd.Name == "TargetContentArea" || pd.Name == "TargetContentPage")
					SetMemberVisible( pd.Name, true);
			}
		}

		/*
         * Automatically called by AlfaPropertyGrid to validate user values
         */
		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal)
		{
			if( md.Name.Equals( "TargetContentArea"))
			{
				// An empty area also blanks TargetContentPage before the base applies the change,
				// so a page taken from the old area is not kept.
				AlfaViewEntry viewEntry = (AlfaViewEntry)baseObject;

				// The Area was set to none
				if( String.IsNullOrEmpty((string)aVal))
					viewEntry.TargetContentPage = "";
			}

			return base.ChangeMember( md, aVal);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md)
		{
			// Object views whose ClassName matches the settings are listed. Views with no class
			// are listed only for the settings named "ALFA_GLOBAL_CLASS_SETTINGS". The list is
			// sorted, then an empty entry is put first.
			if( csDef != null && String.Equals(md.Name, "TargetContentArea"))
			{
				AlfaObjectViewDefArray objectViews = ms.ViewManager.ObjectViews;
				AlfaStrArray viewArray = new AlfaStrArray();
				objectViews.ForEach(delegate( AlfaObjectViewDef ca)
				{
					if( csDef.ClassName == ca.ClassName
						|| (String.IsNullOrEmpty(ca.ClassName) 
							&& csDef.ClassName == "ALFA_GLOBAL_CLASS_SETTINGS"))
						viewArray.Add(ca.Name);
				});
				viewArray.Sort();
				viewArray.Insert(0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( viewArray);
			}
			if( String.Equals(md.Name, "TargetContentPage"))
			{
				// get the target area
				AlfaViewEntry viewEntry = (AlfaViewEntry)baseObject;
				// A blank area falls through to the base list. An area name that matches no object
				// view yields only the empty entry.
				if( !String.IsNullOrWhiteSpace( viewEntry.TargetContentArea))
				{
					AlfaStrArray viewArray = new AlfaStrArray();
					AlfaObjectViewDef viewDef = ms.ViewManager.ObjectViews.FindByName( viewEntry.TargetContentArea);
					if( viewDef != null)
						viewDef.Entries.ForEach(delegate( AlfaViewEntry page)
						{
							viewArray.Add(page.Name);
						});
					viewArray.Sort();
					viewArray.Insert(0, "");
					return new System.ComponentModel.TypeConverter.StandardValuesCollection( viewArray);
				}
			}
			return base.GetMemberCollection( md);
		}
	}
}
