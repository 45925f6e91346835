/*
 * Point marker attributes: color, an Alfaid string, symbol, border, selection mode, size and
 * visibility, plus constants for the six symbol names.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PointAttributesModel
    {
        public const string Symbol_Circle = "circle";
        public const string Symbol_Cross = "cross";
        public const string Symbol_Polygon = "polygon";
        public const string Symbol_Square = "square";
        public const string Symbol_TriangleDown = "triangleDown";
        public const string Symbol_TriangleUp = "triangleUp";

        /// <summary>
        /// Lists all six symbol constants in an order that differs from their declaration order:
        /// Types[0] is "triangleUp", Types[3] is "circle" and Types[5] is "triangleDown".
        /// </summary>
        public static readonly string[] Types = new string[]
        {
            Symbol_TriangleUp, Symbol_Square, Symbol_Polygon, Symbol_Circle, Symbol_Cross, Symbol_TriangleDown
        };

        public string Color { get; set; }

        public string Alfaid { get; set; }

        public string Symbol { get; set; }

        public BorderSettingsModel BorderSettings { get; set; }

        public string SelectionMode { get; set; }

        public int? Size { get; set; }

        public bool? Visible { get; set; }
    }
}
