using System;
using System.Globalization;
using System.Windows.Data;

namespace HelpStandardizationBrick.HelpManagementUI.ViewModel
{
    /// <summary>
    /// Converter to convert a language code into a displayable language string in product language.
    /// </summary>
    internal class LanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a culture name such as "de-DE"; an unknown name throws
            // CultureNotFoundException. The culture parameter is not used.
            return value == null ? null : new CultureInfo(value.ToString()).DisplayName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the display string unchanged; it is not mapped back to a language code.
            return value;
        }
    }
}
