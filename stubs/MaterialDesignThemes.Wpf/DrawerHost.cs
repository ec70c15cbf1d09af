// Stand-in for MaterialDesignThemes.Wpf's DrawerHost (a small working replacement, see Ensamblado.cs): shows
// its Content, and over it the left and bottom drawers while IsLeftDrawerOpen / IsBottomDrawerOpen are true.
// A click beside an open drawer or CloseDrawerCommand closes them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = "PART_Cubierta", Type = typeof(UIElement))]
    public class DrawerHost : ContentControl
    {
        public static readonly RoutedCommand CloseDrawerCommand = new RoutedCommand("CloseDrawer", typeof(DrawerHost));

        public static readonly DependencyProperty LeftDrawerContentProperty =
            DependencyProperty.Register(nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost));

        public static readonly DependencyProperty BottomDrawerContentProperty =
            DependencyProperty.Register(nameof(BottomDrawerContent), typeof(object), typeof(DrawerHost));

        /// <summary>
        /// Two-way by default, so a drawer closed here also clears what it is bound to.
        /// </summary>
        public static readonly DependencyProperty IsLeftDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsBottomDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsBottomDrawerOpen), typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public DrawerHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDrawerCommand, (s, e) => CerrarCajones()));
        }

        public object LeftDrawerContent
        {
            get { return GetValue(LeftDrawerContentProperty); }
            set { SetValue(LeftDrawerContentProperty, value); }
        }

        public object BottomDrawerContent
        {
            get { return GetValue(BottomDrawerContentProperty); }
            set { SetValue(BottomDrawerContentProperty, value); }
        }

        public bool IsLeftDrawerOpen
        {
            get { return (bool)GetValue(IsLeftDrawerOpenProperty); }
            set { SetValue(IsLeftDrawerOpenProperty, value); }
        }

        public bool IsBottomDrawerOpen
        {
            get { return (bool)GetValue(IsBottomDrawerOpenProperty); }
            set { SetValue(IsBottomDrawerOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UIElement cubierta = GetTemplateChild("PART_Cubierta") as UIElement;
            if (cubierta != null)
                cubierta.MouseLeftButtonUp += (s, e) => CerrarCajones();
        }

        private void CerrarCajones()
        {
            IsLeftDrawerOpen = false;
            IsBottomDrawerOpen = false;
        }
    }
}
