/*
 * Builds the side panel for choosing and ordering the columns of a data workbench. Create checks
 * whether the workbench view is multilevel, builds the matching view definition, initializes an
 * AlfaView from it and wraps that view in the matching SubView container. It then registers the
 * container and sets its caption, side, boundary and CSS class. Both view definitions are
 * assembled from the same panel, Update button and list builders. The multilevel one adds an asset
 * type combo box that the list names as its master. While the view initializes, a temporary
 * handler hands the presentation object to code executors that implement
 * IPresentationObjectInsertable.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    internal class DataWorkbenchCustomizeColumnsFactory : AlfaPresentationObjectSubViewFactory
    {
        public DataWorkbenchCustomizeColumnsFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper) { }

        private const string VIEWDEF_NAME = "customize_dw_columns_view";
        private const string UPDATE_BUTTON_NAME = "customize_dw_columns_update";
        
        public override SubView Create(AlfaPresentationObject po)
        {
            // This single type check picks both the handler class written into the view definition
            // and the SubView container that wraps the view.
            var useMultilevelWorkbench = po.View.ViewDef is MultilevelDataWorkbenchViewDef;

            AlfaViewDef subViewDef = useMultilevelWorkbench ? CreateViewDefForMultiLevelDataWorkbench() : CreateViewDefForOneLevelDataWorkbench();

            AlfaView subView = new AlfaView(pm.ModelSource, subViewDef, GetViewId(po, "dwbccols"));
            // The handler must be attached before initialization, because the code executors are
            // created during InitWithoutGetData and CompleteInit. Null executors and executables
            // without IPresentationObjectInsertable are left untouched.
            EventHandler<AlfaPresentationObject.CodeExecutorInitializedEventArgs> codeExecutorInitialized = (s, e) =>
            {
                if (e.CodeExecutor?.Executable is IPresentationObjectInsertable insertableCode)
                {
                    insertableCode.PresentationObject = po;
                }
            };
            subView.CodeExecutorInitialized += codeExecutorInitialized;

            // Detaching in finally removes the handler even when initialization throws.
            try
            {
                subView.InitWithoutGetData();
                subView.CompleteInit();
            }
            finally
            {
                // cleanup so we don't insert the subviews in all root views in the session.
                subView.CodeExecutorInitialized -= codeExecutorInitialized;
            }
            
            subView.SubCaption = AlfaCore.Tr.Translate("Turn the toggle on to display the column in the data workbench. Drag and drop the column entries to reorder the columns in the data workbench.");

            // Only the multilevel container gets the Update button name. The one-level container
            // instead gets an IViewModelFactory, and GetRequiredService throws if no such service
            // is registered.
            SubView subViewContainerControl = useMultilevelWorkbench ? 
                new PrideRen.SubViews.MultillevelDataWorkbenchCustomizeColumnsSubView(subView, po, UPDATE_BUTTON_NAME) : 
                new DataWorkbenchCustomizeColumnsSubView(subView, po, pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>());

            SubView subv = subViewContainerControl;
            
            RegisterSubView(subv);

            subv.Caption = AlfaCore.Tr.Translate("Structure Columns");
            // In a right-to-left culture the panel opens on the left; in all other cultures it
            // opens on the right.
            subv.Position = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft? PositionType.Left : PositionType.Right;

            subv.Boundary = Boundaries.MainContent;

            subv.CssClass = "customize-columns-popup";

            return subv;
        }

        /// <summary>
        /// The one-level definition uses DataWorkbenchCustomizeColumnsSubViewHandler as its
        /// handler. It has a 60-high top panel that holds only the Update button, followed by the
        /// list.
        /// </summary>
        private AlfaViewDef CreateViewDefForOneLevelDataWorkbench()
        {
            var acVw = new AlfaViewDef()
            {
                Name = VIEWDEF_NAME,
                Type = AlfaViewDef.Types.InstanceEditor,
                AssemblyName = typeof(DataWorkbenchCustomizeColumnsSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(DataWorkbenchCustomizeColumnsSubViewHandler).FullName
            };

            acVw.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            // i is post-incremented as each control is added, so the tab order follows the order
            // of insertion: button 0, then list 1.
            int i = 0;
            PanelDef pan = CreatePanelDef();
            pan.Height = 60;
            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = i++;
            pan.Controls.Add(submitButton);
            acVw.Controls.Add(pan);

            var list = CreateList();
            list.TabIndex = i++;
            acVw.Controls.Add(list);
            
            acVw.PropagateDesignLightInfo();
            return acVw;
        }
        
        /// <summary>
        /// The top panel is 120 high instead of 60 because it also holds the asset type combo. The
        /// tab order is button 0, combo 1, list 2.
        /// </summary>
        private AlfaViewDef CreateViewDefForMultiLevelDataWorkbench()
        {
            var acVw = new AlfaViewDef()
            {
                Name = VIEWDEF_NAME,
                Type = AlfaViewDef.Types.InstanceEditor,
                AssemblyName = typeof(PrideRen.SubViews.MultillevelDataWorkbenchCustomizeColumnsSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(PrideRen.SubViews.MultillevelDataWorkbenchCustomizeColumnsSubViewHandler).FullName
            };

            acVw.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            int i = 0;
            PanelDef pan = CreatePanelDef();
            pan.Height = 120;
            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = i++;
            pan.Controls.Add(submitButton);

            var multilevelAssetTypeSelectComboControl = CreateClassSelectorDef();
            multilevelAssetTypeSelectComboControl.TabIndex = i++;
            pan.Controls.Add(multilevelAssetTypeSelectComboControl);

            acVw.Controls.Add(pan);

            var list = CreateList();
            list.TabIndex = i++;
            // The combo's name is added to the list's MasterNames, which ties the list to the
            // combo's selection.
            list.MasterNames.Add(multilevelAssetTypeSelectComboControl.Name);
            acVw.Controls.Add(list);
            
            acVw.PropagateDesignLightInfo();
            return acVw;
        }
        /// <summary>
        /// Submit is true, so choosing an asset type submits the view. The control binds
        /// OnGetClassStereotype together with OnGetControlData. Its name comes from
        /// DataWorkbenchCustomizeColumnsSubView.ComboControlName, so it matches the name the
        /// subview class holds.
        /// </summary>
        private AlfaControlDef CreateClassSelectorDef()
        {
            AlfaControlDef objectTypeSelector = new AlfaControlDef()
            {
                Type = "ComboBox",
                Name = DataWorkbenchCustomizeColumnsSubView.ComboControlName,
                Submit = true,
                Top = 400,
                Left = 0,
                Height = 20,
                AutoSize = true,
                Caption = AlfaCore.Tr.Translate("Asset Type")
            };

            objectTypeSelector.Methods.Add(new AlfaMethod("OnGetClassStereotype", "OnGetControlData"));

            return objectTypeSelector;
        }
        /// <summary>
        /// Adds to an existing view definition the same one-level layout, panel with Update button
        /// and then the list, that CreateViewDefForOneLevelDataWorkbench builds on its own.
        /// </summary>
        private void CreateControls(AlfaViewDef viewDef)
        {
            int i = 0;
            var pan = CreatePanelDef();
            pan.Height = 60;

            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = i++;
            pan.Controls.Add(submitButton);
            viewDef.Controls.Add(pan);

            var list = CreateList();
            list.TabIndex = i++;
            viewDef.Controls.Add(list);
            viewDef.PropagateDesignLightInfo();
        }

        /// <summary>
        /// Each call returns a new panel, but every panel is named "pan", is stacked and is docked
        /// to the top.
        /// </summary>
        private PanelDef CreatePanelDef()
        {
            return new PanelDef()
            {
                StackedLayout = true,
                Type = "Panel",
                Name = "pan",
                Dock = "Top"
            };
        }

        /// <summary>
        /// The button name is the same constant that Create passes to the multilevel container.
        /// </summary>
        private AlfaControlDef CreateSubmitButtonDef()
        {
            var acVw = new AlfaControlDef()
            {
                Type = "Button",
                Name = UPDATE_BUTTON_NAME,
                Submit = true,
                Top = 20, 
                Left = 0,
                Height = 20,
                AutoSize = true,
                Caption = AlfaCore.Tr.Translate("Update"),
                DefaultSubmitButtonPosition = false
            };
            acVw.Methods.Add(new AlfaMethod("OnSubmit", "OnButtonClick"));
            return acVw;
        }

        /// <summary>
        /// Column keys shared by the list definition; PropertyName matches the literal string added
        /// to SearchedColumns in CreateList.
        /// </summary>
        internal static class ColNames
        {
            internal const string PropertyName = "PropertyName";
            internal const string Hint = "Hint";
            internal const string Selected = "Selected";
        }
        /// <summary>
        /// The list fills the space below the top-docked panel. With RefreshOnSubmit set, it is
        /// refreshed after a submit from the Update button, from the combo or from a toggled
        /// Selected cell.
        /// </summary>
        private AlfaControlDef CreateList()
        {
            GenericListDef listDef = new GenericListDef()
            {
                Name = DataWorkbenchCustomizeColumnsSubView.ListControlName,
                Dock = "Fill",
                RefreshOnSubmit = true
            };
            listDef.Methods.Add(new AlfaMethod("OnRefreshListAfterClassChanged", "OnGetControlData"));

            var acVw = listDef.ListOptions;
            acVw.CanToggleAllSelection = true;
            acVw.ShowColHeaders = false;
            acVw.CanReorder = true;
            acVw.SearchedColumns.Add("PropertyName");

            acVw.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.PropertyName, "", ColNames.Hint);
            // autoSubmit makes every toggle of a Selected cell submit at once, without pressing
            // Update.
            acVw.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, autoSubmit : true);

            // Dragging rows is tied to the Selected toggle column.
            acVw.CanDragRowColName = ColNames.Selected;
            
            return listDef;
        }
        /// <summary>
        /// A set-only property through which Create hands the presentation object to a code
        /// executor's executable during view initialization.
        /// </summary>
        internal interface IPresentationObjectInsertable
        {
            AlfaPresentationObject PresentationObject { set; }
        }
    }
}
