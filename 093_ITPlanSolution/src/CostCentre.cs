/*
 * Holds one cost centre's reference, its allocation and cost datasets and a cost table. It answers
 * allocation lookups for single objects from the allocation dataset.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class CostCentre
	{
		private AlfaReference reference = AlfaReference.Empty;

		private AlfaDataSet dsAlloc = null;
		private AlfaDataSet dsCosts = null;

		private Hashtable costHash = null;

		private AlfaRefArray objRefs = null; //sorted allocation references
		private AlfaRealArray objAllocs = null; //sorted allocations

		public CostCentre(AlfaReference aRef)
		{
			reference = aRef;
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}


		public AlfaDataSet DSAlloc
		{
			get
			{
				return dsAlloc;
			}
			set
			{
				dsAlloc = value;
			}
		}

		public AlfaDataSet DSCosts
		{
			get
			{
				return dsCosts;
			}
			set
			{
				dsCosts = value;
			}
		}

		public Hashtable CostHash
		{
			get
			{
				return costHash;
			}
			set
			{
				costHash = value;
			}
		}

		/// <summary>
		/// The first call that finds rows fills objRefs and objAllocs in parallel from DSAlloc, and
		/// a missing allocation (double.MinValue) counts as 0. Later calls reuse these arrays, even
		/// if DSAlloc has since been replaced. An empty DSAlloc or an object that is not listed
		/// gives 0.
		/// </summary>
		public double GetAllocation(AlfaReference objRef)
		{
			if (DSAlloc == null || dsAlloc.Count == 0)
			{
				return 0;
			}

			if (objRefs == null)
			{
				objRefs = new AlfaRefArray(dsAlloc.Count);
				objAllocs = new AlfaRealArray(dsAlloc.Count);

				AlfaReference dbObjRef;
				double dbAlloc;

				for (int i = 0; i < dsAlloc.Count; i++)
				{
					dbObjRef = dsAlloc.GetReference(i, SolDef.Object);
					dbAlloc = dsAlloc.GetReal(i, SolDef.Allocation);

					if (dbAlloc == double.MinValue)
					{
						dbAlloc = 0;
					}

					objRefs.Add(dbObjRef);
					objAllocs.Add(dbAlloc);
				}
			}

			int iIndex = objRefs.IndexOf(objRef);

			if (iIndex == -1)
			{
				return 0;
			}

			return objAllocs[iIndex];
		}

	}

}
