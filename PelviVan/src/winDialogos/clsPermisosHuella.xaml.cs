/*
 * Asks for a supervisor's fingerprint and closes itself once a registered print belongs to a user
 * who may modify clients. The constructor loads every active print with its user name, then starts
 * the reader with this control as its event handler. Each completed sample is checked against the
 * loaded prints, and the first match decides through PermisoModificar whether verificado becomes
 * true. The outcome goes back to the UI thread, which either closes the dialog or shows a message,
 * and unloading stops and disposes the reader.
 */
using DrasaLor.clsSelvenix;
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.winDialogos
{
    /// <summary>
    /// Pide la huella de un supervisor (un usuario con el permiso ClientesModificar en la
    /// empresa) y se cierra sola al reconocerla, con verificado en true.
    /// </summary>
    public partial class clsPermisosHuella : UserControl, DPFP.Capture.EventHandler
    {
        /// <summary>
        /// The caller reads this after the dialog closes; it is set to true only in OnComplete,
        /// after a match whose user has the permission.
        /// </summary>
        public bool verificado = false;

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private DPFP.Capture.Capture Capturer;
        private DPFP.Verification.Verification ver;
        private DataTable Huellas;

        public clsPermisosHuella()
        {
            InitializeComponent();
            string Error = "";
            clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            // Each row holds the serialized template in column 0 and the user name in column 1,
            // which is how OnComplete reads them.
            Huellas = Ad.RegistroConsultado(out Error, "SELECT Huella, NombreUsuario FROM usuarioshuellas WHERE Estado = 'Activo';");
            // A failed query is only logged; the reader still starts.
            if (Error != "") logger.Error("Error obteniendo las huellas {0}", Error);
            try
            {
                Capturer = new DPFP.Capture.Capture();
                ver = new DPFP.Verification.Verification();
                // The handler is assigned before StartCapture so that the On* callbacks reach this
                // control.
                Capturer.EventHandler = this;
                Capturer.StartCapture();
            }
            catch
            {
                txtMensaje.Text = "No se pudo iniciar el lector de huellas";
            }
        }

        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            DPFP.FeatureSet caracteristicas = ucPopups.ucCobro.ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            // If no features can be taken from the sample or no prints are loaded, the attempt
            // ends without any message.
            if (caracteristicas == null || Huellas == null) return;

            clsWpfModelo modelo = new clsWpfModelo();
            DPFP.Template HuellaAuxiliar = new DPFP.Template();
            DPFP.Verification.Verification.Result resultado = new DPFP.Verification.Verification.Result();
            for (int i = 0; i < Huellas.Rows.Count; i++)
            {
                HuellaAuxiliar.DeSerialize(modelo.DeserializarByte(Huellas.Rows[i][0].ToString()));
                // resultado is reused across rows, so after the loop Verified tells whether any
                // print matched, and the message below relies on that.
                ver.Verify(caracteristicas, HuellaAuxiliar, ref resultado);
                if (resultado.Verified)
                {
                    verificado = PermisoModificar(Huellas.Rows[i][1].ToString());
                    break;
                }
            }

            // The callback may run off the UI thread, so closing the dialog or updating the
            // message is marshalled through the Dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                if (verificado) DialogHost.CloseDialogCommand.Execute(null, this);
                else txtMensaje.Text = resultado.Verified ? "El usuario no tiene permiso para modificar" : "Huella no reconocida, intente de nuevo";
            }));
        }

        /// <summary>
        /// Igual que en winMaster: cualquier valor distinto de "0" da el permiso.
        /// </summary>
        private bool PermisoModificar(string Usuario)
        {
            string Error = "";
            DataTable permiso = clsConsultasParametros.Consultar(out Error, "SELECT ClientesModificar FROM usuarios WHERE Usuario = @Usuario AND CodigoEmpresa = @CodigoEmpresa",
                new SqlParameter("@Usuario", Usuario), new SqlParameter("@CodigoEmpresa", "E" + App.SessionCodigoEmpresa));
            // Needs a clean query, at least one row, and a value other than "0". For example, an
            // unknown user returns no rows and gives false.
            return Error == "" && permiso.Rows.Count > 0 && permiso.Rows[0][0].ToString() != "0";
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Capturer != null)
            {
                // Exceptions here are swallowed so unloading always completes.
                try
                {
                    Capturer.StopCapture();
                    Capturer.Dispose();
                }
                catch
                {
                }
            }
        }

        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            Dispatcher.Invoke(new Action(() => txtMensaje.Text = "Coloque el dedo del supervisor en el lector"));
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            Dispatcher.Invoke(new Action(() => txtMensaje.Text = "Lector de huellas desconectado"));
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }
    }
}
