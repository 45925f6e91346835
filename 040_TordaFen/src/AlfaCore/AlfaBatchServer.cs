/*
 * Runs queued RPC jobs one at a time on a background manager thread. Start launches the manager,
 * which wakes every second and, once no job thread is registered and jobQueue holds a job,
 * dequeues the first job and starts an AlfaBatchJobExecutor thread for it. The job list, the queue
 * and the stop flag are shared under the mutex lock, and EndWorkingThread removing a finished
 * thread is what lets the manager start the next job. Stop sets the flag, aborts and joins the
 * manager, then aborts and joins any remaining job threads.
 */
using System;
using System.Threading;
using System.Collections;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaBatchServer
	{
		private AlfaModelSource ms = null;

		private Thread managerThread = null;		
		private ArrayList jobThreads = new ArrayList();
		private ArrayList jobQueue = new ArrayList();

		private AlfaReference mutex = AlfaReference.Empty;
		private AlfaReference syncMutex = AlfaReference.Empty;

		private bool bStop = false;

		public AlfaBatchServer( AlfaModelSource aMS ) {			
			ms = aMS;
		}

		public AlfaModelSource ModelSource {
			get { return ms; }
		}

		public void Start() {						
			managerThread = new Thread( new ThreadStart( ManageJobs ) );
			managerThread.Name = "AlfaBatchServerManager";
			managerThread.IsBackground = true;
			managerThread.Priority = ThreadPriority.BelowNormal;
			managerThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
			managerThread.Start();
		}

		internal void EndWorkingThread( Thread aThread ) {
			lock ( mutex ) {			
				jobThreads.Remove( aThread );
			}
		}

		public void Stop() {
			lock ( mutex ) {			
				bStop = true;
			}			
			if ( managerThread != null ) {
				managerThread.Abort();
				managerThread.Join();	
				managerThread = null;
			}
			// Each remaining thread is picked under the lock but aborted and joined outside it, so
			// a job thread calling EndWorkingThread while it ends never waits on a lock held here.
			while (true) {
				Thread aThread;
				lock ( mutex ) {
					if ( jobThreads.Count == 0 )
						break;
					aThread = (Thread)jobThreads[0];
				}
				aThread.Abort();
				aThread.Join();
				lock ( mutex ) {
					jobThreads.Remove (aThread);
				}
				Thread.Sleep(1000);
			}
		}
		
		internal void ManageJobs() {		
			try {
				while (true ) {
					
					Thread.Sleep(1000);
					
					lock ( mutex ) {
						if ( bStop )
							break;
						// A registered job thread blocks dequeuing, and the manager adds a thread
						// only when the list is empty, so it starts at most one job at a time.
						if ( jobThreads.Count != 0 )
							continue;
						if ( jobQueue.Count == 0 )
							continue;
					}
				
					AlfaRPCObject job = null;
					lock ( mutex ) {
						job = (AlfaRPCObject)jobQueue[0];
						jobQueue.RemoveAt( 0 );
					}

					try {
						// found a job and available space
						// -> start a new thread
						AlfaBatchJobExecutor aJobExecutor = new AlfaBatchJobExecutor( this, job );					

						jobThreads.Add( aJobExecutor.Thread );
						aJobExecutor.Thread.Start();					
					} catch (Exception e) {						
						LogHelper.WriteDebug( LogSubjects.Core, e.Message, e, false );						
					}
				}
			} catch (ThreadAbortException) {
			} catch (Exception e) {
				LogHelper.WriteDebug( LogSubjects.Core, e.Message, e, false );
			}
		}
	}
}
