/*
 * Declares two data-only classes whose values callers set and read, with no methods, validation or
 * derived values. Finanzas carries a payment, folio, printing, permission and listing request as
 * loose fields. CorteCaja holds one cash register cut-off: opening and closing data, cash counted
 * per denomination, and the counted, registered and difference amounts for each payment method.
 * The classes share no state and require no call order. Every relation between fields, such as
 * totals or differences, depends on the code that fills them.
 */
using Ionic.Zip;
using System.Xml.Serialization;

using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Web;
using ThoughtWorks.QRCode.Codec;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Reference types here start as null, bools as false and decimals as zero, so callers must
    /// check for unset values before using them.
    /// </summary>
    public class Finanzas
    {
        /// <summary>
        /// The folio fields are independent strings, so setting one never changes another, for
        /// example Folio or FolioSeleccionado.
        /// </summary>
        public string Folio { get; set; }
        public string FolioGrupo { get; set; }
        public string FolioAbono { get; set; }
        public string FolioCaja { get; set; }
        public string FolioDocumento { get; set; }
        public string FolioSeleccionado { get; set; }        
        public string FechaPago { get; set; }
        public string Tipo { get; set; }
        public string FolioCreditoPago { get; set; }
        public string CodigoMonedaPago { get; set; }
        /// <summary>
        /// The exchange rate is kept as text, so any code doing arithmetic must parse it first, and
        /// an empty or malformed value fails only at that point.
        /// </summary>
        public string TipoCambioPago { get; set; }
        public string FormatoPago { get; set; }
        public string FormaPago { get; set; }
        /// <summary>
        /// The paid amount is a string like the other payment fields, so nothing here stops a
        /// negative, empty or non-numeric amount.
        /// </summary>
        public string AbonoTotalPago { get; set; }
        public string ReferenciaPago { get; set; }
        public string Observaciones { get; set; }
        public string FechaAplicacionPago { get; set; }
        public string FolioOperacionBanco { get; set; }
        public string Documento { get; set; }
        public string Banco { get; set; }        
        /// <summary>
        /// Unless a caller sets it, this is false, so print handling sees no print request.
        /// </summary>
        public bool Imprimir { get; set; }
        public string ComplementoPago { get; set; }        
        public string Mensaje { get; set; }
        public string FiltrarPor { get; set; }
        public string Factura { get; set; }
        public string NumeroOperacion { get; set; }        
        public string TipoCadPago { get; set; }
        public string CertPago { get; set; }
        public string CadPago { get; set; }
        public string SelloPago { get; set; }
        public string CodigoClienteProveedor { get; set; }
        public string SucursalClienteProveedor { get; set; }
        public string Series { get; set; }
        public string TipoNota { get; set; }
        public string Listado { get; set; }
        public string Campos { get; set; }
        public string FormatoImpresion { get; set; }
        public string TipoImpresion { get; set; }        
        public string Timbrado { get; set; }
        public string TipoEmision { get; set; }
        public string Validacion { get; set; }        
        public string FolioMostrado { get; set; }
        public string Serie { get; set; }
        public string SerieEscrita { get; set; }
        
        /// <summary>
        /// Like the other flags, this starts false.
        /// </summary>
        public bool ConservarFecha { get; set; }
        public string Consultar { get; set; }
        public string Crear { get; set; }
        public string Modificar { get; set; }
        public string Cancelar { get; set; }
        public string MensajePermisos { get; set; }
        public string TipoListado { get; set; }
        public string Buscar { get; set; }
        public string Mostrar { get; set; }

        public string Filtros { get; set; }
        public string Ordenamiento { get; set; }
        public string TipoOrdenamiento { get; set; }

        public bool FacturarVentasMostrador { get; set; }
        public bool FolioEnFacturarNotas { get; set; }

        public string BuscarPedir { get; set; }
        public string BuscarEntregar { get; set; }
        public string BuscarRecibir { get; set; }

        /// <summary>
        /// Ids is one string, so any list of identifiers has to be joined and split by the code
        /// that uses it.
        /// </summary>
        public string Ids { get; set; }

        /// <summary>
        /// These two use decimal, unlike the double amounts in CorteCaja, so a decimal value such
        /// as 0.10 is held exactly.
        /// </summary>
        public decimal DineroCaja { get; set; }
        public decimal DineroCajaChica { get; set; }
        
        public string SeleccionarCaja { get; set; }
    }
    /// <summary>
    /// Amounts here are doubles, which are binary, so a sum such as 0.1 + 0.2 gives
    /// 0.30000000000000004 rather than exactly 0.3.
    /// </summary>
    public class CorteCaja
    {
        /// <summary>
        /// This is a public field, not a property, so code that lists members through
        /// Type.GetProperties does not find it.
        /// </summary>
        public string CodigoEmpresaActiva;
        public string Folio { get; set; }
        public string SeleccionCaja { get; set; }
        public string CodigoMoneda { get; set; }
        public string FechaApertura { get; set; }
        public string UsuarioApertura { get; set; }
        /// <summary>
        /// Holds the opening balance, separate from the cash recorded in CajaChica and the Gastos
        /// amount.
        /// </summary>
        public double SaldoInicial { get; set; }
        public double CajaChica { get; set; }
        public double Gastos { get; set; }
        public string FechaCierre { get; set; }
        public string UsuarioCierre { get; set; }
        /// <summary>
        /// Holds the rate as a plain double, and nothing in this class applies it to any amount.
        /// </summary>
        public double TipoCambio { get; set; }
        /// <summary>
        /// Each denomination has a pair: the plain value and its Calculado twin. Neither is
        /// computed from the other here, so filling code must set both.
        /// </summary>
        public double Moneda1000 { get; set; }
        public double Moneda1000Calculado { get; set; }
        public double Moneda500 { get; set; }
        public double Moneda500Calculado { get; set; }
        public double Moneda200 { get; set; }
        public double Moneda200Calculado { get; set; }
        public double Moneda100 { get; set; }
        public double Moneda100Calculado { get; set; }
        public double Moneda50 { get; set; }
        public double Moneda50Calculado { get; set; }
        public double Moneda20 { get; set; }
        public double Moneda20Calculado { get; set; }
        public double Moneda10 { get; set; }
        public double Moneda10Calculado { get; set; }
        public double Moneda5 { get; set; }
        public double Moneda5Calculado { get; set; }
        public double Moneda2 { get; set; }
        public double Moneda2Calculado { get; set; }
        public double Moneda1 { get; set; }
        public double Moneda1Calculado { get; set; }
        /// <summary>
        /// Moneda and MonedaCalculado follow the same pairing but have no denomination in their
        /// names.
        /// </summary>
        public double Moneda { get; set; }
        public double MonedaCalculado { get; set; }
        /// <summary>
        /// Estado is free text with no allowed values enforced here.
        /// </summary>
        public string Estado { get; set; }
        public string FechaCreacion { get; set; }
        public string UsuarioCreacion { get; set; }
        public string FechaModificacion { get; set; }
        public string UsuarioModificacion { get; set; }
        /// <summary>
        /// The payment methods that follow appear three times, as Contado, Registrado and
        /// Diferencia, each a separate property with a default of zero.
        /// </summary>
        public double EfectivoContado { get; set; }
        public double ChequeNominativoContado { get; set; }
        public double TransferenciaElectrónicaFondosContado { get; set; }
        public double TarjetaCreditoContado { get; set; }
        public double MonederoElectrónicoContado { get; set; }
        public double DineroElectronicoContado { get; set; }
        public double ValesDespensaContado { get; set; }
        public double DacionPagoContado { get; set; }
        public double PagoSubrogacionContado { get; set; }
        public double PagoConsignacionContado { get; set; }
        public double CondonacionContado { get; set; }
        public double CompensacionContado { get; set; }
        public double NovacionContado { get; set; }
        public double ConfusionContado { get; set; }
        public double RemisiónDeudaContado { get; set; }
        public double PrescripcionCaducidadContado { get; set; }
        public double AsatisfaccionAcreedorContado { get; set; }
        public double TarjetaDebitoContado { get; set; }
        public double TarjetaServicioContado { get; set; }
        public double AplicacionAnticiposContado { get; set; }
        /// <summary>
        /// Nothing in this class sums the counted amounts, so TotalContado stays zero until a
        /// caller sets it, even when the per-method values are filled.
        /// </summary>
        public double TotalContado { get; set; }
        public double EfectivoRegistrado { get; set; }
        public double ChequeNominativoRegistrado { get; set; }
        public double TransferenciaElectrónicaFondosRegistrado { get; set; }
        public double TarjetaCreditoRegistrado { get; set; }
        public double MonederoElectrónicoRegistrado { get; set; }
        public double DineroElectronicoRegistrado { get; set; }
        public double ValesDespensaRegistrado { get; set; }
        public double DacionPagoRegistrado { get; set; }
        public double PagoSubrogacionRegistrado { get; set; }
        public double PagoConsignacionRegistrado { get; set; }
        public double CondonacionRegistrado { get; set; }
        public double CompensacionRegistrado { get; set; }
        public double NovacionRegistrado { get; set; }
        public double ConfusionRegistrado { get; set; }
        public double RemisiónDeudaRegistrado { get; set; }
        public double PrescripcionCaducidadRegistrado { get; set; }
        public double AsatisfaccionAcreedorRegistrado { get; set; }
        public double TarjetaDebitoRegistrado { get; set; }
        public double TarjetaServicioRegistrado { get; set; }
        public double AplicacionAnticiposRegistrado { get; set; }
        public double TotalRegistrado { get; set; }
        /// <summary>
        /// The Diferencia values are stored, not derived. If EfectivoContado is 100 and
        /// EfectivoRegistrado is 90, EfectivoDiferencia still reads zero until some code assigns
        /// it, whether as 10 or -10.
        /// </summary>
        public double EfectivoDiferencia { get; set; }
        public double ChequeNominativoDiferencia { get; set; }
        public double TransferenciaElectrónicaFondosDiferencia { get; set; }
        public double TarjetaCreditoDiferencia { get; set; }
        public double MonederoElectrónicoDiferencia { get; set; }
        public double DineroElectronicoDiferencia { get; set; }
        public double ValesDespensaDiferencia { get; set; }
        public double DacionPagoDiferencia { get; set; }
        public double PagoSubrogacionDiferencia { get; set; }
        public double PagoConsignacionDiferencia { get; set; }
        public double CondonacionDiferencia { get; set; }
        public double CompensacionDiferencia { get; set; }
        public double NovacionDiferencia { get; set; }
        public double ConfusionDiferencia { get; set; }
        public double RemisiónDeudaDiferencia { get; set; }
        public double PrescripcionCaducidadDiferencia { get; set; }
        public double AsatisfaccionAcreedorDiferencia { get; set; }
        public double TarjetaDebitoDiferencia { get; set; }
        public double TarjetaServicioDiferencia { get; set; }
        public double AplicacionAnticiposDiferencia { get; set; }
        /// <summary>
        /// TotalDiferencia, like TotalContado and TotalRegistrado, is not kept in step with the
        /// per-method values.
        /// </summary>
        public double TotalDiferencia { get; set; }
        /// <summary>
        /// SaldoIncial is a separate property from SaldoInicial. Setting one leaves the other
        /// unchanged, so readers and writers must use the same name.
        /// </summary>
        public double SaldoIncial { get; set; }
        /// <summary>
        /// These three are strings rather than flags, so checks on them depend on the text the
        /// caller stores.
        /// </summary>
        public string CrearCorte { get; set; }
        public string CajaActiva { get; set; }
        public string ConfiguracionCaja { get; set; }
    }
}
