/*
 * Runs one monitoring pass against a MySQL database and a controller reached at
 * LocationManager.URLControlador. Each open alert is posted to LocationManager.URL. The newest
 * open climate sample is compared with stored thresholds to set two fan outputs, and bright light
 * raises a single reason 6 alert. A network pin then follows recent reason 1 activity. Each stage
 * opens its own connection and catches its own failures, and the static lastEstadoRouter keeps the
 * last network pin state between passes so the pin request is sent only on a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using MySql.Data.MySqlClient;
using JallaNix.DTO.LaundryOS;

namespace JallaNix.Processes
{
    public class ProcessP3 : Process
    {
        /// <summary>
        /// Static, so it is shared by every instance and every pass. It is null until the first
        /// pass, so the first enablePinNet call always sends. It is set only after enablePinNet
        /// returns without throwing, so a failed request is retried on the next pass.
        /// </summary>
        public static bool? lastEstadoRouter;

        /// <summary>
        /// The stages run in a fixed order: alerts, then climate outputs, then the network pin. The
        /// outer catch discards anything the inner handlers miss, so the method never throws.
        /// </summary>
        public void run()
        {

            try
            {

                // Returns an empty list, never null, when the query fails, so the Count check is
                // enough.
                List<Alertas> lstAlertas = retrieveAlertas();
                if (lstAlertas.Count > 0)
                {
                    this.sendNotifications(lstAlertas);
                }

                // Null when no matching sample row exists or the first query fails. If the
                // threshold read fails after the sample was read, the object comes back with its
                // thresholds unset.
                Temperatura dataTemp = retrieveTemperaturas();
                if (dataTemp != null)
                {
                    // Each reading maps to a band: below the first threshold is 1, from the first
                    // up to but not including the second is 2, and at or above the second is 3.
                    // Example: T1 20, T2 28 and temperatura 25 give 2; H1 40, H2 70 and humidade
                    // 75 give 3.
                    int PinTemp = 0, PinHum = 0, PinSaida = 0;
                    if (dataTemp.temperatura < dataTemp.T1)
                    {
                        PinTemp = 1;
                    }
                    else if ((dataTemp.temperatura >= dataTemp.T1) &&
                             (dataTemp.temperatura < dataTemp.T2))
                    {
                        PinTemp = 2;
                    }
                    else
                    {
                        PinTemp = 3;
                    }

                    if (dataTemp.humidade < dataTemp.H1)
                    {
                        PinHum = 1;
                    }
                    else if ((dataTemp.humidade >= dataTemp.H1) &&
                             (dataTemp.humidade < dataTemp.H2))
                    {
                        PinHum = 2;
                    }
                    else
                    {
                        PinHum = 3;
                    }

                    // The worse band of the two decides the outputs, so the example above gives 3.
                    // Both bands are always 1 to 3, so a switch case always matches.
                    PinSaida = Math.Max(PinTemp, PinHum);
                    // Temperatura INFERIOR ATIVA PIN 1
                    // Temperatura MAIOR QUE T1
                    // Temperatura MAIOR QUE T2
                    switch (PinSaida)
                    {
                        case 1:
                            // Band 1 turns both outputs off.
                            this.enablePin(false, false);
                            break;

                        case 2:
                            // Band 2 turns on only the first output.
                            this.enablePin(true, false);
                            break;

                        case 3:
                            // Band 3 turns on both outputs, sending s1=1 and s2=1.
                            this.enablePin(true, true);
                            break;
                    }
                    // Nothing in this class marks the sample row acknowledged, so the same bright
                    // reading can reach this check again on later passes.
                    if (dataTemp.luminosidade > 20)
                    {
                        Alertas a = new Alertas();
                        a.DataHora = DateTime.Now;
                        a.ReasonID = 6;
                        List<Alertas> lstAlertasLuz = new List<Alertas>();
                        lstAlertasLuz.Add(a);
                        try
                        {
                            using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                            {
                                connection.Open();

                               // Counts open (ack = 0) reason 6 alerts. A stat row and a new alert
                               // are inserted only when none exist, so repeated bright readings do
                               // not stack alerts.
                               string SQL1 = "SELECT count(*) as valor FROM gcm_alertas WHERE reasonID = @reasonID and ack = 0";
                                string SQL2 = "insert into gcm_alertas_stat (reasonID) values (@reasonID)";
                                string SQL3 = "insert into gcm_alertas (reasonID) values (@reasonID)";

                                MySqlCommand Command = new MySqlCommand(SQL1, connection);
                                Command.Parameters.AddWithValue("@reasonID", 6);
                                MySqlDataReader dr = Command.ExecuteReader();

                                int Existe = 0;
                                if (dr.Read())
                                {
                                    Existe = dr.GetInt32(0);
                                }
                                // Closes the reader before another command runs on the same
                                // connection.
                                dr.Close();

                                // The two inserts run outside a transaction, so a failure between
                                // them leaves only the stat row.
                                if(Existe == 0) 
                                {
                                    Command = new MySqlCommand(SQL2, connection);
                                    Command.Parameters.AddWithValue("@reasonID", 6);
                                    Command.ExecuteNonQuery(); 
                                    Command = new MySqlCommand(SQL3, connection);
                                    Command.Parameters.AddWithValue("@reasonID", 6);
                                    Command.ExecuteNonQuery(); 
                                }

                                connection.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                        }                        
                    }
                }
                // retirar router de pausa
                try
                {
                    // The pin is on when any reason 1 row in gcm_alertas_stat falls in the last 15
                    // minutes, and off otherwise.
                    using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                    {
                        connection.Open();

                        string SQL1 = "SELECT count(*) as valor FROM gcm_alertas_stat WHERE reasonID = 1 and dthora between @dt1 and @dt2";
                    
                    
                        MySqlCommand Command = new MySqlCommand(SQL1, connection);
                        DateTime dtFim = DateTime.Now;
                        // The window is the 15 minutes ending now, inclusive at both ends since
                        // SQL BETWEEN is inclusive. Example: a stat at 10:05 keeps the pin on at a
                        // 10:12 pass (window 09:57 to 10:12) and lets it turn off at 10:21 (window
                        // 10:06 to 10:21).
                        DateTime dtInic = DateTime.Now.Subtract(new TimeSpan(0, 15, 0));

                        Command.Parameters.AddWithValue("@dt1", dtInic);
                        Command.Parameters.AddWithValue("@dt2", dtFim);
                        MySqlDataReader dr = Command.ExecuteReader();

                        int Existe = 0;
                        if (dr.Read())
                        {
                            Existe = dr.GetInt32(0);
                        }
                        dr.Close();

                        // If enablePinNet throws, control jumps to the catch before
                        // lastEstadoRouter is assigned, so the stored state stays unchanged.
                        if (Existe == 0)
                        {
                            enablePinNet(false);
                            lastEstadoRouter = false;
                        }
                        else
                        {
                            enablePinNet(true);
                            lastEstadoRouter = true;
                        }

                        connection.Close();
                    }

                }
                catch (Exception ex)
                {

                }


               

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Only the pairs 0/0, 1/0 and 1/1 can be sent, because saida2 is read only when saida1 is
        /// true.
        /// </summary>
        private void enablePin(bool saida1, bool saida2)
        {
            HttpStatusCode httpStatusCode;
            string url = LocationManager.URLControlador + "/FanController.php";
            NameValueCollection data = new NameValueCollection();
            data.Add("admin", "YOUR_CONTROLLER_PASSWORD");
            string method = "GET";
            if (saida1)
            {
                if (saida2)
                {
                    data.Add("s1", "1");
                    data.Add("s2", "1");
                }
                else
                {
                    data.Add("s1", "1");
                    data.Add("s2", "0");                    
                }
            }
            else
            {
                data.Add("s1", "0");
                data.Add("s2", "0");
            }

            // Errors, including error statuses that make GetResponse throw, are discarded; the
            // next pass sends the outputs again.
            try
            {
                SendHTTPRequest(data, method, url, out httpStatusCode);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Skips the request when the wanted state matches the recorded one. A null
        /// lastEstadoRouter matches neither branch, so the request goes out.
        /// </summary>
        private void enablePinNet(bool ativar)
        {
            if (ativar && lastEstadoRouter == true)
            {
                return;
            }
            else if (!ativar && lastEstadoRouter == false)
            {
                return;
            }
            HttpStatusCode httpStatusCode;
            string url = LocationManager.URLControlador + "/NetController.php";
            NameValueCollection data = new NameValueCollection();
            data.Add("admin", "YOUR_CONTROLLER_PASSWORD");
            string method = "GET";
            if (ativar)
            {
                data.Add("P9_41", "1");
            }
            else
            {
                data.Add("P9_41", "0");
            }
            

            // Not wrapped in a try, so a failure reaches the catch in run.
            SendHTTPRequest(data, method, url, out httpStatusCode);
        }


        /// <summary>
        /// Alerts with a reason outside 1 to 8 are skipped. Only reason 1 alerts are removed here,
        /// and only after an OK post; the others stay open as far as this method goes.
        /// </summary>
        private void sendNotifications(List<Alertas> lstAlertas)
        {
            // Despite its name, ends up holding the latest reason 1 timestamp; MinValue means none
            // was seen.
            DateTime dtMinAlerta = DateTime.MinValue;

            foreach (Alertas a in lstAlertas)
            {
                if (a.ReasonID >= 1 && a.ReasonID <= 8)
                {
                    try
                    {
                        // Recorded before the post, so a reason 1 alert still moves the delay even
                        // when its post fails.
                        if (a.ReasonID == 1 &&
                            a.DataHora > dtMinAlerta)
                        {
                            dtMinAlerta = a.DataHora;
                        }
                        HttpStatusCode httpStatusCode;
                        NameValueCollection data = new NameValueCollection();
                        data.Add("reasonID", a.ReasonID.ToString());
                        // DateTime.ToString uses the current culture's format.
                        data.Add("dthora", a.DataHora.ToString());
                        string method = "POST";
                        string url = LocationManager.URL;
                        this.SendHTTPRequest(data, method, url, out httpStatusCode);
                        // Deletes every open reason 1 alert, not just this one, so later reason 1
                        // alerts in the list find nothing left to delete.
                        if (httpStatusCode == HttpStatusCode.OK && a.ReasonID == 1)
                        {
                            try
                            {
                                using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                                {
                                    connection.Open();

                                    string SQL = "delete from gcm_alertas where reasonID = 1 and ack = 0";
                                    MySqlCommand Command = new MySqlCommand(SQL, connection);
                                    Command.ExecuteNonQuery();

                                    connection.Close();
                                }

                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // Example: reason 1 alerts at 09:10 and 09:40 leave 09:40 here, so the delay row with
            // ID 1 is set to 10:10.
            if (dtMinAlerta > DateTime.MinValue)
            {
                // adicionar 30 minutos
                dtMinAlerta = dtMinAlerta.AddMinutes(30);
                try
                {
                    using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                    {
                        connection.Open();

                        string SQL = "update delay set data = @dt where ID = 1";
                        MySqlCommand Command = new MySqlCommand(SQL, connection);
                        Command.Parameters.AddWithValue("@dt", dtMinAlerta);
                        Command.ExecuteNonQuery();

                        connection.Close();
                    }

                }
                catch (Exception ex)
                {
                }
            }
        }
        
        /// <summary>
        /// Builds one Temperatura from the newest open sample, skipping rows with t of 9999 or
        /// more, plus the first threshold row.
        /// </summary>
        private Temperatura retrieveTemperaturas()
        {
            Temperatura dataTemp = null;
            try
            {

                using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                {
                    connection.Open();

                
                    // GetInt32 on a null column throws, which ends the read with whatever was
                    // filled in so far.
                    string SQL = "select t, h, l from gcm_temperatura where ack = 0 and t < 9999 order by hour desc LIMIT 1";
                    MySqlCommand Command = new MySqlCommand(SQL, connection);
                    MySqlDataReader dr = Command.ExecuteReader();

                    if (dr.Read())
                    {
                        dataTemp = new Temperatura();
                        dataTemp.temperatura = dr.GetInt32(0);
                        dataTemp.humidade = dr.GetInt32(1);
                        dataTemp.luminosidade = dr.GetInt32(2);
                    }
                    dr.Close();

                    SQL = "select t1, t2, h1, h2 from gcm_treshold LIMIT 1";
                    Command = new MySqlCommand(SQL, connection);
                    dr = Command.ExecuteReader();

                    // Thresholds are read only when a sample exists. Without a threshold row, T1
                    // to H2 keep whatever values Temperatura starts with.
                    if (dataTemp != null && dr.Read())
                    {
                        dataTemp.T1 = dr.GetInt32(0);
                        dataTemp.T2 = dr.GetInt32(1);
                        dataTemp.H1 = dr.GetInt32(2);
                        dataTemp.H2 = dr.GetInt32(3);                        
                    }

                    dr.Close();

                    connection.Close();                
                }

            }
            catch (Exception ex)
            {
            }
            return dataTemp;
        }

        /// <summary>
        /// Reads every open alert, oldest first. An exception part way through returns the alerts
        /// read so far.
        /// </summary>
        private List<Alertas> retrieveAlertas()
        {
            List<Alertas> lstAlertas = new List<Alertas>();
            try
            {

                using (MySqlConnection connection = new MySqlConnection(LocationManager.ConnectionStringLaundryOS))
                {
                    connection.Open();


                    string SQL = "select reasonID, dthora from gcm_alertas where ack = 0 order by dthora asc";
                    MySqlCommand Command = new MySqlCommand(SQL, connection);
                    MySqlDataReader dr = Command.ExecuteReader();

                    while (dr.Read())
                    {
                        Alertas a = new Alertas();
                        a.ReasonID = dr.GetInt32(0);
                        a.DataHora = dr.GetDateTime(1);
                        lstAlertas.Add(a);
                    }
                
                    // The reader is never closed explicitly; disposing the connection ends it.
                    connection.Close();
                }

            }
            catch (Exception ex)
            {
            }
            return lstAlertas;
        }


        /// <summary>
        /// Escapes each value with Uri.EscapeDataString and joins the pairs as key=value&amp;,
        /// leaving a trailing ampersand: s1 1 and s2 0 give s1=1&amp;s2=0&amp;. GET puts the pairs
        /// in the query string, POST sends them as the body, and any other method sends them
        /// nowhere.
        /// </summary>
        private string SendHTTPRequest(NameValueCollection data, string method, string url, out HttpStatusCode httpStatusCode)
        {
            StringBuilder sb = new StringBuilder();

            // Keys are not escaped. The indexer joins repeated values for one key with commas, and
            // a null value makes EscapeDataString throw.
            foreach (string key in data)
            {
                sb.Append(key + "=" + Uri.EscapeDataString(data[key]) + "&");
            }            


            if (method == "GET" && data.Count > 0)
            {
                url += "?" + sb.ToString();
            }


            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = method;
            httpWebRequest.Accept = "*/*";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";

            if (method == "POST")
            {
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (BinaryWriter requestWriter = new BinaryWriter(memoryStream))
                        {
                            // The escaped text is plain ASCII, so windows-1252 writes it byte for
                            // byte.
                            requestWriter.Write(Encoding.GetEncoding("windows-1252").GetBytes(sb.ToString()));
                            memoryStream.WriteTo(requestStream);
                        }
                    }
                }
            }


            return GetWebResponse(httpWebRequest, out httpStatusCode);
        }

        /// <summary>
        /// Only a 200 response has its body read, in 256-character chunks; other success statuses
        /// return null, and error statuses make GetResponse throw first.
        /// </summary>
        private string GetWebResponse(HttpWebRequest httpWebRequest, out HttpStatusCode httpStatusCode)
        {
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                httpStatusCode = httpWebResponse.StatusCode;
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {
                            StringBuilder result = new StringBuilder();
                            char[] cbuffer = new char[256];
                            int r = streamReader.Read(cbuffer, 0, 256);
                            while (r > 0)
                            {
                                result.Append(cbuffer, 0, r);
                                r = streamReader.Read(cbuffer, 0, 256);
                            }
                            streamReader.Close();

                            return result.ToString();
                        }
                    }
                }
                return null;
            }
        }


    }
}
