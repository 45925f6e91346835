/*
 * Holds an application's descriptive fields and moves them to and from a stored instance through
 * an IAlfaContext. GetFromInstance lets the base class load Name, ID and the public properties
 * first, then reads the application's own properties by the same reference. PutIntoInstance lets
 * the base class take the reference from the given instance before anything is written, so in both
 * methods the base call has to come first. The Documents list is written only when it is not null.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class Application : Artifact
    {
        /// <summary>
        /// Null until GetFromInstance runs or the setter assigns it; while it stays null,
        /// PutIntoInstance leaves Documents unwritten.
        /// </summary>
        private AlfaReference[] idocs = null;
        private string shortName = "";
        private string version = "";
        private string descr = "";
        /// <summary>
        /// DateTime.MinValue marks a date that has not been loaded or set yet.
        /// </summary>
        private DateTime startDate = DateTime.MinValue;
        private DateTime endDate = DateTime.MinValue;
        private AlfaReference platform = AlfaReference.Empty;
        private AlfaReference ictObject = AlfaReference.Empty;

        public Application(AlfaReference aRef)
            : base(aRef)
        {
        }

        public Application() : base()
        {
        }

        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Description
        {
            get { return descr; }
            set { descr = value; }
        }

        public AlfaReference[] IDocs
        {
            get { return idocs; }
            set { idocs = value; }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
       
        public AlfaReference ICTObject
        {
            get { return ictObject; }
            set { ictObject = value; }
        }

        public override void GetFromInstance(IAlfaContext aCntx)
        {
            // Must run first: the base loads Name, ID and the public properties for the same
            // reference that the reads below use.
            base.GetFromInstance(aCntx);

            shortName = aCntx.GetStrValue(reference, "ShortName");
            version = aCntx.GetStrValue(reference, "Version");
            descr = aCntx.GetStrValue(reference, "Description");
            startDate = aCntx.GetDateTimeValue(reference, "StartDate");
            endDate = aCntx.GetDateTimeValue(reference, "EndDate");
            ictObject = aCntx.GetRefValue(reference, "ICTObject");
            platform = aCntx.GetRefValue(reference, "Platform");
            // Platform is read here but is not written back in PutIntoInstance.
            idocs = aCntx.GetRefArrayValue(reference, "Documents").ToBaseArray();
        }


        public override void PutIntoInstance(IAlfaContext aCntx, AlfaInstance anInst)
        {
            // The base call sets reference from anInst, so every write below goes to that instance
            // and not to any earlier reference.
            base.PutIntoInstance(aCntx, anInst);

            aCntx.PutValue(reference, "ShortName", shortName);
            aCntx.PutValue(reference, "Version", version);
            aCntx.PutValue(reference, "Description", descr);
            aCntx.PutValue(reference, "StartDate", startDate);
            aCntx.PutValue(reference, "EndDate", endDate);
            aCntx.PutValue(reference, "ICTObject", ictObject);
            if (idocs != null)
                aCntx.PutValue(reference, "Documents", new AlfaRefArray(idocs));
        }
        
    }
}
