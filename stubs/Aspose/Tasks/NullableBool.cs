// Stand-in for Aspose.Tasks.NullableBool (paid licence, not to use): a bool that may be undefined.
namespace Aspose.Tasks
{
    public struct NullableBool
    {
        public NullableBool(bool value)
        {
            Value = value;
            IsDefined = true;
        }

        public bool Value { get; }

        public bool IsDefined { get; }

        public static explicit operator NullableBool(bool value) => new NullableBool(value);

        public static implicit operator bool(NullableBool value) => value.IsDefined && value.Value;

        public override string ToString() => IsDefined ? Value.ToString() : "NotDefined";
    }
}
