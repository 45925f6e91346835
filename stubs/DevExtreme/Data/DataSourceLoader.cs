// Stand-in for DevExtreme.AspNet.Data's DataSourceLoader (not served by NuGet): filters, sorts, groups,
// summarises and pages a sequence in memory as the DevExtreme load options ask. Selectors are read
// through CustomAccessorCompilers first, then as (dotted) property or field paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExtreme.AspNet.Data.Helpers;
using DevExtreme.AspNet.Data.ResponseModel;

namespace DevExtreme.AspNet.Data
{
    public static class DataSourceLoader
    {
        public static LoadResult Load<T>(IEnumerable<T> source, DataSourceLoadOptionsBase options)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // All filtering, sorting, grouping, summaries and paging below run in memory, through
            // delegates compiled per selector, over a List filled from the source. The library
            // instead builds one LINQ expression tree over an IQueryable and lets the query
            // provider execute it.
            return new Loader<T>(options ?? new DataSourceLoadOptionsBase()).Run(source);
        }

        public static Task<LoadResult> LoadAsync<T>(IQueryable<T> source, DataSourceLoadOptionsBase options, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token is checked only once, before the load starts, and never again.
            cancellationToken.ThrowIfCancellationRequested();
            // AsEnumerable makes the query provider return every row before any filter is applied,
            // and the load then runs synchronously inside an already completed Task. The library
            // instead runs the query through the provider's asynchronous methods where the
            // provider supports them.
            return Task.FromResult(Load(source.AsEnumerable(), options));
        }

        private sealed class Loader<T>
        {
            private readonly DataSourceLoadOptionsBase _options;
            private readonly bool _stringToLower;
            private readonly Dictionary<string, Func<T, object>> _accessors = new Dictionary<string, Func<T, object>>();

            public Loader(DataSourceLoadOptionsBase options)
            {
                _options = options;
                _stringToLower = options.StringToLower ?? true;
            }

            public LoadResult Run(IEnumerable<T> source)
            {
                IEnumerable<T> items = source;
                if (_options.Filter != null && _options.Filter.Count > 0)
                {
                    var predicate = CompileFilter(_options.Filter);
                    items = items.Where(predicate);
                }
                List<T> filtered = items.ToList();

                var result = new LoadResult();
                if (_options.RequireTotalCount || _options.IsCountQuery)
                {
                    result.totalCount = filtered.Count;
                }
                if (_options.IsCountQuery)
                {
                    result.data = new object[0];
                    return result;
                }
                if (_options.TotalSummary != null && _options.TotalSummary.Length > 0)
                {
                    result.summary = Summarise(filtered, _options.TotalSummary);
                }

                List<T> sorted = Sort(filtered);
                if (_options.Group != null && _options.Group.Length > 0)
                {
                    List<Group> groups = MakeGroups(sorted, 0);
                    if (_options.RequireGroupCount)
                    {
                        result.groupCount = groups.Count;
                    }
                    result.data = Page(groups).ToList();
                }
                else if (_options.Select != null && _options.Select.Length > 0)
                {
                    result.data = Page(sorted).Select(Project).ToList();
                }
                else
                {
                    result.data = Page(sorted).ToList();
                }
                return result;
            }

            private IEnumerable<TItem> Page<TItem>(IEnumerable<TItem> items)
            {
                if (_options.Skip > 0)
                {
                    items = items.Skip(_options.Skip);
                }
                if (_options.Take > 0)
                {
                    items = items.Take(_options.Take);
                }
                return items;
            }

            private IDictionary<string, object> Project(T item)
            {
                var row = new Dictionary<string, object>();
                foreach (string selector in _options.Select)
                {
                    row[selector] = GetAccessor(selector)(item);
                }
                return row;
            }

            private List<T> Sort(List<T> items)
            {
                var keys = new List<SortingInfo>();
                if (_options.Group != null)
                {
                    keys.AddRange(_options.Group);
                }
                if (_options.Sort != null)
                {
                    keys.AddRange(_options.Sort);
                }
                if (keys.Count == 0 && (_options.Skip > 0 || _options.Take > 0) && _options.PrimaryKey != null)
                {
                    keys.AddRange(_options.PrimaryKey.Select(k => new SortingInfo { Selector = k }));
                }
                if (keys.Count == 0)
                {
                    return items;
                }

                IOrderedEnumerable<T> ordered = null;
                foreach (SortingInfo key in keys)
                {
                    Func<T, object> keyOf = key is GroupingInfo g ? GroupKeyAccessor(g) : GetAccessor(key.Selector);
                    if (ordered == null)
                    {
                        ordered = key.Desc ? items.OrderByDescending(keyOf, ValueComparer.Instance) : items.OrderBy(keyOf, ValueComparer.Instance);
                    }
                    else
                    {
                        ordered = key.Desc ? ordered.ThenByDescending(keyOf, ValueComparer.Instance) : ordered.ThenBy(keyOf, ValueComparer.Instance);
                    }
                }
                return ordered.ToList();
            }

