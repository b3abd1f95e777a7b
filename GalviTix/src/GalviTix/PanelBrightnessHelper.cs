namespace GalviTix
{
    public static class PanelBrightnessHelper
    {
        /// <summary>
        /// Panel power in mW for a brightness in percent; null when the percentage is outside 0..100
        /// or the efficiency factor is not known.
        /// </summary>
        public static int? ConvertPercentToMW(int percent, int efficiencyFactor)
        {
            if (percent < 0 || percent > 100 || efficiencyFactor <= 0)
                return null;
            return percent * efficiencyFactor;
        }
    }
}
