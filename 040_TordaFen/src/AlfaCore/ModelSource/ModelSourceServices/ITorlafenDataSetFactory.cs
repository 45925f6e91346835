/*
 * Declares data set factories: a blank set, a set built from show and sort property strings, a set
 * from an enum name, and string-list sets with sort and empty-line options.
 */
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaDataSetFactory
    {
        AlfaDataSet CreateDataSet(string showProps, string sortProps);
        AlfaDataSet CreateDataSet();
        AlfaDataSet CreateEnumDataSet(string anEnum, bool bSort, bool bEmptyLine);
        AlfaDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort, bool bEmptyLine, bool bTranslate = false);
        AlfaDataSet CreateStringDataSet(AlfaStrArray anArray, AlfaStrArray translations, bool bSort, bool bEmptyLine);
    }
}
