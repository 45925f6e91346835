/*
 * Holds one computed indicator value: its number, a semantic text form and an icon name,
 * optionally tied to the reference of the instance it belongs to. Reference has only a getter, so
 * only the three-argument constructor sets it.
 */
using QuanoLix;

namespace AlfaCore {
    public class IndicatorValue {
        public IndicatorValue(string aSemValue, double aValue) {
            semValue = aSemValue;
            value = aValue;
        }
        public IndicatorValue(AlfaReference instRef, string aSemValue, double aValue)
            : this(aSemValue, aValue) {
            this.Reference = instRef;
        }
        protected string semValue = "";
        public string SemanticValue {
            get { return semValue; }
            set { semValue = value; }
        }

        /// <summary>
        /// In these files double.MinValue is used as the no-value marker. Both constructors
        /// overwrite this default.
        /// </summary>
        protected double value = double.MinValue;
        public double Value {
            get { return this.value; }
            set { this.value = value; }
        }

        protected string icon = "";
        public string Icon { get { return icon; } set { icon = value; } }

        public AlfaReference Reference { get; }
    }
}
