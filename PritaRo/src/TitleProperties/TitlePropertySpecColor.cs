/*
 * Color title property stored in the region's design as an Int32 ARGB value and saved as
 * ColorConverter invariant text.
 */
using System; 
using ExtendedInterface.Localization;
using System.Xml;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	public class TitlePropertySpecColor : TitlePropertySpec
	{
        public TitlePropertySpecColor(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
            : base(region, info, loadSubProperties)
		{
		}
		public override object Value
		{
			get
			{
				object outValue = Region.Design.get_Prop(Index);
				// The stored value must be a boxed Int32. ToArgb in the setter and FromArgb here
				// round-trip; for example, -65536 (0xFFFF0000) is opaque red.
				return System.Drawing.Color.FromArgb((Int32)outValue);
			}
			set
			{
				Int32 iv = ((System.Drawing.Color)value).ToArgb(); // convert Color to int
				Region.Design.set_Prop(Index, iv);
			}
		}

		public override void SerializeValue(XmlWriter xmlWr, object val)
		{
            System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
            xmlWr.WriteAttributeString(valueXMLAttrStr, cc.ConvertToInvariantString(val));
        }

		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
            System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
            // Loaded text goes through newValue, so it is stored through the Value setter.
            newValue = cc.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
        }
    }
}
