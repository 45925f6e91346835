using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;

namespace ObdaLix
{
  /// <summary>
  /// A node given by its center and size, from which Left, Top, Right and Bottom are derived.
  /// Connections holds the links that start at this node.
  /// </summary>
  public class ObdaLixObject
  {
    private double center_x = 0.0;
    private double center_y = 0.0;
    private double width = 10.0;
    private double height = 10.0;
    /// <summary>
    /// Every new instance gets a fresh guid. Only GetFromBuffer and Copy replace it.
    /// </summary>
    private string guid = Guid.NewGuid().ToString();
    private int    layer = -1;
    private ObdaLixConnectionsArray connections = new ObdaLixConnectionsArray();

    private object   tag = null;

    private string m_InNodeItemsAreaName = string.Empty;

    public string NodeInNodeChildItemsAreaName
    {
        get => this.m_InNodeItemsAreaName;
        set => this.m_InNodeItemsAreaName = value;
    }

    private AlfaDSize m_AlfaMaxContainerNodeSize = AlfaDSize.Empty;

    public AlfaDSize NodeInNodeMaximalContainterNodeSize
    {
        get => this.m_AlfaMaxContainerNodeSize;
        set => this.m_AlfaMaxContainerNodeSize = value;
    }

    public ObdaLixObject() : base()
    {
    }

    public ObdaLixObject( double aCenterX, double aCenterY, double aWidth, double aHeight ) : base()
    {
      center_x = aCenterX;
      center_y = aCenterY;
      width = aWidth;
      height = aHeight;
    }

    /// <summary>
    /// Gets or sets the CenterX.
    /// </summary>
    /// <value>The CenterX.</value>
    public double CenterX
    {
      get { return( center_x ); }
      set { center_x = value; }
    }

    /// <summary>
    /// Gets or sets the CenterY.
    /// </summary>
    /// <value>The CenterY.</value>
    public double CenterY
    {
      get { return( center_y ); }
      set { center_y = value; }
    }

    /// <summary>
    /// Gets or sets the Width.
    /// </summary>
    /// <value>The Width.</value>
    public double Width
    {
      get { return( width ); }
      set { width = value; }
    }

    /// <summary>
    /// Gets or sets the Height.
    /// </summary>
    /// <value>The Height.</value>
    public double Height
    {
      get { return( height ); }
      set { height = value; }
    }

    /// <summary>
    /// Gets the ObjGuid.
    /// </summary>
    /// <value>The ObjGuid.</value>
    public string ObjGuid
    {
      get { return( guid ); }
    }
 
    /// <summary>
    /// Gets or sets the Layer.
    /// </summary>
    /// <value>The Layer.</value>
    public int Layer
    {
      get { return( layer ); }
      set { layer = value; }
    }

    /// <summary>
    /// Gets the Left.
    /// </summary>
    /// <value>The Left.</value>
    public double Left
    {
      // Example: center 50 and width 20 give left 40 and right 60.
      get { return( center_x - width/2.0 ); }
    }

    /// <summary>
    /// Gets the Top.
    /// </summary>
    /// <value>The Top.</value>
    public double Top
    {
      get { return( center_y - height/2.0 ); }
    }

    /// <summary>
    /// Gets the Right.
    /// </summary>
    /// <value>The Right.</value>
    public double Right
    {
      get { return( center_x + width/2.0 ); }
    }

    /// <summary>
    /// Gets the Bottom.
    /// </summary>
    /// <value>The Bottom.</value>
    public double Bottom
    {
      get { return( center_y + height/2.0 ); }
    }

    /// <summary>
    /// Gets the Connections.
    /// </summary>
    /// <value>The Connections.</value>
    public ObdaLixConnectionsArray Connections
    {
      get { return( connections ); }
    }

    /// <summary>
    /// Gets or sets the Tag.
    /// </summary>
    /// <value>The Tag.</value>
    public object Tag
    {
      get { return( tag ); }
      set { tag = value; }
    }

    public ObdaLixObject NodeInNodeGroupObject { get; set; } = null;

    public AlfaDRect NodeInNodeInsets { get; set; }

    public AlfaDiagramNodeInNodeResizeModel NodeInNodeResizing { get; set; }

    public int NodeInNodeMinimalChildNodeSize { get; set; } = 0;

    public int NodeInNodeMaximalNumberOfChildNodes { get; set; } = 0;

    public int NodeInNodeChildNodePadding { get; set; }

    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      // The read order must match PutIntoBuffer field by field. Tag and the NodeInNode properties
      // are not read.
      connections.Clear();
      center_x = aBuffer.GetDouble();
      center_y = aBuffer.GetDouble();
      width = aBuffer.GetDouble();
      height = aBuffer.GetDouble();
      guid = aBuffer.GetString();
      layer = aBuffer.GetInt();
      int count = aBuffer.GetInt();
      for( int i = 0; i < count; i++ )
      {
        ObdaLixConnection conn = new ObdaLixConnection();
        conn.GetFromBuffer( aBuffer );
        connections.Add( conn );
      }
    }
    
    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      // Write order: center x, center y, width, height, guid, layer, connection count, then the
      // connections. Tag and the NodeInNode properties are not stored.
      aBuffer.Put( center_x );
      aBuffer.Put( center_y );
      aBuffer.Put( width );
      aBuffer.Put( height );

