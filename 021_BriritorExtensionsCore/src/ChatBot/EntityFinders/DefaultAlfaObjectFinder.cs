/*
 * Returns a fresh empty list of AlfaObject on every call to Find, without consulting the model
 * source.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class DefaultAlfaObjectFinder : EntityFinder<AlfaObject>
    {
        public DefaultAlfaObjectFinder(AlfaModelSource ms) : base(ms)
        {
        }

        public override List<AlfaObject> Find()
        {
            return new List<AlfaObject>();
        }
    }
}
