// Stand-in for yFiles' yWorks.Algorithms data provider and map interfaces (not served by NuGet): only the members this product calls.
namespace yWorks.Algorithms
{
    public interface IDataProvider
    {
        object Get(object dataHolder);

        int GetInt(object dataHolder);

        double GetDouble(object dataHolder);

        bool GetBool(object dataHolder);
    }

    public interface IDataAcceptor
    {
        void Set(object dataHolder, object value);

        void SetInt(object dataHolder, int value);

        void SetDouble(object dataHolder, double value);

        void SetBool(object dataHolder, bool value);
    }

    public interface IDataMap : IDataProvider, IDataAcceptor
    {
    }

    public interface INodeMap : IDataMap
    {
    }

    public interface IEdgeMap : IDataMap
    {
    }
}
