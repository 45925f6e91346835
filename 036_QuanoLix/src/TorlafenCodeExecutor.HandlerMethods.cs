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

    public partial class AlfaMethod
    {
        /// <summary>Name of the view-handler method run when a view is entered (the "OnEnterView" methods of the view handlers).</summary>
        public const string ON_ENTER_VIEW = "OnEnterView";

        /// <summary>Name of the handler method that submits a sub-view (the "OnSubmit" button handlers of the sub-view handlers).</summary>
        public const string ON_SUBMIT = "OnSubmit";

        /// <summary>Method type of a handler method run when a view is entered (written "OnEnterView" by the other handlers).</summary>
        public const string UiOnEnterView = "OnEnterView";

        /// <summary>Method type of a handler method a button calls (written "OnButtonClick" by the other handlers).</summary>
        public const string UiOnButtonClick = "OnButtonClick";

        /// <summary>Method type of a handler method that fills a control (written "OnGetControlData" by the other handlers).</summary>
        public const string UiOnGetControlData = "OnGetControlData";

        /// <summary>Method type of a handler method that fills a presentation object (written "OnGetPresentationData" by the other handlers).</summary>
        public const string UiOnGetPresentationData = "OnGetPresentationData";
    }
}
