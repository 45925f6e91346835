using System.Collections.Generic;

using QuanoLix;

namespace TordaFen.ModelSource.ModelSourceServices
{
    /// <summary>
    /// Overloads without a translate flag pass false, so plain string lists are not translated
    /// unless asked.
    /// </summary>
    public interface ITorlafenDataSetFactory
    {
        TorlafenDataSet CreateDataSet(string showProps, string sortProps);
        TorlafenDataSet CreateDataSet();
        TorlafenDataSet CreateEnumDataSet(string anEnum, bool bSort, bool bEmptyLine);
        TorlafenDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort, bool bEmptyLine) => CreateStringDataSet(anArray, bSort, bEmptyLine, false);
        TorlafenDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort, bool bEmptyLine, bool bTranslate);
        TorlafenDataSet CreateStringDataSet(TorlafenStrArray anArray, TorlafenStrArray translations, bool bSort, bool bEmptyLine);
    }
}
