using PrideRen;
using QuanoLix;
using TorlafenCore;
using System;
using System.Drawing.Design;

namespace ZalsaLio
{
    [TorlafenClass("ZalsaLioTemplate")]
    public class TorlafenViewSchemeItemDTemplate
    {
        [TorlafenDMember("Name", "Name", IsReadOnly = true)]
        public string name;

        /// <summary>
        /// Edited in a multi-line editor and kept out of the expanded view, since the XML can be
        /// long.
        /// </summary>
        [TorlafenDMember("XML Definition", "XmlDef", ShowInExpand = false, DesignEditorType = TorlafenPropGridEditorTypes.MultiLine)]
        public string xmlDef;
    }

    public class TorlafenViewSchemeItemDDescriptor : TorlafenObjDescriptor
    {
        /// <summary>
        /// The template string names the type and assembly, so renaming either class or assembly
        /// must update it.
        /// </summary>
        public TorlafenViewSchemeItemDDescriptor(ITorlafenPropertyGrid aGrid, TorlafenViewSchemeItem anItem)
            : base(aGrid, anItem, "Object Customization", "ZalsaLio.TorlafenViewSchemeItemDTemplate,ZalsaLio")
        {
        }
    }
}
