namespace QuanoLix
{
    /// <summary>
    /// How an icon control sizes itself: with its designed size, relative to its container, or
    /// animated. For the relative and animated kinds, MainDimention names the side of the
    /// container that PercentOfContainer refers to.
    /// </summary>
    public class IconControlBehaviour
    {
        public enum Type
        {
            Absolute,
            Relative,
            Animated
        }

        public enum Dimention
        {
            Height,
            Width
        }

        public Type BehaviourType { get; set; } = Type.Absolute;

        public Dimention MainDimention { get; set; } = Dimention.Height;

        /// <summary>
        /// Share of the container's main dimension that the icon takes, in percent.
        /// </summary>
        public int PercentOfContainer { get; set; } = 100;

        /// <summary>
        /// Returns an independent copy with the same settings.
        /// </summary>
        public IconControlBehaviour Clone()
        {
            return new IconControlBehaviour
            {
                BehaviourType = BehaviourType,
                MainDimention = MainDimention,
                PercentOfContainer = PercentOfContainer
            };
        }
    }
}
