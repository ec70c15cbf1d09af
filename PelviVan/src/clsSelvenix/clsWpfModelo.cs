using DrasaLor.clsSelvenix;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Modelo de las pantallas WPF sobre la base de datos local: empresas y sesion, carga inicial,
    /// listados de la venta, totales del documento, impresion, cajon, permisos y huellas en Base64.
    /// </summary>
    partial class clsWpfModelo
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        // Carpeta de los PDF de los ultimos documentos generados, uno por tipo de documento.
        private const string CarpetaPDF = "C:\\Selvenix\\PelviVan\\pdf";

        //Empresas (con su sucursal y nombre comercial) a las que tiene acceso el usuario; CodigoEmpresa limita a una sola
        public DataTable EmpresasDisponibles(out string Error, string Usuario, string CodigoEmpresa)
        {
            DataTable Empresas = EmpresasUsuario(out Error, Usuario, CodigoEmpresa);
            if (Empresas == null) return null;

            DataTable Tabla = new DataTable();
            Tabla.Columns.Add("Codigo");
            Tabla.Columns.Add("Sucursal");
            Tabla.Columns.Add("NombreComercial");
            foreach (DataRow Empresa in Empresas.Rows)
                Tabla.Rows.Add(Empresa["Codigo"], Empresas.Columns.Contains("Sucursal") ? Empresa["Sucursal"] : "", Empresa["NombreComercial"]);
            return Tabla;
        }

        //Registros de las empresas del usuario en la base general; CodigoEmpresa limita a una sola
        private static DataTable EmpresasUsuario(out string Error, string Usuario, string CodigoEmpresa)
        {
            clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
            SqlCommand Cmd = new SqlCommand("SELECT e.* FROM empresas e INNER JOIN usuarios u ON e.Codigo = u.CodigoEmpresa WHERE u.Usuario = @Usuario" +
                (CodigoEmpresa != "" ? " AND e.Codigo = @Codigo" : "") + " ORDER BY e.Codigo");
            Cmd.Parameters.AddWithValue("@Usuario", Usuario ?? "");
            Cmd.Parameters.AddWithValue("@Codigo", CodigoEmpresa ?? "");
            return AccesoGeneral.RegistroConsultado(out Error, Cmd);
        }

        //Valores de la sesion de la empresa elegida; Codigo es el prefijo de sus tablas (E0001)
        public void ValoresSesionEmpresa(string Codigo, string Sucursal, string NombreComercial)
        {
            App.SessionCodigo = Codigo;
            App.SessionCodigoEmpresa = Codigo.Length > 0 && Codigo[0] == App.SessionEmpresaPrefix ? Codigo.Substring(1) : Codigo;
            App.SessionSucursal = Sucursal;
            App.SessionNombreComercial = NombreComercial;
        }

        //Base de datos de la empresa elegida; si aun no existe en el equipo la crea con sus tablas y el registro de la empresa, y pide su carga inicial (LlenarBDEmpresa)
        public void EmpresaSeleccionada(out string Error, string Codigo, string Usuario, string Contrasena)
        {
            DataTable Tabla = EmpresasUsuario(out Error, Usuario, Codigo);
            if (Error != "") return;
            if (Tabla.Rows.Count == 0)
            {
                Error = "El usuario " + Usuario + " no tiene acceso a la empresa " + Codigo;
                return;
            }

            // La carpeta es la que usa clsAccesoDatos.ConexionBD para abrir la base de la empresa.
            App.SessionAplicacion = "WPF";
            App.SessionNombreBD = Tabla.Rows[0]["NombreBD"].ToString();
            App.SessionDireccionBD = "C:\\Selvenix\\Selvenix GARROBEX";
            string RutaBD = App.SessionDireccionBD + "\\" + App.SessionNombreBD + ".mdf";
            if (File.Exists(RutaBD)) return;

            clsAccesoDatos Acceso = new clsAccesoDatos();
            try
            {
                Acceso.VerificarDB(Acceso.NombreBD);
            }
            catch (Exception ex)
            {
                Error = "No se pudo crear la base de datos " + Acceso.NombreBD + ": " + ex.Message;
                return;
            }
            clsCrearEmpresa Empresa = new clsCrearEmpresa();
            Empresa.CrearEmpresa(out Error, Codigo, Usuario, "0");
            if (Error != "") return;
            App.SessionValor01Dialogo = "LlenarBDEmpresa";

            // Las impresiones (clsImprimir.DatosReporte) leen el registro de la empresa de su propia base.
            Tabla.TableName = "empresas";
            DataSet Datos = new DataSet();
            Datos.Tables.Add(Tabla);
            LlenarBDLocal(out Error, Datos, RutaBD, Codigo);
        }

        //Carga inicial: descarga del servidor los datos de la empresa a la base que creo EmpresaSeleccionada
        public void DatosInicialesEmpresa(out string Error, string CodigoEmpresa, string Usuario, string Contrasena)
        {
            clsSincronizar Sincronizar = new clsSincronizar();
            Sincronizar.SincronizarDatos(out Error);
        }

        //Escribe las tablas descargadas en la base de datos local (archivo .mdf de RutaBD)
        public void LlenarBDLocal(out string Error, DataSet Datos, string RutaBD, string CodigoEmpresa)
        {
            Error = "";
            using (SqlConnection Con = new SqlConnection("Server = (LocalDB)\\Selvenix; Integrated Security = true; AttachDbFileName = " + RutaBD))
            {
                try
                {
                    Con.Open();
                }
                catch (Exception ex)
                {
                    Error = "No se pudo abrir " + RutaBD + ": " + ex.Message;
                    return;
                }

                foreach (DataTable Tabla in Datos.Tables)
                {
                    // El nombre puede traer la union con que se descargo; las tablas compartidas no llevan prefijo.
                    string Nombre = Tabla.TableName.Split(' ')[0];
                    if (Nombre != "usuarios" && Nombre != "empresas") Nombre = CodigoEmpresa + Nombre;
                    try
                    {
                        DataTable Destino = new DataTable();
                        new SqlDataAdapter("SELECT TOP 0 * FROM " + Nombre, Con).Fill(Destino);
                        using (SqlBulkCopy Copia = new SqlBulkCopy(Con, SqlBulkCopyOptions.KeepIdentity, null))
                        {
                            Copia.DestinationTableName = Nombre;
                            foreach (DataColumn Columna in Tabla.Columns)
                                if (Destino.Columns.Contains(Columna.ColumnName))
                                    Copia.ColumnMappings.Add(Columna.ColumnName, Destino.Columns[Columna.ColumnName].ColumnName);
                            Copia.WriteToServer(Tabla);
                        }
                    }
                    catch (Exception ex)
                    {
                        Error += Nombre + ": " + ex.Message + " ";
                    }
                }
            }
        }

        //Listados de la venta: "ruta" (Codigo, Nombre) y "autocompletarclientes" (Codigo, Sucursal, NombreEmpresa, Estado)
        public void Listados(out string Error, out DataTable Resultado, string NombreListado, string Buscar, int Limite)
        {
            string Limitar = Limite > 0 ? "TOP (@Limite) " : "";
            string Instruccion;
            if (NombreListado == "ruta")
                Instruccion = "SELECT " + Limitar + "Codigo, Nombre FROM [Tabla]rutas WHERE Codigo LIKE @Buscar OR Nombre LIKE @Buscar ORDER BY Codigo";
            else if (NombreListado == "autocompletarclientes")
                Instruccion = "SELECT " + Limitar + "C.Codigo, D.Sucursal, C.NombreEmpresa, C.Estado FROM [Tabla]clientes C LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo " +
                    "WHERE C.Codigo NOT LIKE '%x_x%' AND (C.Codigo LIKE @Buscar OR C.NombreEmpresa LIKE @Buscar OR D.RazonSocial LIKE @Buscar) ORDER BY C.NombreEmpresa";
            else
            {
                Error = "Listado no reconocido: " + NombreListado;
                Resultado = new DataTable();
                return;
            }
            Resultado = clsConsultasParametros.Consultar(out Error, Instruccion, new SqlParameter("@Buscar", "%" + Buscar + "%"), new SqlParameter("@Limite", Limite));
        }

        //Clasificaciones de los articulos activos, una ficha de botones por cada una
        public void ListarClasificaciones(out string Error, out string[] Clasificaciones)
        {
            DataTable Tabla = clsConsultasParametros.Consultar(out Error, "SELECT DISTINCT Clasificacion FROM [Tabla]articulos WHERE Estado = 'Activo' AND Clasificacion <> '' ORDER BY Clasificacion");
            Clasificaciones = Tabla.Rows.Cast<DataRow>().Select(r => r["Clasificacion"].ToString()).ToArray();
        }

        //Codigos y descripciones de los articulos activos de una clasificacion
        public void ListarCodigosArticulos(out string Error, out string[] Codigos, out string[] Descripciones, string Clasificacion)
        {
            DataTable Tabla = clsConsultasParametros.Consultar(out Error, "SELECT Codigo, Descripcion FROM [Tabla]articulos WHERE Clasificacion = @Clasificacion AND Estado = 'Activo' AND Codigo NOT LIKE '%x_x%' ORDER BY Descripcion",
                new SqlParameter("@Clasificacion", Clasificacion ?? ""));
            Codigos = Tabla.Rows.Cast<DataRow>().Select(r => r["Codigo"].ToString()).ToArray();
            Descripciones = Tabla.Rows.Cast<DataRow>().Select(r => r["Descripcion"].ToString()).ToArray();
        }

        //Desglose de la venta con sus primeros NumCampos campos
        public void ListarDesgloseDocumento(out string Error, out DataTable Desglose, string NumCampos, string Folio)
        {
            Desglose = clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]desgloseventa WHERE FolioDocumento = @Folio AND Estado <> 'Eliminado' ORDER BY NumeroArticulo",
                new SqlParameter("@Folio", Folio ?? ""));
            int Campos = Convert.ToInt32(NumCampos);
            while (Desglose.Columns.Count > Campos)
                Desglose.Columns.RemoveAt(Desglose.Columns.Count - 1);
        }

        //Registro del documento (Total, Importe, DescuentoIndividual, FolioAleatorio...)
        public DataTable obtenerDocumento(string Documento, string Folio)
        {
            string Error;
            return clsConsultasParametros.Consultar(out Error, "SELECT * FROM [Tabla]documento" + Documento + " WHERE Folio = @Folio", new SqlParameter("@Folio", Folio ?? ""));
        }

        //Suma de las cantidades del desglose del documento, como texto
        public string obtenerCantidadArticuloPorDocumento(string Documento, string Folio)
        {
            string Error;
            string Cantidad = clsConsultasParametros.Dato(out Error, "SELECT ISNULL(SUM(Cantidad), 0) FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento = @Folio AND Estado <> 'Eliminado'",
                new SqlParameter("@Folio", Folio ?? ""));
            return Cantidad == "" ? "0" : string.Format("{0:0.###}", Convert.ToDecimal(Cantidad));
        }

        //Valida el permiso del usuario en sesion, u otro si se da (ValorPermitido vacio: cualquier valor menos ValorNoPermitido)
        public bool tienePermiso(string NombrePermiso, string ValorPermitido, string ValorNoPermitido, string Usuario = null)
        {
            clsAutorizacion Autorizacion = new clsAutorizacion();
            string Valor = Autorizacion.ValidaPermiso(Usuario ?? App.SessionCurrentUser, App.SessionCodigo, NombrePermiso, App.SessionCodigo);
            if (ValorPermitido != "") return Valor == ValorPermitido;
            return Valor != ValorNoPermitido;
        }

        //Abre el cajon de dinero de la impresora cuando la configuracion AbrirCajon es "Si"
        public void AbrirCajon(string Abrir, string Impresora)
        {
            if (Abrir != "Si") return;
            try
            {
                clsImpresora.SendStringToPrinter(Impresora, "\x1Bp\x00\x0f\x96");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error abriendo el cajon en la impresora {0}", Impresora);
            }
        }

        //Reimprime el ultimo PDF guardado del documento en la impresora, Copias veces
        public void ImprimirPDF(string Impresora, string Documento, string Copias)
        {
            string Ruta = CarpetaPDF + "\\" + Documento + ".pdf";
            try
            {
                for (int i = 0; i < Convert.ToInt32(Copias); i++)
                {
                    ProcessStartInfo Inicio = new ProcessStartInfo(Ruta)
                    {
                        Verb = "printto",
                        Arguments = "\"" + Impresora + "\"",
                        UseShellExecute = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    Process.Start(Inicio);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error imprimiendo {0} en {1}", Ruta, Impresora);
            }
        }

        //Plantilla de huella a texto Base64
        public string SerializacionB64(byte[] Datos)
        {
            return Convert.ToBase64String(Datos);
        }

        //Texto Base64 a la plantilla de huella
        public byte[] DeserializarByte(string Datos)
        {
            return Convert.FromBase64String(Datos);
        }
    }
}
