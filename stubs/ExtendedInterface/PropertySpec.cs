// Stand-in for the maker's ExtendedInterface library: the property description that a
// PropertyBag shows (PropertySpec) and the arguments of the bag's value events.
using System;
using System.ComponentModel;

namespace ExtendedInterface.Windows.Forms
{
    /// <summary>
    /// One property of a PropertyBag: name, texts, value type, default value, and the editor and
    /// converter named by assembly-qualified type names.
    /// </summary>
    public class PropertySpec
    {
        readonly string _editorTypeName;
        readonly string _converterTypeName;
        object _editor;
        TypeConverter _converter;

        public PropertySpec(string name, string displayName, Type type, string category, string description,
            object defaultValue, string editorTypeName, string converterTypeName)
        {
            Name = name;
            DisplayName = displayName;
            ValueType = type;
            Category = category;
            Description = description;
            DefaultValue = defaultValue;
            _editorTypeName = editorTypeName;
            _converterTypeName = converterTypeName;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Category { get; }
        public string Description { get; }
        public object DefaultValue { get; set; }
        public Attribute[] Attributes { get; set; }
        internal Type ValueType { get; }

        /// <summary>Assembly-qualified name of the value type; null when the type is unknown.</summary>
        public string TypeName
        {
            get { return ValueType?.AssemblyQualifiedName; }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool IsBrowsable
        {
            get { return true; }
        }

        public virtual object GetEditor(Type editorBaseType)
        {
            return GetNamedEditor(editorBaseType);
        }

        /// <summary>
        /// The editor named at construction when it is an editorBaseType, else null; it is created
        /// once and reused.
        /// </summary>
        internal object GetNamedEditor(Type editorBaseType)
        {
            if (_editor == null && _editorTypeName != null)
            {
                _editor = Activator.CreateInstance(Type.GetType(_editorTypeName, true));
            }
            return editorBaseType.IsInstanceOfType(_editor) ? _editor : null;
        }

        /// <summary>The converter named at construction, else the value type's own converter.</summary>
        public virtual TypeConverter Converter
        {
            get
            {
                if (_converter == null)
                {
                    if (_converterTypeName != null)
                    {
                        _converter = (TypeConverter)Activator.CreateInstance(Type.GetType(_converterTypeName, true));
                    }
                    else if (ValueType != null)
                    {
                        _converter = TypeDescriptor.GetConverter(ValueType);
                    }
                }
                return _converter;
            }
        }
    }

    /// <summary>A value read from or written to a PropertyBag for one of its specs.</summary>
    public class PropertySpecEventArgs : EventArgs
    {
        public PropertySpecEventArgs(PropertySpec property, object value)
        {
            Property = property;
            Value = value;
        }

        public PropertySpec Property { get; }
        public object Value { get; set; }
    }

    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
