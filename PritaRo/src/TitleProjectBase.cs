/*
 * Keeps the project-level state of a titling project: the collection of title objects, together
 * with the screen size, frame rate and interlace settings, z-order numbering, script debugging,
 * volume, mute and logging. A static part asks the COM component categories manager, and an
 * optional second enumerator, for registered element classes on first use, caches them with their
 * wrapper CLSIDs, and answers FindWrapper from that cache. LoadFromStream clears the project, sets
 * ZOrderBase and hands the TitleProject element to Deserialize, which reads the attributes and
 * passes each region node to the derived class's DeserializeTitleObject; Serialize and
 * SaveToStream write the same attributes back. Init must run before titling: it checks the target
 * size, adopts the target frame rate and restarts z-order numbering, which GetZOrderBaseAuto then
 * advances. Setters for DebugScript, Volume and Mute, and the logging setup, push their values to
 * every current item.
 */
using System;
using Microsoft.Win32;
using System.Globalization;
using LogotypeLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;
using PritaRo.Properties;
using PritaRo.Scripting;
using ExtendedInterface.Localization;
using SLTitleSecurity;
using SLLogDllLib;
using SLTOOLKITLib;

// ReSharper disable CheckNamespace
namespace PritaRo
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// base class for main title object
    /// </summary>
    public abstract class TitleProjectBase : TitleObjectsCollection, IDisposable
    {
        #region Title categories & elements managment

        /// <summary>
        /// Class id of the standard COM component categories manager, which CreateElementsClsids
        /// creates to list registered classes by category.
        /// </summary>
        public static readonly Guid CLSID_StdComponentCategoriesMgr = new Guid("{0002E005-0000-0000-C000-000000000046}");

        /// <summary>
        /// Category ids the manager is asked about; _titleCategories pairs each one with an
        /// ETitleCategories value and a wrapper CLSID.
        /// </summary>
        public static readonly Guid CATID_MELVETROTitleCategory = new Guid("{639EC321-EB18-4de6-8EC7-6C3FAF0DFEE3}");
        public static readonly Guid CATID_MELVETROTitleExternalCategory = new Guid("{9E21A24A-02D8-482e-A5F6-F3D2327B1456}");
        public static readonly Guid CATID_MELVETROTitleExternalCategory2 = new Guid("{805DD118-3E16-4178-9626-0FB39AD05842}");
        public static readonly Guid CATID_MELVETROTitleExternalCategory3 = new Guid("{A07F9595-9760-4173-AA42-5DD089F05ADC}");

        /// <summary>
        /// Wrapper class ids recorded for elements found in the external categories and returned by
        /// FindWrapper for those elements.
        /// </summary>
        public static Guid CLSID_ExternalWrapper = new Guid("{D27763C6-4EEB-4D3A-B982-89E54075AFDF}");
        public static Guid CLSID_ExternalWrapper2 = new Guid("{5EC280B5-EDA8-4258-AE45-A03274E3152F}");
        public static Guid CLSID_ExternalWrapper3 = new Guid("{5DADBA7D-0E0C-48AD-BE1A-1796273118C9}");
        public static Guid CLSID_MELVETROWrapperWOW64 = new Guid("9C08F4F2-4329-4380-AAE7-61FF997EF304");
        /// <summary>
        /// Class id of the second enumerator that CreateElementsClsids tries after the category
        /// manager; a failure to create it is tolerated.
        /// </summary>
        public static Guid CLSID_EnumElements_x86 = new Guid("{EE7F4F5F-D032-4CEA-8DE3-08CAD26FF8E3}");

        /// <summary>
        /// Клас категории элементов.
        /// </summary>
        public class TitleCategory
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="catid">Идентификатор категории элементов</param>
            /// <param name="titleCat">Категория</param>
            /// <param name="wrapper">Соответствующий CLSID обертки; для категории "TitleCategory" = CLSID_Empty </param>
            public TitleCategory(Guid catid, ETitleCategories titleCat, Guid wrapper)
            {
                // The fields are readonly, so a category description can't change after
                // construction.
                _catid = catid;
                _titleCat = titleCat;
                _wrapper = wrapper;
            }

            /// <summary>
            /// Идентификатор категории элементов
            /// </summary>
            public readonly Guid _catid;
            /// <summary>
            /// Вид категории
            /// </summary>
            public readonly ETitleCategories _titleCat;
            /// <summary>
            /// Соответствующий CLSID обертки; для категории "TitleCategory" = CLSID_Empty
            /// </summary>
            public readonly Guid _wrapper;
        }

        /// <summary>
        /// Перечень видов категорий.
        /// </summary>
        public enum ETitleCategories
        {
            /// <summary>
            /// Обычный элемент
            /// </summary>
            eElement,
            /// <summary>
            /// External element
            /// </summary>
            eExternalElement,
            /// <summary>
            /// External2 element
            /// </summary>
            eExternalElement2,
            /// <summary>
            /// External element
            /// </summary>
            eExternalElement3
        }

        /// <summary>
        /// Описание категорий элементов
        /// </summary>
        public static readonly TitleCategory[] _titleCategories =
        {
            new TitleCategory(CATID_MELVETROTitleCategory, ETitleCategories.eElement, Guid.Empty),
            new TitleCategory(CATID_MELVETROTitleExternalCategory, ETitleCategories.eExternalElement, CLSID_ExternalWrapper),
            new TitleCategory(CATID_MELVETROTitleExternalCategory2, ETitleCategories.eExternalElement2,
                              CLSID_ExternalWrapper2),
            new TitleCategory(CATID_MELVETROTitleExternalCategory3, ETitleCategories.eExternalElement3,
                              CLSID_ExternalWrapper3)
        };

        #endregion

        #region external elements

        /// <summary>
        /// Описание элемента.
        /// </summary>
        public class ElementClsid
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="element">CLSID элемента</param>
            /// <param name="catid">Идентификатор категории элементов</param>
            /// <param name="wrapper">CLSID обертки</param>
            public ElementClsid(Guid element, Guid catid, Guid wrapper)
            {
                // Each entry ties one registered element class to the category it was found in and
                // to that category's wrapper, which is Guid.Empty for ordinary elements.
                _element = element;
                _catid = catid;
                _wrapper = wrapper;
            }

            /// <summary>
            /// CLSID элемента
            /// </summary>
            public readonly Guid _element;
            /// <summary>
            /// Идентификатор категории элементов
            /// </summary>
            public readonly Guid _catid;
            /// <summary>
            /// CLSID обертки
            /// </summary>
            public readonly Guid _wrapper;
        }

        /// <summary>
        /// Stays null until ElementsClsids is first read; once built, the list is kept and never
        /// rebuilt, so classes registered later are not seen.
        /// </summary>
        private static List<ElementClsid> _elementsClsids = null; // registered elements
        public static List<ElementClsid> ElementsClsids
        {
            get
            {
                // The COM enumeration runs only on the first successful access; if it throws,
                // nothing is cached and the next read tries again.
                if (_elementsClsids == null)
                {
                    _elementsClsids = CreateElementsClsids();
                }
                return _elementsClsids;
            }
        } 

        /// <summary>
        /// Создает список CLSID-ов элементов.
        /// </summary>
        /// <returns>List<ElementClsid></returns>
        private static List<ElementClsid> CreateElementsClsids()
        {
            // Passing true to GetTypeFromCLSID makes it throw when the type can't be resolved; any
            // exception here or at activation leaves CreateElementsClsids and reaches the caller
            // of ElementsClsids.
            Type managerType = Type.GetTypeFromCLSID(CLSID_StdComponentCategoriesMgr, true);
            object manager = Activator.CreateInstance(managerType);
            ICatInformation compCatMgr = (ICatInformation)manager;
            List<ElementClsid> titleElements = new List<ElementClsid>();

            // One enumeration per category: a count of 1 with the category id asks for classes
            // implementing that category, and a required count of 0 adds no further filter.
            foreach (TitleCategory titleCategory in _titleCategories)
            {
                uint cImplemented = 1;
                Guid category = titleCategory._catid;
                Guid requiredCategory = new Guid();
                IEnumGUID enumIds = null;

                // Get the IEnumCatId interface pointer.
                uint cFetched = 0;
                compCatMgr.RemoteEnumClassesOfCategories(cImplemented, ref category, 0, ref requiredCategory, out enumIds);
                // Enumerate all supported controls
                Guid clsid;

                // Fetches one CLSID per call until the enumerator reports none fetched; an
                // exception from a single fetch is swallowed and the loop condition decides
                // whether to go on.
                do
                {
                    try
                    {
                        enumIds.RemoteNext(1, out clsid, out cFetched);
                        if (cFetched == 0)
                            break;
                        // Each class found is tagged with the category it came from; this loop
                        // does no duplicate check, so a class listed in several categories gets
                        // one entry per category.
                        ElementClsid elem = new ElementClsid(clsid, titleCategory._catid, titleCategory._wrapper);
                        titleElements.Add(elem);
                    }
                    catch
                    {}
                }
                while (cFetched != 0);
            }

            // The manager is released explicitly instead of waiting for its runtime wrapper to be
            // collected.
            compCatMgr = null;
            Marshal.ReleaseComObject(manager);

            // на платформе x86 external элементы регистрирует sltmtitlewow64.dll
            try
            {
                // The second enumerator is optional: any failure in creating or using it is
                // swallowed, and the list built so far is returned as it is.
                object manager2 = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_EnumElements_x86));
                IEnumExternalElement compCatMgr2 = manager2 as IEnumExternalElement;

                if (compCatMgr2 != null)
                {
                    // Reset starts the enumeration from the beginning; Next returns a positive
                    // value each time it fills clsid with another entry.
                    compCatMgr2.Reset();
                    ElementCLSID clsid = new ElementCLSID();

                    while (compCatMgr2.Next(ref clsid) > 0)
                    {
                        // The returned category code indexes _titleCategories directly, so it
                        // follows ETitleCategories order: a code of 2 gives
                        // CATID_MELVETROTitleExternalCategory2 and CLSID_ExternalWrapper2. A code
                        // outside 0 to 3 throws, which ends this enumeration through the catch
                        // below.
                        int cat = (int)clsid._cat;
                        ElementClsid elem = new ElementClsid(clsid._guid, _titleCategories[cat]._catid,
                                                             _titleCategories[cat]._wrapper);
                        // Classes already found through the category manager keep their first
                        // entry; only CLSIDs not yet in the list are appended.
                        if (!titleElements.Exists(e => e._element == elem._element))
                        {
                            titleElements.Add(elem);
                        }
                    }
                }

                compCatMgr2 = null;
                Marshal.ReleaseComObject(manager2);
            }
            catch
            { }

            return titleElements;
        }

        /// <summary>
        /// Searches the cached list linearly, which triggers the COM enumeration on first use, and
        /// returns the wrapper of the first entry with a matching element CLSID. Guid.Empty comes
        /// back both for unknown classes and for ordinary elements, whose category has no wrapper.
        /// </summary>
        public static Guid FindWrapper(Guid element)
        {
            foreach (ElementClsid el in ElementsClsids)
            {
                if (el._element.Equals(element)) 
                    return el._wrapper;
            }

            return Guid.Empty;
        }
        #endregion

        /// <summary>
        /// String constant - title root node (TitleProject xml node)
        /// </summary>
        private const string strRootNode = "TitleProject";
        /// <summary>
        /// String constant - regions count title property (count)
        /// </summary>
        public const string strCountXMLAttr = "count";
        /// <summary>
        /// String constant - screen size title property (size)
        /// </summary>
        public const string strSizeXMLAttr = "size";
        /// <summary>
        /// String constant - frame rate (framerate)
        /// </summary>
        public const string strFrameRateXMLAttr = "framerate";
        /// <summary>
        /// String constant - interlaced (interlaced)
        /// </summary>
        public const string strIntelacedXMLAttr = "interlaced";
        /// <summary>
        /// String constant - name (name)
        /// </summary>
        public const string strNameXMLAttr = "name";
        /// <summary>
        /// String constant - zorder increment (zorderincrement)
        /// </summary>
        public const string strZOrderIncrementXMLAttr = "zorderincrement";

        /// <summary>
        /// Attribute for the project's z-order base; Serialize writes it only when positive, and
        /// Deserialize adds its value to ZOrderBase.
        /// </summary>
        public const string strZOrderBaseXMLAttr = "zorder";


        /// <summary>
        /// Signature of SoftwareIDChangedEvent, which receives the new value each time the
        /// SoftwareID setter runs.
        /// </summary>
        public delegate void SoftwareIDChangedHandler(uint softwareID);

        /// <summary>
        /// disposed flag
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// constructor
        /// </summary>
        public TitleProjectBase()
        {
            // Each instance adds its own handler to the application domain. Dispose(true) removes
            // it, which works because a new delegate for the same instance and method compares
            // equal, and ReInit adds it again.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Solves assembly loading problems.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        /// <returns>Assembly</returns>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Answers requests for assemblies already loaded with this one with the loaded copies.
            // Matches go by full name, except for the certificate assembly: any requested name
            // that starts with its simple name gets the loaded copy, whatever the version or key.
            if (args.Name == Assembly.GetExecutingAssembly().FullName)
            {
                return Assembly.GetExecutingAssembly();
            }

            if (args.Name == typeof(PritaRo.Scripting.IJSVsaScriptingHost).Assembly.FullName)
            {
                return typeof(PritaRo.Scripting.IJSVsaScriptingHost).Assembly;
            }

            if (args.Name.StartsWith(typeof(SLTitleCert).Assembly.GetName().Name))
            {
                return typeof(SLTitleCert).Assembly;
            }

            if (args.Name == typeof(ISLTMTitleDesign).Assembly.FullName)
            {
                return typeof(ISLTMTitleDesign).Assembly;
            }

            // Returning null lets the runtime try other handlers or fail the load as usual.
            return null;
        }

        #region init/Dispose methods

        /// <summary>
        /// Clears the disposed flag and re-adds the resolve handler so a disposed project can be
        /// used again; on a project that isn't disposed it does nothing, so the handler is not
        /// added twice this way.
        /// </summary>
        protected virtual void ReInit()
        {
            if (disposed)
            {
                disposed = false;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
        }

        /// <summary>
        /// Implements the Dispose method for IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // The finalizer still runs later; it calls Dispose(false), which finds disposed
            // already set and does nothing more.
            Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">!= 0 - deep cleaning</param>
        protected virtual void Dispose(bool disposing)
        {
            // An exception from any cleanup step is swallowed and disposed is still set to true,
            // so cleanup is not attempted a second time.
            try
            {
                if (!disposed)
                {
                    // Managed members are touched only on the path from Dispose(); from the
                    // finalizer they may already have been finalized, so that path only sets the
                    // flag.
                    if (disposing)
                    {
                        // Dispose managed resources.
                        this.Items.Clear();
                        // Items.Clear on the line above dispatches to the overridden Clear, so
                        // each title object is disposed and the z-order state is reset before the
                        // log is disposed.
                        this.TitleLog.Dispose();

                        AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                    }
                }
            }
            catch
            {
                // nothing to do
            }

            // Disposing has been done.
            disposed = true;
        }

        /// <summary>
        /// Takes only the finalizer path, which here just marks the object disposed.
        /// </summary>
        ~TitleProjectBase()
        {
            Dispose(false);
        }
        #endregion

        #region ResourceCulture, IsDesignMode

        /// <summary>
        /// Resource Culture for exceptions info translat. - slave for localization thing
        /// </summary>
        public virtual CultureInfo ResourceCulture
        {
            set
            {
                // Sets the culture of the generated resource class, which is shared, so the change
                // affects every user of those resources and not only this project.
                Resources.Culture = value;
            }
        }

        /// <summary>
        /// interface element is in design mode status or not (to add elements and objects and other stuff)
        /// </summary>
        public virtual bool IsDesignMode
        {
            get
            {
                // Base projects never report design mode, so Init always takes the frame rate from
                // the titling target for them.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// items collection
        /// </summary>
        public TitleObjectsCollection Items
        {
            // The project is itself the collection, so Items returns this instance.
            get { return this; }
        }

        /// <summary>
        /// name of project without extension
        /// </summary>
        /// <returns></returns>
        public string GetDefaultName()
        {
            // Localized default name; Deserialize treats names starting with it as default names
            // that a destination file name may replace.
            return Resources.Untitled;
        }

        private string fileName = "";
        /// <summary>
        /// current project file name
        /// </summary>
        [DefaultValue("")]
        [Browsable(false)]
        public virtual string FileName
        {
            get { return fileName; }
            set 
            { 
                // A non-empty file name also renames the project, and so the log source, to the
                // file name without folder or extension: a path ending in News.xml gives News. An
                // empty or null value leaves Name unchanged.
                fileName = value;

                if (!String.IsNullOrEmpty(fileName))
                {
                    Name = Path.GetFileNameWithoutExtension(fileName);
                }
            }
        }

        private string _name = "Untitled";
        /// <summary>
        /// project name for titling resources (title object) + log file
        /// </summary>
        [Browsable(false)]
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Every rename is passed on to the log as its source.
                _name = value;
                TitleLog.SetSource(_name);
            }
        }

        /// <summary>
        /// screen align size
        /// </summary>
        [Browsable(false)]
        public virtual Size GridSize
        {
            // Fixed alignment grid taken from TitleRegionBase defaults, whatever the screen size.
            get { return new Size(TitleRegionBase.defAlignX, TitleRegionBase.defAlignY); }
        }

        /// <summary>
        /// Interlaced or not - wrapper for standard helper
        /// </summary>
        [Browsable(false)]
        public virtual bool Interlaced
        {
            // Frame rate, screen size and interlace are stored in the standard helper; assigning
            // Standard replaces the helper and so replaces all three at once.
            get { return _standardHelper.Interlaced; }
            set { _standardHelper.Interlaced = value; }
        }

        /// <summary>
        /// frame rate
        /// </summary>
        [Browsable(false)]
        public virtual double FrameRate
        {
            // The new rate is not passed on to the title objects here; RefreshFrameRate does that.
            get { return _standardHelper.FrameRate; }
            set { _standardHelper.FrameRate = value; }
        }

        /// <summary>
        /// Применяет текущую частоту кадров ко всем объектам проекта.
        /// </summary>
        public void RefreshFrameRate()
        {
            // Each item re-applies the project's current frame rate.
            foreach (TitleObjectBase titleObject in Items)
            {
                titleObject.RefreshFrameRate();
            }
        }

        /// <summary>
        /// TV standard helper
        /// </summary>
        TVStandardHelper _standardHelper = TVStandardHelper.Default;

        /// <summary>
        /// screen size (DX/DY)
        /// </summary>
        [Browsable(false)]
        public virtual Size ScreenSize
        {
            // Stored in the standard helper, so a later Standard assignment may overwrite it.
            get { return _standardHelper.ScreenSize; }
            set { _standardHelper.ScreenSize = value; }
        }

        /// <summary>
        /// screen width
        /// </summary>
        [Browsable(false)]
        public int DX
        {
            get
            {
                // Derived from ScreenSize; Init compares DX and DY with the target frame size.
                return ScreenSize.Width;
            }
        }

        /// <summary>
        /// screen height
        /// </summary>
        [Browsable(false)]
        public int DY
        {
            get
            {
                return ScreenSize.Height;
            }
        }

        /// <summary>
        /// Standard
        /// </summary>
        [Browsable(false)]
        public virtual EStandard Standard
        {
            get { return _standardHelper.Standard; }
            set 
            { 
                TVStandardHelper standardHelper = null;

                if (value == EStandard.Custom)
                {
                    // For Custom, a custom standard is built from the current frame rate, size
                    // and interlace flag, with the flag passed as 1 or 0.
                    standardHelper = new TVStandardHelper(_standardHelper.FrameRate, _standardHelper.ScreenSize, _standardHelper.Interlaced ? 1 : 0);
                }
                else
                {
                    // Other values come from the standard table; when that lookup returns null,
                    // the check below falls back to the default helper with its own size and rate.
                    standardHelper = TVStandardHelper.GetFromEnum(value);
                }

                if (standardHelper == null)
                {
                    standardHelper = TVStandardHelper.Default;
                }

                // The whole helper is replaced, so earlier frame rate, size and interlace values
                // give way to the chosen standard's values, except for Custom, which was built
                // from them.
                _standardHelper = standardHelper;
            }
        }

        /// <summary>
        /// Next candidate handed out by GetZOrderBaseAuto; ResetZOrderBase sets it to ZOrderBase
        /// and Clear sets it to zero.
        /// </summary>
        private int _lastZOrderBase = 0;
        public virtual int LastZOrderBase
        {
            get { return _lastZOrderBase; }
        }

        /// <summary>
        /// Offset that CheckUniqueZOrder adds to each item's own z-order; LoadFromStream sets it
        /// and Deserialize adds the file's value on top.
        /// </summary>
        private int _zOrderBase = 0;
        /// <summary>
        /// Базовый z-Order. Используется для расчета z-order объекта.
        /// </summary>
        public virtual int ZOrderBase
        {
            get { return _zOrderBase; }
            set 
            {
                _zOrderBase = value;
            }
        }

        private int _zOrderIncrement = 1;
        public virtual int ZOrderIncrement
        {
            get { return _zOrderIncrement; }
            set 
            {
                // Values of zero or below become 1, so the increment is always positive: -5 and 0
                // store 1, while 4 stores 4.
                _zOrderIncrement = value > 0 ? value : 1;
            }
        }

        /// <summary>
        /// Read from the registry when the project is constructed; the setter pushes a new value to
        /// the current items, but items added afterwards are not touched by it.
        /// </summary>
        private bool _debugScript = ReadTraceDebugRegKey(); // включена ли отладка скриптов
        public virtual bool DebugScript
        {
            get { return _debugScript; }
            set 
            { 
                _debugScript = value;
                foreach (TitleObjectBase titleObject in Items)
                {
                    titleObject.DebugScript = value;
                }
            }
        }

        /// <summary>
        /// Чтение из реестра настройки на включение отладки скриптов.
        /// </summary>
        /// <returns>bool</returns>
        public static bool ReadTraceDebugRegKey()
        {
            try
            {
                // Opens the current user's key read-only in the 64-bit registry view; any failure
                // opening the key or reading the value, including a value that isn't an integer,
                // is caught and gives false.
                using (RegistryKey registryKey = RegistryWow64.OpenSubKey(Registry.CurrentUser, 
                                           @"Software\BelnoTia\FDTitle", false, RegistryWow64.RegWow64Options.KEY_WOW64_64KEY))
                {
                    // A missing TraceDebug value reads as 0 and means off; any nonzero integer
                    // turns script debugging on.
                    object o = registryKey.GetValue("TraceDebug", 0);
                    if ((int)o == 0)
                    return false;
                    return true;
                }

            }
            catch
            {}

            return false;
        }

        private uint _softwareID = 0;
        public uint SoftwareID
        {
            get { return _softwareID; }
            // Only derived classes can set it; every set raises SoftwareIDChangedEvent, even when
            // the value is unchanged.
            protected set
            {
                _softwareID = value;
                if (SoftwareIDChangedEvent != null)
                {
                    SoftwareIDChangedEvent(_softwareID);
                }
            }
        }

        public event SoftwareIDChangedHandler SoftwareIDChangedEvent;

        /// <summary>
        /// sets xsd flags for correct xml parsing - gonna be told in inherited class
        /// </summary>
        public virtual void BeginInit()
        {
            // Forwards to each item now in the collection; EndInit does the same for the closing
            // call, so the two calls should cover the same set of items.
            foreach (TitleObjectBase item in Items)
            {
                item.BeginInit();
            }
        }

        public virtual void EndInit()
        {
            foreach (TitleObjectBase item in Items)
            {
                item.EndInit();
            }
        }

        /// <summary>
        /// Устанавливает _lastZOrderBase = ZOrderBase
        /// </summary>
        protected virtual void ResetZOrderBase()
        {
            // Restarts automatic z-order numbering from the project's base; Init calls it before
            // each titling run.
            _lastZOrderBase = ZOrderBase;
        }

        /// <summary>
        /// Проверяет, отличается ли данный zOrder от zOrder объектов.
        /// Необходимо для того, чтобы объекты при титловании не записывали в интервал объект с таким же zOders.
        /// </summary>
        /// <param name="zOrder">z-Order</param>
        /// <returns>возвращает true, если zOrder неиспользуемый</returns>
        public bool CheckUniqueZOrder(int zOrder)
        {
            // Items with a zero z-order are skipped. The others are shifted by ZOrderBase, and the
            // candidate is rejected when it lies strictly within 50 of the result: with ZOrderBase
            // 1000 and an item at 200, 1151 to 1249 are taken, while 1150 and 1250 are free.
            foreach (TitleObjectBase item in Items)
            {
                int itemZOrder = item.ZOrderBase;
                if (itemZOrder != 0)
                {
                    itemZOrder = itemZOrder + ZOrderBase;
                    
                    if (zOrder > (itemZOrder - 50) && zOrder < (itemZOrder + 50))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Возвращает авто-инкерементный ZOrder. Увеличивая его при каждом вызове.
        /// </summary>
        /// <returns>z-Order</returns>
        public virtual int GetZOrderBaseAuto()
        {
            // Raises the candidate by 100 until no item conflicts, returns it, and moves the
            // counter 100 further. With ZOrderBase 0, items at 100 and 200 and a counter at 0: 0
            // is free and returned, then the next call rejects 100 and 200 and returns 300.
            while (!CheckUniqueZOrder(_lastZOrderBase))
            {
                _lastZOrderBase += 100;
            }

            int ret = _lastZOrderBase;
            _lastZOrderBase += 100;
            return ret;
        }

        /// <summary>
        /// инициализация текущей структуры 
        /// (запускается перед запуском титлования)
        /// - проверка видеостандарта - в случае несовпадения выводить ошибку
        /// </summary>
        /// <param name="iTitleTarget">target for titling</param>
        /// <param name="iResourceHolder">TOOLKIT resource container and device holder</param>
        public virtual void Init(SLTitleHelperLib.ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
        {
            // Throws an SLException with a localized message when the target's frame width or
            // height differs from DX or DY; no project settings change in that case.
            SLTitleHelperLib.CTargetParams iTargetParams = iTitleTarget.GetTargetParams();

            if (iTargetParams.m_DX != DX || iTargetParams.m_DY != DY)
            {
                string msg = LocalizationManager.Inst.Format(typeof(TitleProjectBase), "InvalidTargetParam",
                                                             DX, DY, iTargetParams.m_DX, iTargetParams.m_DY);

                throw new SLException(TitleLog, msg, -2147467259);
            }

            if (!IsDesignMode)
            {
                // Outside design mode the project adopts the target frame rate; items are not
                // refreshed here, that is left to RefreshFrameRate.
                FrameRate = iTargetParams.m_FrameRate;
            }

            ResetZOrderBase();
        }

        /// <summary>
        /// gets valid name for using in titles
        /// </summary>
        /// <param name="name">suggested name</param>
        /// <returns>valid name
        /// </returns>
        public static string GetValidName(string name)
        {
            // Builds an identifier-like name: letters and underscores are kept, space separators
            // become underscores, and everything else, tabs included, is dropped. A leading digit
            // gets an underscore in front, so "2nd title-A" gives "_2nd_titleA", and input with
            // nothing usable gives "_".
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                switch (char.GetUnicodeCategory(c))
                {
                    case UnicodeCategory.DecimalDigitNumber:
                        // An empty result means the digit would lead the name, so an underscore
                        // goes first; digits further on are appended as they are.
                        if (result.Length == 0)
                        {
                            result.Append('_');
                        }
                        result.Append(c);
                        continue;
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                    case UnicodeCategory.OtherLetter:
                        result.Append(c);
                        continue;
                    case UnicodeCategory.SpaceSeparator:
                        result.Append('_');
                        continue;
                }

                // Reached only by characters that matched no case above; of these, only the
                // underscore is kept.
                if (c == '_')
                {
                    result.Append(c);
                }
            }

            name = result.ToString();

            return !String.IsNullOrEmpty(name) ? name : "_";
        }

        /// <summary>
        /// Накладывает ограничения на имя региона, при успешной проверки возвращает истину.
        /// или ложь, если регион данный проект использовать не может
        /// </summary>
        /// <param name="name">имя</param>
        /// <param name="region">регион</param>
        public virtual bool IsUniqueName(string name, TitleRegionBase region)
        {
            // Base projects accept every region name; derived classes can restrict it.
            return true;
        }

        /// <summary>
        /// Накладывает ограничения на имена объектов в проекте, при успешной проверки возвращает истину.
        /// или ложь, если проект не может использовать имя
        /// </summary>
        /// <param name="name">имя</param>
        /// <param name="titleObject">объект, который меняет имя. Если null, то имя получает объект-титл, 
        /// значит, что нужно проверить уникальность имени только среди регионов</param>
        public virtual bool IsUniqueObjectName(string name, TitleObjectBase titleObject)
        {
            // With a null titleObject, any item already having the name makes it taken; otherwise
            // the object's own entry doesn't count, so renaming an object to its present name
            // succeeds. The comparison is ordinal and case-sensitive.
            foreach (TitleObjectBase item in Items)
            {
                if (item.Name == name)
                {
                    if (titleObject == null || !ReferenceEquals(item, titleObject))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual bool Preview
        {
            get
            {
                // Base projects never preview, and the setter ignores the value.
                return false;
            }
            set
            {
                // nothing...
            }
        }

        /// <summary>
        /// очищает коллекцию титл-объектов в проекте
        /// </summary>
        public override void Clear()
        {
            // Items are disposed before they are removed; region numbering and all z-order
            // settings then return to their initial values, so a reload starts from scratch.
            foreach (TitleObjectBase item in Items)
            {
                item.Dispose();
            }

            base.Clear();
            TitleRegionBase.ResetCount();
            _lastZOrderBase = 0;
            ZOrderBase = 0;
            ZOrderIncrement = 1;
        }

        public static string GetProjectExtension()
        {
            // The extension is a localized string looked up under TitleObjectBase.
            return LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "ProjectExtension");
        }

        #region serialization/deserialization

        /// <summary>
        /// deserializes card parameters
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <exception cref="SLXMLException">SLXMLException</exception>
        public void Deserialize(XmlTextReader reader)
        {
            try
            {
                // The reader must be on the TitleProject element: its attributes are read first,
                // then the child nodes, until the reader comes back to that element's depth.
                if (!String.IsNullOrEmpty(reader[strNameXMLAttr]))
                {
                    string name = reader[strNameXMLAttr];
                    // A name starting with the localized or English default is replaced by the
                    // destination file name from the title properties when one is set: "Untitled3"
                    // with a destination ending in Evening.xml becomes "Evening".
                    if (name.StartsWith(GetDefaultName()) || name.StartsWith("Untitled"))
                    {
                        if (!String.IsNullOrEmpty(TitleProperties.TitlePropertySpecFileName.DestinationFileName))
                        {
                            // если имя задано в рапписании, то ставим его, а не то, что прописано в titleproject
                            name =
                                Path.GetFileNameWithoutExtension(
                                    TitleProperties.TitlePropertySpecFileName.DestinationFileName);
                        }
                    }

                    Name = name;
                }

                // Also updates the logging interface directly with the current name, even when the
                // file had no name attribute.
                if (TitleLog.ISLLogging != null)
                {
                    TitleLog.ISLLogging.SetSource(Name);
                }

                int regsCount = -1;
                // count is required: a missing value raises SLXmlException with the reader
                // position, and a non-integer value throws FormatException, which LoadFromStream
                // converts.
                if (String.IsNullOrEmpty(reader[strCountXMLAttr]))
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleProjectBase),
                                                                 "XMLAttributeIsMissing", 
                                                                 strCountXMLAttr, strRootNode);
                    throw new SLXmlException(TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                }
                regsCount = int.Parse(reader[strCountXMLAttr], NumberStyles.Integer);

                // When these attributes are missing, 0 for the frame rate and -1 for interlace are
                // passed to GetFromParam together with the required size.
                double frameRate = 0;
                if (!String.IsNullOrEmpty(reader[strFrameRateXMLAttr]))
                {
                    var doubleConv = new DoubleConverter();
                    frameRate = (double)doubleConv.ConvertFromInvariantString(reader[strFrameRateXMLAttr]);
                }
                int interlaced = -1;
                if (!String.IsNullOrEmpty(reader[strIntelacedXMLAttr]))
                {
                    var boolConv = new BooleanConverter();
                    bool interl = (bool)boolConv.ConvertFromInvariantString(reader[strIntelacedXMLAttr]);
                    interlaced = interl ? 1 : 0;
                }
                if (String.IsNullOrEmpty(reader[strSizeXMLAttr]))
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleProjectBase),
                                                                 "XMLAttributeIsMissing", 
                                                                 strSizeXMLAttr, strRootNode);
                    throw new SLXmlException(TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                }
                var sizeConv = new SizeConverter();
                Size screenSize = (Size)sizeConv.ConvertFromInvariantString(reader[strSizeXMLAttr]);

                TVStandardHelper standardHelper = 
                    TVStandardHelper.GetFromParam(frameRate, screenSize, interlaced);
                // The project takes all three values from the helper that GetFromParam returns,
                // not straight from the attributes.
                FrameRate = standardHelper.FrameRate;
                ScreenSize = standardHelper.ScreenSize;
                Interlaced = standardHelper.Interlaced;
                // Standard must be assigned after FrameRate, ScreenSize and Interlaced: for
                // Custom the setter rebuilds the helper from those three current values, and for
                // any other standard it replaces them with the table values.
                Standard = standardHelper.Standard;

                int zOrderIncrement = 1;
                if (!String.IsNullOrEmpty(reader[strZOrderIncrementXMLAttr]))
                {
                    zOrderIncrement = int.Parse(reader[strZOrderIncrementXMLAttr], NumberStyles.Integer);
                }
                // Goes through the setter, so a file value of 0 or below becomes 1.
                ZOrderIncrement = zOrderIncrement;

                int zOrderBase = 0;
                if (!String.IsNullOrEmpty(reader[strZOrderBaseXMLAttr]))
                {
                    zOrderBase = int.Parse(reader[strZOrderBaseXMLAttr], NumberStyles.Integer);
                }
                // Added to the base that LoadFromStream already set, not assigned: a load with
                // base 1000 and a file value of 200 gives 1200.
                ZOrderBase += zOrderBase;

                // Depth of the root element; the loop stops at the first node back at this depth,
                // its end tag.
                int depth = reader.Depth;

                int nCount = 0;
                while (reader.Read())
                {
                    if (reader.Depth == depth)
                    {
                        break;
                    }

                    // Each Regions or RegionsWithScript node is passed to the derived class and
                    // counted; other nodes are skipped.
                    if (reader.Name == "Regions" || reader.Name == "RegionsWithScript")
                    {
                        Items.Add(DeserializeTitleObject(reader));
                        nCount++;
                    }
                }

                // The number of region nodes must equal count; with count 3 and two region nodes
                // this throws, and the two items already added stay in the collection.
                if (regsCount != nCount)
                {
                    string msg = LocalizationManager.Inst.Format(typeof(TitleProjectBase),
                                                                 "XMLAttributeCountWrong", 
                                                                 strCountXMLAttr, strRootNode);
                    throw new SLXmlException(TitleLog, msg, null, reader.LineNumber, reader.LinePosition);
                }
            }
            catch (SLXmlException)
            {
                // The project's own XML exceptions are re-thrown unchanged; plain XmlException
                // errors are wrapped below together with the log.
                throw;
            }
            catch (XmlException e)
            {
                throw new SLXmlException(TitleLog, e);
            }
        }

        /// <summary>
        /// deserialization of titling object
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <returns>TitleObjectBase</returns>
        protected abstract TitleObjectBase DeserializeTitleObject(XmlTextReader reader);

        /// <summary>
        /// Загружает коллекцию объектов из потока
        /// </summary>
        /// <param name="stream">поток</param>
        /// <param name="zOrderBase">ZOrder base для проекта</param>
        public virtual void LoadFromStream(Stream stream, int zOrderBase)
        {
            // Clear runs first, so the previous items are disposed even if the load then fails;
            // ZOrderBase is set before Deserialize adds the file's base to it.
            Clear();
            ZOrderBase = zOrderBase;

            XmlTextReader reader = null;

            try
            {
                reader = new XmlTextReader(stream);
                // A null resolver keeps the reader from fetching external DTDs or entities.
                reader.XmlResolver = null;

                try
                {
                    while (reader.Read())
                    {
                        // Only the first TitleProject element is read; a stream without one leaves
                        // the collection empty and fails below.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == strRootNode)
                        {
                            Deserialize(reader);
                            break;
                        }

                    }

                    // A project without items is rejected, even when its file declares count 0.
                    if (Items.Count == 0)
                    {
                        throw new SLXmlException(TitleLog, LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "BadProjectFile"));
                    }
                }
                catch (FormatException ex)
                {
                    // Number and size parse failures become SLXmlException with the reader's
                    // current line and position.
                    throw new SLXmlException(TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
                catch (OverflowException ex)
                {
                    throw new SLXmlException(TitleLog, ex.Message, ex, reader.LineNumber, reader.LinePosition);
                }
            }
            finally
            {
                if (reader != null)
                {
                    // Closing this reader also closes the stream it was built on.
                    reader.Close();
                }
            }

        }

        /// <summary>
        /// serializes title project data - WITHOUT SL TOOLKIT card data!!!
        /// </summary>
        /// <param name="xmlWr">XmlWriter</param>
        public void Serialize(XmlWriter xmlWr)
        {
            // Writes the attributes Deserialize reads, with size and frame rate in invariant form
            // so the invariant converters there can parse them; count is the item count at the
            // time of writing.
            xmlWr.WriteStartElement(strRootNode);
            xmlWr.WriteAttributeString(strCountXMLAttr, Items.Count.ToString());

            var sizeConv = new SizeConverter();
            xmlWr.WriteAttributeString(strSizeXMLAttr, sizeConv.ConvertToInvariantString(ScreenSize));

            var doubleConv = new DoubleConverter();

            xmlWr.WriteAttributeString(strFrameRateXMLAttr, doubleConv.ConvertToInvariantString(FrameRate));

            var boolConv = new BooleanConverter();
            
            xmlWr.WriteAttributeString(strIntelacedXMLAttr, doubleConv.ConvertToInvariantString(Interlaced));

            xmlWr.WriteAttributeString(strNameXMLAttr, this.Name);

            // Default values are left out: an increment of 1 and a base of 0 or below are not
            // written, and Deserialize falls back to 1 and 0 for them.
            if (ZOrderIncrement > 1)
            {
                xmlWr.WriteAttributeString(strZOrderIncrementXMLAttr, ZOrderIncrement.ToString());
            }
            if (ZOrderBase > 0)
            {
                xmlWr.WriteAttributeString(strZOrderBaseXMLAttr, ZOrderBase.ToString());
            }

            foreach (TitleObjectBase titleObject in Items)
            {
                // Each item writes its own element inside the root element.
                titleObject.Serialize(xmlWr, false, false);
            }

            xmlWr.WriteFullEndElement();
        }

        /// <summary>
        /// сохраняет скрипты в отдельные файлы
        /// </summary>
        /// <param name="rootFileName">файл, куда сохраняется проект; выводится имя для опций надписей</param>
        public void SaveTasks(string rootFileName)
        {
            foreach (TitleObjectBase titleObject in Items)
            {
                // Only items with more than one entry and no script get a task saved; the root
                // file name is passed on for them to use.
                if (titleObject.Count > 1 && !titleObject.ScriptPresent)
                {
                    titleObject.SaveTask(rootFileName);
                }
            }
        }


        /// <summary>
        /// Сохраняет коллекцию объектов и опции(если прозрачность со взаимопроникновением - канальные опции)
        /// </summary>
        /// <param name="stream">поток</param>
        /// <param name="saveTasks">bool</param>
        /// <param name="fileName">имя проекта. По нему формируются имена тасков</param>
        public virtual void SaveToStream(Stream stream, bool saveTasks, string fileName)
        {
            XmlTextWriter xmlWr = null;

            try
            {
                // UTF-16 output with a standalone declaration and four-space indentation.
                xmlWr = new XmlTextWriter(stream, System.Text.Encoding.Unicode);

                xmlWr.Formatting = Formatting.Indented;
                xmlWr.Indentation = 4;

                xmlWr.WriteStartDocument(true);
                Serialize(xmlWr);
                xmlWr.WriteEndDocument();
            }
            finally
            {
                if (xmlWr != null)
                {
                    xmlWr.Flush();

                    // After Flush the stream length covers all output, so the buffer's capacity
                    // can be cut down to it without losing data.
                    if (stream is MemoryStream)
                    {
                        ((MemoryStream)stream).Capacity = (int)stream.Length;
                    }

                    // Closing the writer also closes the stream it was built on.
                    xmlWr.Close();
                }
            }

            // Tasks are saved only after the stream is written, and only when requested and given
            // a file name.
            if (saveTasks && !String.IsNullOrEmpty(fileName))
            {
                SaveTasks(fileName);
            }
        }

        #endregion


        /// <summary>
        /// One log per project, created with it and disposed by Dispose(true).
        /// </summary>
        private TitleLog _titleLog = new TitleLog();

        public TitleLog TitleLog { get { return _titleLog; } }



        public void SetLogginObjectInternal(object iUnknown)
        {

            // The log gets the given logging object with the current project name as source, then
            // each item is pointed at this same log.
            TitleLog.SetLogObject(iUnknown, this.Name);
            foreach (TitleObjectBase obj in this.Items)
                obj.SetLogObjectInternal(TitleLog);

        }



        /// <summary>
        /// Base projects accept every id; derived classes can check it.
        /// </summary>
        public virtual bool CheckSoftwareIDInternal(int id)
        {
            return true;
        }


        #region ISLTitle2 volume

        private double _volume = 0;
        public double Volume
        {
            get { return _volume; }
            set
            {
                // Clamped to the range -96 to 12 before being stored and copied to every item: 20
                // becomes 12 and -100 becomes -96.
                _volume = Math.Min(12, Math.Max(-96, value));

                foreach (TitleObjectBase item in Items)
                {
                    item.Volume = _volume;
                }
            }
        }
        private bool _mute = false;
        public bool Mute
        {
            get { return _mute; }
            set
            {
                // Stored and pushed to every current item; items added later are not updated by
                // this setter.
                _mute = value;

                foreach (TitleObjectBase item in Items)
                {
                    item.Mute = _mute;
                }
            }
        }

        #endregion
    }
}
