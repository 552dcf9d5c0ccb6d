using System;
using System.Xml;
using LogotypeLib;
using SLTitleHelperLib;
using SLTOOLKITLib;

namespace PritaRo.Example
{
    /// <summary>
    /// The caller's title project: its title objects are ExampleTitleObjects.
    /// </summary>
    public class ExampleProject : TitleProjectBase
    {
        protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
        {
            ExampleTitleObject titleObject = new ExampleTitleObject(this);
            titleObject.Deserialize(reader);
            return titleObject;
        }

        /// <summary>
        /// Checks the target, then starts every title object on it.
        /// </summary>
        public override void Init(ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
        {
            base.Init(iTitleTarget, iResourceHolder);
            foreach (ExampleTitleObject titleObject in Items)
            {
                titleObject.Init(iTitleTarget, iResourceHolder);
            }
        }

        public void Uninit()
        {
            foreach (ExampleTitleObject titleObject in Items)
            {
                titleObject.Uninit();
            }
        }
    }

    /// <summary>
    /// The caller's title object: each region's element is the one its XML names, made from the
    /// renderer's library.
    /// </summary>
    public class ExampleTitleObject : TitleObjectBase
    {
        public ExampleTitleObject(TitleProjectBase parent)
            : base(parent)
        {
        }

        protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
        {
            string elementName = reader[TitleRegionBase.strElementXMLAttr];
            Type elementType = String.IsNullOrEmpty(elementName) ? null : typeof(ISLTMTitleDesign).Assembly.GetType(elementName);
            if (elementType == null)
            {
                throw new SLExceptionCreateRegion(TitleLog, "Unknown title element '" + elementName + "'.", null);
            }
            object element = Activator.CreateInstance(elementType);
            TitleElementStandIn standIn = element as TitleElementStandIn;
            if (standIn != null)
            {
                // Properties with a custom editor are edited by this assembly's TextEditorControl.
                standIn.CustomEditorDll = typeof(TextEditorControl).Assembly.Location;
                standIn.CustomEditorGuid = typeof(TextEditorControl).GUID.ToString();
            }
            TitleRegionBase region = new TitleRegionBase(this, element);
            region.Name = reader[TitleRegionBase.strNameXMLAttr];
            region.DeserializeProperties(reader);
            return region;
        }

        public void Init(ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
        {
            InitRegions(iTitleTarget, iResourceHolder);
        }

        public void Uninit()
        {
            UninitRegions(true);
        }
    }
}
