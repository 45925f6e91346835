using System;

namespace PrideRen
{
    /// <summary>
    /// Specialized CollaborationInfo to manage Teams-specific information.
    /// </summary>
    /// <remarks>
    /// <para><b>category</b>: Interface.</para>
    /// </remarks>
    public class TeamsCollaborationInfo : PrideRen.CollaborationInfo
    {
        //Reference to the Team object in Briritor.
        public string TeamId = "";

        //Reference to the Channel within the Team in Briritor.
        public string ChannelId = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TeamsCollaborationInfo() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aRef">Object reference.</param>
        /// <param name="aName">Display name.</param>
        public TeamsCollaborationInfo(QuanoLix.AlfaReference aRef, string aName) : base(aRef, aName) {}
    }
}
