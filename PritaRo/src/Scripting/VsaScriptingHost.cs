/**************************************************************************************************************/
/*
 * Description: Helper to handle the Scripting of a VSA Engine
 * created:     06/29/2010
 */
/**************************************************************************************************************/

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using System.Xml;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;

namespace PritaRo.Scripting {
	/// <summary>
	/// A class for writing any type of Scripting code in VSA.
	/// This class has standard abstractions to perform common compilation actions, and should
	/// be inherited to extend these abstractions
	/// </summary>
	[Guid("BB33B8FE-DE41-446c-AB07-3689854B4DD1")]
	public class VsaScriptingHost : MarshalByRefObject, IJSVsaScriptingHost, IDisposable, IJSVsaSite {
		public static string[] DefaultAssemblyReferences = {
			"Mscorlib.dll",
			"System.dll",
			"System.Data.dll",
			"System.Drawing.dll",
			"System.Windows.Forms.dll",
			"System.Xml.dll",
			"Microsoft.JScript.dll"
		};
		public static string[] DefaultNamespaces = {
			"System", 
			"System.IO",
			"System.Data",
			"System.Drawing",
			"System.Windows.Forms",
			"System.Xml",
			"Microsoft.JScript.Vsa",
			"PritaRo.Scripting",
			"PritaRo.IScripting",
			"LogotypeLib"
		};

		protected bool _disposed;
		protected IJSVsaEngine _engine;
		protected IJSVsaCodeItem _codeItem;
		protected Hashtable _globalItemLookupTable;
		private VsaScriptingLanguages _language;
		string _name = "";
		protected bool _isRuntime;

		/// <summary>
		/// Gets the host name.
		/// </summary>
		public string Name {
			get { return _name; }
		}

		#region Event Declarations

		public event ScriptingHostEventHandler AssemblyReferencesNeeded;
		public event ScriptingHostEventHandler GlobalItemsNeeded;
		public event ScriptingHostCompileErrorEventEventHandler CompileErrorEvent;
		public event NamespacesNeededEventHandler NamespacesNeeded;
		public event ItemRenamedEventHandler ItemRenamed;
		public event ScriptingHostGlobalItemEventHandler GlobalItemAdded;
		public event ScriptingHostEventHandler CleanUp;
		public event ScriptingHostEventHandler CompileStartEvent;
		public event ScriptingHostEventHandler CompileEndEvent;
		public event ScriptingHostEventHandler DisposeEvent;

		#endregion

		/// <summary>
		/// Exists so that this object can be Remoted.
		/// </summary>
		public override object InitializeLifetimeService() {
			// A null lease never expires, so a remoted proxy to this host stays valid for the life
			// of the domain.
			return null;
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VsaScriptingHost"/> class.
		/// </summary>
		public VsaScriptingHost(){
			_isRuntime = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VsaScriptingHost"/> class.
		/// </summary>
		/// <param name="vsaScriptingLanguages">The scripting language.</param>
		/// <param name="name">The host name.</param>
		/// <param name="rootMoniker">The scripting application's root moniker. Must be unique among scripting engine applications.</param>
		/// <param name="ScriptRootNameSpace">The root namespace used in the scripted code.</param>
		/// <param name="DebugScript">if set to <c>true</c> generate debug information.</param>
		public VsaScriptingHost(VsaScriptingLanguages vsaScriptingLanguages, string name, string rootMoniker, string ScriptRootNameSpace, bool DebugScript) {
			Init(vsaScriptingLanguages, name, rootMoniker, ScriptRootNameSpace, DebugScript);
		}

		/// <summary>
		/// Initializes this instance of the VSA Scripting host.
		/// </summary>
		public void Init(VsaScriptingLanguages language, string name, string rootMoniker, string rootNamespace, bool generateDebugInfo) {
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			_language = language;
			_name = name;
			_globalItemLookupTable = new Hashtable();
			_engine = CreateLanguageSpecificEngine(language);
			// RootMoniker, Site and InitNew must come in this order, because the engine requires a
			// moniker and a site before it can initialise. XmlConvert.EncodeName escapes
			// characters that are not valid in an XML name, such as a space, which becomes
			// "_x0020_".
			_engine.RootMoniker = XmlConvert.EncodeName(rootMoniker);
			_engine.Site = this;
			_engine.InitNew();
			// The static counter is read before it is incremented, so the namespace and the engine
			// name get different suffixes. With namespaceCount at 0, a host named "Title" under
			// "Root" gets RootNamespace "Root.Title0" and engine name "Title1", and the next host
			// starts from 1. The counter is shared by every host in the process.
			_engine.RootNamespace = rootNamespace + "." + name + (namespaceCount++);
			_engine.Name = name + namespaceCount;

            string libpath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(VsaScriptingHost)).Location);
			// AutoRef and the reference items are resolved against the directory holding this
			// assembly.
			_engine.SetOption("libpath", libpath);
			_engine.SetOption("AutoRef", true);
			_engine.SetOption("UseContextRelativeStatics", true);
			// Only the parameterless constructor sets _isRuntime, so a host built through the
			// five-argument constructor never generates debug info here.
			_engine.GenerateDebugInfo = generateDebugInfo && _isRuntime;
		}

		Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Returning null supplies no assembly, so resolution proceeds as if no handler were
			// attached.
			return null;
		}

