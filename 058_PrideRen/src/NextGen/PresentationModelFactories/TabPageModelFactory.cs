using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Builds a single tab page ("Page" control) as a panel, the way the tab control builds its
    /// current page (inferred from TabControlModelFactory).
    /// </summary>
    internal class TabPageModelFactory : AlfaControlModelFactoryBase
    {
        private readonly PanelModelFactory _panelModelFactory;

        public TabPageModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PanelModelFactory panelModelFactory) : base(aPmAccessor)
        {
            _panelModelFactory = panelModelFactory;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            return _panelModelFactory.Create(aControl);
        }
    }
}
