/*
 * Converts between grid text and TitleEnum values for enum title properties. Each method first
 * finds the TitlePropertySpecEnum behind the grid row through FindPropertySpecEnum. It looks in
 * the selected PropertyBag or, for a multi-select, in the first bag of the selected array. That
 * spec's Strings array is the value list: the position of a string is its TitleEnum index, used
 * both to parse text and to build the drop-down's standard values.
 */
using System;
using System.Collections;
using ExtendedInterface;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;
using System.ComponentModel;
using System.Drawing.Design;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	public class TitleEnumConverter : SubPropertiesConverter
	{	
		#region Construction
		public TitleEnumConverter() : base(typeof(TitleEnum))
		{
			
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Returns null when there is no context, no bag, no property of the row's name, or a
		/// property that is not a TitlePropertySpecEnum.
		/// </summary>
		public TitlePropertySpecEnum FindPropertySpecEnum(ITypeDescriptorContext context)
		{
			if (context == null)
			{
				return null;
			}

            PropertyBag propertyBag = context.Instance as PropertyBag;
            if (propertyBag == null && context.Instance is Array)
            {
                // This is used for multiselect properties.
                Array array = (Array)context.Instance;
                propertyBag = array.GetValue(0) as PropertyBag;
            }

            if (propertyBag != null)
			{
				int index = propertyBag.Properties.IndexOf(context.PropertyDescriptor.Name);
				if (index != -1)
				{
					return propertyBag.Properties[index] as TitlePropertySpecEnum;
				}
			}
			return null;
		}
		/// <summary>
		/// Only TitleEnum instances pass; strings and integers do not, even when they name a valid
		/// entry.
		/// </summary>
		public override bool IsValid(ITypeDescriptorContext typeDescriptorContext, object value)
		{
			if (value is TitleEnum)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region Converter from strings
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            // Text is accepted only when the row maps to an enum spec, since without it there is
            // no string list to match against.
            if (sourceType == typeof(String) && FindPropertySpecEnum(context) != null)
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
		}

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is String)
            {
                try
                {
                    TitlePropertySpecEnum propEnum = FindPropertySpecEnum(context);
                    if (propEnum != null)
                    {
                        string s = value as String;
                        // Matching is exact and case-sensitive: with Strings
                        // {"Left","Center","Right"}, "Center" yields TitleEnum(1, spec) and
                        // "center" fails.
                        for (int i = 0; i < propEnum.Strings.Length; i++)
                        {
                            if (propEnum.Strings[i] == s)
                            {
                                return new TitleEnum(i, propEnum);
                            }
                        }
                    }
                }
                catch
                {
                }
                // Reached when no string matches, when no spec is found or when the lookup throws;
                // all of these become the same localized ArgumentException.
                throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "InvalidValue"));
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

		#endregion



		#region Standart values
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{	
			TitlePropertySpecEnum spec = FindPropertySpecEnum(context);
			if (spec != null)
			{
                ArrayList vals = new ArrayList();
				for(int i=0; i<spec.Strings.Length; i++)
				{
					vals.Add(new TitleEnum(i, spec));
				}
				return new TypeConverter.StandardValuesCollection(vals);
			}
			return base.GetStandardValues(context);
		}
		/// <summary>
		/// Exclusive values make the grid offer only the list, so typed text must match one of the
		/// entries.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		#endregion

	}
}
