using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// The System.Web.UI.Page base of clsCrearEmpresa; its members are in clsCrearEmpresa.cs.
    /// </summary>
    public partial class clsCrearEmpresa: System.Web.UI.Page
    {
    }
}
