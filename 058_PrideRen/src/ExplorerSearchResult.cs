using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// What an explorer's OnGetSearchResult hook returns: the objects found, as a data set, and
    /// the names of their classes.
    /// </summary>
    public class ExplorerSearchResult
    {
        public AlfaDataSet DataSet { get; set; }

        public AlfaStrArray Classes { get; set; } = new AlfaStrArray();
    }
}
