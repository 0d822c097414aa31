/*
 * Installs itself as the calling thread's COM message filter on construction, keeps the previously
 * registered filter, and puts that filter back on Dispose. While it is registered, COM consults it
 * on this thread: every incoming call is accepted, a call the server rejects is retried after 100
 * ms instead of failing at once, and pending messages get default processing. Registration is per
 * thread, so construction and Dispose belong on the same STA thread, as DoCheckExcel does.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace EnvChecker.excelInterop
{
    // The idea behind this Message Filter class was found at http://msdn.microsoft.com/library/default.asp?url=/library/en-us/modcore/html/deworXLAutomationHang.asp

    #region IMessageFilter
    [ComImport(), Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        /// <summary>
        /// PreserveSig makes each method return its int result as it is, instead of COM interop
        /// treating it as an HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int HandleInComingCall(int dwCallType, System.IntPtr hTaskCaller,
            int dwTickCount, System.IntPtr lpInterfaceInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RetryRejectedCall(System.IntPtr hTaskCallee, int dwTickCount,
            int dwRejectType);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int MessagePending(System.IntPtr hTaskCallee, int dwTickCount,
            int dwPendingType);
    }
    #endregion

    /// <summary>
    /// Class containing the IOleMessageFilter
    /// thread error-handling functions.
    /// </summary>
    internal class MessageFilter : MarshalByRefObject, IDisposable, IMessageFilter
    {

        #region Helper Classes and Definitions

        /// <summary>
        /// Ensures the previous filter is restored only once, however many times Dispose runs.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// The filter that was registered before this one, possibly null when there was none;
        /// Dispose registers it again.
        /// </summary>
        private IMessageFilter oldFilter;

        /// <summary>
        /// Returned from HandleInComingCall to accept every incoming call.
        /// </summary>
        private const int SERVERCALL_ISHANDLED = 0;
        /// <summary>
        /// Returned from MessagePending to request default handling of pending messages.
        /// </summary>
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IMessageFilter lpMessageFilter,
            out IMessageFilter lplpMessageFilter);


        #endregion

        internal MessageFilter()
        {
            disposed = false;
            // A negative HRESULT means registration failed, so the object would never receive
            // calls and construction fails instead.
            if (CoRegisterMessageFilter(this, out oldFilter) < 0)
            {
                throw new System.Exception("MessageFilter could not be created. This page needs to have 'AspCompat' set to 'true'.");
            }
        }

        /// <summary>
        /// Routes to Dispose, which does nothing if Dispose already ran.
        /// </summary>
        ~MessageFilter()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                IMessageFilter dummy;
                // Re-registering the saved filter replaces this one, and the filter handed back is
                // not needed.
                CoRegisterMessageFilter(oldFilter, out dummy);
                disposed = true;
                System.GC.SuppressFinalize(this);
            }
        }
        #region IOleMessageFilter functions
        // Handle incoming thread requests.
        int IMessageFilter.HandleInComingCall(int dwCallType,
            System.IntPtr hTaskCaller, int dwTickCount, System.IntPtr
            lpInterfaceInfo)
        {
            //Return the flag SERVERCALL_ISHANDLED.
            return SERVERCALL_ISHANDLED;
        }

        // Thread call was rejected, so try again after 100 milliseconds.
        int IMessageFilter.RetryRejectedCall(System.IntPtr
            threadIDCallee, int dwTickCount, int dwRejectType)
        {
            // A value of 100 or more tells COM to wait that many milliseconds and retry the
            // rejected call, so a busy Excel delays the caller instead of raising an error.
            return 100;
        }

        /// <summary>
        /// Returns PENDINGMSG_WAITDEFPROCESS (2) for every pending message, whatever its type.
        /// </summary>
        int IMessageFilter.MessagePending(System.IntPtr threadIDCallee
            , int dwTickCount, int dwPendingType)
        {
            //Return the flag PENDINGMSG_WAITDEFPROCESS.
            return PENDINGMSG_WAITDEFPROCESS;
        }

        #endregion

       
    }
}
