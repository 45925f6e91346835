/*
 * Response parts for view updates: the single-view part carries an optional list of control
 * models, and the multiple-view part adds no members.
 */
using System.Collections.Generic;
using MibeNor.Model.Response;

namespace MibeNor.Model
{
    public class MultipleViewUpdateModel : ResponseModelPart
    {
    }

    public class AlfaViewUpdateModel : ResponseModelPart
    {
        public IList<AlfaControlModelBase>? Controls { get; set; }
    }
}
