using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// An object view whose base object is chosen with a selector instead of an explorer tree
    /// (explorers of type SelectorBased, object-view reports). It shows one right view; setting
    /// the base reference (the selector's result) rebuilds that view for the selected object.
    /// </summary>
    public class SelectorBasedObjectView : AlfaPresentationObject
    {
        private AlfaExplorerDef explDef;
        private AlfaView rightView;
        private bool bVisible = true;

        /// <summary>
        /// The explorer definition comes from the control's tag object, or else is looked up by
        /// the control's source. When none is found (e.g. the generic object viewer of a report),
        /// a stand-alone definition with an object view is created, so ExplorerDef is never null.
        /// </summary>
        public SelectorBasedObjectView(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            // The "S" suffix keeps this object's id different from the id of the hosting control.
            id = aControl.Id + "S";

            explDef = (aControl.ControlDef as AlfaObjectDef)?.TagObject as AlfaExplorerDef;
            if (explDef == null && !string.IsNullOrEmpty(aControl.Source))
            {
                explDef = ms.ViewManager.GetExplorerDef(aControl.Source);
            }
            if (explDef == null)
            {
                explDef = new AlfaExplorerDef("SystemSelector_" + id);
                explDef.Caption = aView != null && aView.ViewDef != null ? aView.ViewDef.Caption : "";
                explDef.HasObjectView = true;
            }

            rightView = new AlfaView(ms, id + "_OV");
            rightView.Parent = this;
            rightView.Activator = this;
            rightView.Explorer = this;
            rightView.SetViewDef(new AlfaViewDef());
        }

        public AlfaExplorerDef ExplorerDef
        {
            get { return explDef; }
        }

        /// <summary>
        /// The view that shows the selected object.
        /// </summary>
        public AlfaView RightView
        {
            get { return rightView; }
        }

        /// <summary>
        /// The object view of the right view; null while no object is shown.
        /// </summary>
        public AlfaObjectView ObjectView
        {
            get { return rightView != null ? rightView.ObjectView : null; }
        }

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        /// <summary>
        /// True when the selector (the search field that picks the base object) is shown above the
        /// right view, i.e. while the selector is visible.
        /// </summary>
        public bool HasSelectorPanel()
        {
            return bVisible;
        }

        /// <summary>
        /// The selected base object with its display text, for the selector's search field; empty
        /// while none is selected.
        /// </summary>
        public AlfaRefImage BaseRefImage
        {
            get
            {
                if (BaseReference.IsEmpty)
                {
                    return new AlfaRefImage();
                }
                return new AlfaRefImage(BaseReference, rightView != null ? rightView.CreateBaseRefImage(BaseReference) : "");
            }
        }

        /// <summary>
        /// Takes the selected object as base reference and rebuilds the right view for it; an
        /// empty reference leaves the right view empty.
        /// </summary>
        public override void SetBaseReference(AlfaReference aRef)
        {
            base.SetBaseReference(aRef);
            if (rightView == null)
            {
                return;
            }
            rightView.SaveSettings();
            try
            {
                rightView.CreateFromExplorerNode(explDef, aRef);
            }
            finally
            {
                rightView.Explorer = this;
            }
        }

        /// <summary>
        /// The selection is the base object, when one is selected.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray rA = new AlfaRefArray();
            if (!BaseReference.IsEmpty)
            {
                rA.Add(BaseReference);
            }
            return rA;
        }

        protected override void RescanInternal()
        {
            bRescaned = true;
            EnableAllButtons(true);
            SetBaseReference(BaseReference);
        }

        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (rightView != null)
            {
                rightView.GetChildObjects(anArray);
            }
        }

        /// <summary>
        /// Yields this object first and then the right view's children, in the same order as
        /// GetChildObjects.
        /// </summary>
        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;

            if (rightView != null)
            {
                foreach (var childObject in rightView.TraverseChildObjects())
                {
                    yield return childObject;
                }
            }
        }

        public override void SetId(string anId)
        {
            id = anId;
            if (rightView != null)
            {
                rightView.SetId("OV");
            }
        }

        public override string WriteId(string aStr, int level)
        {
            aStr = aStr + new string(' ', level * 4) + "SelectorBasedObjectView: " + id + "\r\n";
            if (rightView != null)
            {
                aStr = rightView.WriteId(aStr, level + 1);
            }
            return aStr;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (rightView != null)
            {
                rightView.Dispose();
            }
        }

        public override void Clear()
        {
            base.Clear();
            if (rightView != null)
            {
                rightView.Clear();
            }
        }
    }
}
