/*
 * Exposes a session-based WCF application service to COM clients as a proxy object. Each COM call
 * unpacks variant arguments into object arrays, forwards them over the channel held in com, and
 * turns WCF failures into COMException. Callers must call Set_Appserver to build the channel and
 * then ProgramLogin, whose input is kept so InicializaServer can rebuild the channel and replay
 * the login when a call fails with a communication or timeout error. Some methods retry once after
 * that reconnect, while others only report the failure with a session-expired notice. Dispose
 * closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using AppServerClient.ServiceReference;
using Midas;
using System.ServiceModel;

namespace AppServerClient
{   
        /// <summary>
        /// COM-visible contract for the operations that are not part of Midas.IAppServer; the fixed
        /// Guid keeps the interface identity stable for registered COM clients.
        /// </summary>
        [ComVisible(true)]
	    [Guid("6B3F1434-26CF-4A81-B163-A884A14811C4")]
        public interface IAppServerProxy
        {
                /// <summary>
                /// Must run before any other member, because it creates the channel that every call
                /// goes through.
                /// </summary>
                void Set_Appserver(string host, string port);
                Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
                Int32 Generic(Object pDataIN, out Object pDataOUT);
                DateTime BuscarFechaServidor();
                void ActualizarSalidas(string pStCodProg);
                void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
                Int32 GenerarRMT(Object pDataIN);
                void AsignaEmpresa(Object pDataIN);
                Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
        }

        /// <summary>
        /// AutoDual lets COM clients reach all public members of the class, including the
        /// IAppServer provider calls, through early and late binding.
        /// </summary>
        [ComVisible(true)]
        [Guid("940425EA-BB73-4400-9D65-53607EF9F246")]
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [ProgId("KNmCpafsBD.KNmCpafs")]
        public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
        {
                /// <summary>
                /// Channel to the service; it is null until Set_Appserver runs and is replaced on
                /// every reconnect.
                /// </summary>
                IAppService com;
                /// <summary>
                /// Last login payload, stored by ProgramLogin and replayed by InicializaServer;
                /// g_data_out and g_Txterror only hold the replay's outputs.
                /// </summary>
                private Object g_data_in;
                private Object g_data_out;
                private string g_Txterror;
                /// <summary>
                /// Endpoint remembered from Set_Appserver so that a reconnect targets the same host
                /// and port.
                /// </summary>
                private string g_host;
                private string g_port;
                /// <summary>
                /// Session-expired notice, appended to the exception type name when a timeout or
                /// connection loss is reported instead of retried.
                /// </summary>
                private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

                /// <summary>
                /// Leaves com null, so every call fails until Set_Appserver has been called.
                /// </summary>
                public AppServerProxy()
                {

                }

                /// <summary>
                /// The service contract requires a session, so a fresh channel is not usable until
                /// the stored login is replayed on it. A return of 1 from ProgramLogin ends in a
                /// COMException carrying the server's error text, and the caller's retry never
                /// runs.
                /// </summary>
                private void InicializaServer()
                {
                        Set_Appserver(g_host, g_port);
                        if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
						{	
							throw new COMException(g_Txterror);
						}
                }

                #region IAppServer Members
                /// <summary>
                /// Connection and timeout errors lead to one reconnect and one retry. An exception
                /// thrown by the retry itself leaves the catch block unwrapped.
                /// </summary>
                public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
                {
                        // FaultException derives from CommunicationException, so its catch must
                        // stay first; otherwise server-side faults would be treated as lost
                        // connections and trigger a reconnect.
                        try
                        {
                                Object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                                
                                // A null result is returned as DBNull.Value, which COM callers
                                // receive as a Null variant rather than an Empty one.
                                if (obj == null)
                                        return System.DBNull.Value;
                                else
                                        return obj;
                        }
                        catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException) 
                        {	
							InicializaServer();
							Object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
							if (obj == null)
                                    return System.DBNull.Value;
                            else
                                    return obj;
						}
						catch (System.TimeoutException)
						{
							InicializaServer();
							Object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
							if (obj == null)
                                    return System.DBNull.Value;
                            else
                                    return obj;
						}
						catch (Exception e)
						{	
							// Any other failure becomes a COMException whose text is the exception
							// type name joined directly to its message. This includes a
							// NullReferenceException when Set_Appserver was never called.
							throw new COMException( e.GetType().FullName + e.Message); 
						
						}			
                }

                /// <summary>
                /// Normalises the variant arguments before the call: a null CommandText becomes "",
                /// and Params is always sent as an array. For example, Params = 7 is sent as {7},
                /// DBNull as {""}, and an existing object[] is sent as it is.
                /// </summary>
                public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
                {
                        if (CommandText == null)
                                CommandText = "";

                        if (Params is DBNull)
                                Params = "";

                        Object[] aTemp;
                        if (Params is Object[] && (!(Params is DBNull)))
                                aTemp = (Object[])Params;
                        else
                        {
                                aTemp = new Object[1];
                                aTemp[0] = Params;
                        }
                        
						Object obj;
						try
                        {
								obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aTemp, ref OwnerData);
								// On success the caller's Params is replaced by an empty string,
								// so values the service writes back into aTemp are not passed
								// back.
								Params = "";
                                return obj;
                        }
                        catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException) 
                        {	
							// The retry reuses the same normalised aTemp and OwnerData after the
							// reconnect.
							InicializaServer();
							obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aTemp, ref OwnerData);
							Params = "";
                            return obj;
						}
						catch (System.TimeoutException)
						{
							InicializaServer();
							obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aTemp, ref OwnerData);
							Params = "";
                            return obj;
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + e.Message); 
						
						}	
                }

                /// <summary>
                /// The cast comes before the try, so a Data value that is neither DBNull nor an
                /// object[] reaches the caller as InvalidCastException, not COMException.
                /// </summary>
                public object AS_DataRequest(string ProviderName, object Data)
                {
                        
                        Object[] aTemp;

                        if (!(Data is DBNull))
                                aTemp = (Object[])Data;
                        else
                        {
                                // DBNull is sent as a one-element array holding an empty string.
                                aTemp = new Object[1];
                                aTemp[0] = "";
                        }

                        try
                        {
                                return com.AS_DataRequest(ProviderName, aTemp);
                        }
                        catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException) 
                        {	
							InicializaServer();
							return com.AS_DataRequest(ProviderName, aTemp);
						}
						catch (System.TimeoutException e)
						{
							// Unlike a connection loss, a timeout here is not retried; the caller
							// gets the type name followed by the session-expired notice.
							throw new COMException(e.GetType().FullName + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + e.Message); 
						}	
                }

                /// <summary>
                /// Connection loss is retried once after a reconnect; a timeout is reported with
                /// the session-expired notice.
                /// </summary>
                public object AS_GetProviderNames()
                {
                    try
                    {
                            return com.AS_GetProviderNames();
                    }
                    catch (System.ServiceModel.FaultException e)
					{	
						throw new COMException(e.Message);
					}
					catch (System.ServiceModel.CommunicationException) 
                    {	
						InicializaServer();
						return com.AS_GetProviderNames();
					}
					catch (System.TimeoutException e)
					{
						throw new COMException(e.GetType().FullName + Message); 
					}
					catch (Exception e)
					{	
						throw new COMException( e.GetType().FullName + e.Message); 
					}	
                }

                /// <summary>
                /// Same error mapping as AS_GetProviderNames; OwnerData passes through both the
                /// first call and the retry.
                /// </summary>
                public object AS_GetParams(string ProviderName, ref object OwnerData)
                {
                    try
                    {
                            return com.AS_GetParams(ProviderName, ref OwnerData);
                    }
                    catch (System.ServiceModel.FaultException e)
					{	
						throw new COMException(e.Message);
					}
					catch (System.ServiceModel.CommunicationException) 
                    {	
						InicializaServer();
						return com.AS_GetParams(ProviderName, ref OwnerData);
					}
					catch (System.TimeoutException e)
					{
						throw new COMException(e.GetType().FullName + Message); 
					}
					catch (Exception e)
					{	
						throw new COMException( e.GetType().FullName + e.Message); 
					}	
                }

                /// <summary>
                /// Row and RequestType are forwarded untouched; the retry and the timeout reporting
                /// follow AS_GetProviderNames.
                /// </summary>
                public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
                {
                    try
                    {
                            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                    }
                    catch (System.ServiceModel.FaultException e)
					{	
						throw new COMException(e.Message);
					}
					catch (System.ServiceModel.CommunicationException) 
                    {	
						InicializaServer();
						return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
					}
					catch (System.TimeoutException e)
					{
						throw new COMException(e.GetType().FullName + Message); 
					}
					catch (Exception e)
					{	
						throw new COMException( e.GetType().FullName + e.Message); 
					}	
                }

                /// <summary>
                /// Has no retry path: connection errors are rethrown with their own message, and
                /// after any failure Params and OwnerData keep the values they had before the call.
                /// </summary>
                public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
                {
                    try
                    {
                            com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                    }
                    catch (System.ServiceModel.FaultException e)
					{	
						throw new COMException(e.Message);
					}
					catch (System.ServiceModel.CommunicationException e) 
                    {	
						throw new COMException(e.Message);
					}
					catch (System.TimeoutException e)
					{
						throw new COMException(e.GetType().FullName + Message); 
					}
					catch (Exception e)
					{	
						throw new COMException( e.GetType().FullName + e.Message); 
					}	
                }
                #endregion

                /* SISTEMAS */
