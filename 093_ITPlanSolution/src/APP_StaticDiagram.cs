namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    ///<Summary>
    ///</Summary>
    [AlfaClass("PresentationObjectHandler")]
    public class APP_StaticDiagram : ObjectNavigationDiagram
    {
        //relation to Output of basic instance
        private AlfaReference diagramViewRef = AlfaReference.Empty;
        //from the Contexts diagram search filter
        private string diagramSearchXmlDef = "";

        /// <summary>
        /// This flag is set together with forwardedDiagram. GetDiagram returns the forwarded
        /// diagram once and then clears the flag, so the next call loads the diagram again.
        /// </summary>
        private bool bForwarded = false;
        private AlfaDiagram forwardedDiagram = null;

        public APP_StaticDiagram() : base()
        {
        }

        /// <summary>
        /// Changes in the copy the associated reference for the DiagramView projection (Output relation).
        /// Derives the diagram search information, either from the diagram search context instance (derived diagram search plan)
        /// or from the view definition of this view of the presentation object (see relation ContextView -> Controls).
        /// </summary>
        /// <param name="anObject"></param>
        private void Init(AlfaPresentationDiagram anObject)
        {
            // Init runs on every GetDiagram call, so the view reference and the search definition
            // are refreshed each time the diagram is drawn.
            diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
            if (anObject.Control != null && anObject.Control.ControlDef != null)
            {
                diagramSearchXmlDef = anObject.Control.XmlDef; //The xml def of the diagram search definition
            }
            // If the control supplies no diagram search definition, the definition of the view
            // itself is used instead.
            if (diagramSearchXmlDef == "")
            {
                diagramSearchXmlDef = anObject.View.ViewDef.XmlDef;
            }

            string cName = Cntx.GetClassName(anObject.BaseReference);
            AlfaReference appDiagram = GetApplicationDiagram(anObject.BaseReference);
            AlfaButton btn;
            btn = anObject.FindButtonByName("CopyApplicationDiagram");
            if (btn != null)
            {
                // Copy is offered only while no application diagram exists, and Delete only while
                // one does. The two buttons are therefore mutually exclusive.
                if (!appDiagram.IsEmpty) btn.Enabled = false;
                else btn.Enabled = true;
                // The selector matches the class of the base object, so the diagram can only be
                // copied from an object of the same kind. Other class names keep the selector the
                // button already had.
                switch (cName)
                {
                    case "Application": 
                        btn.ObjectSelector = "APP_Selector:APP_SelectorDef";
                        break;
                    case "ApplicationGroup":
                        btn.ObjectSelector = "StandardSelector:APPG_SelectorDef";
                        break;
                }
                // When the displayed object differs from the home object, both the copy and the
                // delete actions are disabled.
                if (!homeRef.Equals(baseRef)) btn.Enabled = false;
            }
            btn = anObject.FindButtonByName("DeleteApplicationDiagram");
            if (btn != null)
            {
                if (!appDiagram.IsEmpty) btn.Enabled = true;
                else btn.Enabled = false;
                if (!homeRef.Equals(baseRef))
                    btn.Enabled = false;
            }
            return;
        }

        /// <summary>
        ///	Returns the diagram to be displayed.
        /// </summary>
        /// <param name="anObject">the hosting presentation diagram object</param>
        /// <param name="aBaseRef">the starting point object for searching</param>
        /// <returns></returns>
        protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
        {
            Init(anObject); //Initially correct certain data

            // A forwarded diagram skips the search entirely, and init has already run before this
            // check.
            if (bForwarded == true && forwardedDiagram != null)
            {
                bForwarded = false;
                return forwardedDiagram;
            }
            AlfaReference r = DiagramUtility.GetDiagramReference(this.Cntx, aBaseRef, diagramSearchXmlDef);
            if (r.IsEmpty) return null;
            DiagramViewManager dvm = new DiagramViewManager(Cntx);
            // Once the diagram is loaded, bAggregate is reset so that later loads do not aggregate
            // unless it is set again. The diagram name is cleared when the load succeeds.
            AlfaDiagram d = dvm.LoadInformationFlowDiagram(anObject, r, anObject.ContextReference, diagramViewRef, bAggregate);
            if (d != null) d.Name = "";
            bAggregate = false;
            return d;
        }

        /// <summary>
        /// Checks whether this is a navigator instance which might provide a static diagram.
        /// </summary>
        /// <param name="aRef">reference to business process</param>
        /// <returns></returns>
        protected override bool IsNavigatorObject(AlfaReference aRef)
        {
            // An object counts as a navigator only if it carries diagram info and that info
            // resolves to an actual diagram reference.
            if (false == DiagramUtility.HasDiagramInfo(this.Cntx, aRef, this.diagramSearchXmlDef)) return false;
            AlfaReference r = DiagramUtility.GetDiagramReference(this.Cntx, aRef, this.diagramSearchXmlDef);
            if (r.IsEmpty) return false;
            return true;
        }

        /// <summary>
        /// The function copies the diagram of the input business process to 
        /// the one currently displayed.
        /// </summary>
        /// <param name="anObject">The object hosting the diagram view.</param>
        /// <param name="anInfo">Information describing the context of the action.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyApplicationDiagram")
                {
                    AlfaReference selected = anObject.BaseReference;
                    // These checks run in order: the source must not be the target, the target
                    // must have no application diagram yet, and the source must have one. Each
                    // check throws before any copy is made.
                    if (selected.Equals(anInfo.Reference)) throw new AlfaSolutionException(SolTr.Translate("You cannot copy a diagram to itself. You must select a different diagram to copy."));
                    AlfaReference appDiagram = GetApplicationDiagram(anObject.BaseReference);
                    if (!appDiagram.IsEmpty) throw new AlfaSolutionException(SolTr.Translate("A diagram has already been defined for the object. You must delete the existing diagram before you can create a new one."));
                    appDiagram = GetApplicationDiagram(anInfo.Reference);
                    if (appDiagram.IsEmpty) throw new AlfaSolutionException(SolTr.Translate("No application diagram has been found for the selected object."));
                    // The target receives a fresh copy of the source's diagram, not a shared
                    // relation to the same diagram.
                    AlfaReference copy = DiagramManager.CreateDiagramCopy(Cntx, appDiagram);
                    Cntx.AddRelation(selected, "Diagrams", copy);
                }
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Defines an object selector.
        /// In case of the copy action the object selector must display
        /// all applications or application groups, which have a defined diagram.
        /// </summary>
        /// <param name="anObject">The object hosting the diagram view.</param>
        /// <param name="anInfo">Information describing the context of the action.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button.Name == "CopyApplicationDiagram")
                {
                    if (Cntx.GetClassName(anObject.BaseReference) == "ApplicationGroup")
                    {
                        anInfo.SelectorInfo.Caption = "Select Application Group To Copy Diagram From";
                        // The selector lists only objects of the same class that already have
                        // diagrams. The check at the copy step still rejects a source whose
                        // diagrams include no ApplicationDiagram.
                        anInfo.SelectorInfo.AddClassSql("ApplicationGroup", "Diagrams IS NOT NULL");
                        anInfo.SelectorInfo.MultiSelect = false;
                    }
                    else
                    {
                        anInfo.SelectorInfo.Caption = "Select Application To Copy Diagram From";
                        anInfo.SelectorInfo.AddClassSql("Application", "Diagrams IS NOT NULL");
                        anInfo.SelectorInfo.MultiSelect = false;
                    }
                }
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// This method is invoked by the action handler of the presentation object.
        /// </summary>
        /// <param name="anObject">Presentation object.</param>
        /// <param name="anInfo">Information about the context of the action execution.</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DeleteApplicationDiagram")
                {
                    AlfaReference appDiagram = GetApplicationDiagram(anObject.BaseReference);
                    if (!appDiagram.IsEmpty)
                        Cntx.DeleteInstance(appDiagram);
                }
                else base.OnExecuteAction(anObject, anInfo);
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Method checks whether the selected diagram exists,
        /// if no valid reference to a diagram instance is found,
        /// the function creates a new diagram instance and relates it to the application.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public virtual void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
                // Objects derived from USERPROJECT open their own diagram directly, without
                // searching.
                if (cls != null && cls.HasParent("USERPROJECT"))
                {
                    //we retrieve the diagram from the version instance, 
                    //whose associated diagram has to be displayed.
                    anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, anObject.BaseReference, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
                    return;
                }

                string diagramSearchDef = GetDiagramInfoXml(anObject.View);
                AlfaReference r = DiagramUtility.GetDiagramReference(Cntx, anObject.BaseReference, diagramSearchDef);
                if (!r.IsEmpty)
                {
                    anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, r, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
                }
                else
                {
                    string name = Cntx.GetStrValue(anObject.BaseReference, "Name");
                    // When no diagram is found, the open action becomes a create action named
                    // after the object.
                    anInfo.Parameters = DiagramUtility.GetCreateDiagramData(Cntx, anObject.BaseReference, diagramSearchDef, name);
                }
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        protected string GetDiagramInfoXml(AlfaView aView)
        {
            string diagramSearchDef = aView.ViewDef.XmlDef;
            // The view definition takes precedence here. This is the reverse of Init, where the
            // control definition comes first.
            if (diagramSearchDef == "")
            {
                AlfaControl diagramControl = aView.FindControlBySubType("Diagram");
                if (diagramControl != null)
                {
                    diagramSearchDef = diagramControl.ControlDef.XmlDef;
                }
            }
            return diagramSearchDef;
        }

        /// <summary>
        /// Returns the first related diagram of class ApplicationDiagram, or Empty if there is
        /// none. Diagrams of other classes are ignored.
        /// </summary>
        private AlfaReference GetApplicationDiagram(AlfaReference aRef)
        {
            AlfaRefArray r = Cntx.GetRefArrayValue(aRef, "Diagrams");
            if (r.Count == 0) return AlfaReference.Empty;
            int appDiagram = Cntx.GetClassId("ApplicationDiagram");
            for (int i = 0; i < r.Count; i++)
                if (r[i].ClassId == appDiagram) return r[i];
            return AlfaReference.Empty;
        }
    }
}
