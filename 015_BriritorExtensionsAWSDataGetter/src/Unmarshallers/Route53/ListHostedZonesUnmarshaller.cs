/*
 * Turns the parsed ListHostedZonesResponse dictionary into a response object that holds HostedZone
 * models and paging state. It walks ListHostedZonesResponse, then HostedZones, then HostedZone,
 * and hands each zone dictionary to HostedZoneUnmarshaller. It then reads IsTruncated and, only
 * when that is true, NextMarker. When a checked outer level is missing, it returns the response as
 * built so far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;
using Briritor.Extensions.AWSDataGetter.Data.Response.Route53;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Route53;

public class ListHostedZonesUnmarshaller : IUnmarshaller<ListHostedZonesResponse, IDictionary<string, object>>
{
    public ListHostedZonesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var response = new ListHostedZonesResponse();
        var hostedZones = new List<HostedZone>();
        var hostedZoneUnmarshaller = new HostedZoneUnmarshaller();

        if (!sourceDictionary.TryGetValue("ListHostedZonesResponse", out var res))
            return response;

        var listBody = res as Dictionary<string, object>;

        if (!listBody.TryGetValue("HostedZones", out res))
            return response;

        var zonesBody = res as Dictionary<string, object>;
        if (zonesBody == null)
            return response;

        // HostedZone holds an object[] when there are several zones and a single dictionary when
        // there is one, so both shapes are handled.
        if (zonesBody["HostedZone"] is object[] items)
        {
            foreach (var item in items) hostedZones.Add(hostedZoneUnmarshaller.Unmarshall(item as Dictionary<string, object>));
        }
        else
        {
            var item = zonesBody["HostedZone"] as Dictionary<string, object>;
            hostedZones.Add(hostedZoneUnmarshaller.Unmarshall(item));
        }

        // Zones are added before the paging fields are read, so an early return below still keeps
        // them.
        response.HostedZones.AddRange(hostedZones);

        if (!listBody.TryGetValue("IsTruncated", out res))
            return response;

        // The value is stringified first, so a boxed bool is accepted as well as text; text other
        // than true or false throws FormatException.
        response.IsTruncated = Convert.ToBoolean(res.ToString(), CultureInfo.InvariantCulture);

        if (!response.IsTruncated)
            return response;

        // NextMarker is only read when more pages remain; otherwise it keeps its default.
        response.NextMarker = listBody["NextMarker"] as string;

        return response;
    }
}
