using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;

/*
Below the first (Root) level of the tree the items are grouped in NodeGroups.
Type Direct (01) gets the objects in a property of the parent.
Type Back (02) matches the parent with backward a reference..
      Specify the class name and the target property in classname(targetprop).
Type Query (03) executes a standard query. Specify a classname, AQL or AlfaCaseSql.
      AQL example: Select(OT);From(AccountComponent);Where(Account = $S.Reference$, $S.Reference$ IsBackAdj ParameterIsToComponent).
      AlfaCaseSql example: Account = '$S.Reference$' And (Parent In '$S.Reference$:AccountComponent.ParameterIsToComponent')
Type Expr (04) executes the general query demultiplexer. Specify an explicit query in Query.
      This is the most flexible but also the slowest solution.

Subvalues ($Reference$, $Item$, $Section$, $ClassName$) are evaluated relative to the TreeNode
      unless they are directly in the query.
      Note: This ruling would conflict with a real ClassName query whose value has a classname dot like System.Boolen;
            in that case write 'System.Boolean'.
Where to find this text: (ObdaLix) > DDescr > (filename) > classes > (grouping) > Node > Instances > Tree > Treenode.
*/

namespace PrideRen {
/// <summary>
/// This class maintains a hierarchical tree or network of connected nodes with facilities to populate and extend it.
/// The purpose is mostly to present business objects in a tree of diagram.
/// There are two main uses:
///     1. To create a data tree from references (via diagram objects), from which a DataTableView can be created
///     2. To create a diagram object tree from a datatree.
/// 
/// Three operations can be distinguished: 
///     A. GetDataTreeByNodes, in which the node hierarchy is retrieved (getted) from the parents in a diagram object tree
///     or in which the node hierarchy is updated: any missing nodes are (re)created and added to the data tree
///     B. GetDataTree, in which the node hierarchy is (re)extended according to the node group structure instead of adding ready-made entries,
///     C. UpdateDataTree, in which the node hierarchy is not only (re)extended, but also updated with respect to diagram structure.
/// 
/// In cases B and C, the nodes are created anew from node entries and added to the data tree. 
/// First entries of all instances are read into node entries, after which nodes are created under the node entries. 
/// The actual retrieval clauses, with which nodes are created, are found in GetDataTree, GetDataTree and UpdateDataTree.
/// 
/// </summary>
public class DiagramDataTrees {

    public DiagramDataTrees(AlfaModelSource aMS) {
      ms = aMS;
    }

    public AlfaDataTree FirstTree {
      get {
        if(Trees.Count == 0) throw new AlfaSolutionException(Tr.Translate("No data provided"));
        return Trees[0];
      }
    }

    private AlfaModelSource ms;
    public Dictionary<AlfaReference, AlfaDataTreeNode> Nodes = new Dictionary<AlfaReference, AlfaDataTreeNode>();
    public List<AlfaDataTree> Trees = new List<AlfaDataTree>();

    public AlfaDataTree GetDataTreeByNodes(AlfaDiagramObjectArray nodes, AlfaAggregateNodeDefArray entries) {
      AlfaDataTree tree = new AlfaDataTree();
      GetDataTreeByNodes(tree, nodes, entries);
      Trees.Add(tree);
      return tree;
    }

    public AlfaDataTree GetDataTree(AlfaRefArray groupRefs, AlfaAggregateNodeDefArray entries) {
      AlfaDataTree tree = new AlfaDataTree();
      GetDataTree(tree, groupRefs, entries);
      Trees.Add(tree);
      return tree;
    }

    public AlfaDataTree UpdateDataTree(AlfaDiagramObjectArray nodes, AlfaAggregateNodeDefArray entries) {
      AlfaDataTree tree = new AlfaDataTree();
      UpdateDataTree(tree, nodes, entries);
      Trees.Add(tree);
      return tree;
    }

