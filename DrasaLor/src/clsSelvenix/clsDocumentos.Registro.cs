/*
 * Saves equipment records and sales or purchase documents, checks a customer's credit before a
 * sale, and fills in tax keys on line items. Each write builds one SQL statement, often into the
 * shared Instruccion field, and runs it through Funcion.RegistroModificado. Reads go through
 * Funcion.RegistroConsultado, Funcion.DatoTablas and the catalog Seleccionar helpers.
 * InsertarDocumento first lets AsignarFolios set the folio values, then searches for a free folio
 * and writes the document row. It then stores the branch's last temporary folio and, for
 * invoice-like document names, writes a CFDI row through InsertDatosCfdi. GuardarCfdiEmitidos runs
 * that CFDI step again on its own for a document that is already stored.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DrasaLor.clsSelvenix
{
    public partial class clsDocumentos : System.Web.UI.Page
    {
        /// <summary>
        /// Creates or updates one Equipos row and returns the equipment code that was used. An
        /// empty VarCodigoEquipo means insert and anything else means update keyed on that code. If
        /// all fifteen Dato fields are empty, no statement is built and the method returns an empty
        /// string. The creation and modification arguments passed in are overwritten before use.
        /// </summary>
        public string GuardarEquipo(out string Error, string Codigo, string Dato01, string Dato02, string Dato03, string Dato04, string Dato05
            , string Dato06, string Dato07, string Dato08, string Dato09, string Dato10, string Dato11, string Dato12, string Dato13, string Dato14
            , string Dato15, string VarCodigoEquipo, string Estado, string FechaCreacion, string UsuarioCreacion, string FechaModificacion
            , string UsuarioModificacion)
        {
            // Used only to generate a new consecutive code when the requested Codigo already
            // exists for new equipment.
            clsFolios C = new clsFolios();

            Error = "";
            // The caller's FechaCreacion, FechaModificacion and UsuarioModificacion are discarded.
            // Both dates become the current date and the modifier becomes the creator, so a new
            // row starts with matching stamps.
            FechaCreacion = Funcion.FechaActual();
            FechaModificacion = FechaCreacion;
            UsuarioModificacion = UsuarioCreacion;

            // A single non-empty field is enough to save. A null Dato also passes this test,
            // because null differs from "".
            if (Dato01 != "" || Dato02 != "" || Dato03 != "" || Dato04 != "" || Dato05 != ""
                || Dato06 != "" || Dato07 != "" || Dato08 != "" || Dato09 != "" || Dato10 != ""
                || Dato11 != "" || Dato12 != "" || Dato13 != "" || Dato14 != "" || Dato15 != "")
            {
                // Looks up an existing equipment row with the raw Codigo to detect a collision
                // before inserting.
                DataRow Rows = ClsCatalogos.Seleccionar(out Error, Codigo, "Equipos", "Codigo", "*", "", "");

                // The code is regenerated only for new equipment whose Codigo already exists, so
                // updates keep their code. Any exception while reading the lookup result is
                // swallowed, and Codigo then stays as passed.
                try
                {
                    /// Comprobar el numero de Folio del equipo
                    if (Rows["Codigo"].ToString() != "" && Rows["Codigo"].ToString() != null && (VarCodigoEquipo == "" || VarCodigoEquipo == null))
                    {
                        /// Regenerar el numero del folio en caso de ser necesario 
                        Codigo = C.Consecutivo("equipos", "Codigo", "FechaCreacion", "", "", "", "", "");
                    }
                }
                catch
                {

                }

                // Escaping happens once here, before the statements are built. Codigo and
                // VarCodigoEquipo are escaped inline instead, so the value this method returns is
                // the unescaped code.
                Dato01 = EscaparTexto(Dato01); Dato02 = EscaparTexto(Dato02); Dato03 = EscaparTexto(Dato03); Dato04 = EscaparTexto(Dato04); Dato05 = EscaparTexto(Dato05);
                Dato06 = EscaparTexto(Dato06); Dato07 = EscaparTexto(Dato07); Dato08 = EscaparTexto(Dato08); Dato09 = EscaparTexto(Dato09); Dato10 = EscaparTexto(Dato10);
                Dato11 = EscaparTexto(Dato11); Dato12 = EscaparTexto(Dato12); Dato13 = EscaparTexto(Dato13); Dato14 = EscaparTexto(Dato14); Dato15 = EscaparTexto(Dato15);
                Estado = EscaparTexto(Estado); UsuarioCreacion = EscaparTexto(UsuarioCreacion); UsuarioModificacion = EscaparTexto(UsuarioModificacion);

                if (VarCodigoEquipo == "" || VarCodigoEquipo == null)
                {
                    /// Crear Equipo
                    Instruccion = "INSERT INTO [Tabla]Equipos ( "
                        + "Codigo,Dato01,Dato02,Dato03,Dato04,Dato05,Dato06,Dato07,Dato08,Dato09,Dato10,Dato11,Dato12,Dato13,Dato14,Dato15,"
                        + "Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion) VALUES ("
                        + "'" + EscaparTexto(Codigo) + "'"
                        + ",'" + Dato01 + "'"
                        + ",'" + Dato02 + "'"
                        + ",'" + Dato03 + "'"
                        + ",'" + Dato04 + "'"
                        + ",'" + Dato05 + "'"
                        + ",'" + Dato06 + "'"
                        + ",'" + Dato07 + "'"
                        + ",'" + Dato08 + "'"
                        + ",'" + Dato09 + "'"
                        + ",'" + Dato10 + "'"
                        + ",'" + Dato11 + "'"
                        + ",'" + Dato12 + "'"
                        + ",'" + Dato13 + "'"
                        + ",'" + Dato14 + "'"
                        + ",'" + Dato15 + "'"
                        + ",'" + Estado + "'"
                        + ",'" + FechaCreacion + "'"
                        + ",'" + UsuarioCreacion + "'"
                        + ",'" + FechaModificacion + "'"
                        + ",'" + UsuarioModificacion + "')";

                    // In the insert case the return value is the code actually written, which may
                    // be the regenerated consecutive rather than the one passed in.
                    VarCodigoEquipo = Codigo;
                }
                else
                {
                    // The SET clause writes Codigo while the WHERE clause matches the old
                    // VarCodigoEquipo, so an update can rename the row. The method still returns
                    // the old code. The creation columns are left untouched.
                    Instruccion = "UPDATE [Tabla]Equipos SET "
                        + "Codigo= '" + EscaparTexto(Codigo) + "'"
                        + ",Dato01= '" + Dato01 + "'"
                        + ",Dato02= '" + Dato02 + "'"
                        + ",Dato03= '" + Dato03 + "'"
                        + ",Dato04= '" + Dato04 + "'"
                        + ",Dato05= '" + Dato05 + "'"
                        + ",Dato06= '" + Dato06 + "'"
                        + ",Dato07= '" + Dato07 + "'"
                        + ",Dato08= '" + Dato08 + "'"
                        + ",Dato09= '" + Dato09 + "'"
                        + ",Dato10= '" + Dato10 + "'"
                        + ",Dato11= '" + Dato11 + "'"
                        + ",Dato12= '" + Dato12 + "'"
                        + ",Dato13= '" + Dato13 + "'"
                        + ",Dato14= '" + Dato14 + "'"
                        + ",Dato15= '" + Dato15 + "'"
                        + ",Estado= '" + Estado + "'"
                        + ",FechaModificacion= '" + FechaModificacion + "'"
                        + ",UsuarioModificacion= '" + UsuarioModificacion + "' "
                        + " WHERE Codigo = '" + EscaparTexto(VarCodigoEquipo) + "'";
                }
            }
            else { VarCodigoEquipo = ""; }
            // Any exception from the write is swallowed. The caller still gets the code back, and
            // Error holds only what the earlier lookup set.
            try
            {
                Funcion.RegistroModificado(Instruccion, "", "");
            }
            catch
            {
            }



            return VarCodigoEquipo;
        }

        /// <summary>
        /// Runs four credit checks in fixed order: pending notes, overdue notes, credit limit and
        /// suspension. Each reason that applies is appended to Error, so an empty Error means the
        /// sale may go ahead. A check is skipped when the matching flag column of the Usuarios row
        /// for CodigoEmpresa and UsuarioCreacion holds "1".
        /// </summary>
        public void RevisarCredito(out string Error, string CodigoCliente, string SucursalCliente, string Documento, string FolioDocumento = "", decimal CantidadDesglose = 0, string CodigoEmpresa = "", string UsuarioCreacion = "")
        {

            Error = "";
            string SQLEspecial = "";
            string SuTotal = "";
            // SuTotal becomes SQL text added to the balance sum, so CantidadDesglose 1500 gives "
            // + 1500". When the amount is zero or negative, SuTotal stays empty and the
            // credit-limit check is skipped.
            if (CantidadDesglose > 0)
                SuTotal = " + " + CantidadDesglose;

            // When a folio is given, the customer and branch are read from that document and
            // replace the passed values. SQLEspecial then widens the credit-limit query so this
            // document counts even if its NombreValidacion lacks "Cobranza".
            if (FolioDocumento != "")
            {
                // Documento becomes part of a table name, so only letters and digits are accepted.
                // A null value is rejected with the same message. This check only runs when
                // FolioDocumento is not empty.
                if (Documento == null || !Documento.All(char.IsLetterOrDigit))
                {
                    Error = "Documento no válido";
                    return;
                }
                FolioDocumento = EscaparTexto(FolioDocumento);
                DataTable DocTemporal = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Documento" + Documento + " WHERE Folio = '" + FolioDocumento + "' ", CodigoEmpresa);
                // Rows[0] assumes the folio exists; with no matching document, this line throws.
                CodigoCliente = DocTemporal.Rows[0]["ReceptorFacturacion"].ToString();
                SucursalCliente = DocTemporal.Rows[0]["SucursalFacturacion"].ToString();
                SQLEspecial = " OR Folio = '" + FolioDocumento + "'";

            }

            CodigoCliente = EscaparTexto(CodigoCliente);
            string CampoCredito ="";
            string BanderaCredito = "";
            string ResultadoError = "";
            string Motivos = "";
            // Index i of Razones matches the check run in loop pass i. Each message ends in a
            // newline so the concatenated reasons form one line each.
            string[] Razones = { "Tiene notas pendientes de pago.\n", "Tiene notas vencidas.\n", "Excede su límite de crédito.\n", "Está suspendido.\n" };
            
            // Reads the per-user waiver flags. Rows[0] throws if no Usuarios row matches the
            // company and user.
            DataRow Restriccion = Funcion.RegistroConsultado(out Error, "SELECT NotaPendiente, NotaVencida, LimiteCredito,EstatusSuspendido FROM Usuarios WHERE CodigoEmpresa = '" + EscaparTexto(CodigoEmpresa) + "' AND Usuario = '" + EscaparTexto(UsuarioCreacion) + "' ", "").Rows[0];

            // In each pass, ResultadoError starts as that pass's reason and is cleared when the
            // check passes or is waived. Error is reset so a query error from one pass is added
            // only once.
            for (int i = 0; i < 4; i++)
            {
                Error = "";
                ResultadoError = Razones[i];
                DataTable Tabla = null;
                if (i == 0)
                {
                    CampoCredito = "NotaPendiente";
                    BanderaCredito = Restriccion[CampoCredito].ToString();

                    if (BanderaCredito != "1")
                    {
                        // Pending notes are non-cancelled documentoVenta rows with Saldo above
                        // zero, dated at least one day before today (DATEDIFF in days greater than
                        // 0). A single returned row keeps the reason.
                        Tabla = Funcion.RegistroConsultado(out Error, "SELECT ReceptorFacturacion, count(*) FROM [Tabla]documentoVenta WHERE Saldo > 0 AND Estado <> 'Cancelado' AND ReceptorFacturacion = '" + CodigoCliente + "' AND DATEDIFF(D,FechaDocumento,getdate()) > 0 GROUP BY ReceptorFacturacion  HAVING count(*) > 0 ", CodigoEmpresa);
                        if (Tabla.Rows.Count == 0)
                            ResultadoError = "";
                    }
                    else
                        ResultadoError = "";

                }
                else if (i == 1)
                {
                    CampoCredito = "NotaVencida";
                    BanderaCredito = Restriccion[CampoCredito].ToString();

                    if (BanderaCredito != "1")
                    {

                        // Overdue notes use the same filter but compare FechaVencimiento with the
                        // current time, so a note due today already counts.
                        Tabla = Funcion.RegistroConsultado(out Error, "SELECT ReceptorFacturacion, count(*) FROM [Tabla]documentoVenta WHERE Saldo > 0 AND Estado <> 'Cancelado' AND ReceptorFacturacion = '" + CodigoCliente + "' AND FechaVencimiento <= GETDATE() GROUP BY ReceptorFacturacion  HAVING count(*) > 0 ", CodigoEmpresa);
                        if (Tabla.Rows.Count == 0)
                            ResultadoError = "";

                    }
                    else
                        ResultadoError = "";

                }
                else if (i == 2)
                {
                    CampoCredito = "LimiteCredito";
                    BanderaCredito = Restriccion[CampoCredito].ToString();
                    if (BanderaCredito != "1" && SuTotal != "")
                    {
                        // Total is LimiteCredito minus (the summed Saldo plus the new amount),
                        // taken over the customer's non-cancelled documents in "Cobranza"
                        // validation. For example, limit 10000, balances 8000 and amount 1500 give
                        // 500, which passes; an amount of 2500 gives -500 and the reason stays.
                        Tabla = Funcion.RegistroConsultado(out Error, "SELECT ReceptorFacturacion, LimiteCredito - (SUM(Saldo) " + SuTotal + ") AS Total, count(*), LimiteCredito FROM [Tabla]documentoVenta D INNER JOIN [Tabla]Clientes C ON C.Codigo = D.ReceptorFacturacion  WHERE D.Estado <> 'Cancelado' AND (NombreValidacion LIKE '%Cobranza%' " + SQLEspecial + " ) AND ReceptorFacturacion = '" + CodigoCliente + "'  GROUP BY ReceptorFacturacion, LimiteCredito HAVING count(*) > 0 ORDER BY ReceptorFacturacion", CodigoEmpresa);
                        try
                        {
                            // A zero Total still passes, since the test is greater than or equal
                            // to zero.
                            if (Convert.ToDecimal(Tabla.Rows[0]["Total"].ToString()) >= 0)
                                ResultadoError = "";
                        }
                        catch
                        {
                            // No rows, or a null or non-numeric Total, raises an exception that
                            // lands here, and the customer is treated as within the limit.
                            ResultadoError = "";
                            //Es una excepción de valor null, pasarlo por alto 
                        }
                    }
                    else
                        ResultadoError = "";
                }
                else if (i == 3)
                {
                    CampoCredito = "EstatusSuspendido";
                    BanderaCredito = Restriccion[CampoCredito].ToString();
                    if (BanderaCredito != "1" )
                    {
                        // The customer only counts as suspended when the Clientes row's Estado is
                        // exactly "Suspendido". A missing customer row makes Rows[0] throw.
                        Tabla = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]Clientes WHERE Codigo = '" + CodigoCliente + "'", CodigoEmpresa);
                        if (Tabla.Rows[0]["Estado"].ToString() != "Suspendido")
                            ResultadoError = "";
                    }
                    else
                        ResultadoError = "";
                }
                // A query error from this pass, if any, is placed before the reason text.
                Motivos = Motivos + Error + ResultadoError;
            }
            Error = Motivos;


            // The heading is added only when at least one reason or error was collected.
            if (Error != "")
                Error = "No se puede generar la venta al cliente por las siguientes razones: \n" + Error;

        }


        /// <summary>
        /// Stores a document in the table named "documento" + Documento and returns the registered
        /// folio with Serie removed. If AsignarFolios reports an error, the error text itself is
        /// returned, so callers must check Error rather than the return value. Dates are derived
        /// here: the document date defaults to now, the due date is the document date plus
        /// DiasCredito, the notification date is five days later, and the promised date defaults to
        /// the document date.
        /// </summary>
        public string InsertarDocumento(out string Error, out string FolioRegistrado, string Documento, string Folio, string FolioAleatorio,
            string FolioRecurrente, string FolioUnicoDocumentos, string FolioCotizacion, string FolioVentaCompra, string FolioDevolucion,
            string FolioFactura, string FolioCredito, string FolioSalidaEntrada, string FolioNomina, string FolioMostrado, string NombreValidacion,
            string FechaDocumento, string FechaPrometido, string FechaEntregado, string FechaVencimiento, string FechaNotificacion,
            string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio,
            string ReceptorFacturacion, string SucursalFacturacion, string CodigoRemitente, string SucursalRemitente, string CodigoDestinatario, string SucursalDestinatario,
            string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string SubImporte, string DescuentoGeneral, string TipoDescuento, string DescuentoIndividual, string Importe,
            string ImpuestosTrasladados, string ImpuestosRetenidos, string Total, string Abonos, string Devoluciones, string Intereses,
            string Saldo, string TotalLetra, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string Estado, string Ubicacion,
            string Serie, string MotivoDescuento, string TipoComprobante, string UsoCfdi, string FormaPago, string MetodoDePago, string Complemento, string TipoRelacion, string UUIDRelacionado
            , string FolioServicio, string Vendedor, string Ruta, string NoAutorizacion = "", string FechaAutorizacion = "", string Leyenda = ""
            , string CodigoEmpresa = "", string UsuarioCreacion = "", decimal puntos = 0)
        {
            clsCatalogos Catalogo = new clsCatalogos();
            clsFolios C = new clsFolios();

            // Keeps the caller's folio before AsignarFolios overwrites Folio. A non-empty value
            // marks an edit of an existing document, which leads to the UPDATE branch.
            string FolioRepetido = Folio;
            // Fixed CFDI version passed to InsertDatosCfdi.
            string CfdiVersion = "3.3";

            Error = "";
            FolioRegistrado = "";

            // Every date string written by this method is formatted with this configured pattern.
            string FormatoFecha = Funcion.DatoConfiguracion("FormatoFecha");

            if (FechaDocumento == null || FechaDocumento == "")
                FechaDocumento = Funcion.FechaActual();
            else
                FechaDocumento = Funcion.FechaFormateada(FechaDocumento);

            // DiasCredito 30 puts the due date 30 days after the document date. Empty, "0" or null
            // keeps the due date equal to the document date. A non-numeric value makes
            // Convert.ToInt32 throw.
            if (DiasCredito != "" && DiasCredito != "0" && DiasCredito != null)
            {
                DateTime F = Convert.ToDateTime(FechaDocumento);
                F = F.AddDays(Convert.ToInt32(DiasCredito));
                FechaVencimiento = F.ToString(FormatoFecha);
            }
            else
                FechaVencimiento = FechaDocumento;

            // The notification date is always five days after the document date, whatever the
            // credit terms.
            DateTime FN = Convert.ToDateTime(FechaDocumento);
            FN = FN.AddDays(5);
            FechaNotificacion = FN.ToString(FormatoFecha);

            if (FechaPrometido == null || FechaPrometido == "")
                FechaPrometido = FechaDocumento;

            string CodigoSucursal = "";
            DataRow Renglon = null;



            // AsignarFolios takes the incoming folio values and replaces them with the ones to
            // store. It also yields CodigoSucursal, which is used later for the branch's FolioTMP
            // setting.
            AsignarFolios(out Error, out FolioAleatorio, out FolioUnicoDocumentos, out FolioCotizacion, out FolioVentaCompra, out FolioDevolucion,
                out FolioFactura, out FolioCredito, out CodigoSucursal, out Folio, out FolioMostrado, out FolioSalidaEntrada,
                out NombreValidacion, out FolioServicio,

                Folio, Documento, FolioAleatorio, FolioCotizacion,
                FolioVentaCompra, FolioDevolucion, FolioFactura, FolioCredito,
                FolioUnicoDocumentos, FolioSalidaEntrada, NombreValidacion, FolioServicio, FolioMostrado, CodigoEmpresa);

            if (Error != "")
                return Error;

            // The delivery date becomes the document date only when none was given and
            // NombreValidacion contains "5". In every other case, including a supplied value, it
            // is set to 1900/01/01.
            if ((FechaEntregado == null || FechaEntregado == "") && NombreValidacion.Contains("5"))
                FechaEntregado = FechaDocumento;
            else
                FechaEntregado = "1900/01/01";

            // Only these three free-text fields are escaped here.
            Observaciones = EscaparTexto(Observaciones);
            DescripcionFallo = EscaparTexto(DescripcionFallo);
            FolioServicio = EscaparTexto(FolioServicio);

                        // Loops until a usable folio is found. For a new non-Venta document whose
                        // folio already exists, it takes the next consecutive and checks again. It
                        // stops once the folio is free or when an existing folio was supplied. A
                        // new Venta whose folio already exists exits through the third branch and
                        // ends up updating that row.
                        bool banPrincipal = true;
            do
            {                
                Renglon = Catalogo.Seleccionar(out Error, FolioMostrado, "documento" + Documento, "Folio", "*", "", "");
                // The lookup reports "no row at position 0" in either Spanish or English when the
                // folio is free; that message means not found and is not treated as an error.
                if (Error == "No hay ninguna fila en la posición 0." || Error == "There is no row at position 0.")
                    Error = "";

                string FolioRepetir = "";
                if (Renglon != null && (FolioRepetido == null || FolioRepetido == "") && Documento != "Venta") //Si repite el folio asigna uno nuevo
                {                    
                    // The next folio is taken from documents joined to cfdiemitidos for the same
                    // Serie. It skips folios matching LIKE '%x_x%', where the underscore stands
                    // for any single character.
                    FolioRepetir = C.Consecutivo("documento" + Documento + " D INNER JOIN [Tabla]cfdiemitidos C ON D.Folio = C.FolioFactura"
                           , " D.Folio ", "Id", "", "", "C.Serie = '" + Serie + "' AND D.Folio NOT LIKE '%x_x%'", "", "");
                    FolioMostrado = FolioRepetir;
                }
                else if (Renglon == null && (FolioRepetido == null || FolioRepetido == ""))
                {
                    banPrincipal = false;
                }
                else if (Renglon != null || (FolioRepetido != null && FolioRepetido != ""))
                {
                    banPrincipal = false;
                }
                else if (Renglon != null && (FolioRepetido == null || FolioRepetido == ""))
                    banPrincipal = true;

            } while (banPrincipal);//Si se repite el folio o existe no se sale 



            // Insert only when the folio is free and no original folio was supplied. Every other
            // case updates the row whose Folio equals FolioMostrado.
            if (Renglon == null && (FolioRepetido == null || FolioRepetido == ""))
            {
                FolioRegistrado = FolioMostrado;
                // FechaIntereses and FechaAbono start at the current date. FechaNotificacion is
                // already formatted, and puntos is written unquoted as a number.
                this.Instruccion = "INSERT INTO [Tabla]documento" + Documento
                   + " (Folio, FolioAleatorio, FolioRecurrente, FolioUnicoDocumentos, FolioCotizacion, FolioVentaCompra, FolioDevolucion, FolioFactura, FolioCredito, FolioSalidaEntrada, FolioNomina, NombreValidacion, FechaDocumento, "
                   + "FechaPrometido, FechaEntregado, FechaVencimiento, FechaNotificacion, CondicionPago, DiasCredito, CodigoPromocion,"
                   + "CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, SucursalFacturacion, CodigoRemitente, SucursalRemitente, CodigoDestinatario, SucursalDestinatario, Observaciones,"
                   + "CorreoEnvio, CodigoEquipo, DescripcionFallo, "
                   + "Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, Estado, Ubicacion, FechaCreacion, UsuarioCreacion, FechaModificacion,"
                   + "UsuarioModificacion, FolioServicio,Vendedor,TipoDescuento, Ruta, FechaIntereses,FechaAbono,puntos) VALUES("
                   + "'" + FolioRegistrado + "', '" + FolioAleatorio + "', '" + FolioRecurrente + "', '" + FolioUnicoDocumentos + "', '" + FolioCotizacion + "', '" + FolioVentaCompra + "', '" + FolioDevolucion
                   + "', '" + FolioFactura + "', '" + FolioCredito + "', '" + FolioSalidaEntrada + "', '" + FolioNomina + "', '" + NombreValidacion + "', '" + Convert.ToDateTime(FechaDocumento).ToString(FormatoFecha) + "', '" + Convert.ToDateTime(FechaPrometido).ToString(FormatoFecha) 
                   + "', '" + Convert.ToDateTime(FechaEntregado).ToString(FormatoFecha) + "', '" + Convert.ToDateTime(FechaVencimiento).ToString(FormatoFecha) 
                   + "', '" + FechaNotificacion + "', '" + CondicionPago + "', '" + DiasCredito + "', '" + CodigoPromocion
                   + "', '" + CodigoMoneda + "', '" + TipoCambio + "', '" + DesglosarPrecio + "', '" + ReceptorFacturacion + "', '" + SucursalFacturacion + "', '" + CodigoRemitente
                   + "', '" + SucursalRemitente + "', '" + CodigoDestinatario + "', '" + SucursalDestinatario + "', '" + Observaciones + "', '" + CorreoEnvio + "', '" + CodigoEquipo + "', '" + DescripcionFallo + "', '"
                   + Adicional1 + "', '" + Adicional2 + "', '" + Adicional3 + "', '" + Adicional4 + "', '" + Adicional5 + "', '" + Estado + "', '" + Ubicacion + "', '" + Funcion.FechaActual()
                   + "', '" + UsuarioCreacion + "', '" + Funcion.FechaActual() + "', '" + UsuarioCreacion + "', '" + FolioServicio + "', '" + Vendedor + "','" + TipoDescuento + "','" + Ruta + "', '" + Funcion.FechaActual() + "','" + Funcion.FechaActual() + "', " + puntos + ")";

            }
            else
            {
                FolioRegistrado = FolioMostrado;
                // The update leaves FolioAleatorio, FolioUnicoDocumentos and the creation columns
                // unchanged, and writes the caller as UsuarioModificacion.
                this.Instruccion = "UPDATE [Tabla]documento" + Documento
                    + " SET FolioRecurrente='" + FolioRecurrente + "', FolioCotizacion='"
                    + FolioCotizacion + "', FolioVentaCompra='" + FolioVentaCompra + "', FolioDevolucion='"
                    + FolioDevolucion + "',FolioFactura='" + FolioFactura + "', FolioCredito='" + FolioCredito
                    + "', FolioSalidaEntrada='" + FolioSalidaEntrada + "', FolioNomina='" + FolioNomina +
                    "', NombreValidacion='" + NombreValidacion + "', FechaDocumento='" + Convert.ToDateTime(FechaDocumento).ToString(FormatoFecha) + "', FechaPrometido='" + Convert.ToDateTime(FechaPrometido).ToString(FormatoFecha)
                    + "', FechaEntregado='" + Convert.ToDateTime(FechaEntregado).ToString(FormatoFecha) + "', FechaVencimiento='" + FechaVencimiento + "', FechaNotificacion='" + FechaNotificacion + "', CondicionPago='" + CondicionPago
                    + "', DiasCredito='" + DiasCredito + "', CodigoPromocion='" + CodigoPromocion
                    + "', CodigoMoneda='" + CodigoMoneda + "', TipoCambio='" + TipoCambio + "', DesglosarPrecio='" + DesglosarPrecio + "', ReceptorFacturacion='"
                    + ReceptorFacturacion + "', SucursalFacturacion='" + SucursalFacturacion + "', CodigoRemitente='" + CodigoRemitente + "', SucursalRemitente='" + SucursalRemitente + "', CodigoDestinatario='" + CodigoDestinatario + "', SucursalDestinatario='" + SucursalDestinatario + "', Observaciones='"
                    + Observaciones + "', CorreoEnvio='" + CorreoEnvio + "', CodigoEquipo='" + CodigoEquipo + "', DescripcionFallo='" + DescripcionFallo + "', Adicional1='" + Adicional1 + "', Adicional2='" + Adicional2
                    + "', Adicional3='" + Adicional3 + "', Adicional4='" + Adicional4 + "', Adicional5='" + Adicional5 + "', Estado='" + Estado + "', Ubicacion='" + Ubicacion + "', FechaModificacion='" + Funcion.FechaActual()
                    + "', UsuarioModificacion='" + UsuarioCreacion + "',FolioServicio='" + FolioServicio + "',Vendedor='" + Vendedor + "',TipoDescuento='" + TipoDescuento + "',Ruta='" + Ruta + "', puntos = " + puntos + " WHERE Folio = '" + FolioMostrado + "'";
            }

            try
            {
                // After the document write, the branch's FolioTMP setting is updated or inserted
                // with Folio minus "TMP", so "TMP125" is stored as "125". Any exception in this
                // block ends the remaining steps and is reported through Error.
                Funcion.RegistroModificado(this.Instruccion, "", "");

                /// Actualizar el folio Temporal del cliente a utilizar 
                DataTable dtTemporal = Funcion.RegistroConsultado(out Error, "SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='FolioTMP' AND Referencia='" + CodigoSucursal + "'", "");

                if (dtTemporal.Rows.Count > 0)
                    Funcion.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor ='" + Folio.Replace("TMP", "") + "' WHERE Dato='FolioTMP' AND Referencia='" + CodigoSucursal + "'", "", "");
                else
                    Funcion.RegistroModificado("INSERT INTO [Tabla]configuraciones (Dato,Valor,Referencia) VALUES ('FolioTMP','" + Folio.Replace("TMP", "") + "','" + CodigoSucursal + "')", "", "");

                // These substring tests are case-sensitive; only documents whose names contain
                // them get a CFDI row.
                if (Documento.Contains("Factura") || Documento.Contains("cfdi") || Documento.Contains("Credito"))
                {

                    DataRow EmisorRow;
                    string[] UUID_Relacionado;

                    string IdCfdiRelacionado = "";
                    string UUIDRelacionadoValidado = "";
                    string FolioFacturaRegistro = "";
                    string FolioCreditoRegistro = "";

                    //Datos del Emisor
                    clsEmpresas Empresa = new clsEmpresas();
                    // Issuer data comes from the first row for the company; Rows[0] throws if
                    // there is none.
                    EmisorRow = Empresa.Seleccionar(CodigoEmpresa, CodigoEmpresa).Rows[0];

                    string TablaCFDIEmitidos = "cfdiemitidos";

                    //Datos del Receptor
                    DataRow ReceptorRow = Catalogo.Seleccionar(out Error, ReceptorFacturacion, "clientes C LEFT JOIN [Tabla]clientesdireccion D ON C.Codigo =  D.CodigoCliente AND D.Sucursal = '" + SucursalFacturacion + "'", " Codigo ", "*", "", "");
                    // Chooses the CFDI table from the document name. Any other name that passed
                    // the test above uses cfdiemitidos.
                    if (Documento == "FacturaProveedor")
                        TablaCFDIEmitidos = "cfdirecibidos";
                    else if (Documento == "cobrocfdi")
                        TablaCFDIEmitidos = "cfdiemitidoscobros";
                    else if (Documento == "pagocfdi")
                        TablaCFDIEmitidos = "cfdiemitidospagos";
                    string IdCFDI = "";
                    
                    // An existing CFDI Id is looked up by FolioCredito for customer credits and by
                    // FolioFactura otherwise. Only the matching folio column is filled for
                    // InsertDatosCfdi; the other stays empty.
                    if (Documento == "CreditoCliente")
                    {
                        IdCFDI = Funcion.DatoTablas("SELECT Id FROM [Tabla]"+TablaCFDIEmitidos+" WHERE FolioCredito  = '" + FolioRegistrado + "' ", CodigoEmpresa);
                        FolioCreditoRegistro = FolioRegistrado;
                    }
                    else
                    {
                        IdCFDI = Funcion.DatoTablas("SELECT Id FROM [Tabla]" + TablaCFDIEmitidos + " WHERE FolioFactura  = '" + FolioRegistrado + "' ", CodigoEmpresa);
                        FolioFacturaRegistro = FolioRegistrado;
                    }

                    // A single value is kept only if it is at least 32 characters long. With
                    // several pipe-separated parts the third one is used, so "a|b|X" yields X.
                    // Exactly two parts make index 2 out of range, and the exception sets Error in
                    // the catch below, skipping the CFDI row.
                    if (UUIDRelacionado != "" && UUIDRelacionado != null    )
                    {
                        UUID_Relacionado = UUIDRelacionado.Split('|');

                        if (UUID_Relacionado.Length == 1)
                        {
                            if (UUID_Relacionado[0].Length >= 32)
                                UUIDRelacionadoValidado = UUID_Relacionado[0];
                        }
                        else
                            UUIDRelacionadoValidado = UUID_Relacionado[2];

                        // Spaces are stripped so the UUID is stored without them.
                        UUIDRelacionadoValidado = UUIDRelacionadoValidado.Replace(" ", "");
                    }

                    string EmisorCodigoPostalEmisor = EmisorRow["CodigoPostalExpedidoEn"].ToString();
                    if (EmisorCodigoPostalEmisor == "")
                        EmisorCodigoPostalEmisor = EmisorRow["CodigoPostal"].ToString();
                    //si el codigo postal expedido en vacio, entonces usa el codigo postal


                    IdCfdiRelacionado = InsertDatosCfdi(out Error, TablaCFDIEmitidos, IdCFDI, FolioFacturaRegistro, FolioCreditoRegistro, "", "", "", /// NO se relaciona la orden de compra ya que es un solo documento que genera la factura y el credito
                       CfdiVersion, Serie, FolioRegistrado, "", FormaPago, "", MotivoDescuento, MetodoDePago, TipoComprobante, "", "", "", "", "", "", "", "", "", "", CondicionPago,
                       EmisorCodigoPostalEmisor, "", TipoRelacion, UUIDRelacionadoValidado/*UUID RELACIONADO*/, EmisorRow["RegimenFiscal"].ToString(), ReceptorRow["Pais"].ToString(), ReceptorRow["NumRegIdTrib"].ToString(),
                       UsoCfdi, "", "", "", "", Complemento);
                    /// la serie, el nombre del documento es más para la factura
                }
            }
            catch (Exception E)
            {
                // The exception message is returned through Error, but the folio below is still
                // returned to the caller.
                Error = E.Message;
            }
            finally
            {
            }

            // An empty Serie becomes a space before Replace, because String.Replace throws on an
            // empty search string. A space is then removed from the folio instead.
            if (Serie == "")
                Serie = " ";

            // Replace removes every occurrence of Serie, not only a prefix: with Serie "A", "A125"
            // becomes "125". cobrocfdi documents keep the series in the returned folio.
            if (Documento != "cobrocfdi")
                FolioRegistrado = FolioRegistrado.Replace(Serie, "");

            return FolioRegistrado;
        }

        /// <summary>
        /// Writes the CFDI row for a document that is already stored, and first rewrites that
        /// document's FechaDocumento. It does this only when the name contains Factura, cfdi or
        /// Credito; otherwise it does nothing. Unlike InsertarDocumento, it always sends the
        /// issuer's CodigoPostal. A two-part UUIDRelacionado leaves the related UUID empty instead
        /// of throwing.
        /// </summary>
        public void GuardarCfdiEmitidos(out string Error, string Documento, string ReceptorFacturacion, string SucursalFacturacion,
            string FolioRegistrado, string UUIDRelacionado, string Serie, string FormaPago, string MotivoDescuento, 
            string MetodoDePago, string TipoComprobante, string UsoCfdi, string Complemento, string CondicionPago,
            string TipoRelacion, string FechaDocumento,
            string CodigoEmpresa)
        {
            string CfdiVersion = "3.3";
            Error = "";
            string FormatoFecha = Funcion.DatoConfiguracion("formatoFecha");
            clsCatalogos Catalogo = new clsCatalogos();
            if (Documento.Contains("Factura") || Documento.Contains("cfdi") || Documento.Contains("Credito"))
            {
                // Solo se actualiza la fecha de documento en caso de ser una factura para definir si sera el dia o la fecha del siguiente dia, para el manejo de fechas.
                Funcion.RegistroModificado("UPDATE [Tabla]Documento" + Documento + " SET FechaDocumento = '" + Convert.ToDateTime(FechaDocumento).ToString(FormatoFecha) + "' WHERE Folio = '" + FolioRegistrado + "'", "", "");

                DataRow EmisorRow;
                string[] UUID_Relacionado;

                string IdCFDIRelacionado = "";
                string UUIDRelacionadoValidado = "";
                string FolioFacturaRegistro = "";
                string FolioCreditoRegistro = "";

                //Datos del Emisor
                clsEmpresas Empresa = new clsEmpresas();
                // Rows[0] throws when the company has no row.
                EmisorRow = Empresa.Seleccionar(CodigoEmpresa, CodigoEmpresa).Rows[0];

                string TablaCFDIEmitidos = "cfdiemitidos";
                    
                    //Datos del Receptor
                DataRow ReceptorRow = Catalogo.Seleccionar(out Error, ReceptorFacturacion, "clientes C LEFT JOIN [Tabla]clientesdireccion D ON C.Codigo =  D.CodigoCliente AND D.Sucursal = '" + SucursalFacturacion + "'", " Codigo ", "*", "", "");
                    if (Documento == "FacturaProveedor")
                        TablaCFDIEmitidos = "cfdirecibidos";
                    else if (Documento == "cobrocfdi")
                        TablaCFDIEmitidos = "cfdiemitidoscobros";
                    else if (Documento == "pagocfdi")
                        TablaCFDIEmitidos = "cfdiemitidospagos";
                    string IdCFDI = "";
                    
                    // The lookup column and the folio field passed on depend on whether this is a
                    // customer credit, as in InsertarDocumento.
                    if (Documento == "CreditoCliente")
                    {
                        IdCFDI = Funcion.DatoTablas("SELECT Id FROM [Tabla]"+TablaCFDIEmitidos+" WHERE FolioCredito  = '" + FolioRegistrado + "' ", CodigoEmpresa);
                        FolioCreditoRegistro = FolioRegistrado;
                    }
                    else
                    {
                        IdCFDI = Funcion.DatoTablas("SELECT Id FROM [Tabla]" + TablaCFDIEmitidos + " WHERE FolioFactura  = '" + FolioRegistrado + "' ", CodigoEmpresa);
                        FolioFacturaRegistro = FolioRegistrado;
                    }

                    if (UUIDRelacionado != "" && UUIDRelacionado != null)
                    {
                        UUID_Relacionado = UUIDRelacionado.Split('|');
                        // One part must be at least 32 characters to count; two parts yield no
                        // UUID; three or more use the third part.
                        if (UUID_Relacionado.Length == 1)
                        {
                            if (UUID_Relacionado[0].Length >= 32)
                                UUIDRelacionadoValidado = UUID_Relacionado[0];
                        }
                        else if (UUID_Relacionado.Length > 2)
                            UUIDRelacionadoValidado = UUID_Relacionado[2];
                        UUIDRelacionadoValidado = UUIDRelacionadoValidado.Replace(" ", "");
                    }
                    // Error ends up holding whatever InsertDatosCfdi reports, which replaces the
                    // receptor lookup's error.
                    IdCFDIRelacionado = InsertDatosCfdi(out Error, TablaCFDIEmitidos, IdCFDI, FolioFacturaRegistro, FolioCreditoRegistro, "", "", "", /// NO se relaciona la orden de compra ya que es un solo documento que genera la factura y el credito
                       CfdiVersion, Serie, FolioRegistrado, "", FormaPago, "", MotivoDescuento, MetodoDePago, TipoComprobante, "", "", "", "", "", "", "", "", "", "", CondicionPago,
                       EmisorRow["CodigoPostal"].ToString(), "", TipoRelacion, UUIDRelacionadoValidado/*UUID RELACIONADO*/, EmisorRow["RegimenFiscal"].ToString(), ReceptorRow["Pais"].ToString(), ReceptorRow["NumRegIdTrib"].ToString(),
                       UsoCfdi, "", "", "", "", Complemento);
                    /// la serie, el nombre del documento es más para la factura
            }
            
        }

        /// <summary>
        /// Refreshes tax keys on each active line of a document's desglose table. ClaveProdServ is
        /// always overwritten from the article. ClaveUnidad and UnidadMedida are filled from the
        /// article's piece unit only when ClaveUnidad is empty. Each line costs up to three lookups
        /// and two updates. Query errors go into a local variable and are not reported.
        /// </summary>
        public void ComprobarArticulos(string Folio, string Documento, string CodigoEmpresa)
        {
            string Error = "";
            DataTable Desglose = new DataTable();

            // Lines in any other state, such as deleted ones, are left untouched.
            Desglose = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento='" + Folio + "' AND Estado = 'Activo'",CodigoEmpresa);

            for (int i = 0; i < Desglose.Rows.Count; i++)
            {
                string ClaveProdServDesglose = Funcion.DatoTablas("SELECT CLaveProdServ FROM [Tabla]articulos WHERE Codigo='" + Desglose.Rows[i]["CodigoArticulo"].ToString() + "'", CodigoEmpresa);

                Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET ClaveProdServ='" + ClaveProdServDesglose + "' WHERE Id=" + Desglose.Rows[i]["Id"], "", "");

                if (Desglose.Rows[i]["ClaveUnidad"].ToString() == "")
                {
                    string ClaveUnidadDesglose = Funcion.DatoTablas("SELECT UnidadMedidaPieza FROM [Tabla]articulos WHERE Codigo='" + Desglose.Rows[i]["CodigoArticulo"].ToString() + "'", CodigoEmpresa);
                    string ClaveUnidadDescripcionDesglose = Funcion.DatoTablas("SELECT UnidadMedidaPiezaDescripcion FROM [Tabla]articulos WHERE Codigo='" + Desglose.Rows[i]["CodigoArticulo"].ToString() + "'", CodigoEmpresa);

                    Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET ClaveUnidad='" + ClaveUnidadDesglose + "', UnidadMedida='" + ClaveUnidadDescripcionDesglose + "' WHERE Id=" + Desglose.Rows[i]["Id"], "", "");

                }
               
            }

        }

        //En base a los parametros comprueba si el articulo ya existe desde desglose
        public string ComprobarExistente(out string Error, string Documento, string CodigoArticulo, string DComplementaria, decimal ValorUnitario, string Folio, string CodigoEmpresa)
        {
            // Returns, as text, whatever DatoTablas yields for the Id of a non-deleted line with
            // the same article, folio, complementary description and exact unit value.
            // ValorUnitario is inserted unquoted, so its text form decides whether the numeric
            // comparison matches.
            string ExisteArticulo = "";

            Error = "";

            ExisteArticulo = Funcion.DatoTablas("SELECT Id " +
                " FROM [Tabla]desglose" + Documento +
                " WHERE CodigoArticulo = '" + CodigoArticulo + "'" +
                " AND FolioDocumento = '" + Folio + "'" +
                " AND DescripcionComplementaria = '" + EscaparTexto(DComplementaria) + "'" +
                " AND ValorUnitario = " + ValorUnitario +
                " AND Estado != 'Eliminado'", CodigoEmpresa);

            return ExisteArticulo;
        }

    }
}
