/*
 * Reads and writes cash-register cut records (CorteCaja) and the cobros tied to them by building
 * SQL text and handing it to clsAccesoDatos for execution. Agregar opens a cut with a folio and
 * opening amounts. The listing and selection methods query cuts and their cobros, and
 * DatosFormaPago and SeleccionarValores total the cobros of one cut. Modificar closes a cut by
 * marking its row 'Cerrada' and adding one CorteMontos row per payment format that has a positive
 * amount. Every method builds its statement in the shared Instruccion field, and string values
 * placed inside quoted SQL literals go through Escapar first.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Every public method creates its own clsAccesoDatos (and, where needed, clsCatalogos or
    /// clsFolios) per call, so the only state kept between calls is the Instruccion field.
    /// </summary>
    public class clsCorteCaja : Page
    {
        /// <summary>
        /// Holds the SQL text each method builds and runs. Every method overwrites it from scratch,
        /// so after a call it holds only that call's final statement.
        /// </summary>
        private string Instruccion;

        /// <summary>
        /// Returns a page of cuts, newest folio first. The caller's fixed Condicion is combined
        /// with the filter that clsCatalogos derives from Filtros and Buscar. Error receives
        /// whatever message RegistroConsultado reports. An exception from the query is rethrown as
        /// a plain Exception with only its message.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string Filtros, string Buscar, string Paginacion = "1", string CodigoEmpresa = "")
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            clsCatalogos cat = new clsCatalogos();

            Error = "";

            // CondicionListado writes into Condicion through its out parameter, so the caller's
            // value is saved first or it would be lost.
            string condicionRespaldo = Condicion;
            cat.CondicionListado(out Condicion, Filtros, Buscar, "");

            // Three cases. With no generated filter, the caller's condition stays as it was. With
            // only a generated filter, it is wrapped in parentheses. With both, for example caller
            // "Estado='Abierta'" and filter "A OR B", the result is "Estado='Abierta' AND (A OR
            // B)", so an OR inside the filter cannot escape the caller's restriction.
            if (Condicion == "") Condicion = condicionRespaldo;
            else
            {
                // The parentheses are also added when there is no caller condition, so the later
                // WHERE clause always receives the filter as a single grouped expression.
                if (condicionRespaldo == "") Condicion = "(" + Condicion + ")";
                else Condicion = condicionRespaldo + " AND (" + Condicion + ")";
            }

            // The configured "Campos" value for the CorteCaja reference with an empty Usuario is
            // inserted as raw column text. It sits between the constant CorteCaja column and ",
            // UsuarioApertura", so a non-empty value must begin with a comma to keep the column
            // list valid.
            Instruccion = consultasSql.DatoConfiguracion("Campos", "", " Referencia = 'CorteCaja' AND Usuario = ''", "");
            // The literal column 'CorteCaja' AS CorteCaja gives every row a constant value in a
            // column named CorteCaja.
            Instruccion = "SELECT Folio,'CorteCaja' AS CorteCaja " + Instruccion + " , UsuarioApertura, FechaApertura, Estado FROM [Tabla]CorteCaja";


            if (Condicion != "")
            {
                Instruccion += (" WHERE " + Condicion);
            }

            // The ORDER BY is added before pagination, so PaginacionListado receives a complete,
            // ordered statement to wrap or trim according to Limite and Paginacion.
            Instruccion += " ORDER BY Folio DESC ";

            Instruccion = cat.PaginacionListado(Instruccion, Limite, Paginacion);
            try
            {
                // CodigoEmpresa is passed through to RegistroConsultado; with its default of ""
                // this method adds nothing of its own for the company.
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow. The original exception type and stack
                // trace are not kept.
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Lists cut Ids with opening user and date, newest Id first. Condicion is inserted
        /// verbatim after WHERE, and an empty string means no filter.
        /// </summary>
        public DataTable ListadoPrincipal(string Condicion, int Limite, string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatos consultasSql = new clsAccesoDatos();

            Instruccion = "SELECT Id, UsuarioApertura, FechaApertura FROM [Tabla]CorteCaja";


            if (Condicion != "")
            {
                Instruccion += (" WHERE " + Condicion);
            }

            Instruccion += " ORDER BY Id DESC ";

            // TOP is injected by replacing the text "SELECT". Replace acts on every occurrence, so
            // Condicion must not contain that word. For example, Limite 10 gives "SELECT TOP 10
            // Id, ...". A Limite of zero or less returns all rows.
            if (Limite > 0)
            {
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }

            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }

        }

        /// <summary>
        /// Same shape as ListadoPrincipal, but returns Folio under the alias Caja, orders by Folio
        /// descending, and applies the same TOP replacement rule for Limite.
        /// </summary>
        public DataTable ListarTodo(string Condicion, int Limite, string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatos consultasSql = new clsAccesoDatos();

            Instruccion = "SELECT Folio AS Caja, FechaApertura, UsuarioApertura FROM [Tabla]CorteCaja";


            if (Condicion != "")
            {
                Instruccion += (" WHERE " + Condicion);
            }

            Instruccion += " ORDER BY Folio DESC ";

            if (Limite > 0)
            {
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }

            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Lists the cobros of one cut, identified by IdCaja, that have IdOperacionBanco = 0,
        /// newest folio first. Campos is spliced in right after AbonoTotal, so a non-empty value
        /// must start with a comma. Condicion is ANDed onto the fixed filter.
        /// </summary>
        public DataTable ListarCobrosCorte(string Condicion, string Campos, string IdCaja, int Limite, string CodigoEmpresa)
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            string Error = "";

            // Only IdCaja is escaped. Campos and Condicion are copied in as SQL text, so callers
            // pass ready-made fragments.
            Instruccion = "SELECT Folio, Usuario,AbonoTotal " + Campos + " FROM [Tabla]cobros WHERE IdOperacionBanco = 0 AND IdCaja = '" + Escapar(IdCaja) + "'";

            if (Condicion != "")
            {
                Instruccion += " AND " + Condicion;
            }

            Instruccion += " ORDER BY Folio DESC ";

            if (Limite > 0)
            {
                // The same every-occurrence replacement applies here, so neither Campos nor
                // Condicion may contain "SELECT" when Limite is positive.
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }

            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Returns every column of any [Tabla]-prefixed table whose CampoReferencia column equals
        /// Folio. Tabla and CampoReferencia become identifiers, so they are not quoted or escaped.
        /// </summary>
        public DataTable Seleccionar(string Folio, string CampoReferencia, string Tabla, string Condicion = "", string CodigoEmpresa = "")
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            string Error = "";

            // Condicion is appended after the quoted value with only a space before it, so a
            // non-empty value must begin with its own connector, for example "AND
            // Estado='Abierta'".
            Instruccion = "SELECT * FROM [Tabla]" + Tabla + " WHERE " + CampoReferencia + "='" + Escapar(Folio) + "' " + Condicion;
            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Totals the AbonoTotal of the non-cancelled cobros of one cut, given by FolioCaja, per
        /// payment format. The format codes are the same ones Modificar writes into CorteMontos.
        /// </summary>
        public DataTable DatosFormaPago(string Folio, string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            // Because of GROUP BY FormatoPago, the result has one row per format present. In each
            // row only the column named after that row's format holds the sum, and every other
            // column is 0. For example, cobros of 100 and 50 in format '01' and 30 in format '04'
            // give two rows: one with '01'=150, the other with '04'=30. A format outside the
            // listed codes still produces a row, but with zeros in every column. Callers must add
            // the rows together to get one line of totals.
            Instruccion = @"SELECT CASE WHEN (FormatoPago = '01') THEN SUM(AbonoTotal) ELSE 0 END AS '01',
                                                CASE WHEN(FormatoPago = '02') THEN SUM(AbonoTotal) ELSE 0 END AS '02',
                                                CASE WHEN(FormatoPago = '03') THEN SUM(AbonoTotal) ELSE 0 END AS '03',
                                                CASE WHEN(FormatoPago = '04') THEN SUM(AbonoTotal) ELSE 0 END AS '04',
                                                CASE WHEN(FormatoPago = '05') THEN SUM(AbonoTotal) ELSE 0 END AS '05',
                                                CASE WHEN(FormatoPago = '06') THEN SUM(AbonoTotal) ELSE 0 END AS '06',
                                                CASE WHEN(FormatoPago = '08') THEN SUM(AbonoTotal) ELSE 0 END AS '08',
                                                CASE WHEN(FormatoPago = '12') THEN SUM(AbonoTotal) ELSE 0 END AS '12',
                                                CASE WHEN(FormatoPago = '13') THEN SUM(AbonoTotal) ELSE 0 END AS '13',
                                                CASE WHEN(FormatoPago = '14') THEN SUM(AbonoTotal) ELSE 0 END AS '14',
                                                CASE WHEN(FormatoPago = '15') THEN SUM(AbonoTotal) ELSE 0 END AS '15',
                                                CASE WHEN(FormatoPago = '17') THEN SUM(AbonoTotal) ELSE 0 END AS '17',
                                                CASE WHEN(FormatoPago = '23') THEN SUM(AbonoTotal) ELSE 0 END AS '23',
                                                CASE WHEN(FormatoPago = '24') THEN SUM(AbonoTotal) ELSE 0 END AS '24',
                                                CASE WHEN(FormatoPago = '25') THEN SUM(AbonoTotal) ELSE 0 END AS '25',
                                                CASE WHEN(FormatoPago = '26') THEN SUM(AbonoTotal) ELSE 0 END AS '26',
                                                CASE WHEN(FormatoPago = '27') THEN SUM(AbonoTotal) ELSE 0 END AS '27',
                                                CASE WHEN(FormatoPago = '28') THEN SUM(AbonoTotal) ELSE 0 END AS '28',
                                                CASE WHEN(FormatoPago = '29') THEN SUM(AbonoTotal) ELSE 0 END AS '29',
                                                CASE WHEN(FormatoPago = '30') THEN SUM(AbonoTotal) ELSE 0 END AS '30' " +
                                            "FROM [Tabla]Cobros WHERE FolioCaja = '" + Escapar(Folio) + "' AND Estado <> 'Cancelado' GROUP BY FormatoPago; ";

            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Totals the cash, voucher, card, check, deposit and dollar amounts of every cobro with
        /// this IdCaja, whatever its Estado.
        /// </summary>
        public DataTable SeleccionarValores(string Id, string CodigoEmpresa)
        {
            string Error = "";
            clsAccesoDatos consultasSql = new clsAccesoDatos();

            // Dolares converts each cobro's dollars at that cobro's own rate before summing. For
            // example, 10 at 17 plus 5 at 18 gives 260. TipoCambio is a plain average of the
            // rates, not weighted by amount. With no matching cobros, the aggregate still returns
            // one row, with NULL in every column.
            Instruccion = "SELECT SUM(Efectivo) AS Efectivo, SUM(Vale) AS Vale, SUM(Tarjeta) AS Tarjeta,SUM(Cheque) AS Cheque, SUM(Deposito) AS Deposito, SUM(Dolar) AS CantidadDolar, SUM(Dolar*TipoCambio) AS Dolares,AVG(TipoCambio) AS TipoCambio FROM [Tabla]cobros WHERE IdCaja='" + Escapar(Id) + "'";
            try
            {
                return consultasSql.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally { }
        }

        /// <summary>
        /// Closes a cut. It first updates the CorteCaja row (closing date and user, coin counts,
        /// Gastos, Estado 'Cerrada', Adicional fields), then records each payment format's
        /// registered and counted amounts in CorteMontos, then clears the FolioTMP configuration
        /// value. Returns "" on success, or the message of the first exception; statements after
        /// the failing one are not issued. Of the many parameters, only those used in the SQL below
        /// have any effect.
        /// </summary>
        public string Modificar(string Folio, double Gastos, string FechaCierre, string UsuarioCierre, double TipoCambio, double Moneda1000, double Moneda500, double  Moneda200, double  Moneda100, double Moneda50, double Moneda20, double Moneda10, double Moneda5, double Moneda2, double Moneda1, double  Moneda, string CodigoMoneda, double EfectivoRegistrado, double EfectivoContado, double  ChequeNominativoRegistrado, double ChequeNominativoContado, double TransferenciaElectrónicaFondosRegistrado, double TransferenciaElectrónicaFondosContado, double TarjetaCreditoRegistrado, double TarjetaCreditoContado, double MonederoElectrónicoRegistrado, double MonederoElectrónicoContado, double  DineroElectronicoRegistrado, double  DineroElectronicoContado, double  ValesDespensaRegistrado, double ValesDespensaContado, double  DacionPagoRegistrado, double DacionPagoContado, double  PagoSubrogacionRegistrado, double  PagoSubrogacionContado, double PagoConsignacionRegistrado, double PagoConsignacionContado, double  CondonacionRegistrado, double CondonacionContado, double  CompensacionRegistrado, double CompensacionContado, double NovacionRegistrado, double NovacionContado, double  ConfusionRegistrado, double ConfusionContado, double  RemisiónDeudaRegistrado, double   RemisiónDeudaContado, double PrescripcionCaducidadRegistrado, double PrescripcionCaducidadContado, double AsatisfaccionAcreedorRegistrado, double AsatisfaccionAcreedorContado, double TarjetaDebitoRegistrado, double  TarjetaDebitoContado, double TarjetaServicioRegistrado, double TarjetaServicioContado, double AplicacionAnticiposRegistrado, double AplicacionAnticiposContado, double TotalRegistrado, double TotalContado, string Usuario, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5)
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            // One timestamp from FechaActual is used for both FechaCierre and FechaModificacion,
            // so the two always match.
            string FechaOperacion = consultasSql.FechaActual();
            string Error = "";

            // These assignments override the arguments, so every CorteMontos row is stored with
            // currency MXN and exchange rate 1, whatever the caller passed.
            CodigoMoneda = "MXN";
            TipoCambio = 1;

            // The escaped copies replace the parameters, so each later statement that quotes these
            // values uses the escaped form. The numeric amounts are concatenated directly.
            Folio = Escapar(Folio);
            Usuario = Escapar(Usuario);
            Adicional1 = Escapar(Adicional1);
            Adicional2 = Escapar(Adicional2);
            Adicional3 = Escapar(Adicional3);
            Adicional4 = Escapar(Adicional4);
            Adicional5 = Escapar(Adicional5);

            // UsuarioCierre and UsuarioModificacion are both set from Usuario. The WHERE clause
            // matches on Folio, the value Agregar returned, not on Id.
            Instruccion = @"UPDATE [Tabla]Cortecaja " +
                            "SET Gastos=" + Gastos +
                            ",TipoCambio=" + TipoCambio +
                            ",FechaCierre='" + FechaOperacion + "'" +
                            ",UsuarioCierre='" + Usuario + "'" +
                            ",Moneda1000=" + Moneda1000 +
                            ",Moneda500=" + Moneda500 + 
                            ",Moneda200=" + Moneda200 +
                            ",Moneda100=" + Moneda100 + 
                            ",Moneda50=" + Moneda50 +
                            ",Moneda20=" + Moneda20 +
                            ",Moneda10=" + Moneda10 +
                            ",Moneda5=" + Moneda5 +
                            ",Moneda2=" + Moneda2 +
                            ",Moneda1=" + Moneda1 +
                            ",Moneda=" + Moneda +
                            ",FechaModificacion='" + FechaOperacion + "'" +
                            ",UsuarioModificacion='" + Usuario + "'" +
                            ", Estado = 'Cerrada'," +
                            "Adicional1='" + Adicional1 + "'," +
                            "Adicional2='" + Adicional2 + "'," +
                            "Adicional3='" + Adicional3 + "'," +
                            "Adicional4='" + Adicional4 + "'," +
                            "Adicional5='" + Adicional5 + "' " +
                            "WHERE Folio='" + Folio + "'";
            try
            {
                // The CorteCaja update runs first. If it throws, the catch returns its message and
                // no CorteMontos row is written for this call.
                consultasSql.RegistroModificado(Instruccion, "CorteCaja");

                // A format gets a row only when at least one of its two amounts is positive, so
                // formats with both amounts at zero or below leave no row. The IF NOT EXISTS check
                // compares folio, currency, format and both amounts. Calling again with identical
                // amounts adds nothing, but different amounts, for example 500/480 after an
                // earlier 500/500, add a second row for the same format instead of replacing the
                // first.
                if (EfectivoRegistrado > 0 || EfectivoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '01' AND MontoRegistrado = '" + EfectivoRegistrado + "' AND MontoContado = '" + EfectivoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','01','" + EfectivoRegistrado + "','" + EfectivoContado + "') END");

                // Each following block repeats the efficivo pattern for one format code ('02'
                // through '30', as written in each block), pairing the Registrado and Contado
                // arguments of that format.
                if (ChequeNominativoRegistrado > 0 || ChequeNominativoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '02' AND MontoRegistrado = '" + ChequeNominativoRegistrado + "' AND MontoContado = '" + ChequeNominativoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','02','" + ChequeNominativoRegistrado + "','" + ChequeNominativoContado + "') END");

                if (TransferenciaElectrónicaFondosRegistrado > 0 || TransferenciaElectrónicaFondosContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '03' AND MontoRegistrado = '" + TransferenciaElectrónicaFondosRegistrado + "' AND MontoContado = '" + TransferenciaElectrónicaFondosContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','03','" + TransferenciaElectrónicaFondosRegistrado + "','" + TransferenciaElectrónicaFondosContado + "') END");

                if (TarjetaCreditoRegistrado > 0 || TarjetaCreditoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '04' AND MontoRegistrado = '" + TarjetaCreditoRegistrado + "' AND MontoContado = '" + TarjetaCreditoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','04','" + TarjetaCreditoRegistrado + "','" + TarjetaCreditoContado + "') END ");

                if (MonederoElectrónicoRegistrado > 0 || MonederoElectrónicoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '05' AND MontoRegistrado = '" + MonederoElectrónicoRegistrado + "' AND MontoContado = '" + MonederoElectrónicoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','05','" + MonederoElectrónicoRegistrado + "','" + MonederoElectrónicoContado + "') END");

                if (DineroElectronicoRegistrado > 0 || DineroElectronicoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '06' AND MontoRegistrado = '" + DineroElectronicoRegistrado + "' AND MontoContado = '" + DineroElectronicoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','06','" + DineroElectronicoRegistrado + "','" + DineroElectronicoContado + "') END");

                if (ValesDespensaRegistrado > 0 || ValesDespensaContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '08' AND MontoRegistrado = '" + ValesDespensaRegistrado + "' AND MontoContado = '" + ValesDespensaContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','08','" + ValesDespensaRegistrado + "','" + ValesDespensaContado + "') END");

                if (DacionPagoRegistrado > 0 || DacionPagoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '12' AND MontoRegistrado = '" + DacionPagoRegistrado + "' AND MontoContado = '" + DacionPagoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','12','" + DacionPagoRegistrado + "','" + DacionPagoContado + "') END");

                if (PagoSubrogacionRegistrado > 0 || PagoSubrogacionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '13' AND MontoRegistrado = '" + PagoSubrogacionRegistrado + "' AND MontoContado = '" + PagoSubrogacionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','13','" + PagoSubrogacionRegistrado + "','" + PagoSubrogacionContado + "') END");

                if (PagoConsignacionRegistrado > 0 || PagoConsignacionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '14' AND MontoRegistrado = '" + PagoConsignacionRegistrado + "' AND MontoContado = '" + PagoConsignacionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','14','" + PagoConsignacionRegistrado + "','" + PagoConsignacionContado + "') END");

                if (CondonacionRegistrado > 0 || CondonacionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '15' AND MontoRegistrado = '" + CondonacionRegistrado + "' AND MontoContado = '" + CondonacionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','15','" + CondonacionRegistrado + "','" + CondonacionContado + "') END");

                if (CompensacionRegistrado > 0 || CompensacionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '17' AND MontoRegistrado = '" + CompensacionRegistrado + "' AND MontoContado = '" + CompensacionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','17','" + CompensacionRegistrado + "','" + CompensacionContado + "') END");

                if (NovacionRegistrado > 0 || NovacionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '23' AND MontoRegistrado = '" + NovacionRegistrado + "' AND MontoContado = '" + NovacionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','23','" + NovacionRegistrado + "','" + NovacionContado + "') END");

                if (ConfusionRegistrado > 0 || ConfusionContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '24' AND MontoRegistrado = '" + ConfusionRegistrado + "' AND MontoContado = '" + ConfusionContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','24','" + ConfusionRegistrado + "','" + ConfusionContado + "') END");

                if (RemisiónDeudaRegistrado > 0 || RemisiónDeudaContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '25' AND MontoRegistrado = '" + RemisiónDeudaRegistrado + "' AND MontoContado = '" + RemisiónDeudaContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','25','" + RemisiónDeudaRegistrado + "','" + RemisiónDeudaContado + "') END");

                if (PrescripcionCaducidadRegistrado > 0 || PrescripcionCaducidadContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '26' AND MontoRegistrado = '" + PrescripcionCaducidadRegistrado + "' AND MontoContado = '" + PrescripcionCaducidadContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','26','" + PrescripcionCaducidadRegistrado + "','" + PrescripcionCaducidadContado + "') END");

                if (AsatisfaccionAcreedorRegistrado > 0 || AsatisfaccionAcreedorContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '27' AND MontoRegistrado = '" + AsatisfaccionAcreedorRegistrado + "' AND MontoContado = '" + AsatisfaccionAcreedorContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','27','" + AsatisfaccionAcreedorRegistrado + "','" + AsatisfaccionAcreedorContado + "') END");

                if (TarjetaDebitoRegistrado > 0 || TarjetaDebitoContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '28' AND MontoRegistrado = '" + TarjetaDebitoRegistrado + "' AND MontoContado = '" + TarjetaDebitoContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','28','" + TarjetaDebitoRegistrado + "','" + TarjetaDebitoContado + "') END");

                if (TarjetaServicioRegistrado > 0 || TarjetaServicioContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '29' AND MontoRegistrado = '" + TarjetaServicioRegistrado + "' AND MontoContado = '" + TarjetaServicioContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','29','" + TarjetaServicioRegistrado + "','" + TarjetaServicioContado + "') END");

                // This is the last format block. The Total arguments are not written anywhere by
                // this method.
                if (AplicacionAnticiposRegistrado > 0 || AplicacionAnticiposContado > 0)
                    consultasSql.RegistroModificado("IF NOT EXISTS (SELECT * FROM [Tabla]CorteMontos WHERE FolioCorte = '" + Folio + "' AND CodigoMoneda = '" + CodigoMoneda + "' AND FormatoMonto = '30' AND MontoRegistrado = '" + AplicacionAnticiposRegistrado + "' AND MontoContado = '" + AplicacionAnticiposContado + "') " +
                                                       "BEGIN INSERT INTO [Tabla]CorteMontos (FolioCorte,CodigoMoneda,TipoCambio,FormatoMonto,MontoRegistrado,MontoContado) VALUES " +
                                                       "('" + Folio + "','" + CodigoMoneda + "','" + TipoCambio + "','30','" + AplicacionAnticiposRegistrado + "','" + AplicacionAnticiposContado + "') END");

                // Clears the FolioTMP configuration value only after every CorteMontos insert has
                // succeeded, because an earlier exception jumps straight to the catch.
                consultasSql.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor='' WHERE Dato='FolioTMP'");
            }
            catch (Exception ex) { Error = ex.Message; }
            finally { }
            // An empty string means every statement ran without throwing, so callers must test it
            // instead of catching exceptions.
            return (Error);
        }

        /// <summary>
        /// Opens a cut and returns its new folio. SaldoInicial and CajaChica are stored as given,
        /// and the closing fields hold neutral values until Modificar fills them.
        /// </summary>
        public string Agregar(double SaldoInicial, double CajaChica, string Usuario)
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            clsFolios fol = new clsFolios();

            string FechaOperacion = consultasSql.FechaActual();

            // The expression passed to Consecutivo strips 'TMP' and casts the rest to int, so
            // folios with and without the prefix are numbered as one integer sequence.
            string FolioTMP = fol.Consecutivo("CorteCaja", "Folio", "CAST(REPLACE(Folio, 'TMP', '') AS INT)", "", "", "", "", "");
            // Only when the application session is "WPF" does the folio get the TMP prefix. For
            // example, a returned "15" becomes "TMP15", while other sessions store "15".
            if (PelviVan.App.SessionAplicacion == "WPF")
            {
                FolioTMP = "TMP" + FolioTMP;
            }

            Usuario = Escapar(Usuario);

            // FechaCierre starts as 1900-01-01 00:00:00, and UsuarioCierre and Estado start empty.
            // Modificar later sets the closing date and user and Estado = 'Cerrada'. The same
            // FechaOperacion and Usuario fill the apertura, creación and modificación columns.
            Instruccion = @"INSERT INTO [Tabla]cortecaja (Folio,FechaApertura, UsuarioApertura, FechaCierre, UsuarioCierre, SaldoInicial, CajaChica, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, Estado ) " +
                    " VALUES " + "('" + FolioTMP + "','" + FechaOperacion + "','" + Usuario + "','" + "1900-01-01 00:00:00" + "','" + "" + "'" +
                " ," + SaldoInicial + "," + CajaChica + ",'" + FechaOperacion + "','" + Usuario + "','" + FechaOperacion + "','" + Usuario + "','" + "" + "')";
            try
            {
                consultasSql.RegistroModificado(Instruccion, "cortecaja");
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
            finally { }

            // The folio is returned only if the insert did not throw. Callers need it for
            // Modificar, which locates the cut by Folio.
            return FolioTMP;
        }

        /// <summary>
        /// Deletes a cut by its Id, not its Folio. CorteMontos rows and cobros are left untouched
        /// here. Failures are rethrown with only the message.
        /// </summary>
        public void Eliminar(string Id)
        {
            clsAccesoDatos consultasSql = new clsAccesoDatos();
            Instruccion = "DELETE FROM [Tabla]cortecaja WHERE Id = '" + Escapar(Id) + "'";
            try
            {
                consultasSql.RegistroModificado(Instruccion, "cortecaja");
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
            finally { }
        }

        /// <summary>
        /// Checks a movement's inputs in order and reports only the first problem: an empty
        /// FechaMov first, then a BancoMov still equal to the literal "Seleccione". Error is ""
        /// when both checks pass.
        /// </summary>
        public void ComprobarDatos(out string Error, string FechaMov, string BancoMov)
        {
            if (FechaMov == "")
            {
                Error = "No se ha especificado Fecha para el movimiento";
            }
            else if (BancoMov == "Seleccione")
            {
                Error = "Debes especificar el BANCO para el movimiento";
            }
            else Error = "";
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside one quoted SQL literal; for
        /// example, a'b becomes a''b. It does nothing to values used outside quotes.
        /// </summary>
        private static string Escapar(string Valor)
        {
            // A null argument is returned as null. When concatenated, it yields an empty literal
            // ''.
            if (Valor == null) return Valor;
            return Valor.Replace("'", "''");
        }
    }
}
