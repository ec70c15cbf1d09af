/*
 * Holds application-wide session state as static members of the WPF Application subclass, so any
 * window or dialog can read and write it without passing references around. Most values are plain
 * strings that stay null until other code assigns them, while a few start at fixed defaults such
 * as "0", "MXN" or "1". Static initializers run in textual order the first time the type is
 * touched, which is what lets VersionMejoras embed VersionActual and lets
 * SessionIdenficadorClientePredefinido combine the two predefined values declared just above it.
 * Every member is shared, so one writer changes the value for every reader.
 */
using System;
using System.Windows;

namespace PelviVan
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Session properties declared without an initializer start as null, so any reader that
        /// runs before the code that fills them must handle null rather than assume text.
        /// </summary>
        public static string SessionCodigoEmpresa { get; set; }
        public static string SessionCurrentUser { get; set; }
        public static string SessionCodigoCliente { get; set; }
        public static string SessionCodigo { get; set; }
        public static string SessionSucursal { get; set; }
        public static string SessionUsuario { get; set; }
        public static string SessionFolioVentaActual { get; set; }
        public static string SessionNombreBD { get; set; }
        public static string SessionAplicacion { get; set; }
        public static string SessionDireccionBD { get; set; }
        public static string SessionNombreComercial { get; set; }
        public static string SessionNombreVentana { get; set; }
        public static string SessionNombreDialogo { get; set; }
        public static string SessionBotonDialogo { get; set; }
        public static string SessionSucursalClienteDocumento { get; set; }
        public static string SessionPrecioClienteDocumento { get; set; }
        /// <summary>
        /// These numeric-looking values are kept as text but start at "0" instead of null, so
        /// parsing one before it is assigned yields zero rather than failing on a null argument.
        /// </summary>
        public static string SessionValorCalc { get; set; } = "0";
        public static string SessionCodigoArticuloSelected { get; set; } = "0";
        public static string SessionCodigoClienteDocumento { get; set; } = "0";
        /// <summary>
        /// Only the first dialog value has a default; SessionValor02Dialogo on the next line has
        /// none and stays null until something sets it, so the two cannot be treated alike when
        /// read.
        /// </summary>
        public static string SessionValor01Dialogo { get; set; } = "0";
        public static string SessionValor02Dialogo { get; set; }
        public static string SessionCodigoArticulo { get; set; }
        public static string SessionBasculaPort { get; set; }
        public static string SessionTipoDescuento { get; set; }
        public static string SessionContrasenaUsuario { get; set; }
        public static string SessionPrecio { get; set; }
        /// <summary>
        /// DateTime is a value type, so before any assignment this property holds DateTime.MinValue
        /// rather than null, and a comparison against a real timestamp always finds it earlier.
        /// </summary>
        public static DateTime SessionUltimoEnvioBD { get; set; }
        /// <summary>
        /// The version labels are public static fields rather than properties, so any code can
        /// reassign them directly; they are read once when VersionMejoras is built, so reassigning
        /// them later does not change that text.
        /// </summary>
        public static string VersionFecha = "02-Jun-2021";
        public static string VersionAnterior = "2.4.2";
        public static string VersionAnteriorBeta = "2.4.3_4";
        /// <summary>
        /// VersionActual supplies the label of the first block in VersionMejoras; it must stay
        /// declared above VersionMejoras, because a static initializer that ran first would see
        /// null and interpolate it as an empty label.
        /// </summary>
        public static string VersionActual = "2.4.3_5";
        public static string VersionSiguienteBeta = "2.4.3_6";
        public static string VersionSiguiente = "2.4.4";

        /// <summary>
        /// A single string of release notes, built once at type initialization from interpolated
        /// and literal pieces joined with Environment.NewLine. Only the first heading is taken from
        /// VersionActual; every later heading is a literal label. Each heading is a label, a space,
        /// a dash, a space and a line break, followed by its note lines, each ending in a line
        /// break. With the values shown, the text begins "2.4.3_5 - " and then a newline. Editing
        /// VersionActual at runtime leaves the built text unchanged.
        /// </summary>
        public static string VersionMejoras = ""
       + $"{VersionActual} - {Environment.NewLine}" +
       "Correciones en la sincronizacion de articulos. " + Environment.NewLine +
       "Registro en el LOG de duracion de sincronizaciones. "
       + Environment.NewLine +
       $"2.4.3_4 - {Environment.NewLine}" +
       "Se mostrará mensaje de aviso para creditos vencidos al cobrar la nota. " + Environment.NewLine +
       "Elimina el archivo LOG, los dias 15 y 30 de cada mes. " + Environment.NewLine +
       "Sincronizacion de estatus de documentos. " + Environment.NewLine +
       "Permite la modificacion de descuento general por permisos. "
       + Environment.NewLine +
       $"2.4.3_3 - {Environment.NewLine}" +
       "Se agrega la categoriadesglose en las tablas de desglose. " + Environment.NewLine +
       "Se corrigen los saldos al utilizar descuento general. "
       + Environment.NewLine +
       $"2.4.3_2 - {Environment.NewLine}" +
       "Modificacion valores conexión servidor (servidor-central.example). "
       + Environment.NewLine +
       $"2.4.3_1 - {Environment.NewLine}" +
       "Sicronizacion historia de promociones. " + Environment.NewLine +
       "Se pueden registrar gastos y retiros de caja. " + Environment.NewLine +
       "Adecuaciones en la descarga de clientes. "
       + Environment.NewLine +
       $"2.4.3 - {Environment.NewLine}" +
       "Correcciones en la sincronizacion del nuevo servidor. " + Environment.NewLine +
       "Correcciones en la actualizacion de existencias al crear pedidos. "
       + Environment.NewLine +
       $"2.4.2_9 - {Environment.NewLine}" +
       "Sincroniza con el nuevo servidor (servidor-central.example). " + Environment.NewLine +
       "Se pueden capturar documentos de diferentes status (Pedidos). " + Environment.NewLine +
       "Se eliminan articulos en la tabla desgloseventa que causan totales incorrectos en la venta. " + Environment.NewLine +
       "Se utiliza nueva instruccion SQL probar si carga mas rapido la paginación de articulos. "
       + Environment.NewLine +
       $"2.4.2_8 - {Environment.NewLine}" +
       "Se puede imprimir cualquier dato del documento en las etiquetas de series. " + Environment.NewLine +
       "Se valida que no se agreguen productos suspendidos. " + Environment.NewLine +
       "Se agrego configuracion para aumento de tiempo de espera para la impresión PDF. " + Environment.NewLine +
       "Se agregaron nuevas codificaciones de impresión de código de barras. " + Environment.NewLine +
       "Se corrige la descarga de promociones eliminadas en web. " + Environment.NewLine +
       "Se corrige el modo de descuento de las promociones. " + Environment.NewLine +
       $"2.4.2_7 - {Environment.NewLine}" +
       "Correcciones en la impresión de salidas. " + Environment.NewLine +
       $"2.4.2_6 - {Environment.NewLine}" +
       "Correcciones en el formulario DocSalidas. " + Environment.NewLine +
       $"2.4.2_5 - {Environment.NewLine}" +
       "Correcciones en el formulario DocSalidas. " + Environment.NewLine +
       $"2.4.2_4 - {Environment.NewLine}" +
       "Se agrego formulario DocSalidas para capturar salidas a multiples sucursales. " + Environment.NewLine +
       "Optimización del flujo venta captura manual e impresión de etiqueta en la venta. " + Environment.NewLine +
       "Correcciones de error al imprimir codigos de barra por falta de columna 'Precio'. " + Environment.NewLine +
       "Muestra limites de dinero en caja, aun cuando haya varias cajas sin sincronizar. " + Environment.NewLine +
       $"2.4.2_3 - {Environment.NewLine}" +
       "Verifica campos ambiguos en la busqueda de articulos. " + Environment.NewLine +
       $"2.4.2_2 - {Environment.NewLine}" +
       "Sincronización histórica de series. " + Environment.NewLine +
       $"2.4.2_1 - {Environment.NewLine}" +
       "Ajustes en los campos de impresion corte caja. " + Environment.NewLine +
       $"2.4.2 - {Environment.NewLine}" +
       "Versión con cambios aprobados. " + Environment.NewLine +
       $"2.4.1_9 - {Environment.NewLine}" +
       "No permite capturar codigo de barras en formulario calculadora. " + Environment.NewLine +
       "Se optimizó la velocidad de impresion. " + Environment.NewLine +
       "Se optimizó descarga promociones. " + Environment.NewLine +
       $"2.4.1_8 - {Environment.NewLine}" +
       "Correcciones a modulo de promociones por articulo. " + Environment.NewLine +
       "Correcciones a sincronizacion de gastos. " + Environment.NewLine +
       "Correción de error al reimprimir cobros. " + Environment.NewLine +
       "Correccion para que no duplique la cantidad al agregar un articulo que requiere pesada. " + Environment.NewLine +
       $"2.4.1_7 - {Environment.NewLine}" +
       "Se agrego modulo de promociones por articulo. " + Environment.NewLine +
       "Se agrego sincronizacion de promociones por articulo. " + Environment.NewLine +
       "Se agrego sincronizacion de gastos. " + Environment.NewLine +
       $"2.4.1_6 - {Environment.NewLine}" +
       "Se agrego tabulador de efectivo en apertura de caja. " + Environment.NewLine +
       "Se agrego teclado en pantalla para la sección de cobros. " + Environment.NewLine +
       "Se aumento el tamaño del boton eliminar articulo de venta. " + Environment.NewLine +
       "Se corrige descarga de imagenes. " + Environment.NewLine +
       $"2.4.1_5 - {Environment.NewLine}" +
       "Correccion de errores al guardar gasto. " + Environment.NewLine +
       $"2.4.1_4 - {Environment.NewLine}" +
       "Correccion de errores al guardar gasto. " + Environment.NewLine +
       "Tamaño de boton eliminar con area mayor de accion. " + Environment.NewLine +
       $"2.4.1_3 - {Environment.NewLine}" +
       "Permite impresion de gastos. " + Environment.NewLine +
       "Ajustes al formato de impresion de corte de caja. " + Environment.NewLine +
       $"2.4.1_2 - {Environment.NewLine}" +
       "Permite descargas de imagenes png. " + Environment.NewLine +
       "Permite activar edicion de precio y descuento a un articulo en la venta con doble clic. " + Environment.NewLine +
       $"2.4.1_1 - {Environment.NewLine}" +
       "Botones de articulos mas grandes y fichas de articulos fijas. " + Environment.NewLine +
       "Se incluye el campo Importe en el timbrado externo. " + Environment.NewLine +
       "Se envia el codigo de cliente seleccionado en el timbrado. " + Environment.NewLine +
       $"2.4.1 - {Environment.NewLine}" +
       "Requiere permiso al agregar articulo generico si la caja es 'Supervisado'. " + Environment.NewLine +
       "Se puede buscar un articulo con Ctrl+B o escribiendo '//' en la busqueda de articulo. " + Environment.NewLine +
       "Guarda correctamente los gastos de caja. " + Environment.NewLine +
       $"2.4.0_9 - {Environment.NewLine}" +
       "Se verifica apertura de caja en otra sucursal para evitar el cierre. " + Environment.NewLine +
       "Correción de error al registrar pago. " + Environment.NewLine +
       "Se valida el permiso modificar precio y descuento en una venta. " + Environment.NewLine +
       $"2.4.0_8 - {Environment.NewLine}" +
       "Se mejoró la velocidad al guardar cuando no hay conexión a internet por dns. " + Environment.NewLine +
       "Se mejoró el control de errores al sincronizar los cortes de caja. " + Environment.NewLine +
       "Se amplio la busqueda de articulos al campo CodigoBarras. " + Environment.NewLine +
       $"2.4.0_7 - {Environment.NewLine}" +
       "Los campos de monto de billetes se guardan con total de dinero. " + Environment.NewLine +
       "Se mejoro la velocidad en la botonera. " + Environment.NewLine +
       $"2.4.0_6 - {Environment.NewLine}" +
       "Corrección de calculo de decimales al imprimir campo calculado en ticket. " + Environment.NewLine +
       "Se evita el agregado de articulos despues que el usuario presiona F8 para cobrar. " + Environment.NewLine +
       "Cambio el tamaño de los botones de articulos. " + Environment.NewLine +
       "Botón de panel administración web redirecciona correctamente al servidor que le corresponde. " + Environment.NewLine +
       "Se puede capturar la Fecha Prometido en el documento. " + Environment.NewLine +
       "Si el usuario tiene el permiso Corte Supervisado, solo le permite ingresar a su sucursal en la computadora local. " + Environment.NewLine +
       "El campo Localidad se captura en el Adicional5 como campo de texto Libre. " + Environment.NewLine +
       $"2.4.0_5 - {Environment.NewLine}" +
       "Revisión sincronizar articulos, primero eliminar-despues actualizar, anteriormente lo hacia de forma inversa. " + Environment.NewLine +
       $"2.4.0_4 - {Environment.NewLine}" +
       "Corrección filtro documentos facturacion externa. " + Environment.NewLine +
       "Se añadio validacion para no cargar configuracion de mas de 500 caracteres. " + Environment.NewLine +
       $"2.4.0_3 - {Environment.NewLine}" +
       "Corrección sincronizacion articulos. " + Environment.NewLine +
       "Agrego botón Sincronizacion de imagenes desde web. " + Environment.NewLine +
       "Modifico boton Sincronizacion historico. " + Environment.NewLine +
       "Se activo la sincronizacion de huellas digitales al modificarlas. " + Environment.NewLine +
       $"2.4.0_2 - {Environment.NewLine}" +
       "Corrección impresion con rdlc. " + Environment.NewLine +
       "Manejo de mensajes de error en impresion con rdlc. " + Environment.NewLine +
       $"2.4.0_1 - {Environment.NewLine}" +
       "Corrección al elegir cliente no existente se cierra. " + Environment.NewLine +
       "Imprime negrita y cursiva en etiquetas TSC de EcLine. " + Environment.NewLine +
       "Corrección impresion con rdlc. " + Environment.NewLine +
       $"2.4.0 - {Environment.NewLine}" +
       "Se agregó botón para cargar imagen de fondo en las ventas. " + Environment.NewLine +
       "Se descarga la imagen de fondo si se tiene cargada en web (logo.png, logo.jpg). " + Environment.NewLine +
       "Configurada para poder hacer uso del nuevo servidor servidor-nube.example " + Environment.NewLine +
       "No necesita pasar por todas las actualizaciones para llegar a la mas actual. " + Environment.NewLine;
        /// <summary>
        /// Public static fields rather than properties, so any code can reassign them directly.
        /// SessionEmpresaPrefix is a char, not a string: concatenating it with a string appends the
        /// letter, but adding it to a number adds its character code.
        /// </summary>
        public static char SessionEmpresaPrefix = 'E';
        public static String SessionClientePredefinido = "000";
        public static String SessionSucursalPredefinida = "MATRIZ";
        public static String SessionCargandoDatos = "";
        /// <summary>
        /// Built once from the two fields above, which must stay declared before it for their
        /// values to be present. With the defaults it is "000" + " " + "MATRIZ", giving "000
        /// MATRIZ". Later changes to SessionClientePredefinido or SessionSucursalPredefinida do not
        /// update it, so code that changes either one must also reassign this field to keep them
        /// consistent.
        /// </summary>
        public static String SessionIdenficadorClientePredefinido = SessionClientePredefinido + " " + SessionSucursalPredefinida;
        /// <summary>
        /// Starts as twenty slots, indexes 0 through 19, each null; index 20 or above throws
        /// IndexOutOfRangeException. The setter can replace it with an array of any length, so
        /// callers that rely on twenty slots depend on no one doing so. The array object itself is
        /// shared, so writing one element is seen by every reader holding it.
        /// </summary>
        public static string[] SessionValoresDocumento { get; set; } = new string[20];
        public static string SessionNombreServidor = "";
        /// <summary>
        /// Currency code and exchange rate start paired, as "MXN" and the text "1" on the next
        /// line. Both are strings, so a reader must parse the rate; parsing the default gives 1,
        /// which leaves unchanged any amount multiplied by it.
        /// </summary>
        public static string SessionTipoMoneda { get; set; } = "MXN";
        public static string SessionTipoCambio { get; set; } = "1";
        public static string SessionFolioCaja { get; set; } = "";
        /// <summary>
        /// The running operation total is kept as text starting at "0", matching the other numeric
        /// session values, so it parses to zero before anything assigns it.
        /// </summary>
        public static string SessionTotalOperacion { get; set; } = "0";
    }
}
