namespace DrasaLor.opravymx {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void CatalogosSATCompletedEventHandler(object sender, CatalogosSATCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void DescargaEsquemaCompletedEventHandler(object sender, DescargaEsquemaCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void DescargaEsquemaGeneralCompletedEventHandler(object sender, DescargaEsquemaGeneralCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void DescargarTablaCompletedEventHandler(object sender, DescargarTablaCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void DescargarTablaGeneralCompletedEventHandler(object sender, DescargarTablaGeneralCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void NombreServidorCompletedEventHandler(object sender, NombreServidorCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void SubirDatosCompletedEventHandler(object sender, SubirDatosCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void VerificarPermisoCompletedEventHandler(object sender, VerificarPermisoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void VerificarUsuarioCompletedEventHandler(object sender, VerificarUsuarioCompletedEventArgs e);
}
namespace DrasaLor.opravymx {
    // Resultado (texto) de una llamada asincrona del servicio, que reciben los delegados de arriba.
    public class ResultadoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ResultadoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    public partial class CatalogosSATCompletedEventArgs : ResultadoCompletedEventArgs {
        internal CatalogosSATCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class DescargaEsquemaCompletedEventArgs : ResultadoCompletedEventArgs {
        internal DescargaEsquemaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class DescargaEsquemaGeneralCompletedEventArgs : ResultadoCompletedEventArgs {
        internal DescargaEsquemaGeneralCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class DescargarTablaCompletedEventArgs : ResultadoCompletedEventArgs {
        internal DescargarTablaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class DescargarTablaGeneralCompletedEventArgs : ResultadoCompletedEventArgs {
        internal DescargarTablaGeneralCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class NombreServidorCompletedEventArgs : ResultadoCompletedEventArgs {
        internal NombreServidorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class SubirDatosCompletedEventArgs : ResultadoCompletedEventArgs {
        internal SubirDatosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class VerificarPermisoCompletedEventArgs : ResultadoCompletedEventArgs {
        internal VerificarPermisoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public partial class VerificarUsuarioCompletedEventArgs : ResultadoCompletedEventArgs {
        internal VerificarUsuarioCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
