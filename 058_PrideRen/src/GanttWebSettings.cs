/*
 * Holds the client-side state of a Gantt view for JSON storage: task panel size, zoom, step,
 * selection, collapsed rows and column states. Because the class carries DataContract, Json.NET
 * serializes only marked members. The private fields are therefore written under their
 * JsonProperty names, and the public properties are not written a second time.
 */
using QuanoLix;
using AlfaCore;
using MibeNor.Model.GanttClientSideStateModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrideRen
{
	[DataContract]
	public class GanttWebSettings
	{
		/// <summary>
		/// Defaults describe a fresh view: zoom 1.0, step 1, no selected id (-1), no collapsed rows
		/// and no column states.
		/// </summary>
		[JsonProperty("TaskPanelSize")]
		private string taskPanelSize = null;
		[JsonProperty("ZoomFactor")]
		private float zoomFactor = 1.0f;
		[JsonProperty("SelectedItem")]
		private AlfaReference selectedItem = AlfaReference.Empty;
		[JsonProperty("CollapsedRows")]
		private AlfaRefArray collapsedRows = new AlfaRefArray();
		[JsonProperty("Step")]
		private int step = 1;
		[JsonProperty("SelectedId")]
		private int selectedId = -1;
		[JsonProperty("Columns")]
		private List<GanttColumnClientSideState> columns = new List<GanttColumnClientSideState>();

		public GanttWebSettings()
		{
		}

		public string TaskPanelSize
		{
			get { return taskPanelSize; }
			set { taskPanelSize = value; }
		}

		public float ZoomFactor
		{
			get { return zoomFactor; }
			set { zoomFactor = value; }
		}

		public int Step
		{
			get { return step; }
			set { step = value; }
		}

		public AlfaReference SelectedItem
		{
			get { return selectedItem; }
			set { selectedItem = value; }
		}

		public int SelectedId
		{
			get { return selectedId; }
			set { selectedId = value; }
		}

		public AlfaRefArray CollapsedRows
		{
			get { return collapsedRows; }
			set { collapsedRows = value; }
		}

		public List<GanttColumnClientSideState> Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		/// <summary>
		/// Builds the storage key for a presentation object's Gantt settings, passing the GNT tag
		/// to the shared key builder.
		/// </summary>
		public static string CreateHashKey(AlfaPresentationObject aPO)
		{
			return AlfaPresentationObject.CreateHashKey(aPO, "GNT");
		}
	}
}
