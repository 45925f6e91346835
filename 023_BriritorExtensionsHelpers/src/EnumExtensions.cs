using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Helpers
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Case-insensitive parse. Throws for an unknown name or a null value.
		/// </summary>
		public static T ToEnum<T>(this string value)
		{
			return (T)Enum.Parse(typeof(T), value, true);
		}

		/// <summary>
		/// Converts int value to Enum of defined type
		/// </summary>
		/// <typeparam name="T">Enum Type</typeparam>
		/// <param name="value">Int values to be converted</param>
		/// <returns>Default value if int value doesn't correspond to desired enum</returns>
		public static T ParseEnum<T>(this int value)
		{
			T result = default(T);
			if (Enum.IsDefined(typeof(T), value))
			{
				result = (T)Enum.ToObject(typeof(T), value);
			}
			return result;
		}

		/// <summary>
		/// Numeric strings are also accepted by Enum.TryParse, even when that number is undefined
		/// for the enum.
		/// </summary>
		public static TEnum ParseEnum<TEnum>(this string item, bool ignorecase = false) where TEnum : struct
		{
			TEnum result = default(TEnum);
			if (Enum.TryParse<TEnum>(item, ignorecase, out result))
			{
				return result;
			}
			return default(TEnum);
		}

		public static List<string> SelectListFor(this Type enumType)
		{
			if (enumType.IsEnum)
			{
				return Enum.GetNames(enumType).ToList();
			}
			else return null;
		}

		public static string[] GetEnumValues(Enum inputEnum)
		{
			Type enumType = inputEnum.GetType();
			if (enumType.IsEnum)
			{
				return Enum.GetNames(enumType);
			}

			return null;
		}
		public static Dictionary<int, string> MapEnumToDictionary<T>()
		{
			// Two passes: the first keys by the boxed enum value, and the second unboxes that key
			// to int. This throws InvalidCastException for enums whose underlying type is not int.
			return !typeof(T).IsEnum ? null : Enum.GetValues(typeof(T))
						.Cast<T>()
						.ToDictionary(i => Convert.ChangeType(i, i.GetType()), t => t.ToString())
						.ToDictionary(c => (int)c.Key, c => c.Value);
		}

		public static Dictionary<int, string> MapEnumToDictionary(this Enum e)
		{
			return !e.GetType().IsEnum ? null : Enum.GetValues(e.GetType())
						.Cast<Enum>()
						.ToDictionary(i => Convert.ChangeType(i, i.GetType()), t => t.ToString())
						.ToDictionary(c => (int)c.Key, c => c.Value);
		}


		/// <summary>
		/// Use this function to get all the exact values to an enum(even if an enum has multiple values passed in and returned as an array)
		/// </summary>
		/// <param name="inputEnum">The input value to enum</param>
		/// <returns></returns>
		public static string[] GetExactEnumValues(Enum inputEnum)
		{
			// Flags enums print combined values as "A, B"; this splits them into separate names
			// and trims the spaces.
			var enums = inputEnum.ToString().Split(',').ToList();
			var finalEnums = new List<string>();
			foreach (var ele in enums)
			{
				finalEnums.Add(ele.Trim());
			}
			return finalEnums.ToArray();
		}

	}
}
