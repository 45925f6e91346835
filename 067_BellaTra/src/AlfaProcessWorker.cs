/*
 * Runs one method by reflection, either on an existing object or on a new instance created from an
 * assembly name and class name, in the caller's thread, a fire-and-forget background thread, or a
 * background thread while the UI keeps pumping messages. Every start path funnels into Invoke,
 * which matches the method by the runtime types of the stored parameters and records the return
 * value, completion flag and any exception in shared fields. The blocking path, StartWithRefresh,
 * disables the given control's children during the call and rethrows the recorded exception
 * afterwards.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

namespace BellaTra
{
	/// <summary>
	/// Carries either a progress pair or a method result, depending on the constructor used; the
	/// unset fields keep their defaults (Procent 0, Status "", Result null).
	/// </summary>
	public class ProcessEventArgs : EventArgs
	{
		protected int procent;
		protected string status = "";
		protected object result;

		public ProcessEventArgs()
		{
		}

		public ProcessEventArgs( int iProcent, string aStatus )
		{
			this.procent = iProcent;
			this.status = aStatus;
		}

		public ProcessEventArgs( object aResult )
		{
			this.result = aResult;
		}

		public int Procent
		{
			get
			{
				return procent;
			}
		}

		public string Status
		{
			get
			{
				return status;
			}
		}

		public object Result
		{
			get
			{
				return result;
			}
		}

	}
	/// <summary>
	/// is GUI independent worker supports methods execution in the seperated thread (ProcessExecHandler)
	/// </summary>
	public class AlfaProcessWorker
	{
		/// <summary>
		/// Null here means the object is built from asmName and className on the first start.
		/// </summary>
		protected object obj;
		protected object[] parameters;
		protected object result;
		
		protected bool isComplete;
		protected Exception exception;

		protected string asmName = "";
		protected string className = "";
		protected string methodName = "";

		public event ProcessExecHandler ProcessEndHandlers;
		public AlfaProcessWorker( object anObject, string aMethod, object[] aParams )
		{
			this.obj = anObject;
			this.methodName = aMethod;
			this.parameters = aParams;
		}

		public AlfaProcessWorker( object anObject, string aMethod )
		{
			this.obj = anObject;
			this.methodName = aMethod;
			this.parameters = new object[0];
		}

		public AlfaProcessWorker( string anAssembly, string aClass, string aMethod, object[] aParams )
		{
			this.asmName = anAssembly;
			this.className = aClass;
			this.methodName = aMethod;
			this.parameters = aParams;
		}

		public AlfaProcessWorker( string anAssembly, string aClass, string aMethod )
		{
			this.asmName = anAssembly;
			this.className = aClass;
			this.methodName = aMethod;
			this.parameters = new object[0];
		}

		public bool IsComplete
		{
			get
			{
				return isComplete;
			}
		}
		
		public object MethodResult
		{
			get
			{
				return result;
			}
		}

		/// <summary>
		/// Loads the assembly by name, looks the type up by its full name, and creates it through
		/// its parameterless constructor, throwing on each failed step.
		/// </summary>
		private void CreateObject()
		{
			this.obj = null;
			Assembly asm = Assembly.Load( this.asmName );
			if ( asm == null )
			{
				throw new Exception( AlfaCore.Tr.Translate( "Assembly has not been found." ) );
			}

			System.Type type = asm.GetType( this.className );
			if ( type == null )
			{
				throw new Exception( AlfaCore.Tr.Translate( "The class has not been found." ) );
			}

			this.obj = System.Activator.CreateInstance( type );
			if ( this.obj == null )
			{
				throw new Exception( AlfaCore.Tr.Translate( "Cannot create the object." ) );
			}
		}

		public virtual void Start()
		{
			if ( this.obj == null )
			{
				CreateObject();
			}
			this.Invoke();
		}

		/// <summary>
		/// Returns at once; a failure inside Invoke is only recorded in the exception field and not
		/// rethrown, so callers must poll IsComplete.
		/// </summary>
		public void StartInTheard()
		{
			if ( this.obj == null )
			{
				CreateObject();
			}

			Thread pth = new Thread( new ThreadStart( Invoke ) );
			pth.Name = this.obj.ToString() + "." + this.methodName;
			pth.IsBackground = true;
			pth.Priority = ThreadPriority.BelowNormal;
			
			pth.Start();
		}

		/// <summary>
		/// Blocks the caller until the method finishes, while keeping the window responsive and its
		/// child controls disabled.
		/// </summary>
		public void StartWithRefresh( Control aControl )
		{
			if ( this.obj == null )
			{
				CreateObject();
			}

			try
			{
				Thread pth = new Thread( new ThreadStart( Invoke ) );
				pth.Name = this.obj.ToString() + "." + this.methodName;
				pth.IsBackground = true;
				pth.Priority = ThreadPriority.BelowNormal;
				pth.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				Update( aControl, false );
				this.isComplete = false;
				pth.Start();

				// Spins until the thread has left the Unstarted state, so the IsAlive test below
				// cannot end the wait before the thread has begun.
				while ( ( pth.ThreadState & ThreadState.Unstarted ) != 0 )
				{
				};

				// Pumps UI messages every 100 ms until Invoke reports completion or the thread
				// ends through a failure.
				while ( !this.isComplete && pth.IsAlive )
				{
					Application.DoEvents();
					Thread.Sleep( 100 );
				}
				pth.Join( 200 );
			}
			finally
			{
				this.Update( aControl, true );
			}

		
			// Rethrows the recorded failure unless any exception in its inner chain is a
			// ThreadAbortException, which counts as a silent stop.
			if ( this.exception != null )
			{
				Exception e = this.exception;
				do
				{
					if ( e is ThreadAbortException )
					{
						return;
					}

					e = e.InnerException;
				} while ( e != null );

				throw this.exception;
			}

		}

		/// <summary>
		/// With bEnable false, shows the wait cursor and disables every direct child control; with
		/// true, restores both.
		/// </summary>
		private void Update( Control aControl, bool bEnable )
		{
			if ( aControl != null )
			{
				aControl.Cursor = bEnable ? Cursors.Default : Cursors.WaitCursor;
				foreach ( Control aCtrl in aControl.Controls )
					aCtrl.Enabled = bEnable;
			}
		}

		protected void Invoke()
		{
			try
			{
				exception = null;
				isComplete = false;
				// The overload is chosen from the actual parameter types, so each parameter must
				// be non-null; for example {5, "x"} looks up methodName(Int32, String).
				Type[] ptypes = new Type[parameters.Length];
				for ( int i = 0; i < ptypes.Length; i++ )
				{
					ptypes[i] = parameters[i].GetType();
				}
				MethodInfo methodInfo = this.obj.GetType().GetMethod( methodName, ptypes );
				result = methodInfo.Invoke( this.obj, parameters );
				if ( ProcessEndHandlers != null )
				{
					ProcessEventArgs args = new ProcessEventArgs( result );
					ProcessEndHandlers( args );
				}
				isComplete = true;
			}
			catch ( Exception e )
			{
				isComplete = false;
				// Reflection wraps the target's own exception in an outer one, so the inner
				// exception is kept when present.
				this.exception = e.InnerException ?? e;
			}
		}

	}
}
