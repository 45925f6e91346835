/*
 * Builds the HTML element tree for an explorer panel. It has an optional toolbar with show, hide
 * and refresh buttons and a search form, then a focusable "tree" panel filled recursively from the
 * explorer's root node. CreateContent drives the build. CreateTreeNode and CreateSubNodes call
 * each other, so every node that can have children gets a group div, and its child rows are built
 * even while that group is hidden. Element IDs are chained from the tree id and node id so that a
 * row's aria-owns matches its group's ID. tabIndex is incremented as controls are created, so call
 * order fixes focus order.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
public class TreeControl : GenericControl
{
	protected AlfaPresentationObject po = null;
	protected AlfaExplorer explorer = null;

	/// <summary>
	/// Pixels of left padding per node level; a node at Level 3 gets 12*3 = 36px.
	/// </summary>
	protected int levelSpace = 12;
	protected bool bTreeToolbar = true;
	/// <summary>
	/// Toolbar height in pixels; CreateContent also uses it as the tree panel's top offset when the
	/// toolbar is shown.
	/// </summary>
	protected int toolBarHeight = 28;
	protected int treeId = 0;

	// search
	protected bool bHasSearch = true;
	protected string searchPattern = "";
	protected string searchRes = "";


	public TreeControl(IContentProvider anOwner, AlfaPresentationObject aPO, AlfaExplorer anExplorer, int aTreeId)
		:
		base(anOwner, "div")
	{
		po = aPO;
		explorer = anExplorer;
		ClassName = "tree_control";
		// The search input and tree panel IDs are built from this ID, so it must be set before
		// CreateContent runs.
		ID = po.Id + "_tree";

		treeId = aTreeId;
		// The same treeId also prefixes every row ID built in CreateTreeNode.
		Attributes["tree_id"] = ""+treeId;
	}
	//-------------------------------------------------
	public bool TreeToolBar
	{
	  get
	  {
	    return bTreeToolbar;
	  }
	  set
	  {
	    bTreeToolbar = value;
	  }
	}
	//-------------------------------------------------
	public bool HasSearch
	{
	  get
	  {
	    return bHasSearch;
	  }
	  set
	  {
	    bHasSearch = value;
	  }
	}
	//-------------------------------------------------
	public string SearchPattern
	{
	  get
	  {
	    return searchPattern;
	  }
	  set
	  {
	    searchPattern = value;
	  }
	}
	//-------------------------------------------------
	public string SearchResult
	{
	  get
	  {
	    return searchRes;
	  }
	  set
	  {
	    searchRes = value;
	  }
	}

	public void CreateContent()
	{
	GenericControl cont;

	if( bTreeToolbar )
	{
		GenericControl toolPanel = CreateControl("div");
		toolPanel.ClassName = "explorer_tool";
		toolPanel.Style["height"]=toolBarHeight.ToString()+"px";
		toolPanel.Style["right"]="0px";
		toolPanel.Attributes["role"] = "toolbar";
		toolPanel.Attributes["aria-label"]=Tr.Translate("Explorer toolbar.");


		// The x offsets 2, 22 and 42 become each button's CSS left, spacing the buttons 20px
		// apart.
		CreateButton(toolPanel, ">", 
			AlfaRunTimeEnv.GetSystemIconFullPath("expl_open_16x16.png"), 2,
			Tr.Translate("Show Explorer"));

		CreateButton(toolPanel, "<", 
			AlfaRunTimeEnv.GetSystemIconFullPath("expl_close_16x16.png"), 22,
			Tr.Translate("Hide Explorer"));
		
		CreateButton(toolPanel, "Refresh",
			AlfaRunTimeEnv.GetSystemIconFullPath("expl_refresh_16x16.png"), 42,
			Tr.Translate("Refresh Explorer"));
		
		ClientKeyNavHelper.EnableKeyNavigation(toolPanel, "ckn_treetoolbar", Tr.Translate("Explorer Toolbar"));

		// search div
		if(bHasSearch)
		{
		  GenericControl searchDiv = toolPanel.CreateControl("div");
		  searchDiv.ClassName = "tree_search_div";
		  
		  GenericControl searchForm = searchDiv.CreateControl("form");
		  searchForm.ClassName = "tree_search_form";
		  
		  GenericControl searchInput = searchForm.CreateControl("input");
		  searchInput.ClassName = "tree_search_inp";
		  searchInput.Attributes["type"] = "search";
		  searchInput.SetPlaceholderAttribute(Tr.Translate("Search in explorer..."));
		  searchInput.Attributes["title"] = 
		    Tr.Translate("Enter search criteria, select any node in the explorer, and click the Return key to search the first 1000 nodes below the selected node.");
		    
		  // Prefills the input with the stored pattern, so a rebuilt tree shows the last search.
		  searchInput.Attributes["value"] = searchPattern;
		  searchInput.ID = "trctrl_srch_" + ID;
		  searchInput.SetTabIndexAttribute(tabIndex++);
		  
		  GenericControl searchRes0 = searchForm.CreateControl("div");
		  searchRes0.ClassName = "tree_search_res";
		  // The result span is added only when there is result text; otherwise the result div
		  // stays empty.
		  if(!String.IsNullOrEmpty(searchRes))
		  {
		    GenericControl cspan2 = searchRes0.CreateControl("span");
		    cspan2.Style["display"] = "inline-block";
		    cspan2.Style["float"] = "right";
		    cspan2.InnerText = searchRes;
		  }
		}
		
	}
	cont = CreateControl("div");
	cont.ClassName = "tree_panel focusable fcs";

	// With no toolbar the panel starts at the top, so no space is left above it.
	if(bTreeToolbar)
		cont.Style["top"]=toolBarHeight.ToString()+"px";
	else
		cont.Style["top"]="0px";

	cont.Style["right"]="0px";

	// Mobile browsers get forced scrolling with touch momentum on the panel.
	if(owner.IsMobileBrowser)
	{
		cont.Style["-webkit-overflow-scrolling"] = "touch";
		cont.Style["overflow"] = "scroll";
	}

	cont.SetTabIndexAttribute(tabIndex++);
	cont.ID = ID + "_panel";
	
	ClientKeyNavHelper.EnableKeyNavigation(cont, cont.ID, Tr.Translate("Explorer Tree"));

	cont.Attributes["role"] = "tree";

	CreateTreeNode(cont, explorer.rootNode);
	}
	
	protected GenericControl CreateButton(GenericControl aToolPanel, string anOper,
		string aPic, int x, string aTooltip)
	{
	GenericControl cont;
	GenericControl img;

	cont = aToolPanel.CreateControl("button");
	cont.ClassName = "tree_operation fcs";

	cont.Style["left"]=x.ToString()+"px";
	cont.Attributes["operation"]=anOper;
	cont.Attributes["href"]="javascript:;";
	cont.SetTabIndexAttribute(tabIndex++);

	img = cont.CreateControl("img");
	img.Attributes["src"]=aPic;
	img.Style["cursor"]="pointer";
	img.Attributes["alt"]=aTooltip;
	cont.Tooltip = aTooltip;

	return cont;
	}
	
	public GenericControl CreateTreeNode(GenericControl aParent, AlfaExplNode aNode)
	{
	GenericControl rowCont = aParent.CreateControl("div");
	rowCont.ClassName = "tree_row_container";
	// For example, treeId 1 and node Id "A7" give row "1_A7", item "1_A7r" and group "1_A7g".
	rowCont.ID = treeId.ToString() + "_" + aNode.Id;

	GenericControl cont = rowCont.CreateControl("div");
	// Only the node that compares equal to explorer.SelectedNode gets the current-row class and
	// aria-selected; other rows carry no aria-selected attribute.
	if(explorer.SelectedNode==aNode)
	{
		cont.ClassName = "tree_row tree_row_cur";
		cont.Attributes["cur_row"]="true";
		cont.Attributes["aria-selected"]="true";
	}
	else
		cont.ClassName = "tree_row";

	cont.Attributes["nodeid"]=aNode.Id;
	cont.Attributes["alfaref"]=aNode.Reference.ToString();
	// Booleans are lowercased so the attributes read "true" or "false".
	cont.Attributes["isbuild"]=aNode.IsBuild.ToString().ToLower();
	cont.Attributes["canhavenodes"]=aNode.CanHaveNodes.ToString().ToLower();
	cont.Attributes["isexpanded"]=aNode.IsExpanded.ToString().ToLower();
	
	cont.ID = rowCont.ID + "r";

	cont.Attributes["role"] = "treeitem";
	cont.Attributes["aria-expanded"]=aNode.IsExpanded.ToString(System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
	
	// Class and stereotype attributes are written only for nodes with a non-empty reference, and a
	// Stereotype of -1 is left out.
	if( !aNode.Reference.IsEmpty )
	{
		cont.Attributes["clsid"]=""+aNode.Reference.ClassId;
		if(aNode.Stereotype!=-1)
		  cont.Attributes["strpid"]=""+aNode.Stereotype;
	}

	GenericControl img;
	GenericControl body = cont.CreateControl("div");
	body.ClassName = "tree_row_body";
	// Indentation is levelSpace times the node level; the IsRTL flag is passed along with the
	// padding.
	body.SetLeftPadding((levelSpace*aNode.Level).ToString()+"px", owner.IsRTL);
	
	GenericControl expImage = body.CreateControl("div");
	expImage.ClassName = "tree_sign";
	
	// Leaf nodes keep a plain tree_sign with no open or closed class.
	if(aNode.HasSubNodes || aNode.CanHaveNodes)
	{
		expImage.AddClass(aNode.IsExpanded?"tree_sign_open":"tree_sign_closed");
	}
	
	if(!String.IsNullOrEmpty(aNode.Picture))
	{
		img = body.CreateControl("img");
		img.Attributes["src"] = GetPicture1(aNode);
		img.ClassName = "tree_pic";
		img.Attributes["alt"] = "";
	}

	// Without a comment the name goes straight into the body. With one, an inline-block wrapper
	// stacks the name, a clearing div, an optional second picture and the comment.
	if(String.IsNullOrEmpty(aNode.Comment))
	{
		GenericControl span = body.CreateControl("span");
		span.ClassName = "tree_node_name";
		span.InnerText = aNode.Text;
		span.Attributes["title"] = aNode.Text;
	}
	else
	{
		GenericControl div2 = body.CreateControl("div");
		div2.Style["display"]="inline-block";
		div2.Style["overflow"]="visible";

		GenericControl span = div2.CreateControl("span");
		span.ClassName = "tree_node_name";
		span.InnerText = aNode.Text;
		span.Attributes["title"] = aNode.Text;

		div2.Controls.Add(GenericControl.CreateClearDiv());

		if(!String.IsNullOrEmpty(aNode.Picture2))
		{
		  // Reuses the expImage variable; the sign div already added to body stays in place.
		  expImage = div2.CreateControl("img");
		  expImage.Attributes["src"] = GetPicture2(aNode);
		  expImage.Style["display"]="inline-block";
		  expImage.Style["vertical-align"]="top";
		}

		span = div2.CreateControl("span");
		span.ClassName = "tree_node_comment";
		span.InnerText = aNode.Comment;

	}

	if(aNode.CanHaveNodes)
	{
		// Matches the group ID that CreateSubNodes builds as the container ID plus "g".
		cont.Attributes["aria-owns"]=rowCont.ID + "g";
		CreateSubNodes(rowCont, aNode);
	}

	return rowCont;
	}

	protected virtual GenericControl CreateSubNodes(GenericControl aContainer, AlfaExplNode aNode)
	{
	GenericControl cont = aContainer.CreateControl("div");
	cont.ClassName = "tree_subrows";
	// Hidden by default and shown only when the node has subnodes and is expanded; a node that can
	// have nodes but has none gets an empty hidden group.
	cont.Style["display"]="none";

	cont.Attributes["role"] = "group";
	cont.ID = aContainer.ID+"g" ;

	if( aNode.HasSubNodes )
	{
		for(int i=0; i<aNode.Nodes.Count; i++)
		{
			// Each child entry is cast to AlfaExplNode and rendered through CreateTreeNode, which
			// recurses again for its own children.
			CreateTreeNode(cont, ((AlfaExplNode)aNode.Nodes[i]));
		}

		if( aNode.IsExpanded ) cont.Style["display"]="block";
	}
	return cont;
	}
	
	/// <summary>
	/// Virtual hooks that let subclasses change how a node's picture names map to icon paths.
	/// </summary>
	protected virtual string GetPicture1(AlfaExplNode aNode)
	{
	  return AlfaRunTimeEnv.GetGalleryIconFullPath(aNode.Picture);
	}

	protected virtual string GetPicture2(AlfaExplNode aNode)
	{
	  return AlfaRunTimeEnv.GetGalleryIconFullPath(aNode.Picture2);
	}
}
}
