/*
 * Pairs a BackgroundWorker with the argument it is meant to run, both fixed when the item is
 * constructed.
 */
using System.ComponentModel;

namespace AlfaCore
{
  public class QueueItem<T>
  {
    public QueueItem(BackgroundWorker backgroundWorker, T argument)
    {
      this.BackgroundWorker = backgroundWorker;
      this.Argument = argument;
    }

    public T Argument
    {
      get; private set;
    }

    public BackgroundWorker BackgroundWorker
    {
      get; private set;
    }
  }
}
