using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PritaRo.Example;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace PritaRo.Tests
{
    /// <summary>
    /// Title projects for the tests, loaded and saved as the example does it.
    /// </summary>
    static class Sample
    {
        /// <summary>
        /// No message box may open while the tests run: boxes answer by themselves (warnings No).
        /// </summary>
        [ModuleInitializer]
        internal static void SuppressBoxes()
        {
            WarningBox.Suppress = true;
        }

        public static string File
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.title"); }
        }

        /// <summary>
        /// The text goes in as UTF-16, as SaveToStream writes it.
        /// </summary>
        public static ExampleProject Load(string xml)
        {
            return Load(new MemoryStream(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(xml)).ToArray()));
        }

        public static ExampleProject Load(Stream stream)
        {
            ExampleProject project = new ExampleProject();
            project.LoadFromStream(stream, 0);
            return project;
        }

        public static ExampleProject LoadFile()
        {
            return Load(System.IO.File.OpenRead(File));
        }

        public static string Save(TitleProjectBase project)
        {
            MemoryStream stream = new MemoryStream();
            project.SaveToStream(stream, false, null);
            return Encoding.Unicode.GetString(stream.ToArray()).TrimStart('\uFEFF');
        }
    }
}
