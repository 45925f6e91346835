/*
 * Pairs a reference to an object with a double allocation; both can be replaced through properties
 * after construction.
 */
using System;

using QuanoLix;

namespace ITPlanSolution
{
	public class CostAllocation
	{
        private AlfaReference objRef = AlfaReference.Empty;
		private double allocation = double.MinValue;

		public CostAllocation(AlfaReference anObj, double anAllocation)
		{
			objRef = anObj;
			allocation = anAllocation;
		}
		public AlfaReference Object
		{
			get{ return objRef;}
			set{ objRef = value;}
		}
		public double Allocation
		{
			get{ return allocation;}
			set{ allocation = value;}
		}
	}
}
