/*
 * A presentation handler that reuses QUESI_DataSet but sets AdminMode: the parameterless
 * constructor sets it to true, and the other takes it from its argument.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]      
        public class QUESI_DataSet_Admin : QUESI_DataSet
        {
            public QUESI_DataSet_Admin() : base()
            {
                AdminMode = true;
            }
            public QUESI_DataSet_Admin(bool adminMode) : base()
            {
                AdminMode = adminMode;
            }
        }
}
