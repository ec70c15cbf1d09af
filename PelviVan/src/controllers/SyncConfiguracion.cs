/*
 * Moves data between the local database and a remote web service in both directions. Uploading
 * runs init → obtenerDocumento → iterarRegistros → mandarRegistrosWebService: the ConfUser flag
 * chooses a configuration query, the resulting table is renamed to "configuraciones", converted to
 * XML, encoded and sent with the "SubirDatos" action. Downloading runs through SincronizarTablas
 * or SincronizarTablasGeneral, which fetch one table as Base64 text of UTF-8 XML and load it into
 * a DataSet. Both then delete the local rows that match the downloaded keys before writing them
 * back through InsertarDatos, ActualizarDatos or a bulk load, and SincronizarTablas first adds
 * missing columns through VerificarColumnaBD. When a download ends with an empty Error,
 * ActualizaFechaSincronizacion stores the server's current date, and all service calls take the
 * session credentials from static App members.
 */
using PelviVan.models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using PelviVan.clsSelvenix;
using DrasaLor.clsSelvenix;
using NLog;
using System.Windows;
using System.Xml;

namespace PelviVan.controllers
{
    /// <summary>
    /// An instance is fixed at construction to upload either the general or the per-user
    /// configuration. The download methods never read ConfUser or Conf, so they work the same from
    /// either kind of instance.
    /// </summary>
    class SyncConfiguracion : SyncDocuments, AccionesDocumento
    {
        /// <summary>
        /// Chooses the upload variant and is set once in the constructor. true selects
        /// obtenerConfiguracionGeneral and uploads with an empty second table argument. false
        /// selects obtenerConfiguracionUsuarios and uploads with "usuarios" as that argument.
        /// </summary>
        private bool ConfUser;
        /// <summary>
        /// Model that supplies the rows to upload. Each instance creates its own in the
        /// constructor.
        /// </summary>
        ConfiguracionModel Conf;

        /// <summary>
        /// With no argument ConfUser is false, which selects the per-user configuration upload.
        /// </summary>
        public SyncConfiguracion(bool tipoConfiguracion = false)
        {
            ConfUser = tipoConfiguracion;
            Conf = new ConfiguracionModel();
        }

        /// <summary>
        /// Entry point for the upload chain. Everything down to the web service call runs
        /// synchronously inside this call.
        /// </summary>
        public void init()
        {
            obtenerDocumento();
        }
        /// <summary>
        /// Both queries receive syncTime, and the chosen result goes straight to iterarRegistros.
        /// If the query returns null, setting TableName in iterarRegistros throws a
        /// NullReferenceException before anything is sent.
        /// </summary>
        public void obtenerDocumento()
        {
            DataTable documento = new DataTable();

            // Both branches replace the empty table created above, so that placeholder is never
            // what gets sent.
            if (ConfUser)
            {
                documento = Conf.obtenerConfiguracionGeneral(syncTime);
            }
            else
            {
                documento = Conf.obtenerConfiguracionUsuarios(syncTime);
            }
            

            iterarRegistros(documento);
        }

        /// <summary>
        /// Renames the caller's table in place so that both upload variants carry the name
        /// "configuraciones". The table is then wrapped as the single entry of the
        /// List&lt;DataTable&gt; that datasetToXml takes. The caller's DataTable keeps the new name
        /// after this returns.
        /// </summary>
        public void iterarRegistros(DataTable documento)
        {
            List<DataTable> documentoAux = new List<DataTable>();
            documento.TableName = "configuraciones";
            documentoAux.Add(documento);
            mandarRegistrosWebService(datasetToXml(documentoAux));
        }

        /// <summary>
        /// Uploads the payload with action "SubirDatos", the session user, password and company
        /// code, and table "configuraciones". The reply goes to actualizarRegistroNuevoId. The out
        /// Error from the call is not read here, so a reported service error doesn't enter the
        /// catch. Only an exception does.
        /// </summary>
        public void mandarRegistrosWebService(string xml, string oldId = "")
        {
            clsAccesoDatos cad = new clsAccesoDatos();
            // The payload is encoded before the try. This lets the catch pass the same encoded
            // text to VerificarDatosSubidaBajada.
            xml = serializarBase64(xml);

            string Error = "";

            try
            {
                // The two calls differ only in the argument after "configuraciones": an empty
                // string for the general upload, "usuarios" for the per-user one.
                if (ConfUser)
                {
                    string result = cad.wsDescargaXml(out Error, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "configuraciones", "", xml);
                    actualizarRegistroNuevoId(result, "");
                }
                else
                {
                    string result = cad.wsDescargaXml(out Error, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "configuraciones", "usuarios", xml);
                    actualizarRegistroNuevoId(result, "");
                }
            }
            catch
            {
                // Runs on any exception from the upload or from reading its reply. It asks the
                // data layer to check the upload against the same encoded payload, then sets
                // SessionCargandoDatos to "" so the shared loading flag is cleared even on
                // failure.
                string Erro = cad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, xml, app);
                App.SessionCargandoDatos = "";             
            }
        }

        /// <summary>
        /// Passes the upload reply through deserializarBase64.
        /// </summary>
        public void actualizarRegistroNuevoId(string result, string newId)
        {
            string xmlDescomprimido = deserializarBase64(result);
        }

		/// <summary>
		/// Downloads one table through the "DescargarTablaGeneral" action and replaces the matching
		/// rows in the database that clsAccesoDatosGeneral opens. Condicion, SeleccionCampos and
		/// Actualizar are not sent to the service. Error is the only result: it ends as "" on
		/// success, holds the data layer's message after a failed call, or holds the full exception
		/// text.
		/// </summary>
		public void SincronizarTablasGeneral(out string Error, string Tabla, string Condicion, string SeleccionCampos, bool Actualizar = true)
		{
			// Error gets a value before the try so the out parameter is assigned on every path.
			// wsDescargaXml overwrites it straight away.
			Error = "";
			string Respuesta = "";

			try
			{
				clsAccesoDatos cad = new clsAccesoDatos();
				// Unlike SincronizarTablas, this call uses the literal company argument "E0001"
				// instead of App.SessionCodigo, and sends empty condition and field arguments.
				Respuesta = cad.wsDescargaXml(out Error, "DescargarTablaGeneral", "", App.SessionUsuario, App.SessionContrasenaUsuario, "E0001", Tabla, "", "");

				// ************************************   Se obtiene Cadena de BAse 64 y se convierten a un XML ***********************************************

				DataSet Datos = new DataSet();
				
				// The reply is Base64 of UTF-8 XML. Text that is not valid Base64 throws
				// FormatException, and the catch then stores the whole exception text in Error.
				byte[] BytesConvertidos = Convert.FromBase64String(Respuesta);
				Encoding encoding = Encoding.GetEncoding("utf-8");
				string xml = encoding.GetString(BytesConvertidos);

				// Tables[0] below is the first table ReadXml creates. A reply that produces no
				// table makes Tables[0] throw IndexOutOfRangeException, which also ends in the
				// catch.
				Datos.ReadXml(new XmlTextReader(new StringReader(xml)));

				// Writes here go through clsAccesoDatosGeneral with application "WPF" and a fixed
				// local folder, not App.SessionDireccionBD. The two properties are set only when
				// there are rows to write.
				clsAccesoDatosGeneral cadg = new clsAccesoDatosGeneral();
				if (Datos.Tables[0].Rows.Count > 0)
				{
					cadg.Aplicacion = "WPF";
					cadg.DireccionBD = "C:\\Selvenix\\PelviVan";
					// Every incoming Id is deleted from Tabla before any insert starts, so a row
					// that already exists locally is replaced rather than stored twice. Each call
					// overwrites Error, so after the loop Error holds the result of the last
					// delete.
					for (int j = 0; j < Datos.Tables[0].Rows.Count; j++)
					{
						cadg.RegistroModificado(out Error, "DELETE FROM " + Tabla + " WHERE Id ='" + Datos.Tables[0].Rows[j]["Id"].ToString() + "'");
					}
					for (int i = 0; i < Datos.Tables[0].Rows.Count; i++)
					{
						// Each row is inserted through the usuarioshuellas branch of
						// InsertarDatos, whatever Tabla is. That branch reads the DataSet table
						// named usuarioshuellas and keeps its own Error, so insert failures don't
						// reach this method's Error.
						InsertarDatos(i, Datos, "usuarioshuellas");
					}
				}

				// The sync date is stored only when Error is empty. With rows, Error comes from
				// the last delete. With no rows, it comes from wsDescargaXml.
				if (Error == "") ActualizaFechaSincronizacion();
			}
			catch (Exception e1)
			{
				// Unlike SincronizarTablas, this stores the whole exception text, including the
				// stack trace, and doesn't log.
				Error = e1.ToString();
			}
		}

