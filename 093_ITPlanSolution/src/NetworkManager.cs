using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
  /// <summary>
  /// Manages networks, routes and routers in order to find networks routing paths.
  /// </summary>
  public class NetworkManager
  {
    /// <summary>
    /// Define how a network will be marked in a path for search.
    /// </summary>
    public enum PathMarker {
      /// <summary>
      /// The network was not marked.
      /// </summary>
      Neutral = 1,
      /// <summary>
      /// The network was marked as source in path for search.
      /// </summary>
      Source = 2,
      /// <summary>
      /// The network was marked as target in path for search.
      /// </summary>
      Target = 3,
      /// <summary>
      /// The network was marked as mixed in path for search because it was marked as source and target in different cases during path building.
      /// </summary>
      Both = 4
    }

    /// <summary>
    /// Device that can belong to more than one network.
    /// </summary>
    public interface INetworkSource
    {
      public List<NetworkRoute> Routes { get; set; }
    }
    /// <summary>
    /// Device that is network.
    /// </summary>
    public class Network : INetworkSource, IComparable<Network>
    {
      /// <summary>
      /// Defaults to AlfaReference.Empty until the reference constructor sets it.
      /// </summary>
      public AlfaReference Reference { get; set; } = AlfaReference.Empty;
      public string Name { get; set; }
      public Network Parent { get; set; }
      public List<Network> Children { get; set; }
      public List<NetworkRoute> Routes { get; set; } = new List<NetworkRoute>();
      /// <summary>
      /// Stays -1 until LoadNet finds the network as a root (level 0) or propagates a level down
      /// from its root; -1 therefore also marks a network not reached from any root.
      /// </summary>
      public int Level { get; set; } = -1;
      public PathMarker Marker { get; set; } = PathMarker.Neutral;

      public Network()
      {

      }

      public Network(AlfaReference aRef)
      {
        Reference = aRef;
      }

      /// <summary>
      /// Sets the child's Parent before adding it, so MarkNetworkPath can walk upward from any
      /// child linked here.
      /// </summary>
      public void AddChild(Network aNetwork)
      {
        aNetwork.Parent = this;
        if (Children == null)
        {
          Children = new List<Network>();
        }
        Children.Add(aNetwork);
      }

      /// <summary>
      /// Recursive: each child takes Level + 1 and then pushes its own level down. A root at level
      /// 0 gives its children 1 and grandchildren 2. A cycle in Parent/Children links would recurse
      /// without end.
      /// </summary>
      public void SetChildrenLevel()
      {
        if (Children == null)
        {
          return;
        }
        foreach (Network child in Children)
        {
          child.SetLevel(Level + 1);
        }
      }

      private void SetLevel(int aLevel)
      {
        Level = aLevel;
        SetChildrenLevel();
      }

      /// <summary>
      /// Used by Max() in GetRoutes. Because a Target sorts before a Source, "greatest" here
      /// follows this ordering rather than the numeric level.
      /// </summary>
      int IComparable<Network>.CompareTo(Network other)
      {
        return CompareNetworkByMarkerLevel(this, other);
      }

      public override string ToString()
      {
        return Name.ToString();
      }
    }

    public class Device : INetworkSource
    {
      public AlfaReference Reference { get; set; } = AlfaReference.Empty;
      public string Name { get; set; }
      public List<Network> Networks { get; set; } = new List<Network>();
      public List<NetworkRoute> Routes { get; set; } = new List<NetworkRoute>();

      public Device()
      {

      }

      public Device(AlfaReference aReference)
      {
        Reference = aReference;
      }

      public override string ToString()
      {
        return Name.ToString();
      }
    }

    public class Router : Device
    {
      public Router()
      {

      }
    }

    /// <summary>
    /// Route to a network.
    /// </summary>
    public class NetworkRoute
    {
      public AlfaReference Reference { get; set; } = AlfaReference.Empty;
      /// <summary>
      /// Source of route.
      /// </summary>
      public INetworkSource Source { get; set; }
      /// <summary>
      /// Destination. If null, it means default gateway.
      /// </summary>
      public Network Destination { get; set; }
      public Router Router { get; set; }

      public NetworkRoute(INetworkSource aSource, Router aRouter)
      {
        Source = aSource;
        Router = aRouter;
      }

      public override string ToString()
      {
        string s = "";
        if (Source != null)
        {
          s += Source.ToString();
        }
        s += " ";
        if (Destination == null)
        {
          s += "Default";
        }
        else
        {
          s += Destination.ToString();
        }
        s += " (" + Router.ToString() + ")";
        return s;
      }
    }

    /// <summary>
    /// Networks keyed by reference. Filled only by LoadNet, so path searches see the state of the
    /// last load.
    /// </summary>
    private Dictionary<AlfaReference, Network> nDict = new Dictionary<AlfaReference, Network>();
    /// <summary>
    /// Routers keyed by reference. A route whose router is not here is dropped when routes are
    /// built.
    /// </summary>
    private Dictionary<AlfaReference, Router> rDict = new Dictionary<AlfaReference, Router>();
    private IAlfaContext cntx;

    public IAlfaContext Cntx => cntx;

    public NetworkManager (IAlfaContext aCntx)
    {
      cntx = aCntx;
    }

    /// <summary>
    /// Defines the networks and routes. This method must be called only when the routes or networks are changed.
    /// </summary>
    public void LoadNet()
    {
      nDict.Clear();
      rDict.Clear();
      //Create the networks
      AlfaSql tmp = new AlfaSql("Network", "Network.Name,Network.BelongsTo,NetworkRoute.Destination,NetworkRoute.Router", "Network.Name");
      tmp.Join = "LEFTJOIN NetworkRoute ON NetworkRoute.Source = Network.REFSTR";
      AlfaDataSet dsNetwork = Cntx.GetDataSet(tmp);
      // The left join returns one row per route, so a network appears several times. TryGetValue
      // keeps only the first instance.
      for (int i = 0; i < dsNetwork.Count; i++)
      {
        AlfaReference rf = dsNetwork[i].Reference;
        Network net;
        // The router instance is created without its reference. rDict holds the key, and the
        // instance's Reference stays Empty.
        if (!nDict.TryGetValue(rf, out net))
        {
          net = new Network(rf);
          net.Name = dsNetwork.GetString(i, "Network.Name");
          nDict.Add(rf, net);
        }
      }
      tmp = new AlfaSql("Device", "Device.Name,NetworkRoute.Destination,NetworkRoute.Router", "Device.Name");
      tmp.Where = "Device.InternalType = 'Router'";
      tmp.Join = "LEFTJOIN NetworkRoute ON NetworkRoute.Source = Device.REFSTR";
      AlfaDataSet dsRouter = Cntx.GetDataSet(tmp);
      for (int i = 0; i < dsRouter.Count; i++)
      {
        AlfaReference rf = dsRouter[i].Reference;
        Router dev;
        if (!rDict.TryGetValue(rf, out dev))
        {
          dev = new Router();
          dev.Name = dsRouter.GetString(i, "Device.Name");
          rDict.Add(rf, dev);
        }
      }
      List<Network> allRoots = new List<Network>();
      // Walks the same rows again. It links parents and routes only after every network exists, so
      // forward references to parents or destinations resolve.
      for (int i = 0; i < dsNetwork.Count; i++)//Search routes for networks
      {
        AlfaReference rf = dsNetwork[i].Reference;
        Network net;

        if (nDict.TryGetValue(rf, out net))
        {
          AlfaReference rParent;
          // Duplicate rows of a network already linked to its parent are skipped. A root is listed
          // once because its Level becomes 0 the first time.
          if (net.Parent == null)
          {
            rParent = dsNetwork.GetReference(i, "Network.BelongsTo");
            Network parent;
            if (!rParent.IsEmpty)
            {
              // A parent reference not found in nDict leaves the network with no parent and no
              // level. It is not added to the roots, so its Level stays -1.
              if (nDict.TryGetValue(rParent, out parent))
              {
                parent.AddChild(net);
              }
            }
            else if (net.Level == -1)
            {
              net.Level = 0;
              allRoots.Add(net);
            }
          }

          AlfaReference rRouter = dsNetwork.GetReference(i, "NetworkRoute.Router");
          if (!rRouter.IsEmpty)
          {
            Router rtr;

            if (rDict.TryGetValue(rRouter, out rtr))
            {
              NetworkRoute route = new NetworkRoute(net, rtr);
              net.Routes.Add(route);
              AlfaReference rDestination = dsNetwork.GetReference(i, "NetworkRoute.Destination");
              Network dest;
              // An empty destination leaves Destination null, which marks a default route.
              if (!rDestination.IsEmpty)
              {
                if (nDict.TryGetValue(rDestination, out dest))
                {
                  route.Destination = dest;
                }
              }
            }
          }
        }
      }
      // Levels are set only after all parent links exist, so children added late still get the
      // right depth.
      foreach (Network net in allRoots)
      {
        net.SetChildrenLevel();
      }
      for (int i = 0; i < dsRouter.Count; i++)//Search routes for routers
      {
        AlfaReference rf = dsRouter[i].Reference;
        Router dev;

        if (rDict.TryGetValue(rf, out dev))
        {
          AlfaReference rRouter = dsRouter.GetReference(i, "NetworkRoute.Router");
          if (!rRouter.IsEmpty)
          {
            Router rtr;

            if (rDict.TryGetValue(rRouter, out rtr))
            {
              NetworkRoute route = new NetworkRoute(dev, rtr);
              dev.Routes.Add(route);
              AlfaReference rDestination = dsRouter.GetReference(i, "NetworkRoute.Destination");
              Network dest;
              if (!rDestination.IsEmpty)
              {
                if (nDict.TryGetValue(rDestination, out dest))
                {
                  route.Destination = dest;
                }
              }
            }
          }
        }
      }
      //Populate routers with infos about networks they are attached
      string sql = @"
SELECT DEVICE.REFSTR DEVREF, RELATIONS.TOREF TOREF FROM RELATIONS
INNER JOIN DEVICE ON RELATIONS.FROMREF = DEVICE.REFSTR
WHERE PROPERTY = N'Networks' AND DEVICE.INTERNALTYPE = N'Router'
";
      AlfaDataSet dqs = cntx.ModelSource.GetDataSetSql(sql);
      for (int i = 0; i < dqs.Count; i++)
      {
        AlfaReference refRouter = dqs.GetReference(i, "DEVREF");
        AlfaReference refNetwork = dqs.GetReference(i, "TOREF");
        Router router;
        Network network;
        // Relations that point to unknown routers or networks are ignored.
        if (rDict.TryGetValue(refRouter, out router) && nDict.TryGetValue(refNetwork, out network))
        {
          router.Networks.Add(network);
        }
      }
    }

    /// <summary>
    /// Markers live on the shared Network instances, so every search must reset them first.
    /// </summary>
    private void ClearPathMarkers()
    {
      foreach (Network net in nDict.Values)
      {
        net.Marker = PathMarker.Neutral;
      }
    }

    /// <summary>
    /// Gets the path from the origin network or devices in networks to a destiny network or device. Origin and destiny must be a Network or Device type object.
    /// </summary>
    /// <param name="aFromRef">Reference from where the solution path must be searched.</param>
    /// <param name="aToRef">Reference to where the solution path must be searched.</param>
    /// <returns>List of routers that must be used to go from origin to destination or empty list if there is no router involved in route. If method returns null, it means
    /// that there is no path between specified references.</returns>
    public List<Router> GetRouterPath(AlfaReference aFromRef, AlfaReference aToRef)
    {
      // Empty list means both ends already share a marked network and no router is needed. Null
      // means either reference does not exist or no route chain was found.
      List<Router> path = new List<Router>();
      Device fromDev = CreateDevice(aFromRef);
      Device toDev = CreateDevice(aToRef);
      if (fromDev == null || toDev == null)
      {
        return null;
      }
      ClearPathMarkers();
      foreach (Network fromNet in fromDev.Networks)
      {
        MarkNetworkPath(fromNet, PathMarker.Source);
      }
      foreach (Network toNet in toDev.Networks)
      {
        MarkNetworkPath(toNet, PathMarker.Target);
      }
      // A target network marked Both also lies on a source chain, so the two ends meet without a
      // router.
      if (toDev.Networks.Any(n => n.Marker == PathMarker.Both))
      {
        return path;
      }
      if(!CreateRouterPath(fromDev, toDev, path))
      {
        return null;//no path available
      }
      return path;
    }

    /// <summary>
    /// Greedy walk. At each hop it takes the first usable route after sorting and never backtracks,
    /// so it can report no path even when another route choice would have worked.
    /// </summary>
    bool CreateRouterPath(Device aFromDev, Device aToDev, List<Router> aPath)
    {
      bool available = false;
      Device from = aFromDev;
      while (true)
      {
        // The ends count as connected once the current hop shares any network instance with the
        // destination.
        if (from.Networks.Intersect(aToDev.Networks).Count() > 0)//destiny reached
        {
          // The starting device is never added, even when it is a router; only routers reached
          // along the way are.
          if (from != aFromDev && from is Router)
          {
            aPath.Add(from as Router);//Add the current router to path when reaching destiny
          }
          available = true;
          break;
        }
        List<NetworkRoute> routes = GetRoutes(from);
        if (routes.Count == 0)
        {
          available = false;
          break;//no direct reachable network, no path avalilable
        }
        Router? next = GetNextRouter(from, routes);
        if (next == null)
        {
          available = false;
          break;//no more routers to be used on the path
        }
        // The next router is checked against the path built so far. Revisiting a router stops the
        // search instead of looping forever.
        if (aPath.Contains(next))
        {
          available = false;
          break;//routes form a loop, no path available
        }
        //Add current only if it is a router
        if (from is Router)
        {
          aPath.Add(from as Router);
        }
        from = next;
      }
      return available;
    }

    List<NetworkRoute> GetRoutes(Device aFromDev)
    {
      List<NetworkRoute> routes = aFromDev.Routes;
      // Device routes take precedence. Network routes are used only when the device has none of
      // its own.
      if(routes.Count == 0 && aFromDev.Networks.Count > 0)//devices uses networks, take routes from network
      {
        //Get the network with the highest level that is in a path between source and target
        Network withMaxLevel = aFromDev.Networks.Where(n => n.Marker != PathMarker.Neutral).DefaultIfEmpty(aFromDev.Networks[0]).Max();
        // Max() compares with CompareNetworkByMarkerLevel. A Neutral result means no attached
        // network lies on the source or target chain.
        if(withMaxLevel.Marker == PathMarker.Neutral)
        {
          // This is the device's own route list, which is empty at this point.
          return routes;//no path, return empty list
        }
        routes = withMaxLevel.Routes;
      }
      List<NetworkRoute> newRoutes = new List<NetworkRoute>();
      //Remove routes not in a possible path for query (destiny network not marked as source or target)
      foreach (NetworkRoute route in routes)
      {
        //Accept default routes because it should end on some gateway to external world
        if(route.Destination == null || route.Destination.Marker != PathMarker.Neutral)
        {
          newRoutes.Add(route);
        }
      }
      //Order routes by marker and hierarchy level of network
      newRoutes.Sort(CompareRouteByMarkerLevel);
      return newRoutes;
    }

    /// <summary>
    /// Skips routes that lead back to the current device. If every route points to itself, the
    /// result is null and the search ends.
    /// </summary>
    Router? GetNextRouter(Device aFromDev, List<NetworkRoute> routes)
    {
      if (routes.Count == 0)
      {
        return null;
      }
      for (int i = 0; i < routes.Count; i++)
      {
        Router r = routes[i].Router;
        if (aFromDev != r)
        {
          return r;
        }
      }
      return null;
    }

    /// <summary>
    /// Sets the marker on aNetwork and on each of its parents. A network already marked
    /// with the opposite role turns into Both.
    /// </summary>
    void MarkNetworkPath(Network aNetwork, PathMarker aMarker)
    {
      for (Network parNetwork = aNetwork; parNetwork != null; parNetwork = parNetwork.Parent)
      {
        switch (parNetwork.Marker)
        {
          case PathMarker.Neutral:
            parNetwork.Marker = aMarker;
            break;
          case PathMarker.Source:
            if (aMarker == PathMarker.Target)
            {
              parNetwork.Marker = PathMarker.Both;
            }
            break;
          case PathMarker.Target:
            if (aMarker == PathMarker.Source)
            {
              parNetwork.Marker = PathMarker.Both;
            }
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Builds a fresh Device for a network or device reference. Only networks and routers already
    /// in the dictionaries from LoadNet are attached.
    /// </summary>
    private Device CreateDevice(AlfaReference aRef)
    {
      AlfaInstance tmp = cntx.GetInstance(aRef);
      if (tmp == null)
      {
        return null;
      }
      Device dev = new Device(aRef);
      dev.Name = cntx.GetStrValue(tmp, "Name");
      Network self;
      if (nDict.TryGetValue(aRef, out self))
      {
        dev.Networks.Add(self);
      }
      AlfaRefArray arr = cntx.GetRefArrayValue(tmp, "Networks");
      foreach (AlfaReference rf in arr)
      {
        Network net;
        if (nDict.TryGetValue(rf, out net))
        {
          dev.Networks.Add(net);
        }
      }
      //Devices can have its own routes
      AlfaSql sql = new AlfaSql("NetworkRoute", "Destination,Router", "");
      sql.Where = "Source = " + aRef.ToSqlString();
      AlfaDataSet dsRoute = cntx.GetDataSet(sql);
      for (int i = 0; i < dsRoute.Count; i++)
      {
        AlfaReference rf = dsRoute.GetReference(i, "Router");
        Router rtr;

        if (!rf.IsEmpty && rDict.TryGetValue(rf, out rtr))
        {
          NetworkRoute route = new NetworkRoute(dev, rtr);
          dev.Routes.Add(route);
          AlfaReference rDestination = dsRoute.GetReference(i, "Destination");
          Network dest;
          if (!rDestination.IsEmpty)
          {
            if (nDict.TryGetValue(rDestination, out dest))
            {
              route.Destination = dest;
            }
          }
        }
      }
      return dev;
    }

    /// <summary>
    /// Compara two routes by network marker level to sort routes by this order: TargetOrdescending by level, Both descending by marker, Neutral by level, Source descending by level. If one
    /// route is null, resolves by the existing route.
    /// </summary>
    /// <param name="r1">Route 1</param>
    /// <param name="r2">Route 2</param>
    /// <returns>
    ///  Less than zero: This instance precedes value in the sort order. 
    ///  Zero: This instance occurs in the same position in the sort order as value. 
    ///  Greater than zero: This instance follows value in the sort order.
    /// </returns>
    private static int CompareRouteByMarkerLevel(NetworkRoute r1, NetworkRoute r2)
    {
      return CompareNetworkByMarkerLevel(r1.Destination, r2.Destination);
    }

    /// <summary>
    /// Compara two networks by network marker level to sort networks by this order: TargetOrdescending by level, Both descending by marker, Neutral by level, Source descending by level. If one
    /// network is null, resolves by the existing network.
    /// </summary>
    /// <param name="n1">Network 1</param>
    /// <param name="n2">Network 2</param>
    /// <returns>
    ///  Less than zero: This instance precedes value in the sort order. 
    ///  Zero: This instance occurs in the same position in the sort order as value. 
    ///  Greater than zero: This instance follows value in the sort order.
    /// </returns>
    private static int CompareNetworkByMarkerLevel(Network n1, Network n2)
    {
      // This also covers two null destinations, such as two default routes, which compare equal.
      if (n2 == n1)
      {
        return 0;
      }
      // A non-null network sorts before a null one, so default routes come last.
      if (n2 == null) //n1 > null
      {
        return -1;
      }
      if (n1 == null) //null < n2
      {
        return 1;
      }
      //n1 and n2 are not null
      if (n1.Marker == PathMarker.Target) //means that n1 will be descending by level, because we do not want to go further in network than necessary to accomplish the find for path
      {
        switch (n2.Marker)
        {
          case PathMarker.Source: //Target before a Source
          case PathMarker.Both: //Target before a Both
            return -1;
          case PathMarker.Target: //For target, order descending by level, we do not want to go further in network than necessary to accomplish the find for path
            // Worked numbers: Target levels 3 and 1 give 1 - 3 = -2, so the level-3 network comes
            // first.
            return n2.Level - n1.Level;
          default: //For default, will be treated below
            break;
        }
      }
      else if (n1.Marker == PathMarker.Source)
      {
        switch (n2.Marker)
        {
          case PathMarker.Source: //means that n2 will be descending by level
            // Worked numbers: Source levels 1 and 3 give 1 - 3 = -2, so the level-1 network comes
            // first.
            return n1.Level - n2.Level;//n2 must be smaller than n1, because for sources, we want to use direct networks first
          case PathMarker.Target: //Source after a Target
          case PathMarker.Both: //Source after a Both
            return 1;
          default: //For neutral, will be treated below
            break;
        }
      }
      else if (n1.Marker == PathMarker.Both)
      {
        switch (n2.Marker)
        {
          case PathMarker.Both: //For both, order descending by level, we do not want to go further in network than necessary to accomplish the find for path
            return n2.Level - n1.Level;
          case PathMarker.Target: //Both after a Target
            return 1;
          case PathMarker.Source: //Both before a Source
            return -1;
          default: //For neutral, will be treated below
            break;
        }
      }
      //Symmetrical results
      return 0;
    }

    /// <summary>
    /// Gets the routers for a device or network.
    /// </summary>
    /// <param name="aSource">Device or Network reference.</param>
    /// <returns>DataSet with reference from router, router name, network reference and network name or null if there is no router or network.</returns>
    public AlfaDataSet GetRouters(AlfaReference aSource)
    {
      AlfaRefArray origin = new AlfaRefArray();
      // A Device is resolved through its Networks. Any other class is treated as a network itself.
      if (Cntx.GetClassName(aSource) == "Device")
      {
        origin = Cntx.GetRefArrayValue(aSource, "Networks");
      }
      else //Network
      {
        origin.Add(aSource);
      }
      if (origin.Count == 0)
      {
        return null;
      }
      AlfaSql sql = new AlfaSql("Device", "Device.Name,Network.Name", "Network.Name,Device.Name");
      sql.Join = "INNERJOIN Network ON Device.Networks = Network.REFSTR";
      // Excludes the source itself, so a router that asks for routers does not list itself.
      sql.Where = "(AND Device.REFSTR <> " + aSource.ToSqlString() + " Device.InternalType = 'Router' Network.REFSTR IN " + origin.ToString_AQL() + " )";
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      // Builds the display text in the form "Name (Network)".
      ds.JoinColumnsFormat("Device.Name,Network.Name", "Device.Name", "{Device.Name} ({Network.Name})");
      return ds;
    }

    /// <summary>
    /// Gets the image for one router.
    /// </summary>
    /// <param name="aSource">Deevice or Network reference.</param>
    /// <param name="aRouter">Router.</param>
    /// <returns>DataSet with reference from router, router name, network reference and network name or null if there is no router or network.</returns>
    public AlfaDataSet GetRouterImage(AlfaReference aSource, AlfaReference aRouter)
    {
      AlfaRefArray origin = new AlfaRefArray();
      if (Cntx.GetClassName(aSource) == "Device")
      {
        origin = Cntx.GetRefArrayValue(aSource, "Networks");
      }
      else //Network
      {
        origin.Add(aSource);
      }
      if (origin.Count == 0)
      {
        return null;
      }
      AlfaSql sql = new AlfaSql("Device", "Device.Name,Network.Name", "Network.Name,Device.Name");
      sql.Join = "INNERJOIN Network ON Device.Networks = Network.REFSTR";
      sql.Where = "(AND Device.REFSTR = " + aRouter.ToSqlString() + " Network.REFSTR IN " + origin.ToString_AQL() + " )";
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      ds.JoinColumnsFormat("Device.Name,Network.Name", "Device.Name", "{Device.Name} ({Network.Name})");
      return ds;
    }
  }
}
