/*
 * Maps a Rectangle to the design's four-element int array in RectangleIndex order Left, Top,
 * Width, Height, and back. The region's clip rectangles are rebuilt after each write. XML holds
 * the rectangle as one invariant-culture string.
 */
using System;
using System.Xml;
using System.Drawing;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	///<summary>åʤñçߺ֥ Rectangle ƥ<BR></summary>
	public class TitlePropertySpecRectangle : TitlePropertySpec
	{
		///<summary>åʤñçߺ֥٤ <BR></summary>
		public TitlePropertySpecRectangle(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			//nothing
		}

		///<summary>å֤ͤԥƥؤ <DL>
		/// <DT>
		/// <DD>Rectangle<BR>
		///</DL></summary>
		public override object Value
		{
			get 
			{
				object val = Region.Design.get_Prop( Index );
				int[] iary = null;
				iary = (int[])val;
				// Any other array length throws InvalidCastException.
				if( 4 != iary.Length ) throw new System.InvalidCastException();
				return new Rectangle ( 
					iary[(int)RectangleIndex.Left], iary[(int)RectangleIndex.Top],
					iary[(int)RectangleIndex.Width], iary[(int)RectangleIndex.Height] );
			}

			set
			{
				int[] sary = new int[4];
				Rectangle r = (Rectangle)value;
				// Width and Height are stored as sizes, not as right and bottom edges.
				sary[(int)RectangleIndex.Left] = r.Left;
				sary[(int)RectangleIndex.Top] = r.Top;
				sary[(int)RectangleIndex.Width] = r.Width;
				sary[(int)RectangleIndex.Height] = r.Height;
							
				Region.Design.set_Prop( Index , sary );
				// Called only after the design holds the new value.
				Region.BuildClipRects();
			}
		}

		///<summary>Xƥ᥽åɡ Rectangle Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			RectangleConverter rConv = new RectangleConverter();
			xmlWr.WriteAttributeString( valueXMLAttrStr, rConv.ConvertToInvariantString(value) );		
		}

		///<summary>åΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			RectangleConverter rConv = new RectangleConverter();
			// Unlike the Point and Size specs, there is no fallback to separate attributes.
			this.newValue = rConv.ConvertFromInvariantString( GetStrFromValueAttr(xmlRd));
		}
	}
}
