/*
 * Looks up articles in the articulos table and turns a chosen article and quantity into a sale
 * line. manualWay goes through seleccionarArticulo, which tries the barcode, then the code, and
 * finally asks the user through a dialog before searching again with the value picked.
 * obtenerCantidad settles the quantity, from the scale or a calculator dialog for articles sold by
 * weight, hands everything to clsDocumentoVenta.guardarDesglose, and may print a weight label. The
 * fields SePesa, CantidadFinal, Error and Instruccion are shared by these methods and carry over
 * between calls on the same instance. Listar builds a permission-checked listing query from
 * configured columns, and ConversionMonedas converts a price between two stored exchange rates.
 */
using PelviVan;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PelviVan.ucPopups;
using MaterialDesignThemes.Wpf;
using PelviVan.controllers;

namespace PelviVan.controllers
{
    class clsArticulo
    {
        /// <summary>
        /// VentaPorPesada flag of the last article read by obtenerCantidad; "1" means the article
        /// is sold by weight. It starts at "0" and is only overwritten when the article row can be
        /// read.
        /// </summary>
        private string SePesa = "0";
        string pesoObtenido = "";
        decimal CantidadFinal;
        /// <summary>
        /// Receives the error output of guardarDesglose, or the message of an exception caught
        /// around it; a label is printed only while it stays empty.
        /// </summary>
        string Error = "";
        /// <summary>
        /// Last SQL text built by Seleccionar or ConversionMonedas, kept on the instance.
        /// </summary>
        string Instruccion = "";
        /// <summary>
        /// Returns the article row found for the code, or an empty table when nothing matches or
        /// the user cancels the picker.
        /// </summary>
        public async Task<DataTable> manualWay(string codigoArticulo, string folioDocumento = "")
        {
            DataTable dt = await seleccionarArticulo(codigoArticulo);
            return dt;
        }

        private async Task<DataTable> seleccionarArticulo(string CodigoArticulo)
        {
            DataTable dtDatosArticulosSeleccionado = new DataTable();
            // First attempt matches the value against CodigoBarras, the default key of
            // Seleccionar, and leaves out codes matching the LIKE pattern x_x, where the
            // underscore matches any single character.
            dtDatosArticulosSeleccionado = Seleccionar(CodigoArticulo, " AND Codigo NOT LIKE '%x_x%'");
            // Seleccionar gives null only when the query threw; that becomes an empty table so
            // callers never receive null.
            if (dtDatosArticulosSeleccionado == null)
                return new DataTable();
            if (dtDatosArticulosSeleccionado.Rows.Count == 0)
            {
                // Second attempt uses the same value against the Codigo column with all fields.
                dtDatosArticulosSeleccionado = Seleccionar(CodigoArticulo, " AND Codigo NOT LIKE '%x_x%'", "*", "Codigo");
                if (dtDatosArticulosSeleccionado == null)
                    return new DataTable();
                if (dtDatosArticulosSeleccionado.Rows.Count == 0)
                {
                    // Neither key matched, so a picker dialog is opened with the typed code and
                    // its result comes back through App session values.
                    ucSeleccionaArticulo seleccionarArticulos = new ucSeleccionaArticulo(CodigoArticulo);
                    await DialogHost.Show(seleccionarArticulos, "DocumentoDialog");
                    
                    // Only the Aceptar button continues; App.SessionValor01Dialogo holds the value
                    // picked and the whole lookup restarts with it, so another miss opens the
                    // dialog again until the user accepts a match or cancels.
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        DataTable dt = await seleccionarArticulo(App.SessionValor01Dialogo);
                        return dt;
                    }
                    else
                    {
                        return new DataTable();
                    }
                }
            }
            return dtDatosArticulosSeleccionado;
        }

