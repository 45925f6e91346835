/*
 * Wraps a positioning type string and accepts only "absolute" and "flow". Implicit conversions to
 * and from string let it stand in for a string, and converting from a string runs the
 * constructor's check.
 */
using System;
using System.Linq;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Possible control element positioning types.
    /// </summary>
    public class ElementsPositioningTypes
	{
		public const string Absolute = "absolute";
		public const string Flow = "flow";

		/// <summary>
		/// Contains all known positioning types.
		/// </summary>
		private readonly static string[] _all = { Absolute, Flow };

		/// <summary>
		/// An instance method, but it reads only the static list, so its result does not depend on
		/// the instance.
		/// </summary>
		public bool HasValue(string val)
		{
			return _all.Contains(val);
		}
		private readonly string _posType;

		public ElementsPositioningTypes(string posType)
		{
			// A null or unknown value throws before the field is set, so every instance holds a
			// known type.
			if (!HasValue(posType))
				throw new ArgumentOutOfRangeException("posType", "Positioning type is not known");
			_posType = posType;
		}

		public override string ToString()
		{
			return _posType;
		}

        /// <summary>
        /// Compares by value: another instance by its field, any other object by its ToString, so
        /// the string "flow" equals an instance holding "flow".
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is ElementsPositioningTypes positioningTypes)
			{
				return _posType == positioningTypes._posType;
			}
            if (obj == null)
            {
                return false;
            }
            else
            {
                return _posType == obj.ToString();
            }
		}

		public override int GetHashCode()
		{
			return _posType.GetHashCode();
		}

		/// <summary>
		/// Reads the field directly, so converting a null reference throws NullReferenceException.
		/// </summary>
		public static implicit operator string(ElementsPositioningTypes posType)
		{
			return posType._posType;
		}

		public static implicit operator ElementsPositioningTypes(string posType)
		{
			return new ElementsPositioningTypes(posType);
		}
	}
}
