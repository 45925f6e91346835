/*
 * Two collection helpers used in rights evaluation. LocalRightsRuleDictionary groups local rule
 * execution info into lists keyed by each rule's FullClassName.
 * InstanceRightsAccumulatingDictionary merges access rights per reference with a bitwise OR, so
 * rights from several rules add up instead of replacing each other.
 */
using QuanoLix;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlfaCore.RightsManagement
{
    [DebuggerDisplay("Count = {Count}")]
    internal class LocalRightsRuleDictionary : IEnumerable<KeyValuePair<string, List<AlfaLocalRightsRuleExecutionInfo>>>
    {
        /// <summary>
        /// Each key maps to the list of every rule that shares that class name, kept in the order
        /// the rules were added.
        /// </summary>
        private Dictionary<string, List<AlfaLocalRightsRuleExecutionInfo>> _storage = new Dictionary<string, List<AlfaLocalRightsRuleExecutionInfo>>();

        /// <summary>
        /// Like the underlying Dictionary indexer, this throws KeyNotFoundException for an absent
        /// key, so use TryGetValue when a key may be missing.
        /// </summary>
        internal List<AlfaLocalRightsRuleExecutionInfo> this[string key] => _storage[key];

        internal bool TryGetValue(string key, out List<AlfaLocalRightsRuleExecutionInfo> item) => _storage.TryGetValue(key, out item);
        internal void Add(AlfaLocalRightsRuleExecutionInfo rule)
        {
            var key = rule.FullClassName;
            if (!_storage.TryGetValue(key, out var rules))
            {
                rules = new List<AlfaLocalRightsRuleExecutionInfo>();
                _storage.Add(key, rules);
            }
            rules.Add(rule);
        }
        /// <summary>
        /// Unlike Add(rule), this stores the caller's list itself rather than merging, and the
        /// underlying Dictionary.Add throws if the key already exists.
        /// </summary>
        internal void Add(string key, List<AlfaLocalRightsRuleExecutionInfo> rules)
        {
            _storage.Add(key, rules);
        }
        internal void Clear()
        {
            _storage.Clear();
        }

        internal bool ContainsKey(string key)
        {
            return _storage.ContainsKey(key);
        }
        internal int Count => _storage.Count;

        public IEnumerator<KeyValuePair<string, List<AlfaLocalRightsRuleExecutionInfo>>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, List<AlfaLocalRightsRuleExecutionInfo>>>)_storage).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _storage.GetEnumerator();
        }
    }

    internal class InstanceRightsAccumulatingDictionary : Dictionary<AlfaReference, AccessRights>
    {
        /// <summary>
        /// If a reference already holds rights A and rights B are applied, it ends with A | B.
        /// Applying the same rights twice leaves the value unchanged, and the first call for a
        /// reference stores the given rights as they are.
        /// </summary>
        internal void ApplyRights(AlfaReference alfaRef, AccessRights rightsToApply)
        {
            AccessRights accessRights;
            if (TryGetValue(alfaRef, out var rights))
                accessRights = rights | rightsToApply;
            else
                accessRights = rightsToApply;

            this[alfaRef] = accessRights;
        }
    }
}
