using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class StaticTextModelFactory : AlfaControlModelFactoryBase
    {
        public StaticTextModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// A static text carries only the common control properties: its caption and data.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new StaticTextModel();
            SetBaseControlProps(model, aControl);
            return model;
        }
    }
}
