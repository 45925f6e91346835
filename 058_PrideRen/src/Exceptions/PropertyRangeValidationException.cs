using QuanoLix;
using AlfaCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PrideRen.Exceptions
{
    public class PropertyRangeValidationException : AlfaSolutionException
    {
        /// <summary>
        /// The failed values are copied into new arrays, so later changes to the caller's sequences
        /// do not reach the exception; a null sequence throws here.
        /// </summary>
        public PropertyRangeValidationException(AlfaValueType typeOfFailedValues, IEnumerable<InvalidRange> invalidRangeValues, String message = null)
            : base(message)
        {
            TypeOfFailedValues = typeOfFailedValues;
            FailedObects = invalidRangeValues.Select(irv=> new InvalidRange(irv.InstanceReference, irv.InvalidValues.ToArray())).ToArray();
        }
        protected PropertyRangeValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only FailedObects is read back; TypeOfFailedValues is not restored and keeps its
            // default after deserialization.
            FailedObects = (InvalidRange[])info.GetValue(nameof(FailedObects), typeof(InvalidRange[])) ?? Array.Empty<InvalidRange>();
        }
        public AlfaValueType TypeOfFailedValues { get; init; }
        public InvalidRange[] FailedObects { get; init; }

        public record InvalidRange(AlfaReference InstanceReference, object[] InvalidValues);
    }
}
