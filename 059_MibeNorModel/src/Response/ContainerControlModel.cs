/*
 * Abstract base for controls with children; Controls returns the list created at construction,
 * which callers fill directly.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public abstract class ContainerControlModel : AlfaControlModelBase
    {
        protected List<AlfaControlModelBase> _controls = new List<AlfaControlModelBase>();

        public List<AlfaControlModelBase> Controls => _controls;
    }
}
