using System;
using System.Threading;
using System.Security.Principal;

namespace Encore.Security
{
	/// <summary>
	/// System.Security.Principal.IPrincipal container - (Implements IDisposable Pattern). 
	/// This class is designed to be used with the C# 'using' statement. 
	/// The constructor captures the existing principal and installs the new principal.
	/// Dispose (e.g. end of using statement) reverts back to the original principal.
	/// Each instance of ScopedPrincipal is bound to the Thread that created it.
	/// </summary>
	public class ScopedPrincipal : System.IDisposable
    { 
		/// <summary>
		/// Instantiate a new instance of ScopedPrincipal
		/// </summary>
		/// <param name="principal">Saved container of IPrincipal</param>
		public ScopedPrincipal(IPrincipal principal)
        {
            // thread affinity
            Thread = Thread.CurrentThread; 

            // principal save
            PreviousPrincipal = Thread.CurrentPrincipal;

            // set the new local principal
            Thread.CurrentPrincipal = principal;
        } 

        /// <summary>
        /// IDisposable.Dispose()
        /// Revert to the original principal for this Thread
        /// </summary>
        public void Dispose() // IDisposable.Dispose() 
        {
            Dispose(true);

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        } 

        /// <summary>
        /// Dispose background method
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
			// Dispose, not called by the destructor
            if (isDisposing)
            {
                if (Thread != null)
                {
                    // thread affinity
                    if (Thread.CurrentThread == Thread)
                    {
                        // restore the original thread principal
                        Thread.CurrentPrincipal = PreviousPrincipal;
                    }
                    else
                    {
                        throw new InvalidOperationException("ScopedPrincipal must be disposed on the thread that created it");
                    }
                }

                // clean up managed objects
                Thread = null;
                PreviousPrincipal = null;
            }
        }

        /// Data
        // collect the associated thread for comparison                    
        private Thread Thread { get; set; }                                

        // save the user's original priniicpal that we will reset
        private IPrincipal PreviousPrincipal { get; set; }                 
    }
}
