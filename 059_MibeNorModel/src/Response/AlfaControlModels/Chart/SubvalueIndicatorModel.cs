/*
 * Styles the markers drawn for a gauge's subvalues. Its members match ValueIndicatorModel's, plus
 * Palette and Text. Type picks the marker shape from the constants. Most other members are
 * nullable, so any that are left unset stay null and the widget's own value applies.
 */
using System;
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SubvalueIndicatorModel
    {
        /// <summary>
        /// HorizontalOrientation has no initializer, so it stays null unless set to one of these
        /// two values.
        /// </summary>
        public const string HorizontalOrientation_Left = "left";
        public const string HorizontalOrientation_Right = "right";
        public const string Type_Rectangle = "rectangle";
        public const string Type_Circle = "circle";
        /// <summary>
        /// Rhombus and RangeBar keep capital initials in their values, unlike the other indicator
        /// types.
        /// </summary>
        public const string Type_Rhombus = "Rhombus";
        public const string Type_RangeBar = "RangeBar";
        public const string Type_TriangleMarker = "triangleMarker";
        public const string Type_TriangleNeedle = "triangleNeedle";
        public const string Type_TextCloud = "textCloud";
        public int? ArrowLength { get; set; }
        public string BackgroundColor { get; set; }
        /// <summary>
        /// A string, unlike the double values on the scale, so it is passed through without
        /// parsing.
        /// </summary>
        public string BaseValue { get; set; }
        public int? BeginAdaptingAtRadius { get; set; }
        public string Color { get; set; }
        public string HorizontalOrientation { get; set; }
        public int? IndentFromCenter { get; set; }
        public int? Length { get; set; }
        public int? Offset { get; set; }
        /// <summary>
        /// Colour strings for the markers; this member and Text are absent from the value
        /// indicator.
        /// </summary>
        public string[] Palette { get; set; }
        public string SecondColor { get; set; }
        public int? SecondFraction { get; set; }
        public int? Size { get; set; }
        public int? SpindleGapSize { get; set; }
        public int? SpindleSize { get; set; }
        /// <summary>
        /// A subvalue marker is drawn as a triangle unless another type is set.
        /// </summary>
        public string Type { get; set; } = Type_TriangleMarker;
        public string VerticalOrientation { get; set; }
        public int? Width { get; set; }
        /// <summary>
        /// Label drawn with the marker; null leaves the widget default.
        /// </summary>
        public TextModel Text { get; set; }
    }
}
