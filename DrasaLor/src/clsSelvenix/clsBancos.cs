/*
 * Manages bank accounts, their cut-off periods (bancoscortes) and their deposit and charge
 * movements for one company. Each method builds SQL text and passes it to clsAccesoDatos. Guardar
 * creates an account together with its first period, or updates both. GuardarMov stores a
 * movement, and if its date is on or before both today and the account's FechaCorte, it adds the
 * amount to Saldo and to the period's SaldoFinal. EliminarMov reverses an applied amount and marks
 * the movement Cancelado. All builders share the Instruccion field, so one instance must not build
 * two queries at once.
 */
namespace DrasaLor.clsSelvenix
{
    using System;
    using System.Data;
    using System.Web.UI;

    public class clsBancos : Page
    {
        /// <summary>
        /// Set by Guardar to 'Agregar' or 'Modificar', depending on whether Codigo is empty.
        /// </summary>
        private string Accion = "";
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Holds the SQL text being built. Every method that uses it assigns it first, so nothing
        /// carries over between calls.
        /// </summary>
        private string Instruccion;
        private clsRegistroActividades RActividades = new clsRegistroActividades();

        private static string TextoSql(string valor)
        {
            return (valor == null) ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Starts from the required-fields message and clears it only when all four fields are
        /// filled in and no other account has the same NombreBanco. When modifying, the row with
        /// this Id is left out of the search, so a record can keep its own name. Null counts as
        /// filled in, because only "" is tested. An empty Error means the data passed.
        /// </summary>
        protected void ComprobarDatos(out string Error, string Id, string NombreCuenta, string NombreBanco, string NumeroCuenta, string CuentaClabe, string Accion, string CodigoEmpresa)
        {
            Error = "Los campos marcados con * son obligatorios";
            if ((((NombreBanco != "") && (NumeroCuenta != "")) && (NombreCuenta != "")) && (CuentaClabe != ""))
            {
                string str;
                if (Accion == "Agregar")
                {
                    str = this.Funcion.DatoTablas("SELECT NombreBanco FROM [Tabla]bancos WHERE NombreBanco='" + TextoSql(NombreBanco) + "'", CodigoEmpresa);
                }
                else
                {
                    str = this.Funcion.DatoTablas("SELECT NombreBanco FROM [Tabla]bancos WHERE NombreBanco='" + TextoSql(NombreBanco) + "' AND Id <> '" + TextoSql(Id) + "'", CodigoEmpresa);
                }
                // DatoTablas returning empty text means no other account uses that name.
                if (str == "")
                {
                    Error = "";
                }
            }
        }

        /// <summary>
        /// Returns null, with Error empty, unless ValidaPermiso returns "1" for BancosConsultar.
        /// Otherwise the WHERE clause combines the filter and search condition with the caller's
        /// Condicion.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite, string OrdenarPor = "Id", string TipoOrden = "DESC", string Filtros = "", string Buscar = "", string CodigoEmpresa = "", string Usuario = "")
        {
            Error = "";
            clsAutorizacion autorizacion = new clsAutorizacion();
            clsCatalogos catalogos = new clsCatalogos();
            if (autorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "BancosConsultar", CodigoEmpresa) == "1")
            {
                string str = Condicion;
                // CondicionListado overwrites Condicion, so the caller's value is saved in str
                // first. If CondicionListado yields A and the caller passed B, the WHERE is "A AND
                // B". If it yields empty text, B alone is used.
                catalogos.CondicionListado(out Condicion, Filtros, Buscar, "");
                if (Condicion == "")
                {
                    Condicion = str;
                }
                else if (str != "")
                {
                    Condicion = Condicion + " AND " + str;
                }
                this.Instruccion = "SELECT Codigo, NumeroCliente AS Cliente, NombreCuenta, NombreBanco AS Banco, Saldo,  NumeroCuenta AS Cuenta,CuentaClabe AS Clabe, FechaCorte, Estado FROM [Tabla]bancos ";
                if (Condicion != "")
                {
                    this.Instruccion = this.Instruccion + " WHERE " + Condicion;
                }
                // OrdenarPor and TipoOrden are inserted as given, so they must be a column name
                // and ASC or DESC.
                this.Instruccion = this.Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                if (Limite > 0)
                {
                    // Replace changes every "SELECT" in the text, and this statement has only one.
                    // For example, Limite 50 gives "SELECT TOP 50 Codigo, ...".
                    this.Instruccion = this.Instruccion.Replace("SELECT", "SELECT TOP " + Limite);
                }
                try
                {
                    // The rethrow keeps only the message, so the original exception type and stack
                    // trace are not passed on.
                    return this.Funcion.RegistroConsultado(out Error, this.Instruccion, CodigoEmpresa);
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Joins each movement to its account by IdBanco to show NombreCuenta. A non-empty
        /// Condicion becomes the WHERE clause exactly as written, and Codigo is the company code
        /// passed to the data layer.
        /// </summary>
        public DataTable ListarCambioBanco(string Condicion, int Limite, string Codigo)
        {
            string Error = "";
            this.Instruccion = "SELECT bo.Id, NombreCuenta,Importe,FechaAplicacion,Descripcion FROM [Tabla]bancosoperaciones bo INNER JOIN [Tabla]bancos ba ON bo.IdBanco = ba.Id";
            if (Condicion != "")
            {
                this.Instruccion = this.Instruccion + " WHERE " + Condicion;
            }
            try
            {
                return this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Lists movements of one TipoOperacion, such as the "Cargo" that GuardarMov checks, with
        /// their account name. The LEFT JOINs on cobros (Folio = IdCobroPago) and documentoservicio
        /// add columns when a matching cobro exists. Movements without one still appear, with nulls
        /// in those columns.
        /// </summary>
        public DataTable ListarIngresosCargos(string Condicion, int Limite, string Tipo, string OrdenarPor = "Id", string TipoOrden = "DESC", string Codigo = "")
        {
            string Error = "";
            this.Instruccion = "SELECT  bo.Id, IdCobroPago AS Cobro, bo.IdCaja AS Caja,  NombreCuenta AS Banco, bo.Importe AS Total, Estado, bo.FechaAplicacion AS Fecha,  OperacionAplicada AS Aplicada, TipoOperacion AS Tipo, Descripcion, FolioFactura   FROM [Tabla]bancos b INNER JOIN [Tabla]bancosoperaciones bo ON bo.IdBanco = b.Id  LEFT JOIN [Tabla]cobros co ON co.Folio = bo.IdCobroPago LEFT JOIN [Tabla]documentoservicio ds ON ds.Id = co.IdCuenta  WHERE TipoOperacion= '" + TextoSql(Tipo) + "'";
            if (Condicion != "")
            {
                // Joined with AND because the base text already ends in a WHERE on TipoOperacion.
                this.Instruccion = this.Instruccion + " AND " + Condicion;
            }
            this.Instruccion = this.Instruccion + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
            if (Limite > 0)
            {
                // This is the same TOP insertion as in Listar. The joins contain no SELECT, so
                // only the leading keyword changes.
                this.Instruccion = this.Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }
            try
            {
                return this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// DISTINCT returns each bank name once, so two accounts at the same bank give one row,
        /// sorted by name.
        /// </summary>
        public DataTable ListarBancos(string Condicion, int Limite, string Codigo)
        {
            string Error = "";
            this.Instruccion = "SELECT DISTINCT NombreBanco FROM [Tabla]bancos ";
            if (Condicion != "")
            {
                this.Instruccion = this.Instruccion + " WHERE " + Condicion;
            }
            this.Instruccion = this.Instruccion + " ORDER BY NombreBanco ";
            if (Limite > 0)
            {
                this.Instruccion = this.Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }
            try
            {
                return this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Returns the active account with this Codigo, joined to its active period whose range
        /// contains the account's FechaCorte. When no row matches, Rows[0] throws, and the method
        /// returns null with the exception message in Error.
        /// </summary>
        public DataRow Seleccionar(out string Error, string Codigo, string CodigoEmpresa)
        {
            this.Instruccion = "SELECT * FROM [Tabla]bancos B INNER JOIN [Tabla]bancoscortes C ON C.Codigo = B.Codigo AND B.Estado = 'Activo' AND C.Estado = 'Activo' WHERE B.Codigo = '" + TextoSql(Codigo) + "' AND FechaCorte BETWEEN FechaInicial AND FechaFinal";
            try
            {
                Error = "";
                return this.Funcion.RegistroConsultado(out Error, this.Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception exception)
            {
                Error = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Follows the same pattern for one movement by Id: null, with the message in Error, when
        /// no row exists.
        /// </summary>
        public DataRow SeleccionarMov(out string Error, string Id, string Codigo)
        {
            this.Instruccion = "SELECT * FROM [Tabla]bancosoperaciones WHERE Id = '" + TextoSql(Id) + "'";
            try
            {
                Error = "";
                return this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo).Rows[0];
            }
            catch (Exception exception)
            {
                Error = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Chooses insert or update from VarCodigo, not from Codigo. An empty, "0" or null
        /// VarCodigo creates a new account under a fresh code. Any other value updates the account
        /// named by Codigo. On a normal return, Error holds the success text and the code is
        /// returned.
        /// </summary>
        public string Guardar(out string Error, string Codigo, string NumeroCliente, string NombreCuenta, string NombreBanco, string NumeroCuenta, string CuentaClabe, string Saldo, string FechaCorte, string CuentaContable, string Estado, string RFC, string VarCodigo, string Usuario)
        {
            this.Accion = "Modificar";
            if (Codigo == "")
            {
                this.Accion = "Agregar";
            }
            clsAccesoDatos datos = new clsAccesoDatos();
            clsFolios folios = new clsFolios();
            // FechaCorte must parse as a date, or Convert.ToDateTime throws before anything is
            // written. It is then reformatted with the configured FormatoFecha pattern.
            DateTime time = Convert.ToDateTime(FechaCorte);
            FechaCorte = time.ToString(datos.DatoConfiguracion("FormatoFecha", "", "", ""));
            string fechaActual = this.Funcion.FechaActual();
            if (((VarCodigo == "") || (VarCodigo == "0")) || (VarCodigo == null))
            {
                // Consecutivo supplies the next Codigo for Bancos, replacing whatever Codigo was
                // passed in.
                Codigo = folios.Consecutivo("Bancos", "Codigo", "Codigo", "", "", "", "", "");
                // FechaCorte is stored as the given date plus 59 minutes and 23 hours, so a date
                // at midnight becomes 23:59 of that day. The opening Saldo is stored as given, and
                // Estado starts as 'Activo'.
                this.Instruccion = "INSERT INTO [Tabla]bancos ( Codigo,NumeroCliente, NombreCuenta, NombreBanco, NumeroCuenta, CuentaClabe, Saldo, FechaCorte, CuentaContable, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, RFC) VALUES ('" + TextoSql(Codigo) + "','" + TextoSql(NumeroCliente) + "','" + TextoSql(NombreCuenta) + "','" + TextoSql(NombreBanco) + "','" + TextoSql(NumeroCuenta) + "','" + TextoSql(CuentaClabe) + "','" + TextoSql(Saldo) + "', (SELECT DATEADD(HH,23,DATEADD(MI,59, '" + TextoSql(FechaCorte) + "'))),'" + TextoSql(CuentaContable) + "','Activo','" + fechaActual + "','" + TextoSql(Usuario) + "','" + fechaActual + "','" + TextoSql(Usuario) + "','" + TextoSql(RFC) + "')";
                this.Funcion.RegistroModificado(this.Instruccion, "bancos", "");
                // Derives the first period's start from the cut-off: add one day, then go back one
                // month. The zero hour and minute additions change nothing. For example, a cut-off
                // on day 15 gives day 16 of the previous month.
                this.Instruccion = "SELECT DATEADD(M, -1,DATEADD(D,1,DATEADD(HH,00,DATEADD(MI,00, ' " + TextoSql(FechaCorte) + " ')))) AS FechaFinal FROM [Tabla]bancos WHERE Codigo = '" + TextoSql(Codigo) + "'";
                DataTable table = this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
                DateTime time2 = Convert.ToDateTime(table.Rows[0]["FechaFinal"]);
                // The first period runs from that start to 23:59 on the cut-off day. Its opening
                // and closing balances both equal the given Saldo.
                this.Instruccion = "INSERT INTO [Tabla]bancoscortes(Codigo, FechaInicial, FechaFinal, SaldoInicial, SaldoFinal, Estado, FechaModificacion, UsuarioModificacion, FechaCreacion, UsuarioCreacion )VALUES ('" + TextoSql(Codigo) + "','" + time2.ToString(datos.DatoConfiguracion("FormatoFecha", "", "", "")) + "', (SELECT DATEADD(HH,23,DATEADD(MI,59, '" + TextoSql(FechaCorte) + "'))),'" + TextoSql(Saldo) + "','" + TextoSql(Saldo) + "','Activo','" + fechaActual + "','" + TextoSql(Usuario) + "','" + fechaActual + "','" + TextoSql(Usuario) + "')";
                this.Funcion.RegistroModificado(this.Instruccion, "bancosCortes", "");
            }
            else
            {
                // An update changes the descriptive fields, the modification stamp and FechaCorte.
                // Saldo and Estado keep their stored values.
                this.Instruccion = "UPDATE [Tabla]bancos SET NumeroCliente='" + TextoSql(NumeroCliente) + "',NombreCuenta='" + TextoSql(NombreCuenta) + "',NombreBanco='" + TextoSql(NombreBanco) + "',CuentaContable='" + TextoSql(CuentaContable) + "',RFC='" + TextoSql(RFC) + "', FechaModificacion='" + fechaActual + "', UsuarioModificacion='" + TextoSql(Usuario) + "',NumeroCuenta='" + TextoSql(NumeroCuenta) + "',CuentaClabe = '" + TextoSql(CuentaClabe) + "',FechaCorte =  (SELECT DATEADD(HH,23,DATEADD(MI,59, '" + TextoSql(FechaCorte) + "')))  WHERE Codigo= '" + TextoSql(Codigo) + "' ";
                this.Funcion.RegistroModificado(this.Instruccion, "bancos", "");
                // Moves FechaFinal to the new cut-off on every period row with this Codigo, not
                // only the latest one.
                this.Instruccion = "UPDATE [Tabla]bancoscortes SET FechaFinal =  (SELECT DATEADD(HH,23,DATEADD(MI,59, '" + TextoSql(FechaCorte) + "'))) WHERE Codigo = '" + TextoSql(Codigo) + "' ";
                this.Funcion.RegistroModificado(this.Instruccion, "bancoscortes", "");
            }
            Error = "El registro fue guardado con exito";
            return Codigo;
        }

        /// <summary>
        /// With an empty or "0" Id, a new movement is stored. Otherwise only Descripcion and
        /// Beneficiario of the existing movement change, and amounts and balances stay as they are.
        /// The return value is the same text placed in Error.
        /// </summary>
        public string GuardarMov(out string Error, string IdCobroPago, string IdCajaCorte, string TipoOperacion, string Bancos, string FormaPago, string FechaMovimiento, string Total, string DescripcionMovimiento, string Beneficiario, string Usuario, string Id = "", string Codigo = "", string IdOperacionBanco = "")
        {
            if ((Id == "") || (Id == "0"))
            {
                string str = "";
                clsAccesoDatos datos = new clsAccesoDatos();
                // Both the movement date and the current date from FechaActual must parse, or
                // Convert throws.
                DateTime time = Convert.ToDateTime(FechaMovimiento);
                DateTime time2 = Convert.ToDateTime(datos.FechaActual());
                if (Bancos == "")
                {
                    return (Error = "No ha especificado ningun banco");
                }
                // Bancos holds the account Id. The first row gives the current Saldo and
                // FechaCorte, and an unknown Id throws at Rows[0].
                this.Instruccion = "SELECT Saldo, FechaCorte FROM [Tabla]bancos WHERE Id = '" + TextoSql(Bancos) + "'";
                DataTable table = datos.RegistroConsultado(out Error, this.Instruccion, Codigo);
                DateTime time3 = Convert.ToDateTime(table.Rows[0]["FechaCorte"]);
                double num = Convert.ToDouble(table.Rows[0]["Saldo"]);
                // A movement is applied ("Si") only if its date is after neither today nor the
                // cut-off. Later-dated movements are stored with "No" and leave the balance alone.
                if ((time <= time2) && (time <= time3))
                {
                    str = "Si";
                }
                else
                {
                    str = "No";
                }
                // The balance check covers only charges that would be applied now. With Saldo 100,
                // a Cargo of 150 dated today and before the cut-off is rejected. The same charge
                // dated after the cut-off is stored unapplied.
                if ((num < Convert.ToDouble(Total)) && ((TipoOperacion == "Cargo") && (str == "Si")))
                {
                    return (Error = "Error al registrar el movimiento, no se cuenta con saldo suficiente en Banco");
                }
                if (TipoOperacion == "Cargo")
                {
                    // Charges are made negative by prefixing "-" to the text, so Total must be a
                    // plain positive number. A charge of 40 becomes "-40".
                    Total = "-" + Total;
                }
                if (Bancos == "")
                {
                    Error = "No ha especificado ningun banco";
                }
                else
                {
                    int num2;
                    // Finds the period containing the movement date. IdBancoCorte is stored as 0
                    // when no period covers that date.
                    this.Instruccion = "SELECT Id FROM [Tabla]bancosCortes WHERE IdBanco= '" + TextoSql(Bancos) + "' AND '" + TextoSql(FechaMovimiento) + "' BETWEEN FechaInicial AND FechaFinal";
                    DataTable table2 = datos.RegistroConsultado(out Error, this.Instruccion, Codigo);
                    if (table2.Rows.Count == 0)
                    {
                        num2 = 0;
                    }
                    else
                    {
                        num2 = Convert.ToInt32(table2.Rows[0]["Id"]);
                    }
                    // MovimientoTotalLetra holds the amount in words from CantidadEnLetra,
                    // computed after the sign was added for charges.
                    this.Instruccion = "INSERT INTO [Tabla]bancosOperaciones(IdBanco, IdCobroPago, IdCaja, Importe, FechaAplicacion, OperacionAplicada, TipoOperacion, Descripcion, IdBancoCorte, Beneficiario, UsuarioRegistro, MovimientoTotalLetra)VALUES('" + TextoSql(Bancos) + "','" + TextoSql(IdCobroPago) + "','" + TextoSql(IdCajaCorte) + "','" + TextoSql(Total) + "','" + time.ToString(datos.DatoConfiguracion("FormatoFecha", "", "", "")) + "','" + str + "','" + TextoSql(TipoOperacion) + "','" + TextoSql(DescripcionMovimiento) + "','" + num2 + "','" + TextoSql(Beneficiario) + "','" + TextoSql(Usuario) + "','" + TextoSql(datos.CantidadEnLetra(Convert.ToDouble(Total), "")) + "')";
                    IdOperacionBanco = datos.RegistroModificado(this.Instruccion, "bancosOperaciones", "");
                    if (str == "Si")
                    {
                        // The new balance is the old one plus the signed Total, for example 100 +
                        // (-40) = 60. It is written both to the account and to SaldoFinal of the
                        // period whose range contains the account's FechaCorte.
                        double num3 = Convert.ToDouble(Total);
                        double num4 = num + num3;
                        this.Instruccion = "UPDATE [Tabla]bancos SET  Saldo = '" + num4 + "' WHERE Id = '" + TextoSql(Bancos) + "'";
                        datos.RegistroModificado(this.Instruccion, "bancos", "");
                        this.Instruccion = "UPDATE [Tabla]bancosCortes SET  SaldoFinal = '" + num4 + "' WHERE IdBanco = '" + TextoSql(Bancos) + "'  AND  '" + time3.ToString(datos.DatoConfiguracion("FormatoFecha", "", "", "")) + "' BETWEEN FechaInicial and FechaFinal ";
                        datos.RegistroModificado(this.Instruccion, "bancosCortes", "");
                    }
                    Error = "Movimiento guardado con exito";
                }
                return Error;
            }
            this.Instruccion = "UPDATE [Tabla]bancosoperaciones SET Descripcion='" + TextoSql(DescripcionMovimiento) + "',  Beneficiario= '" + TextoSql(Beneficiario) + "' WHERE Id = '" + TextoSql(Id) + "'";
            Id = this.Funcion.RegistroModificado(this.Instruccion, "bancosOperaciones", "");
            Error = "Movimiento guardado con exito";
            return Error;
        }

        /// <summary>
        /// Toggles EstadoBanco between 'Baja' and 'Activo' instead of deleting the row. Any value
        /// other than 'Baja', including empty, becomes 'Baja'. An unknown Id throws at Rows[0].
        /// </summary>
        public void Eliminar(string Id, string Codigo)
        {
            string Error = "";
            clsAccesoDatos datos = new clsAccesoDatos();
            this.Instruccion = "SELECT EstadoBanco FROM [Tabla]bancos WHERE Id = '" + TextoSql(Id) + "'";
            DataTable table = datos.RegistroConsultado(out Error, this.Instruccion, Codigo);
            string str2 = Convert.ToString(table.Rows[0]["EstadoBanco"]);
            if (str2 != "Baja")
            {
                this.Instruccion = "UPDATE [Tabla]bancos SET EstadoBanco = 'Baja' WHERE Id = '" + TextoSql(Id) + "'";
                try
                {
                    datos.RegistroModificado(this.Instruccion, "bancos", "");
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.Message);
                }
            }
            else if (str2 == "Baja")
            {
                this.Instruccion = "UPDATE [Tabla]bancos SET EstadoBanco = 'Activo' WHERE Id = '" + TextoSql(Id) + "'";
                try
                {
                    datos.RegistroModificado(this.Instruccion, "bancos", "");
                }
                catch (Exception exception2)
                {
                    throw new Exception(exception2.Message);
                }
            }
        }

        /// <summary>
        /// Cancels a movement only if its FechaAplicacion falls on or after the start of the
        /// account's current period. Older movements are refused with a message in Error, and
        /// nothing changes.
        /// </summary>
        public void EliminarMov(out string Error, string Id, string Codigo, string Usuario)
        {
            Error = "";
            // FechaI removes the 23:59 from FechaCorte, goes back one month and then forward one
            // day, which gives the period start. A cut-off at 23:59 on day 15 gives 00:00 on day
            // 16 of the previous month.
            this.Instruccion = "SELECT  b.NombreBanco, o.FechaAplicacion,b.FechaCorte, DATEADD(D,1,DATEADD(M,-1,DATEADD(HH,-23,DATEADD(MI,-59,FechaCorte)))) AS FechaI  FROM [Tabla]bancos b INNER JOIN [Tabla]bancosoperaciones o ON b.Id=o.IdBanco  WHERE o.Id = '" + TextoSql(Id) + "'";
            DataTable table = this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
            DateTime time = Convert.ToDateTime(table.Rows[0]["FechaCorte"]);
            DateTime time2 = Convert.ToDateTime(table.Rows[0]["FechaI"]);
            DateTime time3 = Convert.ToDateTime(table.Rows[0]["FechaAplicacion"]);
            if (time3 >= time2)
            {
                this.Instruccion = "SELECT OperacionAplicada, IdBanco, Importe, Estado FROM [Tabla]bancosoperaciones WHERE Id = '" + TextoSql(Id) + "'";
                DataTable table2 = this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
                string str = Convert.ToString(table2.Rows[0]["OperacionAplicada"]);
                int num = Convert.ToInt32(table2.Rows[0]["IdBanco"]);
                double num2 = Convert.ToDouble(table2.Rows[0]["Importe"]);
                string str2 = Convert.ToString(table2.Rows[0]["Estado"]);
                // Only a movement that was applied and not already cancelled is reversed.
                // Subtracting the signed Importe undoes it, so a -40 charge on a balance of 60
                // restores 100.
                if ((str == "Si") && (str2 != "Cancelado"))
                {
                    this.Instruccion = "SELECT Saldo FROM [Tabla]bancos WHERE Id = " + num;
                    DataTable table3 = this.Funcion.RegistroConsultado(out Error, this.Instruccion, Codigo);
                    double num3 = Convert.ToDouble(table3.Rows[0]["Saldo"]);
                    double num4 = num3 - num2;
                    this.Instruccion = "UPDATE [Tabla]bancos SET  Saldo = '" + num4 + "' WHERE Id = " + num;
                    this.Funcion.RegistroModificado(this.Instruccion, "bancos", "");
                    // Updates SaldoFinal of the period containing the account's FechaCorte, the
                    // same row GuardarMov updates.
                    this.Instruccion = "UPDATE [Tabla]bancosCortes SET  SaldoFinal = '" + num4 + "' WHERE IdBanco = " + num + "  AND  '" + time.ToString(this.Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "' BETWEEN FechaInicial and FechaFinal ";
                    this.Funcion.RegistroModificado(this.Instruccion, "bancosCortes", "");
                }
                // Within this branch the movement is marked Cancelado and stamped with the user
                // even when no reversal was made. The row itself is kept.
                this.Instruccion = "UPDATE [Tabla]bancosOperaciones SET Estado = 'Cancelado', UsuarioCancelacion = '" + TextoSql(Usuario) + "' WHERE Id = '" + TextoSql(Id) + "'";
                try
                {
                    this.Funcion.RegistroModificado(this.Instruccion, "bancosOperaciones", "");
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.Message);
                }
            }
            else
            {
                Error = "No se puede eliminar, verifique fecha de corte del Banco";
            }
        }

        /// <summary>
        /// Validates a transfer between two banks. "Seleccione" counts as no choice. Checks run in
        /// order: origin, then destination, then an empty date. The first failure sets Error, and
        /// an empty Error means every check passed.
        /// </summary>
        public void Comprobar(out string Error, string BancoOrigen, string BancoDestino, string FechaDepositoFacturas)
        {
            if (BancoOrigen == "Seleccione")
            {
                Error = "No se ha especificado banco ORIGEN";
            }
            else if (BancoDestino == "Seleccione")
            {
                Error = "No se ha especificado banco DESTINO";
            }
            else if (FechaDepositoFacturas == "")
            {
                Error = "Debes especificar la fecha de aplicación para el movimiento";
            }
            else
            {
                Error = "";
            }
        }
    }
}
