// Stand-in for MaterialDesignThemes.Wpf's Chip, PopupBox and ColorZone (a small working replacement, see
// Ensamblado.cs). Chip is a rounded button with an icon before its content; PopupBox is a button that opens
// its content in a popup; ColorZone is a panel painted in the colour its Mode names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MaterialDesignThemes.Wpf
{
    public class Chip : Button
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Chip));

        static Chip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chip), new FrameworkPropertyMetadata(typeof(Chip)));
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }

    [TemplatePart(Name = "PART_Boton", Type = typeof(ToggleButton))]
    public class PopupBox : ContentControl
    {
        /// <summary>
        /// When false, a click on a button in the popup closes it.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register(nameof(StaysOpen), typeof(bool), typeof(PopupBox), new PropertyMetadata(false));

        private ToggleButton boton;

        static PopupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        }

        public PopupBox()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (!StaysOpen && boton != null && e.OriginalSource != boton)
                    boton.IsChecked = false;
            }));
        }

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            boton = GetTemplateChild("PART_Boton") as ToggleButton;
        }
    }

    public enum ColorZoneMode
    {
        Standard,
        PrimaryMid
    }

    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone), new PropertyMetadata(ColorZoneMode.Standard));

        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }

        public ColorZoneMode Mode
        {
            get { return (ColorZoneMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
    }
}
