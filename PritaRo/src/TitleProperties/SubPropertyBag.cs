/*
 * Keeps a set of typed sub-properties on top of PropertyTable, writes them to a "subProperties"
 * XML element and reads them back into the same bag. Values pass through the get/set overrides:
 * colors are stored as ARGB integers and handed out as Color, and integer and double values are
 * clamped to a range taken from the property's extra data. The nested SubPropertySpec turns a
 * SubPropertyInfo into a PropertySpec, picking the .NET type, editor and converter and reading
 * read-only, visible and merge flags. Its dummy state lives in the bag's DummyFlags dictionary,
 * keyed by property name. File-name values are saved relative to
 * TitlePropertySpecFileName.DestinationDir and rebuilt from it on load.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using ExtendedInterface.Windows.Forms;
using System.Drawing.Design;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using PritaRo.Properties;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Xml.Serialization;
using LogotypeLib;

namespace PritaRo.TitleProperties {

  /// <summary>
  /// Stored values live in the base PropertyTable; this class adds XML round-tripping, conversion
  /// and range checks around them.
  /// </summary>
  public class SubPropertyBag : PropertyTable {
    private delegate void Action ();

    /// <summary>
    /// Public so other code can recognise the element that Deserialize expects to find.
    /// </summary>
    public const string xmlPropertiesRootStr = "subProperties";
    private const string xmlPropertyStr = "property";
    private const string xmlAttrNameStr = "name";
    private const string xmlAttrDisplayNameStr = "displayName";
    private const string xmlAttrTypeStr = "type";
    private const string xmlAttrCategoryStr = "category";
    private const string xmlAttrDescrStr = "descr";
    private const string xmlAttrFlagsStr = "flags";
    private const string xmlAttrDefaultValStr = "defaultVal";
    private const string xmlAttrExtraStr = "extra";

    /// <summary>
    /// Maps a property name to its dummy flag, which SubPropertySpec reads; true makes the property
    /// read-only and keeps its value out of the XML.
    /// </summary>
    Dictionary<string, bool> _dummyFlags = new Dictionary<string, bool>();

    public SubPropertyBag () {
    }
    ~SubPropertyBag () {
    }

    // C#ではinternalじゃないと、XmlSerializationでエラーが発生する
    internal Dictionary<string, bool> DummyFlags { get { return _dummyFlags; } set { _dummyFlags = value; } }

    /// <summary>
    /// Writes one property element. The names, category and description go through
    /// XmlConvert.EncodeName and are reversed with DecodeName in CreateInfoFromXml, so characters
    /// such as spaces survive the round trip. Every descriptor's spec must be a SubPropertySpec.
    /// </summary>
    private void Serialize (XmlWriter xmlWr, PropertySpecDescriptor descr) {
      var info = (descr.spec as SubPropertySpec).Info;
      xmlWr.WriteStartElement (xmlPropertyStr);
      xmlWr.WriteAttributeString (xmlAttrNameStr,
        XmlConvert.EncodeName (descr.Name));
      xmlWr.WriteAttributeString (xmlAttrDisplayNameStr,
        XmlConvert.EncodeName (descr.DisplayName));
      // The enum's string form is what CreateInfoFromXml parses back with an EnumConverter.
      xmlWr.WriteAttributeString (xmlAttrTypeStr,
        info.type.ToString ());
      xmlWr.WriteAttributeString (xmlAttrCategoryStr,
        XmlConvert.EncodeName (descr.Category));
      xmlWr.WriteAttributeString (xmlAttrDescrStr,
        XmlConvert.EncodeName (descr.Description));
      xmlWr.WriteAttributeString (xmlAttrFlagsStr,
        (descr.spec as SubPropertySpec).Info.attributes.ToString ());
      TypeConverter conv = descr.Converter;
      // A default is written only when one exists, using invariant-culture text when a converter
      // is present, so a double such as 1.5 is written "1.5" in every locale.
      if (descr.spec.DefaultValue != null) {
        if (conv != null) {
          xmlWr.WriteAttributeString (xmlAttrDefaultValStr,
            conv.ConvertToInvariantString (descr.spec.DefaultValue));
        }
        else {
          xmlWr.WriteAttributeString (xmlAttrDefaultValStr,
            descr.spec.DefaultValue.ToString ());
        }
      }
      // The current value becomes the element's text content rather than an attribute.
      var val = descr.GetValue (descr.spec);
      // マージ済みのプロパティはシリアライズしない
      if (val != null && !(descr.spec as SubPropertySpec).IsDummy) {
        if (info.type == MELVETROKnownTypes.SLTMKT_FILENAME) {
          string fileName = val.ToString ();
          if (!string.IsNullOrEmpty (fileName)) {
            // A file inside DestinationDir is stored relative to it: with DestinationDir "C:\out\"
            // the value "C:\out\img\a.png" is saved as "img\a.png". Deserialize puts the prefix
            // back with Path.Combine.
            if (!string.IsNullOrEmpty (TitlePropertySpecFileName.DestinationDir)
              && fileName.StartsWith (TitlePropertySpecFileName.DestinationDir)) {
              fileName = fileName.Remove (0,
                TitlePropertySpecFileName.DestinationDir.Length);
            }
            xmlWr.WriteString (fileName);
          }
        }
        else {
          if (conv != null) {
            xmlWr.WriteString (conv.ConvertToInvariantString (val));
          }
          else {
            xmlWr.WriteString (val.ToString ());
          }
        }
      }
      // The element is closed even when no value was written, so each property still yields an
      // element carrying its metadata.
      xmlWr.WriteEndElement ();
    }

    /// <summary>
    /// Writes nothing at all when the bag holds no properties, so no root element appears in that
    /// case.
    /// </summary>
    public void Serialize (XmlWriter xmlWr) {
      PropertyDescriptorCollection coll = GetProperties ();
      if (coll == null || coll.Count == 0) {
        return;
      }
      xmlWr.WriteStartElement (xmlPropertiesRootStr);
      foreach (PropertySpecDescriptor descr in coll) {
        this.Serialize (xmlWr, descr);
      }
      xmlWr.WriteFullEndElement ();
    }

    /// <summary>
    /// Builds the info from the attributes of the property element the reader is on. An unreadable
    /// type falls back to SLTMKT_INT32 and unreadable flags fall back to SLTMKT_VISIBLE. The
    /// default stays a raw string here and is converted later in Deserialize.
    /// </summary>
    private SubPropertyInfo CreateInfoFromXml (XmlTextReader xmlRd) {
      var info = new SubPropertyInfo ();
      info.name = XmlConvert.DecodeName (xmlRd [xmlAttrNameStr]);
      info.displayName = XmlConvert.DecodeName (xmlRd [xmlAttrDisplayNameStr]);
      // GetType on the enum field only supplies the enum's Type for the converter.
      var enumConv = new EnumConverter (info.type.GetType ());
      try {
        info.type = (MELVETROKnownTypes)enumConv.ConvertFromString (xmlRd [xmlAttrTypeStr]);
      }
      catch {
        info.type = MELVETROKnownTypes.SLTMKT_INT32;
      }
      info.category = XmlConvert.DecodeName (xmlRd [xmlAttrCategoryStr]);
      info.descr = XmlConvert.DecodeName (xmlRd [xmlAttrDescrStr]);
      enumConv = new EnumConverter (info.attributes.GetType ());
      try {
        info.attributes = (MELVETROPropertyFlags)enumConv.ConvertFromString (xmlRd [xmlAttrFlagsStr]);
      }
      catch {
        info.attributes = MELVETROPropertyFlags.SLTMF_VISIBLE;
      }
      info.defaultVal = xmlRd [xmlAttrDefaultValStr];
      return info;
    }

    /// <summary>
    /// ReadInnerXml consumes the current element from the caller's reader, and its content is then
    /// parsed with a separate reader. The first subProperties element found is used, and each
    /// property child becomes a spec or updates one already in the bag. Any exception inside a
    /// single property is swallowed, so one bad entry does not stop the rest.
    /// </summary>
    public void Deserialize (XmlTextReader xmlRdBase) {
      string innerXml = xmlRdBase.ReadInnerXml ();
      // Whitespace-only content means nothing was saved, and the bag stays as it is.
      if (string.IsNullOrEmpty (innerXml.Trim ())) { return; }
      using (TextReader tr = new StringReader (innerXml)) {
        using (XmlTextReader xmlRd = new XmlTextReader (tr)) {
          while (xmlRd.Read ()) {
            if (xmlRd.NodeType == XmlNodeType.Element
              && xmlRd.Name == xmlPropertiesRootStr) {
              break;
            }
          }
          if (xmlRd.IsEmptyElement) { return; }
          // Child nodes sit deeper than the root, so reaching this depth again means the root's
          // end tag has been hit.
          int layer = xmlRd.Depth;
          while (xmlRd.Read ()) {
            if (xmlRd.Depth == layer) { break; }
            try {
              // Skips whitespace, end tags and any element that is not a property.
              if ((string.IsNullOrEmpty (xmlRd.Name))
              || (xmlRd.NodeType != XmlNodeType.Element)
              || (xmlRd.Name != xmlPropertyStr)) {
                continue;
              }
              var spec = new SubPropertySpec (CreateInfoFromXml (xmlRd), this);
              // The element's own sub-property keeps its spec (range, editor) and only takes the
              // saved value; the spec built from the file is added only when the element has none.
              int known = Properties.IndexOf (spec.Name);
              if (known != -1) { spec = (SubPropertySpec)Properties [known]; }
              else { Properties.Add (spec); }

              // The descriptor supplies the converter and routes SetValue through this bag.
              var desc = new PropertySpecDescriptor (spec, this, spec.Name, null);
              var fromConv = desc.Converter;
              // A default read from XML is still a string, so it is turned into the property's
              // type when a converter exists. A reused spec whose default is already typed skips
              // this step.
              if (desc.GetType () != typeof (string)
                && fromConv != null && spec.DefaultValue != null
                && spec.DefaultValue is string) {
                  spec.DefaultValue
                  = fromConv.ConvertFromInvariantString (
                    spec.DefaultValue as String);
                }
                // Empty text means no value was saved, for example for a dummy property, and the
                // property keeps its current value.
                string readVal = xmlRd.ReadString ();
                if (!string.IsNullOrEmpty (readVal)) {
                  if (spec.Info.type == MELVETROKnownTypes.SLTMKT_FILENAME) {
                    // Reverses the relative path written by Serialize.
                    if (!string.IsNullOrEmpty (TitlePropertySpecFileName.DestinationDir)) {
                      readVal = Path.Combine (TitlePropertySpecFileName.DestinationDir,
                        readVal);
                    }
                    desc.SetValue (null, readVal);
                  }
                  else {
                    // Without a converter the raw string is stored as it is.
                    if (fromConv != null) {
                      desc.SetValue (null, fromConv.ConvertFromInvariantString (readVal));
                    }
                    else {
                      desc.SetValue (null, readVal);
                    }
                  }
                }
            }
            catch {
            }
          }
        }
      }
    }

    /// <summary>
    /// Re-applies each stored value by name. Non-null values go through OnSetValue again, so
    /// validation and clamping run again, and null values go through OnGetValue.
    /// </summary>
    public void ReAssignValues () {
      foreach (PropertySpec spec in Properties) {
        var val = this [spec.Name];
        var e = new PropertySpecEventArgs (spec, val);
        if (val != null) {
          this.OnSetValue (e);
        }
        else {
          this.OnGetValue (e);
        }
      }
    }

    /// <summary>
    /// Public entry to the protected OnGetValue, so outside code gets the same color conversion.
    /// </summary>
    public void GetSubValue (PropertySpecEventArgs e) {
      this.OnGetValue (e);
    }

    /// <summary>
    /// After the base fills e.Value, a color property is turned into a Color. A string is parsed by
    /// ColorConverter, for example "Red", and an int is read as ARGB, so -16777216 gives opaque
    /// black. Other types are returned unchanged.
    /// </summary>
    protected override void OnGetValue (PropertySpecEventArgs e) {
      base.OnGetValue (e);
      if (e.Property is SubPropertySpec) {
        var info = (e.Property as SubPropertySpec).Info;
        if (info.type == LogotypeLib.MELVETROKnownTypes.SLTMKT_COLOR) {
          Color color = Color.Black;
          if (e.Value is String) {
            var conv = new ColorConverter ();
            color
              = (Color)conv.ConvertFromString (e.Value as String);
          }
          else if (e.Value is Int32) {
            color = Color.FromArgb ((Int32)e.Value);
          }
          else {
            // どうしようもない
            return;
          }
          e.Value = color;
        }
      }
    }

    /// <summary>
    /// Public entry to the protected OnSetValue, so outside code gets the same validation.
    /// </summary>
    public void SetSubValue (PropertySpecEventArgs e) {
      this.OnSetValue (e);
    }

    /// <summary>
    /// Validation runs before the base stores the value, so a clamped or converted value is what
    /// gets stored. If either step throws, a warning is shown. An answer of No rethrows the
    /// exception wrapped in ProcessedException; any other answer swallows it, and the set ends
    /// there.
    /// </summary>
    protected override void OnSetValue (PropertySpecEventArgs e) {
      try {
        ValidateValue (e);
      base. OnSetValue (e);
      }
      catch (Exception ex) {
        DialogResult ret = DialogResult.None;
        ret = WarningBox.Show (ex,
          e.Property.DisplayName, WarningBox.MessageType.Warning);
        if (ret == DialogResult.No) {
          throw new ProcessedException (ex);
        }
      }
    }

    /// <summary>
    /// Normalises e.Value in place for int, float and color sub-properties. Values of any other
    /// shape are left untouched.
    /// </summary>
    private void ValidateValue (PropertySpecEventArgs e) {
      if (!(e.Property is SubPropertySpec)) { return; }
      var info = (e.Property as SubPropertySpec).Info;
      if (info.type == MELVETROKnownTypes.SLTMKT_INT32) {
        int intSetVal = 0;
        if (e.Value is String) {
          var conv = e.Property.Converter;
          intSetVal = (int)conv.ConvertFromString (e.Value as String);
        }
        else if (e.Value is Int32) {
          intSetVal = (int)e.Value;
        }
        else if (e.Value is Double) { // ユーザーからはdoubleで入力する
          // The cast truncates toward zero, so 150.7 becomes 150 and -2.9 becomes -2.
          intSetVal = (int)((Double)e.Value);
        }
        else {
          // この場合にはどうしようもない
          return;
        }
        // Clamps to the inclusive range held in extra: with extra {0, 100}, 150 becomes 100 and -5
        // becomes 0. When extra is not a valid pair, e.Value is left as received, even if it is a
        // string.
        int[] extra = info.extra as int[];
        if (extra != null && extra.Length == 2 && extra [0] <= extra [1]) {
          e.Value = Math.Max (extra [0], Math.Min (extra [1], intSetVal));
          return;
        }
      }
      else if (info.type == MELVETROKnownTypes.SLTMKT_FLOAT) {
        double doubleVal = 0.0;
        if (e.Value is String) {
          var conv = e.Property.Converter;
          doubleVal
            = (double)conv.ConvertFromString (e.Value as String);
        }
        else if (e.Value is Double) {
          doubleVal = (double)e.Value;
        }
        else {
          // この場合にはどうしようもない
          return;
        }
        double[] extra = info.extra as double[];
        if (extra != null && extra.Length == 2 && extra [0] <= extra [1]) {
          e.Value = Math.Max (extra [0], Math.Min (extra [1], doubleVal));
          return;
        }
      }
      else if (info.type == MELVETROKnownTypes.SLTMKT_COLOR) {
        if (info.defaultVal != null) {
          var val = e.Value;
          if (!(val is Int32)) {
            if (!(val is Color)) {
              var conv = new ColorConverter ();
              if (conv.CanConvertFrom (val.GetType ())) {
                val = (Color)conv.ConvertFrom (val);
              }
            }
            val = ((Color)val).ToArgb ();
          }
          e.Value = val;
        }
      }
    }

    #region デフォルトエディタ対応
    /// <summary>
    /// デフォルトエディタのFindPropertySpec実装
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class SubPropertyNumEditor<T> : TitleNumEditor<T> where T : IConvertible {
      public override INumEditable<T> [] FindPropertySpec (
        ITypeDescriptorContext context) {
        var coll = new ArrayList ();
        var descr = context.PropertyDescriptor
          as PropertySpecDescriptor;
        if (descr != null) {
          var spec = descr.spec as SubPropertySpec;
          if (spec != null) {
            var num = spec.GetNumEditable () as INumEditable<T>;
            if (num != null) {
              coll.Add (num);
            }
          }
        }
        if (coll.Count == 0) { return null; }
        return (INumEditable<T> [])coll.ToArray (typeof (INumEditable<T>));
      }
    }
    #endregion
    #region PropertySpec
    /// <summary>
    /// The constructor passes the type, editor and converter chosen from the info to the base. A
    /// type with no mapping makes the constructor throw.
    /// </summary>
    public class SubPropertySpec : PropertySpec {
      public int Index { get { return this.Info.index; } }
      public SubPropertyInfo Info { get; private set; }
      public SubPropertyBag Bag { get; private set; }

      /// <summary>
      /// Wraps the MELVETROPropertyInfo struct in a SubPropertyInfo and then uses the other
      /// constructor.
      /// </summary>
      public SubPropertySpec (ref MELVETROPropertyInfo info, SubPropertyBag bag)
        : this (new SubPropertyInfo (ref info), bag) {
      }
      public SubPropertySpec (SubPropertyInfo info, SubPropertyBag bag)
        : base (info.name,
        info.displayName,
        GetTypeFromMELVETROEnum (info),
        info.category,
        info.descr,
        info.defaultVal,
        GetUIEditor (info.type),
        GetTypeConverter (info.type)) {
        this.Info = info;
        this.Bag = bag;
        _flags = info.attributes;

        // The merge attribute and the optional file-name filter come first, and any attributes the
        // base already holds are appended after them.
        var attrs = new ArrayList ();
        // プロパティ結合判定
        MergablePropertyAttribute mpAttr
          = new MergablePropertyAttribute (
            (_flags & MELVETROPropertyFlags.SLTMF_MERGABLEVAL) != 0);
        attrs.Add (mpAttr);
        if (info.type == MELVETROKnownTypes.SLTMKT_FILENAME) {
          var filter = info.extra as String;
          if(!string.IsNullOrEmpty(filter)) {
            attrs.Add(new TitleFileNameFilterAttribute(filter));
          }
        }
        if (this.Attributes != null) {
          attrs.AddRange (this.Attributes);
        }
        this.Attributes = (Attribute [])attrs.ToArray (typeof (Attribute));
      }

      MELVETROPropertyFlags _flags;
      /// <summary>
      /// Dummy properties count as read-only, as well as those with the read-only flag set.
      /// </summary>
      public override bool IsReadOnly {
        get {
          return (_flags & MELVETROPropertyFlags.SLTMF_READONLY) != 0
            || this.IsDummy;
        }
      }

      /// <summary>
      /// A name that is not yet in DummyFlags throws on lookup; the catch registers it as false, so
      /// later reads find it.
      /// </summary>
      public virtual bool IsDummy {
        get {
          bool result;
          try {
            bool? dummyFlag = this.Bag.DummyFlags [this.Name];
            result = (bool)(dummyFlag == null ? false : dummyFlag);
          }
          catch {
            this.Bag.DummyFlags [this.Name] = false;
            result = false;
          }
          return result;
        }
      }

      /// <summary>
      /// Writes into the bag's shared dictionary, so it affects this name in that bag.
      /// </summary>
      public virtual void SetDummy (bool dummy) {
        this.Bag.DummyFlags [this.Name] = dummy;
      }
      /// <summary>
      /// Visibility in the grid follows the visible flag alone.
      /// </summary>
      public override bool IsBrowsable {
        get {
          bool result
            = (_flags & MELVETROPropertyFlags.SLTMF_VISIBLE) != 0;
          return result;
        }
      }

      /// <summary>
      /// True unless the property is int or double and extra holds a strictly ascending pair. So
      /// {5, 5} gets no editor here, although ValidateValue still clamps to 5.
      /// </summary>
      protected bool NoEditor {
        get {
          if (this.TypeName == typeof (int).AssemblyQualifiedName) {
            var arr = this.Info.extra as int [];
            return !(arr != null && arr.Length == 2 && arr [0] < arr [1]);
          }
          else if (this.TypeName == typeof (double).AssemblyQualifiedName) {
            var arr = this.Info.extra as double [];
            return !(arr != null && arr.Length == 2 && arr [0] < arr [1]);
          }
          return true;
        }
      }

      /// <summary>
      /// Uses the same range test as NoEditor and returns the matching wrapper, or null.
      /// </summary>
      internal object GetNumEditable () {
        if (this.TypeName == typeof (int).AssemblyQualifiedName) {
          var arr = this.Info.extra as int [];
          if (arr != null && arr.Length == 2 && arr [0] < arr [1]) {
            // int.maxをTypeConverterに渡すとオーバーフローが発生するため、
            // 独自のInt32NumEditableを使用する
            return new INumEditableInt32 (this);
          }
        }
        else if (this.TypeName == typeof (double).AssemblyQualifiedName) {
          var arr = this.Info.extra as double [];
          if (arr != null && arr.Length == 2 && arr [0] < arr [1]) {
            return new INumEditableDouble (this);
          }
        }
        return null;
      }

      object _editorObject;
      /// <summary>
      /// Only a UITypeEditor is offered. It is created once per spec and cached in _editorObject.
      /// </summary>
      public override object GetEditor (Type editorBaseType) {
        if (this.NoEditor) { return null; }
        if (editorBaseType.Equals (typeof (UITypeEditor))) {
          if (_editorObject == null) {
            if (this.TypeName == typeof (int).AssemblyQualifiedName) {
              var arr = this.Info.extra as int [];
              if (arr != null && arr.Length == 2 && arr [0] < arr [1]) {
                _editorObject
                  = new SubPropertyNumEditor<Int32> ();
              }
            }
            else if (this.TypeName == typeof (double).AssemblyQualifiedName) {
              var arr = this.Info.extra as double [];
              if (arr != null && arr.Length == 2 && arr [0] < arr [1]) {
                _editorObject = new SubPropertyNumEditor<Double> ();
              }
            }
          }
          return _editorObject; // UITypeEditorを返すようにする
        }
        return null;
      }
      public void BeginEdit () {
      }
      public void EndEdit () {
      }

      #region InternalFunc
      /// <summary>
      /// Several enum values share one .NET type: file names are strings. A type with no case
      /// throws with the resource message.
      /// </summary>
      public static Type GetTypeFromMELVETROEnum (SubPropertyInfo info) {
        switch (info.type) {
          case MELVETROKnownTypes.SLTMKT_INT32:
            return typeof (Int32);
          case MELVETROKnownTypes.SLTMKT_INT64:
            return typeof (Int64);
          case MELVETROKnownTypes.SLTMKT_FLOAT:
            return typeof (Double);
          case MELVETROKnownTypes.SLTMKT_STRING:
            return typeof (String);
          case MELVETROKnownTypes.SLTMKT_RECTANGLE:
            return typeof (System.Drawing.Rectangle);
          case MELVETROKnownTypes.SLTMKT_POINT:
            return typeof (System.Drawing.Point);
          case MELVETROKnownTypes.SLTMKT_SIZE:
            return typeof (System.Drawing.Size);
          case MELVETROKnownTypes.SLTMKT_FILENAME:
            return typeof (String);
          case MELVETROKnownTypes.SLTMKT_COLOR:
            return typeof (System.Drawing.Color);
          case MELVETROKnownTypes.SLTMKT_ENUM:
            return typeof (TitleEnum);
          default:
            throw new Exception (PritaRo.Properties.Resources.UnknownType);
        }
      }

      /// <summary>
      /// Editors are given as assembly-qualified type names. Only file names and colors get one;
      /// every other case returns null.
      /// </summary>
      public static string GetUIEditor (MELVETROKnownTypes t) {
        switch (t) {
          case MELVETROKnownTypes.SLTMKT_INT32:
            return null;
          case MELVETROKnownTypes.SLTMKT_INT64:
            return null;
          case MELVETROKnownTypes.SLTMKT_FLOAT:
            return null;
          case MELVETROKnownTypes.SLTMKT_STRING:
            return null;
          case MELVETROKnownTypes.SLTMKT_RECTANGLE:
            return null;
          case MELVETROKnownTypes.SLTMKT_POINT:
            return null;
          case MELVETROKnownTypes.SLTMKT_SIZE:
            return null;
          case MELVETROKnownTypes.SLTMKT_FILENAME:
            return typeof (TitleFileNameEditor).AssemblyQualifiedName;
          case MELVETROKnownTypes.SLTMKT_COLOR:
            return typeof (ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.
              ColorEditor).AssemblyQualifiedName;
          case MELVETROKnownTypes.SLTMKT_ENUM:
            return null;
          default:
            return null;
        }
      }

      /// <summary>
      /// Only colors get a converter name; every other type returns null.
      /// </summary>
      public static string GetTypeConverter (MELVETROKnownTypes t) {
        switch (t) {
          case MELVETROKnownTypes.SLTMKT_INT32:
            return null;
          case MELVETROKnownTypes.SLTMKT_INT64:
            return null;
          case MELVETROKnownTypes.SLTMKT_FLOAT:
            return null;
          case MELVETROKnownTypes.SLTMKT_STRING:
            return null;
          case MELVETROKnownTypes.SLTMKT_RECTANGLE:
            return null;
          case MELVETROKnownTypes.SLTMKT_POINT:
            return null;
          case MELVETROKnownTypes.SLTMKT_SIZE:
            return null;
          case MELVETROKnownTypes.SLTMKT_FILENAME:
            return null;
          case MELVETROKnownTypes.SLTMKT_COLOR:
            return typeof (System.Drawing.ColorConverter).AssemblyQualifiedName;
          default:
            return null;
        }
      }
      #endregion
      #region Int32、Double-NumEditable重複削減なし
      #region SubProperty用Int32NumEditable
      /// <summary>
      /// Exposes an int sub-property's range and value to the numeric editor. The constructor
      /// throws ArgumentException when extra is not a strictly ascending pair.
      /// </summary>
      internal class INumEditableInt32 : INumEditable<Int32> {
        protected Int32 _min; protected Int32 _max;
        protected SubPropertySpec _parent { get; set; }
        public INumEditableInt32 (SubPropertySpec parent) {
          _parent = parent;
          if (_parent.TypeName == typeof (int).AssemblyQualifiedName) {
            var arr = _parent.Info.extra as int [];
            if (!(arr != null && arr.Length == 2 && arr [0] < arr [1]))
              throw new ArgumentException ();
            _min = arr [0]; _max = arr [1];
          }
        }

        // Int32
        Int32 INumEditable<Int32>.DefaultValue {
          // Unboxing needs the default to be an actual Int32, as produced by the default
          // conversion in Deserialize.
          get { return (Int32)_parent.DefaultValue; }
        }
        public Int32 Min { get { return _min; } }
        public Int32 Max { get { return _max; } }
        /// <summary>
        /// Zero decimal places for integers, compared with 2 for the double wrapper.
        /// </summary>
        public uint Precision { get { return 0; } }

        //object
        public object Value {
          // Reads and writes go through the bag's overrides, so editor edits get the same clamping
          // and warning as grid edits.
          get {
            var prop = new PropertySpecEventArgs (_parent, null);
            _parent.Bag.OnGetValue (prop);
            return prop.Value;
          }
          set {
            var prop = new PropertySpecEventArgs (_parent, value);
            _parent.Bag.OnSetValue (prop);
          }
        }
      }
      #endregion
      #region SubProperty用DoubleNumEditable
      /// <summary>
      /// Double counterpart of INumEditableInt32, with the same range rule and the same value
      /// routing through the bag.
      /// </summary>
      internal class INumEditableDouble : INumEditable<Double> {
        protected Double _min; protected Double _max;
        protected SubPropertySpec _parent { get; set; }
        public INumEditableDouble (SubPropertySpec parent) {
          _parent = parent;
          if (_parent.TypeName == typeof (double).AssemblyQualifiedName) {
            var arr = _parent.Info.extra as double [];
            if (!(arr != null && arr.Length == 2 && arr [0] < arr [1]))
              throw new ArgumentException ();
            _min = arr [0]; _max = arr [1];
          }
        }

        // Double
        Double INumEditable<Double>.DefaultValue {
          // The default must already be a boxed Double for this cast to succeed.
          get { return (Double)this._parent.DefaultValue; }
        }
        public Double Min { get { return _min; } }
        public Double Max { get { return _max; } }
        public uint Precision { get { return 2; } }

        //object
        public object Value {
          get {
            var prop = new PropertySpecEventArgs (_parent, null);
            _parent.Bag.OnGetValue (prop);
            return prop.Value;
          }
          set {
            var prop = new PropertySpecEventArgs (_parent, value);
            _parent.Bag.OnSetValue (prop);
          }
        }
      }
      #endregion
    }
    #endregion
    #endregion
  }
}
