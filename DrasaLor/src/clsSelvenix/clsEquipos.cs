/*
 * Builds SQL text for the equipos table and runs it through clsAccesoDatos, to list, fetch, bind
 * to a ListBox, insert, update and delete equipment rows. Text values are passed through Escapar
 * before being placed in quotes, while conditions, field lists and value clauses from callers go
 * in as given. Seleccionar, EliminarEquipo and ActualizarEquipo each overwrite the shared
 * Instruccion field before running it. An Id of "0" or empty means a new record, which ties the
 * "Nuevo" entry added by ListarEquipos to the INSERT branch of ActualizarEquipo.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;

namespace DrasaLor.clsSelvenix{
	public class clsEquipos
	{
		/// <summary>
		/// Holds the statement of the latest call to Seleccionar, EliminarEquipo or
		/// ActualizarEquipo; ListadoAutocompletar declares a local of the same name instead.
		/// </summary>
		string Instruccion;

		/// <summary>
		/// Doubles every single quote so the value fits inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; null becomes an empty string.
		/// </summary>
		private static string Escapar(string Valor)
		{
			return Valor == null ? "" : Valor.Replace("'", "''");
		}

        public DataTable Listar(string Condicion, int Limite, string CodigoEmpresa)
        {
			string Error = "";
			string StrSql = "";
			
			//obtenemos los campos disponibles
            clsAccesoDatos Acceso = new clsAccesoDatos();
			// The configured value is appended straight after "Id", so it must begin with a comma,
			// e.g. ",Dato01,Dato02" gives "SELECT Id,Dato01,Dato02 FROM ...".
			StrSql = Acceso.DatoConfiguracion("CamposListadoEquipos", "", "", "");

            StrSql = "SELECT Id" + StrSql + " FROM [Tabla]equipos";
			
            if (Condicion != "")
            {
                StrSql += " WHERE " + Condicion;
            }

            StrSql += " ORDER BY Id DESC";

            if(Limite > 0)
            {
                // Runs after WHERE and ORDER BY are added, so Replace acts on every "SELECT" in
                // the whole string; with Limite 5 the query starts "SELECT TOP 5  Id".
                StrSql = StrSql.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }

			try
			{
				
				return Acceso.RegistroConsultado(out Error, StrSql, CodigoEmpresa);
			}
			catch (Exception exc)
			{
				// Only the message is carried over; the original exception type and stack trace
				// are lost.
				throw new Exception(exc.Message);
			}
			finally
			{
				
			}
        }

		public DataTable ListadoAutocompletar(string Campos, string Condicion, int Limite, string CodigoEmpresa)
		{
			string Error = "";
			string Instruccion;
            clsAccesoDatos Acceso = new clsAccesoDatos();

			
			// A Limite of zero or less returns every matching row, with no ordering.
			if(Limite > 0){
				Instruccion = "SELECT TOP " + Limite + " " + Campos + " FROM [Tabla]equipos";
			}else{
				Instruccion = "SELECT " + Campos + " FROM [Tabla]equipos";
			}
			
            if (Condicion != "")
            {
                Instruccion += " WHERE " + Condicion;
            }

			try
			{
				
				return Acceso.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
			}
			catch (Exception exc)
			{
				throw new Exception(exc.Message);
			}
			finally
			{
				
			}
		}

		/// <summary>
		/// Returns the first matching row, or null when no row matches or the query fails; Rows[0]
		/// on an empty table throws, and the catch turns that into null with Error left empty.
		/// </summary>
		public DataRow Seleccionar(out string Error, string Id, string CodigoEmpresa)
		{
			clsAccesoDatos conexion = new clsAccesoDatos();

			Instruccion = "SELECT * FROM [Tabla]equipos WHERE id='" + Escapar(Id) + "'";
			try
			{
				Error = "";
				return conexion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
			}
			catch (Exception)
			{
				Error = "";
				return null;
			}

		}


        public void ListarEquipos(out string Error, string IdCliente, System.Web.UI.WebControls.ListBox L, string CodigoEmpresa)
        {
			Error = "";
            DataTable Dt = new DataTable();

			// Runs outside the try, so a failed query propagates to the caller instead of filling
			// Error.
			Dt = ListadoAutocompletar("Id,Dato01", "IdPropietario='" + Escapar(IdCliente) + "'", 0, CodigoEmpresa);

			try
			{
				L.DataSource = Dt;
				L.DataTextField = "Dato01";
				L.DataValueField = "Id";
				L.DataBind();
				// The leading "Nuevo" item has value "0", which ActualizarEquipo treats as a
				// request to insert.
				L.Items.Insert(0, new ListItem("Nuevo", "0"));
			}
			catch (Exception exc)
			{
				Error = exc.Message;
			}
        }



        public string EliminarEquipo(out string Error, string Id, string IdPropietario)
        {

            clsAccesoDatos conexion = new clsAccesoDatos();
            Error = "";
			// The statement is built before the checks below, so a rejected call still leaves it
			// in Instruccion.
			Instruccion = "DELETE FROM [Tabla]Equipos WHERE IdPropietario='" + Escapar(IdPropietario) + "' AND Id='" + Escapar(Id) + "'";

            if(IdPropietario == ""){
				Error = "No indicaste a que empresa pertenece este equipo o vehiculo";
				return Id;
			}else{

                // "0" is the value of the "Nuevo" list entry, so it never names a stored row.
                if (Id == "0" || Id == "") { Error = "No has seleccionado un equipo o vehiculo"; return Id; }

                try
                {
                    // On success Id takes whatever RegistroModificado returns; on failure the
                    // caller gets the original Id back together with the message.
                    Id = conexion.RegistroModificado(Instruccion, "equipos", "");

                }
                catch (Exception exc)
                {
                    Error = exc.Message;
                }
                return Id;
            }


        }

        public string ActualizarEquipo(out string Error, string Id, string IdPropietario, string Dato01, string Dato02, string Dato03, string Dato04, string Dato05, string Dato06, string Dato07, string Dato08, string Dato09, string Dato10, string Dato11, string Dato12, string Dato13, string Dato14, string Dato15)
        {

            clsAccesoDatos conexion = new clsAccesoDatos();
            Error = "";

			// An Id of "0" or empty inserts a new row; any other Id updates the row with that Id.
			if (Id == "0" || Id == "")
			{
				Instruccion = "INSERT INTO [Tabla]Equipos (IdPropietario, Dato01, Dato02, Dato03, Dato04, Dato05, Dato06, Dato07, Dato08, Dato09, Dato10, Dato11, Dato12, Dato13, Dato14, Dato15, FechaModificacion) " +
				"VALUES ('" + Escapar(IdPropietario) + "', " +
				"'" + Escapar(Dato01) + "'," +
				"'" + Escapar(Dato02) + "'," +
				"'" + Escapar(Dato03) + "'," +
				"'" + Escapar(Dato04) + "'," +
				"'" + Escapar(Dato05) + "', " +
				"'" + Escapar(Dato06) + "'," +
				"'" + Escapar(Dato07) + "'," +
				"'" + Escapar(Dato08) + "'," +
				"'" + Escapar(Dato09) + "'," +
				"'" + Escapar(Dato10) + "', " +
				"'" + Escapar(Dato11) + "'," +
				"'" + Escapar(Dato12) + "'," +
				"'" + Escapar(Dato13) + "'," +
				"'" + Escapar(Dato14) + "'," +
				"'" + Escapar(Dato15) + "', " +
				"'" + conexion.FechaActual() + "')";
			}
			else
			{
				Instruccion = "UPDATE [Tabla]Equipos SET IdPropietario='"+Escapar(IdPropietario)+"',Dato01 = '" + Escapar(Dato01) + "', " +
				"Dato02 = '" + Escapar(Dato02) + "', " +
				"Dato03 = '" + Escapar(Dato03) + "', " +
				"Dato04 = '" + Escapar(Dato04) + "', " +
				"Dato05 = '" + Escapar(Dato05) + "', " +
				"Dato06 = '" + Escapar(Dato06) + "', " +
				"Dato07 = '" + Escapar(Dato07) + "', " +
				"Dato08 = '" + Escapar(Dato08) + "', " +
				"Dato09 = '" + Escapar(Dato09) + "', " +
				"Dato10 = '" + Escapar(Dato10) + "', " +
				"Dato11 = '" + Escapar(Dato11) + "', " +
				"Dato12 = '" + Escapar(Dato12) + "', " +
				"Dato13 = '" + Escapar(Dato13) + "', " +
				"Dato14 = '" + Escapar(Dato14) + "', " +
				"Dato15 = '" + Escapar(Dato15) + "', " +
				"FechaModificacion = '" + conexion.FechaActual() + "' " +
				"WHERE Id='" + Escapar(Id) + "'";
			}

            // The check runs after the statement is built, so an empty IdPropietario returns the
            // unchanged Id and runs nothing.
            if(IdPropietario == ""){
				Error = "No indicaste a que empresa pertenece este equipo o vehiculo";
				return Id;
			}else{

				try
				{
					Id = conexion.RegistroModificado(Instruccion, "equipos", "");

				}
				catch (Exception exc)
				{
					Error = exc.Message;
				}
				return Id;
			}


        }
		

        public Boolean Agregar(string Valores)
        {
			string InsertSql;
			clsAccesoDatos conexion = new clsAccesoDatos();

			// Valores must hold the column list and VALUES clause verbatim; unlike the other
			// methods, the table name has no [Tabla] prefix.
			InsertSql = "INSERT INTO equipos " + Valores;

			conexion.RegistroModificado(InsertSql, "", "");

			// Returns true whenever RegistroModificado does not throw; any exception reaches the
			// caller as it is.
			return true;

		}

		public Boolean Modificar(string Valores, string Condiciones)
		{
			string Sentencia;
			clsAccesoDatos conexion = new clsAccesoDatos();

			// Valores supplies the SET assignments and Condiciones the WHERE filter, both inserted
			// without escaping.
			Sentencia = "UPDATE equipos SET " + Valores + " WHERE " + Condiciones;

			conexion.RegistroModificado(Sentencia, "", "");

			return true;
		}
		

		public Boolean Eliminar(string Id)
		{

			string Sentencia;
			clsAccesoDatos conexion = new clsAccesoDatos();

			Sentencia = "DELETE FROM equipos WHERE id='" + Escapar(Id) + "'";
			try
			{
				conexion.RegistroModificado(Sentencia, "", "");
				return true;
			}
			catch (Exception exc)
			{
				// Rethrows with the message only, dropping the original exception type.
				throw new Exception(exc.Message);
			}
			finally
			{
				
			}

		}

		
	}
}
