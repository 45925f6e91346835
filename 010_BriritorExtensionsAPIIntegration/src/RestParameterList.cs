/*
 * A parameter list in which the latest parameter with a given name wins. Adding one with a
 * non-blank name first removes every entry with exactly that name and then appends it, so [a, b]
 * plus a new a gives [b, a]; parameters with blank or null names are always appended. A null
 * parameter or a null list is ignored.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.APIIntegration
{
    public class RestParameterList : List<RestParameter>
    {
        public void AddParameter(RestParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(parameter.Name))
            {
                this.RemoveAll(s => string.Equals(s.Name, parameter.Name));
            }
            this.Add(parameter);
        }

        public void AddParameters(List<RestParameter> parameters)
        {
            if (parameters == null)
            {
                return;
            }

            foreach (RestParameter parameter in parameters)
            {
                if (!string.IsNullOrWhiteSpace(parameter.Name))
                {
                    this.RemoveAll(s => string.Equals(s.Name, parameter.Name));
                }
                this.Add(parameter);
            }
        }
    }
}
