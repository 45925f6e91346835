/*
 * Walks the business functions, the explorers reached from them and the object views of a model,
 * and hands each element to a visitor. The help writer visitor links existing HTML help pages to
 * the model objects and logs the pages it cannot find. The XML writer visitor collects entries and
 * writes them once all traversals are done. The manager also merges help links from a second model
 * file and clears help indexes. Traversals run in a fixed order: business functions, explorers,
 * object views; the help writer's log grouping depends on that order.
 */
using System;
using System.IO;

using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
	#region Visitor Pattern for TorlafenHelpFilesManager

	/// <summary>
	/// Callback contract for the traversals: a business function or its items, an explorer reached
	/// through a function item, and an object view or one of its views.
	/// </summary>
	public abstract class AlfaTreeVisitor
	{
		#region Public Methods
		public abstract void visit_BFTree(string BFName, string BFCaption, string name, AlfaViewManager vm);
		public abstract void visit_Explorer(AlfaExplorerDef explorer, AlfaViewManager vm);
		public abstract void visit_OVTree(string OVName, AlfaViewDef view, AlfaViewManager vm);


		#endregion
	}
	#endregion

	#region TorlafenHelpFilesManager

	public class AlfaHelpFilesManager
	{
		#region Instance Variables
		/// <summary>
		/// Supplies the view manager for business functions and their explorers.
		/// </summary>
		private AlfaApplicationTree bmTree;
		/// <summary>
		/// Supplies the view manager for object views.
		/// </summary>
		private PresentationModelTree appTree;


		#endregion

		#region Constructors
		/// <summary>
		/// Leaves both trees null, so the traversal-based methods cannot run on such an instance;
		/// the merge and remove methods take their model source as an argument instead.
		/// </summary>
		public AlfaHelpFilesManager()
		{
		}

		public AlfaHelpFilesManager(AlfaApplicationTree BMTree, PresentationModelTree AMTree)
		{
			bmTree = BMTree;
			appTree = AMTree;

		}

		#endregion

		#region Write Xml Dokument List

		public void CreateXmlHelpDocument(string fileName)
		{
			// WriteIntoFile is called only after all three traversals, so the file holds the
			// entries from every one of them.
			AlfaTreeVisitor_XMLWriter visitor = new AlfaTreeVisitor_XMLWriter(fileName);
			this.TraverseBusinessFunctionsTree(visitor);
			this.TraversePageViewsOfExplorers(visitor);
			this.TraverseObjectViewsTree(visitor);
			visitor.WriteIntoFile();
		}

		public void UpdateHtmlHelpLinks(string path)
		{
			// The help writer resets its log in its constructor and writes links straight into the
			// model objects, so no final write step follows the traversals.
			AlfaTreeVisitor_HelpWriter visitor = new AlfaTreeVisitor_HelpWriter(path);
			TraverseBusinessFunctionsTree(visitor);
			TraversePageViewsOfExplorers(visitor);
			TraverseObjectViewsTree(visitor);

		}
		#endregion

		#region Private Methods

		#region Visitor Methoden
		/// <summary>
		/// Each function is visited once with an empty item name and then once per item, so a
		/// function with two items produces three visits.
		/// </summary>
		private void TraverseBusinessFunctionsTree(AlfaTreeVisitor visitor)
		{
			AlfaViewManager am = bmTree.VM;
			foreach (AlfaBFunction bf in am.BusinessFunctions)
			{
				string bfName = bf.Name;
				string bfCaption = bf.Caption;
				// The empty item name marks the function itself: ParseViewLink is expected to
				// return TorlafenUndefined for it, which the help writer handles as linking the
				// function's own page.
				visitor.visit_BFTree(bfName, bfCaption, "", am);

				foreach (string str in bf.Items)
				{
					visitor.visit_BFTree(bfName, bfCaption, str, am);
				}
			}
		}

		/// <summary>
		/// Each object view is visited first with a null view, standing for the object view itself,
		/// then once per graphic view entry. A workspace entry expands to its views. Names not
		/// found in the view manager are skipped, and other entry types are ignored.
		/// </summary>
		private void TraverseObjectViewsTree(AlfaTreeVisitor visitor)
		{
			AlfaViewManager am = appTree.VM;
			foreach (AlfaObjectViewDef ov in am.ObjectViews)
			{
				string ovName = ov.Name;
				visitor.visit_OVTree(ovName, null, am);
				foreach (AlfaViewEntry entry in (ov.Entries))
				{
					switch (entry.Type)
					{
						case AlfaViewEntry.Types.GraphicView:
							AlfaViewDef view = (AlfaViewDef)(am.Views.FindByName(entry.Name));
							if (view != null)
							{
								visitor.visit_OVTree(ovName, view, am);
							}
							break;
						case AlfaViewEntry.Types.Workspace:
							AlfaWorkSpaceDef ws = am.WorkSpaces.FindByName(entry.Name);
							if (ws != null)
							{
								foreach (AlfaViewEntry wsEntry in ws.Entries)
								{
									// Reuses the view variable from the graphic view case; only
									// views that are found are visited.
									view = (AlfaViewDef)(am.Views.FindByName(wsEntry.Name));
									if (view != null)
									{
										visitor.visit_OVTree(ovName, view, am);
									}
								}
							}
							break;
					}
				}
			}
		}
		/// <summary>
		/// Only function items that parse as an application or explorer link lead to visits here.
		/// An application yields one visit per explorer that exists. Graphic view and unparsed
		/// items produce nothing, because visit_BFTree already handles those items.
		/// </summary>
		private void TraversePageViewsOfExplorers(AlfaTreeVisitor visitor)
		{
			AlfaViewManager am = bmTree.VM;
			AlfaViewType type;
			string viewType;

			foreach (AlfaBFunction bf in am.BusinessFunctions)
			{
				foreach (string str in bf.Items)
				{

					string viewName = str;
					type = AlfaViewType.None;
					try
					{
						// ParseViewLink takes the name by reference and may rewrite it, so a copy
						// of the item is passed to keep the loop variable unchanged; on a parse
						// failure the type stays TorlafenUndefined and the item is skipped.
						type = AlfaObjectDef.ParseViewLink(ref viewName);
					}
					catch (Exception err)
					{
						// Parse errors are logged at debug level only, so one bad item does not
						// stop the traversal.
						LogHelper.WriteDebug(LogSubjects.Help, err.Message, err);
					}

					switch (type)
					{
						case AlfaViewType.Application:
							AlfaAppDef app = (AlfaAppDef)am.Applications.FindByName(viewName);
							if (app != null)
							{
								foreach (string explName in app.Explorers)
								{
									AlfaExplorerDef explorer = am.Explorers.FindByName(explName);
									if (explorer != null)
									{
										visitor.visit_Explorer(explorer, am);
									}
								}
							}
							break;

						case AlfaViewType.Explorer:
							AlfaExplorerDef explorer1 = am.Explorers.FindByName(viewName);
							if (explorer1 != null)
							{
								visitor.visit_Explorer(explorer1, am);
							}
							break;

						case AlfaViewType.GraphicView:
							break;

						case AlfaViewType.None:
							break;
					}
				}
			}
		}
		#endregion

		#endregion

		#region Public Methods
		/// <summary>
		/// Loads a second view manager from the file using the same model source. It copies
		/// HelpFile and HelpIndex onto views, edit views and business functions of the current
		/// model that match by name. Objects that exist only in the file are ignored, and explorers
		/// and object views are not merged. Changed objects are flagged through Changed rather than
		/// ChangeObject. Returns true if at least one object was updated.
		/// </summary>
		public bool MergeHelpEntriesFromFile(AlfaModelSource ms, string aFileName)
		{
			AlfaViewManager viewManager = new AlfaViewManager(ms);
			viewManager.ReadXml(aFileName);
			AlfaViewManager viewManager1 = ms.ViewManager;
			bool result = false;

			for (int i = 0; i < viewManager.Views.Count; i++)
			{
				AlfaViewDef viewDef = viewManager.Views[i];
				AlfaViewDef viewDef1 = viewManager1.Views.FindByName(viewDef.Name);
				if (viewDef1 != null)
				{
					if (viewDef1.HelpFile != viewDef.HelpFile || viewDef1.HelpIndex != viewDef.HelpIndex)
					{
						viewDef1.HelpFile = viewDef.HelpFile;
						viewDef1.HelpIndex = viewDef.HelpIndex;
						viewDef1.Changed = true;
						result = true;
					}
				}
			}
			for (int i = 0; i < viewManager.EditViews.Count; i++)
			{
				AlfaViewDef viewDef = viewManager.EditViews[i];
				AlfaViewDef viewDef1 = viewManager1.EditViews.FindByName(viewDef.Name);
				if (viewDef1 != null)
				{
					if (viewDef1.HelpFile != viewDef.HelpFile || viewDef1.HelpIndex != viewDef.HelpIndex)
					{
						viewDef1.HelpFile = viewDef.HelpFile;
						viewDef1.HelpIndex = viewDef.HelpIndex;
						viewDef1.Changed = true;
						result = true;
					}
				}
			}
			for (int i = 0; i < viewManager.BusinessFunctions.Count; i++)
			{
				AlfaBFunction alfaBFunction = viewManager.BusinessFunctions[i];
				AlfaBFunction alfaBFunction1 = viewManager1.BusinessFunctions.FindByName(alfaBFunction.Name);
				if (alfaBFunction1 != null)
				{
					if (alfaBFunction1.HelpFile != alfaBFunction.HelpFile || alfaBFunction1.HelpIndex != alfaBFunction.HelpIndex)
					{
						alfaBFunction1.HelpFile = alfaBFunction.HelpFile;
						alfaBFunction1.HelpIndex = alfaBFunction.HelpIndex;
						alfaBFunction1.Changed = true;
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Clears HelpIndex only where it is set, leaving HelpFile as it is, and reports each
		/// cleared object to the view manager. The three methods below follow the same pattern for
		/// explorers, object views and views.
		/// </summary>
		public void RemoveHelpLinks_BFunctiona(AlfaModelSource ms)
		{
			for (int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++)
			{
				AlfaBFunction alfaBFunction1 = ms.ViewManager.BusinessFunctions[i];
				if (!string.IsNullOrEmpty(alfaBFunction1.HelpIndex))
				{
					alfaBFunction1.HelpIndex = "";
					ms.ViewManager.ChangeObject(alfaBFunction1);
				}

			}
		}
		public void RemoveHelpLinks_Explorers(AlfaModelSource ms)
		{
			for (int i = 0; i < ms.ViewManager.Explorers.Count; i++)
			{
				AlfaExplorerDef explorerDef = ms.ViewManager.Explorers[i];
				if (!string.IsNullOrEmpty(explorerDef.HelpIndex))
				{
					explorerDef.HelpIndex = "";
					ms.ViewManager.ChangeObject(explorerDef);
				}

			}
		}
		public void RemoveHelpLinks_ObjectViews(AlfaModelSource ms)
		{
			for (int i = 0; i < ms.ViewManager.ObjectViews.Count; i++)
			{
				AlfaObjectViewDef ovDef = ms.ViewManager.ObjectViews[i];
				if (!string.IsNullOrEmpty(ovDef.HelpIndex))
				{
					ovDef.HelpIndex = "";
					ms.ViewManager.ChangeObject(ovDef);
				}
			}

		}
		public void RemoveHelpLinks_Views(AlfaModelSource ms)
		{
			for (int i = 0; i < ms.ViewManager.Views.Count; i++)
			{
				AlfaViewDef viewDef1 = ms.ViewManager.Views[i];
				if (!string.IsNullOrEmpty(viewDef1.HelpIndex))
				{
					viewDef1.HelpIndex = "";
					ms.ViewManager.ChangeObject(viewDef1);
				}
			}
		}

		#endregion
	}

	#endregion

	#region Concrete visitors

	/// <summary>
	/// For each visited element, checks for a page named after the element in the help folder. If
	/// it exists, HelpIndex is set to that file name, HelpFile is cleared and the change is
	/// reported; if not, a line is added to HtmlHelp.log.
	/// </summary>
	public class AlfaTreeVisitor_HelpWriter : AlfaTreeVisitor
	{
		#region Instance Variables
		private string path;
		private string logFileName;
		/// <summary>
		/// Holds the heading of the last log block, so consecutive missing pages of the same
		/// category share one heading.
		/// </summary>
		private string lastCategory = "";

		#endregion

		#region Constructors
		public AlfaTreeVisitor_HelpWriter(string aPath)
		{
			// The backslash is appended here, so every later check is a plain concatenation:
			// "docs" becomes "docs\" and the log becomes "docs\HtmlHelp.log".
			path = aPath + @"\";
			logFileName = path + "HtmlHelp.log";
			if (!File.Exists(logFileName))
			{
				FileStream fs = File.Create(logFileName);
				fs.Close();
			}
			// Opening with append set to false truncates the file, so each run starts a fresh log
			// with a day.month.year header.
			StreamWriter logFile = new StreamWriter(logFileName, false);
			DateTime now = DateTime.Now;
			logFile.WriteLine("Help Log File from " + now.Day + "." + now.Month + "." + now.Year);
			logFile.Close();
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Works on the parsed link type. Missing objects are logged with the link name as category
		/// and "Error" as caption. Missing pages are logged under the business function name.
		/// </summary>
		public override void visit_BFTree(string BFName, string BFCaption, string aName, AlfaViewManager vm)
		{
			AlfaViewType type = AlfaViewType.None;
			try
			{
				// aName is rewritten in place by the parser, so later lookups use the parsed view
				// name rather than the raw item string; on failure the type stays
				// TorlafenUndefined and the function's own page is linked instead.
				type = AlfaObjectDef.ParseViewLink(ref aName);
			}
			catch (Exception err)
			{
				LogHelper.WriteDebug(LogSubjects.Help, err.Message, err);
			}

			switch (type)
			{
				case AlfaViewType.None:
					// Looked up again by name, so a function that has since been removed is
					// reported instead of linked.
					AlfaBFunction bf = vm.BusinessFunctions.FindByName(BFName);
					if (bf == null)
					{
						InsertReportLine(BFName, "Function does not exist more", "Error");
						break;
					}

					if (File.Exists(path + BFName + ".html"))
					{
						bf.HelpIndex = BFName + ".html";
						bf.HelpFile = "";
						vm.ChangeObject(bf);
					}
					else
					{
						InsertReportLine(BFName, bf.Name, bf.Caption);
					}

					break;

				case AlfaViewType.GraphicView:
					AlfaViewDef gView = vm.Views.FindByName(aName);
					if (gView == null)
					{
						InsertReportLine(aName, "GraphicView does not exist more", "Error");
						break;
					}
					if (File.Exists(path + gView.Name + ".html"))
					{
						gView.HelpIndex = gView.Name + ".html";
						gView.HelpFile = "";
						vm.ChangeObject(gView);
					}
					else
					{
						InsertReportLine(BFName, gView.Name, gView.Caption);
					}

					break;

				// An application itself gets no help link; each of its explorers is linked or
				// reported on its own.
				case AlfaViewType.Application:
					AlfaAppDef app = vm.Applications.FindByName(aName);
					if (app == null)
					{
						InsertReportLine(aName, "Application does not exist more", "Error");
						break;
					}

					foreach (string expl in app.Explorers)
					{
						AlfaExplorerDef expl1 = vm.Explorers.FindByName(expl);
						if (expl1 == null)
						{
							InsertReportLine(expl, "Explorer does not exist more", "Error");
						}
						else if (File.Exists(path + expl1.Name + ".html"))
						{
							expl1.HelpIndex = expl1.Name + ".html";
							expl1.HelpFile = "";
							vm.ChangeObject(expl1);
						}
						else
						{
							InsertReportLine(BFName, expl1.Name, expl1.Caption);
						}
					}

					break;

				case AlfaViewType.Explorer:
					AlfaExplorerDef expl2 = vm.Explorers.FindByName(aName);
					if (expl2 == null)
					{
						InsertReportLine(aName, "Explorer does not exist more", "Error");
						break;
					}

					if (File.Exists(path + expl2.Name + ".html"))
					{
						expl2.HelpIndex = expl2.Name + ".html";
						expl2.HelpFile = "";
						vm.ChangeObject(expl2);
					}
					else
					{
						InsertReportLine(BFName, expl2.Name, expl2.Caption);
					}

					break;
			}
		}
		/// <summary>
		/// Only workspace entries in the explorer's nodes are examined, and each view in such a
		/// workspace is linked or reported under the explorer name. Non-workspace entries and names
		/// that cannot be found are skipped without a log line.
		/// </summary>
		public override void visit_Explorer(AlfaExplorerDef explorer, AlfaViewManager vm)
		{
			string explorerName = explorer.Name;
			foreach (AlfaExplNodeDef node in (explorer.Nodes))
			{
				foreach (AlfaViewEntry entry in node.Entries)
				{
					if (entry.IsWorkspace)
					{
						AlfaWorkSpaceDef ws = vm.WorkSpaces.FindByName(entry.Name);
						if (ws != null)
						{
							foreach (AlfaViewEntry wsEntry in ws.Entries)
							{
								AlfaViewDef view1 = vm.Views.FindByName(wsEntry.Name);
								if (view1 != null)
								{
									if (File.Exists(path + view1.Name + ".html"))
									{
										view1.HelpIndex = view1.Name + ".html";
										view1.HelpFile = "";
										vm.ChangeObject(view1);
									}
									else
									{
										InsertReportLine(explorerName, view1.Name, view1.Caption);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// A null view stands for the object view itself, whose name comes from the ObjectViews
		/// traversal. The lookup result is used without a null check.
		/// </summary>
		public override void visit_OVTree(string OVName, AlfaViewDef view, AlfaViewManager vm)
		{
			if (view == null)
			{
				if (File.Exists(path + OVName + ".html"))
				{
					AlfaObjectViewDef ov = vm.ObjectViews.FindByName(OVName);
					ov.HelpIndex = ov.Name + ".html";
					ov.HelpFile = "";
					vm.ChangeObject(ov);
				}
				else
				{
					InsertReportLine(OVName, OVName, "Object View");
				}
			}
			else
			{
				if (File.Exists(path + view.Name + ".html"))
				{
					view.HelpIndex = view.Name + ".html";
					view.HelpFile = "";
					vm.ChangeObject(view);
				}
				else
				{
					InsertReportLine(OVName, view.Name, view.Caption);
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Reopens the log in append mode on each call. A blank line and a heading are written
		/// whenever the category changes. The name is padded to 25 characters: "Orders" (6) gives
		/// "Orders.html", 19 spaces, then " == Caption not found". Names of 25 characters or more
		/// get no padding.
		/// </summary>
		private void InsertReportLine(string aCategory, string aName, string aCaption)
		{
			StreamWriter logFile = new StreamWriter(logFileName, true);
			if (aCategory != lastCategory)
			{
				logFile.WriteLine();
				logFile.WriteLine(aCategory);
				lastCategory = aCategory;
			}
			logFile.Write(aName + ".html");
			for (int i = aName.Length; i < 25; i++)
			{
				logFile.Write(' ');
			}
			logFile.WriteLine(" == " + aCaption + " not found");
			logFile.Close();
		}
		#endregion
	}
	#endregion
}
