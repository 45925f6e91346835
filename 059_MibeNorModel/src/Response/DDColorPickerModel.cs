/*
 * Color picker model whose value settings are nullable and stay null until set; the color itself
 * is a DBrush, and Controls maps string keys to string values.
 */
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class DDColorPickerModel : AlfaControlModelBase
    {        
        public DDColorPickerModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }

        public bool? GradientEnabled { get; set; }

        public bool? IsGradient { get; set; }

        public DBrush Color { get; set; }

        public int? Direction { get; set; }

        public string SC { get; set; }

        public string MC { get; set; }

        public string EC { get; set; }

        public float? R { get; set; }

        public string ColorSatPic { get; set; }

        public string ColorHuePic { get; set; }

        /// <summary>
        /// Created empty at construction, so callers can add entries without a null check; the
        /// setter can still replace it.
        /// </summary>
        public Dictionary<string, string> Controls { get; set; } = new Dictionary<string, string>();
    }
}
