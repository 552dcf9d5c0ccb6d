/*
 * Holds seven settable choices for creating a script, all filled by the constructor. Only
 * ProcessTemplate acts on them: it uses TemplateIndex to pick an entry from the given templates
 * and wraps it in a new ScriptCode.
 */
using System;

namespace PritaRo.Scripting
{
    public class CreateScriptParams
    {
        public CreateScriptParams(bool fileBased,
                          bool fromTemplate,
                          int templateIndex,
                          string sourceFile,
                          string destinationFile,
                          bool readOnly,
                          bool inplace)
        {
            FileBased = fileBased;
            FromTemplate = fromTemplate;
            TemplateIndex = templateIndex;
            SourceFile = sourceFile;
            DestinationFile = destinationFile;
            ReadOnly = readOnly;
            Inplace = inplace;
        }

        public bool FileBased { get; set; }
        public bool FromTemplate { get; set; }
        public int TemplateIndex { get; set; }
        public string SourceFile { get; set; }
        public string DestinationFile { get; set; }
        public bool ReadOnly { get; set; }
        public bool Inplace { get; set; }

        /// <summary>
        /// Any exception, for example from a null templates argument or an index outside Items, is
        /// reported through Error.Show and turned into a null result, so callers must check for
        /// null.
        /// </summary>
        public ScriptCode ProcessTemplate(ScriptTemplates templates)
        {
            ScriptCode result = null;

            try
            {
                result = new ScriptCode(templates.Items[TemplateIndex]);
            }
            catch (Exception ex)
            {
                Error.Show(ex, "ProcessTemplate");
                result = null;
            }

            return result;
        }
    }
}
