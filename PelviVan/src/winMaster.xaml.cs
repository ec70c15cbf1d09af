/*
 * Main window of a point-of-sale desktop client. It opens tabs for sales, collections, clients and
 * articles, and guards window closing and logout so that a walk-in sale with a balance cannot be
 * left unpaid. It syncs data in the background and stores printer, cash-drawer, scale, font and
 * sync-interval choices through several data-access objects. It also hosts a fingerprint
 * enrollment control. Startup runs in order: the constructor, then DialogHost_Loaded (company
 * pick), then createNewVentaTab (pending sales, saved settings, automatic sync). Static printer
 * and format fields are exposed to other classes through the obtener* getters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DPFP;
using DPFP.Capture;
using DPFP.Gui.Enrollment;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using DrasaLor.clsSelvenix;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.ucPopups;
using PelviVan.winDialogos;

namespace PelviVan
{
    /// <summary>
    ///     Interaction logic for winMaster.xaml
    /// </summary>
    public partial class winMaster : Window
    {
        /// <summary>
        /// Printer chosen in cmbImpresoras. It is static so obtenerImpresora can hand it to other
        /// classes, and the corte de caja reprint in CerrarCaja reads it too.
        /// </summary>
        private static string _nombreImpresora = "";
        /// <summary>
        /// Drawer setting from cmbAbrirCajon or the AbrirCajon configuration.
        /// ConfiguracionesPredeterminadas falls back to "No" when nothing is stored, and the value
        /// is passed to WM.AbrirCajon with _ImpresoraCajon.
        /// </summary>
        private static string _AbrirCajon = "";
        /// <summary>
        /// Printer used for the cash drawer. When no value is stored it falls back to the printer
        /// saved as NombreImpresora.
        /// </summary>
        private static string _ImpresoraCajon = "";
        /// <summary>
        /// Font family chosen in the style combo, kept in memory after being saved per user as
        /// EstiloFuente.
        /// </summary>
        private static string TipoFuente = "";

        private controllers.clsDocumentoVenta DocumentoVenta;
        /// <summary>
        /// Font size chosen in cmbFontSize, saved per user as SizeFont.
        /// ConfiguracionesPredeterminadas declares a local of the same name, so that method does
        /// not touch this field.
        /// </summary>
        private static string TamFuente;

        /// <summary>
        /// Static reference to this window's snackbar, reassigned in the constructor and in
        /// MostrarSnackBar so other classes can reach the current one.
        /// </summary>
        public static Snackbar Snackbar;
        /// <summary>
        /// Each access builds a new data-access object; nothing is cached between calls.
        /// </summary>
        private DrasaLor.clsSelvenix.clsAccesoDatos ad => new DrasaLor.clsSelvenix.clsAccesoDatos();
        /// <summary>
        /// Data access pointed at the local database folder. It must be set up in the constructor
        /// before CaptarMascara runs, because that method queries through it.
        /// </summary>
        private clsAccesoDatosGeneral Ad;
        /// <summary>
        /// Fingerprint data holder. Its OnChange event pushes the mask back to the enrollment
        /// control, and its Templates array receives enrolled templates by finger index.
        /// </summary>
        private clsSelvenix.AppData Data;
        /// <summary>
        /// Set once a fingerprint permission check succeeds, so option 6 of the side menu asks for
        /// a fingerprint only once per window.
        /// </summary>
        private bool verificadoInicial = false;
        /// <summary>
        /// Print format for the cash cut, loaded in ConfiguracionesPredeterminadas. It names the
        /// text file opened by btnEditarFormatoImpresion_Click.
        /// </summary>
        private string _FormatoImpresion = "";
        private int countIndex = 0;
        /// <summary>
        /// Combined mask of the current user's active enrolled fingers: the sum of the Mascara
        /// column over Activo rows in usuarioshuellas.
        /// </summary>
        private int Mascara = 0;
        /// <summary>
        /// Mask change from the last enroll or delete, i.e. the value written to or matched in the
        /// usuarioshuellas row.
        /// </summary>
        private int MascaraIndividual = 0;
        /// <summary>
        /// Upper limit on enrolled fingers, passed to both the enrollment control and Data.
        /// </summary>
        private int MaxCount = 10;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// verBoton defaults to true, so the sync button starts visible.
        /// </summary>
        public static readonly DependencyProperty PropiedadverBoton = DependencyProperty.Register("verBoton", typeof(bool), typeof(winMaster), new UIPropertyMetadata(true));
        /// <summary>
        /// verProgreso defaults to false and valorProgreso (next line) to 0. The sync methods set
        /// the three values together to swap the button and the progress display.
        /// </summary>
        public static readonly DependencyProperty PropiedadverProgreso = DependencyProperty.Register("verProgreso", typeof(bool), typeof(winMaster), new UIPropertyMetadata(false));
        public static readonly DependencyProperty PropiedadvalorProgreso = DependencyProperty.Register("valorProgreso", typeof(int), typeof(winMaster), new UIPropertyMetadata(0));

        /// <summary>
        /// Setup order: Ad is created before CaptarMascara, and Data.OnChange is wired before the
        /// mask is loaded, so the enrollment control gets the stored mask. The welcome snackbar
        /// waits 2.5 seconds on a pool thread; its continuation runs on the UI context, so the
        /// enqueue happens on the dispatcher.
        /// </summary>
        public winMaster()
        {

            InitializeComponent();
            LlenarCmbFontSize();
            Ad = new clsAccesoDatosGeneral();
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            Data = new clsSelvenix.AppData();
            Data.OnChange += () =>
            {
                ExchangeData(false);
            };
            CaptarMascara();
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(2500);
            }).ContinueWith(t =>
            {
                MainSnackbar.MessageQueue.Enqueue("Bienvenido a PelviVan.0 para Windows");
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // The window's DataContext wraps the snackbar queue; MostrarSnackBar replaces it the
            // same way after each message.
            DataContext = new clsMostrarSnackBar(MainSnackbar.MessageQueue);
            Snackbar = MainSnackbar;

            // Any failure listing printers or serial ports is swallowed, leaving the combos with
            // whatever was already added.
            try
            {
                //Lee las impresoras instaladas
                foreach (String impresora in PrinterSettings.InstalledPrinters)
                {
                    cmbImpresoras.Items.Add(impresora);
                    cmbImpresoraCajon.Items.Add(impresora);
                }

                //Lee los puertos del equipo
                String[] ListaPuertos = SerialPort.GetPortNames();
                // Each port found overwrites App.SessionBasculaPort, so it ends holding the last
                // port listed. ConfiguracionesPredeterminadas later replaces it with the stored
                // PuertoBascula.
                foreach (String Puerto in ListaPuertos)
                {
                    App.SessionBasculaPort = Puerto;
                    cmbBascula.Items.Add(Puerto);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s. Convert.ToString turns a null into an empty string, so null input yields
        /// "".
        /// </summary>
        private static string SqlTexto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Adds the stored format first and then the fixed Ticket and Nota entries. If the stored
        /// value equals one of those, it appears twice. The stored value is also copied to
        /// _Formato, which obtenerFormato returns.
        /// </summary>
        private void LlenarCmbFormatoImpresion()
        {
            PelviVan.controllers.clsConfiguracion Configuracion = new controllers.clsConfiguracion();
            string Formato = Configuracion.obtenerConfiguracionNoBoleana("FormatoImpresion", "Venta", "");
            cmbFormatoImpresion.Items.Add(Formato);
            cmbFormatoImpresion.Items.Add("Ticket");
            cmbFormatoImpresion.Items.Add("Nota");
            cmbFormatoImpresion.SelectedValue = Formato;
            _Formato = Formato;
        }

        /// <summary>
        /// Cambiar_Estados returns false when a walk-in sale still has a balance; cancelling the
        /// event keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Cambiar_Estados() == false) e.Cancel = true;
        }

        /// <summary>
        /// If the first DialogHost.Show throws, it waits three seconds and tries once more; a
        /// second failure is reported in a message box.
        /// </summary>
        private async Task MostrarCargaEmpresas()
        {
            var Popup = new ucPopupCargando("Cargando datos, espere unos minutos...");
            try
            {
                await DialogHost.Show(Popup, "RootDialog");
            }
            catch
            {
                try
                {
                    Thread.Sleep(3000);
                    await DialogHost.Show(Popup, "RootDialog");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("No inicio la carga de la empresa. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Entry point for the sales area. CargarVentas offers pending sales first and leaves
        /// SessionBotonDialogo as "Cancelar" when none is accepted, in which case a blank sale tab
        /// opens on the dispatcher. Saved settings and the sync interval are then loaded before an
        /// automatic sync is attempted.
        /// </summary>
        private async void createNewVentaTab()
        {
            txtTitulo.Text = App.SessionSucursal + " - " + App.SessionNombreComercial + " - " + "[ " + App.SessionUsuario + " ]";
            await CargarVentas();
            if (App.SessionBotonDialogo == "Cancelar") await Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.CrearFicha("Venta", new ucMDI.ucDocumento("", "venta"))));

            //Mostrar Configuraciones Predeterminadas
            ConfiguracionesPredeterminadas();
            selectSyncTime();
            // The progress display is turned on before SincronizarAutomatico, which may or may not
            // start a sync depending on elapsed time.
            verProgreso = true;
            valorProgreso = 0;
            SincronizarAutomatico();
        }

        /// <summary>
        /// Reads the user's four permission flags. Each is stored as a number and converted through
        /// int to bool, so any nonzero value is true: "1" shows a button and "0" collapses it.
        /// Except for DatosSubir, a denied permission also collapses the matching panel. With no
        /// matching user row nothing changes.
        /// </summary>
        private void VerificarPermisos()
        {
            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            String Error = "";
            DataTable dt = accesoDatos.RegistroConsultado(out Error, "SELECT ClientesConsultar, ArticulosConsultar, CobrosCrear, DatosSubir FROM  Usuarios WHERE Usuario='" + SqlTexto(App.SessionUsuario) + "' AND CodigoEmpresa ='" + SqlTexto(App.SessionCodigo) + @"'");
            if (dt.Rows.Count > 0)
            {
                bool ClientesConsultar = Convert.ToBoolean(Convert.ToInt32(dt.Rows[0]["ClientesConsultar"].ToString()));
                bool ArticulosConsultar = Convert.ToBoolean(Convert.ToInt32(dt.Rows[0]["ArticulosConsultar"].ToString()));
                bool CobrosCrear = Convert.ToBoolean(Convert.ToInt32(dt.Rows[0]["CobrosCrear"].ToString()));
                bool DatosSubir = Convert.ToBoolean(Convert.ToInt32(dt.Rows[0]["DatosSubir"].ToString()));

                if (ClientesConsultar == true) BtnClientes.Visibility = Visibility.Visible;
                else
                {
                    BtnClientes.Visibility = Visibility.Collapsed;
                    PanelClientes.Visibility = Visibility.Collapsed;
                }
                if (ArticulosConsultar == true) BtnArticulos.Visibility = Visibility.Visible;
                else
                {
                    BtnArticulos.Visibility = Visibility.Collapsed;
                    PanelArticulos.Visibility = Visibility.Collapsed;
                }
                if (CobrosCrear == true) BtnCobranza.Visibility = Visibility.Visible;
                else
                {
                    BtnCobranza.Visibility = Visibility.Collapsed;
                    PanelCobranza.Visibility = Visibility.Collapsed;
                }
                if (DatosSubir == true) BtnSubirDatos.Visibility = Visibility.Visible;
                else BtnSubirDatos.Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Side-menu dispatcher. Releases that land on a scrollbar are ignored, then SelectedIndex
        /// picks the action: 0 ventas, 1 cobranza, 2 clientes, 3 artículos, 4 open cash box, 5
        /// close cash box, 6 toggle the fingerprint panel.
        /// </summary>
        private async void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //This finds what UI Element the mouse up is being performed on
            var dep = Mouse.Captured as DependencyObject;
            // Walks up from the captured element; finding a ScrollBar means the user was scrolling
            // the list, not choosing an item.
            while (dep != null)
            {
                //then climbs the tree looking for a scrollbar, if found, we would want to exit without making menu selections
                if (dep is ScrollBar) return;
                dep = VisualTreeHelper.GetParent(dep);
            }
            //after passing the above checks, you find which ListView Item was clicked on then can make your selection based on the appropriate information
            //Menu Ventas
            if (lisMenu.SelectedIndex == 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => createNewVentaTab()));
            }
            //Menu Cobranza
            else if (lisMenu.SelectedIndex == 1)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.CrearFicha("Cobranza", new ucMDI.ucListadosCobranza())));
            }
            //Menu Clientes
            else if (lisMenu.SelectedIndex == 2)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.CrearFicha("Clientes", new ucMDI.ucListadoClientes())));
            }
            // Menu Productos
            else if (lisMenu.SelectedIndex == 3)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.CrearFicha("Articulos", new ucMDI.ucListadoArticulos())));
            }
            // Abrir Caja
            else if (lisMenu.SelectedIndex == 4)
            {
                var Caja = new ucCajaApertura();
                DialogHost.Show(Caja, "RootDialog");
            }
            // cerrar Caja
            else if (lisMenu.SelectedIndex == 5)
            {
                CerrarCaja();
            }
            else if (lisMenu.SelectedIndex == 6)
            {
                // Users without ClientesModificar must pass the fingerprint check the first time.
                // verificadoInicial lets later toggles skip it, and a failed check leaves the
                // panel as it was.
                if (!PermisoModificar() && !verificadoInicial)
                {
                    clsPermisosHuella Permiso = new clsPermisosHuella();
                    await DialogHost.Show(Permiso, "RootDialog");
                    if (Permiso.verificado)
                    {
                        verificadoInicial = true;
                        if (FormaEnrroll.IsEnabled)
                        {
                            FormaEnrroll.IsEnabled = false;
                            FormaEnrroll.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            FormaEnrroll.IsEnabled = true;
                            // The mask is reloaded from the database each time the panel is
                            // opened, so the control shows the current active fingers.
                            CaptarMascara();
                            FormaEnrroll.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (FormaEnrroll.IsEnabled)
                    {
                        FormaEnrroll.IsEnabled = false;
                        FormaEnrroll.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        FormaEnrroll.IsEnabled = true;
                        CaptarMascara();
                        FormaEnrroll.Visibility = Visibility.Visible;
                    }
                }
                // Option 6 and unknown indexes return here, so only options 0 to 5 reach the line
                // that unchecks the menu toggle.
                return;
            }
            else return;
            MenuToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Returns false only when ClientesModificar reads "0" or the lookup throws, for example
        /// when no row matches and Rows[0] fails. Any other stored text counts as permission. The
        /// company code is written with an E prefix in the query.
        /// </summary>
        private bool PermisoModificar()
        {
            try
            {
                DataTable permiso = new DataTable();
                string Error = "";
                string Operacion = "";
                permiso = ad.RegistroConsultado(out Error, "SELECT ClientesModificar FROM usuarios WHERE Usuario = '" + SqlTexto(App.SessionUsuario) + "' AND CodigoEmpresa = 'E" + SqlTexto(App.SessionCodigoEmpresa) + "'");
                Operacion = permiso.Rows[0][0].ToString();

                return Operacion != "0";
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A non-empty Error from Helper.revisarCaja sends the flow to the reprint offer instead of
        /// the close dialog. On "Aceptar" the CorteCaja report goes to the selected printer. If a
        /// cortecaja row with Estado 'Cerrada' exists, data is uploaded with SubirDatos called with
        /// true.
        /// </summary>
        private async void CerrarCaja()
        {
            string Error;
            Helper.revisarCaja(out Error);
            if (Error != "")
            {
                ucPopupPregunta popupPregunta = new ucPopupPregunta(Error + " ¿Deseas reimprimir el ultimo corte realizado?");
                await DialogHost.Show(popupPregunta, "RootDialog");
                if (App.SessionBotonDialogo == "Aceptar")
                {
                    clsWpfModelo WM = new clsWpfModelo();
                    WM.ImprimirPDF(_nombreImpresora, "CorteCaja", "1");
                }

                clsAccesoDatos Acceso = new clsAccesoDatos();
                string FolioCaja = Acceso.DatoTablas("SELECT Folio FROM [Tabla]cortecaja WHERE Estado='Cerrada'", "");
                if (FolioCaja != "")
                {
                    ucCajaCierre CerrarCaja = new ucCajaCierre();
                    clsSincronizar Sincronizar = new clsSincronizar();
                    Sincronizar.SubirDatos(out Error, true);
                }
            }
            else
            {
                ucCajaCierre Caja = new ucCajaCierre();
                await DialogHost.Show(Caja, "RootDialog");
            }
        }

        /// <summary>
        /// Shows a popup titled with the clicked button's caption, filled with the text returned by
        /// GD.Main.
        /// </summary>
        private async void MenuPopupButton_OnClick(object sender, RoutedEventArgs e)
        {
            var sampleMessageDialog = new ucPopupAviso(((Button)sender).Content.ToString());
            var GD = new clsGoogleDrive();
            string ListaArchivos;

            GD.Main(out ListaArchivos);
            sampleMessageDialog.txtMensaje.Text = ListaArchivos;
            await DialogHost.Show(sampleMessageDialog, "RootDialog");
        }

        private void EliminarFicha_Click(object sender, RoutedEventArgs e)
        {
            EliminarFicha(sender);
        }

        /// <summary>
        /// Titles of the form "Venta;F1" are split: the tab's Name becomes F1 and the header shows
        /// "Venta". EliminarFicha uses that Name to find the sale behind the tab, while other tabs
        /// keep an empty Name.
        /// </summary>
        private void CrearFicha(string titulo, object contenido)
        {
            var t = new TabItem { HeaderTemplate = (DataTemplate)Resources["ficha"] };
            if (titulo.Contains("Venta;"))
            {
                var partes = titulo.Split(';');
                t.Name = partes[1];
                titulo = partes[0];
            }
            var h = new EncabezadoTab() { Titulo = titulo, TabItemObj = t };
            t.Header = h;
            t.Content = contenido;
            tabDocumentos.Items.Add(t);
            t.Focus();
        }

        /// <summary>
        /// The close button's Tag carries its TabItem. For a sale tab, closing is refused when the
        /// document's client has the same name as the predefined walk-in client and its balance is
        /// above zero. Otherwise the sale goes back to Capturando. That state change happens before
        /// the fingerprint check below, which can still keep a Clientes tab open.
        /// </summary>
        private void EliminarFicha(object sender)
        {
            DrasaLor.clsSelvenix.clsAccesoDatos accesoDatos = new DrasaLor.clsSelvenix.clsAccesoDatos();
            
            Button boton = sender as Button;
            var tabItem = boton.Tag as TabItem;
            //Se modifica el estado con el que lo capturo
            if (tabItem.Name != "")
            {
                decimal Saldos = 0;
                string Cliente = "";
                DataTable c = (ClienteMostrador(tabItem.Name));
                if (c != null && c.Rows.Count > 0)
                {
                    // ClienteMostrador columns are 0 Codigo, 1 Folio, 2 Saldo and 3 NombreEmpresa,
                    // so index 3 is the client name and index 2 the balance.
                    Cliente = c.Rows[0][3].ToString();
                    Saldos = Convert.ToDecimal(c.Rows[0][2].ToString());
                }
                string NombreCliente = accesoDatos.DatoTablas("SELECT NombreEmpresa FROM [Tabla]clientes WHERE Codigo = '" + SqlTexto(App.SessionClientePredefinido) + "';", "");
                if (Cliente == NombreCliente && Cliente !="" && Saldos>0)
                {
                    ucPopupAviso popup;
                    popup = new ucPopupAviso("Aún no se ha cobrado la venta en Mostrador");
                    DialogHost.Show(popup, "RootDialog");
                    return;
                }
                
                
              
                controllers.clsDocumentoVenta Doc = new controllers.clsDocumentoVenta();
                Doc.CambiarEstadoDocumento("venta", tabItem.Name, "Capturando");
            }
            if (tabItem.Content.ToString().Contains("Clientes") && App.SessionCargandoDatos.Contains("Capturando Huella"))
            {
                MessageBox.Show(App.SessionCargandoDatos + "Aun se estan capturando huellas, verifique");
            }
            else tabDocumentos.Items.Remove(tabItem);
        }

        /// <summary>
        /// SessionValor01Dialogo is reset to "0" before the sales flow starts.
        /// </summary>
        private void Ventas_Click(object sender, RoutedEventArgs e)
        {
            App.SessionValor01Dialogo = "0";
            createNewVentaTab();
        }

        private void Cobranza_Click(object sender, RoutedEventArgs e)
        {
            CrearFicha("Cobranza", new ucMDI.ucListadosCobranza());
        }

        private void Clientes_Click(object sender, RoutedEventArgs e)
        {
            CrearFicha("Clientes", new ucMDI.ucListadoClientes());
        }

        private void Articulos_Click(object sender, RoutedEventArgs e)
        {
            CrearFicha("Articulos", new ucMDI.ucListadoArticulos());
        }

        private void AbrirCaja_Click(object sender, RoutedEventArgs e)
        {
            var Caja = new ucCajaApertura();
            DialogHost.Show(Caja, "RootDialog");
        }

        private void CerrarCaja_Click(object sender, RoutedEventArgs e)
        {
            CerrarCaja();
        }

        /// <summary>
        /// Hides the button and shows the progress display from zero; SincronizarDatos restores
        /// both when it finishes or when it cannot run.
        /// </summary>
        private async void Sincronizar_Click(object sender, RoutedEventArgs e)
        {
            verBoton = false;
            verProgreso = true;
            valorProgreso = 0;
            await SincronizarDatos();
        }

        private void PanelAdministracion_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("www.panel-control.example");
        }

        /// <summary>
        /// Joins the sale with its receiving client. The result has at most the rows for one folio,
        /// with columns Codigo, Folio, Saldo and NombreEmpresa in that order.
        /// </summary>
        private DataTable ClienteMostrador(string Folio)
        {
            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            string Error = "";
            DataTable Lista = new DataTable();
            string Consulta = "SELECT [Tabla]clientes.Codigo, [Tabla]documentoventa.Folio, [Tabla]documentoventa.Saldo ," +
                              "[Tabla]clientes.NombreEmpresa " +
                              "FROM [Tabla]clientes " +
                              "INNER JOIN [Tabla]documentoventa ON [Tabla]clientes.Codigo = [Tabla]documentoventa.ReceptorFacturacion " +
                              "WHERE [Tabla]documentoventa.Folio= '" + SqlTexto(Folio)  + "';";
            Lista = accesoDatos.RegistroConsultado(out Error, Consulta);
        
            return Lista;
        }
         
        /// <summary>
        /// A non-empty SessionCargandoDatos means a background load is running; its text is shown
        /// and the exit waits. Otherwise open sales must pass Cambiar_Estados before shutdown.
        /// </summary>
        private void Salir_Click(object sender, RoutedEventArgs e)
        {
            if (App.SessionCargandoDatos == "")
            {
                if (Cambiar_Estados() == false) return;
                Application.Current.Shutdown();
            }
            else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
        }

        private async Task MostrarListadoEmpresas()
        {
            var MostrarListado = new ucSeleccionaEmpresa();
            await DialogHost.Show(MostrarListado, "RootDialog");
        }

        /// <summary>
        /// Startup sequence after the dialog host loads: a short pause, then the company picker.
        /// "Cancelar" returns to the login window. Otherwise permissions are applied, the sales
        /// flow starts, and the initial company data load runs when the picker asked for it with
        /// "LlenarBDEmpresa". The print-format combo is filled on both paths.
        /// </summary>
        private async void DialogHost_Loaded(object sender, RoutedEventArgs e)
        {
            
            Thread.Sleep(2000);
            await MostrarListadoEmpresas();
            if (App.SessionBotonDialogo == "Cancelar")
            {
                winInicioSesion Sesion = new winInicioSesion();
                Sesion.Show();
                Close();
            }
            else
            {
                VerificarPermisos();
                createNewVentaTab();
                if (App.SessionValor01Dialogo == "LlenarBDEmpresa")
                {
                    await LlenarBDEmpresa();
                }
            }
            LlenarCmbFormatoImpresion();
        }

        /// <summary>
        /// Same guard as Salir_Click, but it reopens the login window instead of ending the
        /// application.
        /// </summary>
        private void Sesion_Click(object sender, RoutedEventArgs e)
        {
            if (App.SessionCargandoDatos == "")
            {
                if (Cambiar_Estados() == false) return;
                winInicioSesion Sesion = new winInicioSesion();
                Sesion.Show();
                Close();
            }
            else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
        }

        /// <summary>
        /// Goes through temporary sales ('En Proceso' with TMP in the folio). The first one
        /// belonging to the walk-in client with a balance above zero shows a warning and returns
        /// false. Earlier rows in the loop have already been set back to Capturando by then. If the
        /// query reports an error, no row is checked and the method returns true.
        /// </summary>
        private bool Cambiar_Estados()
        {
            string Error = "";
            DrasaLor.clsSelvenix.clsAccesoDatos accesoDatos = new DrasaLor.clsSelvenix.clsAccesoDatos();
            controllers.clsDocumentoVenta Doc = new controllers.clsDocumentoVenta();
            DataTable Proceso = new DataTable();
            Proceso = accesoDatos.RegistroConsultado(out Error, "SELECT Folio FROM [Tabla]documentoventa WHERE Estado = 'En Proceso' AND Folio LIKE '%TMP%'");
            string NombreCliente = accesoDatos.DatoTablas("SELECT NombreEmpresa FROM [Tabla]clientes WHERE Codigo = '" + SqlTexto(App.SessionClientePredefinido) + "';", "");
            if (Error == "")
            {
                for (int i = 0; i < Proceso.Rows.Count; i++)
                {
                    DataTable Datos = (ClienteMostrador(Proceso.Rows[i][0].ToString()));
                    if (Datos != null && Datos.Rows.Count > 0 && Datos.Rows[0][3].ToString() == NombreCliente)
                    {
                        if(Convert.ToDecimal(Datos.Rows[0][2].ToString()) > 0) {
                            ucPopupAviso popup;
                            popup = new ucPopupAviso("Aún no se ha cobrado la venta en Mostrador");
                            DialogHost.Show(popup, "RootDialog");
                            return false;
                        }
                    }
                        // Sales of other clients, or walk-in sales with zero balance, are released
                        // back to Capturando so they can be picked up again.
                        Doc.CambiarEstadoDocumento("venta", Proceso.Rows[i][0].ToString(), "Capturando");
                }
            }
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the company's initial data on a pool thread. An empty Error becomes the success
        /// text, and the snackbar update is marshalled back through the dispatcher.
        /// </summary>
        private async Task LlenarBDEmpresa()
        {
            string Error = "";
            clsWpfModelo WM = new clsWpfModelo();
            await Task.Run(() =>
            {
                //Crear la base de datos tomar como base la actual.
                WM.DatosInicialesEmpresa(out Error, App.SessionCodigo, App.SessionCurrentUser, App.SessionContrasenaUsuario);
                if (Error == "") Error = "Se completo la carga inicial de datos de la empresa";

                Dispatcher.Invoke(() =>
                {
                    MostrarSnackBar(Error);
                });
            });
        }

        /// <summary>
        /// Syncs when the minutes since UltimaSincronizacion exceed the Sync setting and a cash-box
        /// folio is open. Example: last sync 10:00, now 10:07, Sync "5" gives 7 &gt; 5, so it
        /// syncs. An empty Sync counts as 0. A stored date that fails to parse ends in the empty
        /// catch without syncing.
        /// </summary>
        public async void SincronizarAutomatico()
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            controllers.clsConfiguracion Conf = new controllers.clsConfiguracion();
            try
            {
                String UltimaSincronizacion = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'", "");
                DateTime Sincronizacion = Convert.ToDateTime(UltimaSincronizacion);
                DateTime Actual = Acceso.Fecha();
                // The cast truncates, so 4.9 elapsed minutes count as 4.
                int Minutos = (int)(Actual - Sincronizacion).TotalMinutes;
                string MinConfig = Acceso.DatoConfiguracion("Sync", "", "");
                if (MinConfig == "") MinConfig = "0";
                if (Minutos > Convert.ToInt32(MinConfig))
                {
                    if (App.SessionFolioCaja != "") SincronizarDatos();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Metodo para mandar llamar toda la informacion de el metodo de Subir y descargar datos
        /// </summary>
        /// <returns></returns>
        private async Task SincronizarDatos()
        {

            // SessionCargandoDatos non-empty means another load is running, so the sync is skipped
            // and the button is restored at once.
            if (App.SessionCargandoDatos == "")
            {
                await Task.Run(() =>
                {
                    string Error = "";
                    if (hayInternet() == true)
                    {
                        clsSincronizar Sincro = new clsSincronizar();
                        clsAccesoDatos Acceso = new clsAccesoDatos();
                        // The start time is taken before uploading, so the saved
                        // UltimaSincronizacion marks when this sync began, not when it ended.
                        string FechaInicio = Acceso.FechaIngles();
                        // Uploads first and then downloads. An upload error is shown, but the
                        // download still runs and its Error replaces the upload one.
                        Sincro.SubirDatos(out Error, false);
                        if (Error != "") MessageBox.Show(Error);
                        Sincro.SincronizarDatos(out Error, null);
                        if (Error == "") Error = "Sincronizacion terminada correctamente.";
                        Acceso.GuardarenConfiguraciones("UltimaSincronizacion", FechaInicio, "", "", "");

                        // The work runs on a pool thread, so the snackbar and the dependency
                        // properties are updated through Dispatcher.Invoke.
                        Dispatcher.Invoke(() =>
                        {
                            MostrarSnackBar(Error);
                            verBoton = true;
                            verProgreso = false;
                            valorProgreso = 100;
                        });
                    }
                    else
                    {
                        MessageBox.Show("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                        Dispatcher.Invoke(() =>
                        {
                            verBoton = true;
                            verProgreso = false;
                        });
                    }
                });
            }
            else
            {
                MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                verBoton = true;
                verProgreso = false;
            }
        }

        /// <summary>
        /// Treats a successful DNS lookup of a well-known host name as being online. Any exception,
        /// such as a resolution failure, returns false.
        /// </summary>
        private bool hayInternet()
        {
            try
            {
                var googleDns = Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queues the message and resets the DataContext and the static Snackbar reference, as the
        /// constructor does.
        /// </summary>
        private void MostrarSnackBar(string Mensaje)
        {
            MainSnackbar.MessageQueue.Enqueue(Mensaje);
            DataContext = new clsMostrarSnackBar(MainSnackbar.MessageQueue);
            Snackbar = MainSnackbar;
        }

        /// <summary>
        /// Choosing a drawer printer calls WM.AbrirCajon at once with the current drawer setting,
        /// then saves the printer as ImpresoraCajon. A null selection throws inside the try and is
        /// shown in the snackbar.
        /// </summary>
        private void cmbImpresoraCajon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Error = "";
                _ImpresoraCajon = (sender as ComboBox).SelectedItem.ToString();
                clsWpfModelo WM = new clsWpfModelo();
                WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);
                clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
                Ad.DireccionBD = @"C:\Selvenix\PelviVan";
                Ad.Aplicacion = "WPF";
                if (_ImpresoraCajon != "" && _ImpresoraCajon != null) Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + SqlTexto(_ImpresoraCajon) + "' WHERE Dato='ImpresoraCajon'", "");
            }
            catch (Exception Ex)
            {
                MostrarSnackBar(Ex.Message);
            }
        }

        /// <summary>
        /// The save runs after the try, so if reading the selection fails, the previous
        /// App.SessionBasculaPort is stored as PuertoBascula.
        /// </summary>
        private void cmbBasculaPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                App.SessionBasculaPort = (sender as ComboBox).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MostrarSnackBar(ex.Message);
            }
            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            accesoDatos.GuardarenConfiguraciones("PuertoBascula", App.SessionBasculaPort, "", "", "");
        }

        /// <summary>
        /// The printer is saved per user as NombreImpresora. It is then written either as the label
        /// printer, when the active window is ListadoArticulos, or as the documents printer
        /// otherwise.
        /// </summary>
        private void cmbImpresoras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos accesoDatos = new clsAccesoDatos();
                _nombreImpresora = (sender as ComboBox).SelectedItem.ToString();
                accesoDatos.GuardarenUsuarioyReferenciaConfiguraciones("NombreImpresora", _nombreImpresora, "", App.SessionUsuario, "");
                string Error;
                clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
                Ad.DireccionBD = @"C:\Selvenix\PelviVan";
                Ad.Aplicacion = "WPF";
                if (App.SessionNombreVentana == "ListadoArticulos") Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + SqlTexto(_nombreImpresora) + "' WHERE Dato='ImpresoraEtiquetas'", "");
                else Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + SqlTexto(_nombreImpresora) + "' WHERE Dato='ImpresoraDocumentos'", "");
            }
            catch (Exception ex)
            {
                MostrarSnackBar(ex.Message);
            }
        }

        public static string obtenerImpresora()
        {
            return _nombreImpresora;
        }

        public static string obtenerAbrirCajon()
        {
            return _AbrirCajon;
        }

        public static string obtenerImpresoraCajon()
        {
            return _ImpresoraCajon;
        }

        /// <summary>
        /// Print format shared with other classes. It is set from the stored setting in
        /// LlenarCmbFormatoImpresion and from each format combo change.
        /// </summary>
        private static string _Formato = "";
        public static string obtenerFormato()
        {
            return _Formato;
        }

        private void _asignarImpresora(string NombreImpresora)
        {
            cmbImpresoras.Text = NombreImpresora;
        }

        private void cmbFuente_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos accesoDatos = new clsAccesoDatos();
                TipoFuente = (sender as ComboBox).SelectedItem.ToString();
                accesoDatos.GuardarenUsuarioyReferenciaConfiguraciones("EstiloFuente", TipoFuente, "", App.SessionUsuario, "");
            }
            catch (Exception ex)
            {
                MostrarSnackBar(ex.Message);
            }
        }

        /// <summary>
        /// Offers sizes 12 to 25 inclusive, fourteen entries, stored as ints.
        /// ConfiguracionesPredeterminadas selects among them with int values.
        /// </summary>
        private void LlenarCmbFontSize()
        {
            for (int i = 12; i <= 25; i++)
            {
               cmbFontSize.Items.Add(i);
            }
        }
        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos accesoDatos = new clsAccesoDatos();
                TamFuente = (cmbFontSize.SelectedItem).ToString();
                accesoDatos.GuardarenUsuarioyReferenciaConfiguraciones("SizeFont", TamFuente, "", App.SessionUsuario, "");
            }
            catch (Exception ex)
            {
                MostrarSnackBar(ex.Message);
            }
            cmbFontSize.SelectedItem = this.FontSize;
        }

        public bool verBoton
        {
            get { return (bool)this.GetValue(PropiedadverBoton); }
            set { this.SetValue(PropiedadverBoton, value); }
        }

        public bool verProgreso
        {
            get { return (bool)this.GetValue(PropiedadverProgreso); }
            set { this.SetValue(PropiedadverProgreso, value); }
        }

        public int valorProgreso
        {
            get { return (int)this.GetValue(PropiedadvalorProgreso); }
            set { this.SetValue(PropiedadvalorProgreso, value); }
        }

        /// <summary>
        /// Loads the saved settings into the controls. If either the font style or the size is
        /// missing, both fall back to Arial 20; otherwise the stored size is parsed with
        /// Convert.ToInt32. The value saved as NombreImpresora selects the documents printer and
        /// also serves as the drawer-printer fallback below.
        /// </summary>
        private void ConfiguracionesPredeterminadas()
        {
            controllers.clsConfiguracion Configuracion = new controllers.clsConfiguracion();
            DrasaLor.clsSelvenix.clsAccesoDatos Acceso = new DrasaLor.clsSelvenix.clsAccesoDatos();
            //TEXTO DE IMPRESIONES**************************************
            string NombreImpresora = Configuracion.obtenerConfiguracionNoBoleana("Printer", "SelectedPrinter", App.SessionCurrentUser);
            string Estilo = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='EstiloFuente'", "");
            string TamFuente = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'SizeFont'", "");
            //CONTROLES FISICOS
            string ImpCajon = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'NombreImpresora'", "");
            string Bascula = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'PuertoBascula'", "");
            //IMPRIMIR CORTE DE CAJA >
            string Formato = Configuracion.obtenerConfiguracionNoBoleana("FormatoImpresion", "CorteCaja", "");
            txtFormatoImpresion.Text = Formato;
            _FormatoImpresion = Formato;
            //USO DE CONTROLES EN HARDWARE
            if (Estilo == "" || Estilo == null || TamFuente == "" || TamFuente == null)
            {
                cmbEstiloFuente.SelectedItem = new System.Windows.Media.FontFamily("Arial");
                cmbFontSize.SelectedItem = 20;
            }
            else
            {
                int size = Convert.ToInt32(TamFuente);
                cmbEstiloFuente.SelectedItem = new System.Windows.Media.FontFamily(Estilo);
                cmbFontSize.SelectedItem = size;
            }
            // Setting these selections can raise the combos' SelectionChanged handlers, which
            // write the same values back to storage.
            cmbImpresoras.SelectedValue = ImpCajon;
            cmbBascula.SelectedValue = Bascula;
            App.SessionBasculaPort = Bascula;
            string Error;
            clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
            Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            Ad.Aplicacion = "WPF";
            _AbrirCajon = Ad.DatoConfiguracion(out Error, "AbrirCajon", "No");
            // With no ImpresoraCajon chosen, the printer saved as NombreImpresora is used for the
            // drawer.
            _ImpresoraCajon = Ad.DatoConfiguracion(out Error, "ImpresoraCajon", ImpCajon);
            if (_ImpresoraCajon == "") _ImpresoraCajon = ImpCajon;

            cmbImpresoraCajon.Text = _ImpresoraCajon;
            cmbAbrirCajon.Text = _AbrirCajon;
        }

        /// <summary>
        /// The items are text in the form "N Minutos"; selectSyncTime and the SelectionChanged
        /// handler depend on that format.
        /// </summary>
        private void timeToSyncCombo_Loaded(object sender, RoutedEventArgs e)
        {
            List<String> mins = new List<string>();
            mins.Add("3 Minutos");
            mins.Add("5 Minutos");
            mins.Add("10 Minutos");
            mins.Add("30 Minutos");
            mins.Add("60 Minutos");
            mins.Add("120 Minutos");
            mins.Add("240 Minutos");

            ComboBox combo = sender as ComboBox;
            combo.ItemsSource = mins;
        }

        /// <summary>
        /// Builds "N Minutos" from the stored Sync value. A stored number not in the list, or an
        /// empty one, matches no item and leaves nothing selected.
        /// </summary>
        private void selectSyncTime()
        {
            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            String minut = accesoDatos.DatoConfiguracion("Sync", "", "");

            timeToSyncCombo.SelectedItem = minut + " Minutos";
        }

        /// <summary>
        /// Keeps only the number before the space, so "30 Minutos" is saved as Sync "30", which
        /// SincronizarAutomatico compares against elapsed minutes.
        /// </summary>
        private void timeToSyncCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String timeToSync = timeToSyncCombo.SelectedItem.ToString();
            String[] parts = timeToSync.Split(' ');

            clsAccesoDatos accesoDatos = new clsAccesoDatos();
            accesoDatos.GuardarenConfiguraciones("Sync", parts[0], "", "", "");
        }

        /// <summary>
        /// Asks about each pending sale in turn. The first one accepted is marked En Proceso and
        /// opened in a tab named with its folio, and the loop stops, leaving later sales untouched.
        /// Each declined sale before it is deleted through EliminarVentaTMP. SessionBotonDialogo is
        /// set to "Cancelar" first so that, with no sales or all declined, createNewVentaTab opens
        /// a blank sale.
        /// </summary>
        public async Task CargarVentas()
        {
            controllers.clsDocumentoVenta Documento = new controllers.clsDocumentoVenta();
            DataTable Ventas = new DataTable();
            try
            {
                Ventas = Documento.CargarVentas();
                App.SessionBotonDialogo = "Cancelar";

                for (int i = 0; i < Ventas.Rows.Count; i++)
                {
                    ucPopupPregunta popupPregunta = new ucPopupPregunta("Deseas cargar y terminar la venta: " + Ventas.Rows[i]["Folio"].ToString());
                    await DialogHost.Show(popupPregunta, "RootDialog");
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        controllers.clsDocumentoVenta DocVE = new controllers.clsDocumentoVenta();
                        DocVE.CambiarEstadoDocumento("venta", Ventas.Rows[i]["Folio"].ToString(), "En Proceso");

                        CrearFicha("Venta;" + Ventas.Rows[i]["Folio"].ToString(), new ucMDI.ucDocumento(Ventas.Rows[i]["Folio"].ToString(), "venta"));
                        break;
                    }
                    else EliminarVentaTMP(Ventas.Rows[i]["Folio"].ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Undoes a temporary sale: each line's quantity goes back to stock, e.g. Existencias 5
        /// plus Cantidad 2 becomes 7, then the header and its lines are deleted. If an article
        /// lookup returns no value, Convert.ToDecimal throws before the deletes, and CargarVentas'
        /// catch ends its loop.
        /// </summary>
        private void EliminarVentaTMP(string folio)
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            DataTable ArticuloTMP;
            string Error = "";
            string Consulta = "SELECT CodigoArticulo, Cantidad FROM [Tabla]desgloseventa WHERE FolioDocumento = '" + SqlTexto(folio) + "'";
            ArticuloTMP = ad.RegistroConsultado(out Error, Consulta);
            decimal Existencia = 0;
            for (int i = 0; i < ArticuloTMP.Rows.Count; i++)
            {
                Consulta = "SELECT Existencias FROM [Tabla]articulos WHERE Codigo = '" + SqlTexto(ArticuloTMP.Rows[i]["CodigoArticulo"].ToString()) + "'";
                Existencia = Convert.ToDecimal(ad.DatoTablas(Consulta, ""));
                Consulta = "UPDATE [Tabla]articulos SET Existencias = " + (Convert.ToDecimal(ArticuloTMP.Rows[i]["Cantidad"].ToString()) + Existencia) + " WHERE Codigo = '" + SqlTexto(ArticuloTMP.Rows[i]["CodigoArticulo"].ToString()) + "'";
                ad.RegistroModificado(Consulta, "", "");
            }
            Consulta = "DELETE FROM [Tabla]documentoventa WHERE Folio = '" + SqlTexto(folio) + "'";
            ad.RegistroModificado(Consulta, "", "");
            Consulta = "DELETE FROM [Tabla]desgloseventa WHERE FolioDocumento = '" + SqlTexto(folio) + "'";
            ad.RegistroModificado(Consulta, "", "");
        }

        /// <summary>
        /// The combo's items are ComboBoxItem objects, so the text comes from Content. Only a
        /// non-empty value is saved as AbrirCajon, and any failure is ignored.
        /// </summary>
        private void cmbAbrirCajon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string Error;
            clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
            Ad.DireccionBD = @"C:\Selvenix\PelviVan";
            Ad.Aplicacion = "WPF";
            try
            {
                _AbrirCajon = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as String;
                if (_AbrirCajon != "" && _AbrirCajon != null) Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + SqlTexto(_AbrirCajon) + "' WHERE Dato='AbrirCajon'", "");
            }
            catch { }
        }

        private async void BtnPagos_Click(object sender, RoutedEventArgs e)
        {
            await PagarGasto();
        }

        /// <summary>
        /// Requires an open cash box, then shows the payment dialog in Pagos mode. On accept, the
        /// drawer opens and up to three amounts (Total3, Total2, Total), each with its own payment
        /// type, are registered as Gasto entries and printed. An empty amount counts as zero and is
        /// skipped; e.g. "", "150", "50" registers two entries. The final snackbar reflects only
        /// the last Error set.
        /// </summary>
        private async Task PagarGasto()
        {
            Helper.revisarCaja(out var Error);
            if (Error != "") { MessageBox.Show(Error); return; }
            ucCobro gasto = new ucCobro(0, "Pagos");
            await DialogHost.Show(gasto, "RootDialog");
            if (ucCobro.SePresionoAceptar())
            {
                clsWpfModelo WM = new clsWpfModelo();
                double ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal3());
                string folio = ucCobro.obtenerFolio();
                // The folio is stored in SessionValor02Dialogo before registering, since
                // RegistrarAbono receives it through that session value.
                App.SessionValor02Dialogo = folio;
                WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);
                if (ImporteAbono > 0)
                {
                    folio = ucCobro.obtenerFolio();
                    clsFinanzas Finanzas = new clsFinanzas();
                    Finanzas.RegistrarAbono(out Error, "Pagos", "",
                        ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(),
                        "0", ucCobro.obtenerTotal3(), ucCobro.obtenerTipoCobro3(), App.SessionTipoMoneda,
                        App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "",
                        App.SessionFolioCaja, "", "Gasto", "0", "Compra",
                        "Activo", App.SessionValor02Dialogo, "", App.SessionValor01Dialogo, "", "",
                        App.SessionCurrentUser, "", App.SessionCurrentUser);
                    WM.ImpresionModoTexto(out Error, folio, "Pagos", "1", true);
                }
                ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal2());
                if (ImporteAbono > 0)
                {
                    folio = ucCobro.obtenerFolio();
                    clsFinanzas Finanzas = new clsFinanzas();
                    Finanzas.RegistrarAbono(out Error, "Pagos", "",
                        ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(),
                        "0", ucCobro.obtenerTotal2(), ucCobro.obtenerTipoCobro2(), App.SessionTipoMoneda,
                        App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "",
                        App.SessionFolioCaja, "", "Gasto", "0", "Compra",
                        "Activo", App.SessionValor02Dialogo, "", App.SessionValor01Dialogo, "", "",
                        App.SessionCurrentUser, "", App.SessionCurrentUser);
                    WM.ImpresionModoTexto(out Error, folio, "Pagos", "1", true);
                }

                ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal());
                if (ImporteAbono > 0)
                {
                    folio = ucCobro.obtenerFolio();
                    clsFinanzas Finanzas = new clsFinanzas();
                    Finanzas.RegistrarAbono(out Error, "Pagos", "",
                        ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(),
                        "0", ucCobro.obtenerTotal(), ucCobro.obtenerTipoCobro(), App.SessionTipoMoneda,
                        App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "",
                        App.SessionFolioCaja, "", "Gasto", "0", "Compra",
                        "Activo", App.SessionValor02Dialogo, "", App.SessionValor01Dialogo, "", "",
                        App.SessionCurrentUser, "", App.SessionCurrentUser);
                    WM.ImpresionModoTexto(out Error, folio, "Pagos", "1", true);
                }
                if (Error == "") MostrarSnackBar("Se envio el documento a la impresora"); else MostrarSnackBar(Error);
            }
        }


        //Huella
        private void CaptarMascara()
        {
            

            Mascara = 0;
            string Error;
            DataTable MascarasDisponibles = new DataTable();
            MascarasDisponibles = Ad.RegistroConsultado(out Error, "SELECT Mascara FROM usuarioshuellas WHERE NombreUsuario = '" + SqlTexto(App.SessionCurrentUser) + "' AND Estado = 'Activo';");
            try
            {
                for (int i = 0; i < MascarasDisponibles.Rows.Count; i++)
                {
                    Mascara += int.Parse(MascarasDisponibles.Rows[i][0].ToString());
                }
                ExchangeData(false);
            }
            catch { }
        }

        /// <summary>
        /// Recibe si se busca obtener info del control  (true), o se setea a el (false)
        /// </summary>
        private void ExchangeData(bool read)
        {
            if (read)
            {
                this.Data.EnrolledFingersMask = Mascara;
                this.Data.MaxEnrollFingerCount = MaxCount;
                this.Data.Update();
            }
            else
            {
                this.Enroll_User.EnrolledFingerMask = Mascara;
                this.Enroll_User.MaxEnrollFingerCount = MaxCount;
            }
        }

        

        /// <summary>
        /// Finger is one-based, so it is stored at Templates[Finger - 1]. The new finger's mask is
        /// the control's mask minus the previous total: with Mascara 3 and a control mask of 11,
        /// MascaraIndividual is 8 and Mascara becomes 11. When Data.IsEventHandlerSucceeds is
        /// false, Status is set to Failure.
        /// </summary>
        public void EnrollmentControl_OnEnroll(object Control, int Finger, DPFP.Template Template, ref DPFP.Gui.EventHandlerStatus Status)
        {
            if (this.Data.IsEventHandlerSucceeds)
            {
                string Error = "";
                this.Data.Templates[Finger - 1] = Template;

                MascaraIndividual = this.Enroll_User.EnrolledFingerMask - Mascara;
                Mascara = this.Enroll_User.EnrolledFingerMask;

                // The template is serialized to bytes and converted by WM.SerializacionB64 into
                // text for the Huella column.
                byte[] bytes = new byte[0];
                Template.Serialize(ref bytes);
                clsWpfModelo WM = new clsWpfModelo();
                string Huella = WM.SerializacionB64(bytes);
                

                // The new Id is one below the lowest negative Id: -1 when none exist, -4 when the
                // lowest is -3.
                string Consulta = "INSERT INTO usuarioshuellas (Id, NombreUsuario, Mascara, Huella, Estado, UsuarioCreacion, FechaCreacion, UsuarioModificacion, FechaModificacion) VALUES((SELECT ISNULL(MIN(Id), 0) - 1 FROM usuarioshuellas WHERE Id < 0), '" + SqlTexto(App.SessionCurrentUser) + "', " + MascaraIndividual + ", '" + Huella + "', 'Activo', '" + SqlTexto(App.SessionCurrentUser) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + SqlTexto(App.SessionCurrentUser) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "');";
                Ad.RegistroModificado(out Error, Consulta, "");

                this.ExchangeData(true); //Update parameters
                MessageBox.Show("Huella Guardada Correctamente");
            }
            else Status = DPFP.Gui.EventHandlerStatus.Failure;
        }

        /// <summary>
        /// Works out the removed finger as the previous total minus the control's new mask, e.g. 11
        /// minus 3 gives 8. The row with that mask is marked Eliminado instead of being deleted, so
        /// CaptarMascara no longer counts it.
        /// </summary>
        public void EnrollmentControl_OnDelete(object Control, int Finger, ref DPFP.Gui.EventHandlerStatus Status)
        {
            if (this.Data.IsEventHandlerSucceeds)
            {
                string Error = "";
                this.Data.Templates[Finger - 1] = null;

                MascaraIndividual = Mascara - this.Enroll_User.EnrolledFingerMask;
                Mascara = this.Enroll_User.EnrolledFingerMask;

                string Consulta = "UPDATE UsuariosHuellas SET Estado = 'Eliminado', FechaModificacion = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', UsuarioModificacion = '" + SqlTexto(App.SessionCurrentUser.ToString()) + "' WHERE NombreUsuario = '" + SqlTexto(App.SessionCurrentUser) + "' AND Mascara = " + MascaraIndividual + ";";

                Ad.RegistroModificado(out Error, Consulta, "");
                this.ExchangeData(true); //Update parameters
            }
            else Status = DPFP.Gui.EventHandlerStatus.Failure;
        }

        /// <summary>
        /// The remaining enrollment events only need a handler to exist; none of them changes
        /// state.
        /// </summary>
        private void EnrollmentControl_OnCancelEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnReaderConnect(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnReaderDisconnect(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnStartEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnFingerRemove(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnFingerTouch(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        private void EnrollmentControl_OnSampleQuality(object Control, string ReaderSerialNumber, int Finger, CaptureFeedback CaptureFeedback)
        {
        }

        private void EnrollmentControl_OnComplete(object Control, string ReaderSerialNumber, int Finger)
        {
        }

        /// <summary>
        /// The side panel widens to 480 while enrollment is enabled and goes back to 230 when it is
        /// disabled.
        /// </summary>
        private void FormaEnrroll_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (FormaEnrroll.IsEnabled) Grid_DockPanel.Width = 480;
            else Grid_DockPanel.Width = 230;
        }

        /// <summary>
        /// Opens the text file named after the cash-cut format in the impresiones folder under the
        /// application's data folder, with the program Windows has registered for it. A missing
        /// file is reported in the snackbar.
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string archivo = string.Format("{0}\\impresiones\\{1}.txt", @"C:\Selvenix\PelviVan", _FormatoImpresion);
                Process.Start(archivo);
            }
            catch
            {
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }

        private void cmbFormatoImpresion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _Formato = cmbFormatoImpresion.SelectedItem.ToString();
        }

        /// <summary>
        /// Runs on the UI thread. Articles are downloaded and the success message is shown without
        /// checking a result, because DescargarArticulos returns no error value here.
        /// </summary>
        private void BtnSubirDatosArticulos_Click(object sender, RoutedEventArgs e)
        {
            if (hayInternet() == true)
            {
                verBoton = false;
                verProgreso = true;
                valorProgreso = 0;
                clsSincronizar Sincro = new clsSincronizar();
                Sincro.DescargarArticulos("");
                verBoton = true;
                verProgreso = false;
                valorProgreso = 100;
                MostrarSnackBar("Sincronizacion Terminada Correctamente.");
            }
            else
            {
                MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
            }
        }

        /// <summary>
        /// Syncs only the client tables (Clientes, ClientesDireccion and clienteshuellas) by
        /// passing that list to SincronizarDatos. SincronizarDatos passes null for the full sync.
        /// </summary>
        private void BtnSubirDatosClientes_Click(object sender, RoutedEventArgs e)
        {
            if (hayInternet() == true)
            {
                verBoton = false;
                verProgreso = true;
                valorProgreso = 0;
                string Error="";
                string[] Tablas = new string[] { "Clientes", "ClientesDireccion", "clienteshuellas" };
                clsSincronizar Sincro = new clsSincronizar();
                Sincro.SincronizarDatos(out Error, Tablas);
                if (Error != "") MostrarSnackBar(Error);
                else MostrarSnackBar("Sincronizacion Terminada Correctamente.");
                verBoton = true;
                verProgreso = false;
                valorProgreso = 100;
            }
            else
            {
                MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
            }
        }
    }
}
