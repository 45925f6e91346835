/*
 * Event template for a task with no connection. Its work is an "OnExecute" method, which is found
 * by method type and added under a caller-chosen name.
 */
using QuanoLix;

namespace AlfaCore.Events
{
    public class AEMF_TaskEventTemplate : AEMF_EventTemplate
    {
        public const string XMLTAG = "AdifTaskEventTemplate";

        public override string XmlElementTag => XMLTAG;

        public override EventTypes EventType => EventTypes.Task;

        /// <summary>
        /// Looks up the template's method by the type "OnExecute", not by its name.
        /// </summary>
        public AlfaMethod OnExecuteMethod => Methods.FindByType("OnExecute");

        public AEMF_TaskEventTemplate() : base()
        {
            ConnectionType = ConnectionTypes.None;
        }

        /// <summary>
        /// Adds a method with the given name and type "OnExecute". It does not check whether one
        /// already exists.
        /// </summary>
        public void AddOnExecuteMethod(string aName)
        {
            Methods.Add(new AlfaMethod(aName, "OnExecute"));
        }
    }
}
