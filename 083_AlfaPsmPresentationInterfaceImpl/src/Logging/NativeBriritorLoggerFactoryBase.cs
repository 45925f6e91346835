/*
 * Holds a minimum log level for each category prefix and decides whether a given category and
 * level may log. The constructor splits a configuration dictionary into a default level (key
 * "default", in any case) and parallel arrays of category prefixes and their levels.
 * IsPassedFilters picks the level of the longest prefix that matches.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

#nullable enable

namespace AlfaPsmPresentationInterfaceImpl.Logging
{
    public abstract class NativeBriritorLoggerFactoryBase
    {
        /// <summary>
        /// With no "default" key this stays None, the highest level, so a category that matches no
        /// prefix logs nothing.
        /// </summary>
        private readonly LogLevel _defaultLevel = LogLevel.None;
        private readonly string[] _filterNames;
        private readonly LogLevel[] _filterLevels;

        protected NativeBriritorLoggerFactoryBase(Dictionary<string, LogLevel>? filters)
        {
            if (filters == null)
            {
                _filterLevels = Array.Empty<LogLevel>();
                _filterNames = Array.Empty<string>();
                return;
            }

            var levels = new List<LogLevel>();
            var categories = new List<string>();
            foreach (var kvp in filters)
            {
                if ("default".Equals(kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    _defaultLevel = kvp.Value;
                }
                else
                {
                    levels.Add(kvp.Value);
                    categories.Add(kvp.Key);
                }
            }

            _filterLevels = levels.ToArray();
            _filterNames = categories.ToArray();
        }

        public bool IsPassedFilters(string categoryName, LogLevel logLevel)
        {
            var maxCatLength = 0;
            var resultLevel = _defaultLevel;

            for (var i = 0; i < _filterNames.Length; ++i)
            {
                var fname = _filterNames[i];
                // This is a prefix match, so an empty filter name matches every category, and when
                // two matching names have equal length the later one wins because of >=. Example:
                // with filters App=Debug and App.Data=Error, category "App.Data.Repo" logging at
                // Debug gets Error, and Debug >= Error is false.
                if (categoryName.StartsWith(fname))
                {
                    // use most precise match
                    if (fname.Length >= maxCatLength)
                    {
                        maxCatLength = fname.Length;
                        resultLevel = _filterLevels[i];
                    }
                }
            }

            return logLevel >= resultLevel;
        }
    }
}
