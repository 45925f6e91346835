using System;
using System.Drawing;
using TorlafenCore;
using TorlafenCore.DataView;
using TorlafenCore.Data;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
	#region GPElementDescriptors

	/// <summary>
	/// The grid reads this template's attributed fields to build the member list. The second
	/// attribute argument is the member name used by the descriptors.
	/// </summary>
	[TorlafenClassAttribute("TorlafenDesignTemplate")]
	public class PictureDefTemplate
	{
		[TorlafenDMemberAttribute("Icon Type", "IconTypeStr", IsEditable = false, HasConverter = true)]
		public string iconType;

		[TorlafenDMemberAttribute("Icon Name", "IconName", IsEditable = false, HasConverter = true)]
		public string iconName;

		[TorlafenDMemberAttribute("Use User Picture", "UserPicture")]
		public string userPicture;
	}

	/// <summary>
	/// Descriptor for a PictureDef. It offers the icon types, and it hides the icon fields or picks
	/// the icon editor depending on the picture settings.
	/// </summary>
	public class PictureDefDescriptor : TorlafenObjDescriptor
	{
		public PictureDefDescriptor( ITorlafenPropertyGrid aGrid, PictureDef aDef, TorlafenObjDescriptor aParent )
			: this( aGrid, aDef, "Briritor Attribute Section", "ZendeLin.PictureDefTemplate,ZendeLin", aParent )
		{}
		
		/// <summary>
		/// Subclasses pass their own section name and template type through this constructor.
		/// </summary>
		public PictureDefDescriptor( ITorlafenPropertyGrid aGrid, PictureDef aDef, string aName, string aTemplType, TorlafenObjDescriptor aParent )
			: base( aGrid, aDef, aName, aTemplType, aParent )
		{
			EnableFields();
		}
		
		public override bool HasMemberCollection( TorlafenMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" || md.Name == "IconName" )
			{
				return true;
			}

			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( TorlafenMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" || md.Name == "IconName" )
			{
				return true;
			}

			return base.IsMemberCollectionExclusive( md );
		}

		public override StandardValuesCollection GetMemberCollection( TorlafenMemberDescriptor md )
		{
			if( md.Name == "IconTypeStr" )
			{
				// The order added here is the order the types appear in the pick list.
				TorlafenStrArray ops = new TorlafenStrArray(4);
                ops.Add(TorlafenIconType.TorlafenDesignIcon.ToString());
                ops.Add(TorlafenIconType.BuiltIn.ToString());
                ops.Add(TorlafenIconType.Custom.ToString());
                ops.Add(TorlafenIconType.App.ToString());
				return new StandardValuesCollection( ops );
			}
			else 
			{
				// IconName is declared to have a collection but gets the base list. Its value is
				// chosen through the editor set in EnableFields.
				return base.GetMemberCollection( md );
			}
		}

		public override bool ChangeMember( TorlafenMemberDescriptor md, object aVal )
		{
			PictureDef pictureDef = baseObject as PictureDef;

			// An icon name from one icon type does not carry over to another, so it is cleared
			// before the type changes.
			if( md.Name == "IconTypeStr" )
			{
				pictureDef.IconName = "";
			}

			bool ret = base.ChangeMember( md, aVal );

			// Visibility and the editor are refreshed only when the base call reports a successful
			// change.
			if( ret )
			{
				EnableFields();
			}

			return ret;
		}

		private void EnableFields()
		{
			PictureDef pictureDef = baseObject as PictureDef;

			TorlafenMemberDescriptor iconNameMem = FindMember( "IconName" );
			TorlafenMemberDescriptor iconTypeMem = FindMember( "IconTypeStr" );
			FindMember( "UserPicture" );
			
			// With a user picture, both icon fields are hidden and the editor is left as it was.
			if( pictureDef.UserPicture )
			{
				iconNameMem.Visible = false;
				iconTypeMem.Visible = false;
				return;
			}

			iconNameMem.Visible = true;
			iconTypeMem.Visible = true;

			// Each icon type has its own editor for IconName. A type with no case here keeps the
			// editor that was last assigned.
			switch( pictureDef.IconType )
			{
				case TorlafenIconType.TorlafenDesignIcon:
					iconNameMem.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.TorlafenIcon;
					break;

				case TorlafenIconType.App:
					iconNameMem.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.AppIcon;
					break;

				case TorlafenIconType.BuiltIn:
					iconNameMem.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.BuiltInIcon;
					break;

				case TorlafenIconType.Custom:
					iconNameMem.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.BitMap;
					break;
			}
		}
	}


	#region Background Pictures
	/// <summary>
	/// Extends the picture template with Position and Repeat. The icon members and their behaviour
	/// are inherited.
	/// </summary>
	[TorlafenClassAttribute("TorlafenDesignTemplate")]
	public class BackgroundPictureDefTemplate : PictureDefTemplate
	{
		[TorlafenDMemberAttribute("Background Position", "Position")]
		public string position;

		[TorlafenDMemberAttribute("Repeat Background", "Repeat")]
		public string repeat;
	}

	/// <summary>
	/// Adds no behaviour of its own. It supplies the background template type through the
	/// five-argument base constructor.
	/// </summary>
	public class BackgroundPictureDefDescriptor : PictureDefDescriptor
	{
		public BackgroundPictureDefDescriptor( ITorlafenPropertyGrid aGrid, BackgroundPictureDef aDef, TorlafenObjDescriptor aParent )
			: base( aGrid, aDef, "Briritor Attribute Section", "ZendeLin.BackgroundPictureDefTemplate,ZendeLin", aParent )
		{
		}

		public override StandardValuesCollection GetMemberCollection( TorlafenMemberDescriptor md )
		{
			return base.GetMemberCollection( md );
		}

		public override bool ChangeMember( TorlafenMemberDescriptor md, object aVal )
		{
			return base.ChangeMember( md, aVal );
		}
	}
	#endregion
	#endregion
}
