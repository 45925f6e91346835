/*
 * Drives an icon picker in the property grid. One control lists the icon galleries, another lists
 * the names of the icons in the chosen gallery, and on a confirmed exit the selected name is
 * written to the grid's current member. OnGetIcons reads the selection of "cmbIconGallery", so it
 * needs that combo to have been filled by OnGetIconGallery and a gallery chosen. OnExitView reads
 * the selection of "lbIcons". Only OnExitView catches exceptions and records them on ErrorState;
 * the two data loaders let them propagate.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using AlfaCore;
using PrideRen;
using System.Linq;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class AlfaPropGridIconSelectorEditorHandler : EditorHandlerBase
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return;

            try
            {
                AlfaControl lb = (AlfaControl)aView.FindControl("lbIcons");

                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;

                UIStyleAttributeDictionaryDescriptor currentDesc = (UIStyleAttributeDictionaryDescriptor)grid.SelectedObject;
                // The selected value in column 0 is the icon name, and it is stored as a plain
                // string on the style descriptor.
                string chosenIcon = lb.DataSet.GetSelectedValue(0);
                grid.CurrentMember.SetValue(currentDesc, chosenIcon);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIconGallery(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            AlfaDataSetRow row1 = ds.AddEmptyRow();
            AlfaDataSetRow row2 = ds.AddEmptyRow();
            AlfaDataSetRow row3 = ds.AddEmptyRow();
            // Each row's value and display text are both the enum member name, so OnGetIcons can
            // parse the selection back with ParseEnum; the three galleries offered are Small,
            // OriginalImage and User.
            row1[0].Set((AlfaValue)new AlfaStrValue(AlfaIconType.Small.ToString(), AlfaIconType.Small.ToString()));
            row2[0].Set((AlfaValue)new AlfaStrValue(AlfaIconType.OriginalImage.ToString(), AlfaIconType.OriginalImage.ToString()));
            row3[0].Set((AlfaValue)new AlfaStrValue(AlfaIconType.User.ToString(), AlfaIconType.User.ToString()));
            aCtrl.DataSet = ds;
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIconGalleryChange(IAlfaView aView, IAlfaControl aCtrl)
        {
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetIcons(IAlfaView aView, IAlfaControl aCtrl)
        {
            
            string iconGallery = ((AlfaControl)aView.FindControl("cmbIconGallery")).DataSet.GetSelectedValue(0);            
            // When no gallery is chosen the control's data set is left as it was.
            if (String.IsNullOrWhiteSpace(iconGallery))
            { 
                return;
            }

            AlfaIconType iconType = iconGallery.ParseEnum<AlfaIconType>();
            // The cast requires GetAllIcons to return a List<AlfaIcon>; any other collection type
            // throws InvalidCastException here.
            var icons = (List<AlfaIcon>)Cntx.ModelSource.IconManager.GetAllIcons(iconType);
            // The capacity is preset to the icon count, and the names keep the order in which the
            // icon manager returned them.
            AlfaStrArray namesArr = new AlfaStrArray(icons.Count);
            foreach (var icon in icons)
            {
                namesArr.Add(icon.Name);
            }
            AlfaDataSet ds = this.Cntx.CreateStringDataSet(namesArr);
            aCtrl.DataSet = ds;
        }

    }
}
