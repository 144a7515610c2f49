/*
 * Runs a console client against the application server at the host and port given as the first two
 * arguments. It logs in with the user and key from the next two, makes sure an EMPLEADOS table
 * exists, inserts two rows through the object's Midas IAppServer interface, then reads them back
 * and prints them with the server date. A failed login prints the error and returns 1.
 */
#region Using Directives

using System;
using System.Text;
using KNmRevacBD;

#endregion Using Directives
namespace Cliente
{
    // Hace la parte del cliente Delphi: Cliente.exe host puerto usuario clave
    class Program
    {
        static int Main(string[] args)
        {
            KNmRevac kactus = new KNmRevac();
            kactus.Set_Appserver(args[0], args[1]);
            object dataOut;
            string txtError;
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError) == 1)
            {
                Console.WriteLine(txtError);
                return 1;
            }
            kactus.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EMPLEADOS (CODIGO, NOMBRE)" }, out dataOut, out txtError);

            Midas.IAppServer appServer = kactus;
            int errores, registros;
            object paramsData = DBNull.Value, ownerData = null;
            // The delta packet is UTF-8 text with rows split by newlines and fields by tabs, so
            // this one holds two rows of code and name.
            appServer.AS_ApplyUpdates("EMPLEADOS", Encoding.UTF8.GetBytes("1\tAna\n2\tLuis"), -1, out errores, ref ownerData);
            object paquete = appServer.AS_GetRecords("EMPLEADOS", -1, out registros, 0, null, ref paramsData, ref ownerData);
            Console.WriteLine(registros + " registros:");
            Console.WriteLine(Encoding.UTF8.GetString((byte[])paquete));
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
            kactus.Dispose();
            return 0;
        }
    }
}
