/*
 * Carries the value type and the invalid values, per instance, of a failed range check, and keeps
 * both through runtime serialization.
 */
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
        public PropertyRangeValidationException(AlfaValueType typeOfFailedValues, IEnumerable<InvalidRange> invalidRangeValues, String message = null)
            : base(message)
        {
            TypeOfFailedValues = typeOfFailedValues;
            // Each entry and its values are copied into new arrays, so later changes to the passed
            // sequences do not reach the exception; a null sequence makes Select throw.
            FailedObects = invalidRangeValues.Select(irv=> new InvalidRange(irv.InstanceReference, irv.InvalidValues.ToArray())).ToArray();
        }
        protected PropertyRangeValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Both FailedObects and TypeOfFailedValues are read back after deserialization.
            TypeOfFailedValues = (AlfaValueType)info.GetValue(nameof(TypeOfFailedValues), typeof(AlfaValueType));
            // A stored null array comes back as an empty one.
            FailedObects = (InvalidRange[])info.GetValue(nameof(FailedObects), typeof(InvalidRange[])) ?? Array.Empty<InvalidRange>();
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(TypeOfFailedValues), TypeOfFailedValues);
            // These names must match the ones read in the serialization constructor.
            info.AddValue(nameof(FailedObects), FailedObects);
        }
        public AlfaValueType TypeOfFailedValues { get; init; }
        public InvalidRange[] FailedObects { get; init; }

        public record InvalidRange(AlfaReference InstanceReference, object[] InvalidValues);
    }
}
