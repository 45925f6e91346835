/*
 * Shows the vocabulary update history in a grid inside a dialog. The constructor keeps the model
 * source and docks an AlfaGrid into gridPanel. OnLoad calls Rescan, which reads the history
 * through AlfaTranslationManager and builds a six-column dataset with header info. It then adds
 * one row per history record and hands the dataset to the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using AlfaWin;

namespace AlfaDesign
{
// ----------------------------------------------------------------------------
public class VocUpdateHistoryDlg: AlfaResizeableForm
{
	protected	AlfaModelSource	ms;
	protected	AlfaGrid		dsGrid;

// ............................................................... Construction
public VocUpdateHistoryDlg(AlfaModelSource ms):
	base()
{
	// Must run before the grid is added, because it creates gridPanel, which would otherwise still
	// be null.
	InitializeComponent();
	
	this.ms		= ms;
	
	dsGrid				= new AlfaGrid();
	dsGrid.Dock			= DockStyle.Fill;
	
	gridPanel.Controls.Add(dsGrid);
}

// ................................................................. Interface

protected override void OnLoad(EventArgs e)
{
	base.OnLoad(e);
	// The history is read once per load; Rescan has no other caller in this class.
	Rescan();
}

private void Rescan()
{
	AlfaVocUpdateHistoryInfoArray	his = new AlfaTranslationManager(ms).ReadUpdateHistory();
	AlfaDataSet						ds	= ms.Context.CreateDataSet();
	
	// These column names are the keys that GetColIndex looks up below, so a rename must be matched
	// in the header and row-filling lines.
	ds.AddColumn("Culture",			AlfaValueType.String,	true);
	ds.AddColumn("Source",			AlfaValueType.Text,		true);
	ds.AddColumn("UpdateFile",		AlfaValueType.Text,		true);
	ds.AddColumn("UpdateTime",		AlfaValueType.DateTime,	true);
	ds.AddColumn("StndTrCount",		AlfaValueType.String,	true);
	ds.AddColumn("CstmTrCount",		AlfaValueType.String,	true);
	
	ds.Info	= new AlfaDataSetInfo();
	ds.Info.CreateColInfo(Tr.Translate("Culture"),		ds.GetColIndex("Culture"));
	ds.Info.CreateColInfo(Tr.Translate("Source"),			ds.GetColIndex("Source"));
	ds.Info.CreateColInfo(Tr.Translate("Update File"),	ds.GetColIndex("UpdateFile"));
	ds.Info.CreateColInfo(Tr.Translate("Update Time"),	ds.GetColIndex("UpdateTime"));
	ds.Info.CreateColInfo(Tr.Translate("Standard Translation Count"),	ds.GetColIndex("StndTrCount"));
	ds.Info.CreateColInfo(Tr.Translate("Custom Translation Count"),	ds.GetColIndex("CstmTrCount"));
	
	// An empty history still yields a grid with all six headers, just no rows.
	for(int i = 0;i < his.Count;++i)
	{
		AlfaVocUpdateHistoryInfo	info	= his[i];
		AlfaDataSetRow				row		= ds.AddEmptyRow();
		
		row.Values[ds.GetColIndex("Culture")].Set(info.Culture);
		row.Values[ds.GetColIndex("Source")].Set(info.Source);
		row.Values[ds.GetColIndex("UpdateFile")].Set(info.UpdateFile);
		row.Values[ds.GetColIndex("UpdateTime")].Set(info.UpdateTime);
		row.Values[ds.GetColIndex("StndTrCount")].Set(info.StandardTransCount);
		row.Values[ds.GetColIndex("CstmTrCount")].Set(info.CustomTransCount);
	}

	dsGrid.SetDataSet(ds);
	ForceResize(this);
}

// ----------------------------------------------------------------------------
protected override void Dispose(bool disposing)
{
	if(disposing && (components != null))
	{
		components.Dispose();
	}
	base.Dispose(disposing);
}
	
#region Windows Forms Designer generated code

private IContainer components;
private Panel panel1;
private Button btnClose;
private ToolStrip toolStrip1;
private Panel gridPanel;

private void InitializeComponent()
{
	panel1		= new Panel();
	btnClose	= new Button();
	toolStrip1	= new ToolStrip();
	gridPanel	= new Panel();
	panel1.SuspendLayout();
	SuspendLayout();
	// 
	// panel1
	// 
	panel1.Controls.Add(btnClose);
	panel1.Dock		= DockStyle.Bottom;
	panel1.Location	= new Point(0, 481);
	panel1.Name		= "panel1";
	panel1.Size		= new Size(834, 48);
	panel1.TabIndex	= 0;
	// 
	// btnClose
	// 
	btnClose.Anchor			= AnchorStyles.Bottom | AnchorStyles.Right;
	btnClose.DialogResult	= DialogResult.Cancel;
	btnClose.Location		= new Point(747, 13);
	btnClose.Name			= "btnClose";
	btnClose.Size			= new Size(75, 23);
	btnClose.TabIndex		= 0;
	btnClose.Text			= "Close";
	btnClose.UseVisualStyleBackColor = true;
	// 
	// toolStrip1
	// 
	toolStrip1.Location	= new Point(0, 0);
	toolStrip1.Name		= "toolStrip1";
	toolStrip1.Size		= new Size(834, 25);
	toolStrip1.TabIndex	= 2;
	toolStrip1.Text		= "toolStrip1";
	// 
	// gridPanel
	// 
	gridPanel.Dock		= DockStyle.Fill;
	gridPanel.Location	= new Point(0, 25);
	gridPanel.Name		= "gridPanel";
	gridPanel.Size		= new Size(834, 456);
	gridPanel.TabIndex	= 3;
	// 
	// VocUpdateHistoryDlg
	// 
	AutoScaleDimensions	= new SizeF(6F, 13F);
	AutoScaleMode		= AutoScaleMode.Font;
	BackColor			= SystemColors.Control;
	ClientSize			= new Size(834, 529);
	Controls.Add(gridPanel);
	Controls.Add(toolStrip1);
	Controls.Add(panel1);
	FormBorderStyle		= FormBorderStyle.FixedToolWindow;
	Name				= "VocUpdateHistoryDlg";
	StartPosition		= FormStartPosition.CenterParent;
	Text				= "Vocabulary Update History";
	panel1.ResumeLayout(false);
	ResumeLayout(false);
	PerformLayout();
}

#endregion
}
}
