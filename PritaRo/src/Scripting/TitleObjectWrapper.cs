/*
 * Gives scripts a COM-visible, remotable view of a title object and forwards events between the
 * title and the script host. The scripting host asks for global items and assembly references
 * through the host_ methods, which expose this wrapper, the chief element and every region by
 * name. Control calls such as start, stop and status go synchronously through the On methods to
 * script handlers, and return defaults when no separate script host is running. Element state,
 * stop-time, status and background notifications are instead queued on a DelegateDispatcher
 * created by InitRuntime and released by TerminateRuntime.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using LogotypeLib;
using Microsoft.JScript.Vsa;
using Microsoft.JScript;

#pragma warning disable 3009 // CS3009: base types of a class with an explicit 'Guid' attribute must also have an explicit 'Guid' attribute
#pragma warning disable 1591 // CS1591: no xml comment for exported types visible to COM

namespace PritaRo.Scripting
{
    [Guid("04B22C04-000F-454F-84CB-A57705782C49")]
    public class TitleObjectWrapper : MarshalByRefObject, ITitleObjectSecurity
    {
        /// <summary>
        /// Title object whose items, frame rate, chief index and script host state all wrapper
        /// members read; set once in the constructor and never replaced.
        /// </summary>
        protected TitleObjectBase _parent;
        #region Scriptingハンドラ関連

        /// <summary>
        /// Queue for asynchronous script notifications; null until InitRuntime runs and again after
        /// TerminateRuntime, and while null the asynchronous raisers drop their events.
        /// </summary>
        private DelegateDispatcher _dispatcher;

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so a proxy held by the script host is
        /// not disconnected after the default lease timeout.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            //このオブジェクトに無期限の寿命を与える
            return null;
        }
        #endregion

        public TitleObjectWrapper(TitleObjectBase parent)
        {
            _parent = parent;
        }
        /// <summary>
        /// Reads the design-mode flag from the parent's own parent, so it needs ParentBase to be
        /// set.
        /// </summary>
        public bool IsDesignMode { get { return _parent.ParentBase.IsDesignMode; } }
        public bool DebugScript { get { return _parent.DebugScript; } }
        #region ITitle	namespace

        /// <summary>
        /// Each global is registered wrapped in an ObjectHandle so the host can reach it as a
        /// remotable reference; scripts see this wrapper as titleRoot, the chief element as chief,
        /// and every region under its Name.
        /// </summary>
        internal void host_GlobalItemsNeeded(object sender, VsaScriptingHostEventArgs e)
        {
            e.Host.CreateGlobalItem("titleRoot", new ObjectHandle(this), false);
            if (_parent.ChiefPresent)
            {
                // ChiefElementIndex is one-based, so an index of 1 registers Items[0].
                e.Host.CreateGlobalItem("chief", new ObjectHandle(_parent.Items[_parent.ChiefElementIndex - 1].ScriptWrapper), false);
            }

            // regions
            foreach (TitleRegionBase region in _parent.Items)
            {
                e.Host.CreateGlobalItem(region.Name, new ObjectHandle(region.ScriptWrapper), false);
            }
        }
        /// <summary>
        /// The three compile events are passed unchanged to the parent, which does the actual
        /// handling.
        /// </summary>
        internal void host_CompileErrorEvent(object sender, VsaScriptingHostCompileErrorEventEventArgs e)
        {
            _parent.host_CompileErrorEvent(sender, e);
        }
        internal void host_CompileEndEvent(object sender, VsaScriptingHostEventArgs e)
        {
            _parent.host_CompileEndEvent(sender, e);
        }
        internal void host_CompileStartEvent(object sender, VsaScriptingHostEventArgs e)
        {
            _parent.host_CompileStartEvent(sender, e);
        }
        /// <summary>
        /// Both assemblies are resolved from the directory of the running assembly, so they must be
        /// deployed alongside it for scripts to compile against them.
        /// </summary>
        internal void host_AssemblyReferencesNeeded(object sender, VsaScriptingHostEventArgs e)
        {
            // このｱｾﾝﾌﾞﾘを参照できるようにしておく
            string slotusPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            e.Host.CreateAssemblyReferences(new String[] { System.IO.Path.Combine(slotusPath, "Interop.LogotypeLib.dll") });
            e.Host.CreateAssemblyReferences(new String[] { System.IO.Path.Combine(slotusPath, "PritaRo.IScripting.dll") });
        }

        #endregion

        #region ITitleObject		namespace

        internal event TitleObjectHandler TitleObjectEventLoadTask;
        internal event TitleObjectHandler TitleObjectEventUnload;
        internal event TitleObjectHandler TitleObjectEventStart;
        internal event TitleObjectHandler TitleObjectEventStop;
        internal event TitleObjectHandler TitleObjectEventAbort;
        internal event TitleObjectHandler TitleObjectEventStatus;
        internal event TitleObjectHandler TitleObjectEventTaskMask;
        internal event TitleObjectHandler TitleObjectEventGetTask;
        internal event TitleObjectHandler TitleObjectEventGetLoopped;
        internal event TitleObjectHandler TitleObjectEventTaskInfo;
        internal event TitleObjectHandler TitleObjectEventPlayInfo;

        internal event TitleElementStateHandler TitleElementStart;
        internal event TitleElementStateHandler TitleElementFinishing;
        internal event TitleElementStateHandler TitleElementStop;
        internal event StopTimeChangedHandler StopTimeChanged;
        internal event StatusChangedHandler StatusChanged;

        internal event GetPropertiesHandler ScriptGetProperties;
        internal event GetPropertyValueHandler GetPropertyValue;
        internal event SetPropertyValueHandler SetPropertyValue;
        internal event SimpleHandler BeginInitialize;
        internal event SimpleHandler EndInitialize;
        internal event NeedBackGroundNotifyHandler NeedBackGroundNotify;
        internal event BackGroundNotifyHandler BackGroundNotify;

        /// <summary>
        /// Any earlier dispatcher is disposed first, so at most one exists; with run false a
        /// dispatcher is created but Start is not called.
        /// </summary>
        internal void InitRuntime(bool run)
        {
            TerminateRuntime();
            _dispatcher = new DelegateDispatcher();
            if (run)
            {
                _dispatcher.Start();
            }
        }
        /// <summary>
        /// Safe to call repeatedly, because the field is nulled after Dispose.
        /// </summary>
        internal void TerminateRuntime()
        {
            if (_dispatcher != null)
            {
                _dispatcher.Dispose();
                _dispatcher = null;
            }
        }
        /// <summary>
        /// Like the other control raisers, returns early with handled unchanged when no separate
        /// script host is running. The handler is invoked without a try block, so its exception
        /// reaches the caller.
        /// </summary>
        internal void OnLoadTask(string task, ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            // Copying the event into a local keeps the null check and the call on the same
            // delegate even if handlers change in between.
            TitleObjectHandler sink = TitleObjectEventLoadTask;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("LoadTask", task);
            if (sink != null) sink(this, ref e);
            handled = e.Handled;
        }
        internal void OnUnload(ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventUnload;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("Unload");
            // Exceptions from script handlers are caught and discarded, so the caller still
            // receives whatever Handled value the args held.
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
        }
        internal void OnStart(double globalTime, double fadeDuration, ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventStart;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("Start", globalTime, fadeDuration);
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
        }
        internal void OnStop(double globalTime, double fadeDuration, ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventStop;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("Stop", globalTime, fadeDuration);
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
        }
        internal void OnAbort(double fadeDuration, ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventAbort;
            // Abort carries no global time, so 0.0 is passed in that slot.
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("Abort", 0.0, fadeDuration);
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
        }
        internal MELVETRORunTimeStatus OnStatus(ref bool handled)
        {
            // Without a running script host the title reports Finished.
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return MELVETRORunTimeStatus.MELVETRORunTimeStatus_Finished;
            TitleObjectHandler sink = TitleObjectEventStatus;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("Status");
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
            // The integer Status filled in by the script is cast directly to the runtime status
            // enum.
            return (MELVETRORunTimeStatus)e.Status;
        }
        internal string OnTaskMask(ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return string.Empty;
            TitleObjectHandler sink = TitleObjectEventTaskMask;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("TaskMask");
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
            // The task mask and task name come back through StrParam; with no running host an
            // empty string is returned.
            return e.StrParam;
        }
        internal string OnGetTask(ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return string.Empty;
            TitleObjectHandler sink = TitleObjectEventGetTask;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("GetTask");
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
            return e.StrParam;
        }
        internal bool OnGetLoopped(ref bool handled)
        {
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return false;
            TitleObjectHandler sink = TitleObjectEventGetLoopped;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("GetLoopped");
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
            return e.Loopped;
        }
        /// <summary>
        /// All out parameters are assigned before the early return because C# requires them on
        /// every path; callers get zeros and false when no host runs.
        /// </summary>
        internal void OnTaskInfo(string task, out double duration, out double firstStop, out bool loopped, ref bool handled)
        {
            duration = 0.0;
            loopped = false;
            firstStop = 0.0;
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventTaskInfo;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("TaskInfo", task);
            // As in OnLoadTask, this handler call is not wrapped, so a script exception
            // propagates.
            if (sink != null) sink(this, ref e);
            handled = e.Handled;
            duration = e.Duration;
            firstStop = e.FirstStop;
            loopped = e.Loopped;
        }
        /// <summary>
        /// Returns four values read from the same args object after one handler call.
        /// </summary>
        internal void OnPlayInfo(out double globalTime, out double duration, out double restTime, out bool loopped, ref bool handled)
        {
            duration = 0.0;
            restTime = 0.0;
            loopped = false;
            globalTime = 0.0;
            if (_parent.ScriptHostSeparate == null || !_parent.ScriptHostSeparate.IsRunning) return;
            TitleObjectHandler sink = TitleObjectEventPlayInfo;
            TitleObjectEvenArgs e = new TitleObjectEvenArgs("PlayInfo");
            if (sink != null) { try { sink(this, ref e); } catch { } }
            handled = e.Handled;
            duration = e.Duration;
            restTime = e.RestTime;
            loopped = e.Loopped;
            globalTime = e.GlobalTime;
        }

        /// <summary>
        /// The notification is queued, not raised inline, so the caller does not wait for the
        /// script. Shot counts become seconds by dividing by the double frame rate: globalShot 90
        /// at 30 fps gives 3.0.
        /// </summary>
        internal void OnElementStart(TitleRegionBase titleRegionBase, int taskId, int globalShot, int firstStopShot, int stopShot, string text)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                TitleElementStateHandler sink = TitleElementStart;
                if (sink != null)
                {
                    // IndexOf runs when the queued delegate executes, so it reflects the item list
                    // at that moment rather than at queue time.
                    TitleElementStateEvenArgs e = new TitleElementStateEvenArgs(titleRegionBase.Name, _parent.IndexOf(titleRegionBase), taskId, globalShot / _parent.FrameRate, firstStopShot / _parent.FrameRate, stopShot / _parent.FrameRate, text);
                    sink(this, ref e);
                }
            }), null);
        }
        /// <summary>
        /// Finishing and stop notifications carry only the global time in seconds, not the stop
        /// shots.
        /// </summary>
        internal void OnElementFinishing(TitleRegionBase titleRegionBase, int taskId, int globalShot, string text)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                TitleElementStateHandler sink = TitleElementFinishing;
                if (sink != null)
                {
                    TitleElementStateEvenArgs e = new TitleElementStateEvenArgs(titleRegionBase.Name, _parent.IndexOf(titleRegionBase), taskId, globalShot / _parent.FrameRate, text);
                    sink(this, ref e);
                }
            }), null);
        }
        internal void OnElementStop(TitleRegionBase titleRegionBase, int taskId, int globalShot, string text)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                TitleElementStateHandler sink = TitleElementStop;
                if (sink != null)
                {
                    TitleElementStateEvenArgs e = new TitleElementStateEvenArgs(titleRegionBase.Name, _parent.IndexOf(titleRegionBase), taskId, globalShot / _parent.FrameRate, text);
                    sink(this, ref e);
                }
            }), null);
        }
        /// <summary>
        /// The script returns property descriptions as serialized bytes, which are turned back into
        /// an array here; null bytes, no handler, or any failure yields null.
        /// </summary>
        internal ScriptPropertyInfo[] OnScriptGetProperties()
        {
            ScriptPropertyInfo[] array = null;
            GetPropertiesHandler sink = ScriptGetProperties;
            if (sink != null) { try
            {
                byte[] bytes = null;
                sink(this, out bytes);
                if (bytes != null)
                {                    
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
                    array = formatter.Deserialize(stream) as ScriptPropertyInfo[];
                }
            } catch { array = null; } }
            return array;
        }
        /// <summary>
        /// newStopTime is in shots and is passed to the script in seconds, e.g. 60 at 24 fps gives
        /// 2.5.
        /// </summary>
        internal void OnStopTimeChanged(TitleRegionBase titleRegionBase, int newStopTime)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                StopTimeChangedHandler sink = StopTimeChanged;
                if (sink != null)
                {
                    StopTimeChangedEvenArgs e = new StopTimeChangedEvenArgs(titleRegionBase.Name, _parent.IndexOf(titleRegionBase), newStopTime / _parent.FrameRate);
                    sink(this, ref e);
                }
            }), null);
        }
        /// <summary>
        /// Statuses are sent as ints so the script receives plain numbers instead of the enum type.
        /// </summary>
        internal void OnStatusChanged(TitleRegionBase titleRegionBase, MELVETRORunTimeStatus oldStatus, MELVETRORunTimeStatus newStatus)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                StatusChangedHandler sink = StatusChanged;
                if (sink != null)
                {
                    StatusChangedEvenArgs e = new StatusChangedEvenArgs(titleRegionBase.Name, _parent.IndexOf(titleRegionBase), (int)oldStatus, (int)newStatus);
                    sink(this, ref e);
                }
            }), null);
        }
        /// <summary>
        /// If the handler throws, execution falls through to report handled as false and return
        /// null.
        /// </summary>
        internal object OnGetPropertyValue(string name, out bool handled)
        {
            GetPropertyValueHandler sink = GetPropertyValue;
            if (sink != null) { try { return sink(this, name, out handled); } catch { } }
            handled = false;
            return null;
        }
        /// <summary>
        /// Runs synchronously with no try block, so a script exception reaches the caller.
        /// </summary>
        internal void OnSetPropertyValue(string name, object value)
        {
            SetPropertyValueHandler sink = SetPropertyValue;
            if (sink != null) sink(this, name, value);
        }
        /// <summary>
        /// Begin and end initialization notifications run synchronously and ignore handler
        /// exceptions.
        /// </summary>
        internal void OnBeginInitialize()
        {
            SimpleHandler sink = BeginInitialize;
            if (sink != null) { try { sink(this); } catch { } }
        }
        internal void OnEndInitialize()
        {
            SimpleHandler sink = EndInitialize;
            if (sink != null) { try { sink(this); } catch { } }
        }
        /// <summary>
        /// The handler assigns handled through its out parameter; without a handler, or if it
        /// throws, handled becomes false and no notification is requested.
        /// </summary>
        internal bool OnNeedBackGroundNotify(ref bool handled)
        {
            NeedBackGroundNotifyHandler sink = NeedBackGroundNotify;
            if (sink != null) { try { return sink(this, out handled); } catch { } }
            handled = false;
            return false;
        }
        /// <summary>
        /// The info string is captured and delivered later on the dispatcher; if the dispatcher
        /// does not exist the notification is lost.
        /// </summary>
        internal void OnBackGroundNotify(string info)
        {
            if (_dispatcher != null) _dispatcher.BeginInvoke(new Action(delegate
            {
                BackGroundNotifyHandler sink = BackGroundNotify;
                if (sink != null) { try { sink(this, info); } catch { } }
            }), null);
        }
        #endregion

        #region ITitleObject メンバ
        /// <summary>ﾀｲﾄﾙｴﾚﾒﾝﾄへのｲﾝﾃﾞｯｸｽ</summary>
        /// <param name="index">ｲﾝﾃﾞｯｸｽ</param>
        /// <returns>ｲﾝﾃﾞｯｸｽで指定したﾀｲﾄﾙｴﾚﾒﾝﾄ</returns>
        public TitleElementWrapper this[int index]
        {
            // The index is zero-based and goes straight to Items, unlike the one-based
            // ChiefElementIndex.
            get { return _parent.Items[index].ScriptWrapper; }
        }
        /// <summary>ﾀｲﾄﾙｵﾌﾞｼﾞｪｸﾄ内のｴﾚﾒﾝﾄ数</summary>
        public int Count
        {
            get { return _parent.Items.Count; }
        }
        /// <summary>sfxPlay()が呼ばれてからの経過時間(秒)(1/1sec精度)</summary>
        public double GlobalTime
        {
            get
            {
                // With no elements 0.0 is returned; otherwise the title's time is taken from the
                // first element.
                if (_parent.Count == 0) return 0.0;
                else return _parent[0].ScriptWrapper.GlobalTime;
            }
        }
        /// <summary>主要ｴﾚﾒﾝﾄ</summary>
        public TitleElementWrapper chief
        {
            // Returns null when no chief is present; otherwise it converts the one-based chief
            // index as in host_GlobalItemsNeeded.
            get { if (_parent.ChiefPresent) return (_parent.Items[_parent.ChiefElementIndex - 1].ScriptWrapper); else return null; }
        }
        /// <summary>ﾀｲﾄﾙﾌﾚｰﾑﾚｰﾄ(fps)(読み取り専用)</summary>
        public double FrameRate
        {
            get { return _parent.FrameRate; }
        }
        /// <summary>ﾀｲﾄﾙｵﾌﾞｼﾞｪｸﾄ(ﾃﾞｨｽﾌﾟﾚｲﾃﾞﾊﾞｲｽ)ｻｲｽﾞ</summary>
        public System.Drawing.Size ScreenSize
        {
            get { return _parent.ScreenSize; }
        }
        #endregion
        #region ITitleObjectSecurity メンバ

        /// <summary>
        /// Implemented explicitly, so it is reachable only through the interface, and the check
        /// itself is delegated to the parent.
        /// </summary>
        void ITitleObjectSecurity.CheckSoftwareId(int id, string pluginName)
        {
            _parent.CheckSoftwareId(id, pluginName);
        }

        /// <summary>
        /// Only a rooted file name yields a directory, e.g. C:\titles\a.ttl gives C:\titles; an
        /// empty or relative name gives an empty string.
        /// </summary>
        public string BasePath
        {
            get
            {
                string fullName = _parent.ParentBase.FileName;
                if (!string.IsNullOrEmpty(fullName) && System.IO.Path.IsPathRooted(fullName))
                    return System.IO.Path.GetDirectoryName(fullName);
                return String.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Nested parameterless delegate used to queue work on the dispatcher; inside this class
        /// the name Action resolves to it rather than System.Action.
        /// </summary>
        internal delegate void Action();
    }
}
