/*
 * Builds one-control views and makes them the application's current view: either the expand
 * desktop or one of many designer presentation objects. Each static factory describes a view with
 * a single Fill-docked Presentation control, builds and initialises an AlfaView from the app's
 * ModelSource, looks that control up by name, and attaches a new presentation object to it before
 * switching the current view. Most factories first compare the current view's name with their own
 * view name and, on a match, return the object already attached instead of building again.
 * GetDesigner reads the same designer control back from whatever view is current. Instances only
 * hold the expand module list loaded in Init.
 */
#region NuGet & Usings
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Newtonsoft.Json;
using AlfaCore;
using QuanoLix;
using PrideRen;

#endregion

namespace ZendeLin
{
    /// <summary>
    /// Presentation object of the expand view; CreateExpandView attaches one instance to the
    /// "expand" control. The static members are the view factories, and they do not touch instance
    /// state.
    /// </summary>
    public class AlfaExpandDesktop : AlfaPresentationObject
    {
        /// <summary>
        /// Name of the single control in every designer view, used again by the reuse branches and
        /// by GetDesigner to find that control. A designer is only found if its view was built with
        /// this same name. The expand view does not use it; its control is named "expand".
        /// </summary>
        public const string DesignerCtrlName = "expnddsgnr_ctrl";

        #region Properties, UI State
        /// <summary>
        /// Starts as an empty list so Modules does not return null before Init. Init replaces this
        /// reference rather than adding to the list.
        /// </summary>
        List<AlfaExpandModule> modules = new List<AlfaExpandModule>();
        #endregion
        #region CTor
        /// <summary>
        /// Only forwards the view and control to the base class; modules stay empty until Init
        /// runs, which CreateExpandView does right after construction.
        /// </summary>
        public AlfaExpandDesktop(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Base initialisation runs before the module list is fetched; CreateExpandView calls this
        /// once after constructing the desktop.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Each call swaps in the list returned by the expand manager, so calling Init twice
            // refetches instead of appending.
            modules = ms.ExpandManager.GetExpandModules();
        }
        /// <summary>
        /// Hands out the live list reference, so a caller that changes the list changes this
        /// object's state.
        /// </summary>
        public List<AlfaExpandModule> Modules { get { return modules; } }
        #endregion

        #region Create Design Consoles
        /// <summary>
        /// Entry point for the Expand view.
        /// </summary>
        public static void CreateExpandView(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaViewDef aViewDef = new AlfaViewDef();
            // No code in this class compares this name, so every call builds a new expand view;
            // there is no reuse branch as in the designer factories.
            aViewDef.Name = "Briritor Expand";
            aViewDef.IsCustomizable = false;

            // Create AlfaControl
            AlfaControlDef aContDef = new AlfaControlDef();
            // The control is named "expand", not DesignerCtrlName, and the lookup below uses this
            // same string; if the two ever differ, no desktop is attached.
            aContDef.Name = "expand";
            aContDef.Type = "Presentation";
            aContDef.SubType = "ExpandDesktop";
            aContDef.Dock = "Fill";
            aViewDef.Controls.Add(aContDef);

            // Create AlfaView
            AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "expand_" + AlfaViewManager.GetNextRuntimeID());
            // The id gets a runtime suffix, e.g. "expand_12" when GetNextRuntimeID returns 12. The
            // view is initialised before its control is looked up.
            aView.Init();

            // When no control named "expand" is found, nothing is attached, but the view is still
            // made current below.
            AlfaControl aCont = aView.FindControlByName("expand");
            if (aCont != null)
            {
                // Here Init runs before the desktop is attached and before its Id is set. Designer
                // factories set Id before Init.
                AlfaExpandDesktop expdsk = new AlfaExpandDesktop(aView, aCont);
                expdsk.Init();
                aCont.PresentationObject = expdsk;
                // The Id is derived from the control id, e.g. control id "c1" gives "c1_expand".
                expdsk.Id = aCont.Id + "_expand";
            }
            // No Dispose is called on the previous current view here, whereas the designer
            // factories dispose it before switching.
            anApp.SetCurrentView(aView);
        }

        /// <summary>
        /// Create Expand GP Designer View
        /// </summary>
        public static GPDesigner CreateGuidePageDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            GPDesigner designer = null;

