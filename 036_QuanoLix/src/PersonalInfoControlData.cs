/*
 * Plain property bags. Each section of PersonalInfoControlData is a PersonalInfoObjectData holding
 * a message, a view name and type, and an icon.
 */
using System.Collections.Generic;

namespace QuanoLix
{
    public class PersonalInfoObjectData
    {
        public string message { get; set; }

        public string viewname { get; set; }

        public string viewtype { get; set; }

        public string icon { get; set; }
    }

    public class PersonalInfoControlData
    {
        public PersonalInfoObjectData assignments { get; set; }

        public PersonalInfoObjectData workflows { get; set; }


        /// <summary>
        /// Only this section is a list. Like the others, it holds no instance until one is
        /// assigned.
        /// </summary>
        public List<PersonalInfoObjectData> wizardvalidations { get; set; }

        public PersonalInfoObjectData collaborations { get; set; }

        public PersonalInfoObjectData teamsmeetings { get; set; }

    }


}
