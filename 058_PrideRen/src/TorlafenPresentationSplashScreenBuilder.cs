/*
 * Edits the splash screen layout behind a designer. The constructor loads the stored splash
 * screen, or a default view with one table, into a list of pages. It then adds the toolbar and
 * grid and selects itself. ExecuteEvent turns each toolbar button or "cmd" attribute into a change
 * to pages or view controls. It records in a fresh Response which panes the client must redraw.
 * SetSelectedObject keeps the selection, the current page and the grid descriptor in step, and
 * hooks grid edits to OnNodeChanged. SaveToDatabase reconciles bookmarks and stores a rebuilt view
 * definition in one in-memory transaction.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;

using ObveVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace PrideRen
{
	public class AlfaPresentationSplashScreenBuilder : AlfaPresentationObject
	{
		/// <summary>
		/// Member names double as toolbar button names and "cmd" values. ExecuteEvent parses them
		/// case-insensitively, while IsButtonEnabled parses them case-sensitively.
		/// </summary>
		public enum EventType
		{
			Unknown,
			AddCurrentView,
			CreateTab,
			Delete,
			Select,
			ChangePage,
			Move,
			Resize
		}

		/// <summary>
		/// Names the pane that holds the selection. OnSetSelection parses it from the event
		/// argument, and SetSelectedObject sets it from the selected object's type.
		/// </summary>
		public enum SelectionType
		{
			Unknown,
			DesignPane,
			PagePane,
			ViewCtrl
		}

		/// <summary>
		/// Collects the redraw flags produced by one event or one grid edit. ExecuteEvent and
		/// OnNodeChanged each replace it, so flags never carry over between events.
		/// </summary>
		public class Response
		{
			private bool bUpdateGrid;
			private bool bUpdateDesignPane;
			private bool bUpdatePagePane;
			private bool bUpdateLayoutTable;
			private bool bUpdateToolbar;
			/// <summary>
			/// Set only by OnNodeChanged, marking a response that came from a grid edit rather than
			/// a designer command.
			/// </summary>
			private bool bGridEvSource;
			private SelectionType selection;
			public bool UpdateGrid
			{
				get
				{
					return bUpdateGrid;
				}
				set
				{
					bUpdateGrid = value;
				}
			}

			public bool UpdatePagePane
			{
				get
				{
					return bUpdatePagePane;
				}
				set
				{
					bUpdatePagePane = value;
				}
			}

			public SelectionType Selection
			{
				get
				{
					return selection;
				}
				set
				{
					selection = value;
				}
			}

			public bool UpdateLayoutTable
			{
				get
				{
					return bUpdateLayoutTable;
				}
				set
				{
					bUpdateLayoutTable = value;
				}
			}

			public bool UpdateDesignPane
			{
				get
				{
					return bUpdateDesignPane;
				}
				set
				{
					bUpdateDesignPane = value;
				}
			}

			public bool GridEvSource
			{
				get
				{
					return bGridEvSource;
				}
				set
				{
					bGridEvSource = value;
				}
			}

			public bool UpdateToolbar
			{
				get
				{
					return bUpdateToolbar;
				}
				set
				{
					bUpdateToolbar = value;
				}
			}

		}

		/// <summary>
		/// Key in the activator globals for the bookmark that Add Current View places on a page.
		/// </summary>
		public const string GlobalsBookmarkKey = "_splash_screen_add_view_";
		public const string TabCtrlType = "Tab";
		public const string PageCtrlType = "Page";
		public const string LayoutTableCtrlType = "TableLayoutPanel";
		private AlfaPresentationPropertyGrid grid;
		/// <summary>
		/// May be null when the globals hold no bookmark. The Add Current View button is then
		/// disabled.
		/// </summary>
		private AppBookMark bookmark;
		private bool bUsed;
		private bool bIgnoreCommonContainerSkin;
		/// <summary>
		/// Holds the builder itself, a page or a view control. It is null after a Select event that
		/// matches nothing.
		/// </summary>
		private object selectedObject;
		private SplashScreenPage currentPage;
		private string splashScreenCaption = "";
		private List<SplashScreenPage> pages = new List<SplashScreenPage>();
		private Response response = new Response();
		/// <summary>
		/// Order matters here. SetFromViewDef must set currentPage before CreateToolbar, because
		/// IsButtonEnabled reads it. The grid must exist before SetSelectedObject attaches a
		/// descriptor to it.
		/// </summary>
		public AlfaPresentationSplashScreenBuilder(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
		{
			bookmark = (AppBookMark)aControl.View.Activator.Globals[GlobalsBookmarkKey];
			// With no stored instance, ssInst is null, both flags stay false, and GetViewDef
			// supplies a default view holding one empty table.
			AlfaInstance ssInst = SplashScreen.GetInstance(ms);
			AlfaViewDef vDef = GetViewDef(ssInst);
			if (ssInst != null)
			{
				AlfaBoolValue bVal = ssInst.GetBoolValue("USED");
				if (bVal.Defined())
				{
					bUsed = bVal.Datum;
				}
				bVal = ssInst.GetBoolValue("IGNORE_COMMON_STYLE");
				if (bVal != null && bVal.Defined())
				{
					bIgnoreCommonContainerSkin = bVal.Datum;
				}
			}
			SetFromViewDef(vDef);
			CreateToolbar();
			grid = new AlfaPresentationPropertyGrid(ms, (IPresentationObject)this);
			SetSelectedObject(this);
		}

		public object SelectedObject
		{
			get
			{
				return selectedObject;
			}
		}

		public List<SplashScreenPage> Pages
		{
			get
			{
				return pages;
			}
		}

		public bool Used
		{
			get
			{
				return bUsed;
			}
			set
			{
				bUsed = value;
			}
		}

		public bool IgnoreCommonContainerSkin
		{
			get
			{
				return bIgnoreCommonContainerSkin;
			}
			set
			{
				bIgnoreCommonContainerSkin = value;
			}
		}

		public string CaptionStr
		{
			get
			{
				return splashScreenCaption;
			}
			set
			{
				splashScreenCaption = value;
			}
		}

		public SplashScreenPage CurrentPage
		{
			get
			{
				return currentPage;
			}
		}

		public override void Init()
		{
			base.Init();
			grid.Id = Id + "_grid";
		}

		public override void GetChildObjects(PresentationObjectArray anArray)
		{
			anArray.Add(this);
			if (grid != null)
			{
				anArray.Add(grid);
			}
		}

		public override IEnumerable<IPresentationObject> TraverseChildObjects()
		{
			yield return this;
			if (grid != null)
			{
				yield return grid;
			}
		}

		public AlfaPresentationPropertyGrid Grid
		{
			get
			{
				return grid;
			}
			set
			{
				grid = value;
			}
		}

		public Response Resp
		{
			get
			{
				return response;
			}
		}

		/// <summary>
		/// Each top-level control becomes a page. On reaching a Tab control, each of its children
		/// becomes a page and the scan stops. For example, a tab with page_0 and page_1 yields two
		/// pages. The definition must yield at least one page, because currentPage is taken from
		/// index 0.
		/// </summary>
		private void SetFromViewDef(AlfaViewDef aViewDef)
		{
			splashScreenCaption = aViewDef.Caption;
			for (int cnt = 0; cnt < aViewDef.Controls.Count; cnt++)
			{
				AlfaControlDef cDef = aViewDef.Controls[cnt];
				if (cDef.Type == TabCtrlType)
				{
					for (int idx = 0; idx < cDef.Controls.Count; idx++)
					{
						AlfaControlDef page = cDef.Controls[idx];
						AddSplashScreenPage(page);
					}
					break;
				}
				AddSplashScreenPage(cDef);
			}
			currentPage = pages[0];
		}

		private SplashScreenPage AddSplashScreenPage(AlfaControlDef aDef)
		{
			SplashScreenPage splashPage = new SplashScreenPage(this, aDef);
			pages.Add(splashPage);
			return splashPage;
		}

		public string GetNextControlName()
		{
			return "";
		}

		/// <summary>
		/// The input is "Height x Width". For example, "3x4" gives a Size of width 4 and height 3.
		/// Only a lowercase x splits, and extra parts are ignored. Any missing or non-numeric part
		/// is rethrown as an AlfaSolutionException with a translated hint.
		/// </summary>
		public static System.Drawing.Size ParseSizeString(string str)
		{
			System.Drawing.Size s;
			try
			{
				string[] parts = str.Split('x');
				int height = int.Parse(parts[0]);
				int width = int.Parse(parts[1]);
				s = new System.Drawing.Size(width, height);
			}
			catch
			{
				throw new AlfaSolutionException(Tr.Translate("Invalid table size input. Please enter <Height x Width>."));
			}
			return s;
		}

		/// <summary>
		/// The fixed name here is the same one GetViewDef and CreateViewDef give the splash screen
		/// view.
		/// </summary>
		public static bool IsSplashScreenView(string aViewName)
		{
			return aViewName == "_SPLASH_SCREEN_VIEW_NAME_";
		}

		/// <summary>
		/// An unparsable string gives TorlafenReference.Empty instead of an exception.
		/// </summary>
		public static AlfaReference GetBookmarkRererencee(string aStr)
		{
			AlfaReference aRef = AlfaReference.Empty;
			try
			{
				aRef = new AlfaReference(aStr);
			}
			catch
			{
			}
			return aRef;
		}

		/// <summary>
		/// True only when the string parses to a reference whose class id resolves to the bookmark
		/// class. An unknown class id gives false through the null-conditional access.
		/// </summary>
		public static bool IsBookmarkSource(AlfaModelSource ms, string aStr)
		{
			bool bRes = false;
			AlfaReference aRef = GetBookmarkRererencee(aStr);
			if (!aRef.IsEmpty)
			{
				AlfaClass aMC = ms.FindClassById(aRef.ClassId);
				if (aMC?.Name == AppBookMark.BookmarkClass)
				{
					bRes = true;
				}
			}
			return bRes;
		}

		public static bool IsSplashScreenControl(AlfaPresentationObject aPresObj)
		{
			// Casting to object makes the null checks plain reference comparisons, bypassing any
			// overloaded equality operator.
			return (object)aPresObj.Control != null && (object)aPresObj.Control.ControlDef != null && IsBookmarkSource(aPresObj.View.ModelSource, aPresObj.Control.ControlDef.Source);
		}

		/// <summary>
		/// A stored instance replaces the default definition entirely, including its name. Only the
		/// no-instance case keeps the fixed name and gets one fresh table.
		/// </summary>
		public static AlfaViewDef GetViewDef(AlfaInstance anInst)
		{
			AlfaViewDef vDef = new AlfaViewDef();
			vDef.Name = "_SPLASH_SCREEN_VIEW_NAME_";
			if (anInst != null)
			{
				vDef = AlfaCore.SplashScreen.GetViewDef(anInst);
			}
			else
			{
				AlfaControlDef pageCtrl = CreatePageControl();
				vDef.Controls.Add(pageCtrl);
			}
			return vDef;
		}

		/// <summary>
		/// The GUID suffix keeps new tables distinct while editing. CreateViewDef renames them to
		/// table_N on save.
		/// </summary>
		public static AlfaControlDef CreatePageControl()
		{
			AlfaControlDef ctrlDef = new AlfaControlDef();
			ctrlDef.Type = LayoutTableCtrlType;
			ctrlDef.Name = "table_" + AlfaGuid.New();
			ctrlDef.Dock = "Fill";
			return ctrlDef;
		}

		/// <summary>
		/// The shared counter gives the buttons ids ending btn1 to btn3 in creation order.
		/// </summary>
		private void CreateToolbar()
		{
			int counter = 0;
			CreateToolbarButton(rootButton, EventType.AddCurrentView.ToString(), Tr.Translate("Add Current View"), ref counter);
			CreateToolbarButton(rootButton, EventType.CreateTab.ToString(), Tr.Translate("Create Tab Page"), ref counter);
			CreateToolbarButton(rootButton, EventType.Delete.ToString(), Tr.Translate("Delete"), ref counter);
		}

		private AlfaButton CreateToolbarButton(AlfaButton aParenButton, string aName, string aHint, ref int aCounter)
		{
			AlfaButton b = aParenButton.CreateChildButton();
			b.Name = aName;
			b.Hint = aHint;
			b.Id = id + "btn" + (++aCounter).ToString(CultureInfo.InvariantCulture);
			b.Operation = ButtonOperation.SplashScreenBuilder_Cmd;
			b.Type = AlfaButtonType.Action;
			// Enabled is evaluated once, from the state at creation time.
			b.Enabled = IsButtonEnabled(b);
			return b;
		}

		/// <summary>
		/// A button id takes priority over the "cmd" attribute. An empty cmd leaves the type
		/// Unknown, so nothing changes. A name that matches no member makes Enum.Parse throw.
		/// </summary>
		public override void ExecuteEvent(PresentationEvent ev)
		{
			response = new Response();
			EventType t = EventType.Unknown;
			AlfaButton btn = FindButtonById(ev.ButtonId);
			if (btn != null)
			{
				t = (EventType)Enum.Parse(typeof(EventType), btn.Name, true);
			}
			else
			{
				string cmd = ev.XmlAttributes["cmd"];
				if (!string.IsNullOrEmpty(cmd))
				{
					t = (EventType)Enum.Parse(typeof(EventType), cmd, true);
				}
			}
			switch (t)
			{
				case EventType.AddCurrentView:
					AddCurrentView();
					break;
				case EventType.CreateTab:
					{
						AlfaControlDef ctrlDef = CreatePageControl();
						SplashScreenPage page = AddSplashScreenPage(ctrlDef);
						SetSelectedObject(page);
						response.UpdateDesignPane = true;
						break;
					}
				case EventType.Delete:
					// Pages are deleted only while more than one remains. This keeps pages[0] and
					// currentPage valid, and the next line makes the first page current again.
					if (selectedObject is SplashScreenPage && pages.Count > 1)
					{
						SplashScreenPage page = (SplashScreenPage)selectedObject;
						pages.Remove(page);
						SetSelectedObject(pages[0]);
						response.UpdateDesignPane = true;
					}
					else if (selectedObject is SplashScreenViewControl)
					{
						SplashScreenViewControl sPage = selectedObject as SplashScreenViewControl;
						// The page keeps deleted controls in DeletedControls, which SaveToDatabase
						// reads to drop their bookmarks.
						currentPage.DeleteControl(sPage);
						SetSelectedObject(currentPage);
						response.UpdatePagePane = true;
					}
					break;
				case EventType.ChangePage:
					OnChangePage(ev);
					break;
				case EventType.Select:
					OnSetSelection(ev);
					break;
				case EventType.Move:
					OnControlMoved(ev);
					break;
				case EventType.Resize:
					OnControlResized(ev);
					break;
			}
			// Every event, handled or not, is re-tagged as a splash screen builder command with
			// this builder as sender.
			if (ev.ActionInfo != null)
			{
				ev.ActionInfo.RescanAfterExecution = false;
			}
			ev.Type = PresentationEventType.SplashScreenBulder_Cmd;
			ev.Sender = this;
		}

		private void AddCurrentView()
		{
			// A void cell means the current page has no free cell, and nothing is added. Otherwise
			// a 1x1 control for the globals bookmark is placed at that cell.
			Point p = currentPage.GetFirstAvailableCell();
			if (!SplashScreenPage.IsCellVoid(p))
			{
				AlfaControlDef ctrlDef = SplashScreenViewControl.CreateControlDef();
				ctrlDef.Left = p.X;
				ctrlDef.Top = p.Y;
				ctrlDef.ColSpan = 1;
				ctrlDef.RowSpan = 1;
				SplashScreenViewControl splashViewCtrl = currentPage.AddControl(ctrlDef, bookmark);
				SetSelectedObject(splashViewCtrl);
				response.UpdatePagePane = true;
			}
		}

		/// <summary>
		/// Grid edit handler. On the current page, a Caption change redraws the design pane and any
		/// other member redraws the page pane. Edits to the builder itself set only GridEvSource.
		/// </summary>
		private void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			response = new Response();
			response.GridEvSource = true;
			if (selectedObject == currentPage)
			{
				if (e.Property.Name == "Caption")
				{
					response.UpdateDesignPane = true;
				}
				else
				{
					response.UpdatePagePane = true;
				}
				response.Selection = SelectionType.PagePane;
			}
			else if (selectedObject is SplashScreenViewControl)
			{
				response.UpdatePagePane = true;
				response.Selection = SelectionType.ViewCtrl;
			}
		}

		/// <summary>
		/// ev.Arg must name a SelectionType. Unknown, or a control name the page does not find,
		/// leaves obj null, so SetSelectedObject clears the selection without a new descriptor.
		/// </summary>
		private void OnSetSelection(PresentationEvent ev)
		{
			object obj = null;
			response.Selection = (SelectionType)Enum.Parse(typeof(SelectionType), (string)ev.Arg, true);
			switch (response.Selection)
			{
				case SelectionType.DesignPane:
					obj = this;
					break;
				case SelectionType.PagePane:
					obj = currentPage;
					break;
				case SelectionType.ViewCtrl:
					{
						string ctrlName = ev.XmlAttributes["ctrl_name"];
						obj = currentPage.GetControlByName(ctrlName);
						break;
					}
			}
			SetSelectedObject(obj);
		}

		/// <summary>
		/// Moves the control from the "x:y" cell in ev.Arg to the "x:y" cell in the "to" attribute.
		/// A 1x1 control stays 1x1. A larger one gets the biggest rectangle, within its old span
		/// and the page, that holds no other control.
		/// </summary>
		private void OnControlMoved(PresentationEvent ev)
		{
			Point from = GetPosition((string)ev.Arg);
			Point to = GetPosition(ev.XmlAttributes["to"]);
			SplashScreenViewControl sCtrl = currentPage.GetControlByPos(from.X, from.Y);
			int w = sCtrl.ColSpan;
			int h = sCtrl.RowSpan;
			Size span = new Size(1, 1);
			if (w > 1 || h > 1)
			{
				List<Size> possSpans = new List<Size>();
				int minY = to.Y;
				// The scan box starts at the target cell and is clipped to the page edge. For
				// example, a 2x2 control moved to column 2 of a 3-wide page can be at most 1 wide.
				int maxY = Math.Min(to.Y + sCtrl.RowSpan - 1, currentPage.Size.Height - 1);
				int minX = to.X;
				int maxX = Math.Min(to.X + sCtrl.ColSpan - 1, currentPage.Size.Width - 1);
				// Each row counts cells from minX that are free or hold the moved control itself.
				// Hitting another control narrows maxX for the following rows, so each entry is
				// the width so far by the rows so far.
				for (int y = minY; y <= maxY; y++)
				{
					bool bBreak = false;
					Size rect = new Size(0, y - minY + 1);
					for (int x = minX; x <= maxX; x++)
					{
						SplashScreenViewControl pCtrl = currentPage.GetControlByPos(x, y);
						if (pCtrl == null || pCtrl == sCtrl)
						{
							rect.Width++;
							continue;
						}
						// A foreign control in column 0 leaves a zero-width entry, which never
						// wins, and stops the row scan.
						if (x == 0)
						{
							bBreak = true;
							break;
						}
						maxX = x - 1;
						break;
					}
					possSpans.Add(rect);
					if (bBreak)
					{
						break;
					}
				}
				// Keeps the first rectangle with the strictly largest area. For example, moving a
				// 2x2 control to (1,0) on a 3x3 page with another control at (2,1) gives 2x1 for
				// row 0 and 1x2 for row 1. Both have area 2, so the span becomes 2 wide and 1
				// high.
				for (int cnt = 0; cnt < possSpans.Count; cnt++)
				{
					Size rect = possSpans[cnt];
					if (span.Height * span.Width < rect.Height * rect.Width)
					{
						span = rect;
					}
				}
			}
			sCtrl.ColSpan = span.Width;
			sCtrl.RowSpan = span.Height;
			sCtrl.Left = to.X;
			sCtrl.Top = to.Y;
			SetSelectedObject(sCtrl);
			response.UpdatePagePane = true;
			response.UpdateGrid = true;
		}

		/// <summary>
		/// ev.Arg is "x:y:w:h". The control is found by its top-left cell, and its spans are set to
		/// w and h as sent while its position is unchanged.
		/// </summary>
		private void OnControlResized(PresentationEvent ev)
		{
			string[] parts = ((string)ev.Arg).Split(':');
			Rectangle rec = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
			SplashScreenViewControl sCtrl = currentPage.GetControlByPos(rec.X, rec.Y);
			sCtrl.ColSpan = rec.Width;
			sCtrl.RowSpan = rec.Height;
			SetSelectedObject(sCtrl);
			response.UpdatePagePane = true;
			response.UpdateGrid = true;
		}

		private void OnChangePage(PresentationEvent ev)
		{
			// ev.Arg is a zero-based index into pages.
			int idx = int.Parse((string)ev.Arg);
			SplashScreenPage page = pages[idx];
			SetSelectedObject(page);
			response.UpdatePagePane = true;
		}

		/// <summary>
		/// Selecting a page also makes it the current page, which Add, Delete, Move and Resize act
		/// on. Selecting a control leaves currentPage as it was. Each call builds a new descriptor
		/// and subscribes OnNodeChanged to its member and method change events.
		/// </summary>
		private void SetSelectedObject(object selObject)
		{
			selectedObject = selObject;
			AlfaObjDescriptor aDescr = null;
			if (selObject == this)
			{
				response.Selection = SelectionType.DesignPane;
				aDescr = new SplashScreenDescriptor(grid, this);
				grid.SelectedObject = aDescr;
				grid.Caption = Tr.Translate("Splash Screen");
			}
			else if (selObject is SplashScreenPage)
			{
				currentPage = selObject as SplashScreenPage;
				response.Selection = SelectionType.PagePane;
				aDescr = new SplashScreenPageDescriptor(grid, (SplashScreenPage)selObject);
				grid.SelectedObject = aDescr;
				grid.Caption = Tr.Translate("Splash Screen Page");
			}
			else if (selObject is SplashScreenViewControl)
			{
				response.Selection = SelectionType.ViewCtrl;
				aDescr = new SplashScreenViewCtrlDescriptor(grid, (SplashScreenViewControl)selObject);
				grid.SelectedObject = aDescr;
				grid.Caption = Tr.Translate("Splash Screen Control");
			}
			if (aDescr != null)
			{
				aDescr.OnMemberChangeEvent += OnNodeChanged;
				aDescr.OnMethodChangeEvent += OnNodeChanged;
			}
			response.UpdateGrid = true;
		}

		/// <summary>
		/// Unparsed names stay Unknown and are enabled. Add requires a bookmark and a free cell.
		/// Delete repeats the conditions ExecuteEvent checks before deleting.
		/// </summary>
		public override bool IsButtonEnabled(AlfaButton aBtn)
		{
			bool bRes = true;
			EventType anEv = EventType.Unknown;
			Enum.TryParse<EventType>(aBtn.Name, out anEv);
			switch (anEv)
			{
				case EventType.AddCurrentView:
					bRes = (bookmark != null && currentPage.HasFreeCells());
					break;
				case EventType.CreateTab:
					bRes = true;
					break;
				case EventType.Delete:
					bRes = (selectedObject is SplashScreenPage && pages.Count > 1 || selectedObject is SplashScreenViewControl);
					break;
			}
			return bRes;
		}

		/// <summary>
		/// Works in three steps. It sorts live controls by whether their bookmark has a reference
		/// and gathers the references of deleted controls. It keeps only the deleted references no
		/// live control still uses. Then, in one transaction, it deletes those references, creates
		/// the shared bookmark if needed and writes the rebuilt view.
		/// </summary>
		public void SaveToDatabase()
		{
			AlfaRefArray aDeletedBokmarkRefs = new AlfaRefArray();
			List<SplashScreenViewControl> splashViewCtrlsWithBookmarks = new List<SplashScreenViewControl>();
			List<SplashScreenViewControl> splashViewCtrlsWithoutBookmarks = new List<SplashScreenViewControl>();
			//Collect View Controls and remove them when necessary and fill delete collection
			for (int cnt = 0; cnt < pages.Count; cnt++)
			{
				SplashScreenPage page = pages[cnt];
				// Walks backwards so RemoveAt does not skip the control after a removed one.
				// Controls with no bookmark object are dropped from the page before saving.
				for (int cnt2 = page.Controls.Count - 1; cnt2 >= 0; cnt2--)
				{
					SplashScreenViewControl vCtrl = page.Controls[cnt2];
					if (vCtrl.Bookmark == null)
					{
						page.Controls.RemoveAt(cnt2);
						continue;
					}
					if (AlfaReference.IsNullOrEmpty(vCtrl.Bookmark.BookmarkRef))
					{
						splashViewCtrlsWithoutBookmarks.Add(vCtrl);
					}
					else
					{
						splashViewCtrlsWithBookmarks.Add(vCtrl);
					}
				}
				for (int cnt2 = 0; cnt2 < page.DeletedControls.Count; cnt2++)
				{
					SplashScreenViewControl vCtrl = page.DeletedControls[cnt2];
					if (vCtrl.Bookmark != null && !AlfaReference.IsNullOrEmpty(vCtrl.Bookmark.BookmarkRef))
					{
						aDeletedBokmarkRefs.Adjoin(vCtrl.Bookmark.BookmarkRef);
					}
				}
			}
			//Clean collection of bookmarks to remove if view controls point to a bookmark (backwards)
			for (int cnt1 = aDeletedBokmarkRefs.Count - 1; cnt1 >= 0; cnt1--)
			{
				AlfaReference aRef1 = aDeletedBokmarkRefs[cnt1];
				for (int cnt2 = 0; cnt2 < splashViewCtrlsWithBookmarks.Count; cnt2++)
				{
					SplashScreenViewControl vCtrl = splashViewCtrlsWithBookmarks[cnt2];
					if (aRef1.Equals(vCtrl.Bookmark.BookmarkRef))
					{
						aDeletedBokmarkRefs.RemoveAt(cnt1);
						break;
					}
				}
			}
			bool bCommit = false;
			ms.StartInMemoryTransaction(true);
			try
			{
				//First remove bookmarks
				for (int cnt = 0; cnt < aDeletedBokmarkRefs.Count; cnt++)
				{
					AlfaReference bookRef = aDeletedBokmarkRefs[cnt];
					ms.DeleteInstance(bookRef);
				}
				// Controls added in this session have a bookmark without a reference. They all get
				// the single shortcut created from the builder's bookmark, which must be non-null
				// here.
				if (splashViewCtrlsWithoutBookmarks.Count > 0)
				{
					//Create bookmark folder structure if necessary
					AlfaReference aRef = SplashScreen.EnsureBookmarkFolder(ms);
					bookmark.FolderRef = aRef;
					bookmark.User = ms.User.Reference;
					bookmark.Profile = ms.User.CurrentProfile.Name;
					AppBookMarkManager.CreateShortcut(ms, "SPLASHSCREEN_BOOKMARK", bookmark);
					for (int cnt = 0; cnt < splashViewCtrlsWithoutBookmarks.Count; cnt++)
					{
						splashViewCtrlsWithoutBookmarks[cnt].Def.Source = bookmark.BookmarkRef.ToString();
					}
				}
				AlfaViewDef vDef = CreateViewDef();
				MemoryStream writeStr = new MemoryStream(1024);
				AlfaXmlWriter aWr = new AlfaXmlWriter(writeStr, System.Text.Encoding.UTF8);
				vDef.WriteXml(aWr);
				aWr.Flush();
				// Rewinds the stream so the reader starts at the beginning of the written XML.
				writeStr.Position = 0;
				string xmlDef = new StreamReader(writeStr, System.Text.Encoding.Unicode).ReadToEnd();
				aWr.Close();
				AlfaCore.SplashScreen.UpdateSplashScreenView(ms, xmlDef, bUsed, bIgnoreCommonContainerSkin);
				// bCommit turns true only after the view is written, so any exception above ends
				// the transaction without committing.
				bCommit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bCommit, false);
			}
		}

		private AlfaViewDef CreateViewDef()
		{
			AlfaViewDef vDef = new AlfaViewDef();
			vDef.Caption = splashScreenCaption;
			vDef.Name = "_SPLASH_SCREEN_VIEW_NAME_";
			// A tab is used when there is more than one page or any page has a caption. For
			// example, a single page captioned "Main" is still wrapped in a tab.
			bool bUseTab = pages.Count > 1;
			if (!bUseTab)
			{
				for (int cnt = 0; cnt < pages.Count; cnt++)
				{
					if (!string.IsNullOrEmpty(pages[cnt].Caption))
					{
						bUseTab = true;
						break;
					}
				}
			}
			AlfaControlDef tabDef = null;
			if (bUseTab)
			{
				tabDef = new AlfaControlDef();
				tabDef.Type = TabCtrlType;
				tabDef.Name = "tab_main";
				vDef.Controls.Add(tabDef);
			}
			for (int cnt = 0; cnt < pages.Count; cnt++)
			{
				SplashScreenPage page = pages[cnt];
				// Tables and tab pages are renamed by list position: table_0 and page_0, then
				// table_1 and page_1, and so on.
				string descrStr = cnt.ToString(CultureInfo.InvariantCulture);
				page.Table.Name = "table_" + descrStr;
				page.AddControlDefs();
				if (page.Table != null)
				{
					// The builder's ignore-skin flag is copied onto every page table.
					page.Table.IgnoreGUISchemeCommonContainerSkin = bIgnoreCommonContainerSkin;
				}
				if (bUseTab)
				{
					AlfaControlDef pageDef = new AlfaControlDef();
					pageDef.Type = PageCtrlType;
					pageDef.Name = "page_" + descrStr;
					tabDef.Controls.Add(pageDef);
					pageDef.Caption = page.ShowString;
					pageDef.Controls.Add(page.Table);
				}
				else
				{
					vDef.Controls.Add(page.Table);
				}
			}
			return vDef;
		}

		/// <summary>
		/// Parses "x:y". A missing or non-numeric part yields the void cell from CreateVoidCell
		/// instead of throwing.
		/// </summary>
		private Point GetPosition(string posStr)
		{
			Point p = SplashScreenPage.CreateVoidCell();
			try
			{
				string[] parts = posStr.Split(':');
				p = new Point(int.Parse(parts[0]), int.Parse(parts[1]));
			}
			catch
			{
			}
			return p;
		}
	}

}
