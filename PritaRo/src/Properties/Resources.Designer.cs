namespace PritaRo.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PritaRo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture the strings are looked up in; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Aborted
        {
            get { return ResourceManager.GetString("Aborted", resourceCulture); }
        }

        public static string BadSoftwareId
        {
            get { return ResourceManager.GetString("BadSoftwareId", resourceCulture); }
        }

        public static string BadTaskFile
        {
            get { return ResourceManager.GetString("BadTaskFile", resourceCulture); }
        }

        public static string CustomEditorMenuStr
        {
            get { return ResourceManager.GetString("CustomEditorMenuStr", resourceCulture); }
        }

        public static string DefaultScript
        {
            get { return ResourceManager.GetString("DefaultScript", resourceCulture); }
        }

        public static string DefaultScriptDescription
        {
            get { return ResourceManager.GetString("DefaultScriptDescription", resourceCulture); }
        }

        public static string FileNamePropertyCaption
        {
            get { return ResourceManager.GetString("FileNamePropertyCaption", resourceCulture); }
        }

        public static string FileNotExistEx
        {
            get { return ResourceManager.GetString("FileNotExistEx", resourceCulture); }
        }

        public static string FileNotFound
        {
            get { return ResourceManager.GetString("FileNotFound", resourceCulture); }
        }

        public static string Ignored
        {
            get { return ResourceManager.GetString("Ignored", resourceCulture); }
        }

        public static string InvalidZOrderProperty
        {
            get { return ResourceManager.GetString("InvalidZOrderProperty", resourceCulture); }
        }

        public static string NameNotUnique
        {
            get { return ResourceManager.GetString("NameNotUnique", resourceCulture); }
        }

        public static string None
        {
            get { return ResourceManager.GetString("None", resourceCulture); }
        }

        public static string OpenFileDialogCaption
        {
            get { return ResourceManager.GetString("OpenFileDialogCaption", resourceCulture); }
        }

        public static string ScriptVersionProblem
        {
            get { return ResourceManager.GetString("ScriptVersionProblem", resourceCulture); }
        }

        public static string SimpleScript
        {
            get { return ResourceManager.GetString("SimpleScript", resourceCulture); }
        }

        public static string SimpleScriptDescription
        {
            get { return ResourceManager.GetString("SimpleScriptDescription", resourceCulture); }
        }

        public static string StandartEditorMenuStr
        {
            get { return ResourceManager.GetString("StandartEditorMenuStr", resourceCulture); }
        }

        public static string UnknownType
        {
            get { return ResourceManager.GetString("UnknownType", resourceCulture); }
        }

        public static string Untitled
        {
            get { return ResourceManager.GetString("Untitled", resourceCulture); }
        }
    }
}
