/*
 * Wraps ExpressRouteCircuit records; XmlElement writes each one as a repeated ExpressRouteCircuits
 * element directly under the root, with no wrapper element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [Serializable]
    public class ExpressRouteData
    {
        private List<ExpressRouteCircuit> _expressRouteCircuits = new List<ExpressRouteCircuit>();
        [XmlElement("ExpressRouteCircuits")]
        public List<ExpressRouteCircuit> ExpressRouteCircuits { get { return _expressRouteCircuits; } set { _expressRouteCircuits = value; } }
    }
}
