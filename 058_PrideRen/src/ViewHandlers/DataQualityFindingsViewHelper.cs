using QuanoLix;
using TorlafenCore;
using TorlafenCore.Reports;
using MibeNor.Model.Response;
using System;

namespace PrideRen.ViewHandlers;

internal class DataQualityFindingsViewHelper
{
	static readonly Type _findingControlHandlerType = typeof(DataQualityFindingsControlViewHandler);

	internal static TorlafenViewDef CreateDataQualityFindingsControlViewDef(TorlafenModelSource ms)
	{
		var controlDefType = DataQualityFindingsViewHelper._findingControlHandlerType;

		var controlType = "DataQualityFindingsControl";

		return DataQualityFindingsViewHelper.BuildCenterViewDefinition(controlDefType, controlType, string.Empty, ms);
	}

	/// <summary>
	/// Returns null when the finding has no rule, the rule has no resolution view, or the view spec
	/// is malformed.
	/// </summary>
	internal static string CreateResolutionViewLink(TorlafenModelSource ms, TorlafenReference aRef)
	{
		TorlafenReference ruleRef = ms.Context.GetRefValue(aRef, "DataQualityRule");

		if (TorlafenReference.IsNullOrEmpty(ruleRef))
		{
			return null;
		}

		// A finding without an object still gets a link, navigating with an empty reference.
		TorlafenReference viewObjRef = ms.Context.GetRefValue(aRef, "Object");
		if (TorlafenReference.IsNullOrEmpty(viewObjRef))
		{
			viewObjRef = TorlafenReference.Empty;
		}

		string resolutionView = ms.Context.GetStrValue(ruleRef, "ResolutionView");

		if (String.IsNullOrEmpty(resolutionView))
		{
			return null;
		}

		// The resolution view is expected as "ViewType:Name"; any other number of colon-separated
		// parts yields no link.
		TorlafenStrArray parts = new(resolutionView, ":");

		if (parts.Count != 2)
		{
			return null;
		}

		// The first part must name a TorlafenViewType member, otherwise no link is produced.
		if (!Enum.TryParse<TorlafenViewType>(parts[0], out var viewType))
		{
			return null;
		}
		return TorlafenHtmlOperation.CreateViewNavigationLink(ms, viewType, parts[1], viewObjRef);
	}

	/// <summary>
	/// Builds a single-control view that fills the view area; the method names must match the
	/// TorlafenMethod attributes on DataQualityFindingsControlViewHandler so events reach it.
	/// </summary>
	private static TorlafenViewDef BuildCenterViewDefinition(Type handlerType, string controlType, string caption, TorlafenModelSource ms)
	{
		var viewDef = new TorlafenViewDef
		{
			Caption = caption,
			Name = controlType + "_view",
			Type = TorlafenViewDef.Types.Normal,
			AssemblyName = handlerType.Assembly.GetName().Name,
			AssemblyClass = handlerType.FullName
		};

		var controlDef = new TorlafenControlDef()
		{
			Type = controlType,
			Methods = new TorlafenMethodArray()
				{
					new TorlafenMethod("GetDataQualityFindingsItems", "OnGetControlData"),
					new TorlafenMethod("OnExecuteAction", "OnExecuteAction"),
				}
		};
		// With Submit and RefreshOnSubmit the control reloads after a submit, which is when the
		// preserved selection matters.
		controlDef.Submit = true;
		controlDef.RefreshOnSubmit = true;

		controlDef.Dock = "Fill";
		viewDef.Controls.Add(controlDef);
		return viewDef;
	}

	private static TorlafenViewDef BuildViewDefinition(Type handlerType, string controlType, string caption)
	{
		var viewDef = new TorlafenViewDef
		{
			Caption = caption,
			Name = controlType + "_view",
			Type = TorlafenViewDef.Types.Normal,
			AssemblyName = handlerType.Assembly.GetName().Name,
			AssemblyClass = handlerType.FullName
		};

		var controlDef = new TorlafenControlDef()
		{
			Type = controlType,
			Methods = new TorlafenMethodArray()
				{
					new TorlafenMethod("GetDataQualityFindingsItems", "OnGetControlData"),
					new TorlafenMethod("OnExecuteAction", "OnExecuteAction"),
				}
		};
		controlDef.Submit = true;
		controlDef.RefreshOnSubmit = true;

		controlDef.Dock = "Fill";
		viewDef.Controls.Add(controlDef);
		return viewDef;
	}


}
