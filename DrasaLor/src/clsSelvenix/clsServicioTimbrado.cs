/*
 * Turns two delimited text strings, an invoice header and its item breakdown, into a DataSet of
 * eight string-typed tables and then validates the result. The header string is split on ';' into
 * key:value fields. Each recognised key is written into the single row of every header table that
 * has a column of that name, so one key can feed several tables. The breakdown string is split on
 * '|' into item records. Each record gives one row in articulos, one in desglosefacturacliente,
 * and zero or more tax rows in articulosimpuestos. After parsing, blank Estado and CodigoReceptor
 * get defaults, Listado is set from the voucher type, and ComprobarDocumento and
 * ComprobarArticulos produce the text returned through Error.
 */
using System;
using System.Linq;

using System.Web.Mvc;
using System.Web.Security;
using System.Data;
using System.Web.UI;

using System.Web;
using System.ServiceModel;
using Microsoft.Win32;

using System.Web.UI.WebControls;

using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;

using System.Data.SqlClient;
using SW.Tools;

namespace DrasaLor.clsSelvenix
{
    public partial class clsServicioTimbrado : System.Web.UI.Page
    {
        /// <summary>
        /// Builds and validates the dataset in one pass. The dataset is returned even when
        /// validation fails, so callers must inspect Error, which stays "" only when neither
        /// ComprobarDocumento nor any ComprobarArticulos call reported a problem. Example:
        /// DocumentoFactura "Serie:A;Folio:10;TipoDeComprobante:I" and DesgloseFactura
        /// "CodigoArticulo:X1;Cantidad:2|CodigoArticulo:X2;Cantidad:1" give one row in each of the
        /// five header tables and two rows each in articulos and desglosefacturacliente.
        /// </summary>
        DataSet CrearDataset(out string Error, string DocumentoFactura, string DesgloseFactura)
        {
            DataSet ds = new DataSet();
            String[] array;
            // Starts empty and is only written at the end or by the early return, so input that
            // passes every check leaves it as "".
            Error = "";

            // Every column in every table is typed as String, so amounts, quantities and dates are
            // stored exactly as received; no conversion or numeric checking happens in this
            // method.
            ds.Tables.Add("clientes");
            ds.Tables["clientes"].Columns.Add("CodigoReceptor", typeof(System.String));
            ds.Tables["clientes"].Columns.Add("MetodoDePago", typeof(System.String));
            ds.Tables["clientes"].Columns.Add("PrecioPreferente", typeof(System.String));
            ds.Tables["clientes"].Columns.Add("CorreoEnvio", typeof(System.String));
            ds.Tables["clientes"].Columns.Add("NombreEmpresaReceptor", typeof(System.String));
            ds.Tables["clientes"].Columns.Add("TelefonoReceptor", typeof(System.String));

            // Holds the receiver's address and fiscal data; its RfcReceptor becomes the fallback
            // for a blank CodigoReceptor further down.
            ds.Tables.Add("clientesdireccion");
            ds.Tables["clientesdireccion"].Columns.Add("CodigoReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("Sucursal", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("FormaDePago", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("CorreoEnvio", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("RazonSocialReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("RfcReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("CalleReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("NoExteriorReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("NoInteriorReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("ColoniaReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("LocalidadReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("ReferenciaReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("MunicipioReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("EstadoReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("PaisReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("CodigoPostalReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("TelefonoReceptor", typeof(System.String));
            ds.Tables["clientesdireccion"].Columns.Add("UsoCFDI", typeof(System.String));

            // articulos and desglosefacturacliente are both filled from the breakdown string, one
            // row per '|' record. articulos keeps only the catalogue fields, while
            // desglosefacturacliente also takes the amounts and tax fields.
            ds.Tables.Add("articulos");
            ds.Tables["articulos"].Columns.Add("CodigoArticulo", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("Cantidad", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("NoIdentificacion", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("ClaveProdServ", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("ClaveUnidad", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("Descripcion", typeof(System.String));
            ds.Tables["articulos"].Columns.Add("ValorUnitario", typeof(System.String));

            // Links an item, by CodigoArticulo, to each tax code found in its Ieps, Iva, Retencion
            // or Isr fields, so one item can have from zero to four rows here.
            ds.Tables.Add("articulosimpuestos");
            ds.Tables["articulosimpuestos"].Columns.Add("CodigoArticulo", typeof(System.String));
            ds.Tables["articulosimpuestos"].Columns.Add("CodigoImpuesto", typeof(System.String));

            // Its single row supplies the defaults and most ComprobarDocumento arguments, and its
            // TipoDescuento is copied into every breakdown row.
            ds.Tables.Add("documentofacturacliente");
            ds.Tables["documentofacturacliente"].Columns.Add("Documento", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Serie", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Folio", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Estado", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("FechaDocumento", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("TipoDescuento", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("TipoCambio", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("CodigoMoneda", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("DesglosarPrecio", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("CodigoReceptor", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Sucursal", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("CorreoEnvio", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("SubImporte", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("DescuentoIndividual", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Importe", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("ImpuestosRetenidos", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("ImpuestosTrasladados", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Total", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Observaciones", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Adicional1", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Adicional2", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Adicional3", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Adicional4", typeof(System.String));
            ds.Tables["documentofacturacliente"].Columns.Add("Adicional5", typeof(System.String));

            ds.Tables.Add("cfdiemitidos");
            ds.Tables["cfdiemitidos"].Columns.Add("Serie", typeof(System.String));
            ds.Tables["cfdiemitidos"].Columns.Add("Folio", typeof(System.String));
            ds.Tables["cfdiemitidos"].Columns.Add("TipoDeComprobante", typeof(System.String));
            ds.Tables["cfdiemitidos"].Columns.Add("FormaDePago", typeof(System.String));
            ds.Tables["cfdiemitidos"].Columns.Add("MetodoDePago", typeof(System.String));
            ds.Tables["cfdiemitidos"].Columns.Add("UsoCFDI", typeof(System.String));

            // Supplies TipoRelacion and UUID to ComprobarDocumento; when the header has neither
            // key, both are passed as "".
            ds.Tables.Add("cfdirelacionados");
            ds.Tables["cfdirelacionados"].Columns.Add("TipoRelacion", typeof(System.String));
            ds.Tables["cfdirelacionados"].Columns.Add("UUID", typeof(System.String));

            // Descuento and Descuentos are separate columns, and each is filled only by a key of
            // exactly that name.
            ds.Tables.Add("desglosefacturacliente");
            ds.Tables["desglosefacturacliente"].Columns.Add("FolioDocumento", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("CodigoArticulo", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Cantidad", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("ClaveUnidad", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Descripcion", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("ValorUnitario", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Descuento", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("TipoDescuento", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("SubImporte", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Descuentos", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Importe", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("ImpuestosTrasladados", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("ImpuestosRetenidos", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Total", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("ClaveProdServ", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("NoIdentificacion", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Ieps", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Iva", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Retencion", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("Isr", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("IepsTotal", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("IvaTotal", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("RetencionTotal", typeof(System.String));
            ds.Tables["desglosefacturacliente"].Columns.Add("IsrTotal", typeof(System.String));

            // One row per header table is created up front and filled field by field during the
            // loop. The rows are attached only after all fields are read, so key order in the
            // header string does not matter, and a key seen twice keeps its last value.
            DataTable dt1 = ds.Tables["clientes"];
            DataRow dr1 = dt1.NewRow();

            DataTable dt2 = ds.Tables["clientesdireccion"];
            DataRow dr2 = dt2.NewRow();

            DataTable dt3 = ds.Tables["documentofacturacliente"];
            DataRow dr3 = dt3.NewRow();

            DataTable dt4 = ds.Tables["cfdiemitidos"];
            DataRow dr4 = dt4.NewRow();

            DataTable dt5 = ds.Tables["cfdirelacionados"];
            DataRow dr5 = dt5.NewRow();

            //Separar los campos de la factura.
            array = DocumentoFactura.Split(new char[] { ';' });
            // Each ';' segment without a recognised key is ignored, including an empty one
            // produced by a trailing ';'.
            for (int i = 0; i < array.Length; i++)
            {
                // This split has no count limit, so for every key except the Fecha key, which
                // rejoins the pieces below, only the text up to the second ':' is stored:
                // "Observaciones:a:b" stores "a". Key comparison drops spaces, so " Folio "
                // matches "Folio", while the stored value keeps its spaces.
                String[] item = array[i].Split(new char[] { ':' });

                #region Clientes
                // Keys for the clientes row. CodigoReceptor, CorreoEnvio and TelefonoReceptor also
                // appear in the clientesdireccion list, CodigoReceptor and CorreoEnvio also appear
                // in the documentofacturacliente list, and MetodoDePago also appears in the
                // cfdiemitidos list, so these values land in more than one table.
                if (item[0].Replace(" ", "") == "CodigoReceptor" || item[0].Replace(" ", "") == "MetodoDePago" || item[0].Replace(" ", "") == "PrecioPreferente" || item[0].Replace(" ", "") == "CorreoEnvio" || item[0].Replace(" ", "") == "NombreEmpresaReceptor" || item[0].Replace(" ", "") == "TelefonoReceptor")
                {
                    if (item[0].Replace(" ", "") == "CorreoEnvio" && i + 1 < array.Length && array[i + 1].Contains("@"))
                        dr1[item[0].Replace(" ", "")] = item[1] + ";" + array[i + 1];
                    else
                        dr1[item[0].Replace(" ", "")] = item[1];
                }
                #endregion
                #region clientesdireccion
                // Same CorreoEnvio rejoin as above; this table's copy is the one
                // ComprobarDocumento receives.
                if (item[0].Replace(" ", "") == "CodigoReceptor" || item[0].Replace(" ", "") == "Sucursal" || item[0].Replace(" ", "") == "FormaDePago" || item[0].Replace(" ", "") == "CorreoEnvio" || item[0].Replace(" ", "") == "RazonSocialReceptor" || item[0].Replace(" ", "") == "RfcReceptor" || item[0].Replace(" ", "") == "CalleReceptor" || item[0].Replace(" ", "") == "NoExteriorReceptor" || item[0].Replace(" ", "") == "NoInteriorReceptor" || item[0].Replace(" ", "") == "ColoniaReceptor" || item[0].Replace(" ", "") == "LocalidadReceptor" || item[0].Replace(" ", "") == "ReferenciaReceptor" || item[0].Replace(" ", "") == "MunicipioReceptor" || item[0].Replace(" ", "") == "EstadoReceptor" || item[0].Replace(" ", "") == "PaisReceptor" || item[0].Replace(" ", "") == "CodigoPostalReceptor" || item[0].Replace(" ", "") == "TelefonoReceptor" || item[0].Replace(" ", "") == "UsoCFDI")
                {
                    if (item[0].Replace(" ", "") == "CorreoEnvio" && i + 1 < array.Length && array[i + 1].Contains("@"))
                        dr2[item[0].Replace(" ", "")] = item[1] + ";" + array[i + 1];
                    else
                        dr2[item[0].Replace(" ", "")] = item[1];
                }
                #endregion
                #region documentofacturacliente
                // FechaDocumento is the only key in this list whose name contains "Fecha", so it
                // alone takes the colon-rejoining branch.
                if (item[0].Replace(" ", "") == "Documento" || item[0].Replace(" ", "") == "Serie" || item[0].Replace(" ", "") == "Folio" || item[0].Replace(" ", "") == "Estado" || 
                    item[0].Replace(" ", "") == "TipoDescuento" || item[0].Replace(" ", "") == "FechaDocumento" ||
                    item[0].Replace(" ", "") == "TipoCambio" || item[0].Replace(" ", "") == "CodigoMoneda" ||
                    item[0].Replace(" ", "") == "DesglosarPrecio" || item[0].Replace(" ", "") == "CodigoReceptor" || item[0].Replace(" ", "") == "Sucursal" || item[0].Replace(" ", "") == "CorreoEnvio" || item[0].Replace(" ", "") == "SubImporte" || item[0].Replace(" ", "") == "DescuentoIndividual" || item[0].Replace(" ", "") == "Importe" || item[0].Replace(" ", "") == "ImpuestosRetenidos" || item[0].Replace(" ", "") == "ImpuestosTrasladados" || item[0].Replace(" ", "") == "Total" || item[0].Replace(" ", "") == "Observaciones" || item[0].Replace(" ", "") == "Adicional1" || item[0].Replace(" ", "") == "Adicional2" || item[0].Replace(" ", "") == "Adicional3" || item[0].Replace(" ", "") == "Adicional4" || item[0].Replace(" ", "") == "Adicional5")
                {
                    if (item[0].Replace(" ", "").Contains("Fecha"))
                    {
                        string FechaFac = "";
                        // Concatenates item[1] through the last piece with ':' between them,
                        // undoing the colon split: "FechaDocumento:a:b:c" stores "a:b:c". A Fecha
                        // key with no ':' at all stores an empty string.
                        for (int j = 1; j < item.Length; j++)
                        {
                            if (j == item.Length - 1)
                                FechaFac += item[j];
                            else
                                FechaFac += item[j] + ":";
                        }
                        dr3[item[0].Replace(" ", "")] = FechaFac;
                    }
                    else if (item[0].Replace(" ", "") == "CorreoEnvio" && i + 1 < array.Length && array[i+1].Contains("@"))
                        dr3[item[0].Replace(" ", "")] = item[1] + ";" + array[i + 1];
                    else
                        dr3[item[0].Replace(" ", "")] = item[1];
                }
                #endregion
                #region cfdiemitidos
                // Serie, Folio, FormaDePago, MetodoDePago and UsoCFDI are shared with other
                // tables, while TipoDeComprobante goes only here and later selects Listado.
                if (item[0].Replace(" ", "") == "Serie" || item[0].Replace(" ", "") == "Folio" || item[0].Replace(" ", "") == "TipoDeComprobante" || item[0].Replace(" ", "") == "FormaDePago" || item[0].Replace(" ", "") == "MetodoDePago" || item[0].Replace(" ", "") == "UsoCFDI")
                    dr4[item[0].Replace(" ", "")] = item[1];
                #endregion
                #region cfdirelacionados
                // Only one related UUID is kept, because a second UUID key overwrites the first in
                // the single row.
                if (item[0].Replace(" ", "") == "TipoRelacion" || item[0].Replace(" ", "") == "UUID")
                    dr5[item[0].Replace(" ", "")] = item[1];
                #endregion
            }

            // Rows are attached even when no field matched, so each header table always has
            // Rows[0]. Unset columns hold DBNull, whose ToString() is "", which is why the later
            // blank checks compare with "".
            ds.Tables["clientes"].Rows.Add(dr1);
            ds.Tables["clientesdireccion"].Rows.Add(dr2);
            ds.Tables["documentofacturacliente"].Rows.Add(dr3);
            ds.Tables["cfdiemitidos"].Rows.Add(dr4);
            ds.Tables["cfdirelacionados"].Rows.Add(dr5);


            //Separar los articulos de la factura.
            DesgloseFactura = DesgloseFactura.Replace("||", "|");
            DataTable dt_a = ds.Tables["desglosefacturacliente"];
            DataTable dt_b = ds.Tables["articulos"];
            DataTable dt_c = ds.Tables["articulosimpuestos"];
            // The Replace above turns each "||" into "|" before splitting, so "A||B" yields two
            // records rather than an empty one between them, while "A|||B" still leaves one empty
            // record. Every resulting piece, including an empty one, produces a row in articulos
            // and in desglosefacturacliente.
            String[] array2 = DesgloseFactura.Split(new char[] { '|' });

            for (int i = 0; i < array2.Length; i++)
            {
                DataRow dr_b = dt_b.NewRow();
                DataRow dr_a = dt_a.NewRow();

                string CodigoArticulo = "";
                // Appending an empty TipoDescuento field makes every record reach the
                // TipoDescuento branch below, which copies the header's TipoDescuento into the
                // breakdown row. A TipoDescuento value carried by the record itself is overwritten
                // with the header value too.
                array2[i] += ";TipoDescuento:";
                String[] array3 = array2[i].Split(new char[] { ';' });
                for (int j = 0; j < array3.Length; j++)
                {
                    // A fresh tax row is prepared for every field, but only the tax branch below
                    // adds it to articulosimpuestos; all other rows are never attached.
                    DataRow dr_c = dt_c.NewRow();
                    // The limit of 2 keeps everything after the first ':' as the value, unlike the
                    // header loop: "Descripcion:Caja 2:1" stores "Caja 2:1".
                    String[] item = array3[j].Split(new char[] { ':' }, 2);

                    #region articulos
                    // CodigoArticulo is remembered so the tax rows of this item can point to it. A
                    // tax field that comes before CodigoArticulo in the record is tagged with the
                    // empty value "": CodigoArticulo is reset for every record, so nothing carries over.
                    if (item[0].Replace(" ", "") == "CodigoArticulo")
                        CodigoArticulo = item[1];
                    if (item[0].Replace(" ", "") == "CodigoArticulo" || item[0].Replace(" ", "") == "ClaveProdServ" || item[0].Replace(" ", "") == "ClaveUnidad" || item[0].Replace(" ", "") == "NoIdentificacion" || item[0].Replace(" ", "") == "Descripcion" || item[0].Replace(" ", "") == "ValorUnitario" || item[0].Replace(" ", "") == "Cantidad")
                    {
                        // Apostrophes in the description are doubled before storing, here and in
                        // the breakdown row: "D'Or" becomes "D''Or". Every other field is copied
                        // unchanged.
                        if (item[0].Replace(" ", "") == "Descripcion")
                            dr_b[item[0].Replace(" ", "")] = item[1].Replace("'", "''");
                        else
                            dr_b[item[0].Replace(" ", "")] = item[1];
                    }
                    #endregion
                    #region desglosefacturacliente
                    // FolioDocumento, Descuento, and the amount and tax-total keys go only to the
                    // breakdown row, while the catalogue keys go to both rows.
                    if (item[0].Replace(" ", "") == "FolioDocumento" || item[0].Replace(" ", "") == "CodigoArticulo" || item[0].Replace(" ", "") == "Cantidad" || 
                        item[0].Replace(" ", "") == "ClaveProdServ" || item[0].Replace(" ", "") == "ClaveUnidad" ||
                        item[0].Replace(" ", "") == "NoIdentificacion" || item[0].Replace(" ", "") == "Descripcion" || 
                        item[0].Replace(" ", "") == "ValorUnitario" || item[0].Replace(" ", "") == "Descuento" || 
                        item[0].Replace(" ", "") == "Ieps" || item[0].Replace(" ", "") == "Iva" || 
                        item[0].Replace(" ", "") == "Retencion" || item[0].Replace(" ", "") == "Isr" || 
                        item[0].Replace(" ", "") == "SubImporte" || item[0].Replace(" ", "") == "Descuentos" || 
                        item[0].Replace(" ", "") == "Importe" || item[0].Replace(" ", "") == "IepsTotal" || 
                        item[0].Replace(" ", "") == "IvaTotal" || item[0].Replace(" ", "") == "RetencionTotal" ||
                        item[0].Replace(" ", "") == "IsrTotal" || item[0].Replace(" ", "") == "Total" ||
                        item[0].Replace(" ", "") == "ImpuestosTrasladados" || item[0].Replace(" ", "") == "ImpuestosRetenidos")
                    {
                        if (item[0].Replace(" ", "") == "Descripcion")
                            dr_a[item[0].Replace(" ", "")] = item[1].Replace("'", "''");
                        else
                            dr_a[item[0].Replace(" ", "")] = item[1];
                    }
                    // Rows[0] exists because the header rows were attached before this loop; if
                    // the header had no TipoDescuento, the copied value is "".
                    if (item[0].Replace(" ", "") == "TipoDescuento")
                        dr_a[item[0].Replace(" ", "")] = ds.Tables["documentofacturacliente"].Rows[0]["TipoDescuento"].ToString();
                    #endregion
                    // Each of Ieps, Iva, Retencion and Isr with a non-empty value becomes a tax
                    // row when ComprobarImpuestos returns true for it. The value is stored as the
                    // tax code, paired with the CodigoArticulo read so far in this record.
                    if (item[0].Replace(" ", "") == "Ieps" || item[0].Replace(" ", "") == "Iva" || item[0].Replace(" ", "") == "Retencion" || item[0].Replace(" ", "") == "Isr")
                    {
                        if (item[1] != "")
                        {
                            if (ComprobarImpuestos(item[1]))
                            {
                                dr_c["CodigoArticulo"] = CodigoArticulo;
                                dr_c["CodigoImpuesto"] = item[1];
                                dt_c.Rows.Add(dr_c);
                            }
                        }
                    }
                }
                // Both rows are added once per record, after all its fields, so articulos and
                // desglosefacturacliente end with equal row counts in the same order.
                ds.Tables["articulos"].Rows.Add(dr_b);
                ds.Tables["desglosefacturacliente"].Rows.Add(dr_a);
            }

            // On this branch the method returns before the defaults and validation, leaving only
            // this message in Error.
            if (ds.Tables["documentofacturacliente"].Rows.Count > 1)
            {
                Error = "Solo se puede procesar un documento.";
                return ds;
            }

            // A blank Estado defaults to "Timbrado" before it is passed to ComprobarDocumento.
            if (ds.Tables["documentofacturacliente"].Rows[0]["Estado"].ToString() == "")
                ds.Tables["documentofacturacliente"].Rows[0]["Estado"] = "Timbrado";

            // A blank CodigoReceptor is replaced by RfcReceptor in all three tables that carry it,
            // keeping them consistent. This must run before ComprobarDocumento, which reads the
            // clientes copy. If RfcReceptor is blank too, all three stay "".
            if (ds.Tables["documentofacturacliente"].Rows[0]["CodigoReceptor"].ToString() == "")
            {
                ds.Tables["documentofacturacliente"].Rows[0]["CodigoReceptor"] = ds.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString();
                ds.Tables["clientesdireccion"].Rows[0]["CodigoReceptor"] = ds.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString();
                ds.Tables["clientes"].Rows[0]["CodigoReceptor"] = ds.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString();
            }

            //Tipo factura.
            if (ds.Tables["cfdiemitidos"].Rows[0]["TipoDeComprobante"].ToString() == "I")
                Listado = "FacturaCliente";
            // Listado is set from TipoDeComprobante: "I" gives FacturaCliente and "E" gives
            // CreditoCliente. Any other value leaves Listado as it was before the call, and that
            // value is what ComprobarDocumento receives.
            if (ds.Tables["cfdiemitidos"].Rows[0]["TipoDeComprobante"].ToString() == "E")
                Listado = "CreditoCliente";

            // Counts all breakdown rows, including any made from empty records.
            int Registros = ds.Tables["desglosefacturacliente"].Rows.Count;
            // Every argument is read from Rows[0] through ToString(), so an absent field arrives
            // as "". A non-empty result is treated as header errors.
            string Errores = ComprobarDocumento(ds.Tables["clientes"].Rows[0]["CodigoReceptor"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["Serie"].ToString(), 
                ds.Tables["documentofacturacliente"].Rows[0]["Folio"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["FechaDocumento"].ToString(), ds.Tables["cfdiemitidos"].Rows[0]["FormaDePago"].ToString(), ds.Tables["clientesdireccion"].Rows[0]["RfcReceptor"].ToString(),
                ds.Tables["clientesdireccion"].Rows[0]["RazonSocialReceptor"].ToString(), ds.Tables["clientesdireccion"].Rows[0]["CorreoEnvio"].ToString(), Registros, ds.Tables["documentofacturacliente"].Rows[0]["Estado"].ToString(), ds.Tables["cfdiemitidos"].Rows[0]["MetodoDePago"].ToString(),
                Listado, ds.Tables["cfdiemitidos"].Rows[0]["UsoCFDI"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["CodigoMoneda"].ToString(), ds.Tables["clientesdireccion"].Rows[0]["Sucursal"].ToString(),
                ds.Tables["clientes"].Rows[0]["NombreEmpresaReceptor"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["TipoDescuento"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["SubImporte"].ToString(), 
                ds.Tables["documentofacturacliente"].Rows[0]["DescuentoIndividual"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["ImpuestosRetenidos"].ToString(), 
                ds.Tables["documentofacturacliente"].Rows[0]["ImpuestosTrasladados"].ToString(), ds.Tables["documentofacturacliente"].Rows[0]["Total"].ToString(), ds.Tables["cfdirelacionados"].Rows[0]["TipoRelacion"].ToString(), ds.Tables["cfdirelacionados"].Rows[0]["UUID"].ToString());

            string ErroresArticulos = "";
            string ErroresCompletos = "";
            // Each breakdown row is checked on its own, and any non-empty result is prefixed with
            // that row's CodigoArticulo and followed by a space: failures on X1 and X2 give "X1:
            // msg1 X2: msg2 ".
            for (int c = 0; c < ds.Tables["desglosefacturacliente"].Rows.Count; c++)
            {
                ErroresArticulos = ComprobarArticulos(ds.Tables["desglosefacturacliente"].Rows[c]["CodigoArticulo"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Cantidad"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["ClaveProdServ"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["ClaveUnidad"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Descripcion"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["ValorUnitario"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Descuento"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["TipoDescuento"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["SubImporte"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["Descuentos"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["ImpuestosTrasladados"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["ImpuestosRetenidos"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Total"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["Ieps"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Iva"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["Retencion"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["Isr"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["IepsTotal"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["IvaTotal"].ToString(),
                    ds.Tables["desglosefacturacliente"].Rows[c]["RetencionTotal"].ToString(), ds.Tables["desglosefacturacliente"].Rows[c]["IsrTotal"].ToString());

                if (ErroresArticulos != "")
                    ErroresCompletos = ErroresCompletos + ds.Tables["desglosefacturacliente"].Rows[c]["CodigoArticulo"].ToString() + ": " + ErroresArticulos + " ";
            }

            // Header and item errors are joined into one message after the fixed prefix; when only
            // one side has errors, the other contributes an empty string beside the separating
            // space.
            if (Errores != "" || ErroresCompletos != "")
                Error = "Los siguientes datos faltan o están incorrectos: " + Errores + " " + ErroresCompletos;

            // Returns the filled dataset whether or not validation passed; Error tells the caller
            // which case applies.
            return ds;
        }
    }
}
