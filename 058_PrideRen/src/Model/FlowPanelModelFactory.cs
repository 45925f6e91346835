/*
 * Builds a flow panel model with nested child models. For each child control, a master child with
 * a presentation object is first submitted to the view. The general factory creator then supplies
 * the child's factory, and the resulting model is added with a size rectangle and overflow styles
 * chosen by the child's type. Children with no factory, or whose model is not an
 * AlfaControlModelBase, are skipped.
 */
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.Model
{
    internal class FlowPanelModelFactory : AlfaControlModelFactoryBase
    {
        private readonly AlfaControlModelFactoryCreator _factoryCreator;
        
        public FlowPanelModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, AlfaControlModelFactoryCreator factoryCreator) : base(aPmAccessor)
        {
            _factoryCreator = factoryCreator;
        }
        
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new FlowPanelModel();
            SetBaseControlProps(model, aControl);
            var aView = aControl.View;
            foreach (AlfaControl child in aControl.Controls)
            {
                if (child.IsMaster && child.PresentationObject != null)
                {
                    // Submission happens before the child's model is created, so the factory sees
                    // the submitted child.
                    aView.SubmitControl(child);
                }
                
                // A null factory makes the null-conditional yield null, the type pattern fails,
                // and the child is left out.
                if (_factoryCreator.CreateFactory(child)?.Create(child) is AlfaControlModelBase childModel)
                {
                    var rectangle = new ControlRectangle();
                    // Child types not listed here get a rectangle with neither width nor height
                    // assigned and no overflow style.
                    switch (child.Type)
                    {
                        case "Presentation":
                            // The width is reduced by two, so a 300-wide presentation gets 298.
                            rectangle.Width = child.Width - 2;
                            rectangle.Height = child.Height;
                            break;
                        case "Panel":
                            rectangle.Width = child.Width;
                            rectangle.Height = child.Height;
                            childModel.Styles["overflow"] = "hidden";
                            break;
                        case "TableLayoutPanel":
                            // Only the width is set, leaving the height to the content with
                            // overflow visible.
                            rectangle.Width = child.Width;
                            childModel.Styles["overflow"] = "visible";
                            break;
                        case "Html":
                            rectangle.Width = child.Width;
                            rectangle.Height = child.Height;
                            childModel.Styles["overflow"] = "hidden";
                            break;
                        case "GroupBox":
                            rectangle.Width = child.Width;
                            // When height is used as a maximum, no height is set; otherwise an
                            // auto-sized group box gets visible vertical overflow instead of a
                            // fixed height, and any other group box gets its height.
                            if (!child.UseHeightAsMaxHeight)
                            {
                                if (!child.AutoSize)
                                {
                                    rectangle.Height = child.Height;
                                }
                                else
                                {
                                    childModel.Styles["overflow-y"] = "visible";
                                }
                            }
                            break;
                    }

                    childModel.Rectangle = rectangle;
                    model.Controls.Add(childModel);
                }
            }
            
            return model;
        }
    }
}
