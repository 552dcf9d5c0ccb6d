/*
 * Base class that script objects derive from to take part in the engine's title object lifecycle.
 * The public constructor casts the given root to TitleObjectWrapper and subscribes handlers to its
 * events. Each handler unpacks the event arguments and calls a virtual method whose default does
 * nothing or returns a neutral value. It writes any real answer back into the arguments and marks
 * the event handled only then. Element, status, property, background and initialization callbacks
 * run under a lock on the instance; the Unload event detaches every handler.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using LogotypeLib;

namespace PritaRo.Scripting
{
    /// <summary>
    /// Базовый класс для динамически создаваемых в sltl-сборках объектов
    /// (например, как родительский класс для классов элементов сцены)
    /// IMPORTANT! не забывайте, что "здесь сидит интерфейс"!
    /// </summary>
    public class ScriptBase : MarshalByRefObject, IScriptBase
    {
        /// <summary>
        /// Engine object whose events this instance subscribes to; only the public constructor
        /// assigns it.
        /// </summary>
        TitleObjectWrapper _root = null;
        /// <summary>
        /// Cache for GetProperties, kept from the first request that yields a non-null array and
        /// reused afterwards, so later changes in what the override would return are not seen.
        /// </summary>
        ScriptPropertyInfo[] _properties = null;
        /// <summary>
        /// Returning null gives this MarshalByRefObject an infinite remoting lease, so a proxy held
        /// in another application domain does not expire after the default lease time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Debug Support Class
        /// <summary>
        /// Mirror of System.Diagnostics.Trace offered to scripts through the Debug property. Calls
        /// to the Conditional methods are dropped at call sites compiled without the TRACE symbol,
        /// and at run time they do nothing unless the flag given at construction is set.
        /// </summary>
        public class ScriptDebug
        {
            private readonly bool _debugScript;

            /// <summary>
            /// Internal, so instances are created from this assembly, here by the ScriptBase
            /// constructors; the flag cannot change afterwards.
            /// </summary>
            internal ScriptDebug(bool debugScript)
            {
                _debugScript = debugScript;
            }       

            #region Trace (Debug) Support Methods
            /// <summary>
            /// Each method below passes its arguments to the Trace member of the same name; with
            /// the flag off the call is a no-op even in TRACE builds.
            /// </summary>
            [Conditional("TRACE")]
            public void Assert(bool condition)
            {
                if (_debugScript)
                    Trace.Assert(condition);
            }
            [Conditional("TRACE")]
            public void Assert(bool condition, string message)
            {
                if (_debugScript)
                    Trace.Assert(condition, message);
            }
            [Conditional("TRACE")]
            public void Assert(bool condition, string message, string detailMessage)
            {
                if (_debugScript)
                    Trace.Assert(condition, message, detailMessage);
            }
            [Conditional("TRACE")]
            public void Close()
            {
                if (_debugScript)
                    Trace.Close();
            }
            [Conditional("TRACE")]
            public void Fail(string message)
            {
                if (_debugScript)
                    Trace.Fail(message);
            }
            [Conditional("TRACE")]
            public void Fail(string message, string detailMessage)
            {
                if (_debugScript)
                    Trace.Fail(message, detailMessage);
            }
            [Conditional("TRACE")]
            public void Flush()
            {
                if (_debugScript)
                    Trace.Flush();
            }
            [Conditional("TRACE")]
            public void Indent()
            {
                if (_debugScript)
                    Trace.Indent();
            }
            /// <summary>
            /// Unlike its neighbours this method has no Conditional attribute, so calls to it stay
            /// in every build; it still obeys the debug flag.
            /// </summary>
            public void Refresh()
            {
                if (_debugScript)
                    Trace.Refresh();
            }
            [Conditional("TRACE")]
            public void TraceError(string message)
            {
                if (_debugScript)
                    Trace.TraceError(message);
            }
            [Conditional("TRACE")]
            public void TraceError(string format, params object[] args)
            {
                if (_debugScript)
                    Trace.TraceError(format, args);
            }
            [Conditional("TRACE")]
            public void TraceInformation(string message)
            {
                if (_debugScript)
                    Trace.TraceInformation(message);
            }
            [Conditional("TRACE")]
            public void TraceInformation(string format, params object[] args)
            {
                if (_debugScript)
                    Trace.TraceInformation(format, args);
            }
            [Conditional("TRACE")]
            public void TraceWarning(string message)
            {
                if (_debugScript)
                    Trace.TraceWarning(message);
            }
            [Conditional("TRACE")]
            public void TraceWarning(string format, params object[] args)
            {
                if (_debugScript)
                    Trace.TraceWarning(format, args);
            }
            [Conditional("TRACE")]
            public void Unindent()
            {
                if (_debugScript)
                    Trace.Unindent();
            }
            [Conditional("TRACE")]
            public void Print(string format, params object[] args)
            {
                // The text is formatted with string.Format before writing, so Print("{0} {1}", 5)
                // throws FormatException when tracing is on, as the second placeholder has no
                // argument.
                if (_debugScript)
                    Trace.WriteLine(string.Format(format, args));
            }
            [Conditional("TRACE")]
            public void Write(object value)
            {
                if (_debugScript)
                    Trace.Write(value);
            }
            [Conditional("TRACE")]
            public void Write(string message)
            {
                if (_debugScript)
                    Trace.Write(message);
            }
            [Conditional("TRACE")]
            public void Write(object value, string category)
            {
                if (_debugScript)
                    Trace.Write(value, category);
            }
            [Conditional("TRACE")]
            public void Write(string message, string category)
            {
                if (_debugScript)
                    Trace.Write(message, category);
            }
            [Conditional("TRACE")]
            public void WriteIf(bool condition, object value)
            {
                if (_debugScript)
                    Trace.WriteIf(condition, value);
            }
            [Conditional("TRACE")]
            public void WriteIf(bool condition, string message)
            {
                if (_debugScript)
                    Trace.WriteIf(condition, message);
            }
            [Conditional("TRACE")]
            public void WriteIf(bool condition, object value, string category)
            {
                if (_debugScript)
                    Trace.WriteIf(condition, value, category);
            }
            [Conditional("TRACE")]
            public void WriteIf(bool condition, string message, string category)
            {
                if (_debugScript)
                    Trace.WriteIf(condition, message, category);
            }
            [Conditional("TRACE")]
            public void WriteLine(object value)
            {
                if (_debugScript)
                    Trace.WriteLine(value);
            }
            [Conditional("TRACE")]
            public void WriteLine(string message)
            {
                if (_debugScript)
                    Trace.WriteLine(message);
            }
            [Conditional("TRACE")]
            public void WriteLine(object value, string category)
            {
                if (_debugScript)
                    Trace.WriteLine(value, category);
            }
            [Conditional("TRACE")]
            public void WriteLine(string message, string category)
            {
                if (_debugScript)
                    Trace.WriteLine(message, category);
            }
            [Conditional("TRACE")]
            public void WriteLineIf(bool condition, object value)
            {
                if (_debugScript)
                    Trace.WriteLineIf(condition, value);
            }
            [Conditional("TRACE")]
            public void WriteLineIf(bool condition, string message)
            {
                if (_debugScript)
                    Trace.WriteLineIf(condition, message);
            }
            [Conditional("TRACE")]
            public void WriteLineIf(bool condition, object value, string category)
            {
                if (_debugScript)
                    Trace.WriteLineIf(condition, value, category);
            }
            [Conditional("TRACE")]
            public void WriteLineIf(bool condition, string message, string category)
            {
                if (_debugScript)
                    Trace.WriteLineIf(condition, message, category);
            }
            /// <summary>
            /// The properties below ignore both the debug flag and TRACE: they read and change the
            /// process-wide Trace settings, so a script that sets IndentLevel or AutoFlush changes
            /// them for all tracing.
            /// </summary>
            public bool AutoFlush
            {
                get { return Trace.AutoFlush; }
                set { Trace.AutoFlush = value; }
            }
            public CorrelationManager CorrelationManager
            {
                get { return Trace.CorrelationManager; }
            }
            public int IndentLevel
            {
                get { return Trace.IndentLevel; }
                set { Trace.IndentLevel = value; }
            }
            public int IndentSize
            {
                get { return Trace.IndentSize; }
                set { Trace.IndentSize = value; }
            }
            public TraceListenerCollection Listeners
            {
                get { return Trace.Listeners; }
            }
            public bool UseGlobalLock
            {
                get { return Trace.UseGlobalLock; }
                set { Trace.UseGlobalLock = value; }
            }
            #endregion
        }

        /// <summary>
        /// Set once by a constructor, from the root's DebugScript or to false by the parameterless
        /// one.
        /// </summary>
        public ScriptDebug Debug { get; private set; }
        #endregion

        /// <summary>
        /// Leaves the root null and subscribes nothing; only the debug helper, with tracing off, is
        /// created.
        /// </summary>
        private ScriptBase()
        {
            Debug = new ScriptDebug(false);
        }

        /// <summary>
        /// The cast throws InvalidCastException unless root is a TitleObjectWrapper, and a null
        /// root fails at the DebugScript read. Debug is set before InitEvents, so it is ready
        /// before any handler is attached.
        /// </summary>
        public ScriptBase(object root)
        {
            _root = (TitleObjectWrapper)root;
            Debug = new ScriptDebug(_root.DebugScript);
            InitEvents();
        }


        /// <summary>
        /// Explicit interface handlers can only be named through an IScriptBase reference, hence
        /// the self local; private handlers are named directly. Calling this twice would attach
        /// every handler twice, since each += adds another delegate.
        /// </summary>
        protected void InitEvents()
        {
            IScriptBase self = this;
            _root.TitleObjectEventLoadTask += self._root_TitleObjectEventLoadTask;
            _root.TitleObjectEventUnload += self._root_TitleObjectEventUnload;
            _root.TitleObjectEventStart += self._root_TitleObjectEventStart;
            _root.TitleObjectEventStop += self._root_TitleObjectEventStop;
            _root.TitleObjectEventAbort += self._root_TitleObjectEventAbort;
            _root.TitleObjectEventStatus += self._root_TitleObjectEventStatus;
            _root.TitleObjectEventTaskMask += self._root_TitleObjectEventTaskMask;
            _root.TitleObjectEventGetTask += self._root_TitleObjectEventGetTask;
            _root.TitleObjectEventTaskInfo += self._root_TitleObjectEventTaskInfo;
            _root.TitleObjectEventGetLoopped += self._root_TitleObjectEventGetLoopped;
            _root.TitleObjectEventPlayInfo += self._root_TitleObjectEventPlayInfo;
            _root.TitleElementStart += self._root_TitleElementStart;
            _root.TitleElementFinishing += self._root_TitleElementFinishing;
            _root.TitleElementStop += self._root_TitleElementStop;
            _root.StopTimeChanged += _root_StopTimeChanged;
            _root.StatusChanged += _root_StatusChanged;
            _root.ScriptGetProperties += _root_GetProperties;
            _root.GetPropertyValue += _root_GetPropertyValue;
            _root.SetPropertyValue += _root_SetPropertyValue;
            _root.NeedBackGroundNotify += _root_NeedBackGroundNotify;
            _root.BackGroundNotify += _root_BackGroundNotify;
            _root.BeginInitialize += _root_BeginInitialize;
            _root.EndInitialize += _root_EndInitialize;
        }


        /// <summary>
        /// Removes exactly the delegates InitEvents added; the Unload handler calls it, after which
        /// these subscriptions no longer reach this instance.
        /// </summary>
        protected void UninitEvents()
        {
            IScriptBase self = this;
            _root.TitleObjectEventLoadTask -= self._root_TitleObjectEventLoadTask;
            _root.TitleObjectEventUnload -= self._root_TitleObjectEventUnload;
            _root.TitleObjectEventStart -= self._root_TitleObjectEventStart;
            _root.TitleObjectEventStop -= self._root_TitleObjectEventStop;
            _root.TitleObjectEventAbort -= self._root_TitleObjectEventAbort;
            _root.TitleObjectEventStatus -= self._root_TitleObjectEventStatus;
            _root.TitleObjectEventTaskMask -= self._root_TitleObjectEventTaskMask;
            _root.TitleObjectEventGetTask -= self._root_TitleObjectEventGetTask;
            _root.TitleObjectEventTaskInfo -= self._root_TitleObjectEventTaskInfo;
            _root.TitleObjectEventGetLoopped -= self._root_TitleObjectEventGetLoopped;
            _root.TitleObjectEventPlayInfo -= self._root_TitleObjectEventPlayInfo;
            _root.TitleElementStart -= self._root_TitleElementStart;
            _root.TitleElementFinishing -= self._root_TitleElementFinishing;
            _root.TitleElementStop -= self._root_TitleElementStop;
            _root.StopTimeChanged -= _root_StopTimeChanged;
            _root.StatusChanged -= _root_StatusChanged;
            _root.ScriptGetProperties -= _root_GetProperties;
            _root.GetPropertyValue -= _root_GetPropertyValue;
            _root.SetPropertyValue -= _root_SetPropertyValue;
            _root.NeedBackGroundNotify -= _root_NeedBackGroundNotify;
            _root.BackGroundNotify -= _root_BackGroundNotify;
            _root.BeginInitialize -= _root_BeginInitialize;
            _root.EndInitialize -= _root_EndInitialize;
        }
        #region получение и приём событий от движка

        /// <summary>
        /// A status is written back only when GetStatus returns something other than the -1
        /// sentinel; with the default GetStatus, e.Status and e.Handled are left as they were.
        /// </summary>
        void IScriptBase._root_TitleObjectEventStatus(object sender, ref TitleObjectEvenArgs e)
        {
            MELVETRORunTimeStatus newStatus = (MELVETRORunTimeStatus) e.Status;
            newStatus = GetStatus();
            if (newStatus != (MELVETRORunTimeStatus)(-1))
            {
                e.Status = (int)newStatus;
                e.Handled = true;
            }
        }

        /// <summary>
        /// All five play values are copied together when GetPlayInfo returns an object; a null
        /// leaves every field of e untouched.
        /// </summary>
        void IScriptBase._root_TitleObjectEventPlayInfo(object sender, ref TitleObjectEvenArgs e)
        {
            PlayInfoArgs info = GetPlayInfo();
            if (info != null)
            {
                e.Loopped = info.loopped;
                e.RestTime = info.restTime;
                e.Duration = info.duration;
                e.RestTimeAll = info.restTimeAll;
                e.GlobalTime = info.globalTime;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The task name comes in through e.StrParam; a non-null answer sends back the loop flag,
        /// duration and first stop time.
        /// </summary>
        void IScriptBase._root_TitleObjectEventTaskInfo(object sender, ref TitleObjectEvenArgs e)
        {
            TaskInfoArgs info = GetTaskInfo(e.StrParam);
            if (info != null)
            {
                e.Loopped = info.loopped;
                e.Duration = info.duration;
                e.FirstStop = info.firstStop;
                e.Handled = true;
            }
        }

        void IScriptBase._root_TitleObjectEventGetLoopped(object sender, ref TitleObjectEvenArgs e)
        {
            TaskInfoArgs info = GetLoopped();
            if (info != null)
            {
                e.Loopped = info.loopped;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the other query handlers this one clears e.Handled first, so a Handled value
        /// already set in e is reset when GetTask returns null.
        /// </summary>
        void IScriptBase._root_TitleObjectEventGetTask(object sender, ref TitleObjectEvenArgs e)
        {
            string task = GetTask();
            e.Handled = false;
            if (task != null)
            {
                e.Handled = true;
                e.StrParam = task;
            }
        }

        /// <summary>
        /// A null mask leaves e unchanged; any non-null string, even an empty one, goes back in
        /// StrParam and marks the event handled.
        /// </summary>
        void IScriptBase._root_TitleObjectEventTaskMask(object sender, ref TitleObjectEvenArgs e)
        {
            string mask = GetTaskMask();
            if (mask != null)
            {
                e.Handled = true;
                e.StrParam = mask;
            }
        }

        /// <summary>
        /// The fade duration is passed on unchanged; the event counts as handled only when the
        /// override returns true.
        /// </summary>
        void IScriptBase._root_TitleObjectEventAbort(object sender, ref TitleObjectEvenArgs e)
        {
            double fadeDuration = e.FadeDuration;
            if (Abort(fadeDuration))
                e.Handled = true;
        }

        /// <summary>
        /// Global time and fade duration are taken from e as given, and only a true result marks
        /// the event handled; Start below follows the same rule.
        /// </summary>
        void IScriptBase._root_TitleObjectEventStop(object sender, ref TitleObjectEvenArgs e)
        {
            double atGlobalTime = e.GlobalTime;
            double fadeDuration = e.FadeDuration;
            if (Stop(atGlobalTime, fadeDuration))
                e.Handled = true;
        }

        void IScriptBase._root_TitleObjectEventStart(object sender, ref TitleObjectEvenArgs e)
        {
            double atGlobalTime = e.GlobalTime;
            double fadeDuration = e.FadeDuration;
            if (Start(atGlobalTime, fadeDuration))
                e.Handled = true;

        }

        /// <summary>
        /// The finally block detaches all handlers even when Unload returns false or throws, so
        /// this event is the last one this instance receives through these subscriptions.
        /// </summary>
        void IScriptBase._root_TitleObjectEventUnload(object sender, ref TitleObjectEvenArgs e)
        {
            try
            {
                if (Unload())
                    e.Handled = true;
            }
            finally
            {
                UninitEvents();
            }
        }

        /// <summary>
        /// The default LoadTask returns false, so e stays unhandled unless a derived class accepts
        /// the task.
        /// </summary>
        void IScriptBase._root_TitleObjectEventLoadTask(object sender, ref TitleObjectEvenArgs e)
        {
            if (LoadTask(e.StrParam))
                e.Handled = true;
        }

        /// <summary>
        /// Overridable entry points: each default returns false, meaning not handled, so the
        /// handlers above leave e.Handled as they found it.
        /// </summary>
        public virtual bool LoadTask(string task)
        {
            return false;
        }

        public virtual bool Unload()
        {
            return false;
        }

        public virtual bool Start(double atGlobalTime, double fadeDuration)
        {
            return false;
        }

        public virtual bool Stop(double atGlobalTime, double fadeDuration)
        {
            return false;
        }

        public virtual bool Abort(double fadeDuration)
        {
            return false;
        }

        /// <summary>
        /// Override to report a status; returning (MELVETRORunTimeStatus)(-1) means "no opinion".
        /// </summary>
        public virtual MELVETRORunTimeStatus GetStatus()
        {
            return (MELVETRORunTimeStatus)(-1);
        }
        /// <summary>
        /// A null from GetTaskMask, GetTask, GetLoopped, GetTaskInfo or GetPlayInfo is the
        /// not-handled answer for the matching handler above.
        /// </summary>
        public virtual string GetTaskMask()
        {
            return null;
        }
        public virtual string GetTask()
        {
            return null;
        }
        public virtual TaskInfoArgs GetLoopped()
        {
            return null;
        }

        public virtual TaskInfoArgs GetTaskInfo(string task)
        {
            return null;
        }

        public virtual PlayInfoArgs GetPlayInfo()
        {
            return null;
        }


        /// <summary>
        /// Element notifications take lock(this), the same monitor as the status, property,
        /// background and initialization callbacks, so no two of those overrides run at once on one
        /// instance; the Start, Stop, Abort, load and query handlers take no lock.
        /// </summary>
        void IScriptBase._root_TitleElementStart(object sender, ref TitleElementStateEvenArgs e)
        {
            lock (this)
            {
                // The event's FirstStopShot and StopShot values arrive in the override as
                // firstStopTime and stopTime.
                OnElementStart(e.ElementName, e.ElementIndex, e.TaskId, e.GlobalTime, e.FirstStopShot, e.StopShot, e.Text);
            }
        }

        void IScriptBase._root_TitleElementFinishing(object sender, ref TitleElementStateEvenArgs e)
        {
            lock (this)
            {
                OnElementFinishing(e.ElementName, e.ElementIndex, e.TaskId, e.GlobalTime, e.Text);
            }
        }

        void IScriptBase._root_TitleElementStop(object sender, ref TitleElementStateEvenArgs e)
        {
            lock (this)
            {
                OnElementStop(e.ElementName, e.ElementIndex, e.TaskId, e.GlobalTime, e.Text);
            }
        }

        /// <summary>
        /// Empty defaults; a derived script overrides only the notifications it needs.
        /// </summary>
        public virtual void OnElementStart(string elementName, int elementIndex, int taskId,
            double globalTime, double firstStopTime, double stopTime, string text)
        {

        }

        public virtual void OnElementFinishing(string elementName, int elementIndex, int taskId,
            double globalTime, string text)
        {
        }

        public virtual void OnElementStop(string elementName, int elementIndex, int taskId,
            double globalTime, string text)
        {

        }

        #region Scripts' events

        /// <summary>
        /// Old and new status arrive as integers and are cast to MELVETRORunTimeStatus without a
        /// range check, so a value with no named member still reaches OnStatusChanged.
        /// </summary>
        private void _root_StatusChanged(object sender, ref StatusChangedEvenArgs e)
        {
            lock (this)
            {
                OnStatusChanged(e.ElementName, e.ElementIndex, (MELVETRORunTimeStatus) e.OldStatus,
                    (MELVETRORunTimeStatus) e.NewStatus);
            }
        }

        /// <summary>
        /// The new stop time is forwarded under the lock together with the element's name and
        /// index.
        /// </summary>
        private void _root_StopTimeChanged(object sender, ref StopTimeChangedEvenArgs e)
        {
            lock (this)
            {
                OnStopTimeChanged(e.ElementName, e.ElementIndex, e.NewStopTime);
            }
        }

        public virtual void OnStatusChanged(string elementName, int elementIndex, MELVETRORunTimeStatus oldStatus,
            MELVETRORunTimeStatus newStatus)
        {
        }

        public virtual void OnStopTimeChanged(string elementName, int elementIndex, double newStopTime)
        {
        }

        /// <summary>
        /// Serializes the property descriptions with BinaryFormatter into a byte array for the
        /// root. If GetProperties returns null, the out array is null and GetProperties is asked
        /// again on the next request, because only a non-null result is cached.
        /// </summary>
        private void _root_GetProperties(object sender, out byte[] binProperties)
        {
            lock (this)
            {
                if (_properties == null)
                    _properties = GetProperties();

                if (_properties == null)
                {
                    binProperties = null;
                    return;
                }

                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream memStream = new MemoryStream();
                formatter.Serialize(memStream, _properties);
                memStream.Flush();
                binProperties = memStream.GetBuffer();
            }
        }

        /// <summary>
        /// The returned array and its items must be serializable by BinaryFormatter, or the
        /// Serialize call in the handler above throws SerializationException.
        /// </summary>
        public virtual ScriptPropertyInfo[] GetProperties()
        {
            return null;
        }

        /// <summary>
        /// Setter requests are passed on by name under the instance lock; the default
        /// SetPropertyValue ignores them.
        /// </summary>
        void _root_SetPropertyValue(object sender, string name, object value)
        {
            lock (this)
            {
                SetPropertyValue(name, value);
            }
        }

        public virtual void SetPropertyValue(string name, object value)
        {
            
        }

        /// <summary>
        /// handled is taken from the value itself, so an override cannot report a property whose
        /// value is null as handled; the root sees it as unknown.
        /// </summary>
        object _root_GetPropertyValue(object sender, string name, out bool handled)
        {
            lock (this)
            {
                object result = GetPropertyValue(name);
                handled = (result != null);
                return result;
            }
        }


        /// <summary>
        /// Return null for names this script does not own; any non-null value marks the request
        /// handled.
        /// </summary>
        public virtual object GetPropertyValue(string name)
        {
            return null;
        }

        void _root_BackGroundNotify(object sender, string info)
        {
            lock (this)
            {
                OnBackGroundNotify(info);
            }
        }

        public virtual bool OnBackGroundNotify(string info)
        {
            return false;
        }

        /// <summary>
        /// One answer serves as both result and handled: the default false means neither wanted nor
        /// handled, and true sets both.
        /// </summary>
        bool _root_NeedBackGroundNotify(object sender, out bool handled)
        {
            lock (this)
            {
                bool result = NeedBackGroundNotify();
                handled = result;
                return result;
            }
        }

        public virtual bool NeedBackGroundNotify()
        {
            return false;
        }

        /// <summary>
        /// Begin and end of initialization are forwarded under the instance lock to overridable
        /// methods that do nothing by default.
        /// </summary>
        void _root_EndInitialize(object sender)
        {
            lock (this)
            {
                EndInitialize();
            }
        }

        void _root_BeginInitialize(object sender)
        {
            lock (this)
            {
                BeginInitialize();
            }
        }

        public virtual void BeginInitialize()
        {
        }

        public virtual void EndInitialize()
        {
        }

        #endregion 
        #endregion
    }
}
