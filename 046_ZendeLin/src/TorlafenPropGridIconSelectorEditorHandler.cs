using QuanoLix;
using QuanoLix.Internal;
using System;
using System.Collections.Generic;
using TorlafenCore;
using PrideRen;
using System.Linq;

namespace ZendeLin
{
    [TorlafenClass("EditorHandler")]
    public class TorlafenPropGridIconSelectorEditorHandler : EditorHandlerBase
    {
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
        }

        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            // Leaves the property unchanged when the view was closed without confirming.
            if (!bRes) return;

            try
            {
                TorlafenControl lb = (TorlafenControl)aView.FindControl("lbIcons");

                TorlafenPresentationPropertyGrid grid = aView.Activator as TorlafenPresentationPropertyGrid;

                // Assumes the grid is editing a style attribute dictionary; any other selected
                // object throws and is reported through ErrorState.
                UIStyleAttributeDictionaryDescriptor currentDesc = (UIStyleAttributeDictionaryDescriptor)grid.SelectedObject;
                // Stores the first selected value of the icon list as the new property value.
                string chosenIcon = lb.DataSet.GetSelectedValue(0);
                grid.CurrentMember.SetValue(currentDesc, chosenIcon);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Worst);
            }
        }
        /// <summary>
        /// Fills the gallery combo with the three icon types; each value and its display text are
        /// both the enum name, so OnGetIcons can parse it back.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIconGallery(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            TorlafenDataSet ds = new TorlafenDataSet();
            ds.AddColumn("Name", TorlafenValueType.String, false);
            TorlafenDataSetRow row1 = ds.AddEmptyRow();
            TorlafenDataSetRow row2 = ds.AddEmptyRow();
            TorlafenDataSetRow row3 = ds.AddEmptyRow();
            row1[0].Set((TorlafenValue)new TorlafenStrValue(TorlafenIconType.Icons.ToString(), TorlafenIconType.Icons.ToString()));
            row2[0].Set((TorlafenValue)new TorlafenStrValue(TorlafenIconType.Graphic.ToString(), TorlafenIconType.Graphic.ToString()));
            row3[0].Set((TorlafenValue)new TorlafenStrValue(TorlafenIconType.User.ToString(), TorlafenIconType.User.ToString()));
            aCtrl.DataSet = ds;
        }
        [TorlafenMethod("EditorHandler", "OnButtonClick")]
        public void OnIconGalleryChange(ITorlafenView aView, ITorlafenControl aCtrl)
        {
        }
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetIcons(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            
            // With no gallery chosen the icon list keeps whatever data it had.
            string iconGallery = ((TorlafenControl)aView.FindControl("cmbIconGallery")).DataSet.GetSelectedValue(0);            
            if (String.IsNullOrWhiteSpace(iconGallery))
            { 
                return;
            }

            TorlafenIconType iconType = iconGallery.ParseEnum<TorlafenIconType>();
            // The cast assumes GetAllIcons returns a List; any other collection type throws
            // InvalidCastException.
            var icons = (List<TorlafenIcon>)Cntx.ModelSource.IconManager.GetAllIcons(iconType);
            TorlafenStrArray namesArr = new TorlafenStrArray(icons.Count);
            foreach (var icon in icons)
            {
                namesArr.Add(icon.Name);
            }
            TorlafenDataSet ds = this.Cntx.CreateStringDataSet(namesArr);
            aCtrl.DataSet = ds;
        }

    }
}
