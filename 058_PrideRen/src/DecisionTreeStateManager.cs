using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Manages the state of a decision tree during wizard presentation
    /// </summary>
    public class DecisionTreeStateManager
    {
        private DecisionTreeDef decisionTree;
        private AlfaButtonArray buttons = new AlfaButtonArray();
        private AlfaButton rootButton;
        private AlfaButton currentButton;
        private DecisionTreeNodeDef currentNode;
        private DecisionTreeBranchDef selectedBranch;
        private AlfaInstance baseInstance;
        private bool	bInTree;	// Si l'on est dans l'arbre OU si on l'a quitté
	    private AlfaNameValueCollection treeValues;
        private Hashtable nodeHash = new Hashtable();
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public DecisionTreeStateManager()
	    {
	    
	    }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aDecisionTree"></param>
        public DecisionTreeStateManager(DecisionTreeDef aDecisionTree)
	    {
		    this.decisionTree = aDecisionTree;
		}

        public bool IsInTree
        {
            get 
            { 
              return this.bInTree;
            }
            set 
            { 
                this.bInTree = value;
            }
        }

        /// <summary>
        /// Initializes the decision tree state manager
        /// </summary>
        public void Init()
	    {
		    // Without a parent or prefix, button names are taken directly from the node names.
		    this.Init(null, "");
		}
	
        /// <summary>
        /// Prepares navigation through the decision tree. This method should be called before further navigation
        /// </summary>
        public void Init(AlfaButton aParent, string aNamePrefix)
	    {
		    // The hash must be built before any button lookup, since GetNode resolves buttons by
		    // name through it; nodes with duplicate names keep only the last one added.
		    CreateNodeHash();
		    this.bInTree = true;
            this.rootButton = decisionTree.CreateButtonTree(aParent, aNamePrefix);
            this.rootButton.GetAllChildren(buttons);
		    this.currentButton = rootButton;
            this.currentNode = decisionTree.RootNode;
		    if (this.currentNode != null)
			    SelectBranch(currentNode.GetFirstSelectedBranch());
		}

        private void CreateNodeHash()
	    {
		    nodeHash.Clear();
            DecisionTreeNodeDefArray nodes = decisionTree.GetAllNodes();
            for (int i = 0; i < nodes.Count; i++)
		    {
                DecisionTreeNodeDef nodeDef = nodes[i];
			    nodeHash[nodeDef.Name] = nodeDef;
		    }
		}

        /// <summary>
        /// Save the instance for the current selected Wizard node, so it can be restored if returned to the node
        /// </summary>
        /// <param name="anInst"></param>
        public void SaveInstance(AlfaInstance anInst)
	    {
		    // base the preferences on the current button values
		    if (anInst != null)	
			    baseInstance = new AlfaInstance(anInst);
		}

        /// <summary>
        /// Gets the visual root button for the decision tree
        /// </summary>
        public AlfaButton RootButton
        {
            get { return rootButton; }
        }

        /// <summary>
        /// Gets the currently visible wizard button
        /// </summary>
        public AlfaButton CurrentButton
        {
            get { return currentButton; }
        }

        /// <summary>
        /// Gets the current decision tree node
        /// </summary>
        public DecisionTreeNodeDef CurrentNode
        {
            get { return currentNode; }
        }

        /// <summary>
        /// Gets the selected branch
        /// </summary>
        public DecisionTreeBranchDef SelectedBranch
        {
            get { return selectedBranch; }
        }
        
	    public bool IsFirstStep
	    {
		    get 
		    {
			    // With no current button, navigation counts as being at both the first and the
			    // last step.
			    if (currentButton == null)
				    return true;
			    return currentButton == rootButton;
		    }
	    }

        public bool IsLastStep
	    {
		    get
		    {
			    if (currentButton == null)
				    return true;
			    // A button with no child buttons ends the path.
			    return currentButton.MenuItems.Count == 0;
		    }
	    }

        public void Clear()
        {
        }

        /// <summary>
        /// Called when the current node is left
        /// </summary>
        /// <param name="anInst">Instance</param>
        /// <param name="aType">Presentation type</param>
        public void LeaveNode(AlfaInstance anInst, PresentationEventType aType)
	    {
		    // Only forward navigation past a branch with no next node commits values to the
		    // instance; other events leave it untouched.
		    if (aType == PresentationEventType.Wizard_Forward)
		    {
			    // Check for end
			    if (this.selectedBranch == null || selectedBranch.NextNode == null)
			    {
				    // Restore current Wizard values to base instance
				    if (treeValues != null)
					    RestoreBaseInstanceValues(anInst);
				    // Older tree values are undone first so that keys set by a previously chosen
				    // path, and absent from the new path, fall back to their base values instead
				    // of lingering.
				    AlfaNameValueCollection values = this.GetSelectedValues();
				    this.PutInstanceValues(anInst, values);
				    this.treeValues = values;
				    // Marks the tree as left, so a later NavigateToButton sets it back to true.
				    bInTree = false;
			    }
		    }
		}

        public string GetNodeName(AlfaButton aBtn)
        {
            // Button names may carry a prefix separated by '|'; the last segment is the node name,
            // for example "Pre|Step2" gives "Step2", and a name without '|' is returned whole.
            AlfaStrArray aItems = new AlfaStrArray(aBtn.Name, '|');
            string buttonName = aBtn.Name;
            if (aItems.Count > 1)
                buttonName = aItems[aItems.Count - 1];
            return buttonName;
        }

        public DecisionTreeNodeDef GetNode(AlfaButton aBtn)
	    {
		    string nodeName = GetNodeName(aBtn);
		    // Returns null when no node has that name.
		    return (DecisionTreeNodeDef)nodeHash[nodeName];
		}

        /// <summary>
        /// Navigates to a specific button
        /// </summary>
        /// <param name="aBtn"></param>
	    public void NavigateToButton(AlfaButton aBtn)
	    {
		    // The previously selected branch is kept as the starting point for GetPathBranch,
		    // which walks back from it to find the branch leaving the newly chosen node, so a path
		    // picked earlier is restored on revisit.
		    DecisionTreeBranchDef aBranch = this.selectedBranch;
		    if (aBranch == null && this.currentNode != null)
			    aBranch = currentNode.FromBranch;

		    // Set current button
            this.currentButton = aBtn;

		    // Hide all children
            this.SetButtonVisibility(this.rootButton, false);
            this.rootButton.Visible = true;

		    // Make sure the current line is visible
            for (AlfaButton parent = aBtn; parent != rootButton && parent != null; parent = parent.Parent)
            {
                parent.Visible = true;
            }
            // find the new current node
            this.currentNode = this.GetNode(aBtn);

		    // Find the corresponding branch
		    aBranch = GetPathBranch(currentNode, aBranch);
		    // When the target node is not on the earlier path, its default selected branch is
		    // used.
		    if (aBranch == null && currentNode != null)
			    aBranch = currentNode.GetFirstSelectedBranch();

		    // Process all the children buttons
		    SelectBranch(aBranch);
			bInTree = true;
	    }

        /// <summary>
        /// Goes back one step
        /// </summary>
        public void Back()
	    {
		    if (this.currentButton == null)
			    return;
		    if (this.currentButton.Parent == null)
			    return;
            // Stepping back moves both the button and the node state up one level; when the
            // current node has no FromBranch, the selected branch becomes null and the node is
            // left unchanged.
            this.currentButton = this.currentButton.Parent;
		    if (this.currentNode != null)
		    {
			    this.selectedBranch = currentNode.FromBranch;
			    if (selectedBranch != null)
				    currentNode = selectedBranch.FromNode;
		    }
		    // The parent's whole subtree is shown again, so every sibling choice becomes visible
		    // for picking a different branch.
		    SetButtonVisibility(currentButton, true);
		}

        /// <summary>
        /// Selects a branch by hiding all other fan out branches
        /// </summary>
        /// <param name="aBranch"></param>
        public void SelectBranch(DecisionTreeBranchDef aBranch)
	    {
		    this.selectedBranch = aBranch;
		    if (aBranch == null)
			    return;
		    if (this.currentButton == null)
			    return;

		    if (aBranch.FromNode == null)
			    return;

		    // An empty goodName hides every child, as happens for a branch that ends the tree.
		    string goodName = "";
		    if (aBranch.NextNode != null)
			    goodName = aBranch.NextNode.Name;
		    for (int i = 0; i < currentButton.MenuItems.Count; i++)
		    {
			    AlfaButton btn = currentButton.MenuItems[i];
			    string btnName = GetNodeName(btn);
			    bool shown = false;
			    // Only the child whose last name segment equals the next node's name stays
			    // visible, together with its whole subtree.
			    if (goodName != "" && btnName == goodName)
				    shown = true;

			    // Hide/make visible button
			    SetButtonVisibility(btn, shown);
		    }
		}

        private void SetButtonVisibility(AlfaButton aBtn, bool aVisible)
	    {
		    aBtn.Visible = aVisible;
            for (int i = 0; i < aBtn.MenuItems.Count; i++)
            {
                AlfaButton child = aBtn.MenuItems[i];
                this.SetButtonVisibility(child, aVisible);
            }
	    }

	    /// <summary>
        /// Moves to the next node
        /// </summary>
        /// <returns></returns>
	    public DecisionTreeNextState Next()
	    {
            if (this.selectedBranch == null)
                return DecisionTreeNextState.Failed;
            if (this.selectedBranch.NextNode == null)
                return DecisionTreeNextState.Finish;
            // Buttons holds the whole tree flattened by GetAllChildren; the next step is the first
            // visible child of the current button whose node name matches the selected branch's
            // next node, so sibling choices left visible after Back, and their subtrees, are
            // skipped.
            int i = this.buttons.IndexOfObject(this.currentButton);
            if (i < 0)
                return DecisionTreeNextState.Failed;
            for (int j = i + 1; j < this.buttons.Count; j++)
            {
                AlfaButton btn = this.buttons[j];
                if (btn.Visible && btn.Parent == this.currentButton && GetNodeName(btn) == this.selectedBranch.NextNode.Name)
                {
                    this.currentButton = btn;
                    this.currentNode = this.selectedBranch.NextNode;
                    DecisionTreeBranchDef branch = currentNode.GetFirstSelectedBranch();
                    this.SelectBranch(branch);
                    return DecisionTreeNextState.Next;
                }
            }
		    // Reached when no button after the current one is visible, for example when the chosen
		    // next node has no matching child button.
		    return DecisionTreeNextState.Failed;
	    }

        /// <summary>
        /// Gets all name value pairs that have been visited so far (from root to current node and selected branch)
        /// </summary>
        /// <returns></returns>
        public AlfaNameValueCollection GetSelectedValues()
	    {
		    // The path is gathered from the selected branch back to the root, so the list is in
		    // reverse order; the fill loop below runs backwards so deeper branches overwrite keys
		    // set nearer the root.
		    DecisionTreeBranchDefArray branchPath = new DecisionTreeBranchDefArray();
		    DecisionTreeNodeDef aNode = currentNode;
		    if (selectedBranch != null)
		    {
			    branchPath.Add(selectedBranch);
			    aNode = selectedBranch.FromNode;
		    }
		    while (aNode != null)
		    {
			    DecisionTreeBranchDef fromBranch = aNode.FromBranch;
			    if (fromBranch != null)
			    {
				    branchPath.Add(fromBranch);
				    aNode = fromBranch.FromNode;
			    }
			    else
				    aNode = null;
		    }
		    // Found the fan out branch
		    // Now go through all the nodes and branches to find values from the root all the way to the current node/branch.
		    AlfaNameValueCollection values = new AlfaNameValueCollection(branchPath.Count);
		    // Add global values first
		    AddValues(values, decisionTree.Values);
		    // Now add node values from root to current
		    for (int i = branchPath.Count - 1; i >= 0; i--)
		    {
			    DecisionTreeBranchDef branch = branchPath[i];
			    AddValues(values, branch);
		    }
		    return values;
		}

        private void AddValues(AlfaNameValueCollection values, DecisionTreeBranchDef aBranch)
        {
            AlfaNameValueCollection branchValues = aBranch.Values;
            this.AddValues(values, branchValues);
        }

        private void AddValues(AlfaNameValueCollection values, AlfaNameValueCollection aCollection)
        {
            if (aCollection.HasKeys())
            {
                foreach (string key in aCollection.AllKeys)
                {
                    string aValue = aCollection[key];
                    values[key] = aValue;
                }
            }
        }

        private AlfaNameValueCollection CopyValues(AlfaNameValueCollection aCollection)
        {
            AlfaNameValueCollection collection = new AlfaNameValueCollection(aCollection.Count);
            if (aCollection.HasKeys())
            {
                foreach (string key in aCollection.AllKeys)
                {
                    string aValue = aCollection[key];
                    collection[key] = aValue;
                }
            }
            return collection;
        }

        private DecisionTreeBranchDef GetPathBranch(DecisionTreeNodeDef aNode, DecisionTreeBranchDef aStartBranch)
        {
            // The walk stops once a branch starting at aNode is found, or when a branch has no
            // FromNode; a root branch with a null FromNode is checked before the step expression
            // reads FromNode.FromBranch.
            for (DecisionTreeBranchDef wizBranch = aStartBranch; wizBranch != null; wizBranch = wizBranch.FromNode.FromBranch)
            {
                if (wizBranch.FromNode == aNode)
                    return wizBranch;
                if (wizBranch.FromNode == null)
                    break;
            }
            return null;
        }

        public void PutInstanceValues(AlfaInstance anInst, AlfaNameValueCollection values)
        {
            if (anInst == null || values == null)
                return;
            // For the intellector authoring tree type, the Stereotype key is skipped both here and
            // when restoring, so the tree never changes it.
            if (values.HasKeys())
            {
                foreach (string key in values.AllKeys)
                {
                    //for Intellector Authoring Answers, do not override the stereotype.
                    if ((decisionTree.Type == DecisionTreeType.DecisionTree_IntellectorAuthoring) && (key == "Stereotype"))
                        continue;
                    string aValue = values[key];
                    anInst.PutValue(key, aValue);
                }
            }
        }

        /// <summary>
        /// Only keys whose current instance value still equals what the tree wrote last time are
        /// reset, so values the user edited by hand after leaving the tree are kept; matching
        /// values are cleared and then refilled from the saved base instance, if one exists.
        /// </summary>
        private void RestoreBaseInstanceValues(AlfaInstance anInst)
        {
            if (anInst == null || treeValues == null)
                return;
            if (treeValues.HasKeys())
            {
                foreach (string key in treeValues.AllKeys)
                {
                    //for Intellector Authoring Answers, do not override the stereotype.
                    if ((decisionTree.Type == DecisionTreeType.DecisionTree_IntellectorAuthoring) && (key == "Stereotype"))
                        continue;
                    string aValue = treeValues[key];
                    AlfaCore.AlfaValue val = anInst.GetValue(key);
                    if (val != null && aValue == val.ToString())
                    {
                        // Restore the original value
                        val.Clear();
                        if (baseInstance != null)
                        {
                            AlfaValue val2 = baseInstance.GetValue(key);
                            if (val2 != null)
                                val.Set(val2);
                        }
                    }
                }
            }
        }
    }
}
