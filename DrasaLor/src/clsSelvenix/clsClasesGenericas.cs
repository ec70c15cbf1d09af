namespace DrasaLor.clsSelvenix
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Combines the fields of one account, matching the bancos columns written by
    /// clsBancos.Guardar, with its current period from bancoscortes and the user's four Bancos
    /// permission values.
    /// </summary>
    public class Bancos
    {
        /// <summary>
        /// Holds the BancosConsultar permission value. clsBancos.Listar returns rows only when
        /// ValidaPermiso yields "1" for this column.
        /// </summary>
        public string BancosConsultar { get; set; }

        public string BancosCrear { get; set; }

        public string BancosEliminar { get; set; }

        public string BancosModificar { get; set; }

        /// <summary>
        /// Account code. Guardar receives it alongside VarCodigo, but only VarCodigo decides
        /// between insert and update.
        /// </summary>
        public string Codigo { get; set; }

        public string CodigoCorte { get; set; }

        public string CuentaClabe { get; set; }

        public string CuentaContable { get; set; }

        public string Estado { get; set; }

        public string EstadoCorte { get; set; }

        /// <summary>
        /// Cut-off date as text. Guardar parses it with Convert.ToDateTime, so it must hold a valid
        /// date.
        /// </summary>
        public string FechaCorte { get; set; }

        /// <summary>
        /// End of the current period, which Guardar stores as 23:59 on the cut-off day.
        /// </summary>
        public string FechaFinal { get; set; }

        /// <summary>
        /// Start of the period, one day after the same day of the previous month, as Guardar
        /// derives it.
        /// </summary>
        public string FechaInicial { get; set; }

        public string NombreBanco { get; set; }

        public string NombreCuenta { get; set; }

        public string NumeroCliente { get; set; }

        public string NumeroCuenta { get; set; }

        public string RFC { get; set; }

        public string Saldo { get; set; }

        /// <summary>
        /// Closing balance of the period, which GuardarMov and EliminarMov keep equal to the
        /// account's Saldo when they change it.
        /// </summary>
        public string SaldoFinal { get; set; }

        public string SaldoInicial { get; set; }

        /// <summary>
        /// An empty, "0" or null value makes Guardar create a new account with a fresh code.
        /// </summary>
        public string VarCodigo { get; set; }
    }

    public class Banco
    {
        public string Codigo { get; set; }

        public string NombreBanco { get; set; }

        public string NombreCuenta { get; set; }
    }

    /// <summary>
    /// Commission record. Monto and VentaRequerida are strings here, while OtrosCatalogos keeps
    /// VentaRequerida as a decimal.
    /// </summary>
    public class Comision
    {
        public string Codigo { get; set; }

        public string Estado { get; set; }

        public string FechaCreacion { get; set; }

        public string FechaModificacion { get; set; }

        public string Monto { get; set; }

        public string TipoAplicacion { get; set; }

        public string TipoVenta { get; set; }

        public string UsuarioCreacion { get; set; }

        public string UsuarioModificacion { get; set; }

        public string VentaRequerida { get; set; }
    }

    /// <summary>
    /// Only AfectaInventarioEstado is a bool, and the other fields are strings. The same six fields
    /// also appear in OtrosCatalogos.
    /// </summary>
    public class Estados
    {
        public bool AfectaInventarioEstado { get; set; }

        public string DocumentoEstado { get; set; }

        public string IdEstado { get; set; }

        public string OrdenEstado { get; set; }

        public string ValidacionEstado { get; set; }

        public string ValidacionRequeridaEstado { get; set; }
    }

    public class FolioCreditoPago
    {
        public string Folio { get; set; }

        public string NombreEmpresa { get; set; }

        public string Saldo { get; set; }
    }

    /// <summary>
    /// Counts per year, month and week are strings. The two cash totals are doubles, and their
    /// Display names are the labels ASP.NET display helpers show instead of the property names.
    /// </summary>
    public class Inicio
    {
        public string ArticulosAnio { get; set; }

        public string ArticulosMes { get; set; }

        public string ArticulosSemana { get; set; }

        public string ClientesAnio { get; set; }

        public string ClientesMes { get; set; }

        public string ClientesSemana { get; set; }

        [Display(Name="Dinero en Caja")]
        public double DineroCaja { get; set; }

        [Display(Name="Dinero en Caja chica")]
        public double DineroCajaChica { get; set; }

        public string FacturasAnio { get; set; }

        public string FacturasMes { get; set; }

        public string FacturasSemana { get; set; }

        public string FolioCajaCrear { get; set; }

        public string SeleccionarCaja { get; set; }
    }

    /// <summary>
    /// Holds just Id and Codigo, separate from the fuller Moneda record below.
    /// </summary>
    public class Monedas
    {
        public string Codigo { get; set; }

        public string Id { get; set; }
    }

    public class Moneda
    {
        public string Codigo { get; set; }

        public string Estado { get; set; }

        public string FechaCreacion { get; set; }

        public string FechaModificacion { get; set; }

        public string Icono { get; set; }

        public string TipoCambio { get; set; }

        public string UsuarioCreacion { get; set; }

        public string UsuarioModificacion { get; set; }

        public string ValorUnitario { get; set; }
    }

    /// <summary>
    /// One wide holder whose fields are grouped by suffix, such as Comision, Impuesto, Moneda, Ruta
    /// and Estado, so an instance only fills the group it represents. The numeric fields DiaMes,
    /// OrdenCalculo, MontoOtorgado and VentaRequerida are typed and default to 0 when unset.
    /// </summary>
    public class OtrosCatalogos
    {
        public bool AfectaInventarioEstado { get; set; }

        public bool Acumulable { get; set; }

        public string AplicaPara { get; set; }

        public string ClaveSAT { get; set; }

        public string Codigo { get; set; }

        public string CodigoComision { get; set; }

        public string CodigoImpuesto { get; set; }

        public string CodigoMoneda { get; set; }

        public string CodigoRuta { get; set; }

        public int DiaMes { get; set; }

        public string DiaSemana { get; set; }

        public string DiaVisita { get; set; }

        public string DocumentoEstado { get; set; }

        public string Estado { get; set; }

        public string EstadoComision { get; set; }

        public string EstadoImpuesto { get; set; }

        public string EstadoMoneda { get; set; }

        public string FechaCreacion { get; set; }

        public string FechaModificacion { get; set; }

        public string FinVigencia { get; set; }

        public string FormaVenta { get; set; }

        public string Id { get; set; }

        public string IdEstado { get; set; }

        public string InicioVigencia { get; set; }

        public string Listado { get; set; }

        public string MontoComision { get; set; }

        public string MontoImpuesto { get; set; }

        /// <summary>
        /// MontoOtorgado and VentaRequerida are decimals here, unlike the string amounts in
        /// Comision.
        /// </summary>
        public decimal MontoOtorgado { get; set; }

        public string NombreImpuesto { get; set; }

        public string NombreRuta { get; set; }

        public int OrdenCalculo { get; set; }

        public string OrdenEstado { get; set; }

        public string Prioridad { get; set; }

        public string TipoAplicacion { get; set; }

        public string TipoAplicacionComision { get; set; }

        public string TipoAplicacionImpuesto { get; set; }

        public string TipoCambio { get; set; }

        public string TipoImpuesto { get; set; }

        public string TipoPromocion { get; set; }

        public string TipoVenta { get; set; }

        public string TipoVentaComision { get; set; }

        public string UsuarioCreacion { get; set; }

        public string UsuarioModificacion { get; set; }

        public string ValidacionEstado { get; set; }

        public string ValidacionRequeridaEstado { get; set; }

        public decimal VentaRequerida { get; set; }

        public string VentaRequeridaComision { get; set; }

        public string Vigencia { get; set; }
    }

    /// <summary>
    /// Ruta and Rutas carry identical fields.
    /// </summary>
    public class Ruta
    {
        public string Codigo { get; set; }

        public string DiaVisita { get; set; }

        public string Nombre { get; set; }
    }

    public class Rutas
    {
        public string Codigo { get; set; }

        public string DiaVisita { get; set; }

        public string Nombre { get; set; }
    }

    public class SalarioEmpleados
    {
        public string Salario { get; set; }
    }

    public class Series
    {
        public string Folio { get; set; }

        public string Letra { get; set; }
    }
}
