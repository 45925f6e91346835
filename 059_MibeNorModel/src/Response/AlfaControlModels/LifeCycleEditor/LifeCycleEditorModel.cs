/*
 * Data model for a life-cycle editor control tagged "LifeCycleEditor". It holds a viewport range,
 * pixel sizes for phases and months, the phase list with a separate active phase, icons, captions,
 * a right-to-left flag and a date format. Element IDs for its parts are not stored but derived on
 * each read by appending a fixed suffix to the control's Id, so they match whatever Id holds at
 * that moment. ObjectPhaseModel carries per-phase data: name, dates, flags, color, rectangle and
 * position, along with its own element IDs, which are plain settable strings.
 */
using System;
using System.Collections.Generic;
namespace MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor
{
  public class LifeCycleEditorModel : AlfaControlModelBase
  {
    #region constructor

    public LifeCycleEditorModel()
    {
      ControlModelType = "LifeCycleEditor";
    }

    #endregion

    #region properties

    public int ViewPortStart { get; set;}

    public int ViewPortEnd { get; set;}

    public int PhaseHeight { get; set;}

    public int MonthWidth { get; set;}

    public bool KeepPhaseDuration { get; set;}

    /// <summary>
    /// Stored as a separate reference; nothing here ties it to an entry in Phases or to that
    /// entry's Active flag.
    /// </summary>
    public ObjectPhaseModel ActivePhase { get; set;}

    /// <summary>
    /// Not initialized, so it is null until assigned.
    /// </summary>
    public IList<ObjectPhaseModel> Phases { get; set; }

    public IconModel NilIcon { get; set; }

    public IconModel TimeScaleIcon { get; set; }

    public IconModel LeftScrollIcon { get; set; }

    public IconModel RightScrollIcon { get; set; }

    public IconModel LeftArrowIcon { get; set; }

    public IconModel LeftArrowDownIcon { get; set; }

    public IconModel RightArrowIcon { get; set; }

    public IconModel RightArrowDownIcon { get; set; }

    /// <summary>
    /// Each derived ID concatenates Id with a suffix; for example, Id "lc1" yields "lc1_aapbtn". A
    /// null Id gives just the suffix, because C# string concatenation treats null as empty.
    /// </summary>
    public string AlignButtonID
    {
      get
      {
        return Id + "_aapbtn";
      }
    }

    public string KeepDurationCheckboxID
    {
      get
      {
        return Id + "_keepdurchk";
      }
    }

    public string StartDatePickerID
    {
      get
      {
        return Id + "_start_date";
      }
    }

    public string EndDatePickerID
    {
      get
      {
        return Id + "_end_date";
      }
    }

    public string DurationYearsEditID
    {
      get
      {
        return Id + "_deyear";
      }
    }

    public string DurationMonthsEditID
    {
      get
      {
        return Id + "_demonth";
      }
    }

    public string DurationDaysEditID
    {
      get
      {
        return Id + "_deday";
      }
    }

    public string SetDurationButtonID
    {
      get
      {
        return Id + "_sdbtn";
      }
    }

    public string PhaseNameSpanID
    {
      get
      {
        return Id + "_phname";
      }
    }

    public bool IsRtl { get; set; }

    /// <summary>
    /// Not initialized; null until assigned.
    /// </summary>
    public IDictionary<string, string> Captions { get; set; }

    /// <summary>
    /// These four handler IDs put a hyphen before the suffix instead of an underscore; for example,
    /// Id "lc1" gives "lc1-leftsctollhandler".
    /// </summary>
    public string LeftScrollHandlerID
    {
      get
      {
        return Id + "-leftsctollhandler";
      }
    }

    public string RightScrollHandlerID
    {
      get
      {
        return Id + "-rightsctollhandler";
      }
    }

    public string PhaseHandlerID
    {
      get
      {
        return Id + "-phasehandler";
      }
    }

    public string ResizeHandlerID
    {
      get
      {
        return Id + "-resizehandler";
      }
    }

    public string DateFormat { get; set; }

    #endregion
  }

  /// <summary>
  /// Per-phase data. Unlike the editor's derived IDs, the element IDs here are set explicitly and
  /// stay null until assigned.
  /// </summary>
  public class ObjectPhaseModel
  {
    #region properties
    public string Name { get; set;}

    public string Hint { get; set;}

    public string Reference { get;set;}

    public DateTime Start { get; set;}

    public DateTime End { get; set;}

    public bool Active { get; set;}

    public bool Serversel { get; set;}

    /// <summary>
    /// Starts true, unlike the other bool flags here, which default to false.
    /// </summary>
    public bool Serverinactive { get; set; } = true;

    public bool Activeperiodstart { get; set;}

    public bool Activeperiodend { get; set;}

    public string Color { get; set;}

    public int Deflength { get; set;}

    public ControlRectangle Rectangle { get; set;}

    public int Position { get; set;}

    public string PhaseID { get; set; }

    public string ActiveCheckBoxID { get; set; }

    public string StartDatePickerID { get; set; }

    public string EndDatePickerID { get; set; }

    public string DurationID { get; set; }
    #endregion

    #region constructor
    public ObjectPhaseModel()
    {
    }
    #endregion
  }
}
