using System.Drawing;
using System.Linq;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
    public class ProjectFileTests
    {
        internal const string Element = "element=\"LogotypeLib.TitleElementStandIn\"";

        internal static string Project(string attributes, string objects)
        {
            return "<TitleProject " + attributes + ">" + objects + "</TitleProject>";
        }

        internal static string TwoRegions(string name = "Obj", string attributes = "chief=\"2\"")
        {
            return "<Regions count=\"2\" name=\"" + name + "\" " + attributes + "><region name=\"A\" " + Element
                + " /><region name=\"B\" " + Element + " /></Regions>";
        }

        [Fact]
        public void SampleProjectOpensSavesAndReadsBackTheSame()
        {
            string saved;
            using (var project = Sample.LoadFile())
            {
                Assert.Equal("Evening news", project.Name);
                Assert.Equal(new[] { "Logo", "Ticker" }, project.Items.Select(o => o.Name));
                TitleObjectBase ticker = project.Items.Last();
                Assert.Equal(new[] { "Crawl", "Clock" }, ticker.Items.Select(r => r.Name));
                Assert.Equal(1, ticker.ChiefElementIndex);
                Assert.True(ticker.ScriptPresent);
                saved = Sample.Save(project);
            }
            using (var reopened = Sample.Load(saved))
            {
                Assert.Equal(saved, Sample.Save(reopened));
            }
        }

        [Fact]
        public void TheProjectsStandardComesFromItsFrameRateSizeAndScan()
        {
            using (var project = Sample.Load(Project("count=\"1\" size=\"1280, 720\" framerate=\"50\" interlaced=\"False\"", TwoRegions())))
            {
                Assert.Equal(EStandard.HDTV720p50, project.Standard);
                Assert.Equal(50, project.FrameRate);
                Assert.False(project.Interlaced);
                Assert.Contains("framerate=\"50\" interlaced=\"False\"", Sample.Save(project));
            }
            // Without frame rate and scan the size alone picks the standard.
            using (var project = Sample.Load(Project("count=\"1\" size=\"720, 480\"", TwoRegions())))
            {
                Assert.Equal(EStandard.NTSC720x480, project.Standard);
                Assert.Equal(new Size(720, 480), project.ScreenSize);
            }
        }

        [Theory]
        [InlineData("size=\"720, 576\"", "'count'")]
        [InlineData("count=\"1\"", "'size'")]
        [InlineData("count=\"2\" size=\"720, 576\"", "does not match")]
        [InlineData("count=\"x\" size=\"720, 576\"", "")]
        public void AProjectWithABadCountOrSizeIsRefused(string attributes, string message)
        {
            var ex = Assert.Throws<SLXmlException>(() => Sample.Load(Project(attributes, TwoRegions())));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void AFileWithNoProjectIsRefused()
        {
            var ex = Assert.Throws<SLXmlException>(() => Sample.Load("<Other count=\"1\" />"));
            Assert.Equal("The file holds no title project.", ex.Message);
        }

        [Fact]
        public void AnUntitledProjectIsNamedAfterTheScheduledDestinationFile()
        {
            TitlePropertySpecFileName.DestinationFileName = "/shows/Morning show.title";
            try
            {
                using (var untitled = Sample.Load(Project("count=\"1\" size=\"720, 576\" name=\"Untitled 2\"", TwoRegions())))
                using (var named = Sample.Load(Project("count=\"1\" size=\"720, 576\" name=\"News\"", TwoRegions())))
                {
                    Assert.Equal("Morning show", untitled.Name);
                    Assert.Equal("News", named.Name);
                    // With several regions, the object's task file sits beside the scheduled file.
                    Assert.Equal("/shows/Morning show.Obj.ttask", untitled.Items.First().FileName);
                }
            }
            finally
            {
                TitlePropertySpecFileName.DestinationFileName = "";
            }
        }
    }
}
