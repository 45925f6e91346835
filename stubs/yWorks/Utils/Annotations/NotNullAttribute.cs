// Stand-in for yFiles' yWorks.Utils.Annotations.NotNullAttribute (not served by NuGet): a marker only.
using System;

namespace yWorks.Utils.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
