using System.Collections.Generic;

using AlfaCore;
using AlfaCore.ClassModel;
using AlfaCore.Infrastructure;

namespace PrideRen
{
    public partial class AutoSuggestSearchList
    {
        /// <summary>
        /// A class whose instances are searched, with the range query that limits them when the
        /// suggestions come from a property that has one (null: no limit).
        /// </summary>
        public class SearcheableClassData
        {
            public SearcheableClassData(string className, RangeQueryDefinitionForClassProperty rangeQueryDef = null)
            {
                ClassName = className;
                RangeQueryDef = rangeQueryDef;
            }

            public string ClassName { get; }

            public RangeQueryDefinitionForClassProperty RangeQueryDef { get; }
        }

        private IRuntimePathManager pathManager;

        /// <summary>
        /// The searched classes as class data. Inferred from AssociatedObjectPropertiesService, which
        /// adds classes through AddRange: each added entry is listed like AddClass does.
        /// </summary>
        public SearcheableClassDataList ClassSearchData => new SearcheableClassDataList(this);

        /// <summary>Adds class data to the owning list's searched classes.</summary>
        public class SearcheableClassDataList
        {
            private readonly AutoSuggestSearchList owner;

            internal SearcheableClassDataList(AutoSuggestSearchList anOwner)
            {
                owner = anOwner;
            }

            public void Add(SearcheableClassData classData)
            {
                if (classData != null)
                    owner.AddClass(classData.ClassName);
            }

            public void AddRange(IEnumerable<SearcheableClassData> classData)
            {
                if (classData == null)
                    return;
                foreach (var item in classData)
                    Add(item);
            }
        }

        /// <summary>
        /// Searches the given classes; repeated or empty class names are listed once or not at all,
        /// as with AddClass.
        /// </summary>
        public AutoSuggestSearchList(AlfaModelSource aMS, IEnumerable<SearcheableClassData> aClasses, IRuntimePathManager aPathManager)
            : base()
        {
            ms = aMS;
            pathManager = aPathManager;
            if (aClasses != null)
            {
                foreach (SearcheableClassData classData in aClasses)
                {
                    if (classData == null)
                        continue;
                    AddClass(classData.ClassName);
                }
            }
        }

        public AutoSuggestSearchList(AlfaModelSource aMS, string aClassName, IRuntimePathManager aPathManager)
            : this(aMS, aClassName)
        {
            pathManager = aPathManager;
        }

        public AutoSuggestSearchList(AlfaModelSource aMS, IEnumerable<string> aClassNames, IRuntimePathManager aPathManager)
            : this(aMS, aClassNames)
        {
            pathManager = aPathManager;
        }

        public AutoSuggestSearchList(AlfaModelSource aMS, IEnumerable<string> aClassNames, string aContentQuery, IRuntimePathManager aPathManager)
            : this(aMS, aClassNames, aContentQuery)
        {
            pathManager = aPathManager;
        }
    }
}
