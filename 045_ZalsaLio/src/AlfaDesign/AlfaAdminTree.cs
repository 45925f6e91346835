using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;
using PrideRen;
using PrideRen.UIThemes;

namespace AlfaDesign
	{
	/// <summary>
	/// Works through members inherited from AlfaDesignExplorer, such as designManager, propGrid,
	/// errors, ms, dtm, fullImageList and currentContextMenu. The node references below are
	/// reassigned by RescanTree and stay null until a rescan has built them; scriptNode, userRoot,
	/// systemUserRoot and licTemplateNode are assigned only when ms.ExpandManager.IsDeveloper is
	/// true.
	/// </summary>
	public class AlfaAdminTree: AlfaDesignExplorer
		{
		/// <summary>
		/// Set by OnNodeChanged when the ProductVersion property of the environment options is
		/// edited. SaveMetaModel then saves without the automatic revision bump and clears the
		/// flag, so a manually entered version is not raised again on that save.
		/// </summary>
		private bool bProductVersionChanged;
		private IContainer components;
		/// <summary>
		/// optNode is the parent under which BuildAssemblyNodes lists the database assemblies;
		/// scriptNode's Tag holds the AlfaScriptCodeHandler that the script commands cast and run.
		/// </summary>
		private TreeNode optNode, scriptNode;
		private TreeNode userRoot;
		private TreeNode systemUserRoot;
		/// <summary>
		/// Parent of every profile node. SetPropertyGridObject and CmDelete compare a node's parent
		/// with it, and UpdateProfilesSubtree does nothing while it is null.
		/// </summary>
		private TreeNode profileRoot;
		/// <summary>
		/// Parent of every mandate node; CreateMandateNode appends to it, and UpdateMandatesSubtree
		/// does nothing while it is null.
		/// </summary>
		private TreeNode mandateRoot;
		private TreeNode licTemplateNode;
		/// <summary>
		/// Marker values stored in the Tag of group nodes and of designer documents, so both can be
		/// recognised by comparing the boxed enum with Equals or a cast.
		/// </summary>
		private enum TagType
			{
			UserRoot,
			UserProfileGroup,
			UserPrev,
			UserNext,
			SystemUserRoot,
			ProfileRoot,
			MandateRoot,
			PatchRoot,
			LicenseTemplateManagement
			}
		private const string LicTemplate_CreateUserAccessTemplateEntry = "createUserAccessTemplateEntry";
		private const string LicTemplate_CreateObjectCreationTemplateEntry = "createObjectCreationTemplateEntry";
		private const string LicTemplate_CreateUserLoginTemplateEntry = "createUserLoginTemplateEntry";
		
		/// <summary>
		/// InitializeComponent runs first, so the background colour set here replaces the white one
		/// set there. The image keys used later ("Environment", "Group", "Menu" and others) must
		/// exist in fullImageList, which becomes the tree's ImageList here.
		/// </summary>
		public AlfaAdminTree( BellaTra.AlfaDesignManager aMngr )
		    :base(aMngr)
			{
			InitializeComponent();

			BackColor = ColorTranslator.FromHtml("#FFFFF5");

			this.Cursor = Cursors.Default;
			this.Dock = DockStyle.Fill;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.FullRowSelect = true;
			this.HideSelection = false;
			this.Size = new System.Drawing.Size(192, 309);
			this.Sorted = false;
			// Selection changes refresh the property grid; mouse-down handles both selecting the
			// node under the pointer and building the right-click menu.
			this.AfterSelect += OnAfterSelectNode;
			this.MouseDown += OnMouseDown;
			this.ImageList = fullImageList;
			}
			
		/// <summary>
		/// Creates the components container that Dispose releases, and sets AllowDrop so the drag
		/// overrides further down receive events.
		/// </summary>
		private void InitializeComponent()
			{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaAdminTree));

			this.SuspendLayout();
			this.AllowDrop = true;
			this.BackColor = System.Drawing.Color.White;
			
			this.ResumeLayout(false);
			}

        protected override void Dispose(bool disposing)
			{
			if (disposing)
				{		
				if (components != null) 
					components.Dispose();
				}
			base.Dispose(disposing);
			}

        /// <summary>
        /// Refreshes the property grid for the current selection each time the tree gains focus, so
        /// the grid again shows the tree's object after another panel had it.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
			{
			base.OnGotFocus (e);
			TreeNode tn = this.SelectedNode;
			SetPropertyGridObject(tn);
			Focus();
			}
		
        protected override void OnDoubleClick(EventArgs e)
			{
			base.OnDoubleClick (e);
			if (SelectedNode != null)
				{
				object d = SelectedNode.Tag;
				}
			}
		
		/// <summary>
		/// Allows only one user designer: it looks for a document that is an AlfaUserDesigner with
		/// an AlfaUserManager in its Tag and brings it forward. Otherwise it creates one and tags
		/// it with the model's UserManager, so the next call finds it. The menu entry argument is
		/// not used.
		/// </summary>
		public void CmOpenUserDesigner( BellaTra.AlfaUniEntry anEntry )
			{
			for (int i = 0; i < designManager.Documents.Count; ++i)
				{
				Control c = (Control) designManager.Documents[i];
				if (c is AlfaUserDesigner  &&  c.Tag is AlfaUserManager )
					{
					designManager.SelectDocument (c);
					return;
					}
				}

			Form f = FindForm ();
            AlfaUserDesigner ofd = new AlfaUserDesigner(designManager,f);
			ofd.BaseObject = new DesignObjectInfo ("", typeof(AlfaUser));
			ofd.Tag = AlfaRunTimeEnv.ModelSource.UserManager;
			ofd.Name = "User Management";
			designManager.AddDocument (ofd);
			}

		/// <summary>
		/// Same single-instance pattern as the user designer, but the document is recognised by the
		/// TagType.SystemUserRoot marker that is set on creation below.
		/// </summary>
		public void CmOpenSystemUserDesigner (BellaTra.AlfaUniEntry anEntry)
			{
			for ( int i = 0; i < designManager.Documents.Count; ++i )
				{
				Control c = (Control) designManager.Documents[i];
				if ( c is AlfaSystemUserDesigner && c.Tag is AlfaAdminTree.TagType && (AlfaAdminTree.TagType)c.Tag == AlfaAdminTree.TagType.SystemUserRoot)
					{
					designManager.SelectDocument (c);
					return;
					}
				}

			Form f = FindForm ();
			AlfaSystemUserDesigner ofd = new AlfaSystemUserDesigner(designManager, f);
			ofd.BaseObject = new DesignObjectInfo ("", typeof(AlfaSystemUser));
			ofd.Name = "System User Management";
			ofd.Tag = AlfaAdminTree.TagType.SystemUserRoot;
			designManager.AddDocument (ofd);
			}

		/// <summary>
		/// Reuses an open profile designer if FindProfileDesigner finds one. A new designer is
		/// tagged ProfileRoot so it can be found later, and its Changed event is wired so edits
		/// made in the designer are reflected in the tree.
		/// </summary>
		public void CmOpenProfileDesigner(BellaTra.AlfaUniEntry anEntry)
			{
            AlfaProfileDesigner cd = FindProfileDesigner();
			if (cd != null)
				{
				designManager.SelectDocument (cd);
				return;
				}
			AlfaProfileDesigner ofd = new AlfaProfileDesigner(designManager);
			ofd.BaseObject = new DesignObjectInfo ("", typeof(AlfaUserProfile));
			ofd.Tag = AlfaAdminTree.TagType.ProfileRoot;
			ofd.Name = "Profile Management";
			ofd.Changed += OnProfileDesignerChanged;			
			designManager.AddDocument (ofd);
			}

		/// <summary>
		/// Designer-to-tree direction: an edit in the profile designer updates the profile nodes
		/// incrementally instead of rebuilding the whole tree.
		/// </summary>
		private void OnProfileDesignerChanged( EventArgs e )
			{
			UpdateProfilesSubtree ();
			}

		/// <summary>
		/// Tree-to-designer direction: after the tree adds, pastes or removes a profile, an open
		/// profile designer is told to Rescan. If no designer is open, nothing happens.
		/// </summary>
		private void OnProfileSubtreeChanged()
			{
            AlfaProfileDesigner cd = FindProfileDesigner();
			if (cd != null)
				{
				cd.Rescan (null);
				}			
			}

		/// <summary>
		/// Returns the first document that is an AlfaProfileDesigner tagged TagType.ProfileRoot,
		/// the tag CmOpenProfileDesigner sets, or null when none is open.
		/// </summary>
		private AlfaProfileDesigner FindProfileDesigner()
			{
			for (int i = 0; i < designManager.Documents.Count; ++i)
				{
				Control c = (Control) designManager.Documents[i];
				if ( c is AlfaProfileDesigner && c.Tag is AlfaAdminTree.TagType && (AlfaAdminTree.TagType)c.Tag == AlfaAdminTree.TagType.ProfileRoot)
					return (AlfaProfileDesigner) c;
				}			
			return null;
			}

		/// <summary>
		/// Mandate counterpart of CmOpenProfileDesigner: an open designer is reused, and a new one
		/// is tagged MandateRoot and wired to UpdateMandatesSubtree through its Changed event.
		/// </summary>
		public void CmOpenMandateDesigner(BellaTra.AlfaUniEntry anEntry)
			{
            AlfaMandateDesigner cd = FindMandateDesigner();
			if (cd != null)
				{
				designManager.SelectDocument (cd);
				return;
				}
			AlfaMandateDesigner ofd = new AlfaMandateDesigner(designManager);
			ofd.BaseObject = new DesignObjectInfo ("", typeof(AlfaMandate));
			ofd.Changed += OnMandateDesignerChanged;			
			ofd.Tag = AlfaAdminTree.TagType.MandateRoot;
			ofd.Name = "Mandate Management";
			designManager.AddDocument (ofd);
			}

		private void OnMandateDesignerChanged( EventArgs e )
			{
			UpdateMandatesSubtree ();
			}

		/// <summary>
		/// Asks an open mandate designer to rescan after the tree creates or deletes a mandate; it
		/// does nothing when none is open.
		/// </summary>
		private void OnMandateSubtreeChanged()
			{
            AlfaMandateDesigner cd = FindMandateDesigner();
			if (cd != null)
				{
				cd.Rescan (null);
				}			
			}

		/// <summary>
		/// Finds the mandate designer by its type and the MandateRoot tag set when it was opened;
		/// it returns null when none matches.
		/// </summary>
		private AlfaMandateDesigner FindMandateDesigner()
			{
			for (int i = 0; i < designManager.Documents.Count; ++i)
				{
				Control c = (Control) designManager.Documents[i];
				if ( c is AlfaMandateDesigner && c.Tag is AlfaAdminTree.TagType && (AlfaAdminTree.TagType)c.Tag == AlfaAdminTree.TagType.MandateRoot)
					return (AlfaMandateDesigner) c;
				}			
			return null;
			}

        /// <summary>
        /// Saves in a fixed order: environment options (only when MMManager is set), then the user
        /// manager, then the license template manager if one exists. Any exception is shown as a
        /// message and not rethrown, so a failure in an earlier step skips the later saves.
        /// </summary>
        public override void SaveMetaModel()
			{
			try
				{
				if (MMManager != null)
					{
					// Each save raises the product revision unless the version was just edited by
					// hand (see bProductVersionChanged); in that case only the flag is reset.
					if (!bProductVersionChanged)
						AlfaRunTimeEnv.ModelSource.EnvOptions.ProductInfo.UpgradeProductRevision();
					else
						bProductVersionChanged = false;

					ms.EnvOptions.SaveIntoDatabase(AlfaRunTimeEnv.ModelSource);
					}
				ModelSource.UserManager.SaveIntoDatabase();
                if (ModelSource.anLicenseTemplateManager != null)
                    ModelSource.anLicenseTemplateManager.SaveIntoDatabase();                
                }
			catch(Exception ex)
				{
				BellaTra.AlfaGui.ShowError(ex.Message);
				}
			}

		/// <summary>
		/// Walks from the given node up through its parents until it reaches a node whose Tag is an
		/// AlfaUserProfile. A profile node returns itself, a menu item returns its owning profile
		/// node, and a node outside any profile subtree, or a null argument, returns null.
		/// </summary>
		private TreeNode GetProfileNode( TreeNode aNode )
			{
			while (aNode != null)
				{
				if (aNode.Tag is AlfaUserProfile)
					return aNode;
				aNode = aNode.Parent;
				}	
			return null;
			}
			
		/// <summary>
		/// Clears and rebuilds the whole tree in this order: Environment; for developers also
		/// Script Executor, User Management with Users and System Users, and License Template
		/// Management; then User Profiles and Mandates. aSelObj is the object whose node should end
		/// up selected. Exceptions are added to errors rather than shown, EndUpdate runs on both
		/// the normal and the failing path, and the cursor is reset in finally.
		/// </summary>
		public override void RescanTree( object aSelObj )
			{
			try
				{
				errors.Clear ();
				BeginUpdate();
				Nodes.Clear();
				
				// BeginUpdate has already been called, so the early exit must pair it with
				// EndUpdate; the tree stays empty.
				if (ModelSource == null)
					{
					EndUpdate();
					return;
					}

				// The Environment node carries ms.EnvOptions, which later selects the environment
				// descriptor and the developer-only context menu.
				optNode = this.Nodes.Add(AlfaCore.Tr.Translate ("Environment"));
				optNode.Tag = ms.EnvOptions;
				optNode.ImageKey = "Environment";
				optNode.SelectedImageKey = "Environment";
				if (ms.ExpandManager.IsDeveloper)
					{
					BuildAssemblyNodes (optNode, aSelObj);
					scriptNode = this.Nodes.Add(AlfaCore.Tr.Translate ("Script Executor"));
					// A fresh script handler is created on every rescan, so script settings
					// entered in the grid last only until the next rebuild.
					scriptNode.Tag = new AlfaScriptCodeHandler ();
					scriptNode.ImageKey = "Class";
					scriptNode.SelectedImageKey = "Class";
					// The User Management node gets no Tag; OnMouseDown ignores nodes without a
					// Tag, so clicking it neither selects it nor opens a menu.
					TreeNode userNode = this.Nodes.Add(AlfaCore.Tr.Translate ("User Management"));
					userNode.ImageKey = "UserGroup";
					userNode.SelectedImageKey = "UserGroup";
					userRoot = userNode.Nodes.Add(AlfaCore.Tr.Translate ("Users"));
					userRoot.Tag = AlfaAdminTree.TagType.UserRoot;
					userRoot.ImageKey = "Group";
					userRoot.SelectedImageKey = "Group";
					systemUserRoot = userNode.Nodes.Add(AlfaCore.Tr.Translate ("System Users"));
					systemUserRoot.Tag = AlfaAdminTree.TagType.SystemUserRoot;
					systemUserRoot.ImageKey = "Group";
					systemUserRoot.SelectedImageKey = "Group";					
					licTemplateNode = this.Nodes.Add(AlfaCore.Tr.Translate ("License Template Management"));
					licTemplateNode.Tag = AlfaAdminTree.TagType.LicenseTemplateManagement;
					licTemplateNode.ImageKey = "Group";
					licTemplateNode.SelectedImageKey = "Group";					
					}

				profileRoot = this.Nodes.Add(AlfaCore.Tr.Translate ("User Profiles"));
				profileRoot.Tag = AlfaAdminTree.TagType.ProfileRoot;
				profileRoot.ImageKey = "Group";
				profileRoot.SelectedImageKey = "Group";

				mandateRoot = this.Nodes.Add(AlfaCore.Tr.Translate ("Mandates"));
				mandateRoot.Tag = AlfaAdminTree.TagType.MandateRoot;
				mandateRoot.ImageKey = "Group";
				mandateRoot.SelectedImageKey = "Group";

                // The profile and mandate builders set SelectedNode themselves when they meet
                // aSelObj, so they must run before the default selection below.
                RescanProfiles(aSelObj);
                RescanMandates(aSelObj);

				// With no object to reselect, selection falls on the first root, which is the
				// Environment node added above.
				if (aSelObj == null)
					{
					if ( ms.ExpandManager.IsDeveloper )
						SelectedNode = optNode;
					else
						SelectedNode = Nodes[0];
					}

				if (SelectedNode != null)
				    SelectedNode.EnsureVisible();				

				// The property grid is filled only after EndUpdate, once the selection and the
				// visible nodes are final.
				EndUpdate();
				SetPropertyGridObject ( SelectedNode );
				}
			catch(Exception ex)
				{
				errors.Add (ex.Message);
				EndUpdate();
				}
			finally
				{
				Cursor = Cursors.Default;
				}
			}
			
		/// <summary>
		/// Replaces the children of aParentNode with one node per row of the assembly class,
		/// queried with the columns NAME and DATE. Each node shows the row's AlfaRefImage text and
		/// carries its AlfaReference in Tag. It is called again after uploads and deletions. Errors
		/// are only written to the debug log, which leaves whatever nodes were added before the
		/// failure.
		/// </summary>
		private void BuildAssemblyNodes ( TreeNode aParentNode, object aSelObj )
			{
			try
				{
				aParentNode.Nodes.Clear ();

				AlfaSql sql = new AlfaSql (AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME,DATE", "NAME,DATE");
				AlfaDataSet ds = AlfaRunTimeEnv.ModelSource.GetDataSet (sql);

				for (int i = 0; i < ds.Count; ++i)
					{
					AlfaRefImage ri = ds.GetRefImage (i, " ");
					TreeNode tn = aParentNode.Nodes.Add (ri.Image);
					tn.Tag = ri.Reference;
					tn.ImageKey = "Assembly";
					tn.SelectedImageKey = "Assembly";
					
					// Reselects an assembly when aSelObj is an equal reference; the comparison
					// uses Equals, not reference identity.
					if (aSelObj != null  &&  aSelObj is AlfaReference  &&  aSelObj.Equals (tn.Tag))
						SelectedNode = tn;
					}
				}
			catch (Exception ex)
				{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, ex.Message, ex);
				}
			}

		/// <summary>
		/// Rebuilds the mandate nodes from ms.UserManager.Mandates in list order. Reselection
		/// compares references, so only the same mandate instance is selected again.
		/// </summary>
		private void RescanMandates( object aSelObj)
			{
			mandateRoot.Nodes.Clear ();
			for ( int i = 0; i < ms.UserManager.Mandates.Count; i++)
				{
				AlfaMandate profile = ms.UserManager.Mandates[i];
				TreeNode node = CreateMandateNode (profile);
				node.Tag = profile;
				if (aSelObj != null  &&  aSelObj == profile)
					SelectedNode = node;
				}
			}
			
		/// <summary>
		/// Appends a mandate node at the end of mandateRoot's children. It is shared by the full
		/// rescan, CmCreateMandate and the incremental update.
		/// </summary>
		private TreeNode CreateMandateNode(AlfaMandate aMandate)
			{
			TreeNode node = mandateRoot.Nodes.Add(aMandate.Name);
			node.ImageKey = "Mandate";
			node.SelectedImageKey = "Mandate";
			node.Tag = aMandate;
			return node;
			}
			
		/// <summary>
		/// Rebuilds every profile node with its full menu subtree, then expands the root so the
		/// profiles are visible.
		/// </summary>
		private void RescanProfiles( object aSelObj)
			{
			profileRoot.Nodes.Clear ();
			for ( int i = 0; i < ms.UserManager.Profiles.Count; i++)
				{
				AlfaUserProfile profile = ms.UserManager.Profiles[i];

				TreeNode node = CreateProfileNode (profile);
                BuildProfileNode(node, aSelObj);
                }
			profileRoot.Expand ();

            }			
			
		/// <summary>
		/// Adds a bare node that has only text and tag; callers follow with BuildProfileNode to set
		/// its image and build its menu children.
		/// </summary>
		private TreeNode CreateProfileNode(AlfaUserProfile aProfile)
			{
			TreeNode node = profileRoot.Nodes.Add(aProfile.Name);
			node.Tag = aProfile;
			return node;
			}
			
		/// <summary>
		/// Picks "Menu" for an item that has children and "MenuButton" for a leaf or a null item,
		/// and uses the same key for the selected image. Callers run it again on a parent after
		/// adding or removing children: a parent whose only child was removed changes from Menu to
		/// MenuButton.
		/// </summary>
		private void SetMenuItemNodeImage (TreeNode aNode, ProfileMenuItem anItem)
		    {
		    if (anItem != null)
		        {
		        ProfileMenuItem item = anItem;
		        if (item.Items.Count > 0)
		            aNode.ImageKey = "Menu";
		        else 
		            aNode.ImageKey = "MenuButton";
		        }
		    else
		        aNode.ImageKey = "MenuButton";		            
		    aNode.SelectedImageKey = aNode.ImageKey;
		    }
		    
		/// <summary>
		/// Rebuilds the children of one menu item node from its Items and refreshes its icon.
		/// OnNodeChanged uses this after the Children property was edited in the grid.
		/// </summary>
		private void RescanMenuItemNode (TreeNode aNode)
			{
			ProfileMenuItem item = (ProfileMenuItem)aNode.Tag;
            SetMenuItemNodeImage(aNode, item);
            aNode.Nodes.Clear ();
			for (int i = 0; i < item.Items.Count; i++ )
				{
				BuildMenuItemNode (aNode, item.Items [i], null);
				}
			aNode.Expand ();			
			}
			
		/// <summary>
		/// Clears the profile node, refreshes its text and icon from the profile, and rebuilds its
		/// menu items. Callers that pass the profile itself as aSelObj keep the profile node
		/// selected after the rebuild.
		/// </summary>
		private void BuildProfileNode ( TreeNode aProfileNode, object aSelObj )
			{
			aProfileNode.Nodes.Clear ();
			AlfaUserProfile profile = (AlfaUserProfile)aProfileNode.Tag;
			aProfileNode.Text = profile.Name;
		    SetProfileNodeImage(aProfileNode, profile);
			BuildMenu ( aProfileNode, aSelObj );
			if (aSelObj != null  &&  aSelObj is AlfaUserProfile  &&  aSelObj == profile)
				SelectedNode = aProfileNode;  
			}
			
		/// <summary>
		/// Adds one subtree per top-level entry of profile.MenuItems, passing aSelObj through so a
		/// matching top-level item can be selected.
		/// </summary>
		private void BuildMenu ( TreeNode aProfileNode, object aSelObj )
			{
			AlfaUserProfile profile = aProfileNode.Tag as AlfaUserProfile;

			for ( int i = 0; i < profile.MenuItems.Count; i++)
				{
				ProfileMenuItem m = profile.MenuItems[i];

				BuildMenuItemNode ( aProfileNode, m, aSelObj );
				}
			}
		
		/// <summary>
		/// Recursively adds the node for aMenuItem and all its descendants. Children are built with
		/// a null aSelObj, so only the item passed in at this level can become selected; when it
		/// does, its node is also expanded.
		/// </summary>
		private void BuildMenuItemNode ( TreeNode aParentNode, ProfileMenuItem aMenuItem, object aSelObj)
			{
			string txt = GetMenuItemCaption (aMenuItem);
			TreeNode node = aParentNode.Nodes.Add(txt);
			node.Tag = aMenuItem;		    
		    SetMenuItemNodeImage(node, aMenuItem);					
			for ( int i = 0; i < aMenuItem.Items.Count; i++)
				{
				BuildMenuItemNode ( node, aMenuItem.Items[i], null );
				}

			if (aMenuItem == aSelObj)
				{
				SelectedNode = node;
				node.Expand ();
				}
			}
			
		/// <summary>
		/// Single place that decides a menu item node's text; it is used when building nodes and
		/// when OnNodeChanged refreshes a caption.
		/// </summary>
		private string GetMenuItemCaption(ProfileMenuItem aMenuItem)
			{
			return aMenuItem.Caption;
			}
			
		private void SetUserNodeImage (TreeNode aNode, AlfaUser anUser)
		    {
			aNode.ImageKey = "User";
			aNode.SelectedImageKey = "User";
		    }
		    
		private void SetProfileNodeImage (TreeNode aNode, AlfaUserProfile aProfile)
		    {
			aNode.ImageKey = "UserProfile";
			aNode.SelectedImageKey = aNode.ImageKey;
		    }
		    
		/// <summary>
		/// Each selection change rebinds the property grid to the new node, refreshes the grid
		/// caption and takes focus back to the tree.
		/// </summary>
		private void OnAfterSelectNode (object sender, TreeViewEventArgs e)
			{
			TreeNode tn = e.Node;
			SetPropertyGridObject (tn);
			SetGridCaption ();
			Focus ();
			}

        /// <summary>
        /// Handler subscribed to each descriptor's OnMemberChangeEvent in SetPropertyGridObject. It
        /// reads SelectedNode rather than the sender, so it relies on the grid showing the selected
        /// node. Environment options, profiles, menu items and mandates each return after their
        /// branch; the IDefAttributes rename check runs before the profile, menu item and mandate
        /// branches.
        /// </summary>
        public void OnNodeChanged(object sender,AlfaDEventArgs e)
			{

			TreeNode tn = SelectedNode;
			if (tn == null  ||  tn.Tag == null) return;

			if (tn.Tag is AlfaEnvOptions)
			    {
				// Records a manual version edit so SaveMetaModel skips the automatic revision bump
				// on the next save.
				if (e.Property.Name == "ProductVersion")
					bProductVersionChanged = true;
				ms.ExpandManager.Changed = true;
				return;
			    }

			// When the object's Name no longer matches the node text, the inherited RenameObject
			// is called with the node text.
			if (tn.Tag is IDefAttributes)	
				{
				IDefAttributes mmel = (IDefAttributes)tn.Tag;
				if (!mmel.Name.Equals (tn.Text))
                    RenameObject(mmel, tn.Text);
				}
				
			// After a profile edit, its UserActivityType is recomputed by GetMaxType, the profile
			// is marked changed and its subtree is rebuilt; passing the profile as aSelObj keeps
			// its node selected.
			if (tn.Tag is AlfaUserProfile)
				{
				AlfaUserProfile profile = (AlfaUserProfile)tn.Tag;
                profile.UserActivityType = AlfaRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
				profile.Changed = true;
				ms.ExpandManager.Changed = true;
                BuildProfileNode(tn, profile);
				return;
				}
				
			// Menu items have no change flag of their own here, so the owning profile found by
			// GetProfileNode gets the recomputed activity type and the Changed mark. Only an edit
			// of the "Children" property rebuilds the item's subtree; other edits refresh just the
			// caption.
			if (tn.Tag is ProfileMenuItem)
				{
				ProfileMenuItem mi = (ProfileMenuItem)tn.Tag;
                tn.Text = GetMenuItemCaption (mi);
				TreeNode node = GetProfileNode (tn);
				if (node != null  &&  node.Tag is AlfaUserProfile)
					{
					AlfaUserProfile profile = (AlfaUserProfile)node.Tag;
					profile.UserActivityType = AlfaRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
					profile.Changed = true;
					ms.ExpandManager.Changed = true;
					}
				if (e.Property.Name == "Children")
				    RescanMenuItemNode(tn);
				return;
				}
				
			// A mandate edit marks the mandate changed and copies its possibly new name into the
			// node text.
			if (tn.Tag is AlfaMandate)
				{
				AlfaMandate mandate = (AlfaMandate)tn.Tag;
				mandate.Changed = true;
                tn.Text = mandate.Name;
				ms.ExpandManager.Changed = true;
				return;
				}
			}

        /// <summary>
        /// For a selected node whose Tag implements IIxviDexInfo, calls TechInfo.ChangeTechInfo;
        /// any other node, or no selection, is ignored.
        /// </summary>
        public void OnNodeMethodChanged(object sender,AlfaDEventArgs e)
			{
			TreeNode tn = SelectedNode;
			if (tn == null) return;

            if (tn.Tag is IIxviDexInfo)
                ((IIxviDexInfo)tn.Tag).TechInfo.ChangeTechInfo();
			}

		/// <summary>
		/// Clears the grid first so a stale object never stays visible, then builds a descriptor
		/// for the node's Tag type and subscribes OnNodeChanged to it. Group nodes, assembly
		/// references and other tags get no descriptor and reach designManager.ShowPropertyGrid at
		/// the end; the branches that return early do not call it.
		/// </summary>
		private void SetPropertyGridObject ( TreeNode aNode ) 
			{
			if (propGrid == null)
				return;
			
			propGrid.SelectedObject = null;
			if (aNode == null || aNode.Tag == null) return;

			if (aNode.Tag is AlfaEnvOptions)
				{
				AlfaEnvOptionsDescriptor d = new AlfaEnvOptionsDescriptor (propGrid,(AlfaEnvOptions)aNode.Tag);
				propGrid.SelectedObject = d;
				d.OnMemberChangeEvent += OnNodeChanged;
				return;
				}

			if (aNode.Tag is AlfaScriptCodeHandler)
				{
				AlfaScriptExecutorDescriptor d = new AlfaScriptExecutorDescriptor (propGrid,(AlfaScriptCodeHandler)aNode.Tag);
				propGrid.SelectedObject = d;
				d.OnMemberChangeEvent += OnNodeChanged;
				return;
				}
				
			if (aNode.Tag is AlfaUserProfile)
				{
				// Only profile nodes directly under profileRoot receive a profile descriptor; any
				// other profile node leaves the grid empty.
				if (aNode.Parent != profileRoot)
					return;
				AlfaUserProfileDescriptor d = new AlfaUserProfileDescriptor (propGrid,(AlfaUserProfile)aNode.Tag);
				propGrid.SelectedObject = d;
				d.OnMemberChangeEvent += OnNodeChanged;
				return;
				}
				
			if (aNode.Tag is ProfileMenuItem) 
				{
				// The menu item descriptor also needs the owning profile, which is taken from the
				// nearest profile ancestor found by GetProfileNode.
				AlfaUserProfile profile = (AlfaUserProfile)GetProfileNode (aNode).Tag;
				ProfileMenuItem m = (ProfileMenuItem)aNode.Tag;
				ProfileMenuItemDescriptor d = new ProfileMenuItemDescriptor (propGrid, m, profile);
				propGrid.SelectedObject = d;
				d.OnMemberChangeEvent += OnNodeChanged;					
				return;
				}

			if (aNode.Tag is AlfaMandate) 
				{
				AlfaMandate m = (AlfaMandate)aNode.Tag;
				AlfaMandateDescriptor d = new AlfaMandateDescriptor (propGrid, m);
				propGrid.SelectedObject = d;
				d.OnMemberChangeEvent += OnNodeChanged;					
				return;
				}

			designManager.ShowPropertyGrid();
			}
						    
		/// <summary>
		/// Any button selects the node under the pointer, except nodes without a Tag such as the
		/// User Management group node. For the right button a new context menu is built from the
		/// Tag. The environment, assembly and script-executor menus return early, while every other
		/// case falls through to the common tail: a "-" entry, the navigation entries and the node
		/// info entries.
		/// </summary>
		private void OnMouseDown (object sender, MouseEventArgs e)
			{
			TreeNode n = GetNodeAt (e.X, e.Y);
			if (n == null)
				return;
			if (n.Tag == null) // a message was clicked
				return;
				
			SelectedNode = n;
			
			if (e.Button != MouseButtons.Right)
				return;
				
			currentContextMenu = new BellaTra.AlfaContextMenu();
			// Created up front but appended only at the common tail, where it divides the
			// tag-specific entries from the navigation entries.
			BellaTra.AlfaUniEntry end = new BellaTra.AlfaUniEntry ("-","-", null, false);
			BellaTra.AlfaUniEntry entry;

			// The assembly management menu is offered only to developers; for other users the
			// Environment node falls through to the common tail with no specific entries.
			if (n.Tag is AlfaEnvOptions  &&  ms.ExpandManager.IsDeveloper)
				{
				entry = new BellaTra.AlfaUniEntry ("uploadDbAssembly", AlfaCore.Tr.Translate ("Upload Assemblies to Database..."), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmUploadDbAssemblies);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("upgradeProductBuild", AlfaCore.Tr.Translate ("Upgrade Product Build"), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmUpgradeProductBuild);
				currentContextMenu.AddEntry (entry);
				currentContextMenu.AddSeparator ();
				currentContextMenu.Add (AlfaCore.Tr.Translate ("Delete All Assemblies from Database"), new BellaTra.ActionHandler (CmDeleteAllDbAssemblies));

				AddNodeInfoMenu(n, currentContextMenu);

				currentContextMenu.Show(this, new Point(e.X,e.Y));
				return;
				}

			if (n.Tag is AlfaReference)
				{
				currentContextMenu = new BellaTra.AlfaContextMenu();
				entry = new BellaTra.AlfaUniEntry ("deleteDbAssembly", AlfaCore.Tr.Translate ("Delete Assembly from Database"), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmDeleteDbAssembly);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("saveDbAssembly", AlfaCore.Tr.Translate ("Save Assembly As..."), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmSaveDbAssembly);
				currentContextMenu.AddEntry (entry);

				AddNodeInfoMenu(n, currentContextMenu);

				currentContextMenu.Show(this, new Point(e.X,e.Y));
				return;
				}
				
			if (n.Tag is AlfaScriptCodeHandler)
				{
				currentContextMenu = new BellaTra.AlfaContextMenu();
				entry = new BellaTra.AlfaUniEntry ("execScript", AlfaCore.Tr.Translate ("Execute Script"), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmExecuteScript);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("execDesignScript", AlfaCore.Tr.Translate ("Execute Design Script"), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmExecuteDesignScript);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("reloadScriptAssembly", AlfaCore.Tr.Translate ("Reload Script Assembly"), null, false);
				entry.Handler = new BellaTra.ActionHandler (CmReloadScriptAssembly);
				currentContextMenu.AddEntry (entry);

				AddNodeInfoMenu(n, currentContextMenu);

				currentContextMenu.Show(this, new Point(e.X,e.Y)); 
				return;
				}
				
			// These checks are separate ifs rather than else-ifs, but a node's Tag matches at most
			// one of them, so each node gets a single group of entries.
			if (n.Tag is AlfaAdminTree.TagType  &&  n.Tag.Equals (AlfaAdminTree.TagType.UserRoot))
				{
				entry = new BellaTra.AlfaUniEntry ("showAllUsers", AlfaCore.Tr.Translate ("Show all Users..."), null, false);
				entry.Handler += new BellaTra.ActionHandler( CmOpenUserDesigner );
				currentContextMenu.AddEntry (entry);
				}

			if (n.Tag is AlfaAdminTree.TagType  &&  n.Tag.Equals (AlfaAdminTree.TagType.SystemUserRoot))
				{
				entry = new BellaTra.AlfaUniEntry ("showAllUsers", AlfaCore.Tr.Translate ("Show All System Users..."), null, false);
				entry.Handler += new BellaTra.ActionHandler (CmOpenSystemUserDesigner);
				currentContextMenu.AddEntry (entry);
				}

			if (n.Tag is AlfaAdminTree.TagType  &&  n.Tag.Equals (AlfaAdminTree.TagType.MandateRoot))
				{
				entry = new BellaTra.AlfaUniEntry ("createMandate", AlfaCore.Tr.Translate ("New Mandate"), null, false);
				entry.Handler += new BellaTra.ActionHandler (CmCreateMandate);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("showAllMandates", AlfaCore.Tr.Translate ("Show all Mandates..."), null, false);
				entry.Handler += new BellaTra.ActionHandler (CmOpenMandateDesigner);				
				currentContextMenu.AddEntry (entry);

				currentContextMenu.AddSeparator();
				entry = new AlfaUniEntry ("reloadProfilesMandates", Tr.Translate ("Reload User Profiles and Mandates"), null, false);
				entry.Handler += new ActionHandler (CmReloadProfilesMandates);
				currentContextMenu.AddEntry (entry);
				}

			if (n.Tag is AlfaMandate)
				{
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler (CmDelete);
				entry.Enabler += new ItemEnabler (CeDelete);
				currentContextMenu.AddEntry (entry);
				}

			if (n.Tag is AlfaAdminTree.TagType  &&  n.Tag.Equals (AlfaAdminTree.TagType.ProfileRoot))
				{
				entry = new BellaTra.AlfaUniEntry ("createProfile", AlfaCore.Tr.Translate ("New User Profile"), null, false);
				entry.Handler += new BellaTra.ActionHandler (CmCreateProfile);
				currentContextMenu.AddEntry (entry);
				entry = new BellaTra.AlfaUniEntry ("showAllProfiles", AlfaCore.Tr.Translate ("Show all User Profiles..."), null, false);
				entry.Handler += new BellaTra.ActionHandler (CmOpenProfileDesigner);				
				currentContextMenu.AddEntry (entry);

				currentContextMenu.AddSeparator();
				entry = new AlfaUniEntry ("reloadProfilesMandates", Tr.Translate ("Reload User Profiles and Mandates"), null, false);
				entry.Handler += new ActionHandler (CmReloadProfilesMandates);
				currentContextMenu.AddEntry (entry);

				currentContextMenu.AddSeparator();
				entry = AlfaMenuManager.CreatePasteEntry();
				entry.Handler += new ActionHandler (CmPaste);
				entry.Enabler += new ItemEnabler (CePaste);
				currentContextMenu.AddEntry (entry);
				}
				
			// Run and Configure are disabled while ms.ExpandManager.Changed is set, so the
			// application is only started against a saved model.
			AlfaUserProfile profile = n.Tag as AlfaUserProfile;
			if (profile != null)
				{
				if (ms.ExpandManager != null)
					{
					entry = new AlfaUniEntry ("runApp", Tr.Translate ("Run Application with Selected User Profile"), null, false);
					entry.Handler += new ActionHandler (CmRunApplication);
					entry.Enabled = !ms.ExpandManager.Changed;
					currentContextMenu.AddEntry (entry);
					entry = new AlfaUniEntry ("cstmApp", Tr.Translate ("Configure User Profile"), null, false);
                    entry.Handler += new ActionHandler(CmCustomizeApplication);
					entry.Enabled = !ms.ExpandManager.Changed;
					currentContextMenu.AddEntry (entry);
					
					currentContextMenu.AddSeparator();
					}
				currentContextMenu.Add (Tr.Translate ("Create Default Menu..."), new ActionHandler (CmCreateDefaultProfileMenu));
				currentContextMenu.AddSeparator();
				currentContextMenu.Add (Tr.Translate ("Create Menu Item..."),new ActionHandler (CmCreateMenuItem));
				currentContextMenu.Add (Tr.Translate ("Add Separator..."),new ActionHandler (CmAddMenuSeparator));

				// The Favorites entry is offered only while profile.Menu.Items has no item of type
				// Bookmarks, so this menu cannot add a second one.
				if (profile.Menu.Items.Find (delegate(ProfileMenuItem menuItem) {return menuItem.Type == ProfileMenuItem.Types.Bookmarks;}) == null)
				    currentContextMenu.Add (Tr.Translate ("Add Favorites Menu Item..."),new ActionHandler (CmAddBookmarksMenu));
				currentContextMenu.AddSeparator ();
				currentContextMenu.Add (Tr.Translate("Show Usage.."), new BellaTra.ActionHandler(CmShowObjectUsage));
				currentContextMenu.AddSeparator ();
				entry = AlfaMenuManager.CreateCutEntry ();
				entry.Handler += new ActionHandler(CmCut);
				entry.Enabler += new ItemEnabler(CeCut);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreateCopyEntry();
				entry.Handler += new ActionHandler (CmCopy);
				entry.Enabler += new ItemEnabler (CeCopy);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreatePasteEntry();
				entry.Handler += new ActionHandler (CmPaste);
				entry.Enabler += new ItemEnabler (CePaste);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler (CmDelete);
				entry.Enabler += new ItemEnabler (CeDelete);
				currentContextMenu.AddEntry (entry);
				}

			ProfileMenuItem item = n.Tag as ProfileMenuItem;
			if (item != null)
				{
				// Sub-items and separators are offered only for items whose CanHaveChildren is
				// true; cut, copy, paste and delete are offered for every menu item.
				if (item.CanHaveChildren)
					{
					currentContextMenu.Add (Tr.Translate ("Create Subordinate Menu Item..."),new ActionHandler (CmCreateMenuItem));
					currentContextMenu.Add (Tr.Translate ("Add Separator..."),new ActionHandler (CmAddMenuSeparator));
					currentContextMenu.AddSeparator ();
					}
				entry = AlfaMenuManager.CreateCutEntry ();
				entry.Handler += new ActionHandler(CmCut);
				entry.Enabler += new ItemEnabler(CeCut);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreateCopyEntry();
				entry.Handler += new ActionHandler (CmCopy);
				entry.Enabler += new ItemEnabler (CeCopy);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreatePasteEntry();
				entry.Handler += new ActionHandler (CmPaste);
				entry.Enabler += new ItemEnabler (CePaste);
				currentContextMenu.AddEntry (entry);
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler (CmDelete);
				entry.Enabler += new ItemEnabler (CeDelete);
				currentContextMenu.AddEntry (entry);
				}

			currentContextMenu.AddEntry ( end );
			AddNavigationMenu ( currentContextMenu);
			AddNodeInfoMenu ( n, currentContextMenu);
			currentContextMenu.Show(this, new Point(e.X,e.Y));
			}

		/// <summary>
		/// Rebuilds both subtrees from the current ms.UserManager lists without reselecting
		/// anything.
		/// </summary>
		private void CmReloadProfilesMandates( AlfaUniEntry entry )
			{
			RescanProfiles(null);
			RescanMandates (null);
			}

		private void CeReloadProfilesMandates(AlfaUniEntry entry)
			{
			entry.Enabled = !(ms.ExpandManager.Changed);
			}

		/// <summary>
		/// Enables Delete for users, profiles, menu items, application definitions, class rights
		/// and mandates; CmDelete itself acts on mandates, on profiles directly under profileRoot
		/// and on menu items.
		/// </summary>
		private void CeDelete( AlfaUniEntry entry )
			{
			TreeNode node = this.SelectedNode;
			if (node == null  ||  node.Tag == null)
				{
				entry.Enabled = false;
				return;
				}
			if (node.Tag is AlfaUser  ||  
				node.Tag is AlfaUserProfile  || node.Tag is ProfileMenuItem  ||  node.Tag is AlfaAppDef  ||  
				node.Tag is ClassRights  ||  node.Tag is AlfaMandate)
				{
				entry.Enabled = true;
				return;
				}					
				
			entry.Enabled = false;
			}

		/// <summary>
		/// Deletion branches on the Tag type. Mandates and profiles ask for confirmation, are
		/// removed from ms.UserManager, raise the Changed flag and refresh an open designer before
		/// their node is removed. Menu items are delegated to DeleteProfileMenuItem, which asks
		/// nothing.
		/// </summary>
		private void CmDelete( AlfaUniEntry anEntry )
			{
			TreeNode node = SelectedNode;
			if (node.Tag is AlfaMandate)
				{
				try
					{
					if (!BellaTra.AlfaGui.ShowWarningYesNo ("Are you sure to delete mandate?"))
						return;

                    AlfaMandate m = (AlfaMandate)node.Tag;
					ms.UserManager.RemoveMandate(m);
					ms.ExpandManager.Changed = true;
					OnMandateSubtreeChanged ();

                    // The parent is selected before the node is removed, so the selection never
                    // points at a removed node and the grid switches to the parent's object.
                    SelectedNode = node.Parent;
					BeginUpdate ();
					node.Remove ();
					SelectedNode.EnsureVisible();
					EndUpdate ();
					return;
					}
				catch(Exception ex)
					{
					AlfaGui.ShowError(ex.Message);
					}
				}			
			
			if (node.Tag is AlfaUserProfile)
				{
				// Only profiles whose parent is the profile root are deleted; a profile node
				// anywhere else returns without doing anything.
				if (node.Parent.Tag is AlfaAdminTree.TagType  &&  node.Parent.Tag.Equals (AlfaAdminTree.TagType.ProfileRoot))
					{
					AlfaUserProfile muProf = (AlfaUserProfile)node.Tag;
					try
						{
						if (!BellaTra.AlfaGui.ShowWarningYesNo ("Are you sure to delete profile?"))
							return;
						
                        ms.UserManager.RemoveProfile(muProf);
						ms.ExpandManager.Changed = true;
						OnProfileSubtreeChanged ();
						SelectedNode = profileRoot;
					    profileRoot.EnsureVisible();
						BeginUpdate ();
						profileRoot.Nodes.Remove (node);
						EndUpdate ();
						}
					catch(Exception ex)
						{
						AlfaGui.ShowError(ex.Message);
						}
					}
				return;
				}
				
			if (node.Tag is ProfileMenuItem)
				{
				DeleteProfileMenuItem();
				return;
				}
			}
			
		/// <summary>
		/// Cut is copy followed by delete. Because the delete asks for confirmation for profiles,
		/// declining leaves the XML on the clipboard and the profile in place.
		/// </summary>
		private void CmCut(BellaTra.AlfaUniEntry anEntry)
			{
			CmCopy(anEntry);
			CmDelete(anEntry);
			}

		/// <summary>
		/// Serialises a profile (WriteContentXml) or a menu item (WriteXml) to UTF-8 XML in memory
		/// and places the text on the clipboard; the true argument keeps the data on the clipboard
		/// after the application exits. The work is bracketed by dtm.WorkspaceReadFlagSet and
		/// WorkspaceReadFlagReSet on the tag.
		/// </summary>
		private void CmCopy(BellaTra.AlfaUniEntry anEntry)
			{
			TreeNode node = SelectedNode;

			if (node == null  ||  node.Tag == null) 
				return;
				
		    dtm.WorkspaceReadFlagSet (node.Tag);
			if (node.Tag is AlfaUserProfile)
				{
				AlfaUserProfile profile = (AlfaUserProfile)node.Tag;
				MemoryStream stream = new MemoryStream(1024*1);
				AlfaXmlWriter writer = new AlfaXmlWriter (stream, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				profile.WriteContentXml (writer);
				writer.WriteEndDocument();
				writer.Flush ();
				// The writer leaves the stream at its end, so it must be rewound before the
				// StreamReader can read the written XML back as a string.
				stream.Position = 0;
				string content = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd ();
				writer.Close();
				Clipboard.SetDataObject(content, true);
				dtm.WorkspaceReadFlagReSet (node.Tag);
				return;
				}

			if (node.Tag is ProfileMenuItem)
				{
				ProfileMenuItem item = (ProfileMenuItem)node.Tag;
				MemoryStream stream = new MemoryStream(1024*1);
				AlfaXmlWriter writer = new AlfaXmlWriter (stream, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				item.WriteXml (writer);
				writer.WriteEndDocument();
				writer.Flush ();
				stream.Position = 0;

				string content = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd ();
				writer.Close();
				Clipboard.SetDataObject(content, true);
				}
			dtm.WorkspaceReadFlagReSet (node.Tag);
			}

		/// <summary>
		/// Turns the clipboard text back into UTF-8 bytes in a memory stream, opens an
		/// XmlTextReader with DTD processing prohibited, and dispatches on the selected node's Tag.
		/// Non-text clipboard content is ignored, parse errors are shown as warnings, and the
		/// reader is closed in finally.
		/// </summary>
		private void CmPaste(BellaTra.AlfaUniEntry anEntry)
			{
			TreeNode node = SelectedNode;
			if (node == null) 
				return;
				
			XmlTextReader reader = null;
			try
				{
				IDataObject dataObj = Clipboard.GetDataObject();
				if (! dataObj.GetDataPresent(DataFormats.Text) )
					return;
					
				string content = (string)dataObj.GetData(DataFormats.Text);
				MemoryStream stream = new MemoryStream(1024*1);

				Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
				stream.Write(bytes, 0, bytes.Length);
				stream.Seek(0, System.IO.SeekOrigin.Begin);
				reader = new XmlTextReader (stream);
				reader.DtdProcessing = DtdProcessing.Prohibit;

				// The profile-root branch does not return, but the later checks cannot match a
				// TagType marker, so no second paste runs.
				if (node.Tag is AlfaAdminTree.TagType  &&  node.Tag.Equals (AlfaAdminTree.TagType.ProfileRoot))
					{
					PasteInProfileRoot (reader, node);
					}				

				if (node.Tag is AlfaUserProfile)
					{
					PasteInUserProfile (reader, node);
					return;
					}
				
				if (node.Tag is ProfileMenuItem)
					{
					PasteInMenuItem (reader, node);
					}
				}
			catch(Exception ex)
				{
				AlfaGui.ShowWarning(ex.Message);
				}
			finally
				{
				if (reader != null)
					reader.Close ();
				}
			}
		
		/// <summary>
		/// Cut and copy are allowed for profiles and for menu items other than the Bookmarks type;
		/// every other node leaves the entry disabled.
		/// </summary>
		private void CeCut(AlfaUniEntry entry)
			{
			entry.Enabled = false;		
			TreeNode node = SelectedNode;
			if (node == null) 
				return;
				
			if (node.Tag is AlfaUserProfile)
				{
				entry.Enabled = true;		
				}
				
			if (node.Tag is ProfileMenuItem)
				{
				if (((ProfileMenuItem)node.Tag).Type != ProfileMenuItem.Types.Bookmarks)
				    {
				    entry.Enabled = true;		
				    }				    
				}
			}
										
		private void CeCopy(AlfaUniEntry entry)
			{
			entry.Enabled = false;		
			TreeNode node = SelectedNode;
			if (node == null) 
				return;
				
			if (node.Tag is AlfaUserProfile)
				{
				entry.Enabled = true;		
				}
				
			if (node.Tag is ProfileMenuItem)
				{
				if (((ProfileMenuItem)node.Tag).Type != ProfileMenuItem.Types.Bookmarks)
				    {
				    entry.Enabled = true;		
				    }				    
				}
			}

		/// <summary>
		/// Paste is allowed on profiles, on the profile root, where it adds a new profile, and on
		/// non-Bookmarks menu items, where it adds a child.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
			{
			entry.Enabled = false;
			TreeNode node = SelectedNode;
			if (node == null) 
				return;
				
			if (node.Tag is AlfaUserProfile)
				{
				entry.Enabled = true;		
				}
				
			if (node.Tag is AlfaAdminTree.TagType  &&  node.Tag.Equals (AlfaAdminTree.TagType.ProfileRoot))
				{
				entry.Enabled = true;		
				}
				
			if (node.Tag is ProfileMenuItem)
				{
				if (((ProfileMenuItem)node.Tag).Type != ProfileMenuItem.Types.Bookmarks)
				    {
				    entry.Enabled = true;		
				    }				    
				}
			}
		/// <summary>
		/// Opens the web application in "Runtime" mode for the selected profile; failures reset the
		/// cursor and are shown as errors.
		/// </summary>
		public void CmRunApplication( AlfaUniEntry anEntry )
			{
			try
				{
				OpenApplication ("Runtime");
				}
			catch(Exception ex)
				{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this,ex);
				}
			}

		/// <summary>
		/// Developers open the profile in "Design" mode, other users in "DesignLight" mode.
		/// </summary>
		public void CmCustomizeApplication(AlfaUniEntry anEntry)
			{
			try
				{
                if (ms.ExpandManager.IsDeveloper)
				    OpenApplication("Design");
                else
                    OpenApplication("DesignLight");
				}
			catch(Exception ex)
				{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
				}
			}

		/// <summary>
		/// An open in-memory transaction must be rolled back first; declining the prompt cancels
		/// the open. The page query is built from the mode, the current user's name and the
		/// profile's name, e.g. "?Design_RunApplication=Runtime&amp;UserName=…&amp;UserProfile=…".
		/// </summary>
		private void OpenApplication( string aMode )
			{
			AlfaModelSource ms = ModelSource;
			if (ms.GetActiveTransaction() != null)
				{
				if (AlfaGui.ShowWarningYesNo ("One Transaction is open!\r\nRollback transaction?"))
					ms.EndInMemoryTransaction(false, false);
				else
					return;
				}

            AlfaUserProfile profile = (AlfaUserProfile)SelectedNode.Tag;
			if (profile == null)
				return;

			designManager.OpenWebAppDesignPage( "?Design_RunApplication="+ aMode + "&UserName=" + ms.User.Name + "&UserProfile=" + profile.Name );
			}
			
		/// <summary>
		/// Reads the whole XML document and builds a profile from each AlfaUserProfile element;
		/// when there are several, only the last one is kept. Its name is made unique through
		/// GetProfileUniqueName before it is added, so pasting next to an existing profile does not
		/// duplicate the name. The new node is built with the profile as aSelObj, which selects it.
		/// </summary>
		private void PasteInProfileRoot ( XmlReader xmlReader, TreeNode aNode )
			{
			AlfaUserProfile profile = null;
			while ( xmlReader.Read() )
				{				
				if (xmlReader.NodeType == XmlNodeType.Element  &&  xmlReader.Name == "AlfaUserProfile")
					{
					profile = new AlfaUserProfile ();
					profile.ReadContentXml (xmlReader);
					}
				}
			if (profile == null)
				{
				AlfaGui.ShowWarning (Tr.Translate("The clipboard does not contain a user profile definition."));
				return;
				}
			try
				{
                profile.Name = ms.UserManager.GetProfileUniqueName(profile.Name);
                ms.UserManager.Profiles.Add(profile);
				profile.Changed = true;
				ms.ExpandManager.Changed = true;
				OnProfileSubtreeChanged();
				BeginUpdate();

				TreeNode node = CreateProfileNode (profile); 
                BuildProfileNode(node, profile);

				EndUpdate ();
				}
			catch (Exception ex)
			    {
			    AlfaGui.ShowError (ex.Message);
			    }
			}

		/// <summary>
		/// The first element that is either AlfaUserProfile or MenuItem decides the action. A
		/// profile replaces the selected profile's content but keeps its current name, and a menu
		/// item is appended as a new top-level item with fresh tech info. Both rebuild the profile
		/// subtree and refresh an open profile designer.
		/// </summary>
		private void PasteInUserProfile(XmlReader xmlReader, TreeNode aNode)
			{
			AlfaUserProfile profile = (AlfaUserProfile)aNode.Tag;
			string name = profile.Name;
			while ( xmlReader.Read() )
				{				
				if (xmlReader.NodeType == XmlNodeType.Element)
					{
					if (xmlReader.Name == "AlfaUserProfile")
						{
						profile.ReadContentXml (xmlReader);
						profile.Name = name;
						profile.Changed = true;
						ms.ExpandManager.Changed = true;
						OnProfileSubtreeChanged();
						BeginUpdate();
					    BuildProfileNode(aNode, profile);
						EndUpdate ();
						return;
						}

					if (xmlReader.Name == "MenuItem")
						{
						ProfileMenuItem item = new ProfileMenuItem ();
						item.ReadXml (xmlReader);
						item.TechInfo.ChangeTechInfo ();
						profile.MenuItems.Add (item);
						profile.Changed = true;
						ms.ExpandManager.Changed = true;
						OnProfileSubtreeChanged();
						BeginUpdate();
						BuildProfileNode(aNode, profile);
						EndUpdate ();
						return;
						}
					}
				}
			AlfaGui.ShowWarning (Tr.Translate("The clipboard does not contain a user profile or menu item definition."));
			}

		/// <summary>
		/// Counts the parent steps from aNode up to its profile node and returns that count with
		/// the profile. A profile node gives 0, a top-level menu item 1 and its child 2; a node
		/// with no profile ancestor gives (-1, null).
		/// </summary>
		private (int levels, AlfaUserProfile profile) GetLevelsToAlfaUserProfileNode(TreeNode aNode, int level = 0)
			{
			var profile = aNode.Tag as AlfaUserProfile;
			if (profile != null)
				return (level, profile);

			if (aNode.Parent != null)
				{
				level += 1;
				return GetLevelsToAlfaUserProfileNode(aNode.Parent, level);
				}
			else
				return (-1, null);
			}
			
		/// <summary>
		/// Pastes the first MenuItem element as a new child of the selected menu item, keeping the
		/// nesting depth within ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS. currentLevel is
		/// the target's distance below its profile, 1 for a top-level item.
		/// </summary>
		private void PasteInMenuItem ( XmlReader xmlReader, TreeNode aNode )
			{
			if (!(aNode.Tag is ProfileMenuItem))
				{
				return;
				}

			AlfaUserProfile profile = null;
			var currentLevel = 1;
			
			// A direct child of a profile needs no walk up the tree, and level 1 is below any
			// limit checked here.
			if (aNode.Parent.Tag is AlfaUserProfile)
				{
				profile = (AlfaUserProfile)aNode.Parent.Tag;
				}
			else
				{
				// Deeper targets are measured by walking up to the profile, and a target already
				// beyond the allowed sublevels is refused before anything is read.
				var result = GetLevelsToAlfaUserProfileNode(aNode);
				// current level is to high
				if (result.levels > ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS)
					{
					AlfaGui.ShowError(Tr.Translate(AlfaError.EXPAND_PASTE_MAX_USERPROFILEITEM_SUBLEVELS));
					return;
					}
				
				currentLevel = result.levels;
				profile = result.profile;
				}
			
			var profileName = profile.Name;
			var itemToScan = (ProfileMenuItem)aNode.Tag;

			while ( xmlReader.Read() )
				{				
				if (xmlReader.NodeType == XmlNodeType.Element  &&  xmlReader.Name == "MenuItem")
					{
					ProfileMenuItem item = new ProfileMenuItem ();
					item.ReadXml (xmlReader);
					// The pasted item's depth, plus one for itself, plus the target's level must
					// not exceed the limit plus one. For a target at level 2 and an item whose
					// GetDepth(0) is 1, the sum is 1 + 1 + 2 = 4, so the paste is accepted only if
					// the limit is at least 3.
					if (item.GetDepth(0) + 1 + currentLevel > ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS + 1)
						{
						AlfaGui.ShowError(Tr.Translate(AlfaError.EXPAND_PASTE_MAX_USERPROFILEITEM_SUBLEVELS));
						return;
						}
				   
					// Unlike a profile paste, the new node is built in place instead of rebuilding
					// the profile, and the target's icon is refreshed because it may just have
					// received its first child.
					itemToScan.Items.Add (item);
					profile.Changed = true;
					ms.ExpandManager.Changed = true;
					OnProfileSubtreeChanged();
					BeginUpdate();
					string txt = GetMenuItemCaption (item);
					TreeNode node = aNode.Nodes.Add(txt);
					node.Tag = item;
					SetMenuItemNodeImage (node, item);
					if (aNode.Tag is ProfileMenuItem)
					    {
			            ProfileMenuItem menuItem = (ProfileMenuItem)aNode.Tag;
				        SetMenuItemNodeImage (aNode, menuItem);
					    }
					for ( int i = 0; i < item.Items.Count; i++)
						{
						BuildMenuItemNode ( node, item.Items[i], null );
						}
					aNode.ExpandAll ();
					node.EnsureVisible ();
					SelectedNode = node;
					EndUpdate ();
					return;
					}
				}
			AlfaGui.ShowWarning (Tr.Translate("The clipboard does not contain a user profile menu item definition."));
			}

		private void CmUpgradeProductBuild( AlfaUniEntry anEntry )
			{
			AlfaRunTimeEnv.ModelSource.EnvOptions.UpgradeProductBuild (AlfaRunTimeEnv.ModelSource);
			}


		/// <summary>
		/// Uploads each selected .dll as a new instance of the assembly class holding its file name
		/// (NAME), last-write date as a short date string (DATE) and raw bytes (BUFFER). Each file
		/// gets its own in-memory transaction, committed only if the instance was filled. A read or
		/// create error shows a message and stops the remaining files, while files committed
		/// earlier stay in the database.
		/// </summary>
		private void CmUploadDbAssemblies( AlfaUniEntry anEntry )
			{
			OpenFileDialog dlg = new OpenFileDialog ();
			dlg.Filter = ".NET Assemly (*.dll)|*.dll";
			dlg.Multiselect = true;
			DialogResult result = dlg.ShowDialog();
			dlg.Dispose();
			if (result != DialogResult.OK)
				return;
			
			string[] names = dlg.FileNames;
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			AlfaClass classAlfaAssembly = ms.FindClassByName (AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
			AlfaInstance a = null;
			for(int i=0; i<names.Length; ++i)
				{
				byte[] buffer = null;
				try
					{
					FileStream stream = new FileStream (names[i], FileMode.Open, FileAccess.Read, FileShare.Read);
					// The whole file is read into one buffer sized from the stream length, so each
					// assembly is held entirely in memory before it is stored.
					buffer = new byte[stream.Length];
					stream.Read (buffer, 0, buffer.Length);
					stream.Close();
					}
				catch(Exception ex)
					{
					AlfaGui.ShowError(ex.Message);
					return;
					}
					
				ms.StartInMemoryTransaction(true);
				bool bOk = false;
				try
					{
					
					FileInfo info = new FileInfo (names[i]);
					a = ms.CreateInstance (classAlfaAssembly);
					a.PutValue ("NAME", info.Name);
					a.PutValue ("DATE", info.LastWriteTime.ToShortDateString());
					a.PutValue ("BUFFER", buffer);
					bOk = true;
					}
				catch (Exception ex)
					{
					AlfaGui.ShowError(ex.Message);
					return;
					}
				finally
					{
					// After a successful fill the instance is removed from memory before the
					// commit; on failure the transaction is ended with false.
					if (bOk)
						ms.RemoveInstanceFromMemory (a);
					ms.EndInMemoryTransaction(bOk,false);
					}
				}
				
			BuildAssemblyNodes (optNode, null);
			}
			
		/// <summary>
		/// After confirmation, deletes every row of the assembly class with one delete statement
		/// inside an in-memory transaction that is committed only if the statement ran, then
		/// relists the assembly nodes.
		/// </summary>
		private void CmDeleteAllDbAssemblies( AlfaUniEntry anEntry )
			{
			if (! BellaTra.AlfaGui.ShowWarningYesNo ("Would you like to delete all assemblies from the database?"))
				return;
				
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			ms.StartInMemoryTransaction(true);
			bool bOk=false;
			try
				{
				AlfaDeleteSql sql = new AlfaDeleteSql (AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
				ms.ExecuteCommandSql (sql);
				bOk=true;
				}
			catch (Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			finally
				{
				ms.EndInMemoryTransaction(bOk,false);
				}
				
			BuildAssemblyNodes (optNode, null);
			}

		/// <summary>
		/// Deletes the selected assembly row, including dependent data through
		/// DeleteInstanceCascade, inside a transaction committed only on success, then refreshes
		/// the assembly list.
		/// </summary>
		private void CmDeleteDbAssembly(AlfaUniEntry anEntry)
			{
			AlfaReference r = (AlfaReference)SelectedNode.Tag;

			if (! BellaTra.AlfaGui.ShowWarningYesNo ("Would you like to delete the assembly from the database?"))
				return;

			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
				{
				ms.DeleteInstanceCascade (r);
				bOk = true;
				}
			catch (Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			finally
				{
				ms.EndInMemoryTransaction(bOk, false);
				}
			BuildAssemblyNodes(optNode, null);
			}
			
		/// <summary>
		/// Loads the referenced instance, reads its NAME and BUFFER values and offers NAME as the
		/// default file name; the bytes are written unchanged to the chosen file, and an existing
		/// file is overwritten only after the dialog's prompt.
		/// </summary>
		private void CmSaveDbAssembly(AlfaUniEntry anEntry)
			{
			try
				{

				AlfaReference r = (AlfaReference)SelectedNode.Tag;
				ms.GetInstance(r);
				string name = ms.Context.GetStrValue(r, "NAME");
				byte[] buffer = ms.Context.GetByteArrayValue(r, "BUFFER");
		
				SaveFileDialog dlg = new SaveFileDialog ();
				dlg.Filter  = "Assembly files (*.dll)|*.dll";
				dlg.FileName = name;
				dlg.OverwritePrompt = true;
				dlg.RestoreDirectory = true;
				if (dlg.ShowDialog() == DialogResult.OK)
					{
					string fn = dlg.FileName;
					using (FileStream fs = System.IO.File.Create (dlg.FileName))
						{
						fs.Write(buffer, 0, buffer.Length);
						fs.Close();
						}
					}
				dlg.Dispose();
				}
			catch(Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			}

		/// <summary>
		/// Nothing happens when the handler has no assembly path; otherwise the assembly manager's
		/// OnAssemblyReload is raised with that path.
		/// </summary>
		private void CmReloadScriptAssembly(AlfaUniEntry entry)
			{
			try
				{
				AlfaScriptCodeHandler sh = (AlfaScriptCodeHandler)scriptNode.Tag;
				if (sh.AssemblyPath != "")
					{
					FileInfo info = new FileInfo (sh.AssemblyPath);
					string aName = info.Name.Replace (".dll", "");
					AlfaAssemblyEventArgs ev = new AlfaAssemblyEventArgs (sh.AssemblyPath);
					AlfaRunTimeEnv.ModelSource.AssemblyManager.OnAssemblyReload (this, ev);
					}
				}
			catch(Exception ex)
				{
				Cursor = Cursors.Default;
				AlfaGui.ShowError (this, ex);
				}
			}
			
		/// <summary>
		/// Needs a class, an assembly name and at least one method; only the first method's name is
		/// executed. Methods are loaded and the executor is initialised on each run, so changes to
		/// the assembly take effect without a rescan.
		/// </summary>
		private void CmExecuteScript(AlfaUniEntry entry)
			{
			try
				{
				AlfaScriptCodeHandler sh = (AlfaScriptCodeHandler)scriptNode.Tag;
				if (sh.AssemblyClass == "" || sh.AssemblyName == "" || sh.Methods.Count == 0)
					throw new System.Exception (Tr.Translate("The script cannot be executed."));
				string exn = ((AlfaMethod)sh.Methods[0]).Name;
				
				this.Cursor = Cursors.WaitCursor;
				sh.LoadMethods ();
				sh.InitCodeExecutor(AlfaRunTimeEnv.ModelSource.AssemblyManager);
				sh.ExecuteScript(AlfaRunTimeEnv.ModelSource.Context, exn);

				AlfaGui.ShowInfo (Tr.Translate ("The script has been successfully executed."));
				this.Cursor = Cursors.Default;
				}
			catch(Exception ex)
				{
				Cursor = Cursors.Default;
				AlfaGui.ShowError (this, ex);
				}
			}
		
		/// <summary>
		/// Refused while ms.ExpandManager.Changed is set. The script runs against a new
		/// AlfaMMDesignManager whose tracer records only custom update errors and logs into a
		/// 1024-sized in-memory log; recorded update errors are added to that log as a warning, and
		/// any non-empty log text is shown in a dialog after the success message.
		/// </summary>
		private void CmExecuteDesignScript(AlfaUniEntry entry)
			{
			try
				{
				this.Cursor = Cursors.WaitCursor;

                if (ms.ExpandManager.Changed)
                    throw new System.Exception(Tr.Translate("Cannot execute Design Script, because not all changes have been saved."));
				
				AlfaScriptCodeHandler sh = (AlfaScriptCodeHandler)scriptNode.Tag;
				if (sh.AssemblyClass == "" || sh.AssemblyName == "" || sh.Methods.Count == 0)
					throw new System.Exception (Tr.Translate("The script cannot be executed."));

				sh.InitCodeExecutor(AlfaRunTimeEnv.ModelSource.AssemblyManager);
				AlfaMMDesignManager mMan = new AlfaMMDesignManager (AlfaRunTimeEnv.ModelSource);
				mMan.Tracer.UpdateErrors.OnlyCustom = true;

				AlfaLogWriter log = new AlfaLogWriter();
				log.OpenInMemory (1024);
				mMan.Tracer.LogWriter = log;

				sh.ExecuteDesignScript (mMan);
				
				AlfaMMUpdateErrorInfo info = mMan.Tracer.UpdateErrors;
				if (! info.IsEmpty)
					{
					string msg = "Errors have occurred during the update.";
					msg += "\r\n" + info.ToText();
					log.WriteWarning (msg);
					}
					
				this.Cursor = Cursors.Default;
				AlfaGui.ShowInfo (Tr.Translate ("Design Script has been successfully executed."));
				
				string txt = log.CloseInMemory();
				if (txt != "")
					{
					AlfaTextDlg dlg = new AlfaTextDlg();
					dlg.Content = txt;
					dlg.ShowDialog();
					dlg.Dispose();
					}
				}
			catch(Exception ex)
				{
				Cursor = Cursors.Default;
				AlfaGui.ShowError (this, ex);
				}
			}

		/// <summary>
		/// Creates a profile from the base name "NewProfile" with a default menu, refreshes an open
		/// profile designer, and builds and selects its node.
		/// </summary>
		private void CmCreateProfile( AlfaUniEntry anEntry )
			{
			try
				{
				string pfName = "NewProfile";
				AlfaUserProfile profile = ms.UserManager.CreateProfile (pfName);
				profile.Menu.CreateDefaultMenu (true);
				ms.ExpandManager.Changed = true;
				OnProfileSubtreeChanged();
				TreeNode node = CreateProfileNode (profile);
                BuildProfileNode(node, profile);
				node.EnsureVisible ();
				}
			catch(Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			}

		/// <summary>
		/// Creates a mandate named "New Mandate" through ms.UserManager, refreshes an open mandate
		/// designer, and appends and selects the new node.
		/// </summary>
		private void CmCreateMandate( AlfaUniEntry anEntry )
			{
			try
				{
				string name = "New Mandate";
				AlfaMandate mandate = ms.UserManager.CreateMandate (name);
				ms.ExpandManager.Changed = true;
				OnMandateSubtreeChanged();
				BeginUpdate ();
				TreeNode node = CreateMandateNode (mandate);
				SelectedNode = node;
				node.EnsureVisible ();
				EndUpdate ();
				}
			catch(Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			}

		/// <summary>
		/// Works from any node inside a profile by climbing to the profile node; the profile's menu
		/// is regenerated and its subtree rebuilt. The node itself is passed as aSelObj, which
		/// matches neither the profile nor any menu item, so the rebuild changes no selection.
		/// </summary>
		private void CmCreateDefaultProfileMenu( AlfaUniEntry anEntry )
			{
			try
				{
				TreeNode cn = SelectedNode;
				if (cn == null)
					return;

				TreeNode pn = GetProfileNode (cn);
				if (pn == null)
					return;

				AlfaUserProfile profile = (AlfaUserProfile)pn.Tag;
				profile.Menu.CreateDefaultMenu (true);
				BeginUpdate ();
				pn.Nodes.Clear();
                BuildProfileNode(pn, pn);
				pn.EnsureVisible ();
				EndUpdate ();
				profile.Changed = true;
				ms.ExpandManager.Changed = true;
				}
			catch(Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			}

		/// <summary>
		/// On a profile node a new top-level item is added through profile.AddMenuItem; on a menu
		/// item a child is created with CreateSubItem. The model object and the new tree node are
		/// created together, so no rebuild is needed.
		/// </summary>
		private void CmCreateMenuItem( AlfaUniEntry anEntry )
			{
			TreeNode cn = SelectedNode;
			if (cn == null)
				return;

			TreeNode pn = GetProfileNode (cn);
			if (pn == null)
				return;

			AlfaUserProfile profile = (AlfaUserProfile)pn.Tag;
			if (SelectedNode.Tag is AlfaUserProfile)
				{
				ProfileMenuItem item = profile.AddMenuItem ("New Menu Item");
				TreeNode node = SelectedNode.Nodes.Add(item.Caption);
				node.Tag = item;
				SetMenuItemNodeImage (node, item);
			    node.EnsureVisible ();
				}
			else
				{
				ProfileMenuItem item = (ProfileMenuItem)SelectedNode.Tag;
				var subItem = item.CreateSubItem ("Subordinate Menu Item");
				TreeNode node = SelectedNode.Nodes.Add(subItem.Caption);
				node.Tag = subItem;
				SetMenuItemNodeImage (node, subItem);
                    // A count of 1 means the item has just received its first child, so its icon
                    // changes from MenuButton to Menu.
                    if(item.Items.Count == 1)
                        SetMenuItemNodeImage (SelectedNode, item);

				node.EnsureVisible ();
				}
			profile.Changed = true;
			ms.ExpandManager.Changed = true;
			}
			
		private void CmAddMenuSeparator( AlfaUniEntry anEntry )
			{
			TreeNode cn = SelectedNode;
			if (cn == null)
				return;

			TreeNode pn = GetProfileNode (cn);
			if (pn == null)
				return;

			AlfaUserProfile profile = (AlfaUserProfile)pn.Tag;
			// The separator is created through the profile; under a menu item it is then moved
			// into that item's children, and the tree node goes under the selected node.
			ProfileMenuItem newItem = profile.AddMenuItem (ProfileMenuItem.Types.Separator, "-");
			if (SelectedNode.Tag is AlfaUserProfile)
				{
				TreeNode node = SelectedNode.Nodes.Add (newItem.Caption);
				node.Tag = newItem;
				SetMenuItemNodeImage (node, newItem);
				node.EnsureVisible ();
				}
			else
				{
				ProfileMenuItem parentItem = (ProfileMenuItem)SelectedNode.Tag;
				profile.MenuItems.Remove (newItem);
				parentItem.Items.Add (newItem);
				// The parent's icon is refreshed because it may have changed from a leaf to a menu
				// with this child.
				SetMenuItemNodeImage (SelectedNode, parentItem);
				TreeNode node = SelectedNode.Nodes.Add (newItem.Caption);
				node.Tag = newItem;
				SetMenuItemNodeImage (node, newItem);
				node.EnsureVisible ();
				}
			profile.Changed = true;
			ms.ExpandManager.Changed = true;
			}
			
		/// <summary>
		/// The favorites item is created by profile.Menu.CreateFavoritesItem; both branches only
		/// add a matching tree node under the selected node.
		/// </summary>
		private void CmAddBookmarksMenu( AlfaUniEntry anEntry )
			{
			TreeNode cn = SelectedNode;
			if (cn == null)
				return;

			TreeNode pn = GetProfileNode (cn);
			if (pn == null)
				return;

			AlfaUserProfile profile = (AlfaUserProfile)pn.Tag;
			ProfileMenuItem newItem = profile.Menu.CreateFavoritesItem ();
			if (SelectedNode.Tag is AlfaUserProfile)
				{
				TreeNode node = SelectedNode.Nodes.Add(newItem.Caption);
				node.Tag = newItem;
				SetMenuItemNodeImage (node, newItem);
			    node.EnsureVisible ();
				}
			else
				{
				TreeNode node = SelectedNode.Nodes.Add(newItem.Caption);
				node.Tag = newItem;
				SetMenuItemNodeImage (node, newItem);
			    node.EnsureVisible ();
				}
			profile.Changed = true;
			ms.ExpandManager.Changed = true;
			}

		/// <summary>
		/// Removes the selected item from whichever collection holds it: the profile's MenuItems
		/// for a top-level item, or the parent item's Items, after which the parent's icon follows
		/// the new child count. The parent is selected before the node is removed, and no
		/// confirmation is asked.
		/// </summary>
		private void DeleteProfileMenuItem()
			{
			if (SelectedNode == null)
				return;

			TreeNode pn = GetProfileNode (SelectedNode);
			if (pn == null)
				return;

			AlfaUserProfile profile = (AlfaUserProfile)pn.Tag;
			TreeNode node = SelectedNode;
			ProfileMenuItem item = (ProfileMenuItem)node.Tag;
			TreeNode parent = node.Parent;
			if (parent.Tag is AlfaUserProfile)
				profile.MenuItems.Remove (item);
			else
				{
				((ProfileMenuItem)parent.Tag).Items.Remove (item);
                SetMenuItemNodeImage(parent, (ProfileMenuItem)parent.Tag);
				}
			SelectedNode = parent;
			parent.Nodes.Remove (node);
		    SelectedNode.EnsureVisible();
			profile.Changed = true;
			ms.ExpandManager.Changed = true;
			}

		private TreeNode FindNode( TreeNode aNode, AlfaAdminTree.TagType aTagType )
			{
			if (aNode.Tag is AlfaAdminTree.TagType  &&  aNode.Tag.Equals (aTagType))
				return aNode;

			for (int i=0 ; i < aNode.Nodes.Count ; ++i)
				{
				TreeNode n = FindNode (aNode.Nodes[i], aTagType);
				if (n != null)
					return n;
				}
			return null;
			}

		/// <summary>
		/// Keeps the expansion state across a full rebuild by recording the selection path first
		/// and expanding it again afterwards; the rebuild itself runs with no object to reselect.
		/// </summary>
		protected override void CmRescanTree(BellaTra.AlfaUniEntry anEntry)
			{
			try
				{
				AlfaIntArray l = GetSelectionPath ();
				RescanTree ( null );
				ExpandSelectionPath (l);
				}
			catch(Exception ex)
				{
				BellaTra.AlfaGui.ShowError(ex.Message);
				}
			}

        /// <summary>
        /// Starts each drag with Move; OnDragOver then narrows the effect to None, Copy or Move for
        /// each target.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
			{
			base.OnDragEnter (e);
			e.Effect = DragDropEffects.Move;
			}

        /// <summary>
        /// Accepts only TreeNode payloads and converts the screen drop point to client coordinates.
        /// A menu item dropped on a profile becomes a copied top-level item there, and a leaf item
        /// dropped on another item becomes a copied child. With a Move effect the original is then
        /// removed from its parent collection and node, and every affected profile is marked
        /// changed.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
			{
			try
				{
				Point p = PointToClient(new Point(e.X, e.Y));
				TreeNode target = GetNodeAt(p);
				if (target == null)
					return;

				if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
					{
					TreeNode source = (TreeNode)e.Data.GetData (typeof(TreeNode));
					if (source == null)
						return;

					if (target.Tag == null  || source == null)
						return;

					if (source.Tag is ProfileMenuItem  &&  target.Tag is AlfaUserProfile)
						{
						ProfileMenuItem mi = (ProfileMenuItem)source.Tag;
						AlfaUserProfile ps = (AlfaUserProfile)target.Tag;
						AlfaUserProfile pd = null;

						// The copy constructor gives the target profile its own item, so the
						// source stays valid until the move branch removes it.
						ProfileMenuItem item = new ProfileMenuItem (mi);
						ps.MenuItems.Add (item);
						BuildMenuItemNode(target, item, null);
						// BuildMenuItemNode appends at the end, so the last child of the target is
						// the node that was just built.
						TreeNode node = (TreeNode)target.Nodes[target.Nodes.Count-1];
						node.EnsureVisible ();
						SelectedNode = node;
						BeginUpdate ();
						if (e.Effect == DragDropEffects.Move)
							{
							TreeNode m = GetProfileNode (source);
							object parenttag = source.Parent.Tag;
							TreeNode parent = source.Parent;
							source.Remove ();
							if (parenttag is AlfaUserProfile)
								((AlfaUserProfile)parenttag).MenuItems.Remove (mi);
							if (parenttag is ProfileMenuItem)
								{
								((ProfileMenuItem)parenttag).Items.Remove (mi);
                                SetMenuItemNodeImage(parent, (ProfileMenuItem)parent.Tag);
								}
							pd = (AlfaUserProfile)m.Tag;
							}
						EndUpdate ();
						ps.Changed = true;
						// When the item moves between two different profiles, both are marked
						// changed; within one profile a single mark is enough.
						if (pd != null  &&  pd != ps)
							pd.Changed = true;
						ms.ExpandManager.Changed = true;
						return;
						}

					if (source.Tag is ProfileMenuItem  &&  target.Tag is ProfileMenuItem)
						{
						ProfileMenuItem mi = (ProfileMenuItem)source.Tag;
						ProfileMenuItem ti = (ProfileMenuItem)target.Tag;
                            if (source == target)
                                return;
						// Items that have children are not dropped onto other items; only leaves
						// can become sub-items.
						if (mi.Items.Count > 0)
							return;
						BeginUpdate ();
						ProfileMenuItem item = new ProfileMenuItem ();
						item.CopyFrom (mi);
						ti.Items.Add (item);
						TreeNode node = target.Nodes.Add (GetMenuItemCaption (item));
						node.Tag = item;
						SetMenuItemNodeImage (node, item);
					    node.EnsureVisible ();
						SelectedNode = node;
						((AlfaUserProfile)GetProfileNode(target).Tag).Changed = true;
						ms.ExpandManager.Changed = true;

						if (e.Effect == DragDropEffects.Move)
							{
							TreeNode pn = GetProfileNode (source);
							TreeNode parent = source.Parent;
							object parenttag = source.Parent.Tag;
							source.Remove ();
							if (parenttag is AlfaUserProfile)
								((AlfaUserProfile)parenttag).MenuItems.Remove (mi);
							if (parenttag is ProfileMenuItem)
								{
								((ProfileMenuItem)parenttag).Items.Remove (mi);
                                SetMenuItemNodeImage(parent, (ProfileMenuItem)parent.Tag);
								}
							((AlfaUserProfile)pn.Tag).Changed = true;
							ms.ExpandManager.Changed = true;
							}
                        // The target's icon is refreshed last because it may have gained its first
                        // child.
                        SetMenuItemNodeImage(target, (ProfileMenuItem)target.Tag);
						EndUpdate ();
						}
					}
				}
			catch(Exception ex)
				{
				AlfaGui.ShowError(ex.Message);
				}
			}

        /// <summary>
        /// Resets the effect to None, then scrolls while dragging: nAreaMinus is the distance from
        /// the pointer to the bottom edge. With Height 300 and p.Y 250 it is 50, less than 150, so
        /// the next visible node is revealed; with p.Y 50 it is 250, so the previous one is. File
        /// drops and untagged targets stay None.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
			{
			e.Effect = DragDropEffects.None;
			Point p = PointToClient(new Point(e.X, e.Y));
			TreeNode target = GetNodeAt(p);

			if (target == null)
				return;

			int nAreaMinus = Height - p.Y;

			if (nAreaMinus < Height/2  &&  nAreaMinus > 0 )
				{
				TreeNode node = GetNodeAt(p.X, p.Y);
				if (node.NextVisibleNode != null) 
					node.NextVisibleNode.EnsureVisible();
				}

			if (nAreaMinus > Height/2  &&  nAreaMinus < Height )
				{
				TreeNode node = GetNodeAt(p.X, p.Y);
				if (node.PrevVisibleNode != null) 
					node.PrevVisibleNode.EnsureVisible();
				}

			if (target.Tag == null)
				return;
				
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
				return;
				}

			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
				{
				TreeNode node = (TreeNode)e.Data.GetData ("System.Windows.Forms.TreeNode");
				if (node.Tag == null)
					return;

				ProfileMenuItem item = node.Tag as ProfileMenuItem;
				// A menu item may go to a profile that is not its current parent and does not
				// already hold it; Ctrl, bit 8 of KeyState, selects Copy, otherwise Move.
				if (item != null  &&  target.Tag is AlfaUserProfile)
					{
					if (node.Parent == target)
						return;

					if (((AlfaUserProfile)target.Tag).MenuItems.IndexOf (item) != -1)
						return;

					if ((e.KeyState & 8) > 0) // Ctrl key pressed
						{
						e.Effect = DragDropEffects.Copy;
						return;
						}

					e.Effect = DragDropEffects.Move;
					return;
					}

				// Item onto item needs a top-level target whose parent is a profile, a source that
				// is not already its child, and a source without children, matching the checks in
				// OnDragDrop.
				if (node.Tag is ProfileMenuItem  &&  target.Tag is ProfileMenuItem)
					{
			        if (node.Parent == target)
						return;
			        if (target.Parent.Tag is AlfaUserProfile == false)
						return;
					if (((ProfileMenuItem)node.Tag).Items.Count > 0)
						return;

					if ((e.KeyState & 8) > 0) // Ctrl key pressed
						{
						e.Effect = DragDropEffects.Copy;
						return;
						}

					e.Effect = DragDropEffects.Move;
					return;
					}
				}
			}

        /// <summary>
        /// Only menu item nodes can be dragged, and only with a button other than the right one;
        /// both copy and move are allowed so OnDragOver can choose.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
			{
			base.OnItemDrag(e);
			if (e.Button == MouseButtons.Right)
				return;
			    
			if ( ((TreeNode)e.Item).Tag is ProfileMenuItem )
				DoDragDrop (e.Item, DragDropEffects.Copy | DragDropEffects.Move);
			}

		/// <summary>
		/// Brings the profile nodes in line with ms.UserManager.Profiles without a full rebuild.
		/// Nodes are visited backwards so removing one does not shift the indices still to be
		/// visited; nodes of profiles that are gone are removed and the rest are renamed. Profiles
		/// that have no node yet are appended at the end with their menu built, while existing
		/// subtrees are left as they are.
		/// </summary>
		private void UpdateProfilesSubtree()
			{
			if (profileRoot == null)
				return;
			AlfaUserProfileArray oldProfiles = new AlfaUserProfileArray ();
			AlfaUserProfileArray newProfiles = new AlfaUserProfileArray ();
			for (int i=profileRoot.Nodes.Count-1 ; i >= 0 ; --i)
				{
				TreeNode n = profileRoot.Nodes[i];
				AlfaUserProfile profile = (AlfaUserProfile)n.Tag;
				if (ms.UserManager.Profiles.ContainsObject (profile) == false)
					n.Remove ();
				else
					{
					n.Text = profile.Name;
					oldProfiles.Add (profile);
					}
				}
				
			for (int i=0; i<ms.UserManager.Profiles.Count; ++i)
				{
				AlfaUserProfile profile = ms.UserManager.Profiles[i];
				if (oldProfiles.ContainsObject (profile) == false)
					newProfiles.Add (profile);
				}

			if (newProfiles.Count > 0)
				{
				BeginUpdate();
				for (int i=0; i < newProfiles.Count; ++i)
					{
					AlfaUserProfile profile = newProfiles[i];
					TreeNode node = CreateProfileNode (profile);
					BuildProfileNode(node, null);
					}
				EndUpdate();
				}
			}

		/// <summary>
		/// Same incremental synchronisation for mandates: nodes of removed mandates are deleted,
		/// the others renamed, and missing mandates appended through CreateMandateNode.
		/// </summary>
		private void UpdateMandatesSubtree()
			{
			if (mandateRoot == null)
				return;
			AlfaMandateArray oldMandates = new AlfaMandateArray ();
			AlfaMandateArray newMandates = new AlfaMandateArray ();
			for (int i=mandateRoot.Nodes.Count-1 ; i >= 0 ; --i)
				{
				TreeNode n = mandateRoot.Nodes[i];
				AlfaMandate mandate = (AlfaMandate)n.Tag;
				if (ms.UserManager.Mandates.ContainsObject (mandate) == false)
					n.Remove ();
				else
					{
					n.Text = mandate.Name;
					oldMandates.Add (mandate);
					}
				}
				
			for (int i=0; i<ms.UserManager.Mandates.Count; ++i)
				{
				AlfaMandate profile = ms.UserManager.Mandates[i];
				if (oldMandates.ContainsObject (profile) == false)
					newMandates.Add (profile);
				}

			if (newMandates.Count > 0)
				{
				BeginUpdate();
				for (int i=0; i < newMandates.Count; ++i)
					{
					AlfaMandate profile = newMandates[i];
					TreeNode node = CreateMandateNode (profile);
					}
				EndUpdate();
				}
			}

        }
}
