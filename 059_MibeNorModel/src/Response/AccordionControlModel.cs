using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{

/// <summary>
/// Sets controlModelType to the same string as ClientControlModelTypes.Accordion. Keep the two in
/// step.
/// </summary>
public class AccordionControlModel : AlfaControlModelBase
{
	public AccordionControlModel() : base()
	{
		controlModelType = "Accordion";
	}

	/// <summary>
	/// Starts as an empty list, so adding items needs no null check unless a caller assigns null.
	/// </summary>
	public List<AccordionItemModel>	Items { get; set; } = new List<AccordionItemModel>();

	public Boolean StackLayout { get; set; }

	#region Save/Restore filter features
	/// <summary>
	/// The wrapper of current accordion control
	/// </summary>
	public String? POControlId { get; set; }

	/// <summary>
	///  The ID of the saved_filters data model to which the changes made on current accordion will be committed
	/// </summary>
	public String? POSaveFilterId { get; set; }

    /// <summary>
    /// For create filter feature. When UserPressCreateFilterButton on accordion, it will trigger this server side
    /// event to get data structure based on the definition in the Filter builder attribute. At client, it use these data structure
    /// to create the accordion from sractch
    /// </summary>
    public String? GetClientSideServerEventName { get; set; }

    // The list of information of all user filter
    public List<UserFilterDataSetInfo>? userFiltersDSInfo { get; set; }

    /// <summary>
    /// This should be a direct input from the attribute FilterBuilder.CreateFilterButtonCaption
    /// </summary>
    public String? CreateFilterButtonCaption { get; set; }
    #endregion
}

/// <summary>
/// Controls has no setter. Callers and deserializers fill the existing list and never replace it.
/// </summary>
public class AccordionItemModel
{
    public string? Caption { get; set; }

	public List<AlfaControlModelBase> Controls
	{
		get { return _controls; }
	}

	public Boolean bStackLayout { get; set; }

	public Boolean bUserFilter { get; set; }

    #region Read only property
    public String? Hint { get; set; }
	/// <summary>
	/// Nullable, so "not specified" stays distinct from false for bExpand and Visible.
	/// </summary>
	public Boolean? bExpand { get; set; }
    public Boolean? Visible { get; set; }
    #endregion

    # region Private Members
    /// <summary>
    /// Starts empty and is shared through Controls. Subclasses may replace it; readers then see the
    /// new list.
    /// </summary>
    protected List<AlfaControlModelBase> _controls = [];
    #endregion
}

public class UserFilterDataSetInfo
{
    public String? caption { get; set; }
    public String? dataField { get; set; }
}

}
