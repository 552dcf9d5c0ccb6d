/*
 * Defines the abstract base that turns one property description from the title's type library into
 * a property-grid row, plus the factory that picks its concrete subclass. Create switches on
 * info.type to a typed subclass, and the constructor takes the grid type, editor and converter for
 * that type from the static maps. The flag bits in info.attributes then drive read-only,
 * browsable, editor, task and serialization behavior. Subclasses read and write Value on the
 * region's design. Serialize and Deserialize wrap their SerializeValue and DeserializeValue with
 * the element, the default-value filter and the sub-property bag.
 */
using System;
using System.Collections.Generic;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;
using System.ComponentModel;
using System.Xml;
using LogotypeLib;
using System.Drawing.Design;

namespace PritaRo.TitleProperties
{
	/// <summary>
	/// Base for one title property: maps an MELVETROPropertyInfo to a grid property, reads and writes
	/// the value on the region, and saves and loads it as XML.
	/// </summary>
	public abstract class TitlePropertySpec : PropertySpec
	{
        /// <summary>
        /// Name of the XML attribute that holds the value; SerializeValue implementations write it
        /// and GetStrFromValueAttr reads it back.
        /// </summary>
        public const string valueXMLAttrStr = "value";
        /// <summary>
        /// Implementations read the current element, usually through GetStrFromValueAttr, and store
        /// the result through newValue.
        /// </summary>
        protected abstract void DeserializeValue(XmlTextReader xmlRd);
        /// <summary>
        /// Writes only inside the element that Serialize has already opened; value is the Value
        /// that Serialize read once.
        /// </summary>
        public abstract void SerializeValue(XmlWriter xmlWr, object value);

        private TitleRegionBase _region;
        /// <summary>
        /// Position of the property in the region's design, used as the key for value and
        /// sub-property calls.
        /// </summary>
        private int _index;
        public TitleRegionBase Region
        {
            get
            {
                return _region;
            }
        }
        public int Index
        {
            get
            {
                return _index;
            }
        }

        public abstract object Value { get; set; }
        /// <summary>
        /// Bit flags from info.attributes; the flag properties below test them.
        /// </summary>
        LogotypeLib.MELVETROPropertyFlags _flags;

        /// <summary>
        /// The base call resolves the grid type, editor and converter names from info.type before
        /// this body runs, so an unknown type throws from GetTypeFromMELVETROEnum.
        /// </summary>
        protected TitlePropertySpec(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
            : base(info.name, info.displayName, TitlePropertySpec.GetTypeFromMELVETROEnum(info.type), info.category, info.descr, info.defaultVal, 
            TitlePropertySpec.GetUIEditor(info.type), TitlePropertySpec.GetTypeConverter(info.type))
		{
			_region = region;
			_index = info.index;
			_flags = info.attributes;

            // Add Mergable
            System.Collections.ArrayList attrs = new System.Collections.ArrayList();

            // MergablePropertyAttribute decides whether the grid shows this row when several
            // objects are selected; it is set from SLPF_MERGABLE and placed ahead of the
            // attributes already assigned.
            MergablePropertyAttribute merganbleAttribute = new MergablePropertyAttribute((((_flags & MELVETROPropertyFlags.SLPF_MERGABLE) != 0) ? true : false));
            attrs.Add(merganbleAttribute); // Mergable property.
            if (Attributes != null)
                attrs.AddRange(Attributes);
            this.Attributes = (Attribute[])attrs.ToArray(typeof(Attribute));
 
			// Passing null makes a fresh SubPropertyBag when the flags announce sub-properties.
			LoadSubProperties(null);
		}

        // Converter for subproperties support
        private TypeConverter _converterObject;
        /// <summary>
        /// Built on first access from the type named by TypeName and cached for later calls.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (_converterObject == null)
                {
                    _converterObject = new SubPropertiesConverter(Type.GetType(TypeName));
                }
                return _converterObject;
            }
        }
        private SubPropertyBag _subPropertyBag;
        public SubPropertyBag SubPropertyBag
        {
            get
            {
                return _subPropertyBag;
            }
        }
        /// <summary>
        /// Reuses the given bag when one is supplied and otherwise makes a new one. It fills the
        /// bag with one SubPropertySpec per sub-property the COM object reports for Index, and
        /// routes the bag's GetValue and SetValue events to that object. Without SLPF_SUBPROPERTIES
        /// only the clearing step runs.
        /// </summary>
        public void LoadSubProperties(SubPropertyBag subPropertyBag)
        {
            // Clearing first detaches the handlers, so reloading into the same bag does not
            // subscribe them twice.
            this.ClearSubProperties();
            if (SubpropertiesPresent) // if supported
            {
                if (subPropertyBag != null)
                {
                    _subPropertyBag = subPropertyBag;
                }
                else
                {
                    _subPropertyBag = new SubPropertyBag();
                }

                // If the COM object lacks ISLTMTitleSubProperties, the bag stays empty but still
                // gets its handlers.
                ISLTMTitleSubProperties subprops = (Region.TitleComObject as ISLTMTitleSubProperties);
                if (subprops != null)
                {
                    int count = subprops.SubPropCount(Index);
                    for (int i = 0; i < count; i++)
                    {
                        MELVETROPropertyInfo p = subprops.GetSubPropInfo(Index, i);
                        SubPropertyBag.SubPropertySpec pp = new SubPropertyBag.SubPropertySpec(ref p, this.SubPropertyBag);
                        this.SubPropertyBag.Properties.Add(pp);
                    }
                }
                this.SubPropertyBag.SetValue += new PropertySpecEventHandler(SubPropertyBag_SetValue);
                this.SubPropertyBag.GetValue += new PropertySpecEventHandler(SubPropertyBag_GetValue);
            }
        }
        /// <summary>
        /// Detaches the event handlers and empties the bag but keeps the bag itself, so
        /// SubPropertyBag stays non-null.
        /// </summary>
        public void ClearSubProperties()
        {
            if (this.SubPropertyBag != null)
            {
                this.SubPropertyBag.SetValue -= new PropertySpecEventHandler(SubPropertyBag_SetValue);
                this.SubPropertyBag.GetValue -= new PropertySpecEventHandler(SubPropertyBag_GetValue);
                this.SubPropertyBag.Properties.Clear();
            }
        }

