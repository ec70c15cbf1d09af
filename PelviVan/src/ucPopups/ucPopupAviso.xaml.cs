/*
 * Shows a message popup whose Aceptar button records "OK" as the dialog answer in
 * App.SessionBotonDialogo. It also exposes Ocupado and Progreso as dependency properties,
 * defaulting to false and 0, that Button_Click drives through a fixed sequence of steps.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Popup para confirmar algún aviso en pantalla.
    /// </summary>
    public partial class ucPopupAviso : UserControl
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ucPopupAviso(string Mensaje)
        {
            InitializeComponent();
            txtMensaje.Text = Mensaje;
        }
        private void Inicializar()
        {
        }
        /// <summary>
        /// Returns a delegate that raises PropertyChanged with this control as the sender, and does
        /// nothing when there are no subscribers.
        /// </summary>
        private System.Action<PropertyChangedEventArgs> RaisePropertyChanged()
        {
            return args => this.PropertyChanged?.Invoke(this, args);
        }


        public bool Mostrando { get; set; }

        public bool Ocupado
        {
            get => (bool)this.GetValue(OcupadoProperty);
            set => this.SetValue(OcupadoProperty, value);
        }
        public static readonly DependencyProperty OcupadoProperty =
            DependencyProperty.Register("Ocupado", typeof(bool), typeof(ucPopupAviso), new UIPropertyMetadata(false));



        public int Progreso
        {
            get => (int)this.GetValue(ProgresoProperty);
            set => this.SetValue(ProgresoProperty, value);
        }
        public static readonly DependencyProperty ProgresoProperty =
            DependencyProperty.Register("Progreso", typeof(int), typeof(ucPopupAviso), new UIPropertyMetadata(0));


        /// <summary>
        /// Sets Ocupado, then moves Progreso through -1 (indeterminate), 30 and 100, with a modal
        /// MessageBox pausing each step until it is dismissed, and clears Ocupado at the end.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Ocupado = true;

            // Progreso Bar
            this.Progreso = -1; // <- Inicia Indeterminado o asociar al binding a una varibale -1
            MessageBox.Show("Espera...");

            this.Progreso = 30;
            MessageBox.Show("Espera...");

            this.Progreso = 100;
            MessageBox.Show("Espera...");

            this.Progreso = 100;
            Ocupado = false;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Only records the answer; callers read App.SessionBotonDialogo to learn which button
            // was pressed.
            App.SessionBotonDialogo = "OK";
        }

    }



}
