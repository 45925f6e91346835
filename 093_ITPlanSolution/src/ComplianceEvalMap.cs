/*
 * Keeps a two-way many-to-many map between controls and objects, with Controls preserving the
 * order in which controls were first added. Every Add updates both directions, so GetObjects and
 * GetControls stay symmetric. GetSubMap copies a filtered slice into a new map that shares the
 * same manager.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ComplianceEvalMap
	{
		private ComplianceManager manager;
		
		/// <summary>
		/// Maps each control to an inner Hashtable used as a set of objects, with null values;
		/// objControls is the mirror from object to controls. Hashtable key order is unspecified,
		/// so lookups don't return objects in insertion order.
		/// </summary>
		private Hashtable controlObjs = new Hashtable();
		private Hashtable objControls = new Hashtable();
		
		private AlfaRefArray controls = new AlfaRefArray();
		
		private AlfaDataSet objectDS;

		AlfaDataSet indDS;
		
		public AlfaRefArray Controls
		{
			get { return this.controls; }
		}
		
		public ComplianceEvalMap(ComplianceManager aManager)
		{
			manager = aManager;
		}
		
		public void Clear()
		{
			controlObjs.Clear();
			objControls.Clear();
			((ArrayList)controls).Clear();
			// Resets ObjectDataSet but leaves IndicatorDataSet untouched.
			this.ObjectDataSet = null;
		}
		
		public AlfaDataSet ObjectDataSet
		{
			get { return this.objectDS; }
			set { this.objectDS = value; }
		}
		
		public AlfaDataSet IndicatorDataSet
		{
			get { return this.indDS; }
			set { this.indDS = value; }
		}
		
		/// <summary>
		/// Appends without duplicate checks and without object entries, so these controls yield
		/// empty GetObjects results.
		/// </summary>
		public void AddControls(AlfaRefArray aControls)
		{
			((ArrayList)controls).AddRange(aControls);
		}
		
		public void Add(AlfaReference aControl, AlfaRefArray objs)
		{
			// The control is listed even when objs is empty.
			if (!Controls.Contains(aControl))
				controls.Add(aControl);
			for (int i = 0; i < objs.Count; ++i)
				Add(aControl, objs[i]);
		}
		
		public void Add(AlfaReference aControl, AlfaReference anObj)
		{
			if (!Controls.Contains(aControl))
				controls.Add(aControl);
			
			Hashtable hash = (Hashtable)controlObjs[aControl];
			if (hash == null)
			{
				hash = new Hashtable();
				controlObjs[aControl] = hash;
				hash.Add(anObj, null);
			}
			else if (!hash.ContainsKey(anObj)) 
				hash.Add(anObj, null);
			
			hash = (Hashtable)objControls[anObj];
			if (hash == null)
			{
				hash = new Hashtable();
				objControls[anObj] = hash;
				hash.Add(aControl, null);
			}
			else if (!hash.ContainsKey(aControl)) 
				hash.Add(aControl, null);
		}
		
		public void Remove(AlfaReference aControl, AlfaReference anObj)
		{
			// Only the pairing is removed; the control stays in Controls, and emptied inner tables
			// remain.
			if (!Controls.Contains(aControl))
				return;
			Hashtable hash = (Hashtable)controlObjs[aControl];
			if (hash != null && hash.ContainsKey(anObj))
			   	hash.Remove(anObj);
			hash = (Hashtable)objControls[anObj];
			if (hash != null && hash.ContainsKey(aControl))
				hash.Remove(aControl);
		}
		
		public AlfaRefArray GetAllObjects()
		{
			AlfaRefArray objs = new AlfaRefArray();
			for (int i = 0; i < controls.Count; ++i)
				objs.Add(GetObjects(controls[i]));
			// An object tied to several controls appears once per control before this step.
			objs.RemoveDuplications();
			return objs;
		}

		public AlfaRefArray GetObjects(AlfaReference aControl)
		{
			AlfaRefArray objs = new AlfaRefArray();
			Hashtable hash = (Hashtable)controlObjs[aControl];
			if (hash != null)
				objs.AddRange(hash.Keys);
			return objs;
		}
		
		public AlfaRefArray GetControls(AlfaReference anObject)
		{
			AlfaRefArray controls = new AlfaRefArray();
			Hashtable hash = (Hashtable)objControls[anObject];
			if (hash != null)
				controls.AddRange(hash.Keys);
			return controls;
		}
		
		/// <summary>
		/// Keeps only controls that are both in this map and in aControls, and of those only their
		/// objects of the given class. A kept control with no matching objects still appears in the
		/// new map's Controls, with no objects.
		/// </summary>
		public ComplianceEvalMap GetSubMap(IAlfaContext aCnxt, ComplianceCSInstance csInst, string aClassName, AlfaRefArray aControls)
		{
			ComplianceEvalMap aMap = new ComplianceEvalMap(manager);
			int classCode = aCnxt.GetClassId(aClassName);
			for (int i = 0; i < controls.Count; ++i)
			{
				AlfaReference aControl = controls[i];
				if (aControls.Contains(aControl))
				{
					AlfaRefArray objs = GetObjects(aControl);
					objs = objs.GetArrayIfClass(classCode, true);
					aMap.Add(aControl, objs);
				}
			}
			return aMap;
		}
	}	
}
