/*
 * Describes a value control of subtype "Indicator" that keeps the given indicator type and copies
 * its name into the base definition.
 */
using AlfaCore;
using QuanoLix;
using MibeNor;
//-------------------------------------------------------------------------------

namespace PrideRen
{
	public class IndicatorValueControlDef : ValueControlDef
	{
		public IndicatorType IndicatorTypeProperties { get; set; }

		public IndicatorValueControlDef(IndicatorType indicatorTypeProperties)
		{
			this.SubType = "Indicator";
			this.IndicatorTypeProperties = indicatorTypeProperties;
			
			// The argument must not be null, because its Name is read here.
			base.ValueControlDef.IndicatorType = indicatorTypeProperties.Name;
		}

	}
}
