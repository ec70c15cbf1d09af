/*
 * Recomputes the money columns of a document's line rows with a chain of SQL statements sent one
 * at a time through Funcion, then rolls the results up into the document header. CalcularImportes
 * and CalcularImportesDescuento read the line rows, can strip taxes out of a tax-inclusive unit
 * price, and then derive SubImporte, Descuentos and Importe. They rebuild the per-line rows in the
 * impuestos table for the Documento and finish with Total. Each statement reads columns written by
 * the one before, so their order matters. GuardarTotales sums the lines through CalcularTotales,
 * writes the sums to the header row and then aligns unit prices with RecalcularValorUnitario.
 */
namespace DrasaLor.clsSelvenix
{
using System;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Data;

public partial class clsDocumentos : Page
{
    /// <summary>
    /// Recalculates every non-deleted line of Folio, or only one line when both NumeroArticulo and
    /// CodigoArticulo are given. DesglosePrecio "Desglosar" means ValorUnitario includes taxes, and
    /// the taxes are taken out of it first. Any value other than empty, a single space, "No" or
    /// null also rebuilds the line's tax rows. TipoDescuento "Porcentaje" reads Descuento as a
    /// percent; any other value reads it as an amount. Error comes from the last query run.
    /// </summary>
    public void CalcularImportes(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
    {

            Error = "";
            DataTable dtArticulos = null;
            // Both keys must be non-empty to narrow the query to one line; if only one is given,
            // the whole document is recalculated.
            if (NumeroArticulo != "" && CodigoArticulo != "")
                dtArticulos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "' AND NumeroArticulo = '" + NumeroArticulo + "' AND CodigoArticulo =  '" + CodigoArticulo + "' AND Estado != 'Eliminado'", CodigoEmpresa);
            else
                dtArticulos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "'  AND Estado <> 'Eliminado'", CodigoEmpresa);

            // Rounding is always on here with 2 decimals, so money expressions are wrapped as
            // ROUND(expr,2).
            string Redondear = "True";
            string DecimalesDinero = "2";
            string CamposRedondear = "";
            string CamposRedondearFin = "";
            if (Convert.ToBoolean(Redondear))
            {
                CamposRedondear = "ROUND(";
                // An empty or null decimals setting becomes 0, which rounds to whole units.
                if (DecimalesDinero == "" || DecimalesDinero == null)
                    DecimalesDinero = "0";
                CamposRedondearFin = "," + DecimalesDinero + ")";
            }
            else
            {
                CamposRedondear = "";
                CamposRedondearFin = "";
            }
            for (int i = 0; i < dtArticulos.Rows.Count; i++)
            {
                // The parameters are overwritten with the current row's keys because the DELETE of
                // old tax rows further down filters on these variables, not on the row.
                CodigoArticulo = dtArticulos.Rows[i]["CodigoArticulo"].ToString();
                NumeroArticulo = dtArticulos.Rows[i]["NumeroArticulo"].ToString();
                // Both tax totals are reset to zero before the += updates below add to them;
                // without this, each rerun would add the taxes again.
                Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos = '0.00',ImpuestosTrasladados = '0.00'  WHERE FolioDocumento = '" + dtArticulos.Rows[i]["FolioDocumento"].ToString() + "' AND NumeroArticulo =  '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "'", "", "");
                // Loads the article's taxes with their catalog data in ascending OrdenCalculo. The
                // tax-row loop relies on this order so that a tax whose amount feeds another is
                // inserted before the tax that reads it.
                DataTable dtImpuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]articulosimpuestos A INNER JOIN [Tabla]impuestos I ON A.CodigoImpuesto = I.Codigo WHERE CodigoArticulo ='" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' ORDER BY OrdenCalculo ASC", CodigoEmpresa);

