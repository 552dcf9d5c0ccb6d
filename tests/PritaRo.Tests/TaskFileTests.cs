/*
 * Tests task files of title objects against a small XML project: object Ticker with regions Crawl
 * and Clock, and object Logo with one region. Each test gets a fresh temp folder, created in the
 * constructor and deleted in Dispose, where the static save target is also reset. Helpers set a
 * region's task through property index 6, read back task names and played frame counts, and call
 * CheckAndGetTaskInfo. Other helpers write text files and task files, and TaskFile marks a task as
 * text unless its value is a rooted path. The tests cover naming and saving task files, filters,
 * loading with reload or clearing, task info, FileName routing and project saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using PritaRo.Example;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
    // Task files of title objects; task files and task texts live in a fresh temp folder.
    public class TaskFileTests : IDisposable
    {
        /// <summary>
        /// Index of the Task property in a region's property bag; SetTask writes through it.
        /// </summary>
        const int TaskIndex = 6;
        /// <summary>
        /// The HRESULT that CheckAndGetTaskInfo must report for an unknown region or for a file
        /// that names another object.
        /// </summary>
        const uint E_FAIL = 0x80004005;

        // Ticker: Crawl loops at 10 frames a line, Clock plays once at 25; chief given per test.
        const string Xml = @"<TitleProject count=""2"" size=""720, 576"" framerate=""25"" interlaced=""True"" name=""Show"">
  <Regions count=""2"" ZOrderBase=""0"" visible=""true"" chief=""{0}"" name=""Ticker"">
    <region name=""Crawl"" element=""LogotypeLib.TitleElementStandIn""><FramesPerLine value=""10"" /><PlayMode value=""1"" /></region>
    <region name=""Clock"" element=""LogotypeLib.TitleElementStandIn"" />
  </Regions>
  <Regions count=""1"" ZOrderBase=""100"" visible=""true"" chief=""0"" name=""Logo"">
    <region name=""Image"" element=""LogotypeLib.TitleElementStandIn"" />
  </Regions>
</TitleProject>";

        /// <summary>
        /// A new GUID per test instance, so each instance writes into its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));

        public TaskFileTests() => Directory.CreateDirectory(dir);

        public void Dispose()
        {
            // DestinationFileName is static, so it is reset before the folder goes, keeping one
            // test's save target out of the next.
            TitlePropertySpecFileName.DestinationFileName = "";
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The chief index fills the Ticker's chief attribute: 0 means no chief, 1 is Crawl and 2
        /// is Clock.
        /// </summary>
        static ExampleProject Load(int chief = 0) => Sample.Load(string.Format(Xml, chief));

        static TitleObjectBase Ticker(ExampleProject project) => project.Items.First();

        static void SetTask(TitleRegionBase region, string task) => ((TitlePropertySpec)region.PropertyBag.Properties[TaskIndex]).Value = task;

        static string[] Tasks(TitleObjectBase titleObject) => titleObject.Items.Cast<TitleRegionBase>().Select(r => r.IRunTime.TaskName).ToArray();

        // The frames the region's loaded task lasts.
        static int Frames(TitleRegionBase region)
        {
            // The third out value is the frame count. For example, three lines at 10 frames a line
            // read back as 30.
            region.IRunTime.GetPlayInfo(out _, out _, out int one, out _);
            return one;
        }

        static (bool loop, uint hr, string msg, double seconds) Info(TitleObjectBase titleObject, string file)
        {
            titleObject.CheckAndGetTaskInfo(file, out bool loop, out uint hr, out string msg, out double seconds);
            return (loop, hr, msg, seconds);
        }

        // A text file of the given number of lines.
        string Lines(string name, int count)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, Enumerable.Range(1, count).Select(i => "line " + i));
            return path;
        }

        // A task file for the named object giving regions their tasks (rooted paths are files, the rest texts).
        string TaskFile(string objectName, params string[] regionsAndTasks)
        {
            // regionsAndTasks alternates region name and task, so count is half its length. An odd
            // length would read past the end at i + 1.
            XElement root = new XElement("Regions", new XAttribute("count", regionsAndTasks.Length / 2), new XAttribute("name", objectName));
            for (int i = 0; i < regionsAndTasks.Length; i += 2)
            {
                string task = regionsAndTasks[i + 1];
                // A rooted task is a file path. Anything else gets text="1" so that it loads as
                // task text.
                root.Add(new XElement("region", new XAttribute("name", regionsAndTasks[i]),
                    new XElement("Task", new XAttribute("value", task), Path.IsPathRooted(task) ? null : new XAttribute("text", 1))));
            }
            // The name always ends in .Ticker.ttask, whatever objectName is, so a file made for
            // Logo can still be offered to the Ticker.
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".Ticker.ttask");
            root.Save(path);
            return path;
        }

        [Fact]
        public void TaskSavedFromOneObjectLoadsIntoAnotherOfTheSameShape()
        {
            string crawl = Lines("crawl.txt", 3), file = Path.Combine(dir, "show.Ticker.ttask");
            using (var project = Load())
            {
                TitleObjectBase ticker = Ticker(project);
                SetTask(ticker.Items[0], crawl);
                SetTask(ticker.Items[1], "Breaking\nNews");
                // Saving under "show" writes show.Ticker.ttask, which the second project then
                // loads through FileName.
                ticker.SaveTask(Path.Combine(dir, "show"));
            }
            using (var project = Load())
            {
                TitleObjectBase ticker = Ticker(project);
                ticker.FileName = file;
                Assert.Equal(new[] { crawl, "Breaking\nNews" }, Tasks(ticker));
                // Crawl plays 3 lines at 10 frames a line, so 30 frames shows the text file was
                // actually loaded, not just named.
                Assert.Equal(30, Frames(ticker.Items[0]));
                Assert.Equal(file, ticker.FileName);
            }
        }

        /// <summary>
        /// The object name and .ttask are added unless already there. Another extension is
        /// replaced, and a name equal to the object's is not doubled: "Ticker" stays
        /// "Ticker.ttask".
        /// </summary>
        [Theory]
        [InlineData("show", "show.Ticker.ttask")]
        [InlineData("Ticker", "Ticker.ttask")]
        [InlineData("show.ttask", "show.Ticker.ttask")]
        [InlineData("show.title", "show.Ticker.ttask")]
        [InlineData("show.Ticker.ttask", "show.Ticker.ttask")]
        public void SaveTaskEndsTheNameWithTheObjectsTaskExtension(string name, string saved)
        {
            using (var project = Load())
            {
                Ticker(project).SaveTask(Path.Combine(dir, name));
            }
            // Exactly one file must be written, under exactly that name.
            Assert.Equal(new[] { saved }, Directory.GetFiles(dir).Select(Path.GetFileName));
        }

        [Fact]
        public void TaskExtensionsAndFiltersComeFromTheObjectName()
        {
            using (var project = Load(2))
            {
                TitleObjectBase ticker = Ticker(project), logo = project.Items.Last();
                Assert.Equal("Ticker.ttask", ticker.GetTaskExtension());
                string exFilter = "Title object task (*.Ticker.ttask)|*.Ticker.ttask|All tasks (*.ttask)|*.ttask";
                Assert.Equal(exFilter, ticker.GetTaskExFilter());
                // The chief's (or a lone region's) mask comes first; without a chief only the object's.
                Assert.Equal("Text task (*.txt)|*.txt|" + exFilter, ticker.GetTaskFilter());
                Assert.StartsWith("Text task (*.txt)|*.txt|Title object task (*.Logo.ttask)", logo.GetTaskFilter());
                // Setting the chief to 0 removes it, so the text mask drops out of the filter.
                ticker.ChiefElementIndex = 0;
                Assert.Equal(exFilter, ticker.GetTaskFilter());
                // Characters a file name cannot hold are dropped.
                logo.Name = "Late/News";
                Assert.Equal("LateNews.ttask", logo.GetTaskExtension());
            }
            // The .ttask ending is matched without regard to case, and null gives false.
            Assert.True(TitleObjectBase.WithTaskExtension("a.b.TTASK"));
            Assert.False(TitleObjectBase.WithTaskExtension("a.ttask.txt"));
            Assert.False(TitleObjectBase.WithTaskExtension(null));
        }

        [Fact]
        public void RegionsReloadTheirOwnTaskWhenTheFileIsMissingOrDoesNotNameThem()
        {
            string clock = Lines("clock.txt", 1);
            using (var project = Load())
            {
                TitleObjectBase ticker = Ticker(project);
                SetTask(ticker.Items[1], clock);
                // A plain text file is not a task file, so loading it is refused.
                Assert.Throws<ArgumentException>(() => ticker.LoadTaskFromFile(clock));
                // clock.txt is rewritten with 2 lines so a reload shows: 2 lines at 25 frames a
                // line give 50 frames.
                Lines("clock.txt", 2);
                string missing = Path.Combine(dir, "none.Ticker.ttask");
                // A missing task file is no error here. Each region reloads its own task, and
                // FileName still records the missing path.
                ticker.LoadTaskFromFile(missing);
                Assert.Equal(50, Frames(ticker.Items[1]));
                Assert.Equal(missing, ticker.FileName);
                Lines("clock.txt", 3);
                // The file names only Crawl, so Clock reloads its own file, now 3 lines, giving 75
                // frames.
                ticker.LoadTaskFromFile(TaskFile("Ticker", "Crawl", "Breaking"));
                Assert.Equal("Breaking", ticker.Items[0].IRunTime.TaskName);
                Assert.Equal(75, Frames(ticker.Items[1]));
                // A task text reloads as a text.
                SetTask(ticker.Items[1], "Old");
                ticker.LoadTaskFromFile(TaskFile("Ticker", "Crawl", "Breaking"));
                Assert.Equal("Old", ticker.Items[1].IRunTime.TaskName);
            }
        }

        /// <summary>
        /// Two kinds of failure: a Crawl file that does not exist, and a file whose root names
        /// Logo. Either way every Ticker region is cleared, including Clock with its valid text
        /// "New".
        /// </summary>
        [Theory]
        [InlineData("Ticker", "missing.txt")]
        [InlineData("Logo", "Breaking")]
        public void BadTaskFileClearsTheTaskAndShowsTheError(string objectName, string crawlTask)
        {
            using (var project = Load())
            {
                TitleObjectBase ticker = Ticker(project);
                SetTask(ticker.Items[0], "Old");
                SetTask(ticker.Items[1], "Old");
                // Error.Show traces the error it shows (the boxes are suppressed).
                var shown = new StringWriter();
                var listener = new System.Diagnostics.TextWriterTraceListener(shown);
                // The listener is removed in finally, so the capture cannot reach other tests if
                // the load throws.
                System.Diagnostics.Trace.Listeners.Add(listener);
                try { ticker.LoadTaskFromFile(TaskFile(objectName, "Crawl", Path.Combine(dir, crawlTask), "Clock", "New")); }
                finally { System.Diagnostics.Trace.Listeners.Remove(listener); }
                Assert.Equal(new[] { "", "" }, Tasks(ticker));
                Assert.Contains(objectName == "Logo" ? "The task is for 'Logo'" : "missing.txt", shown.ToString());
            }
        }

        /// <summary>
        /// With Crawl as chief (1), only Crawl counts: it loops, and 3 lines at 10 frames a line
        /// are 30 frames, or 1.2 s at 25 fps. With no chief (0), all regions count: it loops
        /// because Crawl loops, and lasts the longest, Clock's 2 lines at 25 frames a line, 50
        /// frames or 2.0 s.
        /// </summary>
        [Theory]
        [InlineData(0, true, 2.0)]
        [InlineData(1, true, 1.2)]
        public void TaskInfoTakesLoopAndDurationFromTheChiefOrFromAllRegions(int chief, bool loop, double duration)
        {
            string file = TaskFile("Ticker", "Crawl", Lines("crawl.txt", 3), "Clock", Lines("clock.txt", 2));
            using (var project = Load(chief))
            {
                // A good file gives result 0 and an empty message.
                Assert.Equal((loop, 0u, "", duration), Info(Ticker(project), file));
            }
        }

        [Fact]
        public void TaskInfoReportsFailingRegionsUnknownRegionsAndAWrongObject()
        {
            string missing = Path.Combine(dir, "missing.txt");
            using (var project = Load())
            {
                TitleObjectBase ticker = Ticker(project);
                // A task the element refuses (invalid data) is result 1; the other region still counts.
                var info = Info(ticker, TaskFile("Ticker", "Crawl", missing, "Clock", "a\nb"));
                // Clock's two lines still give 2.0 s, and loop is false since the looping Crawl
                // failed.
                Assert.Equal((false, 1u, 2.0), (info.loop, info.hr, info.seconds));
                Assert.Contains("missing.txt", info.msg);
                // An unknown region fails the file, its message joined to the others.
                info = Info(ticker, TaskFile("Ticker", "Crawl", missing, "Sport", "a"));
                Assert.Equal(E_FAIL, info.hr);
                Assert.Contains("missing.txt", info.msg);
                Assert.Contains("region 'Sport'", info.msg);
                // A file whose root names Logo fails, with a message naming both objects.
                info = Info(ticker, TaskFile("Logo", "Crawl", "a"));
                Assert.Equal(E_FAIL, info.hr);
                Assert.Contains("The task is for 'Logo', not for 'Ticker'", info.msg);
                // A name without .ttask throws ArgumentException and a missing .ttask file throws
                // FileNotFoundException, whereas LoadTaskFromFile accepts a missing file.
                Assert.Throws<ArgumentException>(() => Info(ticker, "a.txt"));
                Assert.Throws<FileNotFoundException>(() => Info(ticker, Path.Combine(dir, "none.ttask")));
            }
        }

        [Fact]
        public void FileNameGoesToTheLoneRegionOrTheChiefAfterTheOthersReloadOrClearsThemAll()
        {
            string crawl = Lines("crawl.txt", 2), clock = Lines("clock.txt", 1);
            using (var project = Load(1))
            {
                TitleObjectBase ticker = Ticker(project), logo = project.Items.Last();
                // Logo has one region, so FileName goes straight to it as its task.
                logo.FileName = clock;
                Assert.Equal(clock, logo.Items[0].IRunTime.TaskName);
                Assert.Equal(clock, logo.FileName);
                SetTask(ticker.Items[1], clock);
                Lines("clock.txt", 2);
                // Crawl, the chief, takes the name after Clock reloads its own file, now 2 lines,
                // giving 50 frames.
                ticker.FileName = crawl;
                Assert.Equal(crawl, ticker.Items[0].IRunTime.TaskName);
                Assert.Equal(50, Frames(ticker.Items[1]));
                Assert.Equal(crawl, ticker.FileName);
                // A region that cannot reload its task clears the chief's too.
                File.Delete(clock);
                // The failed reload surfaces as a COMException.
                Assert.Throws<COMException>(() => ticker.FileName = crawl);
                Assert.Equal("", ticker.Items[0].IRunTime.TaskName);
                Assert.Equal("", ticker.FileName);
                // Without a chief an empty name clears every region.
                ticker.ChiefElementIndex = 0;
                ticker.FileName = "";
                Assert.Equal(new[] { "", "" }, Tasks(ticker));
            }
        }

        [Fact]
        public void ScriptTaskAndMaskComeBeforeTheRegions()
        {
            // The script's task and taskmask attributes make FileName return "logo.txt" and put
            // that mask first in the filter.
            string xml = @"<TitleProject count=""1"" size=""720, 576"" framerate=""25"" interlaced=""True"" name=""Show"">
  <RegionsWithScript count=""1"" ZOrderBase=""0"" name=""Logo""><script language=""JScript"" task=""logo.txt"" taskmask=""Logo (*.lg)|*.lg|""><![CDATA[var a;]]></script>
    <region name=""Image"" element=""LogotypeLib.TitleElementStandIn"" />
  </RegionsWithScript>
</TitleProject>";
            using (var project = Sample.Load(xml))
            {
                TitleObjectBase logo = project.Items.Last();
                SetTask(logo.Items[0], "Region");
                Assert.Equal("logo.txt", logo.FileName);
                // On this scripted object, setting FileName leaves the region's task alone.
                logo.FileName = "other.txt";
                Assert.Equal("Region", logo.Items[0].IRunTime.TaskName);
                Assert.Equal("Logo (*.lg)|*.lg|" + logo.GetTaskExFilter(), logo.GetTaskFilter());
            }
        }

        [Fact]
        public void ProjectSavesTaskOnlyFilesOfObjectsWithSeveralRegionsAndNoScript()
        {
            using (var project = Load(1))
            {
                // Saving next to show.title writes a task file only for Ticker, which has two
                // regions and no script; Logo, with one region, gets none.
                project.SaveToStream(new MemoryStream(), true, Path.Combine(dir, "show.title"));
            }
            Assert.Equal(new[] { "show.Ticker.ttask" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            // No z-order, visibility or chief; of the regions only their task.
            XElement root = XElement.Load(Path.Combine(dir, "show.Ticker.ttask"));
            Assert.Equal(new[] { "count", "name" }, root.Attributes().Select(a => a.Name.LocalName));
            Assert.Equal(new[] { "Task", "Task" }, root.Elements("region").Elements().Select(e => e.Name.LocalName));
        }
    }
}
