/*
 * Holds one person's reference, surname, first name, mail address, locale and user name as plain
 * serializable data. It adds two derived values: a sender address built from the name when no
 * address is stored, and a full name that joins first name and surname.
 */
using QuanoLix;
using System;

namespace AlfaCore
{
    [Serializable]
    public class PersonInfo
    {
        public const string DefaultPersonMailPrefix = "PlanningITUser";

        /// <summary>
        /// Fields start as an empty reference and empty strings rather than null, which the
        /// empty-string checks in GetSenderMail and FullName depend on.
        /// </summary>
        private AlfaReference reference = AlfaReference.Empty;
        private string name = "";
        private string firstName = "";
        private string eMail = "";
        private string locale = "";
        private string userName = "";

        public PersonInfo()
        {
        }
        public PersonInfo(AlfaReference aReference)
        {
            reference = aReference;
        }
        public string UserName
        {
            set
            {
                userName = value;
            }
            get
            {
                return userName;
            }
        }
        public AlfaReference Reference
        {
            set
            {
                reference = value;
            }
            get
            {
                return reference;
            }
        }
        public string Name
        {
            set
            {
                name = value;
            }
            get
            {
                return name;
            }
        }
        public string FirstName
        {
            set
            {
                firstName = value;
            }
            get
            {
                return firstName;
            }
        }
        public string EMail
        {
            set
            {
                eMail = value;
            }
            get
            {
                return eMail;
            }
        }
        public string Locale
        {
            set
            {
                locale = value;
            }
            get
            {
                return locale;
            }
        }

        public string GetSenderMail()
        {
            // A stored address always wins over the built one.
            if (eMail != "")
                return eMail;

            // If there is no rightful sender mail, it is calculated from the person name
            string tmp = name;
            // With both address and name empty, the default prefix stands in, so the result is
            // DefaultPersonMailPrefix plus the fixed domain suffix.
            if (tmp == "")
                tmp = DefaultPersonMailPrefix;
            return tmp + "@PlanningIT.system";

        }
        /// <summary>
        /// A space is added only when both parts are non-empty: ("Ann","Lee") gives "Ann Lee",
        /// ("","Lee") gives "Lee" and ("Ann","") gives "Ann".
        /// </summary>
        public string FullName
        {
            get
            {
                string tmp = firstName;
                if ((firstName != "") && (name != ""))
                    tmp += " ";
                tmp += name;
                return tmp;
            }
        }
    }
}
