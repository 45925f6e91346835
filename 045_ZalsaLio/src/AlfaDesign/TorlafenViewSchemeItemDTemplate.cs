/*
 * Declares the grid members for a view scheme item: a read-only name, plus an XML definition that
 * opens in a text editor and is hidden from the expanded view. The descriptor binds an item to
 * that template and adds nothing to the base behaviour.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Drawing.Design;

namespace AlfaDesign
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaViewSchemeItemDTemplate
    {
        [AlfaDMember("Name", "Name", IsReadOnly = true)]
        public string name;

        [AlfaDMember("XML Definition", "XmlDef", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;
    }

    public class AlfaViewSchemeItemDDescriptor : AlfaObjDescriptor
    {
        public AlfaViewSchemeItemDDescriptor(IAlfaPropertyGrid aGrid, AlfaViewSchemeItem anItem)
            : base(aGrid, anItem, "Object Customization", "AlfaDesign.AlfaViewSchemeItemDTemplate,AlfaDesign")
        {
        }
    }
}
