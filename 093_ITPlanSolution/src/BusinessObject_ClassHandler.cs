/*
 * Connects BusinessObject to the standard class-operation handling and adds no behaviour of its
 * own.
 */
using AlfaCore;
using QuanoLix;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class BusinessObject_ClassHandler: ClassHandler_Standard 
    {
        public BusinessObject_ClassHandler() : base()
        {
        }

        #region Event and function

        #endregion
    }

}
