/*
 * Brings the database schema up to date by reading a stored version number from the
 * configuraciones table and applying numbered steps one at a time until it reaches a version with
 * no step. Verificar is the only method. It goes through clsAccesoDatosGeneral, reading the
 * version with DatoConfiguracion and running each SQL statement with RegistroModificado, whose out
 * Error is empty on success. A missing version creates and seeds configuraciones first, so a
 * single call takes an empty database all the way to the latest version. Errors stop the loop and
 * are returned both as the result and through the out parameter.
 */
using DrasaLor.clsSelvenix;
using System;
using System.Data;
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
    /// <summary>
    /// Holds no fields; all state lives in the database and in the locals of Verificar.
    /// </summary>
    public class clsActualizacionesGeneral
    {
        //Publico.Verificar================================================================================================
        public string Verificar(out string Error)
        {
            DataTable Datos = new DataTable();
            // DatosG runs every read and statement below.
            clsAccesoDatosGeneral DatosG = new clsAccesoDatosGeneral();
            clsAccesoDatos Datos2 = new clsAccesoDatos();
            // Stays true until the stored version is one that no case handles or a step reports
            // an error, which is what ends the loop.
            bool ActualizacionNueva = true;
            // An empty string is the success signal that every guard below tests, and it is what
            // the method returns when all steps succeed.
            Error = "";

            try
            {
                // Each pass reads the current version, applies exactly one step and writes the
                // next number, so a database at version 1 runs steps 1 to 9 in turn and stops at
                // 10.
                do
                {
                    // Read again on each pass, so the number written at the end of one step picks
                    // the case for the next pass.
                    string Actualizacion = DatosG.DatoConfiguracion(out Error, "Actualizacion");

                    // An empty value is treated as a database that has no configuraciones table
                    // yet.
                    if (Actualizacion == "")
                    {
                        // Creates the settings table with Dato as its primary key, so each setting
                        // name can appear only once.
                        DatosG.RegistroModificado(out Error, @"CREATE TABLE configuraciones (Dato   nvarchar(50) DEFAULT '',  Valor  nvarchar(500) DEFAULT '',  Tipo  nvarchar(15) DEFAULT '',  Referencia  nvarchar(15) DEFAULT '',  Usuario  nvarchar(15) DEFAULT '',  Descripcion  nvarchar(500) DEFAULT '',  Estado  nvarchar(15) DEFAULT '',  FechaCreacion   datetime DEFAULT '',  UsuarioCreacion  nvarchar(15) DEFAULT '',  FechaModificacion   datetime DEFAULT '',  UsuarioModificacion  nvarchar(15) DEFAULT '', CONSTRAINT CON2 PRIMARY KEY (Dato))", "");

                        // Unlike the numbered steps, these statements are not guarded by earlier
                        // errors; each call overwrites Error, so the check after the switch sees
                        // only the outcome of the last insert.
                        DatosG.RegistroModificado(out Error, @"INSERT INTO configuraciones (Dato,Valor) VALUES ('NombreBD','pelviVan')", "");
                        DatosG.RegistroModificado(out Error, @"INSERT INTO configuraciones (Dato,Valor) VALUES ('HorarioLocal','-6')", "");
                        DatosG.RegistroModificado(out Error, @"INSERT INTO configuraciones (Dato,Valor) VALUES ('FormatoFecha','yyyy-MM-dd HH:mm:ss')", "");
                        // Seeding version '1' here means the next pass of the loop runs case "1"
                        // instead of stopping.
                        DatosG.RegistroModificado(out Error, @"INSERT INTO configuraciones (Dato,Valor) VALUES ('Actualizacion','1')", "");
                    }
                    else
                    {
                        // Versions are compared as strings, so a stored value such as '01' or ' 1'
                        // matches no case and falls to default.
                        switch (Actualizacion)
                        {
                            case "1":
                                // Each step writes its version bump last; the table changes come
                                // first, each one only if the ones before it succeeded, so the
                                // next version is only recorded after all of them have.
                                DatosG.RegistroModificado(out Error, @"CREATE TABLE empresas (Codigo  nvarchar(15) DEFAULT '', CodigoEmpresaPadre  nvarchar(15) DEFAULT '', NombreComercial  nvarchar(100) DEFAULT '', NombreContacto  nvarchar(100) DEFAULT '', Telefono  nvarchar(100) DEFAULT '', Correo  nvarchar(100) DEFAULT '', Activo  int DEFAULT 0, NombreBD  nvarchar(100) DEFAULT '', ServicioContratado  nvarchar(100) DEFAULT '', FechaCorte   datetime DEFAULT '', FolioCorte  int DEFAULT 0, FolioCorteCreditos  int DEFAULT 0, FolioCorteNominas  int DEFAULT 0, PrecioPeriodo  money DEFAULT 0, IntervaloCorte  decimal(18, 4) DEFAULT 0, PrecioCFDI  money DEFAULT 0, ConceptoCobro  nvarchar(500) DEFAULT '', FechaRegistro   datetime DEFAULT '', FechaProximoCorte   datetime DEFAULT '', FechaMostrarCorte   datetime DEFAULT '', SeFactura  int DEFAULT 0, UsuariosContratados  int DEFAULT 0, UsuariosDisponibles  int DEFAULT 0, Estado  nvarchar(15) DEFAULT '', FechaCreacion   datetime DEFAULT '', UsuarioCreacion  nvarchar(15) DEFAULT '', FechaModificacion   datetime DEFAULT '', UsuarioModificacion  nvarchar(15) DEFAULT '', CONSTRAINT EMP1 PRIMARY KEY (Codigo))", "");

                                if (Error == "") DatosG.RegistroModificado(out Error, @"CREATE TABLE usuarios (Usuario  nvarchar(15) DEFAULT '', Contrasena  nvarchar(100) DEFAULT '', CodigoEmpresa  nvarchar(15) DEFAULT '', Estado  nvarchar(15) DEFAULT '', FechaCreacion   datetime DEFAULT '', UsuarioCreacion  nvarchar(15) DEFAULT '', FechaModificacion   datetime DEFAULT '', UsuarioModificacion  nvarchar(15) DEFAULT '', CONSTRAINT USU1 PRIMARY KEY (Usuario))", "");

                                // If this update fails, the loop stops and its error is
                                // returned.
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='2' WHERE Dato='Actualizacion'", "");
                                break;
                            case "2":
                                // Id is an identity column starting at 1 and stepping by 1, so the
                                // database assigns it on insert.
                                DatosG.RegistroModificado(out Error, @"CREATE TABLE CatalogosSAT (Id int IDENTITY(1,1) NOT NULL,NombreCatalogo  nvarchar(100) DEFAULT '', Codigo  nvarchar(15) DEFAULT '', Descripcion  nvarchar(500) DEFAULT '', CONSTRAINT CATSAT PRIMARY KEY (Id))", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='3' WHERE Dato='Actualizacion'", "");
                                break;
                            case "3":
                                DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  Palabraclave nvarchar(500) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='4' WHERE Dato='Actualizacion'", "");
                                break;
                            // Adds four Clave/Descripcion column pairs, the Clave columns as
                            // nvarchar(15) and the Descripcion columns as nvarchar(100).
                            case "4":
                                DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  ClavePais nvarchar(15) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  DescripcionPais nvarchar(100) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  ClaveEstado nvarchar(15) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  DescripcionEstado nvarchar(100) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  ClaveMunicipio nvarchar(15) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  DescripcionMunicipio nvarchar(100) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  ClaveLocalidad nvarchar(15) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ADD  DescripcionLocalidad nvarchar(100) DEFAULT ''", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='5' WHERE Dato='Actualizacion'", "");
                                break;
                            case "5":
                                
                                // Step 5 changes no tables and only moves the version from 5 to 6.
                                DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='6' WHERE Dato='Actualizacion'", "");
                                break;
                            case "6":
                                // Adds an empty UsuarioReciente setting; since Dato is the key,
                                // this insert succeeds only if that name is not already present.
                                DatosG.RegistroModificado(out Error, @"INSERT INTO Configuraciones(Dato, Valor) VALUES('UsuarioReciente', '') ", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='7' WHERE Dato='Actualizacion'", "");
                                break;
                            case "7":
                                // Widens the Clave columns added in step 4 from nvarchar(15) to
                                // nvarchar(100); ClavePais keeps its length of 15.
                                DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ALTER COLUMN ClaveEstado nvarchar(100)", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ALTER COLUMN ClaveMunicipio nvarchar(100)", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"ALTER TABLE CatalogosSAT ALTER COLUMN ClaveLocalidad nvarchar(100)", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='8' WHERE Dato='Actualizacion'", "");
                                break;
                            case "8":
                                // Unlike the tables created in steps 1 and 2, usuarioshuellas
                                // declares no primary key, so the table itself does not reject
                                // duplicate rows.
                                DatosG.RegistroModificado(out Error, @"CREATE TABLE usuarioshuellas (Id int DEFAULT 0, NombreUsuario  nvarchar(15) DEFAULT '', Mascara  int DEFAULT 0, Huella  nvarchar(max) DEFAULT '', Estado  nvarchar(15) DEFAULT '', FechaCreacion   datetime DEFAULT '', UsuarioCreacion  nvarchar(15) DEFAULT '', FechaModificacion   datetime DEFAULT '', UsuarioModificacion  nvarchar(15) DEFAULT '')", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='9' WHERE Dato='Actualizacion'", "");
                                break;
                            case "9":
                                // Inserts eight settings in one multi-row statement; with Dato as
                                // the key, none of these names may already exist for it to
                                // succeed.
                                DatosG.RegistroModificado(out Error, @"INSERT INTO configuraciones (Dato,Valor) VALUES ('AbrirCajon','No'), ('ImpresoraCajon',''), ('ImpresoraDocumentos','Ticket'), ('ImpresoraEtiquetas','Etiquetas'), ('CopiasDocumentos','1'), ('FormatoImpresionCodigos','codigos0001'), ('ModoImpresionCodigos','EcLine'), ('CantidadEtiquetasCodigos','1')", "");
                                if (Error == "") DatosG.RegistroModificado(out Error, @"UPDATE configuraciones SET Valor='10' WHERE Dato='Actualizacion'", "");
                                break;
                            default:
                                // Any version with no case, including the current highest '10',
                                // ends the loop; a new step needs a new case here and must bump
                                // the value to a number that is also handled.
                                ActualizacionNueva = false;
                                break;
                        }
                    }

                    // Any error, whether from a table change or from the version update itself,
                    // ends the loop with the stored version unchanged, so the next call to
                    // Verificar starts again at the same step.
                    if (Error != "")
                        ActualizacionNueva = false;
                } while (ActualizacionNueva);
            }
            catch (Exception E)
            {
                // Keeps whatever Error held before the exception and appends the exception text
                // after a fixed prefix, so an error set by the running step is not lost.
                Error = "Actualizaciones General: " + Error + E.Message;
            }

            // The same text is returned and left in the out parameter, so callers may test either;
            // an empty string means the loop ran until it reached a version with no step.
            return Error;
        }
        //Fin de Publico.Verificar -----------------------------------------------------------------------------------------
    }
}
