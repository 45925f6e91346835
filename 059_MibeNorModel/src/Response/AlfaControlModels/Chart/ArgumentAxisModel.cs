/*
 * Property bag for a chart's argument axis, with string constants that list the accepted values
 * for Type and ArgumentType. Nested objects carry the labels, title, strips and grids. A new
 * instance is a discrete axis over string arguments, and its nullable members stay null until set,
 * so callers assign only the values they change.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ArgumentAxisModel
    {
        public const string ArgumentType_String = "string";
        public const string ArgumentType_Numeric = "numeric";
        public const string ArgumentType_DateTime = "datetime";

        public const string AxisType_Discrete = "discrete";
        public const string AxisType_Continuous = "continuous";
        public const string AxisType_Logarithmic = "logarithmic";

        public string[] Categories { get; set; }

        public string Color { get; set; }

        public AxisLabelsModel Label { get; set; }

        public TitleModel Title { get; set; }

        public bool? Visible { get; set; }

        public int? Width { get; set; }

        public StripStyleModel StripStyle { get; set; }

        public GridSettingsModel Grid { get; set; }

        public MinorGrid MinorGrid { get; set; }

        public int? TickInterval { get; set; }

        /// <summary>
        /// Starts as AxisType_Discrete; AxisType_Continuous and AxisType_Logarithmic are the other
        /// values declared here.
        /// </summary>
        public string Type { get; set; } = AxisType_Discrete;

        /// <summary>
        /// Starts as ArgumentType_String; the numeric and datetime constants above are the
        /// alternatives.
        /// </summary>
        public string ArgumentType { get; set; } = ArgumentType_String;

        public bool? Inverted { get; set; }
    }
}
