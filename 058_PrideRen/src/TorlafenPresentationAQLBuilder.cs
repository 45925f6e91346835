/*
 * Models a query builder on the server side. It parses query text into a query object and mirrors
 * that object in two explorer trees, one for the query structure and one for the properties of the
 * classes the query uses, and in two datasets, one for shown properties and one for sort
 * properties. It then turns client events into edits of the query. ExecuteEvent creates a fresh
 * Response for each event and sends tree events to the select, toggle and context-menu handlers.
 * Every other command goes through ExecuteCommand, which finds a private "On…" method by
 * reflection, so menu items and toolbar buttons reach their handlers only through name strings.
 * Handlers that need user input run twice: the first call stores dialog data in globals and opens
 * an editor, and the editor-close call reads that data back, clears it and applies it. After each
 * edit the query is rescanned, the affected views are rebuilt, and the Response records what the
 * client must redraw.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using static PrideRen.AlfaPresentationAQLBuilder;

namespace PrideRen
{
    public partial class AlfaPresentationAQLBuilder : AlfaPresentationObject
    {
        /// <summary>
        /// Set only by the three-argument constructor. When true, the toolbar gets just the class
        /// documentation and navigation buttons, the explorers and datasets are never created,
        /// GetChildObjects exposes only this object, and OnClassSelected skips all view rebuilding.
        /// Any code that touches the trees or datasets has to stay behind a check of this flag.
        /// </summary>
        private bool bCreateOnlyToolBar = false;
        public bool CreateOnlyToolBar
        {
            get { return bCreateOnlyToolBar; }
        }

        /// <summary>
        /// Key in the view globals for a caller-supplied list of class names. The full constructor
        /// falls back to every subclass of SEMANTICCLASS when the key is missing, holds something
        /// other than an AlfaStrArray, or holds an empty list.
        /// </summary>
        public static string GlobVar_Classes = "APPLICABLE_CLASSES";
        public static string GlobVar_SqlType = "SQL_TYPE";

        public static string GlobVar_ShowInstructions = "SHOW_INSTRUCTIONS";

        /// <summary>
        /// The query being edited. It is null before a class is chosen, after the empty class entry
        /// is picked, or when parsing in QueryText fails. IsButtonEnabled disables Test, Class
        /// Navigator and Class Documentation while it is null. The menu and dataset handlers
        /// dereference it directly.
        /// </summary>
        private AlfaSqlQuery query = null;

        /// <summary>
        /// Member names double as button names and handler names. ToString of a member is stored in
        /// AlfaButton.Name, and ExecuteCommand resolves that name to the private method with the
        /// same spelling. Unknown is member 0, so it is what Enum.TryParse leaves behind in
        /// IsButtonEnabled when a button name matches no member.
        /// </summary>
        public enum EventType
        {
            Unknown,
            OnClassSelected,
            OnTestQuery,
            OnShowPropDelete,
            OnShowPropMoveUp,
            OnShowPropMoveDown,
            OnShowPropEdit,
            OnShowPropAddToSort,
            OnSortPropDelete,
            OnSortPropMoveUp,
            OnSortPropMoveDown,
            OnClassNavigation,
            OnClassDocumentation
        };

        /// <summary>
        /// Attribute in PresentationEvent.XmlAttributes that names the handler to run.
        /// Dialog-opening handlers write their own name here before the editor opens, so the later
        /// Editor_Close event reaches the same method again.
        /// </summary>
        public const string EventXmlAttributeName = "cmd";

        /// <summary>
        /// Globals key under which OnTestQuery stores the result dataset for the test dialog.
        /// </summary>
        public const string TestQueryGlobVarTag = "query_test";

        private AlfaExplorer queryExplorer;
        private AlfaExplorer propExplorer;
        /// <summary>
        /// Both datasets are set to single selection in the constructor. That is why the handlers
        /// read SelectedIndexes[0] as the one selected row.
        /// </summary>
        private SelectedQueryPropsDataset presShowProps;
        private SelectedQueryPropsDataset presSortProps;
        /// <summary>
        /// ExecuteEvent and GetExplNode compare ev.Sender with presQueryTree or presPropTree by
        /// reference to decide which explorer an event belongs to.
        /// </summary>
        private PresAQLTree presQueryTree;
        private PresAQLTree presPropTree;
        /// <summary>
        /// Sorted class list with an empty string at index 0. OnClassSelected indexes it by the
        /// number in ev.Arg, so the client must show the entries in exactly this order.
        /// </summary>
        private AlfaStrArray classNames;
        /// <summary>
        /// Recreated at the start of every ExecuteEvent. Handlers set its flags and node lists, and
        /// it is returned in ev.Arg only when the event type ends up as AQLBulder_Cmd.
        /// </summary>
        private Response response;
        /// <summary>
        /// One-shot selection hint. The next BuildQueryExplorer reads it and resets it to null, so
        /// it affects a single rebuild only.
        /// </summary>
        private AlfaSqlItem toSelect;

      
        /// <summary>
        /// Prefix put before the text of property-tree nodes that have a context menu.
        /// RescanPropExplorer removes every occurrence with Replace and then adds it back, so the
        /// same text must not appear in a node's real label.
        /// </summary>
        private string menuMark = "[+] ";

        public AlfaPresentationAQLBuilder(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            // Only the full constructor sets this flag. The toolbar-only constructor leaves the
            // base class value untouched.
            bHandleAfterEditEvent = true;

            queryExplorer = new AlfaExplorer(ModelSource);
            propExplorer = new AlfaExplorer(ModelSource);

            presShowProps = new SelectedQueryPropsDataset(this, "_showprops");
            // Single selection keeps SelectedIndexes[0] meaningful for the edit, delete, move and
            // add-to-sort handlers.
            presShowProps.MultiSelect = false;
            presShowProps.ToolbarCaption = Tr.Translate("Show Properties");

            presSortProps = new SelectedQueryPropsDataset(this, "_sortprops");
            presSortProps.MultiSelect = false;
            presSortProps.ToolbarCaption = Tr.Translate("Sort Properties");

            presQueryTree = new PresAQLTree(this, "_querytree");
            presPropTree = new PresAQLTree(this, "_proptree");

            // The child ids are derived from this object's id. SetId repeats this call so the
            // children follow any later id change.
            SetChildObjIds(id);

            // "as" yields null when the global is missing or has another type, and the null check
            // below covers that. When the global is an AlfaStrArray, classNames is that same
            // instance, so the Remove, Add, Sort and Insert calls below also change the list
            // stored in the view globals.
            classNames = aView.Globals[GlobVar_Classes] as AlfaStrArray;
            if(classNames == null || classNames.Count == 0)
            {
                classNames = ms.GetAllSubClassesNames("SEMANTICCLASS");
            }

            // Drops the base class itself, so only its subclasses are offered.
            classNames.Remove("SEMANTICCLASS");
            // In expand mode hidden classes are dropped; a name with no matching class is
            // also dropped. The loop runs backwards so RemoveAt does not shift entries that are
            // still to be checked.
            if (ms.ExpandManager.IsExpand)
            {
                for (int i = classNames.Count - 1; i >= 0; i--)
                {
                    AlfaClass cls = ms.FindClassByName(ClassNames[i]);
                    if (cls == null || cls.Visibility == Visibility.Hidden)
                        classNames.RemoveAt(i);
                }
            }
            // ClassConfiguration is added after the expand-mode filter, so it is always offered.
            // The empty entry is inserted after sorting, so it stays first. Example: ["B","A"]
            // becomes ["B","A","ClassConfiguration"], then ["A","B","ClassConfiguration"] after
            // sorting, then ["","A","B","ClassConfiguration"]; picking index 0 clears the query.
            classNames.Add("ClassConfiguration");            
            classNames.Sort();
            classNames.Insert(0, ""); // prepend empty string
            ms.GetValue(aView.BaseReference, "Statement");

            // The control data holds saved query text. Assigning it through QueryText parses it
            // and builds all four views. When the data is empty, the datasets and trees stay
            // unbuilt until a class is selected.
            if (!string.IsNullOrEmpty(aControl.Data))
                QueryText = aControl.Data;

            // Button ids are built from id, so the toolbars are created after the id is known.
            CreateToolbars();
        }

        /// <summary>
        /// Toolbar-only variant. It ignores the class list in the view globals and the control
        /// data, and it never creates the explorers, datasets or trees.
        /// </summary>
        public AlfaPresentationAQLBuilder(AlfaView aView, AlfaControl aControl, bool onlyToolbar) : base(aView, aControl)
        {
            // Must be set before CreateToolbars, which reads it to skip the Test button and the
            // dataset toolbars.
            bCreateOnlyToolBar = onlyToolbar;
            classNames = ms.GetAllSubClassesNames("SEMANTICCLASS");

            classNames.Remove("SEMANTICCLASS");
            if (ms.ExpandManager.IsExpand)
            {
                for (int i = classNames.Count - 1; i >= 0; i--)
                {
                    AlfaClass cls = ms.FindClassByName(ClassNames[i]);
                    if (cls == null || cls.Visibility == Visibility.Hidden)
                        classNames.RemoveAt(i);
                }
            }
            classNames.Add("ClassConfiguration");
            classNames.Sort();
            classNames.Insert(0, ""); // prepend empty string

            CreateToolbars();
        }

        /// <summary>
        /// Keeps the dataset child ids in step with this object's id whenever the id is reassigned.
        /// </summary>
        public override void SetId(string anId)
        {
            base.SetId(anId);

            SetChildObjIds(id);
        }

        public string QueryText
        {
            get
            {
                // Returns an empty string, not null, when no query exists.
                string rez = "";
                if (query != null)
                {
                    rez = query.GetBriritorText();
                }
                return rez;
            }
            set
            {
                // Parse errors, and an unknown search-root class reported by RescanQuery, are
                // logged and leave query null instead of propagating. The four views below are
                // rebuilt either way, so after a failure they show an empty state.
                try
                {
                    AlfaSqlParser parser = AlfaSqlParser.GetParser(value, ModelSource);
                    query = (AlfaSqlQuery)parser.CreateQuery(value);
                    RescanQuery(query);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                    query = null;
                }
                // Order matters. The props tree picks each node's menu mark through
                // presShowProps.HasProp, so the show dataset is filled before BuildPropsExplorer
                // runs.
                BuildQueryExplorer();
                BuildShowDataset();
                BuildPropsExplorer();
                BuildSortDataset();
            }
        }

        public override void PreprocessEvent(PresentationEvent e)
        {
            // Class navigation and documentation buttons use ExecuteProcedure. They are handled
            // here, before the base class sees the event, and never reach ExecuteCommand.
            if ((e.Type == PresentationEventType.Action) && (e.SubType == ButtonOperation.ExecuteProcedure))
            {
                // The null-conditional chain gives null when ActionInfo or its button is missing.
                // Null matches neither name, so the event falls through to the base class.
                string btnName = e.ActionInfo?.Button?.Name;
                if (btnName == EventType.OnClassNavigation.ToString())
                {
                    OpenClassNavigator(e);
                    return;
                }
                else if (btnName == EventType.OnClassDocumentation.ToString())
                {
                    OpenClassDocumentation(e);
                    return;
                }
            }

            base.PreprocessEvent(e);
        }

        private void BuildShowDataset()
        {
            // Columns are created only on first use, when there is no dataset or it has no
            // columns. After that only the rows are refilled.
            if ((presShowProps.DataSet == null) || (presShowProps.DataSet.Columns.Count == 0))
                CreateShowPropDataset();
            else
                presShowProps.DataSet.Rows.Clear();
            presShowProps.DataSet.Rows.Clear();
            // Rows follow the order of query.ShowProperties. Each row's Tag is the
            // AlfaQueryProperty object itself, which the edit, delete and add-to-sort handlers
            // read back.
            if (query != null)
            {
                for(int i = 0; i < query.ShowProperties.Count; i++)
                {
                    AlfaQueryProperty qp = query.ShowProperties[i];
                    AddShowPropDatasetRow(qp);
                }
            }
        }

        private void BuildSortDataset()
        {
            // Same pattern as BuildShowDataset, but fed from query.SortProperties and using the
            // three-column sort layout.
            if ((presSortProps.DataSet == null) || (presSortProps.DataSet.Columns.Count == 0))
                CreateSortPropDataset();
            else
                presSortProps.DataSet.Rows.Clear();
            presSortProps.DataSet.Rows.Clear();
            if (query != null)
            {
                for (int i = 0; i < query.SortProperties.Count; i++)
                {
                    AlfaQueryProperty qp = query.SortProperties[i];
                    AddSortPropDatasetRow(qp);
                }
            }
        }

        public AlfaSqlQuery Query
        {
            get { return query; }
        }

        public AlfaStrArray ClassNames
        {
            get { return classNames; }
        }

        public AlfaPresentationDataSet ShowPropsDataset
        {
            get { return presShowProps; }
        }

        public AlfaPresentationDataSet SortPropsDataset
        {
            get { return presSortProps; }
        }

        public AlfaExplorer QueryExplorer
        {
            get { return queryExplorer; }
        }

        public AlfaExplorer PropExplorer
        {
            get { return propExplorer; }
        }

        public AlfaPresentationObject PresQueryTree
        {
            get { return presQueryTree; }
        }

        public AlfaPresentationObject PresPropTree
        {
            get { return presPropTree; }
        }

        /// <summary>
        /// True for events from a builder, from a SelectedQueryPropsDataset whose parent is a
        /// builder, or from any PresAQLTree regardless of which builder owns it.
        /// </summary>
        public static bool IsBuilderEvent(PresentationEvent ev)
        {
            return (ev.Sender is AlfaPresentationAQLBuilder) || ((ev.Sender is SelectedQueryPropsDataset) && (((SelectedQueryPropsDataset)(ev.Sender)).ParentObject is AlfaPresentationAQLBuilder)) ||
                (ev.Sender is PresAQLTree);
        }

        /// <summary>
        /// A value type. When ExecuteEvent assigns it to ev.Arg, the struct is boxed as a copy, so
        /// later changes to the response field do not reach that copy. The two node lists are
        /// references and are shared.
        /// </summary>
        public struct Response
        {
            private bool bUpdateQueryTree;
            private bool bUpdateQueryTreeToolbar;
            private bool bUpdatePropTree;
            private bool bUpdateShowDataset;
            private bool bUpdateSortDataset;
            /// <summary>
            /// Query-explorer nodes whose subtrees the client should redraw. Handlers add the node
            /// found again after a rebuild, usually the edited item or its parent.
            /// </summary>
            private List<AlfaExplNode> queryNodesToRebuild;
            private List<AlfaExplNode> propNodesToRebuild;
            /// <summary>
            /// Set only by the context-menu handlers. Its Tag records which tree the menu belongs
            /// to.
            /// </summary>
            private Expand.WebDesignerMenu menu;
            private AlfaPresentationAQLBuilder builder;

            public bool UpdateSortDataset
            {
                get { return bUpdateSortDataset; }
                set { bUpdateSortDataset = value; }
            }

            public bool UpdateQueryTree
            {
                get { return bUpdateQueryTree; }
                set { bUpdateQueryTree = value; }
            }
            public bool UpdateQueryTreeToolbar
            {
                get { return bUpdateQueryTreeToolbar; }
                set { bUpdateQueryTreeToolbar = value; }
            }

            public bool UpdatePropTree
            {
                get { return bUpdatePropTree; }
                set { bUpdatePropTree = value; }
            }

            public bool UpdateShowDataset
            {
                get { return bUpdateShowDataset; }
                set { bUpdateShowDataset = value; }
            }

            public AlfaPresentationAQLBuilder Builder
            {
                get { return builder; }
            }

            public Expand.WebDesignerMenu Menu
            {
                get { return menu; }
                set { menu = value; }
            }

            public List<AlfaExplNode> QueryNodesToRebuild
            {
                get { return queryNodesToRebuild; }
                set { queryNodesToRebuild = value; }
            }

            public List<AlfaExplNode> PropNodesToRebuild
            {
                get { return propNodesToRebuild; }
                set { propNodesToRebuild = value; }
            }

            /// <summary>
            /// Use this rather than the default constructor. new Response() leaves both lists null,
            /// and the handlers call Add on them.
            /// </summary>
            internal static Response Create(AlfaPresentationAQLBuilder aBuilder)
            {
                Response rez = new Response();
                rez.builder = aBuilder;
                rez.menu = null;
                rez.bUpdateQueryTree = false;
                rez.bUpdateQueryTreeToolbar = false;
                rez.bUpdatePropTree = false;
                rez.bUpdateShowDataset = false;
                rez.bUpdateSortDataset = false;
                rez.propNodesToRebuild = new List<AlfaExplNode>();
                rez.queryNodesToRebuild = new List<AlfaExplNode>();
                return rez;
            }
        }

        public override void ExecuteEvent(PresentationEvent ev)
        {
            // A fresh response per event keeps flags and node lists from one event out of the
            // next.
            response = Response.Create(this);
            switch (ev.Type)
            {
                // Any sender other than presQueryTree is treated as the property tree.
                case PresentationEventType.Explorer_SelectNode:
                    if (ev.Sender == presQueryTree)
                        OnSelectSqlTreeNode(ev);
                    else
                        OnSelectPropTreeNode(ev);
                    break;
                case PresentationEventType.Explorer_ExpandNode:
                    if (ev.Sender == presQueryTree)
                        OnToggleSqlTreeNode(ev, true);
                    else
                        OnTogglePropTreeNode(ev, true);
                    break;
                case PresentationEventType.Explorer_CollapseNode:
                    if (ev.Sender == presQueryTree)
                        OnToggleSqlTreeNode(ev, false);
                    else
                        OnTogglePropTreeNode(ev, true);
                    break;
                case PresentationEventType.Explorer_GetCntxMenu:
                    if (ev.Sender == presQueryTree)
                        OnGetSqlTreeContextMenu(ev);
                    else
                        OnGetPropTreeContextMenu(ev);
                    break;
                case PresentationEventType.Explorer_MenuCmd:
                    ExecuteCommand(ev);
                    break;
                // Editor_Close runs the handler named in the cmd attribute that the dialog handler
                // set earlier. The type is then forced to AQLBulder_Cmd, so a response is returned
                // even when the handler, for example on a cancelled dialog, did not set it.
                case PresentationEventType.Editor_Close:
                    ExecuteCommand(ev);
                    ev.Type = PresentationEventType.AQLBulder_Cmd;
                    break;
                // Closing a message box needs no builder work.
                case PresentationEventType.Message_Close:
                    break;
                default:
                    ExecuteCommand(ev);
                    break;
            }
            // Rescanning after execution is turned off. The Response flags tell the client which
            // parts to redraw.
            if (ev.ActionInfo != null)
                ev.ActionInfo.RescanAfterExecution = false;
            // The sender is replaced with the builder, so IsBuilderEvent recognises the outgoing
            // event.
            ev.Sender = this;
            // Only AQLBulder_Cmd events carry the response. Events a handler turned into editor or
            // message events keep their own Arg.
            if (ev.Type == PresentationEventType.AQLBulder_Cmd)
                ev.Arg = response;
        }

        private void OnTogglePropTreeNode(PresentationEvent ev, bool bExpand)
        {
            // ev.Arg holds the node id. FindNodeById returning null for an unknown id makes the
            // next line throw.
            string nodeId = (string)ev.Arg;
            propExplorer.RootNode.FindNodeById(nodeId).IsExpanded = bExpand;
        }

        private void OnSelectPropTreeNode(PresentationEvent ev)
        {
            string nodeId = (string)ev.Arg;
            AlfaExplNode nd = propExplorer.RootNode.FindNodeById(nodeId);
            // The selected node is what OnAddPropertyToShowProps later reads. The client must send
            // the selection before the menu command.
            propExplorer.SelectedNode = nd;
        }

        private void OnSelectSqlTreeNode(PresentationEvent ev)
        {
            string nodeId = (string)ev.Arg;
            AlfaExplNode nd = queryExplorer.RootNode.FindNodeById(nodeId);
            // Menu handlers act on queryExplorer.SelectedNode, so this selection decides which
            // query item a later context-menu command changes.
            SelectQueryExplorerNode(nd);
        }

        private void OnToggleSqlTreeNode(PresentationEvent ev, bool bExpand)
        {
            string nodeId = (string)ev.Arg;
            queryExplorer.RootNode.FindNodeById(nodeId).IsExpanded = bExpand;
        }

        private void ExecuteCommand(PresentationEvent ev)
        {
            // The handler name comes from the cmd attribute first. Failing that, the button with
            // ev.ButtonId is looked up in the main toolbar, then in the show-properties toolbar,
            // then in the sort-properties toolbar, and its Name is used.
            string cmdName = ev.XmlAttributes[EventXmlAttributeName];
            if (string.IsNullOrEmpty(cmdName))
            {
                AlfaButton btn = rootButton.FindButtonById(ev.ButtonId);
                if (btn == null)
                {
                    btn = presShowProps.ToolbarRoot.FindButtonById(ev.ButtonId);
                }
                if (btn == null)
                {
                    btn = presSortProps.ToolbarRoot.FindButtonById(ev.ButtonId);
                }
                if (btn != null)
                    cmdName = btn.Name;
            }
            // A name that cannot be resolved, or that has no matching handler, is ignored without
            // error.
            if (!string.IsNullOrEmpty(cmdName))
            {
                try
                {
                    MethodInfo mInfo = GetCommandHandler(cmdName);
                    if (mInfo != null)
                        mInfo.Invoke(this, new object[] { ev });
                }
                catch (Exception e)
                {
                    // MethodInfo.Invoke wraps handler exceptions in TargetInvocationException.
                    // Rethrowing the inner exception gives callers the handler's own exception
                    // type and message.
                    if (e.InnerException != null)
                    {
                        throw e.InnerException;
                    }
                    throw e;
                }
            }
        }

        private MethodInfo GetCommandHandler(string cmdName)
        {
            // Only names starting with "On" (ordinal, case-sensitive) can be invoked, which limits
            // client-supplied strings to handler methods. Example: "OnDistinct" resolves,
            // "Distinct" returns null.
            if (!cmdName.StartsWith("On", StringComparison.Ordinal))
                return null;
            // The lookup accepts only non-public instance methods declared on this class with
            // exactly one PresentationEvent parameter and a void return. OnToggleSqlTreeNode,
            // which takes an extra bool, cannot be reached this way.
            MethodInfo mInfo = typeof(AlfaPresentationAQLBuilder).GetMethod(cmdName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, new Type[] { typeof(PresentationEvent) }, null);
            if (mInfo == null || mInfo.ReturnType != typeof(void))
                return null;
            return mInfo;
        }

        private void CreateToolbars()
        {
            // A single counter is passed by ref through every button creation, so the ids built
            // from it do not repeat within the builder. In full mode the root toolbar gets
            // id+"btn1" for Test, "btn2" for documentation and "btn3" for navigation; in
            // toolbar-only mode documentation is "btn1".
            int idCounter = 0;
            if (!bCreateOnlyToolBar)
                CreateToolbarButton(rootButton, EventType.OnTestQuery.ToString(), Tr.Translate("Test"), Tr.Translate("Test Query"), ref idCounter);
            // These two buttons use ExecuteProcedure, so PreprocessEvent handles them. The other
            // root button defaults to ExecuteMethod.
            CreateToolbarButton(rootButton, EventType.OnClassDocumentation.ToString(), Tr.Translate("Class Documentation"), Tr.Translate("Class Documentation"), ref idCounter, ButtonOperation.ExecuteProcedure);
            CreateToolbarButton(rootButton, EventType.OnClassNavigation.ToString(), Tr.Translate("Class Navigator"), Tr.Translate("Class Navigation"), ref idCounter, ButtonOperation.ExecuteProcedure);
            if (!bCreateOnlyToolBar)
            {
                // Button names are EventType member names, so the dataset toolbars dispatch to the
                // private handlers of the same name through ExecuteCommand.
                presShowProps.CreateToolbarButton(EventType.OnShowPropDelete.ToString(), SelectedQueryPropsDataset.DeleteBtnPicture, Tr.Translate("Remove Property"), ref idCounter);
                presShowProps.CreateToolbarButton(EventType.OnShowPropMoveUp.ToString(), SelectedQueryPropsDataset.MoveUpBtnPicture, Tr.Translate("Move Up"), ref idCounter);
                presShowProps.CreateToolbarButton(EventType.OnShowPropMoveDown.ToString(), SelectedQueryPropsDataset.MoveDownBtnPicture, Tr.Translate("Move Down"), ref idCounter);
                presShowProps.CreateToolbarButton(EventType.OnShowPropEdit.ToString(), "SqlToolbarEditProp", Tr.Translate("Edit"), ref idCounter);
                presShowProps.CreateToolbarButton(EventType.OnShowPropAddToSort.ToString(), "SqlToolbarAddToSort", Tr.Translate("Add to Sort Properties"), ref idCounter);
                presSortProps.CreateToolbarButton(EventType.OnSortPropDelete.ToString(), SelectedQueryPropsDataset.DeleteBtnPicture, Tr.Translate("Remove Property"), ref idCounter);
                presSortProps.CreateToolbarButton(EventType.OnSortPropMoveUp.ToString(), SelectedQueryPropsDataset.MoveUpBtnPicture, Tr.Translate("Move Up"), ref idCounter);
                presSortProps.CreateToolbarButton(EventType.OnSortPropMoveDown.ToString(), SelectedQueryPropsDataset.MoveDownBtnPicture, Tr.Translate("Move Down"), ref idCounter);
            }
        }

        private AlfaButton CreateToolbarButton(AlfaButton aRootButton, string aName, string aCaption, string aHint, ref int aCounter)
        {
            AlfaButton rez = aRootButton.CreateChildButton();
            rez.Name = aName;
            rez.Caption = aCaption;
            rez.Hint = aHint;
            // The counter is incremented before use, so numbering starts at 1. InvariantCulture
            // keeps the digits culture-independent.
            rez.Id = id + "btn" + (++aCounter).ToString(CultureInfo.InvariantCulture);
            rez.Operation = ButtonOperation.ExecuteMethod;
            rez.Type = AlfaButtonType.Action;

            return rez;
        }

        private AlfaButton CreateToolbarButton(AlfaButton aRootButton, string aName, string aCaption, string aHint, ref int aCounter, ButtonOperation aBtnOperation)
        {
            AlfaButton rez = aRootButton.CreateChildButton();
            rez.Name = aName;
            rez.Caption = aCaption;
            rez.Hint = aHint;
            rez.Id = id + "btn" + (++aCounter).ToString(CultureInfo.InvariantCulture);
            // Same as the overload above, except that the caller picks the button operation.
            rez.Operation = aBtnOperation;
            rez.Type = AlfaButtonType.Action;

            return rez;
        }

        private void OnClassSelected(PresentationEvent ev)
        {
            // ev.Arg is the decimal index into classNames as a string. int.Parse throws on
            // non-numeric text, and the indexer throws when the index is out of range.
            string ind = (string)ev.Arg;
            string cls = classNames[int.Parse(ind, CultureInfo.InstalledUICulture)];

            if (cls.Trim() == "")
                query = null;
            else
            {
                // The class is checked against the model before parsing, so an unknown name gives
                // a translated error rather than a parser error.
                if (ModelSource.FindClassByName(cls) == null)
                    throw new PrideRenException(string.Format(Tr.Translate("Class {0} not found."), cls));

                // Builds the smallest query for the class: the fixed prefix, FIND and the class
                // name. Any previous conditions, show properties and sort properties are discarded
                // with the old query.
                string sql = "BRIRITOR_QUERY_500 FIND " + cls;
                AlfaSqlParser parser = AlfaSqlParser.GetParser(sql, ModelSource);
                query = (AlfaSqlQuery)parser.CreateQuery(sql);
                RescanQuery(query);
            }

            // In toolbar-only mode no trees or datasets exist, so only the query and the button
            // class names change.
            if (!bCreateOnlyToolBar)
            {
                response.UpdateQueryTree = true;
                BuildQueryExplorer();
                response.UpdatePropTree = true;
                BuildPropsExplorer();
                BuildShowDataset();
                response.UpdateShowDataset = true;
                BuildSortDataset();
                response.UpdateSortDataset = true;
            }
            // Both class buttons take the chosen class name. Picking the empty entry sets it to an
            // empty string.
            AlfaButton btn = rootButton.FindButtonByName(EventType.OnClassNavigation.ToString());
            if (btn != null)
                btn.ClassName = cls;
            btn = rootButton.FindButtonByName(EventType.OnClassDocumentation.ToString());
            if (btn != null)
                btn.ClassName = cls;
        }

        private void OnGetSqlTreeContextMenu(PresentationEvent ev)
        {
            // The type is set before the menu is filled, so the response is returned even when no
            // case below matches and the menu stays empty.
            ev.Type = PresentationEventType.AQLBulder_Cmd;
            response.Menu = new Expand.WebDesignerMenu();
            response.Menu.Tag = PresQueryTree;
            // Query-tree node tags are always AlfaSqlItem, set in CreateQueryExplorerNode.
            AlfaSqlItem qItem = (AlfaSqlItem)GetExplNode(ev).Tag;

            switch (qItem.Type)
            {
                case SqlNodeType.Class:
                    GenerateClassMenu(qItem);
                    break;
                case SqlNodeType.And:
                case SqlNodeType.Or:
                    // AND/OR nodes under the FROM branch are join conditions and get the
                    // join-property menu. Those under WHERE get the ordinary condition menu.
                    if (qItem.BelongsToFromTree())
                        FillMenuAtJoinOperationItem(qItem);
                    else
                        FillMenuAtOperationItem(qItem);
                    break;
                case SqlNodeType.From:
                    GenerateFromMenu();
                    break;
                case SqlNodeType.InnerJoin:
                case SqlNodeType.LeftJoin:
                case SqlNodeType.RightJoin:
                case SqlNodeType.FullJoin:
                    GenerateJoinMenu(qItem);
                    break;
                case SqlNodeType.Property:
                    // The same split applies to property nodes: a join-side property compares with
                    // another property, a WHERE property compares with a value.
                    if (qItem.BelongsToFromTree())
                        FillMenuAtJoinPropertyItem();
                    else
                        FillMenuAtPropertyItem(qItem);
                    break;
                case SqlNodeType.Where:
                    GenerateWhereMenu(qItem);
                    break;
            }
        }

        private void OnGetPropTreeContextMenu(PresentationEvent ev)
        {
            // Unlike the query tree, the response is marked only when at least one item is added.
            // Otherwise the event keeps its original type and no response is attached.
            AlfaExplNode nd = GetExplNode(ev);
            bool bSelToAdd = PropNodeHasAddToShowPropsMenu(nd.Tag);
            bool bQueryToAdd = PropNodeHasAddToQueryTreeMenu(nd.Tag);
            if (bSelToAdd || bQueryToAdd)
            {
                ev.Type = PresentationEventType.AQLBulder_Cmd;
                response.Menu = new Expand.WebDesignerMenu();
                response.Menu.Tag = PresPropTree;
                if (bSelToAdd)
                {
                    response.Menu.AddItem(Tr.Translate("Add to Show Properties"), "OnAddPropertyToShowProps");
                }
                if (bQueryToAdd)
                {
                    response.Menu.AddItem(Tr.Translate("Add to Query Tree"), "OnAddPropertyFromPropTree");
                }
            }
        }

        private void OnTestQuery(PresentationEvent ev)
        {

            try
            {
                // The Instructions value of the view's base reference is passed to the query for
                // this test run only.
                AlfaValue instr = ms.GetValue(view.BaseReference, "Instructions");

                // AutoDSInfo and Instructions are changed temporarily. The finally block below
                // resets them so the edited query keeps its own state.
                query.AutoDSInfo = true;
                query.Instructions = instr.ToString();
                AlfaDataSet ds = ms.GetDataSet(query);

                // An empty or null result turns the event into a message event instead of opening
                // the dialog.
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    ev.Type = PresentationEventType.SolutionMessage_Show;
                    ev.EventMessage = new EventMessage(Tr.Translate("No data found."));
                }
                else
                {
                    // The dataset travels to the test dialog through the globals key, and
                    // ShowEditor switches the action to editing that view.
                    globals[TestQueryGlobVarTag] = ds;
                    ShowEditor(ev, "AQLTestQueryDialog");

                    ev.ButtonId = "dummy";
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a solution exception that appends the translated hint
                // about incomplete queries and parameters to the original message.
                throw new AlfaSolutionException(e.Message + Environment.NewLine + string.Format(Tr.Translate("The query is either incomplete or contains the query parameters {0}. The use of query parameters is not supported in the Test function for queries. If you are creating a report, please use the Review Report function instead."), Environment.NewLine));
            }
            finally
            {
                // Runs on success and on failure, so a failed test never leaves AutoDSInfo or
                // Instructions set.
                query.AutoDSInfo = false;
                query.Instructions = "";
            }
        }

        private void BuildQueryExplorer()
        {
            // Collapsed items are remembered by their query-item objects, which survive the
            // rebuild, so nodes regain their collapsed state even though every node is recreated.
            List<AlfaSqlItem> collapsed = new List<AlfaSqlItem>();
            // The hint is read and cleared at once, so it is used by this rebuild only, even if
            // the query turns out to be null.
            AlfaSqlItem selItem = toSelect;
            toSelect = null;
            if (queryExplorer.rootNode.HasSubNodes)
            {
                // The order of preference for selection is the toSelect hint, then the item of the
                // currently selected node, then, through GetQueryExplorerNodeByItem(null), the
                // root class node.
                if ((selItem == null) && (queryExplorer.SelectedNode != null))
                    selItem = queryExplorer.SelectedNode.Tag as AlfaSqlItem;
                SaveSubtreeState(queryExplorer.rootNode, collapsed);
                queryExplorer.rootNode.ClearNodes();
            }
            // With no query the tree stays empty and no selection is made.
            if (query != null)
            {
                AlfaSqlItem searchRoot = query.SearchRoot;
                if (searchRoot != null)
                {
                    AlfaExplNode nd = CreateQueryExplorerNode(queryExplorer.rootNode, searchRoot);
                    BuildQuerySubTree(nd, collapsed);
                    // Each node is expanded unless its item was recorded as collapsed before the
                    // rebuild. New items therefore open expanded.
                    nd.IsExpanded = (collapsed.IndexOf(searchRoot) == -1);
                }
                SelectQueryExplorerNodeByItem(selItem);
            }
        }

        private AlfaExplNode GetQueryExplorerRootClassNode()
        {
            // The first child of the explorer root is the search-root class node. Null means the
            // tree is empty.
            AlfaExplNode rez = null;
            if (queryExplorer.rootNode.HasSubNodes)
                rez = queryExplorer.rootNode.Nodes[0];

            return rez;
        }


        private void BuildQuerySubTree(AlfaExplNode aParentNode, List<AlfaSqlItem> collapsed)
        {
            // Depth-first recursion that mirrors item.Children in order. A child's subtree is
            // built before its expansion state is set.
            AlfaSqlItem item = (AlfaSqlItem)aParentNode.Tag;
            for (int i = 0; i < item.Children.Count; i++)
            {
                AlfaSqlItem child = (AlfaSqlItem)item.Children[i];
                AlfaExplNode nd = CreateQueryExplorerNode(aParentNode, child);
                BuildQuerySubTree(nd, collapsed);
                nd.IsExpanded = (collapsed.IndexOf(child) == -1);
            }
        }

        /// <summary>
        /// Top-level nodes are the search root class and then each FROM child, labelled by name or
        /// alias. Their tags are TorlafenClass objects, while their children carry
        /// TorlafenQueryProperty tags.
        /// </summary>
        private void BuildPropsExplorer()
        {
            // Same save, clear and rebuild pattern as BuildQueryExplorer, but nothing is selected
            // afterwards.
            List<AlfaSqlItem> collapsed = new List<AlfaSqlItem>();
            if (propExplorer.rootNode.HasSubNodes)
            {
                SaveSubtreeState(propExplorer.rootNode, collapsed);
                propExplorer.rootNode.ClearNodes();
            }
            if (query != null)
            {
                AlfaSqlItem searchRoot = query.SearchRoot;
                if (searchRoot != null)
                {
                    // The top node text is the search root's Name, an alias or the class name, and
                    // its Tag is the class. BuildPropExplorerNodeChildren relies on both.
                    AlfaExplNode nd = (AlfaExplNode)propExplorer.RootNode.CreateNode(searchRoot.Name);
                    nd.Tag = searchRoot.Class;
                    SetPropertyTreeNodeImage(nd);
                    BuildPropExplorerNodeChildren(nd);
                    nd.IsExpanded = (collapsed.IndexOf(searchRoot) == -1);
                }
                // One top node per FROM child, that is, per joined class, labelled with its Name.
                if (query.FromRoot != null)
                {
                    foreach (AlfaSqlItem node in ((ArrayList)query.FromRoot.Children))
                    {
                        AlfaExplNode nd = (AlfaExplNode)propExplorer.RootNode.CreateNode(node.Name);
                        nd.Tag = node.Class;
                        SetPropertyTreeNodeImage(nd);
                        BuildPropExplorerNodeChildren(nd);
                        nd.IsExpanded = (collapsed.IndexOf(searchRoot) == -1);
                    }
                }
            }
            // Always flagged, even when the query is null, so the client clears the property tree
            // too.
            response.UpdatePropTree = true;
        }

        private void BuildPropExplorerNodeChildren(AlfaExplNode aParNode)
        {
            // The where-tree filter decides which class properties are listed in the property
            // tree.
            AlfaPropPickerFilter flt = new AlfaWhereTreeFilter();
            aParNode.ClearNodes();
            // Only class-tagged nodes get children. Property nodes stay leaves.
            if (aParNode.Tag is AlfaClass)
            {
                AlfaClass cls = (AlfaClass)aParNode.Tag;

                // The global properties are copied and sorted. The two Insert(0) calls then put
                // REFSTR first and, for classes with mandates, MANDATEMASK second, ahead of the
                // sorted list.
                AlfaPropertyArray globProps = new AlfaPropertyArray(cls.GlobalProperties);
                globProps.Sort();
                if (cls.HasMandates)
                {
                    globProps.Insert(0, cls.GetProperty("MANDATEMASK"));
                }
                globProps.Insert(0, cls.GetProperty("REFSTR"));

                // A label that differs from the class name is an alias. Example: class ORDER shown
                // as "O1" gives clsAlias "O1"; shown as "ORDER" it gives "".
                string clsAlias = "";
                if (aParNode.Text != cls.Name)
                    clsAlias = aParNode.Text;
                for (int i = 0; i < globProps.Count; i++)
                {
                    AlfaProperty prop = (AlfaProperty)globProps[i];

                    AlfaQueryProperty qp = new AlfaQueryProperty(cls.Name, prop.Name);
                    qp.ClassAlias = clsAlias;
                    // Each property is wrapped in an AlfaQueryProperty carrying the alias. That
                    // object becomes the node Tag and is what gets added to the show properties.
                    if (flt.CanShow(ms, qp))
                    {
                        bool hasMenu = PropNodeHasMenu(qp);
                        string mMark = hasMenu ? menuMark : "";
                        string text = prop.Name + " (" + prop.Type.ToString() + ")";
                        AlfaExplNode nd = (AlfaExplNode)aParNode.CreateNode(mMark + text);
                        // The property hint is used as the node comment when there is one;
                        // otherwise the node text is used.
                        nd.Comment = prop.Hint != "" ? prop.Hint : text;
                        nd.Tag = qp;
                        nd.HasMenu = hasMenu;

                        SetPropertyTreeNodeImage(nd);
                    }
                }

                // Extra entries from AlfaQueryShowPropsFilterEx are appended after the class
                // properties and get the same menu-mark treatment.
                AlfaQueryShowPropsFilterEx filterForExtra = new AlfaQueryShowPropsFilterEx();
                AlfaQueryPropArray extraEntries = filterForExtra.GetAdditionalEntries(ms, (AlfaClass)aParNode.Tag, clsAlias, null);
                for (int i = 0; i < extraEntries.Count; i++)
                {
                    AlfaQueryProperty extra = extraEntries[i];
                    bool hasMenu = PropNodeHasMenu(extra);
                    string mMark = hasMenu ? menuMark : "";
                    string text = extra.Name + " (" + extra.Type + ")";
                    AlfaExplNode nd = (AlfaExplNode)aParNode.CreateNode(mMark + text);
                    nd.Comment = text;
                    nd.Tag = extra;
                    nd.HasMenu = hasMenu;
                    SetPropertyTreeNodeImage(nd);
                }
            }
        }

        public override bool IsButtonEnabled(AlfaButton aBtn)
        {
            // Buttons whose names match no EventType member, or members not listed below, stay
            // enabled.
            bool rez = true;
            EventType evType = EventType.Unknown;
            // On failure TryParse sets evType to default(EventType), which is Unknown.
            Enum.TryParse(aBtn.Name, out evType);
            switch (evType)
            {
                case EventType.OnTestQuery:
                    rez = query != null;
                    break;
                case EventType.OnClassNavigation:
                    rez = query != null;
                    break;
                case EventType.OnClassDocumentation:
                    rez = query != null;
                    break;
                case EventType.OnShowPropDelete:
                    rez = presShowProps.IsDeleteButtonEnabled();
                    break;
                case EventType.OnShowPropMoveDown:
                    rez = presShowProps.IsMoveDownButtonEnabled();
                    break;
                case EventType.OnShowPropMoveUp:
                    rez = presShowProps.IsMoveUpButtonEnabled();
                    break;
                // Enabled only when a show row is selected and its property is not yet a sort
                // property, so the same property cannot be added twice.
                case EventType.OnShowPropAddToSort:
                    rez = false;
                    if (presShowProps.HasSelection())
                    {
                        AlfaDataSetRow row = presShowProps.DataSet[presShowProps.DataSet.SelectedIndexes[0]];
                        rez = !presSortProps.HasProp(row.Tag);
                    }
                    break;
                case EventType.OnShowPropEdit:
                    rez = presShowProps.HasSelection();
                    break;
                case EventType.OnSortPropDelete:
                    rez = presSortProps.IsDeleteButtonEnabled();
                    break;
                case EventType.OnSortPropMoveDown:
                    rez = presSortProps.IsMoveDownButtonEnabled();
                    break;
                case EventType.OnSortPropMoveUp:
                    rez = presSortProps.IsMoveUpButtonEnabled();
                    break;
            }
            return rez;
        }

        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            // The order and content here must match TraverseChildObjects. In toolbar-only mode
            // both expose only this object, because the children were never created.
            anArray.Add(this);
            if (!bCreateOnlyToolBar)
            {
                anArray.Add(presShowProps);
                anArray.Add(presSortProps);
                anArray.Add(presQueryTree);
                anArray.Add(presPropTree);
            }
        }

        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            // Lazy counterpart of GetChildObjects, yielding the same objects in the same order.
            yield return this;
            if (!bCreateOnlyToolBar)
            {
                yield return presShowProps;
                yield return presSortProps;
                yield return presQueryTree;
                yield return presPropTree;


            }
        }

        private void SetChildObjIds(string anId)
        {
            // Only the two datasets get ids derived here. The trees keep what they were given in
            // the constructor.
            presShowProps.SetId(anId + "_showprop");
            presSortProps.SetId(anId + "_sortprop");
        }

        private string UploadFile(PresentationEvent ev)
        {
            AlfaRequestFile requestFile = (AlfaRequestFile)ev.Arg;
            // FileInfo.Name keeps only the file-name part of the client-supplied path before
            // GridUploadFile turns it into a temporary name.
            string tmpFileName = GridUploadFile.GetTmpFileName(new FileInfo(requestFile.FileName).Name);
            string localFile = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, tmpFileName);
            requestFile.SaveAs(localFile);
            string rez = localFile;
            // The saved path is added to TmpFiles and returned as the result.
            TmpFiles.Add(localFile);
            return rez;
        }

        private void RescanQuery(AlfaSqlQuery aQuery)
        {
            // For standard queries the search root's Name is the class name.
            string clsName = aQuery.SearchRoot.Name;
            // In non-standard queries the root Name may be an alias, so it is mapped to a class
            // through the query's alias table.
            if (!aQuery.IsStandardQuery)
                clsName = aQuery.GetClassByAlias(aQuery.SearchRoot.Name);

            AlfaClass cls = ms.FindClassByName(clsName);
            if (cls == null)
                throw new PrideRenException(string.Format(Tr.Translate("Cannot find the class: {0}"), clsName));
            // Called after every structural edit and before the tree is rebuilt, with the resolved
            // class. An unknown class throws a translated error instead.
            aQuery.PrepareSearchRoot(cls);
        }

        private AlfaExplNode CreateQueryExplorerNode(AlfaExplNode aParentNode, AlfaSqlItem anItem)
        {
            string txt = GetQueryExplNodeText(anItem);

            AlfaExplNode nd = (AlfaExplNode)aParentNode.CreateNode(txt);
            nd.Tag = anItem;
            nd.PictureType = AlfaIconType.KnownIcon;
            // Types without their own icon (FROM, WHERE and the joins) use the generic icon.
            string iconName = "SqlWhereGeneric";
            switch (anItem.Type)
            {
                case SqlNodeType.Class:
                    iconName = "SqlWhereClass";
                    break;
                case SqlNodeType.And:
                    iconName = "SqlWhereAnd";
                    break;
                case SqlNodeType.Or:
                    iconName = "SqlWhereOr";
                    break;
                case SqlNodeType.Property:
                    iconName = "SqlWhereProp";
                    break;
            }
            nd.Picture = iconName;
            // Every query-tree node is marked as having a menu, even when OnGetSqlTreeContextMenu
            // builds an empty one for its type.
            nd.HasMenu = true;
            return nd;
        }

        private string GetQueryExplNodeText(AlfaSqlItem anItem)
        {
            string txt = anItem.Image;
            // The "[Distinct]" suffix on class nodes is why OnDistinct has to rebuild the query
            // tree.
            if (anItem.Type == SqlNodeType.Class && query.Distinct)
                txt += " [Distinct]";

            return txt;
        }

        public static void SetPropertyTreeNodeImage(AlfaExplNode aNode)
        {
            // An empty icon name leaves the node's existing picture unchanged.
            string iconName = GetPropertyIconName(aNode.Tag);
            if (!iconName.IsEmptyOrNull())
            {
                aNode.Picture = iconName;
            }
        }

        public static string GetPropertyIconName(object aProperty)
        {
            if (aProperty == null)
            {
                return string.Empty;
            }

            if (aProperty is AlfaClass cls)
            {
                return cls.HasTable ? "SqlPropClass" : "SqlPropClass";
            }

            if (aProperty is AlfaQueryProperty qProp)
            {
                // Real properties get the property icon. Otherwise the query-property type decides
                // between the role icon and the indicator icon, and any other type gives an empty
                // name.
                return qProp.IsProperty ? "SqlPropProp" : (qProp.Type == AlfaQueryProperty.QueryPropertyRoleType ? "SqlPropRole" : (qProp.Type == AlfaQueryProperty.QueryPropertyIndicator) ? "SqlPropIndicator" : string.Empty);
            }

            return string.Empty;
        }

        private void SaveSubtreeState(AlfaExplNode aNode, List<AlfaSqlItem> collapsed)
        {
            // A node counts as collapsed only if it has children and is not expanded. Leaf nodes
            // are never recorded.
            if (!aNode.IsRoot)
            {
                if (!aNode.IsExpanded && aNode.HasSubNodes)
                    collapsed.Add((AlfaSqlItem)aNode.Tag);
                if (aNode.HasSubNodes)
                    for (int i = 0; i < aNode.Nodes.Count; i++)
                        SaveSubtreeState(aNode.Nodes[i], collapsed);
            }
        }

        private void SelectQueryExplorerNodeByItem(AlfaSqlItem aSelItem)
        {
            AlfaExplNode nd = GetQueryExplorerNodeByItem(aSelItem);
            SelectQueryExplorerNode(nd);
        }

        private AlfaExplNode GetQueryExplorerNodeByItem(AlfaSqlItem anItem)
        {
            // Search starts at the root class node, so an empty tree gives null whatever the item
            // is.
            AlfaExplNode selNode = GetQueryExplorerRootClassNode();
            AlfaExplNode rez = null;
            if (selNode != null)
            {
                if (anItem == null)
                    rez = selNode;
                else
                {
                    // Breadth-first search comparing node tags with the item by reference. If the
                    // item is not in the tree the result is null, and
                    // SelectQueryExplorerNodeByItem then clears the selection.
                    List<AlfaExplNode> queue = new List<AlfaExplNode>();
                    queue.Add(selNode);
                    while (queue.Count > 0)
                    {
                        AlfaExplNode nd = queue[0];
                        queue.RemoveAt(0);
                        if (nd.Tag == anItem)
                        {
                            rez = nd;
                            break;
                        }
                        else
                        {
                            if (nd.HasSubNodes)
                                for (int i = 0; i < nd.Nodes.Count; i++)
                                {
                                    AlfaExplNode child = nd.Nodes[i];
                                    queue.Add(child);
                                }
                        }
                    }
                }
            }
            return rez;
        }

        private void SelectQueryExplorerNode(AlfaExplNode aNode)
        {
            queryExplorer.SelectedNode = aNode;
        }

        private AlfaExplNode GetExplNode(PresentationEvent ev)
        {
            // Events from the property tree use propExplorer. Every other sender uses the query
            // explorer.
            AlfaExplorer explr = null;
            if (ev.Sender == presPropTree)
                explr = propExplorer;
            else
                explr = queryExplorer;

            return GetExplNode(explr, ev);
        }

        private AlfaExplNode GetExplNode(AlfaExplorer anExplorer, PresentationEvent ev)
        {
            AlfaExplNode rez = null;
            // ev.Arg must carry the node id. A missing id or node gives null, which callers that
            // read .Tag do not expect.
            if (anExplorer.RootNode != null)
                rez = (AlfaExplNode)anExplorer.RootNode.FindNodeById((string)ev.Arg);
            return rez;
        }

        private void GenerateClassMenu(AlfaSqlItem anItem)
        {
            // Distinct is always the first item, with its check mark showing the current state.
            // The menu is therefore never empty when the separator checks below run.
            response.Menu.AddItem("Distinct", "OnDistinct").Checked = query.Distinct;
            // FROM, WHERE and alias items apply only to non-standard queries, and FROM or WHERE is
            // offered only if the class node does not have one yet.
            if (!query.IsStandardQuery)
            {
                bool hasFrom = false;
                bool hasWhere = false;
                foreach (AlfaSqlItem childIt in ((ArrayList)anItem.Children))
                {
                    if (childIt.Type == SqlNodeType.From)
                        hasFrom = true;
                    if (childIt.Type == SqlNodeType.Where)
                        hasWhere = true;
                }
                if (!hasFrom)
                {
                    if (response.Menu.Count > 0)
                        response.Menu.AddSeparator();
                    response.Menu.AddItem(Tr.Translate("Add FROM Clause"), "OnAddFrom");
                }

                if (!hasWhere)
                {
                    if (response.Menu.Count > 0)
                        response.Menu.AddSeparator();
                    response.Menu.AddItem(Tr.Translate("Add WHERE Clause"), "OnAddWhere");
                }
    
                if (response.Menu.Count > 0)
                    response.Menu.AddSeparator();
                response.Menu.AddItem(Tr.Translate("Define Class As"), "OnAddAlias");
            }
            else
            {
                // For standard queries a class node gets AND/OR only while it has no children, so
                // the root holds at most one top-level operation.
                if (anItem.Children.Count <= 0)
                {
                    if (response.Menu.Count > 0)
                        response.Menu.AddSeparator();
                    response.Menu.AddItem("AND", "OnAddNewOperation").UserString = "AND";
                    response.Menu.AddItem("OR", "OnAddNewOperation").UserString = "OR";
                }
            }
        }

        private void FillMenuAtOperationItem(AlfaSqlItem selItem)
        {
            // The Property item carries the selected node's own operator as its user string.
            response.Menu.AddItem(Tr.Translate("Property"), "OnAddProperty").UserString = selItem.Type == SqlNodeType.And ? "AND" : "OR";
            response.Menu.AddItem("AND", "OnAddNewOperation").UserString = "AND";
            response.Menu.AddItem("OR", "OnAddNewOperation").UserString = "OR";

            response.Menu.AddSeparator();
            if (selItem.Type == SqlNodeType.And)
                response.Menu.AddItem(Tr.Translate("Change to OR"), "OnChangeItemType").UserString = "OR";
            else
                response.Menu.AddItem(Tr.Translate("Change to AND"), "OnChangeItemType").UserString = "AND";

            response.Menu.AddSeparator();
            AddDeleteMenuItem(response.Menu);
        }

        private void FillMenuAtJoinOperationItem(AlfaSqlItem selItem)
        {
            // This item sets no user string. OnAddJoinProperty compares the attribute with
            // "single" and opens a multi-select property selector for anything else.
            response.Menu.AddItem(Tr.Translate("Property"), "OnAddJoinProperty");
            response.Menu.AddItem("AND", "OnAddNewOperation").UserString = "AND";
            response.Menu.AddItem("OR", "OnAddNewOperation").UserString = "OR";

            response.Menu.AddSeparator();
            if (selItem.Type == SqlNodeType.And)
                response.Menu.AddItem(Tr.Translate("Change to OR"), "OnChangeItemType").UserString = "OR";
            else
                response.Menu.AddItem(Tr.Translate("Change to AND"), "OnChangeItemType").UserString = "AND";

            response.Menu.AddSeparator();
            AddDeleteMenuItem(response.Menu);
        }

        private void GenerateFromMenu()
        {
            // The user strings match the keys of the switch in AddJoinToFrom.
            response.Menu.AddItem("INNER JOIN", "OnAddJoin").UserString = "innerjoin";
            response.Menu.AddItem("LEFT JOIN", "OnAddJoin").UserString = "leftjoin";
            response.Menu.AddItem("RIGHT JOIN", "OnAddJoin").UserString = "rightjoin";
            response.Menu.AddItem("FULL JOIN", "OnAddJoin").UserString = "fulljoin";

            response.Menu.AddSeparator();
            AddDeleteMenuItem(response.Menu);
        }

        private void GenerateJoinMenu(AlfaSqlItem anItem)
        {
            // Conditions can be added to a join only while it has none. A join that already has a
            // condition gets only the change, alias and delete items.
            if (anItem.Children.Count == 0)
            {
                response.Menu.AddItem(Tr.Translate("Add Single Property"), "OnAddJoinProperty").UserString = "single";
                response.Menu.AddItem("AND", "OnAddNewOperation").UserString = "AND";
                response.Menu.AddItem("OR", "OnAddNewOperation").UserString = "OR";

                response.Menu.AddSeparator();
            }

            // The Change submenu lets OnChangeJoin switch the join kind without rebuilding its
            // condition.
            CreateChangeJoinSubmenu(response.Menu);

            response.Menu.AddSeparator();

            response.Menu.AddItem(Tr.Translate("Define Class As"), "OnAddAlias");
            AddDeleteMenuItem(response.Menu);
        }

        private void FillMenuAtPropertyItem(AlfaSqlItem anItem)
        {
            // In standard queries the property is looked up on the class the item belongs to. A
            // reference property with no operator yet can be extended into a nested AND/OR path.
            if (query.IsStandardQuery)
            {
                AlfaProperty prop = GetClassItemBelongsTo(anItem).GetProperty(anItem.PropName);
                // Condition items are offered only on leaf properties, that is, properties without
                // children.
                if (prop.IsReference() && anItem.Operator.Equals(""))
                {
                    response.Menu.AddItem("AND", "OnAddProperty").UserString = "AND";
                    response.Menu.AddItem("OR", "OnAddProperty").UserString = "OR";
                }

                if (anItem.Children.Count == 0)
                    AddConditions(prop);
            }
            else
            {
                // Non-standard queries read the property straight from the item. Leaves also get
                // case conversion and the option to wrap the property in a new AND/OR node.
                AlfaProperty prop = anItem.Property;
                if (anItem.Children.Count == 0)
                {
                    AddConditions(prop);
                    response.Menu.AddItem(Tr.Translate("To Upper"), "OnChangeStringCase").UserString = "UPPER";
                    response.Menu.AddItem(Tr.Translate("To Lower"), "OnChangeStringCase").UserString = "LOWER";
                    response.Menu.AddItem(Tr.Translate("No conversion"), "OnChangeStringCase").UserString = "DONTCARE";

                    response.Menu.AddSeparator();
                    response.Menu.AddItem(Tr.Translate("Change to AND"), "OnChangePropToOrAnd").UserString = "AND";
                    response.Menu.AddItem(Tr.Translate("Change to OR"), "OnChangePropToOrAnd").UserString = "OR";
                }
            }

            if (response.Menu.Count > 0)
                response.Menu.AddSeparator();
            AddDeleteMenuItem(response.Menu);
        }

        private void FillMenuAtJoinPropertyItem()
        {
            // A join property compares with another property, so only the comparison operators are
            // offered. Each one opens the property selector in OnChangeJoinProperty.
            response.Menu.AddItem("=...", "OnChangeJoinProperty").UserString = "=";
            response.Menu.AddItem("<...", "OnChangeJoinProperty").UserString = "<";
            response.Menu.AddItem("<=...", "OnChangeJoinProperty").UserString = "<=";
            response.Menu.AddItem(">...", "OnChangeJoinProperty").UserString = ">";
            response.Menu.AddItem(">=...", "OnChangeJoinProperty").UserString = ">=";
            response.Menu.AddItem("<>...", "OnChangeJoinProperty").UserString = "<>";

            response.Menu.AddSeparator();
            response.Menu.AddItem(Tr.Translate("Change to AND"), "OnChangePropToOrAnd").UserString = "AND";
            response.Menu.AddItem(Tr.Translate("Change to OR"), "OnChangePropToOrAnd").UserString = "OR";

            response.Menu.AddSeparator();
            AddDeleteMenuItem(response.Menu);
        }

        private void GenerateWhereMenu(AlfaSqlItem anItem)
        {
            // With no children, a WHERE clause can receive either one property or an AND/OR group.
            // Delete is offered in both cases.
            if (anItem.Children.Count <= 0)
            {
                response.Menu.AddItem(Tr.Translate("Add Single Property"), "OnAddProperty").UserString = "single";
                response.Menu.AddItem("AND", "OnAddNewOperation").UserString = "AND";
                response.Menu.AddItem("OR", "OnAddNewOperation").UserString = "OR";

                response.Menu.AddSeparator();
            }
            AddDeleteMenuItem(response.Menu);
        }

        private void OnDistinct(PresentationEvent ev)
        {
            // Distinct changes the class node label, so the query tree is rebuilt after the flip.
            query.Distinct = !query.Distinct;
            RescanQuery(query);
            response.UpdateQueryTree = true;
            BuildQueryExplorer();
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddFrom(PresentationEvent ev)
        {
            // A non-null entry means this is the second pass, after the class selector dialog
            // closed.
            StringSelectorDialogData dlgData = (StringSelectorDialogData)globals["stringselectordlg"];

            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;

            // First pass: the FROM item is added before the dialog opens and stored in the dialog
            // data. If the user cancels or picks the empty entry, the empty FROM clause stays in
            // the query.
            if (dlgData == null)
            {
                // toSelect makes the next query-tree rebuild select the new FROM node.
                AlfaSqlItem newItem = selItem.AddChild(SqlNodeType.From);
                toSelect = newItem; // ensure selection at rebuild
                dlgData = ShowClassSelector(ev);
                dlgData["fromItem"] = newItem;
                // Routes the Editor_Close event for this dialog back to OnAddFrom.
                ev.XmlAttributes[EventXmlAttributeName] = "OnAddFrom";
            }
            else
            {
                // The global is cleared before the result is applied, so the next call starts a
                // new dialog instead of reusing this one.
                globals["stringselectordlg"] = null;
                AlfaSqlItem joinItem = (dlgData["fromItem"] as AlfaSqlItem);

                if (dlgData.DialogResult && (dlgData.SelectedIndex >= 0))
                {
                    string cname = dlgData.Array[dlgData.SelectedIndex];
                    // The empty entry at index 0 means no class was chosen. Otherwise the first
                    // join is always an inner join of the chosen class.
                    if (cname != "")
                        AddJoinToFrom("innerjoin", joinItem, cname);
                }

                // The query is rescanned and the props tree rebuilt after the join is added, so
                // the new class's properties appear in the property tree.
                RescanQuery(query);
                BuildQueryExplorer();
                AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
                response.QueryNodesToRebuild.Add(nd);
                BuildPropsExplorer();
                ev.Type = PresentationEventType.AQLBulder_Cmd;
            }
        }

        private void OnAddWhere(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            // WHERE and an AND child are created in one step. toSelect ends on the AND node, so it
            // is selected after the rebuild.
            toSelect = selItem.AddChild(SqlNodeType.Where);
            toSelect = toSelect.AddChild(SqlNodeType.And);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
            response.QueryNodesToRebuild.Add(nd);
            RescanQuery(query);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddAlias(PresentationEvent ev)
        {
            // Two-pass dialog on the globals key "aqlclassaliasdlg", following the same pattern as
            // OnAddFrom.
            AQLClassAliasDialogData dlgData = (AQLClassAliasDialogData)globals["aqlclassaliasdlg"];

            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;

            if (dlgData == null)
            {
                // The dialog is prefilled with the item's current Name and its class name.
                dlgData = ShowClassAliasDialog(query, ev, selItem.Name, selItem.Class.Name);
                ev.XmlAttributes[EventXmlAttributeName] = "OnAddAlias";
            }
            else
            {
                // Cleared first, so a cancelled dialog also ends the round trip.
                globals["aqlclassaliasdlg"] = null;
                if (dlgData.DialogResult)
                {
                    string oldAlias = selItem.Name;
                    string newAlias = dlgData.Alias.Trim();
                    if (newAlias != oldAlias)
                    {
                        // An empty alias reverts to the class name. Example: clearing alias "O1"
                        // of class ORDER renames it back to "ORDER".
                        newAlias = (newAlias == "") ?
                            selItem.Class.Name :
                            newAlias;

                        // If the current name is already an alias key, the entry is moved to the
                        // new key and references in the query are rewritten. Example: O1→ORDER
                        // becomes O2→ORDER, and ReplaceClassAlias changes O1 to O2.
                        if (query.ClassAliasList.ContainsKey(selItem.Name))
                        {
                            string clsName = (string)query.ClassAliasList[selItem.Name];
                            query.ClassAliasList.Remove(selItem.Name);
                            query.ClassAliasList.Add(newAlias, clsName);
                            query.ReplaceClassAlias(selItem.Name, newAlias);
                        }
                        else
                        {
                            // Otherwise the old name, the class name, becomes the value of a new
                            // alias entry and the item takes the new name.
                            query.ClassAliasList.Add(newAlias, selItem.Name);
                            selItem.Name = newAlias;
                        }

                        RescanQuery(query);
                        BuildQueryExplorer();
                        AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
                        response.QueryNodesToRebuild.Add(nd);

                        // The show and sort rows display class names or aliases, so both datasets
                        // are rebuilt along with the trees.
                        BuildShowDataset();
                        response.UpdateShowDataset = true;
                        BuildPropsExplorer();
                        // Finds the property-tree top node labelled with the new name for the
                        // client to redraw. If none matches, nd still holds the query-tree node
                        // found above.
                        AlfaExplNode rootNode = (AlfaExplNode)propExplorer.RootNode;
                        for (int i = 0; i < rootNode.Nodes.Count; i++)
                        {
                            AlfaExplNode cnd = rootNode.Nodes[i];
                            if (cnd.Text == selItem.Name)
                            {
                                nd = cnd;
                                break;
                            }
                        }
                        response.PropNodesToRebuild.Add(nd);
                        response.UpdatePropTree = true;

                        BuildSortDataset();
                        response.UpdateSortDataset = true;
                    }
                }
            }
        }

        private void OnChangeJoinProperty(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;

            ClassPropertySelector.ClassPropertySelectorData dlgData = (ClassPropertySelector.ClassPropertySelectorData)globals["classpropertyselectordlg"];
            bool itemChanged = false;

            // First pass. If the join property has no right-hand side yet, a single-select
            // property selector is opened. If it already has one, only the operator changes and no
            // dialog is shown.
            if (dlgData == null)
            {
                string strOp = GetCommandUserString(ev);
                // The operator chosen in the menu travels to the second pass in dlgData["op"].
                if (string.IsNullOrEmpty(selItem.RightClassName))
                {
                    AlfaFromTreeFilter filter = new AlfaFromTreeFilter();

                    SortedList classes = new SortedList();
                    // SortedList.Add throws on a duplicate key, so the search-root name and the
                    // names of all FROM children must be distinct.
                    classes.Add(query.SearchRoot.Name, query.SearchRoot.Class);
                    if (query.FromRoot != null)
                    {
                        foreach (AlfaSqlItem childIt in ((ArrayList)query.FromRoot.Children))
                        {
                            classes.Add(childIt.Name, childIt.Class);
                        }
                    }
                    dlgData = ShowPropSelector(ev, classes, filter, false);
                    dlgData["op"] = strOp;
                }
                else
                {
                    // Only the operator changes; the right-hand class and property stay as they
                    // were.
                    selItem.Operator = strOp;
                    itemChanged = true;
                }
            }
            else
            {
                // Second pass. The first selected property becomes the right-hand side, together
                // with the operator stored in the first pass.
                globals["classpropertyselectordlg"] = null;
                if (dlgData.DialogResult)
                {
                    AlfaQueryPropArray qpArr = dlgData.GetSelection();
                    if (qpArr.Count > 0)
                    {
                        itemChanged = true;
                        string strOp = (string)dlgData["op"];

                        AlfaQueryProperty qp = qpArr[0];
                        selItem.Operator = strOp;
                        // GetClassName supplies the class part and qp.Name the property part of
                        // the right-hand side.
                        selItem.RightClassName = qp.GetClassName();
                        selItem.RightPropName = qp.Name;
                    }
                }
            }

            if (itemChanged)
            {
                RescanQuery(query);
                BuildQueryExplorer();
                AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
                response.QueryNodesToRebuild.Add(nd);
                ev.Type = PresentationEventType.AQLBulder_Cmd;
            }
        }

        private void OnChangeStringCase(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            string strCase = GetCommandUserString(ev);

            // Any other user string leaves the case setting unchanged, but the tree is still
            // rebuilt.
            switch (strCase)
            {
                case "UPPER":
                    selItem.StringCase = SqlStringCase.Upper;
                    break;
                case "LOWER":
                    selItem.StringCase = SqlStringCase.Lower;
                    break;
                case "DONTCARE":
                    selItem.StringCase = SqlStringCase.DontCare;
                    break;
            }

            RescanQuery(query);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
            response.QueryNodesToRebuild.Add(nd);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnChangePropToOrAnd(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            string andOr = GetCommandUserString(ev);
            // The property is taken out of its current AND/OR parent and placed inside a new AND
            // or OR node created under that same parent. Example: in AND(A,B,C), choosing OR on B
            // leaves A and C under AND plus a new OR node that holds B.
            AlfaSqlItem andOrItem = selItem.Parent;
            AlfaSqlItem parent = andOrItem;
            andOrItem.Children.Remove(selItem);

            // Any user string other than "OR" gives AND.
            andOrItem = andOrItem.AddChild(andOr.Equals("OR") ? SqlNodeType.Or : SqlNodeType.And);
            andOrItem.AddChild(selItem);

            toSelect = selItem;
            RescanQuery(query);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(parent);
            response.QueryNodesToRebuild.Add(nd);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddNewOperation(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            string andOr = GetCommandUserString(ev);
            // Adds an empty AND/OR under the selected item and selects it after the rebuild. Any
            // value other than "OR" gives AND.
            toSelect = selItem.AddChild(andOr.Equals("OR") ? SqlNodeType.Or : SqlNodeType.And);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
            response.QueryNodesToRebuild.Add(nd);
            RescanQuery(query);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddJoin(PresentationEvent ev)
        {
            StringSelectorDialogData dlgData = (StringSelectorDialogData)globals["stringselectordlg"];

            if (dlgData == null)
            {
                // First pass. The join kind and the FROM item are stored in the dialog data,
                // because the selection may change before the dialog closes.
                string join = GetCommandUserString(ev);
                dlgData = ShowClassSelector(ev);
                dlgData["join"] = join;
                dlgData["item"] = queryExplorer.SelectedNode.Tag;
                ev.XmlAttributes[EventXmlAttributeName] = "OnAddJoin";
            }
            else
            {
                globals["stringselectordlg"] = null;
                // Cancel, a negative index or the empty entry leaves the query unchanged, and the
                // event type is not switched to AQLBulder_Cmd.
                if (dlgData.DialogResult && (dlgData.SelectedIndex >= 0))
                {
                    string cname = dlgData.Array[dlgData.SelectedIndex];
                    string join = (string)dlgData["join"];
                    if (cname != "")
                    {
                        // The FROM item stored in the first pass receives the new join.
                        AlfaSqlItem fromItem = dlgData["item"] as AlfaSqlItem;
                        AddJoinToFrom(join, fromItem, cname);
                        RescanQuery(query);
                        BuildQueryExplorer();
                        AlfaExplNode nd = GetQueryExplorerNodeByItem(fromItem);
                        response.QueryNodesToRebuild.Add(nd);
                        BuildPropsExplorer();
                        ev.Type = PresentationEventType.AQLBulder_Cmd;
                    }
                }
            }
        }

        private void OnChangeJoin(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            string join = GetCommandUserString(ev);

            // The user strings come from CreateChangeJoinSubmenu. An unknown value leaves the type
            // unchanged.
            switch (join)
            {
                case "innerjoin":
                    selItem.Type = SqlNodeType.InnerJoin;
                    break;
                case "leftjoin":
                    selItem.Type = SqlNodeType.LeftJoin;
                    break;
                case "rightjoin":
                    selItem.Type = SqlNodeType.RightJoin;
                    break;
                case "fulljoin":
                    selItem.Type = SqlNodeType.FullJoin;
                    break;
            }

            RescanQuery(query);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
            response.QueryNodesToRebuild.Add(nd);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnChangeItemType(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            AlfaSqlItem parent = selItem.Parent;
            string andOr = GetCommandUserString(ev);
            AlfaSqlItem newItem = null;
            // AddChild is used only to obtain a node of the new type with the right parent. It is
            // removed from the end of the list at once and put in the old node's slot, so the
            // position among siblings is kept.
            newItem = andOr.Equals("OR") ? parent.AddChild(SqlNodeType.Or) : parent.AddChild(SqlNodeType.And);
            toSelect = newItem;
            parent.Children.Remove(newItem);

            // Swaps in the new node at the index the selected item held.
            for (int i = 0; i < parent.Children.Count; i++)
            {
                if (parent.Children[i] == selItem)
                    parent.Children[i] = newItem;
            }
            // Children are copied into new items rather than moved, so the new operation node gets
            // its own copies of the old subtree.
            foreach (AlfaSqlItem child in ((ArrayList)selItem.Children))
            {
                newItem.AddChild(child.Type).Copy(child);
            }

            RescanQuery(query);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(parent);
            response.QueryNodesToRebuild.Add(nd);
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddProperty(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;

            ClassPropertySelector.ClassPropertySelectorData dlgData = (ClassPropertySelector.ClassPropertySelectorData)globals["classpropertyselectordlg"];

            if (dlgData == null)
            {
                // The where-tree filter limits which properties the selector offers for
                // conditions.
                AlfaWhereTreeFilter filter = new AlfaWhereTreeFilter();

                SortedList classes = new SortedList();
                classes.Add(query.SearchRoot.Name, query.SearchRoot.Class);
                if (query.FromRoot != null)
                {
                    foreach (AlfaSqlItem childIt in ((ArrayList)query.FromRoot.Children))
                    {
                        classes.Add(childIt.Name, childIt.Class);
                    }
                }
                string strUsr = GetCommandUserString(ev);
                // The "single" user string, used by the WHERE and join menus, opens a
                // single-select dialog. Anything else allows several properties.
                dlgData = ShowPropSelector(ev, classes, filter, strUsr != "single");
            }
            else
            {
                globals["classpropertyselectordlg"] = null;
                if (dlgData.DialogResult)
                {
                    AlfaQueryPropArray qpArr = dlgData.GetSelection();
                    if (qpArr.Count > 0)
                    {
                        for (int i = 0; i < qpArr.Count; i++)
                        {
                            AlfaQueryProperty qp = qpArr[i];
                            // Each chosen property is added under the selected item through
                            // AddPathToItem_Ext, in the order the selector returned them.
                            AlfaSqlQuery.AddPathToItem_Ext(selItem, qp);
                        }

                        RescanQuery(query);
                        BuildQueryExplorer();
                        AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
                        response.QueryNodesToRebuild.Add(nd);
                        ev.Type = PresentationEventType.AQLBulder_Cmd;
                    }
                }
            }
        }

        private void OnAddJoinProperty(PresentationEvent ev)
        {
            AlfaSqlItem selItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;

            ClassPropertySelector.ClassPropertySelectorData dlgData = (ClassPropertySelector.ClassPropertySelectorData)globals["classpropertyselectordlg"];

            if (dlgData == null)
            {
                AlfaFromTreeFilter filter = new AlfaFromTreeFilter();

                SortedList classes = new SortedList();
                classes.Add(query.SearchRoot.Name, query.SearchRoot.Class);
                if (query.FromRoot != null)
                {
                    foreach (AlfaSqlItem childIt in ((ArrayList)query.FromRoot.Children))
                    {
                        classes.Add(childIt.Name, childIt.Class);
                    }
                }
                string strUsr = GetCommandUserString(ev);
                dlgData = ShowPropSelector(ev, classes, filter, strUsr != "single");
            }
            else
            {
                globals["classpropertyselectordlg"] = null;
                if (dlgData.DialogResult)
                {
                    AlfaQueryPropArray qpArr = dlgData.GetSelection();
                    if (qpArr.Count > 0)
                    {
                        // Multiple was fixed when the dialog opened. A single pick becomes one
                        // Property child named after its class, while several picks go through the
                        // same path helper as OnAddProperty.
                        if (!dlgData.Multiple)
                        {
                            AlfaQueryProperty qp = qpArr[0];
                            AlfaSqlItem propItem = selItem.AddChild(SqlNodeType.Property);
                            propItem.Name = qp.GetClassName();
                            propItem.PropName = qp.Name;
                        }
                        else
                        {
                            for (int i = 0; i < qpArr.Count; i++)
                            {
                                AlfaQueryProperty qp = qpArr[i];
                                AlfaSqlQuery.AddPathToItem_Ext(selItem, qp);
                            }
                        }

                        RescanQuery(query);
                        BuildQueryExplorer();
                        AlfaExplNode nd = GetQueryExplorerNodeByItem(selItem);
                        response.QueryNodesToRebuild.Add(nd);
                        ev.Type = PresentationEventType.AQLBulder_Cmd;
                    }
                }
            }
        }

        private bool AddJoinToFrom(string join, AlfaSqlItem anItem, string className)
        {
            bool rez = false;
            // Nothing is added unless the class exists in the model and its name is not already in
            // the alias list, so the same class cannot be joined twice under its own name.
            if (ms.FindClassByName(className) != null)
            {
                if (!query.ClassAliasList.Contains(className))
                {
                    AlfaSqlItem item = null;
                    // An unknown join string leaves item null, and nothing is added.
                    switch (join)
                    {
                        case "innerjoin":
                            item = anItem.AddChild(SqlNodeType.InnerJoin);
                            break;
                        case "leftjoin":
                            item = anItem.AddChild(SqlNodeType.LeftJoin);
                            break;
                        case "rightjoin":
                            item = anItem.AddChild(SqlNodeType.RightJoin);
                            break;
                        case "fulljoin":
                            item = anItem.AddChild(SqlNodeType.FullJoin);
                            break;
                    }

                    if (item != null)
                    {
                        toSelect = item;
                        item.Name = className;
                        // The class name is registered as its own alias, which lets
                        // OnDeleteSqlTreeItem find and remove it by the join's Name.
                        query.ClassAliasList.Add(item.Name, item.Name);
                    }
                }
            }
            return rez;
        }

        private Expand.WebDesignerMenuItem AddDeleteMenuItem(Expand.IWebDesignMenu aParent)
        {
            // Every Delete item dispatches to OnDeleteSqlTreeItem and shows the known Delete icon.
            Expand.WebDesignerMenuItem rez = aParent.AddItem(Tr.Translate("Delete"), "OnDeleteSqlTreeItem");
            rez.Picture = "Delete";
            rez.PictureType = AlfaIconType.KnownIcon;
            return rez;
        }

        private void AddConditions(AlfaProperty aProp)
        {
            if (response.Menu.Count > 0)
                response.Menu.AddSeparator();
            // Name checks use ToUpperInvariant, so they ignore case. MANDATEMASK and REFSTR get
            // fixed operator lists and return early, without the null tests.
            if (aProp.Name.ToUpperInvariant() == "MANDATEMASK")
            {
                response.Menu.AddItem("CONTAINSOR...", "OnCondition").UserString = "CONTAINSOR";
                return;
            }
            if (aProp.Name.ToUpperInvariant() == "REFSTR")
            {
                response.Menu.AddItem("=...", "OnCondition").UserString = "=";
                response.Menu.AddItem("<>...", "OnCondition").UserString = "<>";
                response.Menu.AddItem("CONTAINS...", "OnCondition").UserString = "CONTAINS";
                response.Menu.AddItem("CONTAINSOR...", "OnCondition").UserString = "CONTAINSOR";
                response.Menu.AddItem("IN", "OnCondition").UserString = "IN";
                response.Menu.AddItem("NOT IN", "OnCondition").UserString = "NOT IN";
                return;
            }

            // Every other property gets the null tests. A type not listed in the switch below gets
            // only these two.
            response.Menu.AddItem("IS NULL", "OnCondition").UserString = "IS NULL";
            response.Menu.AddItem("IS NOT NULL", "OnCondition").UserString = "IS NOT NULL";
            // The operators depend on the value type. Example: an Integer property gets =,
            // BETWEEN, NOT BETWEEN and the four comparisons plus <>, but no LIKE.
            switch (aProp.Type)
            {
                case AlfaValueType.String:
                    response.Menu.AddItem("LIKE...", "OnCondition").UserString = "LIKE";
                    response.Menu.AddItem("NOT LIKE...", "OnCondition").UserString = "NOT LIKE";
                    response.Menu.AddItem("CONTAINS...", "OnCondition").UserString = "CONTAINS";
                    response.Menu.AddItem("CONTAINSOR...", "OnCondition").UserString = "CONTAINSOR";
                    response.Menu.AddItem("=...", "OnCondition").UserString = "=";
                    response.Menu.AddItem("<...", "OnCondition").UserString = "<";
                    response.Menu.AddItem("<=...", "OnCondition").UserString = "<=";
                    response.Menu.AddItem(">...", "OnCondition").UserString = ">";
                    response.Menu.AddItem(">=...", "OnCondition").UserString = ">=";
                    response.Menu.AddItem("<>...", "OnCondition").UserString = "<>";
                    break;
                case AlfaValueType.Text:
                    response.Menu.AddItem("LIKE...", "OnCondition").UserString = "LIKE";
                    response.Menu.AddItem("NOT LIKE...", "OnCondition").UserString = "NOT LIKE";
                    response.Menu.AddItem("CONTAINS...", "OnCondition").UserString = "CONTAINS";
                    response.Menu.AddItem("CONTAINSOR...", "OnCondition").UserString = "CONTAINSOR";
                    break;
                case AlfaValueType.MLString:
                case AlfaValueType.MLText:
                    response.Menu.AddItem("CONTAINS...", "OnCondition").UserString = "CONTAINS";
                    response.Menu.AddItem("CONTAINSOR...", "OnCondition").UserString = "CONTAINSOR";
                    if (aProp.Type == AlfaValueType.MLString)
                    {
                        response.Menu.AddItem("IN", "OnCondition").UserString = "IN";
                        response.Menu.AddItem("NOT IN", "OnCondition").UserString = "NOT IN";
                    }
                    break;
                case AlfaValueType.Boolean:
                    response.Menu.AddItem("=...", "OnCondition").UserString = "=";
                    break;
                case AlfaValueType.Integer:
                case AlfaValueType.Real:
                case AlfaValueType.Money:
                    response.Menu.AddItem("=...", "OnCondition").UserString = "=";
                    response.Menu.AddItem("BETWEEN...", "OnCondition").UserString = "BETWEEN";
                    response.Menu.AddItem("NOT BETWEEN...", "OnCondition").UserString = "NOT BETWEEN";
                    response.Menu.AddItem("<...", "OnCondition").UserString = "<";
                    response.Menu.AddItem("<=...", "OnCondition").UserString = "<=";
                    response.Menu.AddItem(">...", "OnCondition").UserString = ">";
                    response.Menu.AddItem(">=...", "OnCondition").UserString = ">=";
                    response.Menu.AddItem("<>...", "OnCondition").UserString = "<>";
                    break;
                case AlfaValueType.Numeric:
                case AlfaValueType.Decimal:
                    response.Menu.AddItem("=...", "OnCondition").UserString = "=";
                    response.Menu.AddItem("IN", "OnCondition").UserString = "IN";
                    response.Menu.AddItem("NOT IN", "OnCondition").UserString = "NOT IN";
                    response.Menu.AddItem("BETWEEN...", "OnCondition").UserString = "BETWEEN";
                    response.Menu.AddItem("NOT BETWEEN...", "OnCondition").UserString = "NOT BETWEEN";
                    response.Menu.AddItem("<...", "OnCondition").UserString = "<";
                    response.Menu.AddItem("<=...", "OnCondition").UserString = "<=";
                    response.Menu.AddItem(">...", "OnCondition").UserString = ">";
                    response.Menu.AddItem(">=...", "OnCondition").UserString = ">=";
                    response.Menu.AddItem("<>...", "OnCondition").UserString = "<>";
                    break;
            }
        }

        private string GetCommandUserString(PresentationEvent ev)
        {
            // The menu builders set UserString values such as "AND", "single" or "innerjoin", and
            // the handlers compare this attribute with those same strings.
            return ev.XmlAttributes["usrstr"];
        }

        /// <summary>
        /// Unlike the start class list, this one offers all classes. In expand mode it keeps only
        /// non-standard classes plus TORLAFEN_IDOCUMENT. Entry 0 is empty and means nothing was
        /// chosen.
        /// </summary>
        private StringSelectorDialogData ShowClassSelector(PresentationEvent ev)
        {
            // The full class list is used here, not the subclass list from the constructor. Entry
            // 0 is empty, as in classNames, and the handlers treat it as no choice.
            AlfaStrArray classes = ms.GetAllClassNames();
            if (ms.ExpandManager.IsExpand)
            {
                for (int i = classes.Count - 1; i >= 0; i--)
                {
                    AlfaClass cls = ms.FindClassByName(classes[i]);
                    if (cls == null || cls.Visibility == Visibility.Hidden)
                        classes.RemoveAt(i);
                }
                // Added after the hidden-class filter, so it is offered even if it would have been
                // removed, and added before sorting, so it lands in order.
                classes.Add("ALFA_IDOCUMENT");
            }
            classes.Sort();
            classes.Insert(0, ""); // prepend empty string

            // The second pass of OnAddFrom and OnAddJoin reads the dialog result and selected
            // index from this object.
            StringSelectorDialogData dld = new StringSelectorDialogData(Tr.Translate("Select Class"), Tr.Translate("Select Class"), classes);

            globals["stringselectordlg"] = dld;
            CreateEditEvent(ev, "btnAQLEdit", "StringSelectorDialog");
            return dld;
        }

        private ClassPropertySelector.ClassPropertySelectorData ShowPropSelector(PresentationEvent ev, SortedList classes, AlfaPropPickerFilter aFilter, bool bMultiple)
        {
            // The multiple flag decides both the caption and whether the dialog allows several
            // selections.
            ClassPropertySelector.ClassPropertySelectorData dlgData = new ClassPropertySelector.ClassPropertySelectorData(bMultiple ? Tr.Translate("Select Properties") : Tr.Translate("Select Property"), classes, aFilter, bMultiple);

            // OnAddProperty, OnAddJoinProperty and OnChangeJoinProperty share this key, so only
            // one property-selector dialog can be pending at a time.
            globals["classpropertyselectordlg"] = dlgData;
            CreateEditEvent(ev, "btnAQLEdit", "ClassPropertySelectorDialog");
            return dlgData;
        }

        private AQLClassAliasDialogData ShowClassAliasDialog(AlfaSqlQuery aQuery, PresentationEvent ev, string anAlias, string aClassName)
        {
            string cap = Tr.Translate("Enter Class Alias");
            AQLClassAliasDialogData dlgData = new AQLClassAliasDialogData(aQuery, cap, anAlias, aClassName);

            globals["aqlclassaliasdlg"] = dlgData;
            CreateEditEvent(ev, "btnAQLEdit", "AQLClassAliasDialog");
            return dlgData;
        }

        private AQLInputValueDialogData ShowInputValueDialog(AlfaSqlQuery aQuery, PresentationEvent ev, string aValue, bool bParam, string cond)
        {
            // The caption includes the operator. The value and the parameter flag prefill the
            // dialog.
            AQLInputValueDialogData dlgData = new AQLInputValueDialogData(string.Format(Tr.Translate("Enter a value for the {0} operator."), cond), aValue, bParam);

            globals["aqlinputvaluedialog"] = dlgData;
            CreateEditEvent(ev, "btnAQLEdit", "AQLInputValueDialog");
            return dlgData;
        }

        private AQLPropertyEditorData ShowPropEditor(PresentationEvent ev, AlfaQueryProperty qp)
        {
            // The editor works on the AlfaQueryProperty object itself. OnShowPropEdit copies the
            // results back only when they differ.
            AQLPropertyEditorData dlgData = new AQLPropertyEditorData(Tr.Translate("Edit Show Property"), qp);

            globals["aqlpropertyeditor"] = dlgData;
            // This dialog is opened through ShowEditor, which changes the current action, not
            // through CreateEditEvent like the other dialogs.
            ShowEditor(ev, "AQLPropertyEditor");
            return dlgData;
        }

        private void ShowEditor(PresentationEvent ev, string aVieName)
        {
            AlfaActionInfo actInfo = ev.ActionInfo;
            // Turns the current action into an edit of the named view. ev.ActionInfo must not be
            // null.
            actInfo.NextOperation = ButtonOperation.Edit;
            actInfo.View = aVieName;

            // Both the view definition and its class must exist; otherwise a translated exception
            // is thrown before anything else changes.
            AlfaViewDef def = ms.ViewManager.GetEditViewDef(actInfo.View);
            if (def == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("{0} has not been found."), actInfo.View));
            AlfaClass cls = ms.FindClassByName(def.ClassName);
            if (cls == null)
                throw new AlfaException(string.Format(Tr.Translate("Class {0} has not been found."), def.ClassName));

            // A synthetic button named btnAQLEdit represents the edit action in the action info.
            AlfaButton btn = new AlfaButton();
            btn.Name = "btnAQLEdit";
            btn.Operation = ButtonOperation.Edit;
            btn.View = actInfo.View;

            actInfo.SetButton(btn);

            // The editor is bound to a new temporary instance of the view's class.
            actInfo.Instance = ms.CreateTmpInstance(cls);
        }

        private void CreateChangeJoinSubmenu(Expand.IWebDesignMenu aParent)
        {
            // The parent item has an empty handler name, which ExecuteCommand skips, so only the
            // four child items run a command.
            Expand.WebDesignerMenuItem itm = aParent.AddItem(Tr.Translate("Change"), "");
            AddChangeJoinSubmenuItem(itm, "LeftJoin", "leftjoin");
            AddChangeJoinSubmenuItem(itm, "RightJoin", "rightjoin");
            AddChangeJoinSubmenuItem(itm, "FullJoin", "fulljoin");
            AddChangeJoinSubmenuItem(itm, "InnerJoin", "innerjoin");
        }

        private void AddChangeJoinSubmenuItem(Expand.IWebDesignMenu aParent, string aText, string usrStr)
        {
            aParent.AddItem(aText, "OnChangeJoin").UserString = usrStr;
        }

        private static AlfaClass GetItemClass(AlfaSqlItem anItem)
        {
            // Walks up the parents until an item has a class. At least one ancestor must have one,
            // or the recursion reaches a null parent and throws.
            if (anItem.Class == null)
            {
                return GetItemClass(anItem.Parent);
            }
            return anItem.Class;
        }

        private static AlfaClass GetClassItemBelongsTo(AlfaSqlItem anItem)
        {
            // Property items always start the search at their parent and ignore their own Class.
            if (anItem.Type == SqlNodeType.Property)
                return GetItemClass(anItem.Parent);
            return anItem.Class == null ? GetItemClass(anItem.Parent) : anItem.Class;
        }

        private void CreateShowPropDataset()
        {
            // An existing dataset object is reused and its Info reset before columns are added, so
            // the presentation object keeps the same dataset instance.
            AlfaDataSet ds = presShowProps.DataSet == null ? new AlfaDataSet() : presShowProps.DataSet;
            // CreateDefaultInfoNoTranslation rebuilds the info from the columns, and the
            // translated captions are set on it afterwards.
            ds.Info = null;

            ds.AddColumn("Class", AlfaValueType.String, false);
            ds.AddColumn("Property", AlfaValueType.String, false);
            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.AddColumn("Alias", AlfaValueType.String, false);
            ds.AddColumn("Function", AlfaValueType.String, false);
            ds.AddColumn("ShowAsIcon", AlfaValueType.Boolean, false);
            ds.CreateDefaultInfoNoTranslation();

            ds.Info.GetColInfo("Class").ShowName = Tr.Translate("Class");
            ds.Info.GetColInfo("Property").ShowName = Tr.Translate("Property");
            ds.Info.GetColInfo("Type").ShowName = Tr.Translate("Type");
            ds.Info.GetColInfo("Alias").ShowName = Tr.Translate("Alias");
            ds.Info.GetColInfo("Function").ShowName = Tr.Translate("Function");
            ds.Info.GetColInfo("ShowAsIcon").ShowName = Tr.Translate("Show as Icon");
            ds.Info.ShowRowNumbers = false;

            presShowProps.DataSet = ds;
        }

        private AlfaDataSetRow AddShowPropDatasetRow(AlfaQueryProperty qp)
        {
            AlfaDataSetRow rez = presShowProps.DataSet.AddEmptyRow();
            SetShowPropDatasetRowFromProp(rez, qp);

            return rez;
        }

        private void SetShowPropDatasetRowFromProp(AlfaDataSetRow aRow, AlfaQueryProperty qp)
        {
            SetPropDatasetRowValue(presShowProps.DataSet, aRow, "Class", qp.GetClassName());
            SetPropDatasetRowValue(presShowProps.DataSet, aRow, "Property", qp.Name);
            SetPropDatasetRowValue(presShowProps.DataSet, aRow, "Type", qp.Type);
            SetPropDatasetRowValue(presShowProps.DataSet, aRow, "Alias", qp.ShowName);
            SetPropDatasetRowValue(presShowProps.DataSet, aRow, "Function", qp.Function);
            // ShowAsIcon is written only for indicator rows. Other rows keep the column default.
            if (qp.Type == AlfaQueryProperty.QueryPropertyIndicator)
                SetPropDatasetRowValue(presShowProps.DataSet, aRow, "ShowAsIcon", qp.ShowAsIcon);
            aRow.Tag = qp;
        }

        private static void SetPropDatasetRowValue(AlfaDataSet ds, AlfaDataSetRow aRow, string aColName, object aValue)
        {
            // Columns are found by name, so the names here must match those added in the
            // Create...Dataset methods; IndexOf gives -1 for a missing name.
            int colInd = ds.Columns.IndexOf(aColName);
            aRow[colInd].Set(aValue);
        }

        private void CreateSortPropDataset()
        {
            AlfaDataSet ds = presSortProps.DataSet == null ? new AlfaDataSet() : presSortProps.DataSet;
            ds.Info = null;

            ds.AddColumn("Class", AlfaValueType.String, false);
            ds.AddColumn("Property", AlfaValueType.String, false);
            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.CreateDefaultInfoNoTranslation();
            ds.Info.GetColInfo("Class").ShowName = Tr.Translate("Class");
            ds.Info.GetColInfo("Property").ShowName = Tr.Translate("Property");
            ds.Info.GetColInfo("Type").ShowName = Tr.Translate("Type");
            ds.Info.ShowRowNumbers = false;

            presSortProps.DataSet = ds;
        }

        private AlfaDataSetRow AddSortPropDatasetRow(AlfaQueryProperty qp)
        {
            AlfaDataSetRow rez = presSortProps.DataSet.AddEmptyRow();
            SetSortPropDatasetRowFromProp(rez, qp);

            return rez;
        }

        private void SetSortPropDatasetRowFromProp(AlfaDataSetRow aRow, AlfaQueryProperty qp)
        {
            SetPropDatasetRowValue(presSortProps.DataSet, aRow, "Class", qp.GetClassName());
            SetPropDatasetRowValue(presSortProps.DataSet, aRow, "Property", qp.Name);
            SetPropDatasetRowValue(presSortProps.DataSet, aRow, "Type", qp.Type);
            aRow.Tag = qp;
        }

        private List<AlfaExplNode> RescanPropExplorer()
        {
            // Breadth-first pass over every node under the top-level nodes. It recomputes HasMenu,
            // reapplies the menu mark and returns the nodes whose HasMenu changed. Example: after
            // NAME is added to the show properties, its node loses the menu and mark and is
            // returned.
            List<AlfaExplNode> rez = new List<AlfaExplNode>();
            if (propExplorer.rootNode.HasSubNodes)
            {
                List<AlfaExplNode> queue = new List<AlfaExplNode>();
                for (int i = 0; i < propExplorer.rootNode.Nodes.Count; i++)
                {
                    _ = propExplorer.rootNode.Nodes[i];
                    queue.Add(propExplorer.rootNode.Nodes[i]);

                }
                while (queue.Count > 0)
                {
                    AlfaExplNode nd = queue[0];
                    queue.RemoveAt(0);

                    // The old flag is kept only to detect a change.
                    bool orgHasMenu = nd.HasMenu;
                    nd.HasMenu = PropNodeHasMenu(nd.Tag);
                    if (orgHasMenu != nd.HasMenu)
                        rez.Add(nd);
                    // The mark is stripped first and then added again if needed, so repeated
                    // rescans never stack prefixes.
                    nd.Text = nd.Text.Replace(menuMark, "");
                    if (nd.HasMenu)
                        nd.Text = menuMark + nd.Text;
                    if (nd.HasSubNodes)
                    {
                        for (int i = 0; i < nd.Nodes.Count; i++)
                        {
                            queue.Add(nd.Nodes[i]);
                        }
                    }
                }
            }
            return rez;
        }

        private void RemoveSortProperty(AlfaQueryProperty qp)
        {
            // Removes the property both from the sort dataset and from the query's sort list,
            // keeping the two in step.
            AlfaDataSetRow row = presSortProps.GetRowByProp(qp);
            presSortProps.DataSet.Rows.Remove(row);
            query.SortProperties.Remove(qp);
        }

        private bool PropNodeHasMenu(object aTag)
        {
            return PropNodeHasAddToShowPropsMenu(aTag) || PropNodeHasAddToQueryTreeMenu(aTag);
        }

        private bool PropNodeHasAddToShowPropsMenu(object aTag)
        {
            // The add item is offered only while the property is not shown, so each property
            // appears at most once in the show list.
            return !presShowProps.HasProp(aTag);
        }

        private bool PropNodeHasAddToQueryTreeMenu(object aTag)
        {
            return false;
        }

        private AlfaExplNode FindPropNodeByQueryProp(AlfaQueryProperty aTag)
        {
            AlfaExplNode rez = null;
            if (propExplorer.rootNode.HasSubNodes)
            {
                List<AlfaExplNode> queue = new List<AlfaExplNode>();
                for (int i = 0; i < propExplorer.rootNode.Nodes.Count; i++)
                {
                    AlfaExplNode nd = propExplorer.rootNode.Nodes[i];
                    queue.Add(propExplorer.rootNode.Nodes[i]);

                }
                while (queue.Count > 0)
                {
                    AlfaExplNode nd = queue[0];
                    queue.RemoveAt(0);
                    // Only query-property tags can match, compared with Equals. Class tags on
                    // top-level nodes are skipped but their children are searched.
                    if ((nd.Tag is AlfaQueryProperty) && nd.Tag.Equals(aTag))
                    {
                        rez = nd;
                        break;
                    }
                    if (nd.HasSubNodes)
                    {
                        for (int i = 0; i < nd.Nodes.Count; i++)
                        {
                            queue.Add(nd.Nodes[i]);
                        }
                    }
                }
            }
            return rez;
        }

        private void RescanShowPropDs()
        {
            bool bShownPropChanged = false;
            bool bSortPropChanged = false;
            // Runs backwards because DeleteShowPropRow removes rows from the same dataset. Rows
            // whose property no longer appears in the rebuilt property tree, for example after a
            // join is deleted, are dropped.
            for (int i = presShowProps.DataSet.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow row = presShowProps.DataSet[i];
                if (FindPropNodeByQueryProp(row.Tag as AlfaQueryProperty) == null)
                {
                    // DeleteShowPropRow is evaluated first, so the || does not skip it once the
                    // flag is already true.
                    bSortPropChanged = DeleteShowPropRow(row) || bSortPropChanged;
                    bShownPropChanged = true;
                }
            }
            if (bShownPropChanged)
                response.UpdateShowDataset = true;
            if (bSortPropChanged)
                response.UpdateSortDataset = true;
        }

        #region Event handlers 

        private void OnAddPropertyToShowProps(PresentationEvent ev)
        {
            // The tag of the selected property-tree node must be an AlfaQueryProperty. Top-level
            // class nodes carry AlfaClass tags and would fail this cast.
            AlfaQueryProperty qEntry = (AlfaQueryProperty)propExplorer.SelectedNode.Tag;

            query.ShowProperties.Add(qEntry);
            AlfaDataSetRow row = AddShowPropDatasetRow(qEntry);
            // Selection is cleared first, so only the new row is selected.
            presShowProps.DataSet.ClearSelect();
            row.IsSelected = true;
            response.UpdateShowDataset = true;
            response.PropNodesToRebuild = RescanPropExplorer();

            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnAddPropertyFromPropTree(PresentationEvent ev)
        {
        }

        private void OnShowPropDelete(PresentationEvent ev)
        {
            // Uses the single selected row; IsButtonEnabled disables Delete when nothing is
            // selected.
            int ind = presShowProps.DataSet.SelectedIndexes[0];
            AlfaDataSetRow row = presShowProps.DataSet[ind];
            bool bSortPropChanged = DeleteShowPropRow(row);
            response.PropNodesToRebuild = RescanPropExplorer();
            response.UpdateShowDataset = true;
            if (bSortPropChanged)
                response.UpdateSortDataset = true;
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private bool DeleteShowPropRow(AlfaDataSetRow aRow)
        {
            bool bRemovedFromSort = false;
            AlfaQueryProperty qp = (AlfaQueryProperty)aRow.Tag;
            // The property leaves the query's show list as well as the dataset.
            query.ShowProperties.Remove(qp);
            // Alias and function are cleared on the shared property object itself, so a later
            // re-add starts without them.
            qp.ShowName = "";
            qp.Function = "";
            presShowProps.DataSet.Rows.Remove(aRow);
            // A property removed from the show list is also removed from the sort list. The return
            // value tells callers to refresh the sort dataset.
            if (presSortProps.HasProp(qp))
            {
                RemoveSortProperty(qp);
                bRemovedFromSort = true;
            }
            return bRemovedFromSort;
        }

        private void OnShowPropMoveUp(PresentationEvent ev)
        {
            // The dataset is reordered first, and the query's show list is then rebuilt from the
            // dataset order so both agree.
            presShowProps.MoveRowUp();
            // Clearing and re-adding keeps the same ShowProperties collection object. The sort
            // handlers instead assign a new array.
            query.ClearShowProperties();
            AlfaQueryPropArray arr = presShowProps.GetAllProps();
            for (int i = 0; i < arr.Count; i++)
                query.ShowProperties.Add(arr[i]);
            response.UpdateShowDataset = true;
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnShowPropMoveDown(PresentationEvent ev)
        {
            presShowProps.MoveRowDown();
            query.ClearShowProperties();
            AlfaQueryPropArray arr = presShowProps.GetAllProps();
            for (int i = 0; i < arr.Count; i++)
                query.ShowProperties.Add(arr[i]);
            response.UpdateShowDataset = true;
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnShowPropEdit(PresentationEvent ev)
        {
            // Two-pass editor on the globals key "aqlpropertyeditor". Both passes read the
            // currently selected show row, so the selection must not change while the editor is
            // open.
            AQLPropertyEditorData dlgData = (AQLPropertyEditorData)globals["aqlpropertyeditor"];
            AlfaDataSetRow row = presShowProps.DataSet[presShowProps.DataSet.SelectedIndexes[0]];
            AlfaQueryProperty qp = (row.Tag as AlfaQueryProperty);

            if (dlgData == null)
            {
                dlgData = ShowPropEditor(ev, qp);
                ev.XmlAttributes[EventXmlAttributeName] = "OnShowPropEdit";
            }
            else
            {
                globals["aqlpropertyeditor"] = null;
                if (dlgData.DialogResult)
                {
                    // Nothing is written unless alias, function or the icon flag actually changed.
                    if ((qp.ShowName != dlgData.Alias) || (qp.Function != dlgData.Function) || (qp.ShowAsIcon != dlgData.ShowAsIcon))
                    {
                        // The sort row is looked up before the property changes, then refreshed
                        // with the new values if the property is also sorted.
                        AlfaDataSetRow sortRow = presSortProps.GetRowByProp(qp);

                        qp.ShowName = dlgData.Alias;
                        qp.Function = dlgData.Function;
                        qp.ShowAsIcon = dlgData.ShowAsIcon;
                        SetShowPropDatasetRowFromProp(row, qp);
                        response.UpdateShowDataset = true;

                        if (sortRow != null)
                        {
                            SetSortPropDatasetRowFromProp(sortRow, qp);
                            response.UpdateSortDataset = true;
                        }
                    }
                }
                // Set in the second pass even when the dialog was cancelled, so the client always
                // gets a response.
                ev.Type = PresentationEventType.AQLBulder_Cmd;
            }
        }

        private void OnShowPropAddToSort(PresentationEvent ev)
        {
            // IsButtonEnabled keeps this command unavailable when the property is already sorted.
            AlfaQueryProperty qp = presShowProps.DataSet[presShowProps.DataSet.SelectedIndexes[0]].Tag as AlfaQueryProperty;

            query.SortProperties.Add(qp);
            AlfaDataSetRow row = AddSortPropDatasetRow(qp);
            presSortProps.DataSet.ClearSelect();
            row.IsSelected = true;
            response.UpdateShowDataset = true;
            response.UpdateSortDataset = true;

            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnSortPropDelete(PresentationEvent ev)
        {
            int ind = presSortProps.DataSet.SelectedIndexes[0];
            AlfaQueryProperty qp = (AlfaQueryProperty)presSortProps.DataSet[ind].Tag;
            RemoveSortProperty(qp);
            response.UpdateShowDataset = true;
            response.UpdateSortDataset = true;

            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnSortPropMoveUp(PresentationEvent ev)
        {
            presSortProps.MoveRowUp();
            // The sort list is replaced by the dataset's order, keeping query and grid in step.
            query.SortProperties = presSortProps.GetAllProps();
            response.UpdateSortDataset = true;
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnSortPropMoveDown(PresentationEvent ev)
        {
            presSortProps.MoveRowDown();
            query.SortProperties = presSortProps.GetAllProps();
            response.UpdateSortDataset = true;
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }


        private void OnDeleteSqlTreeItem(PresentationEvent ev)
        {
            // The item to delete is whatever node is selected in the query tree.
            AlfaSqlItem qItem = (AlfaSqlItem)queryExplorer.SelectedNode.Tag;
            AlfaSqlItem parent = qItem.Parent;
            bool deleteProps = false;

            switch (qItem.Type)
            {
                case SqlNodeType.From:
                    // Deleting FROM removes every alias except the one keyed by the parent's name,
                    // the search-root class. Iterating backwards keeps RemoveAt from shifting
                    // entries still to be checked.
                    for (int index = query.ClassAliasList.Count - 1; index >= 0; index--)
                    {
                        if ((string)query.ClassAliasList.GetKey(index) != parent.Name)
                            query.ClassAliasList.RemoveAt(index);
                    }
                    deleteProps = true;
                    break;
                case SqlNodeType.InnerJoin:
                case SqlNodeType.LeftJoin:
                case SqlNodeType.RightJoin:
                case SqlNodeType.FullJoin:
                    for (int index = 0; index < query.ClassAliasList.Count; index++)
                    {
                        // Deleting a join removes the alias registered under the join's name by
                        // AddJoinToFrom.
                        if ((string)query.ClassAliasList.GetKey(index) == qItem.Name)
                            query.ClassAliasList.RemoveAt(index);
                    }
                    deleteProps = true;
                    break;
            }
            // The item is detached from its parent, and the parent is selected after the rebuild.
            parent.Children.Remove(qItem);
            RescanQuery(query);
            toSelect = parent;
            RescanQuery(query);
            BuildQueryExplorer();
            AlfaExplNode nd = GetQueryExplorerNodeByItem(parent);
            response.QueryNodesToRebuild.Add(nd);
            // Removing FROM or a join can remove classes, so the property tree is rebuilt and show
            // rows whose properties disappeared are dropped.
            if (deleteProps)
            {
                BuildPropsExplorer();
                response.UpdatePropTree = true;
                RescanShowPropDs();
            }
            ev.Type = PresentationEventType.AQLBulder_Cmd;
        }

        private void OnCondition(PresentationEvent ev)
        {
            bool isItemChanged = false;
            AlfaExplNode queryNode = queryExplorer.SelectedNode;
            AlfaSqlItem propItem = (AlfaSqlItem)queryNode.Tag;
            // Two-pass value dialog on the globals key "aqlinputvaluedialog". The operator is
            // taken from the menu in the first pass and kept in dlgData["cond"].
            AQLInputValueDialogData dlgData = (AQLInputValueDialogData)Globals["aqlinputvaluedialog"];
            if (dlgData == null)
            {
                string newOper = GetCommandUserString(ev);
                // The operator is written to the item at once, before any dialog, so it is set
                // even if the value dialog is later cancelled.
                propItem.Operator = newOper;
                // Null tests need no value, so the value list is emptied and the change applied
                // without opening a dialog.
                if (newOper.Equals("IS NULL") || newOper.Equals("IS NOT NULL"))
                {
                    propItem.Value.Set(new AlfaStrArray());
                    isItemChanged = true;
                }
                else
                {
                    string val = "";
                    if (newOper.Equals(propItem.Operator))
                    {
                        // IN/NOT IN keep one value holding the whole list. A ":" parameter is
                        // shown as it is; otherwise "'a','b'" is split on commas and shown as "a
                        // b".
                        if (newOper.Equals("IN") || newOper.Equals("NOT IN"))
                        {
                            if (propItem.Value.Values.Count == 1)
                            {
                                if (propItem.Value.Values[0].StartsWith(":"))
                                {
                                    val = propItem.Value.Values[0];
                                }
                                else
                                {
                                    AlfaStrArray arr = new AlfaStrArray(propItem.Value.Values[0], ',');
                                    for (int i = 0; i < arr.Count; i++)
                                    {
                                        if (val != "") val += " ";
                                        val += arr[i].Trim(new char[] { '\'' });
                                    }
                                }
                            }
                        }
                        else
                            val = StripSingleQuotes(propItem.Value.Values).ToString(" ");
                    }
                    // A leading ":" marks a parameter. It is removed for display and the parameter
                    // box is ticked instead.
                    bool bIsParam = false;
                    if (val.StartsWith(":"))
                    {
                        val = val.Substring(1);
                        bIsParam = true;
                    }
                    else
                        bIsParam = false;

                    // The input dialog is opened through ShowInputValueDialog. The "cond" entry
                    // set just below tells the second pass which operator to parse for.
                    dlgData = ShowInputValueDialog(query, ev, val, bIsParam, newOper);
                    Globals["aqlinputvaluedialog"] = dlgData;
                    dlgData["cond"] = newOper;
                }
            }
            else
            {
                // Second pass. The global is cleared first, and changes are applied only when the
                // dialog was accepted.
                Globals["aqlinputvaluedialog"] = null;
                if (dlgData.DialogResult)
                {
                    string cond = (string)dlgData["cond"];
                    isItemChanged = true;
                    AlfaStrArray vals = new AlfaStrArray();
                    string inVal = dlgData.InputValue;
                    bool bDlgAsParameter = dlgData.AsParameter;
                    // BETWEEN and IN split the input on spaces. For a non-parameter IN, "a b" is
                    // first joined into the single value "'a','b'". Other operators keep the whole
                    // input as one value.
                    switch (cond)
                    {
                        case "BETWEEN":
                        case "NOT BETWEEN":
                            vals = new AlfaStrArray(inVal, ' ');
                            break;
                        case "IN":
                        case "NOT IN":
                            // IN and NOT IN split the typed text on spaces, the same as BETWEEN.
                            vals = new AlfaStrArray(inVal, ' ');
                            if (!bDlgAsParameter)
                            {
                                string ivl = "";
                                for (int i = 0; i < vals.Count; i++)
                                {
                                    if (ivl != "") ivl += ",";
                                    ivl = ivl + "'" + vals[i] + "'";
                                }
                                vals.Clear();
                                vals.Add(ivl);
                                propItem.Value.Set(vals);
                            }
                            break;
                        default:
                            vals = new AlfaStrArray(inVal);
                            break;
                    }
                    // Parameters get ":" put in front of each value. Example: input "p1" with the
                    // parameter box ticked becomes ":p1".
                    if (bDlgAsParameter)
                    {
                        for (int i = 0; i < vals.Count; i++)
                            vals[i] = ":" + vals[i];
                        propItem.Value.Set(vals);

                    }
                    else
                    {
                        // Without a parameter, Boolean and numeric property values are stored
                        // bare, and all other types are quoted through AddSingleQuotes.
                        switch (propItem.Property.Type)
                        {
                            case AlfaValueType.Boolean:
                            case AlfaValueType.Numeric:
                            case AlfaValueType.Decimal:
                            case AlfaValueType.Integer:
                                propItem.Value.Set(vals);
                                break;
                            default:
                                propItem.Value.Set(AddSingleQuotes(vals));
                                break;
                        }
                    }
                }
            }
            if (isItemChanged)
            {
                RescanQuery(query);
                BuildQueryExplorer();
                queryNode = GetQueryExplorerNodeByItem(propItem);
                response.QueryNodesToRebuild.Add(queryNode);
                ev.Type = PresentationEventType.AQLBulder_Cmd;
            }
        }

        #endregion

        public static bool CheckValidSqlName(string aName)
        {
            // Valid names start with a letter followed only by letters, digits or underscores.
            // Examples: "A_1" passes, "1A" and "A-B" fail, and an empty string fails.
            // char.IsLetter accepts any Unicode letter.
            if (aName.Length == 0)
                return false;
            if (!char.IsLetter(aName[0]))
                return false;
            for (int i = 1; i < aName.Length; i++)
            {
                if (!char.IsLetter(aName[i]) && !char.IsDigit(aName[i]) && aName[i] != '_')
                    return false;
            }
            return true;
        }

        private static AlfaStrArray StripSingleQuotes(AlfaStrArray anArray)
        {
            AlfaStrArray rez = new AlfaStrArray();
            for (int i = 0; i < anArray.Count; i++)
            {
                string s = anArray[i];
                // Removes one pair of surrounding single quotes, for example "'abc'" becomes
                // "abc". Elements must be non-empty, because s[0] is read first.
                if ((s[0] == '\'') && (s[s.Length - 1] == '\''))
                    s = s.Substring(1, s.Length - 2);
                rez.Add(s);
            }
            return rez;
        }

        private static AlfaStrArray AddSingleQuotes(AlfaStrArray anArray)
        {
            AlfaStrArray rez = new AlfaStrArray();
            for (int i = 0; i < anArray.Count; i++)
            {
                string s = anArray[i];
                // SYSDATE, compared without regard to case, stays unquoted. Every other value is
                // wrapped, for example abc becomes 'abc'.
                if (anArray[i].ToUpperInvariant() != "SYSDATE")
                    s = "'" + s + "'";
                rez.Add(s);
            }
            return rez;
        }

        public class AQLPropertyEditorData : SystemDialogData
        {
            /// <summary>
            /// This key, like the other GlobVarTag constants, matches the literal string used by
            /// the handlers, so the two must change together.
            /// </summary>
            public const string GlobVarTag = "aqlpropertyeditor";

            public enum ShowIndicatorValueAs
            {
                Icon = 0,
                Text = 1
            }

            private string alias = "";
            private bool bShowAsIcon = true;
            private AlfaDataSet functionsDs;
            private AlfaQueryProperty qp;

            public AQLPropertyEditorData(string dlgCaption, AlfaQueryProperty aProp) : base(dlgCaption)
            {
                qp = aProp;
                bShowAsIcon = qp.ShowAsIcon;
                alias = qp.ShowName;
                string func = qp.Function;

                // Function rows are fixed: none, MIN, MAX, SUM, AVG and COUNT. The row equal to
                // the property's current function is preselected. An unlisted function selects no
                // row, so Function then reads as "".
                functionsDs = new AlfaDataSet("Function");
                CreateDsRow("", func);
                CreateDsRow("MIN", func);
                CreateDsRow("MAX", func);
                CreateDsRow("SUM", func);
                CreateDsRow("AVG", func);
                CreateDsRow("COUNT", func);
            }

            public AlfaQueryProperty QueryProp
            {
                get { return qp; }
            }

            public string Alias
            {
                get { return alias; }
                set { alias = value; }
            }

            public string Function
            {
                get
                {
                    string rez = "";
                    // Returns the tag of the first selected row, or "" when nothing is selected.
                    if (functionsDs.SelectedIndexes.Count > 0)
                        rez = (string)functionsDs[functionsDs.SelectedIndexes[0]].Tag;

                    return rez;
                }
            }

            public AlfaDataSet FunctionsDs
            {
                get { return functionsDs; }
            }

            public bool ShowAsIcon
            {
                get
                {
                    return bShowAsIcon;
                }
                set
                {
                    bShowAsIcon = value;
                }
            }

            /// <summary>
            /// The Tag keeps the function name used by the Function getter, apart from the
            /// displayed value.
            /// </summary>
            private void CreateDsRow(string aFuncName, string aSelected)
            {
                AlfaDataSetRow row = functionsDs.AddEmptyRow();
                row.Values[0].Set(aFuncName);
                row.Tag = aFuncName;
                row.IsSelected = aFuncName == aSelected;
            }
        }

        public class AQLClassAliasDialogData : SystemDialogData
        {
            public const string GlobVarTag = "aqlclassaliasdlg";

            private string alias = "";
            private string className = "";
            private AlfaSqlQuery query;

            /// <summary>
            /// Carries the query together with the current alias and class name used to prefill the
            /// alias dialog. OnAddAlias reads only Alias back.
            /// </summary>
            public AQLClassAliasDialogData(AlfaSqlQuery aQuery, string dlgCaption, string anAlias, string aClassName) : base(dlgCaption)
            {
                query = aQuery;
                alias = anAlias;
                className = aClassName;
            }

            public AlfaSqlQuery Query
            {
                get { return query; }
            }

            public string Alias
            {
                get { return alias; }
                set { alias = value; }
            }

            public string ClassName
            {
                get { return className; }
                set { className = value; }
            }
        }



        public class AQLInputValueDialogData : SystemDialogData
        {
            public const string GlobVarTag = "aqlinputvaluedialog";

            private bool bAsParameter = false;

            private string inputValue = "";

            /// <summary>
            /// Holds the prefilled value text and the parameter flag. OnCondition also stores the
            /// operator through the base indexer under "cond".
            /// </summary>
            public AQLInputValueDialogData(string dlgCaption, string aValue, bool bParam) : base(dlgCaption)
            {
                inputValue = aValue;
                bAsParameter = bParam;
            }

            public string InputValue
            {
                get { return inputValue; }
                set { inputValue = value; }
            }

            public bool AsParameter
            {
                get { return bAsParameter; }
                set { bAsParameter = value; }
            }
        }
    }
}
