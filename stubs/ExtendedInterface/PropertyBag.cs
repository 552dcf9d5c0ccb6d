// Stand-in for the maker's ExtendedInterface library: the property bag (PropertyBag, its
// PropertySpecDescriptor, and PropertyTable) that a System.Windows.Forms.PropertyGrid shows and
// edits through ICustomTypeDescriptor.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ExtendedInterface.Windows.Forms
{
    /// <summary>
    /// An object whose properties are the specs in Properties. Values are read and written
    /// through OnGetValue/OnSetValue, which raise GetValue/SetValue.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        public PropertySpecCollection Properties { get; } = new PropertySpecCollection();

        public event PropertySpecEventHandler GetValue;
        public event PropertySpecEventHandler SetValue;

        protected virtual void OnGetValue(PropertySpecEventArgs e)
        {
            GetValue?.Invoke(this, e);
        }

        protected virtual void OnSetValue(PropertySpecEventArgs e)
        {
            SetValue?.Invoke(this, e);
        }

        /// <summary>A descriptor for every spec, hidden ones included.</summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>The descriptors whose attributes contain all the given ones (the grid asks for Browsable).</summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var list = new ArrayList();
            foreach (PropertySpec spec in Properties)
            {
                var d = new PropertySpecDescriptor(spec, this, spec.Name, spec.Attributes);
                if (attributes == null || d.Attributes.Contains(attributes))
                {
                    list.Add(d);
                }
            }
            return new PropertyDescriptorCollection((PropertyDescriptor[])list.ToArray(typeof(PropertyDescriptor)));
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

        public class PropertySpecCollection : Collection<PropertySpec>
        {
            /// <summary>Index of the spec with this name, or -1.</summary>
            public int IndexOf(string name)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Name == name)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// A spec seen as a property of its bag: texts, type, editor, converter, read-only and
        /// browsable state come from the spec, values go through the bag.
        /// </summary>
        public class PropertySpecDescriptor : PropertyDescriptor
        {
            public PropertySpec spec;
            readonly PropertyBag _bag;

            public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, string name, Attribute[] attrs)
                : base(name, attrs)
            {
                this.spec = spec;
                _bag = bag;
            }

            public override Type ComponentType { get { return _bag.GetType(); } }
            public override Type PropertyType { get { return spec.ValueType; } }
            public override bool IsReadOnly { get { return spec.IsReadOnly; } }
            public override string DisplayName { get { return spec.DisplayName ?? Name; } }
            public override string Category { get { return spec.Category ?? base.Category; } }
            public override string Description { get { return spec.Description ?? base.Description; } }
            public override TypeConverter Converter { get { return spec.Converter; } }

            /// <summary>
            /// The spec's editor, else the one named at its construction, else one named by an
            /// EditorAttribute among its attributes.
            /// </summary>
            public override object GetEditor(Type editorBaseType)
            {
                object editor = spec.GetEditor(editorBaseType) ?? spec.GetNamedEditor(editorBaseType);
                if (editor == null && spec.Attributes != null)
                {
                    foreach (Attribute a in spec.Attributes)
                    {
                        EditorAttribute ea = a as EditorAttribute;
                        if (ea != null && Type.GetType(ea.EditorBaseTypeName) == editorBaseType)
                        {
                            return Activator.CreateInstance(Type.GetType(ea.EditorTypeName));
                        }
                    }
                }
                return editor;
            }

            protected override void FillAttributes(IList attributeList)
            {
                base.FillAttributes(attributeList);
                attributeList.Add(spec.IsBrowsable ? BrowsableAttribute.Yes : BrowsableAttribute.No);
                attributeList.Add(spec.IsReadOnly ? ReadOnlyAttribute.Yes : ReadOnlyAttribute.No);
            }

            /// <summary>The component is not used: the value comes from the bag of this descriptor.</summary>
            public override object GetValue(object component)
            {
                var e = new PropertySpecEventArgs(spec, null);
                _bag.OnGetValue(e);
                return e.Value;
            }

            public override void SetValue(object component, object value)
            {
                _bag.OnSetValue(new PropertySpecEventArgs(spec, value));
            }

            public override bool CanResetValue(object component)
            {
                return spec.DefaultValue != null && !IsReadOnly && ShouldSerializeValue(component);
            }

            public override void ResetValue(object component)
            {
                SetValue(component, spec.DefaultValue);
            }

            /// <summary>True when the value differs from the spec's default (the grid shows it in bold).</summary>
            public override bool ShouldSerializeValue(object component)
            {
                return !Equals(GetValue(component), spec.DefaultValue);
            }
        }
    }

    /// <summary>A PropertyBag that keeps the values itself, by property name.</summary>
    public class PropertyTable : PropertyBag
    {
        readonly Hashtable _values = new Hashtable();

        public object this[string name]
        {
            get { return _values[name]; }
            set { _values[name] = value; }
        }

        /// <summary>Gives the stored value, which GetValue handlers may replace.</summary>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            e.Value = _values[e.Property.Name];
            base.OnGetValue(e);
        }

        /// <summary>Stores the value, then raises SetValue.</summary>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            _values[e.Property.Name] = e.Value;
            base.OnSetValue(e);
        }
    }
}
