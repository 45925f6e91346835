using System;

namespace AlfaCore
{
    /// <summary>
    /// Executable alfa class
    /// </summary>
    public class AlfaExecutable : IAlfaExecutable
    {
        /// <summary>
        /// Context of executable
        /// </summary>
        protected IAlfaContext cntx;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AlfaExecutable()
        {
        }

        /// <summary>
        /// Set context with check cancellation token
        /// </summary>
        /// <remarks>April 9, 2025</remarks>
        /// <param name="aCntx"></param>
        /// <inheritdoc />
        public virtual void SetContext(IAlfaContext aCntx)
        {
            // Проверяем, не запрошена ли отмена
            aCntx.ModelSource.CancelToken.ThrowIfCancellationRequested();
            // The cancellation check runs before the assignment, so a cancelled request throws
            // OperationCanceledException and leaves the previous context in place. A null aCntx,
            // ModelSource or CancelToken source fails here too, with NullReferenceException,
            // before anything is stored. Overrides that skip the base call also skip this
            // cancellation check.
            cntx = aCntx;
        }

        /// <summary>
        /// Content realization
        /// </summary>
        /// <inheritdoc />
        public virtual void ShowMessage()
        {
        }

        /// <summary>
        /// Alfa's context
        /// </summary>
        public IAlfaContext Cntx { get => cntx; }

        /// <summary>
        /// String for dynamic code debug stack
        /// </summary>
        /// <remarks>March 28, 2024</remarks>
        /// <returns></returns>
        public string GetDynamicCodeDebugStack() => AlfaDebugContainer.DynamicCodeDebugStack.ToCommaString();
    }
}
