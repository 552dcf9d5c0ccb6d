// Stand-in for the JScript VSA engine (Microsoft.JScript.Vsa.VsaEngine). It does NOT run JScript:
// it keeps the items, options and state that the scripting host drives, and checks only what it
// can know from that state:
// - InitNew needs a root moniker and a site; before InitNew the engine refuses work
//   (EngineNotInitialized), and after Close it refuses it for good (EngineClosed);
// - item names are unique in any case (ItemNameInUse); Remove needs an existing name (ItemNotFound);
// - Compile while running throws EngineRunning; Compile with no code item reports an error through
//   the site's OnCompilerError and fails; otherwise it succeeds without reading the source;
// - the compiled state it saves is the code items' source text at the last compile (UTF-8), not an
//   image; there is no debug information;
// - Run needs a compiled engine (EngineNotCompiled) that is not running (EngineRunning); Reset stops
//   it; Close stops it, drops the items and closes the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine : IJSVsaEngine
    {
        readonly Dictionary<string, object> _options = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly VsaItems _items;
        bool _initialized;
        bool _closed;
        byte[] _compiledState;

        public VsaEngine()
        {
            _items = new VsaItems(this);
        }

        public string RootMoniker { get; set; }
        public IJSVsaSite Site { get; set; }
        public string RootNamespace { get; set; }
        public string Name { get; set; }
        public bool GenerateDebugInfo { get; set; }
        public bool IsCompiled { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsDirty { get; internal set; }

        public IJSVsaItems Items
        {
            get { return _items; }
        }

        public void InitNew()
        {
            if (_closed)
                throw new JSVsaException(JSVsaError.EngineClosed);
            if (string.IsNullOrEmpty(RootMoniker))
                throw new JSVsaException(JSVsaError.RootMonikerNotSet);
            if (Site == null)
                throw new JSVsaException(JSVsaError.SiteNotSet);
            _initialized = true;
        }

        internal void CheckReady()
        {
            if (_closed)
                throw new JSVsaException(JSVsaError.EngineClosed);
            if (!_initialized)
                throw new JSVsaException(JSVsaError.EngineNotInitialized);
        }

        public void SetOption(string name, object value)
        {
            CheckReady();
            _options[name] = value;
            IsDirty = true;
        }

        public object GetOption(string name)
        {
            object value;
            _options.TryGetValue(name, out value);
            return value;
        }

        public bool Compile()
        {
            CheckReady();
            if (IsRunning)
                throw new JSVsaException(JSVsaError.EngineRunning);
            IJSVsaCodeItem[] code = _items.OfType<IJSVsaCodeItem>().ToArray();
            IsCompiled = code.Length > 0;
            if (!IsCompiled)
            {
                Site.OnCompilerError(new VsaError("There is no code item to compile.", RootMoniker));
                return false;
            }
            _compiledState = Encoding.UTF8.GetBytes(string.Join("\n", code.Select(item => item.SourceText)));
            IsDirty = false;
            return true;
        }

        public void SaveCompiledState(out byte[] pe, out byte[] debugInfo)
        {
            CheckReady();
            if (!IsCompiled)
                throw new JSVsaException(JSVsaError.EngineNotCompiled);
            pe = _compiledState;
            debugInfo = null;
        }

        public void Run()
        {
            CheckReady();
            if (!IsCompiled)
                throw new JSVsaException(JSVsaError.EngineNotCompiled);
            if (IsRunning)
                throw new JSVsaException(JSVsaError.EngineRunning);
            IsRunning = true;
        }

        public void Reset()
        {
            CheckReady();
            IsRunning = false;
        }

        public void Close()
        {
            IsRunning = false;
            IsCompiled = false;
            _items.Clear();
            _closed = true;
        }
    }

    class VsaItems : IJSVsaItems
    {
        readonly VsaEngine _engine;
        readonly List<IJSVsaItem> _items = new List<IJSVsaItem>();

        internal VsaItems(VsaEngine engine)
        {
            _engine = engine;
        }

        public IJSVsaItem CreateItem(string name, JSVsaItemType itemType, JSVsaItemFlag itemFlag)
        {
            _engine.CheckReady();
            if (Find(name) != null)
                throw new JSVsaException(JSVsaError.ItemNameInUse);
            VsaItem item = itemType == JSVsaItemType.Code ? new VsaCodeItem()
                : itemType == JSVsaItemType.Reference ? (VsaItem)new VsaReferenceItem()
                : new VsaGlobalItem();
            item.Engine = _engine;
            item.Name = name;
            _items.Add(item);
            return item;
        }

        public void Remove(string name)
        {
            IJSVsaItem item = Find(name);
            if (item == null)
                throw new JSVsaException(JSVsaError.ItemNotFound);
            _items.Remove(item);
            _engine.IsDirty = true;
        }

        IJSVsaItem Find(string name)
        {
            return _items.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Clear()
        {
            _items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    class VsaItem : IJSVsaItem
    {
        string _name;
        internal VsaEngine Engine;

        public string Name
        {
            get { return _name; }
            set { _name = value; Engine.IsDirty = true; }
        }
    }

    class VsaReferenceItem : VsaItem, IJSVsaReferenceItem
    {
        public string AssemblyName { get; set; }
    }

    class VsaGlobalItem : VsaItem, IJSVsaGlobalItem
    {
        public string TypeString { get; set; }
    }

    class VsaCodeItem : VsaItem, IJSVsaCodeItem
    {
        readonly Dictionary<string, string> _eventSources = new Dictionary<string, string>();
        string _sourceText;

        public string SourceText
        {
            get { return _sourceText; }
            set { _sourceText = value; Engine.IsDirty = true; }
        }

        public void AddEventSource(string eventSourceName, string eventSourceType)
        {
            _eventSources.Add(eventSourceName, eventSourceType);
        }

        public void RemoveEventSource(string eventSourceName)
        {
            _eventSources.Remove(eventSourceName);
        }
    }

    [Serializable]
    class VsaError : IJSVsaError
    {
        internal VsaError(string description, string sourceMoniker)
        {
            Description = description;
            SourceMoniker = sourceMoniker;
        }

        public string Description { get; private set; }
        public string SourceMoniker { get; private set; }
        public int EndColumn { get { return 1; } }
        public int Line { get { return 1; } }
        public string LineText { get { return ""; } }
        public int Number { get { return (int)JSVsaError.ItemNotFound; } }
        public int Severity { get { return 0; } }
        public IJSVsaItem SourceItem { get { return null; } }
        public int StartColumn { get { return 1; } }
    }
}
