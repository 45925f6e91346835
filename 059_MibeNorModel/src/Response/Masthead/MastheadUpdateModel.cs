/*
 * Response part carrying an ordered list of masthead update commands.
 */
using MibeNor.Model.Response.Masthead.UpdateCommands;
using System.Collections.Generic;

namespace MibeNor.Model.Response.Masthead
{
    public class MastheadUpdateModel : ResponseModelPart
    {
        public IList<MastheadUpdateCommandBase> Commands { get; set; }
    }
}
