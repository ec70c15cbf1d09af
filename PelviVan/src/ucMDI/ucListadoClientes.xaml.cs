/*
 * Lists clients for search and lets the user enroll or delete a client's fingerprints with the
 * DPFP enrollment control. Picking a row stores the client's code and branch and loads the mask of
 * its active fingers. The enroll and delete handlers derive one finger's mask from the control's
 * mask and the stored one, then write the change to ClientesHuellas. The stored mask advances only
 * when the write succeeds. While a capture runs, the grid is locked and the session loading text
 * names the client.
 */
namespace PelviVan.ucMDI
{
    using DrasaLor.clsSelvenix;
    using PelviVan.clsSelvenix;
    using PelviVan.models;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Lógica de interacción para ucListadoClientes.xaml
    /// </summary>
    public partial class ucListadoClientes : UserControl
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private ConfiguracionModel Configuracion;

        /// <summary>
        /// The client picked in the list; the fingerprints captured belong to it.
        /// </summary>
        private string CodigoCliente = "";
        private string SucursalCliente = "";
        /// <summary>
        /// Mascara is the combined value of the client's active fingers, MascaraIndividual the
        /// value of the finger last enrolled or deleted, as winMaster does for the users.
        /// </summary>
        private int Mascara = 0;
        private int MascaraIndividual = 0;

        public ucListadoClientes()
        {
            InitializeComponent();
            Configuracion = new ConfiguracionModel();
            // The list starts unfiltered.
            LlenarListado("");
        }

