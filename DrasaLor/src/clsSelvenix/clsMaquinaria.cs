/*
 * Reads and writes machinery records, their maintenance documents with itemised article lines, and
 * fuel loads, by building SQL text and running it through the shared clsAccesoDatos instance
 * Funcion. Every method writes its statement into the shared Instruccion field just before running
 * it, so calls on one instance must not overlap. Each save method first calls ComprobarDatos,
 * which reports a problem through the out Error string instead of throwing. When the check passes,
 * the statement runs and an entry is logged through RActividades. Maintenance totals are rebuilt
 * by the same chain of UPDATEs in GuardarMantenimiento, AgregarArticulo and Eliminar, and
 * fuel-load figures are filled in by CalcularRendimiento after GuardarCarga has stored the row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Data.OleDb;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Besides Instruccion, an instance holds only the Funcion and RActividades helpers declared at
    /// the bottom of the class, which are created along with each instance.
    /// </summary>
    public class clsMaquinaria : System.Web.UI.Page
    {

 
        /// <summary>
        /// Holds the last statement built by any method; it is overwritten on every call, and the
        /// save methods pass it to the activity log after running it.
        /// </summary>
        private String Instruccion;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s; null is returned as null.
        /// </summary>
        private static String Comillas(String Valor)
        {
            return Valor == null ? Valor : Valor.Replace("'", "''");
        }
            

       

       
        //LISTAR
        public DataTable Listar(String Condicion, int Limite, String OrdenarPor = "Id", String TipoOrden = "DESC", String CodigoEmpresa = "")
        {
            String Error = "";

            //ESTABLECER LOS CAMPOS QUE DESEA MOSTRAR EN LA CONSULTA
            Instruccion = Funcion.DatoConfiguracion("CamposListadoMaquinaria", "", "", "");


            Instruccion = "SELECT Id, Codigo,Descripcion " + Instruccion + " FROM [Tabla]maquinaria";

            //Validamos si necesita condicion
            if (Condicion != "") { Instruccion += " WHERE " + Condicion; }

            // Condicion, OrdenarPor and TipoOrden go into the SQL as given; an empty Condicion
            // adds no WHERE, and the defaults give ORDER BY Id DESC. A positive Limite then
            // replaces every occurrence of SELECT, e.g. Limite 10 turns SELECT Id into SELECT TOP
            // 10  Id, and a SELECT inside Condicion would get the same TOP.
            Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";

            //Colocamos el limite
            if (Limite > 0) { Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " "); }

            try
            {
                // CodigoEmpresa is passed through to the data layer, and the resulting DataTable
                // is returned unchanged.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                // Rethrows with only the message, so the original exception type and stack trace
                // do not reach the caller.
                throw new Exception(Ex.Message);
            }
            finally
            {
            }

        }


        /// <summary>
        /// Joins machines (alias A) to their maintenance records (alias E) on machine Codigo; the
        /// returned Id is the maintenance Id, and Condicion and OrdenarPor must use the A and E
        /// aliases when a column name exists in both tables.
        /// </summary>
        public DataTable ListarMantenimiento(String Condicion, int Limite, String OrdenarPor = "Id", String TipoOrden = "DESC", String CodigoEmpresa = "")
        {
            String Error = "";

            //ESTABLECER LOS CAMPOS QUE DESEA MOSTRAR EN LA CONSULTA
            Instruccion = Funcion.DatoConfiguracion("CamposListadoMantenimiento", "", "", "");


            Instruccion = "SELECT E.Id, A.Descripcion,E.FechaMantenimiento, E.Costo, ServicioActivo " + Instruccion + " FROM [Tabla]maquinaria A INNER JOIN [Tabla]mantenimiento E ON A.Codigo = E.CodigoMaquinaria ";

            //Validamos si necesita condicion
            if (Condicion != "") { Instruccion += " WHERE " + Condicion; }

            Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";

            //Colocamos el limite
            if (Limite > 0) { Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " "); }

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Joins each fuel load (E) to its machine (A) and to the article row (R) chosen as fuel
        /// through IdArticulo. The result has two columns named Descripcion, the machine's and the
        /// article's.
        /// </summary>
        public DataTable CargaCombustible(String Condicion, int Limite, String OrdenarPor = "Id", String TipoOrden = "DESC", String CodigoEmpresa = "")
        {
            String Error = "";

            //ESTABLECER LOS CAMPOS QUE DESEA MOSTRAR EN LA CONSULTA
            Instruccion = Funcion.DatoConfiguracion("CamposListadoCargaCombustible", "", "", "");


            Instruccion = "SELECT E.Id, A.Descripcion, E.FechaCarga, R.Descripcion " + Instruccion + " FROM [Tabla]maquinaria A INNER JOIN [Tabla]cargacombustible E ON A.Codigo = E.CodigoMaquinaria INNER JOIN [Tabla]articulos R ON R.Id = E.IdArticulo ";

            //Validamos si necesita condicion
            if (Condicion != "") { Instruccion += " WHERE " + Condicion; }

            Instruccion += " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";

            //Colocamos el limite
            if (Limite > 0) { Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " "); }

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
            }
        }

        //SELECCIONAR (UN REGISTRO ESPECIFICO)
        public DataRow Seleccionar(out String Error, String Id, String Tabla, String CodigoEmpresa = "")
        {

            // Tabla is the table name without the [Tabla] prefix, and Id is appended unquoted, so
            // it must be numeric text.
            Instruccion = "SELECT * FROM [Tabla]" + Tabla + " WHERE Id=" + Id;

            try
            {
                Error = "";
                // Rows[0] throws when nothing matches; the catch below turns this into a null row
                // plus the message in Error, so callers must check for null.
                return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];

            }
            catch (Exception Ex)
            {

                Error = Ex.Message;
                return null;
            }


        }

        //BORRAR (UN ESPECIFICO)
        public void Eliminar(String Id, String Tabla,String IdMantenimiento = "", String CodigoEmpresa = "")
        {

            String Error = "";

            // For a maintenance line, stock is first returned: Actualizados holds the quantity
            // already taken from inventory by AgregarArticulo, so a line with Actualizados 5 adds
            // 5 back to the article's Existencias. Every other table just gets a plain DELETE by
            // Id.
            if (Tabla == "desglosemantenimiento")
            {
                Instruccion = "UPDATE a SET a.Existencias += d.Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]" + Tabla + " d ON a.Id = d.IdArticulo WHERE d.Id=" + Id;

                Funcion.RegistroModificado(Instruccion, "", "");
                // Line amounts of the whole document are recomputed before the line is removed,
                // using the same SubImporte and Importe formulas as GuardarMantenimiento.
                Funcion.RegistroModificado("UPDATE [Tabla]" + Tabla + " SET SubImporte = Cantidad*ValorUnitario WHERE IdMantenimiento = " + IdMantenimiento, "", "");
                Funcion.RegistroModificado("UPDATE [Tabla]" + Tabla + " SET Importe = SubImporte, Total = SubImporte  WHERE IdMantenimiento = " + IdMantenimiento, "", "");
                // The DELETE is sent through RegistroConsultado rather than RegistroModificado.
                // The header Importe is then summed from the remaining lines, and the CASE yields
                // 0 when none are left.
                Funcion.RegistroConsultado(out Error, "DELETE FROM [Tabla]" + Tabla + " WHERE Id = " + Id, CodigoEmpresa);
                //CALCULOS
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET Importe =( SELECT CASE WHEN SUM(Importe) IS NULL THEN '0' ELSE SUM(Importe) END FROM [Tabla]" + Tabla + " WHERE IdMantenimiento = " + IdMantenimiento +") WHERE Id = " + IdMantenimiento, "", "");
                // Total and Saldo are both set to the lines' Importe plus the maintenance Costo.
                // This must run after the Importe update so the new sum is used.
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET Total = Importe + Costo, Saldo =Importe + Costo WHERE Id = " + IdMantenimiento, "", "");
                // TotalLetra is built from the Total that was just stored, read back and converted
                // to double, so it depends on the update above having run first.
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET TotalLetra = '" + Funcion.CantidadEnLetra(Convert.ToDouble(Funcion.DatoTablas("SELECT Total FROM [Tabla]mantenimiento WHERE Id = " + IdMantenimiento, CodigoEmpresa)), "") + "' WHERE Id = " + IdMantenimiento, "", "");

            }
               else Instruccion = "DELETE FROM [Tabla]" + Tabla + " WHERE Id = " + Id;

            try
            {
                // In the line-item branch, Instruccion still holds the stock-return UPDATE, so it
                // runs again here; the line is already deleted by then, so its join finds no row.
                // In the other branch this runs the DELETE.
                Funcion.RegistroModificado(Instruccion, "articulos", "");
            }
            catch (Exception Ex)
            {
                // Only the message is kept when the error is rethrown.
                throw new Exception(Ex.Message);
            }
        }

        //SELECCIONAR ID
        public String SeleccionarId(String Codigo, String CodigoEmpresa)
        {

            //Id de la maquinaria por su Código
            Instruccion = "SELECT Id FROM [Tabla]maquinaria WHERE Codigo = '" + Comillas(Codigo) + "'";

            String Resultado;
            try
            {
                // Codigo is quoted and escaped here, unlike the numeric Id used elsewhere.
                Resultado = Funcion.DatoTablas(Instruccion, CodigoEmpresa);
            }
            catch
            {
                // Any failure of the lookup is reported as the string "0" instead of an exception.
                Resultado = "0";
            }

            return Resultado;

        }


        //Para Guardar

        public String Guardar(out String Error, String Id, String Codigo, 
            String Descripcion, String Placas, String Serie, String Marca,
            String Modelo, String Color, String Capacidad, String TipoCombustible,
            String TipoAceite, String Kilometraje, String Horometraje,String Combustible, String ValorComercial, 
            String CostoKilometro, String CostoHora, String Adicional1, String Adicional2, String Adicional3, String Adicional4, String Adicional5,
            String Clasificacion, String UsuarioCreacion)
        {

            //Bitacora de Actividades
            string Accion = "Modificar"; if (Id == "") Accion = "Agregar";
            // Comprobamos los Datos
            ComprobarDatos(out Error, Descripcion, Codigo, Id, Accion, "maquinaria"); if (Error != "") return Id;


            // When ComprobarDatos fails, the Id passed in is returned unchanged, so a failed add
            // returns an empty string. Kilometraje, Horometraje, Combustible, ValorComercial,
            // CostoKilometro and CostoHora go into the SQL unquoted and unescaped, so each must be
            // a valid numeric literal; empty text makes the statement fail, and that failure lands
            // in Error below.
            if (Id == "")
            {//INSERTAR
                Instruccion = "INSERT INTO [Tabla]maquinaria (Codigo, Descripcion, Placas, Serie, Marca, Modelo,Color, Capacidad, TipoCombustible, TipoAceite, Kilometraje, Horometraje, CostoKilometro, CostoHora, Combustible, ValorComercial, Adicional1, Adicional2, Adicional3, Adicional4, Adicional5,Clasificacion) VALUES ('" + Comillas(Codigo) + "','" + Comillas(Descripcion) + "','" + Comillas(Placas) + "','" + Comillas(Serie) + "','" + Comillas(Marca) + "','" + Comillas(Modelo) + "','" + Comillas(Color) + "','" + Comillas(Capacidad) + "','" + Comillas(TipoCombustible) + "','" + Comillas(TipoAceite) + "'," + Kilometraje + "," + Horometraje + "," +  Combustible + "," + ValorComercial + "," + CostoKilometro + "," + CostoHora + ",'" + Comillas(Adicional1) + "','" + Comillas(Adicional2) + "','" + Comillas(Adicional3) + "','" + Comillas(Adicional4) + "','" + Comillas(Adicional5) + "','" + Comillas(Clasificacion) + "')";

            }
            else
            {//MODIFICAR
                // Rewrites every column of the machine identified by the unquoted Id.
                Instruccion = "UPDATE [Tabla]maquinaria SET Codigo = '" + Comillas(Codigo) + "',Descripcion = '" + Comillas(Descripcion) + "', Placas = '" + Comillas(Placas) + "', Serie = '" + Comillas(Serie) + "', Marca = '" + Comillas(Marca) + "', Modelo = '" + Comillas(Modelo) + "', Color = '" + Comillas(Color) + "', Capacidad = '" + Comillas(Capacidad) + "', TipoCombustible = '" + Comillas(TipoCombustible) + "', TipoAceite = '" + Comillas(TipoAceite) + "', Kilometraje = " + Kilometraje + ", Horometraje = " + Horometraje + ", Combustible = " + Combustible + ", ValorComercial = " + ValorComercial + ", CostoKilometro = " + CostoKilometro + ", CostoHora = " + CostoHora + ",Adicional1 = '" + Comillas(Adicional1) + "', Adicional2 = '" + Comillas(Adicional2) + "', Adicional3 = '" + Comillas(Adicional3) + "', Adicional4 = '" + Comillas(Adicional4) + "', Adicional5 = '" + Comillas(Adicional5) + "',Clasificacion='" + Comillas(Clasificacion) + "' WHERE Id=" + Id;
            }

            try
            {
                // On insert, the value returned by RegistroModificado becomes the new Id; on
                // update it is ignored. The log entry then stores Id, table, Accion, user and the
                // statement with all single quotes removed.
                if (Id == "")
                    Id = Funcion.RegistroModificado(Instruccion, "maquinaria", "");
                else
                    Funcion.RegistroModificado(Instruccion, "maquinaria", "");

                //Bitacora de Actividades
                RActividades.Agregar(Id, "maquinaria", Accion, UsuarioCreacion, Instruccion.Replace("'", ""));


            }
            catch (Exception Ex)
            {
                // A database failure leaves Error set and returns Id, which is still empty for a
                // failed insert.
                Error = Ex.Message;
            }

            return Id;


        }


        //Comprobar Registros
        protected void ComprobarDatos(out String Error, String Descripcion, String Codigo, String Id, String Accion, String Tabla,
            String KilometrajeActual = "", String KilometrajeAnterior = "", String KilometrajeEspecificado = "", String Articulo = "",
            String TipoLlenado="", String CalcularPor="" , String Tipo = "", String Costo = "", String CodigoEmpresa = "",String NCMaquinaria="")
        {

            // Every check first sets Error and then returns if its condition fails, so the first
            // failing check decides the message; reaching the end of a branch clears Error. A
            // Tabla value with no matching branch leaves Error empty.
            String Data = ""; Error = "";

            if (Tabla == "maquinaria")
            {
                // A missing Descripcion and a missing Codigo produce the same generic message.
                Error = "Los campos marcados con * son obligatorios."; if (Descripcion == "") return; 
                if (Codigo == "") return; 
                if (Accion == "Agregar")
                {//Comprobar Codigo
                    // On add, any existing row with this Codigo counts as a duplicate. Guardar
                    // passes no NCMaquinaria or CodigoEmpresa, so both take their empty defaults
                    // here.
                    Data = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]maquinaria WHERE  Codigo='" + Comillas(Codigo) + "'", CodigoEmpresa);
                    Error = "Ya existe un(a) " + NCMaquinaria + " registrado con ese Código.";
                    if (Data != "") return;
                }
                else if (Accion == "Modificar")
                {//Comprobar Codigo
                    // On modify, the machine's own row is excluded by Id, so saving a record
                    // without changing its Codigo passes.
                    Data = Funcion.DatoTablas("SELECT Codigo FROM [Tabla]maquinaria WHERE Codigo='" + Comillas(Codigo) + "' AND Id <> '" + Id + "'", CodigoEmpresa);
                    Error = "Ya existe un(a) " + NCMaquinaria + " registrado con ese Código.";
                    if (Data != "") return;
                }

                
                Error = "";
            }
            else if (Tabla == "mantenimiento")
            {
                // Here Codigo is the machine code of the maintenance record, and Tipo and Costo
                // only need to be non-empty.
                Error = "No se ha especificado descripción del mantenimiento"; if (Descripcion == "") return; 
                Error = "No seleccionaste Maquinaria"; if (Codigo == "") return; 
                Error = "Falta especificar el tipo de mantenimiento"; if (Tipo == "") return;
                Error = "No se especifico el costo del mantenimiento"; if (Costo == "") return; 
                Error = "";
            }
            else if (Tabla == "CargaCombustible")
            {
                Error = "No se ha especificado el Tipo de Llenado"; if (TipoLlenado == "") return;
                Error = "No se ha especificado el tipo de calculo: Kilometros / Horas"; if (CalcularPor == "") return;
                Error = "No se ha especificado el combustible"; if (Articulo == "") return;
                // Only when CalcularPor is Kilometros is the new reading compared with the
                // previous one, e.g. 1150 against 1200 fails. Convert.ToDecimal throws on empty or
                // non-numeric text, and that exception leaves this method.
                Error = "El kilometraje que especifico debe ser mayor al kilometraje anterior y a su vez al kilometraje actual de la maquinaria"; if (CalcularPor == "Kilometros" && Convert.ToDecimal(KilometrajeEspecificado) <= Convert.ToDecimal(KilometrajeAnterior)) return; 
                // The machine check comes after the fuel checks, so a load missing several fields
                // reports the fuel problems first.
                Error = "No se ha especificado la maquinaria"; if (Codigo == "") return; 
                Error = "";
            }
        }

        public String GuardarMantenimiento(out String Error, String Id, String CodigoMaquinaria, String FechaMantenimiento,
            String Tipo, String Descripcion, String Costo, String KilometrajeActual, String HorometrajeActual, String TipoRepeticion, 
            String PeriodoRepeticion, String ProximoServicio, String ServicioActivo,
            String ProximaFecha = "", String CodigoEmpresa = "", String UsuarioCreacion = "")
        {
            // The ProximaFecha passed in is always replaced. Kilometros and Horas keep
            // ProximoServicio as the next reading and store the fixed 1900-01-01 date; Solo una
            // vez stores that date and "0". Any other TipoRepeticion treats ProximoServicio as a
            // date, moves it into ProximaFecha and stores "0".
            if (TipoRepeticion == "Kilometros" || TipoRepeticion == "Horas")
                ProximaFecha = "1900-01-01 00:00:00.000";
            else if(TipoRepeticion == "Solo una vez")
            {
                ProximaFecha = "1900-01-01 00:00:00.000";
                ProximoServicio = "0";
            }
            else
            {
                ProximaFecha = ProximoServicio;
                ProximoServicio = "0";
            }
                //Bitacora de Actividades
            String Accion = "Modificar";
            if (Id == "")
            { Accion = "Agregar"; }

            // Comprobamos los Datos
            ComprobarDatos(out Error, Descripcion, CodigoMaquinaria, Id, Accion, "mantenimiento", "", "", "", "", "", "",Tipo,Costo,"","");

            // Validation failure returns the Id unchanged, and nothing is written.
            if (Error != "") { return Id; }


            if (Id == "")
            {//INSERTAR
                // A new document starts with Importe, Total, TotalAbonos and Saldo at 0; Costo,
                // KilometrajeActual and HorometrajeActual are appended unquoted as numbers.
                Instruccion = "INSERT INTO [Tabla]mantenimiento (CodigoMaquinaria, FechaMantenimiento, Tipo, Descripcion, Costo, KilometrajeActual,HorometrajeActual, TipoRepeticion, PeriodoRepeticion, ProximoServicio, ProximaFecha, ServicioActivo, Importe, Total, TotalAbonos, Saldo ) VALUES ('" + Comillas(CodigoMaquinaria) + "','" + Comillas(FechaMantenimiento) + "','" + Comillas(Tipo) + "','" + Comillas(Descripcion) + "'," + Costo + "," + KilometrajeActual + "," + HorometrajeActual + ",'" + Comillas(TipoRepeticion) + "','" + Comillas(PeriodoRepeticion) + "','" + Comillas(ProximoServicio) + "','"+ Comillas(ProximaFecha) + "','" + Comillas(ServicioActivo) + "', 0, 0, 0, 0 )";

            }
            else
            {//MODIFICAR
                // The update leaves the money columns alone; they are rebuilt by the chain below.
                Instruccion = "UPDATE [Tabla]mantenimiento SET CodigoMaquinaria = '" + Comillas(CodigoMaquinaria) + "',FechaMantenimiento = '" + Comillas(FechaMantenimiento) + "', Tipo = '" + Comillas(Tipo) + "', Descripcion = '" + Comillas(Descripcion) + "', Costo = " + Costo + ", KilometrajeActual = " + KilometrajeActual + ", HorometrajeActual = " + HorometrajeActual + ", TipoRepeticion = '" + Comillas(TipoRepeticion) + "', PeriodoRepeticion = '" + Comillas(PeriodoRepeticion) + "', ProximoServicio = '" + Comillas(ProximoServicio) + "', ProximaFecha = '" + Comillas(ProximaFecha) + "', ServicioActivo = '" + Comillas(ServicioActivo) + "' WHERE Id=" + Id;
            }  

            try
            {
                // Unlike Guardar, the returned value replaces Id for both insert and update, and
                // every following statement keys on it.
                Id = Funcion.RegistroModificado(Instruccion, "mantenimiento", "");

                //PARA REALIZAR CALCULOS
                Funcion.RegistroModificado("UPDATE [Tabla]desglosemantenimiento SET SubImporte = Cantidad*ValorUnitario WHERE IdMantenimiento = " + Id, "", "");
                Funcion.RegistroModificado("UPDATE [Tabla]desglosemantenimiento SET Importe = SubImporte, Total = SubImporte  WHERE IdMantenimiento = " + Id, "", "");
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET Importe =(SELECT CASE WHEN SUM(Importe) IS NULL THEN '0' ELSE SUM(Importe) END FROM [Tabla]desglosemantenimiento WHERE IdMantenimiento = " + Id + ") WHERE Id = " + Id, "", "");
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET Total = Importe + Costo, Saldo = Importe + Costo WHERE Id = " + Id, "", "");
                // TotalLetra is computed from the stored Total, which is read back after the
                // update above.
                Funcion.RegistroModificado("UPDATE [Tabla]mantenimiento SET TotalLetra = '" + Funcion.CantidadEnLetra(Convert.ToDouble(Funcion.DatoTablas("SELECT Total FROM [Tabla]mantenimiento WHERE Id = " + Id, CodigoEmpresa)), "") + "' WHERE Id = " + Id, "", "");

                //Bitacora de Actividades
                RActividades.Agregar(Id, "mantenimiento", Accion, UsuarioCreacion, Instruccion.Replace("'", ""));


            }
            catch (Exception Ex)
            {
                // Statements that already ran before a failure are not undone here; only the
                // message is returned.
                Error = Ex.Message;
            }

            return Id;


        }

        public String GuardarCarga(out String Error, String Id,String CodigoMaquinaria, String FechaCarga, String IdArticulo, String Combustible, String Cantidad, String CostoUnitario, String KilometrajeActual, String HorometrajeActual,
            String CalcularPor, String TipoLlenado,String FechaUltimoLleno, String LitrosConsumidos,String KilometrajeAnterior, String KilometrosRecorridos, String KmxLitrox100,
            String CostoKm,String RendimientoKm, String HorometrajeAnterior, String HorasRecorridas, String HrsxLitrox100, String CostoxHr,String RendimientoxHr, 

            String Registrado, String UsuarioCreacion)
        {

            // This local Funcion hides the class field, so the method uses its own clsAccesoDatos,
            // while RActividades is still the shared field.
            clsAccesoDatos Funcion = new clsAccesoDatos();

            // Both date conversions run outside any try, so an unparsable FechaCarga or
            // FechaUltimoLleno throws to the caller; an empty FechaUltimoLleno becomes 1900-01-01.
            DateTime Fecha = Convert.ToDateTime(FechaCarga);

            DateTime Fecha2;
            if(FechaUltimoLleno != "")
                Fecha2 = Convert.ToDateTime(FechaUltimoLleno);
            else
                Fecha2 = Convert.ToDateTime("1900-01-01 00:00:00.000");
            //Bitacora de Actividades
            String Accion = "Modificar"; if (Id == "") Accion = "Agregar";

            // Comprobamos los Datos
            ComprobarDatos(out Error, Combustible, CodigoMaquinaria, Id, Accion, "CargaCombustible", KilometrajeActual, KilometrajeAnterior, KilometrajeActual, IdArticulo,TipoLlenado,CalcularPor);

            // ComprobarDatos receives Combustible in its Descripcion position and
            // KilometrajeActual as both the current and the specified reading. On failure the Id
            // is returned as given.
            if (Error != "") { return Id; }


            if (Id == "")
            {//INSERTAR
                // Dates are written with the format string from the FormatoFecha setting; every
                // value, numbers included, is quoted but not passed through Comillas. The
                // consumption and cost columns are not set here; CalcularRendimiento fills them.
                Instruccion = "INSERT INTO [Tabla]cargacombustible (CodigoMaquinaria, FechaCarga, IdArticulo, Combustible, Cantidad, CostoUnitario,KilometrajeActual, HorometrajeActual, KilometrajeAnterior, HorometrajeAnterior, TipoLlenado,FechaUltimoLleno, CalcularPor ) VALUES ('" + CodigoMaquinaria + "','" + Fecha.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "','" + IdArticulo + "','" + Combustible + "','" + Cantidad + "','" + CostoUnitario + "','" + KilometrajeActual + "','" + HorometrajeActual + "','" + KilometrajeAnterior + "','" + HorometrajeAnterior + "','" + TipoLlenado + "','"+ Fecha2.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "','" + CalcularPor + "')";

            }
            else
            {//MODIFICAR
                Instruccion = "UPDATE [Tabla]cargacombustible SET CodigoMaquinaria = '"+ CodigoMaquinaria + "',FechaCarga = '" + Fecha.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "', IdArticulo = '" + IdArticulo + "', Combustible = '" + Combustible + "', Cantidad = '" + Cantidad + "', CostoUnitario = '" + CostoUnitario + "', HorometrajeActual = '" + HorometrajeActual + "',  KilometrajeActual= '" + KilometrajeActual + "',  KilometrajeAnterior= '" + KilometrajeAnterior + "',  HorometrajeAnterior= '" + HorometrajeAnterior + "',  TipoLlenado= '" + TipoLlenado + "',  FechaUltimoLleno= '" + Fecha2.ToString(Funcion.DatoConfiguracion("FormatoFecha", "", "", "")) + "',  CalcularPor= '" + CalcularPor + "' WHERE Id=" + Id;
            }

           

            try
            {
                
                // On insert, the returned value becomes the new load Id, which the caller needs
                // for CalcularRendimiento.
                if (Id == "")
                    Id = Funcion.RegistroModificado(Instruccion, "cargacombustible", "");
                else
                    Funcion.RegistroModificado(Instruccion, "cargacombustible", "");



                //Bitacora de Actividades
                RActividades.Agregar(Id, "mantenimiento", Accion, UsuarioCreacion, Instruccion.Replace("'", ""));


            }
            catch (Exception Ex)
            {
                // A failed save returns the original Id with the message in Error.
                Error = Ex.Message;
            }

            return Id;


        }

        /// <summary>
        /// Works on a row already stored by GuardarCarga, reading its Cantidad, readings and
        /// TipoLlenado through Id; CodigoMaquinaria limits the running sums to one machine.
        /// </summary>
        public void CalcularRendimiento(out String Error, String Registrado, String Id, String TipoLleno, String CalcularPor, String CodigoMaquinaria)
        {
            clsAccesoDatos Funcion = new clsAccesoDatos();
                // This local Instruccion hides the field, so the shared statement text is left as
                // it was.
                String Instruccion = "";
                
                if (Registrado == "Nuevo")
                {
                    // A load marked Nuevo has no earlier load to compare with, so every derived
                    // figure is set to 0, including HorometrajeAnterior.
                    Instruccion = "UPDATE [Tabla]cargacombustible SET LitrosConsumidos = 0, KilometrosRecorridos = 0, KmXLitrox100 = 0, CostoxKm = 0, RendimientoxKm = 0,  HorometrajeAnterior = 0, HorasRecorridos = 0, HrsxLitrox100 = 0, CostoxHr = 0, RendimientoxHr = 0  WHERE Id = " + Id;
                     Funcion.RegistroModificado(Instruccion, "", "");
                }
                else
                {
                    if (CalcularPor == "Kilometros")
                    {
                        // A full load (Lleno) gets the current minus the previous reading. A
                        // partial load adds the summed KilometrosRecorridos of partial loads with
                        // an Id above the most recent full load for this machine. With no full
                        // load yet, that subquery is NULL, so the sum and the whole result are
                        // NULL.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET KilometrosRecorridos = CASE WHEN TipoLlenado = 'Lleno' THEN KilometrajeActual -KilometrajeAnterior  ELSE (KilometrajeActual- KilometrajeAnterior +  (SELECT SUM(KilometrosRecorridos) FROM [Tabla]cargacombustible WHERE CodigoMaquinaria = '" + CodigoMaquinaria + "' AND TipoLlenado = 'Parcial' AND Id > (SELECT TOP 1 Id FROM [Tabla]cargacombustible WHERE TipoLlenado = 'Lleno' and CodigoMaquinaria = '" + CodigoMaquinaria + "' ORDER BY Id DESC )))END WHERE Id  ="+ Id, "", "");
                        // Full loads count only their own Cantidad; partial loads take the sum of
                        // partial quantities after the last full load, which includes this row
                        // once its Id is above that load.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET LitrosConsumidos = CASE WHEN TipoLlenado = 'Lleno' THEN Cantidad ELSE (SELECT SUM(Cantidad) FROM [Tabla]cargacombustible WHERE CodigoMaquinaria = '" + CodigoMaquinaria + "' AND TipoLlenado = 'Parcial'AND Id > (SELECT TOP 1 Id FROM [Tabla]cargacombustible WHERE TipoLlenado = 'Lleno' and CodigoMaquinaria = '" + CodigoMaquinaria + "' ORDER BY Id DESC )) END WHERE Id =" + Id, "", "");
                        // Must follow the two updates above because it divides their results: 450
                        // km over 50 litres gives 9 per litre, and partial loads get 0. A zero
                        // LitrosConsumidos makes the database raise an error, which leaves this
                        // method uncaught.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET RendimientoxKm = CASE WHEN TipoLlenado = 'Parcial' THEN 0 ELSE KilometrosRecorridos / LitrosConsumidos END WHERE Id =" + Id, "", "");
                        // Litres per 100 units of distance: (50 / 450) × 100 ≈ 11.11 for the same
                        // full load; a zero KilometrosRecorridos raises an error as above.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET KmxLitrox100 = CASE WHEN TipoLlenado = 'Parcial' THEN 0 ELSE (LitrosConsumidos /KilometrosRecorridos)*100 END WHERE Id = " + Id, "", "");
                        // Stores fuel cost: Cantidad×CostoUnitario for a full load, or the summed
                        // cost of partial loads since the last full load.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET CostoxKm = CASE WHEN TipoLlenado = 'Lleno' THEN Cantidad*CostoUnitario ELSE  (SELECT SUM(Cantidad*CostoUnitario) FROM [Tabla]cargacombustible WHERE CodigoMaquinaria = '" + CodigoMaquinaria + "' AND TipoLlenado = 'Parcial'AND Id > (SELECT TOP 1 Id FROM [Tabla]cargacombustible WHERE TipoLlenado = 'Lleno' and CodigoMaquinaria = '" + CodigoMaquinaria + "' ORDER BY Id DESC )) END WHERE Id =" + Id, "", "");
                        
                    }
                    else if(CalcularPor == "Horas")
                    {                 
                        // Hours are a plain difference of meter readings, with no carry-over from
                        // earlier partial loads as in the kilometre path.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET HorasRecorridos = HorometrajeActual -HorometrajeAnterior WHERE Id  ="+ Id, "", "");
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET LitrosConsumidos = CASE WHEN TipoLlenado = 'Lleno' THEN Cantidad ELSE (SELECT SUM(Cantidad) FROM [Tabla]cargacombustible WHERE CodigoMaquinaria = '" + CodigoMaquinaria + "' AND TipoLlenado = 'Parcial'AND Id > (SELECT TOP 1 Id FROM [Tabla]cargacombustible WHERE TipoLlenado = 'Lleno' and CodigoMaquinaria = '" + CodigoMaquinaria + "' ORDER BY Id DESC )) END WHERE Id =" + Id, "", "");
                        // Like the kilometre path, the ratio and the per-100 figure depend on
                        // HorasRecorridos and LitrosConsumidos being written first, and a zero
                        // divisor raises a database error.
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET RendimientoxHr = CASE WHEN TipoLlenado = 'Parcial' THEN 0 ELSE HorasRecorridos / LitrosConsumidos END WHERE Id =" + Id, "", "");
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET HrsxLitrox100 = CASE WHEN TipoLlenado = 'Parcial' THEN 0 ELSE (LitrosConsumidos /HorasRecorridos)*100 END WHERE Id = " + Id, "", "");
                        Funcion.RegistroModificado("UPDATE [Tabla]cargacombustible SET CostoxHr = CASE WHEN TipoLlenado = 'Lleno' THEN Cantidad*CostoUnitario ELSE  (SELECT SUM(Cantidad*CostoUnitario) FROM [Tabla]cargacombustible WHERE CodigoMaquinaria = '"+CodigoMaquinaria+"' AND TipoLlenado = 'Parcial'AND Id > (SELECT TOP 1 Id FROM [Tabla]cargacombustible WHERE TipoLlenado = 'Lleno' and CodigoMaquinaria = '"+CodigoMaquinaria+"' ORDER BY Id DESC )) END WHERE Id = " + Id, "", "");
                    }

            }
                // Error is only ever cleared; any database failure above surfaces as an exception
                // instead.
                Error = "";
            
           
        }


        //Articulos
        public void AgregarArticulo(out String Error, String Documento, String IdMaquinaria, String IdArticulo, String Cantidad, String UnidadMedida
           , String NoIdentificacion, String Descripcion, String ValorUnitario, String Descuento, String Ieps, String Iva, String Retencion, String Isr, String Costo
           , String Tecnico, String Categoria, String DesglosePrecio, String TipoDescuento, String EstadoDocumento, String Marca, String Linea, Boolean ActualizarInventario, String Tipo,
           String CodigoEmpresa, String UsuarioCreacion, String IdEmpresa)
        {
            Error = "";

            //CHECAR PERMISO
            clsAutorizacion Autoriza = new clsAutorizacion();
            // Uses the VentasModificar permission; the answer "0" or "Error" blocks the line, and
            // any other value allows it.
            String PermisoConcedido = Autoriza.ValidaPermiso(UsuarioCreacion, IdEmpresa, "VentasModificar", CodigoEmpresa);

            if (PermisoConcedido == "0" || PermisoConcedido == "Error")
            {
                Error = "No tienes permisos para modificar un documento MANTENIMIENTO";
            }
            else
            {

                String Id = "";
                try
                {

                    // The article's current CostoPromedio is read first and stored as the new
                    // line's Costo.
                    Instruccion = "SELECT CostoPromedio FROM [Tabla]articulos WHERE Id = " + IdArticulo;
                    string CostoPromedio = Funcion.DatoTablas(Instruccion, CodigoEmpresa);

                    // Documento picks both the line table desglose{Documento} and the header table
                    // {Documento}. The IdMaquinaria value is written into IdMantenimiento, so it
                    // must be the document Id, and FechaReferencia comes from
                    // Funcion.FechaActual().
                    Instruccion = "INSERT INTO [Tabla]desglose" + Documento + " (IdMantenimiento, IdArticulo, Cantidad, UnidadMedida, NoIdentificacion, Descripcion, ValorUnitario, Descuento, Ieps, Iva, Retencion, Isr, FechaReferencia, Costo, Tecnico, Categoria, Marca, Linea) VALUES ('" + Comillas(IdMaquinaria) + "', '" + Comillas(IdArticulo) + "', '" + Comillas(Cantidad) + "', '" + Comillas(UnidadMedida) + "', '" + Comillas(NoIdentificacion) + "', '" + Comillas(Descripcion) + "', '" + Comillas(ValorUnitario) + "', '" + Comillas(Descuento) + "', '" + Comillas(Ieps) + "', '" + Comillas(Iva) + "', '" + Comillas(Retencion) + "', '" + Comillas(Isr) + "', '" + Funcion.FechaActual() + "', '" + CostoPromedio + "', '" + Comillas(Tecnico) + "', '" + Comillas(Categoria) + "', '" + Comillas(Marca) + "', '" + Comillas(Linea) + "')";
                    // Id is the new line's key, used below to adjust inventory for that line only.
                    Id = Funcion.RegistroModificado(Instruccion, "desglose" + Documento, "");

                    //PARA REALIZAR CALCULOS
                    Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET SubImporte = Cantidad*ValorUnitario WHERE IdMantenimiento = " + IdMaquinaria, "", "");
                    // Same recalculation chain as GuardarMantenimiento, but on the tables named by
                    // Documento, so the header table needs Importe, Costo, Total, Saldo and
                    // TotalLetra columns.
                    Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET Importe = SubImporte, Total = SubImporte  WHERE IdMantenimiento = " + IdMaquinaria, "", "");
                    Funcion.RegistroModificado("UPDATE [Tabla]" + Documento + " SET Importe =(SELECT CASE WHEN SUM(Importe) IS NULL THEN '0' ELSE SUM(Importe) END FROM [Tabla]desglose" + Documento + " WHERE IdMantenimiento = " + IdMaquinaria + ") WHERE Id = " + IdMaquinaria, "", "");
                    Funcion.RegistroModificado("UPDATE [Tabla]" + Documento + " SET Total = Importe + Costo, Saldo =Importe + Costo WHERE Id = " + IdMaquinaria, "", "");
                    // TotalLetra is written from the Total stored by the step above, so it must
                    // stay last.
                    Funcion.RegistroModificado("UPDATE [Tabla]" + Documento + " SET TotalLetra = '" + Funcion.CantidadEnLetra(Convert.ToDouble(Funcion.DatoTablas("SELECT Total FROM [Tabla]" + Documento + " WHERE Id = " + IdMaquinaria, CodigoEmpresa)), "") + "' WHERE Id = " + IdMaquinaria, "", "");

                    // Both lookups convert to double and throw on text that is not a number; the
                    // catch then reports it, but the line inserted above stays in place.
                    if (IdArticulo != "0" && IdArticulo != "")
                    {
                        Instruccion = "SELECT UltimoCosto FROM [Tabla]articulos WHERE Id = " + IdArticulo;
                        double UltimoCosto = Convert.ToDouble(Funcion.DatoTablas(Instruccion, CodigoEmpresa));
                        Instruccion = "SELECT Existencias FROM [Tabla]articulos WHERE Id = " + IdArticulo;
                        double Existencias = Convert.ToDouble(Funcion.DatoTablas(Instruccion, CodigoEmpresa));
                    }

                    //Bajar o Subir del Inventario
                    if (ActualizarInventario)
                    {

                        // Stock moves only for maintenance documents. For a line with Cantidad 4
                        // and Actualizados 0, Existencias drops by 4 and Actualizados becomes 4,
                        // so running it again subtracts 4−4 = 0, and Eliminar later adds the 4
                        // back. The subtraction must come before Actualizados is updated.
                        if (Documento == "mantenimiento")
                        {

                            Instruccion = "UPDATE a SET a.Existencias -= Cantidad-Actualizados FROM [Tabla]articulos a INNER JOIN [Tabla]desglose" + Documento + " d ON a.Id = d.IdArticulo WHERE d.Id IN (" + Id + ")";
                            Funcion.RegistroModificado(Instruccion, "", "");

                            Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Actualizados=Cantidad WHERE Id IN (" + Id + ")";
                            Funcion.RegistroModificado(Instruccion, "", "");
                        }

                    }
                }
                catch (Exception Ex)
                {
                    // Any failure after the permission check is reported through Error instead of
                    // being thrown.
                    Error = Ex.Message;
                }



            }

        }


        public void ListarArticulos(out String Error, String IdDocumento, String Documento, out DataTable dtArticulos, String CodigoEmpresa = "")
        {
            // With an empty IdDocumento no query runs, and the caller gets a null table and an
            // empty Error.
            dtArticulos = null;
            Error = "";

            if (IdDocumento != "")
            {
                try
                {
                    // IdDocumento is appended unquoted, so it must be the numeric document Id.
                    Instruccion = "SELECT Id,IdMantenimiento,Linea,NoIdentificacion,Descripcion,Cantidad,ValorUnitario,SubImporte,Descuentos,Importe FROM [Tabla]desglose" + Documento + " WHERE IdMantenimiento=" + IdDocumento;

                    // Error here is whatever RegistroConsultado reports through its out parameter.
                    dtArticulos = Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);

                }
                catch (Exception Ex)
                {
                    Error = Ex.Message;
                }

            }

        }


        //Instancias a otras clases
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Both helpers are created with each instance; GuardarCarga and CalcularRendimiento use
        /// their own local clsAccesoDatos instead of this field.
        /// </summary>
        private clsRegistroActividades RActividades = new clsRegistroActividades();

    }

}
