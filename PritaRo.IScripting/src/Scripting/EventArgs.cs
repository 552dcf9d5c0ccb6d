/*
 * Defines the argument objects passed to scripting events: timing and task data for title objects,
 * state, stop-time and status changes for named elements, and notices from a script host about
 * namespaces, renamed or added global items, lifecycle and compile errors. Every class is marked
 * serializable so its instances can be serialized. The element, stop-time and status classes have
 * only private setters, so their values are fixed at construction. TitleObjectEvenArgs keeps most
 * values settable, so a handler holding the same object can write results back. PlayInfoArgs and
 * TaskInfoArgs hold plain fields whose names mirror timing properties of TitleObjectEvenArgs.
 */
using System;
using System.Collections.Generic;
using Microsoft.JScript.Vsa;
using SLTitleSecurity;

namespace PritaRo.Scripting
{
    /// <summary>
    /// Public mutable fields with no behavior; restTimeAll, restTime, duration, globalTime and
    /// loopped match RestTimeAll, RestTime, Duration, GlobalTime and Loopped on
    /// TitleObjectEvenArgs.
    /// </summary>
    [Serializable]
    public class PlayInfoArgs
    {
        public double restTimeAll;
        public double restTime;
        public double duration;
        public double globalTime;
        public bool loopped;
    }
    /// <summary>
    /// Holds the same three values that TitleObjectEvenArgs carries as Duration, FirstStop and
    /// Loopped.
    /// </summary>
    [Serializable]
    public class TaskInfoArgs
    {
        public double duration, firstStop;
        public bool loopped;
    }
    /// <summary>
    /// Shared argument object for title-object events; EventType is fixed by the constructor, and
    /// every other value starts at zero, false or an empty string until set.
    /// </summary>
    [Serializable]
    public class TitleObjectEvenArgs : EventArgs
    {
        #region variables
        /// <summary>
        /// Starts as an empty string rather than null, so StrParam is only null if a caller assigns
        /// null.
        /// </summary>
        string _strParam = "";
        /// <summary>
        /// A handler sets this to report that it dealt with the event; the raiser keeps the same
        /// object and can read the flag after invoking handlers.
        /// </summary>
        private bool _handled;
        string _eventType = "";
        private double _globalTime;
        /// <summary>
        /// Only the three-argument constructor sets this, and there is no setter, so it stays 0 for
        /// objects built by the other constructors.
        /// </summary>
        private double _fadeDuration;
        private int _status;
        private bool _looped;
        private double _duration;
        private double _restTime;
        private double _restTimeAll;
        private double _firstStop;



        #endregion

        #region properties
        public String StrParam
        {
            get { return _strParam; }
            set { _strParam = value; }
        }
        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }
        /// <summary>
        /// Read-only, so the event kind can only be chosen when the object is built.
        /// </summary>
        public String EventType
        {
            get { return _eventType; }
        }

        public double GlobalTime
        {
            get { return _globalTime; }
            set { _globalTime = value; }
        }

        public double FadeDuration
        {
            get { return _fadeDuration; }
        }

        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool Loopped
        {
            get { return _looped; }
            set { _looped = value; }
        }

        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public double RestTime
        {
            get { return _restTime; }
            set { _restTime = value; }
        }

        public double RestTimeAll
        {
            get { return _restTimeAll; }
            set { _restTimeAll = value; }
        }

        public double FirstStop
        {
            get { return _firstStop; }
            set { _firstStop = value; }
        }

        #endregion

        #region construction and destruction