        private void LlenarListado(string TextoBusqueda)
        {
            clsClientes Clientes = new clsClientes();
            string ErrNum = "";

            // The search runs over the configured filter fields.
            string Filtros = Configuracion.obtenerConfiguracionNoBoleana("Filtros", "Clientes");

            // Codes matching '%x_x%' are excluded; in LIKE the underscore matches any single
            // character, so any x, one character, x sequence counts.
            DataTable res = Clientes.Listar(out ErrNum, " C.Codigo NOT LIKE '%x_x%' ", 0, "NombreEmpresa", "ASC", Filtros, TextoBusqueda, "1", App.SessionCodigo, App.SessionCurrentUser);

            if (ErrNum == "" && res != null)
            {
                logger.Info("Filtrado por {0}, filtros {1}", TextoBusqueda, Filtros);
                gridClientes.ItemsSource = res.DefaultView;
            }
            else
            {
                logger.Error("Problemas filtrando {0}, filtros {1}: {2}", TextoBusqueda, Filtros, ErrNum);
                // On failure the grid keeps whatever it showed before.
                MessageBox.Show("No se puede cargar la lista. " + ErrNum);
            }
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text);
        }

        private void txtBuscarElemento_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return runs the search; other keys pass through.
            if (e.Key == Key.Return) LlenarListado(txtBuscarElemento.Text);
        }

        private void gridClientes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView cliente = gridClientes.SelectedItem as DataRowView;
            FormaEnrroll.IsEnabled = cliente != null;
            // With no selection the form is disabled, and the previous client's values stay in the
            // fields.
            if (cliente == null) return;

            CodigoCliente = cliente["Codigo"].ToString();
            // The branch is shown only when the configured fields include it.
            SucursalCliente = cliente.Row.Table.Columns.Contains("Sucursal") ? cliente["Sucursal"].ToString() : "";
            CaptarMascara();
        }

        //Huella
        private void CaptarMascara()
        {
            string Error;
            // Only 'Activo' rows count, so fingers marked 'Eliminado' appear free to enroll again.
            DataTable MascarasDisponibles = clsConsultasParametros.Consultar(out Error, "SELECT Mascara FROM [Tabla]ClientesHuellas WHERE CodigoCliente = @CodigoCliente AND Estado = 'Activo'",
                new SqlParameter("@CodigoCliente", CodigoCliente));

            Mascara = 0;
            foreach (DataRow fila in MascarasDisponibles.Rows)
                Mascara += Convert.ToInt32(fila["Mascara"]);
            Enroll_Cliente.EnrolledFingerMask = Mascara;
            Enroll_Cliente.MaxEnrollFingerCount = 10;
        }

        private void EnrollmentControl_OnStartEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
            // winMaster keeps this tab open while the text mentions a capture; the client can't
            // change until it ends.
            App.SessionCargandoDatos = "Capturando Huella del cliente " + CodigoCliente + ". ";
            gridClientes.IsEnabled = false;
        }

        private void EnrollmentControl_OnCancelEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
            TerminarCaptura();
        }

        private void TerminarCaptura()
        {
            // Clears the loading text only if it still describes a fingerprint capture, so another
            // message set in the meantime is kept.
            if (App.SessionCargandoDatos.Contains("Capturando Huella")) App.SessionCargandoDatos = "";
            gridClientes.IsEnabled = true;
        }

        public void EnrollmentControl_OnEnroll(object Control, int Finger, DPFP.Template Template, ref DPFP.Gui.EventHandlerStatus Status)
        {
            // The control's mask already holds the new finger, so the difference is its own value.
            MascaraIndividual = Enroll_Cliente.EnrolledFingerMask - Mascara;

            byte[] bytes = new byte[0];
            Template.Serialize(ref bytes);
            clsWpfModelo WM = new clsWpfModelo();
            // The template is stored as base64 text of its serialized bytes.
            string Huella = WM.SerializacionB64(bytes);

            // New rows take the next negative Id: one below the smallest negative one, or -1 when
            // there is none, so Ids -1 and -4 lead to -5.
            string Error = clsConsultasParametros.Modificar("INSERT INTO [Tabla]ClientesHuellas (Id, CodigoCliente, SucursalCliente, Mascara, Huella, Estado, UsuarioCreacion, FechaCreacion, UsuarioModificacion, FechaModificacion) " +
                "VALUES ((SELECT ISNULL(MIN(Id), 0) - 1 FROM [Tabla]ClientesHuellas WHERE Id < 0), @CodigoCliente, @SucursalCliente, @Mascara, @Huella, 'Activo', @Usuario, @Fecha, @Usuario, @Fecha)",
                new SqlParameter("@CodigoCliente", CodigoCliente), new SqlParameter("@SucursalCliente", SucursalCliente),
                new SqlParameter("@Mascara", MascaraIndividual), new SqlParameter("@Huella", Huella),
                new SqlParameter("@Usuario", App.SessionCurrentUser ?? ""), new SqlParameter("@Fecha", DateTime.Now));
            // This runs before the result is checked, so the grid unlocks whether the insert
            // succeeds or fails.
            TerminarCaptura();

            if (Error == "")
            {
                // The stored mask follows the control only after a successful save; on failure,
                // Failure is returned to the control and the stored mask stays.
                Mascara = Enroll_Cliente.EnrolledFingerMask;
                MessageBox.Show("Huella Guardada Correctamente");
            }
            else
            {
                logger.Error("Error guardando la huella del cliente {0}: {1}", CodigoCliente, Error);
                MessageBox.Show("No se guardó la huella. " + Error);
                Status = DPFP.Gui.EventHandlerStatus.Failure;
            }
        }

        public void EnrollmentControl_OnDelete(object Control, int Finger, ref DPFP.Gui.EventHandlerStatus Status)
        {
            // The reverse of enrollment: the old mask minus the new one is the finger removed.
            MascaraIndividual = Mascara - Enroll_Cliente.EnrolledFingerMask;

            // Rows are marked 'Eliminado' rather than removed, so the change is uploaded too.
            string Error = clsConsultasParametros.Modificar("UPDATE [Tabla]ClientesHuellas SET Estado = 'Eliminado', UsuarioModificacion = @Usuario, FechaModificacion = @Fecha " +
                "WHERE CodigoCliente = @CodigoCliente AND Mascara = @Mascara AND Estado = 'Activo'",
                new SqlParameter("@CodigoCliente", CodigoCliente), new SqlParameter("@Mascara", MascaraIndividual),
                new SqlParameter("@Usuario", App.SessionCurrentUser ?? ""), new SqlParameter("@Fecha", DateTime.Now));

            // As with enrollment, the stored mask moves only when the update succeeds.
            if (Error == "") Mascara = Enroll_Cliente.EnrolledFingerMask;
            else
            {
                logger.Error("Error eliminando la huella del cliente {0}: {1}", CodigoCliente, Error);
                Status = DPFP.Gui.EventHandlerStatus.Failure;
            }
        }
    }
}
