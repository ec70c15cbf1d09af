using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DrasaLor.clsSelvenix
{
    /// <summary>
    /// Page subclass with no members of its own, so all behaviour comes from System.Web.UI.Page.
    /// </summary>
    public partial class clsCrearEmpresa: System.Web.UI.Page
    {
    }
}
