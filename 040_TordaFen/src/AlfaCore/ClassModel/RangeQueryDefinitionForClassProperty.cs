using System;

namespace AlfaCore.ClassModel
{
    /// <summary>
    /// The range query of a class property: the query text (native or Briritor query) that finds
    /// the values that can be chosen for the property, and whether the query depends on the
    /// instance being edited (then it needs the base references to run). Two definitions with the
    /// same text and flag are equal, so callers can group properties that share one query.
    /// </summary>
    public sealed class RangeQueryDefinitionForClassProperty : IEquatable<RangeQueryDefinitionForClassProperty>
    {
        public RangeQueryDefinitionForClassProperty(string queryDefinition, bool isInstanceDependent)
        {
            QueryDefinition = queryDefinition;
            IsInstanceDepentent = isInstanceDependent;
        }

        /// <summary>
        /// The query text that produces the range.
        /// </summary>
        public string QueryDefinition { get; }

        /// <summary>
        /// True when the query depends on the instance (base references are needed to execute it).
        /// </summary>
        public bool IsInstanceDepentent { get; }

        public bool Equals(RangeQueryDefinitionForClassProperty other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return IsInstanceDepentent == other.IsInstanceDepentent
                && string.Equals(QueryDefinition, other.QueryDefinition, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RangeQueryDefinitionForClassProperty);
        }

        public override int GetHashCode()
        {
            int hash = QueryDefinition == null ? 0 : StringComparer.Ordinal.GetHashCode(QueryDefinition);
            return (hash * 397) ^ IsInstanceDepentent.GetHashCode();
        }
    }
}