    /// <summary>
    /// A node group specifies how to fetch instances from a node in a data tree.
    /// This method checks what node group an instance matches, if any.
    /// </summary>
    private AlfaNodeGroup GetInstanceNodeGroup(AlfaInstance aParentInst, AlfaInstance anInst, List<AlfaNodeGroup> classGroups) {
      foreach(AlfaNodeGroup group in classGroups) {
        AlfaInstRefArray resultRefs = null;
        AlfaValue replyValue = null;
        switch(group.GroupType) {
          case NodeGroupType.PropertyBased:
            replyValue = ms.GetPathValueEx(aParentInst, group.Property, AlfaValueType.ReferenceArray);
            if (replyValue == null || !replyValue.Defined()) {
              continue;
            }
            resultRefs = replyValue.GetIReferences();
            break;
          case NodeGroupType.BackPropertyBased:
            AlfaSql asql = new AlfaSql(group.ClassName, "", "");
            // Selects the instances of ClassName whose BackProperty contains the parent's
            // reference, which is the reverse direction of PropertyBased.
            string where = group.BackProperty + " Contains '" + aParentInst.Reference.ToString() + "'";
            asql.Where = where;
            resultRefs = new AlfaInstRefArray(ms.GetDataSet(asql).GetRowsReferences());
            break;
          case NodeGroupType.QueryBased:
            if (group.Query == "") {
              continue;
            }
            // Substitutes the parent's reference into the query text before it is parsed, so the
            // query can refer to the current parent.
            string sqltext = AlfaSql.GetParametrizedSql(ms, group.Query, aParentInst.Reference, AlfaReference.Empty, null);
            // AQL text runs as a full query. Anything else is taken as a where clause on
            // ClassName.
            if (AlfaSqlParser.IsAQL(sqltext)) {
              AlfaSqlQuery aquery = AlfaReportManager.CreateAlfaSqlQuery(ms.Context, sqltext);
              resultRefs = new AlfaInstRefArray(ms.GetDataSet(aquery).GetRowsReferences());
            } else {
              AlfaSql asql2 = new AlfaSql(group.ClassName, "", "");
              asql2.Where = sqltext;
              resultRefs = new AlfaInstRefArray(ms.GetDataSet(asql2).GetRowsReferences());
            }
            break;
          case NodeGroupType.NativeSqlBased:
            if (group.Query == "") {
              continue;
            }
            GeneralQueryExecutor pgq = new GeneralQueryExecutor(ms);
            AlfaDataSet pgqRes = pgq.ExecuteQuery(group.Query, "", aParentInst.Reference, AlfaReference.Empty, null, null);   
            resultRefs = new AlfaInstRefArray(pgqRes.GetRowsReferences());
            break;
        }
        // The first group that yields the instance wins, so the order of classGroups decides which
        // property name the node gets. Null means no group produced it.
        if (resultRefs != null && resultRefs.Contains(anInst.Reference)) {
          return group;
        }
      }
      return null;
    }

    /// <summary>
    /// This creates and returns a node for an instance and attaches it to the parent node.
    /// It also adds it to the dictionary of all nodes and sets its values according to desired entries.
    /// </summary>
    protected AlfaDataTreeNode CreateChildNodeWithValues(AlfaDataTreeNode aParentNode, AlfaInstance anInst, string aPropertyName, AlfaAggregateNodeDef anEntry) {
      if (anInst == null) return null;
      AlfaReference objRef = anInst.Reference;
      AlfaDataTreeNode node = aParentNode.CreateEmptyNode(objRef);
      node.PropertyName = aPropertyName;
      node.ClassName = anInst.Class.Name;
      node.Level = aParentNode.Level + 1;
      // Overwrites any earlier entry for the same reference, so Nodes always maps to the most
      // recently created node.
      Nodes[objRef] = node;
      if (anEntry != null) SetNodeValues(node, anInst, anEntry);
      return node;
    }

