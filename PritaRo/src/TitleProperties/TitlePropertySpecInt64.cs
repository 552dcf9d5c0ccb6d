/*
 * Exposes a long design property limited to an inclusive range taken from the property info. The
 * range is checked on both get and set, and the value is stored in XML as a plain integer.
 */
using System;
using System.Xml;
using LogotypeLib;
using System.Drawing.Design;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
	///<summary>64bit ʤñçߺ֥ Int64 ƥ<BR></summary>
	public class TitlePropertySpecInt64: TitlePropertySpec
	{
		///<summary>64bit ʤñçߺ֥ϲ <BR></summary>
		protected long _min, _max;

		///<summary>64bit ʤñçߺ֥Υȥ饯<BR></summary>
		public TitlePropertySpecInt64(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			// info.extra must be a long[2] of minimum then maximum. Any other length throws
			// InvalidCastException.
			long[] ary = (long[])info.extra;
			if(ary.Length != 2)
				throw new System.InvalidCastException();
			_min = ary[0];
			_max = ary[1];
		}

		///<summary> ֤ͤԥƥؤ <DL>
		/// <DT>
		/// <DD>Int64
		///</DL></summary>
		public override object Value 
		{
			get
			{ 
				Int64 val = (long)Region.Design.get_Prop( Index );
				if(val > _max || val < _min)
				{
					string err = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName ,val,_min,_max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, val, err);
				}
				return val; 
			}
			set
			{
				// These unboxing casts require the value to arrive boxed as a long.
				if((long)value > _max || (long)value < _min )
				{
					string err =LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName ,value, _min, _max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, err);
				}
				Region.Design.set_Prop(Index, value);
			}
		}

		///<summary>Xƥ᥽åɡ Int64 Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString((long)value));		
		}

		///<summary>64bit ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			// The parsed value goes into newValue with no range check.
			this.newValue = XmlConvert.ToInt64(GetStrFromValueAttr(xmlRd));
		}
	}
}
