/*
 * Provides enum helpers: parsing a string into an enum value case-insensitively, and listing every
 * value of an enum together with its description, optionally translated and sorted.
 */
using QuanoLix;
using System;
using System.Collections.Generic;

namespace AlfaCore
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns default(T), the zero value of the enum, when the text does not parse;
        /// Enum.TryParse also accepts numeric text and comma-joined names.
        /// </summary>
        public static T ParseEnum<T>(this string value)
        {
            if (Enum.TryParse(typeof(T), value, true, out var _retObj))
            {
                return (T)_retObj;
            }
            return default(T);
        }
        /// <summary>
        /// Vrací seznam typů a jejich popisem
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bTranslate"> pokud je <c>true</c> popis se automaticky překládá</param>
        /// <returns></returns>
        public static List<NamedTObject<T>> GetEnumValueWithDescription<T>(bool bTranslate = true, bool bSort = true) where T : Enum
        {
            List<NamedTObject<T>> _items = new List<NamedTObject<T>>();
            foreach (var _v in EnumCommonExtensions.GetAllItems<T>())
            {
                Enum _e = _v;
                T _o = _v;
                NamedTObject<T> _ret = new NamedTObject<T>(bTranslate ? _e.GetDescription().Translate() : _e.GetDescription(), _o);
                _items.Add(_ret);
            }
            if (bSort)
            {
                // List.Sort uses the default comparer, so the resulting order is whatever
                // NamedTObject's own comparison defines.
                _items.Sort();
            }
            return _items;
        }
    }
}
