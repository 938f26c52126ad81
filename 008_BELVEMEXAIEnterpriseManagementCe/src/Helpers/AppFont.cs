using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers
{
    /// <summary>
    /// تایپوگرافی سراسری برنامه: فونت جاسازی‌شده در اسمبلی
    /// BELVEMEX.AI.Enterprise.Ict.Presentation (Resources\Fonts) با خانواده
    /// «Vazirmatn». RegisterAsWindowDefault آن را مقدار پیش‌فرض
    /// FontFamily همه پنجره‌ها می‌کند.
    /// </summary>
    public static class AppFont
    {
        // مسیر مطلق pack، نه نسبی — تا مستقل از base URI پنجره‌ها حل شود.
        public const string FolderUri = "pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Fonts/";

        /// <summary>
        /// The family name after the hash must match the name inside the font file, or WPF falls
        /// back to another font.
        /// </summary>
        public static FontFamily Family { get; } = new FontFamily(new Uri(FolderUri), "./#Vazirmatn");

        private static bool _registered;

        /// <summary>
        /// Typeface از همین خانواده فونت با وزن داده‌شده.
        /// </summary>
        public static Typeface Typeface(FontWeight weight) => new(Family, FontStyles.Normal, weight, FontStretches.Normal);

        /// <summary>
        /// override سراسری FontFamily روی Window — فقط یک‌بار اعمال می‌شود.
        /// </summary>
        public static void RegisterAsWindowDefault()
        {
            // OverrideMetadata throws when called twice for the same type, so the flag guards
            // repeated calls.
            if (_registered)
            {
                return;
            }

            _registered = true;
            // Inherits lets every element inside a window take this font unless it sets its own;
            // AffectsMeasure and AffectsRender make layout and drawing update when it changes.
            TextElement.FontFamilyProperty.OverrideMetadata(
                typeof(Window),
                new FrameworkPropertyMetadata(
                    Family,
                    FrameworkPropertyMetadataOptions.Inherits
                    | FrameworkPropertyMetadataOptions.AffectsRender
                    | FrameworkPropertyMetadataOptions.AffectsMeasure));
        }
    }
}
