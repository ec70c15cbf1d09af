// Stand-in for MaterialDesignThemes.Wpf's HintAssist (a small working replacement, see Ensamblado.cs): the
// attached Hint is drawn in grey inside a TextBox or ComboBox while it is empty.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, AlCambiarHint));

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        private static void AlCambiarHint(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            if (control == null)
                return;
            // The hint is added as an adorner only on Loaded, so a hint set on a control that has
            // already loaded shows only after the control loads again. In MaterialDesignThemes the
            // hint is part of the control's template and shows at once.
            control.Loaded -= AgregarAdorno;
            control.Loaded += AgregarAdorno;
        }

        private static void AgregarAdorno(object sender, RoutedEventArgs e)
        {
            Control control = (Control)sender;
            AdornerLayer capa = AdornerLayer.GetAdornerLayer(control);
            if (capa != null && !(capa.GetAdorners(control) ?? new Adorner[0]).OfType<AdornoHint>().Any())
                capa.Add(new AdornoHint(control));
        }

        /// <summary>
        /// Draws the hint over the empty control; clicks go through it.
        /// </summary>
        private class AdornoHint : Adorner
        {
            private readonly Control control;

            public AdornoHint(Control control) : base(control)
            {
                this.control = control;
                IsHitTestVisible = false;
                control.IsVisibleChanged += (s, e) => InvalidateVisual();
                TextBox texto = control as TextBox;
                if (texto != null)
                    texto.TextChanged += (s, e) => InvalidateVisual();
                ComboBox combo = control as ComboBox;
                if (combo != null)
                    combo.SelectionChanged += (s, e) => InvalidateVisual();
            }

            private bool Vacio()
            {
                TextBox texto = control as TextBox;
                if (texto != null)
                    return string.IsNullOrEmpty(texto.Text);
                ComboBox combo = control as ComboBox;
                if (combo != null)
                    return combo.SelectedItem == null && string.IsNullOrEmpty(combo.Text);
                // Controls other than TextBox and ComboBox, such as a PasswordBox, never show
                // their hint in this stub. MaterialDesignThemes' styles do show a hint on a
                // PasswordBox.
                return false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                object hint = GetHint(control);
                if (hint == null || !control.IsVisible || !Vacio())
                    return;
                FormattedText texto = new FormattedText(hint.ToString(), CultureInfo.CurrentUICulture, control.FlowDirection,
                    new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                    control.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                double x = control.BorderThickness.Left + control.Padding.Left + 2;
                double y = (control.ActualHeight - texto.Height) / 2;
                drawingContext.DrawText(texto, new Point(x, y));
            }
        }
    }
}
