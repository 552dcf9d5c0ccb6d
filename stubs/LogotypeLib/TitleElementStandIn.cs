// Stand-in for one of the renderer's title elements: a table of properties with their values and a
// runtime that keeps its task, status, frames and alpha and raises the element events. It draws
// nothing; a task is a text (or a text file) of lines, each shown for FramesPerLine frames.
using System;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace LogotypeLib
{
    public class TitleElementStandIn : ISLTMTitleDesign, ISLTMTitleRunTime, ISLTMTitleChiefElement, ISLTMTitleRunTime5,
        ISLTMTitleCommonAlpha, ISLTMTitleSubProperties, ISLTMTitleCustomUIEditor2, ISLTMTitleFDOnAirNotify, ISLTMTitleEvents
    {
        const MELVETROPropertyFlags Shown = MELVETROPropertyFlags.SLPF_BROWSABLE;
        const MELVETROPropertyFlags Editable = Shown | MELVETROPropertyFlags.SLPF_WRITE_RUNTIME | MELVETROPropertyFlags.SLPF_MERGABLE;
        const MELVETROPropertyFlags Info = Shown | MELVETROPropertyFlags.SLPF_READ_ONLY | MELVETROPropertyFlags.SLPF_NO_SERIALIZATION;
        const MELVETROPropertyFlags SubShown = MELVETROPropertyFlags.SLTMF_VISIBLE | MELVETROPropertyFlags.SLTMF_MERGABLEVAL;
        const int NameIndex = 1, TaskIndex = 6, FontIndex = 11;
        const string TaskMask = "Text task (*.txt)|*.txt|";
        const int InvalidData = unchecked((int)0x80042000);

        /// <summary>Set by the element's creator: where the custom editor control of Caption lives.</summary>
        public string CustomEditorDll = "";
        public string CustomEditorGuid = "";
        public UITypeEditorEditStyle CustomEditorStyle = UITypeEditorEditStyle.Modal;

        readonly MELVETROPropertyInfo[] _infos =
        {
            Prop("Type", MELVETROKnownTypes.MELVETRO_STRING, Info, "TitleElementStandIn", null),
            Prop("Name", MELVETROKnownTypes.MELVETRO_STRING, Shown, "Element", null),
            Prop("Position", MELVETROKnownTypes.MELVETRO_POINT, Editable, new int[] { 0, 0 }, null),
            Prop("Size", MELVETROKnownTypes.MELVETRO_SIZE, Editable, new int[] { 720, 576 }, null),
            Prop("ZOrder", MELVETROKnownTypes.MELVETRO_INT, Shown, 0, new int[] { 0, 9999 }),
            Prop("Clip", MELVETROKnownTypes.MELVETRO_RECT, Editable, new int[] { 0, 0, 720, 576 }, null),
            Prop("Task", MELVETROKnownTypes.MELVETRO_FILENAME, Shown | MELVETROPropertyFlags.SLPF_WRITE_RUNTIME | MELVETROPropertyFlags.SLPF_TASK,
                "", TaskMask + "All files (*.*)|*.*"),
            Prop("FramesPerLine", MELVETROKnownTypes.MELVETRO_INT, Editable, 25, new int[] { 1, 10000 }),
            Prop("Speed", MELVETROKnownTypes.MELVETRO_DOUBLE, Editable | MELVETROPropertyFlags.SLPF_CUSTOMPROPERTYUI, 1.0, new double[] { 0.0, 10.0 }),
            Prop("TimeOffset", MELVETROKnownTypes.MELVETRO_INT64, Editable, 0L, new long[] { 0, 1L << 40 }),
            Prop("BackColor", MELVETROKnownTypes.MELVETRO_COLOR, Editable, unchecked((int)0xFF000000), null),
            Prop("Font", MELVETROKnownTypes.MELVETRO_STRING, Editable | MELVETROPropertyFlags.SLPF_SUBPROPERTIES, "Sans", null),
            Prop("Caption", MELVETROKnownTypes.MELVETRO_STRING, Editable | MELVETROPropertyFlags.SLPF_CUSTOMPROPERTYUI, "", null),
            Prop("PlayMode", MELVETROKnownTypes.MELVETRO_ENUM, Editable | MELVETROPropertyFlags.SLPF_DONTCHECKRANGE, 0, new string[] { "Once", "Loop" }),
            Prop("OnAirNotify", MELVETROKnownTypes.MELVETRO_ENUM, Shown, 0, new string[] { "Off", "On" }),
            Prop("LastNotify", MELVETROKnownTypes.MELVETRO_STRING, Info, "", null),
            Prop("Layer", MELVETROKnownTypes.MELVETRO_INT, Info, 0, new int[] { 0, int.MaxValue }),
        };
        readonly MELVETROPropertyInfo[] _fontInfos =
        {
            Prop("Height", MELVETROKnownTypes.SLTMKT_INT32, SubShown, 32, new int[] { 8, 200 }),
            Prop("Outline", MELVETROKnownTypes.SLTMKT_FLOAT, SubShown, 1.0, new double[] { 0.0, 10.0 }),
            Prop("Shadow", MELVETROKnownTypes.SLTMKT_COLOR, SubShown, System.Drawing.Color.FromArgb(128, 0, 0, 0), null),
        };
        readonly object[] _values, _fontValues;
        readonly bool[] _dummy;
        string[] _lines = new string[0];
        int _taskId, _start, _stop;
        MELVETRORunTimeStatus _status = MELVETRORunTimeStatus.rtsUnknown;

        public TitleElementStandIn()
        {
            _values = Defaults(_infos);
            // Sub-property values are kept as the types their grid rows show (int, double, Color).
            _fontValues = _fontInfos.Select(info => info.defaultVal).ToArray();
            for (int i = 0; i < _fontInfos.Length; i++)
            {
                _fontInfos[i].index = i;
            }
            _dummy = new bool[_infos.Length];
        }

        static MELVETROPropertyInfo Prop(string name, MELVETROKnownTypes type, MELVETROPropertyFlags flags, object defaultVal, object extra)
        {
            MELVETROPropertyInfo info = new MELVETROPropertyInfo();
            info.name = info.displayName = name;
            info.type = type;
            info.category = "Element";
            info.descr = name;
            info.defaultVal = defaultVal;
            info.attributes = flags;
            info.extra = extra;
            return info;
        }

        static object[] Defaults(MELVETROPropertyInfo[] infos)
        {
            object[] values = new object[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                infos[i].index = i;
                values[i] = Coerce(infos[i], infos[i].defaultVal);
            }
            return values;
        }

        static int IndexOf(MELVETROPropertyInfo[] infos, string name)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].name == name)
                    return i;
            }
            throw new ArgumentException("Unknown property " + name, "name");
        }

        /// <summary>Turns a value into the form the property keeps, as a COM variant change would.</summary>
        static object Coerce(MELVETROPropertyInfo info, object value)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (info.type)
            {
                case MELVETROKnownTypes.MELVETRO_INT:
                case MELVETROKnownTypes.MELVETRO_COLOR:
                    return Convert.ToInt32(value, inv);
                case MELVETROKnownTypes.MELVETRO_ENUM:
                    int i = Convert.ToInt32(value, inv);
                    if (i < 0 || i >= ((string[])info.extra).Length)
                        throw new ArgumentOutOfRangeException(info.name, value, null);
                    return i;
                case MELVETROKnownTypes.MELVETRO_INT64:
                    return Convert.ToInt64(value, inv);
                case MELVETROKnownTypes.MELVETRO_DOUBLE:
                    return Convert.ToDouble(value, inv);
                case MELVETROKnownTypes.MELVETRO_RECT:
                case MELVETROKnownTypes.MELVETRO_POINT:
                case MELVETROKnownTypes.MELVETRO_SIZE:
                    int[] a = (int[])((int[])value).Clone();
                    if (a.Length != (info.type == MELVETROKnownTypes.MELVETRO_RECT ? 4 : 2))
                        throw new ArgumentException("Wrong length of " + info.name, "value");
                    return a;
                default:
                    return Convert.ToString(value, inv);
            }
        }

        static object Copy(object value)
        {
            int[] a = value as int[];
            return a != null ? a.Clone() : value;
        }

        #region ISLTMTitleDesign
        public string name
        {
            get { return (string)_values[NameIndex]; }
        }

        public int PropertyCount
        {
            get { return _infos.Length; }
        }

        public MELVETROPropertyInfo GetPropInfo(int index)
        {
            MELVETROPropertyInfo info = _infos[index];
            if (_dummy[index])
                info.attributes |= MELVETROPropertyFlags.SLPF_DUMMY;
            return info;
        }

        public object get_Prop(int index)
        {
            return Copy(_values[index]);
        }

        public void set_Prop(int index, object value)
        {
            if (index == TaskIndex)
            {
                // A single line with a folder part names a task file; anything else is the task text.
                string task = Convert.ToString(value, CultureInfo.InvariantCulture);
                bool isFile = task.IndexOfAny(new char[] { '/', '\\' }) >= 0 && task.IndexOfAny(new char[] { '\r', '\n' }) < 0;
                LoadTaskEx(task, isFile ? ETaskType.eTaskFile : ETaskType.eTaskText);
                return;
            }
            _values[index] = Coerce(_infos[index], value);
        }

        public object get_NProp(string name)
        {
            return get_Prop(IndexOf(_infos, name));
        }

        public void set_NProp(string name, object value)
        {
            set_Prop(IndexOf(_infos, name), value);
        }
        #endregion

        #region ISLTMTitleRunTime
        public event StatusChangedHandler StatusChanged;
        public event StopTimeChangedHandler StopTimeChanged;
        public event ElementStartHandler ElementStart;
        public event ElementStateHandler ElementFinishing;
        public event ElementStateHandler ElementStop;

        public void Init(object target, object resourceHolder, int zOrder)
        {
            // The z-order the element is drawn at; the ZOrder property keeps 0 for "given here".
            set_NProp("Layer", zOrder);
        }

        public void Uninit()
        {
            _status = MELVETRORunTimeStatus.rtsUnknown;
        }

        public double FrameRate { get; set; } = 25;
        public double Volume { get; set; }
        public bool Mute { get; set; }

        public MELVETRORunTimeStatus Status
        {
            get { return _status; }
        }

        public string TaskName
        {
            get { return (string)_values[TaskIndex]; }
        }

        public string GetFileMask()
        {
            return TaskMask;
        }

        static string[] ReadTask(string task, ETaskType taskType)
        {
            if (string.IsNullOrEmpty(task))
                return new string[0];
            if (taskType == ETaskType.eTaskFile)
            {
                if (!File.Exists(task))
                    throw new COMException("No task file " + task, InvalidData);
                task = File.ReadAllText(task);
            }
            return task.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Loads a task in place of the current one; "" clears it. Returns the task id.</summary>
        public int LoadTaskEx(string task, ETaskType taskType)
        {
            _lines = ReadTask(task, taskType);
            _values[TaskIndex] = task ?? "";
            return ++_taskId;
        }

        /// <summary>Appends the lines of a task to the current one.</summary>
        public int AddTask(string task, ETaskType taskType)
        {
            string[] lines = ReadTask(task, taskType);
            if (TaskName == "")
                _values[TaskIndex] = task ?? "";
            _lines = _lines.Concat(lines).ToArray();
            return ++_taskId;
        }

        /// <summary>Replaces the task and leaves the status as it is.</summary>
        public int ChangeTask(string task, ETaskType taskType)
        {
            return LoadTaskEx(task, taskType);
        }

        void TaskInfo(int lines, out int loops, out int duration, out int firstStop)
        {
            int perLine = (int)get_NProp("FramesPerLine");
            duration = lines * perLine;
            firstStop = lines > 0 ? perLine : 0;
            loops = lines > 0 ? (int)get_NProp("PlayMode") : 0;
        }

        public void GetTaskInfoEx(string task, ETaskType taskType, out int loops, out int duration, out int firstStop)
        {
            TaskInfo(ReadTask(task, taskType).Length, out loops, out duration, out firstStop);
        }

        string Text
        {
            get { return _lines.Length > 0 ? _lines[0] : ""; }
        }

        void SetStatus(MELVETRORunTimeStatus status)
        {
            MELVETRORunTimeStatus old = _status;
            _status = status;
            if (old != status)
                StatusChanged?.Invoke(old, status);
        }

        public void Start(int start, int fade)
        {
            int loops, duration, firstStop;
            TaskInfo(_lines.Length, out loops, out duration, out firstStop);
            _start = start;
            _stop = start + duration;
            SetStatus(MELVETRORunTimeStatus.eRunning);
            ElementStart?.Invoke(_taskId, start, start + firstStop, _stop, Text);
        }

        public void Stop(int stop, int fade)
        {
            ((ISLTMTitleChiefElement)this).Stop(stop, fade);
        }

        int ISLTMTitleChiefElement.Stop(int stop, int fade)
        {
            // Nothing plays here, so the current frame is the start frame; a negative stop is a
            // delay from it.
            _stop = stop >= 0 ? stop : _start - stop;
            StopTimeChanged?.Invoke(_stop);
            ElementFinishing?.Invoke(_taskId, _stop, Text);
            ElementStop?.Invoke(_taskId, _stop + fade, Text);
            SetStatus(MELVETRORunTimeStatus.eStopped);
            return _stop;
        }

        public void Abort(int fade)
        {
            _stop = _start;
            ElementStop?.Invoke(_taskId, _start + fade, Text);
            SetStatus(MELVETRORunTimeStatus.eStopped);
        }

        public void GetPlayInfo(out int globalTime, out int durationAll, out int durationOne, out int loops)
        {
            int firstStop;
            TaskInfo(_lines.Length, out loops, out durationOne, out firstStop);
            globalTime = _start;
            durationAll = _stop - _start;
        }

        public void SetTaskDummy(int dummy)
        {
            _dummy[TaskIndex] = dummy != 0;
        }

        public void SetPropertyDummy(string name, int dummy)
        {
            _dummy[IndexOf(_infos, name)] = dummy != 0;
        }
        #endregion

        #region ISLTMTitleCommonAlpha
        public int Alpha { get; set; } = 255;

        /// <summary>Nothing is drawn, so the alpha takes at once the value the fade ends on.</summary>
        public void Interpolate(int start, int length, int toAlpha)
        {
            Alpha = toAlpha;
        }
        #endregion

        #region ISLTMTitleSubProperties
        MELVETROPropertyInfo[] SubInfos(int index)
        {
            return index == FontIndex ? _fontInfos : new MELVETROPropertyInfo[0];
        }

        public int SubPropCount(int index)
        {
            return SubInfos(index).Length;
        }

        public MELVETROPropertyInfo GetSubPropInfo(int index, int subIndex)
        {
            return SubInfos(index)[subIndex];
        }

        public object get_SubProp(int index, string subName)
        {
            return _fontValues[IndexOf(SubInfos(index), subName)];
        }

        public void set_SubProp(int index, string subName, object value)
        {
            _fontValues[IndexOf(SubInfos(index), subName)] = value;
        }
        #endregion

        #region ISLTMTitleCustomUIEditor2
        public UITypeEditorEditStyle GetEditorType(int index)
        {
            bool custom = (_infos[index].attributes & MELVETROPropertyFlags.SLPF_CUSTOMPROPERTYUI) != 0;
            return custom ? CustomEditorStyle : UITypeEditorEditStyle.None;
        }

        public void GetEditorInfo(int index, out string dllPath, out string controlGuid)
        {
            dllPath = CustomEditorDll;
            controlGuid = CustomEditorGuid;
        }

        public string GetCustomEditorMenuString(int index)
        {
            return _infos[index].displayName + " editor...";
        }

        public string GetStandartEditorMenuString(int index)
        {
            return "Standard editor";
        }
        #endregion

        #region ISLTMTitleFDOnAirNotify
        public int NeedFDOnAirNotify()
        {
            return (int)get_NProp("OnAirNotify");
        }

        public void OnFDOnAirNotify(string info)
        {
            set_NProp("LastNotify", info);
        }
        #endregion
    }
}
