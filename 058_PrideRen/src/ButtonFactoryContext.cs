/*
 * Carries everything a button factory or permission strategy needs to know about where a button is
 * being built. This covers the screen area, the class names, the references and the class
 * operation. The long constructor fills most of the properties in one call, and the parameterless
 * one allows property-by-property setup.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class ButtonFactoryContext
    {
        public string FullClassName { get; set; }

        public AlfaReference BaseReference { get; set; }

        public AlfaReference ContextReference { get; set; }

        /// <summary>
        /// IsAllowed compares this with "ContentArea" and "DataWorkbench"; any other value makes it
        /// return false.
        /// </summary>
        public string CurrentObject { get; set; }

        public string Stereotype { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// The long constructor leaves this at its default value; set it through the property.
        /// </summary>
        public ButtonOperation ButtonOperation { get; set; }

        public ClassOperation ClassOperation { get; set; }
        public AlfaClass OperationClass { get; set; }

        public string BaseClassFullName { get; set; }

        public string BaseClassName { get; set; }

        /// <summary>
        /// The modelSource parameter is not stored in any property.
        /// </summary>
        public ButtonFactoryContext(AlfaModelSource modelSource, ClassOperation classOperation, string baseClassFullName, string baseClassName, AlfaClass operationClass, string fullClassName, AlfaReference baseReference, AlfaReference cntxReference, string currentObject, string stereotype, string className)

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
        public ButtonFactoryContext() { }

    }
}
