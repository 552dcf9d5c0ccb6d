using System.Linq;
using Xunit;

namespace PritaRo.Tests
{
    public class ProjectFileTests
    {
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
    }
}
