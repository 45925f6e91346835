/*
 * AVL tree whose nodes carry their own links and balance factor. Subclasses supply the ordering by
 * overriding Compare and hold data in AvlTreeNode subclasses. Insert and Remove pass the node
 * being handled through the newNode field rather than a parameter, so the recursive helpers share
 * it and calls on one tree must not overlap. Each node's balance factor is right height minus left
 * height. The recursive helpers return whether their subtree's height changed. Balance rotates any
 * node whose factor reaches ±2.
 */
namespace QuanoLix
{
	/// <summary>
	/// A node of avl tree
	/// </summary>
	public class AvlTreeNode : object
	{
		public AvlTreeNode l_node;
		public AvlTreeNode r_node;
		/// <summary>
		/// Right height minus left height, kept within -1..1 between calls.
		/// </summary>
		public int bal_node;
		public AvlTreeNode() {}
	}
	/// <summary>
	/// This class serves for organizing data storage as a AVL Tree
	/// </summary>
	public class AvlTree
	{
		/// <summary>
		/// Root of the avl tree.
		/// </summary>
		public AvlTreeNode rootNode;
		//
		/// <summary>
		/// 插入的新的数据.
		/// </summary>
		public AvlTreeNode newNode;
		public AvlTree() {}
		/// <summary>
		/// 插入新的数据.
		/// </summary>
		/// <param name="data">要插入的数据.</param>
		public AvlTreeNode Insert(AvlTreeNode data)
		{
			// Links and balance are reset so the node enters as a leaf. The result is null when it
			// was inserted, or the existing node when one already compares equal, leaving the tree
			// unchanged.
			newNode = data;
			data.l_node = null;
			data.r_node = null;
			data.bal_node = 0;
			AvlTreeNodeInsert(ref rootNode);
			return newNode;
		}
		/// <summary>
		/// 删除数据.
		/// </summary>
		/// <param name="data">要删除的数据.</param>
		public virtual void Remove(AvlTreeNode data)
		{
			newNode = data;
			AvlTreeNodeDelete(ref rootNode);
		}
		/// <summary>
		/// 更新数据.
		/// </summary>
		/// <param name="data">要更新的数据.</param>
		public virtual void Replace(AvlTreeNode data)
		{
			// Puts data in place of the node that compares equal, taking over its links and
			// balance so the shape is unchanged; nothing happens if no node matches.
			AvlTreeNode _parent = null;
			AvlTreeNode _root = rootNode;
			while (_root != null)
			{
				int _Result = Compare(data, _root);
				if (_Result < 0)
				{
					_parent = _root;
					_root = _root.l_node;
				}
				else if (_Result > 0)
				{
					_parent = _root;
					_root = _root.r_node;
				}
				else
				{
					data.l_node = _root.l_node;
					data.r_node = _root.r_node;
					data.bal_node = _root.bal_node;
					if (_parent == null)
						rootNode = data;
					else if (_parent.l_node == _root)
						_parent.l_node = data;
					else
						_parent.r_node = data;
					return;
				}
			}
		}
		/// <summary>
		/// 比较.
		/// </summary>
		public virtual int Compare(AvlTreeNode a, AvlTreeNode b)
		{
			// With this default every node equals the root, so Insert into a non-empty tree
			// returns the root and adds nothing.
			return 0;
		}

	
		public int GetNodeCount()
		{
			if (rootNode != null)
			{
				int _count = 0;
				GetSubNodesCount(rootNode, ref _count);
				return _count;
			}
			else
			{
				return 0;
			}
		}
		/// <summary>
		/// Counts recursively, visiting each node once.
		/// </summary>
		protected int GetSubNodesCount(AvlTreeNode aNode, ref int count)
		{
			count++;
			if (aNode.l_node != null)
			{
				GetSubNodesCount(aNode.l_node, ref count);
			}
			if (aNode.r_node != null)
			{
				GetSubNodesCount(aNode.r_node, ref count);
			}
			return count;
		}
	
