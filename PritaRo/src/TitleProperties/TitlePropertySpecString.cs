/*
 * Exposes a string design property and stores it as a plain XML attribute. The name property is
 * routed to the region instead of the design.
 */
using System;
using System.Xml;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	///<summary>%ñçߺ֥ String ƥ<BR></summary>
	public class TitlePropertySpecString: TitlePropertySpec
	{
		///<summary>%ñçߺ֥٤ <BR></summary>
		public TitlePropertySpecString(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			//nothing
		}

		///<summary>֤ͤԥƥؤ <DL>
		/// <DT>
		/// <DD>String<BR>
		///</DL></summary>
		public override object Value
		{
			get { return Region.Design.get_Prop( Index ); }
			set 
			{
				// The name is set through Region.Name and is not written to the design here.
				if( Index == TitleRegionBase.NamePropertyIndex )
				{
					this.Region.Name = (string)value;
					return;
				}
				Region.Design.set_Prop( Index, value );
			}
		}

		///<summary>Xƥ᥽åɡ String Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			xmlWr.WriteAttributeString( valueXMLAttrStr, (string)value );
		}

		///<summary>򸫼๤ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			String value = xmlRd[valueXMLAttrStr];
			// A missing attribute loads as an empty string.
			this.newValue = value == null ? String.Empty : value;
		}
	}
}