        /// <summary>
        /// Reads each sub-property by name from the COM object; if the object lacks the interface,
        /// e.Value is left as it was.
        /// </summary>
        private void SubPropertyBag_GetValue(object sender, PropertySpecEventArgs e)
        {
            SubPropertyBag.SubPropertySpec spec = e.Property as SubPropertyBag.SubPropertySpec;
            ISLTMTitleSubProperties subprops = (Region.TitleComObject as ISLTMTitleSubProperties);
            if (subprops != null && spec != null)
            {
                e.Value = subprops.get_SubProp(Index, spec.Name);
            }
        }

        /// <summary>
        /// Writes straight to the COM object by name, with no range or type check here.
        /// </summary>
        private void SubPropertyBag_SetValue(object sender, PropertySpecEventArgs e)
        {
            SubPropertyBag.SubPropertySpec spec = e.Property as SubPropertyBag.SubPropertySpec;
            ISLTMTitleSubProperties subprops = (Region.TitleComObject as ISLTMTitleSubProperties);
            if (subprops != null && spec != null)
            {
                subprops.set_SubProp(Index, spec.Name, e.Value);
            }
        }

        public virtual bool SubpropertiesPresent
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_SUBPROPERTIES) != 0);
            }
        }
        #region Editors
        // Custom editor support
        private UITypeEditor _editorObject;
        /// <summary>
        /// Only UITypeEditor requests get an editor. The first one is built from InternalGetEditor,
        /// wrapped in CustomUIEditor when SLPF_CUSTOMPROPERTYUI is set, and cached; SLPF_NO_EDITOR
        /// suppresses it entirely.
        /// </summary>
        public override object GetEditor(Type editorBaseType)
        {
            if (NoEditor)
            {
                return null;
            }
            if (editorBaseType.Equals(typeof(UITypeEditor)))
            {
                if (_editorObject == null)
                {
                    if (CustomUIEditorPresent)
                    {
                        _editorObject = new CustomUIEditor(InternalGetEditor());
                    }
                    else
                    {
                        _editorObject = InternalGetEditor();
                    }
                }
                return _editorObject;
            }
            return null;
        }
        /// <summary>
        /// Subclasses override this to supply their own editor, such as TitleNumEditor for doubles.
        /// </summary>
        protected virtual UITypeEditor InternalGetEditor()
        {
            return null;
        }
        public virtual bool CustomUIEditorPresent
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_CUSTOMPROPERTYUI) != 0);
            }
        }
        public virtual bool NoEditor
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_NO_EDITOR) != 0);
            }
        }
        #endregion
        #region Flag properties
        public bool IsDeprecated
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_DEPRECATED) != 0);
            }
        }
        /// <summary>
        /// Inverted bit: the property counts as serializable unless SLPF_NO_SERIALIZATION is set,
        /// and Deserialize checks it.
        /// </summary>
        public bool IsSerialazable
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_NO_SERIALIZATION) == 0);
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                // In design mode only SLPF_READ_ONLY or SLPF_DUMMY lock the row. At run time the
                // row is also locked unless SLPF_WRITE_RUNTIME is set, so flags of 0 give an
                // editable row in design mode and a read-only one at run time.
                if (Region._designMode)
                {
                    return (((_flags & MELVETROPropertyFlags.SLPF_READ_ONLY) != 0) || IsDummy);
                }
                return (((_flags & MELVETROPropertyFlags.SLPF_READ_ONLY) != 0) || (((_flags & MELVETROPropertyFlags.SLPF_WRITE_RUNTIME) == 0)) || IsDummy);
            }
        }
        public virtual bool IsTask
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_TASK) != 0);
            }
        }
        public virtual bool IsTaskDummy
        {
            get
            {
                // True only when both SLPF_TASK and SLPF_DUMMY are set.
                return (((_flags & MELVETROPropertyFlags.SLPF_TASK) != 0) && ((_flags & MELVETROPropertyFlags.SLPF_DUMMY) != 0));
            }
        }
        public virtual bool IsDummy
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_DUMMY) != 0);
            }
        }
        public override bool IsBrowsable
        {
            get
            {
                // Requires SLPF_BROWSABLE. Outside design mode SLPF_DESIGNTIME_ONLY also hides the
                // row, and deprecated properties are never shown.
                bool isBrowsable = ((_flags & MELVETROPropertyFlags.SLPF_BROWSABLE) != 0);
                if (!Region._designMode)
                {
                    isBrowsable = isBrowsable && ((_flags & MELVETROPropertyFlags.SLPF_DESIGNTIME_ONLY) == 0);
                }
                isBrowsable = isBrowsable && !IsDeprecated;
                return isBrowsable;
            }
        }
        public virtual bool DoNotCheckRange
        {
            get
            {
                return ((_flags & MELVETROPropertyFlags.SLPF_DONTCHECKRANGE) != 0);
            }
        }
        #endregion
        #region Serialization
		/// <summary>
		/// Checks run in order. A non-task during a task save is skipped, then dummies are skipped.
		/// Sub-properties and saveAllProperty force saving. Otherwise a value equal to a default of
		/// the same type is skipped unless tasks are being saved. Example: with an Int32 default of
		/// 5, a value of 5 is skipped, but an Int64 5 is saved because the types differ.
		/// </summary>
		protected virtual bool NeedSave(object value, bool saveTask, bool saveAllProperty)
		{
			if (saveTask && !IsTask) // If we save tasks, but property isn't a task
			{
				return false; // do not save
			}
			if (IsDummy) // Dummy property
			{
				return false; // do not save
			}
			if (SubpropertiesPresent) // subproperties is present
			{
				return true;	// will be saved
			}
			if (saveAllProperty) // if all property save flag is select
			{
				return true;	// will be saved
			}
			if (DefaultValue != null && DefaultValue.GetType() == value.GetType() && value.Equals(DefaultValue) && !saveTask)
				// Equal DEFAULT VALUE
			{
				return false; // do not save
			}
			return true;
		}
		/// <summary>
		/// Always true, so every newValue assignment reaches Value.
		/// </summary>
		protected bool NeedSet(object value)
		{
			return true;
		}
		protected string GetStrFromValueAttr(XmlTextReader xmlRd)
		{
			string AtrValue = xmlRd[valueXMLAttrStr];
			// A missing attribute throws SLXmlException with the reader's line and position; an
			// empty attribute is returned as is.
			if (AtrValue == null)
			{
				string errorMessage = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "XMLAttributeIsMissing", valueXMLAttrStr, xmlRd.Name);
				throw new SLXmlException(Region.TitleLog, errorMessage, null, xmlRd.LineNumber, xmlRd.LinePosition);
			}
			return AtrValue;
		}
		public void Deserialize(XmlTextReader xmlRd)
		{
			// Non-serializable properties skip both the value and the sub-property bag.
			if (!IsSerialazable)
			{
				return;
			}
			DeserializeValue(xmlRd);
		    if (SubPropertyBag != null)
			{
                // The bag reads from the same reader right after the value, in the order Serialize
                // writes them.
                SubPropertyBag.Deserialize(xmlRd);
			}
		}
		public void Serialize(XmlWriter xmlWr)
		{
			Serialize(xmlWr, false, false); // save to whole property
		}
		public void Serialize(XmlWriter xmlWr, bool saveTask, bool saveAllProperty)
		{
			// Value is read only once; a getter that throws, such as one for an out-of-range
			// double, aborts the save.
			object propValue = Value;
			bool needSave = NeedSave(propValue, saveTask, saveAllProperty); // if we must save it
			if (!needSave)					// if we shouldn't
			{
				return;
			}
			// The description is written as an XML comment just before the element.
			xmlWr.WriteComment(Description);
			// EncodeName turns any property name into a valid element name, e.g. "My Prop" becomes
			// "My_x0020_Prop".
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			SerializeValue(xmlWr, propValue);
            if (SubPropertyBag != null)
			{
				SubPropertyBag.Serialize(xmlWr);
			}
			xmlWr.WriteEndElement();
		}
		#endregion
		/// <summary>
		/// BeginEdit and EndEdit bracket an edit with the region's BeginInit and EndInit;
		/// TitleEnumEditor calls EndEdit in a finally block.
		/// </summary>
		public void BeginEdit()
		{
			Region.BeginInit();
		}
		public void EndEdit()
		{
			try
			{
				// Errors from EndInit are swallowed, so EndEdit never throws to its caller.
				Region.EndInit();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Write-only path used by DeserializeValue implementations. It passes through NeedSet and
		/// then the Value setter, so subclass range checks also apply to loaded values.
		/// </summary>
		protected object newValue
		{
			set
			{
				if (NeedSet(value))
				{
					Value = value;
				}
			}
		}
        #region Factory
        /// <summary>
        /// Maps a type code to the grid's value type. MELVETRO_FILENAME is a plain string, and
        /// unlisted codes throw with the UnknownType resource message.
        /// </summary>
        public static Type GetTypeFromMELVETROEnum(LogotypeLib.MELVETROKnownTypes t)
        {
            switch (t)
            {
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT: // Int32
                    return typeof(Int32);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT64:
                    return typeof(Int64);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_DOUBLE:
                    return typeof(double);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_STRING:
                    return typeof(string);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_RECT:
                    return typeof(System.Drawing.Rectangle);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_POINT:
                    return typeof(System.Drawing.Point);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_SIZE:
                    return typeof(System.Drawing.Size);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_FILENAME:
                    return typeof(String);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_COLOR:
                    return typeof(System.Drawing.Color);
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_ENUM:
                    return typeof(TitleEnum);
 
                default:
                    throw new Exception(PritaRo.Properties.Resources.UnknownType);
            }
        }

        /// <summary>
        /// Only MELVETRO_FILENAME and MELVETRO_COLOR get an editor, given as assembly-qualified
        /// type names.
        /// </summary>
        public static string GetUIEditor(LogotypeLib.MELVETROKnownTypes t)
        {
            switch (t)
            {
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT: // Int32
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT64:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_DOUBLE:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_STRING:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_RECT:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_POINT:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_SIZE:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_FILENAME:
                    return typeof(TitleFileNameEditor).AssemblyQualifiedName;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_COLOR:
                    return typeof(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ColorEditor).AssemblyQualifiedName;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_ENUM:
                    return null;
                default:
                    return null;
            }

        }
        /// <summary>
        /// Only MELVETRO_COLOR gets a converter, ColorConverter; every other code returns null.
        /// </summary>
        public static string GetTypeConverter(LogotypeLib.MELVETROKnownTypes t)
        {
            switch (t)
            {
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT: // Int32
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_INT64:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_DOUBLE:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_STRING:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_RECT:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_POINT:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_SIZE:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_FILENAME:
                    return null;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_COLOR:
                    return typeof(System.Drawing.ColorConverter).AssemblyQualifiedName;
                case LogotypeLib.MELVETROKnownTypes.MELVETRO_ENUM:
                    return null;
                default:
                    return null;
            }

        }
        
        /// <summary>
        /// Covers the same codes as GetTypeFromMELVETROEnum. Each code builds its own subclass with
        /// the same arguments, and unknown codes throw the same UnknownType error.
        /// </summary>
        public static TitlePropertySpec Create(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
		{
			switch (info.type)
			{
				case MELVETROKnownTypes.MELVETRO_INT: // Int32
					return new TitlePropertySpecInt32(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_INT64:
					return new TitlePropertySpecInt64(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_DOUBLE:
					return new TitlePropertySpecDouble(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_STRING:
					return new TitlePropertySpecString(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_RECT:
					return new TitlePropertySpecRectangle(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_POINT:
					return new TitlePropertySpecPoint(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_SIZE:
					return new TitlePropertySpecSize(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_FILENAME:
					return new TitlePropertySpecFileName(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_COLOR:
					return new TitlePropertySpecColor(region, info, loadSubProperties);
				case MELVETROKnownTypes.MELVETRO_ENUM:
					return new TitlePropertySpecEnum(region, info, loadSubProperties);
				default:
					throw new Exception(PritaRo.Properties.Resources.UnknownType);
			}
		}
        #endregion
    }
}
