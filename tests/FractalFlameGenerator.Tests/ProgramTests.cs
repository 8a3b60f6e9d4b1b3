using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace FractalfFlameGenerator
{
    public class ProgramTests
    {
        // Writes input.ini into a new folder, runs Program's entry point there and returns its echo and the one PNG it saved.
        private static string Render(string sizeAndPoints, string[] weighted, out Bitmap flame)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            StringBuilder ini = new StringBuilder(sizeAndPoints + "\n");
            for (int i = 0; i < 49; i++)
            {
                string block = "[V" + i + "]\ncolor=255|255|255\nweight=0\nparameters=0|0|0|0|0|0\n";
                foreach (string w in weighted)
                {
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
            StringWriter echo = new StringWriter();
            try
            {
                Environment.CurrentDirectory = folder;
                Console.SetOut(echo);
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(oldOut);
                Environment.CurrentDirectory = oldFolder;
            }

            string[] pngs = Directory.GetFiles(folder, "* - FractF.png");
            Assert.Single(pngs);
            flame = new Bitmap(pngs[0]);
            return echo.ToString();
        }

        [Fact]
        public void MainRendersTheFlameOfInputIniAndEchoesItsWeights()
        {
            Bitmap flame;
            string echo = Render("120|90|20000", new[]
            {
                "[V2]\ncolor=0|128|255\nweight=1\nparameters=0|0|0|0|0|0\n",
                "[V43]\ncolor=255|128|0\nweight=0,5\nparameters=0|0|0|0|0|0\n",
            }, out flame);

            Assert.Contains("43 -> 0.50", echo);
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
            Assert.True(drawn > 100, drawn + " pixels drawn");
        }

        [Fact]
        public void GammaAndVibrantColorsStretchTheVariationsOwnColor()
        {
            Bitmap flame;
            Render("100|100|40000", new[] { "[V43]\ncolor=0|0|100\nweight=1\nparameters=0|0|0|0|0|0\n" }, out flame);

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
            Assert.Equal(new[] { 0, 0, 255 }, new[] { maxR, maxG, maxB });
        }
    }
}
