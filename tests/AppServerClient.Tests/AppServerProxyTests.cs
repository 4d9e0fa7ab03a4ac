// AppServerProxy called as the COM client calls it, against the stand-in application server
// (stubs/AppServer) hosted in this process on a free loopback port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace AppServerClient.Tests
{
        /// <summary>
        /// xUnit creates one instance for the whole AppServerProxyTests class, so every test talks
        /// to the same host and port. The port is found by letting the OS bind a TcpListener to
        /// port 0, reading the port it chose, and freeing it before AppService opens there.
        /// </summary>
        public class Servidor : IDisposable
        {
                /// <summary>
                /// Kept as text because Set_Appserver takes the port as a string; Abrir needs it
                /// parsed back to an int.
                /// </summary>
                public readonly string Puerto;
                ServiceHost host;

                public Servidor()
                {
                        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
                        libre.Start();
                        Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
                        libre.Stop();
                        // Abrir creates the in-memory database only while none exists, so tables
                        // and rows written by one test stay visible to the others, even after
                        // Reiniciar.
                        host = AppServer.AppService.Abrir(int.Parse(Puerto));
                }

                /// <summary>Restarts the server on the same port: every open session is lost.</summary>
                public void Reiniciar()
                {
                        // Abort drops the host at once. Every proxy keeps its channel to a session
                        // that no longer exists, and the per-session usuario and empresa are gone.
                        // The database survives because it is static.
                        host.Abort();
                        host = AppServer.AppService.Abrir(int.Parse(Puerto));
                }

                public void Dispose()
                {
                        host.Abort();
                }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so the out and ref targets below start fresh
        /// every time. Only the Servidor is shared.
        /// </summary>
        public class AppServerProxyTests : IClassFixture<Servidor>
        {
                readonly Servidor servidor;
                Object salida;
                String error;
                Object owner = null;
                Int32 registros;

                public AppServerProxyTests(Servidor servidor)
                {
                        this.servidor = servidor;
                }

                /// <summary>
                /// The login result is ignored on purpose, so a test can hold a proxy whose login
                /// was rejected and see what later calls do with it.
                /// </summary>
                AppServerProxy Conectar(string usuario, string clave)
                {
                        AppServerProxy proxy = new AppServerProxy();
                        proxy.Set_Appserver("localhost", servidor.Puerto);
                        proxy.ProgramLogin(new Object[] { usuario, clave }, out salida, out error);
                        return proxy;
                }

                /// <summary>
                /// Asserts that the call succeeded and returns the rows. AppService sends each row
                /// as one string with its values separated by tabs.
                /// </summary>
                Object[] Sql(AppServerProxy proxy, string sql)
                {
                        Assert.Equal(0, proxy.EjecutarSQL(new Object[] { sql }, out salida, out error));
                        return (Object[])salida;
                }

                [Fact]
                public void ProgramLogin_acepta_y_rechaza()
                {
                        AppServerProxy proxy = new AppServerProxy();
                        proxy.Set_Appserver("localhost", servidor.Puerto);
                        Assert.Equal(0, proxy.ProgramLogin(new Object[] { "ana", "clave" }, out salida, out error));
                        Assert.Equal(new Object[] { "ana" }, salida);
                        // An empty password gets 1 and the error text, and the earlier successful
                        // login on this proxy does not prevent it.
                        Assert.Equal(1, proxy.ProgramLogin(new Object[] { "ana", "" }, out salida, out error));
                        Assert.Equal("Usuario o clave no validos", error);
                        servidor.Reiniciar();
                        // After the restart the old session is gone, and this login is expected to
                        // return 1 rather than throw.
                        Assert.Equal(1, proxy.ProgramLogin(new Object[] { "ana", "clave" }, out salida, out error));
                }

                [Fact]
                public void BuscarFechaServidor_da_el_reloj_del_servidor()
                {
                        // Server and test run in the same process and share the clock, so one
                        // minute either way allows only for call time.
                        Assert.InRange(Conectar("ana", "clave").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                }

                [Fact]
                public void Generic_envia_DBNull_como_texto_vacio()
                {
                        Assert.Equal(0, Conectar("ana", "clave").Generic(DBNull.Value, out salida));
                        // Generic puts the session's usuario and empresa first and then the input.
                        // empresa was never assigned, so it is null, and DBNull arrives as one
                        // empty string.
                        Assert.Equal(new Object[] { "ana", null, "" }, salida);
                }

                [Fact]
                public void EjecutarSQL_devuelve_filas_o_el_error_de_SQLite()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        // Two rows joined by tabs: select 1, 'uno' gives "1\tuno".
                        Assert.Equal(new Object[] { "1\tuno", "2\tdos" }, Sql(proxy, "select 1, 'uno' union all select 2, 'dos'"));
                        // A missing table raises a SqliteException in AppService, which returns 1
                        // and puts the SQLite message in error.
                        Assert.Equal(1, proxy.EjecutarSQL(new Object[] { "select * from nada" }, out salida, out error));
                        Assert.Contains("no such table: nada", error);
                }

                [Fact]
                public void BuscarPathProgramaArreglo_da_una_ruta_por_codigo()
                {
                        // Each code gets ".exe", then a space and pStParams: "NOM" with "/x" gives
                        // "NOM.exe /x".
                        Conectar("ana", "clave").BuscarPathProgramaArreglo(new Object[] { "NOM", "CON" }, "/x", "A", "ana", out salida);
                        Assert.Equal(new Object[] { "NOM.exe /x", "CON.exe /x" }, salida);
                }

                [Fact]
                public void ActualizarSalidas_registra_la_salida()
                {
                        // A user that no other test logs in as, because salidas is shared by every
                        // test. The where clause then finds exactly this one row.
                        AppServerProxy proxy = Conectar("luis", "clave");
                        proxy.ActualizarSalidas("NOMINA");
                        Assert.Equal(new Object[] { "NOMINA" }, Sql(proxy, "select programa from salidas where usuario = 'luis'"));
                }

                [Fact]
                public void GenerarRMT_devuelve_la_respuesta_del_servidor()
                {
                        // AppService answers with the length of the array, here 3.
                        Assert.Equal(3, Conectar("ana", "clave").GenerarRMT(new Object[] { 1, 2, 3 }));
                }

                [Fact]
                public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        proxy.AsignaEmpresa(new Object[] { "EMP01" });
                        proxy.Generic(new Object[] { "x" }, out salida);
                        // empresa is kept in the session between calls and comes second, after
                        // usuario and before the input.
                        Assert.Equal(new Object[] { "ana", "EMP01", "x" }, salida);
                }

                [Fact]
                public void Lecturas_de_proveedor()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        // The table name must not match a table from another test, since the
                        // database outlives each test.
                        Sql(proxy, "create table articulos (codigo, nombre); insert into articulos values (1, 'Mesa'), (2, 'Silla')");
                        Assert.Contains("articulos", ((String)proxy.AS_GetProviderNames()).Split(','));
                        Assert.Equal("codigo\tnombre", proxy.AS_GetParams("articulos", ref owner));
                        Object parametros = DBNull.Value;
                        // With CommandText null the whole provider table is read, and Count 1
                        // keeps only the first row.
                        Assert.Equal("1\tMesa", proxy.AS_GetRecords("articulos", 1, out registros, 0, null, ref parametros, ref owner));
                        Assert.Equal(1, registros);
                        parametros = 2;
                        // The value 2 is bound to the single ?, and -1 sets no row limit.
                        Assert.Equal("Silla", proxy.AS_GetRecords("articulos", -1, out registros, 0, "select nombre from articulos where codigo = ?", ref parametros, ref owner));
                        // The proxy is expected to overwrite the ref parameters with an empty
                        // string after the call.
                        Assert.Equal("", parametros);
                        // Rows are matched on the text of their first column, so 2 finds
                        // "2\tSilla".
                        Assert.Equal("2\tSilla", proxy.AS_RowRequest("articulos", 2, 0, ref owner));
                }

                [Fact]
                public void AS_ApplyUpdates_cuenta_los_errores()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        Sql(proxy, "create table pedidos (numero, cliente)");
                        // Each line becomes one insert. With no errors AppService returns null,
                        // which the caller sees as DBNull.Value. MaxErrors -1 sets no limit.
                        Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("pedidos", "1\tAna\n2\tLuis", -1, out registros, ref owner));
                        Assert.Equal(0, registros);
                        // "3\tEva" is inserted, but "4\tLuis\tx" has three values for two columns.
                        // With MaxErrors 0, the first error makes the count 1, which is more than
                        // 0, so the loop stops there.
                        Assert.Contains("2 columns but 3 values", (String)proxy.AS_ApplyUpdates("pedidos", "3\tEva\n4\tLuis\tx", 0, out registros, ref owner));
                        Assert.Equal(1, registros);
                }

                [Fact]
                public void AS_Execute_da_el_error_del_servidor_como_COMException()
                {
                        Object parametros = 1;
                        AppServerProxy proxy = Conectar("ana", "clave");
                        // The single ref value 1 is bound to the ?. AppService turns the SQLite
                        // error into a FaultException, and the caller is expected to see it as a
                        // COMException with the same text.
                        COMException e = Assert.Throws<COMException>(() => proxy.AS_Execute("nada", "insert into nada values (?)", ref parametros, ref owner));
                        Assert.Contains("no such table: nada", e.Message);
                }

                [Fact]
                public void AS_DataRequest_envia_DBNull_como_texto_vacio()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        // DBNull is sent as no values, so joining them gives "".
                        Assert.Equal("", proxy.AS_DataRequest("articulos", DBNull.Value));
                        Assert.Equal("a\tb", proxy.AS_DataRequest("articulos", new Object[] { "a", "b" }));
                }

                [Fact]
                public void Dispose_cierra_el_canal()
                {
                        AppServerProxy proxy = Conectar("ana", "clave");
                        proxy.Dispose();
                        // Any call after Dispose is expected to fail with a COMException.
                        Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
                }

                // Session rules: each after the server is restarted on the same port.
                [Fact]
                public void Tras_reinicio_EjecutarSQL_y_AS_GetRecords_reingresan_y_reintentan()
                {
                        AppServerProxy proxy = Conectar("eva", "clave");
                        servidor.Reiniciar();
                        // The restart dropped the session, yet EjecutarSQL succeeds: the proxy is
                        // expected to log in again with the stored user and password and repeat
                        // the call.
                        Assert.Equal(new Object[] { "7" }, Sql(proxy, "select 7"));
                        proxy.Generic(DBNull.Value, out salida);
                        // The new session knows "eva", which shows that the repeated login used
                        // this proxy's credentials.
                        Assert.Equal("eva", ((Object[])salida)[0]);
                        servidor.Reiniciar();
                        Object parametros = 8;
                        // After a second restart AS_GetRecords also logs in again. With an empty
                        // ProviderName, "select ?" bound to 8 gives the single row "8".
                        Assert.Equal("8", proxy.AS_GetRecords("", -1, out registros, 0, "select ?", ref parametros, ref owner));
                }

                [Fact]
                public void Tras_reinicio_Generic_avisa_la_inactividad()
                {
                        AppServerProxy proxy = Conectar("eva", "clave");
                        servidor.Reiniciar();
                        // Unlike EjecutarSQL and AS_GetRecords, Generic is expected not to log in
                        // again and to report the lost session as inactivity.
                        COMException e = Assert.Throws<COMException>(() => proxy.Generic(DBNull.Value, out salida));
                        Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                }

                [Fact]
                public void Tras_reinicio_un_ingreso_rechazado_da_su_error()
                {
                        AppServerProxy proxy = Conectar("eva", "");
                        servidor.Reiniciar();
                        // The stored password is empty, so the new login after the restart fails.
                        // The server's login error is expected to surface as the COMException
                        // message.
                        COMException e = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new Object[] { "select 7" }, out salida, out error));
                        Assert.Equal("Usuario o clave no validos", e.Message);
                }
        }
}
