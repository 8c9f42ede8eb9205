/*
 * Fixed plot scale of 4, and a plot width of ten scales, 40.
 */
namespace Jalmebex.View
{
    public class MeasurementStatics
    {
        public static double PlotAreaScale
        {
            get { return 4; }
        }

        public static double PlotAreaWidth
        {
            get { return PlotAreaScale * 10; }
        }
    }
}
