using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;
using ExtendedInterface.Windows.Forms;
using LogotypeLib;
using PritaRo.Scripting;
using PritaRo.TitleProperties;

namespace PritaRo
{
    /// <summary>
    /// One region of a title object: it wraps one renderer element (TitleComObject) and shows the
    /// element's properties as TitlePropertySpecs in PropertyBag. The caller's
    /// TitleObjectBase.DeserializeRegion makes the element and the region.
    /// </summary>
    public class TitleRegionBase : IDisposable
    {
        /// <summary>
        /// Design property 1 is the region's name, and 4 is its z-order (0: handed out in Init).
        /// </summary>
        public const int NamePropertyIndex = 1;
        public const int ZOrderPropertyIndex = 4;

        public const string strRegionXMLNode = "region";
        public const string strNameXMLAttr = "name";
        public const string strElementXMLAttr = "element";

        /// <summary>
        /// Alignment grid of the title editor.
        /// </summary>
        public static int defAlignX = 8;
        public static int defAlignY = 8;

        private static int _count = 0;

        /// <summary>
        /// Process-wide map of the z-orders set on regions to their regions; 0 is never stored.
        /// </summary>
        public static readonly Hashtable ZOrderCollection = new Hashtable();

        /// <summary>
        /// Restarts the count that names regions whose element has no name.
        /// </summary>
        public static void ResetCount()
        {
            _count = 0;
        }

        #region events

        public class StatusChangedEventArgs : EventArgs
        {
            public readonly TitleRegionBase region;
            public readonly MELVETRORunTimeStatus OldStatus;
            public readonly MELVETRORunTimeStatus NewStatus;

            public StatusChangedEventArgs(TitleRegionBase region, MELVETRORunTimeStatus oldStatus, MELVETRORunTimeStatus newStatus)
            {
                this.region = region;
                OldStatus = oldStatus;
                NewStatus = newStatus;
            }
        }

        /// <summary>
        /// NewStopTime is in frames.
        /// </summary>
        public class StopTimeChangedEventArgs : EventArgs
        {
            public readonly TitleRegionBase region;
            public readonly int NewStopTime;

            public StopTimeChangedEventArgs(TitleRegionBase region, int newStopTime)
            {
                this.region = region;
                NewStopTime = newStopTime;
            }
        }

        /// <summary>
        /// Id is the task id; the shots are frames.
        /// </summary>
        public class ElementStateChangedEventArgs : EventArgs
        {
            public readonly TitleRegionBase region;
            public readonly int Id;
            public readonly int GlobalShot;
            public readonly int FirstStopShot;
            public readonly int StopShot;
            public readonly string Text;

            public ElementStateChangedEventArgs(TitleRegionBase region, int id, int globalShot, int firstStopShot, int stopShot, string text)
            {
                this.region = region;
                Id = id;
                GlobalShot = globalShot;
                FirstStopShot = firstStopShot;
                StopShot = stopShot;
                Text = text;
            }
        }

        public delegate void StatusChangedEventHandler(StatusChangedEventArgs e);
        public delegate void StopTimeChangedEventHandler(StopTimeChangedEventArgs e);
        public delegate void ElementStateChangedEventHandler(ElementStateChangedEventArgs e);

        public event StatusChangedEventHandler StatusChangedEvent;
        public event StopTimeChangedEventHandler StopTimeChangedEvent;
        public event ElementStateChangedEventHandler ElementStartEvent;
        public event ElementStateChangedEventHandler ElementFinishingEvent;
        public event ElementStateChangedEventHandler ElementStopEvent;

        #endregion

        private TitleObjectBase _parent;
        private object _titleComObject;
        private readonly PropertyTable _propertyBag = new PropertyTable();
        private readonly TitleLog _titleLog = new TitleLog();
        private TitleElementWrapper _scriptWrapper;
        private bool _isChief;
        private bool _inited;
        private int _initCount;
        private Rectangle _rect;
        private bool disposed;

        /// <summary>
        /// Read by the property specs: read-only and browsable flags differ in design mode.
        /// </summary>
        internal bool _designMode;

