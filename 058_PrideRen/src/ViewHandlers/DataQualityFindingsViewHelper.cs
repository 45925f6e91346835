/*
 * Builds view definitions and navigation links for data-quality findings.
 * CreateDataQualityFindingsControlViewDef produces a view holding a single fill-docked control.
 * That view names DataQualityFindingsControlViewHandler as its handler assembly and class, and it
 * maps the control-data and action events to that handler's methods. CreateResolutionViewLink
 * reads a finding's rule and target object, parses the rule's "ResolutionView" text, and asks
 * AlfaHtmlOperation for a navigation link. It returns null whenever a piece is missing or
 * malformed.
 */
using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;
using System;

namespace PrideRen.ViewHandlers;

internal class DataQualityFindingsViewHelper
{
	/// <summary>
	/// Its assembly name and full type name are written into the view definition as AssemblyName
	/// and AssemblyClass.
	/// </summary>
	static readonly Type _findingControlHandlerType = typeof(DataQualityFindingsControlViewHandler);

	internal static AlfaViewDef CreateDataQualityFindingsControlViewDef(AlfaModelSource ms)
	{
		var controlDefType = DataQualityFindingsViewHelper._findingControlHandlerType;

		var controlType = "DataQualityFindingsControl";

		// The caption is passed as an empty string, so the generated view has no title text.
		return DataQualityFindingsViewHelper.BuildCenterViewDefinition(controlDefType, controlType, string.Empty, ms);
	}

	internal static string CreateResolutionViewLink(AlfaModelSource ms, AlfaReference aRef)
	{
		// A finding without a DataQualityRule reference produces no link at all.
		AlfaReference ruleRef = ms.Context.GetRefValue(aRef, "DataQualityRule");

		if (AlfaReference.IsNullOrEmpty(ruleRef))
		{
			return null;
		}

		AlfaReference viewObjRef = ms.Context.GetRefValue(aRef, "Object");
		// A missing target object does not stop the link; the link is still built, with an empty
		// reference.
		if (AlfaReference.IsNullOrEmpty(viewObjRef))
		{
			viewObjRef = AlfaReference.Empty;
		}

		string resolutionView = ms.Context.GetStrValue(ruleRef, "ResolutionView");

		if (String.IsNullOrEmpty(resolutionView))
		{
			return null;
		}

		// The setting is split on colons. For example, "X:Y" gives two parts, X and Y.
		AlfaStrArray parts = new(resolutionView, ":");

		// Anything other than exactly one colon is rejected: "X" gives one part and "X:Y:Z" gives
		// three, and both return null.
		if (parts.Count != 2)
		{
			return null;
		}

		// The first part must name a TorlafenViewType member, otherwise no link is produced.
		if (!Enum.TryParse<AlfaViewType>(parts[0], out var viewType))
		{
			return null;
		}
		return AlfaHtmlOperation.CreateViewNavigationLink(ms, viewType, parts[1], viewObjRef);
	}

	/// <summary>
	/// Builds a single-control view that fills the view area; the method names must match the
	/// TorlafenMethod attributes on DataQualityFindingsControlViewHandler so events reach it.
	/// </summary>
	private static AlfaViewDef BuildCenterViewDefinition(Type handlerType, string controlType, string caption, AlfaModelSource ms)
	{
		var viewDef = new AlfaViewDef
		{
			Caption = caption,
			Name = controlType + "_view",
			Type = AlfaViewDef.Types.GraphicView,
			AssemblyName = handlerType.Assembly.GetName().Name,
			AssemblyClass = handlerType.FullName
		};

		var controlDef = new AlfaControlDef()
		{
			Type = controlType,
			Methods = new AlfaMethodArray()
				{
					new AlfaMethod("GetDataQualityFindingsItems", "OnGetControlData"),
					new AlfaMethod("OnExecuteAction", "OnExecuteAction"),
				}
		};
		controlDef.Submit = true;
		controlDef.RefreshOnSubmit = true;

		controlDef.Dock = "Fill";
		viewDef.Controls.Add(controlDef);
		return viewDef;
	}

	private static AlfaViewDef BuildViewDefinition(Type handlerType, string controlType, string caption)
	{
		var viewDef = new AlfaViewDef
		{
			Caption = caption,
			Name = controlType + "_view",
			Type = AlfaViewDef.Types.GraphicView,
			AssemblyName = handlerType.Assembly.GetName().Name,
			AssemblyClass = handlerType.FullName
		};

		var controlDef = new AlfaControlDef()
		{
			Type = controlType,
			Methods = new AlfaMethodArray()
				{
					new AlfaMethod("GetDataQualityFindingsItems", "OnGetControlData"),
					new AlfaMethod("OnExecuteAction", "OnExecuteAction"),
				}
		};
		controlDef.Submit = true;
		controlDef.RefreshOnSubmit = true;

		controlDef.Dock = "Fill";
		viewDef.Controls.Add(controlDef);
		return viewDef;
	}


}
