namespace Melrovik.Client.Utils
{
    /// <summary>
    /// Параметры контраста и яркости
    /// </summary>
    public class HSL
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public HSL()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="hue">Оттенок</param>
        /// <param name="saturation">Насыщенность</param>
        /// <param name="luminance">Яркость</param>
        public HSL(int hue, double saturation, double luminance)
        {
            Hue = hue;
            Saturation = saturation;
            Luminance = luminance;
        }

        /// <summary>
        /// Оттенок
        /// </summary>
        public int Hue;

        /// <summary>
        /// Яркость
        /// </summary>
        public double Luminance;

        /// <summary>
        /// Насыщенность
        /// </summary>
        public double Saturation;
    }
}
