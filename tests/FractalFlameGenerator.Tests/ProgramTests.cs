/*
 * Tests the flame program at three levels: the whole entry point run on a generated input.ini, a
 * Flame object rendered twice, and single variation formulas applied to a fixed point. Render
 * builds the ini file and swaps the working folder, thread culture and console output around the
 * entry point. It then restores all three and hands back the console echo and the saved PNG. The
 * other tests check image size, drawn pixel counts, channel maxima, pixel bounds or exact
 * coordinates.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace FractalfFlameGenerator
{
    public class ProgramTests
    {
        // Writes input.ini into a new folder, runs Program's entry point there under the given culture and returns its echo and the one PNG it saved.
        private static string Render(string sizeAndPoints, string[] weighted, CultureInfo culture, out Bitmap flame)
        {
            // Each call gets its own empty folder, so the single-PNG check cannot pick up a file
            // left by another run.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            // The first line carries the header text as given, such as "120|90|20000"; the first
            // test expects that header to give a 120 by 90 image.
            StringBuilder ini = new StringBuilder(sizeAndPoints + "\n");
            for (int i = 0; i < 49; i++)
            {
                // Default block for all 49 indices: white, with zero weight, so it adds nothing
                // unless a caller overrides it.
                string block = "[V" + i + "]\ncolor=255|255|255\nweight=0\nparameters=0|0|0|0|0|0\n";
                foreach (string w in weighted)
                {
                    // The closing bracket keeps "[V4]" from matching "[V43]"; if two supplied
                    // blocks share a header, the later one wins.
                    if (w.StartsWith("[V" + i + "]"))
                    {
                        block = w;
                    }
                }
                ini.Append(block);
            }
            File.WriteAllText(Path.Combine(folder, "input.ini"), ini.ToString());

            string oldFolder = Environment.CurrentDirectory;
            TextWriter oldOut = Console.Out;
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            StringWriter echo = new StringWriter();
            try
            {
                // The program finds input.ini and writes its PNG relative to this folder, so the
                // folder must be set before the entry point runs.
                Environment.CurrentDirectory = folder;
                Thread.CurrentThread.CurrentCulture = culture;
                Console.SetOut(echo);
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restoring in finally keeps a throwing run from leaving later tests with the
                // wrong console, culture or folder.
                Console.SetOut(oldOut);
                Thread.CurrentThread.CurrentCulture = oldCulture;
                Environment.CurrentDirectory = oldFolder;
            }

            // The wildcard accepts any prefix before the fixed suffix, and exactly one match is
            // required.
            string[] pngs = Directory.GetFiles(folder, "* - FractF.png");
            Assert.Single(pngs);
            flame = new Bitmap(pngs[0]);
            return echo.ToString();
        }

        /// <summary>
        /// In de-DE, the weight "0,5" and the parameter "0.25" must still be read as 0.5 and 0.25.
        /// </summary>
        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void MainRendersTheFlameOfInputIniAndEchoesItsWeights(string culture)
        {
            Bitmap flame;
            string echo = Render("120|90|20000", new[]
            {
                "[V2]\ncolor=0|128|255\nweight=1\nparameters=0|0|0|0|0|0\n",
                "[V43]\ncolor=255|128|0\nweight=0,5\nparameters=0.25|0|0|0|0|0\n",
            }, new CultureInfo(culture), out flame);

            // The echo is formatted in the current culture, so en-US expects "43 -> 0.50" and
            // de-DE expects "43 -> 0,50".
            Assert.Contains("43 -> " + 0.5.ToString("0.00", new CultureInfo(culture)), echo);
            Assert.Contains(0.25.ToString("0.000000", new CultureInfo(culture)) + "|", echo);
            Assert.Equal(new Size(120, 90), flame.Size);
            int drawn = 0;
            for (int y = 0; y < flame.Height; y++)
            {
                for (int x = 0; x < flame.Width; x++)
                {
                    if (flame.GetPixel(x, y).A > 0)
                    {
                        drawn++;
                    }
                }
            }
            // A pixel counts as drawn when its alpha is above zero.
            Assert.True(drawn > 100, drawn + " pixels drawn");
        }

        [Fact]
        public void GammaAndVibrantColorsStretchTheVariationsOwnColor()
        {
            Bitmap flame;
            Render("100|100|40000", new[] { "[V43]\ncolor=0|0|100\nweight=1\nparameters=0|0|0|0|0|0\n" }, CultureInfo.InvariantCulture, out flame);

            int maxR = 0, maxG = 0, maxB = 0;
            for (int y = 0; y < flame.Height; y++)
            {
                for (int x = 0; x < flame.Width; x++)
                {
                    Color c = flame.GetPixel(x, y);
                    maxR = Math.Max(maxR, c.R);
                    maxG = Math.Max(maxG, c.G);
                    maxB = Math.Max(maxB, c.B);
                }
            }
            // Only blue is set, at 100, yet the brightest pixel must reach exactly (0, 0, 255), so
            // output is scaled up to full intensity.
            Assert.Equal(new[] { 0, 0, 255 }, new[] { maxR, maxG, maxB });
        }

        [Fact]
        public void ASecondGenerateFlameKeepsTheWeightsOfTheFirst()
        {
            Flame fl = new Flame(100, 100);
            fl.SetProbabilities(43, 1);
            fl.Clear();
            fl.GenerateFlame(20000);
            // The second render must still use only variation 43, so Clear must not reset the
            // weights set before it.
            fl.Clear();
            fl.GenerateFlame(20000);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            fl.SaveFlame(file);

            // The square variation alone draws only inside x and y from -0.5 to 0.5, pixels 40 to 59.
            Bitmap flame = new Bitmap(file);
            for (int y = 0; y < flame.Height; y++)
            {
                for (int x = 0; x < flame.Width; x++)
                {
                    if (flame.GetPixel(x, y).A > 0)
                    {
                        Assert.InRange(x, 40, 59);
                        Assert.InRange(y, 40, 59);
                    }
                }
            }
        }

        [Fact]
        public void RingsCurlAndArchMapAPointAsTheirFormulasSay()
        {
            // This point lies on the unit circle, since 0.36 + 0.64 = 1.
            dPoint dp = new dPoint() { x = 0.6, y = 0.8 };
            Variations.setVariables(dp);

            // With c = 1, rings must send (0.6, 0.8) to (-0.8, -0.6); curl with a = 1 must give
            // (0.5, 0.25).
            dPoint rings = Variations.GetVariations()[21].VFunction(dp, new ParameterSet() { c = 1 });
            Assert.Equal(-0.8, rings.x, 9);
            Assert.Equal(-0.6, rings.y, 9);

            dPoint curl = Variations.GetVariations()[39].VFunction(dp, new ParameterSet() { a = 1 });
            Assert.Equal(0.5, curl.x, 9);
            Assert.Equal(0.25, curl.y, 9);

            // Arch turns one random angle into (sin, sin * sin / cos).
            dPoint arch = Variations.GetVariations()[41].VFunction(dp, new ParameterSet() { a = 0.5 });
            // The angle is random, so the test cannot know x; it checks only that y follows from x
            // by this relation.
            Assert.Equal(arch.x * arch.x / Math.Sqrt(1 - arch.x * arch.x), arch.y, 9);
        }
    }
}
