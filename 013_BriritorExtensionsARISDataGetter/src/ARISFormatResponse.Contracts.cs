/*
 * Declares the kinds of parent an ARIS record can have, and a two-step contract: first feed in one
 * API response, then read back the processed data.
 */
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using WinJSON = Newtonsoft.Json.Linq;

namespace Briritor.Extensions.ARISDataGetter
{
    public enum eParentInfoType
    {
        None,
        Model,
        Object,
        Relationship,
        Assignment,
        Attribute,
        Group,
        Query
    }

    public interface IProcessARISResponse
    {
        void PrepareARISProcessedInfo(ARISAPIResponseData oAnArisData);
        ARISProcessedData GetProcessedDetails();
    }
}
