// Stand-in for the application server: the IKNmCpafsWCF service on an in-memory SQLite database.
// Under Mono an object slot cannot carry an array, so rows travel as text: a line a row, values
// separated by tabs.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using AppServerClient.ServiceReference;

namespace AppServer
{
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
        public class AppService : IAppService
        {
                // One database for every session; every table is a provider of the same name.
                static SqliteConnection db;
                string usuario;
                string empresa;

                static void Main(string[] args)
                {
                        Abrir(int.Parse(args[0]));
                        Console.WriteLine("AppServer en net.tcp://localhost:" + args[0] + "/");
                        Thread.Sleep(Timeout.Infinite);
                }

                /// <summary>Opens the service on net.tcp://localhost:PORT/ and returns its host.</summary>
                public static ServiceHost Abrir(int puerto)
                {
                        if (db == null)
                        {
                                db = new SqliteConnection("Data Source=:memory:");
                                db.Open();
                                Filas("create table salidas (usuario, programa, fecha)", null, -1);
                        }
                        ServiceHost host = new ServiceHost(typeof(AppService));
                        host.AddServiceEndpoint(typeof(IAppService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
                        host.Open();
                        return host;
                }

                /// <summary>Runs sql with valores bound in order to its ? and returns at most max rows (all when max &lt; 0).</summary>
                static List<object> Filas(string sql, object[] valores, int max)
                {
                        List<object> filas = new List<object>();
                        lock (db)
                        using (SqliteCommand cmd = new SqliteCommand(sql, db))
                        {
                                if (valores != null)
                                        foreach (object valor in valores)
                                                cmd.Parameters.Add(new SqliteParameter { Value = valor });
                                using (SqliteDataReader r = cmd.ExecuteReader())
                                        while ((max < 0 || filas.Count < max) && r.Read())
                                        {
                                                string[] fila = new string[r.FieldCount];
                                                for (int i = 0; i < fila.Length; i++)
                                                        fila[i] = Convert.ToString(r.GetValue(i));
                                                filas.Add(string.Join("\t", fila));
                                        }
                        }
                        return filas;
                }

                public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
                {
                        if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
                        {
                                pDataOUT = null;
                                pStError = "Usuario o clave no validos";
                                return 1;
                        }
                        usuario = (string)pDataIN[0];
                        pDataOUT = new object[] { usuario };
                        pStError = "";
                        return 0;
                }

                public int Generic(object[] pDataIN, out object[] pDataOUT)
                {
                        List<object> datos = new List<object> { usuario, empresa };
                        datos.AddRange(pDataIN);
                        pDataOUT = datos.ToArray();
                        return 0;
                }

                public DateTime BuscarFechaServidor()
                {
                        return DateTime.Now;
                }

                public void ActualizarSalidas(string pStCodProg)
                {
                        Filas("insert into salidas values (?, ?, ?)", new object[] { usuario, pStCodProg, DateTime.Now }, -1);
                }

                public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
                {
                        pDataOUT = new object[pArrPrograma.Length];
                        for (int i = 0; i < pArrPrograma.Length; i++)
                                pDataOUT[i] = string.IsNullOrEmpty(pStParams) ? pArrPrograma[i] + ".exe" : pArrPrograma[i] + ".exe " + pStParams;
                }

                public int GenerarRMT(object[] pDataIN)
                {
                        return pDataIN.Length;
                }

                public void AsignaEmpresa(object[] pDataIN)
                {
                        empresa = Convert.ToString(pDataIN[0]);
                }

                public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
                {
                        try
                        {
                                pDataOUT = Filas((string)pDataIN[0], null, -1).ToArray();
                                pStError = "";
                                return 0;
                        }
                        catch (SqliteException e)
                        {
                                pDataOUT = new object[0];
                                pStError = e.Message;
                                return 1;
                        }
                }

                public object AS_GetProviderNames()
                {
                        return string.Join(",", Filas("select name from sqlite_master where type = 'table'", null, -1));
                }

                public object AS_GetParams(string ProviderName, ref object OwnerData)
                {
                        return string.Join("\t", Filas("select name from pragma_table_info(?)", new object[] { ProviderName }, -1));
                }

                public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
                {
                        List<object> filas = Filas(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, Count);
                        RecsOut = filas.Count;
                        return string.Join("\n", filas);
                }

                public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
                {
                        foreach (string fila in Filas("select * from " + ProviderName, null, -1))
                                if (fila.Split('\t')[0] == Convert.ToString(Row))
                                        return fila;
                        return "";
                }

                public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
                {
                        List<string> mensajes = new List<string>();
                        foreach (string linea in ((string)Delta).Split('\n'))
                        {
                                string[] valores = linea.Split('\t');
                                try
                                {
                                        Filas("insert into " + ProviderName + " values (" + string.Join(", ", Array.ConvertAll(valores, v => "?")) + ")", valores, -1);
                                }
                                catch (SqliteException e)
                                {
                                        mensajes.Add(e.Message);
                                        if (MaxErrors >= 0 && mensajes.Count > MaxErrors)
                                                break;
                                }
                        }
                        ErrorCount = mensajes.Count;
                        return ErrorCount == 0 ? null : string.Join("\n", mensajes);
                }

                public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
                {
                        try
                        {
                                Filas(CommandText, Params == null ? null : new object[] { Params }, -1);
                        }
                        catch (SqliteException e)
                        {
                                throw new FaultException(e.Message);
                        }
                }

                public object AS_DataRequest(string ProviderName, object[] Data)
                {
                        return string.Join("\t", Data);
                }
        }
}
