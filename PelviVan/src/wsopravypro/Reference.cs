// Proxy del servicio web central "selvenix" (servidor opravypro): las mismas operaciones que el
// proxy de opravymx (wsopravy), en otra direccion, que se lee del archivo de configuracion del
// programa (App.config, appSettings "PelviVan_wsopravypro_selvenix").
namespace PelviVan.wsopravypro {
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="selvenixSoap", Namespace="http://tempuri.org/")]
    public partial class selvenix : PelviVan.wsopravy.selvenix {
        
        /// <remarks/>
        public selvenix() {
            this.Url = System.Configuration.ConfigurationManager.AppSettings["PelviVan_wsopravypro_selvenix"];
        }
    }
}
