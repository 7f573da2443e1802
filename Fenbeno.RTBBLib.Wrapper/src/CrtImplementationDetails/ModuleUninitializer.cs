/*
 * Supplies exception types for failures while a C++ module loads, plus a process-wide stack of
 * cleanup callbacks that runs when the application domain unloads or the process exits.
 * ModuleLoadExceptionHandlerException carries a second exception raised after the primary one, and
 * keeps both through ToString and serialization. ModuleUninitializer is built once by its static
 * constructor, which hooks one handler to both events. AddHandler pushes callbacks and the unload
 * handler invokes them, both under one shared static lock, so adding and running never overlap.
 */
using System;
using System.Collections;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
            : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) 
            : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        /// <summary>
        /// Second exception, kept apart from InnerException, which holds the primary one; it may be
        /// null.
        /// </summary>
        private Exception nestedException;

        public Exception NestedException
        {
            get
            {
                return this.nestedException;
            }
            set
            {
                this.nestedException = value;
            }
        }

        protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
            : base(info, context)
        {
            // Reads the same key that GetObjectData writes, so both names must stay equal for a
            // serialization round trip to restore the nested exception.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) 
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public override string ToString()
        {
            // Null parts become empty strings, so the format always gets four arguments: the type
            // and message first, then the primary and nested exception texts between their
            // markers.
            string innerExceptionText = (base.InnerException != null) ? base.InnerException.ToString() : string.Empty;
            string nestedExceptionText = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
            return string.Format(formatString, GetType(), (base.Message != null) ? base.Message : string.Empty, innerExceptionText, nestedExceptionText);
        }

        [SecurityCritical]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base data is written first, so the message and inner exception are stored along with
            // the nested one.
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }

    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Static lock shared by AddHandler and SingletonDomainUnload, so a callback cannot be
        /// pushed while the stack is being enumerated.
        /// </summary>
        private static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same delegate is attached to both events, so whichever event fires runs the
            // callbacks. If both fire, the callbacks run once per event, since none are removed
            // after running.
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // The ref form sets lockTaken only once the lock is held, so the finally block
                // releases it only in that case.
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate ahead of time so it can be invoked inside the constrained
                // region at unload.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
                
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Stack enumerates from the top, so callbacks run in reverse order of
                // registration: if A is added and then B, B runs first.
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    // An exception from one callback stops the remaining ones and leaves the
                    // method, but the finally blocks still dispose the enumerator and release the
                    // lock.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    // The as-cast lets the code call Dispose only when the enumerator type
                    // implements IDisposable.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }

}
