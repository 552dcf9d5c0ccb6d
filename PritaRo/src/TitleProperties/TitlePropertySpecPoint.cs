/*
 * Maps a Point to the design's two-element int array, indexed by PointIndex, and back. Every write
 * rebuilds the region's clip rectangles. XML holds the point as an invariant-culture string.
 */
using System;
using System.Xml;
using System.Drawing;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	///<summary>ݥȤʤñçߺ֥ Point ƥ<BR></summary>
	public class TitlePropertySpecPoint : TitlePropertySpec
	{
		///<summary>ݥȤʤñçߺ֥٤ <BR></summary>
		public TitlePropertySpecPoint(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			//nothing
		}

		///<summary>% ֤ͤԥƥؤ <DL>
		/// <DT>%ëü
		/// <DD>Point<BR>
		///</DL></summary>
		public override object Value
		{
			get 
			{
				object val = Region.Design.get_Prop( Index );
				int[] iary = null;
				iary = (int[])val;
				// A stored array of any other length throws InvalidCastException.
				if( 2 != iary.Length ) throw new System.InvalidCastException();
				return new Point ( iary[(int)PointIndex.X], iary[(int)PointIndex.Y] );
			}
			set
			{
				int[] sary = new int[2];
				Point p = (Point)value;
				sary[(int)PointIndex.X] = p.X;
				sary[(int)PointIndex.Y] = p.Y;
							
				Region.Design.set_Prop( Index,sary );
				// Called only after the design holds the new value.
				Region.BuildClipRects();
			}

		}

		///<summary>Xƥ᥽åɡ Point Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			PointConverter pConv = new PointConverter();
			xmlWr.WriteAttributeString( valueXMLAttrStr, pConv.ConvertToInvariantString(value) );
		}

		///<summary>ݥΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			PointConverter pConv = new PointConverter();
			// Сå⤵ʤԡۤߤ<BR>
			if(!String.IsNullOrEmpty(xmlRd["X"]) && !String.IsNullOrEmpty(xmlRd["Y"]))
				this.newValue = new Point(XmlConvert.ToInt32(xmlRd["X"]), XmlConvert.ToInt32(xmlRd["Y"]));
			else
				this.newValue = pConv.ConvertFromInvariantString( GetStrFromValueAttr(xmlRd));
		}
	}
}
