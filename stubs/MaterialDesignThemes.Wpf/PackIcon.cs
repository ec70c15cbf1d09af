// Stand-in for MaterialDesignThemes.Wpf's PackIcon and PackIconKind (a small working replacement, see
// Ensamblado.cs): draws the icon named by Kind in the Foreground brush. The drawings come from the
// Material.Icons package, which has the same icon set.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Material.Icons;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icons the program names.
    /// </summary>
    public enum PackIconKind
    {
        AccountRemove,
        CashMultiple,
        Cancel,
        ChevronLeft,
        ChevronRight,
        Database,
        Fingerprint,
        FingerprintOff,
        Magnify,
        PageFirst,
        PageLast,
        Pencil,
        Printer,
        Settings,
        ShieldCheck
    }

    [TemplatePart(Name = "PART_Trazo", Type = typeof(Path))]
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).Dibujar()));

        private Path trazo;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            trazo = GetTemplateChild("PART_Trazo") as Path;
            Dibujar();
        }

        private void Dibujar()
        {
            if (trazo == null)
                return;
            MaterialIconKind icono = (MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), Kind.ToString());
            trazo.Data = Geometry.Parse(MaterialIconDataProvider.GetData(icono));
        }
    }
}
