using System;
using PritaRo;

namespace PritaRo.Example
{
    /// <summary>
    /// The caller's part of the library: prints the TV standards it knows.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            foreach (EStandard standard in Enum.GetValues(typeof(EStandard)))
            {
                TVStandardHelper helper = TVStandardHelper.GetFromEnum(standard);
                Console.WriteLine("{0,-18} {1}x{2} {3} fps {4}", helper.Standard, helper.ScreenSize.Width,
                    helper.ScreenSize.Height, helper.FrameRate, helper.Interlaced ? "interlaced" : "progressive");
            }
            return 0;
        }
    }
}
