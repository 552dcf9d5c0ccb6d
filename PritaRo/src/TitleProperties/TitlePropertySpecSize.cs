/*
 * Maps a Size to the design's two-element int array in SizeIndex order, and back. The region's
 * clip rectangles are rebuilt after each write. XML holds either separate Width and Height
 * attributes or one invariant-culture string.
 */
using System;
using System.Xml;
using System.Drawing;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	///<summary>ʤñçߺ֥ Size ƥ<BR></summary>
	public class TitlePropertySpecSize : TitlePropertySpec
	{
		///<summary>ʤñçߺ֥٤ <BR></summary>
		public TitlePropertySpecSize(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			//nothing
		}

		///<summary> ֤ͤԥƥؤ <DL>
		/// <DT>%ëü
		/// <DD>Size<BR>
		///</DL></summary>
		public override object Value
		{
			get 
			{
				object val = Region.Design.get_Prop( Index );
				int[] iary = null;
				iary = (int[])val;
				// Any other array length throws InvalidCastException.
				if( 2 != iary.Length ) throw new System.InvalidCastException();
				return new Size ( iary[(int)SizeIndex.Width], iary[(int)SizeIndex.Height] );
			}

			set
			{
				int[] sary = new int[2];
				Size s = (Size)value;
				sary[(int)SizeIndex.Width] = s.Width;
				sary[(int)SizeIndex.Height] = s.Height;
							
				Region.Design.set_Prop( Index,sary );
				// Called only after the design holds the new value.
				Region.BuildClipRects();
			}
		}

		///<summary>Xƥ᥽åɡ Size Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			SizeConverter sConv = new SizeConverter();
			xmlWr.WriteAttributeString( valueXMLAttrStr, sConv.ConvertToInvariantString(value) );}

		///<summary>礭ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			// Width and Height attributes take priority when both are non-empty; otherwise the
			// value attribute is parsed with SizeConverter.
			if(!String.IsNullOrEmpty(xmlRd["Width"]) && !String.IsNullOrEmpty(xmlRd["Height"]))
				//基本的にV2.0ではこのケースはなく、すべてV2.1でのフォーマット<BR>
				this.newValue = new Size(XmlConvert.ToInt32(xmlRd["Width"]), XmlConvert.ToInt32(xmlRd["Height"]));
			else
			{
				SizeConverter sConv = new SizeConverter();
				this.newValue = sConv.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
			}
		}
	}
}
