/*
 * Creates one BusinessDataUsage link between a data item and an object. The six class operations
 * differ only in which side, the Base or the first source, is used as the data. The base
 * StartClassOperation is not called, so the generic relation handling is skipped here. If the
 * object already has a usage for that data, nothing is created.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Linq;
using ITPlanSolution.API;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class BusinessDataUsage_ClassHandler: ClassHandler_Standard 
    {
        public BusinessDataUsage_ClassHandler() : base()
        {
        }

        #region Event and function

        #region ClassOper

        // Using Business Object Detail External Services.
        public const string CLSOPER_AddBusinessObjectApplication = "AddBusinessObjectApplication"; //create the BusinessDataUsage from Catogry or Object
        public const string CLSOPER_AddApplicationBusinessObject = "AddApplicationBusinessObject"; //create the BusinessDataUsage from Catogry or Object

        //Using Application Detail External Services.
        public const string CLSOPER_AddApplicationBusinessDataToApplication = "AddApplicationBusinessDataToApplication"; //create the BusinessDataUsage from BusinessData
        public const string CLSOPER_AddApplicationApplicationToBusinessData = "AddApplicationApplicationToBusinessData"; //create the BusinessDataUsage from Application

        //Using BusinessProcess Detail External Services
        public const string CLSOPER_AddBusinessObjectToBusinessProcess = "AddBusinessObjectToBusinessProcess"; //create the BusinessDataUsage from Catogry or Object
        public const string CLSOPER_AddBusinessProcessToBusinessObject = "AddBusinessProcessToBusinessObject"; //create the BusinessDataUsage from BusinessProcess
        #endregion


        public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            ClassOperation aClassOperation = startInfo.Operation;
            AlfaReference aRef = startInfo.Base;

            string operation = aClassOperation.Name;

            // Example: for AddBusinessObjectApplication, Base is the data and the first source is
            // the object; AddApplicationBusinessObject swaps the two.
            switch (operation)
            {
                case CLSOPER_AddBusinessObjectApplication:
                    // Only the first source is used. LINQ First throws InvalidOperationException
                    // when Sources is empty.
                    CreateBusinessDataUsage(aRef, startInfo.Sources.First());
                    break;
                case CLSOPER_AddApplicationBusinessObject:
                    CreateBusinessDataUsage(startInfo.Sources.First(), aRef);
                    break;
                case CLSOPER_AddApplicationBusinessDataToApplication:
                    CreateBusinessDataUsage(startInfo.Sources.First(), aRef);
                    break;
                case CLSOPER_AddApplicationApplicationToBusinessData:
                    CreateBusinessDataUsage(aRef, startInfo.Sources.First());
                    break;
                case CLSOPER_AddBusinessObjectToBusinessProcess:
                    CreateBusinessDataUsage(startInfo.Sources.First(), aRef);
                    break;
                case CLSOPER_AddBusinessProcessToBusinessObject:
                    CreateBusinessDataUsage(aRef, startInfo.Sources.First());
                    break;
            }
        }


        private AlfaReference CreateBusinessDataUsage(AlfaReference aDataRef, AlfaReference anObjRef)
        {
            // Looks up the object's existing usages to check for a duplicate.
            var list = APIManager.FindBusinessDataUsageByObject(Cntx, new AlfaRefArray(anObjRef));
            if (list != null && list.Any(s=>s.DataReference.Equals(aDataRef) ))
            {
                // An Empty reference signals that a duplicate was found; StartClassOperation
                // ignores the return value.
                return AlfaReference.Empty;
            }

            var anInst = Cntx.CreateInstance("BusinessDataUsage");
            Cntx.PutValue(anInst, "Data", aDataRef);
            Cntx.PutValue(anInst, "Object", anObjRef);
            return anInst.Reference;
        }
        #endregion

    }

}
