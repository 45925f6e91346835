/*
 * Declares the members of a tree node. Each node has text, a comment, a reference, access rights
 * and two pictures, and it exposes its root, parent and level. Child nodes can be built from a
 * reference, text or reference image, singly or from arrays. The interface is partial, so more
 * members can be declared elsewhere.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace PrideRen;

public partial interface IAlfaExplNode
{
    String Type { get; set; }

    string Text { get; set; }
    string Comment { get; set; }
    AlfaReference Reference { get; set; }
    AccessRights Rights { get; set; }
    string Picture { get; set; }
    string Picture2 { get; set; }
    Boolean CanHaveNodes { get; set; }
    Boolean CanBeChecked { get; set; }
    Boolean KeepCheck { get; set; }
    IAlfaExplNode Root { get; }
    IAlfaExplNode Parent { get; }

    IAlfaExplNode CreateNode(AlfaReference aRef);
    IAlfaExplNode CreateNode(String aText);
    IAlfaExplNode CreateNode(AlfaRefImage aRefImage);
    IAlfaExplNode CreateNode(AlfaRefImage aRefImage, Int32 iStereotype);
    void CreateNodes(AlfaRefImageArray aRefImages);
    void CreateNodes(AlfaRefArray aRefs);
    object Tag { get; set; }
    Boolean IsReference { get; }
    Boolean IsVirtual { get; }
    Boolean IsRoot { get; }
    int Level { get; }
    String View { get; set; }
    Boolean? CanHaveContextMenu { get; set; }
    Boolean HasRightView { get; set; }
}
