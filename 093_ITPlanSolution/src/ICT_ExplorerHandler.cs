/*
 * Builds explorer trees of applications, components, devices and ICT objects for the current
 * person. At the root each handler lists the instances of its class whose ResponsibleUser contains
 * the person, then adds the person's user groups arranged by their BelongsTo links, creating only
 * top-level groups there. Each group node carries its UserGroupNode in Tag, so expanding it later
 * creates its child groups and the instances whose ResponsibleUserGroups contain that group.
 * Deeper nodes are expanded per class.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// A user group in the hierarchy built by CreateUserGroupNodes. parent stays null for groups
  /// whose BelongsTo group is not among the loaded groups.
  /// </summary>
  public class UserGroupNode
  {
    public ArrayList children = new ArrayList();
    public AlfaRefImage image;
    public UserGroupNode parent;

    public UserGroupNode (AlfaRefImage anImage)
    {
      image = anImage;
    }

    /// <summary>
    /// Orders nodes by their image's Image value, placing nodes without an image first. Both
    /// arguments must be UserGroupNode instances, since any other object becomes null through the
    /// as cast and dereferencing it throws.
    /// </summary>
    public class ImageComparer : IComparer
    {
      public int Compare (object obj1, object obj2)
      {
        UserGroupNode n1 = obj1 as UserGroupNode;
        UserGroupNode n2 = obj2 as UserGroupNode;

        if (n1.image == null && n2.image == null)
          return 0;
        if (n1.image == null)
          return -1;
        if (n2.image == null)
          return 1;

        return n1.image.Image.CompareTo(n2.image.Image);
      }
    }
  }

  /// <summary>
  /// Shared base for the explorer handlers below, supplying the user-group nodes at the root and
  /// their expansion.
  /// </summary>
  [AlfaClass("ExplorerHandler")]
  public class DocumentObjects_ExplorerHandler : AlfaExecutable
  {
    protected AlfaInstance cntxInst;
    /// <summary>
    /// Maps a group reference to its UserGroupNode. It is cleared and refilled on each root build,
    /// while explorer nodes already created keep their own UserGroupNode in Tag.
    /// </summary>
    protected Hashtable userGroups = new Hashtable();

    public DocumentObjects_ExplorerHandler ()
    {
    }

    /// <summary>
    /// Reads MyObjectsFlag from the stored settings of a fresh CntxMyObjects instance; without that
    /// class the flag counts as false.
    /// </summary>
    protected bool GetInheritanceFlag ()
    {
      AlfaClass cntxCls = Cntx.FindClassByName("CntxMyObjects");
      if (cntxCls is null)
        return false;

      AlfaInstance cntxInst = cntxCls.CreateInstance(0);
      Cntx.ModelSource.ContextInstanceManager.GetSettings(cntxInst);
      return Cntx.GetBoolValue(cntxInst, "MyObjectsFlag");
    }

    protected virtual void CreateUserGroupNodes (IAlfaExplNode aNode, AlfaReference aPersonRef)
    {
      // Finds the groups whose Persons contain the person, with the reference string concatenated
      // into the condition.
      AlfaSql sql = new("UserGroup", "Name", "Name") { Where = "Persons CONTAINSOR '" + aPersonRef + "'" };
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      AlfaRefArray refarr = ds.GetRowsReferences();
      if (refarr.Count == 0)
        return;

      // With the flag set, the direct groups are replaced by the virtual groups returned by the
      // rights manager. This list also limits which parents are linked below.
      if (GetInheritanceFlag())
        refarr = Cntx.ModelSource.RightsManager.GetUserVirtualUserGroups(refarr);
      ds = Cntx.GetDataSet(refarr, "Name,BelongsTo", "Name");
      userGroups.Clear();

      // The first pass creates one node per group reference, so a reference seen again keeps its
      // first node.
      for (int i = 0; i < ds.Count; i++)
      {
        UserGroupNode n = (UserGroupNode)userGroups[ds[i].Reference];
        if (n is null)
        {
          n = new UserGroupNode(ds.GetRefImage(i, "Name", ""));
          userGroups[ds[i].Reference] = n;
        }
      }

      // The second pass links each group to its BelongsTo group, and a parent that is empty or
      // outside the loaded list leaves the group at the top level. Example: if group B belongs to
      // A and both are loaded, B becomes A's child and only A is a root.
      for (int i = 0; i < ds.Count; i++)
      {
        UserGroupNode n = (UserGroupNode)userGroups[ds[i].Reference];
        if (n is null)
          continue;

        AlfaReference rt = ds.GetReference(i, "BelongsTo");
        if (rt.IsEmpty || !refarr.Contains(rt))
          continue;

        UserGroupNode pn = (UserGroupNode)userGroups[rt];
        if (pn is not null)
        {
          pn.children.Add(n);
          n.parent = pn;
        }
      }

      ArrayList list = new ArrayList(userGroups.Count);
      IDictionaryEnumerator en = userGroups.GetEnumerator();
      while (en.MoveNext())
      {
        UserGroupNode n = (UserGroupNode)en.Value;
        if (n.parent is null)
          list.Add(n);
      }

      // Only the roots get explorer nodes now; children are created when their parent is expanded.
      list.Sort(new UserGroupNode.ImageComparer());

      for (int i = 0; i < list.Count; i++)
      {
        UserGroupNode n = list[i] as UserGroupNode;
        CreateUserGroupNode(aNode, n);
      }
    }

    /// <summary>
    /// Tag links the explorer node back to its group, which is how CreateUserGroupSubNodes finds
    /// the children.
    /// </summary>
    private void CreateUserGroupNode (IAlfaExplNode aNode, UserGroupNode aUserGroup)
    {
      IAlfaExplNode node = aNode.CreateNode(aUserGroup.image);
      node.CanHaveNodes = true;
      node.Tag = aUserGroup;
    }

    /// <summary>
    /// Expands a group node by adding its child groups sorted by image, then every instance of
    /// aClassName whose ResponsibleUserGroups contain the node's reference.
    /// </summary>
    protected void CreateUserGroupSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode, string aClassName)
    {
      UserGroupNode ugn = (UserGroupNode)aNode.Tag;
      // A node without a UserGroupNode in Tag goes straight to the instance query.
      if (ugn is not null)
      {
        ugn.children.Sort(new UserGroupNode.ImageComparer());

        for (int i = 0; i < ugn.children.Count; i++)
        {
          UserGroupNode n = (UserGroupNode)ugn.children[i];
          CreateUserGroupNode(aNode, n);
        }
      }

      // The icon property is added to the query columns, and it is read into Picture only when the
      // data set has an icon column (index not -1).
      string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, aClassName);
      var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);

      AlfaSql sql = new AlfaSql(aClassName, iconprop, imgprops);
      sql.Where = "ResponsibleUserGroups CONTAINS '" + aNode.Reference + "'";
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      AlfaIntArray indexes = ds.GetColIndexes(imgprops);
      int iconindx = ExplorerManager.GetIconColIndex(ds);

      for (int i = 0; i < ds.Count; i++)
      {
        AlfaRefImage img = ds[i].GetRefImage(indexes, " ", true);
        IAlfaExplNode instnode = aNode.CreateNode(img, ds[i].Stereotype);

        instnode.CanHaveNodes = true;
        if (iconindx != -1)
          instnode.Picture = ds[i].GetString(iconindx, false);
      }
    }
  }

  /// <summary>
  /// Application explorer. At deeper levels an application node lists its variants and then its
  /// visible local components, and a group node lists its groups and applications.
  /// </summary>
  [AlfaClass("ExplorerHandler")]
  public class AAM_DocumentApplications_ExplorerHandler : DocumentObjects_ExplorerHandler
  {
    public AAM_DocumentApplications_ExplorerHandler ()
    {
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void GetExplorerSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode)
    {
      try
      {
        if (aNode.Level == 0)
        {
          AlfaReference personRef = AlfaReference.Empty;
          // Without a rights manager the reference stays empty, so the query has no
          // ResponsibleUser condition and lists every application within the user's mandates.
          if (Cntx.RightsManager is not null)
            personRef = Cntx.RightsManager.PersonRef;

          string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Application");
          var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);

          AlfaSql sql = null;
          if (personRef.IsEmpty)
            sql = new AlfaSql("Application", iconprop, imgprops);
          else
          {
            sql = new AlfaSql("Application", iconprop, imgprops);
            sql.Where = "ResponsibleUser Contains '" + personRef + "'";
          }
          sql.Mandates = Cntx.UserMandateMask;
          var ds = Cntx.GetDataSet(sql);

          ExplorerManager.CreateNodes(aNode, ds, imgprops, true);
          // Added after the application nodes; CreateUserGroupNodes runs even with an empty person
          // reference.
          CreateUserGroupNodes(aNode, personRef);
        }
        else
        {
          // The node's class decides the expansion, and classes not listed get no sub-nodes.
          string cls = Cntx.GetClassName(aNode.Reference);
          switch (cls)
          {
            case "Application":
              AlfaInstance app = Cntx.GetInstance(aNode.Reference);

              // An application that can no longer be loaded gets no sub-nodes.
              if (app is null)
                return;

              AlfaRefArray refarr = ApplicationManager.GetVariants(Cntx, aNode.Reference);
              if (refarr.Count > 0)
              {
                string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Application");
                var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);
                var ds = Cntx.GetDataSet(refarr, iconprop, imgprops);

                ExplorerManager.CreateNodes(aNode, ds, imgprops, true);
              }

              refarr = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
              if (refarr.Count > 0)
              {
                string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "LocalComponent");
                var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);

                // Visible is fetched along with the image columns so that hidden local components
                // can be skipped.
                AlfaDataSet ds = Cntx.GetDataSet(refarr, iconprop + ",Visible", imgprops);
                AlfaIntArray indexes = ds.GetColIndexes(imgprops);
                int iconindx = ExplorerManager.GetIconColIndex(ds);

                for (int i = 0; i < ds.Count; i++)
                {
                  if (!ds.GetBool(i, "Visible"))
                    continue;
                  AlfaRefImage img = ds[i].GetRefImage(indexes, " ", true);
                  IAlfaExplNode instnode = aNode.CreateNode(img, ds[i].Stereotype);

                  instnode.CanHaveNodes = true;
                  if (iconindx != -1)
                    instnode.Picture = ds[i].GetString(iconindx, false);
                }
              }
              break;

            case "UserGroup":
              CreateUserGroupSubNodes(anExplorer, aNode, "Application");
              break;
          }
        }
      }
      catch (Exception e)
      {
        anExplorer.ErrorState.Set(e, AppError.Error);
      }
    }
  }

  /// <summary>
  /// Component explorer, working like the application explorer except that a component node lists
  /// only its visible local components.
  /// </summary>
  [AlfaClass("ExplorerHandler")]
  public class AAM_DocumentComponents_ExplorerHandler : DocumentObjects_ExplorerHandler
  {
    public AAM_DocumentComponents_ExplorerHandler ()
    {
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void GetExplorerSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode)
    {
      try
      {
        if (aNode.Level == 0)
        {
          AlfaReference personRef = AlfaReference.Empty;
          if (Cntx.RightsManager is not null)
            personRef = Cntx.RightsManager.PersonRef;

          string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Component");
          var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);
          AlfaSql sql = null;
          if (personRef.IsEmpty)
            sql = new AlfaSql("Component", iconprop, imgprops);
          else
          {
            sql = new AlfaSql("Component", iconprop, imgprops);
            sql.Where = "ResponsibleUser Contains '" + personRef + "'";
          }
          sql.Mandates = Cntx.UserMandateMask;
          var ds = Cntx.GetDataSet(sql);

          ExplorerManager.CreateNodes(aNode, ds, imgprops, true);
          CreateUserGroupNodes(aNode, personRef);
        }
        else
        {
          string cls = Cntx.GetClassName(aNode.Reference);
          switch (cls)
          {
            case "Component":
              AlfaInstance comp = Cntx.GetInstance(aNode.Reference);

              if (comp is null)
                return;

              AlfaRefArray refarr = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
              if (refarr.Count > 0)
              {
                string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "LocalComponent");
                var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);

                var ds = Cntx.GetDataSet(refarr, iconprop + ",Visible", imgprops);
                AlfaIntArray indexes = ds.GetColIndexes(imgprops);
                int iconindx = ExplorerManager.GetIconColIndex(ds);

                for (int i = 0; i < ds.Count; i++)
                {
                  if (!ds.GetBool(i, "Visible"))
                    continue;
                  AlfaRefImage img = ds[i].GetRefImage(indexes, " ", true);
                  IAlfaExplNode instnode = aNode.CreateNode(img, ds[i].Stereotype);

                  instnode.CanHaveNodes = true;
                  if (iconindx != -1)
                    instnode.Picture = ds[i].GetString(iconindx, false);
                }
              }
              break;

            case "UserGroup":
              CreateUserGroupSubNodes(anExplorer, aNode, "Component");
              break;
          }
        }
      }
      catch (Exception e)
      {
        anExplorer.ErrorState.Set(e, AppError.Error);
      }
    }
  }

  /// <summary>
  /// Device explorer. Device nodes get no sub-nodes and only group nodes expand; the root list
  /// passes false to CreateNodes where the other handlers pass true.
  /// </summary>
  [AlfaClass("ExplorerHandler")]
  public class AAM_DocumentDevices_ExplorerHandler : DocumentObjects_ExplorerHandler
  {
    public AAM_DocumentDevices_ExplorerHandler ()
    {
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void GetExplorerSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode)
    {
      try
      {
        if (aNode.Level == 0)
        {
          AlfaReference personRef = AlfaReference.Empty;
          if (Cntx.RightsManager is not null)
            personRef = Cntx.RightsManager.PersonRef;

          string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Device");
          var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);
          AlfaSql sql = null;
          if (personRef.IsEmpty)
            sql = new AlfaSql("Device", iconprop, imgprops);
          else
          {
            sql = new AlfaSql("Device", iconprop, imgprops);
            sql.Where = "ResponsibleUser Contains '" + personRef + "'";
          }
          sql.Mandates = Cntx.UserMandateMask;
          var ds = Cntx.GetDataSet(sql);

          ExplorerManager.CreateNodes(aNode, ds, imgprops, false);
          CreateUserGroupNodes(aNode, personRef);
        }
        else
        {
          string cls = Cntx.GetClassName(aNode.Reference);
          switch (cls)
          {
            case "UserGroup":
              CreateUserGroupSubNodes(anExplorer, aNode, "Device");
              break;
          }
        }
      }
      catch (Exception e)
      {
        anExplorer.ErrorState.Set(e, AppError.Error);
      }
    }
  }

  /// <summary>
  /// ICT object explorer. Beyond the root, every node is first expanded through
  /// ExplorerManager.GetExplorerNodes with the explorer definition, and group nodes also get their
  /// groups and ICT objects.
  /// </summary>
  [AlfaClass("ExplorerHandler")]
  public class AAM_DocumentICTObjects_ExplorerHandler : DocumentObjects_ExplorerHandler
  {
    protected ExplorerDef explDef = new ExplorerDef();

    public AAM_DocumentICTObjects_ExplorerHandler ()
    {
    }

    /// <summary>
    /// Reads the explorer definition once per handler instance while it is not initialized,
    /// preferring the explorer's own XML and falling back to its Parameters string; if both are
    /// empty, nothing is read. The cast fails for explorers that are not AlfaExplorer, and the
    /// exception ends in the handler's catch.
    /// </summary>
    protected void Init (IAlfaExplorer anExplorer)
    {
      if (!explDef.Initialized)
      {
        explDef = new ExplorerDef();

        string str = ((AlfaExplorer)anExplorer).ExplorerDef.XmlDef;
        if (str == "")
          str = anExplorer.Parameters;
        if (str != "")
          explDef.ReadXml(str);
      }
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void GetExplorerSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode)
    {
      try
      {
        Init(anExplorer);
        if (aNode.Level == 0)
        {
          AlfaReference personRef = AlfaReference.Empty;
          if (Cntx.RightsManager is not null)
            personRef = Cntx.RightsManager.PersonRef;

          string imgprops = ExplorerManager.GetImageProperties(Cntx, anExplorer, "ICTObject");
          var iconprop = ExplorerManager.AdjoinIconProperty(imgprops);
          AlfaSql sql = null;
          if (personRef.IsEmpty)
            sql = new AlfaSql("ICTObject", iconprop, imgprops);
          else
          {
            sql = new AlfaSql("ICTObject", iconprop, imgprops);
            sql.Where = "ResponsibleUser Contains '" + personRef + "'";
          }
          sql.Mandates = Cntx.UserMandateMask;
          var ds = Cntx.GetDataSet(sql);

          ExplorerManager.CreateNodes(aNode, ds, imgprops, true);
          CreateUserGroupNodes(aNode, personRef);
        }
        else
        {
          // The level passed on is one below the expanded node, with an empty extra-parameter
          // collection.
          ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, AlfaReference.Empty, explDef,
            new NameValueCollection(), aNode.Level + 1);

          string cls = Cntx.GetClassName(aNode.Reference);
          switch (cls)
          {
            case "UserGroup":
              CreateUserGroupSubNodes(anExplorer, aNode, "ICTObject");
              break;
          }
        }
      }
      catch (Exception e)
      {
        anExplorer.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
