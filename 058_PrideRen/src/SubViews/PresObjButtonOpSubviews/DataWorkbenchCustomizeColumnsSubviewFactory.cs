/*
 * Builds the "customize columns" popup for a data workbench presentation object, choosing a
 * one-level or multi-level layout from the type of the workbench's view definition. Create builds
 * a view definition in code and wraps it in an AlfaView whose ID is derived from the presentation
 * object. It then hands that view to the helper, which initializes it and builds the subview.
 * While initialization runs, a temporary handler gives the presentation object to any code
 * executor whose executable implements IPresentationObjectInsertable, and the handler is detached
 * in a finally block. Both layouts use the same builders for the panel, the Update button and the
 * list; the multi-level layout adds an asset-type combo box that acts as the list's master.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using System.Linq;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    /// <summary>
    /// Holds only the three injected services, so each Create call builds a fresh view definition,
    /// view and subview.
    /// </summary>
    internal class DataWorkbenchCustomizeColumnsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        /// <summary>
        /// Both layout builders give their view definition this same name, so the two variants
        /// differ only in handler class and controls.
        /// </summary>
        private const string VIEWDEF_NAME = "customize_dw_columns_view";
        /// <summary>
        /// Used as the Update button's name and also passed to the multi-level subview, which
        /// compares submitting buttons against it before refreshing the workbench.
        /// </summary>
        private const string UPDATE_BUTTON_NAME = "customize_dw_columns_update";

        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly IViewModelFactory _viewModelFactory;

        public DataWorkbenchCustomizeColumnsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _viewModelFactory = viewModelFactory;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            // The layout is decided once here and reused inside the subview callback below, so the
            // view definition and the subview class always describe the same layout.
            var isMultiLevel = presentationObject.View.ViewDef is MultilevelDataWorkbenchViewDef;
            var viewDef = isMultiLevel ? CreateViewDefForMultiLevelDataWorkbench() : CreateViewDefForOneLevelDataWorkbench();

            var customizeColumnsView = new AlfaView(_msAccessor.UserModelSource, viewDef, _svHelper.CreateSubviewID(presentationObject.Id, "dwbccols"));

            // The below methods from the response model replacements
            // are called with the reference of the customize view as a target.
            // This reference is created inside 
            // IPresentationObjectButtonOperationSubviewFactoryCoordinator.CreateSubviewPresentation
            // with CreateBaseInstanceForCustomize, but if we don't create
            // the object explicitly here, we get Business Logic Executor Missing error.
            //
            // PresentationGet
            // PresentationNew
            // ViewGet
            // UserFormGet

            EventHandler<AlfaPresentationObject.CodeExecutorInitializedEventArgs> onCodeExecutorInitialized = (sender, e) =>
            {
                // Executors with no executable, or whose executable does not implement the
                // interface, are left untouched; the null-conditional keeps a missing executor
                // from throwing.
                if (e.CodeExecutor?.Executable is IPresentationObjectInsertable insertable)
                {
                    insertable.PresentationObject = presentationObject;
                }
            };

            // Subscribed before initialization, so executors created during
            // InitializeViewAndCreateSubview receive the presentation object.
            customizeColumnsView.CodeExecutorInitialized += onCodeExecutorInitialized;

            try
            {
                // The callback gets the initialized view and creates the subview class that
                // matches the chosen layout; only the multi-level subview is given the Update
                // button name.
                return _svHelper.InitializeViewAndCreateSubview(customizeColumnsView, vw =>
                {
                    SubView sv;
                    if (!isMultiLevel)
                    {
                        sv = new DataWorkbenchCustomizeColumnsSubView(vw, presentationObject, _viewModelFactory);
                    }
                    else
                    {
                        sv = new MultillevelDataWorkbenchCustomizeColumnsSubView(vw, presentationObject, _viewModelFactory, UPDATE_BUTTON_NAME);
                    }

                    // Both subview variants get the same popup CSS class.
                    sv.CssClass = "customize-columns-popup";
                    return sv;
                }, Tr.Translate("Structure Columns"));
            }
            finally
            {
                // Detached even when initialization throws, so executors initialized on this view
                // after Create returns are not given this presentation object.
                customizeColumnsView.CodeExecutorInitialized -= onCodeExecutorInitialized;
            }
        }

        /// <summary>
        /// One-level layout: an instance-editor definition bound to
        /// DataWorkbenchCustomizeColumnsSubViewHandler, with a 60-high top panel holding the Update
        /// button (tab index 0) followed by the column list (tab index 1).
        /// </summary>
        private AlfaViewDef CreateViewDefForOneLevelDataWorkbench()
        {
            var viewDef = new AlfaViewDef
            {
                Name = VIEWDEF_NAME,
                Type = AlfaViewDef.Types.InstanceEditor,
                AssemblyName = typeof(DataWorkbenchCustomizeColumnsSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(DataWorkbenchCustomizeColumnsSubViewHandler).FullName
            };

            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            // tabIndex is post-incremented at each control, so the button takes 0 and the list 1.
            var tabIndex = 0;

            var panel = CreatePanelDef();
            panel.Height = 60;
            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = tabIndex++;
            panel.Controls.Add(submitButton);

            viewDef.Controls.Add(panel);

            var listControl = CreateList();
            listControl.TabIndex = tabIndex++;
            viewDef.Controls.Add(listControl);

            // Called last, once every control has been added to the definition.
            viewDef.PropagateDesignLightInfo();
            return viewDef;
        }

        /// <summary>
        /// Multi-level layout: same shape as the one-level one but bound to
        /// MultillevelDataWorkbenchCustomizeColumnsSubViewHandler, with a 120-high panel holding
        /// the Update button (tab 0) and the asset-type combo (tab 1), and the list at tab 2.
        /// </summary>
        private AlfaViewDef CreateViewDefForMultiLevelDataWorkbench()
        {
            var viewDef = new AlfaViewDef
            {
                Name = VIEWDEF_NAME,
                Type = AlfaViewDef.Types.InstanceEditor,
                AssemblyName = typeof(MultillevelDataWorkbenchCustomizeColumnsSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(MultillevelDataWorkbenchCustomizeColumnsSubViewHandler).FullName
            };

            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            var tabIndex = 0;

            var panel = CreatePanelDef();
            panel.Height = 120;
            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = tabIndex++;
            panel.Controls.Add(submitButton);
            var classSelector = CreateClassSelectorDef();
            classSelector.TabIndex = tabIndex++;
            panel.Controls.Add(classSelector);

            viewDef.Controls.Add(panel);

            var listControl = CreateList();
            listControl.TabIndex = tabIndex++;
            // Adding the combo's name to the list's master names links the list to the asset type
            // chosen there; the one-level list has no master.
            listControl.MasterNames.Add(classSelector.Name);
            viewDef.Controls.Add(listControl);

            viewDef.PropagateDesignLightInfo();
            return viewDef;
        }

        /// <summary>
        /// The combo's name comes from DataWorkbenchCustomizeColumnsSubView.ComboControlName, so
        /// the subview and this definition refer to the same control.
        /// </summary>
        private AlfaControlDef CreateClassSelectorDef()
        {
            var def = new AlfaControlDef
            {
                Type = "ComboBox",
                Name = DataWorkbenchCustomizeColumnsSubView.ComboControlName,
                Submit = true,
                Top = 400,
                Left = 0,
                Height = 20,
                AutoSize = true,
                Caption = Tr.Translate("Asset Type")
            };
            def.Methods.Add(new AlfaMethod("OnGetClassStereotype", "OnGetControlData"));

            return def;
        }

        private void CreateControls(AlfaViewDef viewDef)
        {
            var tabIndex = 0;

            var panel = CreatePanelDef();
            panel.Height = 60;

            var submitButton = CreateSubmitButtonDef();
            submitButton.TabIndex = tabIndex++;
            panel.Controls.Add(submitButton);

            viewDef.Controls.Add(panel);

            var listControl = CreateList();
            listControl.TabIndex = tabIndex++;
            viewDef.Controls.Add(listControl);

            viewDef.PropagateDesignLightInfo();
        }

        /// <summary>
        /// Each call returns a new panel instance, and the caller sets its height to 60 or 120
        /// depending on how many controls it stacks.
        /// </summary>
        private PanelDef CreatePanelDef()
        {
            return new PanelDef
            {
                StackedLayout = true,
                Type = "Panel",
                Name = "pan",
                Dock = "Top"
            };
        }

        /// <summary>
        /// The button carries UPDATE_BUTTON_NAME, the value the multi-level subview checks on
        /// submit, and turns DefaultSubmitButtonPosition off.
        /// </summary>
        private AlfaControlDef CreateSubmitButtonDef()
        {
            var def = new AlfaControlDef
            {
                Type = "Button",
                Name = UPDATE_BUTTON_NAME,
                Submit = true,
                Top = 20,
                Left = 0,
                Height = 20,
                AutoSize = true,
                Caption = Tr.Translate("Update"),
                DefaultSubmitButtonPosition = false
            };
            def.Methods.Add(new AlfaMethod("OnSubmit", "OnButtonClick"));

            return def;
        }

        /// <summary>
        /// The list is filled through OnRefreshListAfterClassChanged and refreshed on submit. It
        /// has a searchable PropertyName text column with Hint passed alongside it, plus a Boolean
        /// Selected column. Headers are hidden, rows can be reordered and all can be toggled at
        /// once, and rows are dragged by the Selected column.
        /// </summary>
        private AlfaControlDef CreateList()
        {
            var def = new GenericListDef
            {
                Name = DataWorkbenchCustomizeColumnsSubView.ListControlName,
                Dock = "Fill",
                RefreshOnSubmit = true
            };
            def.Methods.Add(new AlfaMethod("OnRefreshListAfterClassChanged", "OnGetControlData"));

            var list = def.ListOptions;
            list.CanToggleAllSelection = true;
            list.ShowColHeaders = false;
            list.CanReorder = true;
            list.SearchedColumns.Add(ColNames.PropertyName);
            list.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.PropertyName, "", ColNames.Hint, "", false);
            list.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, "", "", "", true);
            list.CanDragRowColName = ColNames.Selected;

            return def;
        }

        /// <summary>
        /// nameof makes each value equal its member name, for example Selected is "Selected", so
        /// the column names cannot drift from these identifiers.
        /// </summary>
        internal static class ColNames
        {
            internal const string PropertyName = nameof(PropertyName);
            internal const string Hint = nameof(Hint);
            internal const string Selected = nameof(Selected);
        }

        /// <summary>
        /// The code-executor handler in Create assigns the presentation object through this
        /// setter-only property to any executable that implements it.
        /// </summary>
        internal interface IPresentationObjectInsertable
        {
            AlfaPresentationObject PresentationObject { set; }
        }
    }
}
