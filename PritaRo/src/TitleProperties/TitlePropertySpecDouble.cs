/*
 * Double title property whose range comes from the property info. The range is checked both when
 * reading from and when writing to the region's design, and the editor is a TitleNumEditor working
 * through INumEditable<double>.
 */
using System;
using ExtendedInterface.Localization;
using System.Xml;
using LogotypeLib;
using System.Drawing.Design;

namespace PritaRo.TitleProperties
{
	public class TitlePropertySpecDouble : TitlePropertySpec, INumEditable<double>
	{
        protected double _min, _max;
        public double Min
        {
            get
            {
                return _min;
            }
        }
        public double Max
        {
            get
            {
                return _max;
            }
        }
        public UInt32 Precision
        {
            get
            {
                return 1;
            }
        }
        double INumEditable<double>.DefaultValue
        {
            get
            {
                return (double)DefaultValue;
            }
        }

        public TitlePropertySpecDouble(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
            : base(region, info, loadSubProperties)
		{
            // info.extra must be a double array holding exactly {min, max}; any other length
            // throws InvalidCastException, and a non-double array fails the cast.
            double[] extraArray = (double[])info.extra;
            if (extraArray.Length != 2)
            {
                throw new InvalidCastException();
            }
            _min = extraArray[0];
            _max = extraArray[1];
        }

        protected override UITypeEditor InternalGetEditor()
        {
            return new TitleNumEditor<double>();
        }
		public override object Value
		{
			get
			{
				double outValue = (Double)Region.Design.get_Prop(Index);
				// An out-of-range stored value throws here too, so serializing the property also
				// fails.
				if (outValue > _max || outValue < _min)
				{
					string str = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName, outValue, _min, _max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, outValue, str);
				}
				return outValue;
			}
			set
			{
				
				// value must be a boxed double; with a range of 0 to 100, setting 150 throws
				// SLArgumentOutOfRangeException and leaves the design untouched.
				if ((double)value > _max || (double)value < _min)
				{
					string str = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", DisplayName, value, _min, _max);
					throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, str);
				}
				Region.Design.set_Prop(Index, value);
			}
		}

		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString((Double)value));
		}

		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			newValue = XmlConvert.ToDouble(GetStrFromValueAttr(xmlRd));
		}
	}
}
