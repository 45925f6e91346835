// Stand-in for FlexCel's TUIImage (not served by NuGet): only the members this product calls.
using System;

namespace FlexCel.Core
{
    /// <summary>An image as the workbook takes it.</summary>
    public abstract class TUIImage : IDisposable
    {
        /// <summary>The image encoded as PNG.</summary>
        internal abstract byte[] GetPngData();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
