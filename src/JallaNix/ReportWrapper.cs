/*
 * Builds a report address from the URLRelatorios app setting and downloads its body as a string.
 * The file name, condominio and pagador are percent-escaped, but inicio and fim are inserted
 * exactly as given.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace JallaNix
{
    public class ReportWrapper
    {
        public string retrieveReport(string fileName, string condominio, string inicio, string fim, string pagador)
        {
            string url = String.Format("{0}{1}?condominio={2}&inicio={3}&fim={4}&pagador={5}", ConfigurationManager.AppSettings["URLRelatorios"],
                Uri.EscapeDataString(fileName), Uri.EscapeDataString(condominio), inicio, fim, Uri.EscapeDataString(pagador));
            using (WebClient client = new WebClient())
            {
                // Set before the download so that non-ASCII characters in the response are read as
                // UTF-8.
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }
    }
}