            private List<Group> MakeGroups(List<T> items, int level)
            {
                GroupingInfo info = _options.Group[level];
                Func<T, object> keyOf = GroupKeyAccessor(info);
                bool last = level == _options.Group.Length - 1;
                bool expanded = info.IsExpanded ?? true;
                var groups = new List<Group>();
                foreach (var bucket in items.GroupBy(keyOf, ValueComparer.Instance))
                {
                    List<T> members = bucket.ToList();
                    var group = new Group { key = bucket.Key, count = members.Count };
                    if (expanded)
                    {
                        group.items = last ? (IList)members : MakeGroups(members, level + 1);
                    }
                    if (_options.GroupSummary != null && _options.GroupSummary.Length > 0)
                    {
                        group.summary = Summarise(members, _options.GroupSummary);
                    }
                    groups.Add(group);
                }
                return groups;
            }

            private Func<T, object> GroupKeyAccessor(GroupingInfo info)
            {
                Func<T, object> accessor = GetAccessor(info.Selector);
                string interval = info.GroupInterval;
                if (string.IsNullOrEmpty(interval))
                {
                    return accessor;
                }
                return item => ApplyInterval(accessor(item), interval);
            }

            private static object ApplyInterval(object value, string interval)
            {
                if (value == null)
                {
                    return null;
                }
                if (value is DateTime date)
                {
                    switch (interval.ToLowerInvariant())
                    {
                        case "year": return date.Year;
                        case "quarter": return (date.Month + 2) / 3;
                        case "month": return date.Month;
                        case "day": return date.Day;
                        case "dayofweek": return (int)date.DayOfWeek;
                        case "hour": return date.Hour;
                        case "minute": return date.Minute;
                        case "second": return date.Second;
                    }
                    return date;
                }
                if (IsNumber(value) && decimal.TryParse(interval, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal step) && step != 0)
                {
                    decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    return number - number % step;
                }
                return value;
            }

            private object[] Summarise(List<T> items, SummaryInfo[] summaries)
            {
                var result = new object[summaries.Length];
                for (int i = 0; i < summaries.Length; i++)
                {
                    SummaryInfo info = summaries[i];
                    string type = (info.SummaryType ?? string.Empty).ToLowerInvariant();
                    if (type == "count")
                    {
                        result[i] = items.Count;
                        continue;
                    }
                    Func<T, object> accessor = GetAccessor(info.Selector);
                    List<object> values = items.Select(accessor).Where(v => v != null).ToList();
                    switch (type)
                    {
                        case "min":
                            result[i] = values.Count == 0 ? null : values.OrderBy(v => v, ValueComparer.Instance).First();
                            break;
                        case "max":
                            result[i] = values.Count == 0 ? null : values.OrderByDescending(v => v, ValueComparer.Instance).First();
                            break;
                        case "sum":
                            result[i] = values.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                            break;
                        case "avg":
                            result[i] = values.Count == 0 ? (object)null : values.Average(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                            break;
                        default:
                            throw new NotSupportedException("Summary type '" + info.SummaryType + "' is not supported.");
                    }
                }
                return result;
            }

            private Func<T, object> GetAccessor(string selector)
            {
                if (selector == null)
                {
                    return item => item;
                }
                if (!_accessors.TryGetValue(selector, out Func<T, object> accessor))
                {
                    accessor = CompileAccessor(selector);
                    _accessors[selector] = accessor;
                }
                return accessor;
            }

            private static Func<T, object> CompileAccessor(string selector)
            {
                ParameterExpression param = Expression.Parameter(typeof(T), "item");
                Expression body = CustomAccessorCompilers.TryCompile(param, selector);
                if (body == null)
                {
                    if (typeof(IDictionary<string, object>).IsAssignableFrom(typeof(T)))
                    {
                        var dictionary = Expression.Convert(param, typeof(IDictionary<string, object>));
                        body = Expression.Property(dictionary, "Item", Expression.Constant(selector));
                    }
                    else
                    {
                        body = param;
                        foreach (string member in selector.Split('.'))
                        {
                            body = Expression.PropertyOrField(body, member);
                        }
                    }
                }
                return Expression.Lambda<Func<T, object>>(Expression.Convert(body, typeof(object)), param).Compile();
            }

            private Func<T, bool> CompileFilter(IList filter)
            {
                if (filter.Count > 0 && filter[0] is IList && !(filter[0] is string))
                {
                    return CompileGroup(filter);
                }
                if (filter.Count == 2 && Convert.ToString(filter[0], CultureInfo.InvariantCulture) == "!")
                {
                    Func<T, bool> inner = CompileFilter((IList)filter[1]);
                    return item => !inner(item);
                }
                return CompileBinary(filter);
            }

