/*
 * Holds the view state of a Gantt diagram: zoom, scroll offsets, selection, caption width, a width
 * ratio, the date range with its time unit, and tree info. Each property reads or writes its field
 * directly, with no validation and no coupling between values, so callers must keep them
 * consistent themselves.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using ObdaLix;
using yWorks.Algorithms;

namespace PrideRen
{
    public class GanttSettings
    {
        float zoomFactor = 1F;
        /// <summary>
        /// Starts at (-1, -1) rather than the origin, so the default differs from a selection at
        /// (0, 0).
        /// </summary>
        Point selectPosition = new Point(-1, -1);
        AlfaReference selectReference = AlfaReference.Empty;
        int xScroll = 0;
        int yScroll = 0;
        int captionWidth = 200;
        double dsWidthRatio = 1;
        /// <summary>
        /// The three dates stay at DateTime.MinValue until a caller assigns them.
        /// </summary>
        DateTime xScrollDate = DateTime.MinValue;
        DateTime diagramBegin = DateTime.MinValue;
        DateTime diagramEnd = DateTime.MinValue;
        AlfaGanttTimeUnit diagramTimeUnit;
        AlfaDataSetTreeInfoArray treeInfo = new AlfaDataSetTreeInfoArray();
        public Point SelectPosition { get => selectPosition; set => selectPosition = value; }
        public DateTime XScrollDate { get => xScrollDate; set => xScrollDate = value; }
        public int XScroll { get => xScroll; set => xScroll = value; }
        public int YScroll { get => yScroll; set => yScroll = value; }
        public float ZoomFactor { get => zoomFactor; set => zoomFactor = value; }
        public AlfaReference SelectReference { get => selectReference; set => selectReference = value; }
        /// <summary>
        /// The array is created once with the object and has no setter, so callers can change its
        /// contents but can never replace it.
        /// </summary>
        public AlfaDataSetTreeInfoArray TreeInfo => treeInfo;
        public int CaptionWidth { get => captionWidth; set => captionWidth = value; }
        public double DSWidthRatio { get => dsWidthRatio; set => dsWidthRatio = value; }
        public DateTime DiagramBegin { get => diagramBegin; set => diagramBegin = value; }
        public DateTime DiagramEnd { get => diagramEnd; set => diagramEnd = value; }
        public AlfaGanttTimeUnit DiagramTimeUnit { get => diagramTimeUnit; set => diagramTimeUnit = value; }
    }
}
