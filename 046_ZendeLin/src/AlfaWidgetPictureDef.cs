/*
 * Configures a picture definition in the property grid, limiting IconTypeStr to a dropdown of
 * three icon types and choosing the IconName editor from the current icon type. Editing
 * IconTypeStr empties IconName before the base applies the edit, and every successful edit reruns
 * the editor choice. The template class declares the two grid members these overrides act on.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	public class WidgetPictureDefDescriptor : AlfaObjDescriptor
	{
		public WidgetPictureDefDescriptor(IAlfaPropertyGrid aGrid, WidgetPictureDef aDef, AlfaObjDescriptor aParent) : 
			this(aGrid, aDef, "Briritor Attribute Section", "ZendeLin.WidgetPictureDefTemplate,ZendeLin", aParent)
		{ }

		public WidgetPictureDefDescriptor(IAlfaPropertyGrid aGrid, WidgetPictureDef aDef, string aName, string aTemplType, AlfaObjDescriptor aParent) : 
			base(aGrid, aDef, aName, aTemplType, aParent)
		{
			SetNameEditor();
		}

        /// <summary>
        /// Enum names via ToString, so dropdown entries match the IconTypeStr text.
        /// </summary>
        private static readonly string[] AllowedIconTypes = new string[]
        {
            AlfaIconType.System.ToString(),
            AlfaIconType.Format.ToString(),
            AlfaIconType.UserIcon.ToString()
        };

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "IconTypeStr")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // The dropdown is exclusive, so only these three types can be picked.
            if (md.Name == "IconTypeStr")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "IconTypeStr")
            {
                return new StandardValuesCollection(AllowedIconTypes);
            }

            return base.GetMemberCollection(md);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {

            PictureDef def = (PictureDef)baseObject;

            if (md.Name == "IconTypeStr")
            {
                // The icon name is emptied whenever IconTypeStr is edited, before the base applies
                // the new type.
                def.IconName = string.Empty;
            }

            var retVal = base.ChangeMember(md, aVal);

            if (retVal)
            {
                // Any successful edit may have changed the icon type, so the IconName editor is
                // chosen again.
                SetNameEditor();
            }

            return retVal;

        }

		private void SetNameEditor()
        {
			PictureDef def = (PictureDef)baseObject;
			AlfaMemberDescriptor iconNameMember = FindMember("IconName");
			// Format gets no editor, System and UserIcon get the icon selector, and any other type
			// leaves the editor as it was.
			switch (def.IconType)
            {
                case AlfaIconType.Format:
                    iconNameMember.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.None;
                    break;
                case AlfaIconType.System:
                    iconNameMember.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
                    break;
                case AlfaIconType.UserIcon:
                    iconNameMember.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
                    break;
            }
        }
    }

    [AlfaClass("AlfaDesignTemplate")]
    public class WidgetPictureDefTemplate
    {
        /// <summary>
        /// Member names IconTypeStr and IconName are the names the descriptor's overrides match;
        /// IconName starts with the icon selector until SetNameEditor changes it.
        /// </summary>
        [AlfaDMember("Icon Type", "IconTypeStr", IsEditable = false, HasConverter = true)]
        public string iconType;

        [AlfaDMember("Icon Name", "IconName", IsEditable = false, HasConverter = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown")]
        public string iconName;
    }
}
