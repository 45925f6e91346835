/*
 * Sends masthead update commands. The constructor fixes Type to "masthead-commands", and Commands
 * holds the commands themselves, which stay null until assigned.
 */
using TalleRia.Models.ClientContentModels.MastheadUpdateCommands;
using System;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class MastheadUpdateClientModel : AlfaControlClientModelBase
    {
        public MastheadUpdateClientModel() : base()
        {
            Type = "masthead-commands";
        }

        public ICollection<MastheadUpdateCommandClientModelBase> Commands { get; set; }
    }
}
