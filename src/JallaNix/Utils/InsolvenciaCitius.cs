/*
 * Looks up payers against an HTTP insolvency-search endpoint, turns the returned HTML into
 * Insolvente records, and can then narrow those records to ones that match rows in the MySQL
 * pagador table. verificaLista calls rawVerifica, which builds the query and sends it through
 * SendHTTPRequest and GetWebResponse, then parses the HTML with HtmlAgilityPack. verifica takes a
 * separate path: checkInsolvencia expects a bare "TRUE" body, and each hit sends a notification
 * email. excluiDesconhecidos is meant to run afterwards on verificaLista's output. No state is
 * kept between calls, so each method builds its own request or connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System.Configuration;

using MySql.Data.MySqlClient;
using System.Collections.Specialized;
namespace JallaNix.Utils
{
    public class InsolvenciaCitius
    {
        /// <summary>
        /// Convenience overload that calls the full version and discards the raw HTML.
        /// </summary>
        public List<Insolvente> verificaLista(List<Pagador> pagadores, bool todos, bool velhos)
        {
            string rawString;
            return verificaLista(pagadores, out rawString, todos, velhos);
        }

        /// <summary>
        /// For each payer, fetches the result page and keeps every span nested two levels inside a
        /// div with class resultadocdital whose markup mentions the payer's or spouse's NIF or
        /// name. rawString ends up holding only the last payer's HTML, and stays empty for an empty
        /// list. The first payer that throws aborts the whole call, so results gathered for earlier
        /// payers are lost.
        /// </summary>
        public List<Insolvente> verificaLista(List<Pagador> pagadores, out string rawString, bool todos, bool velhos)
        {
            List<Insolvente> lst = new List<Insolvente>();
            rawString = string.Empty;
            foreach (Pagador p in pagadores)
            {
                try
                {
                    string html = rawVerifica(p, todos, velhos);
                    rawString = html;

                    HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                    doc.Load(new StringReader(html));

                    HtmlAgilityPack.HtmlNodeCollection divs = doc.DocumentNode.SelectNodes("//div[@class=\"resultadocdital\"]");

                    if (divs != null)
                    {
                        foreach (HtmlAgilityPack.HtmlNode node in divs)
                        {
                            HtmlAgilityPack.HtmlNodeCollection spans = node.SelectNodes("span/span");
                            if (spans == null) continue;

                            foreach (HtmlAgilityPack.HtmlNode node2 in spans)
                            {
                                string txt = node2.InnerHtml.Trim();
                                // A value counts only when IndexOf finds it after the first
                                // character, so a span whose markup starts with the NIF or name is
                                // not kept.
                                if ((p.PagadorNIF != null && txt.IndexOf(p.PagadorNIF) > 0) ||
                                    (p.PagadorConjugeNIF != null && txt.IndexOf(p.PagadorConjugeNIF) > 0) ||
                                    (p.PagadorNome != null && txt.IndexOf(p.PagadorNome) > 0) ||
                                    (p.PagadorConjuge != null && txt.IndexOf(p.PagadorConjuge) > 0)
                                    )
                                {
                                    Insolvente insolvente = new Insolvente();
                                    // Matching used InnerHtml, but the fields are cut from
                                    // InnerText after removing "&nbsp;" and CRLF and collapsing
                                    // runs of two or more whitespace characters into one space.
                                    if (txt.IndexOf("Insolvente") > 0)
                                    {
                                        insolvente.Tipo = TipoInsolvente.Insolvente;
                                        Regex rgx = new Regex(@"\s\s+", RegexOptions.Compiled);
                                        string sem_nbsp = rgx.Replace(node2.InnerText.Replace("&nbsp;", "").Replace("\r\n",""), " ");

                                        int posNIF = sem_nbsp.IndexOf("NIF/NIPC") < 0 ? sem_nbsp.Length : sem_nbsp.IndexOf("NIF/NIPC");
                                        // Name is the text between the first colon and "NIF/NIPC",
                                        // or the end of the text if that label is absent. For
                                        // example, "Insolvente: ABC NIF/NIPC: 123" gives Name
                                        // "ABC".
                                        insolvente.Name = sem_nbsp.Substring(sem_nbsp.IndexOf(":") + 1, posNIF - (sem_nbsp.IndexOf(":") + 1)).Trim();

                                        try
                                        {

                                            // The offset 9 skips the 8-character "NIF/NIPC" plus
                                            // its colon, so the example above yields "123". When
                                            // the label is missing, posNIF equals Length and
                                            // Substring throws, which records "ERRO 01".
                                            insolvente.NIF = sem_nbsp.Substring(posNIF + 9, sem_nbsp.Length - (posNIF + 9)).Trim();
                                        }catch(Exception e)
                                        {
                                            insolvente.NIF = "ERRO 01";
                                        }
                                    }
                                    else
                                    {
                                        // A creditor entry gets everything after the first colon
                                        // as its name, and no NIF is assigned.
                                        if (txt.IndexOf("Credor") > 0)
                                        {
                                            insolvente.Tipo = TipoInsolvente.Credor;
                                            Regex rgx = new Regex(@"\s\s+", RegexOptions.Compiled);
                                            string sem_nbsp = rgx.Replace(node2.InnerText.Replace("&nbsp;", "").Replace("\r\n", ""), " ");
                                            insolvente.Name = sem_nbsp.Substring(sem_nbsp.IndexOf(":") + 1, sem_nbsp.Length - (sem_nbsp.IndexOf(":") + 1)).Trim();
                                        }
                                        else
                                        {
                                            // Any other matching span keeps its whole normalised
                                            // text as the name.
                                            insolvente.Tipo = TipoInsolvente.Outro;

                                            Regex rgx = new Regex(@"\s\s+", RegexOptions.Compiled);
                                            string sem_nbsp = rgx.Replace(node2.InnerText.Replace("&nbsp;", "").Replace("\r\n", ""), " ");

                                            insolvente.Name = sem_nbsp;
                                        }
                                        
                                    }
                                    insolvente.Pagador = p;
                                    lst.Add(insolvente);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rethrows with the payer's name prefixed so the caller can tell which lookup
                    // failed, keeping the original as the inner exception.
                    throw new Exception(p.PagadorNome + ": " + e.Message, e);
                }
            }
            return lst;
        }

        public string rawVerifica(Pagador p, bool todos, bool velhos)
        {
            NameValueCollection nvc = new NameValueCollection();

            if (p.PagadorNIF != null && p.PagadorNIF.Trim().Length > 0)
            {
                nvc.Add("nome", p.PagadorNIF);
                nvc.Add("modo", "nif");
            }
            else
            {
                nvc.Add("nome", p.PagadorNome);
                nvc.Add("modo", "nome");
            }

            nvc.Add("verbose", "1");
            if (!todos)
            {
                nvc.Add("filtro","30");
            }
            else
            {
                nvc.Add("filtro", "todos");
            }

            if (!velhos)
            {
                nvc.Add("sistema", "True");
            }
            else
            {
                nvc.Add("sistema", "False");
            }
            string method = "GET";
            string url = "http://localhost/a.php";
            HttpStatusCode h;
            return SendHTTPRequest(nvc, method, url, out h);
        }

        /// <summary>
        /// Checks every payer and, when either spouse field is set, the spouse too, emailing for
        /// each positive result. The erro output from Email.send is never inspected, so a failed
        /// send goes unnoticed.
        /// </summary>
        public void verifica(List<Pagador> pagadores)
        {
            if (pagadores == null || pagadores.Count <= 0)
            {
                return;
            }
            foreach (Pagador p in pagadores)
            {
                if (checkInsolvencia(p.PagadorNome, p.PagadorNIF))
                {

                    string erro;
                    Email.send("Insolvência", p.PagadorNome + "-" + p.PagadorNIF, "geral@empresa.example", out erro);
                }


                if (p.PagadorConjuge != null || p.PagadorConjugeNIF != null)
                {
                    if (checkInsolvencia(p.PagadorConjuge, p.PagadorConjugeNIF))
                    {
                        string erro;
                        Email.send("Insolvência conjuge", p.PagadorConjuge + "-" + p.PagadorConjugeNIF, "geral@empresa.example", out erro);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same NIF-or-name choice as rawVerifica but without the verbose, filtro and
        /// sistema parameters. The result is true only when the body is exactly "TRUE", compared
        /// case-sensitively with no trimming, so a null body from a non-OK status yields false.
        /// </summary>
        public bool checkInsolvencia(string nome, string nif)
        {
            try
            {
                NameValueCollection nvc = new NameValueCollection();

                if (nif != null && nif.Trim().Length > 0)
                {
                    nvc.Add("nome", nif);
                    nvc.Add("modo", "nif");
                }
                else
                {
                    nvc.Add("nome", nome);
                    nvc.Add("modo", "nome");
                }
                string method = "GET";
                string url = "http://localhost/a.php";

                HttpStatusCode h;
                string resp = SendHTTPRequest(nvc, method, url, out h);
                return "TRUE".Equals(resp);
            }catch(Exception e)
            {
                throw new Exception(nome + ": " + e.Message, e);
            }
        }


        /// <summary>
        /// Encodes every pair as key=value&amp; with a trailing ampersand, escaping values with
        /// Uri.EscapeDataString, which rejects null values. GET appends the string after "?", POST
        /// writes it as the body, and any other method sends no data.
        /// </summary>
        public string SendHTTPRequest(NameValueCollection data, string method, string url, out HttpStatusCode httpStatusCode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (String key in data)
            {
                sb.Append(key + "=" + Uri.EscapeDataString(data[key]) + "&");
            }
            if (method == "GET" && data.Count > 0)
            {
                url = url + "?" + sb.ToString();
            }

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = method;
            httpWebRequest.Accept = "*/*";
            // The form content type is set even for GET, where there is no body.
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";


            if (method == "POST")
            {
                // Send data as a POST in the HTTP Entity Body.
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    using (MemoryStream memStr = new MemoryStream())
                    {

                        using (BinaryWriter binw = new BinaryWriter(memStr))
                        {
                            // BinaryWriter.Write(byte[]) writes the raw Windows-1252 bytes with no
                            // length prefix, and WriteTo then copies the buffered bytes into the
                            // request stream.
                            binw.Write(System.Text.Encoding.GetEncoding(1252).GetBytes(sb.ToString()));

                            memStr.WriteTo(stream);
                        }

                    }
                }
            }

            return GetWebResponse(httpWebRequest, out httpStatusCode);

        }

        /// <summary>
        /// Reads the whole body in 256-character chunks and returns it only for status 200. Error
        /// statuses make GetResponse throw WebException, so null comes back only for other statuses
        /// that do not throw.
        /// </summary>
        private string GetWebResponse(HttpWebRequest httpWebRequest, out HttpStatusCode httpStatusCode)
        {
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                httpStatusCode = httpWebResponse.StatusCode;
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    using (Stream webStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(webStream))
                        {
                            StringBuilder s = new StringBuilder();
                            char[] read = new char[256];
                            int count = reader.Read(read, 0, 256);
                            while (count > 0)
                            {
                                s.Append(read, 0, count);
                                count = reader.Read(read, 0, 256);
                            }
                            reader.Close();
                            return s.ToString();
                        }
                    }
                }
                
            }
            return null;
        }

        /// <summary>
        /// Returns the subset of records that match at least one pagador row whose obs does not
        /// contain "|Excluir|". A record matches by partial name against nome or conjuge, or by
        /// exact NIF against either contribuinte column. One open connection serves every query,
        /// and records whose name and NIF are both blank are dropped without a query.
        /// </summary>
        internal List<Insolvente> excluiDesconhecidos(List<Insolvente> lst)
        {
            List<Insolvente> lst2 = new List<Insolvente>();
            string con = ConfigurationManager.AppSettings["connectionString"];
            using (MySqlConnection dbconn = new MySqlConnection(con))
            {
                dbconn.Open();
                foreach (Insolvente i in lst)
                {
                    bool add = false;
                    bool porNome = false;
                    bool porNIF = false;
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT ");
                    sb.Append("`pagador`.codpagador, ");
                    sb.Append("`pagador`.nome, ");
                    sb.Append("`pagador`.ncontribuinte, ");
                    sb.Append("`pagador`.obs, ");
                    sb.Append("`pagador`.conjuge, ");
                    sb.Append("`pagador`.ncontribuinteconjuge, ");
                    sb.Append("`pagador`.morada ");
                    sb.Append("from pagador ");
                    sb.Append("where obs not like ('%|Excluir|%') and (");

                    // With both name and NIF, the filter becomes "(nome like or conjuge like or
                    // ncontribuinte = @nif or ncontribuinteconjuge = @nif)". With a name only, the
                    // parenthesis closes right after the name terms.
                    if (i.Name.Trim().Length>0)
                    {
                        sb.Append(" `pagador`.nome like (@nome) or conjuge like (@nome) ");
                        if (i.NIF.Trim().Length > 0)
                        {
                            sb.Append(" or ");
                        }
                        else
                        {
                            sb.Append(")");
                        }
                        porNome = true;
                        add = true;

                    }
                    // The NIF terms carry the closing parenthesis for the group opened after
                    // "where obs not like".
                    if (i.NIF.Trim().Length > 0)
                    {
                        sb.Append(" ncontribuinte = @nif ");
                        sb.Append(" or ncontribuinteconjuge = @nif) ");
                        porNIF = true;
                        add = true;
                    }
                
                
                    if (add)
                    {
                        MySqlCommand myCommand = new MySqlCommand(sb.ToString(), dbconn);
                        if (porNome)
                        {
                            // The name is wrapped in % for a substring match, so any % or _ inside
                            // the name also acts as a LIKE wildcard.
                            myCommand.Parameters.AddWithValue("@nome", "%" + i.Name + "%");
                        }
                        if (porNIF)
                        {
                            myCommand.Parameters.AddWithValue("@nif", i.NIF);
                        }
                        MySqlDataReader myReader = myCommand.ExecuteReader();



                        // Only whether a first row exists matters, and the row's columns are never
                        // read.
                        if (myReader.Read())
                        {
                            lst2.Add(i);
                        }
                        myReader.Close();
                    }
                }
                dbconn.Close();
            }
            return lst2;
        }
    }
}
