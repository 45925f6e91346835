/*
 * Describes an indicator query property. The class and indicator names go to the base, and the
 * indicator type key and an IndicatorType are stored alongside them. The copy constructor carries
 * both values over unchanged.
 */
using System;

using QuanoLix;

using AlfaCore;

namespace AlfaCore
{
    public class IndicatorTypeQueryProperty : AlfaQueryProperty
    {
        public IndicatorTypeQueryProperty(string associatedObjectClassName,
            string indicatorName, string indicatorTypeKey, IndicatorType indicatorTypeProperties) :
            base(associatedObjectClassName, indicatorName)
        {
            this.Type = QueryPropertyIndicator;
            this.IndicatorTypeKey = indicatorTypeKey;
            this.IndicatorTypeProperties = indicatorTypeProperties;
        }

        public IndicatorTypeQueryProperty(IndicatorTypeQueryProperty other) :
            base(other)
        {
            this.IndicatorTypeKey = other.IndicatorTypeKey;
            this.IndicatorTypeProperties = other.IndicatorTypeProperties;
        }

        /// <summary>
        /// Both properties are get-only, so only the two constructors can set them.
        /// </summary>
        public string IndicatorTypeKey { get; }

        public IndicatorType IndicatorTypeProperties { get; }
    }
}
