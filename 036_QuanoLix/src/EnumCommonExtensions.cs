using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace QuanoLix
{
    /// <summary>
    /// Created TorlafenTicket Item: FT2024P030937
    /// Contains extension methods used across the application to encapsulate common Enum related operations
    /// </summary>
    public static class EnumCommonExtensions
    {
        #region Methods
        /// <summary>
        /// Given an enum of type T, returns the textual name of the specified enum value.
        /// </summary>
        public static string GetEnumName<T>(this T t) where T : struct, IConvertible
        {
            // Enum.GetName returns null when t matches no defined member, e.g. a combination of
            // flag values.
            return Enum.GetName(typeof(T), t);
        }

        /// <summary>
        /// Runs the provided action on each item of the given enumerable.
        /// </summary>
        public static void DoForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            // Runs eagerly and in enumeration order; a null enumeration throws on the foreach.
            foreach (T item in enumeration)
            {
                action(item);
            }
        }

        /// <summary>
        /// Returns an enumerable containing all of the values of an enum.
        /// </summary>
        public static IEnumerable<T> GetAllItems<T>() where T : Enum
        {
            // Lazy iterator; values come in Enum.GetValues order, which sorts by unsigned
            // magnitude rather than by declaration order.
            foreach (object item in Enum.GetValues(typeof(T)))
            {
                yield return (T)item;
            }
        }

        /// <summary>
        /// Given an enum which decorates a value with the Flags attribute, iterates over all of the flags present on the given value, in no particular order.
        /// </summary>
        public static IEnumerable<T> AllSelectedItems<T>(this Enum value)
        {
            // Needs to be an int to account for undefined enum values
            int valueAsInt = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            // Convert.ToInt32 throws OverflowException for enum values outside the Int32 range,
            // e.g. a uint-based member above 2147483647. Example: value 5 (1 | 4) yields the
            // members valued 0, 1, 4 and 5 where defined.
            foreach (object item in Enum.GetValues(typeof(T)))
            {
                // Needs to be an int to account for undefined enum values
                int itemAsInt = Convert.ToInt32(item, CultureInfo.InvariantCulture);

                // A member valued 0 always passes this test, because 0 & x equals 0.
                if (itemAsInt == (valueAsInt & itemAsInt))
                {
                    yield return (T)item;
                }
            }
        }

        /// <summary>
        /// Given an enum which decorates a value with the Flags attribute, determines whether the value contains the specified flag.
        /// </summary>
        public static bool Contains<T>(this Enum value, T request)
        {
            // Needs to be an int to account for undefined enum values
            int valueAsInt = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            // Every bit of request must be present, and a request of 0 always returns true; e.g.
            // value 5 contains 4 and 5 but not 6. Only the integers are compared, so T need not be
            // the type of value.
            int requestAsInt = Convert.ToInt32(request, CultureInfo.InvariantCulture);

            if (requestAsInt == (valueAsInt & requestAsInt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the names of all the members of the given enumeration type T as an array.
        /// </summary>
        /// <typeparam name="T">An enumeration type</typeparam>
        /// <returns>All the member names</returns>
        public static string[] ToNameArray<T>()
        {
            // T is unconstrained here and below, so a non-enum T compiles but throws
            // ArgumentException at run time.
            return System.Enum.GetNames(typeof(T)).ToArray();
        }

        /// <summary>
        /// Gets the values of all the members of the given enumeration type T as an array.
        /// </summary>
        /// <typeparam name="T">An enumeration type</typeparam>
        /// <returns>All the values</returns>
        public static Array ToValueArray<T>()
        {
            return System.Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Gets the values of all the members of the given enumeration type T as a typed list.
        /// </summary>
        /// <typeparam name="T">An enumeration type</typeparam>
        /// <returns>All the values</returns>
        public static List<T> ToListOfValues<T>()
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>
        /// Gets the values of all the members of the given enumeration type T as an enumerable.
        /// </summary>
        /// <typeparam name="T">An enumeration type</typeparam>
        /// <returns>All the values</returns>
        /// <returns>An enumerable</returns>
        public static IEnumerable<T> ToEnumerable<T>()
        {
            // The cast to T[] works because Enum.GetValues returns an array whose element type is
            // the enum type itself.
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Gets the Description of an Enum via its DescriptionAttribute, if it has one
        /// or returns the enum name if not, or if the enum isn't defined in T;
        /// </summary>
        /// <param name="value">Enum to get description from</param>
        public static string GetDescription(this Enum value)
        {
            // GetField returns null when ToString is not a single member name, e.g. "Read, Write"
            // for combined flags, and the null-conditional then falls through to ToString. Only
            // the first DescriptionAttribute is used.
            if (value.GetType().GetField(value.ToString())?.
                GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Any())
            {
                return attributes.First().Description;
            }

            //If we don't find or there is none, return the value as a string
            return value.ToString();
        }

        /// <summary>
        /// Can be used as a filter to return a new collection with null items removed
        /// </summary>
        /// <param name="source">The collection to filter</param>
        /// <typeparam name="T">The type of item in the collection</typeparam>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
        {
            return source.Where(el => el != null);
        }

        /// <summary>
        /// Retrieves the enum value from its description, if found; otherwise, returns the
        /// enum value itself, if it's defined, or the default value of the type provided as a type
        /// </summary>
        /// <param name="description">The description to get the enum value from</param>
        /// <typeparam name="T">Type of Enum</typeparam>
        public static T GetEnumValueFromDescription<T>(string description) where T : Enum
        {
            // Description attributes are compared first, exactly and case-sensitively, and the
            // first field in reflection order wins; member names are compared next. No match
            // returns default(T), the zero value.
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (field.GetCustomAttribute<DescriptionAttribute>()?.Description == description)
                {
                    return (T)field.GetValue(null);
                }
            }

            if (Enum.GetNames(typeof(T)).Contains(description))
            {
                return (T)Enum.Parse(typeof(T), description);
            }

            //If neither a description nor a name matched, returns the result of default(T)
            return default(T);
        }

        /// <summary>
        /// Retrieves all the enum descriptions from the given Enum Type; if any of the enum
        /// elements provided in T are missing description, its name is returned instead
        /// </summary>
        /// <typeparam name="T">Type of Enum</typeparam>
        public static string[] GetEnumDescriptions<T>() where T : Enum
        {
            // Order follows Enum.GetValues, ascending by unsigned value; members without a
            // description contribute their name.
            return ((T[])Enum.GetValues(typeof(T))).Cast<T>().Select(value => value.GetDescription()).ToArray();
        }
        #endregion
    }
}
