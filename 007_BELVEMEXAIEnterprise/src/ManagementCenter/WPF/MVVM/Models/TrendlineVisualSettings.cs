/*
 * Holds bindable display settings for three chart overlays: trendlines, break-of-structure lines
 * and a zig-zag line. Each overlay has a visibility toggle, colors, thickness, line style and
 * opacity. Setters replace null colors with that property's default and clamp numeric values to
 * fixed ranges before calling SetProperty, while enum styles are stored as given. ResetToDefaults
 * and Clone both go through those setters, so every value they write obeys the same ranges.
 */
using System;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models
{
    public class TrendlineVisualSettings : ViewModelBase
    {
        /// <summary>
        /// These initializers are the starting defaults and are repeated literally in
        /// ResetToDefaults; keep the two in step when changing either.
        /// </summary>
        private bool _showTrendlines = true;
        private string _supportColor = "#26a69a";
        private string _resistanceColor = "#ef5350";
        private double _trendlineThickness = 2.0;
        private TrendlineStyle _trendlineStyle = TrendlineStyle.Solid;
        private double _trendlineOpacity = 0.85;

        private bool _showBOS = true;
        private string _bullishBOSColor = "#26a69a";
        private string _bearishBOSColor = "#ef5350";
        private double _bosLineThickness = 1.5;
        private BOSLineStyle _bosLineStyle = BOSLineStyle.Dashed;
        private double _bosOpacity = 0.75;
        private bool _showBOSLabels = true;

        private bool _showZigZag = false;
        private string _zigZagColor = "#2196F3";
        private double _zigZagThickness = 1.5;
        private ZigZagLineStyle _zigZagStyle = ZigZagLineStyle.Solid;
        private double _zigZagOpacity = 0.8;
        private int _zigZagStrength = 5;

        public bool ShowTrendlines
        {
            get => _showTrendlines;
            set => SetProperty(ref _showTrendlines, value);
        }

        public string SupportColor
        {
            get => _supportColor;
            set => SetProperty(ref _supportColor, value ?? "#26a69a");
        }

        public string ResistanceColor
        {
            get => _resistanceColor;
            set => SetProperty(ref _resistanceColor, value ?? "#ef5350");
        }

        public double TrendlineThickness
        {
            get => _trendlineThickness;
            // Clamped to 1..5, so 0.5 becomes 1.0 and 8 becomes 5.0.
            set => SetProperty(ref _trendlineThickness, Math.Clamp(value, 1.0, 5.0));
        }

        public TrendlineStyle TrendlineStyle
        {
            get => _trendlineStyle;
            // Enum values are not range-checked; an integer cast to the enum that matches no named
            // member is stored as given.
            set => SetProperty(ref _trendlineStyle, value);
        }

        public double TrendlineOpacity
        {
            get => _trendlineOpacity;
            set => SetProperty(ref _trendlineOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowBOS
        {
            get => _showBOS;
            set => SetProperty(ref _showBOS, value);
        }

        public string BullishBOSColor
        {
            get => _bullishBOSColor;
            set => SetProperty(ref _bullishBOSColor, value ?? "#26a69a");
        }

        public string BearishBOSColor
        {
            get => _bearishBOSColor;
            set => SetProperty(ref _bearishBOSColor, value ?? "#ef5350");
        }

        public double BOSLineThickness
        {
            get => _bosLineThickness;
            // BOS lines use a narrower range, 1..3, than the trendline and zig-zag thickness.
            set => SetProperty(ref _bosLineThickness, Math.Clamp(value, 1.0, 3.0));
        }

        public BOSLineStyle BOSLineStyle
        {
            get => _bosLineStyle;
            set => SetProperty(ref _bosLineStyle, value);
        }

        public double BOSOpacity
        {
            get => _bosOpacity;
            set => SetProperty(ref _bosOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowBOSLabels
        {
            get => _showBOSLabels;
            set => SetProperty(ref _showBOSLabels, value);
        }

        public bool ShowZigZag
        {
            get => _showZigZag;
            set => SetProperty(ref _showZigZag, value);
        }

        public string ZigZagColor
        {
            get => _zigZagColor;
            set => SetProperty(ref _zigZagColor, value ?? "#2196F3");
        }

        public double ZigZagThickness
        {
            get => _zigZagThickness;
            set => SetProperty(ref _zigZagThickness, Math.Clamp(value, 1.0, 5.0));
        }

        public ZigZagLineStyle ZigZagStyle
        {
            get => _zigZagStyle;
            set => SetProperty(ref _zigZagStyle, value);
        }

        public double ZigZagOpacity
        {
            get => _zigZagOpacity;
            set => SetProperty(ref _zigZagOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public int ZigZagStrength
        {
            get => _zigZagStrength;
            // Integer clamp to 1..20: 0 becomes 1 and 25 becomes 20.
            set => SetProperty(ref _zigZagStrength, Math.Clamp(value, 1, 20));
        }

        /// <summary>
        /// Assigns each property through its setter; right-hand accesses such as
        /// TrendlineStyle.Solid resolve to the enum type even though a property shares its name.
        /// </summary>
        public void ResetToDefaults()
        {
            ShowTrendlines = true;
            SupportColor = "#26a69a";
            ResistanceColor = "#ef5350";
            TrendlineThickness = 2.0;
            TrendlineStyle = TrendlineStyle.Solid;
            TrendlineOpacity = 0.85;

            ShowBOS = true;
            BullishBOSColor = "#26a69a";
            BearishBOSColor = "#ef5350";
            BOSLineThickness = 1.5;
            BOSLineStyle = BOSLineStyle.Dashed;
            BOSOpacity = 0.75;
            ShowBOSLabels = true;

            // The zig-zag overlay is the only one of the three that is off by default.
            ShowZigZag = false;
            ZigZagColor = "#2196F3";
            ZigZagThickness = 1.5;
            ZigZagStyle = ZigZagLineStyle.Solid;
            ZigZagOpacity = 0.8;
            ZigZagStrength = 5;
        }

        /// <summary>
        /// Copies all nineteen properties declared here into a new instance; since the source
        /// values already lie within range, the setters' clamps and fallbacks leave them unchanged.
        /// </summary>
        public TrendlineVisualSettings Clone()
        {
            return new TrendlineVisualSettings
            {
                ShowTrendlines = ShowTrendlines,
                SupportColor = SupportColor,
                ResistanceColor = ResistanceColor,
                TrendlineThickness = TrendlineThickness,
                TrendlineStyle = TrendlineStyle,
                TrendlineOpacity = TrendlineOpacity,
                ShowBOS = ShowBOS,
                BullishBOSColor = BullishBOSColor,
                BearishBOSColor = BearishBOSColor,
                BOSLineThickness = BOSLineThickness,
                BOSLineStyle = BOSLineStyle,
                BOSOpacity = BOSOpacity,
                ShowBOSLabels = ShowBOSLabels,
                ShowZigZag = ShowZigZag,
                ZigZagColor = ZigZagColor,
                ZigZagThickness = ZigZagThickness,
                ZigZagStyle = ZigZagStyle,
                ZigZagOpacity = ZigZagOpacity,
                ZigZagStrength = ZigZagStrength
            };
        }
    }
}
