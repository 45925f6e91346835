using System;
using System.Collections.Generic;
using Aspose.Slides;
using QuanoLix;

namespace PrideRen.PowerPoint
{
    //Shape placeholders id's that should be removed from layout unused slide.
    public class ShapeDictionary : System.Collections.Generic.Dictionary<String, Tuple<uint, PlaceholderType>>
    {
        /// <summary>
        /// Returns the first key whose placeholder is a title or centered title, or an empty string
        /// when there is none.
        /// </summary>
        public String GetTitleShape()
        {
            foreach (String aShape in this.Keys)
            {
                Tuple<uint, PlaceholderType> plDef = this[aShape];
                if (plDef.Item2 == PlaceholderType.CenteredTitle || plDef.Item2 == PlaceholderType.Title)
                { return aShape; }
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns the first subtitle placeholder key, or an empty string when there is none.
        /// </summary>
        public String GetSubtitleShape()
        {
            foreach (String aShape in this.Keys)
            {
                if (this[aShape].Item2 == PlaceholderType.Subtitle)
                { return aShape; }
            }
            return String.Empty;

        }
    }
    //Layouts that shapeids are indicated in ShapesDict should be removed from presentation.
    public class LayoutDictionary : Dictionary<string, ShapeDictionary>
    {
    }
}
