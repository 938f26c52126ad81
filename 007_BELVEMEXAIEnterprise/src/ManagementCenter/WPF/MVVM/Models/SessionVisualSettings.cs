/*
 * Holds the user's chart overlay choices for trading sessions and kill-zone windows as bindable
 * properties, and normalizes every input in its setter. Null colors fall back to each property's
 * default hex string, opacities are clamped to 0..1, and kill-zone times are reparsed and
 * reformatted through KillZoneWindows. ResetToDefaults and Clone both assign through those same
 * setters, leaving the kill-zone times and the New York PM band to the private helpers
 * ResetKillZoneTimes and CopyKillZoneTimesFrom. ToKillZoneWindows converts the stored HH:mm
 * strings into minute values, and EnabledKillZones reports which of the four kill-zone toggles are
 * on.
 */
using System;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models
{
    public class SessionVisualSettings : ViewModelBase
    {
        /// <summary>
        /// These initializers are the defaults a new instance starts with; ResetToDefaults repeats
        /// the same literals, so changing a default means changing both places.
        /// </summary>
        private bool _showLondonSession = true;
        private string _londonColor = "#2196F3";
        private double _londonOpacity = 0.3;

        private bool _showNewYorkSession = true;
        private string _newYorkColor = "#FF9800";
        private double _newYorkOpacity = 0.3;

        private bool _showTokyoSession = false;
        private string _tokyoColor = "#E91E63";
        private double _tokyoOpacity = 0.3;

        private bool _showSydneySession = false;
        private string _sydneyColor = "#9C27B0";
        private double _sydneyOpacity = 0.3;

        private bool _showFrankfurtSession = false;
        private string _frankfurtColor = "#4CAF50";
        private double _frankfurtOpacity = 0.3;

        // ICT Kill Zones
        private bool _showIctLondonSession = true;
        private string _ictLondonColor = "#EF5350";
        private double _ictLondonOpacity = 0.25;

        private bool _showIctNewYorkSession = true;
        private string _ictNewYorkColor = "#26A69A";
        private double _ictNewYorkOpacity = 0.25;

        private bool _showIctAsiaSession = true;
        private string _ictAsiaColor = "#2962FF";
        private double _ictAsiaOpacity = 0.25;

        /// <summary>
        /// This toggle is not one of the kill zones reported by EnabledKillZones.
        /// </summary>
        private bool _showIctSessionNotification = true;

        private bool _showLabels = true;
        private string _chartTimezone = "America/New_York"; // Default to Terminal Time (US)

        // User-configurable session windows (US/Terminal Time, 24h HH:mm).
        // Defaults seed KillZoneWindows.
        public const string DefaultIctLondonStart = "02:00";
        /// <summary>
        /// Each constant is also the fallback the matching time setter passes to NormalizeHmm, so a
        /// rejected London start is replaced from 02:00 rather than from another window's default.
        /// </summary>
        public const string DefaultIctLondonEnd = "05:00";
        public const string DefaultIctNewYorkStart = "07:00";
        public const string DefaultIctNewYorkEnd = "11:00";
        public const string DefaultIctNewYorkPmStart = "13:00";
        public const string DefaultIctNewYorkPmEnd = "16:00";
        public const string DefaultIctAsiaStart = "19:00";
        public const string DefaultIctAsiaEnd = "21:00";

        public bool ShowLondonSession
        {
            get => _showLondonSession;
            set => SetProperty(ref _showLondonSession, value);
        }

        public string LondonColor
        {
            get => _londonColor;
            // Only null restores the default color; any other string, including an empty or
            // malformed one, is stored as given.
            set => SetProperty(ref _londonColor, value ?? "#2196F3");
        }

        public double LondonOpacity
        {
            get => _londonOpacity;
            // Clamped before storing, so 1.4 is kept as 1.0 and -0.2 as 0.0; every opacity setter
            // in this class follows the same rule.
            set => SetProperty(ref _londonOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowNewYorkSession
        {
            get => _showNewYorkSession;
            set => SetProperty(ref _showNewYorkSession, value);
        }

        public string NewYorkColor
        {
            get => _newYorkColor;
            set => SetProperty(ref _newYorkColor, value ?? "#FF9800");
        }

        public double NewYorkOpacity
        {
            get => _newYorkOpacity;
            set => SetProperty(ref _newYorkOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowTokyoSession
        {
            get => _showTokyoSession;
            set => SetProperty(ref _showTokyoSession, value);
        }

        public string TokyoColor
        {
            get => _tokyoColor;
            set => SetProperty(ref _tokyoColor, value ?? "#E91E63");
        }

        public double TokyoOpacity
        {
            get => _tokyoOpacity;
            set => SetProperty(ref _tokyoOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowSydneySession
        {
            get => _showSydneySession;
            set => SetProperty(ref _showSydneySession, value);
        }

        public string SydneyColor
        {
            get => _sydneyColor;
            set => SetProperty(ref _sydneyColor, value ?? "#9C27B0");
        }

        public double SydneyOpacity
        {
            get => _sydneyOpacity;
            set => SetProperty(ref _sydneyOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowFrankfurtSession
        {
            get => _showFrankfurtSession;
            set => SetProperty(ref _showFrankfurtSession, value);
        }

        public string FrankfurtColor
        {
            get => _frankfurtColor;
            set => SetProperty(ref _frankfurtColor, value ?? "#4CAF50");
        }

        public double FrankfurtOpacity
        {
            get => _frankfurtOpacity;
            set => SetProperty(ref _frankfurtOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowIctLondonSession
        {
            get => _showIctLondonSession;
            set => SetProperty(ref _showIctLondonSession, value);
        }

        public string IctLondonColor
        {
            get => _ictLondonColor;
            set => SetProperty(ref _ictLondonColor, value ?? "#EF5350");
        }

        public double IctLondonOpacity
        {
            get => _ictLondonOpacity;
            set => SetProperty(ref _ictLondonOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowIctNewYorkSession
        {
            get => _showIctNewYorkSession;
            set => SetProperty(ref _showIctNewYorkSession, value);
        }

        public string IctNewYorkColor
        {
            get => _ictNewYorkColor;
            set => SetProperty(ref _ictNewYorkColor, value ?? "#26A69A");
        }

        public double IctNewYorkOpacity
        {
            get => _ictNewYorkOpacity;
            set => SetProperty(ref _ictNewYorkOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowIctAsiaSession
        {
            get => _showIctAsiaSession;
            set => SetProperty(ref _showIctAsiaSession, value);
        }

        public string IctAsiaColor
        {
            get => _ictAsiaColor;
            set => SetProperty(ref _ictAsiaColor, value ?? "#2962FF");
        }

        public double IctAsiaOpacity
        {
            get => _ictAsiaOpacity;
            set => SetProperty(ref _ictAsiaOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        public bool ShowIctSessionNotification
        {
            get => _showIctSessionNotification;
            set => SetProperty(ref _showIctSessionNotification, value);
        }

        public bool ShowLabels
        {
            get => _showLabels;
            set => SetProperty(ref _showLabels, value);
        }

        public string ChartTimezone
        {
            get => _chartTimezone;
            // Null falls back to the default zone id; any other string is stored without checking.
            set => SetProperty(ref _chartTimezone, value ?? "America/New_York");
        }

        /// <summary>
        /// Assigns each property through its setter, so every reset value goes through SetProperty
        /// just like an edit would.
        /// </summary>
        public void ResetToDefaults()
        {
            // Major Sessions - Always ON as requested
            ShowLondonSession = true;
            LondonColor = "#2196F3";
            LondonOpacity = 0.3;

            ShowNewYorkSession = true;
            NewYorkColor = "#FF9800";
            NewYorkOpacity = 0.3;

            // Minor Sessions - Off by default
            ShowTokyoSession = false;
            TokyoColor = "#E91E63";
            TokyoOpacity = 0.3;

            ShowSydneySession = false;
            SydneyColor = "#9C27B0";
            SydneyOpacity = 0.3;

            ShowFrankfurtSession = false;
            FrankfurtColor = "#4CAF50";
            FrankfurtOpacity = 0.3;

            // ICT Kill Zones - All ON by default
            ShowIctLondonSession = true;
            IctLondonColor = "#EF5350";
            IctLondonOpacity = 0.25;

            ShowIctNewYorkSession = true;
            IctNewYorkColor = "#26A69A";
            IctNewYorkOpacity = 0.25;

            ShowIctAsiaSession = true;
            IctAsiaColor = "#2962FF";
            IctAsiaOpacity = 0.25;

            ShowIctSessionNotification = true;

            // Needed because the time strings and the New York PM toggle, color and opacity are
            // not set anywhere else in this method.
            ResetKillZoneTimes();

            ShowLabels = true;
            ChartTimezone = "America/New_York"; // Default to Terminal Time (US)
        }

        /// <summary>
        /// Builds a separate instance by copying values through the setters; since the source
        /// values were already normalized, the clamps and fallbacks leave them unchanged.
        /// </summary>
        public SessionVisualSettings Clone()
        {
            var cloned = new SessionVisualSettings
            {
                ShowLondonSession = ShowLondonSession,
                LondonColor = LondonColor,
                LondonOpacity = LondonOpacity,
                ShowNewYorkSession = ShowNewYorkSession,
                NewYorkColor = NewYorkColor,
                NewYorkOpacity = NewYorkOpacity,
                ShowTokyoSession = ShowTokyoSession,
                TokyoColor = TokyoColor,
                TokyoOpacity = TokyoOpacity,
                ShowSydneySession = ShowSydneySession,
                SydneyColor = SydneyColor,
                SydneyOpacity = SydneyOpacity,
                ShowFrankfurtSession = ShowFrankfurtSession,
                FrankfurtColor = FrankfurtColor,
                FrankfurtOpacity = FrankfurtOpacity,
                ShowIctLondonSession = ShowIctLondonSession, IctLondonColor = IctLondonColor, IctLondonOpacity = IctLondonOpacity,
                ShowIctNewYorkSession = ShowIctNewYorkSession, IctNewYorkColor = IctNewYorkColor, IctNewYorkOpacity = IctNewYorkOpacity,
                ShowIctAsiaSession = ShowIctAsiaSession, IctAsiaColor = IctAsiaColor, IctAsiaOpacity = IctAsiaOpacity,
                ShowIctSessionNotification = ShowIctSessionNotification,
                ShowLabels = ShowLabels,
                ChartTimezone = ChartTimezone
            };
            // The object initializer omits the kill-zone times and all New York PM band settings,
            // so without this call the clone would keep their defaults instead of this instance's
            // values.
            cloned.CopyKillZoneTimesFrom(this);
            return cloned;
        }

        /// <summary>
        /// After any assignment these hold NormalizeHmm output, because every setter below passes
        /// through it; until then they hold the default constants directly.
        /// </summary>
        private string _ictLondonStart = DefaultIctLondonStart;
        private string _ictLondonEnd = DefaultIctLondonEnd;
        private string _ictNewYorkStart = DefaultIctNewYorkStart;
        private string _ictNewYorkEnd = DefaultIctNewYorkEnd;
        private string _ictAsiaStart = DefaultIctAsiaStart;
        private string _ictAsiaEnd = DefaultIctAsiaEnd;

        public string IctLondonStart
        {
            get => _ictLondonStart;
            // A value ParseHmm does not accept is replaced by this window's own default, and
            // either way the stored string is what ToHmm produces.
            set => SetProperty(ref _ictLondonStart, NormalizeHmm(value, DefaultIctLondonStart));
        }
        public string IctLondonEnd
        {
            get => _ictLondonEnd;
            set => SetProperty(ref _ictLondonEnd, NormalizeHmm(value, DefaultIctLondonEnd));
        }
        public string IctNewYorkStart
        {
            get => _ictNewYorkStart;
            set => SetProperty(ref _ictNewYorkStart, NormalizeHmm(value, DefaultIctNewYorkStart));
        }
        public string IctNewYorkEnd
        {
            get => _ictNewYorkEnd;
            set => SetProperty(ref _ictNewYorkEnd, NormalizeHmm(value, DefaultIctNewYorkEnd));
        }
        public string IctAsiaStart
        {
            get => _ictAsiaStart;
            set => SetProperty(ref _ictAsiaStart, NormalizeHmm(value, DefaultIctAsiaStart));
        }
        public string IctAsiaEnd
        {
            get => _ictAsiaEnd;
            set => SetProperty(ref _ictAsiaEnd, NormalizeHmm(value, DefaultIctAsiaEnd));
        }
        // New York afternoon/PM band (default 13:00-16:00).
        private bool _showIctNewYorkPmSession = true;
        private string _ictNewYorkPmColor = "#AB47BC"; // distinct purple so it doesn't merge with NY AM
        private double _ictNewYorkPmOpacity = 0.25;

        public bool ShowIctNewYorkPmSession
        {
            get => _showIctNewYorkPmSession;
            set => SetProperty(ref _showIctNewYorkPmSession, value);
        }

        public string IctNewYorkPmColor
        {
            get => _ictNewYorkPmColor;
            set => SetProperty(ref _ictNewYorkPmColor, value ?? "#AB47BC");
        }

        public double IctNewYorkPmOpacity
        {
            get => _ictNewYorkPmOpacity;
            set => SetProperty(ref _ictNewYorkPmOpacity, Math.Clamp(value, 0.0, 1.0));
        }

        /// <summary>
        /// Like the other PM band settings, these are reset and copied only by the private helpers,
        /// not in the bodies of ResetToDefaults or Clone.
        /// </summary>
        private string _ictNewYorkPmStart = DefaultIctNewYorkPmStart;
        private string _ictNewYorkPmEnd = DefaultIctNewYorkPmEnd;

        public string IctNewYorkPmStart
        {
            get => _ictNewYorkPmStart;
            set => SetProperty(ref _ictNewYorkPmStart, NormalizeHmm(value, DefaultIctNewYorkPmStart));
        }
        public string IctNewYorkPmEnd
        {
            get => _ictNewYorkPmEnd;
            set => SetProperty(ref _ictNewYorkPmEnd, NormalizeHmm(value, DefaultIctNewYorkPmEnd));
        }

        /// <summary>
        /// Builds the resolved <see cref="KillZoneWindows"/> from the user-configured HH:mm strings.
        /// Invalid/empty strings fall back to the built-in defaults.
        /// </summary>
        public KillZoneWindows ToKillZoneWindows()
        {
            // Parses the current strings each time instead of caching minutes, giving each window
            // its own default as fallback. Start and end are parsed independently, and nothing
            // here requires an end to come after its start.
            return new KillZoneWindows
            {
                LondonStartMinutes = Minutes(IctLondonStart, DefaultIctLondonStart),
                LondonEndMinutes = Minutes(IctLondonEnd, DefaultIctLondonEnd),
                NewYorkStartMinutes = Minutes(IctNewYorkStart, DefaultIctNewYorkStart),
                NewYorkEndMinutes = Minutes(IctNewYorkEnd, DefaultIctNewYorkEnd),
                NewYorkPmStartMinutes = Minutes(IctNewYorkPmStart, DefaultIctNewYorkPmStart),
                NewYorkPmEndMinutes = Minutes(IctNewYorkPmEnd, DefaultIctNewYorkPmEnd),
                AsiaStartMinutes = Minutes(IctAsiaStart, DefaultIctAsiaStart),
                AsiaEndMinutes = Minutes(IctAsiaEnd, DefaultIctAsiaEnd)
            };
        }

        /// <summary>
        /// The Kill Zones whose master toggle is enabled.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<IctKillZoneType> EnabledKillZones()
        {
            // Capacity 4 matches the four toggles checked below; the list keeps the fixed order
            // London, NewYork, NewYorkPm, Asia and is empty when all four are off.
            var list = new System.Collections.Generic.List<IctKillZoneType>(4);
            if (ShowIctLondonSession) list.Add(IctKillZoneType.London);
            if (ShowIctNewYorkSession) list.Add(IctKillZoneType.NewYork);
            if (ShowIctNewYorkPmSession) list.Add(IctKillZoneType.NewYorkPm);
            if (ShowIctAsiaSession) list.Add(IctKillZoneType.Asia);
            return list;
        }

        /// <summary>
        /// Sets the six original time strings back to their defaults and restores every New York PM
        /// band setting; ResetToDefaults is its only caller.
        /// </summary>
        private void ResetKillZoneTimes()
        {
            IctLondonStart = DefaultIctLondonStart; IctLondonEnd = DefaultIctLondonEnd;
            IctNewYorkStart = DefaultIctNewYorkStart; IctNewYorkEnd = DefaultIctNewYorkEnd;
            IctAsiaStart = DefaultIctAsiaStart; IctAsiaEnd = DefaultIctAsiaEnd;
            ShowIctNewYorkPmSession = true;
            IctNewYorkPmColor = "#AB47BC"; IctNewYorkPmOpacity = 0.25;
            IctNewYorkPmStart = DefaultIctNewYorkPmStart; IctNewYorkPmEnd = DefaultIctNewYorkPmEnd;
        }

        /// <summary>
        /// Copies through the setters, so values are normalized again on the way in; Clone calls it
        /// on the new instance with the original as source.
        /// </summary>
        private void CopyKillZoneTimesFrom(SessionVisualSettings source)
        {
            IctLondonStart = source.IctLondonStart; IctLondonEnd = source.IctLondonEnd;
            IctNewYorkStart = source.IctNewYorkStart; IctNewYorkEnd = source.IctNewYorkEnd;
            IctAsiaStart = source.IctAsiaStart; IctAsiaEnd = source.IctAsiaEnd;
            ShowIctNewYorkPmSession = source.ShowIctNewYorkPmSession;
            IctNewYorkPmColor = source.IctNewYorkPmColor;
            IctNewYorkPmOpacity = source.IctNewYorkPmOpacity;
            IctNewYorkPmStart = source.IctNewYorkPmStart; IctNewYorkPmEnd = source.IctNewYorkPmEnd;
        }

        /// <summary>
        /// The fallback string is itself parsed with 0 as its last resort, giving the chain value,
        /// then fallback, then 0, and the resulting minutes are formatted back by ToHmm.
        /// </summary>
        internal static string NormalizeHmm(string? value, string fallback)
        {
            // Validates and zero-pads through the one canonical parse/format pair (KillZoneWindows).
            return KillZoneWindows.ToHmm(KillZoneWindows.ParseHmm(value, KillZoneWindows.ParseHmm(fallback, 0)));
        }
        /// <summary>
        /// Same fallback chain as NormalizeHmm but returns the minute count without formatting, for
        /// use by ToKillZoneWindows.
        /// </summary>
        private static int Minutes(string? value, string fallback)
        {
            return KillZoneWindows.ParseHmm(value, KillZoneWindows.ParseHmm(fallback, 0));
        }
    }
}