        /// <summary>
        /// Returns the list produced by guardarDesglose, or a list holding one message when a
        /// weighed article ends with zero quantity and nothing is saved.
        /// </summary>
        public async Task<List<string>> obtenerCantidad(string Id, string Documento, string Folio, string FolioAleatorio, string NombreValidacion, string FechaDocumento,
        string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio, string ReceptorFacturacion,
        string SucursalFacturacion, string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string Adicional1, string Adicional2, string Adicional3,
        string Adicional4, string Adicional5, string Estado, string FolioServicio, string Vendedor, string Ruta, string TipoDescuento, bool Acumular, bool Preferido,
        string DescripcionComplementaria, decimal Cantidad, bool ActualizarInventario, string PrecioPreferente, bool CheckEtiqueta, string CodigoBarras, string Descripcion,
        DataTable articulo = null, string CodigoArticulo = "", int cantAMultiplicar = 0, bool SeNecesitaCalculadora = false, string descuento = "0", decimal valorUnitario = 0,
        string folioDocumento = "", bool EditandoArticulo = false)
        {
            clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();

            List<string> data = new List<string>();

            //Pesada
            try
            {
                // If articulo is null or has no VentaPorPesada column the exception is swallowed
                // and SePesa keeps the value it already held.
                SePesa = articulo.Rows[0]["VentaPorPesada"].ToString();

            }
            catch
            {}

            // Reset on every call; when EditandoArticulo is set the received Cantidad is kept as
            // is and the scale and calculator are both skipped.
            CantidadFinal = decimal.Zero;

            //Pesada
            if (EditandoArticulo)
                CantidadFinal = Cantidad;
            else if (SePesa == "1")
            {
                //Si no es null nuestro puerto de báscula quiere decir que hay uno disponible y ahora obtenemos el peso.
                if (App.SessionBasculaPort != null)
                {
                    cslBascula b = new cslBascula();
                    pesoObtenido = b.obtenerPeso();

                    try
                    {
                        // A reading that cannot be parsed, such as empty text, becomes 0, which
                        // then opens the calculator below.
                        CantidadFinal = Convert.ToDecimal(pesoObtenido);
                    }
                    catch
                    {
                        CantidadFinal = 0;
                    }
                    Cantidad = CantidadFinal;
                }
                //En caso de no haber peso obtenido abrimos la calculadora
                if (CantidadFinal == 0)
                {
                    // Fallback when no scale port is set or the scale gave 0: the user types the
                    // quantity in the calculator dialog, and txtResultado is read after the dialog
                    // closes.
                    ucCalculadora cal = new ucCalculadora(CodigoArticulo);
                    await DialogHost.Show(cal, "DocumentoDialog");
                    try
                    {
                        CantidadFinal = Convert.ToDecimal(cal.txtResultado.Text);
                    }
                    catch
                    { }
                    // A blank, non-numeric or zero calculator result stops here before anything is
                    // saved; the message is the only entry returned.
                    if (CantidadFinal == 0)
                    {
                        data.Add("No se especifico la cantidad. No se encontró una báscula disponible");
                        return data;
                    }

                    Cantidad = CantidadFinal;
                }
            }

            try
            {
                // The computed Cantidad goes in the quantity slot; FolioAleatorio, CondicionPago
                // and CodigoEquipo are sent as empty strings instead of the received values.
                data = DocumentoVenta.guardarDesglose(out Error, Id, Documento, Folio, "", NombreValidacion, FechaDocumento, "", DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion,
                SucursalFacturacion, Observaciones, CorreoEnvio, "", DescripcionFallo, Adicional1, Adicional2, Adicional3, Adicional4,Adicional5, Estado, FolioServicio, Vendedor, Ruta,TipoDescuento,
                Acumular,Preferido,DescripcionComplementaria,Cantidad,ActualizarInventario,PrecioPreferente,articulo,CodigoArticulo,cantAMultiplicar,SeNecesitaCalculadora,descuento,valorUnitario, Documento, "");

                // A label is printed only for a weighed article, when guardarDesglose reported no
                // error and the caller set CheckEtiqueta.
                if ((Error == "" && SePesa == "1") & CheckEtiqueta)
                {
                    clsImprimirEtiqueta Acceso = new clsImprimirEtiqueta();
                    DrasaLor.clsSelvenix.clsAccesoDatos Funcion = new DrasaLor.clsSelvenix.clsAccesoDatos();
                    // Printer name is read from the NombreImpresora row of the Configuraciones
                    // table.
                    string NombreImpesora = Funcion.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='NombreImpresora'", "");

                    // Readable weight with two decimals in the current culture, e.g. 1.5 becomes
                    // "1.50".
                    string Pesada = string.Format("{0:#0.00}", CantidadFinal);


                    // Compact weight for the label, e.g. 1.5 becomes "0150".
                    string ResultPesada = FormatoPesada(CantidadFinal);
                    Acceso.ImprimirEtiqueta(CodigoArticulo, Descripcion, ResultPesada, Pesada, "1", NombreImpesora);
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
                        
            return data;
        }

        /// <summary>
        /// Pads to at least two integer digits and exactly two decimals, then removes the dot: 1.5
        /// gives "01.50" and then "0150", and 12.3 gives "12.30" and then "1230". Under a culture
        /// whose decimal separator is a comma the Replace finds no dot and the comma stays.
        /// </summary>
        private string FormatoPesada(decimal Pesada)
        {
            string Pesadatxt = string.Format("{0:00.00}", Pesada);
            return Pesadatxt.Replace(".", "");
        }

        // Función para buscar los datos del artículo seleccionado por el usuario
        public DataTable Seleccionar(string Codigo, string Condicion = "", string Campos = "*", string Llave="CodigoBarras", string TablaExtra="", string CodigoEmpresa="")
        {

            // Llamamos al componente de acceso a datos
            DrasaLor.clsSelvenix.clsAccesoDatos Funcion = new DrasaLor.clsSelvenix.clsAccesoDatos();
            string Error = "";

            // Builds SELECT Campos FROM articulos TablaExtra WHERE Llave='Codigo'; quotes inside
            // Codigo are doubled, while Campos, Llave, TablaExtra and Condicion are inserted as
            // given, so Condicion must start with its own AND. E.g. "A1" with the defaults gives
            // WHERE CodigoBarras='A1'.
            Instruccion = "SELECT " + Campos + " FROM [Tabla]articulos " + TablaExtra + " WHERE " + Llave + "='" + Codigo?.Replace("'", "''") + "'";
            if (Condicion != "")
                Instruccion += Condicion;

            try
            {
                return Funcion.RegistroConsultado(out Error, Instruccion);
            }
            catch
            {
                // Any exception becomes null, which seleccionarArticulo treats as nothing found.
                return null;
            }
        }

        /// <summary>
        /// Converts by the ratio of the two stored rates, Precio × TCO / TCD; e.g. 100 with origin
        /// rate 1 and destination rate 20 gives 5. Equal codes return Precio unchanged without
        /// querying.
        /// </summary>
        public decimal ConversionMonedas(decimal Precio, string MonedaOrigen, string MonedaDestino)
        {
            if (MonedaOrigen != MonedaDestino)
            {
                decimal TCO = 1, TCD = 1;
                DrasaLor.clsSelvenix.clsAccesoDatos Funcion = new DrasaLor.clsSelvenix.clsAccesoDatos();
                Instruccion = "SELECT TipoCambio FROM [Tabla]moneda WHERE Codigo LIKE '" + MonedaOrigen?.Replace("'", "''") + "'";
                // The query result goes through Convert.ToDecimal, which throws on non-numeric
                // text.
                TCO = Convert.ToDecimal(Funcion.DatoTablas(Instruccion));
                Instruccion = "SELECT TipoCambio FROM [Tabla]moneda WHERE Codigo LIKE '" + MonedaDestino?.Replace("'", "''") + "'";
                TCD = Convert.ToDecimal(Funcion.DatoTablas(Instruccion));
                Precio = Precio * (TCO / TCD);
            }
            return Precio;
        }
        // Función que lista los artículos con los campos de la configuración y hace los cambios necesarios
        public DataTable Listar(out string Error, string Condicion, int Limite = 0, string OrdenarPor = "Codigo", string TipoOrden = "DESC", string Filtros = "",
            string Buscar = "", string Paginacion = "1", string DireccionPaginacion = "", string CodigoEmpresa = "", string Usuario = "", string Limit_OffSet = "")
        {
            Error = "";
            string SQL = "";
            string Campos = "";
            string[] aCampos;
            string CamposAlias = "";
            string Campo = "";
            string coma = ",";


            // Llamamos al componente de acceso a datos y lo instanciamos en objeto
            DrasaLor.clsSelvenix.clsAccesoDatos Funcion = new DrasaLor.clsSelvenix.clsAccesoDatos();
            DrasaLor.clsSelvenix.clsAutorizacion Autorizacion = new DrasaLor.clsSelvenix.clsAutorizacion();
            DrasaLor.clsSelvenix.clsCatalogos Catalogo = new DrasaLor.clsSelvenix.clsCatalogos();


            //En caso que no le dé permiso al usuario de ver los artículos se manda un mensaje de error.
            string Acceso = Autorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "ArticulosConsultar", CodigoEmpresa);
            // Everything below runs only when the ArticulosConsultar permission returns "1";
            // otherwise Error is set and null is returned.
            if (Acceso == "1")
            {
                string condicionTemporal = Condicion;

                // CondicionListado rebuilds Condicion from Filtros and Buscar, overwriting the
                // caller's value, which is why it was saved first; when both exist they are joined
                // as (filters) AND original.
                Catalogo.CondicionListado(out Condicion, Filtros, Buscar);

                if (Condicion == "")
                    Condicion = condicionTemporal;
                else
                    Condicion = "(" + Condicion + ")" + (string.IsNullOrEmpty(condicionTemporal) ? "" : " AND " + condicionTemporal);

                //Buscar los campos a mostrar
                string CamposConfigurados = Funcion.DatoConfiguracion("Campos", "", " Referencia = 'Articulos' AND Usuario = '' ");
                //Lista los campos en un arreglo
                aCampos = CamposConfigurados.Split(',');
                // Turns the comma-separated configured field list into the select list. Entries
                // containing SELECT are subqueries written as expression AS alias: the expression
                // is test-run after stripping parentheses and the A. and B. prefixes, and if that
                // reports an error the column becomes '' under the same alias. Other entries are
                // copied as they are.
                for (int i = 0; i < aCampos.Length; i++)
                {
                    //Acomoda los campos en una lista tipo json sacada de sql nombre del campo = alias

                    coma = (i == aCampos.Length - 1) ? "" : ",";
                    if (aCampos[i].Contains("SELECT"))
                    {
                        Campo = aCampos[i].Substring(0, aCampos[i].IndexOf("AS"));
                        CamposAlias = aCampos[i].Substring(aCampos[i].IndexOf("AS"));

                        //Verificamos que el campo introducido exista en la tabla
                        Funcion.RegistroConsultado(out Error, Campo.Replace("(", "").Replace(")", "").Replace("A.", "").Replace("B."
                    , ""));

                        //En caso de error no lo ponemos en el select
                        if (Error != "")
                            Campos += "''" + CamposAlias + coma;
                        else
                            Campos += Campo + CamposAlias + coma;

                    }
                    else
                    {
                        // An entry containing printf is appended without a following comma.
                        if (aCampos[i].Contains("printf"))
                            coma = "";
                        Campos += aCampos[i] + coma;

                    }
                }

                // Without the MostrarCostos permission every select-list piece containing Costo is
                // removed, and empty pieces are dropped.
                Acceso = Autorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "MostrarCostos", CodigoEmpresa);
                if (Acceso != "1")
                {
                    string[] AuxCostos = Campos.Split(',');
                    // Restarting with a comma keeps the leading comma the SELECT needs right after
                    // Descripcion; the Substring then drops the trailing one, e.g. ",Precio,Costo"
                    // becomes ",Precio", and if every piece is removed Campos ends up empty.
                    Campos = ",";

                    for (int i = 0; i < AuxCostos.Length; i++)
                    {
                        if (!AuxCostos[i].Contains("Costo")
                        && AuxCostos[i] != "" && AuxCostos[i] != null)
                        {
                            Campos += AuxCostos[i] + ",";
                        }
                    }
                    Campos = Campos.Substring(0, Campos.Length - 1);
                }

                // Concatenamos las condiciones a nuestra variable de instrucción para que se haga correctamente
                // la consulta en la instrucción del select
                SQL = "SELECT Codigo,CodigoBarras,Descripcion" + Campos + ",Estado FROM [Tabla]articulos B WHERE Codigo != 'CONCEPTOFACTURA' ";
                        
                // CONCEPTOFACTURA is always excluded; the combined condition is added with AND,
                // and OrdenarPor, TipoOrden and Limit_OffSet are appended verbatim, so
                // Limit_OffSet must hold a complete clause or nothing.
                if (Condicion != "" && Condicion != null)
                {
                    //Solo vamos a concatenar Condicion y Filtro si la condición no viene vacía
                    SQL += (" AND " + Condicion);
                }

                SQL += " ORDER BY " + OrdenarPor + " " + TipoOrden + " " + Limit_OffSet;

                try
                {
                    // Llamamos a la función RegistroConsultado del componente AccesoDatos pasandole como parámetro 
                    // la instrucción que definimos arriba (SQL de consulta) y el parametro Error= para saber la salida del SQL
                    // y retornandolo como variable data
                    return Funcion.RegistroConsultado(out Error, SQL);
                }
                catch (Exception ex)
                {
                    // Query failures are rethrown carrying only the message, so this branch never
                    // returns null.
                    throw new Exception(ex.Message);

                }
            }
            else
            {
                Error = "No tiene permisos para Consultar articulos";
                return null;
            }
        }
    }
}
