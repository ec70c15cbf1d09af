/*
 * Reads articles and records inventory movements, purchase costs and series quantities, building
 * SQL text and passing it to clsConsultasParametros with SqlParameter values for caller data.
 * Write methods report failure through an out Error string returned by those helpers, while
 * Seleccionar and VerificarInventarioInicial throw instead. Quantities arrive as strings and pass
 * through Numero before being stored or sent. ActualizarInventariosSeries reads the Cantidad and
 * Actualizados columns that GuardarSerieDocumento writes to the document's series table, and marks
 * them applied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static DrasaLor.clsSelvenix.clsConsultasParametros;

namespace DrasaLor.clsSelvenix
{
    // Artículos e inventario: consulta del artículo, movimientos de inventario, costos y series.
    public class clsArticulos
    {
        /// <summary>
        /// Scratch field holding the last SQL text built; every method overwrites it, so an
        /// instance should not be shared by concurrent calls.
        /// </summary>
        private string Instruccion;

        //Metodo que regresa el registro del artículo
        public DataRow Seleccionar(string Codigo, string Condicion = "", string Campos = "*", string Llave = "Codigo", string TablaExtra = "", string CodigoEmpresa = "")
        {
            // Only Codigo is a parameter. Campos, Llave, TablaExtra and Condicion are spliced into
            // the SQL as written, so Condicion must begin with a connector such as AND. A query
            // error throws, and Rows[0] throws when no article matches.
            string Error = "";
            Instruccion = "SELECT " + Campos + " FROM [Tabla]articulos " + TablaExtra + " WHERE " + Llave + "=@Codigo " + Condicion;

            DataTable tabla = clsConsultasParametros.Consultar(out Error, Instruccion, new SqlParameter("@Codigo", Codigo));
            if (Error != "") throw new Exception(Error);
            return tabla.Rows[0];
        }

        //Metodo que guarda el movimiento de inventario de un artículo (Id vacío lo agrega)
        public void GuardarInventarioMovimientos(out string Error, string Id, string FolioDocumento, string TablaDocumento, string EstadoDocumento, string ValidacionDocumento,
            string FechaMovimiento, string DescripcionMovimiento, string CodigoArticulo, string ExistenciasAnteriores, string Cantidad, string ExistenciasActuales,
            string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion,
            string ExistenciasAnterioresPreferido = "", string CantidadPreferido = "", string ExistenciasActualesPreferido = "", bool Preferido = false)
        {
            // Campos and Valores are parallel arrays: entry i of one pairs with entry i of the
            // other, so a new field must go at the same index in both.
            string[] Campos = { "FolioDocumento", "TablaDocumento", "EstadoDocumento", "ValidacionDocumento", "FechaMovimiento", "DescripcionMovimiento", "CodigoArticulo",
                "ExistenciasAnteriores", "Cantidad", "ExistenciasActuales", "Estado", "FechaCreacion", "UsuarioCreacion", "FechaModificacion", "UsuarioModificacion" };
            object[] Valores = { FolioDocumento, TablaDocumento, EstadoDocumento, ValidacionDocumento, FechaMovimiento, DescripcionMovimiento, CodigoArticulo,
                Numero(ExistenciasAnteriores), Numero(Cantidad), Numero(ExistenciasActuales), Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion };

            if (Preferido)
            {
                // The preferred-unit values are appended to both arrays together so the pairing
                // stays aligned.
                Campos = Campos.Concat(new[] { "ExistenciasAnterioresPreferido", "CantidadPreferido", "ExistenciasActualesPreferido" }).ToArray();
                Valores = Valores.Concat(new object[] { Numero(ExistenciasAnterioresPreferido), Numero(CantidadPreferido), Numero(ExistenciasActualesPreferido) }).ToArray();
            }

            Error = clsConsultasParametros.Guardar("inventariomovimientos", Id, Campos, Valores);
        }

        //Metodo que bloquea el inventario inicial del artículo una vez que tiene movimientos
        public void VerificarInventarioInicial(string CodigoArticulo, string CodigoEmpresa)
        {
            // Sets the lock only while it is still 0 and at least one active movement exists.
            // Repeating the call changes nothing, and an article without active movements stays
            // unlocked.
            Instruccion = "UPDATE [Tabla]articulos SET InventarioInicialBloqueado = 1 WHERE Codigo=@Codigo AND InventarioInicialBloqueado = 0 " +
                "AND EXISTS (SELECT Id FROM [Tabla]inventariomovimientos WHERE CodigoArticulo=@Codigo AND Estado='Activo')";
            string Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Codigo", CodigoArticulo));
            if (Error != "") throw new Exception(Error);
        }

        //Metodo que recalcula el último costo y el costo promedio del artículo con sus compras vigentes
        //y deja el costo resultante en el renglón de costos de la partida de compra (por Id o por folio y número de artículo)
        public void CalcularCostos(out string Error, string Id, string CodigoArticulo, string FolioCompra, string NumeroArticulo, string Usuario = "", string CodigoEmpresa = "")
        {
            // Rows marked 'Eliminado' are excluded; ISNULL makes a null Estado count as current.
            string Vigentes = " FROM [Tabla]articuloscostos WHERE CodigoArticulo=@Codigo AND ISNULL(Estado,'') <> 'Eliminado'";
            // The last cost is taken from the row with the highest Id, or 0 when no row qualifies.
            string UltimoPieza = "ISNULL((SELECT TOP 1 CostoCompraPieza" + Vigentes + " ORDER BY Id DESC), 0)";
            string UltimoCaja = "ISNULL((SELECT TOP 1 CostoCompraCaja" + Vigentes + " ORDER BY Id DESC), 0)";
            // Weighted average cost: rows of 10 pieces at 5 and 30 pieces at 7 give (50 + 210) /
            // 40 = 6.5. NULLIF turns a zero total quantity into NULL, so the division yields NULL,
            // which ISNULL maps to 0 instead of raising a divide-by-zero error.
            string PromedioPieza = "ISNULL((SELECT SUM(CantidadCompraPieza * CostoCompraPieza) / NULLIF(SUM(CantidadCompraPieza), 0)" + Vigentes + "), 0)";
            string PromedioCaja = "ISNULL((SELECT SUM(CantidadCompraCaja * CostoCompraCaja) / NULLIF(SUM(CantidadCompraCaja), 0)" + Vigentes + "), 0)";

            Instruccion = "UPDATE [Tabla]articulos SET UltimoCostoPieza = " + UltimoPieza + ", CostoPromedioPieza = " + PromedioPieza +
                ", UltimoCostoCaja = " + UltimoCaja + ", CostoPromedioCaja = " + PromedioCaja + " WHERE Codigo=@Codigo";
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Codigo", CodigoArticulo));
            // The purchase cost row is touched only after the article update succeeded.
            if (Error != "") return;

            // A non-empty Id selects the row directly; otherwise the folio, line number and
            // article together identify it. All four parameters are passed either way, and SQL
            // ignores the ones it does not use.
            Instruccion = "UPDATE [Tabla]articuloscostos SET CostoActualPieza = " + PromedioPieza + ", CostoActualCaja = " + PromedioCaja + " WHERE " +
                (Id != "" ? "Id=@Id" : "FolioCompra=@Folio AND NoArticulo=@NoArticulo AND CodigoArticulo=@Codigo");
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Codigo", CodigoArticulo), new SqlParameter("@Id", Id),
                new SqlParameter("@Folio", FolioCompra), new SqlParameter("@NoArticulo", NumeroArticulo));
        }

        //Metodo que aplica a las existencias de la serie (tabla series) lo que la serie del documento aún no actualiza.
        //Los valores nulos no filtran (FolioDocumento, NumeroArticulo); sin Cantidad se toma la pendiente del documento
        //y sin Signo se resta en los documentos de salida y se suma en los de entrada.
        public void ActualizarInventariosSeries(out string Error, string CodigoSerie, string ActualizarInventario, string UnidadMedida, string TablaSeries, string CodigoArticulo,
            string FolioDocumento, string NumeroArticulo, string Cantidad, string Signo, string Existencias, string PiezasPorCaja, string Usuario, string CodigoEmpresa)
        {
            Error = "";
            // Only the texts "true" and "True" enable the update; anything else returns with an
            // empty Error.
            if (ActualizarInventario != "true" && ActualizarInventario != "True") return;

            string Condicion = " WHERE CodigoSerie=@CodigoSerie AND CodigoArticulo=@CodigoArticulo AND Estado='Activo'";
            if (!string.IsNullOrEmpty(FolioDocumento)) Condicion += " AND FolioDocumento=@FolioDocumento";
            if (!string.IsNullOrEmpty(NumeroArticulo)) Condicion += " AND NumeroArticulo=@NumeroArticulo";
            // Returns fresh SqlParameter objects on every call, because a parameter can belong to
            // only one command's collection at a time and this condition is used by two separate
            // statements.
            SqlParameter[] Filtros() => new[] { new SqlParameter("@CodigoSerie", CodigoSerie), new SqlParameter("@CodigoArticulo", CodigoArticulo),
                new SqlParameter("@FolioDocumento", FolioDocumento ?? ""), new SqlParameter("@NumeroArticulo", NumeroArticulo ?? "") };

            bool Pendiente = string.IsNullOrEmpty(Cantidad);
            if (Pendiente)
            {
                // The pending quantity is what the filtered document rows hold but have not yet
                // applied, SUM(Cantidad - Actualizados).
                Cantidad = clsConsultasParametros.Dato(out Error, "SELECT SUM(Cantidad - Actualizados) FROM [Tabla]" + TablaSeries + Condicion, Filtros());
                if (Error != "") return;
            }
            if (string.IsNullOrEmpty(Signo))
            {
                // The direction comes from the lowercased table name with "series" removed, so
                // "seriesVenta" gives "venta" and a minus sign; unlisted documents add.
                string Documento = TablaSeries.ToLower().Replace("series", "");
                Signo = (Documento == "venta" || Documento == "salida" || Documento == "rechazo" || Documento == "facturacliente" ||
                    Documento == "creditocliente" || Documento == "cotizacion") ? "-" : "+";
            }
            // Any value other than "-" becomes "+", so only one of these two operators is ever
            // concatenated into the SQL.
            if (Signo != "-") Signo = "+";

            decimal Piezas = Numero(Cantidad);
            decimal PorCaja = Numero(PiezasPorCaja);
            // Box quantities are converted to pieces: 3 boxes at 12 per box moves 36 pieces.
            if (Existencias == "Caja") Piezas = Piezas * PorCaja;

            // SQL Server evaluates every SET expression against the pre-update row, so the box
            // count recomputes the new piece total instead of reading the just-updated column.
            // Example: 50 pieces minus 36 leaves 14, and with 12 per box ExistenciasCajas becomes
            // FLOOR(14/12) = 1. With PorCaja 0 the box count is left as it was.
            Instruccion = "UPDATE [Tabla]series SET ExistenciasPiezas = ExistenciasPiezas " + Signo + " @Piezas, " +
                "ExistenciasCajas = CASE WHEN @PorCaja > 0 THEN FLOOR((ExistenciasPiezas " + Signo + " @Piezas) / @PorCaja) ELSE ExistenciasCajas END, " +
                "UsuarioModificacion = @Usuario WHERE CodigoSerie=@CodigoSerie AND CodigoArticulo=@CodigoArticulo";
            Error = clsConsultasParametros.Modificar(Instruccion, new SqlParameter("@Piezas", Piezas), new SqlParameter("@PorCaja", PorCaja),
                new SqlParameter("@Usuario", Usuario), new SqlParameter("@CodigoSerie", CodigoSerie), new SqlParameter("@CodigoArticulo", CodigoArticulo));
            // Document rows are marked applied only when the quantity was the pending one; an
            // explicit Cantidad leaves Actualizados untouched. Setting Actualizados to Cantidad
            // keeps the same amount from being applied again on a later pending call.
            if (Error != "" || !Pendiente) return;

            Error = clsConsultasParametros.Modificar("UPDATE [Tabla]" + TablaSeries + " SET Actualizados = Cantidad" + Condicion, Filtros());
        }

        //Metodo que guarda la serie de una partida en la tabla series del documento (Id vacío la agrega)
        public void GuardarSerieDocumento(out string Error, string Id, string FolioDocumento, string NumeroArticulo, string CodigoArticulo, string CodigoSerie,
            string Cantidad, string Actualizados, string Validados, string ValorUnitario, string Descuento, string TipoDescuento, string SubImporte, string Descuentos,
            string Importe, string ImpuestosTrasladados, string ImpuestosRetenidos, string Total, string Abonos, string Devoluciones, string Intereses, string Saldo,
            string TotalLetra, string Estado, string Documento, string FechaCreacion, string UsuarioCreacion, string FechaModificacion, string UsuarioModificacion)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
            // A missing creation date defaults to the current formatted date, and a missing
            // modification date copies the creation date, so a new row gets equal dates.
            if (FechaCreacion == "") FechaCreacion = Funcion.FechaActual();
            if (FechaModificacion == "") FechaModificacion = FechaCreacion;

            string[] Campos = { "FolioDocumento", "NumeroArticulo", "CodigoArticulo", "CodigoSerie", "Cantidad", "Actualizados", "Validados", "ValorUnitario", "Descuento",
                "TipoDescuento", "SubImporte", "Descuentos", "Importe", "ImpuestosTrasladados", "ImpuestosRetenidos", "Total", "Abonos", "Devoluciones", "Intereses",
                "Saldo", "TotalLetra", "Estado", "FechaCreacion", "UsuarioCreacion", "FechaModificacion", "UsuarioModificacion" };
            // NumeroArticulo is stored as an integer; every other numeric text goes through
            // Numero, and the rest are stored as given.
            object[] Valores = { FolioDocumento, Convert.ToInt32(Numero(NumeroArticulo)), CodigoArticulo, CodigoSerie, Numero(Cantidad), Numero(Actualizados), Numero(Validados),
                Numero(ValorUnitario), Numero(Descuento), TipoDescuento, Numero(SubImporte), Numero(Descuentos), Numero(Importe), Numero(ImpuestosTrasladados),
                Numero(ImpuestosRetenidos), Numero(Total), Numero(Abonos), Numero(Devoluciones), Numero(Intereses), Numero(Saldo), TotalLetra, Estado,
                FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion };

            // The target table is "series" followed by Documento, the same name form that
            // ActualizarInventariosSeries receives as TablaSeries.
            Error = clsConsultasParametros.Guardar("series" + Documento, Id, Campos, Valores);
        }
    }
}
