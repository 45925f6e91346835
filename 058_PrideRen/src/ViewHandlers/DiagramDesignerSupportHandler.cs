/*
 * Supplies and stores the editor-control data for a diagram designer's property pages. OnEnterView
 * caches three things in fields: the diagram taken from the view's "DesignerDiagram" global, that
 * diagram's engine, and the edited object's class name. The query and connection lists read the
 * cached engine and leave the control empty when it is null, so they rely on OnEnterView running
 * first. Most other OnGetControlData handlers pair stored values with translated captions and
 * preselect the object's current value. Width, height and unit are editable only under the custom
 * format, and the button handlers rewrite size, unit and orientation on the edited object.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Collections;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.ViewHandlers;
public class DiagramDesignerSupportHandler : AlfaExecutable
{
	#region Event Listeners
	[AlfaMethod("EditorHandler", "OnEnterView")]
	public void OnEnterView(IAlfaView aView)
	{
		try
		{
			// A Globals entry that is not an AlfaDiagram makes this cast throw; the catch below
			// records the failure on the view. A null entry leaves both designerDiagram and engine
			// null.
			designerDiagram = (AlfaDiagram)aView.Globals["DesignerDiagram"];
			engine = designerDiagram?.Engine as DiagramBaseEngine;
			className = Cntx.GetClassName(aView.BaseReference);
			// Only for this class do the subordinate-layout controls start out enabled or disabled
			// according to the stored GroupTableLayout flag.
			if (className == "CntxUpdateSubordinates")
			{
				bool bEnable = Cntx.GetBoolValue(aView.BaseReference, "GroupTableLayout");
				this.EnableSubordinatesControls(aView, bEnable);
			}
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetDefaultObjectsQueries(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			if (engine == null)
			{
				return;
			}
			AlfaDiagramGenDefObjectsOptions options = engine.GetGenerateDefObjectsOptions();
			AlfaDataSet ds = Cntx.CreateDataSet("Name", "");
			for (int i = 0; i < options.AvailableQueryReports.Count; i++)
			{
				Tuple<string, string> item = options.AvailableQueryReports[i];
				// Only Item2 is shown as the caption; Item1 is not used here.
				string strCaption = item.Item2;
				// Each row's reference is built from the edited object's class id and the list
				// index. The stored "Queries" array therefore matches by position in
				// AvailableQueryReports, and reordering that list changes which rows appear
				// selected.
				AlfaReference aRef = new(aView.BaseReference.ClassId, i);
				var row = ds.AddEmptyRow();
				row.Reference = aRef;
				row[0].Set(strCaption);
			}
			AlfaRefArray ainds = Cntx.GetRefArrayValue(aView.BaseReference, "Queries");
			ds.Select(ainds, true);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			if (engine == null)
			{
				return;
			}
			AlfaDiagramNetOptions options = engine.GetGenerateNetOptions();
			AlfaDataSet ds = Cntx.CreateDataSet("Name", "");
			for (int i = 0; i < options.AvailableConnections.Count; i++)
			{
				AlfaConnectionDescription cd = options.AvailableConnections[i];
				string strCaption = engine.GetDefCaption(cd);
				// Connection rows follow the same index-based reference scheme as the query rows,
				// matched against the stored "ConnectionTypes" array.
				AlfaReference aRef = new(aView.BaseReference.ClassId, i);
				var row = ds.AddEmptyRow();
				row.Reference = aRef;
				row[0].Set(strCaption);
			}
			AlfaRefArray aind = Cntx.GetRefArrayValue(aView.BaseReference, "ConnectionTypes");
			ds.Select(aind, true);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHorAlignment(IAlfaView aView, IAlfaControl aCtrl)
	{
		// Values hold the enum member names that are stored in the property, and translated holds
		// the captions. The two arrays pair up by position, so their order must stay aligned.
		AlfaStrArray values = new()
		{
			HorAlignment.Left.ToString(),
			HorAlignment.Center.ToString(),
			HorAlignment.Right.ToString()
		};
		AlfaStrArray translated = new()
		{
			Tr.Translate("Left"),
			Tr.Translate("Center"),
			Tr.Translate("Right")
		};
		string strHorAlignment = Cntx.GetStrValue(aView.BaseReference, "HorAlignment");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strHorAlignment);
		aCtrl.DataSet = ds;
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetVerAlignment(IAlfaView aView, IAlfaControl aCtrl)
	{
		AlfaStrArray values = new()
		{
			VerAlignment.Top.ToString(),
			VerAlignment.Center.ToString(),
			VerAlignment.Bottom.ToString()
		};
		AlfaStrArray translated = new()
		{
			Tr.Translate("Top"),
			Tr.Translate("Center"),
			Tr.Translate("Bottom")
		};
		string strVerAlignment = Cntx.GetStrValue(aView.BaseReference, "VerAlignment");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strVerAlignment);
		aCtrl.DataSet = ds;
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetTextOrientation(IAlfaView aView, IAlfaControl aCtrl)
	{
		AlfaStrArray values = new()
		{
			TextOrientation.LeftToRight.ToString(),
			TextOrientation.TopToBottom.ToString(),
			TextOrientation.BottomToTop.ToString()
		};
		AlfaStrArray translated = new()
		{
			Tr.Translate("Left To Right"),
			Tr.Translate("Top To Bottom"),
			Tr.Translate("Bottom To Top")
		};
		string strOrientation = Cntx.GetStrValue(aView.BaseReference, "Orientation");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strOrientation);
		aCtrl.DataSet = ds;
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetFormats(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			AlfaDiagramFormatArray formats = AlfaDiagram.Formats;
			AlfaStrArray values = new();
			AlfaStrArray translated = new();
			for (int i = 0; i < formats.Count; i++)
			{
				AlfaDiagramFormat cont = formats[i];
				values.Add(cont.Name);
				translated.Add(Tr.TranslateMM(cont.Name));
			}
			AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			// The assignment runs only when FindByName returns null. A stored name missing from
			// Formats is therefore replaced by the custom format's name before selection.
			_ = (object)formats.FindByName(strFormat) ?? (strFormat = AlfaDiagramFormat.CustomFormatName);
			ds.Select(strFormat);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetWidth(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			AlfaValue a = Cntx.GetValue(aView.BaseReference, "Width");
			aCtrl.Data = a.ToString();
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			// Width is editable only under the custom format. Under a predefined format the size
			// comes from SetFormatControls instead.
			aCtrl.Enabled = strFormat == AlfaDiagramFormat.CustomFormatName;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHeight(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			AlfaValue a = Cntx.GetValue(aView.BaseReference, "Height");
			aCtrl.Data = a.ToString();
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			aCtrl.Enabled = strFormat == AlfaDiagramFormat.CustomFormatName;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetColorInfo(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			DDColorPickerModel ddControl = new DDColorPickerModel();
			// The picker model receives a map from each control's definition name to its runtime
			// id, covering every control in the view.
			foreach (AlfaControl c in (ArrayList)((AlfaView)aView).GetAllControls())
			{
				ddControl.Controls.Add(c.ControlDef.Name, c.Id);
			}
			ddControl.GradientEnabled = Cntx.GetBoolValue(aView.BaseReference, "GradientEnabled");
			ddControl.IsGradient = Cntx.GetBoolValue(aView.BaseReference, "IsGradient");
			// "Value" holds the brush as JSON, which is deserialized here and re-serialized inside
			// the model sent to the control.
			ddControl.Color = JsonUtils.DeserializeObject<DBrush>(Cntx.GetStrValue(aView.BaseReference, "Value"), false);
			aCtrl.Data = JsonUtils.SerializeObject(ddControl, false, false);
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetGradientDirections(IAlfaView aView, IAlfaControl aCtrl)
	{
		// The stored direction is "0" or "1", shown as Horizontal and Vertical respectively.
		AlfaStrArray values = new("0,1", ',');
		AlfaStrArray translated = new()
		{
			Tr.Translate("Horizontal"),
			Tr.Translate("Vertical")
		};
		string strDirection = Cntx.GetStrValue(aView.BaseReference, "Direction");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strDirection);
		aCtrl.DataSet = ds;
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetUnits(IAlfaView aView, IAlfaControl aCtrl)
	{
		// These names match only when the stored DiagramSizeUnit, which SetFormatControls writes
		// from format.Unit.ToString(), spells one of them.
		AlfaStrArray values = new("Millimeter,Pixel,Inch,Point", ',');
		AlfaStrArray translated = new()
		{
			Tr.Translate("Millimeter"),
			Tr.Translate("Pixel"),
			Tr.Translate("Inch"),
			Tr.Translate("Point"),
		};
		string strUnit = Cntx.GetStrValue(aView.BaseReference, "DiagramSizeUnit");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strUnit);
		aCtrl.DataSet = ds;
		string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
		aCtrl.Enabled = strFormat == AlfaDiagramFormat.CustomFormatName;
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHeaderPositions(IAlfaView aView, IAlfaControl aCtrl)
	{
		AlfaStrArray values = new("Left,Top,Right,Bottom", ',');
		AlfaStrArray translated = new()
		{
			Tr.Translate("Left"),
			Tr.Translate("Top"),
			Tr.Translate("Right"),
			Tr.Translate("Bottom"),
		};
		string strPosition = Cntx.GetStrValue(aView.BaseReference, "HeaderPosition");
		AlfaDataSet ds = Cntx.CreateStringDataSet(values, translated, false, false);
		ds.Select(strPosition);
		aCtrl.DataSet = ds;
	}
	/// <summary>
	/// The swap happens on every click, whatever the stored Landscape value is; each press flips
	/// width and height once.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public void OnLandscapeChanged(IAlfaView aView, IAlfaControl aCtrl)
	{
		SwapWidthHeight(aView);
	}
	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public void OnFormatChanged(IAlfaView aView, IAlfaControl aCtrl)
	{
		SetFormatControls(aView);
	}

	[AlfaMethod("EditorHandler", "OnPutControlData")]
	public void OnPutGroupTableLayout(IAlfaView aView, IAlfaControl aCtrl)
	{
		// The raw control text is stored as-is. Only a case-insensitive "true" enables the
		// subordinate controls; any other text disables them.
		Cntx.PutValue(aView.BaseReference, "GroupTableLayout", aCtrl.Data);
		bool bEnable = aCtrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase);
		this.EnableSubordinatesControls(aView, bEnable);
	}
	/// <summary>
	/// Any of the three controls that the view lacks is skipped, so this works on views that show
	/// only some of them.
	/// </summary>
	private void EnableSubordinatesControls(IAlfaView aView, bool bEnabled)
	{
		IAlfaControl aCtrl;
		aCtrl = aView.FindControlByProperty("Organize");
		if (aCtrl != null)
		{
			aCtrl.Enabled = bEnabled;
		}
		aCtrl = aView.FindControlByProperty("Count");
		if (aCtrl != null)
		{
			aCtrl.Enabled = bEnabled;
		}
		aCtrl = aView.FindControlByProperty("Reapply");
		if (aCtrl != null)
		{
			aCtrl.Enabled = bEnabled;
		}
	}

	private void SwapWidthHeight(IAlfaView aView)
	{
		// For example, Width 210 and Height 297 become Width 297 and Height 210.
		int width = Cntx.GetIntValue(aView.BaseReference, "Width");
		int height = Cntx.GetIntValue(aView.BaseReference, "Height");
		int t = width;
		width = height;
		height = t;
		Cntx.PutValue(aView.BaseReference, "Width", width);
		Cntx.PutValue(aView.BaseReference, "Height", height);
	}
	private void SetFormatControls(IAlfaView aView)
	{
		AlfaDiagramFormatArray formats = AlfaDiagram.Formats;
		string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
		AlfaDiagramFormat format = formats.FindByName(strFormat);
		// An unknown format name, such as the custom one, leaves width, height and unit exactly as
		// the user set them.
		if (format != null)
		{
			Cntx.PutValue(aView.BaseReference, "Width", format.Width);
			Cntx.PutValue(aView.BaseReference, "Height", format.Height);
			Cntx.PutValue(aView.BaseReference, "DiagramSizeUnit", format.Unit.ToString());
			// The format's portrait or landscape size is written first, and the swap must come
			// after that write. For example, a format of 210×297 with Landscape false, on an
			// object whose Landscape is true, ends as 297×210.
			bool bLandscape = Cntx.GetBoolValue(aView.BaseReference, "Landscape");
			if (bLandscape != format.Landscape)
			{
				this.SwapWidthHeight(aView);
			}
		}
	}

	#region Given by the template

	[AlfaMethod("EditorHandler", "OnExitView")]
	public void OnExitView(IAlfaView aView, bool bRes)
	{
	}
	#endregion
	#endregion
	#region Fields
	/// <summary>
	/// These fields are set in OnEnterView and read by later handler calls on the same instance.
	/// </summary>
	private AlfaDiagram designerDiagram;
	private string className = "";
	private DiagramBaseEngine engine;
	#endregion
}
