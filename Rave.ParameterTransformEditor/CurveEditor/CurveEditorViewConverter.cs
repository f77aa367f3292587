using System;
using System.Globalization;
using System.Windows.Data;

namespace Rave.ParameterTransformEditor.CurveEditor
{
    /// <summary>
    /// Shows a curve editor view model in a CurveEditorView (the view takes its view model when it is made).
    /// </summary>
    public class CurveEditorViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var viewModel = value as ICurveEditorViewModel;
            return viewModel == null ? null : new CurveEditorView(viewModel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
