/*
 * Script language choices; None, being first, is the zero default.
 */
using System;

namespace PritaRo.IScripting
{
    [Serializable]
    public enum VsaScriptingLanguages
    {
        None,

        VBScript,

        JScript,
    }
}
