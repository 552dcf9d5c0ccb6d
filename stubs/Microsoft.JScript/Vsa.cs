// Stand-in for the JScript VSA engine's contracts (assembly Microsoft.JScript, namespace
// Microsoft.JScript.Vsa), with only the members the project calls. The engine stand-in
// (VsaEngine.cs) keeps items, options and state; it does not run JScript.
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Microsoft.JScript.Vsa
{
    public enum JSVsaError
    {
        /// <summary>
        /// The error codes count up from 1 in this stub. In Microsoft.JScript they are HRESULTs in
        /// the 0x80133000 range, so an ErrorCode read back from HResult here differs from the
        /// library's.
        /// </summary>
        EngineClosed = 1,
        EngineNotCompiled,
        EngineNotInitialized,
        EngineRunning,
        ItemNameInUse,
        ItemNotFound,
        RootMonikerNotSet,
        SiteNotSet,
        UnknownError,
    }

    public enum JSVsaItemType
    {
        Reference,
        AppGlobal,
        Code,
    }

    public enum JSVsaItemFlag
    {
        None,
        Module,
    }

    /// <summary>
    /// The error code travels as the HResult, so it survives a crossing between domains.
    /// </summary>
    [Serializable]
    public class JSVsaException : Exception
    {
        public JSVsaException(JSVsaError error) : base(error.ToString())
        {
            HResult = (int)error;
        }

        protected JSVsaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public JSVsaError ErrorCode
        {
            get { return (JSVsaError)HResult; }
        }
    }

    public interface IJSVsaItem
    {
        string Name { get; set; }
    }

    public interface IJSVsaCodeItem : IJSVsaItem
    {
        string SourceText { get; set; }
        void AddEventSource(string eventSourceName, string eventSourceType);
        void RemoveEventSource(string eventSourceName);
    }

    public interface IJSVsaGlobalItem : IJSVsaItem
    {
        string TypeString { get; set; }
    }

    public interface IJSVsaReferenceItem : IJSVsaItem
    {
        string AssemblyName { get; set; }
    }

    public interface IJSVsaItems : IEnumerable
    {
        IJSVsaItem CreateItem(string name, JSVsaItemType itemType, JSVsaItemFlag itemFlag);
        void Remove(string name);
    }

    public interface IJSVsaError
    {
        string Description { get; }
        int EndColumn { get; }
        int Line { get; }
        string LineText { get; }
        int Number { get; }
        int Severity { get; }
        IJSVsaItem SourceItem { get; }
        string SourceMoniker { get; }
        int StartColumn { get; }
    }

    /// <summary>
    /// Implemented by the host that drives the engine.
    /// </summary>
    public interface IJSVsaSite
    {
        object GetEventSourceInstance(string itemName, string eventSourceName);
        object GetGlobalInstance(string name);
        void Notify(string notify, object info);
        bool OnCompilerError(IJSVsaError error);
        void GetCompiledState(out byte[] pe, out byte[] debugInfo);
    }

    public interface IJSVsaEngine
    {
        string RootMoniker { get; set; }
        IJSVsaSite Site { get; set; }
        string RootNamespace { get; set; }
        string Name { get; set; }
        bool GenerateDebugInfo { get; set; }
        IJSVsaItems Items { get; }
        bool IsCompiled { get; }
        bool IsRunning { get; }
        bool IsDirty { get; }
        void InitNew();
        void SetOption(string name, object value);
        object GetOption(string name);
        bool Compile();
        void Run();
        void Reset();
        void Close();
        void SaveCompiledState(out byte[] pe, out byte[] debugInfo);
    }
}
