/*
 * Positional record pairing a dashboard ID with its name; equality compares both values.
 */
namespace MibeNor.Model.Response.DevExpressDashboard;

public record DevExpressDashboardInfo(string ID, string Name);
