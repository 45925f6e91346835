// Stand-in for yFiles' yWorks.Layout.Hierarchic.ISequenceConstraintFactory (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public interface ISequenceConstraintFactory
    {
        void AddPlaceAtHeadConstraint(object node);

        void AddPlaceAtTailConstraint(object node);
    }
}
