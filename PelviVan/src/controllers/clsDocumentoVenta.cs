using DrasaLor.clsSelvenix;
using PelviVan.models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PelviVan.controllers
{
    /// <summary>
    /// Documento de venta de la caja: encabezado y partidas en [Tabla]documentoventa y
    /// [Tabla]desgloseventa, con los calculos de importes, impuestos, totales e inventario de
    /// clsDocumentos, su estado y sus tipos de validacion.
    /// </summary>
    class clsDocumentoVenta
    {
        //Campos de la venta que leen el descuento general y la eliminacion de partidas
        private const string CamposDocumento = "c.DesglosarPrecio, c.CodigoMoneda, c.NombreValidacion";

        /// <summary>
        /// Crea o actualiza el documento y, salvo con Accion "Guardar", agrega la partida del
        /// articulo (o la actualiza si trae Id). Regresa {mensaje, folio}: el mensaje es "" o el
        /// aviso de existencias de clsDocumentos.InsertarDesglose.
        /// </summary>
        public List<string> guardarDesglose(out string Error, string Id, string Documento, string Folio, string FolioAleatorio, string NombreValidacion, string FechaDocumento,
            string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio, string ReceptorFacturacion,
            string SucursalFacturacion, string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string Adicional1, string Adicional2, string Adicional3,
            string Adicional4, string Adicional5, string Estado, string FolioServicio, string Vendedor, string Ruta, string TipoDescuento, bool Acumular, bool Preferido,
            string DescripcionComplementaria, decimal Cantidad, bool ActualizarInventario, string PrecioPreferente, DataTable Articulo, string CodigoArticulo, int CantidadMultiplicar,
            bool SeNecesitaCalculadora, string Descuento, decimal ValorUnitario, string DocumentoDesglose, string Accion)
        {
            clsDocumentos Documentos = new clsDocumentos();
            string FolioRegistrado;

            Documentos.InsertarDocumento(out Error, out FolioRegistrado, Documento, Folio, FolioAleatorio, "", "", "", "", "", "", "", "", "", Folio, NombreValidacion,
                FechaDocumento, "", "", "", "", CondicionPago, DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, SucursalFacturacion,
                "", "", "", "", Observaciones, CorreoEnvio, CodigoEquipo, DescripcionFallo, "0", "0", TipoDescuento, "0", "0", "0", "0", "0", "0", "0", "0", "0", "",
                Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, Estado, "", "", "", "", "", "", "", "", "", "", FolioServicio, Vendedor, Ruta,
                "", "", "", App.SessionCodigo, App.SessionCurrentUser);
            if (Error == "") Error = clsConsultasParametros.Modificar("UPDATE [Tabla]documento" + Documento + " SET PrecioPreferente = @PrecioPreferente WHERE Folio = @Folio",
                new SqlParameter("@PrecioPreferente", PrecioPreferente), new SqlParameter("@Folio", FolioRegistrado));
            if (Error != "" || Accion == "Guardar")
                return new List<string> { Error, FolioRegistrado };

            if (CantidadMultiplicar > 0) Cantidad = Cantidad * CantidadMultiplicar;
            if (DocumentoDesglose == "") DocumentoDesglose = Documento;
            if (Id != "")
            {
                // La cantidad editada se guarda antes, asi el inventario y los importes se calculan con ella.
                Error = clsConsultasParametros.Modificar("UPDATE [Tabla]desglose" + DocumentoDesglose + " SET Cantidad = @Cantidad WHERE Id = @Id",
                    new SqlParameter("@Cantidad", Cantidad), new SqlParameter("@Id", Id));
                if (Error != "") return new List<string> { Error, FolioRegistrado };
            }

            string IdRegistrado;
            Documentos.InsertarDesglose(out Error, out IdRegistrado, DocumentoDesglose, Id, FolioRegistrado, 0, CodigoArticulo, Cantidad, "", 0, DescripcionComplementaria,
                ValorUnitario, Convert.ToDecimal(Descuento), TipoDescuento, 0, 0, 0, 0, 0, 0, "", 0, 0, 0, "", NombreValidacion, ActualizarInventario.ToString(),
                DesglosarPrecio, CodigoMoneda, TipoCambio, "", "", Acumular.ToString(), "", "", "", "", "", "", "", "", "", "", "", Preferido, App.SessionCodigo, App.SessionCurrentUser);
            return new List<string> { Error, FolioRegistrado };
        }

        /// <summary>
        /// Aplica el descuento general (porcentaje) a las partidas del documento y recalcula sus
        /// importes y los totales. Regresa {mensaje, folio}.
        /// </summary>
        public List<string> actualizarDatosDeDesglose(DataTable Desglose, string Folio, string CodigoCliente, int DescuentoGeneral)
        {
            string Error;
            clsDocumentos Documentos = new clsDocumentos();
            DataRow Documento = Documentos.DatosDocumento(out Error, CamposDocumento, Folio, "Venta");
            if (Documento == null) return new List<string> { Error, Folio };

            foreach (DataRow Renglon in Desglose.Rows)
            {
                DataTable Linea = clsConsultasParametros.Consultar(out Error, "UPDATE [Tabla]desgloseventa SET Descuento = @Descuento, TipoDescuento = 'Porcentaje' WHERE Id = @Id; " +
                    "SELECT NumeroArticulo, CodigoArticulo FROM [Tabla]desgloseventa WHERE Id = @Id", new SqlParameter("@Descuento", DescuentoGeneral), new SqlParameter("@Id", Renglon["Id"].ToString()));
                if (Linea.Rows.Count == 0) continue;
                Documentos.CalcularImportesVenta(out Error, "desgloseventa", "FolioDocumento", Folio, Documento["DesglosarPrecio"].ToString(), "Venta",
                    Linea.Rows[0]["NumeroArticulo"].ToString(), Linea.Rows[0]["CodigoArticulo"].ToString(), "Porcentaje");
            }

            clsConsultasParametros.Modificar("UPDATE [Tabla]documentoventa SET DescuentoGeneral = @Descuento, TipoDescuento = 'Porcentaje' WHERE Folio = @Folio",
                new SqlParameter("@Descuento", DescuentoGeneral), new SqlParameter("@Folio", Folio));
            Documentos.GuardarTotales(out Error, "Venta", "Folio", Folio, Documento["CodigoMoneda"].ToString());
            return new List<string> { Error, Folio };
        }

        //Elimina la partida, regresa su inventario y recalcula los totales; "" es correcto
        public string eliminarDesglose(string IdDesglose, string Folio)
        {
            string Error;
            clsDocumentos Documentos = new clsDocumentos();
            DataRow Documento = Documentos.DatosDocumento(out Error, CamposDocumento, Folio, "Venta");
            if (Documento == null) return Error;
            Documentos.EliminarArticulo(out Error, "Venta", "Venta", IdDesglose, Folio, false, true, Documento["DesglosarPrecio"].ToString(),
                Documento["NombreValidacion"].ToString(), Documento["CodigoMoneda"].ToString(), false, false, App.SessionCodigo, App.SessionCurrentUser);
            return Error;
        }

        //Cambia el Estado del documento ("", "Capturando", "En Proceso")
        public void CambiarEstadoDocumento(string Documento, string Folio, string Estado)
        {
            clsConsultasParametros.Modificar("UPDATE [Tabla]documento" + Documento + " SET Estado = @Estado WHERE Folio = @Folio",
                new SqlParameter("@Estado", Estado ?? ""), new SqlParameter("@Folio", Folio ?? ""));
        }

        //Ventas temporales que quedaron sin terminar
        public DataTable CargarVentas()
        {
            string Error;
            return clsConsultasParametros.Consultar(out Error, "SELECT Folio FROM [Tabla]documentoventa WHERE Folio LIKE '%TMP%' AND Estado = 'Capturando' ORDER BY FechaCreacion");
        }

        //Validacion predeterminada de la venta ("Id - Validacion")
        public string NombreValidacion()
        {
            return new ConfiguracionesValidacionModel().obtenerConfiguracionValidacion();
        }

        //Tipos de validacion de la venta ("Id - Validacion")
        public List<string> obtenerValidaciones()
        {
            string Error;
            List<string> Validaciones = new List<string>();
            DataTable Tabla = clsConsultasParametros.Consultar(out Error, "SELECT CONCAT(Id, ' - ', Validacion) AS Validacion FROM [Tabla]configuracionesvalidacion WHERE Documento = 'Venta' ORDER BY Orden");
            foreach (DataRow Renglon in Tabla.Rows)
                Validaciones.Add(Renglon["Validacion"].ToString());
            return Validaciones;
        }

        //Si la validacion ("Id - Validacion") mueve el inventario
        public bool AfectaInventario(string Validacion)
        {
            string Error;
            return clsConsultasParametros.Dato(out Error, "SELECT AfectaInventario FROM [Tabla]configuracionesvalidacion WHERE Id = @Id",
                new SqlParameter("@Id", (Validacion ?? "").Split('-')[0].Trim())) == "1";
        }
    }
}
