/*
 * Produces random folios and fetches the sale breakdown list through clsWpfModelo, which the
 * constructor creates once per instance.
 */
using PelviVan.clsSelvenix;
using System;
using System.Data;
using System.Linq;

namespace PelviVan.controllers
{
    class clsDesgrlose
    {
        Random random = new Random();
        const string doc = "DocumentoVenta";
        string pool = "abcdefghijklmnopqrstuvwyxzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        const int length = 15;
        const string docVenta = "venta";
        clsWpfModelo model;
        string error;

        public clsDesgrlose()
        {
            clsDesglose();
        }

        void clsDesglose()
        {
            model = new clsWpfModelo();
        }

        void prepararDesglose(DataTable articulo)
        {
            string folio = obtenerFolio();

        }

        /// <summary>
        /// Builds a 15-character string, picking each character independently from pool with the
        /// shared Random; results are not checked for uniqueness, so two calls can repeat a value.
        /// </summary>
        public string obtenerFolio()
        {
            var chars = System.Linq.Enumerable.Range(0, length)
             .Select(x => pool[random.Next(0, pool.Length)]);

            return new string(System.Linq.Enumerable.ToArray(chars));

        }

        public DataTable obtenerDesgloseVenta()
        {
            DataTable dt;
            string NumCampos = "11";
            // Asks the model for the breakdown of venta documents with 11 fields; the error output
            // stays in the error field and only the table is returned.
            model.ListarDesgloseDocumento(out error,out dt,NumCampos,docVenta);

            return dt;
        }

    }


}
