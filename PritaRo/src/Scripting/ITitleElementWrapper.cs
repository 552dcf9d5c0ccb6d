/*
 * COM interface for a title element that runs task strings typed by ETaskType. It can be started,
 * stopped or aborted with fade durations, and exposes named values through an indexer, runtime
 * status and global time.
 */
namespace PritaRo.Scripting
{
    using LogotypeLib;
    using System;
    using System.Runtime.InteropServices;

    [Guid("1E769687-A593-4eb2-BE3F-41B5DF564A7C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITitleElementWrapper
    {
        void Abort(double tFadeDuration);
        int AddTask(string task, ETaskType taskType);
        int ChangeTask(string task, ETaskType taskType);
        double GlobalTime { get; }
        string GetTask();
        int LoadTask(string task, ETaskType taskType);

        string Name
        {
            // The name is marshaled to unmanaged callers as a BSTR.
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        object this[string name] { get; set; }

        void Start(double tStart, double tFadeDuration);
        MELVETRORunTimeStatus Status { get; }
        /// <summary>
        /// Returns a double, unlike Start and Abort, which return nothing.
        /// </summary>
        double Stop(double tStop, double tFadeDuration);
        bool waitStopped();

        string GetTaskMask();
    }
}
