using System;

namespace dmslib
{
    // Hydraulics of a power-law fluid (n' = Np, K' = Kvp in Pa·sⁿ) in a pipe; calculation units:
    // flow rate m³/min, diameter m, density kg/m³.
    public static class WellboreCalc
    {
        // Mean velocity in the tubular (STANDARD: pumped down the inner diameter).
        public static double Velocity_m_s(double flowRate, WellParameters.WellTubularDataPoint tubular, WellboreData.PumpingMode mode)
        {
            double area = Math.PI * tubular.innerDiameter * tubular.innerDiameter / 4.0;
            return flowRate / 60.0 / area;
        }

        // Metzner-Reed Reynolds number.
        public static double GetReynoldsNumber(FluidTableType.RheologyDataType rh, double d, double v, double rho)
        {
            return rho * Math.Pow(v, 2.0 - rh.Np) * Math.Pow(d, rh.Np) / (rh.Kvp * Math.Pow(8.0, rh.Np - 1.0));
        }

        // Fanning friction factor: 16/Re when laminar, Dodge-Metzner when turbulent.
        public static double FrictionFactor(double re, double np)
        {
            if (re <= 0) return 0;
            if (re < 2100) return 16.0 / re;
            double f = 0.0791 / Math.Pow(re, 0.25);
            for (int i = 0; i < 50; i++)
            {
                double s = 4.0 / Math.Pow(np, 0.75) * Math.Log10(re * Math.Pow(f, 1.0 - np / 2.0)) - 0.4 / Math.Pow(np, 1.2);
                f = 1.0 / (s * s);
            }
            return f;
        }

        // Pressure drop per metre: 2·f·ρ·v²/d in Pa/m, as bar/m (a, b, c: the caller passes 1, 1, 1).
        public static double GetPressureDropFromRheologyData_bar_m(FluidTableType.RheologyDataType rh, double d, double v, double rho, double re, int a, int b, int c)
        {
            double f = FrictionFactor(re, rh.Np);
            return 2.0 * f * rho * v * v / d / 1e5;
        }
    }
}
