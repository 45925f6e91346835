/*
 * Collects dialog models in insertion order and hands them out in batches, emptying the queue on
 * each flush.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    /// <inheritdoc />
    internal class DefaultPopupMessagesQueue : IPopupMessagesQueue
    {
        private readonly List<DialogModel> _queue = new List<DialogModel>();

        /// <inheritdoc />
        public void Add(DialogModel model)
        {
            _queue.Add(model);
        }

        /// <inheritdoc />
        public IEnumerable<DialogModel> FlushQueuedPopups()
        {
            // Copy before Clear so the returned array survives the list being emptied.
            var res = _queue.ToArray();
            _queue.Clear();
            return res;
        }
    }
}
