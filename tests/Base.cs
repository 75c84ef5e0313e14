/*
 * Base class for the xUnit tests. Its constructor empties the main and LaundryOS MySQL tables and
 * deletes the files in the document, mail and stubs folders under /tmp/srsync. The assembly
 * attribute turns off parallel test runs because every test shares those tables and folders. The
 * helpers run parameterised SQL, read single values, count open server connections, gather
 * received mail, and read PDFs through the pdftotext and pdfinfo programs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JallaNix.Tests
{
    // Each test starts from empty tables, no mail, no documents and no stand-in data.
    public abstract class Base
    {
        /// <summary>
        /// Root folder of the test data: documents are under www/web/documentos, delivered mail
        /// under correio/new, and files the tests write for the program under stubs.
        /// </summary>
        protected const string Dados = "/tmp/srsync";
        protected static readonly string Documentos = Path.Combine(Dados, "www", "web", "documentos");
        protected static readonly string ConnectionString = ConfigurationManager.AppSettings["connectionString"];
        protected static readonly string ConnectionStringLaundryOS = ConfigurationManager.AppSettings["connectionStringLaundryOS"];

        /// <summary>
        /// xUnit creates a new instance for each test, so this cleanup runs before every test. Only
        /// files directly inside each folder are deleted, and a folder that does not exist is
        /// skipped.
        /// </summary>
        protected Base()
        {
            foreach (string tabela in new[] { "licenca", "condominio", "conta", "contacondominio", "procurador", "pagador", "modelo", "textos", "modelo2textoscustom", "pendentes", "processamentopdf", "historico" })
            {
                Executa("delete from " + tabela);
            }
            foreach (string tabela in new[] { "gcm_alertas", "gcm_alertas_stat", "gcm_temperatura", "gcm_treshold" })
            {
                ExecutaLaundry("delete from " + tabela);
            }
            foreach (string pasta in new[] { Documentos, Path.Combine(Dados, "correio", "new"), Path.Combine(Dados, "stubs") })
            {
                if (Directory.Exists(pasta))
                {
                    foreach (string f in Directory.GetFiles(pasta)) File.Delete(f);
                }
            }
        }

        protected static void Executa(string sql, params object[] valores)
        {
            executa(ConnectionString, sql, valores);
        }

        protected static void ExecutaLaundry(string sql, params object[] valores)
        {
            executa(ConnectionStringLaundryOS, sql, valores);
        }

        static void executa(string cs, string sql, object[] valores)
        {
            // Every call opens its own connection and disposes it afterwards.
            using (MySqlConnection cn = new MySqlConnection(cs))
            {
                cn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, cn);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text, or null when there is no row or the
        /// value is DB NULL. When cs is not given, the main database is used.
        /// </summary>
        protected static string Valor(string sql, string cs = null)
        {
            using (MySqlConnection cn = new MySqlConnection(cs ?? ConnectionString))
            {
                cn.Open();
                object v = new MySqlCommand(sql, cn).ExecuteScalar();
                return v == null || v is DBNull ? null : Convert.ToString(v);
            }
        }

        // Connections of the program's user that stay open on the server once the pools close their idle ones.
        protected static int Ligacoes()
        {
            // Clearing the pools closes idle pooled connections. The short sleep gives the server
            // time to drop them, so that only connections still held open are counted. Tests
            // compare this count before and after a run.
            MySqlConnection.ClearAllPools();
            System.Threading.Thread.Sleep(200);
            return int.Parse(Valor("select count(*) from information_schema.processlist where user = 'jallanix'"));
        }

        // Messages received by the SMTP server, with their base64 parts and encoded headers decoded.
        protected static List<string> Emails()
        {
            string pasta = Path.Combine(Dados, "correio", "new");
            if (!Directory.Exists(pasta)) return new List<string>();
            // Each file in the folder is one message.
            return Directory.GetFiles(pasta).Select(f =>
            {
                string raw = File.ReadAllText(f);
                StringBuilder sb = new StringBuilder(raw);
                // Decodes each UTF-8 Q-encoded header word: every "=XX" becomes the byte with hex
                // value XX, and any other character becomes its own byte. For example, "=C3=A7"
                // decodes to "ç".
                foreach (Match m in Regex.Matches(raw, @"=\?utf-8\?Q\?([^?]*)\?=", RegexOptions.IgnoreCase))
                    sb.Append("\n" + Encoding.UTF8.GetString(Regex.Matches(m.Groups[1].Value, "=[0-9A-F]{2}|.").Cast<Match>()
                        .Select(c => c.Value.Length == 3 ? Convert.ToByte(c.Value.Substring(1), 16) : (byte)c.Value[0]).ToArray()));
                foreach (Match m in Regex.Matches(raw, @"content-type: text/[^\n]*\n(?:[^\n]+\n)*?content-transfer-encoding: base64\r?\n(?:[^\n]+\n)*?\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase))
                    sb.Append("\n" + Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value.Replace("\r", "").Replace("\n", ""))));
                // The raw message is kept at the front and the decoded pieces are appended after
                // it, so checks on headers such as "To:" still match.
                return sb.ToString();
            }).ToList();
        }

        protected static string TextoPdf(string ficheiro)
        {
            // The "-" argument makes pdftotext write the text to standard output.
            return Corre("pdftotext", "\"" + ficheiro + "\" -");
        }

        // x of the left (xMin) or right (xMax) edge of the first word of a PDF that is text.
        protected static double MargemPdf(string ficheiro, string texto, string margem)
        {
            // With -bbox, pdftotext writes each word as a word element with its coordinates. The
            // regex takes the first word equal to texto. Any margem other than "xMin" selects
            // xMax. If the word is not found, double.Parse receives an empty string and throws.
            Match m = Regex.Match(Corre("pdftotext", "-bbox \"" + ficheiro + "\" -"), "<word xMin=\"([\\d.]+)\" yMin=\"[\\d.]+\" xMax=\"([\\d.]+)\"[^>]*>" + Regex.Escape(texto) + "</word>");
            return double.Parse(m.Groups[margem == "xMin" ? 1 : 2].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected static int PaginasPdf(string ficheiro)
        {
            // Reads the number from the "Pages:" line of the pdfinfo output.
            return int.Parse(Regex.Match(Corre("pdfinfo", "\"" + ficheiro + "\""), @"Pages:\s+(\d+)").Groups[1].Value);
        }

        static string Corre(string programa, string argumentos)
        {
            // Redirecting output requires UseShellExecute to be false. The output is read to the
            // end before WaitForExit so that a full pipe cannot stall the child process.
            ProcessStartInfo psi = new ProcessStartInfo(programa, argumentos) { RedirectStandardOutput = true, UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                string saida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return saida;
            }
        }
    }
}
