/*
 * Declares a class that derives from the Web Forms System.Web.UI.Page base and adds no members, so
 * an instance behaves exactly like a plain Page.
 */
using DrasaLor.clsSelvenix;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using static System.Net.WebRequestMethods;
using System.Security.Cryptography.X509Certificates;
using Ionic.Zip;
using System.Net;
using System.ServiceModel;
using System.Web.Services;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security;
using System.Xml.XPath;

namespace DrasaLor.clsSelvenix
{
    public class clsActualizaciones : System.Web.UI.Page
    {
    }
}
