// Stand-in for Syncfusion DocIO's Style (not served by NuGet): a named paragraph style.
namespace Syncfusion.DocIO.DLS
{
    public class Style : IStyle
    {
        public Style(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
