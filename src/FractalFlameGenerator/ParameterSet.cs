/*
 * Six named coefficients a to f held as read/write properties. Program fills one set per variation
 * from the input file, and Flame passes that set to the variation's function on every step.
 */
namespace FractalfFlameGenerator
{
    class ParameterSet
    {
        /// <summary>
        /// Plain backing fields with no checks; any double, including NaN or infinity, is stored as
        /// given and defaults to 0.
        /// </summary>
        private double _a;
        private double _b;
        private double _c;
        private double _d;
        private double _e;
        private double _f;

        public double a
        {
            get
            {
                return _a;
            }
            set
            {
                _a = value;
            }

        }

        public double b
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }

        }

        public double c
        {
            get
            {
                return _c;
            }
            set
            {
                _c = value;
            }

        }

        public double d
        {
            get
            {
                return _d;
            }
            set
            {
                _d = value;
            }

        }

        public double e
        {
            get
            {
                return _e;
            }
            set
            {
                _e = value;
            }

        }

        public double f
        {
            get
            {
                return _f;
            }
            set
            {
                _f = value;
            }

        }

    }
}
