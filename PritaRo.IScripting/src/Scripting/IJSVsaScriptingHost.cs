/*
 * Declares the contract of a script host and the delegate types of the events it raises, each
 * delegate taking one of the argument classes from EventArgs.cs. A host is set up with a language,
 * a name, a root moniker, a root namespace and a debug flag. It holds a ScriptCode, takes assembly
 * references and named global items, and exposes the engine and site it compiles and runs with.
 * The interface derives from IDisposable, so every host must be disposable.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Microsoft.JScript.Vsa;
using SLTitleSecurity;

namespace PritaRo.Scripting
{
    #region event handlers delegates

    /// <summary>
    /// There is one delegate per argument type; the host events below use ScriptingHostEventHandler
    /// whenever they only need to pass the host.
    /// </summary>
    public delegate void ScriptingHostEventHandler(object sender, VsaScriptingHostEventArgs e);
    public delegate void ScriptingHostCompileErrorEventEventHandler(object sender, VsaScriptingHostCompileErrorEventEventArgs e);
    public delegate void NamespacesNeededEventHandler(object sender, VsaScriptingHostNamespacesNeededEventArgs e);
    public delegate void ItemRenamedEventHandler(object sender, ItemRenamedEventArgs e);
    public delegate void ScriptingHostGlobalItemEventHandler(object sender, GlogalItemEventArgs e);


    /// <summary>
    /// The fixed GUID gives the interface the same identity for COM clients in every build.
    /// </summary>
    [Guid("BB33B8FE-DE41-446c-AB07-3689854B4DD1")]
    public interface IJSVsaScriptingHost : IDisposable
    {
        string Name { get; }

        event ScriptingHostEventHandler AssemblyReferencesNeeded;
        event ScriptingHostEventHandler GlobalItemsNeeded;
        event ScriptingHostCompileErrorEventEventHandler CompileErrorEvent;
        event NamespacesNeededEventHandler NamespacesNeeded;
        event ItemRenamedEventHandler ItemRenamed;
        event ScriptingHostGlobalItemEventHandler GlobalItemAdded;
        event ScriptingHostEventHandler CleanUp;
        event ScriptingHostEventHandler CompileStartEvent;
        event ScriptingHostEventHandler CompileEndEvent;
        event ScriptingHostEventHandler DisposeEvent;


        // IJSVsaScriptingHost
        void Init(VsaScriptingLanguages language, string name, string rootMoniker,
            string rootNamespace, bool generateDebugInfo);
        bool GenerateDebugInfo { get; set; }

        bool Execute();

        void Close();
        bool Run();
        bool Compile(bool rethrowErrors);
        IJSVsaReferenceItem CreateReferenceItem(string itemName, string assemblyName);
        /// <summary>
        /// Global items are passed as an ObjectHandle, a wrapper around an object reference that
        /// can be unwrapped in another application domain.
        /// </summary>
        void CreateGlobalItem(string itemName,
            ObjectHandle objectHandle, bool isAnEventSource);
        void RemoveGlobalItem(string itemName, ObjectHandle objectHandle);
        void CreateAssemblyReferences(params string[] assemblyNames);
        void Reset();
        void RenameGlobalItem(string oldName, string newName);
        VsaScriptingLanguages Language { get; }
        ScriptCode ScriptCode { get; set; }
        IJSVsaEngine VsaEngine { get; }
        IJSVsaSite VsaSite { get; }
        bool IsCompiled { get; }
        bool IsRunning { get; }
        bool IsDirty { get; }
        byte[] CompiledState { get; }

    }
    #endregion



}
