using System;
using System.Runtime.InteropServices;
using Microsoft.Vsa;


namespace PritaRo.IScripting
{
	/// <summary>
	/// The fixed Guid gives the interface a stable COM identity.
	/// </summary>
	[Guid("BB33B8FE-DE41-446c-AB07-3689854B4DD1")]
	public interface IVsaScriptingHost : IDisposable
	{
		#region " Properties "

		/// <summary>
		/// Name des Scripting-Hosts.
		/// </summary>
		string Name
		{
			get;
		}

		#endregion

		#region " Events "

		/// <summary>
		/// Raised so that subscribers can register assemblies and global items before compiling.
		/// </summary>
		event ScriptingHostEventHandler AssemblyReferencesNeeded;

		event ScriptingHostEventHandler GlobalItemsNeeded;

		event ScriptingHostCompilerExceptionEventHandler CompilerException;

		event NamespacesNeededEventHandler NamespacesNeeded;

		event ItemRenamedEventHandler ItemRenamed;

		event ScriptingHostGlobalItemEventHandler GlobalItemAdded;

		event ScriptingHostEventHandler CleanUp;

		event ScriptingHostEventHandler CompileEvent;

		event ScriptingHostEventHandler CompileEventEnd;

		event ScriptingHostEventHandler DisposeEvent;

		#endregion

		/// <summary>
		/// Sets up the host; it must be called before compiling or running.
		/// </summary>
		void Init(VsaScriptingLanguages language, String name, String rootMoniker, String rootNamespace, bool generateDebugInfo);

		bool GenerateDebugInfo
		{
			get;
			set;
		}

		bool Execute();

		/// <summary>
		/// Schließt die Instanz des Scripting-Hosts.
		/// </summary>
		void Close();

		/// <summary>
		/// Führt das Script aus.
		/// </summary>
		bool Run();

		/// <summary>
		/// Kompiliert den Script-Source-Code.
		/// </summary>
		/// <returns>Boolean, ob das Kompilieren erfolgreich war.</returns>
		bool Compile();

		/// <returns>
		/// Vsa-Reference-Item, dass anschließend in den VSA-Engine binden muss.
		/// </returns>
		IVsaReferenceItem CreateReferenceItem(String itemName, String assemblyName);

		/// <summary>
		/// Erstellt ein globales Item.
		/// </summary>
		/// <param name="itemName">Name des Items.</param>
		/// <param name="objectHandle">Handle auf das Objekt.</param>
		/// <param name="isAnEventSource">Item ist eine Ereignisquelle.</param>
		void CreateGlobalItem(String itemName, System.Runtime.Remoting.ObjectHandle objectHandle, bool isAnEventSource);

		/// <summary>
		/// Entfernt ein vorhandenes Globals-Item.
		/// </summary>
		/// <param name="itemName">Name des Globals-Items.</param>
		void RemoveGlobalItem(String itemName, Object instance);

		/// <summary>
		/// Erstellt VSA-AssemblyReference-Items aus den angegebenen Assemblies.
		/// </summary>
		/// <param name="assemblyNames">Assemblies</param>
		void CreateAssemblyReferences(params String[] assemblyNames);

		#region " Properties "

		VsaScriptingLanguages Language
		{
			get;
		}

		/// <summary>
		/// Settable, so the host can be given new source to compile.
		/// </summary>
		ScriptCode ScriptCode
		{
			get;
			set;
		}

		IVsaEngine VsaEngine
		{
			get;
		}

		IVsaSite VsaSite
		{
			get;
		}

		Boolean IsCompiled
		{
			get;
		}

		Boolean IsRunning
		{
			get;
		}

		Boolean IsDirty
		{
			get;
		}

		/// <summary>
		/// Holds the compiled output as raw bytes.
		/// </summary>
		Byte[] CompiledState
		{
			get;
		}

		#endregion

		void Reset();

		void RenameGlobalItem(String oldName, String newName);

	}
}
