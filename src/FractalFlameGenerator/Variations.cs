/*
 * Supplies a table of 51 point transforms, V0 through V50, each wrapped in a Variation and
 * returned by GetVariations in index order. Every transform takes a dPoint and a ParameterSet and
 * returns a new dPoint. Many of them also read static fields filled by setVariables: r, r2, theta
 * and phi from the point, and omega, lambda, psi1 and psi2 from fresh random draws. The caller
 * must call setVariables with the same point just before a transform, or those fields still hold
 * the previous point's values. V35, V36 and V37 also draw extra numbers from rnd themselves.
 */
using System;
using System.Collections.Generic;

namespace FractalfFlameGenerator
{
    class Variations
    {
        /// <summary>
        /// One generator shared by setVariables and by V35, V36 and V37, which take extra draws
        /// beyond psi1 and psi2.
        /// </summary>
        static Random rnd = new Random();
        /// <summary>
        /// Set on each setVariables call to 0 or π with even odds; V13 adds it to the half angle,
        /// which selects one of two opposite results.
        /// </summary>
        static double omega = 0;
        /// <summary>
        /// Set on each setVariables call to -1 or 1; only V33 reads it, multiplying phi by it.
        /// </summary>
        static double lambda = 0;
        /// <summary>
        /// Uniform in [0, 1) from NextDouble and redrawn on each setVariables call; V49 and V50
        /// compare it against thresholds to pick a branch.
        /// </summary>
        static double psi1 = 0;
        static double psi2 = 0;
        /// <summary>
        /// Distance of the last point passed to setVariables from the origin; r2 holds its square.
        /// </summary>
        static double r = 0;
        static double r2 = 0;
        static double theta = 0;
        static double phi = 0;

