/*
 * Represents a chart point as a string-keyed dictionary whose typed properties read and write
 * fixed keys. Extra entries added through the indexer sit in the same map beside those keys. Each
 * getter calls TryGetValue, so a missing key yields null, and then casts the stored object to the
 * property's type. Each setter writes through the indexer, adding the key or replacing its value.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartPointModel : Dictionary<string, Object>
    {
        public string Label
        {
            get
            {
                // If a value of another type was stored under the key, such as an int under
                // "label", the cast throws InvalidCastException instead of returning null.
                this.TryGetValue("label", out object value);
                return (string)value;
            }
            set
            {
                this["label"] = value;
            }
        }

        public Dictionary<string, PointAttributesModel> PointAttributes
        {
            get
            {
                this.TryGetValue("pointAttributes", out object value);
                return (Dictionary<string, PointAttributesModel>)value;
            }
            set
            {
                // Assigning null stores a null entry under the key rather than removing it. The
                // getter then returns null, just as it does for a missing key.
                this["pointAttributes"] = value;
            }
        }

        public string Value
        {
            get
            {
                this.TryGetValue("value", out object value);
                return (string)value;
            }
            set
            {
                this["value"] = value;
            }
        }

        public string Color
        {
            get
            {
                this.TryGetValue("color", out object value);
                return (string)value;
            }
            set
            {
                this["color"] = value;
            }
        }

        public double? RangeValue1Field
        {
            get
            {
                this.TryGetValue("rangeValue1Field", out object value);
                // Unboxing to double? accepts only a boxed double or null, so a boxed int or float
                // stored under this key makes the cast throw.
                return (double?)value;
            }
            set
            {
                this["rangeValue1Field"] = value;
            }
        }

        public double? RangeValue2Field
        {
            get
            {
                this.TryGetValue("rangeValue2Field", out object value);
                return (double?)value;
            }
            set
            {
                this["rangeValue2Field"] = value;
            }
        }

        public string SeriesName
        {
            get
            {
                // This key is "SeriesName" with a capital S, while the other keys start lowercase.
                // Lookups use the default case-sensitive comparer, so "seriesName" would be a
                // separate entry.
                this.TryGetValue("SeriesName", out object value);
                return (string)value;
            }
            set
            {
                this["SeriesName"] = value;
            }
        }

        public string LinkRef
        {
            get
            {
                this.TryGetValue("linkRef", out object value);
                return (string)value;
            }
            set
            {
                this["linkRef"] = value;
            }
        }
    }
}
