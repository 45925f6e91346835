/*
 * Carries one API file's text data, its file type and the OAS and RP file names it goes with.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class APIFileInfo
    {
        public string OASFileName { get; set; }
        public string RPFileName { get; set; }

        public APIFileType FileType { get; set; }
        public string Data { get; set; }
    }
}
