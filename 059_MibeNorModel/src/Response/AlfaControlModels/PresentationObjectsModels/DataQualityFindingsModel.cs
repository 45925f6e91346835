/*
 * Holds a list of data quality findings and picks display values from the most severe one.
 * MaxSeverity, BgColor, Color, BorderColor and Hint each scan Findings in order and keep the first
 * finding with the highest SeverityInt, counting null as -1. Each returns that finding's field, or
 * an empty string when the field is null or empty. The two FirstFinding methods instead read the
 * first list entry, whatever its severity. An empty or null list gives "" from the scanning
 * methods and null from the FirstFinding ones.
 */
using System.Collections.Generic;
namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels
{public class DataQualityFindingModel
  {
    public string FindingRef { get; set; }

    public string Hint { get; set; }

    public string Severity { get; set; }

    public int? SeverityInt { get; set; }

    public string BgColor { get; set; }

    public string Color { get; set; }

    public string BorderColor { get; set; }

    public string BaseObjectRef { get; set; }

    public string ResolutionView { get; set; }
  }

  public class DataQualityFindingsModel
  {
    #region constructor
    public DataQualityFindingsModel()
    {
      // Starts as an empty list, but the setter accepts null, which every method below checks for.
      Findings = new List<DataQualityFindingModel>();
    }
    #endregion



    #region properties
    public string ServerEventTypeName { get; set; }

    public List<DataQualityFindingModel> Findings { get; set; }
    #endregion

    #region methods
    public string? MaxSeverity()
    {
      string? result = "";

      if (Findings != null)
      {
        // Starting at -1 means a finding with a null SeverityInt (read as -1) can never be
        // selected. For severities null, 2, 5, 5, the third finding wins, because the strict
        // comparison keeps the earlier of equal values.
        int maxSeverity = -1;

        foreach (var finding in Findings)
        {
          if (finding.SeverityInt.GetValueOrDefault(-1) > maxSeverity)
          {
            maxSeverity = finding.SeverityInt.GetValueOrDefault(-1);

            // If the selected finding has no text, result is reset to "", so a value from an
            // earlier, less severe finding is not carried over.
            if (!string.IsNullOrEmpty(finding.Severity))
              result = finding.Severity;
            else
              result = "";
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Same selection as MaxSeverity, but it returns the selected finding's BgColor.
    /// </summary>
    public string? BgColor()
    {
      string? result = "";

      if (Findings != null)
      {
        int maxSeverity = -1;

        foreach (var finding in Findings)
        {
          if (finding.SeverityInt.GetValueOrDefault(-1) > maxSeverity)
          {
            maxSeverity = finding.SeverityInt.GetValueOrDefault(-1);

            if (!string.IsNullOrEmpty(finding.BgColor))
              result = finding.BgColor;
            else
              result = "";
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Same selection again, returning Color; BorderColor and Hint below follow the identical
    /// pattern.
    /// </summary>
    public string? Color()
    {
      string? result = "";

      if (Findings != null)
      {
        int maxSeverity = -1;

        foreach (var finding in Findings)
        {
          if (finding.SeverityInt.GetValueOrDefault(-1) > maxSeverity)
          {
            maxSeverity = finding.SeverityInt.GetValueOrDefault(-1);

            if (!string.IsNullOrEmpty(finding.Color))
              result = finding.Color;
            else
              result = "";
          }
        }
      }

      return result;
    }

    public string? BorderColor()
    {
      string? result = "";

      if (Findings != null)
      {
        int maxSeverity = -1;

        foreach (var finding in Findings)
        {
          if (finding.SeverityInt.GetValueOrDefault(-1) > maxSeverity)
          {
            maxSeverity = finding.SeverityInt.GetValueOrDefault(-1);

            if (!string.IsNullOrEmpty(finding.BorderColor))
              result = finding.BorderColor;
            else
              result = "";
          }
        }
      }

      return result;
    }
    
    public string? Hint()
    {
      string? result = "";

      if (Findings != null)
      {
        int maxSeverity = -1;

        foreach (var finding in Findings)
        {
          if (finding.SeverityInt.GetValueOrDefault(-1) > maxSeverity)
          {
            maxSeverity = finding.SeverityInt.GetValueOrDefault(-1);

            if (!string.IsNullOrEmpty(finding.Hint))
              result = finding.Hint;
            else
              result = "";
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Retrieves the BaseObjectRef property of the first finding in the Findings list.
    /// </summary>
    /// <returns>The BaseObjectRef property of the first finding, or null if there are no findings.</returns>
    public string? FirstFindingObjectRef()
    {
      // Reads only the first entry. ToString on a string returns that string, and ?. keeps a null
      // reference as null.
      return Findings != null && Findings.Count > 0 ? Findings[0].BaseObjectRef?.ToString() : null;
    }

    /// <summary>
    /// Retrieves the resolution view of the first finding in the Findings list.
    /// </summary>
    /// <returns>The resolution view of the first finding, or null if there are no findings.</returns>
    public string? FirstFindingResolutionView()
    {
      return Findings != null && Findings.Count > 0 ? Findings[0].ResolutionView : null;
    }
    #endregion
  }
}
