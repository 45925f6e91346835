namespace TordaFen
{
  public  class EvaluationTypeCodeHandler : QuanoLix.TorlafenCodeHandler
    {
        protected EvaluationType evType;
        protected QuanoLix.TorlafenMethodArray methods = new QuanoLix.TorlafenMethodArray();

        public EvaluationTypeCodeHandler(EvaluationType anEvType) : base()
        {
            evType = anEvType;
        }

        public QuanoLix.TorlafenMethodArray Methods { get { return methods; } }

        /// <summary>
        /// Returns a new array, so adding to or removing from the result leaves Methods unchanged,
        /// although the method objects are shared. If methods is null, the result is empty.
        /// </summary>
        public override QuanoLix.TorlafenMethodArray GetExecutableMethods()
        {
            QuanoLix.TorlafenMethodArray methodsFinal = new QuanoLix.TorlafenMethodArray();
            if (methods != null)
                for (int i = 0; i < methods.Count; i++)
                    methodsFinal.Add(methods[i]);
            return methodsFinal;
        }
    }
}
