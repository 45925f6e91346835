/*
 * Defines the designer nodes for guide pages and guide views, plus list types that look them up by
 * name. GPStartPageBase holds what both share: a name that is unique among project.GetAllPages(),
 * a help index, a top menu and a search field, all written and read as XML attributes and child
 * elements. Each subclass override calls the base first and then adds its own attributes and
 * children. The Pasting flag changes loading so that a pasted node gets a new id and a "Copy (n)
 * of" name. GPStartPage also gathers application links from its top menu, navigator items and
 * nested topics.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Collections.Specialized;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Base class for GPStartPage and GPStartView
	/// </summary>
	public abstract class GPStartPageBase : GPDesignerNode, IGPCustomPasteNode
	{
	#region fields

		protected GPTopMenu topMenu;

		/// <summary>
		/// Set by callers around a paste load; while true, the Name setter renames instead of
		/// keeping the incoming value, and ReadXmlAttributes assigns a fresh id.
		/// </summary>
		protected bool bPasting		= false;
		protected GPSearch searchField;

	#endregion

	#region nested max name

		/// <summary>
		/// Read from the base constructor through GetInitialName, before any derived constructor
		/// body runs, so an override must not depend on derived instance fields.
		/// </summary>
		public abstract string InitialNamePrefix
		{
			get;
		}
	#endregion

	#region constructor

		public GPStartPageBase(GPProject aProject)
			: base(aProject)
		{
			// Picks a default like "Guide Page 3" before this node is added to any project list,
			// so the uniqueness scan does not see this node itself.
			name = GetInitialName();
			topMenu = new GPTopMenu(this);
			searchField = new GPSearch(this);
		}
	#endregion

	#region public methods

		protected string name = "";

		protected string automatedHelpIndex = "";
		
	#region properties
		public string AutomatedHelpIndex
		{
			get { return automatedHelpIndex; }
			set { automatedHelpIndex = value; }
		}

		/// <summary>
		/// Passes the stored index through two conversions in order: first as a possible user
		/// custom help link turned into a URL, then through AutomatedHelp to get the help file.
		/// </summary>
		public string GetAutomatedHelpFile(AlfaModelSource ms)
		{
			string automatedHelpFile = automatedHelpIndex;

			// check if it's an automated help link
			automatedHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpFile);

			automatedHelpFile = AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
			return automatedHelpFile;
		}
		public bool Pasting
		{
			get { return bPasting; }
			set { bPasting = value; }
		}

		public override string ToString()
		{
			return name;
		}

		public override string DisplayName
		{
			get { return name; }
		}

		public string Name
		{
			get { return name; }
			set
			{
				// Setting a name that another page or view already has throws
				// AlfaSolutionException, while re-assigning this node's own name is allowed.
				// Example: renaming to "Guide View 1" fails if a view of that name exists, even
				// though the prefixes differ.
				string newName = value;

				// When pasting, the incoming name is replaced by a free "Copy (n) of" form, so the
				// duplicate check below does not reject a pasted page. The error message still
				// quotes the original value.
				if (bPasting)
					newName = GetPasteName(newName);

				// check if page name already exists
				List<GPStartPageBase> allPages = project.GetAllPages();
				for (int i=0; i<allPages.Count; i++)
				{
					GPStartPageBase tmpPage = allPages[i];
					if (tmpPage != this && tmpPage.Name == newName)
						throw new QuanoLix.AlfaSolutionException
                            (String.Format(Tr.Translate("A page with the name {0} already exists in the project."), value));
				}

				name = newName;
			}
		}


		public GPTopMenu TopMenu
		{
			get { return topMenu; }
			set { topMenu = value; }
		}

		public GPSearch SearchField
		{
			get { return searchField; }
			set { searchField = value; }
		}
		
		/// <summary>
		/// Starts true and turns false only once ReadXmlAttributes runs, so it tells whether this
		/// node was loaded from XML.
		/// </summary>
		private bool bEmpty = true;
		public bool Empty
		{
			get { return bEmpty; }
		}
		
		#endregion

		/// <summary>
		/// Tries n = 1, 2, ... until no other page uses "Copy (n) of" plus the given name. Example:
		/// pasting "Guide Page 1" when "Copy (1) of Guide Page 1" exists gives "Copy (2) of Guide
		/// Page 1". An existing prefix is not stripped, so pasting "Copy (1) of X" gives "Copy (1)
		/// of Copy (1) of X".
		/// </summary>
		string    GetPasteName(string aNewName)
		{
			int copyNum			= 1;
			string newCopyName	= "";

			while (true)
			{
				// Invariant culture keeps the number in plain ASCII digits whatever the current
				// culture is.
				newCopyName = "Copy (" + copyNum.ToString(CultureInfo.InvariantCulture) + ") of " + aNewName;
				
				bool bFound	= false;
				// check if new name already exists in the project
				List<GPStartPageBase> allPages = project.GetAllPages();
				for (int i = 0; i < allPages.Count; ++i)
				{
					GPStartPageBase tmpPage = allPages[i];
					if (tmpPage != this && tmpPage.Name == newCopyName)
					{
						bFound	= true;
						break;
					}
				}
				if (!bFound)
					break;

				++copyNum;
			}

			return newCopyName;
		}

		/// <summary>
		/// Counts up from 1 and returns the first "&lt;prefix&gt; N" that no other page or view
		/// uses. Example: if "Guide Page 1" and "Guide Page 2" exist, it returns "Guide Page 3".
		/// Gaps are reused, so deleting "Guide Page 1" makes 1 free again.
		/// </summary>
		protected virtual string GetInitialName()
		{
			string newName = "";
			int maxInc = 1;
			string namePrefix = InitialNamePrefix + " ";
			while (true)
			{
				newName = namePrefix + maxInc;

				bool bFound = false;
				// check if new name already exists in the project
				List<GPStartPageBase> allPages = project.GetAllPages();
				for (int i=0; i<allPages.Count; i++)
				{
					GPStartPageBase tmpPage = allPages[i];
					// Reads the field directly rather than the Name property; both return the same
					// value.
					if (tmpPage != this && tmpPage.name == newName)
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
					break;

				maxInc++;
			} 

			return newName;
		}

	#endregion

		#region Internal methods

	#region Xml methods

		protected override	void WriteStartElement(AlfaXmlWriter xmlWriter)
		{
			base.WriteStartElement(xmlWriter);

			xmlWriter.WriteAttributeString("name", name);
			xmlWriter.WriteAttributeString("automatedHelpIndex", automatedHelpIndex);
		}

		protected override	void WriteXmlContent(AlfaXmlWriter xmlWriter)
		{
			// The top menu is written before the search field; subclasses append their children
			// after these.
			topMenu.WriteXml(xmlWriter);
			searchField.WriteXml(xmlWriter);
		}


		protected override void ReadXmlAttributes(XmlTextReader xmlReader)
		{
			// Cleared first, so Empty reports false even if a later read step throws.
			bEmpty	= false;
			base.ReadXmlAttributes(xmlReader);
            
			// The new id must be set before anything derives names from it, such as GPStartView's
			// view definition name when its contents are read.
			if (Pasting)
				id = AlfaGuid.New();
			// Assigned through the property so the paste renaming and the duplicate-name check
			// apply. A non-paste load of a name already used by another page throws.
			this.Name = GetXmlAttributeString(xmlReader, "name");
			automatedHelpIndex	= GetXmlAttributeString(xmlReader, "automatedHelpIndex");
		}


	#endregion 

		#endregion

	}
	
	public class GPStartViewArray : List<GPStartView>
	{
		/// <summary>
		/// Returns the first view with that exact, case-sensitive name, or null if none matches.
		/// </summary>
		public GPStartView FindByName(string aName)
		{
            return base.Find(x => x.Name == aName); 
		}
	}
	
	public class GPStartView : GPStartPageBase, IGPCustomPasteNode
	{
        public const string RuntimeViewId = "GP_START_VIEW";

    #region Nested CreateObject button constants
        /// <summary>
        /// Keeps state for the create-instance button in two places: a link definition stored in a
        /// button's UserData, and a reference object kept in the global variables under a private
        /// key.
        /// </summary>
        public class CreateObjectConstants
        {
            internal class ReferenceObject
            {
                private bool bRelevant = true;
                private AlfaReference reference = AlfaReference.Empty;

                internal ReferenceObject(AlfaReference aRef)
                {
                    reference = aRef;
                }

                internal AlfaReference Reference
                {
                    get { return reference; }
                }

                internal bool Relevant
                {
                    get { return bRelevant; }
                    set { bRelevant = value; }
                }
            }

            public const string CreateInstanceButtonName = "GV_CREATE_INSTANCE";
            private const string ReferenceObjectGlobalsKey = "GV_GLOBALS_KEY";
            private const string LinkDefButtonUserDataKey = "GV_LINKDEF_BUTTON_KEY";

            public static bool HasLinkDefInButton(AlfaButton aBtn)
            {
                // True when any object, not only a GuideViewLinkDef, is stored under the key.
                return aBtn.UserData[LinkDefButtonUserDataKey] != null;
            }

            public static GuideViewLinkDef GetLinkDefFromButton(AlfaButton aBtn)
            {
                return (GuideViewLinkDef)aBtn.UserData[LinkDefButtonUserDataKey];
            }

            public static void PutLinkDefIntoButton(AlfaButton aBtn, GuideViewLinkDef linkDef)
            {
                aBtn.UserData[LinkDefButtonUserDataKey] = linkDef;
            }

            /// <summary>
            /// Returns AlfaReference.Empty when nothing is stored or the stored object is of
            /// another type.
            /// </summary>
            public static AlfaReference GetReference(AlfaGlobalVars globVars)
            {
                AlfaReference result = AlfaReference.Empty;

                ReferenceObject refObj = GetReferenceObject(globVars);
                if (refObj != null)
                    result = refObj.Reference;

                return result;
            }

            private static ReferenceObject GetReferenceObject(AlfaGlobalVars globVars)
            {
                ReferenceObject result = null;

                Object o = globVars[ReferenceObjectGlobalsKey];
                if (o != null)
                    result = o as ReferenceObject;

                return result;
            }

            /// <summary>
            /// Replaces any earlier reference and starts it as Relevant, so it survives the next
            /// CheckReference call.
            /// </summary>
            public static void SetReference(AlfaReference aRef, AlfaGlobalVars globVars)
            {
                ReferenceObject refObj = new ReferenceObject(aRef);
                globVars[ReferenceObjectGlobalsKey] = refObj;
            }

            /// <summary>
            /// Gives a stored reference a lifetime of one extra check. Example: after SetReference,
            /// the first CheckReference flips Relevant to false and keeps the entry, and the second
            /// removes it, after which GetReference returns Empty. With nothing stored it does
            /// nothing.
            /// </summary>
            public static void CheckReference(AlfaGlobalVars globVars)
            {
                ReferenceObject refObj = GetReferenceObject(globVars);
                if (refObj != null)
                {
                    if (refObj.Relevant)
                    {
                        refObj.Relevant = false;
                        return;
                    }
                    globVars.Remove(ReferenceObjectGlobalsKey);
                }
            }
        }
        #endregion

        private AlfaViewDef		viewDef;
		private IDisposable		view;

		/// <summary>
		/// Defaults to true and keeps that value when the FixedWidth attribute cannot be parsed on
		/// load.
		/// </summary>
		private	bool			bFixedWidth	= true;

	#region constructor
		public GPStartView(GPProject aProject) : base(aProject)
		{
			// The view definition points back to this node through OwnerTag and is named from this
			// node's id.
			viewDef						= new AlfaViewDef();
			viewDef.DesignType			= AlfaViewDef.DesignTypes.GuidePageView;
            viewDef.OwnerTag		    = this;
			viewDef.Name				= GetViewDefName();

			// Registers itself in the project's view list on construction; Remove takes it out
			// again.
			project.StartViews.Add(this);
		}

		string GetViewDefName()
		{
			return "guideView_" + id;
		}

	#endregion

	#region public methods

	#region nested max name

		public override GPDesignerNodeType Type
		{
			get { return GPDesignerNodeType.GuideView; }
		}

		public override string InitialNamePrefix
		{
			get { return "Guide View"; }
		}

	#endregion

	#region Public properties

		public AlfaViewDef ViewDef
		{
			get { return viewDef; }
			set 
			{ 
				viewDef = value;
			}
		}

		public string Caption
		{
			get { return viewDef.Caption; }
			set { viewDef.Caption = value; }
		}
		
		public IDisposable View
		{
			get { return view; }
			set { view = value; }
		}
		
		public bool FixedWidth
		{
			get { return bFixedWidth; }
			set { bFixedWidth = value; }
		}

		#endregion
		#endregion

		#region Internal methods

	#region Xml methods

		protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
		{
			base.WriteStartElement(xmlWriter);

			// XmlConvert writes the lowercase XML boolean form ("true"/"false") that
			// ReadXmlAttributes parses back.
			xmlWriter.WriteAttributeString("FixedWidth", XmlConvert.ToString(bFixedWidth));
		}

		protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
		{
			base.WriteXmlContent(xmlWriter);

			viewDef.WriteXml(xmlWriter);
		}


		protected override void ReadXmlAttributes(XmlTextReader xmlReader)
		{
			base.ReadXmlAttributes(xmlReader);

            // XmlConvert.ToBoolean throws on any value that is not an XML boolean; the exception
            // is only logged, so loading goes on with the current value.
            try
            {
                bFixedWidth = XmlConvert.ToBoolean(GetXmlAttributeString(xmlReader, "FixedWidth"));
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
		}

		public override void ReadXmlContents(XmlTextReader xmlReader)
		{
			base.ReadXmlContents(xmlReader);
			// An empty element has no children, and reading further would move past it.
			if (!xmlReader.IsEmptyElement)
			{
				while (xmlReader.Read() == true) 
				{
					if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
					{
						if (xmlReader.Name == "AlfaView")
						{
							viewDef.ReadXml(xmlReader); 
							// The name is reset after reading so it follows this node's id,
							// including a fresh id given during a paste, rather than the name
							// stored in the XML.
							this.viewDef.Name = this.GetViewDefName();
							continue;
						}
						// Only top menu and search children are handled here; other element types
						// are passed over.
						switch(GetNodeTypeFromString(xmlReader.Name))
						{
							case GPDesignerNodeType.TopMenu:
								topMenu	= new GPTopMenu(this);
								topMenu.ReadXml(xmlReader); 
								break;
							case GPDesignerNodeType.Search:
								searchField = new GPSearch(this);
								searchField.ReadXml(xmlReader);
								break;
						}
					
					}
					else if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement)
						break;
				}
			}
		}
		
		/// <summary>
		/// The base removal runs first, then the view leaves the project's view list.
		/// </summary>
		public override void Remove()
		{
			base.Remove();
			project.StartViews.Remove(this);
		}
		public List <GuideViewLinkDef> GetAllViewLinkDefs()
		{
			// A null view definition gives a new empty list instead of null, so callers can
			// iterate without checking.
			if (viewDef == null)
				return new List<GuideViewLinkDef >();
			else
				return viewDef.GetAllViewLinkDefs(); 
		}
#endregion 

		#endregion

	}
	
	public class GPStartPageArray : List<GPStartPage>
	{
		/// <summary>
		/// Returns the first page with that exact name, or null.
		/// </summary>
		public GPStartPage FindByName(string aName)
		{
            return base.Find(x => x.Name == aName);
		}
	}
	
	/// <summary>
	/// A GPStartPage build the Guide page 
	/// </summary>
	public class GPStartPage : GPStartPageBase, IGPCustomPasteNode, IGPCanGetPage
	{
		private string assemblyName		= "";
		private string assemblyClass	= "";

		private bool bMenuOnly;
		private GPWelcomePane welcomePane;
		private GPNavigator navigator;

		public const int TopMenuHeight = 37;
		public const int WelcomePaheHeight = 88;
		
		private string sourceStartPageId= "";
		/// <summary>
		/// Exposed read-only; callers fill it and read it through the collection itself.
		/// </summary>
		private NameValueCollection navItemsIdsHash= new NameValueCollection();

		public GPStartPage(GPProject aProject) : base(aProject)
		{
			// Registers the page in the project's page list; the welcome pane and navigator are
			// created after that.
			project.StartPages.Add(this);
			welcomePane		= new GPWelcomePane(this);
			navigator		= new GPNavigator(this);
		}

		/// <summary>
		/// Replaces the current top menu with a new empty one and returns it. The old menu is
		/// dropped, not copied.
		/// </summary>
		public GPTopMenu CreateTopMenu()
		{
			topMenu			= new GPTopMenu(this);
			return topMenu;
		}

	#region public methods

	#region nested max name

		public override GPDesignerNodeType Type
		{
			get { return GPDesignerNodeType.StartPage; }
		}

		public override string InitialNamePrefix
		{
			get { return "Guide Page"; }
		}

	#endregion

		#region Public properties

		public string GPAssemblyName
		{
			get { return assemblyName; }
			set { assemblyName = value; }
		}

		public string GPAssemblyClass
		{
			get { return assemblyClass; }
			set { assemblyClass = value; }
		}

		public bool MenuOnly
		{
			get { return bMenuOnly; }
			set { bMenuOnly = value; }
		}
		

		public GPWelcomePane WelcomePane
		{
			get { return welcomePane; }
			set { welcomePane = value; }
		}

		public GPNavigator Navigator
		{
			get { return navigator; }
			set { navigator = value; }
		}

		public NameValueCollection NavItemsIdsHash
		{
			get { return navItemsIdsHash; }
		}
		#endregion

		public override void Remove()
		{
			// Navigator items are cleared before the page leaves the project's page list.
			base.Remove();
			navigator.ClearItems();
			project.StartPages.Remove(this);
		}
		/// <summary>
		/// Moves the page and then each owned child (search, welcome pane, top menu, navigator) to
		/// the new project, so none keeps pointing at the old one.
		/// </summary>
		public override void ChangeParentProject(GPProject aNewProject)
		{
			base.ChangeParentProject(aNewProject);

			searchField.ChangeParentProject(aNewProject);
			welcomePane.ChangeParentProject(aNewProject);
			topMenu.ChangeParentProject(aNewProject);
			navigator.ChangeParentProject(aNewProject);
		}
		#endregion

		#region Internal methods

	#region Xml methods

		protected override	void WriteStartElement(AlfaXmlWriter xmlWriter)
		{
			base.WriteStartElement(xmlWriter);
			
			xmlWriter.WriteAttributeString("assemblyName", assemblyName);
			xmlWriter.WriteAttributeString("assemblyClass", assemblyClass);
		}

		protected override	void WriteXmlContent(AlfaXmlWriter xmlWriter)
		{
			base.WriteXmlContent(xmlWriter);
			// When the project asks for the top menu only, the welcome pane and navigator are left
			// out; the base still writes the top menu and search field.
			if (!project.WriteOnlyTopMenu)
			{
				welcomePane.WriteXml(xmlWriter);
			
				navigator.WriteXml(xmlWriter);
			}
		}


		protected override void ReadXmlAttributes(XmlTextReader xmlReader)
		{
			base.ReadXmlAttributes(xmlReader);
			assemblyName	= GetXmlAttributeString(xmlReader, "assemblyName");
			assemblyClass	= GetXmlAttributeString(xmlReader, "assemblyClass");
		}

		public override void ReadXmlContents(XmlTextReader xmlReader)
		{
			base.ReadXmlContents(xmlReader);

			// The page becomes the project's current page before any child is read, so it is
			// already set while the children load.
			project.CurrentPage = this;

            if (!xmlReader.IsEmptyElement)
            {
                while (xmlReader.Read() == true)
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (GetNodeTypeFromString(xmlReader.Name))
                        {
                            case GPDesignerNodeType.TopMenu:
                                topMenu = new GPTopMenu(this);
                                topMenu.ReadXml(xmlReader);
                                break;
                            case GPDesignerNodeType.WelcomePane:
                                welcomePane = new GPWelcomePane(this);
                                welcomePane.ReadXml(xmlReader);
                                break;
                            case GPDesignerNodeType.Navigator:
                                navigator = new GPNavigator(this);
                                // The paste state and source page id are handed to the navigator
                                // only for its own read and reset right after, so later reads of
                                // the navigator do not see them.
                                navigator.Pasting = Pasting;
                                navigator.SourceStartPageId = sourceStartPageId;
                                navigator.ReadXml(xmlReader);
                                navigator.Pasting = false;
                                navigator.SourceStartPageId = "";
                                break;
                            case GPDesignerNodeType.Search:
                                searchField = new GPSearch(this);
                                searchField.ReadXml(xmlReader);
                                break;
                        }
                    }
					else if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement)
						break;
				}
			}
		}
		#endregion 

		#region IGPCanGetPage Members

		public GPStartPage GetStartPage()
		{
			return this;
		}
		#endregion
		#endregion

		public string SourceStartPageId
		{
			get{return sourceStartPageId;}
			set{sourceStartPageId = value;}
		}

		public void RecreateTopMenuItemsIds()
		{
			// Calls RecreateId on each direct item of the top menu.
			for (int i=0;i<topMenu.Items.Count;i++)
			{
				topMenu.Items[i].RecreateId();
			}
		}

		/// <summary>
		/// Walks the tree breadth first, using a list as a queue (take index 0, append children).
		/// All top menu links, at every depth, come before navigator links. Links reached twice are
		/// added twice, since nothing removes duplicates.
		/// </summary>
		public List<GPAppLink> GetAllAppLinks()
		{
			List<GPAppLink> linkArray = new List<GPAppLink>();

			// let's get all the link related to the application

			//get top menu links/submenu links
			GPTopMenuItemArray topMenuItemsTemp = new GPTopMenuItemArray();
			for (int i=0;i<topMenu.Items.Count;i++)
				topMenuItemsTemp.Add(topMenu.Items[i]);

			while (topMenuItemsTemp.Count > 0)
			{
				GPTopMenuItem tmpItem = topMenuItemsTemp[0];
				topMenuItemsTemp.RemoveAt(0);
				// Items whose Link is not a GPAppLink are skipped, but their sub items are still
				// queued.
				if (tmpItem.Link is GPAppLink)
				{
					GPAppLink fl = (GPAppLink)tmpItem.Link;
					linkArray.Add(fl);
				}

				//let's check if there are some sub menu
				//queue nested top menu items
				for (int i=0; i<tmpItem.Items.Count;i++)
					topMenuItemsTemp.Add(tmpItem.Items[i]);
			}

			//get nav item links
			GPNavigatorItemArray navItemTemp = new GPNavigatorItemArray();
			for(int i=0;i<navigator.Items.Count;i++)
				navItemTemp.Add(navigator.Items[i]);

			while (navItemTemp.Count > 0)
			{
				GPDesignerNode tmpNavItem = navItemTemp[0];
				navItemTemp.RemoveAt(0);
				// An app link sitting directly in the navigator is added as-is. Other node types
				// that are neither app links nor navigator items are dropped without being walked.
				if (tmpNavItem is GPNavigatorAppLink)
				{
					GPAppLink myAppLink = (GPAppLink) tmpNavItem;
					linkArray.Add(myAppLink);
				}
				//a navigator item will have links or topics
				else if  (tmpNavItem is GPNavigatorItem)
				{
					GPNavigatorItem myNavItem = (GPNavigatorItem) tmpNavItem;
					// The item's own topic links are collected before its child items are queued.
					GetAllAppLinksFromNavItem(myNavItem,linkArray);

					for (int i=0; i<myNavItem.Items.Count;i++)
					{
						navItemTemp.Add(myNavItem.Items[i]);
					}
				}
			}
			return linkArray;
		}
		/// <summary>
		/// Appends to the caller's list rather than returning a new one. Topics are walked breadth
		/// first through nested topics, and entries that are not GPTopic, at any level, are skipped
		/// along with anything beneath them.
		/// </summary>
		private void GetAllAppLinksFromNavItem(GPNavigatorItem anItem,List<GPAppLink> linkArray)
		{
			List<GPTopic> topicArray = new List<GPTopic>();

			//get topics
			for(int i=0;i<anItem.Topics.Count;i++)
			{
				GPTopic topicTemp = anItem.Topics[i] as GPTopic;

				if (topicTemp != null)
				{
					topicArray.Add(topicTemp);

				}
					
			}
			while (topicArray.Count > 0)
			{
				GPTopic topicTemp = topicArray[0];
				topicArray.RemoveAt(0);

				//get link
				for (int i = 0; i < topicTemp.Links.Count; ++i)
				{
					GPLink linkTemp = topicTemp.Links[i];

					// Only application links are kept; other link kinds in the topic are ignored.
					if (linkTemp is GPAppLink)
					{
						linkArray.Add(linkTemp as GPAppLink);
					}
				}
				//get topics in topics
				for (int i = 0; i < topicTemp.Topics.Count; i++)
				{
					GPTopicBase currentTopic = topicTemp.Topics[i];
					if (currentTopic is GPTopic)
					{
						topicArray.Add(currentTopic as GPTopic);
					}
				}
			}
		}
	}

    public class GPProjectArray : List<GPProject>
    {
        /// <summary>
        /// Returns the first project with that exact name, or null.
        /// </summary>
        public GPProject FindByName(string aName)
        {
            return base.Find(x => x.Name == aName); 
        }
    }
	
}
