/*
 * Exposes a GaugeChartTrendPoint to a property grid, taking its member layout from
 * GaugeChartTrendPointTemplate by type name; member changes go straight to the base descriptor.
 */
using System.ComponentModel;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution {
	public class GaugeChartTrendPointDescriptor : AlfaObjDescriptor {
		public GaugeChartTrendPointDescriptor(IAlfaPropertyGrid aGrid, GaugeChartTrendPoint anObject) : 
		base(aGrid,anObject,"Report Description","ITPlanSolution.GaugeChartTrendPointTemplate,ITPlan") { }

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal) {
			return base.ChangeMember (md, aVal);
		}
	}
}