		/// <summary>
		/// Returns 1 when this subtree grew by one level, else 0.
		/// </summary>
		protected int AvlTreeNodeInsert(ref AvlTreeNode root)
		{
			if (root == null)
			{
				root = newNode;
				newNode = null;
				return 1;
			}

			int _Result = Compare(newNode, root);
			if (_Result < 0)
			{
				_Result = -AvlTreeNodeInsert(ref root.l_node);
				// A non-null newNode after the call means a duplicate was found, so no balance
				// changes are made along the path.
				if (newNode != null)
				{
					return 0;
				}
			}
			else if (_Result > 0)
			{
				_Result = AvlTreeNodeInsert(ref root.r_node);
				if (newNode != null)
				{
					return 0;
				}
			}
			else
			{
				newNode = root;
				return 0;
			}

			if (_Result == 0)
			{
				return 0;
			}

			root.bal_node += _Result;
			if (root.bal_node != 0)
			{
				_Result = Balance(ref root);
				// Balance returns 1 after an insert rotation, so this returns 0. E.g. bal 0 with a
				// grown right child becomes 1, Balance gives 0, and 1 is returned. bal -1 becomes
				// 0, and 0 is returned.
				return 1 - _Result;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns 1 when the rotation lowered the subtree, 0 when its height stayed the same. A
		/// child leaning away from the heavy side gets a double rotation; otherwise a single one.
		/// </summary>
		protected int Balance(ref AvlTreeNode root)
		{
			AvlTreeNode _Node = root;
			int rc;
			// Perform tree balancing
			if (_Node.bal_node < -1)
			{
				if (_Node.l_node.bal_node == 1)
				{
					AvlTreeNode ptr = null;
					// Right rotate
					ptr = _Node.l_node;
					root = _Node.l_node.r_node;
					_Node.l_node = root.r_node;
					root.r_node = _Node;
					ptr.r_node = root.l_node;
					_Node = root;
					_Node.l_node = ptr;
					// Adjust balance factors
					if (_Node.bal_node > 0)
					{
						_Node.l_node.bal_node = -_Node.bal_node;
					}
					else
					{
						_Node.l_node.bal_node = 0;
					}
					if (_Node.bal_node < 0)
					{
						_Node.r_node.bal_node = -_Node.bal_node;
					}
					else
					{
						_Node.r_node.bal_node = 0;
					}
					_Node.bal_node = 0;

					rc = 1;
				}
				else
				{
					rc = 0;
					if (_Node.l_node.bal_node != 0)
						rc = 1;
					root = _Node.l_node;
					_Node.l_node = root.r_node;
					root.r_node = _Node;
					// E.g. child bal -1 gives new root 0 and old node 0. A child at 0, possible
					// only after deletion, gives -1 for the old node's new parent and... new root
					// 1 and old node -1, with rc 0.
					_Node.bal_node = -(++root.bal_node);
				}
			}
			else if (_Node.bal_node > 1)
			{
				if (_Node.r_node.bal_node == -1)
				{
					AvlTreeNode ptr = null;
					// Left rotate
					ptr = _Node.r_node;
					root = _Node.r_node.l_node;
					_Node.r_node = root.l_node;
					root.l_node = _Node;
					ptr.l_node = root.r_node;
					_Node = root;
					_Node.r_node = ptr;
					// Adjust balance factors
					if (_Node.bal_node > 0)
					{
						_Node.l_node.bal_node = -_Node.bal_node;
					}
					else
					{
						_Node.l_node.bal_node = 0;
					}
					if (_Node.bal_node < 0)
					{
						_Node.r_node.bal_node = -_Node.bal_node;
					}
					else
					{
						_Node.r_node.bal_node = 0;
					}
					_Node.bal_node = 0;

					rc = 1;
				}
				else
				{
					rc = 0;
					if (_Node.r_node.bal_node != 0)
						rc = 1;
					root = _Node.r_node;
					_Node.r_node = root.l_node;
					root.l_node = _Node;
					_Node.bal_node = -(--root.bal_node);
				}
			}
			else
				rc = 0;
			
			return rc;
		}

		/// <summary>
		/// Returns 1 when this subtree shrank by one level. A node with two children is replaced by
		/// its in-order successor, which Delfix detaches and leaves in newNode.
		/// </summary>
		protected int AvlTreeNodeDelete(ref AvlTreeNode root)
		{
			if (root == null)
			{
				return 0;
			}
			else
			{
				int _Result = Compare(newNode, root);
				if (_Result < 0)
				{
					// Negated so that a shrunken left side raises the balance by one.
					_Result = -AvlTreeNodeDelete(ref root.l_node);
				}
				else if (_Result > 0)
				{
					_Result = AvlTreeNodeDelete(ref root.r_node);
				}
				else
				{
					if (root.l_node == null)
					{
						root = root.r_node;
						return 1;
					} 
					else if (root.r_node == null) 
					{
						root = root.l_node;
						return 1;
					}
					_Result = AvlTreeNodeDelfix(ref root.r_node);
					newNode.l_node = root.l_node;
					newNode.r_node = root.r_node;
					newNode.bal_node = root.bal_node;
					root = newNode;
				}
				if (_Result == 0)
				{
					return 0;
				}
				root.bal_node -= _Result;
				if (root.bal_node != 0)
				{
					_Result = Balance(ref root);
					return _Result;
				}
				else
				{
					// A balance reaching 0 means the taller side lost a level, so the whole
					// subtree shrank.
					return 1;
				}
			}
		}

		/// <summary>
		/// Detaches the leftmost node of this subtree into newNode and returns 1 if the subtree
		/// shrank.
		/// </summary>
		protected int AvlTreeNodeDelfix(ref AvlTreeNode root)
		{
			if (root.l_node == null)
			{
				newNode = root;
				root = root.r_node;
				return 1;
			}
			else
			{
				int _Result = -AvlTreeNodeDelfix(ref root.l_node);
				if (_Result == 0)
				{
					return 0;
				}
				root.bal_node -= _Result;
				if (root.bal_node != 0)
				{
					_Result = Balance(ref root);
					return _Result;
				}
				else
				{
					return 1;
				}
			}
		}
	}
}
