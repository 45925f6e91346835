using System;

namespace PrideRen
{
    /// <summary>
    /// Common base of the objects the splash screen designer shows (pages and the view controls
    /// on them): each belongs to one builder.
    /// </summary>
    public abstract class SplashScreenItem
    {
        protected AlfaPresentationSplashScreenBuilder builder;

        protected SplashScreenItem(AlfaPresentationSplashScreenBuilder aBuilder)
        {
            builder = aBuilder;
        }

        public AlfaPresentationSplashScreenBuilder Builder
        {
            get { return builder; }
        }
    }
}
