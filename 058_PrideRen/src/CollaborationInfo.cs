/*
 * Holds one collaboration topic in memory: its reference, name, status, owner, description, parent
 * and child topics, users, tags, an object bookmark and lists of linked bookmarks and documents.
 * The two static methods turn tags into a '#'-wrapped string and back, so one text value can hold
 * a whole tag list.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace PrideRen
{
    public class CollaborationInfo
    {
        public CollaborationInfo()
        {

        }

        public CollaborationInfo(AlfaReference aRef, string aName)
        {
            reference = aRef;
            name = aName;
        }

        protected AppBookMark objectBookmark;
        /// <summary>
        /// Reference, string and collection fields start as empty values, so a new instance has no
        /// null references to guard against; objectBookmark alone starts unset.
        /// </summary>
        protected AlfaReference reference = AlfaReference.Empty;
        protected string name = "";
        protected string status = "";
        protected List<CollaborationInfo> children = new List<CollaborationInfo>();
        protected AlfaReference parentRef = AlfaReference.Empty;
        protected AlfaReference owner = AlfaReference.Empty;
        protected AlfaRefArray users = new AlfaRefArray();
        protected string description = "";
        protected List<CollaborationBookmarkInfo> bookmarks = new List<CollaborationBookmarkInfo>();
        protected List<CollaborationDocInfo> documents = new List<CollaborationDocInfo>();
        protected AlfaStrArray tags = new AlfaStrArray();

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public string Name { get => name; set => name = value; }
        public string Status { get => status; set => status = value; }
        public string Description { get => description; set => description = value; }
        public List<CollaborationInfo> Children { get => children; set => children = value; }
        public AlfaReference ParentRef { get => parentRef; set => parentRef = value; }
        public AlfaReference Owner { get => owner; set => owner = value; }
        /// <summary>
        /// Users, Bookmarks and Documents have no setters, so callers fill or clear these lists in
        /// place rather than replacing them.
        /// </summary>
        public AlfaRefArray Users
        {
            get => users;
        }
        public AppBookMark ObjectBookmark { get => objectBookmark; set => objectBookmark = value; }
        public AlfaStrArray Tags { get => tags; set => tags = value; }
        public List<CollaborationBookmarkInfo> Bookmarks
        {
            get => bookmarks;
        }

        public List<CollaborationDocInfo> Documents
        {
            get => documents; 
        }

        /// <summary>
        /// Splits on '#', trims each piece and drops empty ones, so "#red##blue#" gives red and
        /// blue. A null or empty input gives an empty array.
        /// </summary>
        public static AlfaStrArray DecodeTags(string aStr)
        {
            AlfaStrArray retVal = new AlfaStrArray();

            if (!String.IsNullOrEmpty(aStr))
            {
                AlfaStrArray arr = new AlfaStrArray(aStr, '#');

                for (int i = 0; i < arr.Count; i++)
                {
                    string str = arr[i].Trim();

                    if (!String.IsNullOrEmpty(str))
                        retVal.Adjoin(str);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Removes duplicates from the caller's own array before encoding, so the input is changed.
        /// Each trimmed, non-empty tag becomes "#tag#": red and " blue" give "#red##blue#", which
        /// DecodeTags reads back as the same two tags.
        /// </summary>
        public static string EncodeTags(AlfaStrArray aTags)
        {
            aTags.RemoveDuplications();
            string retVal = "";

            for (int i = 0; i < aTags.Count; i++)
            {
                string str = aTags[i].Trim();

                if (!String.IsNullOrEmpty(str))
                    retVal += "#" + str + "#";
            }

            return retVal;
        }
    }
}
