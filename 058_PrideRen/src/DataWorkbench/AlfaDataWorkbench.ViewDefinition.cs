using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Builds the view definition of the workbench: a graphic view named after the definition
        /// (GetViewName), handled by DataWorkbench_ViewHandler, holding the controls and
        /// presentation objects of the current perspective. The view definition's OwnerTag is this
        /// workbench, which the view handler reads back on entering the view.
        /// </summary>
        public AlfaViewDef CreateViewDef()
        {
            string caption = string.IsNullOrEmpty(Def.Caption) ? Def.Name : Def.Caption;
            _viewDef = new AlfaViewDef
            {
                Name = GetViewName(Def.Name),
                Caption = caption,
                Comment = Def.Description,
                Type = AlfaViewDef.Types.GraphicView,
                AssemblyName = "PrideRen",
                AssemblyClass = "PrideRen.DataWorkbench.DataWorkbench_ViewHandler",
                OwnerTag = this
            };
            _viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            CreateControlPanel();
            CreatePresentationObject();

            return _viewDef;
        }

        /// <summary>
        /// The default attributes and roles, with translated column names.
        /// </summary>
        public AlfaQueryPropArray GetDefaultProperties()
        {
            return GetDefaultProperties(true);
        }

        /// <summary>
        /// All indicators of the workbench, with translated instances.
        /// </summary>
        public AlfaQueryPropArray GetIndicators()
        {
            return GetIndicators(true);
        }

        /// <summary>
        /// All roles of the workbench, with translated instances.
        /// </summary>
        public AlfaQueryPropArray GetRoles()
        {
            return GetRoles(true);
        }

        /// <summary>
        /// All columns the workbench offers, with translated instances.
        /// </summary>
        public AlfaQueryPropArray AllAvailableColumns()
        {
            return AllAvailableColumns(true);
        }

        /// <summary>
        /// Loads the workbench's instances for the data-quality chart: the main dataset (which
        /// stores the references the chart query of GetQueryForDataQualityChart counts) filtered
        /// by the navigate-to filters, with the count shown in the caption bar. Unlike
        /// OnGetDataForGraphicObject, the rows are not narrowed to one data-quality group, since
        /// the chart shows every severity.
        /// </summary>
        internal void OnGetDataForGraphicObjectDQ(AlfaPresentationBusinessGraphics anObject)
        {
            AlfaDataSet dsObjects = this.GetMainDataset(anObject);
            this.CheckNavToDwbFilters(anObject, ref dsObjects);
            anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), dsObjects.Count);
        }

        /// <summary>
        /// The refs of the given rows that pass the given role-type filters; the navigation filter
        /// of CheckNavToDwbFilters (AlfaDataWorkbench.MainQuery.cs) calls it per chunk of filters. Inferred
        /// from the call shape: it delegates to RowRefsByRoleFilters with FilterToReplaceTag.
        /// </summary>
        private IEnumerable<AlfaReference> filterByRoleTypes(IEnumerable<AlfaDataSetRow> rows, IEnumerable<KeyValuePair<string, string>> roleFilters)
        {
            return RowRefsByRoleFilters(FilterToReplaceTag, roleFilters, rows);
        }

        /// <summary>
        /// The refs of the given rows that pass the given generic-attribute filters; inferred from
        /// CheckNavToDwbFilters: it delegates to RowRefsByGAFilters with FilterToReplaceTag.
        /// </summary>
        private IEnumerable<AlfaReference> filterByGenericAttrs(IEnumerable<AlfaDataSetRow> rows, IEnumerable<KeyValuePair<string, string>> gaFilters)
        {
            return RowRefsByGAFilters(FilterToReplaceTag, gaFilters, rows);
        }

        /// <summary>
        /// The refs of the given rows that pass the given indicator filters; inferred from
        /// CheckNavToDwbFilters: it delegates to RowRefsByIndicatorFilters with FilterToReplaceTag.
        /// </summary>
        private IEnumerable<AlfaReference> filterByIndicators(IEnumerable<AlfaDataSetRow> rows, IEnumerable<KeyValuePair<string, string>> indFilters)
        {
            return RowRefsByIndicatorFilters(FilterToReplaceTag, indFilters, rows);
        }

        /// <summary>
        /// The visible columns of the workbench's own class for the current perspective; the same
        /// as GetVisibleColumnsByPerspective(null, null), which the sibling customize-columns
        /// handler calls for the root level (inferred from those calls).
        /// </summary>
        public AlfaQueryPropArray GetVisibleColumnsByPerspective()
        {
            return GetVisibleColumnsByPerspective(null, null);
        }
    }
}
