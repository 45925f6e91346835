/*
 * Plain settings object describing one animation. Timing lives in Delay, Duration and
 * StaggerDelay, the kind and heading in Type and Direction, the curve name in Easing, and the
 * start and end states in From and To. Every property starts null, and nothing here validates the
 * values or links them to each other.
 */
namespace TalleRia.Models.ClientContentModels {
    public class DxAnimationItemConfigClientModel {
        public static class AnimationDirectionType {
            public const string Bottom = "bottom";
            public const string Left = "left";
            public const string Right = "right";
            public const string Top = "top";
        }

        /// <summary>
        /// Type is a free string. These constants are the expected values, and nothing rejects
        /// others.
        /// </summary>
        public static class AnimationType {
            public const string Css = "css";
            public const string Fade = "fade";
            public const string FadeIn = "fadeIn";
            public const string FadeOut = "fadeOut";
            public const string Pop = "pop";
            public const string Slide = "slide";
            public const string SlideIn = "slideIn";
            public const string SlideOut = "slideOut";
        }

        public DxAnimationItemConfigClientModel() {
        }

        public int? Delay {
            get;
            set;
        }
        public string Direction {
            get;
            set;
        }
        public int? Duration {
            get;
            set;
        }
        public string Easing {
            get;
            set;
        }
        public DxCommon.DxAnimationStateClientModel From {
            get;
            set;
        }
        public int? StaggerDelay {
            get;
            set;
        }
        /// <summary>
        /// To has the same state type as From, so one state object shape can describe either end.
        /// </summary>
        public DxCommon.DxAnimationStateClientModel To {
            get;
            set;
        }
        public string Type {
            get;
            set;
        }
    }
}
