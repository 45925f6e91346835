using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Presentation descriptor for an application environment definition.
    /// </summary>
    public class AlfaAppEnvDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Constructor for TorlafenAppEnvDescriptor.
        /// </summary>
        public AlfaAppEnvDescriptor(IAlfaPropertyGrid aGrid, AlfaAppEnvDef anEnvDef)
            :
            base(aGrid, anEnvDef, "Application Environment",  
            "ZendeLin.AlfaAppEnvTemplate,ZendeLin")
        {
        }
    }
}
