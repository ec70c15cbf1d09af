/*
 * Builds and runs SQL statements against the configuraciones and configuracionesvalidacion tables
 * through clsAccesoDatos, alongside a plain settings model. Each clsConfiguraciones method writes
 * its statement text into the shared Instruccion field before running it. That means ConsultaSQL
 * reports whatever statement the most recent call on the same instance built. Listar, Seleccionar,
 * Modificar, Agregar and Eliminar rethrow failures as a new Exception that carries only the
 * message. GuardarConfiguracionValidacion instead hands the message back to the caller.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Web.UI;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Settings model with one property per option, mostly strings and flags. The Display names
    /// supply user-facing labels, and DataType marks MensajeImportacion for multiline editing.
    /// </summary>
    public class Configuraciones
    {
        public string Campos { get; set; }
        public string Documento { get; set; }
        public string Listado { get; set; }
        public string Ubicacion { get; set; }
        public bool InventarioArticulos { get; set; }
        public bool InventarioSeries { get; set; }
        public string TipoImpresion { get; set; }
        public string FormatoImpresion { get; set; }
        public bool AgregarSeries { get; set; }
        public string DesglosarPrecios { get; set; }
        public string Timbrado { get; set; }
        public string Tecnicos { get; set; }
        public bool DesglosarSeries { get; set; }
        public string TipoCapturaSerie { get; set; }
        public bool PesoEspecifico { get; set; }
        public int DecimalesCantidades { get; set; }
        public int DecimalesDinero { get; set; }

        public string InicioConsecutivo { get; set; }
        public string DigitosConsecutivo { get; set; }
        public string DigitoConcatenacion { get; set; }
        public string Folio { get; set; }
        public string FolioGrupo { get; set; }
        public bool EliminarDocRelacionado { get; set; }
        public bool FolioEnFacturarNotas { get; set; }

        public string Buscar { get; set; }
        public string Mostrar { get; set; }
        public string Filtros { get; set; }
        public string CorteCaja { get; set; }
        public string Paginacion { get; set; }
        public string DireccionPaginacion { get; set; }
        public string Agrupar { get; set; }
        public string Consultar { get; set; }
        public string Eliminar_Cancelar { get; set; }
        public string MensajePermisos { get; set; }
        public string TipoListado { get; set; }
        public string TipoEmision { get; set; }

        [DataType(DataType.MultilineText)]
        public string MensajeImportacion { get; set; }
        public string Accion { get; set; }
        public bool EliminarAnteriores { get; set; }
        public bool FacturarVentasMostrador { get; set; }
        public bool Timbrar { get; set; }
        [Display(Name = "Enviar por correo")]
        public bool EnviarPorCorreo { get; set; }

        [Display(Name = "Descargar PDF")]
        public bool DescargarPDFS { get; set; }
        [Display(Name = "Desglosar precios")]
        public bool DesglosarPreciosImportacion { get; set; }

        [Display(Name = "Habilitar Modulo de importación de Facturas")]
        public bool ModuloImportarFacturas { get; set; }

        [Display(Name = "Restringir el cambio de validación a Cobranza hasta que se entreguen los productos")]
        public bool RestriccionCobranza { get; set; }

    }
    public class clsConfiguraciones : System.Web.UI.Page
    {
        /// <summary>
        /// Listar and GuardarConfiguracionValidacion use this shared instance, while the other
        /// methods create their own local clsAccesoDatos.
        /// </summary>
        clsAccesoDatos Consultar = new clsAccesoDatos();
        /// <summary>
        /// Holds the last statement built by any method, and ConsultaSQL reads it back.
        /// </summary>
        string Instruccion;

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal; "O'Brien" becomes
        /// "O''Brien", and null becomes an empty literal.
        /// </summary>
        private static string Escapar(string Valor)
        {
            return (Valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Condicion and Orden are appended verbatim, so callers pass ready SQL fragments; an empty
        /// Condicion returns every row.
        /// </summary>
        public DataTable Listar(string Condicion, string Orden = "", int Limite = 0, string CodigoEmpresa = "")
        {
            string Error = "";
            Instruccion = "SELECT * FROM [Tabla]configuraciones";
            if (Condicion != "")
            {
                Instruccion = Instruccion + " WHERE " + Condicion;
            }

            // With no Orden given, rows come newest Id first.
            if (Orden != "")
                Instruccion = Instruccion + " ORDER BY " + Orden + " ";
            else
                Instruccion = Instruccion + " ORDER BY Id DESC ";

            // TOP is inserted by textual replacement after the statement is built; Limite 5 yields
            // "SELECT TOP 5  * FROM ...". Zero or a negative value leaves the row count unlimited.
            if (Limite > 0)
            {
                Instruccion = Instruccion.Replace("SELECT", "SELECT TOP " + Limite + " ");
            }
            try
            {
                return Consultar.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the first row matching Id; when nothing matches, Rows[0] throws and the caller
        /// receives that as a plain Exception.
        /// </summary>
        public DataRow Seleccionar(string Id, string CodigoEmpresa = "")
        {
            string Error = "";
            clsAccesoDatos Consultar = new clsAccesoDatos();
            Instruccion = "SELECT * FROM [Tabla]Configuraciones WHERE Id = '" + Escapar(Id) + "'";
            try
            {
                return Consultar.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Valor must be non-null because Replace is called on it directly; Dato, Descripcion and
        /// Id go through Escapar, which accepts null.
        /// </summary>
        public void Modificar(string Id, string Valor, string Dato, string Descripcion)
        {
            clsAccesoDatos Consultar = new clsAccesoDatos();
            Instruccion = "UPDATE [Tabla]Configuraciones SET Valor= '" + Valor.Replace("'", "''") + "', Dato= '" + Escapar(Dato) + "', Descripcion= '" + Escapar(Descripcion) + "' WHERE Id ='" + Escapar(Id) + "'";
            try
            {
                Consultar.RegistroModificado(Instruccion, "configuraciones", "");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
            }
        }


        /// <summary>
        /// CamposExtra and ValoresExtra are concatenated verbatim into the column and value lists.
        /// Each should start with a comma and they must match in count, e.g. ", Orden" with ",
        /// '3'".
        /// </summary>
        public void Agregar(string Valor, string Dato, string Descripcion, string CamposExtra = "", string ValoresExtra = "")
        {
            clsAccesoDatos Consultar = new clsAccesoDatos();
            // Valor must be non-null here too, since it is escaped with a direct Replace rather
            // than Escapar.
            Instruccion = "INSERT INTO [Tabla]Configuraciones (Valor, Dato, Descripcion" + CamposExtra + ") VALUES ('" + Valor.Replace("'", "''") + "','" + Escapar(Dato) + "','" + Escapar(Descripcion) + "'" + ValoresExtra + ")";
            try
            {
                Consultar.RegistroModificado(Instruccion, "configuraciones", "");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Deletes the row with the given Id; an Id that matches nothing is passed to
        /// RegistroModificado like any other.
        /// </summary>
        public void Eliminar(string Id)
        {
            clsAccesoDatos Consultar = new clsAccesoDatos();
            Instruccion = "DELETE FROM [Tabla]Configuraciones WHERE Id = '" + Escapar(Id) + "'";
            try
            {
                Consultar.RegistroModificado(Instruccion, "configuraciones", "");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the last built statement with every single quote stripped, so it is only
        /// meaningful after another method has run on this instance. The result is not the exact
        /// text that was executed.
        /// </summary>
        public string ConsultaSQL()
        {
            return Instruccion.Replace("'","");
        }

        /// <summary>
        /// Saves a validation rule, inserting when Id is null or empty and updating the row with
        /// that Id otherwise. The return value and the out Error both carry the same message, which
        /// is empty on success.
        /// </summary>
        public string GuardarConfiguracionValidacion(out string Error,string Id,string Documento,string Validacion,string ValidacionRequerida,string AfectaInventario,string Orden)
        {
            Error = "";

            if (Id == "" || Id == null)
                Instruccion = "INSERT INTO [Tabla]configuracionesvalidacion (Documento,Validacion,ValidacionRequerida,AfectaInventario,Orden) " +
                    " VALUES ('" + Escapar(Documento) + "','" + Escapar(Validacion) + "','" + Escapar(ValidacionRequerida) + "','" + Escapar(AfectaInventario) + "','" + Escapar(Orden) + "')";
            else
                Instruccion = "UPDATE [Tabla]configuracionesvalidacion SET " +
                    " Documento='" + Escapar(Documento) + "',Validacion='" + Escapar(Validacion) + "',ValidacionRequerida='" + Escapar(ValidacionRequerida) + "',AfectaInventario='" + Escapar(AfectaInventario) + "',Orden='" + Escapar(Orden) + "'" +
                    " WHERE Id = '" + Escapar(Id) + "'";

            // Unlike the other methods, failures are caught here and reported through Error
            // instead of being rethrown.
            try
            {
                Consultar.RegistroModificado(Instruccion, "configuracionesvalidacion", "");
            }
            catch (System.Exception ex)
            {
                Error = ex.Message;
            }

            return Error;
        }

    }
}
