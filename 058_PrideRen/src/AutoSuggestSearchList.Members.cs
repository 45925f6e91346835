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
