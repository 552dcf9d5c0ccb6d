// Stand-in for the renderer's COM type library (Interop.LogotypeLib): the enums, the property
// description and the interfaces that PritaRo calls on a region's element. TitleElementStandIn.cs
// holds one element that implements them without rendering anything.
using System;
using System.Drawing.Design;

namespace LogotypeLib
{
    /// <summary>Run-time status of an element; -1 is used by callers as "not handled".</summary>
    public enum MELVETRORunTimeStatus
    {
        rtsUnknown = 0,
        eRunning = 1,
        eStopped = 2,
        MELVETRORunTimeStatus_Finished = 3
    }

    public enum ETaskType
    {
        eTaskFile = 0,
        eTaskText = 1
    }

    /// <summary>Kinds of property values; the SLTMKT_ names are the same kinds.</summary>
    public enum MELVETROKnownTypes
    {
        MELVETRO_INT,
        MELVETRO_INT64,
        MELVETRO_DOUBLE,
        MELVETRO_STRING,
        MELVETRO_RECT,
        MELVETRO_POINT,
        MELVETRO_SIZE,
        MELVETRO_FILENAME,
        MELVETRO_COLOR,
        MELVETRO_ENUM,
        SLTMKT_INT32 = MELVETRO_INT,
        SLTMKT_INT64 = MELVETRO_INT64,
        SLTMKT_FLOAT = MELVETRO_DOUBLE,
        SLTMKT_STRING = MELVETRO_STRING,
        SLTMKT_RECTANGLE = MELVETRO_RECT,
        SLTMKT_POINT = MELVETRO_POINT,
        SLTMKT_SIZE = MELVETRO_SIZE,
        SLTMKT_FILENAME = MELVETRO_FILENAME,
        SLTMKT_COLOR = MELVETRO_COLOR,
        SLTMKT_ENUM = MELVETRO_ENUM
    }

    [Flags]
    public enum MELVETROPropertyFlags
    {
        SLPF_MERGABLE = 0x1,
        SLPF_SUBPROPERTIES = 0x2,
        SLPF_CUSTOMPROPERTYUI = 0x4,
        SLPF_NO_EDITOR = 0x8,
        SLPF_DEPRECATED = 0x10,
        SLPF_NO_SERIALIZATION = 0x20,
        SLPF_READ_ONLY = 0x40,
        SLPF_WRITE_RUNTIME = 0x80,
        SLPF_TASK = 0x100,
        SLPF_DUMMY = 0x200,
        SLPF_BROWSABLE = 0x400,
        SLPF_DESIGNTIME_ONLY = 0x800,
        SLPF_DONTCHECKRANGE = 0x1000,
        SLTMF_MERGABLEVAL = SLPF_MERGABLE,
        SLTMF_READONLY = SLPF_READ_ONLY,
        SLTMF_VISIBLE = SLPF_BROWSABLE
    }

    /// <summary>
    /// One property of an element. extra: int[2], long[2] or double[2] min-max, string[] enum
    /// labels, or the file filter string.
    /// </summary>
    [Serializable]
    public struct MELVETROPropertyInfo
    {
        public string name;
        public string displayName;
        public MELVETROKnownTypes type;
        public string category;
        public string descr;
        public object defaultVal;
        public int index;
        public MELVETROPropertyFlags attributes;
        public object extra;
    }

    public delegate void StatusChangedHandler(MELVETRORunTimeStatus oldStatus, MELVETRORunTimeStatus newStatus);
    public delegate void StopTimeChangedHandler(int newStopTime);
    public delegate void ElementStartHandler(int taskId, int globalShot, int firstStopShot, int stopShot, string text);
    public delegate void ElementStateHandler(int taskId, int globalShot, string text);

    /// <summary>
    /// Property values: int, long, double, string, int[4] rectangle, int[2] point or size, ARGB int
    /// colour, int enum index.
    /// </summary>
    public interface ISLTMTitleDesign
    {
        string name { get; }
        int PropertyCount { get; }
        MELVETROPropertyInfo GetPropInfo(int index);
        object get_Prop(int index);
        void set_Prop(int index, object value);
        object get_NProp(string name);
        void set_NProp(string name, object value);
    }

    /// <summary>Times are in frames.</summary>
    public interface ISLTMTitleRunTime
    {
        void Init(object target, object resourceHolder, int zOrder);
        void Uninit();
        double FrameRate { get; set; }
        double Volume { get; set; }
        bool Mute { get; set; }
        string TaskName { get; }
        string GetFileMask();
        int LoadTaskEx(string task, ETaskType taskType);
        int AddTask(string task, ETaskType taskType);
        int ChangeTask(string task, ETaskType taskType);
        void GetTaskInfoEx(string task, ETaskType taskType, out int loops, out int duration, out int firstStop);
        void Start(int start, int fade);
        void Stop(int stop, int fade);
        void Abort(int fade);
        void GetPlayInfo(out int globalTime, out int durationAll, out int durationOne, out int loops);
        void SetTaskDummy(int dummy);
        MELVETRORunTimeStatus Status { get; }
    }

    public interface ISLTMTitleChiefElement
    {
        /// <summary>Returns the stop frame chosen.</summary>
        int Stop(int stop, int fade);
    }

    public interface ISLTMTitleRunTime5
    {
        void SetPropertyDummy(string name, int dummy);
    }

    public interface ISLTMTitleCommonAlpha
    {
        int Alpha { get; set; }
        void Interpolate(int start, int length, int toAlpha);
    }

    public interface ISLTMTitleSubProperties
    {
        int SubPropCount(int index);
        MELVETROPropertyInfo GetSubPropInfo(int index, int subIndex);
        object get_SubProp(int index, string subName);
        void set_SubProp(int index, string subName, object value);
    }

    public interface ISLTMTitleCustomUIEditor
    {
        UITypeEditorEditStyle GetEditorType(int index);
        void GetEditorInfo(int index, out string dllPath, out string controlGuid);
    }

    public interface ISLTMTitleCustomUIEditor2 : ISLTMTitleCustomUIEditor
    {
        string GetCustomEditorMenuString(int index);
        string GetStandartEditorMenuString(int index);
    }

    public interface ISLTMTitleFDOnAirNotify
    {
        int NeedFDOnAirNotify();
        void OnFDOnAirNotify(string info);
    }

    /// <summary>What a region hears from its element.</summary>
    public interface ISLTMTitleEvents
    {
        event StatusChangedHandler StatusChanged;
        event StopTimeChangedHandler StopTimeChanged;
        event ElementStartHandler ElementStart;
        event ElementStateHandler ElementFinishing;
        event ElementStateHandler ElementStop;
    }

    // The registered-element enumeration of COM component categories; declared so the code
    // builds, not run here.
    public interface ICatInformation
    {
        void RemoteEnumClassesOfCategories(uint cImplemented, ref Guid rgcatidImpl, uint cRequired, ref Guid rgcatidReq, out IEnumGUID ppenumClsid);
    }

    public interface IEnumGUID
    {
        void RemoteNext(uint celt, out Guid rgelt, out uint pceltFetched);
    }

    public interface IEnumExternalElement
    {
        void Reset();
        int Next(ref ElementCLSID clsid);
    }

    public struct ElementCLSID
    {
        public Guid _guid;
        public int _cat;
    }

    public static class ExpressSourceTemplate
    {
        public enum eSourceSoftwareID
        {
            GENERIC = 0
        }
    }
}
