using System;
using System.Runtime.Serialization;

namespace QuanoLix.Exceptions
{
    /// <summary>
    /// AlfaSolutionExceptiondan türetilerek oluşturulmuş standart sematic analiz hata sınıfı
    /// </summary>
    [Serializable]
    public class AlfaSemanticAnalysisException : AlfaSolutionException
    {
        /// <inheritdoc />
        public AlfaSemanticAnalysisException(Exception ex)
            : base(ex)
        {
        }

        /// <summary>
        /// Serileştirmek için gereklidir.
        /// </summary>
        protected AlfaSemanticAnalysisException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