		/// <summary>
		/// Downloads Tabla filtered by Condicion and limited to SeleccionCampos, then merges it
		/// into the local database. First VerificarColumnaBD adds any downloaded column the local
		/// table lacks. Then a per-row pass deletes or rewrites local rows by key. Finally, unless
		/// a branch cleared Actualizar, clsWpfModelo.LlenarBDLocal writes the whole DataSet. With
		/// ArtExis true, Articulos rows only update Existencias. CodigoEmpresa is not sent to the
		/// service; the session company code is used instead.
		/// </summary>
		public void SincronizarTablas(out string Error, string Tabla, string CodigoEmpresa, string Condicion, string SeleccionCampos, bool Actualizar = true, bool ArtExis = false)
		{
			clsAccesoDatos cad = new clsAccesoDatos();
			Error = "";
			string Respuesta = "";

			try
			{
				// Service action "DescargarTabla". The reply is Base64 text that is decoded the
				// same way as in SincronizarTablasGeneral.
				Respuesta = cad.wsDescargaXml(out Error, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, Tabla, Condicion, SeleccionCampos);

				// ************************************   Se obtiene Cadena de BAse 64 y se convierten a un XML ***********************************************

				DataSet Datos = new DataSet();

				// Invalid Base64 throws here, and the catch then asks VerificarDatosSubidaBajada
				// about the raw reply.
				byte[] BytesConvertidos = Convert.FromBase64String(Respuesta);
				Encoding encoding = Encoding.GetEncoding("utf-8");
				string xml = encoding.GetString(BytesConvertidos);

				Datos.ReadXml(new XmlTextReader(new StringReader(xml)));
				// Picks the key column used in the delete and update statements below. "Codigo" is
				// the fallback for any table not listed.
				string CampoCodigo = "Codigo";
				// The string tests are case-sensitive. For example, "ArticulosImpuestos INNER JOIN
				// ..." contains "ArticulosImpuestos" and gets "Id"; "Cobros" gets "Folio";
				// "usuarios" gets "Usuario"; "series" gets "CodigoSerie". A lowercase
				// "configuraciones" matches none of the Contains tests and falls back to "Codigo".
				if (Tabla == "ClientesDireccion" || Tabla == "ConfiguracionesValidacion" || Tabla == "FormatosImpresion" || Tabla.Contains("ArticulosImpuestos") || Tabla.Contains("Configuraciones") || Tabla == "clienteshuellas" || Tabla == "usuarioshuellas" || Tabla.Contains("articulospromociones")) { CampoCodigo = "Id"; }
				else if (Tabla == "DocumentoVenta" || Tabla == "Cobros") { CampoCodigo = "Folio"; }
				else if (Tabla == "usuarios") { CampoCodigo = "Usuario"; }
				else if (Tabla == "series") { CampoCodigo = "CodigoSerie"; }
				else { CampoCodigo = "Codigo"; }

				// ************************************   Se verifica que en la tabla principal exista la columna faltante  ***********************************************
				// ************************************   Si no existe se descarga el Esquema y se agrega la columna faltante ***********************************************
				VerificarColumnaBD(Datos.Tables[0], Datos.Tables[0].TableName);
				// ************************************   Se eliminaran todos los datos que sean necesarios***********************************************
				for (int j = 0; j < Datos.Tables[0].Rows.Count; j++)
				{
					// A DataTable's ToString gives its name, so these branches follow the name the
					// server gave the downloaded table, while the SQL below still uses Tabla. By
					// this point VerificarColumnaBD has already added any missing local columns
					// for the table.
					if (Datos.Tables[0].ToString() == "Articulos")
					{
						// Stock-only mode: each Articulos row only updates Existencias, matched by
						// key, and nothing else in the row is written.
						if (ArtExis)
						{
							// Actualizar is cleared because the rows were written one by one.
							// Without that, the bulk load below would write the full rows as well.
							cad.RegistroModificado("UPDATE [Tabla]articulos SET Existencias = '" + Datos.Tables[0].Rows[j]["Existencias"].ToString() + "' WHERE " + CampoCodigo + " ='" + Datos.Tables[0].Rows[j][CampoCodigo].ToString() + "'");
							Actualizar = false;
						}
						else if (Datos.Tables[0].Rows[j][CampoCodigo].ToString().Contains("x_x"))
						{
							// A key containing "x_x" deletes the local article whose key equals
							// the row's CodigoModificacion. Actualizar is left unchanged on this
							// path, so a batch made only of such rows still reaches the bulk load.
							cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE " + CampoCodigo + " ='" + Datos.Tables[0].Rows[j]["CodigoModificacion"].ToString() + "'");
						}
						else
						{
							// An empty answer from DatoTablas is read as "not present": new codes
							// are inserted and known codes are updated in place. InsertarDatos and
							// ActualizarDatos read Datos.Tables["articulos"]. DataSet name lookup
							// ignores case when only one table matches, so a table named
							// "Articulos" is still found.
							if (cad.DatoTablas("SELECT Codigo FROM [Tabla]Articulos WHERE Codigo = '" + Datos.Tables[0].Rows[j][CampoCodigo].ToString() + "'") == "") { InsertarDatos(j, Datos, "Articulos"); }
							else { ActualizarDatos(Datos, j, Datos.Tables[0].Rows[j][CampoCodigo].ToString(), "Articulos"); }
							// Cleared because every non-x_x row was already inserted or updated
							// above.
							Actualizar = false;
						}
					}
					else if (Datos.Tables[0].ToString() == "clienteshuellas")
					{
						// Fingerprint rows are deleted by client plus Mascara rather than by the
						// Id key. Mascara is written without quotes, so it must be numeric text.
						cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE CodigoCliente = '" + Datos.Tables[0].Rows[j]["CodigoCliente"].ToString() + "' AND Mascara = " + Datos.Tables[0].Rows[j]["Mascara"].ToString());
					}
					else if (Datos.Tables[0].ToString() == "usuarios")
					{
						// Unlike the other tables, users are deleted from the unprefixed table
						// name and also filtered by the row's CodigoEmpresa. "usuarios" is passed
						// to RegistroModificado as a second argument.
						cad.RegistroModificado("DELETE FROM " + Tabla + " WHERE " + CampoCodigo + " ='" + Datos.Tables[0].Rows[j][CampoCodigo].ToString() + "' AND CodigoEmpresa = '" + Datos.Tables[0].Rows[j]["CodigoEmpresa"] + "'", "usuarios");
					}
					else
					{
						if (Datos.Tables[0].ToString() == "Clientes")
						{
							// A client key containing "x_x" removes the local client stored under
							// CodigoModificacion.
							if (Datos.Tables[0].Rows[j][CampoCodigo].ToString().Contains("x_x"))
							{
								cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE Codigo ='" + Datos.Tables[0].Rows[j]["CodigoModificacion"].ToString() + "'");
								// Skips the generic delete below, so nothing is deleted under the
								// x_x key itself for this row.
								continue;
							}

						}
						else if (Datos.Tables[0].ToString() == "promociones")
						{
							// A promotion key containing "x_x" deletes every local promotion whose
							// Codigo starts with the key minus its first five characters.
							if (Datos.Tables[0].Rows[j][CampoCodigo].ToString().Contains("x_x"))
							{
								// Example: the key "x_x__P01" gives "P01", so every Codigo
								// starting with "P01" is removed. A key shorter than five
								// characters makes Substring throw, which ends the whole sync in
								// the catch.
								string codigo = Datos.Tables[0].Rows[j][CampoCodigo].ToString().Substring(5);
								cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE Codigo LIKE '" + codigo + "%'");
							}
						}
						// Removes the local copy of each downloaded key, so the bulk load below
						// writes the downloaded row and doesn't meet an existing one. Promotion
						// rows reach this line after the prefix delete above.
						cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE " + CampoCodigo + " ='" + Datos.Tables[0].Rows[j][CampoCodigo].ToString() + "'");
					}
				}

				// ************************************   Se agregaran todos los datos bajados de la base de datos***********************************************
				if (Actualizar)
				{
					// Builds the local database file path from the session folder and name. For
					// example, folder D:\Data and name Ventas give D:\Data\Ventas.mdf.
					string pathFile = App.SessionDireccionBD + "\\" + App.SessionNombreBD + ".mdf";

					clsWpfModelo mod = new clsWpfModelo();
					// Passes the whole DataSet, every table ReadXml produced, and overwrites Error
					// with the bulk load's result.
					mod.LlenarBDLocal(out Error, Datos, pathFile, App.SessionCodigo);
				}
				else { App.SessionCargandoDatos = ""; }

				// Error comes from LlenarBDLocal after a bulk load. Otherwise it comes from
				// wsDescargaXml, because the RegistroModificado overloads used in the loop have no
				// out Error.
				if (Error == "") ActualizaFechaSincronizacion();
			}
			catch (Exception e1)
			{
				// Replaces Error with the data layer's check of the raw reply and then appends the
				// exception message. The sync date is not stored on this path.
				Error = cad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, Respuesta, app);
				Error += e1.Message;
				// The log entry names the table, which tells apart failures from the many tables
				// synced through this method.
				logger.Error(e1, "SyncConfiguracion.SincronizarTablas."+Tabla+" - "+Error);
			}
		}

		/// <summary>
		/// Asks the service for its current date and saves it under the configuration key
		/// "UltimaSincronizacion". Any exception is swallowed, so a failure here never changes the
		/// result of the sync that called it.
		/// </summary>
		private void ActualizaFechaSincronizacion()
		{
			clsAccesoDatos cad = new clsAccesoDatos();
			string Fecha = "";
			string Respuesta = "";
			string Error = "";

			try
			{
				// Action "FechaActual" takes no table arguments, so this call passes only the
				// credentials and company code.
				Respuesta = cad.wsDescargaXml(out Error, "FechaActual", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo);
				byte[] BytesConvertidos = Convert.FromBase64String(Respuesta);
				Encoding encoding = Encoding.GetEncoding("utf-8");
				Fecha = encoding.GetString(BytesConvertidos);

				// The service can return its error as decoded text. Text containing "Error:" is
				// not saved, which leaves the previous sync date in place.
				if (!Fecha.Contains("Error:")) cad.GuardarenConfiguraciones("UltimaSincronizacion", Fecha);
			}
			catch
			{
				
			}
		}

		/// <summary>
		/// Builds and runs one INSERT for row fila of the DataSet. Tabla chooses the branch by
		/// exact, case-sensitive name, except ArticulosImpuestos, which is matched with Contains. A
		/// name that matches no branch writes nothing. Most branches run through clsAccesoDatos,
		/// with the "[Tabla]" marker left in the SQL text for it. The usuarioshuellas branch uses
		/// clsAccesoDatosGeneral instead.
		/// </summary>
		public void InsertarDatos(int fila, DataSet Datos, string Tabla)
		{
			clsAccesoDatos cad = new clsAccesoDatos();
			if (Tabla == "Articulos")
			{
				// Most values are written as quoted text taken from each field's ToString. The two
				// dates are parsed with Convert.ToDateTime and reformatted as yyyy-MM-dd HH:mm:ss,
				// so a DBNull date makes Convert.ToDateTime throw before anything is written.
				string insertar = "INSERT INTO [Tabla]articulos (" +
					"Codigo, CodigoBarras, Descripcion, DescripcionExtensa, UnidadMedidaPieza, UltimoCostoPieza, " +
					"CostoPromedioPieza, PrecioVentaPieza, VentaPorCaja, PiezasPorCaja, UnidadMedidaCaja, " +
					"UltimoCostoCaja, CostoPromedioCaja, PrecioVentaCaja, CodigoMoneda, Categoria, Grupo, Clasificacion, AreaImpresion, VentaPorFraccion," +
					"VentaPorPesada, Existencias, ExistenciasMinimas, ExistenciasOptimas, InventarioInicial, InventarioInicialBloqueado, " +
					"Adicional1, Adicional2, Adicional3,Adicional4, Adicional5, Contenido, Acumulado, Precio1,Precio2,Precio3,Precio4,Precio5, " +
					"PuntoReorden, PorcentajeAumento, VentasUltimaSemana, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, " +
					"AgregarSeries, ClaveProdServ, ClaveProdServDescripcion, UnidadMedidaPiezaDescripcion,  UnidadMedidaCajaDescripcion, " +
					"Porcentaje1,Porcentaje2,Porcentaje3,Porcentaje4,Porcentaje5, CodigoBarrasCaja ) " +
					"VALUES " +
					"('" + Datos.Tables["articulos"].Rows[fila]["Codigo"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["CodigoBarras"].ToString() +
					"',@Descripcion,@DescripcionExtensa,'" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaPieza"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["UltimoCostoPieza"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["CostoPromedioPieza"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["PrecioVentaPieza"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["VentaPorCaja"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["PiezasPorCaja"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaCaja"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["UltimoCostoCaja"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["CostoPromedioCaja"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["PrecioVentaCaja"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["CodigoMoneda"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Categoria"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Grupo"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Clasificacion"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["AreaImpresion"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["VentaPorFraccion"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["VentaPorPesada"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Existencias"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["ExistenciasMinimas"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["ExistenciasOptimas"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["InventarioInicial"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["InventarioInicialBloqueado"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Adicional1"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Adicional2"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Adicional3"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Adicional4"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Adicional5"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Contenido"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Acumulado"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Precio1"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Precio2"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Precio3"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Precio4"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Precio5"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["PuntoReorden"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["PorcentajeAumento"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["VentasUltimaSemana"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Estado"].ToString() +
					"','" + Convert.ToDateTime(Datos.Tables["articulos"].Rows[fila]["FechaCreacion"]).ToString("yyyy-MM-dd HH:mm:ss") + "','" + Datos.Tables["articulos"].Rows[fila]["UsuarioCreacion"].ToString() +
					"','" + Convert.ToDateTime(Datos.Tables["articulos"].Rows[fila]["FechaModificacion"]).ToString("yyyy-MM-dd HH:mm:ss") + "','" + Datos.Tables["articulos"].Rows[fila]["UsuarioModificacion"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["AgregarSeries"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["ClaveProdServ"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["ClaveProdServDescripcion"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaPiezaDescripcion"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaCajaDescripcion"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Porcentaje1"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Porcentaje2"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Porcentaje3"].ToString() +
					"','" + Datos.Tables["articulos"].Rows[fila]["Porcentaje4"].ToString() + "','" + Datos.Tables["articulos"].Rows[fila]["Porcentaje5"].ToString() +
					"', '" + Datos.Tables["articulos"].Rows[fila]["CodigoBarrasCaja"].ToString() + "')";

					// Only Descripcion and DescripcionExtensa are sent as parameters @Descripcion
					// and @DescripcionExtensa. Their raw column values go to the data layer
					// without passing through ToString.
					cad.RegistroModificado(insertar, "", "", clsConsultasParametros.Parametros("@Descripcion", Datos.Tables["articulos"].Rows[fila]["Descripcion"],
						"@DescripcionExtensa", Datos.Tables["articulos"].Rows[fila]["DescripcionExtensa"]));
				
				// After the insert, a non-empty CodigoModificacion deletes the row stored under
				// that older code. For example, a row with Codigo A2 and CodigoModificacion A1
				// leaves only A2. The delete reads Tables[0], which is the same articulos table
				// when called from SincronizarTablas.
				if (Datos.Tables["articulos"].Rows[fila]["CodigoModificacion"].ToString() != "") cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE codigo ='" + Datos.Tables[0].Rows[fila]["CodigoModificacion"].ToString() + "'");
			}
			else if (Tabla.Contains("ArticulosImpuestos"))
			{
				// Only this branch catches its own errors. The message is shown to the user, and
				// the exception never reaches the caller.
				try
				{
					// The DataSet table is looked up by the full join text, including the double
					// space. The downloaded DataSet must name its table exactly that way, or the
					// lookup fails and the message box appears.
					string insertar = "INSERT INTO [Tabla]ArticulosImpuestos (" +
						"Id, CodigoArticulo, CodigoImpuesto) " +

						"VALUES " + "('" +
						Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["Id"].ToString() + "','" +
						Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["CodigoArticulo"].ToString() + "','" +
						Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["CodigoImpuesto"].ToString() + "')";
					cad.RegistroModificado(insertar);
				}
				catch (Exception e)
				{
					// Shows the exception message in a blocking WPF message box. Code that calls
					// this branch off the UI thread will still wait for the user to dismiss it.
					MessageBox.Show("Error " + e.Message);
				}
			}
			else if (Tabla == "Clientes")
			{
				// Unlike Articulos, the dates here are inserted with their ToString text, so their
				// format follows whatever ToString gives for the stored value.
				string insertar = "INSERT INTO [Tabla]Clientes(" +
					"Codigo, CodigoAleatorio, NombreEmpresa, Telefono, Celular, Correo, " +
					"PrecioPreferente, ListaPreferente, MetodoDePago, DiasCredito, " +
					"LimiteCredito, NotificarActividad, NotificarFinanzas, " +
					"Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, " +
					"Estado, FechaCreacion, UsuarioCreacion, FechaModificacion,UsuarioModificacion) " +
					"VALUES(" +
					"'" + Datos.Tables["Clientes"].Rows[fila]["Codigo"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["CodigoAleatorio"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["NombreEmpresa"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["Telefono"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["Celular"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["Correo"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["PrecioPreferente"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["ListaPreferente"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["MetodoDePago"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["DiasCredito"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["LimiteCredito"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["NotificarActividad"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["NotificarFinanzas"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["Adicional1"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["Adicional2"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["Adicional3"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["Adicional4"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["Adicional5"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["Estado"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["FechaCreacion"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["UsuarioCreacion"].ToString() + "','" + Datos.Tables["Clientes"].Rows[fila]["FechaModificacion"].ToString() +
					"','" + Datos.Tables["Clientes"].Rows[fila]["UsuarioModificacion"].ToString() + "')";

				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "ClientesDireccion")
			{
				// Writes every address column, including the fiscal fields NumRegIdTrib, UsoCFDI,
				// CodigoBanco and MostrarCostos, each as quoted ToString text.
				string insertar = "INSERT INTO [Tabla]ClientesDireccion(" +
					"Id, Sucursal, CodigoCliente, Rfc, RazonSocial, Calle, NoExterior, NoInterior, Colonia, Localidad, Referencia, Municipio, EntidadFederativa, Pais, " +
					"CodigoPostal, Telefono, Celular, Correo, CodigoVendedor, CodigoRuta, DiaVisita, FormaPago, NumCtaPago, CodigoMoneda, CuentaContable, " +
					"Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, NumRegIdTrib, UsoCFDI, CodigoBanco, MostrarCostos) " +
					"VALUES(" +
					"'" + Datos.Tables["ClientesDireccion"].Rows[fila]["Id"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Sucursal"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoCliente"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Rfc"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["RazonSocial"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Calle"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["NoExterior"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["NoInterior"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Colonia"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Localidad"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Referencia"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Municipio"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["EntidadFederativa"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Pais"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoPostal"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Telefono"].ToString() + "', '" +
					Datos.Tables["ClientesDireccion"].Rows[fila]["Celular"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Correo"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoVendedor"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoRuta"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["DiaVisita"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["FormaPago"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["NumCtaPago"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoMoneda"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CuentaContable"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["Estado"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["FechaCreacion"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsuarioCreacion"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["FechaModificacion"].ToString() + "', '" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsuarioModificacion"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["NumRegIdTrib"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsoCFDI"].ToString() +
					"','" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoBanco"].ToString() + "','" + Datos.Tables["ClientesDireccion"].Rows[fila]["MostrarCostos"].ToString() + "')";
				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "Impuestos")
			{
				// Inserts one tax definition. The amount, calculation order and CodigoSAT are all
				// written as quoted text, like every other column.
				string insertar = "INSERT INTO [Tabla]Impuestos(" +
					"Codigo, NombreImpuesto, TipoImpuesto, Monto, TipoAplicacion, OrdenCalculo, Acumulable, Estado, FechaCreacion, UsuarioCreacion," +
					"FechaModificacion, UsuarioModificacion, CodigoSAT ) " +
					"VALUES(" +
					"'" + Datos.Tables["Impuestos"].Rows[fila]["Codigo"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["NombreImpuesto"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["TipoImpuesto"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["Monto"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["TipoAplicacion"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["OrdenCalculo"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["Acumulable"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["Estado"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["FechaCreacion"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["UsuarioCreacion"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["FechaModificacion"].ToString() + "','" + Datos.Tables["Impuestos"].Rows[fila]["UsuarioModificacion"].ToString() +
					"','" + Datos.Tables["Impuestos"].Rows[fila]["CodigoSAT"].ToString() + "')";
				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "Moneda")
			{
				// Inserts one currency, with TipoCambio and MonedaTipoCambio written as quoted
				// text.
				string insertar = "INSERT INTO [Tabla]Moneda(" +
					"Codigo, TipoCambio, Icono, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, MonedaTipoCambio) " +
					"VALUES (" +
					"'" + Datos.Tables["Moneda"].Rows[fila]["Codigo"].ToString() + "','" + Datos.Tables["Moneda"].Rows[fila]["TipoCambio"].ToString() +
					"','" + Datos.Tables["Moneda"].Rows[fila]["Icono"].ToString() + "','" + Datos.Tables["Moneda"].Rows[fila]["Estado"].ToString() +
					"','" + Datos.Tables["Moneda"].Rows[fila]["FechaCreacion"].ToString() + "', '" + Datos.Tables["Moneda"].Rows[fila]["UsuarioCreacion"].ToString() +
					"','" + Datos.Tables["Moneda"].Rows[fila]["FechaModificacion"].ToString() + "','" + Datos.Tables["Moneda"].Rows[fila]["UsuarioModificacion"].ToString() +
					"','" + Datos.Tables["Moneda"].Rows[fila]["MonedaTipoCambio"].ToString() + "')";
				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "ConfiguracionesValidacion")
			{
				// Inserts one validation rule, keyed by Id, which is the key SincronizarTablas
				// maps this table to.
				string insertar = "INSERT INTO [Tabla]ConfiguracionesValidacion(" +
					"Id, Documento, Validacion, ValidacionRequerida, AfectaInventario, Orden, Predeterminado, Estado, FechaCreacion, " +
					"UsuarioCreacion, FechaModificacion, UsuarioModificacion) " +
					"VALUES (" +
					"'" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Id"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Documento"].ToString() +
					"','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Validacion"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["ValidacionRequerida"].ToString() +
					"','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["AfectaInventario"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Orden"].ToString() +
					"','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Predeterminado"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Estado"].ToString() +
					"','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["FechaCreacion"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["UsuarioCreacion"].ToString() +
					"','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["FechaModificacion"].ToString() + "','" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["UsuarioModificacion"].ToString() + "')";

				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "FormatosImpresion")
			{
				// The column list includes TamañoLetra, so the database must accept that non-ASCII
				// column name exactly as spelled here.
				string insertar = "INSERT INTO [Tabla]FormatosImpresion(" +
					"Id, NombreFormato, Sector, TipoCampo, Activo, Campos, Alineacion, LimiteCaracteres, TamañoLetra, Remarcado, Columna, Fila, Ancho, Alto, Comentarios ) " +
					"VALUES (" +
					"'" + Datos.Tables["FormatosImpresion"].Rows[fila]["Id"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["NombreFormato"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Sector"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["TipoCampo"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Activo"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Campos"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Alineacion"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["LimiteCaracteres"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["TamañoLetra"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Remarcado"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Columna"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Fila"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Ancho"].ToString() + "','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Alto"].ToString() +
					"','" + Datos.Tables["FormatosImpresion"].Rows[fila]["Comentarios"].ToString() + "')";
				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "ClientesHuellas")
			{
				// Id and Mascara go in without quotes and must be numeric text. The other values
				// are quoted.
				string insertar = "INSERT INTO [Tabla]ClientesHuellas" +
					"(Id, CodigoCliente, SucursalCliente, Mascara, Huella, Estado, UsuarioCreacion, FechaCreacion, UsuarioModificacion, FechaModificacion) " +
					"VALUES (" +
					Datos.Tables["ClientesHuellas"].Rows[fila]["Id"].ToString() + ", '" + Datos.Tables["ClientesHuellas"].Rows[fila]["CodigoCliente"].ToString() + "', '" +
					Datos.Tables["ClientesHuellas"].Rows[fila]["SucursalCliente"].ToString() + "', " + Datos.Tables["ClientesHuellas"].Rows[fila]["Mascara"].ToString() + ", '" +
					Datos.Tables["ClientesHuellas"].Rows[fila]["Huella"].ToString() + "', '" + Datos.Tables["ClientesHuellas"].Rows[fila]["Estado"].ToString() + "', '" +
					Datos.Tables["ClientesHuellas"].Rows[fila]["UsuarioCreacion"].ToString() + "', '" + Datos.Tables["ClientesHuellas"].Rows[fila]["FechaCreacion"].ToString() + "', '" +
					Datos.Tables["ClientesHuellas"].Rows[fila]["UsuarioModificacion"].ToString() + "', '" + Datos.Tables["ClientesHuellas"].Rows[fila]["FechaModificacion"].ToString() + "')";
				cad.RegistroModificado(insertar);
			}
			else if (Tabla == "usuarioshuellas")
			{
				// Declared here only so that cadg's call has an out argument. Its value does not
				// leave this method.
				string Error = "";
				// Unlike the other branches, the table name has no "[Tabla]" marker. Both dates
				// pass through cad.FechaFormateada, and Id and Mascara are written unquoted as
				// numbers.
				string insertar = "INSERT INTO usuarioshuellas" +
				"(Id,NombreUsuario,Mascara,Huella,Estado,FechaCreacion,UsuarioCreacion,FechaModificacion,UsuarioModificacion) " +
				"VALUES(" +
				Datos.Tables["usuarioshuellas"].Rows[fila]["Id"].ToString() + ", '" + Datos.Tables["usuarioshuellas"].Rows[fila]["NombreUsuario"].ToString() + "', " +
				Datos.Tables["usuarioshuellas"].Rows[fila]["Mascara"].ToString() + ", '" + Datos.Tables["usuarioshuellas"].Rows[fila]["Huella"].ToString() + "', '" +
				Datos.Tables["usuarioshuellas"].Rows[fila]["Estado"].ToString() + "', '" + cad.FechaFormateada(Datos.Tables["usuarioshuellas"].Rows[fila]["FechaCreacion"].ToString()) + "', '" +
				Datos.Tables["usuarioshuellas"].Rows[fila]["UsuarioCreacion"].ToString() + "', '" + cad.FechaFormateada(Datos.Tables["usuarioshuellas"].Rows[fila]["FechaModificacion"].ToString()) + "', '" +
				Datos.Tables["usuarioshuellas"].Rows[fila]["UsuarioModificacion"].ToString() + "')";

				// This insert uses a clsAccesoDatosGeneral set up with the same application name
				// and fixed folder as SincronizarTablasGeneral, so it reaches the same database as
				// that method's deletes.
				clsAccesoDatosGeneral cadg = new clsAccesoDatosGeneral();
				cadg.Aplicacion = "WPF";
				cadg.DireccionBD = "C:\\Selvenix\\PelviVan";
				cadg.RegistroModificado(out Error, insertar);
			}
		}
		/// <summary>
		/// Builds and runs one UPDATE for row fila, matched by the Codigo argument. Each table's
		/// key column is the same one SincronizarTablas chooses, except ArticulosImpuestos, which
		/// matches on CodigoArticulo. Table names are matched as in InsertarDatos, and an unmatched
		/// name writes nothing. Every branch rewrites all listed columns, its own key included,
		/// from the downloaded row.
		/// </summary>
		public void ActualizarDatos(DataSet Datos, int fila, string Codigo, string Tabla)
		{
			clsAccesoDatos cad = new clsAccesoDatos();
			clsWpfModelo mod = new clsWpfModelo();
			if (Tabla == "Articulos")
			{
				// Unlike the insert, Descripcion and DescripcionExtensa are joined into the SQL
				// text here, and FechaModificacionExistencias is also set. A DBNull in any of the
				// three dates makes Convert.ToDateTime throw before the update runs.
				string actualizar = "UPDATE [Tabla]Articulos SET Codigo = '" + Datos.Tables["articulos"].Rows[fila]["Codigo"].ToString() + "', " +
					"CodigoBarras ='" + Datos.Tables["articulos"].Rows[fila]["CodigoBarras"].ToString() + "',Descripcion = '" + Datos.Tables["articulos"].Rows[fila]["Descripcion"].ToString() +
					"', DescripcionExtensa = '" + Datos.Tables["articulos"].Rows[fila]["DescripcionExtensa"].ToString() + "',UnidadMedidaPieza = '" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaPieza"].ToString() +
					"', UltimoCostoPieza = '" + Datos.Tables["articulos"].Rows[fila]["UltimoCostoPieza"].ToString() + "',CostoPromedioPieza = '" + Datos.Tables["articulos"].Rows[fila]["CostoPromedioPieza"].ToString() +
					"', PrecioVentaPieza = '" + Datos.Tables["articulos"].Rows[fila]["PrecioVentaPieza"].ToString() + "',VentaPorCaja = '" + Datos.Tables["articulos"].Rows[fila]["VentaPorCaja"].ToString() +
					"', PiezasPorCaja = '" + Datos.Tables["articulos"].Rows[fila]["PiezasPorCaja"].ToString() + "',UnidadMedidaCaja = '" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaCaja"].ToString() +
					"', UltimoCostoCaja = '" + Datos.Tables["articulos"].Rows[fila]["UltimoCostoCaja"].ToString() + "',CostoPromedioCaja = '" + Datos.Tables["articulos"].Rows[fila]["CostoPromedioCaja"].ToString() +
					"', PrecioVentaCaja = '" + Datos.Tables["articulos"].Rows[fila]["PrecioVentaCaja"].ToString() + "',CodigoMoneda = '" + Datos.Tables["articulos"].Rows[fila]["CodigoMoneda"].ToString() +
					"', Categoria = '" + Datos.Tables["articulos"].Rows[fila]["Categoria"].ToString() + "',Grupo = '" + Datos.Tables["articulos"].Rows[fila]["Grupo"].ToString() +
					"', Clasificacion = '" + Datos.Tables["articulos"].Rows[fila]["Clasificacion"].ToString() + "',AreaImpresion = '" + Datos.Tables["articulos"].Rows[fila]["AreaImpresion"].ToString() +
					"', VentaPorFraccion = '" + Datos.Tables["articulos"].Rows[fila]["VentaPorFraccion"].ToString() + "',VentaPorPesada = '" + Datos.Tables["articulos"].Rows[fila]["VentaPorPesada"].ToString() +
					"', Existencias = '" + Datos.Tables["articulos"].Rows[fila]["Existencias"].ToString() + "',ExistenciasMinimas = '" + Datos.Tables["articulos"].Rows[fila]["ExistenciasMinimas"].ToString() +
					"', ExistenciasOptimas = '" + Datos.Tables["articulos"].Rows[fila]["ExistenciasOptimas"].ToString() + "',InventarioInicial = '" + Datos.Tables["articulos"].Rows[fila]["InventarioInicial"].ToString() +
					"', InventarioInicialBloqueado = '" + Datos.Tables["articulos"].Rows[fila]["InventarioInicialBloqueado"].ToString() + "',Adicional1 = '" + Datos.Tables["articulos"].Rows[fila]["Adicional1"].ToString() +
					"', Adicional2 = '" + Datos.Tables["articulos"].Rows[fila]["Adicional2"].ToString() + "', Adicional3 = '" + Datos.Tables["articulos"].Rows[fila]["Adicional3"].ToString() +
					"',Adicional4 = '" + Datos.Tables["articulos"].Rows[fila]["Adicional4"].ToString() + "', Adicional5 = '" + Datos.Tables["articulos"].Rows[fila]["Adicional5"].ToString() +
					"',Contenido = '" + Datos.Tables["articulos"].Rows[fila]["Contenido"].ToString() + "', Acumulado = '" + Datos.Tables["articulos"].Rows[fila]["Acumulado"].ToString() +
					"',Precio1 = '" + Datos.Tables["articulos"].Rows[fila]["Precio1"].ToString() + "', Precio2 = '" + Datos.Tables["articulos"].Rows[fila]["Precio2"].ToString() +
					"',Precio3 = '" + Datos.Tables["articulos"].Rows[fila]["Precio3"].ToString() + "', Precio4 = '" + Datos.Tables["articulos"].Rows[fila]["Precio4"].ToString() +
					"',Precio5 = '" + Datos.Tables["articulos"].Rows[fila]["Precio5"].ToString() + "', PuntoReorden = '" + Datos.Tables["articulos"].Rows[fila]["PuntoReorden"].ToString() +
					"',PorcentajeAumento = '" + Datos.Tables["articulos"].Rows[fila]["PorcentajeAumento"].ToString() + "', VentasUltimaSemana = '" + Datos.Tables["articulos"].Rows[fila]["VentasUltimaSemana"].ToString() +
					"',Estado = '" + Datos.Tables["articulos"].Rows[fila]["Estado"].ToString() + "', FechaCreacion = '" + Convert.ToDateTime(Datos.Tables["articulos"].Rows[fila]["FechaCreacion"]).ToString("yyyy-MM-dd HH:mm:ss") +
					"',UsuarioCreacion = '" + Datos.Tables["articulos"].Rows[fila]["UsuarioCreacion"].ToString() + "', FechaModificacion = '" + Convert.ToDateTime(Datos.Tables["articulos"].Rows[fila]["FechaModificacion"]).ToString("yyyy-MM-dd HH:mm:ss") +
					"',UsuarioModificacion = '" + Datos.Tables["articulos"].Rows[fila]["UsuarioModificacion"].ToString() + "', AgregarSeries = '" + Datos.Tables["articulos"].Rows[fila]["AgregarSeries"].ToString() +
					"',ClaveProdServ = '" + Datos.Tables["articulos"].Rows[fila]["ClaveProdServ"].ToString() + "', ClaveProdServDescripcion = '" + Datos.Tables["articulos"].Rows[fila]["ClaveProdServDescripcion"].ToString() +
					"',UnidadMedidaPiezaDescripcion = '" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaPiezaDescripcion"].ToString() + "',  " +
					"UnidadMedidaCajaDescripcion = '" + Datos.Tables["articulos"].Rows[fila]["UnidadMedidaCajaDescripcion"].ToString() +
					"',Porcentaje1 = '" + Datos.Tables["articulos"].Rows[fila]["Porcentaje1"].ToString() + "', Porcentaje2 = '" + Datos.Tables["articulos"].Rows[fila]["Porcentaje2"].ToString() +
					"',Porcentaje3 = '" + Datos.Tables["articulos"].Rows[fila]["Porcentaje3"].ToString() + "', Porcentaje4 = '" + Datos.Tables["articulos"].Rows[fila]["Porcentaje4"].ToString() +
					"',Porcentaje5 = '" + Datos.Tables["articulos"].Rows[fila]["Porcentaje5"].ToString() + "', " +
					"FechaModificacionExistencias = '" + Convert.ToDateTime(Datos.Tables["articulos"].Rows[fila]["FechaModificacionExistencias"]).ToString("yyyy-MM-dd HH:mm:ss") + "', " +
					"CodigoBarrasCaja = '" + Datos.Tables["articulos"].Rows[fila]["CodigoBarrasCaja"].ToString() + "' " +
					"WHERE Codigo='" + Codigo + "'";
				cad.RegistroModificado(actualizar);

				// Same cleanup as in the insert: a non-empty CodigoModificacion removes the row
				// stored under the older code after the update.
				if (Datos.Tables["articulos"].Rows[fila]["CodigoModificacion"].ToString() != "") cad.RegistroModificado("DELETE FROM [Tabla]" + Tabla + " WHERE codigo ='" + Datos.Tables[0].Rows[fila]["CodigoModificacion"].ToString() + "'");
			}
			else if (Tabla.Contains("ArticulosImpuestos"))
			{
				// The WHERE clause uses CodigoArticulo, so every tax row of that article receives
				// this row's Id, CodigoArticulo and CodigoImpuesto. The DataSet table is looked up
				// by the same join-text name as in InsertarDatos.
				string actualizar = "UPDATE [Tabla]ArticulosImpuestos SET Id = '" + Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["Id"].ToString() +
					"',CodigoArticulo = '" + Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["CodigoArticulo"].ToString() +
					"',CodigoImpuesto = '" + Datos.Tables["ArticulosImpuestos  INNER JOIN [Tabla]Articulos ON [Tabla]ArticulosImpuestos.CodigoArticulo = [Tabla]Articulos.Codigo"].Rows[fila]["CodigoImpuesto"].ToString() + "' WHERE CodigoArticulo='" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "Clientes")
			{
				// Matched by Codigo. As in the insert, dates are written with their ToString text.
				string actualizar = "UPDATE [Tabla]Clientes SET Codigo = '" + Datos.Tables["Clientes"].Rows[fila]["Codigo"].ToString() + "', CodigoAleatorio = '" + Datos.Tables["Clientes"].Rows[fila]["CodigoAleatorio"].ToString() +
					"',NombreEmpresa = '" + Datos.Tables["Clientes"].Rows[fila]["NombreEmpresa"].ToString() + "', Telefono = '" + Datos.Tables["Clientes"].Rows[fila]["Telefono"].ToString() +
					"',Celular ='" + Datos.Tables["Clientes"].Rows[fila]["Celular"].ToString() + "', Correo = '" + Datos.Tables["Clientes"].Rows[fila]["Correo"].ToString() +
					"',PrecioPreferente = '" + Datos.Tables["Clientes"].Rows[fila]["PrecioPreferente"].ToString() + "', ListaPreferente = '" + Datos.Tables["Clientes"].Rows[fila]["ListaPreferente"].ToString() +
					"',MetodoDePago = '" + Datos.Tables["Clientes"].Rows[fila]["MetodoDePago"].ToString() + "', DiasCredito = '" + Datos.Tables["Clientes"].Rows[fila]["DiasCredito"].ToString() +
					"',LimiteCredito ='" + Datos.Tables["Clientes"].Rows[fila]["LimiteCredito"].ToString() + "', NotificarActividad = '" + Datos.Tables["Clientes"].Rows[fila]["NotificarActividad"].ToString() +
					"',NotificarFinanzas = '" + Datos.Tables["Clientes"].Rows[fila]["NotificarFinanzas"].ToString() + "', Adicional1 = '" + Datos.Tables["Clientes"].Rows[fila]["Adicional1"].ToString() +
					"',Adicional2 = '" + Datos.Tables["Clientes"].Rows[fila]["Adicional2"].ToString() + "', Adicional3 = '" + Datos.Tables["Clientes"].Rows[fila]["Adicional3"].ToString() +
					"',Adicional4 = '" + Datos.Tables["Clientes"].Rows[fila]["Adicional4"].ToString() + "', Adicional5 = '" + Datos.Tables["Clientes"].Rows[fila]["Adicional5"].ToString() +
					"',Estado = '" + Datos.Tables["Clientes"].Rows[fila]["Estado"].ToString() + "', FechaCreacion = '" + Datos.Tables["Clientes"].Rows[fila]["FechaCreacion"].ToString() +
					"',UsuarioCreacion = '" + Datos.Tables["Clientes"].Rows[fila]["UsuarioCreacion"].ToString() + "', FechaModificacion = '" + Datos.Tables["Clientes"].Rows[fila]["FechaModificacion"].ToString() +
					"',UsuarioModificacion = '" + Datos.Tables["Clientes"].Rows[fila]["UsuarioModificacion"].ToString() + "' WHERE Codigo ='" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}

			else if (Tabla == "ClientesDireccion")
			{
				// Matched by Id, the key chosen for ClientesDireccion in SincronizarTablas.
				string actualizar = "UPDATE [Tabla]ClientesDireccion SET " +
					"Id = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Id"].ToString() + "', Sucursal = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Sucursal"].ToString() +
					"',CodigoCliente = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoCliente"].ToString() + "', Rfc = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Rfc"].ToString() +
					"',RazonSocial = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["RazonSocial"].ToString() + "', Calle = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Calle"].ToString() +
					"',NoExterior = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["NoExterior"].ToString() + "', NoInterior = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["NoInterior"].ToString() +
					"',Colonia = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Colonia"].ToString() + "', Localidad = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Localidad"].ToString() +
					"',Referencia = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Referencia"].ToString() + "', Municipio = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Municipio"].ToString() +
					"',EntidadFederativa = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["EntidadFederativa"].ToString() + "', Pais = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Pais"].ToString() +
					"',CodigoPostal = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoPostal"].ToString() + "', Telefono = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Telefono"].ToString() +
					"', Celular = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Celular"].ToString() + "', Correo = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Correo"].ToString() +
					"',CodigoVendedor = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoVendedor"].ToString() + "', CodigoRuta = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoRuta"].ToString() +
					"',DiaVisita = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["DiaVisita"].ToString() + "', FormaPago = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["FormaPago"].ToString() +
					"',NumCtaPago = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["NumCtaPago"].ToString() + "', CodigoMoneda = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoMoneda"].ToString() +
					"',CuentaContable = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CuentaContable"].ToString() + "', " +
					"Estado = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["Estado"].ToString() + "',FechaCreacion = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["FechaCreacion"].ToString() +
					"', UsuarioCreacion= '" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsuarioCreacion"].ToString() + "',FechaModificacion= '" + Datos.Tables["ClientesDireccion"].Rows[fila]["FechaModificacion"].ToString() +
					"', UsuarioModificacion = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsuarioModificacion"].ToString() + "'" +
					",NumRegIdTrib = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["NumRegIdTrib"].ToString() + "', UsoCFDI = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["UsoCFDI"].ToString() + "'" +
					",CodigoBanco = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["CodigoBanco"].ToString() + "', MostrarCostos = '" + Datos.Tables["ClientesDireccion"].Rows[fila]["MostrarCostos"].ToString() +
					"'WHERE Id = '" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "Impuestos")
			{
				// Matched by Codigo. The statement can change Codigo itself, because the new value
				// comes from the row and the match uses the Codigo argument.
				string actualizar = "UPDATE [Tabla]Impuestos SET Codigo = '" + Datos.Tables["Impuestos"].Rows[fila]["Codigo"].ToString() +
					"', NombreImpuesto = '" + Datos.Tables["Impuestos"].Rows[fila]["NombreImpuesto"].ToString() + "',TipoImpuesto = '" + Datos.Tables["Impuestos"].Rows[fila]["TipoImpuesto"].ToString() +
					"', Monto = '" + Datos.Tables["Impuestos"].Rows[fila]["Monto"].ToString() + "',TipoAplicacion = '" + Datos.Tables["Impuestos"].Rows[fila]["TipoAplicacion"].ToString() +
					"', OrdenCalculo = '" + Datos.Tables["Impuestos"].Rows[fila]["OrdenCalculo"].ToString() + "',Acumulable = '" + Datos.Tables["Impuestos"].Rows[fila]["Acumulable"].ToString() +
					"', Estado = '" + Datos.Tables["Impuestos"].Rows[fila]["Estado"].ToString() + "',FechaCreacion = '" + Datos.Tables["Impuestos"].Rows[fila]["FechaCreacion"].ToString() +
					"', UsuarioCreacion = '" + Datos.Tables["Impuestos"].Rows[fila]["UsuarioCreacion"].ToString() + "',FechaModificacion = '" + Datos.Tables["Impuestos"].Rows[fila]["FechaModificacion"].ToString() +
					"', UsuarioModificacion = '" + Datos.Tables["Impuestos"].Rows[fila]["UsuarioModificacion"].ToString() + "',CodigoSAT = '" + Datos.Tables["Impuestos"].Rows[fila]["CodigoSAT"].ToString() +
					"' WHERE Codigo = '" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "Moneda")
			{
				// Matched by Codigo. Every currency column, including both exchange-rate columns,
				// is written as quoted text.
				string actualizar = "UPDATE [Tabla]Moneda SET Codigo = '" + Datos.Tables["Moneda"].Rows[fila]["Codigo"].ToString() + "', TipoCambio = '" + Datos.Tables["Moneda"].Rows[fila]["TipoCambio"].ToString() +
					"',Icono = '" + Datos.Tables["Moneda"].Rows[fila]["Icono"].ToString() + "', Estado = '" + Datos.Tables["Moneda"].Rows[fila]["Estado"].ToString() +
					"',FechaCreacion = '" + Datos.Tables["Moneda"].Rows[fila]["FechaCreacion"].ToString() + "', UsuarioCreacion = '" + Datos.Tables["Moneda"].Rows[fila]["UsuarioCreacion"].ToString() +
					"',FechaModificacion = '" + Datos.Tables["Moneda"].Rows[fila]["FechaModificacion"].ToString() + "', UsuarioModificacion = '" + Datos.Tables["Moneda"].Rows[fila]["UsuarioModificacion"].ToString() +
					"',MonedaTipoCambio = '" + Datos.Tables["Moneda"].Rows[fila]["MonedaTipoCambio"].ToString() + "' WHERE Codigo ='" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "ConfiguracionesValidacion")
			{
				// Matched by Id.
				string actualizar = "UPDATE [Tabla]ConfiguracionesValidacion SET Id = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Id"].ToString() +
					"', Documento = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Documento"].ToString() + "',Validacion = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Validacion"].ToString() +
					"', ValidacionRequerida = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["ValidacionRequerida"].ToString() + "',AfectaInventario = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["AfectaInventario"].ToString() +
					"', Orden = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Orden"].ToString() + "',Predeterminado = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Predeterminado"].ToString() +
					"', Estado = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["Estado"].ToString() + "',FechaCreacion = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["FechaCreacion"].ToString() +
					"', UsuarioCreacion = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["UsuarioCreacion"].ToString() + "',FechaModificacion = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["FechaModificacion"].ToString() +
					"', UsuarioModificacion = '" + Datos.Tables["ConfiguracionesValidacion"].Rows[fila]["UsuarioModificacion"].ToString() + "' WHERE Id= '" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "FormatosImpresion")
			{
				// Matched by Id, with the same TamañoLetra column spelling as in the insert.
				string actualizar = "UPDATE [Tabla]FormatosImpresion SET Id = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Id"].ToString() +
					"', NombreFormato = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["NombreFormato"].ToString() + "',Sector = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Sector"].ToString() +
					"', TipoCampo = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["TipoCampo"].ToString() + "',Activo = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Activo"].ToString() +
					"', Campos = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Campos"].ToString() + "',Alineacion = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Alineacion"].ToString() +
					"', LimiteCaracteres = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["LimiteCaracteres"].ToString() + "',TamañoLetra = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["TamañoLetra"].ToString() +
					"', Remarcado = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Remarcado"].ToString() + "',Columna = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Columna"].ToString() +
					"', Fila = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Fila"].ToString() + "',Ancho = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Ancho"].ToString() +
					"', Alto = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Alto"].ToString() + "',Comentarios = '" + Datos.Tables["FormatosImpresion"].Rows[fila]["Comentarios"].ToString() +
					"' WHERE Id ='" + Codigo + "'";
				cad.RegistroModificado(actualizar);
			}
			else if (Tabla == "ClientesHuellas")
			{
				// Id, Mascara and the WHERE value are written without quotes, so Codigo must be
				// numeric text here.
				string actualizar = "UPDATE [Tabla]ClientesHuellas SET Id = " + Datos.Tables["ClientesHuellas"].Rows[fila]["Id"].ToString() +
					", CodigoCliente = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["CodigoCliente"].ToString() + "',SucursalCliente = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["SucursalCliente"].ToString() +
					"', Mascara = " + Datos.Tables["ClientesHuellas"].Rows[fila]["Mascara"].ToString() + ", Huella = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["Huella"].ToString() +
					"', Estado = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["Estado"].ToString() + "', Usuariocreacion = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["UsuarioCreacion"].ToString() +
					"', FechaCreacion = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["FechaCreacion"].ToString() + "', UsuarioModificacion = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["UsuarioModificacion"].ToString() +
					"', FechaModificacion = '" + Datos.Tables["ClientesHuellas"].Rows[fila]["FechaModificacion"].ToString() + "' WHERE Id = " + Codigo + ";";
				cad.RegistroModificado(actualizar);
			}
		}

		/// <summary>
		/// Brings the local table's columns up to the downloaded table's columns. It acts only when
		/// the two column counts differ. In that case each downloaded column is probed with a
		/// SELECT, and a column whose probe returns null is added with the definition downloaded
		/// from the service and then filled with a default. A failure on one column is swallowed
		/// and the loop moves to the next. Tables whose counts match but whose names differ are
		/// left untouched.
		/// </summary>
		public void VerificarColumnaBD(DataTable Datos, string Tabla)
		{
			clsAccesoDatos cad = new clsAccesoDatos();
			DataTable Verificacion = new DataTable();
			DataTable CantidaCampos = new DataTable();
			string busqueda = "";
			string DescargarStringBase64 = "";
			string insertar = "";
			string columna = "";
			string Error = "";

			// Every table except "usuarios" gets the "[Tabla]" prefix. For example, "Clientes"
			// becomes "[Tabla]Clientes" and "usuarios" stays "usuarios", which matches the
			// unprefixed users delete in SincronizarTablas.
			string NombreTabla = Tabla != "usuarios" ? "[Tabla]" + Tabla : Tabla;
			// Reads at most one row, because only the column set matters here. If this returns
			// null, reading Columns below throws, and the exception leaves this method.
			CantidaCampos = cad.RegistroConsultado(out Error, "SELECT TOP 1 * FROM " + NombreTabla);

			// A count mismatch is the only trigger, so a local table with more columns than the
			// download is also probed. Every probe then succeeds and nothing is changed.
			if (CantidaCampos.Columns.Count != Datos.Columns.Count)
			{
				for (int i = 0; i < Datos.Columns.Count; i++)
				{
					// The empty catch keeps one failing column, whether from a bad download, bad
					// Base64 or a rejected ALTER, from stopping the checks of later columns.
					try
					{
						busqueda = Datos.Columns[i].ColumnName;
						// A null result is taken to mean the column doesn't exist locally.
						Verificacion = cad.RegistroConsultado(out Error, "SELECT TOP 1 " + busqueda + " FROM " + NombreTabla);
						if (Verificacion == null)
						{
							// The table argument is the company code joined to the table name. For
							// example, code C1 and table Clientes send "C1Clientes", and the
							// column name goes in the last argument.
							DescargarStringBase64 = cad.wsDescargaXml(out Error, "DescargaEsquemaCampo", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, App.SessionCodigo + Tabla, "", busqueda);
							byte[] BytesConvertidos = Convert.FromBase64String(DescargarStringBase64);
							Encoding encoding = Encoding.GetEncoding("utf-8");
							// The decoded text is used directly as the column definition, name and
							// type, in the ALTER TABLE below.
							columna = encoding.GetString(BytesConvertidos);
							insertar = "ALTER TABLE " + NombreTabla + " ADD " + columna;
							cad.RegistroModificado(insertar);
							// Existing rows get a default matching the type text: 0 for INTEGER,
							// DECIMAL or MONEY, '' for NVARCHAR, and 1900-01-01 00:00:00 for
							// DATETIME. The checks run in that order, so "DECIMAL(18,2)" gets 0
							// and "NVARCHAR(50)" gets ''. A type matching none of them is left
							// without a default.
							if (columna.Contains("INTEGER") || columna.Contains("DECIMAL") || columna.Contains("MONEY")) cad.RegistroModificado("UPDATE " + NombreTabla + " SET " + busqueda + "=0");
							else if (columna.Contains("NVARCHAR")) cad.RegistroModificado("UPDATE " + NombreTabla + " SET " + busqueda + "=''");
							else if (columna.Contains("DATETIME")) cad.RegistroModificado("UPDATE " + NombreTabla + " SET " + busqueda + "='1900-01-01 00:00:00'");
						}
					}
					catch
					{

					}
				}
			}
		}

		/// <summary>
		/// NLog logger named after this class and shared by all instances. SincronizarTablas writes
		/// its failures here.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger();
	}
}