        /// <summary>
        /// The other constructors chain here first, so EventType is set before any other value.
        /// </summary>
        public TitleObjectEvenArgs(string eventType)
            : base()
        { _eventType = eventType; }
        /// <summary>
        /// Example: new TitleObjectEvenArgs(kind, 12.5, 0.3) gives GlobalTime 12.5 and FadeDuration
        /// 0.3, with every other value at its default.
        /// </summary>
        public TitleObjectEvenArgs(string eventType, double globalTime, double fadeDuration)
            : this(eventType)
        {
            _fadeDuration = fadeDuration;
            _globalTime = globalTime;
        }
        /// <summary>
        /// Stores the task text in StrParam and leaves all timing values at zero.
        /// </summary>
        public TitleObjectEvenArgs(string eventType, string task)
            : this(eventType)
        {
            this.StrParam = task;
        }
        #endregion
    }

    /// <summary>
    /// Describes one element's state at a given global time; all setters are private, so the object
    /// cannot change after construction.
    /// </summary>
    [Serializable]
    public class TitleElementStateEvenArgs : EventArgs
    {
        #region properties

        /// <summary>
        /// 文
        /// </summary>
        public string Text { get; private set; }

        public double GlobalTime { get; private set; }

        public double FirstStopShot { get; private set; }

        public double StopShot { get; private set; }

        public int TaskId { get; private set; }

        public int ElementIndex { get; private set; }

        public string ElementName { get; private set; }

        #endregion

        #region construction

        /// <summary>
        /// This overload takes no stop times, so FirstStopShot and StopShot are filled with -1; the
        /// seven-argument overload sets them explicitly.
        /// </summary>
        public TitleElementStateEvenArgs(string elementName, int elementIndex, int taskId, double globalTime, string text)
        {
            Text = text;
            GlobalTime = globalTime;
            FirstStopShot = -1;
            StopShot = -1;
            TaskId = taskId;
            ElementIndex = elementIndex;
            ElementName = elementName;
        }

        public TitleElementStateEvenArgs(string elementName, int elementIndex, int taskId, double globalTime,
            double firstStopShot, double stopShot, string text)
        {
            Text = text;
            GlobalTime = globalTime;
            FirstStopShot = firstStopShot;
            StopShot = stopShot;
            TaskId = taskId;
            ElementIndex = elementIndex;
            ElementName = elementName;
        }
        #endregion
    }

    /// <summary>
    /// Fixed at construction: the element's name and index plus the stop time it received.
    /// </summary>
    [Serializable]
    public class StopTimeChangedEvenArgs : EventArgs
    {
        #region Properties

        public double NewStopTime { get; private set; }

        public int ElementIndex { get; private set; }

        public string ElementName { get; private set; }

        #endregion

        #region construction

        public StopTimeChangedEvenArgs(string elementName, int elementIndex, double newStopTime)
            : base()
        {
            NewStopTime = newStopTime;
            ElementIndex = elementIndex;
            ElementName = elementName;
        }

        #endregion
    }
    /// <summary>
    /// Carries both the old and the new status code, so a handler can compare them without keeping
    /// its own copy.
    /// </summary>
    [Serializable]
    public class StatusChangedEvenArgs : EventArgs
    {
        #region properties

        public int OldStatus { get; private set; }

        public int NewStatus { get; private set; }

        public int ElementIndex { get; private set; }

        public string ElementName { get; private set; }

        #endregion

        #region construction

        public StatusChangedEvenArgs(string elementName, int elementIndex, int oldStatus, int newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
            ElementIndex = elementIndex;
            ElementName = elementName;
        }
        #endregion
    }

    /// <summary>
    /// The import list is created with the object and is never null.
    /// </summary>
    [Serializable]
    public class VsaScriptingHostNamespacesNeededEventArgs : EventArgs
    {
        protected IJSVsaScriptingHost _host;
        protected List<string> _imports = new List<string>();

        public VsaScriptingHostNamespacesNeededEventArgs(IJSVsaScriptingHost host)
            : base()
        {
            _host = host;
        }

        /// <summary>
        /// Returns the live list, not a copy, so strings a handler adds are visible to anyone
        /// holding the same args object.
        /// </summary>
        public List<string> ImportsCollection
        {
            get
            {
                return _imports;
            }
        }

        public IJSVsaScriptingHost Host
        {
            get
            {
                return (_host);
            }
        }
    }

    /// <summary>
    /// Carries the host plus the item name before and after the rename; all three are fixed at
    /// construction.
    /// </summary>
    [Serializable]
    public class ItemRenamedEventArgs : EventArgs
    {
        protected IJSVsaScriptingHost _host;
        protected string _oldName;
        protected string _newName;

        #region construction and destruction

        public ItemRenamedEventArgs(IJSVsaScriptingHost host, string oldName, string newName)
            : base()
        {
            _host = host;
            _oldName = oldName;
            _newName = newName;
        }

        public IJSVsaScriptingHost Host
        {
            get
            {
                return (_host);
            }
        }

        public string OldName
        {
            get
            {
                return (_oldName);
            }
        }

        public string NewName
        {
            get
            {
                return (_newName);
            }
        }
        #endregion

    }

    /// <summary>
    /// Carries the host, the global item and the Added flag chosen by the raiser; none of them can
    /// change after construction.
    /// </summary>
    [Serializable]
    public class GlogalItemEventArgs : EventArgs
    {
        protected IJSVsaScriptingHost _host;
        protected IJSVsaGlobalItem _item;
        protected bool _added;

        #region construction and destruction

        public GlogalItemEventArgs(IJSVsaScriptingHost host, IJSVsaGlobalItem item, bool added)
            : base()
        {
            _host = host;
            _item = item;
            _added = added;
        }

        public IJSVsaScriptingHost Host
        {
            get
            {
                return (_host);
            }
        }

        public IJSVsaGlobalItem Item
        {
            get
            {
                return (_item);
            }
        }

        public bool Added
        {
            get
            {
                return (_added);
            }
        }
        #endregion

    }

    /// <summary>
    /// Carries only the host; every event of IJSVsaScriptingHost typed as ScriptingHostEventHandler
    /// passes this class.
    /// </summary>
    [Serializable]
    public class VsaScriptingHostEventArgs : EventArgs
    {
        protected IJSVsaScriptingHost _host;

        #region construction and destruction

        public VsaScriptingHostEventArgs(IJSVsaScriptingHost host)
            : base()
        {
            _host = host;
        }

        #endregion

        public IJSVsaScriptingHost Host
        {
            get
            {
                return (_host);
            }
        }
    }

    /// <summary>
    /// Wraps the IJSVsaError reported during compilation; the Exception property returns that error
    /// object itself, not a .NET exception.
    /// </summary>
    [Serializable]
    public class VsaScriptingHostCompileErrorEventEventArgs : EventArgs
    {
        protected IJSVsaError _exception;

        public VsaScriptingHostCompileErrorEventEventArgs(IJSVsaError exception)
        {
            _exception = exception;
        }

        public IJSVsaError Exception
        {
            get
            {
                return (_exception);
            }
        }

    }
}
