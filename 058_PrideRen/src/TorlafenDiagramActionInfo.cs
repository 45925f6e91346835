/*
 * Holds the description of one diagram action: a name, an action type string, a result flag that
 * starts as true, and a reference array and data set. It only stores and returns these values and
 * checks nothing.
 */
using System.Security.Cryptography;
using QuanoLix;

using System.Xml.Serialization;
using AlfaCore;

namespace PrideRen
{
    public class AlfaDiagramActionInfo
    {
        private AlfaRefArray refs;
        private AlfaDataSet dataSet;

        private string name = "";
        private string actionType = "";
        private bool bActionResult = true;

        public AlfaDiagramActionInfo()
        {
        }

        /// <summary>
        /// Name stays empty, and References and DataSet stay null, until they are set.
        /// </summary>
        public AlfaDiagramActionInfo(string anActionType)
        {
            actionType = anActionType;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }

        public bool ActionResult
        {
            get { return bActionResult; }
            set { bActionResult = value; }
        }

        public AlfaRefArray References
        {
            get { return refs; }
            set { refs = value; }
        }

        public AlfaDataSet DataSet
        {
            get { return dataSet; }
            set { dataSet = value; }
        }
    }
}
