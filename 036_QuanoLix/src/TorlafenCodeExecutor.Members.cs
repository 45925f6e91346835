using System.Reflection;

namespace QuanoLix
{
    public partial class AlfaCodeExecutor
    {
        /// <summary>
        /// Calls the method with no declared return type, so whatever it returns is handed back
        /// unchecked.
        /// </summary>
        public object Execute(object aCntx, MethodInfo mInfo, object[] args)
        {
            return Execute(aCntx, mInfo, args, null);
        }
    }
}