            private Func<T, bool> CompileGroup(IList filter)
            {
                var parts = new List<Func<T, bool>>();
                bool isOr = false;
                foreach (object element in filter)
                {
                    if (element is IList list && !(element is string))
                    {
                        parts.Add(CompileFilter(list));
                    }
                    else if (string.Equals(Convert.ToString(element, CultureInfo.InvariantCulture), "or", StringComparison.OrdinalIgnoreCase))
                    {
                        isOr = true;
                    }
                }
                if (isOr)
                {
                    return item => parts.Any(p => p(item));
                }
                return item => parts.All(p => p(item));
            }

            private Func<T, bool> CompileBinary(IList filter)
            {
                string selector = Convert.ToString(filter[0], CultureInfo.InvariantCulture);
                string operation = filter.Count > 2 ? Convert.ToString(filter[1], CultureInfo.InvariantCulture).ToLowerInvariant() : "=";
                object operand = filter.Count > 2 ? filter[2] : filter[1];
                Func<T, object> accessor = GetAccessor(selector);
                bool toLower = _stringToLower;
                return item => Test(accessor(item), operation, operand, toLower);
            }

            private static bool Test(object value, string operation, object operand, bool toLower)
            {
                switch (operation)
                {
                    case "contains":
                    case "notcontains":
                    case "startswith":
                    case "endswith":
                        string text = Text(value, toLower);
                        string part = Text(operand, toLower);
                        bool found;
                        if (operation == "startswith")
                        {
                            found = text.StartsWith(part, StringComparison.Ordinal);
                        }
                        else if (operation == "endswith")
                        {
                            found = text.EndsWith(part, StringComparison.Ordinal);
                        }
                        else
                        {
                            found = text.IndexOf(part, StringComparison.Ordinal) >= 0;
                        }
                        return operation == "notcontains" ? !found : found;
                }

                if (value == null || operand == null)
                {
                    bool same = value == null && operand == null;
                    switch (operation)
                    {
                        case "=": return same;
                        case "<>": return !same;
                        default: return false;
                    }
                }

                object left = value;
                object right = ConvertOperand(operand, value);
                if (left is string || right is string)
                {
                    left = Text(left, toLower);
                    right = Text(right, toLower);
                }
                int comparison = ValueComparer.Instance.Compare(left, right);
                switch (operation)
                {
                    case "=": return comparison == 0;
                    case "<>": return comparison != 0;
                    case "<": return comparison < 0;
                    case "<=": return comparison <= 0;
                    case ">": return comparison > 0;
                    case ">=": return comparison >= 0;
                }
                throw new NotSupportedException("Filter operation '" + operation + "' is not supported.");
            }

            private static string Text(object value, bool toLower)
            {
                string text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                return toLower ? text.ToLowerInvariant() : text;
            }

            // The operand arrives as JSON (string, long, double, bool); it is brought to the value's type.
            private static object ConvertOperand(object operand, object value)
            {
                Type target = value.GetType();
                if (target.IsInstanceOfType(operand))
                {
                    return operand;
                }
                try
                {
                    if (IsNumber(value) && (IsNumber(operand) || operand is string))
                    {
                        return Convert.ToDecimal(operand, CultureInfo.InvariantCulture);
                    }
                    if (target == typeof(DateTime))
                    {
                        return operand is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : Convert.ToDateTime(operand, CultureInfo.InvariantCulture);
                    }
                    if (target == typeof(Guid))
                    {
                        return Guid.Parse(Convert.ToString(operand, CultureInfo.InvariantCulture));
                    }
                    if (target == typeof(bool))
                    {
                        return Convert.ToBoolean(operand, CultureInfo.InvariantCulture);
                    }
                    if (target.IsEnum)
                    {
                        return operand is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, operand);
                    }
                }
                catch (FormatException)
                {
                }
                return operand;
            }
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        // Orders nulls first, numbers by value, same-typed comparables by their own order, the rest as text.
        private sealed class ValueComparer : IComparer<object>, IEqualityComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }
                if (IsNumber(x) && IsNumber(y))
                {
                    return Convert.ToDecimal(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(y, CultureInfo.InvariantCulture));
                }
                if (x.GetType() == y.GetType() && x is IComparable comparable)
                {
                    return comparable.CompareTo(y);
                }
                return string.CompareOrdinal(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
            }

            public new bool Equals(object x, object y)
            {
                return Compare(x, y) == 0;
            }

            public int GetHashCode(object obj)
            {
                if (obj == null)
                {
                    return 0;
                }
                if (IsNumber(obj))
                {
                    return Convert.ToDecimal(obj, CultureInfo.InvariantCulture).GetHashCode();
                }
                return obj.GetHashCode();
            }
        }
    }
}
