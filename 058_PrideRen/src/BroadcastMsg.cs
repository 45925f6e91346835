/*
 * Holds one broadcast message: its text, whether that text is HTML, the reference it belongs to,
 * its time and a count, plus an id worked out once from the reference in the constructor.
 */
using System;
using QuanoLix;

namespace PrideRen
{
    public class BroadcastMsg
    {
        #region Members
        
        private bool isHtml = false;
        private string message = "";
        private AlfaReference reference = AlfaReference.Empty;
        private DateTime time = DateTime.MinValue;
        /// <summary>
        /// A new message starts with a count of 1; callers can raise it through Count.
        /// </summary>
        private int count = 1;
        private string id = "";

        #endregion
        
        #region Construction

        public BroadcastMsg(string aMsg, AlfaReference aRef, DateTime aTime, bool bIsHtml)
        {
            message = aMsg;
            reference = aRef;
            time = aTime;
            isHtml = bIsHtml;
            // Hyphens become underscores, so a reference printed as "a-b" gives "b_msg_id_a_b".
            // The id has no setter and is not rebuilt when Reference is changed later.
            id = "b_msg_id_" + aRef.ToString().Replace("-", "_");
        }
        #endregion
        
        #region Public

        public bool IsHtml
        {
            get { return isHtml; }
            set { isHtml = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        public string Id
        {
            get { return id; }
        }
        #endregion
    }
}
