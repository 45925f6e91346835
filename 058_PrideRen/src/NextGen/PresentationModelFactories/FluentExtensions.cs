using System;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Extensions that let an object be set up inside an expression.
    /// </summary>
    internal static class FluentExtensions
    {
        /// <summary>
        /// Runs <paramref name="setup"/> on <paramref name="item"/> and returns the same item, so
        /// an object initializer can be followed by further setup in one expression.
        /// </summary>
        public static T Return<T>(this T item, Action<T> setup)
        {
            setup?.Invoke(item);
            return item;
        }
    }
}
