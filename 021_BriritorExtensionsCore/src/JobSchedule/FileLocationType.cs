/*
 * Four string constants whose values label system and IDOC file and folder locations.
 */
namespace Briritor.Extensions.Core.JobSchedule;

public class FileLocationType
{

    public const string SystemFile = "System File";

    public const string SystemFolder = "System Folder";

    public const string IDOCFile = "IDOC File";

    public const string IDOCFolder = "IDOC Folder";

}
