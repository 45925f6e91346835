using TorlafenCore;
using TorlafenCore.Reports;
using TorlafenCore.Structure;
using QuanoLix;
using System;
using System.Collections;
using MibeNor.Model.Response;
using MibeNor.Model.Response.TorlafenControlModels.Diagram;
using TorlafenCore.Language;
using MibeNor.Model.Response.TorlafenControlModels;

namespace PrideRen.ViewHandlers;
/// <summary>
/// Supplies data and reacts to edits for diagram designer dialogs; the diagram and engine are
/// cached in OnEnterView for later callbacks.
/// </summary>
public class DiagramDesignerSupportHandler : TorlafenExecutable
{
	#region Event Listeners
	[TorlafenMethod("EditorHandler", "OnEnterView")]
	public void OnEnterView(ITorlafenView aView)
	{
		try
		{
			// The designer diagram is read from view globals; when it is missing, engine stays
			// null and the query and connection lists stay empty.
			designerDiagram = (TorlafenDiagram)aView.Globals["DesignerDiagram"];
			engine = designerDiagram?.Engine as DiagramBaseEngine;
			className = Cntx.GetClassName(aView.BaseReference);
			// Only this class has the subordinate controls whose enabled state follows
			// GroupTableLayout.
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

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetDefaultObjectsQueries(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			if (engine == null)
			{
				return;
			}
			TorlafenDiagramGenDefObjectsOptions options = engine.GetGenerateDefObjectsOptions();
			TorlafenDataSet ds = Cntx.CreateDataSet("Name");
			for (int i = 0; i < options.AvailableQueryReports.Count; i++)
			{
				Tuple<TorlafenQueryReport, string> item = options.AvailableQueryReports[i];
				string strCaption = item.Item2;
				// Row references reuse the view's class id with the list index as the id, so the
				// stored "Queries" selection is index-based and depends on the order of
				// AvailableQueryReports.
				TorlafenReference aRef = new(aView.BaseReference.ClassId, i);
				var row = ds.AddEmptyRow();
				row.Reference = aRef;
				row[0].Set(strCaption);
			}
			// Selects the previously stored query indices in the fresh dataset.
			TorlafenRefArray ainds = Cntx.GetRefArrayValue(aView.BaseReference, "Queries");
			ds.Select(ainds);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetConnections(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			if (engine == null)
			{
				return;
			}
			TorlafenDiagramNetOptions options = engine.GetGenerateNetOptions();
			TorlafenDataSet ds = Cntx.CreateDataSet("Name");
			for (int i = 0; i < options.AvailableConnections.Count; i++)
			{
				TorlafenConnectionDescription cd = options.AvailableConnections[i];
				string strCaption = engine.GetDefCaption(cd);
				// Same index-based reference scheme as the query list; "ConnectionTypes" holds
				// indices into AvailableConnections.
				TorlafenReference aRef = new(aView.BaseReference.ClassId, i);
				var row = ds.AddEmptyRow();
				row.Reference = aRef;
				row[0].Set(strCaption);
			}
			TorlafenRefArray aind = Cntx.GetRefArrayValue(aView.BaseReference, "ConnectionTypes");
			ds.Select(aind);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHorAlignment(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		// Values are the enum names that get stored; translated captions are only for display, and
		// both arrays must stay in the same order.
		TorlafenStrArray values = new()
		{
			HorAlignment.Left.ToString(),
			HorAlignment.Center.ToString(),
			HorAlignment.Right.ToString()
		};
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Left"),
			Tr.Translate("Center"),
			Tr.Translate("Right")
		};
		string strHorAlignment = Cntx.GetStrValue(aView.BaseReference, "HorAlignment");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strHorAlignment);
		aCtrl.DataSet = ds;
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetVerAlignment(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		TorlafenStrArray values = new()
		{
			VerAlignment.Top.ToString(),
			VerAlignment.Center.ToString(),
			VerAlignment.Bottom.ToString()
		};
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Top"),
			Tr.Translate("Center"),
			Tr.Translate("Bottom")
		};
		string strVerAlignment = Cntx.GetStrValue(aView.BaseReference, "VerAlignment");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strVerAlignment);
		aCtrl.DataSet = ds;
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetTextOrientation(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		TorlafenStrArray values = new()
		{
			TextOrientation.LeftToRight.ToString(),
			TextOrientation.TopToBottom.ToString(),
			TextOrientation.BottomToTop.ToString()
		};
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Left To Right"),
			Tr.Translate("Top To Bottom"),
			Tr.Translate("Bottom To Top")
		};
		string strOrientation = Cntx.GetStrValue(aView.BaseReference, "Orientation");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strOrientation);
		aCtrl.DataSet = ds;
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetFormats(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			TorlafenDiagramFormatArray formats = TorlafenDiagram.Formats;
			TorlafenStrArray values = new();
			TorlafenStrArray translated = new();
			for (int i = 0; i < formats.Count; i++)
			{
				TorlafenDiagramFormat cont = formats[i];
				values.Add(cont.Name);
				translated.Add(Tr.TranslateMM(cont.Name));
			}
			TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			// A stored format not in the known list is shown as the custom format.
			_ = formats.FindByName(strFormat) ?? (strFormat = TorlafenDiagramFormat.CustomFormatName);
			ds.Select(strFormat);
			aCtrl.DataSet = ds;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetWidth(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			TorlafenValue a = Cntx.GetValue(aView.BaseReference, "Width");
			aCtrl.Data = a.ToString();
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			// Width is editable only for the custom format; named formats set it themselves.
			aCtrl.Enabled = strFormat == TorlafenDiagramFormat.CustomFormatName;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHeight(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			TorlafenValue a = Cntx.GetValue(aView.BaseReference, "Height");
			aCtrl.Data = a.ToString();
			string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
			aCtrl.Enabled = strFormat == TorlafenDiagramFormat.CustomFormatName;
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetColorInfo(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		try
		{
			DDColorPickerModel ddControl = new DDColorPickerModel();
			// The colour picker receives every control's name and id in the view, serialized
			// together with the current brush.
			foreach (TorlafenControl c in (ArrayList)((TorlafenView)aView).GetAllControls())
			{
				ddControl.Controls.Add(c.ControlDef.Name, c.Id);
			}
			ddControl.GradientEnabled = Cntx.GetBoolValue(aView.BaseReference, "GradientEnabled");
			ddControl.IsGradient = Cntx.GetBoolValue(aView.BaseReference, "IsGradient");
			ddControl.Color = JsonUtils.DeserializeObject<DBrush>(Cntx.GetStrValue(aView.BaseReference, "Value"), false);
			aCtrl.Data = JsonUtils.SerializeObject(ddControl, false, false);
		}
		catch (Exception ErrRes)
		{
			aView.ErrorState.Set(ErrRes);
		}
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetGradientDirections(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		// Gradient direction is stored as "0" or "1", matching the Horizontal and Vertical
		// captions in that order.
		TorlafenStrArray values = new("0,1", ',');
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Horizontal"),
			Tr.Translate("Vertical")
		};
		string strDirection = Cntx.GetStrValue(aView.BaseReference, "Direction");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strDirection);
		aCtrl.DataSet = ds;
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetUnits(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		// Unit names must match what SetFormatControls writes from format.Unit.ToString(), or the
		// stored unit will not be selected.
		TorlafenStrArray values = new("Millimeter,Pixel,Inch,Point", ',');
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Millimeter"),
			Tr.Translate("Pixel"),
			Tr.Translate("Inch"),
			Tr.Translate("Point"),
		};
		string strUnit = Cntx.GetStrValue(aView.BaseReference, "DiagramSizeUnit");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strUnit);
		aCtrl.DataSet = ds;
		string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
		// Like width and height, the unit is editable only for the custom format.
		aCtrl.Enabled = strFormat == TorlafenDiagramFormat.CustomFormatName;
	}

	[TorlafenMethod("EditorHandler", "OnGetControlData")]
	public void OnGetHeaderPositions(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		TorlafenStrArray values = new("Left,Top,Right,Bottom", ',');
		TorlafenStrArray translated = new()
		{
			Tr.Translate("Left"),
			Tr.Translate("Top"),
			Tr.Translate("Right"),
			Tr.Translate("Bottom"),
		};
		string strPosition = Cntx.GetStrValue(aView.BaseReference, "HeaderPosition");
		TorlafenDataSet ds = Cntx.CreateStringDataSet(values, translated);
		ds.Select(strPosition);
		aCtrl.DataSet = ds;
	}
	[TorlafenMethod("EditorHandler", "OnButtonClick")]
	public void OnLandscapeChanged(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		SwapWidthHeight(aView);
	}
	[TorlafenMethod("EditorHandler", "OnButtonClick")]
	public void OnFormatChanged(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		SetFormatControls(aView);
	}

	[TorlafenMethod("EditorHandler", "OnPutControlData")]
	public void OnPutGroupTableLayout(ITorlafenView aView, ITorlafenControl aCtrl)
	{
		Cntx.PutValue(aView.BaseReference, "GroupTableLayout", aCtrl.Data);
		// Control data is compared as text, ignoring case, so only "true" enables the subordinate
		// controls.
		bool bEnable = aCtrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase);
		this.EnableSubordinatesControls(aView, bEnable);
	}
	/// <summary>
	/// Each control is optional; a view lacking one of these properties is left unchanged for that
	/// control.
	/// </summary>
	private void EnableSubordinatesControls(ITorlafenView aView, bool bEnabled)
	{
		ITorlafenControl aCtrl;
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

	/// <summary>
	/// Swaps the stored width and height to switch the page orientation.
	/// </summary>
	private void SwapWidthHeight(ITorlafenView aView)
	{
		int width = Cntx.GetIntValue(aView.BaseReference, "Width");
		int height = Cntx.GetIntValue(aView.BaseReference, "Height");
		int t = width;
		width = height;
		height = t;
		Cntx.PutValue(aView.BaseReference, "Width", width);
		Cntx.PutValue(aView.BaseReference, "Height", height);
	}
	/// <summary>
	/// Copies the named format's size and unit into the object; for an unknown or custom format the
	/// current values are kept.
	/// </summary>
	private void SetFormatControls(ITorlafenView aView)
	{
		TorlafenDiagramFormatArray formats = TorlafenDiagram.Formats;
		string strFormat = Cntx.GetStrValue(aView.BaseReference, "Format");
		TorlafenDiagramFormat format = formats.FindByName(strFormat);
		if (format != null)
		{
			Cntx.PutValue(aView.BaseReference, "Width", format.Width);
			Cntx.PutValue(aView.BaseReference, "Height", format.Height);
			Cntx.PutValue(aView.BaseReference, "DiagramSizeUnit", format.Unit.ToString());
			bool bLandscape = Cntx.GetBoolValue(aView.BaseReference, "Landscape");
			// Format sizes are stored in their own orientation; swapping afterwards makes the
			// stored size match the chosen landscape setting.
			if (bLandscape != format.Landscape)
			{
				this.SwapWidthHeight(aView);
			}
		}
	}

	#region Given by the template

	[TorlafenMethod("EditorHandler", "OnExitView")]
	public void OnExitView(ITorlafenView aView, bool bRes)
	{
	}
	#endregion
	#endregion
	#region Fields
	private TorlafenDiagram designerDiagram;
	private string className = "";
	private DiagramBaseEngine engine;
	#endregion
}
