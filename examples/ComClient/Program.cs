// Does the COM client's part: mono ComClient.exe HOST PORT USER PASSWORD
using System;
using AppServerClient;

namespace ComClient
{
        class Program
        {
                static int Main(string[] args)
                {
                        AppServerProxy proxy = new AppServerProxy();
                        proxy.Set_Appserver(args[0], args[1]);
                        Object salida;
                        String error;
                        // args[2] and args[3] are the user and password. Only a result of 1 stops
                        // the run: the error text is printed and 1 becomes the exit code.
                        Int32 ret = proxy.ProgramLogin(new Object[] { args[2], args[3] }, out salida, out error);
                        Console.WriteLine("ProgramLogin: " + ret);
                        if (ret == 1)
                        {
                                Console.WriteLine(error);
                                return 1;
                        }
                        Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                        // The statements run in this order because the insert and the select need
                        // the table. Each reply's rows come back in salida as an object array and
                        // are printed joined by " | ".
                        foreach (String sql in new String[] { "create table clientes (codigo, nombre)", "insert into clientes values (1, 'Ana'), (2, 'Luis')", "select * from clientes" })
                        {
                                ret = proxy.EjecutarSQL(new Object[] { sql }, out salida, out error);
                                Console.WriteLine("EjecutarSQL " + ret + " " + error + ": " + String.Join(" | ", (Object[])salida));
                        }
                        Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                        Int32 registros;
                        // parametros and owner go by ref, so the proxy may replace them. Count -1
                        // with no CommandText asks for all rows of the clientes provider, and
                        // registros receives how many came back.
                        Object parametros = DBNull.Value, owner = null;
                        Object filas = proxy.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner);
                        Console.WriteLine("AS_GetRecords " + registros + ":\n" + filas);
                        // Calls on a disposed proxy throw, so Dispose comes only after the last
                        // call.
                        proxy.Dispose();
                        return 0;
                }
        }
}
