/*
 * A SizeConverter that always writes sizes with the invariant culture. It reads them with the
 * invariant culture first and falls back to the caller's culture.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace PritaRo.TitleProperties
{
	internal class TitleSizeConverter : SizeConverter
	{
		///<summary>Ǥ쥯ȥͬͤޤ<BR></summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		///<summary>ǥХåǥ쥯ȥͤޤ<BR></summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
		{
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			//地にロケールが設定されていても英語しかサポートしていない<BR>
			//地に設定されていればが設定されている場合ははだめっす<BR>
			//ではInvariantCulture<BR>
			//はバグをうむ<BR>
			//で<BR>
			//としてからを実行しましょ<BR>
			//行わなければ<BR>
			try{
				// Any failure of the invariant parse is swallowed and the caller's culture is
				// tried instead; if that also fails, its exception propagates.
				return base.ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, value);
			}
			catch(System.Exception)	{}

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
		{
			// The given culture is ignored, so output always uses the invariant culture's format.
			return base.ConvertTo(context, System.Globalization.CultureInfo.InvariantCulture, value, destinationType);
		}
	}
}
