/*
 * Shows and edits an icon in a property grid. The template picks the members. The descriptor shows
 * the file extension only for original images. It checks that a new name is unique among icons of
 * the same type and has a valid form. After each applied change it saves the icon through the
 * model's icon manager.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ZendeLin
{

  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class AlfaIconTemplate
  {
    [AlfaDMemberAttribute("Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Enter a name for the icon.")]
    public string name;
    [AlfaDMemberAttribute("Size", "Size", IsReadOnly = true, Description = "Displays the size of the icon in pixels.")]
    public System.Drawing.Size size;
    [AlfaDMemberAttribute("File Extension", "FileExtension", IsReadOnly = true, Description = "Displays original file extension (BMP files have been converted to PNG).")]
    public string fileExtension;
    [AlfaDMemberAttribute("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;
    [AlfaDMemberAttribute("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin"
    , Description = "For Briritor only. This information should not be edited.")]
    public int techInfo;
  }

  public class AlfaIconDescriptor : AlfaObjDescriptor
  {
    private AlfaIcon icon;

    public AlfaIconDescriptor(IAlfaPropertyGrid aGrid, AlfaIcon anIcon) : base(aGrid, anIcon, "Icon Definition", "ZendeLin.AlfaIconTemplate,ZendeLin")
    {
      // The cast is needed to reach Visible. The member stays hidden for every icon type except
      // OriginalImage.
      icon = anIcon;
      ((AlfaObjPropDescriptor)FindMember("FileExtension")).Visible = anIcon.IconType == AlfaIconType.OriginalImage;
    }

    // Primary object
    public AlfaIcon Icon => icon;

    /// <summary>
    /// The name check runs before the base applies the value. Saving happens only when the base
    /// reports a change, so a rejected or unchanged value writes nothing.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      if (md.Name == "Name")
        CheckName(md,(string)aVal);
      bool changed = base.ChangeMember(md, aVal);
      if (changed)
        grid.ModelSource.IconManager.SaveIcon(icon);
      return changed;
    }

    /// <summary>
    /// Each icon type is checked against its own collection, so the same name may exist under
    /// another type. A match that is the icon itself is allowed. Without an icon the method returns
    /// before any check, including the form check at the end.
    /// </summary>
    public void CheckName(AlfaMemberDescriptor md, string aName)
    {
      if (icon == null)
        return;
      AlfaIcon sameNick = null;
      switch (icon.IconType)
      {
        case AlfaIconType.Small:
          sameNick = grid.ModelSource.IconManager.SmallIcons.FindByName(aName);
          break;
        case AlfaIconType.Large:
          sameNick = grid.ModelSource.IconManager.LargeIcons.FindByName(aName);
          break;
        case AlfaIconType.Free:
          sameNick = grid.ModelSource.IconManager.FreeIcons.FindByName(aName);
          break;
        case AlfaIconType.OriginalImage:
          sameNick = grid.ModelSource.IconManager.OriginalImages.FindByName(aName);
          break;
      }
      if (sameNick != null && sameNick != icon)
        throw new Exception(Tr.Translate("Icon with the same name already exist"));
      MMDesignUtils.CheckName(aName, false, 128);
    }
  }
}
