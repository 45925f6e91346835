/*
 * Value kinds Unknown, Integer, String, Double and Boolean, fixed at 0 to 4.
 */
namespace QuanoLix;

public enum AlfaCCCType
{
    Unknown = 0,
    Integer = 1,
    String = 2,
    Double = 3,
    Boolean= 4
}
