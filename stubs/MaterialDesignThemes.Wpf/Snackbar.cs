// Stand-in for MaterialDesignThemes.Wpf's Snackbar, SnackbarMessageQueue and the {materialDesign:MessageQueue}
// markup extension (a small working replacement, see Ensamblado.cs): the queue shows each message it is given
// in its snackbar for three seconds, one after another.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = "PART_Mensaje", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Texto", Type = typeof(ContentControl))]
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, AlCambiarCola));

        private FrameworkElement mensaje;
        private ContentControl texto;
        private object actual;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            mensaje = GetTemplateChild("PART_Mensaje") as FrameworkElement;
            texto = GetTemplateChild("PART_Texto") as ContentControl;
            Actualizar();
        }

        private static void AlCambiarCola(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Snackbar snackbar = (Snackbar)d;
            (e.OldValue as SnackbarMessageQueue)?.Quitar(snackbar);
            (e.NewValue as SnackbarMessageQueue)?.Asignar(snackbar);
        }

        /// <summary>
        /// Shows contenido, or hides the message when it is null. Before the template is applied the
        /// message waits for it.
        /// </summary>
        internal void Mostrar(object contenido)
        {
            actual = contenido;
            Actualizar();
        }

        private void Actualizar()
        {
            if (mensaje == null || texto == null)
                return;
            texto.Content = actual;
            mensaje.Visibility = actual == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>
    /// Messages wait here until the snackbar is free. Enqueue may be called from any thread; the queue works
    /// on the thread that created it.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> mensajes = new Queue<object>();
        private readonly DispatcherTimer temporizador = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        private Snackbar snackbar;
        private bool mostrando;

        public SnackbarMessageQueue()
        {
            temporizador.Tick += (s, e) =>
            {
                temporizador.Stop();
                mostrando = false;
                snackbar?.Mostrar(null);
                MostrarSiguiente();
            };
        }

        public void Enqueue(object content)
        {
            temporizador.Dispatcher.BeginInvoke(new Action(() =>
            {
                mensajes.Enqueue(content);
                MostrarSiguiente();
            }));
        }

        internal void Asignar(Snackbar nuevo)
        {
            snackbar = nuevo;
            MostrarSiguiente();
        }

        internal void Quitar(Snackbar anterior)
        {
            if (snackbar != anterior)
                return;
            anterior.Mostrar(null);
            snackbar = null;
            temporizador.Stop();
            mostrando = false;
        }

        private void MostrarSiguiente()
        {
            if (mostrando || snackbar == null || mensajes.Count == 0)
                return;
            mostrando = true;
            snackbar.Mostrar(mensajes.Dequeue());
            temporizador.Start();
        }
    }

    /// <summary>
    /// {materialDesign:MessageQueue}: a new queue for the snackbar it is set on.
    /// </summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }
}
