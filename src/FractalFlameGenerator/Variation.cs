/*
 * One selectable transform of the flame: its function delegate, the coefficients passed to it, its
 * colour and its selection weight. Flame picks a variation by weight, calls VFunction with the
 * point and ps, and blends red, green and blue into the hit pixel.
 */
namespace FractalfFlameGenerator
{
    class Variation
    {
        private int _usedVariables;

        private int _red;
        private int _green;
        private int _blue;

        private double _probability;
        /// <summary>
        /// Starts with all coefficients at 0 until SetVariationParameterSet replaces it.
        /// </summary>
        public ParameterSet ps = new ParameterSet();
        public V VFunction;
        /// <summary>
        /// Signature of a variation: takes a point and its coefficients and returns the moved
        /// point.
        /// </summary>
        public delegate dPoint V(dPoint dp, ParameterSet ps);


        public int usedVariables
        {
            get
            {
                return _usedVariables;
            }
            set
            {
                _usedVariables = value;

            }

        }

        public int red
        {
            get
            {
                return _red;
            }
            set
            {
                _red = value;

            }

        }

        public int green
        {
            get
            {
                return _green;
            }
            set
            {
                _green = value;

            }

        }

        public int blue
        {
            get
            {
                return _blue;
            }
            set
            {
                _blue = value;

            }

        }

        public double probability
        {
            get
            {
                return _probability;
            }
            set
            {
                _probability = value;

            }

        }


        


    }
}
