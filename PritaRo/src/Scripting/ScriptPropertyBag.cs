/*
 * Holds script-defined title properties for a property grid and stores them to and from XML.
 * Serialize writes one property element per descriptor under a properties root. The spec's
 * metadata goes in attributes and the current value in the element text. Deserialize reads those
 * elements back: it builds a ScriptPropertySpec from each element's attributes, adds it to
 * Properties and sets its value through a descriptor. File and folder values are saved relative to
 * TitlePropertySpecFileName.DestinationDir and made absolute again on load, so that static must
 * hold the same directory both times. OnSetValue clamps numeric values to their bounds, and nested
 * editor, enum and converter classes let the grid edit ranged numbers and pick enum entries by
 * their strings.
 */
namespace PritaRo.Scripting
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.IO;
	using System.Xml;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Text;
	using PritaRo;
    using PritaRo.TitleProperties;
    using ExtendedInterface.Windows.Forms;
    using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
    using System.Collections.Generic;

	// Property bag of title properties.
    [TypeConverter(typeof(ScriptPropertyBagConverter))]
    public class ScriptPropertyBag : ExtendedInterface.Windows.Forms.PropertyTable
	{
        #region xml tag
        /// <summary>
        /// Element and attribute names shared by Serialize and Deserialize; renaming one stops
        /// older files from loading. Only the root name is public, letting outside code find the
        /// element that Deserialize must be positioned on.
        /// </summary>
        public const string xmlPropertiesRootStr = "properties";
        const string xmlPropertyStr = "property";
        const string xmlAttrNameStr = "name";
        const string xmlAttrDisplayNameStr = "displayName";
        const string xmlAttrTypeStr = "type";
        const string xmlAttrCategoryStr = "category";
        const string xmlAttrDescrStr = "descr";
        const string xmlAttrFlagsStr = "flags";
        const string xmlAttrDefaultValStr = "defaultVal";
        const string xmlAttrExtraStr = "extra";
        #endregion

        public ScriptPropertyBag()
		{
		}

        ~ScriptPropertyBag()
        {
        }
		#region Serialize("Load/Save spec") methods

        /// <summary>
        /// Writes one property element for a descriptor. The descriptor's spec must be a
        /// ScriptPropertySpec, because its Info is read with no null check. Name, display name,
        /// category and description pass through XmlConvert.EncodeName, which escapes characters
        /// not allowed in XML names; CreateInfoFromXml undoes this with DecodeName.
        /// </summary>
        void Serialize(XmlWriter xmlWr, ExtendedInterface.Windows.Forms.PropertyBag.PropertySpecDescriptor descr)
		{
            ScriptPropertyInfo info = (descr.spec as ScriptPropertySpec).Info;
			xmlWr.WriteStartElement(xmlPropertyStr);
			xmlWr.WriteAttributeString(xmlAttrNameStr, System.Xml.XmlConvert.EncodeName(descr.Name));
			xmlWr.WriteAttributeString(xmlAttrDisplayNameStr, System.Xml.XmlConvert.EncodeName(descr.DisplayName));
			xmlWr.WriteAttributeString(xmlAttrTypeStr, info.type.ToString());
			xmlWr.WriteAttributeString(xmlAttrCategoryStr, System.Xml.XmlConvert.EncodeName(descr.Category));
			xmlWr.WriteAttributeString(xmlAttrDescrStr, System.Xml.XmlConvert.EncodeName(descr.Description));
            // Type and flags are written with the enum's ToString, which
            // EnumConverter.ConvertFromString in CreateInfoFromXml parses back.
            xmlWr.WriteAttributeString(xmlAttrFlagsStr, (descr.spec as ScriptPropertySpec).Info.attributes.ToString());

			// Converter.
            TypeConverter conv = descr.Converter;
			// Default.
            if (descr.spec.DefaultValue != null)
            {
                // Enum defaults are stored as the index into the spec's strings, not the display
                // text. A default that is not yet a ScriptTitleEnum is written as it stands.
                if (info.type == ScriptPropertyKnownTypes.eEnum)
                {
                    ScriptTitleEnum ste = descr.spec.DefaultValue as ScriptTitleEnum;
                    if (ste != null)
                    {
                        xmlWr.WriteAttributeString(xmlAttrDefaultValStr, ste.Value.ToString());
                    }
                    else
                    {
                        xmlWr.WriteAttributeString(xmlAttrDefaultValStr, descr.spec.DefaultValue.ToString());
                    }
                }
                else if (conv != null)
                {
                    // The invariant culture keeps a value such as 1.5 from being written as 1,5
                    // where the decimal separator is a comma, and it matches
                    // ConvertFromInvariantString in Deserialize.
                    xmlWr.WriteAttributeString(xmlAttrDefaultValStr, conv.ConvertToInvariantString(descr.spec.DefaultValue));
                }
                else
                {
                    xmlWr.WriteAttributeString(xmlAttrDefaultValStr, descr.spec.DefaultValue.ToString());
                }
            }
			// Extra data.
            if (info != null && info.extra != null)
            {
                // ConvertExtra only encodes string arrays; for any other kind of extra, such as
                // numeric bounds, it returns null.
                xmlWr.WriteAttributeString(xmlAttrExtraStr, ConvertExtra(info.extra));
            }
			// Current value.
            object val = descr.GetValue(descr.spec);
            // A null value writes no text and leaves an empty element, so Deserialize sets no
            // value for it.
            if (val != null)
			{
                if (info.type == ScriptPropertyKnownTypes.eFileName)
                {
                    // get rid of destination dir info.
                    // This info is reconstructed at Load time.
                    string path = val.ToString();
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (!string.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir)
                            && path.StartsWith(TitlePropertySpecFileName.DestinationDir, StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: with DestinationDir "C:\Out\" the value "C:\Out\img\a.png"
                            // is written as "img\a.png". The prefix match ignores case, and a path
                            // outside the directory is written unchanged and still absolute.
                            path = path.Remove(0, TitlePropertySpecFileName.DestinationDir.Length);
                        }
                        xmlWr.WriteString(path);
                    }
                }
                else if (info.type == ScriptPropertyKnownTypes.eFolder)
                {
                    // get rid of destination dir info.
                    // This info is reconstructed at Load time.
                    string path = val.ToString();
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (!string.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir))
                        {
                            string trimmedPath = path.TrimEnd('\\');
                            // Trailing backslashes are trimmed on both sides, so "C:\Out" and
                            // "C:\Out\" both count as the directory itself and become ".\". A
                            // subfolder "C:\Out\Fonts" becomes "Fonts" through the prefix branch.
                            if (trimmedPath.Equals(TitlePropertySpecFileName.DestinationDir.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                            {
                                path = @".\";
                            }
                            else if (path.StartsWith(TitlePropertySpecFileName.DestinationDir, StringComparison.OrdinalIgnoreCase))
                            {
                                path = path.Remove(0, TitlePropertySpecFileName.DestinationDir.Length);
                            }
                        }
                        xmlWr.WriteString(path);
                    }
                }
                else if (info.type == ScriptPropertyKnownTypes.eEnum)
                {
                    // Only the index is written; a value that is not a ScriptTitleEnum leaves the
                    // element empty.
                    ScriptTitleEnum ste = val as ScriptTitleEnum;
                    if (ste != null)
                    {
                        xmlWr.WriteString(ste.Value.ToString());
                    }
                }
                else if (conv != null)
                {
                    xmlWr.WriteString(conv.ConvertToInvariantString(val));
                }
                else
                {
                    xmlWr.WriteString(val.ToString());
                }
			}
			xmlWr.WriteEndElement();
		}

        /// <summary>
        /// Joins a string array with '|' and escapes it as one XML name; {"Low","High"} becomes
        /// "Low|High" before encoding. ParseExtra reverses this by decoding and splitting on '|'.
        /// To round-trip, entries must not contain '|', and TrimEnd drops trailing empty entries.
        /// </summary>
        string ConvertExtra(object extra)
        {
            string[] strArray = extra as string[];
            if (strArray != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (string str in strArray)
                {
                    builder.AppendFormat("{0}|", str);
                }

                return XmlConvert.EncodeName(builder.ToString().TrimEnd('|'));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the whole bag as one properties element with a child per descriptor from
        /// GetProperties. The foreach casts each descriptor to PropertyBag.PropertySpecDescriptor,
        /// and the inner Serialize needs its spec to be a ScriptPropertySpec.
        /// </summary>
        public void Serialize(XmlWriter xmlWr)
		{
            // Save each property to xmlWr as an XML file.
            PropertyDescriptorCollection propertyDescriptors = this.GetProperties();
			if (propertyDescriptors == null || propertyDescriptors.Count == 0)
			{
				// With no properties nothing is written, not even an empty root, so a reader must
				// allow the element to be missing.
				return;
			}
			xmlWr.WriteStartElement(xmlPropertiesRootStr);
			foreach (PropertyBag.PropertySpecDescriptor d in propertyDescriptors)
			{
				this.Serialize(xmlWr, d);
			}
			// Writes an explicit closing tag rather than a self-closing one.
			xmlWr.WriteFullEndElement();
		}

        /// <summary>
        /// Builds a ScriptPropertyInfo from the attributes of the property element the reader is
        /// on. Attributes are read by name, so their order in the file does not matter. The default
        /// value stays text here; Deserialize or the ScriptPropertySpec constructor later turns it
        /// into a typed value.
        /// </summary>
        ScriptPropertyInfo CreateInfoFromXml(XmlTextReader xmlRd)
        {
            // xml to property.
            ScriptPropertyInfo info = new ScriptPropertyInfo();
            info.name = XmlConvert.DecodeName(xmlRd[xmlAttrNameStr]);
            info.displayName = XmlConvert.DecodeName(xmlRd[xmlAttrDisplayNameStr]);
            // info.type.GetType() only supplies the enum's Type to the converter; the field's
            // current value plays no part.
            System.ComponentModel.EnumConverter conv = new System.ComponentModel.EnumConverter(info.type.GetType());
            info.type = (ScriptPropertyKnownTypes)conv.ConvertFromString(xmlRd[xmlAttrTypeStr]);
            info.category = XmlConvert.DecodeName(xmlRd[xmlAttrCategoryStr]);
            info.descr = XmlConvert.DecodeName(xmlRd[xmlAttrDescrStr]);
            conv = new System.ComponentModel.EnumConverter(info.attributes.GetType());
            info.attributes = (ScriptPropertyFlags)conv.ConvertFromString(xmlRd[xmlAttrFlagsStr]);
            info.defaultVal = xmlRd[xmlAttrDefaultValStr];
            // Extra is read back as a string array or as null.
            info.extra = ParseExtra(xmlRd[xmlAttrExtraStr]);

            return info;
        }

        /// <summary>
        /// Returns null for a missing or empty attribute, otherwise the decoded text split on '|';
        /// for example "Low|High" gives {"Low","High"}.
        /// </summary>
        string[] ParseExtra(string extra)
        {
            if (string.IsNullOrEmpty(extra))
            {
                return null;
            }
            return XmlConvert.DecodeName(extra).Split('|');
        }

        /// <summary>
        /// Reads the property elements below the element the reader is positioned on, which should
        /// be the properties root; that element's depth marks where reading stops. Each element
        /// becomes a spec added to Properties, and its text becomes the value.
        /// </summary>
        public void Deserialize(XmlTextReader xmlRd)
		{
            // A self-closing root has no children and no end tag, so without this return the depth
            // loop would read past it into the following nodes.
            if (xmlRd.IsEmptyElement)
                return;
			int currentDepth = xmlRd.Depth;
            // Reading stops at the first node back at the root's depth, which is the root's end
            // tag. Nodes inside each property element are deeper and keep the loop going.
            while (xmlRd.Read() && xmlRd.Depth != currentDepth)
            {
                try
                {
                    // Only property elements are handled; whitespace, comments, text and end tags
                    // are passed over.
                    if (!string.IsNullOrEmpty(xmlRd.Name) && xmlRd.NodeType == System.Xml.XmlNodeType.Element && xmlRd.Name == ScriptPropertyBag.xmlPropertyStr)
                    {
                        // Building the spec throws for an unknown type name or for an enum default
                        // outside its strings. The catch below then skips this element and goes on
                        // with the next.
                        ScriptPropertyBag.ScriptPropertySpec property = new ScriptPropertyBag.ScriptPropertySpec(CreateInfoFromXml(xmlRd), this);

                        // Create a Spec.
                        Properties.Add(property);
                        // The descriptor is built after the spec is in Properties, and its
                        // SetValue stores the loaded value below.
                        ExtendedInterface.Windows.Forms.PropertyBag.PropertySpecDescriptor pd = new ExtendedInterface.Windows.Forms.PropertyBag.PropertySpecDescriptor(property, this, property.Name, null);

                        // Get converter to create value corresponding to type of the DefaultValue.
                        TypeConverter conv = pd.Converter;
                        // When a converter exists and the default is still text, it is converted
                        // with the invariant culture, so a double default "0.5" becomes 0.5. Enum
                        // defaults were already turned into ScriptTitleEnum by the spec
                        // constructor, so the is-string test leaves them alone.
                        if (pd.GetType() != typeof(string)
                            && conv != null
                            && property.DefaultValue != null
                            && property.DefaultValue is string
                            && pd.GetType() != typeof(ScriptTitleEnum))
                        {
                            property.DefaultValue = conv.ConvertFromInvariantString(property.DefaultValue as string);
                        }

                        // Set value.
                        string s = xmlRd.ReadString();
                        // ReadString returns the element's text content; an empty element leaves
                        // the value unset.
                        if (!string.IsNullOrEmpty(s))
                        {
                            if (property.Info.type == ScriptPropertyKnownTypes.eFileName)
                            {
                                // reconstruct destination dir info.
                                if (!string.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir))
                                {
                                    // Path.Combine returns s itself when s is rooted, so absolute
                                    // paths saved from outside the destination load unchanged. A
                                    // relative one such as "img\a.png" with "C:\Out\" becomes
                                    // "C:\Out\img\a.png".
                                    s = Path.Combine(TitlePropertySpecFileName.DestinationDir, s);
                                }
                                // GetFullPath resolves "." and ".." segments. With no destination
                                // directory, a relative path resolves against the process's
                                // current directory.
                                s = Path.GetFullPath(s);
                                pd.SetValue(null, s);
                            }
                            else if (property.Info.type == ScriptPropertyKnownTypes.eFolder)
                            {
                                // reconstruct destination dir info.
                                if (!Path.IsPathRooted(s) && !string.IsNullOrEmpty(TitlePropertySpecFileName.DestinationDir))
                                {
                                    // A saved ".\" combines to "C:\Out\.\", and GetFullPath below
                                    // reduces it to "C:\Out\".
                                    s = Path.Combine(TitlePropertySpecFileName.DestinationDir, s);
                                }
                                s = Path.GetFullPath(s);
                                pd.SetValue(null, s);
                            }
                            else if (property.Info.type == ScriptPropertyKnownTypes.eEnum)
                            {
                                // The text is the saved index. int.Parse throws on non-numeric
                                // text, and the ScriptTitleEnum Value setter throws for an index
                                // outside the spec's strings; the catch then drops the value.
                                ScriptPropertyBag.ScriptTitleEnum ste = new ScriptPropertyBag.ScriptTitleEnum(int.Parse(s), property);
                                pd.SetValue(null, ste);
                            }
                            else if (conv != null)
                            {
                                // The invariant culture matches the invariant string Serialize
                                // wrote for converted values.
                                pd.SetValue(null, conv.ConvertFromInvariantString(s));
                            }
                            else
                            {
                                pd.SetValue(null, s);
                            }
                        }
                    }
                }
                catch
                {
                    // cath exceptions "inside" this method, so that
                    // loading rest of the file can continue.
                }
            } // while
		}
		#endregion

        /// <summary>
        /// Pushes each spec's stored value through OnSetValue, so clamping and the base update run
        /// again; specs with no stored value fetch theirs through OnGetValue. If the user answers
        /// No to OnSetValue's warning, its ProcessedException leaves this loop and the remaining
        /// specs are not processed.
        /// </summary>
        public void ReAssignValues()
        {
            object val;
            ExtendedInterface.Windows.Forms.PropertySpecEventArgs e;

            foreach (ExtendedInterface.Windows.Forms.PropertySpec p in Properties)
            {
                // See if the bag has a value for this property.
                val = this[p.Name];
                e = new ExtendedInterface.Windows.Forms.PropertySpecEventArgs(p, val);
                if (val != null)
                {
                    // We have value. SetValue. This causes an attempt to update header_prop.txt.
                    this.OnSetValue(e);
                }
                else
                {
                    // No stored value. Let the field read its own value.
                    this.OnGetValue(e);
                }
            }
        }

		/// <summary>
		/// Clamps the value with ValidateValue, then hands it to the base implementation. Any
		/// exception from either step is shown in a WarningBox titled with the property's display
		/// name. Answering No rethrows it wrapped in ProcessedException; any other answer swallows
		/// it, and the caller carries on.
		/// </summary>
		protected override void OnSetValue(ExtendedInterface.Windows.Forms.PropertySpecEventArgs e)
		{
            try
            {
                // See if property value is out of range then set within the range.
                this.ValidateValue(e);

                // Inherited set value. an update is attempted, and the excution stops at 
                // the first updating property which failed to update, 
                // and skips the rest properties in the list.
                // So this property list should be tried to be updated again in OnInit method.
                // Deserialize method is forcing OnInit to be called to finalize.
                base.OnSetValue(e);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.DialogResult r = DialogResult.None;
                r = WarningBox.Show(ex, e.Property.DisplayName, WarningBox.MessageType.Warning);
                // Do not update property grid was requested if returned No.
                if (r == DialogResult.No)
                    throw new ProcessedException(ex);
            }

		}

        /// <summary>
        /// Clamps int and double values of script specs into the bounds in Info.extra. This happens
        /// only when extra is a two-element array of the matching type whose lower bound is not
        /// above the upper. Example: bounds {0, 100} and value "150" convert to 150, then Min(100,
        /// 150) = 100 and Max(0, 100) = 100. Equal bounds pin every value to that number, though
        /// the numeric editor needs strictly increasing bounds.
        /// </summary>
        void ValidateValue(ExtendedInterface.Windows.Forms.PropertySpecEventArgs e)
        {
            if(!(e.Property is ScriptPropertyBag.ScriptPropertySpec))
            {
                return;
            }

            ScriptPropertyInfo info = (e.Property as ScriptPropertyBag.ScriptPropertySpec).Info;
            if (info.type == ScriptPropertyKnownTypes.eInt)
            {
                int val = 0;
                if (e.Value is string)
                {
                    TypeConverter conv = e.Property.Converter;
                    // Text the converter cannot parse throws here, and OnSetValue reports it
                    // through the warning box. A string value is replaced by the number only when
                    // clamping applies; otherwise it stays a string.
                    val = (int)conv.ConvertFromString(e.Value as string);
                }
                else if (e.Value is int)
                {
                    val = (int)e.Value;
                }
                else
                {
                    // Values of any other type pass through unchecked.
                    return;
                }
                int[] vals = info.extra as int[];
                if (vals != null && vals.Length == 2 && vals[0] <= vals[1])
                {
                    e.Value = System.Math.Max(vals[0], System.Math.Min(vals[1], val));
                }
            }
            // This is a separate if, but a spec has one type, so at most one branch runs.
            if (info.type == ScriptPropertyKnownTypes.eDouble)
            {
                double val = 0;
                if (e.Value is string)
                {
                    TypeConverter conv = e.Property.Converter;
                    val = (double)conv.ConvertFromString(e.Value as string);
                }
                else if (e.Value is double)
                {
                    val = (double)e.Value;
                }
                else
                {
                    return;
                }
                double[] vals = info.extra as double[];
                if (vals != null && vals.Length == 2 && vals[0] <= vals[1])
                {
                    // Same clamping for doubles; bounds {0.0, 1.0} turn 1.7 into 1.0.
                    e.Value = System.Math.Max(vals[0], System.Math.Min(vals[1], val));
                }
            }
        }

        delegate void Action();

        // Editors.
        // Editors for numeric types
        internal class ScriptTitleNumEditor<T> : PritaRo.TitleProperties.TitleNumEditor<T>
            where T : IConvertible
        {
            /// <summary>
            /// Finds the numeric-edit adapters for the property being edited. A single selection
            /// yields one adapter from the bag, and a multiple selection, where the instance is an
            /// array of bags, yields one per bag. Bags lacking the property, specs that are not
            /// script specs, and specs without valid bounds of type T are skipped; null comes back
            /// when none remain.
            /// </summary>
            public override INumEditable<T>[] FindPropertySpec(ITypeDescriptorContext context)
            {
                ArrayList ary = new ArrayList();

                ExtendedInterface.Windows.Forms.PropertyBag bag = context.Instance as ExtendedInterface.Windows.Forms.PropertyBag;
                if (bag != null)
                {
                    // IndexOf searches by the descriptor's name, so the spec and the grid's
                    // descriptor must share a name.
                    int foundIndex = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                    // See if the found property is script property spec.
                    if (foundIndex != -1 && bag.Properties[foundIndex] is ScriptPropertyBag.ScriptPropertySpec)
                    {
                        INumEditable<T> editable = (bag.Properties[foundIndex] as ScriptPropertyBag.ScriptPropertySpec).GetNumEditable() as INumEditable<T>;
                        if (editable != null)
                        {
                            ary.Add(editable);
                        }
                    }
                }
                else if (context.Instance is Array)
                {
                    // See if the found property is script property spec.
                    foreach (ExtendedInterface.Windows.Forms.PropertyBag b in context.Instance as Array)
                    {
                        int foundIndex = b.Properties.IndexOf(context.PropertyDescriptor.Name);
                        if (foundIndex != -1 && b.Properties[foundIndex] is ScriptPropertyBag.ScriptPropertySpec)
                        {
                            INumEditable<T> editable = (b.Properties[foundIndex] as ScriptPropertyBag.ScriptPropertySpec).GetNumEditable() as INumEditable<T>;
                            if (editable != null)
                            {
                                ary.Add(editable);
                            }
                        }
                    }
                }

                if (ary.Count == 0)
                {
                    return null;
                }
                else
                {
                    // ToArray with the element type builds a real INumEditable<T>[], which the
                    // as-cast needs.
                    return ary.ToArray(typeof(INumEditable<T>)) as INumEditable<T>[];
                }
            }
        }

        /// <summary>
        /// Adapts an int ScriptPropertySpec for the numeric editor. Bounds come from the spec's
        /// extra, and reads and writes go through the owning bag's OnGetValue and OnSetValue, so
        /// edits get the same clamping and warnings as any other set.
        /// </summary>
        internal class INumEditableInt32 : INumEditable<int>
        {
            protected int _min;
            protected int _max;
            protected ScriptPropertyBag.ScriptPropertySpec _parent { get; set; }
            public INumEditableInt32(ScriptPropertyBag.ScriptPropertySpec parent)
            {
                this._parent = parent;
                // Bounds are checked only for int specs. The constructor throws ArgumentException
                // unless extra holds two strictly increasing ints, which GetNumEditable avoids by
                // testing the same condition first. For other types Min and Max stay 0.
                if (this._parent.TypeName == typeof(int).AssemblyQualifiedName)
                {
                    int[] r = this._parent.Info.extra as int[];
                    if (r == null || r.Length != 2 || r[0] >= r[1])
                    {
                        throw new ArgumentException();
                    }
                    this._min = r[0];
                    this._max = r[1];
                }
            }
            #region INumEditable<int> Members

            public int Min
            {
                get
                {
                    return this._min;
                }
            }

            public int Max
            {
                get
                {
                    return this._max;
                }
            }

            /// <summary>
            /// Zero decimal places for integers; the double adapter uses two.
            /// </summary>
            public uint Precision
            {
                get
                {
                    return 0;
                }
            }

            int INumEditable<int>.DefaultValue
            {
                get
                {
                    // This is an unboxing cast, so the spec's default must already be a boxed int
                    // or it throws InvalidCastException.
                    return (int)this._parent.DefaultValue;
                }
            }

            public object Value
            {
                get
                {
                    // A null-valued event lets the bag's OnGetValue fill in the current value.
                    ExtendedInterface.Windows.Forms.PropertySpecEventArgs e = new ExtendedInterface.Windows.Forms.PropertySpecEventArgs(this._parent, null);
                    this._parent.Bag.OnGetValue(e);
                    return e.Value;
                }
                set
                {
                    ExtendedInterface.Windows.Forms.PropertySpecEventArgs e = new ExtendedInterface.Windows.Forms.PropertySpecEventArgs(this._parent, value);
                    // Goes through ScriptPropertyBag.OnSetValue, so the value is clamped and any
                    // failure is shown in a warning box.
                    this._parent.Bag.OnSetValue(e);
                }
            }

            #endregion
        }

        /// <summary>
        /// Same adapter for double specs, with double bounds and two decimal places of precision.
        /// </summary>
        internal class INumEditableDouble : INumEditable<double>
        {
            protected double _min;
            protected double _max;
            protected ScriptPropertyBag.ScriptPropertySpec _parent { get; set; }
            public INumEditableDouble(ScriptPropertyBag.ScriptPropertySpec parent)
            {
                this._parent = parent;
                if (this._parent.TypeName == typeof(double).AssemblyQualifiedName)
                {
                    double[] r = this._parent.Info.extra as double[];
                    if (r == null || r.Length != 2 || r[0] >= r[1])
                    {
                        throw new ArgumentException();
                    }
                    this._min = r[0];
                    this._max = r[1];
                }
            }
            #region INumEditable<double> Members

            public double Min
            {
                get
                {
                    return this._min;
                }
            }

            public double Max
            {
                get
                {
                    return this._max;
                }
            }

            public uint Precision
            {
                get
                {
                    return 2;
                }
            }

            double INumEditable<double>.DefaultValue
            {
                get
                {
                    // Needs a boxed double default; a boxed int or a string here throws
                    // InvalidCastException.
                    return (double)this._parent.DefaultValue;
                }
            }

            public object Value
            {
                get
                {
                    ExtendedInterface.Windows.Forms.PropertySpecEventArgs e = new ExtendedInterface.Windows.Forms.PropertySpecEventArgs(this._parent, null);
                    this._parent.Bag.OnGetValue(e);
                    return e.Value;
                }
                set
                {
                    ExtendedInterface.Windows.Forms.PropertySpecEventArgs e = new ExtendedInterface.Windows.Forms.PropertySpecEventArgs(this._parent, value);
                    this._parent.Bag.OnSetValue(e);
                }
            }

            #endregion
        }

        /// <summary>
		/// Enum value of a script property, shown as one of the spec's strings.
		/// </summary>
        internal class ScriptTitleEnum
        {
            /// <summary>
            /// value is index in Strings.
            /// </summary>
            int _value;

            /// <summary>
            /// Spec that supplies the strings; Value is range-checked against its Strings.
            /// </summary>
            ScriptPropertySpec _spec;

            [Browsable(false)]
            public int Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    // The range comes from the spec's current Strings; three strings allow 0 to 2.
                    if (value < 0 || value >= this._spec.Strings.Length)
                    {
                        throw new ArgumentOutOfRangeException("ScriptTitleEnum.value");
                    }
                    this._value = value;
                }
            }

            /// <summary>
            /// Strings must be set on the spec before this runs, which is why the
            /// ScriptPropertySpec constructor assigns them before converting its default.
            /// </summary>
            public ScriptTitleEnum(int val, ScriptPropertySpec spec)
            {
                if (spec.Strings == null)
                {
                    throw new ArgumentNullException("strings");
                }
                if (spec.Strings.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("strings");
                }
                this._spec = spec;
                this.Value = val;
            }

            /// <summary>
            /// The copy shares the same spec and repeats the range check against it.
            /// </summary>
            public ScriptTitleEnum(ScriptTitleEnum copy)
                : this(copy._value, copy._spec)
            {
            }

            /// <summary>
            /// Values are equal when their specs share a name and string count and the indexes
            /// match. The strings themselves are not compared, so GetHashCode can rely on the index
            /// alone.
            /// </summary>
            public override bool Equals(object obj)
            {
                ScriptTitleEnum other = obj as ScriptTitleEnum;
                if (other == null || other._spec.Strings.Length != this._spec.Strings.Length || other._spec.Name != this._spec.Name)
                {
                    return false;
                }
                return (this._value == other._value);
            }

            public override int GetHashCode()
            {
                return this.Value.GetHashCode();
            }

            /// <summary>
            /// Returns the display string for the index, which is the text the grid lists.
            /// </summary>
            public override string ToString()
            {
                return this._spec.Strings[this._value];
            }
        }
        /// <summary>
        /// Converter for enum specs. It finds the spec for the property being edited and offers one
        /// ScriptTitleEnum per string as an exclusive drop-down. A chosen string converts back by
        /// exact, case-sensitive match.
        /// </summary>
        internal class ScriptEnumConverter : TypeConverter
        {
            public ScriptEnumConverter()
            {
            }

            /// <summary>
            /// Looks the spec up by the descriptor's name in the grid's bag. When several bags are
            /// selected the instance is an array and only its first element is searched, so the
            /// selected bags are taken to share the same strings. Returns null when there is no
            /// context, no bag or no matching spec, or when the match is not a ScriptPropertySpec.
            /// </summary>
            public ScriptPropertySpec FindEnumStrings(ITypeDescriptorContext context)
            {
                if (context == null)
                {
                    return null;
                }
                PropertyBag bag = context.Instance as PropertyBag;
                // Assume the PropertyBag is derived from Array class.
                if (bag == null && context.Instance is Array)
                {
                    bag = (context.Instance as Array).GetValue(0) as PropertyBag;
                }
                if (bag != null)
                {
                    int foundIndex = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                    if (foundIndex != -1)
                    {
                        return bag.Properties[foundIndex] as ScriptPropertySpec;
                    }
                }
                return null;
            }

            /// <summary>
            /// Only ScriptTitleEnum objects count as valid, so text must go through ConvertFrom
            /// first.
            /// </summary>
            public override bool IsValid(ITypeDescriptorContext typeDescriptorContext, object value)
            {
                if (value is ScriptTitleEnum)
                {
                    return true;
                }
                return false;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Strings convert only when a spec can be found for the context; otherwise the
                // base converter decides.
                if (sourceType == typeof(string) && this.FindEnumStrings(context) != null)
                    return true;
                return base.CanConvertFrom(context, sourceType);
            }

            // string to ScriptTitleEnum.
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value is string)
                {
                    try
                    {
                        ScriptPropertySpec spec = this.FindEnumStrings(context);
                        if (spec != null)
                        {
                            string s = value as string;
                            // Example: with strings {"Low","Mid","High"} the text "Mid" matches at
                            // i = 1 and gives index 1.
                            for (int i = 0; i < spec.Strings.Length; i++)
                            {
                                if (spec.Strings[i] == s)
                                {
                                    return new ScriptTitleEnum(i, spec);
                                }
                            }
                        }
                    }
                    catch
                    {
                        ;
                    }
                    // Reached when no spec is found, no string matches, or building the value
                    // failed; the exception carries the localized InvalidValue text.
                    throw new ArgumentException(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(PritaRo.TitleProperties.TitlePropertySpec), "InvalidValue"));
                }

                return base.ConvertFrom(context, culture, value);
            }


            // Get strings available for the property.
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Builds the drop-down entries in string order, index 0 first; with no spec it falls
            /// back to the base converter.
            /// </summary>
            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                ScriptPropertySpec spec = this.FindEnumStrings(context);
                if (spec != null)
                {
                    ArrayList ary = new ArrayList();

                    for (int i = 0; i < spec.Strings.Length; i++)
                    {
                        ary.Add(new ScriptTitleEnum(i, spec));
                    }
                    return new TypeConverter.StandardValuesCollection(ary);
                }
                return base.GetStandardValues(context);
            }
            /// <summary>
            /// Exclusive, so only listed values can be chosen and free text is not accepted.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Script property created on the fly from xml file.
        /// </summary>
        public class ScriptPropertySpec : ExtendedInterface.Windows.Forms.PropertySpec
        {
            /// <summary>
            /// Copy of Info.attributes, read by IsReadOnly and IsBrowsable.
            /// </summary>
            ScriptPropertyFlags _flags;
            /// <summary>
            /// Display strings of an enum spec, indexed by ScriptTitleEnum values; null for other
            /// types.
            /// </summary>
            string[] _strings;
            /// <summary>
            /// Editor created on the first matching GetEditor call and reused afterwards.
            /// </summary>
            object _editorObject;

            public int Index
            {
                get
                {
                    return this.Info.index;
                }
            }

            public ScriptPropertyInfo Info { get; private set; }

            public ScriptPropertyBag Bag { get; private set; }

            /// <summary>
            /// Passes the base spec the CLR type, the editor type name and the converter type name
            /// chosen from info.type, together with the still-textual default. An unknown type
            /// makes those static helpers throw, so construction fails.
            /// </summary>
            public ScriptPropertySpec(ScriptPropertyInfo info, ScriptPropertyBag bag)
                : base(info.name,
                        info.displayName,
                        GetTypeFromMELVETROEnum(info),
                        info.category,
                        info.descr,
                        info.defaultVal,
                        GetUIEditor(info.type),
                        GetTypeConverter(info.type))
            {
                this.Info = info;
                this.Bag = bag;
                this._flags = info.attributes;
                ArrayList attrs = new ArrayList();

                // The merge flag is true only when the ReadOnly or Browsable flag is set.
                MergablePropertyAttribute attr
                    = new MergablePropertyAttribute((this._flags & (ScriptPropertyFlags.ReadOnly | ScriptPropertyFlags.Browsable)) != 0);
                attrs.Add(attr);
                // special case
                if (info.type == ScriptPropertyKnownTypes.eFileName)
                {
                    // The filter is used only when extra is a non-empty plain string.
                    string filter = info.extra as string;
                    if (!string.IsNullOrEmpty(filter))
                    {
                        attrs.Add(new TitleFileNameFilterAttribute(filter));
                    }
                }
                else if (info.type == ScriptPropertyKnownTypes.eEnum)
                {
                    // Strings are stored before the default is converted, because
                    // ScriptTitleEnum's constructor reads them.
                    string[] strings = info.extra as string[];
                    if (strings != null && strings.Length != 0)
                    {
                        this._strings = strings;
                    }

                    // The default arrives as index text from XML or as an int; "2" selects the
                    // third string. Any other type leaves val at 0, the first string. Missing
                    // strings or an index out of range throw from ScriptTitleEnum and fail this
                    // constructor.
                    if (base.DefaultValue != null)
                    {
                        int val = 0;
                        if (base.DefaultValue is string)
                        {
                            val = int.Parse(base.DefaultValue as string);
                        }
                        else if (base.DefaultValue is int)
                        {
                            val = (int)base.DefaultValue;
                        }
                        base.DefaultValue = new ScriptTitleEnum(val, this);
                    }
                }
                if (base.Attributes != null)
                {
                    attrs.AddRange(base.Attributes);
                }
                // The final list holds the merge attribute and any filter first, then the
                // attributes the base spec already had.
                base.Attributes = attrs.ToArray(typeof(Attribute)) as Attribute[];
            }

            // Editability.
            public override bool IsReadOnly
            {
                get
                {
                    return ((this._flags & (ScriptPropertyFlags.ReadOnly)) != 0);
                }
            }

            public override bool IsBrowsable
            {
                get
                {
                    return ((this._flags & (ScriptPropertyFlags.Browsable)) != 0);
                }
            }

            public string[] Strings
            {
                get
                {
                    return this._strings;
                }
                set
                {
                    this._strings = value;
                }
            }

            /// <summary>
            /// True unless the spec is an int or double whose extra holds two strictly increasing
            /// bounds of that type. Strings, enums and every other type report true.
            /// </summary>
            protected bool NoEditor
            {
                get
                {
                    if (this.TypeName == typeof(int).AssemblyQualifiedName)
                    {
                        int[] r = this.Info.extra as int[];
                        if (r == null || r.Length != 2 || r[0] >= r[1])
                        {
                            return true;
                        }
                        return false;
                    }
                    if (this.TypeName == typeof(double).AssemblyQualifiedName)
                    {
                        double[] r = this.Info.extra as double[];
                        if (r == null || r.Length != 2 || r[0] >= r[1])
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Returns an INumEditableInt32 or INumEditableDouble for int or double specs with
            /// valid bounds, otherwise null. Testing the bounds first keeps those constructors from
            /// throwing.
            /// </summary>
            internal object GetNumEditable()
            {
                if (this.TypeName == typeof(int).AssemblyQualifiedName)
                {
                    int[] r = this.Info.extra as int[];
                    if (r != null && r.Length == 2 && r[0] < r[1])
                    {
                        return new INumEditableInt32(this);
                    }
                }
                else if (this.TypeName == typeof(double).AssemblyQualifiedName)
                {
                    double[] r = this.Info.extra as double[];
                    if (r != null && r.Length == 2 && r[0] < r[1])
                    {
                        return new INumEditableDouble(this);
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns a UITypeEditor only for ranged int or double specs, building a
            /// ScriptTitleNumEditor of the matching type once and caching it. Any other editor base
            /// type, and every spec for which NoEditor is true, gets null.
            /// </summary>
            public override object GetEditor(Type editorBaseType)
            {
                if (this.NoEditor)
                { // prevent Editor Type property from returning editor type.
                    return null;
                }

                if (editorBaseType.Equals(typeof(System.Drawing.Design.UITypeEditor)) == true)
                {
                    if (this._editorObject == null)
                    {
                        if (this.TypeName == typeof(int).AssemblyQualifiedName)
                        {
                            int[] r = this.Info.extra as int[];
                            if (r != null && r.Length == 2 && r[0] < r[1])
                            {
                                _editorObject = new ScriptTitleNumEditor<int>();
                            }
                        }
                        if (this.TypeName == typeof(double).AssemblyQualifiedName)
                        {
                            double[] r = this.Info.extra as double[];
                            if (r != null && r.Length == 2 && r[0] < r[1])
                            {
                                _editorObject = new ScriptTitleNumEditor<double>();
                            }
                        }
                    }
                    return this._editorObject;
                }
                return null;
            }

            // Hooks for UI processing
            public void BeginEdit()
            {
            }

            public void EndEdit()
            {
            }

            #region Static method

            /// <summary>
            /// Maps the known type to the CLR type the grid edits: file names and folders are plain
            /// strings, and enums use ScriptTitleEnum. For eSystemType, extra may hold a Type or an
            /// assembly-qualified name; Type.GetType returns null for a name it cannot find and a
            /// thrown exception is swallowed, so the result can be null. Unlisted values throw with
            /// the localized UnknownType text.
            /// </summary>
            public static Type GetTypeFromMELVETROEnum(ScriptPropertyInfo info)
            {
                switch (info.type)
                {
                    case ScriptPropertyKnownTypes.eInt:
                        return typeof(int);
                    case ScriptPropertyKnownTypes.eDouble:
                        return typeof(double);
                    case ScriptPropertyKnownTypes.eString:
                        return typeof(string);
                    case ScriptPropertyKnownTypes.eFileName:
                        return typeof(string);
                    case ScriptPropertyKnownTypes.eBool:
                        return typeof(bool);
                    case ScriptPropertyKnownTypes.eColor:
                        return typeof(Color);
                    case ScriptPropertyKnownTypes.eSystemType:
                        if (info.extra is Type)
                        {
                            return info.extra as Type;
                        }
                        else if (info.extra is string)
                        {
                            // ex. "Maps.MapPosition, texteditor, Version=1.0.2266.36325, Culture=neutral, PublicKeyToken=null"
                            try
                            {
                                return Type.GetType(info.extra as string);
                            }
                            catch (Exception)
                            {
                                ;
                            }
                        }
                        return null;
                    case ScriptPropertyKnownTypes.eFolder:
                        return typeof(string);
                    case ScriptPropertyKnownTypes.eEnum:
                        return typeof(ScriptTitleEnum);
                    default:
                        throw new Exception(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(PritaRo.TitleProperties.TitlePropertySpec), "UnknownType"));
                }
            }
            /// <summary>
            /// Gives the assembly-qualified name of a type's UI editor, or null for none. Int and
            /// double get theirs from GetEditor instead, file names and folders use the title
            /// editors, and colors use the grid customizer's ColorEditor.
            /// </summary>
            public static string GetUIEditor(ScriptPropertyKnownTypes t)
            {
                // Supported UI Editors.
                switch (t)
                {
                    case ScriptPropertyKnownTypes.eInt:
                        // type wish editor
                        return null;
                    case ScriptPropertyKnownTypes.eDouble:
                        // type wish editor
                        return null;
                    case ScriptPropertyKnownTypes.eString:
                        return null;
                    case ScriptPropertyKnownTypes.eFileName:
                        return typeof(TitleFileNameEditor).AssemblyQualifiedName;
                    case ScriptPropertyKnownTypes.eBool:
                        return null;
                    case ScriptPropertyKnownTypes.eColor:
                        return typeof(ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.ColorEditor).AssemblyQualifiedName;
                    case ScriptPropertyKnownTypes.eSystemType:
                        return null;
                    case ScriptPropertyKnownTypes.eFolder:
                        return typeof(TitleFolderNameEditor).AssemblyQualifiedName;
                    case ScriptPropertyKnownTypes.eEnum:
                        return null;
                    default:
                        // don't support rest of UIEditor types.
                        throw new Exception(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(PritaRo.TitleProperties.TitlePropertySpec), "UnknownType"));
                }
            }

            /// <summary>
            /// Gives the assembly-qualified converter name: TitleDoubleConverter for doubles,
            /// ScriptEnumConverter for enums and null for every other known type. An unlisted value
            /// throws with the localized UnknownType text.
            /// </summary>
            public static string GetTypeConverter(ScriptPropertyKnownTypes t)
            {
                // Supported type converters.
                switch (t)
                {
                    case ScriptPropertyKnownTypes.eInt:
                        return null;
                    case ScriptPropertyKnownTypes.eDouble:
                        return typeof(TitleDoubleConverter).AssemblyQualifiedName;
                    case ScriptPropertyKnownTypes.eString:
                        return null;
                    case ScriptPropertyKnownTypes.eFileName:
                        return null;
                    case ScriptPropertyKnownTypes.eBool:
                        return null;
                    case ScriptPropertyKnownTypes.eColor:
                        return null;
                    case ScriptPropertyKnownTypes.eSystemType:
                        return null;
                    case ScriptPropertyKnownTypes.eFolder:
                        return null;
                    case ScriptPropertyKnownTypes.eEnum:
                        return typeof(ScriptEnumConverter).AssemblyQualifiedName;
                    default:
                        // don't support rest of type converters.
                        throw new Exception(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(PritaRo.TitleProperties.TitlePropertySpec), "UnknownType"));
                }
            }


            #endregion
        }
	}

}
