// Stand-in for MaterialDesignThemes.Wpf's TimePicker and TimePickerTextFieldBox (a small working replacement,
// see Ensamblado.cs): a text box for a time of day. Text that reads as a time sets SelectedTime, empty text
// clears it, and a SelectedTime set from code is written as HH:mm (24 hours) or hh:mm tt.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The text box inside a TimePicker.
    /// </summary>
    public class TimePickerTextFieldBox : TextBox
    {
    }

    public class TimePicker : Control
    {
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).EscribirHora()));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(TimePicker),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).LeerHora()));

        public static readonly DependencyProperty Is24HoursProperty =
            DependencyProperty.Register(nameof(Is24Hours), typeof(bool), typeof(TimePicker),
                new PropertyMetadata(false, (d, e) => ((TimePicker)d).EscribirHora()));

        private bool leyendo;
        private bool escribiendo;

        static TimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        public DateTime? SelectedTime
        {
            get { return (DateTime?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Is24Hours
        {
            get { return (bool)GetValue(Is24HoursProperty); }
            set { SetValue(Is24HoursProperty, value); }
        }

        /// <summary>
        /// Text typed in: the time it reads as. Text that is not a time leaves SelectedTime as it was.
        /// </summary>
        private void LeerHora()
        {
            if (escribiendo)
                return;
            DateTime hora;
            leyendo = true;
            if (string.IsNullOrWhiteSpace(Text))
                SelectedTime = null;
            else if (DateTime.TryParse(Text, out hora))
                SelectedTime = hora;
            leyendo = false;
        }

        private void EscribirHora()
        {
            if (leyendo)
                return;
            escribiendo = true;
            Text = SelectedTime.HasValue ? SelectedTime.Value.ToString(Is24Hours ? "HH:mm" : "hh:mm tt") : "";
            escribiendo = false;
        }
    }
}
