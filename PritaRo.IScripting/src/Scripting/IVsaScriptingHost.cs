/*
 * Declares a COM-identified contract for a scripting host built on a VSA engine and site.
 * Implementers are set up through Init with language, name, root moniker, namespace and debug
 * flag. They then compile and run script code, and manage global items and assembly references.
 * The events let callers supply references, global items and namespaces on demand, and watch
 * compile, rename, clean-up and dispose steps.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Vsa;
using System.Runtime.Remoting;

namespace PritaRo.Scripting
{
	/// <summary>
	/// The GUID fixes this interface's COM identity, so changing it breaks clients bound to the old
	/// one.
	/// </summary>
	[Guid("BB33B8FE-DE41-446c-AB07-3689854B4DD1")]
	public interface IVsaScriptingHost : IDisposable
	{
		event  	ScriptingHostEventHandler	AssemblyReferencesNeeded;
		event  	ScriptingHostEventHandler	GlobalItemsNeeded;
		event  	ScriptingHostCompileErrorEventEventHandler
			CompileErrorEvent;
		event 	NamespacesNeededEventHandler	NamespacesNeeded;
		event	ItemRenamedEventHandler		ItemRenamed;
		event	ScriptingHostGlobalItemEventHandler	GlobalItemAdded;
		event	ScriptingHostEventHandler	CleanUp;
		event	ScriptingHostEventHandler	CompileStartEvent;
		event	ScriptingHostEventHandler	CompileEndEvent;
		event	ScriptingHostEventHandler	DisposeEvent;

		void Init(VsaScriptingLanguages language, string name, 
			string rootMoniker, string rootNamespace, 
			bool generateDebugInfo);

		string			Name { get; }
		bool			GenerateDebugInfo { get; set; }

		bool			Execute();
		void			Close();

		bool			Run();
		bool			Compile();

		IVsaReferenceItem   CreateReferenceItem(string itemName,
			string assemblyName);
		/// <summary>
		/// ObjectHandle wraps the object for remoting, so the global item may live in another
		/// application domain.
		/// </summary>
		void			CreateGlobalItem (string itemName,
							  ObjectHandle objectHandle,
							  bool isAnEventSource);

		void                    RemoveGlobalItem (string itemName,
							  ObjectHandle objectHandle);
		/// <summary>
		/// Because of params, callers can pass any number of assembly names, including none.
		/// </summary>
		void                    CreateAssemblyReferences
						(params string[] assemblyNames);

		void			Reset();

		void			RenameGlobalItem(string oldName, 
							 string newName);

		VsaScriptingLanguages  Language	{ get; }
		ScriptCode		ScriptCode { get; set; }


		IVsaEngine		VsaEngine { get; }
		IVsaSite		VsaSite { get; }
		bool			IsCompiled { get; }
		bool			IsRunning { get; }
		bool			IsDirty { get; }
		byte[]			CompiledState { get; }
	}
}
