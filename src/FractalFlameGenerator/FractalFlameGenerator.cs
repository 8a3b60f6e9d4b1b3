/*
 * Renders a flame entirely inside the FlameGenerator constructor. GenerateFlameData runs the chaos
 * game and counts hits per pixel, both overall and per function in stacked planes. GetValues then
 * gathers the extrema and sums each pixel's per-function counts into colorSums. The constructor
 * colours each pixel by mixing a fixed palette in proportion to those counts, sets alpha from the
 * log of the hit count, applies Gamma and LevelEqualization, and saves the result under a
 * timestamped name. The order matters because the colouring divides by colorSums, which only
 * GetValues fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace FractalfFlameGenerator
{
    class FlameGenerator
    {
        /// <summary>
        /// This is the number of planes in functionIntensity and of palette entries read per pixel;
        /// the function picks below only reach 8, 9 and 10, which fall within it.
        /// </summary>
        public static readonly int NRFUNCTIONS = 11;


        int width = 0; // width of output picture
        int height = 0; // height of output picture
        RectangleF viewPort; // the displayed interval on the x-y plane

        int[] intensityMem; // the number of hits on pixel
        int maxIntensity; // the highest intensity
        int minIntensity; // the lowest intensity
        double maxLogIntensity; // log factor for maxIntensity
        double MinLogIntensity; // log factor for minIntensity

        int[] rMem; // r color for pixel
        int maxR; // maximal r color
        double maxLogR; // log factor for maximal r color

        int[] gMem; // like r color
        int maxG;
        double maxLogG;

        int[] bMem; // like r color
        int maxB;
        double maxLogB;

        int[] colorSums; // all colors added

        byte[] bitMem; // flame as 32 bit memory map for direct bitmap write
        Bitmap ThePic; // the flame as bitmap

        /// <summary>
        /// Laid out plane by plane: function j's count for pixel i sits at j * width * height + i.
        /// </summary>
        int[] functionIntensity; // contains the function intensity for every function


        long outside; // pixels hitting outside the picture
        string preName;
        public FlameGenerator(int _width, int _height, int _pixels, RectangleF _Viewport)
        {
            // Prefix for saved file names: the year, month, day, hour, minute and second as
            // fourteen digits, followed by " - ".
            preName = DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2") + DateTime.Now.Day.ToString("D2") + DateTime.Now.Hour.ToString("D2") + DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2") + " - ";

            width = _width;
            height = _height;
            viewPort = _Viewport;
            bitMem = new byte[width * height * 4];
            intensityMem = new int[width * height];
            rMem = new int[width * height];
            gMem = new int[width * height];
            bMem = new int[width * height];

            functionIntensity = new int[NRFUNCTIONS * width * height];
            colorSums = new int[width * height];


            // Starts high so that the first comparison in GetValues replaces it.
            minIntensity = Int32.MaxValue;

            GenerateFlameData(_pixels);
            GetValues();

            // Twelve palette entries, but only indices below NRFUNCTIONS are read, and only planes
            // 8 to 10 ever hold hits.
            List<Color> fcolors = new List<Color>();

            fcolors.Add(Color.FromArgb(25, 0, 0));
            fcolors.Add(Color.FromArgb(0, 25, 0));
            fcolors.Add(Color.FromArgb(0, 25, 12));
            fcolors.Add(Color.FromArgb(25, 12, 25));
            fcolors.Add(Color.FromArgb(25, 25, 0));
            fcolors.Add(Color.FromArgb(0, 0, 25));
            fcolors.Add(Color.FromArgb(25, 25, 25));
            fcolors.Add(Color.FromArgb(12, 25, 2));
            fcolors.Add(Color.FromArgb(20, 15, 2));
            fcolors.Add(Color.FromArgb(0, 255, 255));
            fcolors.Add(Color.FromArgb(25, 255, 25));
            fcolors.Add(Color.FromArgb(125, 255, 25));

            


            // Each pixel's colour is the palette mixed by the share of its hits that came from
            // each function. For example, 3 hits from function 8 and 1 from function 9 give shares
            // 0.75 and 0.25, so byte 0 becomes (byte)(15 * 0.75) + (byte)(255 * 0.25) = 11 + 63 =
            // 74. A colour's G goes to byte 0 (blue in the bitmap), B to byte 1 and R to byte 2.
            for (int i = 0; i < width * height; i++)
            {
                for (int j = 0; j < NRFUNCTIONS; j++)
                {
                    double ci = (double)functionIntensity[j * width * height + i] / colorSums[i];
                    // Pixels with no hits are set to black; ci is NaN there but is not used.
                    if (colorSums[i] != 0)
                    {
                        bitMem[i * 4] += (byte)(fcolors[j].G *ci);
                        bitMem[i * 4 + 1] += (byte)(fcolors[j].B * ci);
                        bitMem[i * 4 + 2] += (byte)(fcolors[j].R * ci);
                        
                    }
                    else
                    {
                        bitMem[i*4]=0;
                        bitMem[i*4+1] = 0;
                        bitMem[i*4+2] = 0;
                    }
                    
                }
                // Alpha is 255 * log10(hits) / log10(maxHits): with a maximum of 1000, 100 hits
                // give 170 and a single hit gives 0.
                bitMem[i*4 +3] = (byte)(intensityMem[i] > 0 ? maxLogIntensity*Math.Log10(intensityMem[i]) : 0);
            }

            // Gamma runs before the level stretch, so the stretch maps the corrected values onto
            // the full 0..255 range.
            Gamma(2.2);
            LevelEqualization();

            saveFlame("raw");


        }

        /// <summary>
        /// Stretches each byte position, alpha included, to span 0..255 independently: a position
        /// spanning 20 to 220 scales by 1.275, which turns 120 into 127.
        /// </summary>
        private void LevelEqualization()
        {
            double maxA = 0;
            double minA = Double.MaxValue;
            double maxR = 0;
            double minR = Double.MaxValue;
            double maxG = 0;
            double minG = Double.MaxValue;
            double maxB = 0;
            double minB = Double.MaxValue;

            for (int i = 0; i < width * height; i++)
            {
                if (maxA < bitMem[i * 4 + 3])
                {
                    maxA = bitMem[i * 4 + 3];
                }
                if (minA > bitMem[i * 4 + 3])
                {
                    minA = bitMem[i * 4 + 3];
                }

                if (maxR < bitMem[i * 4])
                {
                    maxR = bitMem[i * 4];
                }
                if (minR > bitMem[i * 4])
                {
                    minR = bitMem[i * 4];
                }

                if (maxG < bitMem[i * 4 + 1])
                {
                    maxG = bitMem[i * 4 + 1];
                }
                if (minG > bitMem[i * 4 + 1])
                {
                    minG = bitMem[i * 4 + 1];
                }

                if (maxB < bitMem[i * 4 + 2])
                {
                    maxB = bitMem[i * 4 + 2];
                }
                if (minB > bitMem[i * 4 + 2])
                {
                    minB = bitMem[i * 4 + 2];
                }
            }

            for (int i = 0; i < width * height; i++)
            {
                bitMem[i * 4] = (byte)((bitMem[i * 4] - minR) * (255d / (maxR - minR)));
                bitMem[i * 4 + 1] = (byte)((bitMem[i * 4 + 1] - minG) * (255d / (maxG - minG)));
                bitMem[i * 4 + 2] = (byte)((bitMem[i * 4 + 2] - minB) * (255d / (maxB - minB)));
                bitMem[i * 4 + 3] = (byte)((bitMem[i * 4 + 3] - minA) * (255d / (maxA - minA)));
            }


        }

        /// <summary>
        /// Besides the maxima and log factors, this adds each pixel's hits over all function planes
        /// into colorSums. Both counters only move for in-range points at the same pixel, so
        /// colorSums ends equal to intensityMem. colorSums is added to rather than assigned, so
        /// each further call adds the counts again.
        /// </summary>
        private void GetValues()
        {
            maxIntensity = 0;
            maxR = 0;
            maxG = 0;
            maxB = 0;



            for (int i = 0; i < width * height; i++)
            {
                if (maxIntensity < intensityMem[i])
                {
                    maxIntensity = intensityMem[i];
                }
                if (minIntensity > intensityMem[i])
                {
                    minIntensity = intensityMem[i];
                }
                if (maxR < rMem[i])
                {
                    maxR = rMem[i];
                }
                if (maxG < gMem[i])
                {
                    maxG = gMem[i];
                }
                if (maxB < bMem[i])
                {
                    maxB = bMem[i];
                }

                for (int j = 0; j < NRFUNCTIONS; j++)
                {
                    colorSums[i] += functionIntensity[j * (width * height) + i];
                }
            }

            maxLogIntensity = 255 / Math.Log10(maxIntensity);
            if (minIntensity > 1)
            {
                MinLogIntensity = Math.Log10(minIntensity);
            }
            else
            {
                MinLogIntensity = 0;
            }

            maxLogR = 255 / Math.Log10(maxR);
            maxLogG = 255 / Math.Log10(maxG);
            maxLogB = 255 / Math.Log10(maxB);
        }

        /// <summary>
        /// Copies bitMem into a fresh 32bpp ARGB bitmap in one block and saves it as preName +
        /// filename + ".png" in the current directory.
        /// </summary>
        public void saveFlame(string filename)
        {

            ThePic = new Bitmap(width, height);

            PixelFormat pxf = PixelFormat.Format32bppArgb;

            Rectangle rect = new Rectangle(0, 0, ThePic.Width, ThePic.Height);

            System.Drawing.Imaging.BitmapData bmpData = ThePic.LockBits(rect, ImageLockMode.ReadWrite, pxf);
            IntPtr ptr = bmpData.Scan0;

            int bytes = bmpData.Stride * ThePic.Height;

            System.Runtime.InteropServices.Marshal.Copy(bitMem, 0, ptr, bytes);

            ThePic.UnlockBits(bmpData);

            ThePic.Save(preName + filename + ".png", ImageFormat.Png);

        }

        /// <summary>
        /// Runs the chaos game on one point. Each step picks a function, moves the point, maps it
        /// from [-1, 1) to pixel coordinates, and counts the hit both in the picked function's
        /// plane and in intensityMem. Every point is plotted from the first step on.
        /// </summary>
        private void GenerateFlameData(long pixels)
        {
            Random rnd = new Random();
            double x = (rnd.NextDouble() * 2) - 1;
            double y = (rnd.NextDouble() * 2) - 1;
            int fcR = rnd.Next(255);
            int fcG = rnd.Next(255);
            int fcB = rnd.Next(255);



            int flameX = 0;
            int flameY = 0;

            for (long i = 0; i < pixels; i++)
            {
                double xn = x;
                double yn = y;
                
                // Polar values of the current point; theta uses atan(x / y), so it lies in (-pi/2,
                // pi/2) rather than covering a full turn.
                double r = Math.Sqrt(xn * xn + yn * yn);
                double theta = Math.Atan(xn/yn);
                double tarctan = Math.Atan(yn/xn);

                int function = rnd.Next(NRFUNCTIONS);
                
                // This draw replaces the one above, so only cases 8, 9 and 10 run.
                function = rnd.Next(3)+8;
                switch (function)
                {
                    case 0:
                        x = Math.Sin(r*r) - yn*Math.Cos(r*r);
                        y = Math.Cos(r*r) + xn*Math.Sin(r*r);
                        break;
                    case 1: 
                        x = (xn + 1d) / 2;
                        y = (-yn) / 2;
                        break;
                    case 2:
                        x = (xn) / 2;
                        y = (yn + 1d) / 2;
                        break;
                    case 3: 
                        x = (-xn)*(1/(r*r));
                        y = (yn)*(1/(r*r));
                        break;
                    case 4: 
                        x = (xn) / 4;
                        y = (yn) / 4;
                        break;
                    case 6: 
                        x = (-yn);
                        y = (-xn);
                        break;
                    case 8:
                        x = r * Math.Sin(theta + r);
                        y = r * Math.Cos(theta - r);
                        break;
                    // x = theta / pi stays within (-0.5, 0.5) because of the atan range.
                    case 9:
                        x = theta/Math.PI;
                        y = r - 1;
                        break;
                    case 10:
                        x = Math.Sin(theta)*Math.Cos(r);
                        y = Math.Cos(theta) * Math.Sin(r);
                        break;
                    case 11:
                        x = Math.Cos(xn*2*Math.PI);
                        y = Math.Sin(yn*2*Math.PI);
                        break;

                }




                // Maps [-1, 1) onto [0, width): with width 800, x = 0 gives 400 and x = -1 gives
                // 0, while x = 1 already falls outside.
                flameX = (int)(((x+1)/2D*width));
                flameY = (int)(((y+1)/2D*height));

                if (flameX>=0 && flameX<width && flameY>=0 && flameY<height)
                {
                    functionIntensity[function*(width*height) + (flameX + (flameY*width))]++;
                }

                MemSetPixel(flameX, flameY,(int)( fcR*255D),(int)(fcG*255D),(int)(fcB*255D));
            }


        }

        /// <summary>
        /// Counts a hit for in-range pixels and otherwise increments outside; the r, g and b
        /// arguments are not read.
        /// </summary>
        private void MemSetPixel(int x, int y, int r, int g, int b)
        {
            int idx = y * width + x;

            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                intensityMem[idx]++;

                return;
            }
            outside++;
        }

        /// <summary>
        /// Recomputes alpha from intensityMem with the same log scaling as the constructor, 255 *
        /// log10(hits) / log10(maxHits).
        /// </summary>
        public void AdjustAlpha()
        {
            int maxI = 0;
            double scale;
            for (int i = 0; i < width * height; i++)
            {
                if (maxI < intensityMem[i])
                {
                    maxI = intensityMem[i];
                }
            }
            scale = 255D / Math.Log10(maxI);
            for (int i = 0; i < width * height; i++)
            {
                bitMem[i * 4 + 3] = (byte)(intensityMem[i] > 0 ? scale * Math.Log10(intensityMem[i]) : 0);
            }


        }

        /// <summary>
        /// Stretches each of bytes 0 to 2 separately so it peaks at 255; alpha is left alone.
        /// </summary>
        public void VibriantColors()
        {
            byte maxR = 0;
            byte maxG = 0;
            byte maxB = 0;
            for (int i = 0; i < bitMem.Length; i += 4)
            {
                if (maxR < bitMem[i])
                {
                    maxR = bitMem[i];
                }
                if (maxG < bitMem[i + 1])
                {
                    maxG = bitMem[i + 1];
                }
                if (maxB < bitMem[i + 2])
                {
                    maxB = bitMem[i + 2];
                }
            }

            double scaleR = 255f / maxR;
            double scaleG = 255f / maxG;
            double scaleB = 255f / maxB;

            for (int i = 0; i < bitMem.Length; i += 4)
            {
                bitMem[i] = (byte)(scaleR * bitMem[i]);
                bitMem[i + 1] = (byte)(scaleG * bitMem[i + 1]);
                bitMem[i + 2] = (byte)(scaleB * bitMem[i + 2]);
            }
        }

        /// <summary>
        /// Ten in-place passes that blend each interior byte with its four neighbours, each four
        /// bytes away, so channels never mix. The first and last columns and rows are left out.
        /// </summary>
        public void Blur()
        {
            for (int j = 0; j < 10; j++)
                for (int y = 1; y < height - 1; y++)
            {
                for (int x = 4; x < (width - 1) * 4; x++)
                {
                    bitMem[y * width * 4 + x] = (byte)(bitMem[y * width * 4 + x] * 0.6 + bitMem[y * width * 4 + x + 4] * 0.4);
                    bitMem[y * width * 4 + x] = (byte)(bitMem[y * width * 4 + x] * 0.6 + bitMem[y * width * 4 + x - 4] * 0.4);
                    bitMem[y * width * 4 + x] = (byte)(bitMem[y * width * 4 + x] * 0.6 + bitMem[(y + 1) * width * 4 + x] * 0.4);
                    bitMem[y * width * 4 + x] = (byte)(bitMem[y * width * 4 + x] * 0.6 + bitMem[(y - 1) * width * 4 + x] * 0.4);
                }
            }
        }

        /// <summary>
        /// Applies the power 1/p to bytes 0 to 2 taken as fractions of 255; with p = 2.2, 64
        /// becomes about 136.
        /// </summary>
        public void Gamma(double p)
        {
            p = 1 / p;
            double corrected = 0;
            for (int i = 0; i < bitMem.Length; i += 4)
            {
                corrected = Math.Pow(bitMem[i] / 255D, p);
                if (corrected <= 1)
                {
                    bitMem[i] = (byte)(corrected * 255f);
                }

                corrected = Math.Pow(bitMem[i + 1] / 255D, p);
                if (corrected <= 1)
                {
                    bitMem[i + 1] = (byte)(corrected * 255f);
                }

                corrected = Math.Pow(bitMem[i + 2] / 255D, p);
                if (corrected <= 1)
                {
                    bitMem[i + 2] = (byte)(corrected * 255f);
                }

            }
        }

        /// <summary>
        /// Writes bitMem to a new bitmap and saves it as preName + "raw.png", the same file name
        /// that saveFlame("raw") produces.
        /// </summary>
        private void PixDirect(long pixels)
        {


            ThePic = new Bitmap(width, height);

            PixelFormat pxf = PixelFormat.Format32bppArgb;

            Rectangle rect = new Rectangle(0, 0, ThePic.Width, ThePic.Height);

            System.Drawing.Imaging.BitmapData bmpData = ThePic.LockBits(rect, ImageLockMode.ReadWrite, pxf);
            IntPtr ptr = bmpData.Scan0;

            int bytes = bmpData.Stride * ThePic.Height;

            System.Runtime.InteropServices.Marshal.Copy(bitMem, 0, ptr, bytes);

            ThePic.UnlockBits(bmpData);

            ThePic.Save(preName + "raw.png", ImageFormat.Png);


        }


    }
}