    protected void SetNodeValues(AlfaDataTreeNode aNode, AlfaInstance anInst, AlfaAggregateNodeDef anEntry) {
      if (anInst == null) return;
      if (anEntry != null) {
        AlfaStrArray props = anEntry.ShowProps;
        for (int i = 0; i < props.Count; i++) {
          // Pseudo-properties give the class name and skip path evaluation. "<ClassCaption>"
          // currently also yields the class name.
          if (props[i] == "<ClassName>") {
            aNode.Values.Add(new AlfaStrValue(anInst.Class.Name));
          } else if (props[i] == "<ClassCaption>") {
            aNode.Values.Add(new AlfaStrValue(anInst.Class.Name));
          } else {
            // valueTypes is indexed in parallel with ShowProps and is filled by GetValueTypes,
            // which the public builders call first.
            AlfaValue val = ms.GetPathValueEx(anInst, props[i], anEntry.valueTypes[i]);
            if (val != null) {
              aNode.Values.Add(val.GetCopy());
            } else {
              // An empty string keeps Values aligned with ShowProps when a path yields nothing.
              aNode.Values.Add(new AlfaStrValue());
            }
          }
        }
      }
    }

    /// <summary>
    /// When a node was found for another node, check if the found node has
    /// the same name as the current node. If so, add it and return it.
    /// Otherwise create a shadow node that is a copy of the found node with
    /// the new node's report path name. Add the shadow node, and return it.
    /// </summary>
    protected AlfaDataTreeNode CreateAddFoundNode(AlfaDataTreeNode aParentNode, AlfaDataTreeNode aNode, string aPropertyName) {
      // A node that is reached under the same property name is shared as is. Under another name a
      // shadow copy is made, because PropertyName is stored on the node itself.
      if (aNode.PropertyName == aPropertyName) {
        aParentNode.Nodes.Add(aNode);
      } else {
        AlfaDataTreeNode node = aParentNode.CreateEmptyNode(aNode.Reference);
        node.PropertyName = aPropertyName;
        node.ClassName = aNode.ClassName;
        node.Level = aParentNode.Level + 1;
        // The shadow gets its own value array but shares the child nodes, so later changes to the
        // original's children list are not mirrored, while changes inside a child are.
        node.Values = new AlfaValArray(aNode.Values);
        foreach (AlfaDataTreeNode childNode in aNode.Nodes) {
          node.Nodes.Add(childNode);
        }
        AlfaDataTreeNodeArray shadows;
        // ShadowNodes keeps every copy per reference, since one instance can appear under several
        // property names.
        if (!ShadowNodes.TryGetValue(aNode.Reference, out shadows)) {
          shadows = new AlfaDataTreeNodeArray();
          ShadowNodes.Add(aNode.Reference, shadows);
        }
        shadows.Add(node);
        aNode = node;
      }
      return aNode;
    }

    /// <summary>
    /// Gets references to instances related to the specified instance, according to the specified group definition.
    /// </summary>
    protected AlfaInstRefArray GetNextReferences(AlfaInstance anInst, AlfaNodeGroup aGroupDef) {
      AlfaInstRefArray resultRefs = null;
      AlfaValue replyValue = null;
      switch(aGroupDef.GroupType) {
        case NodeGroupType.PropertyBased:
          replyValue = ms.GetPathValueEx(anInst, aGroupDef.Property, AlfaValueType.ReferenceArray);
          if (replyValue == null || !replyValue.Defined()) {
            return null;
          }
          resultRefs = replyValue.GetIReferences();
          // Each branch sorts its result so children have a stable order. The exception is AQL
          // that has its own sort properties, which keep the query order. Native SQL results keep
          // whatever order the executor returns.
          resultRefs.Sort(new AlfaReferenceComparer());
          break;                    
        case NodeGroupType.BackPropertyBased:
          AlfaSql asql = new AlfaSql(aGroupDef.ClassName, "", "");
          string where = aGroupDef.BackProperty + " Contains '" + anInst.Reference.ToString() + "'";
          asql.Where = where;
          AlfaRefArray refs = ms.GetDataSet(asql).GetRowsReferences();
          refs.SortByIds();
          resultRefs = new AlfaInstRefArray(refs);
          break;
        case NodeGroupType.QueryBased:
          if (aGroupDef.Query == "") {
            return null;
          }
          string sqltext = AlfaSql.GetParametrizedSql(ms, aGroupDef.Query, anInst.Reference, AlfaReference.Empty, null);
          if (AlfaSqlParser.IsAQL(sqltext)) {
            AlfaSqlQuery aquery = AlfaReportManager.CreateAlfaSqlQuery(ms.Context, sqltext);
            AlfaRefArray arefs = ms.GetDataSet(aquery).GetRowsReferences();
            // Keeps the order the query asks for, and sorts by id only when the query gives none.
            if (aquery.SortProperties.Count == 0) {
              arefs.SortByIds();
            }
            resultRefs = new AlfaInstRefArray(arefs);
          } else {
            AlfaSql asql2 = new AlfaSql(aGroupDef.ClassName, "", "");
            asql2.Where = sqltext;
            AlfaRefArray refs2 = ms.GetDataSet(asql2).GetRowsReferences();
            refs2.SortByIds();
            resultRefs = new AlfaInstRefArray(refs2);
          }
          break;
        case NodeGroupType.NativeSqlBased:
          if (aGroupDef.Query == "") {
            return null;
          }
          GeneralQueryExecutor pgq = new GeneralQueryExecutor(ms);
          AlfaDataSet pgqRes = pgq.ExecuteQuery(aGroupDef.Query, "", anInst.Reference, AlfaReference.Empty, null, null);   
          resultRefs = new AlfaInstRefArray(pgqRes.GetRowsReferences());
          break;
      }
      return resultRefs;
    }

