/*
 * Declares a named report query with its query text and two separate editor text fields.
 */
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
public interface IReportQuery
{
  string Name { get; set; }
  string Query { get; set; }
  string NativeSqlEditor { get; set; }
  string AQLEditor { get; set; }
}
}
