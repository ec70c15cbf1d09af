/*
 * A plain data holder with no behaviour of its own: each value is a public auto-property, and
 * nothing here checks, converts or links one property to another. Callers set and read the fields
 * directly, so any rule about which values belong together lives outside this class.
 */
namespace DrasaLor.clsSelvenix
{
	public class Nominas
	{
		//
		// Parametros de busqueda 
		//
		public string FolioInicial { get; set; }
		public string FolioSeleccionado { get; set; }
		public string Grupo { get; set; }

		//
		// Encabezado
		//
		public string FechaDocumento { get; set; }
		public string Folio { get; set; }
		public string Serie { get; set; }
		public string CodigoMoneda { get; set; }
		public string TipoCambio { get; set; }
		public string TipoNomina { get; set; }
		public string Periodicidad { get; set; }
		public string FechaPago { get; set; }
		public string FechaInicialPago { get; set; }
		public string FechaFinalPago { get; set; }

		//
		// Agregar empleados
		//
		public string BuscarEmpleado { get; set; }
		public string EmpleadoAgregado { get; set; }
		public string Codigo { get; set; }
		public string Nombre { get; set; }
		public string NombreEmpleado { get; set; }

		//
		// Percepcion
		//
		public string PercepcionClave { get; set; }
		public string PercepcionConcepto { get; set; }
		/// <summary>
		/// Figures such as this one are kept as text, so no parsing or range check happens on
		/// assignment; a caller that computes with them must convert the value and handle text that
		/// is not a number.
		/// </summary>
		public string PercepcionGravado { get; set; }
		public string PercepcionExento { get; set; }
		/// <summary>
		/// This is one of only three bool properties, with DeduccionTodas and OtrosPagosTodas, and
		/// like them it starts as false until set.
		/// </summary>
		public bool PercepcionTodas { get; set; }
		public string PercepcionTipo { get; set; }

		//
		// Deduccion
		//
		public string DeduccionClave { get; set; }
		public string DeduccionConcepto { get; set; }
		public string DeduccionImporte { get; set; }
		public string DeduccionTipo { get; set; }
		public bool DeduccionTodas { get; set; }

		//
		// AccionesOTitulos
		//
		public string AccionesValorMercado { get; set; }
		public string AccionesPrecioOtorgado { get; set; }

		//
		// Incapacidad
		//
		public string IncapacidadDias { get; set; }
		public string IncapacidadTipo { get; set; }
		public string IncapacidadImporte { get; set; }

		//
		// OtrosPagos
		//
		public string OtrosPagosClave     { get; set; }
		public string OtrosPagosConcepto  { get; set; }
		public string OtrosPagosImporte   { get; set; }
		public string OtrosPagosTipo      { get; set; }
		public bool OtrosPagosTodas       { get; set; }

		//
		// Jubilacion
		//
		public string JubilacionTipoExhibicion   {get; set; }
		public string JubilacionTotalParcialidad { get; set; }
		public string JubilacionMontodiario      { get; set; }
		public string JubilacionAcumulable       { get; set; }
		public string JubilacionNoAcumulable     { get; set; }

		//
		// Subsidio
		//
		public string SubsidioCausado {get; set; }

		//
		// Separacion
		//
		public string SeparacionUltimoSueldoOrdinario {get; set; }
		public string SeparacionAcumulable            {get; set; }
		public string SeparacionNoAcumulable          {get; set; }
		public string SeparacionTotalPagado           {get; set; }
		public string SeparacionAñosServicio {get; set; }

		//
		// Compensacion
		//
		public string CompensacionSaldoAFavor {get; set; }
		public string CompensacionAño {get; set; }
		public string CompensacionRemanentesaldoafavor {get; set; }

		//
		// Horas Extras
		//
		public string HorasDias {get; set; }
		public string HorasTipo {get; set; }
		public string HorasExtras {get; set; }
		public string HorasImporte {get; set; }

		//
		// Formato de Impresion y Timbrado
		//
		public string FormatoImpresion { get; set; }
		public string Timbrado { get; set; }

		//
		// Timbrado
		//
		public string TipoImpresion    { get; set; }
		public string CamposListado    { get; set; }
		public string FactorNomina     { get; set; }
		

		/// <summary>
		/// The empty body leaves strings at null and bools at false, so an instance is filled only
		/// through its setters or an object initializer.
		/// </summary>
		public Nominas() {
		}
	}
}
