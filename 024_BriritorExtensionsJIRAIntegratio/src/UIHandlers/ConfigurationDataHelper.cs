namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// Known filter condition operations
    /// </summary>
    public enum FilterConditionOperation
    {
        /// <summary>
        /// Underlying values follow declaration order, starting at zero, so reordering or inserting
        /// members changes the numbers of existing ones.
        /// </summary>
        Equals,
        Contains,
        StartsWith,
        EndsWith
    }

    /// <summary>
    /// Known data type IDs
    /// </summary>
    public enum DataTypeIdentifierType
    {
        ID,
        Key,
        Name
    }

    /// <summary>
    /// Known data types
    /// </summary>
    public enum DataTypeType
    {
        Scalar, // the data has a data type without an associated object. Dataype such as: integer, text and the like
        ReferenceObject,
        SinglePropertyObject,
        MultiPropertyObject
    }

    /// <summary>
    /// The type of the JIRA data. This is chosen based on the metamodel
    /// </summary>
    public enum JIRATypeOfDataType
    {
        /// <summary>
        /// Unlike DataTypeType, this enum has no SinglePropertyObject member, so the two enums
        /// cannot be cast by number beyond Scalar and ReferenceObject.
        /// </summary>
        Scalar,
        ReferenceObject,
        MultiPropertyObject
    }
}
