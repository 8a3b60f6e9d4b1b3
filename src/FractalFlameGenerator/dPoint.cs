/*
 * Mutable point with double x and y, passed to and returned from the variation functions on each
 * step.
 */
namespace FractalfFlameGenerator
{
    class dPoint
    {
        private double _x;
        private double _y;

        public double x
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public double y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// Starts at the origin (0, 0).
        /// </summary>
        public dPoint()
        {
            _x = 0;
            _y = 0;
        }

        public dPoint(double x,double y)
        {
            _x = x;
            _y = y;
        }
    }
}
