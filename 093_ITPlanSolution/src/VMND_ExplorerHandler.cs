/*
 * Lists value nodes in the explorer through a ValueManager. The root asks it for root nodes, and
 * any other node for that node's sub-nodes, with each query selecting Name, ObjectState and
 * Stereotype of ValueNode. Every node is marked expandable, and its picture reflects its object
 * state: a warning icon for retired states and an edit icon for planned ones. Init from the
 * generic group base runs at the start of each call.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;


namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class VMND_ExplorerHandler : GenericGroupExplorerHandler
    {
        #region Private Fields

        /// <summary>
        /// Backing field for VM, created on first access through SolutionFactory.
        /// </summary>
        private ValueManager _vm;

        #endregion // Fields

        #region Constructors

        public VMND_ExplorerHandler()
        {

        }

        #endregion // Constructors
        #region Properties
        public ValueManager VM
        {
            get
            {
                if (_vm == null)
                {
                    _vm = SolutionFactory.CreateValueManager(Cntx);
                }
                return _vm;
            }
        }
        #endregion // Properties
        #region Public Methods

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Init(anExplorer);

                // Columns come back qualified with the ValueNode class, which is why the row reads
                // below use names such as ValueNode.Name.
                string sql =CommonUtil.AddClass4Query("ValueNode", "Name" + "," + "ObjectState" + "," + "Stereotype");
                string sqlOrder = CommonUtil.AddClass4Query("ValueNode", "Name");
                AlfaDataSet ds=null;
                if (aNode.Level == 0)
                {
                    ds = VM.GetRootNodes(sql, sqlOrder);
                }
                else
                {

                    List<ValueStereotype> subs = VM.GetNextStereotypes(aNode.Reference);
                    if (subs!=null)
                    {
                        for (int i = 0; i < subs.Count; i++)
                        {
                            if (subs[i]!=null)
                            {
                                break;
                            }
                        }

                    }
                    // Sub-nodes of the expanded reference use the same column and order lists as
                    // the root query.
                    ds = VM.GetSubNodes(aNode.Reference,  sql, sqlOrder);
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaRefImage ri = ds.GetRefImage(i, "ValueNode.Name", " ");
                    IAlfaExplNode node = aNode.CreateNode(ri,
                        ds[i].Stereotype);
                    // Nodes are expandable whether or not they have children.
                    node.CanHaveNodes = true;
                    if (aNode.Level == 0)
                    {
                        string stereoRef = ds.GetString(i, "ValueNode.Stereotype");
                        ValueStereotype stereo = VM.GetStereotype(stereoRef);
                    }

                    string state = ds.GetString(i, "ValueNode.ObjectState");

                    // The retired check comes first, so a state that counts as both retired and
                    // planned shows Warning; a state that is neither keeps the default picture.
                    if (ObjectStateManager.IsRetiredState(Cntx, state))
                    {
                        node.Picture = "Warning";
                    }
                    else if (ObjectStateManager.IsPlanState(Cntx, state))
                    {
                        node.Picture = "Edit";
                    }
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion // Public Methods
    }
}
