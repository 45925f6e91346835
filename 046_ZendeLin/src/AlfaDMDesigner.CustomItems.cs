namespace ZendeLin;

using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

public partial class AlfaDMDesigner
{
    /// <summary>
    /// Creates a custom item template derived from a base item and adds it to the group (the
    /// custom items group). The base is a toolbox item given by its qualified name ("Group:Item"),
    /// whose content is copied, or a designable standard shape, the generic link or the empty
    /// custom shape given by name, which gives an empty toolbox diagram. The new item gets a
    /// unique item name after the base item's, a new guid and new technical info.
    /// </summary>
    /// <param name="ms">Model source whose diagram manager holds the base item.</param>
    /// <param name="aBaseItem">Qualified name of the base item, as GetQualifiedBaseItem gives it.</param>
    /// <param name="aGroup">Group the new item goes into.</param>
    /// <returns>The new custom item; null when the base item is not known.</returns>
    public static AlfaDiagram CreateCustomItemDiagram(AlfaModelSource ms, string aBaseItem, AlfaDiagramGroup aGroup)
    {
        if (ms == null || aGroup == null || string.IsNullOrEmpty(aBaseItem))
        {
            return null;
        }

        AlfaDiagramManager dmgr = ms.DiagramManager;
        string groupName = "";
        string itemName = "";
        AlfaDiagramSource.ParseItemSourceString(aBaseItem, ref groupName, ref itemName);
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = aBaseItem;
        }

        AlfaDiagram diag;
        AlfaDiagram baseDiagram = dmgr.GetToolboxItem(aBaseItem);
        if (baseDiagram != null)
        {
            diag = (AlfaDiagram)baseDiagram.Clone();
        }
        else if (AlfaDiagramObjectProvider.GetDesignableStandardItems().ContainsKey(aBaseItem) ||
            aBaseItem == AlfaDiagramGenericLink.Name || aBaseItem == "SystemItems:CustomShape")
        {
            diag = new AlfaDiagram(dmgr, ms);
            diag.SetToolboxDefaultValues();
            diag.Caption = itemName;
        }
        else
        {
            return null;
        }

        diag.SetStateFlags(AlfaDiagramState.Toolbox, true);
        diag.Reference = AlfaReference.Empty;
        diag.Guid = Guid.NewGuid().ToString();
        diag.BaseItem = aBaseItem;
        diag.ItemName = aGroup.GetDiagramUniqueName(itemName);
        diag.Name = aGroup.Name;
        diag.DiagramGroupName = aGroup.Name;
        diag.TechInfo.ChangeTechInfoAsCreated();
        diag.Modified = true;
        aGroup.Diagrams.Add(diag);
        return diag;
    }
}
