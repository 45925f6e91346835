/*
 * Maps an operation type to a button factory by scanning the injected factories. The first one
 * whose OperationType matches wins, and null comes back when none matches.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    public class ClassOperationButtonFactoryProvider : IClassOperationButtonFactoryProvider
    {
        private readonly IEnumerable<IClassOperationButtonFactory> _buttonFactories;
        public ClassOperationButtonFactoryProvider(IEnumerable<IClassOperationButtonFactory> buttonFactories)
        {
            _buttonFactories = buttonFactories;
        }
        public IClassOperationButtonFactory CreateClassOperationButtonFactory(ButtonOperation buttonOperationType) 
        {
            return _buttonFactories.FirstOrDefault(s => s.OperationType == buttonOperationType);
        }

    }
}
