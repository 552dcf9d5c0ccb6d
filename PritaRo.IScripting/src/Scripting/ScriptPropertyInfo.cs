/*
 * Describes one script property for display and editing: its known value type, name, category,
 * description, display name, default value, index, flags and an extra object.
 */
using System;

namespace PritaRo.Scripting
{
    [Serializable]
    public enum ScriptPropertyKnownTypes
    {
        /// <summary>
        /// The value -1 marks a type that is not recognized; the rest count up from 0, so eInt is 0
        /// and eFolder is 8.
        /// </summary>
        eUnknown = -1,
        eInt,
        eDouble,
        eString,
        eFileName,
        eBool,
        eColor,
        eSystemType,
        eEnum,
        eFolder,
    };

    [Serializable, Flags]
    public enum ScriptPropertyFlags : int
    {
        None = 0x00,
        ReadOnly = 0x01,
        Browsable = 0x02,
        /// <summary>
        /// 0x03 sets both the ReadOnly and the Browsable bits, so ReadOnly | Browsable equals
        /// Mergable, and a HasFlag(Mergable) test is true only when both bits are set.
        /// </summary>
        Mergable = 0x03,
    }

    [Serializable]
    public class ScriptPropertyInfo
    {
        public ScriptPropertyKnownTypes type;
        public String name;
        public String category;
        public String descr;
        public String displayName;
        public object defaultVal;
        public int index;
        public ScriptPropertyFlags attributes;
        public object extra;
    }
}
