// Stand-in for Aspose.Tasks.Saving.MPPSaveOptions (paid licence, not to use).
namespace Aspose.Tasks.Saving
{
    public class MPPSaveOptions
    {
        public bool WriteViewData { get; set; }
    }
}
