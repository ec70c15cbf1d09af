/*
 * A plain data holder for one user account, with no methods or logic of its own. It carries
 * identity and contact fields, a weekly schedule of two time windows per day, a long set of
 * boolean permission flags, and a few cash-register settings with UI labels. Every value is a
 * public get/set auto-property. Only Usuario carries validation rules. Nothing checks how the
 * fields relate to one another, so a caller or validator must enforce any such rule.
 */
using System.ComponentModel.DataAnnotations;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// There is no constructor or initializer, so a new instance starts with every string null,
    /// every bool false and every int 0. A freshly created object therefore grants no permission
    /// flag until one is set explicitly.
    /// </summary>
    public class DatosUsuario
    {
        /// <summary>
        /// Defaults to 0 until assigned, so 0 cannot be told apart from "not yet set" by this class
        /// alone.
        /// </summary>
        public int Id { get; set; }
        public string VarUsuario { get; set; }

        /// <summary>
        /// These annotations only act when a validator runs, such as MVC model binding or
        /// Validator.TryValidateObject. Required rejects null, empty and whitespace-only values by
        /// default. StringLength caps the value at 15 characters. For example, a 16-character value
        /// fails with the message "Maximo 15 caracteres", while 15 characters pass.
        /// </summary>
        [Required]
        [StringLength(15, ErrorMessage = "Maximo 15 caracteres")]
        public string Usuario { get; set; }

        /// <summary>
        /// No annotation applies here or to the contact fields below, so null and any length pass
        /// annotation checks.
        /// </summary>
        public string Contrasena { get; set; }
        public string Nombre { get; set; }
        public string Correo { get; set; }
        public string Telefono { get; set; }
        public string Celular { get; set; }
        public string CodigoEmpresa { get; set; }
        
        // DOMINGO
        public string HoraIniDomingoA { get; set; }
        /// <summary>
        /// Each day, starting with this Sunday group, has two windows, A and B, each a start/end
        /// pair of strings. No format, parsing or ordering is enforced, so a start later than its
        /// end, or an empty string, is accepted as is.
        /// </summary>
        public string HoraFinDomingoA { get; set; }
        public string HoraIniDomingoB { get; set; }
        public string HoraFinDomingoB { get; set; }

        // LUNES
        public string HoraIniLunesA { get; set; }
        public string HoraFinLunesA { get; set; }
        public string HoraIniLunesB { get; set; }
        public string HoraFinLunesB { get; set; }

        // MARTES
        public string HoraIniMartesA { get; set; }
        public string HoraFinMartesA { get; set; }
        public string HoraIniMartesB { get; set; }
        public string HoraFinMartesB { get; set; }

        // MIERCOLES
        public string HoraIniMiercolesA { get; set; }
        public string HoraFinMiercolesA { get; set; }
        public string HoraIniMiercolesB { get; set; }
        public string HoraFinMiercolesB { get; set; }

        // JUEVES
        public string HoraIniJuevesA { get; set; }
        public string HoraFinJuevesA { get; set; }
        public string HoraIniJuevesB { get; set; }
        public string HoraFinJuevesB { get; set; }

        // VIERNES
        public string HoraIniViernesA { get; set; }
        public string HoraFinViernesA { get; set; }
        public string HoraIniViernesB { get; set; }
        public string HoraFinViernesB { get; set; }


        // SABADO
        public string HoraIniSabadoA { get; set; }
        public string HoraFinSabadoA { get; set; }
        /// <summary>
        /// Saturday is the last of the seven day groups, and every day follows the same
        /// four-property pattern. Code that walks the days must name each property, since there is
        /// no collection to iterate.
        /// </summary>
        public string HoraIniSabadoB { get; set; }
        public string HoraFinSabadoB { get; set; }

        /// <summary>
        /// The flags follow a module-plus-action naming pattern, but the modules do not share one
        /// action set. For example, Devoluciones has no Modificar flag, Reportes has only
        /// Modificar, Remoto and Permisos, and some flags stand alone, such as DatosSubir. Check
        /// the exact name before assuming a flag exists.
        /// </summary>
        public bool ConfiguracionesBasicas { get; set; }
        public bool ConfiguracionesAvanzadas { get; set; }
        public bool ClientesCrear { get; set; }
        public bool ClientesConsultar { get; set; }
        public bool ClientesModificar { get; set; }
        public bool ClientesEliminar { get; set; }
        public bool ClientesRemoto { get; set; }
        public bool ProveedoresCrear { get; set; }
        public bool ProveedoresConsultar { get; set; }
        public bool ProveedoresModificar { get; set; }
        public bool ProveedoresEliminar { get; set; }
        public bool ProveedoresRemoto { get; set; }
        public bool ArticulosCrear { get; set; }
        public bool ArticulosConsultar { get; set; }
        public bool ArticulosModificar { get; set; }
        public bool ArticulosEliminar { get; set; }
        public bool ArticulosRemoto { get; set; }
        public bool CotizacionesCrear { get; set; }
        public bool CotizacionesConsultar { get; set; }
        public bool CotizacionesModificar { get; set; }
        public bool CotizacionesCancelar { get; set; }
        public bool CotizacionesRemoto { get; set; }
        public bool CotizacionesValidacion { get; set; }
        public bool CotizacionesEstado { get; set; }
        public bool VentasCrear { get; set; }
        public bool VentasConsultar { get; set; }
        public bool VentasModificar { get; set; }
        public bool VentasCancelar { get; set; }
        public bool VentasRemoto { get; set; }
        public bool VentasValidacion { get; set; }
        public bool VentasEstado { get; set; }
        public bool FacturasCrear { get; set; }
        public bool FacturasConsultar { get; set; }
        public bool FacturasModificar { get; set; }
        public bool FacturasCancelar { get; set; }
        public bool FacturasRemoto { get; set; }
        public bool CreditosCrear { get; set; }
        public bool CreditosConsultar { get; set; }
        public bool CreditosModificar { get; set; }
        public bool CreditosCancelar { get; set; }
        public bool CreditosRemoto { get; set; }
        public bool DevolucionesCrear { get; set; }
        public bool DevolucionesConsultar { get; set; }
        public bool DevolucionesCancelar { get; set; }
        public bool DevolucionesRemoto { get; set; }
        public bool CobrosCrear { get; set; }
        public bool CobrosConsultar { get; set; }
        public bool CobrosCancelar { get; set; }
        public bool CobrosRemoto { get; set; }
        public bool RequisicionesCrear { get; set; }
        public bool RequisicionesConsultar { get; set; }
        public bool RequisicionesModificar { get; set; }
        public bool RequisicionesCancelar { get; set; }
        public bool RequisicionesRemoto { get; set; }
        public bool RequisicionesValidacion { get; set; }
        public bool RequisicionesEstado { get; set; }
        public bool ComprasCrear { get; set; }
        public bool ComprasConsultar { get; set; }
        public bool ComprasModificar { get; set; }
        public bool ComprasCancelar { get; set; }
        public bool ComprasRemoto { get; set; }
        public bool ComprasValidacion { get; set; }
        public bool ComprasEstado { get; set; }
        public bool RechazosCrear { get; set; }
        public bool RechazosConsultar { get; set; }
        public bool RechazosCancelar { get; set; }
        public bool RechazosRemoto { get; set; }
        public bool PagosCrear { get; set; }
        public bool PagosConsultar { get; set; }
        public bool PagosCancelar { get; set; }
        public bool PagosRemoto { get; set; }
        public bool ReportesModificar { get; set; }
        public bool ReportesRemoto { get; set; }
        /// <summary>
        /// These plural-named bools are separate from the singular-named string properties
        /// UsuarioCrear through UsuarioEliminar further down. The two sets are easy to confuse when
        /// binding or mapping.
        /// </summary>
        public bool UsuariosCrear { get; set; }
        public bool UsuariosConsultar { get; set; }
        public bool UsuariosModificar { get; set; }
        public bool UsuariosEliminar { get; set; }
        public bool EmpresasModificar { get; set; }
        public bool EntradasCrear { get; set; }
        public bool EntradasConsultar { get; set; }
        public bool EntradasRemoto { get; set; }
        public bool SalidasCrear { get; set; }
        public bool SalidasConsultar { get; set; }
        public bool SalidasRemoto { get; set; }
        public bool PrecioVentasModificar { get; set; }
        public bool DescuentoVentasModificar { get; set; }
        public bool NominasCrear { get; set; }
        public bool NominasConsultar { get; set; }
        public bool NominasCancelar { get; set; }
        public bool EmpleadosCrear { get; set; }
        public bool EmpleadosConsultar { get; set; }
        public bool EmpleadosModificar { get; set; }
        public bool EmpleadosEliminar { get; set; }
        public bool DiasCreditoModificar { get; set; }
        public bool ActualizarInventarioModificar { get; set; }
        public bool DatosSubir { get; set; }
        public bool DatosBajar { get; set; }
        public bool BancosCrear { get; set; }
        public bool BancosConsultar { get; set; }
        public bool BancosModificar { get; set; }
        public bool BancosEliminar { get; set; }
        public bool MaquinariaCrear { get; set; }
        public bool MaquinariaConsultar { get; set; }
        public bool MaquinariaModificar { get; set; }
        public bool MaquinariaEliminar { get; set; }
        public bool MantenimientoCrear { get; set; }
        public bool MantenimientoConsultar { get; set; }
        public bool MantenimientoModificar { get; set; }
        public bool MantenimientoEliminar { get; set; }
        public bool CargarCombustibleCrear { get; set; }
        public bool CargarCombustibleConsultar { get; set; }
        public bool CargarCombustibleModificar { get; set; }
        public bool CargarCombustibleEliminar { get; set; }
        public bool PromocionCrear { get; set; }
        public bool PromocionConsultar { get; set; }
        public bool PromocionModificar { get; set; }
        public bool PromocionEliminar { get; set; }
        public bool PaquetesModificar { get; set; }
        public bool InventariosModificar { get; set; }
        /// <summary>
        /// This is a bool like the permission flags around it, so it also defaults to false on a
        /// new instance.
        /// </summary>
        public bool PermitirAutenticarse { get; set; }
        public bool ReportesPermisos { get; set; }
        /// <summary>
        /// This is a string placed among the bools, and the class puts no restriction on its
        /// values.
        /// </summary>
        public string Estado { get; set; }
        public bool MostrarCostos { get; set; }

        /// <summary>
        /// Display only supplies the label text that UI helpers such as LabelFor or DisplayNameFor
        /// render. It performs no validation and does not constrain Caja.
        /// </summary>
        [Display(Name = "Configuracion para caja:")]
        public string Caja { get; set; }

        /// <summary>
        /// This is stored as an int with no Range attribute, so any integer, including negatives,
        /// is accepted. It defaults to 0. The same holds for the three labelled ints that follow.
        /// </summary>
        [Display(Name = "Si el cliente tiene nota pendiente de pago:")]
        public int NotaPendiente { get; set; }

        [Display(Name = "Si el cliente tiene nota vencida:")]
        public int NotaVencida { get; set; }

        [Display(Name = "Si el cliente excede su limite de crédito:")]
        public int LimiteCredito { get; set; }

        [Display(Name = "Si el cliente está suspendido:")]
        public int EstatusSuspendido { get; set; }

        /// <summary>
        /// These are strings, unlike the bool Usuarios* flags above, and they default to null.
        /// </summary>
        public string UsuarioCrear { get; set; }
        public string UsuarioConsultar { get; set; }
        public string UsuarioModificar { get; set; }
        public string UsuarioEliminar { get; set; }
        public string MensajePermisos { get; set; }

        /// <summary>
        /// This is a free-form string with no format check. It stays null unless a caller assigns
        /// it.
        /// </summary>
        public string VersionSistema { get; set; }
    }
}