        public TitleRegionBase(TitleObjectBase parent, object titleComObject)
        {
            _parent = parent;
            _titleComObject = titleComObject;
            _designMode = parent.ParentBase.IsDesignMode;
            _count++;

            for (int i = 0; i < Design.PropertyCount; i++)
            {
                _propertyBag.Properties.Add(TitlePropertySpec.Create(this, Design.GetPropInfo(i), true));
            }
            _propertyBag.GetValue += PropertyBag_GetValue;
            _propertyBag.SetValue += PropertyBag_SetValue;

            if (String.IsNullOrEmpty(Name))
            {
                Name = parent.GetUniqueName("Region" + _count);
            }
            _titleLog.SetTitleLog(parent.TitleLog, Name);
            BuildClipRects();
        }

        private void PropertyBag_GetValue(object sender, PropertySpecEventArgs e)
        {
            e.Value = ((TitlePropertySpec)e.Property).Value;
        }

        private void PropertyBag_SetValue(object sender, PropertySpecEventArgs e)
        {
            ((TitlePropertySpec)e.Property).Value = e.Value;
        }

        #region properties

        public TitleObjectBase ParentBase
        {
            get { return _parent; }
        }

        public object TitleComObject
        {
            get { return _titleComObject; }
        }

        public ISLTMTitleDesign Design
        {
            get { return _titleComObject as ISLTMTitleDesign; }
        }

        public ISLTMTitleRunTime IRunTime
        {
            get { return _titleComObject as ISLTMTitleRunTime; }
        }

        public ISLTMTitleCommonAlpha ICommonAlpha
        {
            get { return _titleComObject as ISLTMTitleCommonAlpha; }
        }

        /// <summary>
        /// Null when the element takes no on-air notifications.
        /// </summary>
        public ISLTMTitleFDOnAirNotify IFDOnAirNotify
        {
            get { return _titleComObject as ISLTMTitleFDOnAirNotify; }
        }

        public PropertyTable PropertyBag
        {
            get { return _propertyBag; }
        }

        public TitleLog TitleLog
        {
            get { return _titleLog; }
        }

        public TitleElementWrapper ScriptWrapper
        {
            get
            {
                if (_scriptWrapper == null)
                {
                    _scriptWrapper = new TitleElementWrapper(this);
                }
                return _scriptWrapper;
            }
        }

        /// <summary>
        /// The name is the element's design property 1. A new name must be unique in the title
        /// object and accepted by the project; the script's global item and the log follow it.
        /// </summary>
        public string Name
        {
            get { return (string)Design.get_Prop(NamePropertyIndex); }
            set
            {
                string oldName = Name;
                if (value == oldName)
                {
                    return;
                }
                if (!ParentBase.IsUniqueName(value, this) || !ParentBase.ParentBase.IsUniqueName(value, this))
                {
                    throw new SLArgumentException(TitleLog, String.Format(Properties.Resources.NameNotUnique, value, ParentBase.Name), "Name");
                }
                Design.set_Prop(NamePropertyIndex, value);
                if (ParentBase.ScriptHost != null && ParentBase.IndexOf(this) != -1)
                {
                    ParentBase.ScriptHost.RenameGlobalItem(oldName, value);
                }
                ParentBase.ResetNames();
                TitleLog.SetSource(value);
            }
        }

        public string FullName
        {
            get { return ParentBase.Name + "." + Name; }
        }

        public bool IsChief
        {
            get { return _isChief; }
            set { _isChief = value; }
        }

        public MELVETRORunTimeStatus rowStatus
        {
            get { return IRunTime.Status; }
        }

        public bool Preview
        {
            get { return ParentBase.ParentBase.Preview; }
            set { ParentBase.ParentBase.Preview = value; }
        }

        /// <summary>
        /// The element's rectangle clipped to the screen, as BuildClipRects last built it.
        /// </summary>
        public Rectangle Rect
        {
            get { return _rect; }
        }

        public double Volume
        {
            set { IRunTime.Volume = value; }
        }

        public bool Mute
        {
            set { IRunTime.Mute = value; }
        }

        #endregion

        #region methods

        public void SetLogObject(TitleLog parent)
        {
            TitleLog.SetTitleLog(parent, Name);
        }

