/*
 * Image for a diagram element. The two-argument constructor fills only Name and Url, and leaves
 * scaling, size, path and mask color null; the empty constructor leaves everything null.
 */
using System;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DImage
    {
        public String Name { get; set; }

        public String Url { get; set; }

        public int? ScalingType { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public String Path { get; set; }

        public String MaskColor { get; set; }

        public DImage() { }

        public DImage(string aName, string anUrl) {
            Name = aName;
            Url = anUrl;
        }
    }
}
