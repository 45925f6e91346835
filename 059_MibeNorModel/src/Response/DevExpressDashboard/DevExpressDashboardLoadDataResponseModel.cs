/*
 * Response part carrying a serialized data set string, assigned in the constructor and read-only
 * afterwards.
 */
namespace MibeNor.Model.Response.DevExpressDashboard
{
    public class DevExpressDashboardLoadDataResponseModel : ResponseModelPart
    {
        public DevExpressDashboardLoadDataResponseModel(string serializedDataSet)
        {
            SerializedDataSet = serializedDataSet;
        }

        public string SerializedDataSet { get; }
    }
}