            // See if the current view is already a GP designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("ALFA_GPD"))
            {
                // Reached when there is no current view or its name is not "ALFA_GPD".
                // String.Equals is ordinal and case-sensitive, so a view named "alfa_gpd" would
                // not match and a new view would be built.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "ALFA_GPD";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                // The control definition is added to the view definition before its fields are
                // set; the view itself is only built further down, after every field has been
                // filled in.
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "GPDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "GPD_1");
                // Unlike the other designer factories, this view id is the fixed "GPD_1" with no
                // runtime suffix, so every guide page designer view gets the same id.
                aView.Init();

                // set controls presentation object = new GP designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The designer is built for the view and control it will live in, and gets an
                    // Id ending in "_po1", e.g. control "ctl3" gives "ctl3_po1".
                    designer = new GPDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    // In this factory the designer is attached to the control before Init runs;
                    // the other designer factories call Init first and attach afterwards.
                    aCont.PresentationObject = designer;
                    designer.Init();
                }
                // The old view is disposed only after the new one is built, so an exception during
                // construction leaves the old view current and undisposed. When the control lookup
                // failed, the old view is still disposed and replaced, and the method returns
                // null.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse branch. CurrentView is non-null here because the || test above
                // short-circuits on null. The existing designer is returned as it is, without
                // another Init.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The as cast yields null instead of throwing when the attached object is not
                    // a GPDesigner.
                    designer = aCont.PresentationObject as GPDesigner;
                }
            }

            
            // Null means that either the control was not found or the attached object had another
            // type.
            return designer;
        }

        /// <summary>
        /// Create Class Model Designer View
        /// </summary>
        public static AlfaClassDesigner CreateClassDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaClassDesigner designer = null;

            // See if the current view is already a Class designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("ClassDesigner"))
            {
                // Same build-or-reuse pattern as CreateGuidePageDesigner, keyed on the view name
                // "ClassDesigner". Here the view id has a runtime suffix and Init runs before
                // attaching.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "ClassDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "ClassDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "ClassDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The view id combines the name and a runtime id, e.g. a runtime id of 5 gives
                // "ClassDesigner_5".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Order in this and most later factories: set Id, run Init, then attach to the
                    // control, so the designer is initialised before the control refers to it.
                    designer = new AlfaClassDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The previous view is disposed only after its replacement exists; SetCurrentView
                // is then given the new view even when no designer was attached.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // A matching view name is trusted as proof that the class designer is already
                // open; its attached object is returned without being rebuilt.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // A different or missing presentation object yields null here rather than an
                    // exception.
                    designer = aCont.PresentationObject as AlfaClassDesigner;
                }
            }
            return designer;
        }

        /// <summary>
        /// Create PM Designer View
        /// </summary>
        public static AlfaPMDesigner CreatePMDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaPMDesigner designer = null;

            // See if the current view is already a PM designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("PMDesigner"))
            {
                // Rebuilds unless the current view is already named "PMDesigner"; this exact
                // string is what the reuse check above compares against, so both must stay equal.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "PMDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "PMDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "PMDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // With a runtime id of 9 the view id becomes "PMDesigner_9".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The SubType "PMDesigner" is set on the control definition; the designer
                    // object attached here is created directly by this factory.
                    designer = new AlfaPMDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // If the new view's control was missing, the old view is still disposed, so the
                // caller gets null while the screen has already switched.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Lookup in the already open PM designer view; it only succeeds when that view was
                // built with DesignerCtrlName as its control name.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaPMDesigner;
                }
            }
            // Returns the new designer, the reused one, or null.
            return designer;
        }

        /// <summary>
        /// Create Icon Designer View
        /// </summary>
        public static AlfaIconDesigner CreateIconDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaIconDesigner designer = null;

            // See if the current view is already an icon designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("IconDesigner"))
            {
                // Build path for the icon designer, taken when the current view is absent or has
                // any name other than "IconDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "IconDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "IconDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "IconDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The view is initialised before FindControlByName, so the control described by
                // aContDef can be looked up right after this call.
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The Id is set before Init, so the designer already carries its final Id
                    // while it initialises.
                    designer = new AlfaIconDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // Disposal follows the full build of the replacement view, the same order as in
                // the other designer factories.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse branch: returns whatever IconDesigner-typed object is attached to the
                // designer control.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaIconDesigner;
                }
            }
            // Null when the lookup failed or the attached object is of another type.
            return designer;
        }

        /// <summary>
        /// Create Admin Designer View
        /// </summary>
        public static AlfaAdminDesigner CreateAdminDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaAdminDesigner designer = null;

            // See if the current view is already a admin designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("AdminDesigner"))
            {
                // Build path for the admin designer view named "AdminDesigner"; any other current
                // view, including another designer, is replaced and disposed.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "AdminDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "AdminDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "AdminDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The view id gets a runtime suffix, e.g. "AdminDesigner_3".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The new designer is attached to the control only after its Init has
                    // returned.
                    designer = new AlfaAdminDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The null check covers the first view of the session, when there is nothing to
                // dispose yet.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // The reuse branch does not re-run Init, so the returned designer keeps whatever
                // state it had in the open view.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaAdminDesigner;
                }
            }
            // The caller must handle a null result.
            return designer;
        }

        /// <summary>
        /// Create ADIF Designer View
        /// </summary>
        public static AlfaADIFDesigner CreateADIFDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaADIFDesigner designer = null;

            // See if the current view is already an ADIF designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("ADIFDesigner"))
            {
                // Builds a new view unless one named "ADIFDesigner" is current; the name
                // comparison is case-sensitive.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "ADIFDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "ADIFDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "ADIFDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The runtime id suffix yields ids such as "ADIFDesigner_4".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The designer is constructed on the newly built view and its one control,
                    // then given an Id ending in "_po1".
                    designer = new AlfaADIFDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The previously current view is disposed before the new one is set as current.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: the ADIF designer already attached to the open view is returned
                // unchanged.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaADIFDesigner;
                }
            }
            // Null if the control was not found or held another presentation type.
            return designer;
        }

        /// <summary>
        /// Create AEMFDesigner View
        /// </summary>
        public static AlfaAEMFDesigner CreateAEMFDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaAEMFDesigner designer = null;

            // See if the current view is already an AEMF designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("AEMFDesigner"))
            {
                // Same build-or-reuse pattern, keyed on "AEMFDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "AEMFDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "AEMFDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "AEMFDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // With runtime id 21 the id is "AEMFDesigner_21".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Here too, Id is set before Init and the control is only pointed at the
                    // designer after Init.
                    designer = new AlfaAEMFDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // Old view disposal happens after the new view is complete.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse path for an AEMF designer view that is already current.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaAEMFDesigner;
                }
            }
            // Returns the designer or null.
            return designer;
        }
        /// <summary>
        /// Create Data Workbench Designer View
        /// </summary>
        public static AlfaDataWorkbenchDesigner CreateDataWorkbenchDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaDataWorkbenchDesigner designer = null;

            // See if the current view is already a Data Workbench designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("DataWorkbenchDesigner"))
            {
                // Builds the data workbench designer view unless a view named
                // "DataWorkbenchDesigner" is already current.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "DataWorkbenchDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "DataWorkbenchDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "DataWorkbenchDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The view id gets the same kind of runtime suffix, e.g.
                // "DataWorkbenchDesigner_6".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The designer is created and initialised before the control refers to it.
                    designer = new AlfaDataWorkbenchDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // Disposes the view being replaced, once the new view exists.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: returns the already attached designer when its type matches.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaDataWorkbenchDesigner;
                }
            }
            // Null on a missing control or a type mismatch.
            return designer;
        }
        
        /// <summary>
        /// Create Report Designer View
        /// </summary>
        public static AlfaReportDesigner CreateReportDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaReportDesigner designer = null;

            // See if the current view is already a report designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("ReportDesigner"))
            {
                // Build path for the report designer, keyed on the view name "ReportDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "ReportDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "ReportDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "ReportDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // Example id: runtime id 2 gives "ReportDesigner_2".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Id is set first, then Init, then the designer is attached to the control.
                    designer = new AlfaReportDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The old view is disposed only after the report designer view is built.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: no new view is made while "ReportDesigner" is current.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaReportDesigner;
                }
            }
            // Null when no matching designer was found or created.
            return designer;
        }

        /// <summary>
        /// Create Publication Designer View
        /// </summary>
        public static AlfaPublicationDesigner CreatePublicationDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaPublicationDesigner designer = null;

            // See if the current view is already a publication designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("PublicationDesigner"))
            {
                // Build path for the view named "PublicationDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "PublicationDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "PublicationDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "PublicationDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The id has a runtime suffix, e.g. "PublicationDesigner_8".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Same Id, Init, attach order as the other designer factories.
                    designer = new AlfaPublicationDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // Replaces and disposes the previous view.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: an open publication designer is returned as is.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaPublicationDesigner;
                }
            }
            // Returns the designer or null.
            return designer;
        }

        /// <summary>
        /// Create Survey Designer View
        /// </summary>
        public static AlfaSurveyDesigner CreateSurveyDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaSurveyDesigner designer = null;

            // See if the current view is already a Survey designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("SurveyDesigner"))
            {
                // Build path for the survey designer view named "SurveyDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "SurveyDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "SurveyDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "SurveyDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The id has a runtime suffix, e.g. "SurveyDesigner_11".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The designer is created, given its "_po1" Id and initialised before being
                    // attached.
                    designer = new AlfaSurveyDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The current view, if any, is disposed after the replacement is ready.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: returns the attached survey designer while that view is current.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaSurveyDesigner;
                }
            }
            // Null on a missing control or a wrong type.
            return designer;
        }

        /// <summary>
        /// Create Workflow Designer View
        /// </summary>
        public static AlfaWorkflowDesigner CreateWorkflowDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaWorkflowDesigner designer = null;

            // See if the current view is already a Workflow designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("WorkflowDesigner"))
            {
                // Build path for the workflow designer, keyed on "WorkflowDesigner".
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "WorkflowDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "WorkflowDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "WorkflowDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // The id has a runtime suffix, e.g. "WorkflowDesigner_1".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Initialised before attachment, as in the other designer factories after the
                    // guide page one.
                    designer = new AlfaWorkflowDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // Disposes the view being replaced.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse path when "WorkflowDesigner" is already the current view.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaWorkflowDesigner;
                }
            }
            // Returns the designer or null.
            return designer;
        }

        /// <summary>
        /// Create Utilities Designer View
        /// </summary>
        public static AlfaUtilitiesDesigner CreateUtilitiesDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaUtilitiesDesigner designer = null;

            // See if the current view is already a Utilitys designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("UtilDesigner"))
            {
                // The view name used here and in the reuse check is "UtilDesigner", not the
                // method's "Utilities", and both strings must stay equal for reuse to work.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "UtilDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "UtilDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "UtilDesigner" + AlfaViewManager.GetNextRuntimeID());
                // Unlike the other factories, no underscore separates the name and the runtime id,
                // so runtime id 7 gives "UtilDesigner7" rather than "UtilDesigner_7".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Id is set, Init runs, then the control is pointed at the designer.
                    designer = new AlfaUtilitiesDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The old view is disposed only after the new one is built.
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse: returns the attached utilities designer while "UtilDesigner" is current.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaUtilitiesDesigner;
                }
            }
            // Returns the designer or null.
            return designer;
        }


        /// <summary>
        /// Create Customize Designer View
        /// </summary>
        public static AlfaCustomizeDesigner CreateCustomizeDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaView aView = null;
            // Declared up front because both the early-return branch and the build path below use
            // these two variables.
            AlfaControl aCont = null;
            
            // The test is inverted here, with an early return: a matching current view is reused,
            // and anything else falls through to the build path. The view name
            // "CustomizeDeigner_View" is matched exactly as spelled.
            if (anApp.CurrentView != null && anApp.CurrentView.Name.Equals("CustomizeDeigner_View"))
            {
                aView = anApp.CurrentView;
                aCont = aView.FindControlByName(DesignerCtrlName);
                // This branch uses a hard cast, not as: an attached object of another type throws
                // InvalidCastException, while a null object or a missing control gives null.
                if (aCont != null)
                    return (AlfaCustomizeDesigner)aCont.PresentationObject;
                else
                    return null;
            }
            

            // The view definition's Name must stay identical to the string in the reuse check
            // above.
            AlfaViewDef aViewDef = new AlfaViewDef();
            aViewDef.Name = "CustomizeDeigner_View";
            aViewDef.IsCustomizable = false;

            // Create AlfaControl
            AlfaControlDef aContDef = new AlfaControlDef();
            aViewDef.Controls.Add(aContDef);
            aContDef.Name = DesignerCtrlName;
            aContDef.Type = "Presentation";
            // The SubType is "ViewDesigner", the same value CreateViewDesigner uses; the view name
            // and the class attached below are what set this view apart.
            aContDef.SubType = "ViewDesigner";
            aContDef.Dock = "Fill";

            // Create AlfaView
            aView = new AlfaView(anApp.ModelSource, aViewDef, "CustomizeDesigner");
            // A fixed view id "CustomizeDesigner" with no runtime suffix, so every customize view
            // gets the same id.
            aView.Init();

            // Remains null if the control lookup below fails, and that null is then returned after
            // the view switch.
            AlfaCustomizeDesigner designer = null;
            // set control's presentation object = new designer presentation object
            aCont = aView.FindControlByName(DesignerCtrlName);
            if (aCont != null)
            {
                // Same Id, Init, attach order as most designer factories.
                designer = new AlfaCustomizeDesigner(aView, aCont);
                designer.Id = aCont.Id + "_po1";
                designer.Init();
                aCont.PresentationObject = designer;
            }
            // The previous view is disposed after the new one is built, even when no designer
            // could be attached.
            if (anApp.CurrentView != null)
                anApp.CurrentView.Dispose();
            anApp.SetCurrentView(aView);

            // Returns the new designer, or null when the control was missing.
            return designer;
        }


        /// <summary>
        /// Create View Designer View
        /// </summary>
        public static AlfaWebViewDesigner CreateViewDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaView aView = null;
            AlfaControl aCont = null;

            // Reuse check on the exact name "ViewDesigner_View", case-sensitive; on a match the
            // method returns early.
            if (anApp.CurrentView != null && anApp.CurrentView.Name.Equals("ViewDesigner_View"))
            {
                aView = anApp.CurrentView;
                aCont = aView.FindControlByName(DesignerCtrlName);
                // Hard cast: an attached object of another type throws instead of returning null.
                if (aCont != null)
                    return (AlfaWebViewDesigner)aCont.PresentationObject;
                else
                    return null;
            }


            // Build path. The name set here is what later calls compare against for reuse.
            AlfaViewDef aViewDef = new AlfaViewDef();
            aViewDef.Name = "ViewDesigner_View";
            aViewDef.IsCustomizable = false;

            // Create AlfaControl
            AlfaControlDef aContDef = new AlfaControlDef();
            aViewDef.Controls.Add(aContDef);
            aContDef.Name = DesignerCtrlName;
            aContDef.Type = "Presentation";
            aContDef.SubType = "ViewDesigner";
            aContDef.Dock = "Fill";

            // Create AlfaView
            aView = new AlfaView(anApp.ModelSource, aViewDef, "ViewDesigner_Id");
            // Fixed view id "ViewDesigner_Id" with no runtime suffix.
            aView.Init();

            AlfaWebViewDesigner designer = null;
            // set control's presentation object = new designer presentation object
            aCont = aView.FindControlByName(DesignerCtrlName);
            if (aCont != null)
            {
                designer = new AlfaWebViewDesigner(aView, aCont);
                // This designer calls CreatePresentationDef right after construction, before Id is
                // set and before Init, and keeps that order.
                designer.CreatePresentationDef();
                designer.Id = aCont.Id + "_po1";
                designer.Init();
                aCont.PresentationObject = designer;
            }
            // Old view disposal comes after the web view designer is built and attached.
            if (anApp.CurrentView != null)
                anApp.CurrentView.Dispose();
            anApp.SetCurrentView(aView);

            // Null only when the designer control was not found.
            return designer;
        }

        /// <summary>
        /// Create DShape Designer View
        /// </summary>
        public static AlfaDShapeDesigner CreateDShapeDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaView aView = null;
            AlfaControl aCont = null;

            // Early-return reuse when "DShapeDesigner_View" is current; a missing control there
            // returns null without building a new view.
            if (anApp.CurrentView != null && anApp.CurrentView.Name.Equals("DShapeDesigner_View"))
            {
                aView = anApp.CurrentView;
                aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                    return (AlfaDShapeDesigner)aCont.PresentationObject;
                else
                    return null;
            }


            // The view definition name must match the reuse check above.
            AlfaViewDef aViewDef = new AlfaViewDef();
            aViewDef.Name = "DShapeDesigner_View";
            aViewDef.IsCustomizable = false;

            // Create AlfaControl
            AlfaControlDef aContDef = new AlfaControlDef();
            aViewDef.Controls.Add(aContDef);
            aContDef.Name = DesignerCtrlName;
            aContDef.Type = "Presentation";
            aContDef.SubType = "DShapeDesigner";
            aContDef.Dock = "Fill";

            // Create AlfaView
            aView = new AlfaView(anApp.ModelSource, aViewDef, "DShapeDesigner_Id");
            // Fixed view id "DShapeDesigner_Id"; no runtime id is requested.
            aView.Init();

            AlfaDShapeDesigner designer = null;
            // set control's presentation object = new designer presentation object
            aCont = aView.FindControlByName(DesignerCtrlName);
            if (aCont != null)
            {
                designer = new AlfaDShapeDesigner(aView, aCont);
                // As with the web view designer, CreatePresentationDef runs before Id and Init.
                designer.CreatePresentationDef();
                designer.Id = aCont.Id + "_po1";
                designer.Init();
                aCont.PresentationObject = designer;
            }
            // Disposes and replaces the previous view.
            if (anApp.CurrentView != null)
                anApp.CurrentView.Dispose();
            anApp.SetCurrentView(aView);

            // Returns the designer, or null if the control lookup failed.
            return designer;
        }

        /// <summary>
        /// Create WFDiagram Designer View
        /// </summary>
        public static AlfaWFDiagramDesigner CreateWFDiagramDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaView aView = null;
            AlfaControl aCont = null;

            // Early-return reuse when "WFDiagramDesigner_View" is current; the attached object is
            // hard-cast.
            if (anApp.CurrentView != null && anApp.CurrentView.Name.Equals("WFDiagramDesigner_View"))
            {
                aView = anApp.CurrentView;
                aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                    return (AlfaWFDiagramDesigner)aCont.PresentationObject;
                else
                    return null;
            }


            AlfaViewDef aViewDef = new AlfaViewDef();
            aViewDef.Name = "WFDiagramDesigner_View";
            aViewDef.IsCustomizable = false;

            // Create AlfaControl
            AlfaControlDef aContDef = new AlfaControlDef();
            aViewDef.Controls.Add(aContDef);
            aContDef.Name = DesignerCtrlName;
            aContDef.Type = "Presentation";
            // The control SubType matches the view's theme, "WFDiagramDesigner".
            aContDef.SubType = "WFDiagramDesigner";
            aContDef.Dock = "Fill";

            // Create AlfaView
            aView = new AlfaView(anApp.ModelSource, aViewDef, "WFDiagramDesigner_Id");
            // Fixed view id "WFDiagramDesigner_Id".
            aView.Init();

            AlfaWFDiagramDesigner designer = null;
            // set control's presentation object = new designer presentation object
            aCont = aView.FindControlByName(DesignerCtrlName);
            if (aCont != null)
            {
                designer = new AlfaWFDiagramDesigner(aView, aCont);
                // CreatePresentationDef, then Id, then Init, then attach: the same sequence as the
                // other two designers that build their own presentation definition.
                designer.CreatePresentationDef();
                designer.Id = aCont.Id + "_po1";
                designer.Init();
                aCont.PresentationObject = designer;
            }
            // The old view is disposed once the diagram designer view exists.
            if (anApp.CurrentView != null)
                anApp.CurrentView.Dispose();
            anApp.SetCurrentView(aView);

            // Returns the designer or null.
            return designer;
        }

        /// <summary>
        /// Create Decision Model Designer View
        /// </summary>
        public static AlfaDMDesigner CreateDMDesigner(AlfaPresentationApp anApp)
        {
            // Create AlfaView
            AlfaDMDesigner designer = null;

            // See if the current view is already a DM designer...
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("DMDesigner"))
            {
                // Build-or-reuse pattern keyed on "DMDesigner", with the if/else form and an as
                // cast.
                AlfaViewDef aViewDef = new AlfaViewDef();
                aViewDef.Name = "DMDesigner";
                aViewDef.IsCustomizable = false;

                // Create AlfaControl
                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "DMDesigner";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "DMDesigner_" + AlfaViewManager.GetNextRuntimeID());
                // Runtime id 13 gives the view id "DMDesigner_13".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Id, Init, then attach.
                    designer = new AlfaDMDesigner(aView, aCont);
                    designer.Id = aCont.Id + "_po1";
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                if (anApp.CurrentView != null)
                    anApp.CurrentView.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                // Reuse path; CurrentView is non-null here because of the short-circuit above.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    designer = aCont.PresentationObject as AlfaDMDesigner;
                }
            }
            // Null on a missing control or a type mismatch.
            return designer;
        }

        /// <summary>
        /// Same build-or-reuse pattern, keyed on "SystemAdministrator". The two path arguments are
        /// only used when a new designer is built; the reuse branch ignores them and returns the
        /// designer created with the earlier arguments.
        /// </summary>
        public static SysAdminDesigner CreateSysAdminDesigner(AlfaPresentationApp anApp, string samlConfigBasePath, string selfSignedCertPath)
        {
            SysAdminDesigner designer = null;

            // The view is rebuilt unless it is already the current view, so new path values only
            // take effect after the user has left this view.
            if (anApp.CurrentView == null || !anApp.CurrentView.Name.Equals("SystemAdministrator"))
            {
                // An object initializer sets the same Name and IsCustomizable fields that the
                // other factories set line by line.
                AlfaViewDef aViewDef = new AlfaViewDef
                {
                    Name = "SystemAdministrator",
                    IsCustomizable = false
                };

                AlfaControlDef aContDef = new AlfaControlDef();
                aViewDef.Controls.Add(aContDef);
                aContDef.Name = DesignerCtrlName;
                aContDef.Type = "Presentation";
                aContDef.SubType = "SystemAdministrator";
                aContDef.Dock = "Fill";

                // Create AlfaView
                AlfaView aView = new AlfaView(anApp.ModelSource, aViewDef, "SystemAdministrator_" + AlfaViewManager.GetNextRuntimeID());
                // The id has a runtime suffix, e.g. "SystemAdministrator_2".
                aView.Init();

                // set control's presentation object = new designer presentation object
                AlfaControl aCont = aView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The constructor receives both path strings; the initializer sets Id before
                    // Init runs below, keeping the Id, Init, attach order.
                    designer = new SysAdminDesigner(aView, aCont, samlConfigBasePath, selfSignedCertPath)
                               {
                                   Id = aCont.Id + "_po1"
                               };
                    designer.Init();
                    aCont.PresentationObject = designer;
                }
                // The null-conditional call disposes the old view only when one exists, the same
                // as the explicit null checks elsewhere.
                anApp.CurrentView?.Dispose();
                anApp.SetCurrentView(aView);
            }
            else
            {
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // Reuse: an attached object of another type gives null here.
                    designer = aCont.PresentationObject as SysAdminDesigner;
                }
            }
            // Returns the designer or null.
            return designer;
        }

        #endregion
        #region Public Methods for WebDrawPanel and AFormsDrawPanel

        /// <summary>
        /// Returns whichever WebDesignerBase is attached to the designer control of the current
        /// view, without building anything. Unlike the factories it does not check CurrentView for
        /// null, so calling it with no current view throws NullReferenceException.
        /// </summary>
        public static WebDesignerBase GetDesigner(AlfaPresentationApp anApp)
        {
            WebDesignerBase designer = null;
            {
                // Finds the designer only in views whose control was named DesignerCtrlName; the
                // expand view's "expand" control is not found here.
                AlfaControl aCont = anApp.CurrentView.FindControlByName(DesignerCtrlName);
                if (aCont != null)
                {
                    // The as cast returns null for any attached object that does not derive from
                    // WebDesignerBase.
                    designer = aCont.PresentationObject as WebDesignerBase;
                }
            }
            // Null when the control is missing or holds another type.
            return designer;
        }

        #endregion
    }
}
