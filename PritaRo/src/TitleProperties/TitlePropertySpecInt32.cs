/*
 * Exposes an int design property limited to a range read from the property info, and offers a
 * numeric editor through INumEditable. Both the getter and the setter reject values outside the
 * range. For the z-order property, the setter also keeps TitleRegionBase.ZOrderCollection, which
 * maps each non-zero z-order to its region, in step with the design, and undoes its changes if the
 * design rejects the value. XML stores the plain integer.
 */
using System;
using System.Xml;
using LogotypeLib;
using System.Drawing.Design;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
	///<summary>32bit ʤñçߺ֥ Int32 ƥ<BR></summary>
	public class TitlePropertySpecInt32: TitlePropertySpec, INumEditable<int>
	{
		///<summary> 岼¤ ͤޤ<BR></summary>
		public int Min{ get{ return _min; } }
		
		///<summary> 岼¤ ͤޤ<BR></summary>
		public int Max { get { return _max; } }

		#region INumEditable<int> 
		/// <summary>
		/// Integers have no decimal places.
		/// </summary>
		public uint Precision { get { return 0; } }
		int INumEditable<int>.DefaultValue { get { return (int)DefaultValue; } }
		#endregion
		///<summary>32bit ʤñçߺ֥ϲ <BR></summary>
		protected int _min, _max;
		
		///<summary>32bit ʤñçߺ֥Υȥ饯<BR></summary>
		public TitlePropertySpecInt32(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			// info.extra must be an int[2] of minimum then maximum. Any other length throws
			// InvalidCastException.
			int[] ary = (int[])info.extra;
			if(ary.Length != 2)
				throw new System.InvalidCastException();
			_min = ary[0];
			_max = ary[1];
		}


		///<summary><DL>
		/// <DT>ĵ:
		/// <DD>FormStyle
		/// <DT>Ϣ³:
		/// <DD>Int32
		/// <DT>:
		/// <DD>TitleNumEditor&lt; Int32 &gt;
		///</DL></summary>
		protected override UITypeEditor InternalGetEditor()
		{
			return new TitleNumEditor<int>();
		}

		///<summary> ֤ͤԥƥؤ <DL>
		/// <DT>
		/// <DD>Int32
		///</DL></summary>
		public override object Value 
		{
			get
			{ 
				// A stored value outside the range throws on read as well, not only on write.
				int val = Convert.ToInt32(Region.Design.get_Prop( Index ));
				//fixed(Prop===DefaultValue)馤ȶ˺Ŭͤ϶ȤʤΤbuild԰ǽʤΤ
				if(val > _max || val < _min)
				{
					string err =LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName ,val,_min,_max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, val, err);
				}
				return val; 
			}
			set
			{
				int v = Convert.ToInt32(value);
				// Both bounds are inclusive: with 1 to 10, 10 passes and 11 throws.
				if(v > _max || v < _min)
				{
					string err =LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName ,value, _min, _max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, err);
				}

				if(Index == TitleRegionBase.ZOrderPropertyIndex)
				{
					// Preview is turned off for the whole change and restored in finally, whatever
					// the outcome.
					bool preview = Region.Preview;
					Region.Preview = false;
					try
					{
						// ֤˻󤿤عƹͿ¤С륨顼Faild Creation
						int oldv = (int)Region.Design.get_Prop( Index );
						// Zero means no z-order and is never kept in the collection. Moving from 3
						// to 5, when no other region holds 5, removes 3, adds 5 for this region,
						// then writes the design. A value equal to the old one leaves the
						// collection untouched, and setting 0 only removes the old entry.
						if(v != 0)
						{
							if(oldv != v)
							{
								// %뤳Ȥ䡢%TitleRegionBase%Ф¸ߤ뼫ʬȰۤ뤳Ȥ
								if(TitleRegionBase.ZOrderCollection.Contains(value))
								{
									// Another region already holds this z-order; its full name
									// goes into the error.
									TitleRegionBase region = (TitleRegionBase)TitleRegionBase.ZOrderCollection[value];
									String str = String.Format(PritaRo.Properties.Resources.InvalidZOrderProperty, value, region.FullName);
									throw new SLArgumentException(Region.TitleLog, str, DisplayName);
								}
								// #ZOrderCollection#Ͽ˴ 					// 0ξϸŤͤʤ#ZOrderCollection󤵤Ƥʤ
								if(oldv != 0) 
									TitleRegionBase.ZOrderCollection.Remove(oldv);
								// #ZOrderCollection#Ͽ<BR>
								TitleRegionBase.ZOrderCollection.Add(value, Region);
							}
						}
						else
						{
							if(oldv != 0)
								TitleRegionBase.ZOrderCollection.Remove(oldv);
						}
						// If the design rejects the value, the collection goes back to the old
						// z-order before the exception is rethrown.
						try
						{
							// Design롣%#set_Prop# Value<BR>
							Region.Design.set_Prop(Index, value);
						}
						catch
						{
							// #ZOrderCollection#񤻤åȤ˼Ԥ#ZOrderCollection<BR>
							if(v != 0) 
								TitleRegionBase.ZOrderCollection.Remove(value);
							// Ƽԥ#ZOrderCollection#<BR>
							if(oldv != 0) TitleRegionBase.ZOrderCollection.Add(oldv, Region);
							throw;
						}
					}
					finally
					{
						Region.Preview = preview;
					}
				}
				else
				{
					Region.Design.set_Prop(Index, value);
				}
			}
		}

		///<summary>Xƥ᥽åɡ Int32 Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString((int)value));		
		}

		///<summary>32bit ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			// No range check on read; the value is only kept in newValue.
			int ival = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));
			this.newValue = ival;		
		}
	}
}
