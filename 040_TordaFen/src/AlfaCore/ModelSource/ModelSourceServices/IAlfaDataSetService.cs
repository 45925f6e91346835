/*
 * Fetches a data set from raw SQL text or from an AlfaSql query.
 */
using AlfaCore.ModelSource;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaDataSetService
    {        
        AlfaDataSet GetDataSetSql(string sqlText);
        AlfaDataSet GetDataSet(AlfaSql sqlText);
    }
}
