/*
 * Collects the DCT enumerations for conditions, field kinds, error kinds, property groups, manager
 * types, supported property types and validation types. Most members carry explicit numbers, so
 * the integer value of a member stays the same when declarations are reordered, but changing a
 * number changes what any stored or cast integer maps to. The numbering has deliberate gaps in
 * several enums, so an integer that falls in a gap casts to an unnamed enum value instead of
 * failing.
 */
namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Enumerator containing condition allowed.
    /// </summary>
    public enum Condition
    {
        /// <summary>
        /// None exceptable value.
        /// </summary>
        None = 0,
        /// <summary>
        /// OR condition
        /// </summary>
        OR = 1,
        /// <summary>
        /// AND condition
        /// </summary>
        AND = 2
    }

    /// <summary>
    ///  Enumerator containing type of fields allowed.
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Property field type
        /// </summary>
        ClassProperty = 0,

        /// <summary>
        /// RoleType field type
        /// </summary>
        RoleType = 1,

        /// <summary>
        /// Indicator field type
        /// </summary>
        Indicator = 2
    }

    /// <summary>
    /// Distinguishes errors tied to a class from errors tied to a reference.
    /// </summary>
    public enum ErrorType
    {
        Class,

        Reference
    }

    /// <summary>
    /// None is 0, so an unassigned group field reads as None.
    /// </summary>
    public enum PropertyGroup
    {
        None = 0,

        Object = 1,

        Role = 2,

        Indicator = 3,

        TimeStatus = 4,

        GenericAttribute = 5
    }

    /// <summary>
    /// Numbering starts at 1 and skips 2, so default(SolutionManagerType), which is 0, and a cast
    /// from 2 are both unnamed values.
    /// </summary>
    public enum SolutionManagerType
    {
        DomainManager = 1,

        FeatureManager = 3,

        ICTObjectManager = 4,

        OrganizationManager = 5,

        ProjectManager = 6,

        ServiceProductManager = 7,

        ValueManager = 8,

        Demand = 9,

        ITPolicy = 10
    }

    /// <summary>
    /// Values are banded: 1 to 13 are scalar types, 102 to 111 are array and set types, 201 to 203
    /// are role, indicator and time status, and 301 to 302 are enumeration and range; 4 and 6 are
    /// unused.
    /// </summary>
    public enum SupportedPropertyType
    {
        Boolean = 1,

        Date = 2,

        DateTime = 3,

        Integer = 5,

        Real = 7,

        Reference = 8,

        String = 9,

        Text = 10,

        Time = 11,

        Url = 12,

        Email = 13,

        DateArray = 102,

        DateTimeArray = 103,

        IntegerArray = 105,

        TimeArray = 106,

        PropertySet = 107,

        RealArray = 108,

        ReferenceArray = 109,

        StringArray = 110,

        UrlArray = 111,

        Role = 201,

        Indicator = 202,

        TimeStatus = 203,

        StringEnum = 301,

        Range = 302
    }

    /// <summary>
    /// Generic is declared before KeyViolation but is numbered 100, so sorting by value places it
    /// last, after Duplicate at 12.
    /// </summary>
    public enum ValidationType
    {
        Operation = 1,

        Mandatory = 2,

        DataSize = 3,

        DateTime = 4,

        Enum = 5,

        Stereotype = 6,

        Indicator = 7,

        InformationFlow = 8,

        AlfaReference = 9,

        PropertyType = 10,

        Generic = 100,

        KeyViolation = 11,

        Duplicate = 12
    }
}
