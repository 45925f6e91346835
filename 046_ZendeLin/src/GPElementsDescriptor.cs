/*
 * Property-grid descriptors for picture definitions. The template classes declare the grid
 * members, and the descriptors supply pick lists and set member visibility from the PictureDef
 * being edited. The icon type and icon name members both report value lists, but only the icon
 * type list is built here; the icon name list comes from the base. Each successful change re-runs
 * EnableFields. When UserPicture is set, both icon members are hidden; otherwise they are shown.
 * The background variant adds position and repeat members through its own template and otherwise
 * behaves like the picture descriptor.
 */
using System;
using System.Drawing;
using AlfaCore;
using static AlfaCore.Data;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
	#region GPElementDescriptors

	/// <summary>
	/// The second argument of each member attribute is the name that the descriptor compares
	/// md.Name against and passes to FindMember, for example "IconTypeStr".
	/// </summary>
	[AlfaClassAttribute("AlfaDesignTemplate")]
	public class PictureDefTemplate
	{
		[AlfaDMemberAttribute("Icon Type", "IconTypeStr", IsEditable = false, HasConverter = true)]
		public string iconType;

		[AlfaDMemberAttribute("Icon Name", "IconName", IsEditable = false, HasConverter = true)]
		public string iconName;

		[AlfaDMemberAttribute("Use User Picture", "UserPicture")]
		public string userPicture;
	}

	public class PictureDefDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Uses a default section name and PictureDefTemplate as the template, given as an
		/// assembly-qualified "namespace.class,assembly" type name.
		/// </summary>
		public PictureDefDescriptor( IAlfaPropertyGrid aGrid, PictureDef aDef, AlfaObjDescriptor aParent )
			: this( aGrid, aDef, "Briritor Attribute Section", "ZendeLin.PictureDefTemplate,ZendeLin", aParent )
		{}
		
		public PictureDefDescriptor( IAlfaPropertyGrid aGrid, PictureDef aDef, string aName, string aTemplType, AlfaObjDescriptor aParent )
			: base( aGrid, aDef, aName, aTemplType, aParent )
		{
			// Runs once at construction, so member visibility matches the definition before any
			// edit is made.
			EnableFields();
		}
		
		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" || md.Name == "IconName" )
			{
				return true;
			}

			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" || md.Name == "IconName" )
			{
				return true;
			}

			return base.IsMemberCollectionExclusive( md );
		}

		public override StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" )
			{
				AlfaStrArray ops = new AlfaStrArray(4);
                // The entries are enum member names produced by ToString, such as "System", so the
                // chosen string matches an AlfaIconType name.
                ops.Add(AlfaIconType.Predefined.ToString());
                ops.Add(AlfaIconType.System.ToString());
                ops.Add(AlfaIconType.UserIcon.ToString());
                ops.Add(AlfaIconType.App.ToString());
				return new StandardValuesCollection( ops );
			}
			else 
			{
				return base.GetMemberCollection( md );
			}
		}

		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			PictureDef pictureDef = baseObject as PictureDef;

			if( md.Name == "IconTypeStr" )
			{
				// The icon name is cleared before the new type is applied, so a name picked under
				// the old type is not kept. This happens even if the base change then returns
				// false.
				pictureDef.IconName = "";
			}

			bool ret = base.ChangeMember( md, aVal );

			if( ret )
			{
				EnableFields();
			}

			return ret;
		}

		private void EnableFields()
		{
			PictureDef pictureDef = baseObject as PictureDef;

			AlfaMemberDescriptor iconNameMem = FindMember( "IconName" );
			AlfaMemberDescriptor iconTypeMem = FindMember( "IconTypeStr" );
			FindMember( "UserPicture" );
			
			// A user picture hides both icon members and returns before any editor type is set.
			if( pictureDef.UserPicture )
			{
				iconNameMem.Visible = false;
				iconTypeMem.Visible = false;
				return;
			}

			iconNameMem.Visible = true;
			iconTypeMem.Visible = true;

			// Each of the four listed icon types sets the same IconSelector editor. A value
			// outside these cases leaves the editor type as it was.
			switch( pictureDef.IconType )
			{
				case AlfaIconType.Predefined:
					iconNameMem.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
					break;

				case AlfaIconType.App:
					iconNameMem.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
					break;

				case AlfaIconType.System:
					iconNameMem.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
					break;

				case AlfaIconType.UserIcon:
					iconNameMem.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
					break;
			}
		}
	}


	#region Background Pictures
	[AlfaClassAttribute("AlfaDesignTemplate")]
	public class BackgroundPictureDefTemplate : PictureDefTemplate
	{
		[AlfaDMemberAttribute("Background Position", "Position")]
		public string position;

		[AlfaDMemberAttribute("Repeat Background", "Repeat")]
		public string repeat;
	}

	public class BackgroundPictureDefDescriptor : PictureDefDescriptor
	{
		/// <summary>
		/// Calls the five-argument base constructor so that the background template, with its
		/// position and repeat members, is used. EnableFields still runs through that constructor.
		/// </summary>
		public BackgroundPictureDefDescriptor( IAlfaPropertyGrid aGrid, BackgroundPictureDef aDef, AlfaObjDescriptor aParent )
			: base( aGrid, aDef, "Briritor Attribute Section", "ZendeLin.BackgroundPictureDefTemplate,ZendeLin", aParent )
		{
		}

		public override StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			return base.GetMemberCollection( md );
		}

		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			return base.ChangeMember( md, aVal );
		}
	}
	#endregion
	#endregion
}
