// Stand-in for the charting library (Com.Syncfusion.Charts): plain .NET holding the series and their points; nothing
// is drawn.
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Com.Syncfusion.Charts.Enums;
using Java.Lang;

namespace Com.Syncfusion.Charts
{
    public class SfChart : ViewGroup
    {
        public SfChart(Context context) : base(context) { }
        public ChartLegend Legend { get; } = new();
        public IList<ChartSeries> Series { get; } = new List<ChartSeries>();
    }

    public class ChartLegend : Object
    {
        public Visibility Visibility { get; set; }
    }

    public abstract class ChartSeries : Object
    {
        public IEnumerable DataSource { get; set; }

        public ChartColorModel ColorModel { get; } = new();
        public ChartDataMarker DataMarker { get; } = new();
    }

    public class DoughnutSeries : ChartSeries
    {
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class ChartColorModel : Object
    {
        public ChartColorPalette ColorPalette { get; set; }
        public IList<Integer> CustomColors { get; set; }
    }

    public class ChartDataMarker : Object
    {
        public LabelContent LabelContent { get; set; }
        public bool ShowLabel { get; set; }
    }

    public class ChartDataPoint : Object
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; }
        public double YValue { get; }
    }

    /// <summary>
    /// This adds nothing to ArrayList in this stub, so changes notify no chart, unlike the
    /// library's observable list.
    /// </summary>
    public class ObservableArrayList : Java.Util.ArrayList
    {
    }
}

namespace Com.Syncfusion.Charts.Enums
{
    public enum Visibility { Visible, Gone }

    public enum ChartColorPalette { Metro, Custom }

    public enum LabelContent { YValue, Percentage }

    public enum CircularSeriesDataMarkerPosition { Inside, Outside }
}
