/*
 * A console sample that connects a Client to a local endpoint with a client name and key. Only
 * when Connect reports success does it fetch class lists, send a query for objects by reference,
 * and build report, delete and update requests. Each request is filled through its collections
 * (Refs, ReportResult, ReportArgs, Relations, Objects) before ToJson is called. Only the
 * by-reference request goes to the server. The report, delete and update requests are only
 * serialized and written to standard output.
 */
using System;
using AlfaRest.v2;

namespace AlfaRestTest
{
    public class Program
    {
        /// <summary>
        /// The whole sample is wrapped in one try block, so any error outside the inner blocks ends
        /// the run after writing the error to the console.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {

                // Every later call goes through this one client instance, so it must be created
                // first.
                var client = new Client("http://localhost/pit910/", 20);

                // Connect's result gates all the remaining work. When it is false, nothing below
                // runs and Main ends with no output unless Connect itself threw.
                var connected = client.Connect("API_CLIENT", "YOUR_API_KEY");

                if (connected)
                {
                    // Both GetClasses calls sit outside any inner try, so a failure in either one
                    // falls to the outer catch and skips every request below.
                    var classes = client.GetClasses();

                    var complexClasses = client.GetClasses(true);

                    // Get Objects by Refs
                    var requestByRefs = new ApiRequestByRef
                    {
                        EmptyValues =   false,
                        Limit =         100,
                        Offset =        0,
                        Language =      1030,
                    };
                    // These three refs reappear below, in the delete request and as endpoints of
                    // the relations.
                    requestByRefs.Refs.Add("1-1-0");
                    requestByRefs.Refs.Add("1-2-0");
                    requestByRefs.Refs.Add("1-3-0");

                    // ToJson runs after the refs are added. It sits outside the inner try, so an
                    // exception here ends the whole run through the outer catch.
                    var requestString = requestByRefs.ToJson();

                    // Each request sits in its own try block, so a failure in one step does not
                    // stop the later ones; only the catch block for this request reports its error.
                    try
                    {
                        // GetObjects is given the request object itself, not the JSON string built
                        // above.
                        var objects = client.GetObjects(requestByRefs);
                    }
                    catch(Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }

                    // Get Objects by Report
                    var reportRequest = new ApiRequestByReport
                    {
                        Language =      1030,
                        EmptyValues =   true,
                        Report =        "Report_1",
                        Limit =         500,
                        Offset =        250
                    };
                    // The report request names which result parts it wants here. Its arguments go
                    // in as name and value pairs through ReportArgs.
                    reportRequest.ReportResult.Add("DataSet");
                    reportRequest.ReportResult.Add("References");
                    reportRequest.ReportResult.Add("Objects");
                    reportRequest.ReportArgs.Add("arg1", "val1");
                    reportRequest.ReportArgs.Add("arg2", "val2");
                    reportRequest.ReportArgs.Add("arg3", "val3");

                    try
                    {
                        // Any exception from ToJson or from the write is caught here, so the
                        // delete request below is still built.
                        var reportRequestString = reportRequest.ToJson();
                        Console.WriteLine(reportRequestString);
                    }
                    catch (Exception ex)
                    {

                    }

                    // A delete request carries both refs and relations, each filled separately
                    // after construction.
                    var delReq = new ApiDeleteRequest();
                    delReq.Refs.Add("1-1-0");
                    delReq.Refs.Add("1-2-0");
                    delReq.Refs.Add("1-3-0");

                    // Each Relation links a from ref to a to ref through a property. Both
                    // relations here point at "1-3-0", which is also one of the refs being
                    // deleted.
                    delReq.Relations.Add(new Relation
                    {

                        FromRef = "1-1-0",
                        Property = "BelongsTo",
                        ToRef = "1-3-0",

                    });

                    delReq.Relations.Add(new Relation
                    {

                        FromRef = "1-2-0",
                        Property = "BelongsTo",
                        ToRef = "1-3-0",

                    });


                    try
                    {
                        // The delete request is serialized and printed the same way as the report
                        // request, and it is not sent through the client either.
                        var delReqStr = delReq.ToJson();
                        Console.WriteLine(delReqStr);
                    }
                    catch(Exception ex)
                    {

                    }

                    // Update Request                    
                    ApiUpdateRequest upReq = new ApiUpdateRequest();

                    // This object is identified by RefStr alone, while the second object uses
                    // ClassName plus Id, so one update request holds both forms.
                    var obj = new RestObject { RefStr = "76-2518-0" };
                    // CreationDate is taken in UTC but LastUpdate in local time. StartDate and
                    // EndDate come from DateTime.Today, so they have no time part: StartDate is
                    // tomorrow and EndDate is five months from today.
                    var val = new Value
                    {
                        CreationDate =              DateTime.UtcNow,
                        Domain =                    "359-73-0",
                        EndDate =                   DateTime.Today.AddMonths(5),
                        IctObject =                 "26-126-0",
                        LastUpdate =                DateTime.Now,
                        Platform =                  "177-60-0",
                        Responsibleuser =           "421-432-0",
                        ScAlignappLifecycle =       1,
                        ScAlignbssLifecycles =      1,
                        ScAlignictoLifecycle =      1,
                        ScSoxAutomatedControl =     0,
                        ScSoxRelevant =             0,
                        StartDate =                 DateTime.Today.AddDays(1)
                    };

                    val.Processes.Add("598-431-0");                    
                    val.ResponsibleUserGroups.Add("94-3-0");
                    obj.Values = val;
                    upReq.Objects.Add(obj);

                    // (1).ToString() gives the Id the string "1".
                    var obj1 = new RestObject { ClassName = "Application", Id = (1).ToString() };
                    var val1 = new Value
                    {
                        CreationDate =              DateTime.UtcNow,
                        EndDate =                   DateTime.Today.AddMonths(5),
                        IctObject =                 "26-129-0",
                        LastUpdate =                DateTime.Now,
                        Platform =                  "177-75-0",
                        Responsibleuser =           "421-862-0",
                        ScAlignappLifecycle =       1,
                        ScAlignbssLifecycles =      1,
                        ScAlignictoLifecycle =      1,
                        ScSoxAutomatedControl =     0,
                        ScSoxRelevant =             0,
                        ScSurveyRelevant =          0,
                        StartDate =                 DateTime.Today.AddDays(1)
                    };

                    // Unlike the first value, val1 fills ApplicationGroups and sets
                    // ScSurveyRelevant, and it leaves Domain unset.
                    val1.ApplicationGroups.Add("95-38-0");
                    val1.ApplicationGroups.Add("95-8-0");
                    val1.ApplicationGroups.Add("95-9-0");
                    val1.ResponsibleUserGroups.Add("94-3-0");
                    val1.Processes.Add("598-718-0");

                    obj1.Values = val1;
                    upReq.Objects.Add(obj1);

                    // These relations repeat the delete request's pairs, but as new Relation
                    // instances added to the update request's own list.
                    upReq.Relations.Add(new Relation
                    {

                        FromRef = "1-1-0",
                        Property = "BelongsTo",
                        ToRef = "1-3-0",

                    });

                    upReq.Relations.Add(new Relation
                    {

                        FromRef = "1-2-0",
                        Property = "BelongsTo",
                        ToRef = "1-3-0",

                    });


                    try
                    {
                        // The update request is serialized only after both objects and both
                        // relations are in place.
                        var rqs = upReq.ToJson();
                        Console.WriteLine(rqs);
                    }
                    catch (Exception ex)
                    {

                    }                    
                }
            }
            catch(Exception ex)
            {
                // Errors go to standard error, like the GetObjects catch, while the JSON output
                // above goes to standard output.
                Console.Error.WriteLine(ex);
            }
        }
    }
}
