using System;
using System.Runtime.Serialization;

namespace QuanoLix
{
    /// <summary> An TorlafenAfterEditException is an TorlafenSolutionException that is raised in an AfterEdit event handler
    /// 2016-05-11 - introduced for AFT 6153
    /// </summary>
    [Serializable]
    public class AlfaAfterEditException : AlfaSolutionException
    {
        /// <summary>
        /// Wraps ex through the base constructor, so its message, stack trace and native exception
        /// are kept.
        /// </summary>
        public AlfaAfterEditException(Exception ex) : base(ex) { }

        /// <summary> copy from TorlafenSolutionException </summary>
        /// 
        /// <param name="aMessage">Message</param>
        public AlfaAfterEditException(string aMessage) : base(aMessage) { }

        /// <summary> copy from TorlafenSolutionException </summary>
        /// <param name="aMessage">Message</param>
        /// <param name="aLocalStackTrace">Local stack trace of the exception</param>
        public AlfaAfterEditException(string aMessage, string aLocalStackTrace) : base(aMessage, aLocalStackTrace) { }

        // Exceptions need to be serializable so that they can be passed from the application server to the web client 
        protected AlfaAfterEditException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }


    }

    /// <summary> An TorlafenSolutionException is an exception that occurs in the domain of the application being developed,
    /// that is, the bussiness logic. It should not be used to handle erroneous situations caused by program errors.
    /// </summary>
	[Serializable]
    public class AlfaSolutionException : AlfaExceptionBaseException
    {
        // The optional native exception, can be null.
        protected Exception NativeEx;

        // Kind of hack that makes it possible to set the stack trace back to what it was when
        // the exception was created. 
        protected String LocalStackTrace;

        public object Subject { get; }


        // Exceptions need to be serializable so that they can be passed from the application server to the web client 
        protected AlfaSolutionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// ex must not be null because ex.Message is read. Keeping ex.StackTrace makes StackTrace
        /// report where ex was thrown, not where this wrapper was thrown.
        /// </summary>
        public AlfaSolutionException(Exception ex) : base(ex.Message)
        {
            LocalStackTrace = ex.StackTrace;
            NativeEx = ex;
        }

        /// <summary> Constructor
        /// </summary>
        /// <param name="aMessage">Message</param>
        public AlfaSolutionException(string aMessage): base(aMessage)
        {
        }

        public AlfaSolutionException(string aMessage, object aSubject) : this(aMessage)
        {
            // Subject is get-only and is set only by this constructor; all other constructors
            // leave it null.
            Subject = aSubject;
        }


        /// <summary> Constructor
        /// </summary>
        /// <param name="aMessage">Message</param>
        /// <param name="aLocalStackTrace">Local stack trace of the exception</param>
        public AlfaSolutionException(string aMessage, String aLocalStackTrace)
            : base(aMessage)
        {
            LocalStackTrace = aLocalStackTrace;
        }

        public AlfaSolutionException(AlfaError anError, string aMessage)
            : base(anError, aMessage)
        {
        }


        /// <summary>
        /// Only base data goes into info; LocalStackTrace, NativeEx and Subject are neither added
        /// here nor restored by the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override string StackTrace
        {
            get
            {
                // A null or empty local trace falls back to the runtime trace; ex.StackTrace is
                // null when ex was never thrown.
                if (string.IsNullOrEmpty(LocalStackTrace))
                    return base.StackTrace;
                else
                    return LocalStackTrace;
            }
        }


        public Exception NativeException { get { return NativeEx; } }

    }

}
