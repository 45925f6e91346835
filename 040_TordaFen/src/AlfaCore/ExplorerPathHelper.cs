using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The two textual forms that select an explorer node from outside (context arguments, saved
    /// settings, web messages):
    /// a reference path, the prefix "ALFAPATH:" followed by one segment per level below the root,
    /// separated by '|' (a segment is a reference string, a node text for nodes without reference,
    /// or "*" for the first child), e.g. "ALFAPATH:42-7-0|Orders";
    /// and a node id URL parameter, ';' followed by the node id, e.g. ";1,25,2,36".
    /// </summary>
    public static class ExplorerPathHelper
    {
        public const string AlfaPathPrefix = "ALFAPATH:";
        public const string IdUrlParamPrefix = ";";
        public const char PathSeparator = '|';

        /// <summary>True when the value is a reference path (starts with the path prefix).</summary>
        public static bool StartsWithAlfaPathPrefix(string aValue)
        {
            return aValue != null && aValue.StartsWith(AlfaPathPrefix, StringComparison.Ordinal);
        }

        /// <summary>True when the value is a node id URL parameter (starts with ';').</summary>
        public static bool StartsWithIdUrlParamPrefix(string aValue)
        {
            return aValue != null && aValue.StartsWith(IdUrlParamPrefix, StringComparison.Ordinal);
        }

        /// <summary>The node id of a URL parameter (";1,25,2,36" gives "1,25,2,36"); a value without the prefix is returned as it is.</summary>
        public static string GetIdFromUrlParam(string aUrlParam)
        {
            if (aUrlParam == null)
                return string.Empty;
            return StartsWithIdUrlParamPrefix(aUrlParam) ? aUrlParam.Substring(IdUrlParamPrefix.Length) : aUrlParam;
        }

        /// <summary>The URL parameter of a node id ("1,25,2,36" gives ";1,25,2,36"); empty for an empty id.</summary>
        public static string GetNodeIdUrlParamString(string aNodeId)
        {
            if (string.IsNullOrEmpty(aNodeId))
                return string.Empty;
            return IdUrlParamPrefix + aNodeId;
        }

        /// <summary>The segments joined with the path separator, without prefix.</summary>
        public static string GetRefPath(IEnumerable<string> segments)
        {
            if (segments == null)
                return string.Empty;
            return string.Join(PathSeparator.ToString(), segments.Select(s => s ?? string.Empty));
        }

        /// <summary>A reference path (with prefix) from the joined segments; a path that already has the prefix is returned as it is.</summary>
        public static string GetNodeReferencePathString(string aRefPath)
        {
            if (aRefPath == null)
                aRefPath = string.Empty;
            return StartsWithAlfaPathPrefix(aRefPath) ? aRefPath : AlfaPathPrefix + aRefPath;
        }

        /// <summary>A reference path (with prefix) whose segments are the reference strings of the references, top level first.</summary>
        public static string GetNodeReferencePathString(AlfaReference[] references)
        {
            if (references == null)
                return AlfaPathPrefix;
            return AlfaPathPrefix + GetRefPath(references.Select(r => r.ToRefString()));
        }

        /// <summary>The segments of a reference path (the prefix is optional), empty segments left out.</summary>
        public static AlfaStrArray GetStringsFromReferencePath(string aPath)
        {
            AlfaStrArray result = new AlfaStrArray();
            if (string.IsNullOrEmpty(aPath))
                return result;
            string path = StartsWithAlfaPathPrefix(aPath) ? aPath.Substring(AlfaPathPrefix.Length) : aPath;
            foreach (string segment in path.Split(PathSeparator))
            {
                if (segment.Length > 0)
                    result.Add(segment);
            }
            return result;
        }
    }
}
