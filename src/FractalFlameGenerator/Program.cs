/*
 * Reads the render settings and per-variation settings from input.ini, then renders and saves one
 * flame. The first line holds width|height|iterations. Each of the 49 variation blocks has four
 * lines: one that is skipped, then name=r|g|b, name=weight and name=a|b|c|d|e|f. After that the
 * flame is cleared, generated, gamma-corrected with 1.2, colour-stretched and saved as a PNG named
 * after the current tick count.
 */
using System;
using System.Globalization;
using System.IO;

namespace FractalfFlameGenerator
{
    class Program
    {
        static void Main(string[] args)
        {
            int repetition = 0;
            
            int width = 800;
            int height = 600;

            StreamReader sr = new StreamReader("input.ini");

            string[] sarr;

            sarr = sr.ReadLine().Split('|');
            width = Convert.ToInt32(sarr[0]);
            height = Convert.ToInt32(sarr[1]);
            repetition = Convert.ToInt32(sarr[2]);

            Flame fl = new Flame(width, height);

            // Indices 0 to 48 go straight into Flame's variation list, so that list needs at least
            // 49 entries.
            for (int i = 0; i < 49; i++)
            {
                sr.ReadLine();
                sarr = sr.ReadLine().Split('=')[1].Split('|');
                // Convert.ToByte throws for colour values outside 0..255.
                fl.SetVariationColor(i, Convert.ToByte(sarr[0]), Convert.ToByte(sarr[1]), Convert.ToByte(sarr[2]));
                sarr = sr.ReadLine().Split('=');
                // Swapping commas for dots and parsing with the invariant culture accepts both
                // "0,5" and "0.5" as 0.5.
                fl.SetProbabilities(i, Convert.ToDouble(sarr[1].Replace(',', '.'), CultureInfo.InvariantCulture));

                sarr = sr.ReadLine().Split('=')[1].Split('|');
                ParameterSet ps = new ParameterSet();
                ps.a = Convert.ToDouble(sarr[0].Replace(',', '.'), CultureInfo.InvariantCulture);
                ps.b = Convert.ToDouble(sarr[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                ps.c = Convert.ToDouble(sarr[2].Replace(',', '.'), CultureInfo.InvariantCulture);
                ps.d = Convert.ToDouble(sarr[3].Replace(',', '.'), CultureInfo.InvariantCulture);
                ps.e = Convert.ToDouble(sarr[4].Replace(',', '.'), CultureInfo.InvariantCulture);
                ps.f = Convert.ToDouble(sarr[5].Replace(',', '.'), CultureInfo.InvariantCulture);
                fl.SetVariationParameterSet(i, ps);

                Console.WriteLine(i.ToString("d2") + " -> " + fl.GetProbabilities(i).ToString("0.00"));
                Console.WriteLine(ps.a.ToString("0.000000") + "|" + ps.b.ToString("0.000000") + "|" + ps.c.ToString("0.000000") + "|" + ps.d.ToString("0.000000") + "|" + ps.e.ToString("0.000000") + "|" + ps.f.ToString("0.000000"));

            }

            sr.Close();

            Console.WriteLine("----------------------------------------------------------------------------------------------------");

            // Clear resets the minimum trackers that GetValues relies on before the first render.
            fl.Clear();

            fl.GenerateFlame(repetition);
            fl.Gamma(1.2);

            fl.VibriantColors();

            fl.SaveFlame(DateTime.Now.Ticks.ToString() + " - FractF.png");





        }
    }
}
