#if !NETCOREAPP
namespace System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Stack&lt;T&gt;.TryPop</c>, which the
/// calculated-property SQL validator calls; newer frameworks ship it. It returns false and the
/// default value on an empty stack instead of throwing.
/// </summary>
internal static class StackTryPop
{
    extension<T>(Stack<T> stack)
    {
        public bool TryPop(out T result)
        {
            if (stack.Count == 0)
            {
                result = default(T);
                return false;
            }
            result = stack.Pop();
            return true;
        }
    }
}
#endif
