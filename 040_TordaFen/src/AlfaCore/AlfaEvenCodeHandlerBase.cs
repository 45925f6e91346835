namespace AlfaCore
{
    /// <summary>
    /// Names under which the event framework finds event code handlers: a handler class is marked
    /// [AlfaClass(EVENCODE_CLASSNAME)] and its methods [AlfaMethod(EVENCODE_CLASSNAME, EVENCODE_METHODNAME_...)].
    /// </summary>
    public abstract class AlfaEvenCodeHandlerBase : AlfaExecutable
    {
        /// <summary>
        /// Class name of event code handlers.
        /// </summary>
        public const string EVENCODE_CLASSNAME = "EvenCodeHandler";

        /// <summary>
        /// Method called when the event is executed.
        /// </summary>
        public const string EVENCODE_METHODNAME_ONEXECUTE = "OnExecute";
    }
}
