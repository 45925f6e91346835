using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeNor.Model.Response
{
    public class CompositeTextItemModel
    {
        public string Text { get; set; } = string.Empty;

        public CompositeTextModel.TextStyle Style { get; set; }
    }


    /// <summary>
    /// Renders a run of differently styled text fragments; the tag from the class name is
    /// "CompositeText".
    /// </summary>
    public class CompositeTextModel : AlfaControlModelBase
    {
        public string InfoText { get; set; } = string.Empty;
        /// <summary>
        /// Type of enum describes possible styles of composite text
        /// </summary>
        public enum TextStyle
        {
            [EnumMember(Value = "MainText")]
            MainText, //main text, regular style for text

            [EnumMember(Value = "SubText")]
            SubText, // sub text, (gray color, smaller size)
        }

        public CompositeTextModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }

        /// <summary>
        /// List of models for composite text items 
        /// </summary>
        public List<CompositeTextItemModel> Items { get; private set; }

        /// <summary>
        /// Method for add item to composite text
        /// </summary>
        /// <param name="aText">item text</param>
        /// <param name="aStyle">text style</param>
        /// <returns>item model</returns>
        public CompositeTextItemModel AddItem(string aText, TextStyle aStyle)
        {
            // Items stays null until the first AddItem call, so a model with no items carries a
            // null list rather than an empty one.
            if (Items == null)
                Items = new List<CompositeTextItemModel>();

            // The item is added before its fields are set; the returned reference is the same
            // object held in Items, so later edits by the caller show up in the list.
            CompositeTextItemModel item = new CompositeTextItemModel();
            Items.Add(item);
            item.Text = aText;
            item.Style = aStyle;
            return item;
        }

        /// <summary>
        /// Color that is to be used as background color for CompositeText (in hex format)
        /// </summary>
        public string BackgroundColor { get; set; }
    }
}