		[Conditional("DEBUG")]
		private void printCustomOptions() {
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("{0}:{1}\n", "CLSCompliant", _engine.GetOption("CLSCompliant"));
			builder.AppendFormat("{0}:{1}\n", "fast", _engine.GetOption("fast"));
			builder.AppendFormat("{0}:{1}\n", "output", _engine.GetOption("output"));
			builder.AppendFormat("{0}:{1}\n", "PEFileKind", _engine.GetOption("PEFileKind"));
			builder.AppendFormat("{0}:{1}\n", "PortableExecutableKind", _engine.GetOption("PortableExecutableKind"));
			builder.AppendFormat("{0}:{1}\n", "ImageFileMachine", _engine.GetOption("ImageFileMachine"));
			builder.AppendFormat("{0}:{1}\n", "ReferenceLoaderAPI", _engine.GetOption("ReferenceLoaderAPI"));
			builder.AppendFormat("{0}:{1}\n", "print", _engine.GetOption("print"));
			builder.AppendFormat("{0}:{1}\n", "UseContextRelativeStatics", _engine.GetOption("UseContextRelativeStatics"));
			builder.AppendFormat("{0}:{1}\n", "optimize", _engine.GetOption("optimize"));
			builder.AppendFormat("{0}:{1}\n", "define", _engine.GetOption("define"));
			builder.AppendFormat("{0}:{1}\n", "defines", _engine.GetOption("defines"));
			builder.AppendFormat("{0}:{1}\n", "ee", _engine.GetOption("ee"));
			builder.AppendFormat("{0}:{1}\n", "version", _engine.GetOption("version"));
			builder.AppendFormat("{0}:{1}\n", "VersionSafe", _engine.GetOption("VersionSafe"));
			builder.AppendFormat("{0}:{1}\n", "warnaserror", _engine.GetOption("warnaserror"));
			builder.AppendFormat("{0}:{1}\n", "WarningLevel", _engine.GetOption("WarningLevel"));
			builder.AppendFormat("{0}:{1}\n", "win32resource", _engine.GetOption("win32resource"));
			builder.AppendFormat("{0}:{1}\n", "managedResources", _engine.GetOption("managedResources"));
			builder.AppendFormat("{0}:{1}\n", "alwaysGenerateIL", _engine.GetOption("alwaysGenerateIL"));
			builder.AppendFormat("{0}:{1}\n", "DebugDirectory", _engine.GetOption("DebugDirectory"));
			builder.AppendFormat("{0}:{1}\n", "AutoRef", _engine.GetOption("AutoRef"));
		}

		#endregion

		#region Scripting Methods

		/// <summary>
		/// Gets or sets a value indicating whether to generate debug info.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if generate debug info; otherwise, <c>false</c>.
		/// </value>
		public bool GenerateDebugInfo{
			get{
				if ((ScriptCode != null && ScriptCode.IsEncrypted) || (_isRuntime == false))
					return false;
				return _engine.GenerateDebugInfo;
			}
			set{
				if ((ScriptCode != null && ScriptCode.IsEncrypted) || (_isRuntime == false))
					value = false;
				_engine.GenerateDebugInfo = value;
				setupDebug(value);
				// Setting this property always recompiles, because the debug options only take
				// effect on the next compile. Encrypted source, or a host with _isRuntime false,
				// always ends up with debug info off.
				this.Compile(false); // < -- added force to recompile.
			}
		}