    public Dictionary<AlfaReference, AlfaDataTreeNodeArray> ShadowNodes = new Dictionary<AlfaReference, AlfaDataTreeNodeArray>();

    /// <summary>
    /// This method builds a tree starting from a list of references, according to the passed hierarchy definitions.
    /// The result is a tree (empty or filled with root references/instances and then their children).
    /// </summary>
    protected void GetDataTree(AlfaDataTree aTree, AlfaRefArray groupRefs, AlfaAggregateNodeDefArray entries) {
      for (int i = 0; i < entries.Count; i++) {
        AlfaAggregateNodeDef entry = entries[i];
        // Must run before any SetNodeValues call, which reads entry.valueTypes.
        entry.GetValueTypes(ms);  // This is necessary to ensure that all valuetypes are available.
        aTree.AddClassEntry(entry.ClassName, "", entry.ShowProps.ToCommaString());
      }

      AlfaInstRefArray irefs = new AlfaInstRefArray(groupRefs);
      ms.GetInstances(irefs);
      for (int i = 0; i < irefs.Count; i++) {
        AlfaDataTreeNode node = null;
        // A start ref that already has a node, from this tree or an earlier one, becomes a root
        // without being rebuilt.
        Nodes.TryGetValue(irefs[i], out node);
        if (node != null) {
          aTree.Roots.Add(node);
        } else {
          AlfaInstance inst = irefs[i].Instance;
          if (inst != null) {
            node = aTree.CreateEmptyNode(inst.Reference);
            node.ClassName = inst.Class.Name;
            aTree.Roots.Add(node);
            Nodes[irefs[i]] = node;
            AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
            if (entry != null) {
              SetNodeValues(node, inst, entry);
              GetDataTree(node, inst, entry, entries);
            }
          }            
        }
      }
    }

