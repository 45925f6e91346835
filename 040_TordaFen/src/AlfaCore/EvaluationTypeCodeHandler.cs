/*
 * Code handler bound to one evaluation type and holding its list of methods; GetExecutableMethods
 * hands out a new array with the same entries, so adding or removing entries there leaves the held
 * list unchanged.
 */
namespace AlfaCore
{
  public  class EvaluationTypeCodeHandler : QuanoLix.AlfaCodeHandler
    {
        protected EvaluationType evType;
        protected QuanoLix.AlfaMethodArray methods = new QuanoLix.AlfaMethodArray();

        public EvaluationTypeCodeHandler(EvaluationType anEvType) : base()
        {
            evType = anEvType;
        }

        public QuanoLix.AlfaMethodArray Methods { get { return methods; } }

        public override QuanoLix.AlfaMethodArray GetExecutableMethods()
        {
            QuanoLix.AlfaMethodArray methodsFinal = new QuanoLix.AlfaMethodArray();
            // The field is protected and settable by subclasses; if it is null an empty array is
            // returned.
            if (methods != null)
                for (int i = 0; i < methods.Count; i++)
                    methodsFinal.Add(methods[i]);
            return methodsFinal;
        }
    }
}