		/// <summary>
		/// Compiles and runs the current state of the script.
		/// </summary>
		/// <exception cref="JSVsaException">compile and run failed</exception>
		/// <returns>Returns false if the compilation and/or run fails.</returns>
		public bool Execute() {
			try{
				if (Compile(true)){
					return Run();
				}
				// A failed compile throws rather than returning false. A false result here only
				// comes from Run when the engine is already running.
				throw new JSVsaException(JSVsaError.EngineNotCompiled);
			} catch (JSVsaException ex) {
                // The engine wraps some failures as UnknownError. Rethrowing the inner exception
                // gives the caller the original exception type instead.
                if (ex.ErrorCode == JSVsaError.UnknownError && ex.InnerException != null)
                    throw ex.InnerException;
                throw;
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Closes this instance of the VSA Scripting host and releases resources
		/// that were allocated during the script execution.
		/// </summary>
		public void Close() {
			OnCleanUp(this, new VsaScriptingHostEventArgs(this));
			_engine.Close();
		}

		/// <summary>
		/// Runs the compiled script code.
		/// </summary>
		/// <returns></returns>
		public bool Run() {
			// Returns false rather than throwing when the engine is already running or has no
			// compiled image.
			if (_engine.IsRunning || _engine.IsCompiled == false)
				return false;

			_engine.Run();
			return true;
		}

		/// <summary>
		/// Compiles the script code.
		/// </summary>
		/// <param name="rethrowErrors">if set to <c>true</c> a failed compile throws; otherwise it returns false.</param>
		/// <returns></returns>
		public bool Compile(bool rethrowErrors) {
			// A running engine is reset first, raising CleanUp, and the source is set again so the
			// NamespacesNeeded handlers rebuild the import header before compiling.
			Reset();
			ReloadFile();
			OnCompile(this, new VsaScriptingHostEventArgs(this));
			try {
				_engine.Compile();
				if (this.IsCompiled) {
					_compiledState = null;
					byte[] debugInfo;
					// Only the image is kept in CompiledState; the source map state is discarded.
					// The snapshot is only replaced after a successful compile, so a failed
					// compile leaves the previous image in place.
					_engine.SaveCompiledState(out _compiledState, out debugInfo);
				}
			} catch (Exception innerException) {
				OnCompilerError(new VsaCompilerFatalError(innerException));
				if (rethrowErrors)
					throw;
			} finally {
				OnCompileEnd(this, new VsaScriptingHostEventArgs(this));
			}
			if (rethrowErrors && !this.IsCompiled)
				throw new JSVsaException(JSVsaError.EngineNotCompiled);
			return this.IsCompiled;
		}

		private void ReloadFile() {
			if (ScriptCode != null)
				InternalSetScriptSrc(ScriptCode.Code);
		}

		private static string GetDebugPath() {
			// Each process gets its own subdirectory, named by process id, so concurrent processes
			// never share debug files. If TEMP is unset, Path.Combine throws
			// ArgumentNullException.
			string path = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "SLTitleScriptDebug");
			path = Path.Combine(path, Process.GetCurrentProcess().Id.ToString());
			return path;
		}

		private void setupDebug(bool debug) {
			if (debug == true && _isRuntime) {
				try {
					// Encrypted source gets no debug directory, so no debug files are written for
					// it.
					if (this.ScriptCode != null && this.ScriptCode.IsEncrypted == true) {
						return;
					}

					string path = GetDebugPath();
					_engine.SetOption("DebugDirectory", path);
					_engine.SetOption("PEFileKind", PEFileKinds.Dll);

				} catch(Exception) {
					throw;
				}
			}
		}

		/// <summary>
		/// Creates the code item to be used for source text.
		/// </summary>
		/// <returns></returns>
		protected bool InternalCreateCodeItem() {
			if (_codeItem != null)
				return true;
			try{
				// References are added before the code item is created and global items after it.
				// CreateGlobalItemInternal may register an event source on _codeItem. This runs
				// once per host, because later calls return early above.
				OnAssemblyReferencesNeeded(this, new VsaScriptingHostEventArgs(this));
				_codeItem = CreateCodeItem(_engine.Name);
				// The getter reads ScriptCode, which the ScriptCode setter assigns before calling
				// InternalSetScriptSrc, so an encrypted script already suppresses the debug
				// directory here.
				setupDebug(GenerateDebugInfo);
				OnGlobalItemsNeeded(this, new VsaScriptingHostEventArgs(this));
				return true;
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Internals the set script source.
		/// </summary>
		/// <param name="scriptSrc">The script SRC.</param>
		protected void InternalSetScriptSrc(string scriptSrc) {
			InternalCreateCodeItem();
			String sImports = GetNamespaces();
			_codeItem.SourceText = sImports + scriptSrc;
		}

		/// <summary>
		/// Gets or sets the script with the specified string value.
		/// </summary>
		/// <value></value>
		public ScriptCode ScriptCode {
			get {
				return _scriptCode;
			}
			set {
				_scriptCode = value;
				// The value must not be null; it is dereferenced at once.
				if (_scriptCode.IsEncrypted)
					_engine.GenerateDebugInfo = false;
				InternalSetScriptSrc(_scriptCode.Code);
			}
		}

		private string GetNamespaces() {
			VsaScriptingHostNamespacesNeededEventArgs e = new VsaScriptingHostNamespacesNeededEventArgs(this);
			OnGlobalNamespaceNeeded(this, e);

			StringBuilder importsCommands = new StringBuilder();
			foreach (string s in e.ImportsCollection) {
				importsCommands.AppendLine("import " + s + ";");
			}
			Version v = this.GetType().Assembly.GetName().Version;
			// This defines a conditional-compilation variable the script can test with @if. An
			// assembly version of 3.2 gives "@set @TitleEngineVersion = 3.2"; build and revision
			// are dropped.
			importsCommands.AppendFormat(@"@set @TitleEngineVersion = {0}.{1}", v.Major.ToString(), v.Minor.ToString());
			importsCommands.AppendLine();
			if (_isRuntime == false)
				importsCommands.AppendLine("@set @position(line = 1)");
			return importsCommands.ToString();
		}

		#endregion

		#region VSA Engine Methods

		/// <summary>
		/// Factory for creating the VSA engine.
		/// </summary>
		/// <param name="language">The language that the engine is targeting.</param>
		/// <returns>VSA Engine</returns>
		protected IJSVsaEngine CreateLanguageSpecificEngine(VsaScriptingLanguages language) {
			IJSVsaEngine engine = null;
			switch (language) {
				case VsaScriptingLanguages.JScript:
					engine = new Microsoft.JScript.Vsa.VsaEngine();
					break;
				default:
					throw new VsaScriptingLanguageNotSupportedException(language);
			}
			return engine;
		}

		/// <summary>
		/// Determines whether [contains engine item] [the specified item name].
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <returns>
		/// 	<c>true</c> if [contains engine item] [the specified item name]; otherwise, <c>false</c>.
		/// </returns>
		public bool ContainsEngineItem(string itemName) {
			//quick way to identify an item by its' name
			//this will iterate through all items currently in the script engine
			//to determine if an item already exists
			foreach (IJSVsaItem item in _engine.Items) {
				// Item names are matched case-insensitively, so "System.dll" and "system.dll"
				// count as the same item.
				if (string.Compare(item.Name, itemName, true) == 0)
					return true;
			}
			return false;
		}


		/// <summary>
		/// Looks up an item already in the engine.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <returns></returns>
		public IJSVsaItem LookupEngineItem(string itemName) {
			//quick way to identify an item by its' name
			//this will iterate through all items currently in the script engine
			//to determine if an item already exists
			foreach (IJSVsaItem item in _engine.Items) {
				if (string.Compare(item.Name, itemName, true) == 0)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Asserts that an item has not been created in the engine already.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		public virtual void AssertEngineItemUnique(string itemName) {
			if (ContainsEngineItem(itemName)) {
				IJSVsaItem item = LookupEngineItem(itemName);
				throw new VsaItemAlreadyExistsException(item, itemName);
			}
		}

		/// <summary>
		/// Creates the reference item.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="assemblyName">Name of the assembly.</param>
		/// <returns></returns>
		public virtual IJSVsaReferenceItem CreateReferenceItem(string itemName, string assemblyName) {
			AssertEngineItemUnique(itemName);
			IJSVsaReferenceItem refItem = (IJSVsaReferenceItem)_engine.Items.CreateItem(itemName, JSVsaItemType.Reference, JSVsaItemFlag.None);
			refItem.AssemblyName = assemblyName;
			return refItem;
		}

		/// <summary>
		/// Creates the global item.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="objectHandle">The instance.</param>
		/// <param name="isAnEventSource">if set to <c>true</c> [is an event source].</param>
        public virtual void CreateGlobalItem(string itemName, ObjectHandle objectHandle, bool isAnEventSource)
        {
            CreateGlobalItemInternal(itemName, isAnEventSource, objectHandle.Unwrap());
        }

		private void CreateGlobalItemInternal(string itemName, bool isAnEventSource, object instance) {
			AssertEngineItemUnique(itemName);
			IJSVsaGlobalItem globalItem = (IJSVsaGlobalItem)_engine.Items.CreateItem(itemName, JSVsaItemType.AppGlobal, JSVsaItemFlag.None);
			string fullName = instance.GetType().FullName;
			globalItem.TypeString = fullName;
			if (_language == VsaScriptingLanguages.VBScript)
				if (isAnEventSource)
					_codeItem.AddEventSource(itemName, fullName);
			_globalItemLookupTable.Add(itemName, instance);
			OnGlobalItemAdded(this, new GlogalItemEventArgs(this, globalItem, true));

		}

		/// <summary>
		/// Removes the global item.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="objectHandle">The instance.</param>
		public virtual void RemoveGlobalItem(string itemName, ObjectHandle objectHandle)
		{
			object instance = objectHandle.Unwrap();
			RemoveGlobalItemInternal(itemName, instance);
		}

		private void RemoveGlobalItemInternal(string itemName, object instance)
		{
			IJSVsaGlobalItem globalItem = LookupEngineItem(itemName) as IJSVsaGlobalItem;
			if (globalItem == null)
				return;

			if (_language == VsaScriptingLanguages.VBScript)
			{
				try
				{
					// Removal errors from the event source are ignored so the item is still
					// removed from the engine and the lookup table.
					_codeItem.RemoveEventSource(itemName);
				} catch { 
				}
			}
			// GlobalItemAdded is raised with false before the item is removed, so handlers can
			// still reach the item in the engine.
			OnGlobalItemAdded(this, new GlogalItemEventArgs(this, globalItem, false));
			_engine.Items.Remove(itemName);
			_globalItemLookupTable.Remove(itemName);
		}

		/// <summary>
		/// Renames the global item.
		/// </summary>
		/// <param name="oldName">The old name.</param>
		/// <param name="newName">The new name.</param>
		public void RenameGlobalItem(string oldName, string newName){
			if (string.IsNullOrEmpty(oldName) || oldName == newName)
				return;

			// Names are compared case-insensitively, so renaming "item" to "Item" throws here
			// because the item itself matches the new name.
			AssertEngineItemUnique(newName);
			IJSVsaItem item = LookupEngineItem(oldName);
			if (item == null)
				return;
			if (item != _codeItem){
				object instance = null;
				// A global item is renamed by removing it and creating it again under the new name
				// with the same instance. It is recreated with isAnEventSource false. Names
				// missing from the lookup table, such as reference items, are left unchanged.
				if (_globalItemLookupTable.ContainsKey(oldName)){
					instance = _globalItemLookupTable[oldName];
					RemoveGlobalItemInternal(oldName, instance);
					CreateGlobalItemInternal(newName, false, instance);
				}
			} else {
				// Renaming the code item also renames the engine and, when it carries the host
				// name, the host itself, which is why only this branch raises ItemRenamed.
				item.Name = newName;
				_engine.Name = newName;
				if (oldName == Name)
					_name = newName;
				OnItemRenamed(this, new ItemRenamedEventArgs(this, oldName, newName));
			}
		}

		private void OnItemRenamed(VsaScriptingHost vsaScriptingHost, ItemRenamedEventArgs e) {
			if (ItemRenamed!=null)
				ItemRenamed(vsaScriptingHost, e);
		}





		/// <summary>
		/// Creates the code item.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <returns></returns>
		protected virtual IJSVsaCodeItem CreateCodeItem(string itemName) {
			//create our code item (the item/class we will write code in and compile)
			AssertEngineItemUnique(itemName);

			IJSVsaCodeItem codeItem = null;
			// A JScript code item is created with no flags, while other languages get a Module
			// item.
			if (_language == VsaScriptingLanguages.JScript) {
				codeItem = (IJSVsaCodeItem)_engine.Items.CreateItem(itemName, JSVsaItemType.Code, JSVsaItemFlag.None);
			} else {
				codeItem = (IJSVsaCodeItem)_engine.Items.CreateItem(itemName, JSVsaItemType.Code, JSVsaItemFlag.Module);
			}
			return codeItem;
		}

		/// <summary>
		/// Creates the assembly references.
		/// </summary>
		/// <param name="assemblyNames">The assembly names.</param>
		public virtual void CreateAssemblyReferences(params string[] assemblyNames) {
			foreach (string name in assemblyNames) {
				// The item name is the assembly name itself, so referencing the same assembly
				// twice throws VsaItemAlreadyExistsException.
				IJSVsaReferenceItem item = CreateReferenceItem(name, name);
				item.AssemblyName = name;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// The language that the host is currently scripted with
		/// </summary>
		public VsaScriptingLanguages Language {
			get { return _language; }
		}
		/// <summary>
		/// The VSA VsaEngine the host is using to process script code
		/// </summary>
		public virtual IJSVsaEngine VsaEngine {
			get { return _engine; }
		}
		/// <summary>
		/// The VSA VsaSite the host is using to process script code
		/// </summary>
		public virtual IJSVsaSite VsaSite {
			get { return this; }
		}
		/// <summary>
		/// True if thet VSA Environment is compiled, False otherwise
		/// </summary>
		public bool IsCompiled {
			get { return VsaEngine.IsCompiled; }
		}
		/// <summary>
		/// True if thet VSA Environment is running, False otherwise
		/// </summary>
		public bool IsRunning {
			get { return VsaEngine.IsRunning; }
		}
		/// <summary>
		/// True if thet VSA Environment is dirty, False otherwise
		/// </summary>
		public bool IsDirty {
			get { return VsaEngine.IsDirty; }
		}
		#endregion

		#region Events
		/// <summary>
		/// Called when [assembly references needed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAssemblyReferencesNeeded(object sender, VsaScriptingHostEventArgs e) {
			// Every On* raiser below traces a handler's exception instead of throwing it, so one
			// failing subscriber cannot abort a compile, a reset or a dispose.
			try {
				// default assemblies
				CreateAssemblyReferences(DefaultAssemblyReferences);
				// add reference to current assembly
                CreateAssemblyReferences(Assembly.GetExecutingAssembly().Location);
				if (AssemblyReferencesNeeded != null)
					AssemblyReferencesNeeded(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [global namespace needed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostNamespacesNeededEventArgs"/> instance containing the event data.</param>
		protected virtual void OnGlobalNamespaceNeeded(object sender, VsaScriptingHostNamespacesNeededEventArgs e) {
			try {
				//default namespace
				e.ImportsCollection.AddRange(DefaultNamespaces);
				if (NamespacesNeeded != null)
					NamespacesNeeded(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [global items needed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnGlobalItemsNeeded(object sender, VsaScriptingHostEventArgs e) {
			try {
				//default global item _Host
				CreateGlobalItem("_scriptingHost", new ObjectHandle(this), false);
				if (GlobalItemsNeeded != null)
					GlobalItemsNeeded(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [global item added].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.GlogalItemEventArgs"/> instance containing the event data.</param>
		private void OnGlobalItemAdded(object sender, GlogalItemEventArgs e) {
			if (GlobalItemAdded != null)
				GlobalItemAdded(sender, e);
		}
		/// <summary>
		/// Called when [clean up].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnCleanUp(object sender, VsaScriptingHostEventArgs e) {
			try {
				if (CleanUp != null)
					CleanUp(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [compile].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnCompile(object sender, VsaScriptingHostEventArgs e) {
			try {
				if (CompileStartEvent != null)
					CompileStartEvent(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [compile end].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnCompileEnd(object sender, VsaScriptingHostEventArgs e) {
			try {
				if (CompileEndEvent != null)
					CompileEndEvent(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [dispose].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostEventArgs"/> instance containing the event data.</param>
		protected virtual void OnDispose(object sender, VsaScriptingHostEventArgs e) {
			try {
				if (DisposeEvent != null)
					DisposeEvent(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Called when [compiler error event].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PritaRo.Scripting.VsaScriptingHostCompileErrorEventEventArgs"/> instance containing the event data.</param>
		protected virtual void OnCompileErrorEvent(object sender, VsaScriptingHostCompileErrorEventEventArgs e) {
			try {
				if (CompileErrorEvent != null)
					CompileErrorEvent(sender, e);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
			}
		}
		#endregion
		#region IVsaScriptingHost Members

		/// <summary>
		/// Gets the event source instance.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="eventSourceName">Name of the event source.</param>
		/// <returns></returns>
		public object GetEventSourceInstance(string itemName, string eventSourceName) {
			// The match is made on eventSourceName alone, case-insensitively; itemName plays no
			// part.
			foreach (DictionaryEntry entry in _globalItemLookupTable) {
				if (string.Compare(entry.Key.ToString(), eventSourceName, true) == 0)
					return entry.Value;
			}
			return null;
		}

		/// <summary>
		/// Gets the global instance.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public object GetGlobalInstance(string name) {
			foreach (DictionaryEntry entry in _globalItemLookupTable) {
				if (string.Compare(entry.Key.ToString(), name, true) == 0)
					return entry.Value;
			}
			return null;
		}

		public void Notify(string notify, object info) {

		}
		/// <summary>
		/// Called on compile errors
		/// </summary>
		/// <param name="error">Object containig the error details</param>
		/// <returns></returns>
		/// <remarks>Occurrs when errors happen</remarks>
		public bool OnCompilerError(IJSVsaError error) {
			OnCompileErrorEvent(this, new VsaScriptingHostCompileErrorEventEventArgs(error));
			// Returning true asks the engine to keep reporting further errors instead of stopping
			// at this one.
			return true;
		}
		/// <summary>
		/// This method is called when the IJSVsaEngine instance is ready to serialize
		/// the state of the compiled script.
		/// </summary>
		/// <param name="pe">Portable executable file image</param>
		/// <param name="debugInfo">Debug information</param>
		public void GetCompiledState(out byte[] pe, out byte[] debugInfo) {
			_engine.SaveCompiledState(out pe, out debugInfo);
		}

		byte[] _compiledState;
		public byte[] CompiledState {
			get { return _compiledState; }
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing,
		/// or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					OnDispose(this, new VsaScriptingHostEventArgs(this));

					if (_engine != null) {
						// The debug directory is read before Close shuts the engine down, then
						// deleted recursively. A failed delete is ignored so Dispose still
						// completes.
						string path = _engine.GetOption("DebugDirectory") as string;
						this.Close();
						if (!string.IsNullOrEmpty(path)) {
							try {
								Directory.Delete(path, true);
							} catch {
							}
						}

					}

					// Every Init call adds a subscription, and this removes only one.
					AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Resets the engine if it is running.
		/// </summary>
		public void Reset() {
			if (_engine.IsRunning) {
				// CleanUp is raised before the reset so handlers can release script objects while
				// they still exist.
				OnCleanUp(this, new VsaScriptingHostEventArgs(this));
				_engine.Reset();
			}
		}
		#endregion


		[Serializable]
		internal class VsaCompilerFatalError : IJSVsaError {
			Exception _exception;
			public VsaCompilerFatalError(Exception ex) {
				_exception = ex;
			}
			#region IJSVsaError Members
			public string Description {
				get {
					string description = _exception.Message;

					if (String.IsNullOrEmpty(description)) {
						// When the exception has no message, the description falls back to the VSA
						// error code name, or to a fixed text for other exception types.
						description = _exception is JSVsaException ? ((JSVsaException)_exception).ErrorCode.ToString() : "VsaCompiler.UnknownError";
					}

					return description;
				}
			}
			public int EndColumn {
				get { return 1; }
			}
			public int Line {
				get { return 1; }
			}
			public string LineText {
				get { return "FATAL"; }
			}
			public int Number {
				get {
					// All of our exceptions contain error codes
					// Use the unknown error code for other types of exceptions
					return _exception is JSVsaException ? (int)((JSVsaException)_exception).ErrorCode : (int)JSVsaError.UnknownError;
				}
			}
			public int Severity {
				get {
					// Severity 0 marks the entry as an error rather than a warning.
					return 0;
				}
			}
			public IJSVsaItem SourceItem {
				get { return null; }
			}
			public string SourceMoniker {
				get { return String.Empty; }
			}
			public int StartColumn {
				get { return 1; }
			}
			#endregion
		}
		private ScriptCode _scriptCode;
		private static int namespaceCount = 0;
	}
}
