// Stand-in for FlexCel's data validation enumerations (not served by NuGet): only the values this product uses.
namespace FlexCel.Core
{
    public enum TDataValidationDataType
    {
        List
    }

    public enum TDataValidationConditionType
    {
        Between
    }

    public enum TDataValidationIcon
    {
        Information,
        Stop
    }
}
