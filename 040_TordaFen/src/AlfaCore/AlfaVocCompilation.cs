using System;
using System.Collections.Generic;
using System.Globalization;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// All vocabularies of one culture, one per source (source names ignore case). The invariant
    /// culture compilation holds the originals and may carry the design template strings.
    /// </summary>
    public partial class AlfaVocCompilation
    {
        public const string METAMODEL_SOURCE = "METAMODEL";
        public const string GUIDEPAGES_SOURCE = "GUIDEPAGES";
        public const string DESIGNTEMPLATES_SOURCE = "DesignTemplates";

        private readonly Dictionary<string, AlfaVocabulary> vocs = new Dictionary<string, AlfaVocabulary>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A compilation of originals (invariant culture).</summary>
        public AlfaVocCompilation()
            : this(CultureInfo.InvariantCulture.LCID)
        {
        }

        public AlfaVocCompilation(int aCulture)
        {
            Culture = aCulture;
        }

        /// <summary>LCID of the compilation's culture.</summary>
        public int Culture { get; private set; }

        /// <summary>The strings of the design templates, read with the originals when asked for.</summary>
        public AlfaDesignTemplateOriginals DesignTemplateStrings { get; set; }

        public int Count { get { return vocs.Count; } }

        /// <summary>The vocabulary of a source, or null.</summary>
        public AlfaVocabulary this[string aSource]
        {
            get { return GetVocabulary(aSource); }
        }

        /// <summary>The METAMODEL vocabulary; created empty when missing.</summary>
        public AlfaVocabulary Metamodel { get { return CreateVocIfNotExists(METAMODEL_SOURCE); } }

        /// <summary>The GUIDEPAGES vocabulary; created empty when missing.</summary>
        public AlfaVocabulary GuidePages { get { return CreateVocIfNotExists(GUIDEPAGES_SOURCE); } }

        /// <summary>The DesignTemplates vocabulary; created empty when missing.</summary>
        public AlfaVocabulary DesignTemplates { get { return CreateVocIfNotExists(DESIGNTEMPLATES_SOURCE); } }

        /// <summary>The vocabulary of a source, or null.</summary>
        public AlfaVocabulary GetVocabulary(string aSource)
        {
            AlfaVocabulary voc;
            if (aSource != null && vocs.TryGetValue(aSource, out voc))
                return voc;
            return null;
        }

        /// <summary>Adds a vocabulary, replacing one of the same source.</summary>
        public void AddVocabulary(AlfaVocabulary aVoc)
        {
            if (aVoc == null)
                return;
            vocs[aVoc.Source ?? string.Empty] = aVoc;
        }

        /// <summary>The vocabulary of a source; an empty one of this culture is added when missing.</summary>
        public AlfaVocabulary CreateVocIfNotExists(string aSource)
        {
            AlfaVocabulary voc = GetVocabulary(aSource);
            if (voc == null)
            {
                voc = new AlfaVocabulary(Culture, aSource);
                AddVocabulary(voc);
            }
            return voc;
        }

        /// <summary>All vocabularies, in the order they were added.</summary>
        public AlfaVocabularyArray GetAllVocabularies()
        {
            AlfaVocabularyArray ret = new AlfaVocabularyArray();
            GetAllVocabularies(ret);
            return ret;
        }

        /// <summary>Appends all vocabularies to <paramref name="aVocs"/>.</summary>
        public void GetAllVocabularies(AlfaVocabularyArray aVocs)
        {
            aVocs.AddRange(vocs.Values);
        }

        public Dictionary<string, AlfaVocabulary>.Enumerator GetEnumerator()
        {
            return vocs.GetEnumerator();
        }

        /// <summary>Normalises the line breaks of every text; true when one changed.</summary>
        public bool RescanStrings()
        {
            bool changed = false;
            foreach (AlfaVocabulary voc in vocs.Values)
                changed |= voc.RescanStrings();
            return changed;
        }

        /// <summary>Writes every vocabulary, then the design template strings when present.</summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            foreach (AlfaVocabulary voc in vocs.Values)
                voc.WriteXml(writer);
            if (DesignTemplateStrings != null)
                DesignTemplateStrings.WriteXml(writer);
        }
    
        /// <summary>
        /// A compilation of the same culture with the configuration's part of each vocabulary
        /// (see AlfaVocabulary.GetConfigVocabulary).
        /// </summary>
        public AlfaVocCompilation GetConfigCompilation()
        {
            AlfaVocCompilation comp = new AlfaVocCompilation(Culture);
            foreach (AlfaVocabulary voc in vocs.Values)
                comp.AddVocabulary(voc.GetConfigVocabulary());
            return comp;
        }
    }
}
