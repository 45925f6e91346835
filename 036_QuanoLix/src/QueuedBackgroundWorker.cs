using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuanoLix
{
    /// <summary>
    /// Runs jobs one at a time in the order they were queued. The head of the queue is the running
    /// job. The queue has no lock, and each completion handler changes it.
    /// </summary>
    public static class QueuedBackgroundWorker
    {
		/// <summary>
		/// Добавить фоновый процесс в очередь и (при необходимости) запустить фоновый процесс
		/// </summary>
		/// <typeparam name="Tin">Тип входного параметра</typeparam>
		/// <typeparam name="Tout">Тип выходного параметра</typeparam>
		/// <param name="queue">Очередь фоновых процессов</param>
		/// <param name="inputArgument">Входной параметр</param>
		/// <param name="doWork">Некий метод, вызываемый фоновым процессом</param>
		/// <param name="workerCompleted">Некий метод, вызываемый в UI-потоке при завершении фонового процесса</param>
		public static void QueueWorkItem<Tin, Tout>(Queue<QueueItem<Tin>> queue, Tin inputArgument, Func<DoWorkArgument<Tin>, Tout> doWork, Action<WorkerResult<Tout>> workerCompleted)
		{
			if (queue == null)
				throw new ArgumentNullException(nameof(queue));

			var backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerReportsProgress = false;
			backgroundWorker.WorkerSupportsCancellation = false;
			backgroundWorker.DoWork += (sender, args) =>
				{
					if (doWork != null)
						args.Result = doWork(new DoWorkArgument<Tin>((Tin)args.Argument));
				};
			backgroundWorker.RunWorkerCompleted += (sender, args) =>
				{
					if (workerCompleted != null)
					{
						// If there was an error or the result is null, the callback gets
						// default(Tout) together with the exception.
						var result = (args.Error == null && args.Result != null) ? (Tout)args.Result : default(Tout);
						workerCompleted(new WorkerResult<Tout>(result, args.Error));
					}
					// The head is the job that just finished. It is removed only after the
					// callback has run.
					queue.Dequeue(); //удаление завершившегося worker из очереди

					if (queue.Count > 0)
					{
						var lastWorker = queue.Peek();
						lastWorker.BackgroundWorker.RunWorkerAsync(lastWorker.Argument); //Запустить следующий
					}
				};
			queue.Enqueue(new QueueItem<Tin>(backgroundWorker, inputArgument));
			// A count of one means nothing else is running, so this job starts now. Otherwise the
			// completion of the job ahead of it starts it.
			if (queue.Count == 1) //Если есть только текущий (и других в очереди нет), то его запустить
			{
				var worker = queue.Peek(); 
				worker.BackgroundWorker.RunWorkerAsync(worker.Argument);
			}
		}
	}

	public class DoWorkArgument<T>
	{
		public DoWorkArgument(T argument) 
		{
			Argument = argument;
		}

		public T Argument { get; private set; }
	}

	public class WorkerResult<T>
	{
		public WorkerResult(T result, Exception error)
		{
			Result = result;
			Error = error;
		}
		public T Result { get; private set; }

		public Exception Error { get; private set; }
	}

	public class QueueItem<T> 
	{
		public QueueItem(BackgroundWorker backgroundWorker, T argument)
		{
			BackgroundWorker = backgroundWorker;
			Argument = argument;
		}

		public T Argument { get; private set; }

		public BackgroundWorker BackgroundWorker { get; private set; }
	}
}
