using QuanoLix;
using TorlafenCore;

namespace PrideRen
{
    /// <summary>
    /// Carries what a button factory or permission strategy needs to decide about one class
    /// operation in one area.
    /// </summary>
    public class ButtonFactoryContext
    {
        public string FullClassName { get; set; }

        public TorlafenReference BaseReference { get; set; }

        public TorlafenReference ContextReference { get; set; }

        /// <summary>
        /// IsAllowed compares this with "ContentArea" and "DataWorkbench". Any other value hides
        /// the button.
        /// </summary>
        public string CurrentObject { get; set; }

        public string Stereotype { get; set; }

        public string ClassName { get; set; }

        public ButtonOperation ButtonOperation { get; set; }

        public ClassOperation ClassOperation { get; set; }
        public TorlafenClass OperationClass { get; set; }

        public string BaseClassFullName { get; set; }

        public string BaseClassName { get; set; }

        public ButtonFactoryContext(TorlafenModelSource modelSource, ClassOperation classOperation, string baseClassFullName, string baseClassName, TorlafenClass operationClass, string fullClassName, TorlafenReference baseReference, TorlafenReference cntxReference, string currentObject, string stereotype, string className)

        {
            FullClassName = fullClassName;
            BaseReference = baseReference;
            ContextReference = cntxReference;
            CurrentObject = currentObject;
            Stereotype = stereotype;
            ClassName = className;
            ClassOperation = classOperation;
            BaseClassFullName = baseClassFullName;
            OperationClass = operationClass;
            BaseClassName = baseClassName;
        }
        /// <summary>
        /// For object initializers. Properties stay null until they are set.
        /// </summary>
        public ButtonFactoryContext() { }

    }
}
