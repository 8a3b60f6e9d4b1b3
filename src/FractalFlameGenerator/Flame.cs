/*
 * Renders a fractal flame with the chaos game. GenerateFlame turns the variations' weights into a
 * cumulative table and moves one point by a randomly chosen variation function on each step. For
 * each plotted step it counts a hit in intensityMem and blends that variation's colour into rMem,
 * gMem and bMem, and at the end it copies those colour planes into bitmapMem, four bytes per pixel
 * in B, G, R, A order. Gamma, VibriantColors, LevelEqualization and DensityBlur rework these
 * buffers in place. SaveFlame then sets alpha from the log of the hit counts and writes bitmapMem
 * into a bitmap and a PNG, while Clear resets all buffers between renders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace FractalfFlameGenerator
{
    class Flame
    {
        private int _width;
        private int _height;
        /// <summary>
        /// Variations in selection order; the public setters and GenerateFlame index this list by
        /// position.
        /// </summary>
        private List<Variation> Var=Variations.GetVariations();
        /// <summary>
        /// Filled by normalizeProbabilities: entry i is the chance that one draw picks a variation
        /// with index i or lower.
        /// </summary>
        private double[] _cumulativeProbabilities;

        private Bitmap bm;
        private int[] intensityMem;
        private int maxIntensity;
        private int minIntensity;
        private double maxLogIntensity;
        private double MinLogIntensity;
        /// <summary>
        /// Output pixels as B, G, R, A bytes, the in-memory order of Format32bppArgb, so
        /// PixMem2Bitmap can copy it unchanged into bm.
        /// </summary>
        private Byte[] bitmapMem;
        private int[] rMem;
        private int maxR;
        private double maxLogR;

        private int[] gMem;
        private int maxG;
        private double maxLogG;


        private int[] bMem;
        private int maxB;
        private double maxLogB;

        private int[] colorSums;

        private Random rnd;

        public Flame(int width,int height)
        {
            _width = width;
            _height = height;

            intensityMem = new int[_width * _height];

            bitmapMem = new byte[_width * _height * 4];

            bm = new Bitmap(_width, _height);

            rMem = new int[_width * _height];

            gMem = new int[_width * _height];

            bMem = new int[_width * _height];

            colorSums = new int[_width * _height];
            rnd = new Random();
        }

        public void SetVariationParameterSet(int i, ParameterSet ps)
        {
            Var[i].ps = ps;
        }

        public ParameterSet GetVariationParameterSet(int i)
        {
            return Var[i].ps;
        }

        /// <summary>
        /// Blends the colour in as 10% new plus 90% old and counts a hit, so recent hits weigh
        /// most: starting from 0, two hits with r = 200 give 20 and then 38. idx is only used once
        /// the bounds test passes.
        /// </summary>
        private void MemSetPixel(int x,int y,int r,int g,int b)
        {
            int idx = y * _width + x;

            if (x>=0 && x<_width && y>=0 && y<_height)
            {
                rMem[idx] = (byte)(r * 0.1 + rMem[idx] * 0.9);
                gMem[idx] = (byte)(g * 0.1 + gMem[idx] * 0.9);
                bMem[idx] = (byte)(b * 0.1 + bMem[idx] * 0.9);

                intensityMem[idx]++;

            }
        }

        /// <summary>
        /// Finds the largest hit count and colour values and the smallest hit count, then forms
        /// factors 255 / log10(max) so that factor * log10(v) maps v onto 0..255; a maximum of 1000
        /// gives a factor of 85. minIntensity is not reset here and relies on Clear having set it
        /// to Int32.MaxValue.
        /// </summary>
        private void GetValues()
        {
            maxIntensity = 0;
            maxR = 0;
            maxG = 0;
            maxB = 0;

            for (int i=0;i< _width * _height;i++)
            {
                if (maxIntensity<intensityMem[i])
                {
                    maxIntensity = intensityMem[i];
                }
                if (minIntensity > intensityMem[i])
                {
                    minIntensity = intensityMem[i];
                }
                if (maxR<rMem[i])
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
            }

            maxLogIntensity = 255 / Math.Log10(maxIntensity);
            if (minIntensity>1)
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
        /// Dumps the hit counts as comma-separated text, 50 per line regardless of image width:
        /// indices 49, 99 and so on end a line instead of taking a comma.
        /// </summary>
        public void SaveIntensityMap(string s)
        {
            StreamWriter sw = new StreamWriter(s);

            for (int i = 0; i < intensityMem.Length; i++)
            {
                if (i % 50 != 49)
                {
                    sw.Write(intensityMem[i].ToString() + ",");
                }
                else
                {
                    sw.Write(intensityMem[i].ToString());
                    sw.WriteLine();
                }
            }

            sw.Flush();
            sw.Close();


        }

        /// <summary>
        /// Maps a flame x to a pixel column, with the origin at the image centre and one unit
        /// spanning a fifth of the width: with _width 800, d = 0 gives 400, d = 1 gives 560 and d =
        /// -2.5 gives 0. yd2ibm does the same with _height.
        /// </summary>
        public int xd2ibm(double d)
        {
            return (int)(_width / 2D + (d * _width / 5));
        }

        public int yd2ibm(double d)
        {
            return (int)(_height / 2D + (d * _height / 5));
        }

        /// <summary>
        /// Stretches each of the four byte positions independently so that its minimum becomes 0
        /// and its maximum 255: a position spanning 10 to 60 scales by 5.1, so 35 becomes 127. The
        /// R, G, B labels follow byte order 0, 1, 2, and byte 0 holds the value copied from bMem.
        /// </summary>
        public void LevelEqualization()
        {
            double maxA = 0;
            double minA = Double.MaxValue;
            double maxR = 0;
            double minR = Double.MaxValue;
            double maxG = 0;
            double minG = Double.MaxValue;
            double maxB = 0;
            double minB = Double.MaxValue;

            for (int i=0;i<_width * _height;i++)
            {
                if (maxA < bitmapMem[i * 4 + 3])
                {
                    maxA = bitmapMem[i * 4 + 3];
                }
                if (minA > bitmapMem[i * 4 + 3])
                {
                    minA = bitmapMem[i * 4 + 3];
                }

                if (maxR < bitmapMem[i * 4])
                {
                    maxR = bitmapMem[i * 4];
                }
                if (minR > bitmapMem[i * 4])
                {
                    minR = bitmapMem[i * 4];
                }

                if (maxG < bitmapMem[i * 4 + 1])
                {
                    maxG = bitmapMem[i * 4 + 1];
                }
                if (minG > bitmapMem[i * 4 + 1])
                {
                    minG = bitmapMem[i * 4 + 1];
                }

                if (maxB < bitmapMem[i * 4 + 2])
                {
                    maxB = bitmapMem[i * 4 + 2];
                }
                if (minB > bitmapMem[i * 4 + 2])
                {
                    minB = bitmapMem[i * 4 + 2];
                }
            }

            for (int i=0;i<_width * _height;i++)
            {
                bitmapMem[i * 4] = (byte)((bitmapMem[i * 4] - minR) * (255D / (maxR-minR)));
                bitmapMem[i * 4 + 1] = (byte)((bitmapMem[i * 4 + 1]-minG) * (255D / (maxG-minG)));
                bitmapMem[i * 4 + 2] = (byte)((bitmapMem[i * 4 + 2]-minB) * (255D / (maxB-minB)));
                bitmapMem[i * 4 + 3] = (byte)((bitmapMem[i * 4 + 3]-minA) * (255D / (maxA-minA)));
            }

            

        }



        /// <summary>
        /// Divides each weight by the total, then takes running sums: weights 1 and 3 become 0.25
        /// and 0.75, then 0.25 and 1.0. The weights therefore need not add up to 1.
        /// </summary>
        private void normalizeProbabilities()
        {
            double sum = 0;
            for (int i = 0; i < Var.Count; i++)
            {
                sum += Var[i].probability;
            }

            _cumulativeProbabilities = new double[Var.Count];
            for (int i = 0; i < Var.Count; i++)
            {
                _cumulativeProbabilities[i] = Var[i].probability / sum;
            }

            for (int i = 1; i < Var.Count; i++)
            {
                _cumulativeProbabilities[i] += _cumulativeProbabilities[i-1];
            }


        }

        /// <summary>
        /// Hits and colours pile onto whatever the buffers already hold, since nothing here zeroes
        /// them; call Clear first for a fresh image.
        /// </summary>
        public void GenerateFlame(long points)
        {
            normalizeProbabilities();

            dPoint dp = new dPoint((rnd.NextDouble()*2)-1, (rnd.NextDouble() * 2) -1);

            int function;
            int flameX;
            int flameY;
            for (long i=0;i<points;i++)
            {
                double f = rnd.NextDouble();

                function = 0;
                // Picks the first index whose running total reaches f: with totals 0.25 and 1.0, f
                // = 0.2 selects variation 0 and f = 0.4 selects variation 1.
                while (_cumulativeProbabilities[function] <	f)
                {
                    function++;
                }
                

                Variations.setVariables(dp);

                dp = Var[function].VFunction(dp, Var[function].ps);

                // The first 21 steps (i from 0 to 20) are not plotted, so the random start and its
                // first images leave no marks.
                if (i>20)
                {
                    flameX = xd2ibm(dp.x);
                    flameY = yd2ibm(dp.y);
                    // The test uses > 0, so column 0 and row 0 never get hits.
                    if (flameX>0 && flameX<_width && flameY>0 && flameY<_height)
                    {
                        MemSetPixel(flameX, flameY, Var[function].red, Var[function].green, Var[function].blue);
                    }
                }


            }

            GetValues();

            // The blue, green and red planes go to bytes 0, 1 and 2; the alpha byte is left for
            // AdjustAlpha.
            for (int i =0; i<_width*_height; i++)
            {
                bitmapMem[i * 4] = (byte)bMem[i];
                bitmapMem[i * 4 + 1] = (byte)gMem[i];
                bitmapMem[i * 4 + 2] = (byte)rMem[i];
            }
        }

        public void SetVariationColor(int i,int r,int g,int b)
        {
            Var[i].red = r;
            Var[i].green = g;
            Var[i].blue = b;
        }

        /// <summary>
        /// Raw weight; after normalization only its ratio to the other weights matters.
        /// </summary>
        public void SetProbabilities(int i, double p)
        {
            Var[i].probability = p;
        }

        public double GetProbabilities(int i)
        {
            return Var[i].probability;
        }


        public void SaveFlame(string s)
        {
            if (bm != null)
            {
                PixMem2Bitmap();
                bm.Save(s, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Alpha becomes 255 * ln(hits) / ln(maxHits), a log scale that makes the busiest pixel
        /// opaque: with a maximum of 1000, 10 hits give 85 and 100 give 170, while 0 or 1 hit gives
        /// 0.
        /// </summary>
        public void AdjustAlpha()
        {
            int maxI = 0;
            double logI;
            for (int i=0;i<_width * _height;i++)
            {
                if (maxI<intensityMem[i])
                {
                    maxI = intensityMem[i];
                }
            }
            logI = 255D / Math.Log(maxI);
            for (int i=0;i<_width*_height;i++)
            {
                bitmapMem[i * 4 + 3] = (byte)(intensityMem[i] > 0 ? logI * Math.Log(intensityMem[i]) : 0);
            }


        }


        /// <summary>
        /// Scales bytes 0 to 2 separately so each one's brightest value becomes 255: a maximum of
        /// 100 gives a factor of 2.55 and turns 40 into 102.
        /// </summary>
        public void VibriantColors()
        {
            byte maxR=0;
            byte maxG=0;
            byte maxB=0;
            for (int i=0;i<bitmapMem.Length;i+=4)
            {
                if (maxR<bitmapMem[i])
                {
                    maxR = bitmapMem[i];
                }
                if (maxG<bitmapMem[i+1])
                {
                    maxG = bitmapMem[i+1];
                }
                if (maxB<bitmapMem[i+2])
                {
                    maxB = bitmapMem[i+2];
                }
            }

            double scaleR = 255f / maxR;
            double scaleG = 255f / maxG;
            double scaleB = 255f / maxB;

            for (int i=0;i<bitmapMem.Length;i+=4)
            {
                bitmapMem[i] = (byte)(scaleR * bitmapMem[i]);
                bitmapMem[i+1] = (byte)(scaleG * bitmapMem[i+1]);
                bitmapMem[i+2] = (byte)(scaleB * bitmapMem[i+2]);
            }
        }

        /// <summary>
        /// Ten in-place passes over the interior rows. Each byte is blended with its right, left,
        /// lower and upper neighbour in turn at 0.6 own to 0.4 neighbour, which leaves 0.6^4, about
        /// 0.13, of its value per pass. Neighbours lie four bytes away, so each channel, alpha
        /// included, mixes only with itself.
        /// </summary>
        private void Blur()
        {
            for (int j=0;j<10;j++)
            for (int y=1;y<_height-1;y++)
            {
                for (int x=4;x<(_width-1)*4;x++)
                {
                    bitmapMem[y * _width * 4 + x] = (byte)(bitmapMem[y * _width * 4 + x] * 0.6 + bitmapMem[y * _width * 4 + x + 4] * 0.4);
                    bitmapMem[y * _width * 4 + x] = (byte)(bitmapMem[y * _width * 4 + x] * 0.6 + bitmapMem[y * _width * 4 + x - 4] * 0.4);
                    bitmapMem[y * _width * 4 + x] = (byte)(bitmapMem[y * _width * 4 + x] * 0.6 + bitmapMem[(y+1) * _width * 4 + x] * 0.4);
                    bitmapMem[y * _width * 4 + x] = (byte)(bitmapMem[y * _width * 4 + x] * 0.6 + bitmapMem[(y-1) * _width * 4 + x] * 0.4);
                }
            }
        }

        /// <summary>
        /// Raises bytes 0 to 2, taken as fractions of 255, to the power 1/p, so mid tones brighten
        /// for p &gt; 1: with p = 1.2, 128 becomes about 143. Alpha is kept.
        /// </summary>
        public void Gamma(double p)
        {
            p = 1 / p;
            double corrected=0;
            for (int i=0;i<bitmapMem.Length;i+=4)
            {
                corrected = Math.Pow(bitmapMem[i] / 255D, p);
                if (corrected <=1)
                {   
                    bitmapMem[i] = (byte)(corrected*255f);
                }

                corrected = Math.Pow(bitmapMem[i+1] / 255D, p);
                if (corrected <= 1)
                {   
                    bitmapMem[i+1] = (byte)(corrected*255f);
                }

                corrected = Math.Pow(bitmapMem[i+2] / 255D, p);
                if (corrected <= 1)
                {   
                    bitmapMem[i+2] = (byte)(corrected*255f);
                }

            }
        }
 
        /// <summary>
        /// Alpha is rebuilt from the hit counts on every save. With 4-byte pixels the rows carry no
        /// padding, so Stride * Height equals bitmapMem.Length and one copy fills the locked
        /// bitmap.
        /// </summary>
        private void PixMem2Bitmap()
        {
            

            AdjustAlpha();
            

            PixelFormat pxf = PixelFormat.Format32bppArgb;

            Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);

            System.Drawing.Imaging.BitmapData bmpData = bm.LockBits(rect, ImageLockMode.ReadWrite, pxf);
            IntPtr ptr = bmpData.Scan0;

            int bytes = bmpData.Stride * bm.Height;

            System.Runtime.InteropServices.Marshal.Copy(bitmapMem, 0, ptr, bytes);

            bm.UnlockBits(bmpData);
        }



        /// <summary>
        /// Density-aware smoothing. It reads alpha from bitmapMem, so AdjustAlpha must have run
        /// first, and it writes into rMem, gMem, bMem and intensityMem rather than bitmapMem.
        /// </summary>
        internal void DensityBlur()
        {
            double[,] kern=null;

            double[] intensities = new double[_width * _height];

            // The density of a pixel is the alpha summed over its 7 x 7 neighbourhood, clipped at
            // the image edges, so it lies between 0 and 49 * 255.
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    for (int kernPosX = -3; kernPosX <= 3; kernPosX++)
                    {
                        for (int kernPosY = -3; kernPosY <= 3; kernPosY++)
                        {
                            int iy = y + kernPosY;
                            int ix = x + kernPosX;
                            int index = (iy * _width) + ix;
                            bool isInside = ix >= 0 && ix < _width && iy >= 0 && iy < _height;
                            if (isInside)
                            {
                                intensities[y * _width + x] += bitmapMem[index * 4 + 3];
                            }
                            
                        }
                    }                

                }
            }
            


            double minIntensity = Double.MaxValue, maxIntensity = Double.MinValue;
            for (int i=0;i<_width * _height;i++)
            {
                if (intensities[i]<minIntensity)
                {
                    minIntensity = intensities[i];
                }
                if (intensities[i]>maxIntensity)
                {
                    maxIntensity = intensities[i];
                }
            }

            // Rescales the densities to 0..1: with a minimum of 0 and a maximum of 12495, a
            // density of 6247.5 becomes 0.5.
            for (int i=0;i<_width * _height;i++)
            {
                intensities[i] = (intensities[i] - minIntensity) * (1D / (maxIntensity - minIntensity));
            }


            double[] newR = new double[_width * _height];
            double[] newG = new double[_width * _height];
            double[] newB = new double[_width * _height];
            double[] newA = new double[_width * _height];

            // Each pixel gets a kernel sized by its own density. Each neighbour's value is
            // weighted by both the kernel entry and that neighbour's density, so sparse neighbours
            // add little.
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    kern = CalcKern(intensities[y * _width + x]);
                    for (int kernPosX = -3; kernPosX <= 3; kernPosX++)
                    {
                        for (int kernPosY = -3; kernPosY <= 3; kernPosY++)
                        {
                            int ix = x + kernPosX;
                            int iy = y + kernPosY;
                            int index = (iy * _width) + ix;
                            bool isInside = ix >= 0 && ix < _width && iy >= 0 && iy < _height;
                            if (isInside)
                            {
                                newR[y * _width + x] += rMem[index] * kern[kernPosX + 3, kernPosY + 3] * intensities[index];
                                newG[y * _width + x] += gMem[index] * kern[kernPosX + 3, kernPosY + 3] * intensities[index];
                                newB[y * _width + x] += bMem[index] * kern[kernPosX + 3, kernPosY + 3] * intensities[index];
                                newA[y * _width + x] += bitmapMem[index * 4 + 3] * kern[kernPosX + 3, kernPosY + 3]* intensities[index];
                            }

                        }
                    }
                }
            }

            for (int y=0;y<_width *_height;y++)
            {
                rMem[y] = (byte)(newR[y]);
                gMem[y] = (byte)(newG[y]);
                bMem[y] = (byte)(newB[y]);
                intensityMem[y] =(int)(newA[y]);
            }


        }

        /// <summary>
        /// Builds a 7 x 7 Gaussian indexed [x, y] around [3, 3], with spread s = 0.84089642 - p / 2
        /// * 1.04089642. p = 0 gives s ≈ 0.841 and p = 1 gives s ≈ 0.320, so denser pixels get a
        /// tighter kernel.
        /// </summary>
        private double[,] CalcKern(double p)
        {
            double fwhm = p/2*1.04089642;
            double s = 0.84089642-fwhm;



            double[,] kern = new double[7, 7];
            for (int kernPosY = 0; kernPosY < 7; kernPosY++)
            {
                for (int kernPosX = 0; kernPosX < 7; kernPosX++)
                {
                    double dfx = kernPosX - 3;
                    double dfy = kernPosY - 3;                    
                    kern[kernPosX, kernPosY] = (1 / (2*Math.PI*s*s)) * Math.Pow(Math.E, -((dfx*dfx+dfy*dfy) / (2 * s*s)));
                }
            }

            // Dividing by the sum makes the weights add up to 1 and cancels the 1 / (2 pi s^2)
            // factor.
            double sum = 0;
            for (int row = 0; row < 7; row++)
            {
                for (int col = 0; col < 7; col++)
                {
                    sum += kern[col, row];
                }
            }
            for (int row = 0; row < 7; row++)
            {
                for (int col = 0; col < 7; col++)
                {
                    kern[col, row] /= sum;

                }
            }
            return kern;
        }

        /// <summary>
        /// Zeroes every buffer and sets each minimum tracker to its type's largest value, so the
        /// first real value replaces it.
        /// </summary>
        internal void Clear()
        {
            for (int i=0;i<_width * _height;i++)
            {
                bitmapMem[i * 4] = 0;
                bitmapMem[i * 4 + 1] = 0;
                bitmapMem[i * 4 + 2] = 0;
                bitmapMem[i * 4 + 3] = 0;
                intensityMem[i] = 0;

                rMem[i] = 0;
                gMem[i] = 0;
                bMem[i] = 0;

                colorSums[i] = 0;
            }

            maxLogIntensity = 0;
            MinLogIntensity = Double.MaxValue;
            maxIntensity = 0;
            minIntensity = Int32.MaxValue;

            maxR = 0;
            maxLogR = 0;
            maxG = 0;
            maxLogG = 0;
            maxB = 0;
            maxLogB = 0;
            
        }
    }
}