#region SISTEMAS
				public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
				{
						try
						{
								// Stored before the cast and the call, so even a failed login
								// leaves this payload for later reconnects to replay.
								g_data_in = p_data_in;
								Object[] DataIn = (Object[])p_data_in;

								Object[] DataOut;
								// The service's return code is passed through unchanged;
								// InicializaServer treats 1 as failure.
								Int32 RetSocket = com.ProgramLogin(DataIn, out DataOut, out p_txtError);	

								p_data_out = DataOut;
								return RetSocket;
						}
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	
								// Connection failures here return 1, the failure code, with the
								// message in p_txtError instead of throwing, so InicializaServer
								// raises it and the retried call never runs on a dead session.
								p_data_out = 0;
								p_txtError = e.Message;
								return 1;
						}
						catch (System.TimeoutException e)
						{
								// Timeouts follow the same return-1 path as the connection
								// failures above.
								p_data_out = 0;
								p_txtError = e.Message; 
								return 1;
						}
						catch (Exception e)
						{	
								// Anything else becomes a COMException holding only the message,
								// including an InvalidCastException when p_data_in is not an
								// object[].
								throw new COMException(e.Message); 
						}				
				}
				#endregion

                /* Generico */
				#region Generico
				public Int32 Generic(Object pDataIN, out Object pDataOUT)
				{
				        // DBNull input is sent as {""}. Any other value must already be an
				        // object[], and because this cast is outside the try, a wrong type raises
				        // InvalidCastException directly.
				        Object[] DataIn;
                        if (pDataIN is DBNull)
                        {
								DataIn = new Object[1];
								DataIn[0] = "";
                        }
                        else
								DataIn = (Object[])pDataIN;

                        try
                        {
								Object[] DataOut;
								Int32 RetSocket = com.Generic(DataIn, out DataOut);
								pDataOUT = DataOut;
								return RetSocket;
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	
							// Neither connection loss nor a timeout is retried here; both report
							// the session-expired notice.
							throw new COMException(e.GetType().FullName + Message); 
						}
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + e.Message); 
						}						
				}
				#endregion
				
               	/* FECHA SERVIDOR */
                #region FECHA SERVIDOR
                public DateTime BuscarFechaServidor()
                {
                        // Returns the date and time reported by the service, not the local clock.
                        // Failures are never retried, and messages use a double-space separator.
                        try
                        {
                                return com.BuscarFechaServidor();
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	throw new COMException(e.GetType().FullName + "  " + Message); }
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + "  " + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + "  " + e.Message); 
						}	
                }
                #endregion FECHA SERVIDOR

				#region ActualizarSalidas
				/// <summary>
				/// Forwards the code unchanged and uses the same no-retry error mapping as
				/// BuscarFechaServidor.
				/// </summary>
				public void ActualizarSalidas(string pStCodProg)
				{
						
                        try
                        {
                                com.ActualizarSalidas(pStCodProg);	
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	throw new COMException(e.GetType().FullName + "  " + Message); }
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + "  " + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + "  " + e.Message); 
						}	
				}
				#endregion ActualizarSalidas
                
				public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
				{
						Object[] DataOut;

                        try
                        {
								// The cast is inside the try, so a non-array pArrPrograma surfaces
								// as a COMException naming InvalidCastException.
								Object[] DataIn = (Object[])pArrPrograma;
								com.BuscarPathProgramaArreglo(DataIn,pStParams,pStTipUsua,pStCodUsua,out DataOut);
								pDataOUT = DataOut;
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	throw new COMException(e.GetType().FullName + "  " + Message); }
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + "  " + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + "  " + e.Message); 
						}						
				}

				/// <summary>
				/// Returns the service's integer result unchanged; connection loss and timeouts are
				/// not retried.
				/// </summary>
				public Int32 GenerarRMT(Object pDataIN)
				{
                        try
                        {
								Object[] DataIn = (Object[])pDataIN;
								return com.GenerarRMT(DataIn);
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	throw new COMException(e.GetType().FullName + "  " + Message); }
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + "  " + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + "  " + e.Message); 
						}						
				}

				/// <summary>
				/// Returns nothing, so any failure, including a non-array input, reaches the caller
				/// only as a COMException.
				/// </summary>
				public void AsignaEmpresa(Object pDataIN)
				{
                        try
                        {
								Object[] DataIn = (Object[])pDataIN;
								com.AsignaEmpresa(DataIn);
                        }
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException e) 
                        {	throw new COMException(e.GetType().FullName + "  " + Message); }
						catch (System.TimeoutException e)
						{
							throw new COMException(e.GetType().FullName + "  " + Message); 
						}
						catch (Exception e)
						{	
							throw new COMException( e.GetType().FullName + "  " + e.Message); 
						}						
				}

				/// <summary>
				/// Retries once after a reconnect on connection loss or timeout; pDataOUT and
				/// pStError come from whichever attempt completed.
				/// </summary>
				public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
				{
						
						Object[] DataIn;
						Int32 RetSocket;
						Object[] DataOut;

				    	try
                        {
								DataIn = (Object[])pDataIN;
								RetSocket = com.EjecutarSQL(DataIn, out DataOut, out pStError);										
								pDataOUT = DataOut;

								return RetSocket;
						}
						catch (System.ServiceModel.FaultException e)
						{	
							throw new COMException(e.Message);
						}
						catch (System.ServiceModel.CommunicationException) 
						{	 
							InicializaServer();
							// The input is cast again because the earlier assignment happened
							// inside the try.
							DataIn = (Object[])pDataIN;
							RetSocket = com.EjecutarSQL(DataIn, out DataOut, out pStError);										
							pDataOUT = DataOut;

							return RetSocket;
						}
						catch (System.TimeoutException)
						{
							InicializaServer();
							DataIn = (Object[])pDataIN;
							RetSocket = com.EjecutarSQL(DataIn, out DataOut, out pStError);										
							pDataOUT = DataOut;

							return RetSocket;
						}
						catch (Exception e)
						{	
							// Also covers the InvalidCastException raised by the first cast when
							// pDataIN is not an object[].
							throw new COMException(e.GetType().FullName + "  " + e.Message); 
						}						
				}

                #region Set_Appserver

                /// <summary>
                /// Host and port are stored before the channel is built, so InicializaServer
                /// reconnects to this endpoint.
                /// </summary>
                public void Set_Appserver(string host, string port)
                {
                        g_host = host;
                        g_port = port;

                        // Every call replaces the channel. The previous one, possibly faulted,
                        // is aborted first so channels do not pile up across retries.
                        if (com != null)
                                ((System.ServiceModel.IClientChannel)com).Abort();
                        // A new channel opens a new server session, so ProgramLogin must be called
                        // on it before other operations, as InicializaServer does.
                        com = new ServiceWrapper<IAppService>(host, port).Channel;
                }

                private void OnChannelFaulted(object sender, EventArgs e)
                {
                }
                #endregion

                #region IDisposable

                /// <summary>
                /// A faulted WCF channel cannot be closed gracefully because Close throws, so it is
                /// aborted; otherwise Close shuts it down in an orderly way. com keeps its
                /// reference afterward.
                /// </summary>
                public void Dispose()
                {
                        if (com != null)
                        {
                            if ((com as System.ServiceModel.IClientChannel).State == CommunicationState.Faulted)
                            {
                                ((System.ServiceModel.IClientChannel)com).Abort();
                            }
                            else
                            {
                                ((System.ServiceModel.IClientChannel)com).Close();
                            }
                        }

                }

                #endregion


        }
}
