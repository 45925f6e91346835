using AlfaCore;
using System.Collections.Generic;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen
{
    public partial class AutoSuggestSearchList
    {
        /// <summary>
        /// The list AutoSuggestSearchListFactory resolves from the services: it searches the user's
        /// model source, and its callers add the classes to search (ClassSearchData).
        /// </summary>
        public AutoSuggestSearchList(IUserSessionModelSourceAccessor msAccessor, IRuntimePathManager aPathManager)
            : this(msAccessor.UserModelSource, (IEnumerable<SearcheableClassData>)null, aPathManager)
        {
        }
    }
}
