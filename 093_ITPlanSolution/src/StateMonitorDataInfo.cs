/*
 * Carries the request and the result of one StateMonitor.GetData call: the show column lists,
 * filter and audit time go in, and the data set comes back.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  public class StateMonitorDataInfo
  {
    /// <summary>
    /// Filled by GetData or by the item handler; null until then.
    /// </summary>
    private AlfaDataSet dataSet = null;
    private string objectShowProperties = "";
    private string contextShowProperties = "";
    private string where = "";
    /// <summary>
    /// Copied unchanged into AlfaSql.AuditTime, so DateTime.MinValue is passed when the caller sets
    /// nothing.
    /// </summary>
    private DateTime auditTime = DateTime.MinValue;

    public StateMonitorDataInfo()
    {
    }

    public AlfaDataSet DataSet 
    {
      get { return dataSet; }
      set { dataSet = value; }
    }

    public DateTime AuditTime 
    {
      get { return auditTime; }
      set { auditTime = value; }
    }

    public string ObjectShowProperties
    {
      get { return objectShowProperties; }
      set { objectShowProperties = value; }
    }

    public string ContextShowProperties
    {
      get { return contextShowProperties; }
      set { contextShowProperties = value; }
    }

    public string Where
    {
      get { return where; }
      set { where = value; }
    }

    /// <summary>
    /// Removes repeats from the object list only, then adjoins the context list and returns a comma
    /// string. GetData requests these columns from the object class.
    /// </summary>
    public string GetJointShowProperties()
    {
      AlfaStrArray oProps = new AlfaStrArray(objectShowProperties, ',');
      oProps.RemoveDuplications();
      AlfaStrArray cProps = new AlfaStrArray(contextShowProperties, ',');
      oProps.Adjoin(cProps);

      return oProps.ToCommaString();
    }
  }
}
