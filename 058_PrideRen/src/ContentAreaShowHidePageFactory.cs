/*
 * Builds a popup sub-view for a presentation object entirely in code, without a stored layout.
 * Create makes a graphic view definition and, through CreateControls, adds a top-docked panel
 * holding one submit button and a list that fills the remaining space. Event methods are bound by
 * name to the class ContentAreaShowHidePageSubViewHandler. The built view carries the presentation
 * object and its ObjectDef as globals, is registered as a sub-view, and is placed on the left
 * under right-to-left cultures, otherwise on the right.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Globalization;
using PrideRen.Infrastructure;
using PrideRen.ContentArea;

namespace PrideRen
{
	internal class ContentAreaShowHidePageFactory : AlfaPresentationObjectSubViewFactory
	{
    /// <summary>
    /// Instance state replaced on every Create call, so it refers only to the most recently built
    /// panel.
    /// </summary>
    private PanelDef aPanelCtrl;
    private AlfaControlDef aCombo;

    public ContentAreaShowHidePageFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) 
      : base(aPmAccessor, presentationHelper)
    {    
    }

    public override SubView Create(AlfaPresentationObject po)
    {
      var buttonOperation = (string)po.Globals[AlfaPresentationObjectSubView.ButtonOperation];

      var aView = new AlfaViewDef();
      aView.Name = ContentAreaShowHidePageSubView.AreaShowHidePageItem;
      aView.Type = AlfaViewDef.Types.GraphicView;

      CreateControls(aView);

      // The view name joins the same item constant twice with an underscore.
      var view = new AlfaView(pm.ModelSource, aView, aView.Name + @"_" + ContentAreaShowHidePageSubView.AreaShowHidePageItem)
      {
        Globals =
        {
          [AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po,
          [ContentAreaShowHidePageSubView.POObjectDef] = po.ObjectDef
        }
      };

      // Initializes without fetching data; list content is left to the OnGetListData method wired
      // in CreateList.
      view.InitWithoutGetData();
      view.CompleteInit();

      var subView = new ContentAreaShowHidePageSubView(view, _presentationHelper);

      RegisterSubView(subView);

      subView.Caption = Tr.Translate(AlfaUIControlTexts.CA_AvailableColumns.GetDescription());
      subView.Position = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
      subView.Boundary = Boundaries.MainContent;
      subView.CssClass = "customize-columns-popup";

      return subView;
    }

    private void CreateControls(AlfaViewDef aView)
    {
      // Method names added below are looked up in this handler class, taken from its own assembly.
      aView.AssemblyName = typeof(ContentAreaShowHidePageSubViewHandler).Assembly.GetName().Name;
      aView.AssemblyClass = typeof(ContentAreaShowHidePageSubViewHandler).FullName;

      var aMth = new AlfaMethod("OnEnterView", "OnEnterView");
      aView.Methods.Add(aMth);

      // Shared by reference across both builders, so the button gets tab index 0 and the list gets
      // 1.
      int tabIndex = 0;

      // Create buttons panel
      CreateButtonPanel(aView, ref tabIndex);

      // Create List control
      CreateList(aView, ref tabIndex);

      // Runs only after both controls are in the tree.
      aView.PropagateDesignLightInfo();
    }

    private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex) 
    {
      aPanelCtrl = new PanelDef();
      aViewDef.Controls.Add(aPanelCtrl);
      aPanelCtrl.StackedLayout = true;

      aPanelCtrl.Type = "Panel";
      aPanelCtrl.Name = "pan";
      // Docked to the top at 60 high, so the list docked as Fill takes the rest of the view.
      aPanelCtrl.Dock = "Top";
      aPanelCtrl.Height = 60;

      // Create OK button
      var aButtonCtrl = new AlfaControlDef();
      aPanelCtrl.Controls.Add(aButtonCtrl);
      aButtonCtrl.Type = "Button";
      aButtonCtrl.Name = "btn";
      aButtonCtrl.Submit = true;
      aButtonCtrl.Top = 20;
      aButtonCtrl.Left = 0;
      aButtonCtrl.Height = 20;
      aButtonCtrl.AutoSize = true;
      aButtonCtrl.Caption = Tr.Translate(@"Update");
      aButtonCtrl.TabIndex = tabIndex++;

      var aMth = new AlfaMethod("OnSubmit", "OnButtonClick");
      aButtonCtrl.Methods.Add(aMth);
      aButtonCtrl.DefaultSubmitButtonPosition = false;
    }

    private void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
    {
      AlfaControlDef pTableCtrl2 = new GenericListDef();
      aViewDef.Controls.Add(pTableCtrl2);
      pTableCtrl2.Name = ContentAreaShowHidePageSubView.ListControlName;
      pTableCtrl2.Dock = @"Fill";

      pTableCtrl2.RefreshOnSubmit = true;
      pTableCtrl2.TabIndex = tabIndex++;

      var aMth = new AlfaMethod("OnGetListData", "OnGetControlData");
      pTableCtrl2.Methods.Add(aMth);
    }
  }
}
