using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds the response models of a list of controls, each through the factory that the
    /// control model factory creator picks for it. Containers use it for their children.
    /// </summary>
    public class ChildControlsFactory
    {
        /// <summary>
        /// Name of the panel definition that marks a virtual stack panel.
        /// </summary>
        public const string VirtualStackPanelName = "VirtualStackPanel";

        private readonly IServiceProvider _serviceProvider;
        private AlfaControlModelFactoryCreator _factoryCreator;

        public ChildControlsFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The creator is resolved on first use: the factories it hands out take this class
        /// themselves.
        /// </summary>
        private AlfaControlModelFactoryCreator FactoryCreator
        {
            get
            {
                if (_factoryCreator == null)
                    _factoryCreator = _serviceProvider.GetRequiredService<AlfaControlModelFactoryCreator>();
                return _factoryCreator;
            }
        }

        /// <summary>
        /// Builds a model for every control of aControls and adds it to aTarget. Controls that have
        /// no factory (e.g. dummy presentation controls) or whose factory returns no control model
        /// are left out. aView and aParent are the view and the container the controls are built
        /// for (aParent may be null at view level).
        /// </summary>
        public void CreateControls(AlfaView aView, AlfaControl aParent, AlfaControlArray aControls, IList<AlfaControlModelBase> aTarget)
        {
            if (aControls == null || aTarget == null)
                return;

            foreach (AlfaControlModelBase model in CreateModels(aControls))
            {
                aTarget.Add(model);
            }
        }

        /// <summary>
        /// Builds the models sent when the given controls changed; inferred from the view update
        /// call, which sends them as the controls of an update model.
        /// </summary>
        public IEnumerable<AlfaControlModelBase> UpdateControls(IEnumerable<AlfaControl> aControls)
        {
            if (aControls == null)
                return Enumerable.Empty<AlfaControlModelBase>();
            return CreateModels(aControls).ToList();
        }

        private IEnumerable<AlfaControlModelBase> CreateModels(IEnumerable<AlfaControl> aControls)
        {
            foreach (AlfaControl control in aControls)
            {
                if (control == null)
                    continue;
                AlfaControlModelFactoryBase factory = FactoryCreator.CreateFactory(control);
                if (factory == null)
                    continue;
                if (factory.Create(control) is AlfaControlModelBase model)
                    yield return model;
            }
        }

        /// <summary>
        /// True for a panel made by AddVirtualStackPanel.
        /// </summary>
        public static bool IsVirtualStackPanel(AlfaControl aControl)
        {
            return aControl != null && aControl.Type == "Panel" && aControl.ControlDef is PanelDef panelDef
                && panelDef.Name == VirtualStackPanelName;
        }

        /// <summary>
        /// Wraps the controls in one stacked panel and returns an array holding only that panel
        /// (the callers take element 0 as the parent of the controls); an empty or null array gives
        /// an empty array. The panel takes the view of the first control; its id is derived from
        /// the view id, with a filter suffix when it holds the split-off filter.
        /// </summary>
        public static AlfaControlArray AddVirtualStackPanel(AlfaControlArray aControls, bool bFilterOnly)
        {
            var result = new AlfaControlArray();
            if (aControls == null || aControls.Count == 0)
                return result;

            AlfaView view = aControls.FirstOrDefault(c => c != null)?.View;
            var panelDef = new PanelDef
            {
                Name = VirtualStackPanelName,
                StackedLayout = true
            };
            var panel = new AlfaControl
            {
                ControlDef = panelDef,
                Type = panelDef.Type,
                View = view,
                Controls = aControls,
                Visible = true,
                Enabled = true,
                Id = (view != null ? view.Id + "_" : string.Empty) + VirtualStackPanelName + (bFilterOnly ? "_filter" : string.Empty)
            };
            result.Add(panel);
            return result;
        }
    }
}