        /// <summary>
        /// Rebuilds Rect from the element's position and size properties, or else from its first
        /// rectangle property, clipped to the screen.
        /// </summary>
        public void BuildClipRects()
        {
            Point? location = null;
            Size? size = null;
            Rectangle? rect = null;
            foreach (TitlePropertySpec spec in PropertyBag.Properties)
            {
                if (spec is TitlePropertySpecPoint && location == null)
                {
                    location = (Point)spec.Value;
                }
                else if (spec is TitlePropertySpecSize && size == null)
                {
                    size = (Size)spec.Value;
                }
                else if (spec is TitlePropertySpecRectangle && rect == null)
                {
                    rect = (Rectangle)spec.Value;
                }
            }
            Rectangle r = location != null && size != null ? new Rectangle(location.Value, size.Value) : rect.GetValueOrDefault();
            _rect = Rectangle.Intersect(r, new Rectangle(Point.Empty, ParentBase.ScreenSize));
        }

        /// <summary>
        /// Nests with EndInit; the outermost EndInit rebuilds the clip rectangle.
        /// </summary>
        public void BeginInit()
        {
            _initCount++;
        }

        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
            {
                BuildClipRects();
            }
        }

        /// <summary>
        /// Starts the element on the target. A region without its own z-order takes zOrder; zOrder
        /// moves on for every region, so the regions stack in their order.
        /// </summary>
        public void Init(object target, object resourceHolder, ref int zOrder)
        {
            _designMode = ParentBase.ParentBase.IsDesignMode;
            int z = Convert.ToInt32(Design.get_Prop(ZOrderPropertyIndex));
            if (z == 0)
            {
                z = zOrder;
            }
            zOrder++;

            IRunTime.FrameRate = ParentBase.FrameRate;
            IRunTime.Volume = ParentBase.Volume;
            IRunTime.Mute = ParentBase.Mute;
            IRunTime.Init(target, resourceHolder, z);

            ISLTMTitleEvents events = _titleComObject as ISLTMTitleEvents;
            if (events != null && !_inited)
            {
                events.StatusChanged += Element_StatusChanged;
                events.StopTimeChanged += Element_StopTimeChanged;
                events.ElementStart += Element_ElementStart;
                events.ElementFinishing += Element_ElementFinishing;
                events.ElementStop += Element_ElementStop;
            }
            _inited = true;
        }

        public void Uninit()
        {
            if (!_inited)
            {
                return;
            }
            _inited = false;
            ISLTMTitleEvents events = _titleComObject as ISLTMTitleEvents;
            if (events != null)
            {
                events.StatusChanged -= Element_StatusChanged;
                events.StopTimeChanged -= Element_StopTimeChanged;
                events.ElementStart -= Element_ElementStart;
                events.ElementFinishing -= Element_ElementFinishing;
                events.ElementStop -= Element_ElementStop;
            }
            IRunTime.Uninit();
        }

        private void Element_StatusChanged(MELVETRORunTimeStatus oldStatus, MELVETRORunTimeStatus newStatus)
        {
            StatusChangedEventHandler sink = StatusChangedEvent;
            if (sink != null) sink(new StatusChangedEventArgs(this, oldStatus, newStatus));
        }

        private void Element_StopTimeChanged(int newStopTime)
        {
            StopTimeChangedEventHandler sink = StopTimeChangedEvent;
            if (sink != null) sink(new StopTimeChangedEventArgs(this, newStopTime));
        }

        private void Element_ElementStart(int taskId, int globalShot, int firstStopShot, int stopShot, string text)
        {
            ElementStateChangedEventHandler sink = ElementStartEvent;
            if (sink != null) sink(new ElementStateChangedEventArgs(this, taskId, globalShot, firstStopShot, stopShot, text));
        }

        private void Element_ElementFinishing(int taskId, int globalShot, string text)
        {
            ElementStateChangedEventHandler sink = ElementFinishingEvent;
            if (sink != null) sink(new ElementStateChangedEventArgs(this, taskId, globalShot, -1, -1, text));
        }

        private void Element_ElementStop(int taskId, int globalShot, string text)
        {
            ElementStateChangedEventHandler sink = ElementStopEvent;
            if (sink != null) sink(new ElementStateChangedEventArgs(this, taskId, globalShot, -1, -1, text));
        }

