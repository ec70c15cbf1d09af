/*
 * Lets the user choose a company. When the progress bar loads, the available companies for
 * App.SessionUsuario are fetched on a background thread; a single row is selected automatically,
 * otherwise the list is filled and Aceptar is enabled. The Codigo, Sucursal and NombreComercial
 * fields, set from columns 0 to 2 of the selected row, are shared by the selection handler and
 * SeleccionarEmpresa. The dialog always closes through btnCancelar's command, and
 * App.SessionBotonDialogo ("Aceptar" or "Cancelar") carries the result.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelviVan.ucPopups
{
    public partial class ucSeleccionaEmpresa : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor
        /// </summary>
        public ucSeleccionaEmpresa()
        {
            InitializeComponent();
         
        }

        /// <summary>
        /// Variables globales
        /// </summary>
        private System.Data.DataTable Tabla;
        private string Error;

        private string Codigo = "";
        private string Sucursal = "";
        private string NombreComercial = "";


        /// <summary>
        /// Rellenar la lista
        /// </summary>
        private void LlenarListado()
        {
            // Runs on the UI thread, so the window stays unresponsive for 1.5 seconds before the
            // list appears.
            Thread.Sleep(1500);

            // A non-empty error here ends the whole application instead of only closing the
            // dialog.
            if (Error != "")
            {
                logger.Error(Error, "Error Obteniendo las empresas.");
                Application.Current.Shutdown();
            }
            else
            {
                try
                {
                    lstListaEmpresas.ItemsSource = Tabla.DefaultView;
                    lstListaEmpresas.SelectedIndex = 0;
                    // Defaults the answer to "Cancelar", so closing the dialog without choosing a
                    // company reports a cancel.
                    App.SessionBotonDialogo = "Cancelar";
                    // Focus is queued at Background priority so it runs after higher-priority
                    // dispatcher work, such as layout of the new items.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => lstListaEmpresas.Focus()));
                }
                catch (Exception Excepcion)
                {
                    logger.Error(Excepcion, "Error listando las empresas");
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Seleccionar empresa
        /// </summary>
        private async Task SeleccionarEmpresa()
        {
            try
            {
                // Input is disabled while the await is pending, so a second click or double-click
                // cannot start another selection.
                barAvance.Visibility = Visibility.Visible;
                lstListaEmpresas.IsEnabled = false;
                btnAceptar.IsEnabled = false;

                App.SessionNombreDialogo = "ElegirEmpresa";
                App.SessionBotonDialogo = "Aceptar";
                App.SessionValor01Dialogo = "";

                var WM = new clsSelvenix.clsWpfModelo();

                // The model calls run on a thread pool thread; Error is written from there and
                // read after the await.
                await Task.Run(() =>
                {
                    WM.ValoresSesionEmpresa(Codigo, Sucursal, NombreComercial);

                    WM.EmpresaSeleccionada(out Error, Codigo, App.SessionCurrentUser, App.SessionContrasenaUsuario);

                    // Turning the error text into an exception sends control to the catch, which
                    // resets the answer to "Cancelar".
                    if (!string.IsNullOrEmpty(Error))
                        throw new Exception("Error seleccionando la empresa: " + Error);
                });
            }
            catch (Exception ex)
            {
                // On failure the dialog closes with "Cancelar" as the result.
                logger.Error(ex, "Error seleccionando la empresa.");
                App.SessionBotonDialogo = "Cancelar";
            }

            // Reached on both success and failure, so the answer comes only from
            // App.SessionBotonDialogo and not from which button closed the dialog.
            btnCancelar.Visibility = Visibility.Visible;
            btnCancelar.Command.Execute(null);
        }

        /// <summary>
        /// Botón selecionar empresa
        /// </summary>
        private async void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            await SeleccionarEmpresa();
        }


        /// <summary>
        /// Doble Click - Selecciona la empresa
        /// </summary>
        private async void lstListaEmpresas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await SeleccionarEmpresa();
        }


        /// <summary>
        /// Obtiene las empresas disponibles
        /// </summary>
        private async void barAvance_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await ObtenerEmpresas();

                // For example, one row selects that company at once without showing the list,
                // while three rows fill the list for the user to choose from.
                if (Tabla.Rows.Count == 1)
                {
                    Codigo = Tabla.Rows[0][0].ToString();
                    Sucursal = Tabla.Rows[0][1].ToString();
                    NombreComercial = Tabla.Rows[0][2].ToString();

                    await SeleccionarEmpresa();
                }
                else
                {
                    barAvance.Visibility = Visibility.Hidden;
                    btnAceptar.IsEnabled = true;
                    LlenarListado();
                }
            }
            catch
            {
                // Any failure while loading, including an empty table rejected by ObtenerEmpresas,
                // closes the dialog with "Cancelar".
                App.SessionBotonDialogo = "Cancelar";
                btnCancelar.Visibility = Visibility.Visible;
                btnCancelar.Command.Execute(null);
            }
        }

        private async Task ObtenerEmpresas()
        {
            var WM = new clsSelvenix.clsWpfModelo();

            await Task.Run(() =>
            {
                Tabla = WM.EmpresasDisponibles(out Error, App.SessionUsuario, "");

                // A null table, zero rows or any error text all throw, so callers can rely on
                // Tabla holding at least one row after a successful await.
                if (Error != "" || Tabla == null || Tabla.Rows.Count == 0)
                    throw new Exception("Error: Usuario o contraseña incorrectos " + Error);
            });
        }

        private void lstListaEmpresas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are DataRowView because ItemsSource is Tabla.DefaultView; when the selection
            // is cleared the item is null and the previous values stay in place.
            DataRowView Fila = (DataRowView)lstListaEmpresas.SelectedItem;

            if (Fila != null)
            {
                Codigo = Fila.Row.ItemArray[0].ToString();
                Sucursal = Fila.Row.ItemArray[1].ToString();
                NombreComercial = Fila.Row.ItemArray[2].ToString();
            }
        }
    }
}
