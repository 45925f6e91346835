/*
 * Holds whether values compare as booleans and the strings shown for false and true.
 */
namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

public class DataShapingBooleanConfiguration
{
    public bool CompareAsBoolean { get; set; }

    public string BooleanFalsePresentation { get; set; }

    public string BooleanTruePresentation { get; set; }
}
