/*
 * Validation result that adds the uploaded picture's relative path and client file name.
 */
namespace MibeNor.Model.Response
{
    public class PictureUploadResultModel : ValidationResultModel
    {
        public string UploadedPictureRelPath { get; set; }
        public string ClientFileName { get; set; }
    }
}
