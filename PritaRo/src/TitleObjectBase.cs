/*
 * Defines an abstract title object that is itself its ordered collection of regions, with an
 * optional JScript script and XML reading and writing for both. The overridden collection methods
 * keep several things in step on every edit: the 1-based chief index, the cached name list and the
 * editing script host's global items. InitRegions initialises each region and subscribes to its
 * events; when a script is present it also starts the script in a separate application domain,
 * reads the script's properties and loads its task, and UninitRegions undoes all of this in
 * reverse. Task files are first checked by CheckTaskNode and then applied by
 * DeserializeProperties, while Deserialize and Serialize carry the whole object, including the
 * script node and its certificates. The runtime callbacks such as OnStart, OnStop and OnGetTask
 * forward to the script wrapper only while the separate host reports it is running; otherwise they
 * return neutral defaults with handled set to false.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;
using PritaRo.Scripting;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using LogotypeLib;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using SLTitleSecurity;
using System.Reflection;
using System.Security;
using System.Security.Policy;
using System.Diagnostics;
using PritaRo.TitleProperties;
using Microsoft.JScript.Vsa;

namespace PritaRo
{
    /// <summary>
    /// Items returns this object, so every collection override below runs for edits made through
    /// Items as well. The class is IDisposable, and its finalizer calls Dispose(false).
    /// </summary>
    public abstract class TitleObjectBase : TitleRegionsCollection, IDisposable
    {
        /// <summary>
        /// These are unit conversions for the time arguments of the callbacks. UNITS counts 100-ns
        /// ticks per second and UNITSMS counts ticks per millisecond, so 2.5 s is 25,000,000 units,
        /// or 2,500 ms times 10000.
        /// </summary>
        public const Double NANOSECONDS = 1E+9; // время в нс
        public const Double UNITS = 1E+7; // время в единицах по 100нс
        public const Double UNITSMS = 10000; // время в единицах по 1 мс
        /// <summary>
        /// Chief indexes are 1-based, so 0 can never name a region. Item i is the chief exactly
        /// when ChiefElementIndex equals i + 1.
        /// </summary>
        public const int NoChiefConst = 0; // если 0 - кадр определяется максимумом по всем элементам, иначе - значенем элемента

        /// <summary>
        /// Serialize writes the with-script root when ScriptPresent is true and the plain root
        /// otherwise. Every reader below accepts either name as the start of an object.
        /// </summary>
        public const string strRootNode = "Regions";
        public const string strRootWithScriptNode = "RegionsWithScript";
        /// <summary>
        /// Deserialize compares this attribute with the number of region elements it actually
        /// reads. DeserializeProperties instead compares it with the current Items.Count.
        /// </summary>
        public const string strCountXMLAttr = "count";
        public const string strSizeXMLAttr= "size";
        public const string strNameXMLAttr = "name";
        public const string strZOrderBaseXMLAttr = "ZOrderBase";
        public const string strVisibleXMLAttr = "visible";
        public const string strChiefElementXMLAttr = "chief";
        public const string strScriptXMLNode = "script";
        /// <summary>
        /// DeserializeScript reads filebased=true as encrypted content whenever the encrypted
        /// attribute is missing or false.
        /// </summary>
        public const string strFileBasedScriptXMLAttr = "filebased";
        public const string strEncryptedScriptXMLAttr = "encrypted";
        public const string strScriptLanguageXMLAttr = "language";
        public const string strScriptTaskXMLAttr = "task";
        public const string strScriptTaskMaskXMLAttr = "taskmask";

        public const string strScriptEnabledXMLAttr = "enabled";
        public const string strScriptReadOnlyXMLAttr = "readonly";

        /// <summary>
        /// E_FAIL is the generic COM failure HRESULT. CheckTaskNode turns every region error into
        /// E_FAIL unless the error is E_INVALID_DATA or 1, which both become 1.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_INVALID_DATA = unchecked((int)0x80042000);

        protected static int ObjectCount = 0;

        private TitleProjectBase _parent; // родительский объект - игра - project
        public TitleProjectBase ParentBase { get { return _parent; } }

        /// <summary>
        /// This flag is set after any Dispose call, even one whose cleanup threw. Deserialize
        /// clears it again, so a disposed object can be loaded anew.
        /// </summary>
        protected bool disposed = false; // деструктор отработал

        /// <summary>
        /// This field backs ChiefElementIndex. Clear writes it directly and so skips the setter's
        /// range check and the IsChief refresh.
        /// </summary>
        private int _chiefElement = NoChiefConst; //По какому таймингу мерять кадры

        /// <summary>
        /// The mask comes either from the script node's taskmask attribute or from the running
        /// script's OnTaskMask answer. SaveScript writes it back out as taskmask.
        /// </summary>
        protected string _scriptTaskMask = null;

        /// <summary>
        /// rowStatus reports this field, and it starts as rtsUnknown.
        /// </summary>
        private MELVETRORunTimeStatus _status = MELVETRORunTimeStatus.rtsUnknown;
        private bool _visible = true;

        /// <summary>
        /// Subclasses build one region from a reader positioned on a region element. Deserialize
        /// adds the result to Items and catches SLExceptionCreateRegion, so the user can choose to
        /// skip a region that fails.
        /// </summary>
        protected abstract TitleRegionBase DeserializeRegion(XmlTextReader reader);

        /// <summary>
        /// The parent must not be null. The default name is checked against the parent's other
        /// objects through IsUniqueObjectName, and the real z-order base starts at the parent's
        /// LastZOrderBase. No script host exists yet, so the name is not validated as a script
        /// name: a taken "TitleObject" becomes "TitleObject_0".
        /// </summary>
        public TitleObjectBase(TitleProjectBase parent)
        {
            _parent = parent;
            _name = GetUniqueName("TitleObject");
            _ZOrderBaseReal = _parent.LastZOrderBase;
        }

        /// <summary>
        /// This is the public disposal entry, and it runs the managed cleanup through
        /// Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The managed cleanup runs only on the first call and only with disposing true. It removes
        /// both script hosts and the script domain, empties the collection, disposes the log and
        /// drops the parent. Any exception is swallowed and disposed is still set afterwards, so a
        /// failed cleanup is never retried.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        ScriptDispose();
                        Items.Clear();
                        this.TitleLog.Dispose();
                        _parent = null;
                    }
                }
            }
            catch { }
            disposed = true;
        }

        /// <summary>
        /// The finalizer passes false, so it only sets the flag and touches no managed members.
        /// </summary>
        ~TitleObjectBase()
        {
            Dispose(false);
        }

        public MELVETRORunTimeStatus rowStatus
        {
            get { return _status; }
        }

        public Size GridSize
        {
            get { return ParentBase.GridSize; }
        }

        [Browsable(false)]
        public virtual Size ScreenSize
        {
            get { return ParentBase.ScreenSize; }
        }

        [Browsable(false)]
        public int DX
        {
            get { return ScreenSize.Width; }
        }

        [Browsable(false)]
        public int DY
        {
            get { return ScreenSize.Height; }
        }

        [Browsable(false)]
        public virtual bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// This is the 1-based index of the chief region, with 0 meaning none. The setter accepts 0
        /// through Items.Count and throws outside that range. It then sets IsChief on the one
        /// matching item and clears it on all the others. For example, with 3 items, value 2 flags
        /// Items[1] and clears Items[0] and Items[2]. The collection overrides re-assign this
        /// property after each edit to refresh the flags.
        /// </summary>
        [Browsable(false)]
        public virtual int ChiefElementIndex
        {
            get
            {
                return _chiefElement;
            }
            set
            {
                if (value < 0 || value > Items.Count)
                {
                    throw new SLArgumentOutOfRangeException(this.TitleLog, Name, value, "Invalid range of chief element.");
                }
                _chiefElement = value;
                // This converts the index to a 0-based position. For value 0 the position is -1,
                // which matches no item, so every flag is cleared.
                int chiefIndex = ChiefElementIndex - 1;
                for (int i = 0; i < Items.Count; i++)
                {
                    // A failing IsChief setter on one item does not stop the remaining items from
                    // being updated.
                    try
                    {
                        Items[i].IsChief = i == chiefIndex;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// This is true only for an index in 1..Items.Count. Callers check it before reading
        /// Items[ChiefElementIndex - 1], as GetChiefRegionForTask and GetTaskFilter do.
        /// </summary>
        public bool ChiefPresent
        {
            get
            {
                return ChiefElementIndex > 0 && !(ChiefElementIndex > Items.Count);
            }
        }

        #region Script

        #region Script Fields
        /// <summary>
        /// Two hosts exist. _scriptHost lives in this domain and serves editing and global items,
        /// and ScriptPresent tests it. _scriptHostSeparate is the host that actually executes,
        /// created in ScriptDomain during InitRegions, and IsScriptRunning tests it.
        /// </summary>
        private IJSVsaScriptingHost _scriptHost;
        private IJSVsaScriptingHost _scriptHostSeparate;
        private ScriptCode _scriptCode;
        private TitleObjectWrapper _scriptWrapper;

        protected readonly string ScriptProtocol = "Com.BelnoTia";
        protected readonly string ScriptRootNameSpace = "SLTitleScripting";
        #endregion
        #region script properties
        private ScriptPropertyBag _scriptPropertyBag = new ScriptPropertyBag();
        private ScriptCodeInfo _scriptCodeInfo = new ScriptCodeInfo();

        /// <summary>
        /// OnNeedBackGroundNotify sets this flag when any region's notifier asks for notifications.
        /// It is only ever OR-ed in, so once true it stays true for the object's life. It decides
        /// whether OnBackGroundNotify passes the information on to the regions.
        /// </summary>
        protected bool _needNotifyFromElements = false;

        /// <summary>
        /// Names fills this cache lazily. ResetNames clears it on every collection edit and on
        /// Clear.
        /// </summary>
        private string[] _names;
        /// <summary>
        /// Several paths write the script's task path: DeserializeScript from the task attribute,
        /// OnGetTask and OnLoadTask depending on the script's answer, and the ScriptTask setter.
        /// InitRegions loads it automatically when it is not empty.
        /// </summary>
        private string _scriptTask = null;

        /// <summary>
        /// Any exception while querying the host reads as not running. Every script callback in
        /// this class depends on this check.
        /// </summary>
        public bool IsScriptRunning
        {
            get
            {
                try
                {
                    return ScriptHostSeparate != null && ScriptHostSeparate.IsRunning;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// This reflects only the editing host, not the running one. Setting it to true calls
        /// SetupScripting with the current ScriptCode, which creates a host only for JScript code
        /// and only when no host exists. Setting it to false removes both hosts and the script
        /// domain.
        /// </summary>
        public virtual bool ScriptPresent
        {
            get
            {
                return _scriptHost != null;
            }
            set
            {
                if (value)
                {
                    SetupScripting(ScriptCode);
                    return;
                }
                ScriptDispose();
            }
        }

        public bool IsEncryptedScript
        {
            get
            {
                // With no code at all, this reports false.
                return ScriptCode != null && ScriptCode.IsEncrypted;
            }
            set
            {
                ScriptCode.IsEncrypted = value;
            }
        }

        /// <summary>
        /// The getter never reports true for encrypted code, whatever the project setting says. The
        /// setter only changes an existing editing host and stores nothing, so the getter keeps
        /// following the project setting.
        /// </summary>
        public virtual bool DebugScript
        {
            get
            {
                return !IsEncryptedScript && ParentBase.DebugScript;
            }
            set
            {
                if (_scriptHost != null)
                {
                    _scriptHost.GenerateDebugInfo = value;
                }
            }
        }

        public IJSVsaScriptingHost ScriptHost
        {
            get { return _scriptHost; }
            set { _scriptHost = value; }
        }

        public IJSVsaScriptingHost ScriptHostSeparate
        {
            get { return _scriptHostSeparate; }
            set { _scriptHostSeparate = value; }
        }

        /// <summary>
        /// This domain holds the running host. CreateScriptHost(true) creates it, and
        /// ScriptSeparateDispose unloads it, as does the failure path of CreateScriptHost.
        /// </summary>
        AppDomain ScriptDomain { get; set; }

        public ScriptCode ScriptCode
        {
            get { return _scriptCode; }
            // The new code is also handed to the editing host when one exists, so the editing host
            // compiles the same code that is stored here.
            set
            {
                _scriptCode = value;
                if (_scriptHost != null)
                {
                    _scriptHost.ScriptCode = ScriptCode;
                }
            }
        }

        public ScriptPropertyBag ScriptPropertyBag { get { return _scriptPropertyBag; } }
        public ScriptCodeInfo ScriptCodeInfo { get { return _scriptCodeInfo; } set { _scriptCodeInfo = value; } }

        /// <summary>
        /// This behaves like SetupScripting, except that a failure is shown to the user rather than
        /// thrown.
        /// </summary>
        public void CreateScript(ScriptCode code)
        {
            try
            {
                SetupScripting(code);
            }
            catch (System.Exception ex)
            {
                Error.Show(ex, "Create Script");
                // создание скрипта произошла ошибка - не чего
            }
        }

        /// <summary>
        /// Null code or the language None removes any existing scripting. Otherwise a host is built
        /// only when none exists and the language is JScript; other languages are ignored without
        /// error.
        /// </summary>
        protected void SetupScripting(ScriptCode code)
        {
            if (code == null || code.Language == VsaScriptingLanguages.None)
            {
                if (_scriptHost != null)
                {
                    ScriptDispose();
                }
            }
            // здесь можно редактировать код
            if (_scriptHost != null || code == null || code.Language != VsaScriptingLanguages.JScript)
            {
                return;
            }
            // The code is stored first because CreateScriptHost reads ScriptCode for the language
            // and the source.
            ScriptCode = code;

            // The name is made script-valid and unique before the host exists, because the host
            // takes Name as its item name and as part of its code base. The field is written
            // directly, skipping OnRename, since there is no host yet to rename in.
            _name = GetUniqueName(_name, true);

            _scriptHost = CreateScriptHost();

        }
        /// <summary>
        /// This is a hook for subclasses to show the script editor. CreateScriptHost calls it only
        /// for unencrypted code.
        /// </summary>
        public virtual void CreateScriptIde(IJSVsaScriptingHost ScriptHost)
        {
            // переопределяющий объект отображет скрипт - для возможности отображения
        }

        /// <summary>
        /// The running host is torn down first. The wrapper handlers are then unhooked from the
        /// editing host, and that host is disposed. Host errors are swallowed, while the property
        /// list is cleared and the reference dropped regardless.
        /// </summary>
        private void ScriptDispose()
        {
            ScriptSeparateDispose();

            if (_scriptHost != null)
            {
                try
                {
                    _scriptHost.AssemblyReferencesNeeded -= ScriptWrapper.host_AssemblyReferencesNeeded;
                    _scriptHost.CompileErrorEvent -= ScriptWrapper.host_CompileErrorEvent;
                    _scriptHost.CompileStartEvent -= ScriptWrapper.host_CompileStartEvent;
                    _scriptHost.CompileEndEvent -= ScriptWrapper.host_CompileEndEvent;
                    _scriptHost.GlobalItemsNeeded -= ScriptWrapper.host_GlobalItemsNeeded;
                    _scriptHost.Dispose();
                }
                catch { }
            }
            _scriptPropertyBag.Properties.Clear();
            _scriptHost = null;
        }

        /// <summary>
        /// This may be called when nothing is running, since every step checks for null. The
        /// property bag's handlers are removed first, so the bag stops forwarding to a script that
        /// is going away. The host is then unhooked and disposed, and finally its domain is
        /// unloaded, with each step's errors ignored.
        /// </summary>
        private void ScriptSeparateDispose()
        {
            _scriptPropertyBag.SetValue -= ScriptPropertyBag_SetValue;
            _scriptPropertyBag.GetValue -= ScriptPropertyBag_GetValue;
            if (ScriptHostSeparate != null)
            {
                try
                {
                    ScriptHostSeparate.AssemblyReferencesNeeded -= ScriptWrapper.host_AssemblyReferencesNeeded;
                    ScriptHostSeparate.CompileErrorEvent -= ScriptWrapper.host_CompileErrorEvent;
                    ScriptHostSeparate.CompileStartEvent -= ScriptWrapper.host_CompileStartEvent;
                    ScriptHostSeparate.CompileEndEvent -= ScriptWrapper.host_CompileEndEvent;
                    ScriptHostSeparate.GlobalItemsNeeded -= ScriptWrapper.host_GlobalItemsNeeded;
                    ScriptHostSeparate.Dispose();
                }
                catch { }
            }
            ScriptHostSeparate = null;
            if (ScriptDomain != null)
            {
                try
                {
                    ScriptDomain.AssemblyResolve -= ScriptDomain_AssemblyResolve;
                    // выгружаем домен
                    AppDomain.Unload(ScriptDomain);
                }
                catch { }
            }
            ScriptDomain = null;
        }

        /// <summary>
        /// The editing host is built on a thread-pool thread through the delegate's BeginInvoke.
        /// EndInvoke makes the caller wait and rethrows any exception from the builder here.
        /// </summary>
        private IJSVsaScriptingHost CreateScriptHost()
        {
            IJSVsaScriptingHost scriptHost = null;
            SimpleHandler h = () =>
            {
                scriptHost = CreateScriptHost(false);
            };
            IAsyncResult asyncResult = h.BeginInvoke(null, null);
            h.EndInvoke(asyncResult);

            // Encrypted code never reaches the editor hook.
            if (!ScriptCode.IsEncrypted)
            {
                CreateScriptIde(scriptHost);
            }
            return scriptHost;
        }

        private IJSVsaScriptingHost CreateScriptHost(bool separate)
        {

            IJSVsaScriptingHost host = null;
            try
            {
                string strItemName = Name;
                string codeBase = String.Format("{0}://{1}/{2}", ScriptProtocol, ParentBase.Name, strItemName);
                if (separate)
                {
                    AppDomainSetup ads = new AppDomainSetup();
   
                    // The new domain's base directory is this assembly's folder, so loads inside
                    // the domain search the folder that holds this file.
                    ads.ApplicationBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    ads.ApplicationName = ScriptRootNameSpace;
                    ads.LoaderOptimization = LoaderOptimization.MultiDomain;
                    // The domain starts from the current domain's evidence. Only when that
                    // evidence is empty are the MyComputer zone and a file URL of this assembly
                    // added.
                    Evidence evidence = new Evidence(AppDomain.CurrentDomain.Evidence);
                    if (evidence.Count == 0)
                    {
                        // выдаем максимальные права
                        Zone myZone = new Zone(SecurityZone.MyComputer);

                        evidence.AddHost(myZone);
                        string path = Assembly.GetExecutingAssembly().Location;
                        path = path.Replace('\\', '/');
                        path = "file:///" + path;
                        evidence.AddHost(new Url(path));
                    }

                    ScriptDomain = System.AppDomain.CreateDomain(
                        strItemName,
                        evidence,
                        ads);

                    ScriptDomain.AssemblyResolve += new ResolveEventHandler(ScriptDomain_AssemblyResolve);

                    // The host type is created inside ScriptDomain from this same assembly file.
                    // Init then supplies what the editing host receives through its constructor.
                    ObjectHandle oh = ScriptDomain.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, "PritaRo.Scripting.VsaScriptingHost");
                    host = (IJSVsaScriptingHost)oh.Unwrap();
                    // The running host gets the DebugScript setting. The editing host below is
                    // always built with debugging off.
                    host.Init(ScriptCode.Language, strItemName, codeBase, ScriptRootNameSpace, DebugScript);
                    // Only the running host is wired to the property bag, so property reads and
                    // writes reach a script only while it executes.
                    _scriptPropertyBag.SetValue += ScriptPropertyBag_SetValue;

                    _scriptPropertyBag.GetValue += ScriptPropertyBag_GetValue;
                }
                else
                {
                    host = new VsaScriptingHost(
                        ScriptCode.Language,
                        strItemName,
                        codeBase,
                        ScriptRootNameSpace,
                        false);
                }
                // Both kinds of host report to the same five wrapper handlers. ScriptDispose,
                // ScriptSeparateDispose and the catch block below each remove exactly this set.
                host.AssemblyReferencesNeeded += new ScriptingHostEventHandler(ScriptWrapper.host_AssemblyReferencesNeeded);
                host.CompileErrorEvent += new ScriptingHostCompileErrorEventEventHandler(ScriptWrapper.host_CompileErrorEvent);
                host.CompileStartEvent += new ScriptingHostEventHandler(ScriptWrapper.host_CompileStartEvent);
                host.CompileEndEvent += new ScriptingHostEventHandler(ScriptWrapper.host_CompileEndEvent);
                host.GlobalItemsNeeded += new ScriptingHostEventHandler(ScriptWrapper.host_GlobalItemsNeeded);

                host.ScriptCode = ScriptCode;
            }
            catch
            {
                if (host != null)
                {
                    host.AssemblyReferencesNeeded -= ScriptWrapper.host_AssemblyReferencesNeeded;
                    host.CompileErrorEvent -= ScriptWrapper.host_CompileErrorEvent;
                    host.CompileStartEvent -= ScriptWrapper.host_CompileStartEvent;
                    host.CompileEndEvent -= ScriptWrapper.host_CompileEndEvent;
                    host.GlobalItemsNeeded -= ScriptWrapper.host_GlobalItemsNeeded;
                    host.Dispose();
                }
                host = null;

                if (ScriptDomain != null)
                {
                    ScriptDomain.AssemblyResolve -= ScriptDomain_AssemblyResolve;
                    // выгружаем домен
                    AppDomain.Unload(ScriptDomain);
                    ScriptDomain = null;
                }
                // The bare throw keeps the original stack, and the caller sees the creation error
                // after the hooks, host and domain have been undone.
                throw;
            }
            return host;
        }

        /// <summary>
        /// The property grid triggers this when it reads a script property. If the script does not
        /// report the read as handled, e.Value keeps the bag's own value.
        /// </summary>
        private void ScriptPropertyBag_GetValue(object sender, ExtendedInterface.Windows.Forms.PropertySpecEventArgs e)
        {
            bool bHandled = false;

            if (IsScriptRunning)
            {
                // Only a value the script reports as handled replaces the bag's value. Enum
                // properties arrive as their Int32 index and are wrapped for the property grid.
                object ret = ScriptWrapper.OnGetPropertyValue(e.Property.Name, out bHandled);
                if (bHandled)
                {
                    // InitializeScriptProperty adds only ScriptPropertySpec entries to the bag.
                    ScriptPropertyBag.ScriptPropertySpec propertySpec = e.Property as ScriptPropertyBag.ScriptPropertySpec;
                    if (propertySpec.Info.type == ScriptPropertyKnownTypes.eEnum)
                    {
                        e.Value = new ScriptPropertyBag.ScriptTitleEnum((Int32)ret, propertySpec);
                    }
                    else
                    {
                        e.Value = ret;
                    }
                }
            }
        }

        /// <summary>
        /// This forwards a grid edit to the script only while it runs. When no script runs, the
        /// handler does nothing.
        /// </summary>
        private void ScriptPropertyBag_SetValue(object sender, ExtendedInterface.Windows.Forms.PropertySpecEventArgs e)
        {
            if (IsScriptRunning)
            {
                ScriptPropertyBag.ScriptPropertySpec propertySpec = e.Property as ScriptPropertyBag.ScriptPropertySpec;
                // The reverse of GetValue: enum values are unwrapped to their index before they
                // reach the script.
                if (propertySpec.Info.type == ScriptPropertyKnownTypes.eEnum)
                {
                    ScriptWrapper.OnSetPropertyValue(e.Property.Name, ((ScriptPropertyBag.ScriptTitleEnum)e.Value).Value);
                }
                else
                {
                    ScriptWrapper.OnSetPropertyValue(e.Property.Name, e.Value);
                }
            }
        }
        /// <summary>
        /// Returning null means this handler does not resolve the assembly. It is static: the
        /// script's domain holds it, and this object cannot be passed there.
        /// </summary>
        private static Assembly ScriptDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }

        /// <summary>
        /// The work runs on a thread-pool thread, and EndInvoke blocks until it ends and rethrows
        /// any failure. When Execute returns false, that becomes a JSVsaException. On any failure
        /// the host and domain are removed before the exception reaches InitRegions.
        /// </summary>
        private void ScriptCreateSeparateDomainAndRun()
        {
            SimpleHandler h = () =>
            {
                // A repeated Init replaces the running script: its host and domain go first.
                ScriptSeparateDispose();
                ScriptHostSeparate = CreateScriptHost(true);

                try
                {
                    if (!ScriptHostSeparate.Execute())
                    {
                        throw new JSVsaException(JSVsaError.UnknownError);
                    }
                }
                catch
                {
                    ScriptTerminate();
                    throw;
                }
            };
            IAsyncResult asyncResult = h.BeginInvoke(null, null);
            h.EndInvoke(asyncResult);
        }
        /// <summary>
        /// This is the same teardown as ScriptSeparateDispose. UninitRegions and the run failure
        /// use it to stop a running script.
        /// </summary>
        private void ScriptTerminate()
        {
            ScriptSeparateDispose();
        }


        /// <summary>
        /// This parameterless delegate exists only for the BeginInvoke and EndInvoke pairs in the
        /// two host builders.
        /// </summary>
        private delegate void SimpleHandler();

        #endregion

        #region Wrapper

        /// <summary>
        /// The wrapper is created on first access and then kept. Every += and -= of its handlers
        /// binds to this one instance, so removals match the earlier additions.
        /// </summary>
        public TitleObjectWrapper ScriptWrapper
        {
            get
            {
                if (_scriptWrapper == null)
                {
                    _scriptWrapper = new TitleObjectWrapper(this);
                }
                return _scriptWrapper;
            }
        }

        /// <summary>
        /// host_CompileStartEvent resets this count to 0, and host_CompileErrorEvent adds one per
        /// error. After a compile with three errors it therefore holds 3.
        /// </summary>
        public long ScriptCompileErrorCount { get; set; }

        /// <summary>
        /// Сообщает о наличии ошибки при компилироваии
        /// </summary>
        internal void host_CompileErrorEvent(object sender, VsaScriptingHostCompileErrorEventEventArgs e)
        {
            ScriptCompileErrorCount++;
        }

        internal void host_CompileEndEvent(object sender, VsaScriptingHostEventArgs e)
        {
        }

        internal void host_CompileStartEvent(object sender, VsaScriptingHostEventArgs e)
        {
            ScriptCompileErrorCount = 0;
        }



        /// <summary>
        /// Each access returns a new view that reads Items live and copies nothing.
        /// </summary>
        public TitleElementsCollection TitleElements { get { return new TitleElementsCollection(this); } }

        #endregion

        #region script event

        /// <summary>
        /// The handled flag is ignored here. Unload is sent to the script only while it runs.
        /// </summary>
        public virtual void OnUnload()
        {
            bool bHandled = false;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnUnload(ref bHandled);
            }
        }

        /// <summary>
        /// получение интересуют ли объект информации о ходе передачи задачи на ТВ - о режиме сохранения.
        /// если таких объектов нет - то информация в onSaveTaskInfo передаваться не будет
        /// </summary>
        /// <returns>true - если объекту или его элементам нужна информация</returns>
        /// 
        public virtual bool OnNeedBackGroundNotify()
        {
            // The script's answer counts only if the script both handled the call and returned
            // true. Every region's notifier is still asked, even after the script has said yes,
            // and any non-zero NeedFDOnAirNotify result sets the lasting flag.
            bool bHandled = false;
            bool bRet = false;

            if (IsScriptRunning)
            {
                bRet = ScriptWrapper.OnNeedBackGroundNotify(ref bHandled);
                bRet = (bRet) && (bHandled);
            }

            foreach (TitleRegionBase item in Items)
            {
                ISLTMTitleFDOnAirNotify notifyObject = item.IFDOnAirNotify;
                if (notifyObject != null)
                {
                    _needNotifyFromElements |= !(notifyObject.NeedFDOnAirNotify() == 0);
                }
            }
            return bRet || _needNotifyFromElements;
        }

        /// <summary>
        /// вывод информации о ходе работы сторожа с приложения на ТВ.
        /// <br>Информация поступает только если профайл вызывал методы NeedFDOnAirNotify и запрос возвратил true </br>
        /// </summary>
        /// <param name="info">информация о прогрессе в заисимости от проекта</param>
        /// 
        public virtual void OnBackGroundNotify(string info)
        {
            // информация уже структурирована внешним объектом, здесь уже идет перекодирования пришедшей информации
            // во внутренние структуры

            if (IsScriptRunning)
            {
                ScriptWrapper.OnBackGroundNotify(info);
            }

            // Regions receive the information only after some earlier OnNeedBackGroundNotify found
            // one that asked. Then every region that has a notifier gets it, not only the regions
            // that asked.
            if (_needNotifyFromElements)
            {
                foreach (TitleRegionBase item in Items)
                {
                    ISLTMTitleFDOnAirNotify notifyObject = item.IFDOnAirNotify;
                    if (notifyObject != null)
                    {
                        notifyObject.OnFDOnAirNotify(info);
                    }
                }
            }
        }

        /// <summary>
        /// однократный запрос модуля о состоянии сцены - перед запуском работы программы на эфире
        /// до вызова start. Если режим сцены не равен недоступен, то модуль переходит в состояние ожидания
        /// и ждет дальнейших указаний. Однократна могут возвращать недоступен и в этом случае начинают работать
        /// с сотоянием готов к работе.
        /// </summary>
        /// <returns>Если один модуль, их которых состоит профайл, вернул не недоступен, то запуск  приложения отменяется</returns>
        public virtual MELVETRORunTimeStatus OnGetStatus(out bool handled)
        {
            // Without a running script the status is rtsUnknown and handled stays false.
            handled = false;

            if (IsScriptRunning)
            {
                return ScriptWrapper.OnStatus(ref handled);
            }
            return MELVETRORunTimeStatus.rtsUnknown;
        }

        /// <summary>
        /// однократное сообщение модулям о том, что произошел и старт работы.
        /// tStart и tDuration идет в единицах по 100нс
        /// </summary>
        /// <param name="tStart">время начала работы рода работ - время с начала</param>
        /// <param name="tDuration">время работы рода работ - длительность работы.</param>
        /// <param name="handled">определяет - обработана центральный слоем заменой реализации модуля. Если true - далее объект бы не вызывался,</param>
        /// 
        public virtual void OnStart(double tStart, double tDuration, out bool handled)
        {
            // Times come in 100-ns units, so a 2 s start is 2 × UNITS = 20,000,000. Without a
            // running script, handled stays false.
            handled = false;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnStart(tStart, tDuration, ref handled);
            }
        }

        /// <summary>
        /// однократное сообщение модулям о то, что передача остановлена. режим работы - остановлен.
        /// при дальнейшей работе в эфире операция start переводит работу модуля в режим запущен.
        /// tStart - время остановки
        /// tDuration - длительность с начала до конца редактирования.
        /// <param name="tStart">время остановки передачи - время с начала</param>
        /// <param name="tDuration">время работы рода работ - длительность работы.</param>
        /// <param name="handled">определяет - обработана центральный слоем заменой реализации модуля. Если true - далее объект бы не вызывался,</param>  
        /// </summary>
        public virtual void OnStop([In]double tStart, [In] double tDuration, out bool handled)
        {
            handled = false;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnStop(tStart, tDuration, ref handled);
            }
        }

        /// <summary>
        /// однократное сообщение модулям о то, что передача аварийно остановлена. режим работы - готов к работе.
        /// Current edit time устанавливается в 0. Положение и видимость объектов - как было при выходе на тв.
        /// tDuration - длительность передачи
        /// <param name="tDuration">время работы рода работ - длительность работы.</param>
        /// <param name="handled">определяет - обработана центральный слоем заменой реализации модуля. Если true - далее объект бы не вызывался,</param>   
        /// </summary>
        public virtual void OnAbort([In]double tDuration, out bool handled)
        {
            handled = false;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnAbort(tDuration, ref handled);
            }
        }

        /// <summary>
        /// запрос о возможных задачах: маска в стиле GetOpenFileName
        /// </summary>
        /// <returns>маска в стиле GetOpenFileName</returns>
        public virtual string OnGetTaskFileMask(out bool handled)
        {
            // This needs the editing host. A running script's answer overwrites the stored mask
            // even when the script does not handle the call. The result counts as handled if the
            // script handled it or if any non-null mask is stored, such as one read from the
            // taskmask attribute, and a null mask is then returned as empty.
            handled = false;

            if (ScriptPresent)
            {
                if (IsScriptRunning)
                {
                    _scriptTaskMask = ScriptWrapper.OnTaskMask(ref handled);
                }
                if (handled || _scriptTaskMask != null)
                {
                    _scriptTaskMask = (_scriptTaskMask == null) ? String.Empty : _scriptTaskMask;
                    handled = true;
                    return _scriptTaskMask;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// по запросу от центрального слоя, что необходимо загрузить файл.
        /// модуль обязан загружать целиком изображение - дорисовывать и изменять.
        /// </summary>
        /// <param name="task">путь к файлу, который следует загрузить.</param>
        public virtual void OnLoadTask(string task, out bool handled)
        {
            // When a running script declines, the stored script task is cleared, so it no longer
            // claims the call. A stored task with no running script still counts as handled.
            // Handled true guarantees _scriptTask is not null, but the new task path itself is
            // stored only by the ScriptTask setter.
            handled = false;
            if (ScriptPresent)
            {
                if (IsScriptRunning)
                {
                    ScriptWrapper.OnLoadTask(task, ref handled);
                    if (!handled)
                    {
                        _scriptTask = null;
                    }
                }
                if (handled || _scriptTask != null)
                {
                    if (_scriptTask == null)
                    {
                        _scriptTask = String.Empty;
                    }
                    handled = true;
                }
            }
        }


        /// <summary>
        /// запрос на сохранение текущей задачи. objects - содержит перечень объектов, которые должны быть сохранены. Старый файл закрывается,
        /// если он существовал. Сначала вызывается запрос о получения задачи, которая имеет текущее состояние всех объектов -
        /// возможно преобразованное под контролем скрипта
        /// </summary>
        /// <returns>имя файла для сохранения в соответствии с маской без предоставления пользователю</returns>
        public virtual string OnGetTask(out bool handled)
        {
            // This has the same rules as OnLoadTask: a script that declines clears the stored
            // task, and a stored task alone with no running script is returned as handled.
            // Unhandled calls return an empty string.
            handled = false;

            if (ScriptPresent)
            {
                if (IsScriptRunning)
                {
                    _scriptTask = ScriptWrapper.OnGetTask(ref handled);
                    if (!handled)
                    {
                        _scriptTask = null;
                    }
                }
                if(handled || _scriptTask != null)
                {
                    if (_scriptTask == null)
                    {
                        _scriptTask = String.Empty;
                    }
                    handled = true;
                    return _scriptTask;
                }
            }
            return String.Empty;

        }

        /// <summary>
        /// запрос о том что является ли задача цикличной
        /// </summary>
        /// <returns>признак цикличности</returns>
        public virtual bool OnGetLoopped(out bool handled)
        {
            handled = false;
            bool retVal = false;
            // Without a running script, the answer is not looped and handled is false.
            if (IsScriptRunning)
            {
                retVal = ScriptWrapper.OnGetLoopped(ref handled);
            }
            return retVal;
        }

        /// <summary>
        /// по запросу от центрального слоя, о возможностях файлов, с тем именем, что клиент выбрал пользователь.
        /// используется для показа возможностей задачи - о цикличности и времени.
        /// </summary>
        /// <param name="task">полное имя файла</param>
        /// <param name="firstStop">время промежуточного стопа задачи</param>
        /// <param name="loop">признак цикличности задачи</param>
        /// <returns>длительность задачи</returns>
        public virtual double OnGetTaskInfo(string task, out bool loop, out double firstStop, out bool handled)
        {
            // The wrapper takes its output arguments in a different order: duration first, then
            // firstStop, then loop. All outputs stay 0 or false when no script runs.
            handled = false;
            loop = false;
            firstStop = 0;
            double retVal = 0.0;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnTaskInfo(task, out retVal, out firstStop, out loop, ref handled); 
            }
            
            return retVal;
        }

        /// <summary>
        /// Позволяет получить информацию о том, на каком этапе воспроизведения задачи находится модуль
        /// </summary>
        /// <param name="currTime">текущая позиция - после последнего рестарта</param>
        /// <param name="restTime">остаток воспроизведения</param>
        /// <param name="duration">общее время воспроизведения в тиках</param>
        /// <param name="loopped">признак цикличности</param>
        /// <param name="handled">определяет - обработана центральный слоем заменой реализации модуля. Если true - далее объект бы не вызывался,</param>
        public virtual void OnGetPlayInfo(out double currTime, out double restTime, out double duration, out bool loopped, out bool handled)
        {
            // The wrapper takes currTime, duration and restTime in that order, unlike this
            // method's signature.
            currTime = 0.0;
            handled = false;
            loopped = false;
            duration = 0.0;
            restTime = 0.0;

            if (IsScriptRunning)
            {
                ScriptWrapper.OnPlayInfo(out currTime, out duration, out restTime, out loopped, ref handled); 
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Index 0 holds the localized "none" entry, so the array lines up with the 1-based chief
        /// index. For regions A and B the array is [None, A, B], and Names[ChiefElementIndex] is
        /// the chief's name.
        /// </summary>
        public virtual string[] Names
        {
            get
            {
                if (_names == null)
                {
                    _names = new String[Items.Count + 1];
                    int i = 0;
                    _names[i++] = Properties.Resources.None;
                    for (; i <= Items.Count; i++)
                    {
                        _names[i] = (Items[i - 1]).Name;
                    }
                }
                return _names;
            }
        }

        internal void ResetNames()
        {
            _names = null;
        }

        /// <summary>
        /// Every region is disposed before the base clear, and all scripting is removed. The chief
        /// index is then set to 0 directly, because no items remain to flag.
        /// </summary>
        public override void Clear()
        {
            foreach (TitleRegionBase item in Items)
            {
                item.Dispose();
            }

            ScriptDispose();
            base.Clear();
            ResetNames();
            _chiefElement = NoChiefConst;
        }

        /// <summary>
        /// The new region is published to the editing host as a global item named after the region.
        /// Re-assigning the stored chief index then refreshes IsChief on every item, including the
        /// new one.
        /// </summary>
        public override int Add(TitleRegionBase item)
        {
            ResetNames();

            int retValue = base.Add(item);
            if (ScriptHost != null)
            {
                ScriptHost.CreateGlobalItem(item.Name, new ObjectHandle(item.ScriptWrapper), false);
            }
            ChiefElementIndex = _chiefElement;
            return retValue;
        }

        /// <summary>
        /// This works with a 0-based chief position. Removing the chief clears its flag and leaves
        /// no chief, and removing an item before the chief shifts the chief down by one. For
        /// example, with chief index 3, RemoveAt(0) gives index 2 for the same region, and
        /// RemoveAt(2) gives 0.
        /// </summary>
        public override void RemoveAt(int index)
        {
            int chiefIndex = _chiefElement - 1;
            if (index == chiefIndex)
            {
                Items[index].IsChief = false;
                chiefIndex = -1;
            }
            else
            {
                if (chiefIndex > index)
                {
                    chiefIndex--;
                }
            }

            // The global item is removed from the editing host before the base removal, while
            // Items[index] still exists to supply its name and wrapper.
            if (ScriptHost != null)
            {
                ScriptHost.RemoveGlobalItem(Items[index].Name, new ObjectHandle(Items[index].ScriptWrapper));
            }
            base.RemoveAt(index);
            ResetNames();

            ChiefElementIndex = chiefIndex + 1; // устанавока видимого
        }

        /// <summary>
        /// Inserting at or before the chief's position moves the chief up by one. With chief index
        /// 2, Insert(0, x) gives index 3, while an insert after the chief leaves the index
        /// unchanged. With no chief the position is -1, so the index stays 0.
        /// </summary>
        public override void Insert(int index, TitleRegionBase item)
        {
            int chiefIndex = _chiefElement - 1;
            base.Insert(index, item);
            if (ScriptHost != null)
            {
                ScriptHost.CreateGlobalItem(item.Name, new ObjectHandle(item.ScriptWrapper), false);
            }

            ResetNames();

            if (chiefIndex >= index)
            {
                chiefIndex++;
            }
            ChiefElementIndex = chiefIndex + 1;
        }

        /// <summary>
        /// Each added region is published to the editing host. The names and chief flags are then
        /// refreshed, and the stored index is reused unchanged.
        /// </summary>
        public override int AddRange(TitleRegionBase[] x)
        {
            int retVal = base.AddRange(x);
            if (ScriptHost != null)
            {
                foreach (TitleRegionBase y in x)
                {
                    ScriptHost.CreateGlobalItem(y.Name, new ObjectHandle(y.ScriptWrapper), false);
                }
            }

            ResetNames();
            ChiefElementIndex = _chiefElement;
            return retVal;
        }

        public override int AddRange(TitleRegionsCollection x)
        {
            int retVal = base.AddRange(x);
            if (ScriptHost != null)
            {
                foreach (TitleRegionBase y in x)
                {
                    ScriptHost.CreateGlobalItem(y.Name, new ObjectHandle(y.ScriptWrapper), false);
                }
            }

            ResetNames();
            ChiefElementIndex = _chiefElement;
            return retVal;
        }

        /// <summary>
        /// The handled flag is discarded. InitRegions calls this for its side effect of refreshing
        /// _scriptTaskMask from the script.
        /// </summary>
        public string GetScriptTaskFilter()
        {
            bool bHandled;
            return OnGetTaskFileMask(out bHandled);
        }

        /// <summary>
        /// The getter asks the script first and falls back to the last stored value. The setter
        /// turns null into empty, offers the value to the script through OnLoadTask, and stores it
        /// whether or not the script handled it.
        /// </summary>
        public virtual string ScriptTask
        {
            get
            {
                bool bHandled;
                string ret = OnGetTask(out bHandled);
                if (bHandled)
                {
                    _scriptTask = ret;
                }
                return _scriptTask;
            }
            set
            {
                if (value == null)
                {
                    value = String.Empty;
                }
                bool bHandled;
                OnLoadTask(value, out bHandled);

                _scriptTask = value;
            }
        }

        private string _fileName = "";
        /// <summary>
        /// The getter tries sources in order. A script that handles OnGetTask comes first, then the
        /// runtime task name of the one region when there is exactly one, and finally the stored
        /// name.
        /// </summary>
        public virtual string FileName
        {
            get
            {
                bool bHandled;
                string ret = OnGetTask(out bHandled);
                if (bHandled)
                {
                    _fileName = ret;
                    return _fileName;
                }
                if (this.Items.Count == 1)
                {
                    TitleRegionBase item = this.Items[0];
                    if (item != null)
                        return item.IRunTime.TaskName;
                }
                return _fileName;
            }
            // A script that handles the load takes over completely. Otherwise the value goes to a
            // chief region if GetChiefRegionForTask finds one. Without one, a non-empty value is
            // read as an object task file, and an empty value sends an empty task to every region.
            set
            {
                if (value == null)
                {
                    value = String.Empty;
                }
                bool bHandled;
                try
                {
                    OnLoadTask(value, out bHandled);
                    if (bHandled)
                    {
                        _fileName = value;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Only a failure in the script step is logged here before it is rethrown.
                    TitleLog.TraceError(ex.Message);
                    throw;
                }

                TitleRegionBase chiefRegion = GetChiefRegionForTask(value);

                if (chiefRegion == null)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        LoadTaskFromFile(value);
                    }
                    else
                    {
                        // очищение задачи - нужно всем разослать пустую задачу
                        foreach (TitleRegionBase item in Items)
                            item.InternalLoadTask("");
                    }
                }
                else
                {
                    // имеется главный, для которого идет загрузка - в тех элементах, в которых задача не загрузилась
                    // непосредственно проверяем наличие задачи в списке регионов - она должна отсутствовать
                    try
                    {
                        // The other regions reload their own tasks first. If any reload fails, the
                        // chief is given an empty task before the error propagates.
                        if (ChiefPresent)
                        {
                            try
                            {
                                foreach (TitleRegionBase item in Items)
                                {
                                    if (!item.IsChief)
                                    {
                                        item.ReloadTask();
                                    }
                                }
                            }
                            catch
                            {
                                chiefRegion.InternalLoadTask("");
                                throw;
                            }
                        }

                        chiefRegion.InternalLoadTask(value);
                    }
                    catch
                    {
                        // On any failure in the chief path, the stored name is cleared, so
                        // FileName no longer reports the value that failed.
                        _fileName = "";
                        throw;
                    }
                    _fileName = value;
                }
            }
        }

        /// <summary>
        /// A file with the object task extension is never a single region's task. Otherwise the
        /// only region takes the task, or the chief when there are several regions. Several regions
        /// and no chief give null, so the caller treats the value as an object task file.
        /// </summary>
        protected TitleRegionBase GetChiefRegionForTask(string task)
        {
            if (TitleObjectBase.WithTaskExtension(task))
            {
                return null;
            }
            if (Items.Count == 1)
            {
                return Items[0];
            }
            if (ChiefPresent)
            {
                return Items[ChiefElementIndex - 1];
            }
            return null;
        }

        /// <summary>
        /// базовое zOrder для всего проекта - элементов не должно быть вне пределов
        /// </summary>
        public int ZOrderIncrement
        {
            get
            {
                return ParentBase.ZOrderIncrement;
            }
        }

        private int _ZOrderBase = 0; //смещение элементов, если сделать необходимо например, чтобы выдать впереди объект.
        private int _ZOrderBaseReal = 0; //реальное смещение элементов, если сделать необходимо например, чтобы выдать впереди объект.
        /// <summary>
        /// Project preview is switched off during the change and restored in finally, even on
        /// failure. A non-zero value that differs from the current one must pass the parent's
        /// uniqueness check. During that check _ZOrderBase is zeroed, so the check sees this object
        /// with no base of its own, and the old value is put back if the check fails.
        /// </summary>
        public virtual int ZOrderBase
        {
            get
            {
                return _ZOrderBase;
            }
            set
            {
                bool preview = ParentBase.Preview;
                ParentBase.Preview = false;
                try
                {
                    if (value != 0)
                    {
                        if (_ZOrderBase != value)
                        {
                            int old = _ZOrderBase;
                            _ZOrderBase = 0;
                            if (!ParentBase.CheckUniqueZOrder(value))
                            {
                                _ZOrderBase = old;
                                throw new SLArgumentException(this.TitleLog, "ZOrderBaseError");
                            }
                        }
                    }
                    _ZOrderBase = value;
                    // 0 - значит берем циклически
                    if (_ZOrderBase != 0 || !preview)
                    {
                        ZOrderBaseReal = _ZOrderBase + ParentBase.ZOrderBase;
                    }
                }
                finally
                {
                    ParentBase.Preview = preview;
                }
            }
        }

        public virtual int ZOrderBaseReal
        {
            get
            {
                return _ZOrderBaseReal;
            }
            set
            {
                _ZOrderBaseReal = value;
            }
        }

        /// <summary>
        /// The object's own name is never accepted for a region. The region passed in is skipped,
        /// so a region checked against itself keeps its current name.
        /// </summary>
        public bool IsUniqueName(string name, TitleRegionBase region)
        {
            if (name == this.Name)
            {
                return false;
            }
            bool retVal = true;
            foreach (TitleRegionBase x in Items)
            {
                if (x != region && x.Name == name)
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The parent's other objects are checked first, then this object's regions. An object name
        /// therefore clashes with region names as well.
        /// </summary>
        protected bool IsUniqueObjectName(string name)
        {
            bool retVal = ParentBase.IsUniqueObjectName(name, this);

            if (!retVal)
            {
                return retVal;
            }

            foreach (TitleRegionBase x in Items)
            {
                if (x.Name == name)
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }

        public string GetUniqueName(string name)
        {
            return GetUniqueName(name, false);
        }

        /// <summary>
        /// Until the name is unique, a trailing numeric _N is incremented, and otherwise _0 is
        /// appended. A taken "Title" becomes "Title_0", and a taken "Title_0" becomes "Title_1".
        /// For "My_Title" the part after the underscore does not parse, so the result is
        /// "My_Title_0".
        /// </summary>
        public string GetUniqueName(string name, bool bValidateName)
        {

            // The name is made a valid identifier whenever scripting exists or the caller asks,
            // because the hosts use Name as their item name.
            if (ScriptPresent || bValidateName)
            {
                name = TitleProjectBase.GetValidName(name);
            }

            while (!IsUniqueObjectName(name))
            {
                int suffix = 0;
                int i = name.LastIndexOf('_');
                if (i != -1)
                {
                    try
                    {
                        suffix = int.Parse(name.Substring(i + 1, name.Length - i - 1));
                        suffix++;
                        name = name.Remove(i, name.Length - i);
                    }
                    catch
                    {
                        suffix = 0;
                    }
                }
                name = name + "_" + suffix.ToString();
            }
            return name;
        }

        [Browsable(false)]
        public TitleRegionsCollection Items
        {
            get
            {
                return this;
            }
        }

        string _name = null;
        [Browsable(false)]
        public virtual string Name
        {
            get
            {
                return _name;
            }
            // GetUniqueName may change the requested name. The editing host renames its global
            // item before the field changes, so it receives both the old and the new name.
            // Assigning the current name again still runs validation, which Deserialize relies on.
            set
            {
                string uniqueName = GetUniqueName(value);
                OnRename(_name, uniqueName);

                _name = uniqueName;
            }
        }

        private void OnRename(string oldName, string newName)
        {
            if (this.ScriptHost != null)
            {
                this.ScriptHost.RenameGlobalItem(oldName, newName);
            }
        }

        [Browsable(false)]
        public virtual double FrameRate
        {
            get { return ParentBase.FrameRate; }
        }

        #endregion

        #endregion

        #region methods
        public void ClearRegions()
        {
            Clear();
        }

        /// <summary>
        /// An explicit base is offset by the project base, as in 5 + 100 = 105. A base of 0 asks
        /// the parent for an automatic value.
        /// </summary>
        protected virtual int GetZOrderBase()
        {
            if (this.ZOrderBase != 0)
            {
                return this.ZOrderBase + ParentBase.ZOrderBase;
            }
            return ParentBase.GetZOrderBaseAuto();
        }

        /// <summary>
        /// BeginInit and EndInit use this as a nesting count.
        /// </summary>
        int initState = 0; //0-неинициализирован, 1-инициализирован, 2-запущен

        public int InitState { get { return initState; } }

        /// <summary>
        /// Only the outermost call, taking the count from 0 to 1, tells the running script and
        /// every region to begin. Nested calls only increase the count.
        /// </summary>
        public void BeginInit()
        {
            initState = initState + 1;
            if (initState == 1)
            {
                if (IsScriptRunning)
                    ScriptWrapper.OnBeginInitialize();
                
                foreach (TitleRegionBase item in Items)
                {
                    item.BeginInit();
                }
            }
        }

        /// <summary>
        /// The count is clamped at 0, so an unmatched EndInit still sends the end notifications.
        /// Regions end before the script, and one region's failure does not stop the others.
        /// </summary>
        public void EndInit()
        {
            initState = initState - 1;
            if (initState <= 0)
            {
                initState = 0;
                foreach (TitleRegionBase item in Items)
                {
                    try
                    {
                        item.EndInit();
                    }
                    catch { }
                }

                if (IsScriptRunning)
                    ScriptWrapper.OnEndInitialize();
            }
        }

        protected void InitRegions(object iServerTitleTarget, object iResourceHolder)
        {

            // создание и инициализация регионов
            ZOrderBaseReal = GetZOrderBase(); //Смещение элементов
            // Region z-orders are handed out in sequence from ZOrderBaseReal + 1. gZOrd is passed
            // by ref, so each region's Init moves it on for the next region; a base of 100 starts
            // the first region at 101.
            int gZOrd = ZOrderBaseReal + 1;

            foreach (TitleRegionBase item in Items)
            {
                item.Init(iServerTitleTarget, iResourceHolder, ref gZOrd);
                // A repeated Init subscribes once: the handlers of the earlier Init go first.
                item.StatusChangedEvent -= item_StatusChangedEvent;
                item.StopTimeChangedEvent -= item_StopTimeChangedEvent;
                item.ElementStartEvent -= item_ElementStartEvent;
                item.ElementFinishingEvent -= item_ElementFinishingEvent;
                item.ElementStopEvent -= item_ElementStopEvent;
                item.StatusChangedEvent += item_StatusChangedEvent;
                item.StopTimeChangedEvent += item_StopTimeChangedEvent;
                item.ElementStartEvent += item_ElementStartEvent;
                item.ElementFinishingEvent += item_ElementFinishingEvent;
                item.ElementStopEvent += item_ElementStopEvent;
            }

            // This is cleared after the regions' Init calls. CheckSoftwareId sets it for any
            // software ID that is not generic.
            LicensePluginName = String.Empty;

            // создание сценарии
            if (ScriptPresent)
            {
                // A count above 0 means InitRegions is running inside an outer BeginInit. In that
                // case the runtime is not reset, and a property setup error is not rethrown at the
                // end.
                bool retryBegin = this.InitState > 0;

                // режим работы позволяет повторно вызывать Init - не заниматся сбросом
                ScriptWrapper.InitRuntime(!retryBegin);
                // запуск скрипта

                ScriptCreateSeparateDomainAndRun();

                // BeginInit brackets property setup and task loading, and the matching EndInit
                // runs in finally even after an error.
                BeginInit();
                Exception exLoad = null;

                try
                {
                    try
                    {
                        InitializeScriptProperty();
                    }
                    catch (Exception exScInitIn)
                    {
                        // A property setup error is held back, so the task still loads before the
                        // error is rethrown below.
                        exLoad = exScInitIn;
                    }

                    bool bHandled = false;

                    GetScriptTaskFilter();

                    // A task stored for the script is loaded. With no stored task, the script is
                    // asked for its current task instead.
                    if (!String.IsNullOrEmpty(_scriptTask)) // отработка автоматически грузимой сценарием задачи
                    {
                        OnLoadTask(_scriptTask, out bHandled);
                    }
                    else
                    {
                        OnGetTask(out bHandled);
                    }
                }
                catch (ProcessedException)
                {
                    throw;
                }
                catch (Exception exScInit)
                {
                    if (exLoad == null)
                    {
                        DialogResult dlgRes = DialogResult.None;

                        dlgRes = WarningBox.Show(exScInit, Name, WarningBox.MessageType.Warning);
                        if (dlgRes == DialogResult.No)
                            throw new ProcessedException(exScInit);
                    }
                }
                finally
                {
                    EndInit();
                }

                if (exLoad != null  && !retryBegin)
                {
                    // вторичный вызов  - не нужно
                    throw exLoad;
                }
            }
        }

        /// <summary>
        /// The bag is rebuilt from the properties the running script declares, and ReAssignValues
        /// then applies values to them. A null list leaves the bag empty.
        /// </summary>
        private void InitializeScriptProperty()
        {
            if (IsScriptRunning)
            {
                _scriptPropertyBag.Properties.Clear();
                ScriptPropertyInfo[] propsInfo = ScriptWrapper.OnScriptGetProperties();
                if (propsInfo != null)
                {
                    foreach (ScriptPropertyInfo pInfo in propsInfo )
                    {
                        _scriptPropertyBag.Properties.Add(
                            new ScriptPropertyBag.ScriptPropertySpec(
                                pInfo, _scriptPropertyBag));
                    }
                    // присвоить
                    _scriptPropertyBag.ReAssignValues();
                }
            }
        }

        /// <summary>
        /// Region events reach the script only while it runs. Status and stop-time changes pass
        /// through virtual methods, so subclasses can add their own handling.
        /// </summary>
        void item_ElementStopEvent(TitleRegionBase.ElementStateChangedEventArgs e)
        {
            if (IsScriptRunning)
            {
                ScriptWrapper.OnElementStop(e.region, e.Id, e.GlobalShot, e.Text);
            }
        }

        void item_ElementFinishingEvent(TitleRegionBase.ElementStateChangedEventArgs e)
        {
            if (IsScriptRunning)
            {
                ScriptWrapper.OnElementFinishing(e.region, e.Id, e.GlobalShot, e.Text);
            }
        }

        void item_ElementStartEvent(TitleRegionBase.ElementStateChangedEventArgs e)
        {
            if (IsScriptRunning)
            {
                ScriptWrapper.OnElementStart(e.region, e.Id, e.GlobalShot, e.FirstStopShot, e.StopShot, e.Text);
            }
        }

        void item_StopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
        {
            RegionStopTimeChangedEvent(e);
        }

        void item_StatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
        {
            RegionStatusChangedEvent(e);
        }

        protected virtual void RegionStopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
        {
            // переопределяющий объект может определять 
            if (IsScriptRunning)
            {
                ScriptWrapper.OnStopTimeChanged(e.region, e.NewStopTime);
            }

        }

        protected virtual void RegionStatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
        {
            if (IsScriptRunning)
            {
                ScriptWrapper.OnStatusChanged(e.region, e.OldStatus, e.NewStatus);
            }

        }


        /// <summary>
        /// The order matters. Abort at time 0 and unload reach the script while it still runs; then
        /// its runtime ends and its host and domain go; only after that are region events unhooked
        /// and regions uninitialised. Any exception silently ends the remaining steps.
        /// </summary>
        protected void UninitRegions(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // высвобождение управляемых ресурсов
                    System.Diagnostics.Debug.Write("TitleProjectBase ~Dispose");
                    bool bHandled;
                    OnAbort(0, out bHandled);
                    OnUnload();
                    if (ScriptWrapper != null)
                    {
                        ScriptWrapper.TerminateRuntime();
                    }

                    if (ScriptHostSeparate != null)
                    {
                        ScriptTerminate();
                    }

                    foreach (TitleRegionBase item in Items)
                    {
                        item.StatusChangedEvent -= item_StatusChangedEvent;
                        item.StopTimeChangedEvent -= item_StopTimeChangedEvent;

                        item.ElementStartEvent -= item_ElementStartEvent;
                        item.ElementFinishingEvent -= item_ElementFinishingEvent;
                        item.ElementStopEvent -= item_ElementStopEvent;
                        item.Uninit();
                    }
                }
            }
            catch { }

        }



        /// <summary>
        /// There are two modes. A full read requires the count to equal Items.Count and reads
        /// visibility and the chief index. A task-only read skips both and makes regions not named
        /// in the XML reload their own tasks. In both modes the name attribute must equal Name,
        /// with a missing attribute read as empty.
        /// </summary>
        public void DeserializeProperties(XmlTextReader reader, bool taskOnly)
        {
            // This starts with every region's position, and each region matched by name is removed
            // from it.
            System.Collections.ObjectModel.Collection<int> indexesToDo = new System.Collections.ObjectModel.Collection<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                indexesToDo.Add(i);
            }
            int count = -1;
            if (!taskOnly)
            {
                if (reader[strCountXMLAttr] == null)
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, reader.Name);
                    throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                }
                count = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);
                if (count != Items.Count)
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskCountWrong");
                    throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                }
            }
            string name = "";
            if (reader[strNameXMLAttr] != null)
            {
                name = reader[strNameXMLAttr];
            }
            if (name != Name)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskNameWrong", name, Name);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }
            // visible
            if (!taskOnly)
            {
                try
                {
                    Visible = XmlConvert.ToBoolean(reader[strVisibleXMLAttr]);
                }
                catch
                {
                    Visible = true;
                }
            }

            // chief element
            int chiefElement = 0;
            if (!taskOnly)
            {
                try
                {
                    chiefElement = XmlConvert.ToInt32(reader[strChiefElementXMLAttr]);
                }
                catch
                {
                    chiefElement = 0;
                }
            }
            int depth = reader.Depth;
            // Reading continues until the reader returns to the starting depth. Region elements
            // below that depth are matched by name, and unknown names are skipped.
            while (reader.Read() && reader.Depth != depth)
            {
                if (reader.Name == "region")
                {
                    TitleRegionBase reg = FindRegionByName(reader[strNameXMLAttr]);
                    if (reg != null)
                    {
                        indexesToDo.Remove(Items.IndexOf(reg));
                        reg.DeserializeProperties(reader);
                    }
                }
            }
            if (!taskOnly)
            {
                // A chief index beyond the XML count falls back to no chief.
                ChiefElementIndex = (chiefElement > count) ? NoChiefConst : chiefElement;
            }
            if (taskOnly)
            {
                // перегрузка для тех регионов, где ключ не был задействован - не было совпадения по  имени регионов
                foreach (int i in indexesToDo)
                {
                    TitleRegionBase tRegion = Items[i];
                    if (tRegion != null)
                    {
                        tRegion.ReloadTask();
                    }
                }
            }
        }

        protected void CheckTaskNode(XmlTextReader reader)
        {
            bool loop;
            uint res;
            string msg;
            double duration;
            CheckTaskNode(reader, false, out loop, out res, out msg, out duration);
        }

        /// <summary>
        /// This validates a task node without loading it. The count and name attributes must exist,
        /// and the name must equal Name. Each region element is checked by its own region, with
        /// errors collected rather than thrown one at a time. Without getInfo, the collected errors
        /// are thrown as one ExternalException; with getInfo, they are returned through errorMsg
        /// and hrRes, along with the loop flag and duration.
        /// </summary>
        protected void CheckTaskNode(XmlTextReader reader, bool getInfo, out bool loop, out uint hrRes, out string errorMsg, out double duration)
        {
            int err = 0;
            hrRes = unchecked((uint)E_FAIL);

            //check count args
            if (reader[strCountXMLAttr] == null)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, reader.Name);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }
            int count = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);

            // check type
            string name = "";

            if (reader[strNameXMLAttr] == null)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strNameXMLAttr, reader.Name);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }

            name = reader[strNameXMLAttr];

            if (name != Name)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskNameWrong", name, Name);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }
            loop = false;
            int tStop = 0;
            int depth = reader.Depth;
            errorMsg = String.Empty;

            bool checkFirstStop = false; // есть регион с конечным временем остановки
            int loopFlags = 0; // биты: 1 - без цикла, 2 - значение цикла 1, 4 - значение цикла 2
            int maxDuration = 0;

            StringBuilder sbErrors = new StringBuilder();
            while (reader.Read() && reader.Depth != depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.Name == "region")
                {
                    int nLoopValue = 0;
                    int nTime = 0;
                    int hrLocValue = 0;
                    string sMsg;

                    bool isChief = false;

                    try
                    {
                        string regName = reader[strNameXMLAttr];
                        if (regName == null)
                        {
                            string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strNameXMLAttr, strRootNode);
                            throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                        }

                        TitleRegionBase region = FindRegionByName(regName);

                        // проверить на наличие региона с указанным именем
                        if (region == null)
                        {
                            // задача содержит регион с невозможным именем
                            string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLTaskRegionNameWrong", regName);
                            throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                        }

                        int regionIndex = Items.IndexOf(region);
                        // The region is compared by position with the 0-based chief, so with no
                        // chief the comparison target is -1 and no region matches.
                        isChief = regionIndex != -1 && regionIndex == (ChiefElementIndex - 1);

                        // Проверить валидность задачи в регионе : сюда же заносится и необходимость сброса элемента
                        region.CheckTask(
                            reader,
                            getInfo,
                            out nLoopValue,
                            out hrLocValue,
                            out sMsg,
                            out nTime);
                    }

                    catch (ExternalException ex)
                    {
                        hrLocValue = ex.ErrorCode;
                        sMsg = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        hrLocValue = E_FAIL;
                        sMsg = ex.Message;
                    }

                    // With a chief, only the chief's loop value and time count: the flags become 2
                    // if it loops and 1 if not. Without a chief every region adds a bit, where
                    // loop value 2 sets 4 and feeds maxDuration, value 1 sets 2, and any other
                    // value sets 1; the latter two also raise tStop.
                    if (ChiefElementIndex > 0)
                    {
                        checkFirstStop = true;
                        if (isChief)
                        {
                            tStop = nTime;
                            loopFlags = (nLoopValue != 0) ? 2 : 1;
                        }
                    }
                    else
                    {
                        switch (nLoopValue)
                        {
                            case 2: loopFlags |= 4;
                                break;
                            case 1: loopFlags |= 2;
                                break;
                            default: loopFlags |= 1;
                                break;
                        }
                        if (nLoopValue == 2)
                        {
                            maxDuration = System.Math.Max(maxDuration, nTime);
                        }
                        else
                        {
                            tStop = Math.Max(tStop, nTime);
                            checkFirstStop = true;
                        }
                    }

                    // надо сконкатинировать ошибки
                    if ((hrLocValue != 0) || ((hrLocValue == 1) && (sMsg != String.Empty)))
                    {
                        if ((hrLocValue == E_INVALID_DATA) || (hrLocValue == 1))
                        {
                            hrLocValue = 1;
                        }
                        else
                        {
                            hrLocValue = E_FAIL;
                        }
                        if (err != E_FAIL) // чтобы при E_FAIL не дать больше...
                        {
                            err = hrLocValue;
                        }
                        sbErrors.Append(sMsg);
                        sbErrors.Append(Environment.NewLine);
                    }
                }
            }

            // проборс ошибки
            if (err != 0 || sbErrors.Length > 0)
            {
                if (!getInfo)
                {
                    throw new ExternalException(sbErrors.ToString(), err);
                }

                errorMsg = sbErrors.ToString();
            }

            // The task loops if the chief, or any region, has loop value 1, or if every region has
            // loop value 2. Regions with values 2 and 0 give flags 4|1 = 5, which does not loop,
            // while values 2 and 2 give 4, which loops.
            loop = (loopFlags & 2) != 0 || loopFlags == 4;
            // The time is divided by FrameRate, so 250 at 25 gives 10. The largest stop time is
            // used whenever any region has a finite stop, or whenever there is a chief. Only when
            // every region has loop value 2 is the longest of their times used.
            if (checkFirstStop)
            {
                duration = tStop / FrameRate;
            }
            else
            {
                duration = maxDuration / FrameRate;
            }
            hrRes = unchecked((uint)err);
        }

        protected TitleRegionBase FindRegionByName(string regionName)
        {
            // A null or empty name never matches a region.
            if (!String.IsNullOrEmpty(regionName))
            {
                foreach (TitleRegionBase region in Items)
                {
                    if (regionName == region.Name)
                    {
                        return region;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This goes through the FileName setter with null, which becomes empty. The empty task
        /// reaches the single or chief region, or, without one, every region, and errors are
        /// ignored.
        /// </summary>
        protected void ClearTask()
        {
            try
            {
                FileName = null;
            }
            catch { }// эта операция не может вызвать ошибку
        }

        /// <summary>
        /// The reader is scanned to the first root element, which is checked, and scanning then
        /// stops. Number parse errors are wrapped with the reader's line and position.
        /// </summary>
        protected void CheckTask(XmlTextReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == strRootNode || reader.Name == strRootWithScriptNode)
                        {
                            CheckTaskNode(reader);
                            break;
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException ex)
            {
                throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
            }
        }

        /// <summary>
        /// Every region's runtime is aborted at time 0 before the task-only read, and abort
        /// failures are ignored.
        /// </summary>
        protected void LoadTask(XmlTextReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == strRootNode || reader.Name == strRootWithScriptNode)
                        {
                            foreach (TitleRegionBase item in Items)
                            {
                                try
                                {
                                    item.IRunTime.Abort(0);
                                }
                                catch { }
                            }
                            DeserializeProperties(reader, true);
                            break;
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException ex)
            {
                throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
            }
        }

        /// <summary>
        /// The file is read twice. The check pass runs first, so a bad task throws before any
        /// region is aborted or changed, and the load pass follows. A missing file instead makes
        /// every region reload its own task. On failure the task is cleared, and nothing is
        /// rethrown; only errors other than ProcessedException are shown.
        /// </summary>
        public void LoadTaskFromFile(string fileName)
        {
            if (!TitleObjectBase.WithTaskExtension(fileName))
            {
                throw new ArgumentException(Properties.Resources.BadTaskFile);
            }

            // The file name is recorded for TitlePropertySpecFileName before reading, the same way
            // CheckAndGetTaskInfo does.
            TitlePropertySpecFileName.DestinationFileName = fileName;
            XmlTextReader reader = null;
            try
            {
                if (File.Exists(fileName))
                {
                    using (FileStream stream = File.OpenRead(fileName))
                    {
                        reader = new XmlTextReader(stream);
                        reader.XmlResolver = null;
                        CheckTask(reader);
                        reader.Close();

                        // Nulling the reader after closing it keeps finally from closing it a
                        // second time.
                        reader = null;
                    }
                    using (FileStream stream = File.OpenRead(fileName))
                    {
                        reader = new XmlTextReader(stream);
                        reader.XmlResolver = null;
                        LoadTask(reader);
                    }
                }
                else
                {
                    // задачи нет - перегружаем задачи регионов
                    foreach (TitleRegionBase item in Items)
                        try { item.ReloadTask(); }
                        catch { }
                }
                _fileName = fileName;
            }
            catch (ProcessedException)
            {
                ClearTask();
            }
            catch (Exception ex)
            {
                ClearTask();
                Error.Show(ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// A wrong extension throws ArgumentException, and a missing file throws from
        /// File.OpenRead. Errors while reading, including the wrapped parse errors, become hr =
        /// E_FAIL plus the message instead of exceptions.
        /// </summary>
        public void CheckAndGetTaskInfo(string fileName, out bool loop, out uint hr, out string errorMsg, out double duration)
        {
            loop = false;
            hr = 0;
            duration = 0.0;
            errorMsg = String.Empty;

            if (!TitleObjectBase.WithTaskExtension(fileName))
            {
                throw new ArgumentException(Properties.Resources.BadTaskFile);
            }

            TitlePropertySpecFileName.DestinationFileName = fileName;
            using (FileStream stream = File.OpenRead(fileName))
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(stream);
                    reader.XmlResolver = null;

                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name == strRootNode || reader.Name == strRootWithScriptNode)
                                {
                                    CheckTaskNode(reader, true, out loop, out hr, out errorMsg, out duration);
                                    break;
                                }
                            }
                        }
                        return;
                    }
                    catch (FormatException ex)
                    {
                        throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                    }
                    catch (OverflowException ex)
                    {
                        throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                    }

                }
                catch (Exception ex)
                {
                    hr = unchecked((uint)E_FAIL);
                    errorMsg = ex.Message;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// A script mask wins. Otherwise the only region's mask is used, or with several regions
        /// the chief's mask, and a failure leaves that part empty. The object's own task filter is
        /// always appended.
        /// </summary>
        public string GetTaskFilter()
        {
            string ret = String.Empty;
            bool bHandled;
            ret = OnGetTaskFileMask(out bHandled);

            if (!bHandled)
            {
                if (Items.Count == 1)
                {
                    TitleRegionBase item = Items[0];
                    if (item != null)
                    {
                        try
                        {
                            ret = item.IRunTime.GetFileMask();
                        }
                        catch { }
                    }
                }
                else
                    if (Items.Count > 1)
                    {
                        if (ChiefPresent)
                        {
                            TitleRegionBase item = Items[ChiefElementIndex - 1];
                            if (item != null)
                            {
                                try
                                {
                                    ret += item.IRunTime.GetFileMask();
                                }
                                catch { }
                            }
                        }
                    }
            }
            ret += GetTaskExFilter();
            return ret;
        }

        public string GetTaskExFilter()
        {
            // The localized filter text takes both the object-specific extension and the base
            // extension.
            return LocalizationManager.Inst.Format(typeof(TitleObjectBase), "TaskFilter", this.GetTaskExtension(), TitleObjectBase.GetTaskExtensionBase());
        }

        /// <summary>
        /// This reads a whole object. The attributes come first: name, count, z-order base,
        /// visibility and chief index. Then child regions, the script node, properties and
        /// certificates are read until the element closes. Afterwards, if code was read, the script
        /// is checked against the engine version and scripting is set up when enabled.
        /// </summary>
        public void Deserialize(XmlTextReader reader)
        {
            if (disposed)
            {
                disposed = false;
            }
            if (reader[strNameXMLAttr] != null)
            {
                Name = reader[strNameXMLAttr];
            }
            // The log is linked after Name is assigned, so it is set up under the loaded name
            // before any XML error below is reported through it.
            SetLogObjectInternal(ParentBase.TitleLog);
            int count = -1;
            if (reader[strCountXMLAttr] == null)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeIsMissing", strCountXMLAttr, reader.Name);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }
            count = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);

            // zOrder
            int zOrderBase = -1;
            // A value of -1 marks a missing attribute, and ZOrderBase then keeps its value.
            // Templates and bare collections also write -1, so only a real base is applied.
            if (reader[strZOrderBaseXMLAttr] != null)
            {
                zOrderBase = int.Parse(reader[strZOrderBaseXMLAttr], System.Globalization.NumberStyles.Integer);
            }

            if (zOrderBase != -1)
            {
                ZOrderBase = zOrderBase;
            }

            // visible
            try
            {
                Visible = XmlConvert.ToBoolean(reader[strVisibleXMLAttr]);
            }
            catch
            {
                Visible = true;
            }

            // chief element
            int chiefElement = 0;
            try
            {
                chiefElement = XmlConvert.ToInt32(reader[strChiefElementXMLAttr]);
            }
            catch
            {
                chiefElement = 0;
            }

            int depth = reader.Depth;
            int countForCheck = 0;
            bool scriptEnabled = true;
            while (reader.Read() && reader.Depth != depth)
            {
                if (reader.Name == "region")
                {
                    try
                    {
                        Items.Add(DeserializeRegion(reader));
                    }
                    catch (SLExceptionCreateRegion ex)
                    {
                        if (WarningBox.Show(ex, ex.LogSource, WarningBox.MessageType.WarningCreation) != System.Windows.Forms.DialogResult.Yes)
                        {
                            throw new ProcessedException(ex);
                        }
                        // иначе пропускаем загрузку региона
                    }
                    // Regions the user chose to skip are still counted, so skipping does not fail
                    // the count check below.
                    countForCheck++;
                }
                else if (reader.Name == strScriptXMLNode)
                {
                    scriptEnabled = DeserializeScript(reader);
                }

                // Properties and certificates are accepted at object level as well as inside the
                // script node, because SaveScript writes the certificates after the script element
                // closes.
                if (reader.Name == "properties")
                {
                    try
                    {
                        ScriptPropertyBag.Deserialize(reader);
                    }
                    catch { }
                }
                else
                    if (reader.Name == "SLTItleDeveloperCert")
                    {
                        try
                        {
                            // The developer certificate is read with the root public key taken
                            // from the security resources. A failure is shown to the user and
                            // aborts the load as a ProcessedException.
                            RSAKey pub = new RSAKey();
                            pub.FromXmlString(SLTitleSecurity.Properties.Resources.PrivaDorRootPubKey);
                            ScriptCodeInfo.Cert = SLTitleCert.FromXml(reader, pub);
                        }
                        catch (Exception ex)
                        {
                            Error.Show(ex, "Load Script");
                            throw new ProcessedException(ex);
                        }
                    }
                    else
                        if (reader.Name == "SLTitleScriptInfo")
                        {
                            try
                            {
                                // The script certificate is read with the developer certificate's
                                // public key, or with null when no developer certificate was read
                                // before it.
                                ScriptCodeInfo.ScriptCert = SLTitleScriptCert.FromXml(
                                    reader, (ScriptCodeInfo.Cert != null) ?
                                    ScriptCodeInfo.Cert.PubKey
                                    : null);
                            }
                            catch (Exception ex)
                            {
                                Error.Show(ex, "Load Script");
                                throw new ProcessedException(ex);
                            }
                        }
            }
            if (count != countForCheck)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleObjectBase), "XMLAttributeCountWrong", strCountXMLAttr, strRootNode);
                throw new SLXmlException(this.TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
            }

            ChiefElementIndex = (chiefElement > count) ? NoChiefConst : chiefElement;
            string taskFileName = TitlePropertySpecFileName.DestinationFileName;
            // A multi-region object with no task yet gets a default task name: the project file
            // name with this object's extension. P.prj becomes P.Title1, a dot, then the task
            // extension.
            if (taskFileName != null && taskFileName != String.Empty && countForCheck > 1 && FileName == String.Empty)
            {
                _fileName = Path.ChangeExtension(taskFileName, GetTaskExtension());
            }


            if (ScriptCode != null)
            {
                // Missing certificates get defaults. The default script certificate records this
                // engine's version.
                if (ScriptCodeInfo.Cert == null)
                {
                    ScriptCodeInfo.Cert = new SLTitleCert();
                }

                if (ScriptCodeInfo.ScriptCert == null)
                {
                    ScriptCodeInfo.ScriptCert = new SLTitleScriptCert(typeof(TitleProjectBase).Assembly.GetName().Version.ToString());
                }

                // Encrypted code is decrypted with the developer certificate's key, since there is
                // always a certificate after the defaults above.
                if (ScriptCode.IsEncrypted)
                    ScriptCode.DecriptCode(ScriptCodeInfo.Cert != null ? ScriptCodeInfo.Cert.PubKey : null);

                Version ver = typeof(TitleObjectBase).Assembly.GetName().Version;
                Version dependentVersion = new Version(_scriptCodeInfo.ScriptCert.EngineVersion);
                // если движек поменялся в большую сторону - выдать предупреждение
                if (dependentVersion.Major > ver.Major || ((dependentVersion.Major == ver.Major) && (dependentVersion.Minor > ver.Minor)))
                {
                    if (WarningBox.Show(Properties.Resources.ScriptVersionProblem,
                        ScriptCodeInfo.ScriptCert.ScriptName,
                        WarningBox.MessageType.WarningCreation) != DialogResult.Yes)
                    {
                        throw new ProcessedException();
                    }
                }
                
                if (scriptEnabled)
                {
                    SetupScripting(ScriptCode);
                }
                // Assigning the name again re-runs GetUniqueName and OnRename now that a script
                // host may exist.
                Name = Name;
            }

            // Visible is re-applied through the virtual setter, so a subclass that overrides it
            // acts on the loaded value.
            Visible = Visible;
        }

        /// <summary>
        /// Загружает информацию о сценарии
        /// </summary>
        /// <param name="reader"></param>
        /// 
        protected bool DeserializeScript(XmlTextReader reader)
        {
            // An end tag returns false without reading anything.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                return false;
            }

            VsaScriptingLanguages lang = VsaScriptingLanguages.None;

            bool encrypted = false;

            try
            {
                if (reader[strEncryptedScriptXMLAttr] != null)
                {
                    encrypted = XmlConvert.ToBoolean(reader[strEncryptedScriptXMLAttr]);
                }
                // The filebased attribute, when true, also marks the content as encrypted.
                if (!encrypted)
                {
                    // пробуем распарсить, зашифрован ли файл
                    if (reader[strFileBasedScriptXMLAttr] != null)
                    {
                        encrypted = XmlConvert.ToBoolean(reader[strFileBasedScriptXMLAttr]);
                    }
                }
            }
            catch { }

            try
            {
                EnumConverter conv = new EnumConverter(typeof(VsaScriptingLanguages));

                lang = (VsaScriptingLanguages)conv.ConvertFromInvariantString(reader[strScriptLanguageXMLAttr]);
            }
            catch { lang = VsaScriptingLanguages.JScript; }
            string scriptTask = null;
            try {
                scriptTask = reader[strScriptTaskXMLAttr];
                if (scriptTask == null)
                {
                    scriptTask = String.Empty;
                }
                // A stored relative task is joined onto the destination directory. SaveScript cuts
                // that directory prefix off when writing, which is the reverse step.
                if (!String.IsNullOrEmpty(scriptTask) &&
                    !String.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir))
                {
                    scriptTask = Path.Combine(TitlePropertySpecFileName.DestinationDir, scriptTask);
                }
                _scriptTask = scriptTask;
            }
            catch { _scriptTask = null; }
            string scriptTaskMask = null;

            try
            {
                scriptTaskMask = reader[strScriptTaskMaskXMLAttr];
                _scriptTaskMask = scriptTaskMask;
            }
            catch { _scriptTaskMask = null; }

            bool scriptEnabled = true;
            // A missing or invalid enabled attribute reads as enabled.
            try
            {
                scriptEnabled = XmlConvert.ToBoolean(reader[strScriptEnabledXMLAttr]);
            }
            catch { scriptEnabled = true; }
            // то, что может повтореться - один раз - доступно - вложенность не работает
            string strLangCode = String.Empty;
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth != depth)
            {
                try
                {
                    // The CDATA node holds the code, and the last CDATA met inside the node wins.
                    if (reader.NodeType == XmlNodeType.CDATA)
                    {
                        strLangCode = reader.Value;
                    }

                    if (String.IsNullOrEmpty(reader.Name))
                        continue;
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    if (reader.Name == "properties")
                    {
                        try
                        {
                            ScriptPropertyBag.Deserialize(reader);
                        }
                        catch { }
                        continue;
                    }

                    if (reader.Name == "SLTItleDeveloperCert")
                    {
                        RSAKey pub = new RSAKey();
                        pub.FromXmlString(SLTitleSecurity.Properties.Resources.PrivaDorRootPubKey);
                        ScriptCodeInfo.Cert = SLTitleCert.FromXml(reader, pub);
                        continue;
                    }
                    if (reader.Name == "SLTitleScriptInfo")
                    {
                        ScriptCodeInfo.ScriptCert = SLTitleScriptCert.FromXml(
                            reader, (ScriptCodeInfo.Cert != null) ?
                            ScriptCodeInfo.Cert.PubKey
                            : null);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure inside the script node is shown to the user and ends the whole
                    // load as a ProcessedException.
                    Error.Show(ex, "Load Script");
                    // сценарий грузим - но помещаем пустой сценарий
                    throw new ProcessedException(ex); 
                }
            }
            // Without code the method returns false and leaves ScriptCode as it was, so
            // Deserialize does not set up scripting.
            if (String.IsNullOrEmpty(strLangCode))
                return false;

            if (encrypted)
            {
                // Encrypted content goes through the three-argument constructor. Deserialize later
                // decrypts it with the developer key.
                ScriptCode = new ScriptCode(strLangCode, null, lang);
            }
            else
            {
                ScriptCode = new ScriptCode(strLangCode, lang);
            }
            return scriptEnabled;
        }

        /// <summary>
        /// Saved property values are applied to the existing regions in full mode, without
        /// rebuilding them. Failures other than ProcessedException are shown and rethrown as
        /// ProcessedException, so callers see one exception type after the user has been told.
        /// </summary>
        public void LoadPropertiesFromStream(Stream stream)
        {
            System.Xml.XmlTextReader reader = null;
            try
            {
                reader = new System.Xml.XmlTextReader(stream);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == strRootNode || reader.Name == strRootWithScriptNode)
                            {
                                DeserializeProperties(reader, false);
                                break;
                            }
                        }
                    }
                }
                catch (FormatException ex)
                {
                    throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
                catch (OverflowException ex)
                {
                    throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
            }
            catch (ProcessedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Error.Show(ex);
                throw new ProcessedException(ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// The object starts empty and is emptied again on any failure, so a failed load leaves no
        /// partly loaded regions.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            ClearRegions();
            System.Xml.XmlTextReader reader = null;
            try
            {
                reader = new System.Xml.XmlTextReader(stream);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == strRootNode || reader.Name == strRootWithScriptNode)
                            {
                                Deserialize(reader);
                                break;
                            }
                        }
                    }
                }
                catch (FormatException ex)
                {
                    throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
                catch (OverflowException ex)
                {
                    throw new SLXmlException(this.TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
            }
            catch (ProcessedException)
            {
                ClearRegions();
                throw;
            }
            catch (Exception ex)
            {
                Error.Show(ex);
                ClearRegions();
                throw new ProcessedException(ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }



        /// <summary>
        /// A full save writes the z-order, visibility and chief attributes, the script code, the
        /// certificates and the script properties. A task-only save writes none of these.
        /// </summary>
        public void Serialize(XmlWriter xmlWr, bool saveTaskOnly, bool saveAllProperty = false)
        {
            Serialize(xmlWr, this, ZOrderBase, saveTaskOnly, null, !saveTaskOnly, saveAllProperty);
        }

        /// <summary>
        /// A z-order base of -1 marks a template: SaveScript then writes no script task, and a full
        /// certificate re-encrypts the code.
        /// </summary>
        public void SerializeTemplate(XmlTextWriter xmlWr, SLTitleFullCert fullCert, bool saveScriptProperty)
        {
            Serialize(xmlWr, this, -1, false, fullCert, saveScriptProperty, false);
        }

        public static void Serialize(XmlWriter xmlWr, TitleObjectBase tobj, int zOrderBase, bool saveTaskOnly, SLTitleFullCert fullCert, bool saveScriptProperty, bool saveAllProperty)
        {
            xmlWr.WriteStartElement((tobj.ScriptPresent) ? strRootWithScriptNode : strRootNode);
            xmlWr.WriteAttributeString(strCountXMLAttr, tobj.Count.ToString());

            if (!saveTaskOnly)
            {
                xmlWr.WriteAttributeString(strZOrderBaseXMLAttr, zOrderBase.ToString());
                xmlWr.WriteAttributeString(strVisibleXMLAttr, XmlConvert.ToString(tobj.Visible));
                xmlWr.WriteAttributeString(strChiefElementXMLAttr, XmlConvert.ToString(tobj.ChiefElementIndex));
            }

            // The name is written only when it is not empty, and a reader's missing name reads as
            // empty.
            if (tobj.Name != null && tobj.Name != String.Empty)
            {
                xmlWr.WriteAttributeString(strNameXMLAttr, tobj.Name);
            }

            // ScriptPresent is passed as the enabled flag. A script loaded disabled has no host,
            // so it is saved disabled as well.
            SaveScript(xmlWr, tobj, saveTaskOnly, tobj.ScriptPresent, tobj.ScriptCode, zOrderBase == -1, tobj._scriptTaskMask, fullCert, saveScriptProperty);

            foreach (TitleRegionBase item in tobj)
            {
                item.Save(xmlWr, saveTaskOnly, saveAllProperty);
            }
            xmlWr.WriteFullEndElement();
        }

        /// <summary>
        /// This always writes the plain root and a base of -1, so reading it back leaves ZOrderBase
        /// untouched. Visibility and the chief index are written only when the collection is a
        /// title object.
        /// </summary>
        public static void Serialize(XmlWriter xmlWr, TitleRegionsCollection Items)
        {
            xmlWr.WriteStartElement(strRootNode);
            xmlWr.WriteAttributeString(strCountXMLAttr, Items.Count.ToString());
            xmlWr.WriteAttributeString(strZOrderBaseXMLAttr, (-1).ToString());

            TitleObjectBase tobj = Items as TitleObjectBase;
            if (tobj != null)
            {
                xmlWr.WriteAttributeString(strVisibleXMLAttr, XmlConvert.ToString(tobj.Visible));
                xmlWr.WriteAttributeString(strChiefElementXMLAttr, XmlConvert.ToString(tobj.ChiefElementIndex));
            }

            foreach (TitleRegionBase item in Items)
            {
                item.Save(xmlWr, false, false);
            }
            xmlWr.WriteFullEndElement();
        }

        /// <summary>
        /// Nothing is written without code. With a full certificate, the code is encrypted with its
        /// key and marked encrypted; code that is already encrypted is written as its cipher text;
        /// otherwise the CDATA code form is written.
        /// </summary>
        private static void SaveScript(XmlWriter xmlWr, TitleObjectBase tobj, bool saveTaskOnly, bool scriptEnabled, ScriptCode scriptCode, bool bTemplate, String scriptTaskMask, SLTitleFullCert fullCert, bool saveScriptProperty)
        {
            if (scriptCode == null)
            {
                return;
            }

            xmlWr.WriteStartElement(strScriptXMLNode);
            xmlWr.WriteAttributeString(strScriptLanguageXMLAttr, scriptCode.Language.ToString());
            xmlWr.WriteAttributeString(strEncryptedScriptXMLAttr, XmlConvert.ToString((fullCert != null) || (scriptCode.IsEncrypted)));
            xmlWr.WriteAttributeString(strScriptEnabledXMLAttr, XmlConvert.ToString(scriptEnabled));

            if (!bTemplate)
            {
                string scriptTask = tobj.ScriptTask;
                if (!String.IsNullOrEmpty(scriptTask))
                {
                    if (!String.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir) &&
                        scriptTask.StartsWith(TitlePropertySpecFileName.DestinationDir)
                        )
                    {
                        // A leading destination directory is cut off, and DeserializeScript joins
                        // the stored value back onto the directory.
                        scriptTask = scriptTask.Remove(0, TitlePropertySpecFileName.DestinationDir.Length);
                    }
                    xmlWr.WriteAttributeString(strScriptTaskXMLAttr, scriptTask);
                }
            }
            if (!String.IsNullOrEmpty(scriptTaskMask))
            {
                xmlWr.WriteAttributeString(strScriptTaskMaskXMLAttr, scriptTaskMask);
            }
            

            if (!saveTaskOnly)
            {
                xmlWr.WriteString(Environment.NewLine);
                if (fullCert != null)
                {
                    //исходный код зашифрован развыбранным ключом шифрования - конвертируем
                    xmlWr.WriteCData(SLTitleSecurity.Cryptography.EncryptString(scriptCode.Code, fullCert.FullKey));
                }
                else
                    if (scriptCode.IsEncrypted)
                    {
                        xmlWr.WriteCData(scriptCode.CipherText);
                    }
                    else
                    {
                        xmlWr.WriteCData(scriptCode.CDataCode);
                    }

                xmlWr.WriteString(Environment.NewLine);
            }
            xmlWr.WriteFullEndElement();

            // The certificates are written after the script element closes, as its siblings. With
            // a full certificate, both certificates come from it and use its key.
            if (!saveTaskOnly)
            {
                if (fullCert != null)
                {
                    fullCert.Cert.ToXml(xmlWr);
                    tobj.ScriptCodeInfo.ScriptCert.ToXml(xmlWr, fullCert.FullKey);
                }
                else
                {
                    // запись информации о сертификате разработчика - только если код зашифрован
                    if (tobj.ScriptCode.IsEncrypted && tobj.ScriptCodeInfo.Cert != null)
                    {
                        tobj.ScriptCodeInfo.Cert.ToXml(xmlWr);
                    }
                    // запись информации о сертификате скрипта
                    if (tobj.ScriptCodeInfo.ScriptCert != null)
                    {
                        tobj.ScriptCodeInfo.ScriptCert.ToXml(xmlWr, null);
                    }
                }
                if (saveScriptProperty)
                {
                    if (scriptEnabled && scriptCode != null)
                    {
                        tobj.ScriptPropertyBag.Serialize(xmlWr);
                    }
                }
            }
        }

        /// <summary>
        /// This saves every property as indented UTF-16 XML. Errors are shown, except
        /// ProcessedException, which is dropped silently, and none is rethrown. A MemoryStream's
        /// capacity is trimmed to its length after the flush.
        /// </summary>
        public void SavePropertiesToStream(Stream stream)
        {
            System.Xml.XmlTextWriter xmlWriter = null;
            try
            {
                xmlWriter = new System.Xml.XmlTextWriter(stream, Encoding.Unicode);
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlWriter.Indentation = 4;
                xmlWriter.WriteStartDocument(true);
                Serialize(xmlWriter, false, saveAllProperty: true);
                xmlWriter.WriteEndDocument();
            }
            catch (ProcessedException)
            {
            }
            catch (Exception ex)
            {
                Error.Show(ex);
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Flush();
                    if ((stream is System.IO.MemoryStream))
                    {
                        ((MemoryStream)stream).Capacity = (int)stream.Length;
                    }
                    xmlWriter.Close();
                }
            }
        }


        /// <summary>
        /// Invalid file-name characters are removed one at a time, so "a/b" becomes "ab". A name
        /// made only of invalid characters becomes "_".
        /// </summary>
        internal string GetValidFileName(string fileName)
        {
            char[] invChars = System.IO.Path.GetInvalidFileNameChars();
            int idx = fileName.IndexOfAny(invChars);
            while (idx != -1)
            {
                fileName = fileName.Remove(idx, 1);
                idx = fileName.IndexOfAny(invChars);
            }
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = "_";
            }
            return fileName;
        }

        /// <summary>
        /// The object-specific extension is the valid name, a dot, then the localized base
        /// extension.
        /// </summary>
        public string GetTaskExtension()
        {
            string nm = GetValidFileName(Name);

            nm += ".";
            nm += ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");
            return nm;
        }

        public static string GetTaskExtensionBase()
        {
            return ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");
        }

        /// <summary>
        /// Only the final extension is compared, without dots and ignoring case, so x.Title1
        /// followed by the base extension in any case matches. Null or unusable paths give false.
        /// </summary>
        public static bool WithTaskExtension(string task)
        {
            try
            {
                return String.Compare(Path.GetExtension(task).Trim(new char[] { '.' }), TitleObjectBase.GetTaskExtensionBase(), true) == 0;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// This writes a task-only save. A name ending in Name gets a dot and the base extension
        /// added. A name ending in the base or project extension has that extension replaced by the
        /// object extension. Any other name gets a dot and the object extension appended, and
        /// File.Create replaces an existing file.
        /// </summary>
        public void SaveTask(string fileName)
        {
            if (!fileName.EndsWith(GetTaskExtension()))
            {
                if (fileName.EndsWith(Name))
                {
                    fileName += ".";
                    fileName += TitleObjectBase.GetTaskExtensionBase();
                }
                else
                    if (fileName.EndsWith(TitleObjectBase.GetTaskExtensionBase())
                        || (fileName.EndsWith(TitleProjectBase.GetProjectExtension()))
                        )
                    {
                        fileName = Path.ChangeExtension(fileName, GetTaskExtension());
                    }
                    else
                    {
                        fileName += ".";
                        fileName += GetTaskExtension();
                    }
            }
            using (System.IO.FileStream stream = System.IO.File.Create(fileName))
            {
                XmlTextWriter xmlWriter = null;
                try
                {
                    xmlWriter = new XmlTextWriter(stream, Encoding.Unicode);
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;
                    xmlWriter.Indentation = 4;
                    xmlWriter.WriteStartDocument(true);
                    Serialize(xmlWriter, true, false);
                    xmlWriter.WriteEndDocument();
                }
                finally
                {
                    if (xmlWriter != null)
                    {
                        xmlWriter.Flush();
                        xmlWriter.Close();
                    }
                }
            }
        }

        #endregion

        #region ITitleLog Members

        private TitleLog _titleLog = new TitleLog();

        public TitleLog TitleLog
        {
            get { return _titleLog; }
        }

        /// <summary>
        /// The object's log is linked to the parent log under Name. Every region's log is then
        /// pointed at this object's log.
        /// </summary>
        public void SetLogObjectInternal(TitleLog parent)
        {
            this.TitleLog.SetTitleLog(parent, Name);
            foreach (TitleRegionBase item in Items)
            {
                item.SetLogObject(this.TitleLog);
            }
        }
        #endregion

        internal void RefreshFrameRate()
        {
            foreach (TitleRegionBase region in Items)
            {
                region.RefreshFrameRate();
            }
        }

        public bool IsEmpty()
        {
            // An object counts as empty only with no regions and no editing host.
            return (Items.Count == 0) && !ScriptPresent;
        }

        public string LicensePluginName { get; private set; }

        /// <summary>
        /// The plugin name, or the object name when the plugin name is empty, is recorded for any
        /// software ID that is not generic, even when the parent then rejects that ID. Every
        /// failure comes out as UnauthorizedAccessException, and other exceptions are wrapped in
        /// one.
        /// </summary>
        internal void CheckSoftwareId(int id, string pluginName)
        {
            try
            {
                if (id != (int)ExpressSourceTemplate.eSourceSoftwareID.GENERIC)
                {
                    LicensePluginName = String.IsNullOrEmpty(pluginName) ? Name : pluginName;
                }

                if (!ParentBase.CheckSoftwareIDInternal(id))
                {
                    throw new UnauthorizedAccessException(String.Format(Properties.Resources.BadSoftwareId, Name, pluginName));
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnauthorizedAccessException(String.Format(Properties.Resources.BadSoftwareId, Name, pluginName), ex);
            }
        }

        /// <summary>
        /// The running host's compiled bytes are loaded into the current domain. The assembly is
        /// returned only when its full name equals the requested name, and any failure gives null.
        /// </summary>
        internal Assembly GetScriptAssembly(String name)
        {
            if (IsScriptRunning)
            {
                try
                {
                    Byte[] compiledState = ScriptHostSeparate.CompiledState;
                    if (compiledState != null && compiledState.Length > 0)
                    {
                        Assembly assembly = Assembly.Load(compiledState);
                        if (assembly != null && name == assembly.FullName)
                        {
                            return assembly;
                        }
                    }
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// The getter reports the project's value. The setter only passes the value to each region
        /// and stores nothing here, and Mute below works the same way.
        /// </summary>
        public double Volume
        {
            get
            {
                return ParentBase.Volume;
            }

            set
            {
                foreach (TitleRegionBase region in Items)
                {
                    region.Volume = value;
                }
            }
        }

        public bool Mute
        {
            get
            {
                return ParentBase.Mute;
            }

            set
            {
                foreach (TitleRegionBase region in Items)
                {
                    region.Mute = value;
                }
            }
        }

        static TitleObjectBase() { }

        /// <summary>
        /// This is a view for scripts. Length and the indexer map onto the regions' wrappers, and
        /// the GetEnumerator method lets foreach walk it without implementing IEnumerable.
        /// </summary>
        public class TitleElementsCollection
        {
            private readonly TitleObjectBase outer;

            internal TitleElementsCollection(TitleObjectBase outer)
            {
                this.outer = outer;
            }

            public Int32 Length
            {
                get
                {
                    return outer.Items.Count;
                }
            }

            public TitleElementWrapper this[int index]
            {
                get
                {
                    return outer[index].ScriptWrapper;
                }
            }

            public IEnumerator<TitleElementWrapper> GetEnumerator()
            {
                for (int i = 0; i < Length; i++)
                {
                    yield return this[i];
                }
            }
        }
    }
}
