/*
 * Enterprise object subclass that adds no members; its constructor only calls the base
 * constructor.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;

namespace ITPlanSolution.EnterpriseModel
{
    /*!Inherits=EnterpriseObject!*/
    public class OrgaUnit : EnterpriseObject
    {
        public OrgaUnit() :
            base()
        {            
            
        }
    }

}
