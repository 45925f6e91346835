/*
 * Client model for a words cloud graphics object; its client type comes from the write-only
 * GraphicsType.
 */
using MibeNor.Model.Response;
namespace TalleRia.Models.PresentationObjectsClientModels
{
    
    public class AlfaWordsCloudGraphicsClientModel : PresentationObjectClientModelBase
    {
        private string _graphicsType;

        public WordsCloudGraphicsControlDataModel Options  {  get; set; }

        /// <summary>
        /// Falls back to an empty string, so the type is never null.
        /// </summary>
        public override string ClientPresentationType => _graphicsType ?? string.Empty;  
            
        public string GraphicsType { set { _graphicsType = value; } }
    }
}
