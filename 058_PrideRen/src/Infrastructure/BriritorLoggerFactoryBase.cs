#region

using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

#endregion

namespace PrideRen.Infrastructure
{
    /// <summary> Базовая абстракция фабрики-логгера. 
    /// В классе реализовано текущее состояние всей цепочки вызовов логгирования. 
    /// Задачей классов наследников остаётся вывод логгирования (для файла, DataBase или любого другого источника). 
    /// </summary> 
    public abstract class BriritorLoggerFactoryBase
    {
        /// <summary>
        /// Kept as parallel arrays: _filterNames[i] is the category prefix whose minimum level is
        /// _filterLevels[i].
        /// </summary>
        readonly private string[] _filterNames;
        readonly private LogLevel[] _filterLevels;
        /// <summary>
        /// Stays None unless a "default" key is given, so a category with no matching prefix passes
        /// only at level None.
        /// </summary>
        readonly private LogLevel _defaultLevel = LogLevel.None;

        protected BriritorLoggerFactoryBase(Dictionary<string, LogLevel> filters)
        {
            // A null dictionary leaves both arrays empty, so every category falls back to
            // _defaultLevel.
            if (filters == null)
            {
                _filterLevels = [];
                _filterNames = [];
                return;
            }

            var tmpLogLevels = new List<LogLevel>();
            var tmpNames = new List<string>();

            foreach (var levelSetting in filters)
            {
                // The "default" key, in any letter case, sets the fallback level and is not stored
                // as a prefix.
                if ("default".Equals(levelSetting.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    _defaultLevel = levelSetting.Value;
                    continue;
                }

                tmpLogLevels.Add(levelSetting.Value);
                tmpNames.Add(levelSetting.Key);
            }

            _filterLevels = tmpLogLevels.ToArray();
            _filterNames = tmpNames.ToArray();
        }

        /// <summary> Метод удовлетворяет ли входящие параметры конфигурации фильтрации текущей записи лога. </summary>
        /// <param name="categotyName">Имя категории лога.</param>
        /// <param name="logLevel">Уровень важности сообщения лога.</param>
        /// <returns>Возвращает <c>True</c> в случае прохождения фильтров для переданных параметров, иначе <c>False</c>.</returns>
        public bool IsPassedFilters(string categotyName, LogLevel logLevel)
        {
            var maxLength = 0; // По умолчанию считаем, что фильтра нет, если он будет, то пересчитаем
            var logLevelEnabled = _defaultLevel;

            // The longest matching prefix wins; with ">=", of two equal-length matches the later
            // one in the arrays wins. Example: filters "App" and "App.Data" both match
            // "App.Data.Sql", and "App.Data" decides.
            for (int i = 0, count = _filterNames.Length; i < count; i++)
            {
                var filterName = _filterNames[i]; // Однократно считываем примечательные фильтры 
                // Ordinal StartsWith is not used, so the match is culture-sensitive; an empty
                // prefix matches every category.
                if (categotyName.StartsWith(filterName))
                {
                    var newLength = filterName.Length; // Имя имеет большую степень совпадения (так как начинается с категории фильтра)
                    if (newLength >= maxLength)
                    {
                        maxLength = newLength;
                        logLevelEnabled = _filterLevels[i];
                    }
                }
            }

            // Relies on LogLevel ordering, Trace lowest to None highest.
            return logLevel >= logLevelEnabled;
        }
    }
}
