/*
 * Extends DataGetterResponse with a list of hosted zones. The constructor creates the list and no
 * setter exists, so HostedZones is never null.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class ListHostedZonesData : DataGetterResponse
    {
        public List<HostedZone> HostedZones { get { return _hostedZones; } }

        private List<HostedZone> _hostedZones;
        #region Constructor
        public ListHostedZonesData() : base()
        {
            _hostedZones = new List<HostedZone>();
        }
        #endregion 
    }
}
