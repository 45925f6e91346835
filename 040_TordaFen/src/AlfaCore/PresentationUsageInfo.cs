using System.Collections.Generic;
using System;
using QuanoLix;

namespace AlfaCore
{    public class PresentationUsageInfo
    {
        /// <summary>
        /// Only code within this assembly may set these two properties.
        /// </summary>
        public DateTime PrepareTime { get; internal set; }
        public AlfaReference? Reference { get; internal set; }

        public string refUsageInfo;

        /// <summary>
        /// All string fields start empty rather than null, so unset fields read as "".
        /// </summary>
        public string TrackID = "";
        public string PresName = "";
        public string PresType = ""; // UserTag of Pres, Report, Portlet, etc.
        public string NaviSrcID = "";
        public string NaviSrcType = ""; // class of Pres, Report, Portlet, etc.
        public string NaviSrcName = "";
        public string BaseObjID = ""; // optional, e.g. for pres, the opened object, but also possible for a logical activation like an assessment upon asset
        public string BaseObjName = ""; // optional, e.g. for pres, the opened object, but also possible for a logical activation like an assessment upon asset
        public string BaseObjClass = ""; // optional, e.g. for pres, the opened object, but also possible for a logical activation like an assessment upon asset
        public string SessionID = "";
        public string SubSessionID = ""; // for tracking the upcoming session id in case of synchronous web service calls
        public string UserID = "";
        public string UserProfile = "";
        /// <summary>
        /// DateTime.MinValue marks a start or end time that has not been set.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;
        public string Context = "";
        public string Details = "";
        public string ParentName = "";
        public string ParentType = "";
        public string EntryPointName = "";
        public string EntryPointType = "";
        public string PolicyID = "";

        /// <summary>
        /// Starts as an empty list, so it can be enumerated or appended to without a null check.
        /// </summary>
        public PresentationUsageInfoArray SubObjects = new PresentationUsageInfoArray();
    }

    /// <summary>
    /// Plain list of usage records, used for nested sub-objects.
    /// </summary>
    public class PresentationUsageInfoArray : List<PresentationUsageInfo>
    {

    }
}
