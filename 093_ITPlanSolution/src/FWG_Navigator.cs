/*
 * Shows a diagram and keeps a drill-down history across calls on the same handler instance.
 * dgrmRef is the diagram currently shown, homeRef is the first one resolved, and the stack holds
 * the diagrams left by drilling forward. OnExecuteAction changes these fields, and the next
 * OnGetData loads whatever dgrmRef then points to. In Gui_30 mode, Forward opens a new view
 * instead of pushing onto the stack, so the Back and Home buttons are hidden there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FWG_Navigator : AlfaExecutable
    {
        /// <summary>
        /// One-shot flag: set by the ActivateAggregation action and cleared by the next OnGetData
        /// after it is passed to LoadDiagram.
        /// </summary>
        protected bool bAggregate;
        /// <summary>
        /// Set once, when dgrmRef is first resolved. Home returns to it.
        /// </summary>
        private AlfaReference homeRef = AlfaReference.Empty;
        private AlfaReference dgrmRef = AlfaReference.Empty;
        /// <summary>
        /// Non-generic stack of AlfaReference values, so entries are cast back when popped.
        /// </summary>
        private Stack stack = new Stack();

        public FWG_Navigator() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                anObject.Diagram = null;

                // In Gui_30 mode both buttons are hidden whatever the stack holds. Otherwise they
                // are enabled only when there is history to go back to.
                if (Cntx.ModelSource.GuiMode == AlfaGuiMode.Gui_30)
                {
                    AlfaButton btn = anObject.FindButtonByName("Back");
                    if (btn != null) btn.Visible = false;
                    btn = anObject.FindButtonByName("Home");
                    if (btn != null) btn.Visible = false;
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

                // The starting diagram is resolved only on the first load. Later loads keep the
                // dgrmRef that navigation actions have set.
                if (dgrmRef.IsEmpty)
                {
                    AlfaClass aClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
                    // A base object whose class derives from USERPROJECT is itself the diagram.
                    // Any other base object uses the first entry of its Diagrams. When there are
                    // none, the method returns and Diagram stays null.
                    if (aClass != null && aClass.HasParent("USERPROJECT"))
                    {
                        dgrmRef = anObject.BaseReference;
                    }
                    else
                    {
                        AlfaRefArray raDiagrams = Cntx.GetRefArrayValue(anObject.BaseReference, "Diagrams");
                        if (raDiagrams.Count == 0) return;
                        dgrmRef = raDiagrams[0];
                    }
                    homeRef = dgrmRef;
                }
                AlfaReference refView = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
                DiagramViewManager mngr = new DiagramViewManager(Cntx);
                AlfaDiagram aDiagram = mngr.LoadDiagram(anObject, dgrmRef, refView, bAggregate);
                // Cleared so that aggregation applies to this one load only.
                bAggregate = false;
                anObject.Diagram = aDiagram;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "Forward":
                        string strClass = Cntx.GetClassName(anInfo.Reference);
                        // FrameworkGroup objects are drilled into. Every other class falls through
                        // to the class navigation view further down.
                        if (strClass == "FrameworkGroup")
                        {
                            // A linked business function takes precedence over the group's
                            // diagrams. It opens a view named "BusinessFunction:" plus the
                            // function's NAME, on the group instance.
                            AlfaReference funcRef = Cntx.GetRefValue(anInfo.Reference, "BusinessFunction");
                            if (!funcRef.IsEmpty)
                            {
                                string sName = Cntx.GetStrValue(funcRef, "NAME");
                                anInfo.NextOperation = ButtonOperation.Open;
                                anInfo.View = "BusinessFunction:" + sName;
                                anInfo.Instance = Cntx.GetInstance(anInfo.Reference);
                                return;
                            }

                            AlfaRefArray raDiagrams = Cntx.GetRefArrayValue(anInfo.Reference, "Diagrams");
                            // A group without diagrams raises an error, which the catch below
                            // records on the object.
                            if (raDiagrams.Count == 0)
                                throw new AlfaSolutionException(SolTr.Translate("No diagram has been defined for the selected group."));

                            // Gui_30 opens the same graphic view on the group's first diagram as a
                            // new instance. Otherwise the current diagram is pushed and replaced
                            // in place, and the next OnGetData displays it.
                            if (Cntx.ModelSource.GuiMode == AlfaGuiMode.Gui_30)
                            {
                                anInfo.NextOperation = ButtonOperation.Open;
                                anInfo.View = "GraphicView:" + anObject.View.ViewDef.Name;
                                anInfo.Instance = Cntx.GetInstance(raDiagrams[0]);
                            }
                            else
                            {
                                // The selection is cleared because it belongs to the diagram being
                                // left.
                                anObject.SetSelection(new AlfaRefArray());
                                stack.Push(dgrmRef);
                                dgrmRef = raDiagrams[0];
                            }
                            break;
                        }

                        (AlfaViewType viewType, string viewName) = 
                            Cntx.ModelSource.Solution.GetClassNavigationView(strClass);
                        if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(viewName))
                            throw new AlfaSolutionException((SolTr.Translate("The object view has not been defined for the class") + " " + strClass));

                        anInfo.NextOperation = ButtonOperation.Open;
                        anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName); ;
                        anInfo.Instance = Cntx.GetInstance(anInfo.Reference);
                        break;
                    case "Back":
                        anObject.SetSelection(new AlfaRefArray());
                        // With an empty stack, Back changes nothing beyond clearing the selection.
                        if (stack.Count == 0) return;
                        dgrmRef = (AlfaReference)stack.Pop();
                        break;
                    case "Home":
                        anObject.SetSelection(new AlfaRefArray());
                        // Returns to the starting diagram and discards all history, so the next
                        // load disables Back and Home.
                        dgrmRef = homeRef;
                        stack.Clear();
                        break;
                    case "ActivateAggregation":
                        bAggregate = true;
                        break;
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
