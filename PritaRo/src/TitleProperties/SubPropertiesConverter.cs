/*
 * Wraps the standard converter of a property's value type and adds one thing: when the grid's
 * context leads to a TitlePropertySpec with a SubPropertyBag, the row expands into that bag's
 * rows. The bag is looked up again on every call, so a spec can gain or lose sub-properties
 * without a new converter. All conversion and standard-value calls pass straight to the wrapped
 * converter. TitleDoubleConverter makes stored doubles independent of the user's culture.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Converter of every title property: a property with sub-properties expands to them in the
    /// grid; everything else is left to the usual converter of the property's type.
    /// </summary>
    public class SubPropertiesConverter : TypeConverter
    {
        private readonly TypeConverter _typeConverter;

        public SubPropertiesConverter(Type type)
        {
            // Fetched once for the value type and reused by every delegating member below.
            _typeConverter = TypeDescriptor.GetConverter(type);
        }

        private static SubPropertyBag GetSubPropertyBag(ITypeDescriptorContext context)
        {
            // Each step is an "as" cast, so a null context, another kind of descriptor, a spec
            // that is not a TitlePropertySpec, or a spec without a bag all give null, meaning no
            // sub-properties.
            PropertyBag.PropertySpecDescriptor descr = context != null ? context.PropertyDescriptor as PropertyBag.PropertySpecDescriptor : null;
            TitlePropertySpec spec = descr != null ? descr.spec as TitlePropertySpec : null;
            return spec != null ? spec.SubPropertyBag : null;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Expandable if the spec has sub-properties or the value type's own converter already
            // supports properties.
            return GetSubPropertyBag(context) != null || _typeConverter.GetPropertiesSupported(context);
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            SubPropertyBag bag = GetSubPropertyBag(context);
            // A bag takes precedence, so even a value type with its own properties shows the bag's
            // rows instead.
            return bag != null ? bag.GetProperties(attributes) : _typeConverter.GetProperties(context, value, attributes);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            // When the rows come from a bag, their edits go to the bag, so rebuilding the value
            // from the row values is switched off.
            return GetSubPropertyBag(context) == null && _typeConverter.GetCreateInstanceSupported(context);
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return _typeConverter.CreateInstance(context, propertyValues);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return _typeConverter.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return _typeConverter.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return _typeConverter.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return _typeConverter.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return _typeConverter.GetStandardValuesSupported(context);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return _typeConverter.GetStandardValues(context);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return _typeConverter.GetStandardValuesExclusive(context);
        }
    }

    /// <summary>
    /// Double converter that writes with the invariant culture and reads invariant first, like
    /// TitlePointConverter.
    /// </summary>
    class TitleDoubleConverter : DoubleConverter
    {
        /// <summary>
        /// Invariant text such as "1.5" is tried first. If that throws, for example on "1,5", the
        /// text is parsed again with the caller's culture, where a comma separator can turn it into
        /// 1.5.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            try
            {
                return base.ConvertFrom(context, CultureInfo.InvariantCulture, value);
            }
            catch (Exception)
            {
            }
            // If this second attempt also fails, its exception is passed to the caller.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Always invariant, so text written here is accepted by the first attempt in
            // ConvertFrom.
            return base.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType);
        }
    }
}
