using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaWorkflowTemplate
    {
        /// <summary>
        /// The queries of the workflow's steps, one child per step that has any (the query check
        /// of the designer lists them under the workflow template).
        /// </summary>
        public QueryInfoObject ScanForQueries()
        {
            QueryInfoObject result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                QueryInfoObject stepInfo = stepTemplates[i].ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(stepInfo))
                    result.AddChildInfo(stepInfo);
            }
            return result;
        }
    }
}
