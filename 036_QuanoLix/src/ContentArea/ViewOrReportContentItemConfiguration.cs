/*
 * Positional record wrapping a single ApplicableToClass string, compared by value equality.
 */
namespace QuanoLix.ContentArea;

public record ViewOrReportContentItemConfiguration(string ApplicableToClass);
