/*
 * Checks TVStandardHelper lookups. GetFromEnum gives a standard's size, rate and scan.
 * GetFromParam matches rate, size and scan, where a rate of 0 or a scan of -1 drop out of the
 * match, and no match gives Custom. Every helper handed out is its own copy: changing one makes it
 * Custom and leaves later lookups untouched.
 */
using System.Drawing;
using Xunit;

namespace PritaRo.Tests
{
    public class TVStandardTests
    {
        [Fact]
        public void StandardsAreFoundByEnumAndByParameters()
        {
            TVStandardHelper ntsc = TVStandardHelper.GetFromEnum(EStandard.NTSC720x480);
            Assert.Equal(new Size(720, 480), ntsc.ScreenSize);
            Assert.Equal(29.97, ntsc.FrameRate);
            Assert.True(ntsc.Interlaced);

            Assert.Equal(EStandard.HDTV720p50, TVStandardHelper.GetFromParam(50, new Size(1280, 720), 0).Standard);
            // The size is the same and only the rate differs: 50 picks HDTV720p50 and 59.94 picks
            // HDTV720p59.
            Assert.Equal(EStandard.HDTV720p59, TVStandardHelper.GetFromParam(59.94, new Size(1280, 720), 0).Standard);
            // Unknown rate (0) and unknown scan (-1): the size alone picks the standard.
            Assert.Equal(new Size(640, 480), TVStandardHelper.GetFromParam(0, new Size(640, 480), -1).ScreenSize);
            Assert.Equal(EStandard.VGA640x480p30, TVStandardHelper.GetFromParam(0, new Size(640, 480), -1).Standard);
        }

        [Fact]
        public void NothingMatchingGivesCustomWithDefaultsFilledIn()
        {
            // No standard is 100x50 at 12.5, so the result is Custom and keeps the given rate. A
            // scan of -1 comes out interlaced.
            TVStandardHelper custom = TVStandardHelper.GetFromParam(12.5, new Size(100, 50), -1);
            Assert.Equal(EStandard.Custom, custom.Standard);
            Assert.Equal(12.5, custom.FrameRate);
            Assert.True(custom.Interlaced);

            // A 0x0 size and a rate of 0.5 come back as defScreenSize and defFrameRate, while a
            // scan of 0 gives progressive.
            TVStandardHelper defaults = TVStandardHelper.GetFromParam(0.5, new Size(0, 0), 0);
            Assert.Equal(TVStandardHelper.defFrameRate, defaults.FrameRate);
            Assert.Equal(TVStandardHelper.defScreenSize, defaults.ScreenSize);
            Assert.False(defaults.Interlaced);
        }

        [Fact]
        public void HandedOutCopiesDoNotShareStateAndChangesMakeThemCustom()
        {
            TVStandardHelper first = TVStandardHelper.GetFromEnum(EStandard.HDTV1080p25);
            // Changing the rate turns this copy Custom, while a fresh lookup still gives 25 and
            // the enum standard.
            first.FrameRate = 50;
            Assert.Equal(EStandard.Custom, first.Standard);
            Assert.Equal(25, TVStandardHelper.GetFromEnum(EStandard.HDTV1080p25).FrameRate);
            Assert.Equal(EStandard.HDTV1080p25, TVStandardHelper.GetFromEnum(EStandard.HDTV1080p25).Standard);

            // Default likewise hands out a copy of PAL 720x576, so resizing it leaves the next
            // Default alone.
            TVStandardHelper def = TVStandardHelper.Default;
            def.ScreenSize = new Size(10, 10);
            Assert.Equal(new Size(720, 576), TVStandardHelper.Default.ScreenSize);
            Assert.Equal(EStandard.PAL720x576, TVStandardHelper.Default.Standard);
        }
    }
}
