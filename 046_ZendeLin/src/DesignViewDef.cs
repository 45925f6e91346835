/*
 * Holds the design tree for one model view. It builds top-level nodes from the view definition,
 * issues per-view node ids and maps them back to nodes through a hash. Its add, insert and remove
 * methods keep design children and model children in step, first detaching a node from wherever it
 * sat. It also assigns layout positions, docked controls first, and makes names not yet used in
 * the tree.
 */
using System;
using System.Collections;
using System.Globalization;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class DesignViewDef
	{
		private QuanoLix.AlfaViewDef designObject;
		private int currPageIndex;
		/// <summary>
		/// Only ever grows, so ids are not reused within this view.
		/// </summary>
		private int currControlId = 0;
		private DesignControlDefArray controls = new DesignControlDefArray();
		/// <summary>
		/// Maps Id to node; each node's constructor fills it.
		/// </summary>
		private Hashtable controlHash = new Hashtable();

		public DesignViewDef(QuanoLix.AlfaViewDef aView)
		{
			designObject = aView;
			CreateControlStructure(aView);
		}

		public QuanoLix.AlfaViewDef ViewDef { get { return designObject; } }

		public bool IsGuidePageView
		{
			get
			{
				return AlfaView.IsGuidePageViewDef(designObject);
			}
		}

		public int GetCurrentPageIndex() 
		{
			return currPageIndex;
		}

		public void SetCurrentPageIndex(int aPageIndex) 
		{
			currPageIndex = aPageIndex;
		}

		public string GetControlUniqueId()
		{
			// Uses the counter, then advances it: the first call gives "dc_0" and the next "dc_1".
			// The invariant culture keeps the digits independent of locale.
			string result = "dc_" + currControlId.ToString(CultureInfo.InvariantCulture);
			currControlId++; //update id
			return result;
		}

		public DesignControlDefArray Controls
		{
			get{ return controls; }
		}

		public Hashtable ControlHash
		{
			get{ return controlHash; }
		}

		public DesignControlDef GetControlFromHash(string aCtrlId)
		{
			// Returns null for an unknown id, since Hashtable yields null for missing keys.
			return (DesignControlDef)controlHash[aCtrlId];
		}

		public void AddControlToHash(DesignControlDef aCtrl)
		{
			controlHash[aCtrl.Id] = aCtrl;
		}

		public void RemoveControlFromHash(string aCtrlId)
		{
			controlHash.Remove(aCtrlId);
		}

		public DesignControlDef CreateControl(QuanoLix.AlfaControlDef aDef) 
		{
			return new DesignControlDef(this, aDef);
		}

		/// <summary>
		/// Each CreateControl builds a full subtree, so every node is hashed by the time this
		/// finishes, but only top-level nodes go into controls.
		/// </summary>
		private void CreateControlStructure(QuanoLix.AlfaViewDef aView) 
		{
			for(int i = 0; i < aView.Controls.Count; i++) 
			{
				DesignControlDef dCtrl = CreateControl(aView.Controls[i]);
				controls.Add(dCtrl);
			}
		}

		public void RemoveAllControls() 
		{
			// Iterates over a copy because RemoveControl removes from controls during the loop.
			DesignControlDefArray tmp1 = new DesignControlDefArray(controls);
			for(int i = 0; i < tmp1.Count; i++) 
			{
				RemoveControl(tmp1[i]);
			}
		}

		/// <summary>
		/// Detaches the node from its parent or from the top-level list in both design and model
		/// trees. The hash entry is kept, so GetControlFromHash still finds the node.
		/// </summary>
		public void RemoveControl(DesignControlDef aDCtrl) 
		{
			if(aDCtrl.Parent != null) 
			{
				aDCtrl.Parent.Controls.Remove(aDCtrl);
				if(aDCtrl.Parent.ControlDef != null && aDCtrl.ControlDef != null)
					aDCtrl.Parent.ControlDef.Controls.RemoveObject(aDCtrl.ControlDef);
				aDCtrl.Parent = null;
			}
			else 
			{
				controls.Remove(aDCtrl);
				if(ViewDef != null && aDCtrl.ControlDef != null)
					ViewDef.Controls.RemoveObject(aDCtrl.ControlDef);
			}
		}

		public void AddControl(DesignControlDef aParent, DesignControlDef aDCtrl) 
		{
			// Removing first means a moved node never sits under two parents.
			RemoveControl(aDCtrl);
			if(aParent == null) 
			{
				controls.Add(aDCtrl);
				aDCtrl.Parent = null;
				if(ViewDef != null && aDCtrl.ControlDef != null)
					ViewDef.Controls.Add(aDCtrl.ControlDef);
			}
			else
			{
				aParent.Controls.Add(aDCtrl);
				aDCtrl.Parent = aParent;
				if(aParent.ControlDef != null && aDCtrl.ControlDef != null)
					aParent.ControlDef.Controls.Add(aDCtrl.ControlDef);
			}
		}

		/// <summary>
		/// The same anIndex is used for the design and model lists, so both must hold children in
		/// matching order.
		/// </summary>
		public void InsertControl(DesignControlDef aParent, int anIndex, DesignControlDef aDCtrl)
		{
			RemoveControl(aDCtrl);
			if(aParent == null) 
			{
				controls.Insert(anIndex, aDCtrl);
				aDCtrl.Parent = null;
				if(ViewDef != null && aDCtrl.ControlDef != null)
					ViewDef.Controls.Insert(anIndex, aDCtrl.ControlDef);
			}
			else
			{
				aParent.Controls.Insert(anIndex, aDCtrl);
				aDCtrl.Parent = aParent;
				if(aParent.ControlDef != null && aDCtrl.ControlDef != null)
					aParent.ControlDef.Controls.Insert(anIndex, aDCtrl.ControlDef);
			}
		}

		public void GetAllControls(DesignControlDefArray aList) 
		{
			for(int i = 0; i < controls.Count; i++) 
			{
				controls[i].GetAllControls(aList);
			}
		}

		/// <summary>
		/// Keyed by name: for duplicate names the node visited last in pre-order wins, and nodes
		/// without a definition share the "" key.
		/// </summary>
		public Hashtable GetControlNamesHash()
		{
			DesignControlDefArray controlArr = new DesignControlDefArray(100);
			GetAllControls(controlArr);
			Hashtable hash = new Hashtable();
			for(int i = 0; i < controlArr.Count; i++)
			{
				DesignControlDef dctrl = controlArr[i];
				string name = dctrl.Name;
				hash[name] = dctrl;
			}
			return hash;
		}

		public string GetControlUniqueName(string aPrefix) 
		{
			Hashtable hash = GetControlNamesHash();
			return GetControlUniqueName(aPrefix, hash);
		}

		/// <summary>
		/// Tries suffixes 1, 2, ... and returns the first unused name; with Edit1 and Edit2 taken,
		/// prefix "Edit" gives "Edit3".
		/// </summary>
		public string GetControlUniqueName(string aPrefix, Hashtable aHash)
		{
			int suffix = 1;
			while(true)
			{
				string suffStr = suffix.ToString(CultureInfo.InvariantCulture);
				string name = aPrefix + suffStr;
				if(aHash[name] == null)
					return name;
				suffix++;
			}
		}

		public static DesignControlDefArray GetDockControls(DesignControlDefArray tmp1)
		{
			DesignControlDefArray tmp2 = new DesignControlDefArray();
			for(int i = 0; i < tmp1.Count; i++)
			{
				if(tmp1[i].HasDocking)
					tmp2.Add(tmp1[i]);
			}
			return tmp2;
		}

		public static DesignControlDefArray GetNoDockControls(DesignControlDefArray tmp1)
		{
			DesignControlDefArray tmp2 = new DesignControlDefArray();
			for(int i = 0; i < tmp1.Count; i++)
			{
				if(!tmp1[i].HasDocking)
					tmp2.Add(tmp1[i]);
			}
			return tmp2;
		}

		/// <summary>
		/// At each level docked controls are numbered first, then their subtrees, then each
		/// undocked control followed directly by its own subtree. Example: A (docked, child A1), B
		/// (undocked, child B1) and C (docked) give A=0, C=1, A1=2, B=3, B1=4.
		/// </summary>
		public static void EnumerateControls(DesignControlDefArray controls, ref int aPos)
		{
			DesignControlDefArray dockArr = GetDockControls(controls);
			DesignControlDefArray nodockArr = GetNoDockControls(controls);

			for(int i = 0; i < dockArr.Count; i++)
				dockArr[i].Position = aPos++;
			for(int i = 0; i < dockArr.Count; i++)
				EnumerateControls(dockArr[i].Controls, ref aPos);
			for(int i = 0; i < nodockArr.Count; i++)
			{
				DesignControlDef dctrl = nodockArr[i];
				dctrl.Position = aPos++;
				EnumerateControls(dctrl.Controls, ref aPos);
			}
		}

		public void EnumerateControls()
		{
			int index = 0;
			EnumerateControls(controls, ref index);
		}

		/// <summary>
		/// Checks only top-level nodes and returns the first Tab, or null.
		/// </summary>
		public DesignControlDef FindTabControl() 
		{
			for(int i = 0; i < controls.Count; i++) 
			{
				DesignControlDef dCtrl = controls[i];
				if(dCtrl.ControlDef.Type == "Tab")
					return dCtrl;
			}
			return null;
		}

		public DesignControlDefArray GetControls(AlfaStrArray ids)
		{
			// Ids missing from the hash are skipped, so the result may be shorter than ids.
			DesignControlDefArray result = new DesignControlDefArray(ids.Count);
			for(int i = 0; i < ids.Count; i++) 
			{
				DesignControlDef tmp1 = GetControlFromHash(ids[i]);
				if(tmp1 != null)
					result.Add(tmp1);
			}
			return result;
		}

		//Removes from the collection all those controls that are children of a preceding item of the collection
		public void RemoveStructuralChildren(DesignControlDefArray controls)
		{
			// Runs backwards so RemoveAt does not shift items still to be checked; index 0 is
			// never removed.
			for(int i = controls.Count - 1; i >= 1; i--)
			{
				DesignControlDef item = controls[i];
				for(int j = 0; j < i; j++)
				{
					if(item.HasParent(controls[j]))
					{
						controls.RemoveAt(i);
						break;
					}
				}
			}
		}

		public bool IsControlOfType(string aCtrlId, string aType)
		{
			// Unknown ids give false.
			DesignControlDef control = GetControlFromHash(aCtrlId);

			return (control != null && control.Type == aType);
		}

		//If the target (aCtrlId) is a TableLayoutPanel 
		public bool IsTableLayoutPanel(string aCtrlId)
		{
			return IsControlOfType(aCtrlId, "TableLayoutPanel");
		}
		//If the target (aCtrlId) is not a TableLayoutPanel but belongs to one
		public bool IsTableLayoutPanelChild(string aCtrlId)
		{
			DesignControlDef control = GetControlFromHash(aCtrlId);

			return (control != null && control.Parent != null && control.Parent.IsTableLayoutPanel);
		}
	}
}
