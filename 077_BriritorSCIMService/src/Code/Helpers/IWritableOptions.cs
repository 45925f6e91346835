using System;
using Microsoft.Extensions.Options;

namespace Briritor.SCIM.Service.Code.Helpers
{
    /// <summary>
    /// Settings of one section that the management page changes: Update applies the change and
    /// writes the section back to the settings file.
    /// </summary>
    public interface IWritableOptions<out T> : IOptionsSnapshot<T> where T : class, new()
    {
        void Update(Action<T> applyChanges);
    }
}