                if (DesglosePrecio == "Desglosar")
                {
                    // Combined rate in percent: transferred taxes add their Monto and retained
                    // ones subtract it.
                    Decimal ImporteImpuesto = 0;
                    string ivaieps = "";
                    for (int j = 0; j < dtImpuestos.Rows.Count; j++)
                    {
                        // Builds a marker from the transferred taxes in row order: CodigoSAT 002
                        // adds "IVA" and 003 adds "IEPS". Only the exact strings "IVAIEPS" or
                        // "IEPSIVA" choose the sequential path below.
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado" && dtImpuestos.Rows[j]["CodigoSAT"].ToString() == "002")
                            ivaieps += "IVA";
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado" && dtImpuestos.Rows[j]["CodigoSAT"].ToString() == "003")
                            ivaieps += "IEPS";
                    }
                    // Single-division path. With IVA 16 and a retention of 10 the rate is 6, so
                    // ValorUnitario 106 becomes 106/1.06 = 100. With IVA alone, 116 becomes 100.
                    if (ivaieps != "IVAIEPS" && ivaieps != "IEPSIVA")
                    {
                        for (int j = dtImpuestos.Rows.Count - 1; j >= 0; j--)
                        {
                            if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado")
                            {
                                ImporteImpuesto += Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());
                            }
                            else
                            {
                                ImporteImpuesto -= Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());
                            }
                        }

                        Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + ImporteImpuesto + "/100)+1) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                        Funcion.RegistroModificado(Instruccion, "", "");
                    }
                    else
                    {
                        // With both IVA and IEPS the price is divided once per tax, starting from
                        // the last tax in calculation order. With IEPS 8 then IVA 16, 125.28
                        // becomes 125.28/1.16 = 108, and then 108/1.08 = 100. Retained taxes are
                        // also divided out here.
                        for (int j = dtImpuestos.Rows.Count - 1; j >= 0; j--)
                        {
                            ImporteImpuesto = Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());

                            Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + ImporteImpuesto + "/100)+1) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                            Funcion.RegistroModificado(Instruccion, "", "");
                        }
                    }
                }
                // SubImporte is rounded. With Cantidad 3 and ValorUnitario 100 it is 300.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + CamposRedondear + "Cantidad*ValorUnitario" + CamposRedondearFin + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                Funcion.RegistroModificado(Instruccion, "", "");

                // A 10 percent Descuento on 300 gives Descuentos 30. In amount mode, Descuento is
                // copied as is.
                if (TipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + CamposRedondear + "((SubImporte*Descuento)/100)" + CamposRedondearFin + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }

                // Importe is the net amount after discount, for example 300 - 30 = 270. It is the
                // base for the taxes below.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                Funcion.RegistroModificado(Instruccion, "", "");

                if (DesglosePrecio != "" && DesglosePrecio != " " && DesglosePrecio != "No" && DesglosePrecio != null)
                {
                    // ImporteBase is read once, before any tax is applied, so each tax row's base
                    // starts from the same net Importe.
                    string ImporteBase = Funcion.DatoTablas("SELECT Importe FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ", CodigoEmpresa);
                    // Removes this line's previous tax rows so the inserts below replace them
                    // instead of adding duplicates.
                    Funcion.RegistroModificado("DELETE FROM [Tabla]impuestos" + Documento + " WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NumeroArticulo + "' AND FolioDocumento = '" + Folio + "' ", "", "");
                    for (int j = 0; j < dtImpuestos.Rows.Count; j++)
                    {
                        string Acumulable = "";
                        // A tax with OrdenCalculo other than "0" may include earlier taxes in its
                        // base. The query finds the tax rows already inserted for this article
                        // whose catalog Acumulable equals this tax's OrdenCalculo.
                        if (dtImpuestos.Rows[j]["OrdenCalculo"].ToString() != "0")
                        {
                            DataTable dtAcumulable = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestos" + Documento + " C INNER JOIN [Tabla]impuestos I ON I.Codigo = C.CodigoImpuesto WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND Acumulable = '" + dtImpuestos.Rows[j]["OrdenCalculo"].ToString() + "'", CodigoEmpresa);
                            if (dtAcumulable.Rows.Count > 0)
                            {
                                Decimal ImporteImpuestoAcumulable = 0;
                                // When several rows match, only the last row's Importe is kept,
                                // because each pass overwrites the value.
                                for (int h = 0; h < dtAcumulable.Rows.Count; h++)
                                {
                                    ImporteImpuestoAcumulable = Convert.ToDecimal(dtAcumulable.Rows[h]["Importe"].ToString());
                                }
                                // The amount is appended to the SQL as " + amount ". With Importe
                                // 270 and IEPS 8 at order 0 (21.60) marked Acumulable 1, an IVA 16
                                // at order 1 has base 291.60 and amount ROUND(46.656,2) = 46.66.
                                Acumulable = " + " + ImporteImpuestoAcumulable + " ";
                            }
                        }
                        // Every tax type other than "Trasladado" counts as retained. Each amount
                        // is rounded to 2 decimals before it is added, whatever the rounding
                        // setting.
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() != "Trasladado")
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos  += ROUND(((Importe" + Acumulable + ")*" + dtImpuestos.Rows[j]["Monto"].ToString() + ")/100,2) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ", "", "");
                        else
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosTrasladados += ROUND(((Importe" + Acumulable + ")*" + dtImpuestos.Rows[j]["Monto"].ToString() + ")/100,2) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ", "", "");


                        // Stores the base and amount for this tax. The Acumulable lookup of later
                        // taxes in this same loop reads these rows.
                        Funcion.RegistroModificado("INSERT INTO [Tabla]impuestos" + Documento + "(FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe )  VALUES  " +
                                      "('" + Folio +
                                      "','" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() +
                                      "','" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() +
                                      "','" + dtImpuestos.Rows[j]["Codigo"].ToString() + "',ROUND(" + ImporteBase + Acumulable + 
                                      ",2), ROUND(((" + ImporteBase + Acumulable + ") * " + dtImpuestos.Rows[j]["Monto"].ToString() + ") / 100,2))", "", "");
                    }
                }
                // With taxes, Total = Importe + transferred - retained, for example 270 + 21.60 +
                // 46.66 = 338.26. Without taxes, Total is Importe.
                if (dtImpuestos.Rows.Count > 0)
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe + ImpuestosTrasladados - ImpuestosRetenidos WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND NumeroArticulo = '" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() + "' ";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
            }
        }

        /// <summary>
        /// Same pipeline as CalcularImportes, but the discount is taken from the tax-inclusive
        /// price before the taxes are removed, and every update targets the row by Id. Folio is
        /// placed inside IN ('...').
        /// </summary>
        public void CalcularImportesDescuento(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
    {

        Error = "";
            DataTable dtArticulos = null;
            if (NumeroArticulo != "" && CodigoArticulo != "")
                dtArticulos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND NumeroArticulo = '" + NumeroArticulo + "' AND CodigoArticulo =  '" + CodigoArticulo + "' AND Estado != 'Eliminado'", CodigoEmpresa);
            else
                dtArticulos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "')  AND Estado <> 'Eliminado'", CodigoEmpresa);

            // Rounding digits come from configuration for this Documento. Redondear is set to
            // "True" before the test, so rounding is always applied.
            string Redondear = Funcion.DatoConfiguracion("Redondear", "", "", "");
            string DecimalesDinero = Funcion.DatoConfiguracion("DecimalesDinero", "", " Referencia='" + Documento + "' AND Usuario = ''", "");

            string CamposRedondear = "";
            string CamposRedondearFin = "";
            Redondear = "True";
            if (Convert.ToBoolean(Redondear))
            {
                CamposRedondear = "ROUND(";
                if (DecimalesDinero == "" || DecimalesDinero == null)
                    DecimalesDinero = "0";
                CamposRedondearFin = "," + DecimalesDinero + ")";
            }
            else
            {
                CamposRedondear = "";
                CamposRedondearFin = "";
            }
            for (int i = 0; i < dtArticulos.Rows.Count; i++)
            {
                CodigoArticulo = dtArticulos.Rows[i]["CodigoArticulo"].ToString();
                NumeroArticulo = dtArticulos.Rows[i]["NumeroArticulo"].ToString();
                // Resets the tax totals by Id so the += accumulations below start from zero.
                Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos = '0.00',ImpuestosTrasladados = '0.00'  WHERE Id = " + dtArticulos.Rows[i]["Id"].ToString() , "", "");
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + CamposRedondear + "Cantidad*ValorUnitario" + CamposRedondearFin + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                // The discount is computed on the gross, tax-inclusive SubImporte. With Cantidad
                // 2, ValorUnitario 116 and 10 percent, SubImporte is 232 and Descuentos is 23.20.
                if (TipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + CamposRedondear + "((SubImporte*Descuento)/100)" + CamposRedondearFin + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                }

                // Subtracts the discount per unit before taxes are taken out: 116 - 11.60 =
                // 104.40. Cantidad must be nonzero for this division.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario-(Descuentos/Cantidad) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                DataTable dtImpuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]articulosimpuestos A INNER JOIN [Tabla]impuestos I ON A.CodigoImpuesto = I.Codigo WHERE CodigoArticulo ='" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' ORDER BY OrdenCalculo ASC", CodigoEmpresa);


                string ImporteBase;

                // Same tax extraction as CalcularImportes: 104.40/1.16 = 90 for IVA 16.
                if (DesglosePrecio == "Desglosar")
                {
                    Decimal ImporteImpuesto = 0;
                    string ivaieps = "";
                    for (int j = 0; j < dtImpuestos.Rows.Count; j++)
                    {
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado" && dtImpuestos.Rows[j]["CodigoSAT"].ToString() == "002")
                            ivaieps += "IVA";
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado" && dtImpuestos.Rows[j]["CodigoSAT"].ToString() == "003")
                            ivaieps += "IEPS";
                    }
                    if (ivaieps != "IVAIEPS" && ivaieps != "IEPSIVA")
                    {
                        for (int j = dtImpuestos.Rows.Count - 1; j >= 0; j--)
                        {
                            if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() == "Trasladado")
                            {
                                ImporteImpuesto += Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());
                            }
                            else
                            {
                                ImporteImpuesto -= Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());
                            }
                        }

                        Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + ImporteImpuesto + "/100)+1) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                        Funcion.RegistroModificado(Instruccion, "", "");
                    }
                    else
                    {
                        for (int j = dtImpuestos.Rows.Count - 1; j >= 0; j--)
                        {
                            ImporteImpuesto = Convert.ToDecimal(dtImpuestos.Rows[j]["Monto"].ToString());

                            Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + ImporteImpuesto + "/100)+1) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                            Funcion.RegistroModificado(Instruccion, "", "");
                        }
                    }
                }

                // Adds the per-unit discount back after extraction: 90 + 11.60 = 101.60. The
                // discounted net price then matches the gross price minus the discount.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario+(Descuentos/Cantidad) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                // SubImporte becomes 2 x 101.60 = 203.20. Descuentos keeps the gross 23.20, so
                // Importe = 180, IVA is 28.80 and Total is 208.80, which is 232 - 23.20.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + CamposRedondear + "Cantidad*ValorUnitario" + CamposRedondearFin + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");

                // Read unconditionally here, after Importe is final for this row.
                ImporteBase = Funcion.DatoTablas("SELECT Importe FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'", CodigoEmpresa);

                if (DesglosePrecio != "" && DesglosePrecio != " " && DesglosePrecio != "No")
                {
                    // DesglosePrecio is not checked for null in this method; null passes the
                    // comparisons and also rebuilds the tax rows.
                    Funcion.RegistroModificado("DELETE FROM [Tabla]impuestos" + Documento + " WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NumeroArticulo + "' AND FolioDocumento IN ('" + Folio + "') ", "", "");
                    for (int j = 0; j < dtImpuestos.Rows.Count; j++)
                    {
                        string Acumulable = "";
                        if (dtImpuestos.Rows[j]["OrdenCalculo"].ToString() != "0")
                        {
                            DataTable dtAcumulable = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestos" + Documento + " C INNER JOIN [Tabla]impuestos I ON I.Codigo = C.CodigoImpuesto WHERE " + CampoReferencia + " IN ('" + Folio + "') AND CodigoArticulo = '" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() + "' AND Acumulable = '" + dtImpuestos.Rows[j]["OrdenCalculo"].ToString() + "'", CodigoEmpresa);
                            if (dtAcumulable.Rows.Count > 0)
                            {
                                Decimal ImporteImpuestoAcumulable = 0;
                                for (int h = 0; h < dtAcumulable.Rows.Count; h++)
                                {
                                    ImporteImpuestoAcumulable = Convert.ToDecimal(dtAcumulable.Rows[h]["Importe"].ToString());
                                }
                                Acumulable = " + " + ImporteImpuestoAcumulable + " ";
                            }
                        }
                        if (dtImpuestos.Rows[j]["TipoImpuesto"].ToString() != "Trasladado")
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos  += ROUND(((Importe" + Acumulable + ")*" + dtImpuestos.Rows[j]["Monto"].ToString() + ")/100,2) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'", "", "");
                        else
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosTrasladados += ROUND(((Importe" + Acumulable + ")*" + dtImpuestos.Rows[j]["Monto"].ToString() + ")/100,2) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'", "", "");



                        Funcion.RegistroModificado("INSERT INTO [Tabla]impuestos" + Documento + "(FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe )  VALUES  " +
                                      "('" + Folio +
                                      "','" + dtArticulos.Rows[i]["NumeroArticulo"].ToString() +
                                      "','" + dtArticulos.Rows[i]["CodigoArticulo"].ToString() +
                                      "','" + dtImpuestos.Rows[j]["Codigo"].ToString() + "',ROUND(" + ImporteBase + Acumulable +
                                      ",2), ROUND(((" + ImporteBase + Acumulable + ") * " + dtImpuestos.Rows[j]["Monto"].ToString() + ") / 100,2))", "", "");
                    }
                }
                // Total always uses the tax formula. When the article has no taxes, both totals
                // stay at the zero set above, so Total equals Importe.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe + ImpuestosTrasladados - ImpuestosRetenidos WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + dtArticulos.Rows[i]["Id"].ToString() + "'";
                Funcion.RegistroModificado(Instruccion, "", "");
            }

        }

    /// <summary>
    /// Sums the money columns and Cantidad over non-deleted lines of Folio. Condicion is appended
    /// to the WHERE clause as given, so it must start with its own connector such as " AND ...".
    /// Any exception returns null with its message in Error.
    /// </summary>
    public DataTable CalcularTotales(out string Error,string NombreTabla, string CampoReferencia, string Folio,string Condicion = "",string CodigoEmpresa = "")
    {
        Error = "";
        // With no matching lines, SQL SUM gives one row of NULLs rather than no row.
        Instruccion = "SELECT SUM(SubImporte) AS SubImporte,  SUM(Descuentos) AS Descuentos,SUM(Importe) AS Importe,SUM(Total) AS Total, SUM(Descuento) AS Descuento , SUM(Cantidad) AS Articulos, SUM(ImpuestosTrasladados) AS ImpuestosTrasladados, SUM(ImpuestosRetenidos) AS ImpuestosRetenidos FROM [Tabla]" + NombreTabla + " WHERE Estado <> 'Eliminado' AND " + CampoReferencia + " = '" + Folio + "' " + Condicion + "";

        try
        {
            return Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
        }
        catch (Exception e)
        {
            Error = e.Message;
            return null;
        }
    }

        /// <summary>
        /// Writes the line sums into the header table documento + Documento for the row whose Folio
        /// equals Id. The lines are read from desglose + Documento, using CampoReferencia +
        /// "Documento" as the filter column, for example "Folio" becomes "FolioDocumento".
        /// </summary>
        public void GuardarTotales(out string Error,string Documento, string CampoReferencia, string Id,string Moneda)
        {
            DataTable dtTotales = new DataTable();

            dtTotales = CalcularTotales(out Error, "desglose" + Documento, CampoReferencia + "Documento", Id);
            string TotalLetra;


            // An empty Total means no lines were summed: DBNull gives "" from ToString. The header
            // is then zeroed, with the amount in words for 0.
            if (dtTotales.Rows[0]["Total"].ToString() == "" || dtTotales.Rows[0]["Total"].ToString() == null)
            {
                TotalLetra = Funcion.CantidadEnLetra(0, Moneda);
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=0, DescuentoIndividual=0, Importe=0,Total=0, ImpuestosRetenidos= 0, ImpuestosTrasladados= 0, TotalLetra='" + TotalLetra + "', Saldo= 0 WHERE Folio='" + Id + "' ";
                Funcion.RegistroModificado(Instruccion, "", "");
            }

            else
            {
                // Saldo = Total - Abonos - Devoluciones + Intereses, with NULL read as 0. A Total
                // of 208.80 with Abonos 100 and Intereses 5 gives 113.80.
                TotalLetra = Funcion.CantidadEnLetra(Convert.ToDouble(dtTotales.Rows[0]["Total"]), Moneda);
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=" + dtTotales.Rows[0]["SubImporte"] + ", DescuentoIndividual=" + dtTotales.Rows[0]["Descuentos"] + ", Importe=" + dtTotales.Rows[0]["Importe"] + ", Total=" + dtTotales.Rows[0]["Total"] + ", ImpuestosRetenidos=" + dtTotales.Rows[0]["ImpuestosRetenidos"] + ", ImpuestosTrasladados=" + dtTotales.Rows[0]["ImpuestosTrasladados"] + ", Saldo=" + dtTotales.Rows[0]["Total"] + " - CASE WHEN(Abonos IS NULL) THEN 0 ELSE Abonos END - CASE WHEN(Devoluciones IS NULL) THEN 0 ELSE Devoluciones END  + CASE WHEN(Intereses IS NULL) THEN 0 ELSE Intereses END ,TotalLetra='" + TotalLetra + "' WHERE Folio='" + Id + "' ";
                Funcion.RegistroModificado(Instruccion, "", "");
            }

             // Runs after the header update so unit prices match the rounded SubImporte values
             // that were summed.
             RecalcularValorUnitario(Id, Documento);

        }

    /// <summary>
    /// Sets each non-deleted line's ValorUnitario to SubImporte/Cantidad. A tax-inclusive price of
    /// 10 with IVA 16 and Cantidad 3 gives SubImporte ROUND(25.862,2) = 25.86, so ValorUnitario
    /// becomes 8.62. Any exception, such as one from the database, is swallowed.
    /// </summary>
    public void RecalcularValorUnitario(string Folio, string Documento)
    {
        try
        {
            Funcion.RegistroModificado("UPDATE [Tabla]desglose" + Documento + " SET ValorUnitario = CASE WHEN ValorUnitario = (SubImporte/Cantidad) THEN ValorUnitario ELSE (SubImporte/Cantidad) END WHERE FolioDocumento = '" + Folio + "' AND Estado <> 'Eliminado' ", "", "");
        }
        catch
        { }

    }

    /// <summary>
    /// Lists a document's lines by IdDocumento. An empty IdDocumento returns a null table with an
    /// empty Error.
    /// </summary>
    public void ListarArticulos(out string Error,string IdDocumento,string Documento, out DataTable dtArticulos,string CodigoEmpresa)
    {
        dtArticulos = null;
        Error = "";
        if (IdDocumento != "")
        {
            try
            {
                // IdDocumento is placed into the SQL without quotes, so it must be numeric text.
                Instruccion = "SELECT Id,IdDocumento,NoIdentificacion,Descripcion,Cantidad,ValorUnitario,SubImporte,Descuentos,Importe FROM [Tabla]desglose" + Documento + " WHERE IdDocumento=" + IdDocumento;
                dtArticulos =  Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa);
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }
    }

    /// <summary>
    /// Returns the single line with this Id in desglose + Documento.
    /// </summary>
    public void SeleccionarArticuloDesglose(out string Error,string Id,string Documento, out DataRow dtArticulo,string CodigoEmpresa)
    {
            Error = "";
            dtArticulo = null;
            // Single quotes in Id are doubled inside the SQL literal. A null Id becomes an empty
            // literal.
            Instruccion = "SELECT * FROM [Tabla]desglose" + Documento + " WHERE Id='" + Id?.Replace("'", "''") + "'";
            try
            {
                // When no row matches, Rows[0] throws. The catch leaves dtArticulo null and puts
                // the message in Error.
                dtArticulo =Funcion.RegistroConsultado(out Error, Instruccion, CodigoEmpresa).Rows[0];
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
    }
}
}
