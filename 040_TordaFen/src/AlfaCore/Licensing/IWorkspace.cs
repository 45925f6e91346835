/*
 * A workspace identified by a name and an ID, both settable.
 */
namespace AlfaCore.Licensing
{
    public interface IWorkspace
    {
        string Name { get; set; }
        string ID { get; set; }
    }
}
