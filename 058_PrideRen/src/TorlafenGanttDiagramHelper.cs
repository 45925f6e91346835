/*
 * Works on Gantt diagrams in four ways. AdjustLayout scans the items of each row in AllRows and
 * each date-anchored connection for the earliest and latest dates. It writes that span to the
 * diagram and fills undefined item begins and ends with it. CreateDataSetFromGantt flattens the
 * row tree into a table: a caption column, the diagram data set's columns, and one column per
 * year, with year cells colored by item back colors. GetGanttImage renders the diagram to an
 * image, while GetGanttImages splits the rows into pages, renders each page, and then puts the
 * original rows back.
 */
using System;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class	AlfaGanttDiagramHelper
    {
        /// <summary>
        /// Reads item and connection dates, then writes aDia.Begin and aDia.End and may overwrite
        /// item Begin and End values.
        /// </summary>
        public static void	AdjustLayout(	AlfaGanttDiagram	aDia	)
            {
                AlfaGanttDiagramRowArray	rows = aDia.AllRows;
                // DateTime.MinValue marks "not set", both for these running bounds and for item
                // and connection dates. A date that really is MinValue is therefore ignored.
                DateTime	begin = DateTime.MinValue;
                DateTime	end = DateTime.MinValue;
                for	(	int	i = 0 ;	i	<	rows.Count ; i++	)
                    {
                        AlfaGanttDiagramRow	row = rows[	i	];
                        if	(	row.Items.Count	>	0	)
                            {
                                for	(int itemIndex = 0 ;	itemIndex	<	row.Items.Count ; itemIndex++	)
                                    {
                                        AlfaGanttItem	item = row.Items[	itemIndex	];
                                        // Only items with a set Begin can move the lower bound. A
                                        // set End is handled separately below for every item type.
                                        if	(	item.Begin	!=	DateTime.MinValue	)
                                            {
                                                if	(	begin	==	DateTime.MinValue	)
                                                        begin = item.Begin;
                                                else
                                                if	(	item.Begin	<	begin	)
                                                        begin = item.Begin;
                                                // The milestone caption width is turned into time
                                                // units to push the end out. For example, 10
                                                // characters at DefCharWidth 7 with 20 pixels per
                                                // unit give 70 / 20 = 3 by integer division, plus 1,
                                                // so 4 units after Begin. A GetPixelsInUnit of 0
                                                // throws DivideByZeroException.
                                                if	(	item.ItemType	==	AlfaGanttItemType.Milestone	)
                                                    {
                                                        int		itemWidth = (	item.Caption.Length	*	aDia.DefCharWidth	/	aDia.GetPixelsInUnit() ) + 1;
                                                        DateTime	endDate = AlfaGanttDateTime.AddUnits(	item.Begin,	itemWidth ,	aDia.TimeUnit	);
                                                        if	(	end	==	DateTime.MinValue	)
                                                            end = endDate;
                                                        else
                                                        if	(	endDate	>	end	)
                                                            end = endDate;
                                                    }
                                            }
                                        if	(	item.End	!=	DateTime.MinValue	)
                                            {
                                                if	(	end	==	DateTime.MinValue		)
                                                        end = item.End;
                                                else
                                                if	(	item.End	>	end	)
                                                    {
                                                        end = item.End;
                                                    }
                                            }

                                    }
                            }
                    }
                // A connection end pinned to a date can be both the earliest and the latest date,
                // so it is tested against both bounds.
                for	(	int	i = 0 ;	i	<	aDia.Connections.Count ; i++	)
                    {
                        AlfaGanttConnection	conn = aDia.Connections[	i	];
                        if	(	conn.FromPosition	==	GanttConnectionPosition.Date	&&	conn.FromDate	!=	DateTime.MinValue	)
                            {
                                if	(	begin == DateTime.MinValue )
                                        begin = conn.FromDate;
                                else
                                if	(	conn.FromDate	<	begin	)
                                        begin = conn.FromDate;
                                if	(	end	==	DateTime.MinValue	)
                                        end = conn.FromDate;
                                else
                                if	(	conn.FromDate	>	end	)
                                        end = conn.FromDate;
                            }
                        if	(	conn.ToPosition	==	GanttConnectionPosition.Date	&&	conn.ToDate	!=	DateTime.MinValue	)
                            {
                                if	(	begin == DateTime.MinValue )
                                        begin = conn.ToDate;
                                else
                                if	(	conn.ToDate	<	begin	)
                                        begin = conn.ToDate;
                                if	(	end	==	DateTime.MinValue	)
                                        end = conn.ToDate;
                                else
                                if	(	conn.ToDate	>	end	)
                                        end = conn.ToDate;
                            }
                    }
                // With no dates anywhere, both bounds fall back to the current time, taken from
                // two separate DateTime.Now reads.
                if	(	begin	==	DateTime.MinValue	)
                        begin = DateTime.Now;
                if	(	end	==	DateTime.MinValue	)
                        end = DateTime.Now;
                aDia.Begin = begin;
                aDia.End = end;
                // This second pass runs after the span is final. Milestones and icon lines are
                // skipped; other items flagged BeginUndefined or EndUndefined take the diagram's
                // begin or end.
                for	(	int	i = 0 ;	i	<	rows.Count ; i++	)
                    {
                        AlfaGanttDiagramRow	row = rows[	i	];
                        if	(	row.Items.Count	==	0	)
                            continue;
                        for	(int itemIndex = 0 ; itemIndex	<	row.Items.Count ; itemIndex++	)
                            {
                                AlfaGanttItem	item = row.Items[	itemIndex	];
                                if	((	item.ItemType	==	AlfaGanttItemType.Milestone	)
                                    ||	(	item.ItemType	==	AlfaGanttItemType.IconLine	)
                                    )
                                    continue;
                                if	(	item.BeginUndefined	)
                                    {
                                        if	(	begin	!=	DateTime.MinValue	)
                                            {
                                                item.Begin = begin;
                                            }
                                    }
                                if	(	item.EndUndefined	)
                                    {
                                        if	(	end	!=	DateTime.MinValue	)
                                            {
                                                item.End = end;
                                            }
                                    }
                            }
                    }
            }
        /// <summary>
        /// The first column, "GanttCol", holds row captions. The source data set's columns follow,
        /// then one string column per year from GanttDiagram.Begin to End. For example, May 2023 to
        /// January 2025 gives "2023", "2024" and "2025".
        /// </summary>
        public AlfaDataSet CreateDataSetFromGantt(AlfaPresentationGanttDiagram aDiagram)
            {
                AlfaDataSet	retVal = new AlfaDataSet();
                retVal.Info = new AlfaDataSetInfo();
                retVal.Info.Layout = AlfaDataSetLayout.HL;
                retVal.AddColumn(	"GanttCol"	,	AlfaValueType.String	,	false	);
                retVal.Info.CreateColInfo(	aDiagram.GanttDiagram.Caption	,	retVal.GetColIndex(	"GanttCol"	)	,	40	);
                if	(	aDiagram.DataSet	!=	null	)
                    {
                        for	(	int	i = 0 ;	i	<	aDiagram.DataSet.Columns.Count ; i++	)
                            {
                                retVal.AddColumn(	aDiagram.DataSet.Columns[	i	],	aDiagram.DataSet.GetColumnType(	i	)	,	false	)	;
                                AlfaDataSetColInfo	colInfo = retVal.Info.CreateColInfo(	aDiagram.DataSet.Columns[	i	]	,	i	,	30	);
                                // ShowName is copied from the source column info only when that
                                // info exists.
                                AlfaDataSetColInfo	sourceInfo = aDiagram.DataSet.Info.GetColInfo(	i	)	;
                                if	(	sourceInfo	!=	null	)
                                    colInfo.ShowName = sourceInfo.ShowName;
                            }
                    }
                DateTime	begin = aDiagram.GanttDiagram.Begin;
                DateTime	end = aDiagram.GanttDiagram.End;
                int	yearCount = end.Year - begin.Year + 1;
                int	year = begin.Year;
                for	(	int	i = 0 ;	i	<	yearCount ; i++	)
                    {
                        retVal.AddColumn(	year.ToString() ,	AlfaValueType.String	,	false	);
                        retVal.Info.CreateColInfo(	year.ToString(),	retVal.GetColIndex(	year.ToString()		)	,	10	);
                        year ++;
                    }
                for	(	int	i = 0 ;	i	<	aDiagram.GanttDiagram.Rows.Count ; i++	)
                    {
                        AlfaGanttDiagramRow	row = aDiagram.GanttDiagram.Rows[	i	];
                        // Only top-level rows are passed here. CreateDataSetRowFromGanttRow
                        // recurses into children, so each level-0 row is followed by its
                        // descendants in depth-first order.
                        if	(	row.Level	==	0	)
                            CreateDataSetRowFromGanttRow(	retVal	,	aDiagram.DataSet	,	row	);
                    }
                return	retVal;
            }
        /// <summary>
        /// Appends one row and addresses it through ds.Count - 1, then recurses into the child rows
        /// so they land directly beneath it.
        /// </summary>
        void CreateDataSetRowFromGanttRow(	AlfaDataSet	ds	,	AlfaDataSet	aGanttDataSet	,	AlfaGanttDiagramRow		aGanttRow	)
            {
                ds.AddEmptyRow();
                // The caption is indented with four underscores per level (level 2 gives eight),
                // followed by the image, a space and the reference text. The reference text is
                // empty when Reference is null.
                ds.PutValue(	ds.Count - 1	,	"GanttCol"	,	new	string(	'_',	aGanttRow.Level*4	) + aGanttRow.RefImage.Image + " " + aGanttRow.RefImage.Reference?.ToString()	);
                ds.CreateCellInfo(	ds.Count - 1, ds.GetColIndex(	"GanttCol"	),	Color.Black,	aGanttRow.Color);
                for	(	int	i = 0 ;	i	<	aGanttRow.Items.Count ; i++	)
                    {
                        AlfaGanttItem	item = aGanttRow.Items[i];
                        DateTime	begin = item.Begin;
                        DateTime	end = item.End;
                        // An item covers year columns starting at Begin.Year through End.Year. For
                        // example, November 2023 to February 2024 gives yearCount 2, so 2023 and
                        // 2024. A later item in the same row overwrites the color of a year they
                        // share.
                        int	yearCount = end.Year - begin.Year + 1;
                        int	year = begin.Year;
                        for	(	int	yearIndex = 0 ;	yearIndex	<	yearCount ; yearIndex++	)
                            {
                                string	yearStr = year.ToString();
                                int	colIndex = ds.GetColIndex(	yearStr	);
                                if	(	colIndex	!=	-1	)
                                    {
                                        // Cell info is created only when missing, so an existing
                                        // one keeps its other settings and only BgColor changes.
                                        AlfaDataSetCellInfo	cellInfo = ds.GetCellInfo(	ds.Count - 1	,	colIndex	);
                                        if	(	cellInfo	==	null	)
                                            cellInfo = ds.CreateCellInfo(	ds.Count - 1	,	colIndex	,	false	);
                                        cellInfo.BgColor = item.BackColor;
                                        year ++;
                                    }
                            }
                    }
                // Data values are copied only when the Gantt row points at a source data-set row;
                // -1 means it has none.
                if	(	(	aGanttDataSet	!=	null	)
                    &&
                    (	aGanttRow.DSRowIndex	!=	-1	)
                    )
                    {
                        for	(	int	i = 0 ;	i	<	aGanttDataSet.Columns.Count ; i++	)
                            {
                                string	colName = aGanttDataSet.Columns[	i	];
                                // Values are matched by column name into the new row, filling the
                                // columns copied in CreateDataSetFromGantt.
                                ds.PutValue(	ds.Count - 1,	colName	,	aGanttDataSet.GetValue(	aGanttRow.DSRowIndex	,	colName	)	);
                            }
                    }
                if	(	aGanttRow.Rows	!=	null	)
                    {
                        if	(	aGanttRow.Rows.Count	>	0	)
                            {
                                for	(int childRowIndex = 0 ;	childRowIndex	<	aGanttRow.Rows.Count ; childRowIndex++	)
                                    {
                                        AlfaGanttDiagramRow	childRow = aGanttRow.Rows[	childRowIndex	];
                                        CreateDataSetRowFromGanttRow(	ds	,	aGanttDataSet	,	childRow	);
                                    }
                            }
                    }
            }
        /// <summary>
        /// The scroll is reset to 0,0 and the layout rebuilt so the image shows the diagram from
        /// its origin. Selection and expand/collapse marks are left out of the image.
        /// </summary>
        public AlfaPOImage GetGanttImage(	AlfaPresentationGanttDiagram	aDiagram	)
            {
                AlfaPOImage	retVal = null;
                try
                    {
                        aDiagram.SetScroll(	0, 0	);
                        aDiagram.CreateLayout();
                        GanttDiagramConverter	converter = new GanttDiagramConverter(	aDiagram );
                        converter.DrawSelection = false;
                        converter.DrawExpandCollapse = false;
                        retVal = converter.GetBitmap();
                        converter.Dispose();
                    }
                finally
                    {
                        // The layout is rebuilt in finally, so the diagram is laid out again even
                        // when rendering throws. The scroll position stays at 0,0.
                        aDiagram.CreateLayout();
                    }
                return	retVal;
            }
        /// <summary>
        /// Each page of at most aSliceChunk rows becomes one image. An aSliceChunk of 0 or less, or
        /// a diagram with no more rows than that, gives a single image of the whole diagram.
        /// </summary>
        public AlfaObjectArray GetGanttImages(	AlfaPresentationGanttDiagram	aDiagram	,	int		aSliceChunk	)
        {
                AlfaObjectArray	retVal = new AlfaObjectArray();
                AlfaPOImage	image = null;
                if	(	(	aSliceChunk	<=	0 )
                    ||
                    (	aDiagram.GanttDiagram.Rows.Count	<=	aSliceChunk	)
                    )
                    {
                        image = GetGanttImage(	aDiagram	);
                        retVal.Add(	image );
                        return	retVal;
                    }
                // The full row list is copied so Rows can be swapped for each page and put back at
                // the end.
                AlfaGanttDiagramRowArray	backup = new AlfaGanttDiagramRowArray();
                for	(	int	i = 0 ;	i	<	aDiagram.GanttDiagram.Rows.Count ; i++	)
                    {
                        backup.Add(	aDiagram.GanttDiagram.Rows[	i	] );
                    }
                int	count = 0;
                while	(	count	<	backup.Count	)
                    {
                        aDiagram.GanttDiagram.Rows.Clear();
                        bool	first = true;
                        // Each pass takes rows in order from count. A level-0 row that is not the
                        // page's first goes through a test: if the rows already placed plus its
                        // child-row count exceed aSliceChunk, the page ends before it. For
                        // example, with chunk 10 and 6 rows placed, a level-0 row with 5 children
                        // gives 6 + 5 = 11 > 10, so it opens the next page.
                        for	(	int	i = 0	;	i < aSliceChunk	;	i++	)
                            {
                                AlfaGanttDiagramRow	rowToAdd = backup[	count	];
                                if	(	rowToAdd.Level	==	0	)
                                    {
                                        if	(	first	==	false	)
                                            {
                                                AlfaGanttDiagramRowArray	childRows = rowToAdd.GetAllChildRows();
                                                if	(	( i + childRows.Count ) > aSliceChunk )
                                                    break;
                                            }
                                        // The first row of a page is always added, so each pass
                                        // advances count and the while loop ends.
                                        first = false;
                                    }
                                aDiagram.GanttDiagram.Rows.Add(	backup[	count ++] );
                                // Stops when backup runs out partway through a page, leaving a
                                // shorter last page.
                                if	(	count	>=	backup.Count	)
                                    break;
                            }
                        image = GetGanttImage(	aDiagram	);
                        retVal.Add(	image	);
                    }
                // Puts the original rows back in their original order once all pages are rendered.
                aDiagram.GanttDiagram.Rows.Clear();
                for	(	int	i = 0 ;	i	<	backup.Count	;  i++	)
                    {
                        aDiagram.GanttDiagram.Rows.Add(	backup[	i	] );
                    }
                return	retVal;
            }
    }
}
