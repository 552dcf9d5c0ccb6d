/*
 * Exposes an integer design property as a named choice. The constructor takes the list of names
 * from the property info. The setter accepts either a TitleEnum or one of those names and stores
 * the name's position. The getter wraps the stored integer back in a TitleEnum bound to this spec.
 * XML holds only the integer, and reading it either writes straight into the design or only fills
 * newValue, depending on DoNotCheckRange.
 */
using System;
using System.ComponentModel;
using System.Xml;
using LogotypeLib;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
	///<summary>%ñçߺÝޥ֥ ϳְѥƥ(Enum) %ͥ饹Ǥ<BR></summary>
	public class TitlePropertySpecEnum: TitlePropertySpec
	{
		///<summary>Ѹ %ɤɽȡ<BR></summary>
		public string[] Strings
		{
			get { return _stringsAttr.Strings; }
		}

		///<summary>ѸȤ %ĥ̾ 줾 HashTable ݻ<BR></summary>
		private EnumStringsAttribute _stringsAttr;
		
		///<summary>%ñçߺ֥ Enum ޥѴ <BR></summary>
		private System.ComponentModel.TypeConverter _converterObject;
		
		///<summary>%ñçߺֿ<BR></summary>
		public TitlePropertySpecEnum(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			// info.extra must hold the name list. A null list raises ArgumentNullException and an
			// empty one raises SLArgumentException, both with the same localized message.
			string[] stringArray = (string[])info.extra;
			string err = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidEnumList", info.displayName);
			if(stringArray == null)
				throw new ArgumentNullException(DisplayName, err);
			if(stringArray.Length <= 0)
				throw new SLArgumentException(Region.TitleLog, err, this.DisplayName);
			_stringsAttr = new EnumStringsAttribute(stringArray);
			// The EnumStringsAttribute goes first, then the attributes declared on TitleEnum, then
			// any attributes the base constructor already set.
			System.Collections.ArrayList al = new System.Collections.ArrayList();
			al.Add(_stringsAttr); 
			object[] attrs = typeof(TitleEnum).GetCustomAttributes(false);
			foreach(Attribute attr in attrs)
				al.Add(attr);
			if(Attributes != null)
				al.AddRange(Attributes);
			Attributes = (Attribute[])al.ToArray(typeof(Attribute));
			// The base default arrives as an int index and is rewrapped so it has the same type as
			// the getter's result.
			DefaultValue = new TitleEnum((int)DefaultValue, this);
		}
		
		///<summary>NX٥¹̿᥽åɡ ޥѴʤޤ<BR></summary>
		///<returns>TitleEnumConverter<BR></returns>
		public override System.ComponentModel.TypeConverter Converter
		{
			get 
			{
				// Created on first use and reused by every later call.
				if ( _converterObject == null )
				{
					_converterObject = new TitleEnumConverter();
				}
				return _converterObject;
			}
		}

		///<summary>%֤ͤԥƥؤ <DL>
		/// <DT>%ëü
		/// <DD>TitleEnum %<BR>
		///</DL></summary>
		public override object Value
		{
			get 
			{
				int val = (int)Region.Design.get_Prop(Index);
				return new TitleEnum(val, this );

			}
			set 
			{
				int valToSet = 0;
				// string "Fixed" => TitleEnum Fixed ΥХå󥺤
				if(value is TitleEnum)
				{

					TitleEnum te = (TitleEnum)value;
					valToSet = te.Value;
				}
				else if(value is string)
				{
					string valueStr = (string)value;
					// Linear search for the position of the name. With Strings {"A","B","C"}, "B"
					// stops at 1. "D" runs to 3, fails the next test and throws with the range 0
					// to 2.
					while(valToSet < Strings.Length)
					{
						if( Strings[valToSet] == valueStr )
						{
							break;
						}
						valToSet++;
					}
					if(valToSet >= Strings.Length)
					{
						string err = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName, valueStr, 0, Strings.Length-1);
						throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, valToSet, err);	
					}
				}
				Region.Design.set_Prop(Index, valToSet);
			}
		}
		
		protected override bool NeedSave(object value, bool saveTask, bool saveAllProperty)
		{
			return base.NeedSave(value, saveTask, saveAllProperty);
		}

		///<summary>Xƥ᥽åɡ TitleEnum Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr"> XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(((TitleEnum)value).Value));
		}

		///<summary>%ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd">XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			// The integer is read as stored, with no check against Strings at this point.
			int ival = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));
			// ǥ˥äϿͤã뤿ᡢågivl.value newValue ݻߤǤ<BR>
			// Strings ۰Ϥ,̵ǤǤ Index 4(ZOrder) Ϲޡ å<BR>
			// ȥ ZOrder ȿͤ˻Ѥ TitleRegionBase ZOrderCollection 饨顼豯<BR>
			if(DoNotCheckRange)
			{
				// åϤ
				try
				{
					// With DoNotCheckRange the value goes straight into the design, and only if
					// NeedSet judges the current value should be replaced. An ArgumentException
					// from the design is rethrown as an out-of-range error naming 0 to
					// Strings.Length-1.
					object currentProp = Region.Design.get_Prop(Index);
					if(!NeedSet(currentProp))
						return;
					Region.Design.set_Prop(Index, ival);
				}
				catch(ArgumentException)
				{
					string err = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName, ival, 0, Strings.Length-1);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, ival, err);
				}
			}
			else{
				// Otherwise the value is only kept in newValue as a TitleEnum, and nothing is
				// written to the design here.
				newValue = new TitleEnum(ival, this);
			}
		}
	}
}
