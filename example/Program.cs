using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PritaRo.TitleProperties;
using SLTitleHelperLib;

namespace PritaRo.Example
{
    /// <summary>
    /// The caller's part of the library: loads the sample title project, prints its title objects
    /// with their regions and property values, runs it once, and saves it to the file named on the
    /// command line, or with --grid shows the first region's properties in a PropertyGrid.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // A console program: boxes answer by themselves, and warnings are answered No.
            WarningBox.Suppress = true;
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.title");
            using (ExampleProject project = new ExampleProject())
            {
                using (FileStream stream = File.OpenRead(sample))
                {
                    project.LoadFromStream(stream, 0);
                }
                Console.WriteLine("{0}: {1}x{2}, {3} fps, {4}", project.Name, project.DX, project.DY, project.FrameRate, project.Standard);
                foreach (TitleObjectBase titleObject in project.Items)
                {
                    Console.WriteLine("{0} (z-order {1}, chief {2}, script {3})", titleObject.Name, titleObject.ZOrderBase,
                        titleObject.Names[titleObject.ChiefElementIndex], titleObject.ScriptPresent);
                    foreach (TitleRegionBase region in titleObject.Items)
                    {
                        Console.WriteLine("  {0}", region.FullName);
                        foreach (TitlePropertySpec spec in region.PropertyBag.Properties)
                        {
                            Console.WriteLine("    {0} = {1}", spec.Name, spec.Value);
                        }
                    }
                }
                // Runs the project once on a target of its size: each title object is started and
                // stopped, and says whether it (its script) handled that.
                project.Init(new TitleTargetStandIn(project.DX, project.DY, project.FrameRate), null);
                try
                {
                    foreach (TitleObjectBase titleObject in project.Items)
                    {
                        bool started, stopped;
                        titleObject.OnStart(0, 0, out started);
                        titleObject.OnStop(1, 0, out stopped);
                        Console.WriteLine("{0}: script running {1}, start handled {2}, stop handled {3}",
                            titleObject.Name, titleObject.IsScriptRunning, started, stopped);
                    }
                }
                finally
                {
                    project.Uninit();
                }
                if (args.Length > 0 && args[0] == "--grid")
                {
                    TitleRegionBase region = project.Items.Cast<TitleObjectBase>().First().Items[0];
                    using (Form form = new Form())
                    {
                        PropertyGrid grid = new PropertyGrid();
                        grid.Dock = DockStyle.Fill;
                        grid.SelectedObject = region.PropertyBag;
                        form.Text = region.FullName;
                        form.ClientSize = new System.Drawing.Size(400, 560);
                        form.Controls.Add(grid);
                        Application.Run(form);
                    }
                }
                else if (args.Length > 0)
                {
                    using (FileStream stream = File.Create(args[0]))
                    {
                        project.SaveToStream(stream, false, args[0]);
                    }
                    Console.WriteLine("Saved to {0}", args[0]);
                }
            }
            return 0;
        }
    }
}