        /// <summary>
        /// Builds a new list on each call with a fresh Variation per transform. Entries are added
        /// from V0 through V50, so an entry's index equals the number in its method's name; index 5
        /// holds V5. Every entry gets usedVariables 0.
        /// </summary>
        public static List<Variation> GetVariations()
        {
            List<Variation> variations = new List<Variation>();

            Variation v = new Variation();
            v.VFunction = new Variation.V(V0);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V1);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V2);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V3);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V4);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V5);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V6);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V7);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V8);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V9);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V10);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V11);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V12);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V13);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V14);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V15);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V16);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V17);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V18);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V19);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V20);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V21);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V22);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V23);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V24);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V25);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V26);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V27);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V28);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V29);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V30);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V31);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V32);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V33);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V34);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V35);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V36);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V37);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V38);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V39);
            v.usedVariables = 0;
            variations.Add(v);
            
            v = new Variation();
            v.VFunction = new Variation.V(V40);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V41);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V42);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V43);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V44);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V45);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V46);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V47);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V48);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V49);
            v.usedVariables = 0;
            variations.Add(v);

            v = new Variation();
            v.VFunction = new Variation.V(V50);
            v.usedVariables = 0;
            variations.Add(v);

            return variations;
        }

        /// <summary>
        /// Refreshes all shared fields from dp and new random draws. It has to run on a point
        /// before any transform is applied to that point, because the transforms take r, theta,
        /// phi, omega, lambda, psi1 and psi2 from here rather than from their arguments.
        /// </summary>
        public static void setVariables(dPoint dp)
        {
            omega = rnd.NextDouble() < 0.5 ? 0 : Math.PI;
            lambda = rnd.NextDouble() < 0.5 ? -1 : 1;
            psi1 = rnd.NextDouble();
            psi2 = rnd.NextDouble();
            r = Math.Sqrt(dp.x * dp.x + dp.y * dp.y);
            r2 = r * r;
            // Math.Atan returns values within [-π/2, π/2], so theta and phi stay in that range.
            // For (0, 1), theta is Atan(0) = 0 and phi is Atan(1/0) = Atan(+∞) = π/2. At the
            // origin both divisions are 0/0, so both fields become NaN.
            theta = Math.Atan(dp.x / dp.y);
            phi = Math.Atan(dp.y / dp.x);
        }

        /// <summary>
        /// The output has the same coordinates as dp.
        /// </summary>
        static dPoint V0(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x, y = dp.y };
        }

        /// <summary>
        /// Takes the sine of each coordinate on its own.
        /// </summary>
        static dPoint V1(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sin(dp.x), y = Math.Sin(dp.y) };
        }

        /// <summary>
        /// Scales both coordinates by 1/r²; (3, 4) has r = 5 and maps to (0.12, 0.16).
        /// </summary>
        static dPoint V2(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x * (1 / (r * r)), y = dp.y * (1 / (r * r)) };
        }

        /// <summary>
        /// Mixes the coordinates with the sine and cosine of r2, so the angle used grows with the
        /// squared distance.
        /// </summary>
        static dPoint V3(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x * Math.Sin(r2) - dp.y * Math.Cos(r2), y = dp.x * Math.Cos(r2) + dp.y * Math.Sin(r2) };
        }

        /// <summary>
        /// Maps (x, y) to ((x − y)(x + y)/r, 2xy/r); (3, 4) with r = 5 gives (−1.4, 4.8).
        /// </summary>
        static dPoint V4(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = 1 / r * (dp.x - dp.y) * (dp.x + dp.y), y = 1 / r * 2 * dp.x * dp.y };
        }

        /// <summary>
        /// Because theta lies in [-π/2, π/2], x lands in [-0.5, 0.5]; y is the distance minus one.
        /// </summary>
        static dPoint V5(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = theta / Math.PI, y = r - 1 };
        }

        /// <summary>
        /// Adds r to theta for the sine and subtracts it for the cosine, then scales both by r.
        /// </summary>
        static dPoint V6(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = r * Math.Sin(theta + r), y = r * Math.Cos(theta - r) };
        }

        static dPoint V7(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = r * Math.Sin(theta * r), y = -r * Math.Cos(theta * r) };
        }

        /// <summary>
        /// Both coordinates share the factor theta/π and the angle π·r.
        /// </summary>
        static dPoint V8(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = theta / Math.PI * Math.Sin(Math.PI * r), y = theta / Math.PI * Math.Cos(Math.PI * r) };
        }

        static dPoint V9(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = 1 / r * (Math.Cos(theta) + Math.Sin(r)), y = 1 / r * (Math.Sin(theta) - Math.Cos(r)) };
        }

        static dPoint V10(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sin(theta) / r, y = r * Math.Cos(theta) };
        }

        static dPoint V11(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sin(theta) * Math.Cos(r), y = Math.Cos(theta) * Math.Sin(r) };
        }

        /// <summary>
        /// Cubes sin(theta + r) and cos(theta − r), scales each by r, and returns their sum and
        /// difference.
        /// </summary>
        static dPoint V12(dPoint dp, ParameterSet ps)
        {
            double sinr = Math.Sin(theta + r);
            double cosr = Math.Cos(theta - r);
            double sinrr = sinr * sinr * sinr * r;
            double cosrr = cosr * cosr * cosr * r;
            return new dPoint() { x = sinrr + cosrr, y = sinrr - cosrr };
        }

        /// <summary>
        /// Uses the square root of r and half of theta. With r = 4 and theta = 0, omega = 0 gives
        /// (2, 0), and omega = π gives about (−2, 0).
        /// </summary>
        static dPoint V13(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sqrt(r) * Math.Cos(theta / 2 + omega), y = Math.Sqrt(r) * Math.Sin(theta / 2 + omega) };
        }

        /// <summary>
        /// The four sign tests cover every pair of non-NaN coordinates exactly once. A negative x
        /// is doubled and a negative y is halved, so (−1, −2) becomes (−2, −1).
        /// </summary>
        static dPoint V14(dPoint dp, ParameterSet ps)
        {
            dPoint dp_ = new dPoint();
            if (dp.x >= 0 && dp.y >= 0)
            {
                dp_.x = dp.x;
                dp_.y = dp.y;
            }

            if (dp.x < 0 && dp.y >= 0)
            {
                dp_.x = 2 * dp.x;
                dp_.y = dp.y;
            }

            if (dp.x >= 0 && dp.y < 0)
            {
                dp_.x = dp.x;
                dp_.y = dp.y / 2;
            }

            if (dp.x < 0 && dp.y < 0)
            {
                dp_.x = 2 * dp.x;
                dp_.y = dp.y / 2;
            }
            return dp_;
        }

        /// <summary>
        /// Shifts each coordinate by a sine of the other coordinate; ps.c and ps.f appear squared
        /// in the divisors.
        /// </summary>
        static dPoint V15(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x + ps.b * Math.Sin(dp.y / (ps.c * ps.c)), y = dp.y + ps.e * Math.Sin(dp.x / (ps.f * ps.f)) };
        }

        /// <summary>
        /// Scales by 2/(r + 1) and swaps the axes. At r = 1 the factor is 1, so (x, y) simply
        /// becomes (y, x).
        /// </summary>
        static dPoint V16(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = 2 / (r + 1) * dp.y, y = 2 / (r + 1) * dp.x };
        }

        /// <summary>
        /// Shifts each coordinate by sin(tan(3 × the other coordinate)), weighted by ps.c or ps.f.
        /// </summary>
        static dPoint V17(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x + ps.c * Math.Sin(Math.Tan(3 * dp.y)), y = dp.y + ps.f * Math.Sin(Math.Tan(3 * dp.x)) };
        }

        /// <summary>
        /// Uses exp(x − 1) as the radius and π·y as the angle; (1, 0.5) maps to about (0, 1).
        /// </summary>
        static dPoint V18(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Exp(dp.x - 1) * Math.Cos(Math.PI * dp.y), y = Math.Exp(dp.x - 1) * Math.Sin(Math.PI * dp.y) };
        }

        /// <summary>
        /// Raises r to the power sin(theta) and places the result along direction theta.
        /// </summary>
        static dPoint V19(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Pow(r, Math.Sin(theta)) * Math.Cos(theta), y = Math.Pow(r, Math.Sin(theta)) * Math.Sin(theta) };
        }

        /// <summary>
        /// Combines the cosine and sine of π·x with the hyperbolic cosine and sine of y.
        /// </summary>
        static dPoint V20(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Cos(Math.PI * dp.x) * Math.Cosh(dp.y), y = -Math.Sin(Math.PI * dp.x) * Math.Sinh(dp.y) };
        }

        static dPoint V21(dPoint dp, ParameterSet ps)
        {
            // C# % on doubles keeps the sign of the dividend. With ps.c = 1 and r = 1.5, (2.5 % 2)
            // − 1 + 0 gives radius −0.5, which places the point on the opposite side of the origin
            // along theta.
            double radius = (r + ps.c * ps.c) % (2 * ps.c * ps.c) - ps.c * ps.c + r * (1 - ps.c * ps.c);
            return new dPoint() { x = radius * Math.Cos(theta), y = radius * Math.Sin(theta) };
        }

        static dPoint V22(dPoint dp, ParameterSet ps)
        {
            double modulo = Math.PI * ps.c * ps.c;
            dPoint dp_ = new dPoint();
            // When theta + ps.f is negative, the remainder is negative too, so this test fails and
            // the else branch turns by +modulo/2.
            if ((theta + ps.f) % modulo > modulo / 2)
            {
                dp_.x = r * Math.Cos(theta - modulo / 2);
                dp_.y = r * Math.Sin(theta - modulo / 2);
            }
            else
            {
                dp_.x = r * Math.Cos(theta + modulo / 2);
                dp_.y = r * Math.Sin(theta + modulo / 2);
            }

            return dp_;
        }

        static dPoint V23(dPoint dp, ParameterSet ps)
        {
            // Math.Sin(...) + 1 runs from 0 to 2, so the factor on r moves between ps.b (sine −1)
            // and ps.a (sine 1).
            double radius = r * (ps.b + (ps.a - ps.b) / 2 * (Math.Sin(ps.c * theta) + 1));
            return new dPoint() { x = radius * Math.Cos(theta), y = radius * Math.Sin(theta) };
        }
        /// <summary>
        /// Depends only on the coordinates and four parameters, not on any shared field.
        /// </summary>
        static dPoint V24(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sin(ps.a * dp.y) - Math.Cos(ps.b * dp.x), y = Math.Sin(ps.c * dp.x) - Math.Cos(ps.d * dp.y) };
        }

        static dPoint V25(dPoint dp, ParameterSet ps)
        {
            double modulo = Math.PI * ps.a * ps.a;
            // Subtracts whole multiples of modulo, counted by Truncate; the branch then turns
            // theta by half of modulo one way or the other.
            double angle = theta + ps.b - modulo * Math.Truncate(2 * theta * ps.b / modulo);
            dPoint dp_ = new dPoint();
            if (angle > modulo / 2)
            {
                dp_.x = r * Math.Sin(theta - modulo / 2);
                dp_.y = r * Math.Cos(theta - modulo / 2);
            }
            else
            {
                dp_.x = r * Math.Sin(theta + modulo / 2);
                dp_.y = r * Math.Cos(theta + modulo / 2);
            }
            return dp_;
        }

        static dPoint V26(dPoint dp, ParameterSet ps)
        {
            double a = ps.a * ps.a;
            // Truncate replaces a remainder here. With ps.a = 1 and r = 1.5, 1.5 −
            // 2·Truncate(1.25) + 0 = −0.5.
            double radius = r - 2 * a * Math.Truncate((r + a) / (2 * a)) + r * (1 - a);
            return new dPoint() { x = radius * Math.Sin(theta), y = radius * Math.Cos(theta) };
        }

        /// <summary>
        /// Uses the same factor as V16 but keeps the axes in place.
        /// </summary>
        static dPoint V27(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = 2 / (r + 1) * dp.x, y = 2 / (r + 1) * dp.y };
        }

        /// <summary>
        /// The factor 4/(r² + 4) is below 1 for any r &gt; 0; at r = 2 it is 0.5.
        /// </summary>
        static dPoint V28(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = 4 / (r * r + 4) * dp.x, y = 4 / (r * r + 4) * dp.y };
        }

        static dPoint V29(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = Math.Sin(dp.x), y = dp.y };
        }

        static dPoint V30(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = ps.b / (ps.b - dp.y * Math.Sin(ps.a)) * dp.x, y = ps.b / (ps.b - dp.y * Math.Sin(ps.a)) * (dp.y * Math.Cos(ps.a)) };
        }

        /// <summary>
        /// Scales each coordinate by psi1 and by the cosine or sine of the random angle 2π·psi2.
        /// </summary>
        static dPoint V31(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = psi1 * (dp.x * Math.Cos(2 * Math.PI * psi2)), y = psi1 * (dp.y * Math.Sin(2 * Math.PI * psi2)) };
        }

        static dPoint V32(dPoint dp, ParameterSet ps)
        {
            // root picks which of several angles to use. With ps.a = 3 and psi1 = 0.7,
            // Truncate(2.1) = 2, so angle = (phi + 4π)/3 and the radius is r^(ps.b/3).
            double root = Math.Truncate(Math.Abs(ps.a) * psi1);
            double angle = (phi + 2 * Math.PI * root) / ps.a;
            return new dPoint() { x = Math.Pow(r, ps.b / ps.a) * Math.Cos(angle), y = Math.Pow(r, ps.b / ps.a) * Math.Sin(angle) };
        }

        static dPoint V33(dPoint dp, ParameterSet ps)
        {
            double root = Math.Truncate(Math.Abs(ps.a) * psi1);
            // Same as V32, except that lambda flips the sign of phi half the time.
            double angle = (lambda * phi + 2 * Math.PI * root) / ps.a;
            return new dPoint() { x = Math.Pow(r, ps.b / ps.a) * Math.Cos(angle), y = Math.Pow(r, ps.b / ps.a) * Math.Sin(angle) };
        }

        /// <summary>
        /// Ignores dp and returns a point at distance psi1 &lt; 1 in a random direction, so it lies
        /// inside the unit disk.
        /// </summary>
        static dPoint V34(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = psi1 * Math.Cos(2 * Math.PI * psi2), y = psi1 * Math.Sin(2 * Math.PI * psi2) };
        }

        static dPoint V35(dPoint dp, ParameterSet ps)
        {
            // The sum of four uniform draws minus 2 lies in [−2, 2) and clusters around 0. It
            // serves as a signed radius along the angle 2π·psi1.
            double rr = rnd.NextDouble() + rnd.NextDouble() + rnd.NextDouble() + rnd.NextDouble() - 2;
            return new dPoint() { x = rr * Math.Cos(2 * Math.PI * psi1), y = rr * Math.Sin(2 * Math.PI * psi1) };
        }

        static dPoint V36(dPoint dp, ParameterSet ps)
        {
            double rr = rnd.NextDouble() + rnd.NextDouble() + rnd.NextDouble() + rnd.NextDouble() - 2;
            // angle is ps.a quarter turns. Its sine turns blur into a spin added to phi, and its
            // cosine turns blur into a zoom of the point.
            double angle = ps.a * (Math.PI / 2);
            double blur = ps.b * rr;
            double spin = phi + blur * Math.Sin(angle);
            double zoom = blur * Math.Cos(angle) - 1;
            // Divides by ps.b, the same value that scaled blur.
            return new dPoint() { x = 1 / ps.b * (r * Math.Cos(spin) + zoom * dp.x), y = 1 / ps.b * (r * Math.Sin(spin) + zoom * dp.y) };
        }

        static dPoint V37(dPoint dp, ParameterSet ps)
        {
            // Adding 0.5 before Truncate rounds a non-negative product to the nearest whole
            // number. t then steps by 2π/ps.a per unit of n, plus a random spread weighted by
            // ps.c.
            double n = Math.Truncate(rnd.NextDouble() * ps.a + 0.5);
            double t = ps.b + 2 * Math.PI / ps.a * (n + rnd.NextDouble() * ps.c);
            return new dPoint() { x = psi1 * Math.Cos(t), y = psi1 * Math.Sin(t) };
        }

        static dPoint V38(dPoint dp, ParameterSet ps)
        {
            double sideAngle = 2 * Math.PI / ps.b;

            // Reduces phi into [0, sideAngle) using Floor. With ps.b = 4, sideAngle = π/2; phi =
            // 0.2 stays 0.2, which is under π/4, so result becomes 0.2 − π/2.
            double angleInSide = phi - sideAngle * Math.Floor(phi / sideAngle);
            double result = 0;
            if (angleInSide > sideAngle/2)
                result = angleInSide;
            else
            {
                result = angleInSide - sideAngle;
            }
            // Both coordinates share one scale. It combines the secant of result with ps.c and
            // ps.d, then divides by r raised to ps.a.
            double s = (ps.c * (1 / Math.Cos(result) - 1) + ps.d) / Math.Pow(r, ps.a);
            return new dPoint() { x = s * dp.x, y = s * dp.y };
        }

        static dPoint V39(dPoint dp, ParameterSet ps)
        {
            // a and b are the real and imaginary parts of 1 + ps.a·z + ps.b·z² for z = x + iy. The
            // return divides z by that value, multiplying by its conjugate and dividing by a² +
            // b².
            double a = 1 + ps.a * dp.x + ps.b * (dp.x * dp.x - dp.y * dp.y);
            double b = ps.a * dp.y + 2 * ps.b * dp.x * dp.y;
            return new dPoint() { x = 1 / (a * a + b * b) * (dp.x * a + dp.y * b), y = 1 / (a * a + b * b) * (dp.y * a - dp.x * b) };
        }

        static dPoint V40(dPoint dp, ParameterSet ps)
        {
            // Mirrors each coordinate about the centre of the cell of width ps.a or ps.b that
            // contains it. With ps.a = 2, x = 0.5 lies in [0, 2], whose centre is 1, so it maps to
            // 1.5.
            return new dPoint() { x = (2 * Math.Floor(dp.x / ps.a) + 1) * ps.a - dp.x, y = (2 * Math.Floor(dp.y / ps.b) + 1) * ps.b - dp.y };
        }

        static dPoint V41(dPoint dp, ParameterSet ps)
        {
            // Ignores dp. y is the squared sine over the cosine of the same angle, which equals
            // the sine times the tangent.
            return new dPoint() { x = Math.Sin(psi1 * Math.PI * ps.a), y = Math.Sin(psi1 * Math.PI * ps.a) * Math.Sin(psi1 * Math.PI * ps.a) / Math.Cos(psi1 * Math.PI * ps.a) };
        }

        static dPoint V42(dPoint dp, ParameterSet ps)
        {
            // Divides the sine of x by the cosine of y and takes the tangent of y.
            return new dPoint() { x = Math.Sin(dp.x) / Math.Cos(dp.y), y = Math.Tan(dp.y) };
        }

        static dPoint V43(dPoint dp, ParameterSet ps)
        {
            // Ignores dp and returns a uniform point with both coordinates in [−0.5, 0.5).
            return new dPoint() { x = psi1 - 0.5, y = psi2 - 0.5 };
        }

        static dPoint V44(dPoint dp, ParameterSet ps)
        {
            // The scale combines the tangent of a random angle with 1/r².
            double scale = ps.a * Math.Tan(psi1 * Math.PI * ps.a) / (r * r);
            return new dPoint() { x = scale * Math.Cos(dp.x), y = scale * Math.Sin(dp.y) };

        }
        static dPoint V45(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x * (Math.Cos(psi1 * r * ps.a) + Math.Sin(psi1 * r * ps.a)), y = dp.x * (Math.Cos(psi1 * r * ps.a) - Math.Sin(psi1 * r * ps.a)) };
        }

        static dPoint V46(dPoint dp, ParameterSet ps)
        {
            return new dPoint() { x = dp.x, y = 1 / (ps.a * Math.Cos(ps.a * r)) };
        }

        static dPoint V47(dPoint dp, ParameterSet ps)
        {
            double factor = Math.Log10(Math.Sin(psi1 * r * ps.a) * Math.Sin(psi1 * r * ps.a)) + Math.Cos(psi1 * r * ps.a);
            return new dPoint() { x = dp.x * factor, y = dp.x * (factor - Math.PI * Math.Sin(psi1 * r * ps.a))};
        }


        static dPoint V48(dPoint dp, ParameterSet ps)
        {
            // The square root of the reciprocal square equals 1/|x² − y²|. For (2, 1) the scale is
            // 1/3, giving about (0.667, 0.333).
            double scale = Math.Sqrt(1 / Math.Pow(dp.x * dp.x - dp.y * dp.y, 2));
            return new dPoint() { x = scale * dp.x, y = scale * dp.y};     
        }

        static dPoint V49(dPoint dp, ParameterSet ps)
        {
            dPoint dp_ = new dPoint();
            // psi1 is in [0, 1), so Floor(psi1·3) is 0, 1 or 2, and exactly one branch runs, each
            // with chance 1/3. For psi1 = 0.5 the value is 1, giving (x/2, y/2 + 0.5).
            if (Math.Floor(psi1 * 3) == 0)
            {
                dp_.x = dp.x/2;
                dp_.y = dp.y/2;
            }

            if (Math.Floor(psi1 * 3) == 1)
            {
                dp_.x = dp.x/2;
                dp_.y = (dp.y + 1)/2;      
            }

            if (Math.Floor(psi1*3) == 2)
            {
                dp_.x = (dp.x + 1)/2;
                dp_.y = dp.y/2; 
            }

            return dp_;

        }

        static dPoint V50(dPoint dp, ParameterSet ps)
        {
            dPoint dp_ = new dPoint();

            // The thresholds on psi1 choose one of four affine maps, with chances of 1%, 85%, 7%
            // and 7%. Each branch returns at once, so each later test only sees larger psi1.
            if (psi1 < 0.01)
            {
                dp_.x = 0 * dp.x;
                dp_.y = 0.16 * dp.y;
                return dp_;
            }

            if (psi1 < 0.86)
            {
                // At the origin this map gives (0, 1.6).
                dp_.x = dp.x * 0.85 + dp.y*0.04;
                dp_.y = -dp.x * 0.04 + 0.85 * dp.y + 1.6;
                return dp_;                
            }

            if (psi1 < 0.93)
            {
                dp_.x = 0.2*dp.x - 0.26 * dp.y;
                dp_.y = 0.23 * dp.x + 0.22* dp.y + 1.6;
                return dp_;
            }

            // Reached only when psi1 ≥ 0.93.
            dp_.x = -0.15 * dp.x + 0.28 * dp.y;
            dp_.y = 0.26 * dp.x + 0.24 * dp.y + 0.44;
            return dp_;

        }
    }
}
