namespace Melrovik.Client.Utils
{
    public class DoubleRange
    {
        double _max = 0f;
        double _min = 0f;

        public DoubleRange(double min, double max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>
        /// is range inside interval
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool IsInside(DoubleRange range)
        {
            return IsInside(range._min) && IsInside(range._max);
        }

        /// <summary>
        /// is x inside interval
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public bool IsInside(double x)
        {
            return (x >= _min && x <= _max);
        }

        /// <summary>
        /// is interval overlapping ie an end of either lies inside the other
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool IsOverlapping(DoubleRange range)
        {
            return IsInside(range._min) || IsInside(range._max) || range.IsInside(_min);
        }

        /// <summary>
        /// range length
        /// </summary>
        public double Length
        {
            get { return _max - _min; }
        }

        /// <summary>
        /// maximum value
        /// </summary>
        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// minimum value
        /// </summary>
        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }
    }
}
