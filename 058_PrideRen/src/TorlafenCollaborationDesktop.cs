using TorlafenCore.Domain;
using TorlafenCore.Glyph.File;
using TorlafenCore.Location;
using TorlafenCore.ModelObjects;
using TorlafenCore.Properties;
using MibeNor;
using MibeNor.Faults.Query;

using System;
using System.Collections;

namespace PrideRen
{
    public class TorlafenCollaborationDesktop : TorlafenPresentationDataSet
    {
        protected CollaborationType collaborationType;
        protected CollaborationInfo curInfo;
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

        public QuanoLix.TorlafenReference ObjectReference
        {
            get { return objectRef; }
            set { objectRef = value; }
        }

        public TorlafenCore.TorlafenRefImageArray ObjectCollaborations
        {
            get { return objectCollaborations; }
        }

        /// <summary>
        /// Reads the Teams configuration for the model source on every call, so the result follows
        /// the current setting rather than a cached one.
        /// </summary>
        public static TorlafenCollaborationDesktop CreateCollaborationDesktop(TorlafenCore.TorlafenModelSource aMS)
        {
            TorlafenCollaborationDesktop pcol = null;
            TorlafenCore.MSTeams.MSTeamsConfig msteamsCfg = TorlafenCore.TorlafenMSTeamsConfigurationManager.GetMSTeamsConfig(aMS);
            // Only when Teams collaboration is enabled is a TeamsManager built and handed to the
            // Teams desktop; the built-in desktop takes no manager.
            if (msteamsCfg.TeamsCollaborationEnabled)
            {
                TorlafenCore.TeamsManager teamsManager = new TorlafenCore.TeamsManager(aMS);
                pcol = new TorlafenTeamsCollaborationDesktop(aMS, teamsManager);
            }
            else
                pcol = new TorlafenInternalCollaborationDesktop(aMS);
            return pcol;
        }

        /// <summary>
        /// Same choice as the model-source overload, reading the configuration through the view's
        /// ModelSource.
        /// </summary>
        public static TorlafenCollaborationDesktop CreateCollaborationDesktop(TorlafenView aView, TorlafenControl aControl)
        {
            TorlafenCollaborationDesktop pcol = null;
            TorlafenCore.MSTeams.MSTeamsConfig msteamsCfg = TorlafenCore.TorlafenMSTeamsConfigurationManager.GetMSTeamsConfig(aView.ModelSource);
            if (msteamsCfg.TeamsCollaborationEnabled)
            {
                TorlafenCore.TeamsManager teamsManager = new TorlafenCore.TeamsManager(aView.ModelSource);
                pcol = new TorlafenTeamsCollaborationDesktop(aView, aControl, teamsManager);
            }
            else
                pcol = new TorlafenInternalCollaborationDesktop(aView, aControl);
            return pcol;
        }

        public CollaborationUserInfo GetUserInfo(QuanoLix.TorlafenReference aUserRef)
        {
            // Hashtable returns null for an unknown key, so a user reference never registered
            // yields null rather than throwing.
            return usersHash[aUserRef] as CollaborationUserInfo;
        }

        public TorlafenCore.TorlafenRefImageArray TempBookmarks
        {
            get { return tmpBookmarks; }
        }
        public TorlafenCore.TorlafenRefImageArray TempDocuments
        {
            get { return tmpDocs; }
        }

        public TorlafenCore.TorlafenRefImageArray TempUsers
        {
            get { return tmpUsers; }
        }

        /// <summary>
        /// Null when the post has no entry in bookmarkHash, so callers must check before iterating.
        /// </summary>
        public System.Collections.Generic.List<CollaborationBookmarkInfo> GetPostBookmarks(QuanoLix.TorlafenReference aPostRef)
        {
            return bookmarkHash[aPostRef] as System.Collections.Generic.List<CollaborationBookmarkInfo>;
        }

        /// <summary>
        /// Null when the post has no entry in docsHash, so callers must check before iterating.
        /// </summary>
        public System.Collections.Generic.List<CollaborationDocInfo> GetPostDocuments(QuanoLix.TorlafenReference aPostRef)
        {
            return docsHash[aPostRef] as System.Collections.Generic.List<CollaborationDocInfo>;
        }
        /// <summary>
        /// The base type never creates a post and always reports false.
        /// </summary>
        public virtual bool CreateNewPost(PresentationEvent ev)
        {
            return false;
        }

        protected TorlafenCore.TorlafenRefImageArray objectCollaborations = new TorlafenCore.TorlafenRefImageArray();
        protected Hashtable usersHash = new Hashtable();
        protected Hashtable bookmarkHash = new Hashtable();
        protected Hashtable docsHash = new Hashtable();
        protected TorlafenCore.TorlafenRefImageArray tmpBookmarks = new TorlafenCore.TorlafenRefImageArray();
        protected TorlafenCore.TorlafenRefImageArray tmpDocs = new TorlafenCore.TorlafenRefImageArray();
        protected TorlafenCore.TorlafenRefImageArray tmpUsers = new TorlafenCore.TorlafenRefImageArray();
        /// <summary>
        /// Starts empty until ObjectReference is assigned.
        /// </summary>
        protected QuanoLix.TorlafenReference objectRef = QuanoLix.TorlafenReference.Empty;

        /// <summary>
        /// Returns false for a missing or non-string argument, or one that parses to an empty
        /// reference. Otherwise returns true even when the event type matches no remove case or the
        /// reference is not in the list.
        /// </summary>
        public bool ExecuteRemoveEvent(PresentationEvent ev)
        {
            string sRef = ev.Arg as string;
            if (string.IsNullOrEmpty(sRef))
                return false;
            QuanoLix.TorlafenReference aRef = new QuanoLix.TorlafenReference(sRef);
            if (aRef.IsEmpty)
                return false;

            // ArrayList.Remove drops only the first equal entry and does nothing if none matches,
            // so a reference added twice needs two remove events.
            if (ev.Type == PresentationEventType.CLBR_RemoveBookmark)
                ((ArrayList)tmpBookmarks).Remove(aRef);
            else if (ev.Type == PresentationEventType.CLBR_RemoveDocument)
                ((ArrayList)tmpDocs).Remove(aRef);
            else if (ev.Type == PresentationEventType.CLBR_RemoveUser)
                ((ArrayList)tmpUsers).Remove(aRef);
            return true;
        }

        /// <summary>
        /// Does nothing here, so CurrentCollaboration stays unchanged unless a derived type sets
        /// curInfo.
        /// </summary>
        public virtual void SetCollaboration(QuanoLix.TorlafenReference aRef) { }
    }
}
