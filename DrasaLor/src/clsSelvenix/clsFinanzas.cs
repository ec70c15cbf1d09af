using System;
using System.Data.SqlClient;
using static DrasaLor.clsSelvenix.clsConsultasParametros;

namespace DrasaLor.clsSelvenix
{
    // Abonos de cobros (ventas) y pagos (compras y gastos) ligados al documento y a la caja abierta.
    public class clsFinanzas
    {
        private string Instruccion;

        //Metodo que registra un abono en [Tabla]cobros o [Tabla]pagos y lo descuenta del saldo del documento.
        //Sin Folio se toma el consecutivo de la tabla; sin letra o fechas de registro se calculan.
        public void RegistrarAbono(out string Error, string Tabla, string Folio, string Fecha, string FechaAplicacion, string Referencia, string Cambio,
            string AbonoTotal, string FormatoPago, string CodigoMoneda, string TipoCambio, string Observaciones, string AbonoTotalLetra, string FolioCredito,
            string FolioCaja, string FolioOperacionBanco, string TipoAbono, string FolioVentaCompra, string Documento, string Estado, string FolioGrupo,
            string FolioFactura, string AbonoTotalGrupo, string AbonoTotalGrupoLetra, string FechaCreacion, string UsuarioCreacion, string FechaModificacion,
            string UsuarioModificacion)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            clsFolios Folios = new clsFolios();

            try
            {
                if (Folio == "")
                {
                    Folio = Folios.Consecutivo(Tabla, "Folio", "FechaCreacion");
                    if (PelviVan.App.SessionAplicacion == "WPF") Folio = "TMP" + Folio;
                }
                if (FolioGrupo == "") FolioGrupo = Folio;
                if (AbonoTotalGrupo == "") AbonoTotalGrupo = AbonoTotal;
                if (AbonoTotalLetra == "") AbonoTotalLetra = Funcion.CantidadEnLetra(Convert.ToDouble(AbonoTotal), CodigoMoneda);
                if (AbonoTotalGrupoLetra == "") AbonoTotalGrupoLetra = Funcion.CantidadEnLetra(Convert.ToDouble(AbonoTotalGrupo), CodigoMoneda);
                if (FechaCreacion == "") FechaCreacion = Funcion.FechaActual();
                if (FechaModificacion == "") FechaModificacion = FechaCreacion;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return;
            }

            string[] Campos = { "Folio", "Fecha", "FechaAplicacion", "Referencia", "Cambio", "AbonoTotal", "FormatoPago", "CodigoMoneda", "TipoCambio", "Observaciones",
                "AbonoTotalLetra", "FolioCredito", "FolioCaja", "FolioOperacionBanco", "TipoAbono", "FolioVentaCompra", "Estado", "FolioGrupo", "FolioFactura",
                "AbonoTotalGrupo", "AbonoTotalGrupoLetra", "FechaCreacion", "UsuarioCreacion", "FechaModificacion", "UsuarioModificacion" };
            object[] Valores = { Folio, Fecha, FechaAplicacion, Referencia, Numero(Cambio), Numero(AbonoTotal), FormatoPago, CodigoMoneda, Numero(TipoCambio), Observaciones,
                AbonoTotalLetra, FolioCredito, FolioCaja, FolioOperacionBanco, TipoAbono, FolioVentaCompra, Estado, FolioGrupo, FolioFactura,
                Numero(AbonoTotalGrupo), AbonoTotalGrupoLetra, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion };

            Error = clsConsultasParametros.Guardar(Tabla, "", Campos, Valores);
            if (Error != "") return;

            //El abono se suma a los abonos del documento y se resta de su saldo
            Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Abonos = Abonos + @Abono, Saldo = Saldo - @Abono WHERE Folio=@Folio";
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Abono", Numero(AbonoTotal)), new SqlParameter("@Folio", FolioVentaCompra));
        }

        //Metodo que cancela un cobro o pago y regresa su importe al saldo del documento
        public void Eliminar(out string Error, string Folio, string Tabla, string CampoReferencia, string Usuario = "", string CodigoEmpresa = "")
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            string Documento = Tabla.ToLower() == "pagos" ? "compra" : "venta";

            Instruccion = "UPDATE D SET D.Abonos = D.Abonos - A.AbonoTotal, D.Saldo = D.Saldo + A.AbonoTotal FROM [Tabla]documento" + Documento + " D " +
                "INNER JOIN [Tabla]" + Tabla + " A ON A.FolioVentaCompra = D.Folio WHERE A." + CampoReferencia + "=@Folio AND A.Estado <> 'Cancelado'";
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Folio", Folio));
            if (Error != "") return;

            Instruccion = "UPDATE [Tabla]" + Tabla + " SET Estado = 'Cancelado', FechaModificacion = @Fecha, UsuarioModificacion = @Usuario WHERE " + CampoReferencia + "=@Folio";
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Fecha", Funcion.FechaActual()), new SqlParameter("@Usuario", Usuario),
                new SqlParameter("@Folio", Folio));
        }

        //Metodo que recalcula abonos y saldo de la factura con los de sus ventas (el mismo cálculo del servicio de timbrado)
        public void ActualizarDatosFactura(string Folio)
        {
            foreach (string Instruccion in clsServicioTimbrado.InstruccionesDatosFactura("'" + Folio.Replace("'", "''") + "'"))
            {
                if (clsConsultasParametros.Modificar(Instruccion) != "") return;
            }
        }
    }
}
