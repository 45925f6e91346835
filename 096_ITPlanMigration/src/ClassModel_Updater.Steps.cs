using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Name prefix of the Fill-docked panel that holds one DataSet presentation of a report view
        /// (the panel is named prefix + the presentation's name).
        /// </summary>
        private const string DataSetPanelNamePrefix = "DataSetPanel_";
    }
}