    /// <summary>
    /// This method constructs the subtree of a node from an aggregation.
    /// </summary>
    protected void GetDataTree(AlfaDataTreeNode aParentNode, AlfaInstance anInst, AlfaAggregateNodeDef aParentEntry, AlfaAggregateNodeDefArray entries) {
      // A class entry without groups is a leaf.
      if (aParentEntry.Groups.Count == 0) {
        return;
      }
      int childnodecount = 0;
      int threshold = aParentEntry.ChildNodeThreshold;
      for (int groupindex = 0; groupindex < aParentEntry.Groups.Count; groupindex++) {
        // Checked before each group, because a group can fill the budget and every later group is
        // then skipped. A threshold of zero or less means no limit.
        if (threshold > 0 && (childnodecount >= threshold)) {
          return;
        }
        AlfaNodeGroup diagramObjectGroupDef = (AlfaNodeGroup)aParentEntry.Groups[groupindex];
        AlfaInstRefArray resultRefs = GetNextReferences(anInst, diagramObjectGroupDef);
        if (resultRefs != null) {
          string propertyname = diagramObjectGroupDef.ToIdString();
          // Walks backwards so RemoveAt leaves the indexes still to be visited unchanged. A ref
          // that would close a loop through an ancestor is dropped, which stops endless recursion
          // on cyclic data.
          for(int i = resultRefs.Count - 1; i >= 0; i--) {
            if (aParentNode.IsLoopReference(resultRefs[i])) {
              resultRefs.RemoveAt(i);
            }
          }
          if (resultRefs.Count == 0) {
            continue;
          }
          if (threshold > 0 && (childnodecount + resultRefs.Count) > threshold) {
            // Trims the tail so the running total lands exactly on the threshold. Example:
            // threshold 10, 7 already added, 5 new refs: RemoveRange(3, 2) keeps the first 3,
            // giving 10.
            resultRefs.RemoveRange(threshold - childnodecount, childnodecount + resultRefs.Count - threshold);
          }
          if (resultRefs.Count != 0) {
            ms.GetInstances(resultRefs);
            childnodecount += resultRefs.Count;
            for (int i = 0; i < resultRefs.Count; i++) {
              AlfaDataTreeNode node;
              // An instance already in the tree is reused instead of being expanded again, so a
              // shared object is queried and built only once across all trees of this instance.
              if (Nodes.TryGetValue(resultRefs[i], out node)) {
                CreateAddFoundNode(aParentNode, node, propertyname);
              } else {
                AlfaInstance inst = resultRefs[i].Instance;
                if (inst == null) continue;
                AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
                node = CreateChildNodeWithValues(aParentNode, inst, propertyname, entry);
                if (entry != null) {
                  GetDataTree(node, inst, entry, entries);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Iterates over an existing diagram to update an existing data tree. First, the objects in the diagram
    /// are enumerated, and then they are prebuffered for effiency. Then an aggregation hierarchy is created.
    /// Do not use it for one object, but use UpdateDataTree(AlfaDiagramObject, AlfaInstance, AlfaAggregateNodeDef, AlfaAggregateNodeDefArray)
    /// instead.
    /// </summary>
    protected void UpdateDataTree(AlfaDataTree aTree, AlfaDiagramObjectArray nodes, AlfaAggregateNodeDefArray entries) {
      for (int i = 0; i < entries.Count; i++) {
        AlfaAggregateNodeDef entry = entries[i];
        entry.GetValueTypes(ms);  // Otherwise it will not be complete.
        aTree.AddClassEntry(entry.ClassName, "", entry.ShowProps.ToCommaString());
      }
      // Collects the distinct non-empty refs so every instance is fetched in one batch call
      // instead of once per object.
      RefHashArray prebuffer = new RefHashArray();
      for(int objIndex = 0; objIndex < nodes.Count; objIndex++) {
        AlfaDiagramObject nodeObj = nodes[objIndex];
        if (!nodeObj.ObjRef.IsEmpty) {
          prebuffer.Adjoin(nodeObj.ObjRef);
        }
      }
      AlfaInstRefArray irefs = new AlfaInstRefArray(prebuffer.RefArray);
      ms.GetInstances(irefs);
      Dictionary<AlfaReference, AlfaInstance> instsByRef = new Dictionary<AlfaReference, AlfaInstance>();
      for(int i = 0; i < irefs.Count; i++) {
        AlfaInstance inst = irefs[i].Instance;
        // Instances that cannot be loaded are left out, and their diagram objects are skipped
        // below.
        if (inst != null) instsByRef.Add(inst.Reference, inst);
      }
      for(int i = 0; i < nodes.Count; i++) {
        AlfaDiagramObject nodeObj = nodes[i];
        AlfaInstance inst;
        if (!nodeObj.ObjRef.IsEmpty && instsByRef.TryGetValue(nodeObj.ObjRef, out inst)) {
          AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
          AlfaDataTreeNode node;
          if (Nodes.TryGetValue(nodeObj.ObjRef, out node)) {
            aTree.Roots.Add(node);
          } else {
            node = aTree.CreateEmptyNode(inst.Reference);
            node.ClassName = inst.Class.Name;
            aTree.Roots.Add(node);
            Nodes[nodeObj.ObjRef] = node;
            node.Tag = entry;
            // entry can be null here. SetNodeValues then adds no values.
            SetNodeValues(node, inst, entry);
          }
          // Links the diagram object to its data node. The nested GetDataTreeByNodes depends on
          // SystemTag pointing to the parent's node.
          nodeObj.SystemTag = node;
          // entry can be null, and the nested overload reads aParentEntry.Groups.
          if (entry != null) UpdateDataTree(nodeObj, node, inst, entry, entries);
        }
      }
    }

    /// <summary>
    /// See UpdateDataTree(AlfaDataTree, AlfaDiagramObjectArray, AlfaAggregateNodeDefArray). This method is, however,
    /// a method to be used for a single object.
    /// </summary>
    protected void UpdateDataTree(AlfaDiagramObject aParentObject, AlfaDataTreeNode aParentNode, AlfaInstance anInst, AlfaAggregateNodeDef aParentEntry, AlfaAggregateNodeDefArray entries) {
      if (aParentEntry.Groups.Count == 0) {
        return;
      }
      int childnodecount = 0;
      int threshold = aParentEntry.ChildNodeThreshold;
      Dictionary<AlfaReference, AlfaInstRef> instrefByRef = new Dictionary<AlfaReference, AlfaInstRef>();
      List<Tuple<AlfaNodeGroup, AlfaInstRefArray>> tupleInstRefList = new List<Tuple<AlfaNodeGroup, AlfaInstRefArray>>();
      List<Tuple<AlfaNodeGroup, AlfaInstRefArray>> tupleInstByRefExistsList = new List<Tuple<AlfaNodeGroup, AlfaInstRefArray>>();
      Dictionary<AlfaReference, AlfaDiagramObject> diagramObjectsByRef = new Dictionary<AlfaReference, AlfaDiagramObject>();
      // Maps refs to the diagram objects nested in the parent. When a ref appears twice, the last
      // object wins.
      foreach(AlfaDiagramObject diagramObject in aParentObject.Group) {
        if (!diagramObject.ObjRef.IsEmpty) {
          diagramObjectsByRef[diagramObject.ObjRef] = diagramObject;
        }
      }

      for (int groupindex = 0; groupindex < aParentEntry.Groups.Count; groupindex++) {
        AlfaNodeGroup diagramObjectGroupDef = (AlfaNodeGroup)aParentEntry.Groups[groupindex];
        AlfaInstRefArray resultRefs = GetNextReferences(anInst, diagramObjectGroupDef);
        if (resultRefs != null) {
          AlfaInstRefArray resultInstRefNodeListExists = new AlfaInstRefArray();
          // Walks backwards so RemoveAt does not shift entries that are still to be visited. A ref
          // in a loop is dropped and never recorded; a ref that is already drawn moves to the
          // "exists" list for the same group.
          for (int i = resultRefs.Count - 1; i >= 0; i--) {
            if (aParentNode.IsLoopReference(resultRefs[i])) {
              resultRefs.RemoveAt(i);
              continue;
            } else {
              instrefByRef[resultRefs[i]] = resultRefs[i];
            }
            AlfaDiagramObject diagramObject;
            if (diagramObjectsByRef.TryGetValue(resultRefs[i], out diagramObject)) {
              resultInstRefNodeListExists.Add(resultRefs[i]);
              resultRefs.RemoveAt(i);
            }
          }
          if (resultInstRefNodeListExists.Count > 0) {
            tupleInstByRefExistsList.Add(new Tuple<AlfaNodeGroup, AlfaInstRefArray>(diagramObjectGroupDef, resultInstRefNodeListExists));
          }
          if (resultRefs.Count == 0) {
            continue;
          }
          tupleInstRefList.Add(new Tuple<AlfaNodeGroup, AlfaInstRefArray>(diagramObjectGroupDef, resultRefs));
        }
      }
      if (tupleInstByRefExistsList.Count > 0) {
        // Groups whose children already appear in the diagram are handled first, so the child
        // limit never drops objects that are already drawn in favour of new ones.
        tupleInstRefList.InsertRange(0, tupleInstByRefExistsList);
      }

      foreach (Tuple<AlfaNodeGroup, AlfaInstRefArray> tupleListEntry in tupleInstRefList) {
        AlfaNodeGroup diagramObjectGroupDef = tupleListEntry.Item1;
        AlfaInstRefArray resultRefs = tupleListEntry.Item2;
        if (threshold > 0 && (childnodecount + resultRefs.Count) > threshold) {
          // Same cut as in GetDataTree: with threshold 10, 7 counted and 5 refs, RemoveRange(3, 2)
          // keeps 3. Because the diagram-backed groups were moved to the front, they take the
          // budget before groups not yet drawn.
          resultRefs.RemoveRange(threshold - childnodecount, childnodecount + resultRefs.Count - threshold);
        }
        if (resultRefs.Count != 0) {
          string propertyname = diagramObjectGroupDef.ToIdString();
          ms.GetInstances(resultRefs);
          childnodecount += resultRefs.Count;
          for (int i = 0; i < resultRefs.Count; i++) {
            AlfaDataTreeNode node;
            if (Nodes.TryGetValue(resultRefs[i], out node)) {
              CreateAddFoundNode(aParentNode, node, propertyname);
            } else {
              AlfaInstance inst = resultRefs[i].Instance;
              if (inst != null) {
                AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
                node = CreateChildNodeWithValues(aParentNode, inst, propertyname, entry);
                if (entry != null) {
                  AlfaDiagramObject diagramObject;
                  // A child that is drawn keeps following the diagram's nesting. One that is not
                  // drawn is expanded by the group rules alone.
                  if (diagramObjectsByRef.TryGetValue(inst.Reference, out diagramObject)) {
                    UpdateDataTree(diagramObject, node, inst, entry, entries);
                  } else {
                    GetDataTree(node, inst, entry, entries);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// GDT01-1
    /// </summary>
    /// <param name="aParentNode"></param>
    /// <param name="aParentInst"></param>
    /// <param name="aParentEntry"></param>
    protected void GetDataTreeByNodes(AlfaDiagramObject aParentNode, AlfaInstance aParentInst, AlfaAggregateNodeDef aParentEntry, AlfaAggregateNodeDefArray entries) {
      // Set by the caller just before the recursive call, so for a drawn object it is the node of
      // aParentNode.
      AlfaDataTreeNode selfNode = aParentNode.SystemTag as AlfaDataTreeNode;
      AlfaDiagramObjectArray diagramGroup = aParentNode.Group;
      RefHashArray prebuffer = new RefHashArray();
      for(int objIndex = 0; objIndex < diagramGroup.Count; objIndex++) {
        AlfaDiagramObject nodeObj = diagramGroup[objIndex];
        if (!nodeObj.ObjRef.IsEmpty) {
          prebuffer.Adjoin(nodeObj.ObjRef);
        }
      }
      AlfaInstRefArray irefs = new AlfaInstRefArray(prebuffer.RefArray);
      ms.GetInstances(irefs);
      Dictionary<AlfaReference, AlfaInstance> instsByRef = new Dictionary<AlfaReference, AlfaInstance>();
      for(int i = 0; i < irefs.Count; i++) {
        AlfaInstance inst = irefs[i].Instance;
        if (inst != null) instsByRef.Add(inst.Reference, inst);
      }
      List<AlfaNodeGroup> groups = new List<AlfaNodeGroup>();
      for (int i = 0; i < diagramGroup.Count; i++) {
        AlfaDiagramObject diagramRefObj = diagramGroup[i];
        AlfaInstance inst;
        if (!diagramRefObj.ObjRef.IsEmpty && instsByRef.TryGetValue(diagramRefObj.ObjRef, out inst)) {
          AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
          AlfaDataTreeNode node;
          if (Nodes.TryGetValue(diagramRefObj.ObjRef, out node)) {
            // Adds an existing node only when the parent does not list it yet, which keeps
            // repeated runs from making duplicate children.
            if ((selfNode.Nodes?.IndexOf(diagramRefObj.ObjRef) ?? -1) == -1) {
              // Determine the node group of which this node is a child and add it.
              groups.Clear();
              aParentEntry?.GetClassNodeGroups(inst.Class, groups);
              AlfaNodeGroup foundGroup = GetInstanceNodeGroup(aParentInst, inst, groups);
              if (foundGroup != null) {
                string propertyname = foundGroup.ToIdString();
                node = CreateAddFoundNode(selfNode, node, propertyname);
              } else {
                // No group explains the link, so the node is attached as it is and keeps its
                // earlier property name.
                selfNode.Nodes.Add(node);
              }
            }
          } else {
            // Determine the node group of which this node is a child and add it.
            groups.Clear();
            aParentEntry?.GetClassNodeGroups(inst.Class, groups);
            AlfaNodeGroup foundGroup = GetInstanceNodeGroup(aParentInst, inst, groups);
            // With no matching group the child keeps an empty property name. It is still added
            // because the diagram nests it.
            string propertyname = "";
            if (foundGroup != null) {
              propertyname = foundGroup.ToIdString();
            }
            node = CreateChildNodeWithValues(selfNode, inst, propertyname, entry);
          }
          diagramRefObj.SystemTag = node;
          // Recursion follows the diagram's nesting, not the group rules, so it ends where the
          // diagram ends.
          GetDataTreeByNodes(diagramRefObj, inst, entry, entries);
        }
      }
    }

    /// <summary>
    /// GDT02
    /// </summary>
    /// <param name="aTree"></param>
    /// <param name="nodes"></param>
    /// <param name="entries"></param>
    //    Base
    //      Start     GetDataTreeByNodes(aTree, nodes, entries)        
    //      Treat     GetDataTreeByNodes(diagramRefObj, inst, entry, entries)
    protected void GetDataTreeByNodes(AlfaDataTree aTree, AlfaDiagramObjectArray nodes, AlfaAggregateNodeDefArray entries) {
      for (int i = 0; i < entries.Count; i++) {
        AlfaAggregateNodeDef entry = entries[i];
        entry.GetValueTypes(ms);  // Otherwise it will not be complete.
        aTree.AddClassEntry(entry.ClassName, "", entry.ShowProps.ToCommaString());
      }
      RefHashArray prebuffer = new RefHashArray();
      for(int objIndex = 0; objIndex < nodes.Count; objIndex++) {
        AlfaDiagramObject nodeObj = nodes[objIndex];
        if (!nodeObj.ObjRef.IsEmpty) {
          prebuffer.Adjoin(nodeObj.ObjRef);
        }
      }
      AlfaInstRefArray irefs = new AlfaInstRefArray(prebuffer.RefArray);
      ms.GetInstances(irefs);
      Dictionary<AlfaReference, AlfaInstance> instsByRef = new Dictionary<AlfaReference, AlfaInstance>();
      for(int i = 0; i < irefs.Count; i++) {
        AlfaInstance inst = irefs[i].Instance;
        if (inst != null) instsByRef.Add(inst.Reference, inst);
      }
      for(int i = 0; i < nodes.Count; i++) {
        AlfaDiagramObject nodeObj = nodes[i];
        AlfaInstance inst;
        if (!nodeObj.ObjRef.IsEmpty && instsByRef.TryGetValue(nodeObj.ObjRef, out inst)) {
          AlfaAggregateNodeDef entry = entries.Find(inst.Class.Name);
          AlfaDataTreeNode node;
          // A ref already known from an earlier build is reused as a root, so its values and
          // children are kept.
          if (Nodes.TryGetValue(nodeObj.ObjRef, out node)) {
            aTree.Roots.Add(node);
          } else {
            node = aTree.CreateEmptyNode(inst.Reference);
            node.ClassName = inst.Class.Name;
            aTree.Roots.Add(node);
            Nodes[nodeObj.ObjRef] = node;
            node.Tag = entry;
            if (entry != null) {
              SetNodeValues(node, inst, entry);
            }
          }
          nodeObj.SystemTag = node;
          GetDataTreeByNodes(nodeObj, inst, entry, entries);
        }
      }
    }
  }  
}