        public void RefreshFrameRate()
        {
            IRunTime.FrameRate = ParentBase.FrameRate;
        }

        /// <summary>
        /// Loads a task into the element; "" clears it.
        /// </summary>
        public void InternalLoadTask(string task)
        {
            IRunTime.LoadTaskEx(task, ETaskType.eTaskFile);
        }

        /// <summary>
        /// Loads the element's own task (a file or a text) again; throws when it cannot be loaded.
        /// </summary>
        public void ReloadTask()
        {
            string task = IRunTime.TaskName;
            IRunTime.LoadTaskEx(task, TitlePropertySpecFileName.IsFileSpec(task) ? ETaskType.eTaskFile : ETaskType.eTaskText);
        }

        /// <summary>
        /// Checks this region's part of a task file, the reader standing on its region element,
        /// without loading it: the element is asked for the loop kind (0 none, 1 looped, 2 a loop
        /// that only gives the duration) and the duration in frames of the task (file or text) in the
        /// region's task property. A region with no task in the file reports nothing. An element
        /// that refuses the task throws an ExternalException whose ErrorCode is the result.
        /// </summary>
        public void CheckTask(XmlTextReader reader, bool getInfo, out int loop, out int hr, out string msg, out int frames)
        {
            loop = 0;
            hr = 0;
            msg = String.Empty;
            frames = 0;
            string task = null;
            bool isText = false;
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1)
                    {
                        continue;
                    }
                    TitlePropertySpecFileName spec = FindProperty(reader.Name) as TitlePropertySpecFileName;
                    if (spec != null && spec.IsTask)
                    {
                        task = TitlePropertySpecFileName.ReadTask(reader, out isText);
                    }
                }
            }
            if (task == null)
            {
                return;
            }
            int loops, duration, firstStop;
            IRunTime.GetTaskInfoEx(task, isText ? ETaskType.eTaskText : ETaskType.eTaskFile, out loops, out duration, out firstStop);
            if (getInfo)
            {
                loop = loops;
                frames = duration;
            }
        }

        private TitlePropertySpec FindProperty(string xmlName)
        {
            int i = PropertyBag.Properties.IndexOf(XmlConvert.DecodeName(xmlName));
            return i != -1 ? (TitlePropertySpec)PropertyBag.Properties[i] : null;
        }

        /// <summary>
        /// Reads the property elements of the region element the reader stands on, and leaves the
        /// reader on its end.
        /// </summary>
        public void DeserializeProperties(XmlTextReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                TitlePropertySpec spec = null;
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
                {
                    spec = FindProperty(reader.Name);
                    if (spec != null)
                    {
                        spec.Deserialize(reader);
                    }
                }
                // A property with sub-properties has read its element through to its end.
                if (spec == null || !spec.IsSerialazable || spec.SubPropertyBag == null)
                {
                    reader.Read();
                }
            }
            BuildClipRects();
        }

        /// <summary>
        /// Writes the region element: its name, the type of its element (for the caller's
        /// DeserializeRegion) and the properties that need saving.
        /// </summary>
        public void Save(XmlWriter xmlWr, bool saveTaskOnly, bool saveAllProperty)
        {
            xmlWr.WriteStartElement(strRegionXMLNode);
            xmlWr.WriteAttributeString(strNameXMLAttr, Name);
            xmlWr.WriteAttributeString(strElementXMLAttr, _titleComObject.GetType().FullName);
            foreach (TitlePropertySpec spec in PropertyBag.Properties)
            {
                if (spec.IsSerialazable)
                {
                    spec.Serialize(xmlWr, saveTaskOnly, saveAllProperty);
                }
            }
            xmlWr.WriteEndElement();
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            try
            {
                Uninit();
            }
            catch { }
            object z = Design.get_Prop(ZOrderPropertyIndex);
            if (ZOrderCollection[z] == this)
            {
                ZOrderCollection.Remove(z);
            }
            foreach (TitlePropertySpec spec in PropertyBag.Properties)
            {
                spec.ClearSubProperties();
            }
            TitleLog.Dispose();
            if (Marshal.IsComObject(_titleComObject))
            {
                Marshal.ReleaseComObject(_titleComObject);
            }
            _titleComObject = null;
        }

        #endregion
    }
}
