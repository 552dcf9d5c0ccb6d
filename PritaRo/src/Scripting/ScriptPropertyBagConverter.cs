using System;
using System.ComponentModel;
using System.Globalization;

namespace PritaRo.Scripting
{
    /// <summary>
    /// Shows a ScriptPropertyBag as an expandable row with no text: its rows are the script's
    /// properties.
    /// </summary>
    public class ScriptPropertyBagConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ScriptPropertyBag)
            {
                return String.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
