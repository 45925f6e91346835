using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds a "ReorderControl" (a list whose items the user can drag into a new order) as a
    /// generic list of the control's data set rows, the way the checked list box is built, with
    /// reordering on and every row draggable (inferred from GenericListModel.CanReorder and
    /// GenericListRowModel.Draggable).
    /// </summary>
    internal class ReorderModelFactory : AlfaControlModelFactoryBase
    {
        private readonly GenericListModelFactory _glFactory;

        public ReorderModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, GenericListModelFactory glFactory) : base(aPmAccessor)
        {
            _glFactory = glFactory;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = (GenericListModel)_glFactory.CreateFromCheckedListBox(aControl);
            model.CanReorder = true;
            if (model.Rows != null)
            {
                foreach (var row in model.Rows)
                {
                    row.Draggable = true;
                }
            }
            return model;
        }
    }
}
