/*
 * Queues DialogModel popups through Add and returns them through FlushQueuedPopups.
 */
using System.Collections.Generic;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    public interface IPopupMessagesQueue
    {
        void Add(DialogModel model);

        IEnumerable<DialogModel> FlushQueuedPopups();
    }
}
