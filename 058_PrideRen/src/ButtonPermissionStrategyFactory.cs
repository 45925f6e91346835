/*
 * Looks up the permission strategy registered for a button operation type, falling back to the
 * default strategy.
 */
using QuanoLix;
using MibeNor;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    public class ButtonPermissionStrategyFactory : IButtonPermissionStrategyFactory
    {
        private readonly IEnumerable<IButtonPermissionStrategy> _strategies;

        public ButtonPermissionStrategyFactory(IEnumerable<IButtonPermissionStrategy> strategies)
        {
            _strategies = strategies;
        }

        /// <summary>
        /// Takes the first strategy whose OperationType matches, so registration order decides
        /// between duplicates. If none matches, it takes the first DefaultButtonPermissionStrategy,
        /// and it returns null if that is absent too.
        /// </summary>
        public IButtonPermissionStrategy CreateButtonPermissionStrategy(ButtonOperation buttonOperationType) =>
             _strategies.FirstOrDefault(s => s.OperationType == buttonOperationType) ??
             _strategies.FirstOrDefault(s => s is DefaultButtonPermissionStrategy);
    }
}
