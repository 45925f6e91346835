namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Column indexes of the property details data set of a data capture template (see
    /// DataSetManager.CreatePropertyDetailsDataSet).
    /// </summary>
    public enum DCTColumnNo
    {
        /// <summary>"Name": the row's reference string (property or generated column name).</summary>
        REF_STR = 0,
        /// <summary>"Caption".</summary>
        CAPTION = 1,
        /// <summary>"Property": the name of the captured property.</summary>
        PROPERTY_NAME = 3,
        /// <summary>"PropertyType".</summary>
        PROPERTY_TYPE = 5,
        /// <summary>"PropertyDetails": the default type (target class, enum value or type).</summary>
        DEFAULT_TYPE = 6,
        /// <summary>"AllowAdhocCreation": set for reference properties.</summary>
        REFERENCE = 11
    }
}
