/*
 * Holds the IAM users gathered for XML output; the list is created with the object, so it is never
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.IAM
{
    public class IAMData
    {
        [XmlElement("AWS_IAM_USERS")]
        public List<User> Users
        {
            get
            {
                return _users;
            }
        }

        private List<User> _users = new List<User>();
    }

}
