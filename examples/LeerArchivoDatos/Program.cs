using System;
using System.Runtime.InteropServices;
using COMACCESSLib;

namespace LeerArchivoDatos
{
    /// <summary>
    /// Abre un archivo de datos con su estructura de registro y lo recorre de principio a fin.
    /// Necesita el componente COMACCESS registrado en Windows.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: LeerArchivoDatos <archivo de datos> <archivo de estructura>");
                return 1;
            }

            DataRecord Registro = new DataRecord();
            Registro.LoadStructure(args[1]);

            DataFile Archivo = new DataFile();
            Archivo.Open(args[0]);
            Archivo.ReOpen(Registro);
            Archivo.GotoTop();

            int Leidos = 0;
            try
            {
                while (true)
                {
                    Archivo.ReadNext();
                    Leidos++;
                    Console.WriteLine("Registro " + Leidos);
                }
            }
            catch (COMException ex) when (ex.ErrorCode == (int)CDAErrorCode.CDA_BR_CANT_MOVE || ex.ErrorCode == (int)CDAErrorCode.CDA_FERR_EOF)
            {
                // Fin del archivo
            }
            finally
            {
                Archivo.Close();
            }

            Console.WriteLine(Leidos + " registros leidos de " + args[0]);
            return 0;
        }
    }
}
