using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// A value of a title enum property: an index into the strings of its TitlePropertySpecEnum.
    /// The grid edits it with TitleEnumEditor; an index outside the strings is refused.
    /// </summary>
    [Editor(typeof(TitleEnumEditor), typeof(UITypeEditor))]
    public class TitleEnum
    {
        private int _value;
        private readonly TitlePropertySpecEnum _spec;

        public TitleEnum(int index, TitlePropertySpecEnum spec)
        {
            _spec = spec;
            Value = index;
        }

        [Browsable(false)]
        public int Value
        {
            get { return _value; }
            set
            {
                if (value < 0 || value >= _spec.Strings.Length)
                {
                    throw new ArgumentOutOfRangeException("TitleEnum.Value", value, null);
                }
                _value = value;
            }
        }

        /// <summary>
        /// Equal when both belong to properties of the same name and choices and hold the same
        /// index.
        /// </summary>
        public override bool Equals(object obj)
        {
            TitleEnum other = obj as TitleEnum;
            if (other == null || other._spec.Strings.Length != _spec.Strings.Length || other._spec.Name != _spec.Name)
            {
                return false;
            }
            return _value == other._value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _spec.Strings[_value];
        }
    }

    /// <summary>
    /// The choice texts of an enum property, for its editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class EnumStringsAttribute : Attribute
    {
        private readonly string[] _strings;

        public EnumStringsAttribute(string[] strings)
        {
            _strings = strings;
        }

        public string[] Strings
        {
            get { return _strings; }
        }
    }

    /// <summary>
    /// Slots of the int arrays in which an element keeps points, sizes and rectangles.
    /// </summary>
    public enum PointIndex
    {
        X,
        Y
    }

    public enum SizeIndex
    {
        Width,
        Height
    }

    public enum RectangleIndex
    {
        Left,
        Top,
        Width,
        Height
    }
}
