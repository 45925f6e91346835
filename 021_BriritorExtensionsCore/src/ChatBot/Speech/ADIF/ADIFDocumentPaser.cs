/*
 * Plain data holders pairing a display caption with a table name, one of them also carrying a
 * stereotype name.
 */
namespace Briritor.Extensions.Core.ChatBot.Speech.ADIF
{
    public class ClassOrStereotype
    {
        public string Caption { get; set; }
        public string TableName { get; set; }
        public string StereotypeName { get; set; }
    }

    public class DiagramInfo
    {
        public string DefCaption { get; set; }
        public string TableName { get; set; }
    }
}
