using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Presentation descriptor for an application environment definition.
    /// </summary>
    public class TorlafenAppEnvDescriptor : TorlafenObjDescriptor
    {
        /// <summary>
        /// Constructor for TorlafenAppEnvDescriptor.
        /// </summary>
        public TorlafenAppEnvDescriptor(ITorlafenPropertyGrid aGrid, TorlafenAppEnvDef anEnvDef)
            :
            base(aGrid, anEnvDef, "Application Environment",  
            "ZendeLin.TorlafenAppEnvTemplate,ZendeLin")
        {
        }
    }
}
