/*
 * Point converter that writes points in invariant culture and reads them invariant first, so saved
 * text stays readable across locales.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;

namespace PritaRo.TitleProperties
{
	class TitlePointConverter : PointConverter
	{
		#region Converter support
		public  override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return base.CanConvertFrom(context, sourceType);
		}

		// InvariantCulture hack!
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			try
			{
				// If parsing under invariant rules fails, the text is parsed again with the
				// caller's culture, for text written with that culture's list separator.
				return base.ConvertFrom(context, CultureInfo.InvariantCulture, value);
			}
			catch (Exception)
			{
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Output always uses invariant formatting, whatever culture is passed in.
			return base.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType);
		}
		#endregion
	}
}
