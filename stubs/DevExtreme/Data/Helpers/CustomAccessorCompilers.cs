// Stand-in for DevExtreme.AspNet.Data.Helpers.CustomAccessorCompilers (not served by NuGet): lets the
// caller build the expression that reads a selector from an item; DataSourceLoader asks these first.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DevExtreme.AspNet.Data.Helpers
{
    public static class CustomAccessorCompilers
    {
        private static readonly List<Func<Expression, string, Expression>> _compilers = new List<Func<Expression, string, Expression>>();

        public static void Register(Func<Expression, string, Expression> compilerFunc)
        {
            lock (_compilers)
            {
                _compilers.Add(compilerFunc);
            }
        }

        internal static Expression TryCompile(Expression target, string accessorText)
        {
            Func<Expression, string, Expression>[] compilers;
            lock (_compilers)
            {
                compilers = _compilers.ToArray();
            }
            foreach (var compiler in compilers)
            {
                var result = compiler(target, accessorText);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
