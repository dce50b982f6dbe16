using OxyPlot;
using OxyPlot.Avalonia;

namespace SyviVik.Views
{
    public static class OxyExtensions
    {
        /// <summary>
        /// Gives the plot the default pan and zoom of a PlotController.
        /// </summary>
        public static void SetCustomController(PlotView plot)
        {
            plot.Controller = new PlotController();
        }
    }
}
