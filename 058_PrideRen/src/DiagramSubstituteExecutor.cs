/*
 * Rebinds a diagram node to another object reference, then reconciles only the links touching that
 * node through the connection rescan of the DiagramEngineActionExecutor base. SubstituteNode
 * collects the node and its directly linked neighbours, rebuilds the node's data tree and loads
 * isolated connections for the references below them. It then seeds links with the node's
 * non-generated links as candidates. The overrides limit the rescan to pairs including the
 * substituted node and remove each candidate they match to a connection. RescanConnectionParams
 * carries one from/to pair and its reference sets through that rescan.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using ObdaLix;
using MibeNor;

namespace PrideRen
{
  public class DiagramSubstituteExecutor : DiagramEngineActionExecutor
  {
    /// <summary>
    /// The overrides compare against this field, so SubstituteNode must set it before the base
    /// rescan runs.
    /// </summary>
    protected AlfaDiagramNode substituteNode; 

    public DiagramSubstituteExecutor(DiagramBaseEngine anEngine)
      : base(anEngine)
    {}

    /// <summary>
    /// Returns true when the node has no links or the rescan ran, and false when the data tree has
    /// no root for the new reference. The new reference and the Modified flag are applied in every
    /// case.
    /// </summary>
    public bool SubstituteNode(AlfaDiagramNode node, AlfaReference aRef) 
    {
      /*ensures new ref*/ 
      node.ObjRef = aRef;
      node.Modified = true;
      if(node.Outputs.Count == 0 &&  node.Inputs.Count == 0) 
      {
        return true; 
      }

      substituteNode = node;
      /*collect reachable nodes*/ 
      nodes = new AlfaDiagramObjectArray();
      nodes.Add(substituteNode);
      for (int i = 0; i < node.Outputs.Count; i++) 
      {
        AlfaDiagramNode nd = node.Outputs[i].To;
        if (nd != null)
        { 
          // Neighbours whose reference has class id 0 are left out, and IndexOf keeps a node
          // joined by several links from being added twice.
          if (nd.ObjRef.ClassId != 0 && nodes.IndexOf(nd) == -1) 
          {
            nodes.Add(nd);
          }
        }
      }
      for (int i = 0; i < node.Inputs.Count; i++) 
      {
        AlfaDiagramNode nd = node.Inputs[i].From;
        if (nd != null)
        {
          if (nd.ObjRef.ClassId != 0 && nodes.IndexOf(nd) == -1) 
          {
            nodes.Add(nd);
          }
        }
      }
      AlfaAggregateNodeDefArray anArr = GetAggregateNodeDefs();
      AlfaRefArray grefs = new AlfaRefArray(nodes.Count);
      grefs.Add(substituteNode.ObjRef);
      DiagramDataTrees dtbuild = new DiagramDataTrees(ms);
      AlfaDataTree tree = dtbuild.GetDataTree(grefs, anArr);
      int idx = tree.Roots.IndexOf(substituteNode.ObjRef);
      // With no root for the reference there is nothing to attach, so the method stops after the
      // reference change.
      if(idx == -1) 
      {
        return false;
      }
      if (diagram.LayoutMode == true)
      {
        engine.Synchronize();
      }
      AlfaDataTreeNode root = tree.Roots[idx]; 
      substituteNode.SystemTag = root;
      substituteNode.NodeDef = anArr.FindNodeDef(root.ClassName); 
      root.Tag = anArr.Find(root.ClassName);
      RescanGroupNode(substituteNode, false, false);
      substituteNode.Marked = true;

      AlfaRefArray refs = new AlfaRefArray(nodes.Count);
      // Each collected node whose SystemTag holds a data tree node contributes every reference
      // beneath it; the rest add nothing.
      for (int i = 0; i < nodes.Count; i++) 
      {
        if (nodes[i].SystemTag != null)
        {
          ((AlfaDataTreeNode)nodes[i].SystemTag).GetAllChildReferences(refs);
        }
      }

      refs.RemoveDuplications();
      LoadIsolatedConnections(refs);

      // Only non-generated links of the substituted node become candidates.
      links = new AlfaDiagramObjectArray(nodes.Count);
      for (int i = 0; i < node.Outputs.Count; i++) 
      {
        AlfaDiagramLink link = node.Outputs[i];
        if (!link.Generated) 
        {
          links.Add(link);
        }
      }
      for (int i = 0; i < node.Inputs.Count; i++) 
      {
        AlfaDiagramLink link = node.Inputs[i];
        if (!link.Generated) 
        { 
          links.Add(link);
        }
      } 

      GetAllDiagramLinks();
      RescanConnections();
      return true;
    }
    
    /// <summary>
    /// Accepts only from/to pairs in which one end is the substituted node.
    /// </summary>
    protected override bool IsValidConnectionNodes(RescanConnectionParams param, 
      AlfaDiagramNode fromNode, AlfaDiagramNode toNode) 
    {
      if(fromNode == substituteNode || toNode == substituteNode) 
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Matches plain links, whose reference has class id 0, from fromNode to toNode. The loop walks
    /// fromNode.Outputs, not the candidate list, so removing from links and allLinks does not
    /// disturb it. A non-generated user link stays a candidate unless the diagram manager has a
    /// user link for this connection and its source.
    /// </summary>
    protected override void RescanSimpleConnections(RescanConnectionParams param) 
    {
      if(CheckSimpleConnections(param) == true) 
      {
        AlfaDiagramLink existLink = null;
        for (int i = 0; i < param.fromNode.Outputs.Count; i++) 
        {
          existLink = param.fromNode.Outputs[i];
          if(existLink.ObjRef.ClassId == 0 &&
            existLink.To != null && existLink.To == param.toNode && links.IndexOf(existLink) != -1) 
          {
            if (!existLink.Generated && existLink is AlfaDiagramUserLink)
            {
              AlfaDiagramUserLink uLink = (AlfaDiagramUserLink)existLink;
              if (!diagram.DiagramManager.HasUserLink(param.con, uLink.LinkSource))
                continue;
            }
            links.Remove(existLink);
            allLinks.Remove(existLink);
          }
        }
      }
    }
    /// <summary>
    /// References present in both sets are matched to existing object links; for example, outputs
    /// {A, B} and inputs {B, C} give {B}. The loop runs backwards so RemoveAt(j) never shifts an
    /// unvisited item. A reference is dropped if its class is unknown or not derived from the link
    /// class. On a rescan connection, it is also dropped when an existing link for it lies outside
    /// the candidates.
    /// </summary>
    protected override void RescanComplexConnections(RescanConnectionParams param, RefHashArray outputs, RefHashArray inputs) 
    {
      if (outputs == null || inputs == null) return;
      AlfaRefArray intraRefs = outputs.Intersection(inputs).RefArray;
      if(intraRefs.Count == 0) 
      {
        return;
      }
      for(int j = intraRefs.Count - 1; j >= 0; j--) 
      {
        AlfaReference intraRef = intraRefs[j];
        AlfaClass cl = ms.FindClassById(intraRef.ClassId);
        if(cl == null || !cl.HasParent(param.con.LinkClass)) 
        {
          intraRefs.RemoveAt(j);
          continue;
        }
        if(param.con.Rescan) 
        {
          AlfaDiagramLink suchLink = FindExistingConnection(allLinks,param.con, param.fromRef, param.toRef, intraRef);
          if(suchLink != null && !links.Contains(suchLink)) 
          {
            intraRefs.RemoveAt(j);
            continue;
          }
        }
        // The first matching candidate is rebound to this reference and connection and marked
        // modified. The break lets each reference claim at most one link. Unlike the simple case,
        // any user link is checked here, generated or not.
        for (int i = 0; i < param.fromNode.Outputs.Count; i++) 
        {
          AlfaDiagramLink existLink = param.fromNode.Outputs[i];
          if(existLink.ObjRef.ClassId != 0 &&
            existLink.To != null && existLink.To == param.toNode && links.IndexOf(existLink) != -1) 
          {
            if (existLink is AlfaDiagramUserLink) 
            {
              AlfaDiagramUserLink uLink = (AlfaDiagramUserLink)existLink;
              if (!diagram.DiagramManager.HasUserLink(param.con, uLink.LinkSource))
                continue;
            }
            existLink.ObjRef = intraRef;
            existLink.ConDef = param.con;
            existLink.Modified = true;
            intraRefs.RemoveAt(j);
            links.Remove(existLink);
            allLinks.Remove(existLink);
            break;
          }
        }
      }
    }
  }


  public class RescanConnectionParams 
  {
    public AlfaConnectionDescription con;
    public AlfaDiagramNode fromNode;
    public AlfaDiagramNode toNode;
    public AlfaReference     fromRef;
    public AlfaReference     toRef;
    public RefHashArray implicitFromRefs;
    public RefHashArray implicitToRefs;
    public RefHashArray outputs;
    public RefHashArray inputs;
    public RefHashArray implicitOutputs;
    public RefHashArray implicitInputs;

    public RescanConnectionParams()
    {
    }

    public RescanConnectionParams(RescanConnectionParams aParam)
    {
        con = aParam.con;
        fromNode = aParam.fromNode;
        toNode = aParam.toNode;
        fromRef = aParam.fromRef;
        toRef = aParam.toRef;
        implicitFromRefs = aParam.implicitFromRefs;
        implicitToRefs = aParam.implicitToRefs;
        outputs = aParam.outputs;
        inputs = aParam.inputs;
        implicitOutputs = aParam.implicitOutputs;
        implicitInputs = aParam.implicitInputs;
    }

    /// <summary>
    /// Returns the outputs field itself when there are no implicit outputs and implicitOutputs when
    /// outputs is null. A union is built only when both exist, and both null gives null.
    /// </summary>
    public RefHashArray GetOutputsUnion()
    {
      RefHashArray refs = outputs;
      if (refs == null)
      {
        return implicitOutputs;
      }
      if (implicitOutputs != null)
      {
        refs = refs.Union(implicitOutputs);
      }
      return refs;
    }

    /// <summary>
    /// Same rule applied to the input sets.
    /// </summary>
    public RefHashArray GetInputsUnion()
    {
      RefHashArray refs = inputs;
      if (refs == null)
      {
        return implicitInputs;
      }
      if (implicitInputs != null)
      {
        refs = refs.Union(implicitInputs);
      }
      return refs;
    }

  }
}
