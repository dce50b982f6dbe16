/*
 * Formats date-time axis labels as the short date, then a line break, then the long time, both in
 * the current culture.
 */
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace SyviVik.ViewModels
{
    internal class CustomDateTimeAxis : DateTimeAxis
    {
        protected override string FormatValueOverride(double x)
        {
            var date = DateTimeAxis.ToDateTime(x);
            return ((date.ToShortDateString()) + Environment.NewLine + ((date.ToLongTimeString())));
        }
    }
}
