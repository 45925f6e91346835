/*
 * Base class for a collaboration desktop on top of the presentation data set. Its static factories
 * read the Teams configuration of a model source and return either a Teams-backed or an internal
 * subclass. Each instance keeps lookup tables keyed by reference: users to their info, and posts
 * to their bookmark and document lists. It also keeps three temporary reference arrays that remove
 * events trim. CreateNewPost and SetCollaboration are virtual and do nothing useful in this base.
 */
using MibeNor;

using System;
using System.Collections;

namespace PrideRen
{
    public class AlfaCollaborationDesktop : AlfaPresentationDataSet
    {
        protected CollaborationType collaborationType;
        protected CollaborationInfo curInfo;
        /// <summary>
        /// Never set to true here, so it stays false unless a subclass sets it.
        /// </summary>
        protected bool bIsTeamsCollaboration = false;
        public bool IsTeamsCollaboration
        {
            get { return bIsTeamsCollaboration; }
        }
        public CollaborationInfo CurrentCollaboration
        {
            get { return curInfo; }
        }

        public CollaborationType CollaborationType
        {
            get { return collaborationType; }
            set { collaborationType = value; }
        }

        public QuanoLix.AlfaReference ObjectReference
        {
            get { return objectRef; }
            set { objectRef = value; }
        }

        public AlfaCore.AlfaRefImageArray ObjectCollaborations
        {
            get { return objectCollaborations; }
        }

        /// <summary>
        /// Only TeamsCollaborationEnabled decides the subclass: when it is true, a TeamsManager for
        /// the same model source is built and handed to the Teams desktop. Both branches return a
        /// new instance.
        /// </summary>
        public static AlfaCollaborationDesktop CreateCollaborationDesktop(AlfaCore.AlfaModelSource aMS)
        {
            AlfaCollaborationDesktop pcol = null;
            AlfaCore.AlfaMSTeamsSharedConfiguration msteamsCfg = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(aMS);
            if (msteamsCfg.TeamsCollaborationEnabled)
            {
                AlfaCore.TeamsManager teamsManager = new AlfaCore.TeamsManager(aMS);
                pcol = new AlfaTeamsCollaborationDesktop(aMS, teamsManager);
            }
            else
                pcol = new AlfaInternalCollaborationDesktop(aMS);
            return pcol;
        }

        /// <summary>
        /// Makes the same choice using the view's model source, then passes the view and control to
        /// the chosen subclass's constructor.
        /// </summary>
        public static AlfaCollaborationDesktop CreateCollaborationDesktop(AlfaView aView, AlfaControl aControl)
        {
            AlfaCollaborationDesktop pcol = null;
            AlfaCore.AlfaMSTeamsSharedConfiguration msteamsCfg = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(aView.ModelSource);
            if (msteamsCfg.TeamsCollaborationEnabled)
            {
                AlfaCore.TeamsManager teamsManager = new AlfaCore.TeamsManager(aView.ModelSource);
                pcol = new AlfaTeamsCollaborationDesktop(aView, aControl, teamsManager);
            }
            else
                pcol = new AlfaInternalCollaborationDesktop(aView, aControl);
            return pcol;
        }

        public CollaborationUserInfo GetUserInfo(QuanoLix.AlfaReference aUserRef)
        {
            // The Hashtable indexer gives null for an unknown key, and `as` gives null for a value
            // of another type, so callers must handle null.
            return usersHash[aUserRef] as CollaborationUserInfo;
        }

        public AlfaCore.AlfaRefImageArray TempBookmarks
        {
            get { return tmpBookmarks; }
        }
        public AlfaCore.AlfaRefImageArray TempDocuments
        {
            get { return tmpDocs; }
        }

        public AlfaCore.AlfaRefImageArray TempUsers
        {
            get { return tmpUsers; }
        }

        public System.Collections.Generic.List<CollaborationBookmarkInfo> GetPostBookmarks(QuanoLix.AlfaReference aPostRef)
        {
            // Returns null when the post has no entry. Otherwise it returns the list object stored
            // in the table, so changes to it show up in later lookups.
            return bookmarkHash[aPostRef] as System.Collections.Generic.List<CollaborationBookmarkInfo>;
        }

        public System.Collections.Generic.List<CollaborationDocInfo> GetPostDocuments(QuanoLix.AlfaReference aPostRef)
        {
            return docsHash[aPostRef] as System.Collections.Generic.List<CollaborationDocInfo>;
        }
        /// <summary>
        /// Returning false means no post was created; subclasses supply the real behaviour.
        /// </summary>
        public virtual bool CreateNewPost(PresentationEvent ev)
        {
            return false;
        }

        protected AlfaCore.AlfaRefImageArray objectCollaborations = new AlfaCore.AlfaRefImageArray();
        protected Hashtable usersHash = new Hashtable();
        protected Hashtable bookmarkHash = new Hashtable();
        protected Hashtable docsHash = new Hashtable();
        protected AlfaCore.AlfaRefImageArray tmpBookmarks = new AlfaCore.AlfaRefImageArray();
        protected AlfaCore.AlfaRefImageArray tmpDocs = new AlfaCore.AlfaRefImageArray();
        protected AlfaCore.AlfaRefImageArray tmpUsers = new AlfaCore.AlfaRefImageArray();
        /// <summary>
        /// Stays Empty until ObjectReference is assigned.
        /// </summary>
        protected QuanoLix.AlfaReference objectRef = QuanoLix.AlfaReference.Empty;

        public bool ExecuteRemoveEvent(PresentationEvent ev)
        {
            // The argument must be a non-empty string holding the reference text. Anything else,
            // or text that yields an empty reference, returns false before any array is touched.
            string sRef = ev.Arg as string;
            if (string.IsNullOrEmpty(sRef))
                return false;
            QuanoLix.AlfaReference aRef = new QuanoLix.AlfaReference(sRef);
            if (aRef.IsEmpty)
                return false;

            // Each array is cast to ArrayList, whose Remove drops only the first equal entry and
            // ignores a missing one. Event types outside these three still return true. For
            // example, a CLBR_RemoveDocument event carrying a document's reference string takes
            // that reference out of tmpDocs.
            if (ev.Type == PresentationEventType.CLBR_RemoveBookmark)
                ((ArrayList)tmpBookmarks).Remove(aRef);
            else if (ev.Type == PresentationEventType.CLBR_RemoveDocument)
                ((ArrayList)tmpDocs).Remove(aRef);
            else if (ev.Type == PresentationEventType.CLBR_RemoveUser)
                ((ArrayList)tmpUsers).Remove(aRef);
            return true;
        }

        /// <summary>
        /// The base ignores the reference; overriding classes decide what selecting a collaboration
        /// does.
        /// </summary>
        public virtual void SetCollaboration(QuanoLix.AlfaReference aRef) { }
    }
}
