// Stand-in for MaterialDesignThemes.Wpf's DialogHost and DialogHostEx (a small working replacement, see
// Ensamblado.cs): shows its Content and, on Show, a dialog over it in the same window. The dialog closes,
// and the Task that Show returned completes with the command's parameter, when CloseDialogCommand runs
// inside it; DialogClosing is raised first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : EventArgs
    {
    }

    [TemplatePart(Name = "PART_Capa", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Dialogo", Type = typeof(ContentControl))]
    public class DialogHost : ContentControl
    {
        /// <summary>
        /// The hosts now loaded in a window; Show looks the identifier up among them.
        /// </summary>
        private static readonly List<DialogHost> Cargados = new List<DialogHost>();

        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));

        private FrameworkElement capa;
        private ContentControl dialogo;
        private TaskCompletionSource<object> espera;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, AlCerrar, AlPuedeCerrar));
            Loaded += (s, e) => { if (!Cargados.Contains(this)) Cargados.Add(this); };
            Unloaded += (s, e) => Cargados.Remove(this);
        }

        public object Identifier
        {
            get { return GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        public event DialogClosingEventHandler DialogClosing;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            capa = GetTemplateChild("PART_Capa") as FrameworkElement;
            dialogo = GetTemplateChild("PART_Dialogo") as ContentControl;
        }

        /// <summary>
        /// Shows content in the loaded host whose Identifier equals dialogIdentifier.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            List<DialogHost> hosts = Cargados.Where(h => Equals(h.Identifier, dialogIdentifier)).ToList();
            if (hosts.Count == 0)
                throw new InvalidOperationException("No hay un DialogHost cargado con el identificador " + dialogIdentifier + ".");
            if (hosts.Count > 1)
                throw new InvalidOperationException("Hay varios DialogHost cargados con el identificador " + dialogIdentifier + ".");
            return hosts[0].Mostrar(content);
        }

        internal Task<object> Mostrar(object contenido)
        {
            if (espera != null)
                throw new InvalidOperationException("El DialogHost ya muestra un dialogo.");
            ApplyTemplate();
            espera = new TaskCompletionSource<object>();
            dialogo.Content = contenido;
            capa.Visibility = Visibility.Visible;
            CommandManager.InvalidateRequerySuggested();
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(Enfocar));
            return espera.Task;
        }

        /// <summary>
        /// Keys go to the dialog, unless the dialog already took the focus itself.
        /// </summary>
        private void Enfocar()
        {
            if (espera != null && !capa.IsKeyboardFocusWithin)
                dialogo.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// With no dialog open here the command goes on to an outer host.
        /// </summary>
        private void AlPuedeCerrar(object sender, CanExecuteRoutedEventArgs e)
        {
            if (espera == null)
                return;
            e.CanExecute = true;
            e.Handled = true;
        }

        private void AlCerrar(object sender, ExecutedRoutedEventArgs e)
        {
            DialogClosing?.Invoke(this, new DialogClosingEventArgs());
            TaskCompletionSource<object> terminada = espera;
            espera = null;
            capa.Visibility = Visibility.Collapsed;
            dialogo.Content = null;
            CommandManager.InvalidateRequerySuggested();
            terminada.SetResult(e.Parameter);
        }
    }

    public static class DialogHostEx
    {
        /// <summary>
        /// Shows content in the nearest DialogHost that holds dependencyObject.
        /// </summary>
        public static Task<object> ShowDialog(this DependencyObject dependencyObject, object content)
        {
            for (DependencyObject d = dependencyObject; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                DialogHost host = d as DialogHost;
                if (host != null)
                    return host.Mostrar(content);
            }
            throw new InvalidOperationException("El elemento no esta dentro de un DialogHost.");
        }
    }
}
