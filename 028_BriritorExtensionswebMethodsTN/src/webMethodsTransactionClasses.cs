/*
 * Defines flat output records for transactions and partner profiles, each inheriting
 * ConnectionInfo, plus wrapper classes that hold lists of them. None carry JsonProperty
 * attributes, so the JSON keys are the property names as written, including Transactionresult and
 * Profileresult.
 */
using System.Collections.Generic;
#pragma warning disable IDE1006 // Naming Styles

namespace Briritor.Extensions.webMethodsTN
{
    /// <summary>
    /// Every field is a string, so DocTimestamp and the status fields are kept exactly as text,
    /// with no parsing or validation.
    /// </summary>
    public class TransactionsOutput : ConnectionInfo
    {
        public string DocID { get; set; }
        public string DocTimestamp { get; set; }
        public string TypeName { get; set; }
        public string SenderID { get; set; }
        public string SenderCorp { get; set; }
        public string SenderUnit { get; set; }
        public string ReceiverID { get; set; }
        public string ReceiverCorp { get; set; }
        public string ReceiverUnit { get; set; }
        public string RoutingStatus { get; set; }
        public string UserStatus { get; set; }
        public string NativeID { get; set; }
        public string GroupID { get; set; }
        public string ConversationID { get; set; }
        public string Comments { get; set; }
        public string JobStatus { get; set; }
        public string SenderProfileGroup { get; set; }
        public string ReceiverProfileGroup { get; set; }
        public string DocTypeID { get; set; }

    }
    /// <summary>
    /// Repeats the four Result fields of the profile query, but types UnitName as string where
    /// Result uses object.
    /// </summary>
    public class ProfileOutput : ConnectionInfo
    {
        public string PartnerID { get; set; }
        public string CorporationName { get; set; }
        public string UnitName { get; set; }
        public string Status { get; set; }

    }
    public class TransactionResult
    {
        public List<TransactionsOutput> Transactionresult { get; set; }
    }
    public class ProfileResult
    {
        public List<ProfileOutput> Profileresult { get; set; }
    }

}
