namespace ObdaLix.NodeInNodeRendering;

/// <summary>
/// A wrapping layout class in order to expose a ILayoutAlgorithm based one, so that it may be used for a grouping node layout.
/// </summary>
class WrappedTabularLayout : yWorks.Layout.ILayoutAlgorithm
  {
  private readonly yWorks.Layout.Tabular.TabularLayout _tabLayout;

  public WrappedTabularLayout()
    {
    _tabLayout = new yWorks.Layout.Tabular.TabularLayout()
      {
      LayoutPolicy = yWorks.Layout.Tabular.LayoutPolicy.FixedSize,
      };
    }

  public void ApplyLayout([yWorks.Utils.Annotations.NotNull] yWorks.Layout.LayoutGraph graph)
    {
    _tabLayout.ApplyLayout(graph);
    }

  }
