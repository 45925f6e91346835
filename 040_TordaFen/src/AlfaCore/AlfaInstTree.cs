/*
 * Indexes instances in an AVL tree keyed by class id, then instance id. Each AvlInstance copies
 * both ids at construction and holds its instance either strongly or through a WeakReference. With
 * a weak reference, the instance can be collected while the node stays, and Instance then returns
 * null. Find and GetClassInstances walk the tree by hand in the same order that Compare defines.
 * GetClassInstances collects every live instance of one class by stopping at the first node of
 * that class on the search path and then visiting its whole subtree. Clear detaches all child
 * links before dropping the root.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{

public class AvlInstance : AvlTreeNode
{
	internal long classId;
	internal long instanceId;
	WeakReference weakInstance = null;
	AlfaInstance strongInstance = null;
	
	public AvlInstance(AlfaInstance anInst,bool bStrong)
	{
		classId = anInst.classId;
		instanceId = anInst.Id;
		if(!bStrong)
		{
			// A weak, short reference keeps the node from holding the instance in memory. The ids
			// above still let the node be found after the target is gone.
			weakInstance = new WeakReference(anInst,false);
		}
		else
		{
			strongInstance = anInst;
		}
	}
	
	public AlfaInstance Instance
	{
		get
		{
			if(weakInstance == null)
			{
				return strongInstance;
			}
			return (AlfaInstance)weakInstance.Target;
		}
		set
		{
			if(weakInstance == null)
			{
				strongInstance = value;
			}
			else
			{
				// Setting a weak node's Target does not turn the node into a strong one.
				weakInstance.Target = value;
			}
		}
	}
}
	
public class AlfaInstTree : AvlTree
{
	public AlfaInstTree()
	{
	}
	
	/// <summary>
	/// Orders by classId first and uses instanceId only to break ties. For example, (2, 9) sorts
	/// before (3, 1).
	/// </summary>
	public override int Compare(AvlTreeNode a, AvlTreeNode b)
	{
		if(a == null || b == null)
		{
			throw new AlfaCoreException(Tr.Translate("Severe Error In Instance Comparer"));
		}
		AvlInstance A = (AvlInstance)a;
		AvlInstance B = (AvlInstance)b;
		if(A.classId < B.classId)
		{
			return -1;
		}
		if(A.classId > B.classId)
		{
			return 1;
		}
		if(A.instanceId < B.instanceId)
		{
			return -1;
		}
		if(A.instanceId > B.instanceId)
		{
			return 1;
		}
		return 0;
	}
	
	public AvlInstance Find(AlfaReference aRef)
	{
		// Must descend in the same key order as Compare, or lookups would miss nodes that are
		// present.
		AvlInstance inst = (AvlInstance)rootNode;
		while(inst!=null)
		{
			if(inst.classId > aRef.ClassId)
			{
				inst = (AvlInstance)inst.l_node;
			}
			else if(inst.classId < aRef.ClassId)
			{
				inst = (AvlInstance)inst.r_node;
			}
			else
			{
				if(inst.instanceId == aRef.InstanceId)
				{
					return inst;
				}
				else if(inst.instanceId > aRef.InstanceId)
				{
					inst = (AvlInstance)inst.l_node;
				}
				else
				{
					inst = (AvlInstance)inst.r_node;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Every node of a class lies in the subtree of the first node of that class met while
	/// descending, because the classId ordering sends all nodes of that class to one side of any
	/// ancestor with another class. Results are appended to instances, which is not cleared.
	/// </summary>
	public void GetClassInstances(AlfaClass aClass, AlfaInstArray instances)
	{
		AvlInstance avlInst = (AvlInstance)rootNode;
		while(avlInst != null)
		{
			if(avlInst.classId > aClass.Id)
			{
				avlInst = (AvlInstance)avlInst.l_node;
			}
			else if(avlInst.classId < aClass.Id)
			{
				avlInst = (AvlInstance)avlInst.r_node;
			}
			else
			{
				AlfaInstance inst = avlInst.Instance;
				if(inst != null)
				{
					instances.Add(inst);
				}
				GetNextClassInstance(aClass,avlInst,instances);
				break;
			}
		}
	}

	/// <summary>
	/// Visits the entire subtree with no pruning and adds only nodes whose classId matches and
	/// whose instance is still alive.
	/// </summary>
	protected void GetNextClassInstance(AlfaClass aClass, AvlInstance anInst, AlfaInstArray instances)
	{
		AvlInstance avlInst = (AvlInstance)anInst.l_node;
		if(avlInst != null)
		{
			if(avlInst.classId == aClass.Id)
			{
				AlfaInstance solInst = avlInst.Instance;
				if(solInst != null)
				{
					instances.Add(solInst);
				}
			}
			GetNextClassInstance(aClass,avlInst,instances);
		}	
		
		avlInst = (AvlInstance)anInst.r_node;
		if(avlInst != null)
		{
			if(avlInst.classId == aClass.Id)
			{
				AlfaInstance solInst = avlInst.Instance;
				if(solInst != null)
				{
					instances.Add(solInst);
				}
			}
			GetNextClassInstance(aClass,avlInst,instances);
		}	
		
	}
	
	public void Clear()
	{
		if(rootNode != null)
		{
			DeleteSubNodes(rootNode);
			rootNode = null;
		}
	}
	
	/// <summary>
	/// Recursively nulls child links from the bottom up. The nodes themselves are left for the
	/// garbage collector.
	/// </summary>
	protected void DeleteSubNodes(AvlTreeNode aNode)
	{
		if(aNode.l_node != null)
		{
			DeleteSubNodes(aNode.l_node);
			aNode.l_node = null;
		}
		if(aNode.r_node != null)
		{
			DeleteSubNodes(aNode.r_node);
			aNode.r_node = null;
		}
	}
}

}//end of namespace