      aBuffer.Put( guid );
      aBuffer.Put( layer );

      int count = connections.Count;
      aBuffer.Put( count );
      for( int i = 0; i < count; i++ )
      {
        connections[i].PutIntoBuffer( aBuffer );
      }
    }
    
    /// <summary>
    /// The copy keeps the same guid, which UpdateGeometryFrom and Rescan use to match objects. The
    /// NodeInNode properties are not copied, and ToObject of the copied connections is set only by
    /// ObdaLixObjectArray.Rescan.
    /// </summary>
    public ObdaLixObject Copy()
    {
      ObdaLixObject dolly = new ObdaLixObject();
      dolly.center_x = center_x;
      dolly.center_y = center_y;
      dolly.width = width;
      dolly.height = height;
      dolly.guid = guid;
      dolly.layer = layer;
      dolly.tag = tag;
      for( int i = 0; i < connections.Count; i++ )
      {
        dolly.connections.Add( connections[i].Copy() );
      }
      
      return dolly;
    }
  }

  public class ObdaLixObjectArray : List<ObdaLixObject>
  {
    private yWorks.Algorithms.INodeMap graphNodeMap = null;
    private yWorks.Layout.DefaultLayoutGraph graph = null;
    private yWorks.Algorithms.INodeMap layerNodeMap = null;
    private System.Collections.Hashtable guidGraphObjHash = new System.Collections.Hashtable();

    public ObdaLixObjectArray()
    {
    }

    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      Clear();
      int count = aBuffer.GetInt();
      for( int i = 0; i < count; i++ )
      {
        ObdaLixObject obj = new ObdaLixObject();
        obj.GetFromBuffer( aBuffer );
        Add( obj );
      }
      // Without this step, every ToObject would stay null after loading.
      Rescan();
    }

    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      int count = Count;
      aBuffer.Put( count );
      for( int i = 0; i < count; i++ )
      {
        this[i].PutIntoBuffer( aBuffer );
      }
    }

    /// <summary>
    /// Only valid after CreateGraph or CreateGraphEx has set graph. A map that was never created is
    /// skipped.
    /// </summary>
    internal void RemoveDataProvider()
    {
      if( graphNodeMap != null )
      {
        graph.RemoveDataProvider( graphNodeMap );
      }
      if( layerNodeMap != null )
      {
        graph.RemoveDataProvider( layerNodeMap );
      }
    }

    /// <summary>
    /// Needs CreateGraphEx first, since that fills guidGraphObjHash. Nodes without outgoing
    /// connections are placed at the head.
    /// </summary>
    public void CreateSequenceConstraints( yWorks.Layout.Hierarchic.ISequenceConstraintFactory aFactory )
    {
      for( var i = 0; i < Count; i++ )
      {
        var obj = this[ i ];
        object grObj = guidGraphObjHash[ obj.ObjGuid ];
        if( ( obj.Connections == null ) || ( obj.Connections.Count == 0 ) )
        {
          aFactory.AddPlaceAtHeadConstraint( grObj );
        }
      }
    }

    internal yWorks.Layout.DefaultLayoutGraph CreateGraphEx()
    {
      return this.CreateGraphEx( false );
    }

    /// <summary>
    /// With bSetLayer set, the Layer of each node is handed to the layerer through layerNodeMap.
    /// </summary>
    internal yWorks.Layout.DefaultLayoutGraph CreateGraphEx( bool bSetLayer )
    {
      double MinWidth = 1.0;
      double MinHeight = 1.0;

      try
      {
        // Sets the graph field that UpdateGraphEx, RemoveDataProvider and
        // CreateSequenceConstraints read later.
        graph = new yWorks.Layout.DefaultLayoutGraph();
        guidGraphObjHash.Clear();

        graphNodeMap = graph.CreateNodeMap();
        graph.AddDataProvider( yWorks.Layout.LayoutMultiplexer.LayoutDpKey, graphNodeMap );
        if( bSetLayer)
        {
          layerNodeMap = graph.CreateNodeMap();
          graph.AddDataProvider( yWorks.Layout.Hierarchic.GivenLayersLayerer.LayerIdDpKey, layerNodeMap );
        }

        for( int i = 0; i < Count; i++ )
        {
          ObdaLixObject tnode = this[i];
          yWorks.Algorithms.Node nnode = graph.CreateNode();
          graph.SetCenter( nnode, tnode.CenterX, tnode.CenterY );
          // A width or height of exactly zero becomes 1.0. Negative sizes pass unchanged.
          graph.SetSize( nnode,
                         ( tnode.Width == 0.0 ? MinWidth : tnode.Width ),
                         ( tnode.Height == 0 ? MinHeight : tnode.Height ) );
          // Node guids and connection guids share one table. Hashtable.Add throws on a key that is
          // already present, and the catch below logs it. The table is cleared at the start of each call.
          guidGraphObjHash.Add( tnode.ObjGuid, nnode );
          if( bSetLayer )
          {
              layerNodeMap.SetInt( nnode, tnode.Layer );
          }
        }

        for( int i = 0; i < Count; i++ )
        {
          ObdaLixObject tnode = this[i];
          yWorks.Algorithms.Node nnode = (yWorks.Algorithms.Node)guidGraphObjHash[tnode.ObjGuid];
          
          if( ( tnode.Connections != null ) && ( tnode.Connections.Count > 0 ) )
          {
            for( int j = 0; j < tnode.Connections.Count; j++ )
            {
              ObdaLixConnection tc = tnode.Connections[j];
              yWorks.Algorithms.Node nc = (yWorks.Algorithms.Node)guidGraphObjHash[tc.ToGuid];
              // A connection whose target object is not in this list gets no edge.
              if( ( nnode != null ) && ( nc != null ) )
              {
                yWorks.Algorithms.Edge nedge = graph.CreateEdge( nnode, nc );
                guidGraphObjHash.Add( tc.ObjGuid, nedge );
              }
            }
          }
        }
      }
      catch( Exception ex ) { LogHelper.WriteDebug( LogSubjects.Model, ex.Message, ex ); }

      return graph;
    }

    internal void UpdateGraphEx()
    {
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject tnode = this[i];
        yWorks.Algorithms.Node nnode = (yWorks.Algorithms.Node)guidGraphObjHash[tnode.ObjGuid];
        // Same shift of 10 as in UpdateGraph. The edge of each connection is found by the
        // connection's own guid.
        tnode.CenterX = graph.GetCenterX( nnode ) + 10.0;
        tnode.CenterY = graph.GetCenterY( nnode ) + 10.0;
        
        if( ( tnode.Connections != null ) && ( tnode.Connections.Count > 0 ) )
        {
          for( int j = 0; j < tnode.Connections.Count; j++ )
          {
            ObdaLixConnection tc = tnode.Connections[j];
            yWorks.Algorithms.Edge nedge = (yWorks.Algorithms.Edge)guidGraphObjHash[tc.ObjGuid];
            if( nedge == null ) continue;
            yWorks.Layout.IEdgeLayout edgeLayout = graph.GetLayout( nedge );
            tc.SourceAnchor = new PointD( edgeLayout.SourcePoint.X, edgeLayout.SourcePoint.Y );
            tc.TargetAnchor = new PointD( edgeLayout.TargetPoint.X, edgeLayout.TargetPoint.Y );
            for( int ip = 0; ip < edgeLayout.PointCount(); ip++ )
            {
              yWorks.Algorithms.Geometry.YPoint tempPoint = edgeLayout.GetPoint( ip );
              // Appended to the bend points already present.
              tc.BendPoints.Add( new PointD( tempPoint.X + 10.0, tempPoint.Y + 10.0 ) );
            }
          }
        }
      }
    }

    internal yWorks.Layout.DefaultLayoutGraph CreateGraph()
    {
      double MinWidth = 1.0;
      double MinHeight = 1.0;

      try
      {
        graph = new yWorks.Layout.DefaultLayoutGraph();

        graphNodeMap = graph.CreateNodeMap();
        graph.AddDataProvider( yWorks.Layout.LayoutMultiplexer.LayoutDpKey, graphNodeMap );

        // Nodes are created in list order, so node index and list index match. UpdateGraph depends
        // on this.
        yWorks.Algorithms.Node[] nodesArr = new yWorks.Algorithms.Node[Count];
        for (int i = 0; i < Count; i++ )
        {
          nodesArr[i] = graph.CreateNode();

          ObdaLixObject tnode = this[i];
          graph.SetCenter( nodesArr[i], tnode.CenterX, tnode.CenterY );
          // A width or height of exactly zero is handed to the layout as 1.0. Negative sizes pass
          // unchanged.
          graph.SetSize( nodesArr[i],
                         ( tnode.Width == 0.0 ? MinWidth : tnode.Width ),
                         ( tnode.Height == 0 ? MinHeight : tnode.Height ) );
        }

        for( int i = 0; i < Count; i++ )
        {
          ObdaLixObject tnode = this[i];
          if( ( tnode.Connections != null ) && ( tnode.Connections.Count > 0 ) )
          {
            yWorks.Algorithms.Edge[] edgesArr = new yWorks.Algorithms.Edge[tnode.Connections.Count];
            for( int j = 0; j < tnode.Connections.Count; j++ )
            {
              ObdaLixObject tnode2 = tnode.Connections[j].ToObject;
              // A target outside this list gives -1 here. Indexing then throws, the catch below
              // logs it, and the graph is returned built only up to that point.
              int index2 = IndexOf( tnode2 );

              edgesArr[j] = graph.CreateEdge( nodesArr[i], nodesArr[index2] );
            }
          }
        }
      }
      catch( Exception ex ) { LogHelper.WriteDebug( LogSubjects.Model, ex.Message, ex ); }

      return graph;
    }

    /// <summary>
    /// Relies on a graph built by CreateGraph, where node Index i stands for this[i]. Nodes must
    /// not be added, removed or reordered in between.
    /// </summary>
    internal void UpdateGraph( ref yWorks.Layout.DefaultLayoutGraph graph )
    {
      foreach( yWorks.Algorithms.Node graphnode in graph.Nodes )
      {
        ObdaLixObject tnode = this[graphnode.Index];
        // Centers and bend points come back shifted by 10 on each axis, while anchors are taken
        // without the shift.
        tnode.CenterX = graph.GetCenterX( graphnode ) + 10.0;
        tnode.CenterY = graph.GetCenterY( graphnode ) + 10.0;
        
        if( ( tnode.Connections != null ) && ( tnode.Connections.Count > 0 ) )
        {
          // Only the outgoing edges of the node are handled, so each edge is written once. The
          // connection is looked up on the edge source, by the guid of the edge target.
          foreach( yWorks.Algorithms.Edge edge in graphnode.OutEdges )
          {
            yWorks.Algorithms.Node nnode = edge.Source;
            ObdaLixObject node = this[nnode.Index];
            yWorks.Algorithms.Node nnode2 = edge.Target;
            ObdaLixObject node2 = this[nnode2.Index];
            int nodeIndex2 = 0;
            for( int i = 0; i < node.Connections.Count; i++ )
            {
              if( node.Connections[i].ToGuid.CompareTo( node2.ObjGuid ) == 0 )
              {
                nodeIndex2 = i;
              }
            }
            ObdaLixConnection tc = node.Connections[nodeIndex2];
            yWorks.Layout.IEdgeLayout edgeLayout = graph.GetLayout( edge );
            tc.SourceAnchor = new PointD( edgeLayout.SourcePoint.X, edgeLayout.SourcePoint.Y );
            tc.TargetAnchor = new PointD( edgeLayout.TargetPoint.X, edgeLayout.TargetPoint.Y );
            // Bend points are appended, so points already in the list stay.
            for( int ip = 0; ip < edgeLayout.PointCount(); ip++ )
            {
              yWorks.Algorithms.Geometry.YPoint edgePoint = edgeLayout.GetPoint( ip );
              tc.BendPoints.Add( new PointD( edgePoint.X + 10.0, edgePoint.Y + 10.0 ) );
            }
          }
        }
      }
    }

    /// <summary>
    /// Buffers and Copy keep only ToGuid, so ToObject must be rebound here after loading or
    /// copying. With duplicate guids, the later object in the list wins; a ToGuid with no object
    /// in this list leaves ToObject as it was.
    /// </summary>
    public void Rescan()
    {
      Hashtable hash = new Hashtable();
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        hash[obj.ObjGuid] = obj;
      }
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          ObdaLixObject target = (ObdaLixObject)hash[conn.ToGuid];
          if( target != null ) conn.ToObject = target;
        }
      }
    }

    /// <summary>
    /// The copies keep the guids of the originals, and Rescan points their connections at the new
    /// objects, not the old ones.
    /// </summary>
    public ObdaLixObjectArray Copy()
    {
      ObdaLixObjectArray dolly = new ObdaLixObjectArray();
      for( int i = 0; i < Count; i++ )
      {
        dolly.Add( this[i].Copy() );
      }
      dolly.Rescan();
      
      return dolly;
    }

    /// <summary>
    /// Matches objects, and then connections, by guid. Objects with no match in from keep their
    /// geometry. The search is linear, so n objects cost O(n²).
    /// </summary>
    public void UpdateGeometryFrom( ObdaLixObjectArray from )
    {
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        ObdaLixObject objOther = null;
        for( int j = 0; j < from.Count; j++ )
        {
          if( from[j].ObjGuid == obj.ObjGuid )
          {
            objOther = from[j];
            break;
          }
        }
        if( objOther == null ) continue;
        
        obj.CenterX = objOther.CenterX;
        obj.CenterY = objOther.CenterY;
        obj.Width = objOther.Width;
        obj.Height = objOther.Height;
        
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          ObdaLixConnection connOther = null;
          for( int k = 0; k < objOther.Connections.Count; k++ )
          {
            if( objOther.Connections[k].ObjGuid == conn.ObjGuid )
            {
              connOther = objOther.Connections[k];
              break;
            }
          }
          if( connOther == null ) continue; // because the connections arrays should be identical...
          
          // Afterwards both connections hold the same bend-point list and the same anchor
          // instances, so moving one also moves the other.
          conn.BendPoints = connOther.BendPoints;
          conn.SourceAnchor = connOther.SourceAnchor;
          conn.TargetAnchor = connOther.TargetAnchor;
        }
      }
    }
    
    public ObdaLixObjectArray GetConnected()
    {
      ObdaLixObjectArray ObdaLixObjectArray = new ObdaLixObjectArray();
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        if( IsConnected( obj ) )
        {
          ObdaLixObjectArray.Add( obj );
        }
      }

      return ObdaLixObjectArray;
    }

    /// <summary>
    /// IndexOf compares by reference, so a copy of a node counts as a different node.
    /// </summary>
    public ObdaLixObjectArray GetNotConnected()
    {
      ObdaLixObjectArray ObdaLixObjectArray = new ObdaLixObjectArray();
      ObdaLixObjectArray ObdaLixObjectArrayCon = GetConnected();
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        if( ObdaLixObjectArrayCon.IndexOf( obj ) == -1 )
        {
          ObdaLixObjectArray.Add( obj );
        }
      }

      return ObdaLixObjectArray;
    }

    /// <summary>
    /// A self-loop alone does not count. A connection to another object counts, and so does one
    /// from another object in this list; incoming links from outside this list are not seen.
    /// </summary>
    protected bool IsConnected( ObdaLixObject anObj )
    {
      for( int i = 0; i < anObj.Connections.Count; i++ )
      {
        if( anObj.Connections[i].ToObject != anObj )
        {
          return true;
        }
      }

      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        if( obj != anObj )
        {
          for( int j = 0; j < obj.Connections.Count; j++ )
          {
            if( obj.Connections[j].ToObject == anObj )
            {
              return true;
            }
          }
        }
      }
      
      return false;
    }
    
    /// <summary>
    /// Shallow: both lists share the same object instances, duplicates are kept and Rescan is not
    /// called.
    /// </summary>
    public ObdaLixObjectArray Concatenate( ObdaLixObjectArray other )
    {
      ObdaLixObjectArray result = new ObdaLixObjectArray();
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        result.Add( obj );
      }
      for( int i = 0; i < other.Count; i++ )
      {
        ObdaLixObject obj = other[i];
        result.Add( obj );
      }
      return result;
    }

    // takes this arrayList and repositions nodes so that they overlap not so much...
    public void EnsureDistance( double aDist )
    {
      // Works on a second list so that the sort below can remove items without changing the order
      // of this list.
      ObdaLixObjectArray tempObdaLixObjectArray = new ObdaLixObjectArray();
      for( int i = 0; i < Count; i++ )
      {
        tempObdaLixObjectArray.Add( this[i] );
      }
      ObdaLixObjectArray sortedAr = new ObdaLixObjectArray();
      // Selection sort by Top, then by Left when tops are equal, so nodes are placed in reading
      // order. It takes O(n²) steps, and a tie on both keys keeps the item that comes first in the
      // list.
      while( tempObdaLixObjectArray.Count > 0 )
      {
        ObdaLixObject newMin = tempObdaLixObjectArray[0];
        for( int i = 1; i < tempObdaLixObjectArray.Count; i++ )
        {
          ObdaLixObject obj = tempObdaLixObjectArray[i];
          if( obj.Top > newMin.Top ) continue;
          if( obj.Top < newMin.Top ) { newMin = obj; continue; }
          // tops are equal!
          if( obj.Left < newMin.Left ) { newMin = obj; continue; }
        }
        sortedAr.Add( newMin );
        tempObdaLixObjectArray.Remove( newMin );
      }
      // The first sorted node never moves. Each later node is checked only against the nodes
      // before it in this order, using their current, possibly already shifted, positions.
      for( int i = 1; i < sortedAr.Count; i++ )
      {
        ObdaLixObject obj = sortedAr[i];
        double oL = obj.CenterX - obj.Width / 2.0;
        double oT = obj.CenterY - obj.Height / 2.0;
        double nL = oL;
        double nT = oT;
        for( int j = 0; j < i; j++ )
        {
          ObdaLixObject obj2 = sortedAr[j];
          // hDist and vDist are the gaps from the right and bottom edges of obj2 to the candidate
          // left and top. A gap of at least aDist on either axis means obj2 is not in the way.
          double hDist = nL - ( obj2.CenterX + obj2.Width / 2.0 );
          if( hDist >= aDist ) continue;
          double vDist = nT - ( obj2.CenterY + obj2.Height / 2.0 );
          if( vDist >= aDist ) continue;
          // The node is pushed along the axis with the larger gap. Example: aDist 10, obj2 right
          // 100 and bottom 50, candidate left 98 and top 45 give hDist -2 and vDist 5, so the top
          // moves to 50 + 10 = 60.
          if( hDist > vDist )
          {
            nL = obj2.CenterX + obj2.Width / 2.0 + aDist;
          }
          else
          {
            nT = obj2.CenterY + obj2.Height / 2.0 + aDist;
          }
        }
        // The shift also moves every other node whose left or top lies past the old left or top of
        // obj, and every bend point past those lines. Nodes placed earlier can therefore move as
        // well. Anchors are not moved.
        if( ( nL != oL ) || ( nT != oT ) )
        {
          double dL = nL - oL;
          double dT = nT - oT;
          obj.CenterX += dL;
          obj.CenterY += dT;
          for( int j = 0; j < sortedAr.Count; j++ )
          {
            ObdaLixObject obj2 = sortedAr[j];
            for( int k = 0; k < obj2.Connections.Count; k++ )
            {
              ObdaLixConnection conn = obj2.Connections[k];
              for( int l = 0; l < conn.BendPoints.Count; l++ )
              {
                if( conn.BendPoints[l].X > oL )
                  conn.BendPoints[l].X += dL;
                if( conn.BendPoints[l].Y > oT )
                  conn.BendPoints[l].Y += dT;
              }
            }
            // obj was already moved above and must not get the shift a second time.
            if( obj == obj2 )
              continue;
            if( obj2.CenterX - obj2.Width / 2.0 > oL )
              obj2.CenterX += dL;
            if( obj2.CenterY - obj2.Height / 2.0 > oT )
              obj2.CenterY += dT;
          }
        }
      }
    }

    /// <summary>
    /// Covers node edges and bend points but not anchors. An empty list gives 0.
    /// </summary>
    public double GetMinX()
    {
      if( Count == 0 ) return 0.0;
      ObdaLixObject obj = this[0];
      double l = obj.CenterX - obj.Width / 2.0;
      for( int i = 0; i < Count; i++ )
      {
        obj = this[i];
        if( l > obj.CenterX - obj.Width / 2.0 ) l = obj.CenterX - obj.Width / 2.0;
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            PointD bp = conn.BendPoints[l2];
            if( l > bp.X ) l = bp.X;
          }
        }
      }
      return l;
    }

    public double GetMinY()
    {
      if( Count == 0 ) return 0.0;
      ObdaLixObject obj = this[0];
      double l = obj.CenterY - obj.Height / 2.0;
      for( int i = 0; i < Count; i++ )
      {
        obj = this[i];
        if( l > obj.CenterY - obj.Height / 2.0 ) l = obj.CenterY - obj.Height / 2.0;
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            PointD bp = conn.BendPoints[l2];
            if( l > bp.Y ) l = bp.Y;
          }
        }
      }
      return l;
    }

    public double GetMaxX()
    {
      if( Count == 0 ) return 0.0;
      ObdaLixObject obj = this[0];
      double l = obj.CenterX + obj.Width / 2.0;
      for( int i = 0; i < Count; i++ )
      {
        obj = this[i];
        if( l < obj.CenterX + obj.Width / 2.0 ) l = obj.CenterX + obj.Width / 2.0;
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            PointD bp = conn.BendPoints[l2];
            if( l < bp.X ) l = bp.X;
          }
        }
      }
      return l;
    }

    public double GetMaxY()
    {
      if( Count == 0 ) return 0.0;
      ObdaLixObject obj = this[0];
      double l = obj.CenterY + obj.Height / 2.0;
      for( int i = 0; i < Count; i++ )
      {
        obj = this[i];
        if( l < obj.CenterY + obj.Height / 2.0 ) l = obj.CenterY + obj.Height / 2.0;
        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            PointD bp = conn.BendPoints[l2];
            if( l < bp.Y ) l = bp.Y;
          }
        }
      }
      return l;
    }

    public void Zoom( double zoom )
    {
      ZoomX( zoom );
      ZoomY( zoom );
    }

    /// <summary>
    /// Only centers and bend points are scaled; widths, heights and anchors stay. Afterwards the
    /// leftmost edge is moved to 0. Example: zoom 2, centers 10 and 30, width 10 gives centers 20
    /// and 60, the minimum left is 15, so the centers end at 5 and 45.
    /// </summary>
    public void ZoomX( double zoom )
    {
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        obj.CenterX *= zoom;

        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            conn.BendPoints[l2].X *= zoom;
          }
        }
      }

      double minX = GetMinX();
      MoveX( -minX );
    }

    /// <summary>
    /// Same as ZoomX on the vertical axis, ending with the top edge at 0.
    /// </summary>
    public void ZoomY( double zoom )
    {
      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        obj.CenterY *= zoom;

        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            conn.BendPoints[l2].Y *= zoom;
          }
        }
      }

      double minY = GetMinY();
      MoveY( -minY );
    }

    /// <summary>
    /// Anchors are not moved. A delta of zero returns at once.
    /// </summary>
    public void MoveX( double delta )
    {
      if( delta == 0.0 ) return;

      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        obj.CenterX += delta;

        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            conn.BendPoints[l2].X += delta;
          }
        }
      }
    }

    public void MoveY( double delta )
    {
      if( delta == 0.0 ) return;

      for( int i = 0; i < Count; i++ )
      {
        ObdaLixObject obj = this[i];
        obj.CenterY += delta;

        for( int j = 0; j < obj.Connections.Count; j++ )
        {
          ObdaLixConnection conn = obj.Connections[j];
          for( int l2 = 0; l2 < conn.BendPoints.Count; l2++ )
          {
            conn.BendPoints[l2].Y += delta;
          }
        }
      }
    }

    /// <summary>
    /// Example: x bounds 5 to 45 and y bounds 0 to 30 give a rectangle at (5, 0) sized 40 by 30.
    /// </summary>
    public RectangleD GetSurroundingRect()
    {
      double l = GetMinX();
      double t = GetMinY();
      double r = GetMaxX();
      double b = GetMaxY();
      return new RectangleD( l, t, r - l, b - t );
    }
  }

  /// <summary>
  /// A link held by its source object. ToGuid names the target, and ToObject is its in-memory form.
  /// </summary>
  public class ObdaLixConnection
  {
    private ObdaLixObject toObject = null;
    private object   tag = null;
    private string guid = Guid.NewGuid().ToString();
    private string toGuid = "";
    private PointD sourceAnchor = new PointD(0.0, 0.0);
    private PointD targetAnchor = new PointD(0.0, 0.0);
    private ObdaLixBendPointsArray bendPoints = new ObdaLixBendPointsArray();

    public ObdaLixConnection() : base()
    {
    }

    /// <summary>
    /// obj must not be null.
    /// </summary>
    public ObdaLixConnection( ObdaLixObject obj ) : base()
    {
      toObject = obj;
      toGuid = obj.ObjGuid;
    }

    /// <summary>
    /// Gets the ObjGuid.
    /// </summary>
    /// <value>The ObjGuid.</value>
    public string ObjGuid
    {
      get { return( guid ); }
    }

    /// <summary>
    /// Gets or sets the ToObject.
    /// </summary>
    /// <value>The ToObject.</value>
    public ObdaLixObject ToObject
    {
      get { return( toObject ); }
      // value must not be null. ToGuid follows it.
      set
      {
        toObject = value;
        toGuid = toObject.ObjGuid;
      }
    }

    /// <summary>
    /// Gets the ToGuid.
    /// </summary>
    /// <value>The ToGuid.</value>
    public string ToGuid
    {
      get { return( toGuid ); }
    }

    /// <summary>
    /// Gets or sets the BendPoints.
    /// </summary>
    /// <value>The BendPoints.</value>
    public ObdaLixBendPointsArray BendPoints
    {
      get { return( bendPoints ); }
      set { bendPoints = value; }
    }

    /// <summary>
    /// Gets or sets the SourceAnchor.
    /// </summary>
    /// <value>The SourceAnchor.</value>
    public PointD SourceAnchor
    {
      get { return( sourceAnchor ); }
      set { sourceAnchor = value; }
    }

    /// <summary>
    /// Gets or sets the TargetAnchor.
    /// </summary>
    /// <value>The TargetAnchor.</value>
    public PointD TargetAnchor
    {
      get { return( targetAnchor ); }
      set { targetAnchor = value; }
    }

    /// <summary>
    /// Gets or sets the Tag.
    /// </summary>
    /// <value>The Tag.</value>
    public object Tag
    {
      get { return( tag ); }
      set { tag = value; }
    }
    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      bendPoints.Clear();
      // Only ToGuid is read. ToObject stays null until ObdaLixObjectArray.Rescan runs.
      toObject = null;
      
      guid = aBuffer.GetString();
      toGuid = aBuffer.GetString();
      sourceAnchor.GetFromBuffer( aBuffer );
      targetAnchor.GetFromBuffer( aBuffer );
      bendPoints.GetFromBuffer( aBuffer );
    }
    
    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      // Write order: guid, target guid, source anchor, target anchor, bend points.
      aBuffer.Put( guid );
      aBuffer.Put( toGuid );
      sourceAnchor.PutIntoBuffer( aBuffer );
      targetAnchor.PutIntoBuffer( aBuffer );
      bendPoints.PutIntoBuffer( aBuffer );
    }
    
    /// <summary>
    /// Bend points are copied as new PointD objects, but the anchor PointD instances are shared
    /// with the original. ToObject is left null.
    /// </summary>
    public ObdaLixConnection Copy()
    {
      ObdaLixConnection dolly = new ObdaLixConnection();
      
      dolly.guid = guid;
      dolly.sourceAnchor = sourceAnchor;
      dolly.targetAnchor = targetAnchor;
      dolly.toGuid = toGuid;
      dolly.tag = tag;
      for( int i = 0; i < bendPoints.Count; i++ )
      {
        dolly.bendPoints.Add( new PointD( bendPoints[i] ) );
      }
      
      return dolly;
    }
  }
  
  /// <summary>
  /// An untyped ArrayList whose indexer casts, so an item that is not a ObdaLixConnection, added
  /// through ArrayList methods, throws on read.
  /// </summary>
  public class ObdaLixConnectionsArray : ArrayList
  {
    public ObdaLixConnectionsArray() : base()
    {
    }

    /// <summary>
    /// Adds an item to the list.
    /// </summary>
    /// <param name="aConnection">Item to be added.</param>
    public void Add( ObdaLixConnection aConnection )
    {
      base.Add( aConnection );
    }

    /// <summary>
    /// Accesses the specified item.
    /// </summary>
    /// <param name="index">An index of the item.</param>
    public new ObdaLixConnection this[ int index ]
    {
      get { return (ObdaLixConnection)base[ index ]; }
      set { base[ index ] = value; }
    }

    /// <summary>
    /// Creates a connection to anObj, which must not be null.
    /// </summary>
    public void Add( ObdaLixObject anObj )
    {
      ObdaLixConnection conn = new ObdaLixConnection( anObj );
      Add( conn );
    }
  }

  public class ObdaLixBendPointsArray : ArrayList
  {
    /// <summary>
    /// Private, so other classes reach ArrayList.Add(object) instead.
    /// </summary>
    private void Add( PointD aPoint )
    {
      base.Add( aPoint );
    }

    /// <summary>
    /// Accesses the specified item.
    /// </summary>
    /// <param name="index">An index of the item.</param>
    public new PointD this[ int index ]
    {
      get { return (PointD)base[ index ]; }
      set { base[ index ] = value; }
    }
    
    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      Clear();
      // The point count comes first, then two doubles per point.
      int count = aBuffer.GetInt();
      for( int i = 0; i < count; i++ )
      {
        PointD point = new PointD(0.0, 0.0);
        point.GetFromBuffer( aBuffer );
        Add( point );
      }
    }

    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      int count = Count;
      aBuffer.Put( count );
      for( int i = 0; i < count; i++ )
      {
        this[i].PutIntoBuffer( aBuffer );
      }
    }
  }

  /// <summary>
  /// A class, not a struct, so BendPoints[i].X += … changes the stored point in place. Lists share
  /// their points unless new PointD objects are made.
  /// </summary>
  public class PointD
  {
    private double x;
    private double y;

    public PointD( double aX, double aY ) : base()
    {
      x = aX;
      y = aY;
    }

    public PointD( PointD from ) : base()
    {
      x = from.x;
      y = from.y;
    }

    /// <summary>
    /// Gets or sets the X.
    /// </summary>
    /// <value>The X.</value>
    public double X
    {
      get { return( x ); }
      set { x = value; }
    }

    /// <summary>
    /// Gets or sets the Y.
    /// </summary>
    /// <value>The Y.</value>
    public double Y
    {
      get { return( y ); }
      set { y = value; }
    }

    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      x = aBuffer.GetDouble();
      y = aBuffer.GetDouble();
    }

    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      aBuffer.Put( x );
      aBuffer.Put( y );
    }
  }

  public class RectangleD
  {
    private double x;
    private double y;
    private double width;
    private double height;

    public RectangleD() : base()
    {
      x = 0.0;
      y = 0.0;
      width = 0.0;
      height = 0.0;
    }

    public RectangleD( double aX, double aY, double aWidth, double aHeight ) : base()
    {
      x = aX;
      y = aY;
      width = aWidth;
      height = aHeight;
    }

    /// <summary>
    /// Gets or sets the X.
    /// </summary>
    /// <value>The X.</value>
    public double X
    {
      get { return( x ); }
      set { x = value; }
    }

    /// <summary>
    /// Gets or sets the Y.
    /// </summary>
    /// <value>The Y.</value>
    public double Y
    {
      get { return( y ); }
      set { y = value; }
    }
    
    /// <summary>
    /// Gets or sets the Width.
    /// </summary>
    /// <value>The Width.</value>
    public double Width
    {
      get { return( width ); }
      set { width = value; }
    }
    
    /// <summary>
    /// Gets or sets the Height.
    /// </summary>
    /// <value>The Height.</value>
    public double Height
    {
      get { return( height ); }
      set { height = value; }
    }

    /// <summary>
    /// Gets the values of instance fields from a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer from which data is expected.</param>
    public void GetFromBuffer( AlfaBuffer aBuffer )
    {
      x = aBuffer.GetDouble();
      y = aBuffer.GetDouble();
      width = aBuffer.GetDouble();
      height = aBuffer.GetDouble();
    }

    /// <summary>
    /// Puts the values of instance fields into a buffer.
    /// </summary>
    /// <param name="aBuffer">A-Wide buffer for data.</param>
    public void PutIntoBuffer( AlfaBuffer aBuffer )
    {
      aBuffer.Put( x );
      aBuffer.Put( y );
      aBuffer.Put( width );
      aBuffer.Put( height );
    }
  }
}
