/*
 * Exposes a ChartColorRangeItem to a property grid, taking its member layout from
 * ChartColorRangeItemTemplate by type name; member changes go straight to the base descriptor.
 */
using System.ComponentModel;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution {
	public class ChartColorRangeItemDescriptor : AlfaObjDescriptor {
		public ChartColorRangeItemDescriptor(IAlfaPropertyGrid aGrid, ChartColorRangeItem anObject) : 
		base(aGrid,anObject,"Report Description","ITPlanSolution.ChartColorRangeItemTemplate,ITPlan") { }

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal) {
			return base.ChangeMember (md, aVal);
		}
	}
}
