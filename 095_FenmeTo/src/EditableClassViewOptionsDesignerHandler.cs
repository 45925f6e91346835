/*
 * Builds and serves an options-only design tree for an editable class view report on behalf of a
 * parent web designer. RescanTree writes into the parent's tree, error list and root node. It tags
 * the root with the report and adds one child node for each field with options that passes a
 * filter, with an icon chosen by field type. SetPropertyGridObject then shows an options
 * descriptor for the selected report or field node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
    public class EditableClassViewOptionsDesignerHandler
    {
        private readonly WebReportDesignerBase _parentDesigner;
        /// <summary>
        /// Decides which option-bearing fields get a node. If no filter is supplied, the one below
        /// accepts every field.
        /// </summary>
        private readonly Func<EditableClassViewReportDef.EditableClassViewFieldDef, bool> _fieldsWithOptionsFilterFunc;
        private readonly EditableClassViewReportDef _reportDef;

        private const string PropertyIconName = "SqlPropProp";
        private const string IndicatorIconName = "SqlPropIndicator";
        private const string RoleTypeIconName = "SqlPropRole";

        /// <summary>
        /// Icon for each field type. A type missing from this table makes BuildReportNode throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<EditableClassViewReportDef.EditableFieldType, string> _iconNameMappings = new Dictionary<EditableClassViewReportDef.EditableFieldType, string>{
            {EditableClassViewReportDef.EditableFieldType.ClassProperty, PropertyIconName},
            {EditableClassViewReportDef.EditableFieldType.RoleType, RoleTypeIconName},
            {EditableClassViewReportDef.EditableFieldType.Indicator, IndicatorIconName},
        };

        private bool _defaultFieldsWithOptionsFilterFunc(EditableClassViewReportDef.EditableClassViewFieldDef aFd)
        {
            return true;
        }

        public EditableClassViewOptionsDesignerHandler(WebReportDesignerBase aParentDesigner, EditableClassViewReportDef aReporDef, Func<EditableClassViewReportDef.EditableClassViewFieldDef, bool> aFieldDefHasOptionsFunc)
        {
            _parentDesigner = aParentDesigner;
            _reportDef = aReporDef;
            // A null filter falls back to accepting every field.
            _fieldsWithOptionsFilterFunc = aFieldDefHasOptionsFunc ?? _defaultFieldsWithOptionsFilterFunc;
        }

        public void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                _parentDesigner.dTree = aTree;
                _parentDesigner.errors.Clear();

                (aTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                var aRootNode = _parentDesigner.reportRoot = aTree.Explorer.RootNode.CreateNode(_parentDesigner.alfaReport.Caption) as AlfaExplNode;
                aRootNode.Tag = _reportDef;

                BuildReportNode(aRootNode, aSelObj);

                aRootNode.IsExpanded = true;

                _parentDesigner.SelectNode(aRootNode);
            }
            catch (Exception ex)
            {
                _parentDesigner.errors.Add(ex.Message);
            }
        }

        private void BuildReportNode(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            // The filter is applied lazily while the fields are enumerated. Field nodes get no
            // context menu and no children.
            var qEditableFields = _reportDef.GetFieldsWithOptionsDesignTime().Where(_fieldsWithOptionsFilterFunc);
            foreach (var editableFieldDef in qEditableFields)
            {
                AlfaExplNode aSubNode = (AlfaExplNode)aNode.CreateNode(editableFieldDef.CaptionDesignTime);
                aSubNode.Tag = editableFieldDef;
                aSubNode.Picture = _iconNameMappings[editableFieldDef.FieldType];
                aSubNode.HasMenu = false;
            }
        }
        
        public void SetPropertyGridObject(AlfaExplNode aNode)
        {
            var grid = _parentDesigner.dTree.Grid;

            switch (aNode.Tag)
            {
                case EditableClassViewReportDef editableClassViewReportDef:
                    grid.SelectedObject = new EditableClassViewReportOptionsDescriptor(grid, editableClassViewReportDef);
                    break;

                case EditableClassViewReportDef.EditableClassViewFieldDef editableClassViewFieldDef:
                    grid.SelectedObject = new EditableClassViewFieldOptionsDescriptor(grid, editableClassViewFieldDef);
                    break;
            }
        }

    }
}
