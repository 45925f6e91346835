#if !NETCOREAPP
namespace System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Stack&lt;T&gt;.TryPeek</c> and
/// <c>TryPop</c>, which the core calls; newer frameworks ship them. Both return false and the
/// default value on an empty stack instead of throwing.
/// </summary>
internal static class StackTryPeekTryPop
{
    extension<T>(Stack<T> stack)
    {
        public bool TryPeek(out T result)
        {
            if (stack.Count == 0)
            {
                result = default(T);
                return false;
            }
            result = stack.Peek();
            return true;
        }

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
