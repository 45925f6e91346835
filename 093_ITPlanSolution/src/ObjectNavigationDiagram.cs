/*
 * Shows an object diagram that the user can walk through by clicking objects, keeping a history so
 * the Back and Home buttons can return to earlier diagrams. OnGetData builds the diagram for the
 * current base reference. OnExecuteAction changes that reference: it pushes the old one on the
 * stack for Forward, pops it for Back, and clears the stack for Home. Building the diagram, the
 * legend and the navigator tests are virtual hooks that do nothing or return null, false or their
 * input here, so subclasses supply them. The protected helpers count the links between pairs of
 * nodes and attach a decoration showing each count.
 */
namespace ITPlanSolution;

using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using QuanoLix.Utilities;



/// <summary>
/// #classASTA PresentationObjectHandler #clientClass
/// Class ObjectNavigationDiagram
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class ObjectNavigationDiagram : AlfaExecutable
{
    /// <summary>
    /// Set to true by the ActivateAggregation action and not cleared anywhere in this class; being
    /// protected, it is there for subclasses to read while they build the diagram.
    /// </summary>
    protected bool bAggregate = false; // indicates if we should aggregate or not
    /// <summary>
    /// Holds the first base reference that OnGetData takes from the presentation; the Home action
    /// returns to it.
    /// </summary>
    protected AlfaReference homeRef = AlfaReference.Empty;
    /// <summary>
    /// Holds the object whose diagram is currently shown; it stays empty until the first OnGetData
    /// call seeds it.
    /// </summary>
    protected AlfaReference baseRef = AlfaReference.Empty;
    /// <summary>
    /// Holds earlier base references in a non-generic stack, so each entry is boxed and needs a
    /// cast when Back pops it.
    /// </summary>
    protected Stack stack = new();

    /// <summary>
    /// Class ObjectNavigationDiagram constructor
    /// </summary>
    public ObjectNavigationDiagram() : base()
    {
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler OnGetData ["anObject"]
    /// </summary>
    /// <param name="anObject"></param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationDiagram anObject)
    {
        // Any failure while building is recorded in the presentation's ErrorState instead of being
        // thrown to the caller.
        try
        {
            // First clear the object diagram to fix bug 1261886
            anObject.Diagram = null;
            // In Gui_30 mode Forward opens a separate view instead of pushing history, so Back and
            // Home are hidden rather than just disabled.
            if (Cntx.ModelSource.GuiMode == AlfaGuiMode.Gui_30)
            {
                AlfaButton ab = anObject.FindButtonByName("Back");
                if (ab != null) ab.Visible = false;
                ab = anObject.FindButtonByName("Home");
                if (ab != null) ab.Visible = false;
            }
            else if (stack.Count == 0)
            {
                anObject.EnableButton("Back", false);
                anObject.EnableButton("Home", false);
            }
            else
            {
                anObject.EnableButton("Back", true);
                anObject.EnableButton("Home", true);
            }

            // Only the first call copies the presentation's base reference; later calls keep the
            // navigated baseRef, so a refresh shows the current object and not the starting one.
            if (baseRef.IsEmpty)
            {
                baseRef = anObject.BaseReference;
                homeRef = baseRef;
            }
            // GetDiagram returns null in this class, so without an override the method returns
            // here and the diagram stays cleared.
            anObject.Diagram = GetDiagram(anObject, baseRef);
            if (anObject.Diagram == null)
                return;
            CreateLegend(anObject);
            // The caption is filled only when empty; a diagram without a name falls back to the
            // display image of the base instance.
            if (anObject.CaptionBarString == "")
            {
                string diagramName = anObject.Diagram.Name;
                if (diagramName == "")
                    diagramName = Cntx.GetInstanceImage(baseRef);
                anObject.CaptionBarString = diagramName;
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e);
        }
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler OnExecuteAction ["anObject", "anInfo"]
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="anInfo"></param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Action names not listed here fall through without any effect.
            switch (anInfo.Name)
            {
                case "Forward":
                    // Clicking the object that is already the base does nothing.
                    if (baseRef.Equals(anInfo.Reference))
                        return;

                    string viewName = anObject.View.ViewDef.Name;
                    // The view name is passed by reference so an override can choose both the
                    // target object and the view; the default returns the clicked reference and
                    // leaves the name as it is.
                    AlfaReference _navRef = GetNavigationReference(anInfo.Reference, ref viewName);
                    // By default the two-argument check calls the one-argument one, which returns
                    // false, so Forward opens the class navigation view below unless a subclass
                    // says otherwise.
                    if (IsNavigatorObject(anInfo.Reference, _navRef)) // selected object is a navigator object, we must present the view
                    {
                        if (Cntx.ModelSource.GuiMode == AlfaGuiMode.Gui_30)
                        {
                            anInfo.NextOperation = ButtonOperation.Show;
                            anInfo.View = "GraphicView:" + viewName;
                            anInfo.Instance = Cntx.GetInstance(_navRef);
                        }
                        else
                        {
                            // The selection is cleared because the next diagram is built around a
                            // different base.
                            anObject.SetSelection(new AlfaRefArray());
                            // The current base is saved so Back can return to it; the new diagram
                            // appears on the next OnGetData call.
                            stack.Push(baseRef);
                            baseRef = _navRef;
                        }
                        break;
                    }

                    // Objects that are not navigators open the navigation view defined for their
                    // class; if none is defined, the exception is caught below and stored in
                    // ErrorState.
                    string _className = Cntx.GetClassName(anInfo.Reference);
                    var (viewType, _viewName) = Cntx.ModelSource.Solution.GetClassNavigationView(_className);
                    if (_viewName.IsEmptyOrNull())
                        throw new AlfaSolutionException(SolTr.Translate("The object view has not been defined for the class") + " " + _className);
                    anInfo.NextOperation = ButtonOperation.Show;
                    anInfo.View = AlfaObjectDef.CreateViewLink(viewType, _viewName);
                    anInfo.Instance = Cntx.GetInstance(anInfo.Reference);
                    break;

                case "Back":
                    // Back with an empty history is ignored.
                    if (stack.Count == 0)
                        return;
                    anObject.SetSelection(new AlfaRefArray());
                    baseRef = (AlfaReference)stack.Pop();
                    break;

                case "Home":
                    anObject.SetSelection(new AlfaRefArray());
                    // Home drops the whole history, so the next OnGetData disables Back and Home
                    // again.
                    baseRef = homeRef;
                    stack.Clear();
                    break;

                case "ActivateAggregation":
                    bAggregate = true;
                    break;

                case "GenerateSLXML":
                    DiagramViewManager.SaveSilverlightXML(anObject);
                    break;
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e);
        }
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler.OnGetData 
    /// </summary>
    /// <param name="anObject"></param>
    protected virtual void CreateLegend(AlfaPresentationDiagram anObject)
    {
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler.OnGetData 
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="aBaseRef"></param>
    /// <returns></returns>
    protected virtual AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
    {
        return null;
    }

    /// <summary>
    /// The default ignores the navigation reference and decides by the clicked object alone.
    /// </summary>
    protected virtual bool IsNavigatorObject(AlfaReference aRef, AlfaReference aNavRef)
    {
        return IsNavigatorObject(aRef);
    }

    /// <summary>
    ///  #methodASTA PresentationObjectHandler.OnExecuteAction ["aRef"]
    /// </summary>
    /// <param name="aRef">Id of the selected object</param>
    /// <returns></returns>
    protected virtual bool IsNavigatorObject(AlfaReference aRef)
    {
        return false;
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler.OnExecuteAction ["aClassName"]
    /// </summary>
    /// <param name="aClassName"></param>
    /// <returns></returns>
    protected virtual bool IsNavigatorClass(string aClassName)
    {
        return false;
    }

    /// <summary>
    /// #methodASTA PresentationObjectHandler.OnExecuteAction ["anInfoRef"]
    /// </summary>
    /// <param name="anInfoRef"></param>
    /// <param name="aViewName"></param>
    /// <returns></returns>
    protected virtual AlfaReference GetNavigationReference(AlfaReference anInfoRef, ref string aViewName)
    {
        return anInfoRef;
    }

    /// <summary>
    /// Gives each pair of nodes one decoration that counts all visible links between them, in
    /// either direction, using Marked as a visited flag. Flags are reset before and after the pass.
    /// For example, nodes A and B with A to B twice and B to A once: A is visited first and its
    /// inputs find the link from B. Its outputs then add the two links to B, so one decoration
    /// shows 3. When B is visited, A is already marked and is skipped.
    /// </summary>
    protected void CreateLinkCountDecorations(AlfaDiagram aDiagram, InformationFlowDiagramContext ifdContext)
    {
        for (int i = 0; i < aDiagram.Objects.Count; i++)
            aDiagram.Objects[i].Marked = false;
        for (int i = 0; i < aDiagram.Objects.Count; i++)
        {
            AlfaDiagramObject io = aDiagram.Objects[i];
            if (io is AlfaDiagramNode node)
            {
                AlfaDiagramLinkArray links = new();
                for (int k = 0; k < node.Inputs.Count; k++)
                {
                    AlfaDiagramLink lin = node.Inputs[k];
                    // A link starts a group only if its other end has not been processed, because
                    // that node's pass already handled the pair.
                    if (lin.Visible && !lin.Marked && lin.From != null && !lin.From.Marked)
                    {
                        AlfaDiagramNode otherNode = lin.From;
                        links.Clear();
                        links.Add(lin);
                        lin.Marked = true;
                        // The scan starts after k because earlier inputs were either grouped
                        // already or come from other nodes.
                        for (int l = k + 1; l < node.Inputs.Count; l++)
                        {
                            AlfaDiagramLink lin2 = node.Inputs[l];
                            if (lin2.Visible && !lin2.Marked && lin2.From == otherNode)
                            {
                                links.Add(lin2);
                                lin2.Marked = true;
                            }
                        }
                        for (int l = 0; l < node.Outputs.Count; l++)
                        {
                            AlfaDiagramLink lin2 = node.Outputs[l];
                            if (lin2.Visible && !lin2.Marked && lin2.To == otherNode)
                            {
                                links.Add(lin2);
                                lin2.Marked = true;
                            }
                        }
                        CreateLinkCounDecoration(aDiagram, ifdContext, links);
                    }
                }
                // Outputs still unmarked here lead to nodes that have no input link into this
                // node, so they form groups of their own.
                for (int k = 0; k < node.Outputs.Count; k++)
                {
                    AlfaDiagramLink lin = node.Outputs[k];
                    if (lin.Visible && !lin.Marked && lin.To != null && !lin.To.Marked)
                    {
                        AlfaDiagramNode otherNode = lin.To;
                        links.Clear();
                        links.Add(lin);
                        lin.Marked = true;
                        for (int l = k + 1; l < node.Outputs.Count; l++)
                        {
                            AlfaDiagramLink lin2 = node.Outputs[l];
                            if (lin2.Visible && !lin2.Marked && lin2.To == otherNode)
                            {
                                links.Add(lin2);
                                lin2.Marked = true;
                            }
                        }
                        CreateLinkCounDecoration(aDiagram, ifdContext, links);
                    }
                }
                // Marking the node keeps later nodes from grouping their links with it again.
                node.Marked = true;
            }
        }
        for (int i = 0; i < aDiagram.Objects.Count; i++)
            aDiagram.Objects[i].Marked = false;
    }

    /// <summary>
    /// Adds up the weights of the links: an int in Tag2 counts as that number, anything else counts
    /// as 1. The label is placed on the link with the highest ObjectIndex, and on a tie the earlier
    /// link wins. For example, Tag2 values 2, null and 3 give the text 6.
    /// </summary>
    protected void CreateLinkCounDecoration(AlfaDiagram aDiagram, InformationFlowDiagramContext ifdContext, AlfaDiagramLinkArray links)
    {
        if (links.Count == 0)
            return;
        int count = 0;
        AlfaDiagramLink top = links[0];
        if (top.Tag2 != null && top.Tag2 is int)
            count = (int)top.Tag2;
        else
            count = 1;
        int index = top.ObjectIndex;
        for (int j = 1; j < links.Count; j++)
        {
            AlfaDiagramLink lo = links[j];
            if (lo.Tag2 != null && lo.Tag2 is int)
                count += (int)lo.Tag2;
            else
                count++;
            int oi = lo.ObjectIndex;
            if (oi > index)
            {
                top = lo;
                index = oi;
            }
        }
        string text = count.ToString();
        // The context may return no decoration definition, and in that case nothing is added.
        LinkDecoration decoration = ifdContext.GetLinkDecorationDef(top, text);
        if (decoration != null)
            aDiagram.CreateLinkDecoration(top, decoration);
    }

    /// <summary>
    /// Moving the items is delegated to DiagramUtility; the protected wrapper is for subclasses to
    /// call while they build the diagram.
    /// </summary>
    protected void MoveItems(AlfaDiagram aDiagram)
    {
        DiagramUtility.MoveItems(aDiagram);
    }

    protected void TruncateDiagramSize(AlfaDiagram aDiagram)
    {
        // truncate diagram size 
        DiagramUtility.TruncateDiagramSize(aDiagram);
    }

}
