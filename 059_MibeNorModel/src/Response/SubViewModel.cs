/*
 * Response part describing a sub view: captions, position, boundary, sizing strings, close and
 * resize options, a hosted view model and top and bottom toolbar items, each item paired with a
 * left, right or center position.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class SubViewModel : ResponseModelPart
    {
        public record SubviewToolbarItemModel(MenuItemModel Item, SubviewToolbarButtonPosition Position);

        public enum SubviewToolbarButtonPosition
        {
            Left,
            Right,
            Center
        }

        public string Caption { get; set; } = string.Empty;
        public string Subcaption { get; set; } = string.Empty;
        public string Position { get; set; } = string.Empty;
        public string Boundary { get; set; }= string.Empty;
        /// <summary>
        /// ClickAway and StackLayout default to true; the flags further down default to false.
        /// </summary>
        public bool ClickAway { get; set; } = true;
        public bool StackLayout { get; set; } = true;
        /// <summary>
        /// Width is a string defaulting to 25%, while Height has no default and stays null.
        /// </summary>
        public string Width { set; get; } = "25%";
        public AlfaViewModel ViewModel { set; get; }
        public string CloseEventTypeName { set; get; }
        public string CssClass { set; get; }
        public bool HasCloseButton { set; get; }
        public bool ResizeEnabled { set; get; }
        public IList<SubviewToolbarItemModel> TopToolbarItems { set; get; }
        public IList<SubviewToolbarItemModel> BottomToolbarItems { set; get; }
        public string Height { set; get; }
    }
}
