namespace QuanoLix
{
    /// <summary>
    /// Each CreateAction read builds a new action instance, so callers own and dispose their copy.
    /// </summary>
    public class AlfaDiagramAggregate : AlfaDiagramRectObj
    {
        public static AlfaDiagramObjectCreateAction CreateAction
        {
            get { return new AlfaDiagramObjectCreateAction(
              "Resources.Aggregate.bmp",
              "Resources.Aggregate.cur", "Aggregate"); }
        }

        public static string Name { get { return "Aggregate"; } }
        public static string ShortName { get { return "AG"; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlfaDiagramAggregate()
            : base()
        {
            // These flags are set after the base constructor, so they override its defaults: an
            // aggregate is marked Aggregate and not Semantic.
            SetStateFlags(AlfaDiagramObjectState.Aggregate, true);
            SetStateFlags(AlfaDiagramObjectState.Semantic, false);
        }

        /// <summary>
        /// The name of type of the diagram element.
        /// </summary>
        public override string ObjectName { get { return Name; } }

        /// <summary>
        /// The short name of type of the diagram element.
        /// </summary>
        public override string ObjectNameShort { get { return ShortName; } }

        /// <summary>
        /// Name prefix for designer objects.
        /// </summary>
        /// <returns>Prefix for designer objects.</returns>
        public override string GetDesignNamePrefix()
        {
            return "Aggregate";
        }

        /// <summary>
        /// Contains point implementation.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>True if the point is in the element.</returns>
        public override bool Contains(AlfaDPoint point)
        {
            // Only a point on the shape's border counts as contained, so points in the interior do
            // not hit the aggregate.
            return shape.IsBorderPoint(point, true);
        }

    }
}
