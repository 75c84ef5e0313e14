/*
 * Builds and emails an HTML report of payers flagged by an insolvency check. Payers are loaded
 * through PendingController, checked twice by InsolvenciaCitius with the last flag false and then
 * true, merged, and filtered by excluiDesconhecidos. The filtered list is then walked three times,
 * once per TipoInsolvente, so rows come out grouped as Insolvente, Credor, Outro, each group
 * de-duplicated on its own. A failure after loading is shown in a message box rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace JallaNix.Processes
{
    public class ProcessP2 : Process
    {
        public void run(bool todos)
        {

            PendingController pController = new PendingController();
            pController.ConnectionString = this.LocationManager.ConnectionString;

            // Loaded before the try block, so a failure here leaves run instead of reaching the
            // message box.
            List<Pagador> listaPagadores = pController.retrievePagadores();

            try
            {
                Utils.InsolvenciaCitius isc = new Utils.InsolvenciaCitius();
                
                List<Insolvente> lista = isc.verificaLista(listaPagadores, todos, false);
                List<Insolvente> lista2 = isc.verificaLista(listaPagadores, todos, true);                
                
                // Results of the second check follow those of the first, so an entry found by both
                // may appear twice; each pass below keeps only the first row per Name plus NIF.
                lista.AddRange(lista2);

                List<Insolvente> lista3 = isc.excluiDesconhecidos(lista);
                
                StringBuilder sbRetorno = new StringBuilder();

                sbRetorno.Append("<html><h4>Relatório de Sincronismo de Insolvências</h4>");

                sbRetorno.Append("<table width='100%'><tr><td width='50px'><b>Tipo</b></td><td><b>Nome</b></td><td width='100px'><b>NIF</b></td><td width='100px'><b>Morada</b></td></tr>");
                
                // Keys are Name followed by NIF and the value is never read. It is cleared before
                // each pass, so the same person can still get one row in each of the three groups.
                Dictionary<string, string> jaFoi = new Dictionary<string, string>();                
                
                jaFoi.Clear();
                foreach (Insolvente item in lista3)
                {
                    if (item.Tipo == TipoInsolvente.Insolvente)
                    {
                        if (!jaFoi.ContainsKey(item.Name + item.NIF))
                        {                          
                            jaFoi.Add(item.Name + item.NIF, item.Name + item.NIF);
                            sbRetorno.Append("<tr><td>");
                            sbRetorno.Append("Insolvente");
                            sbRetorno.Append("</td><td>");
                            sbRetorno.Append(WebUtility.HtmlEncode(item.Name));                           
                            sbRetorno.Append("</td><td>");
                            // A NIF longer than one character that differs from the payer's own
                            // NIF is shown in red; otherwise the payer's NIF is shown. Example:
                            // item NIF 123 with payer NIF 456 gives red 123, while item NIF 7 or
                            // null gives 456, or an empty cell when Pagador is null.
                            string NIF = (item.NIF != null && item.NIF.Length > 1 && item.NIF != item.Pagador?.PagadorNIF) ? "<font color='red'>" + WebUtility.HtmlEncode(item.NIF) + "</font>" : WebUtility.HtmlEncode(item.Pagador?.PagadorNIF);
                            sbRetorno.Append(NIF);
                            sbRetorno.Append("</td><td>");

                            // The address cell stays empty when the entry has no Pagador.
                            if (item.Pagador != null)
                            {
                                sbRetorno.Append(WebUtility.HtmlEncode(item.Pagador.PagadorMorada));
                            }

                            sbRetorno.Append("</td></tr>");
                        }
                    }
                }
                

                // Same row layout as the Insolvente pass, for Credor entries.
                jaFoi.Clear();
                foreach (Insolvente item in lista3)
                {
                    if (item.Tipo == TipoInsolvente.Credor)
                    {
                        if (!jaFoi.ContainsKey(item.Name + item.NIF))
                        {
                            jaFoi.Add(item.Name + item.NIF, item.Name + item.NIF);
                            sbRetorno.Append("<tr><td>");
                            sbRetorno.Append("Credor");
                            sbRetorno.Append("</td><td>");
                            sbRetorno.Append(WebUtility.HtmlEncode(item.Name));                         
                            sbRetorno.Append("</td><td>");
                            string NIF = (item.NIF != null && item.NIF.Length > 1 && item.NIF != item.Pagador?.PagadorNIF) ? "<font color='red'>" + WebUtility.HtmlEncode(item.NIF) + "</font>" : WebUtility.HtmlEncode(item.Pagador?.PagadorNIF);
                            sbRetorno.Append(NIF);
                            sbRetorno.Append("</td><td>");
                            if (item.Pagador != null)
                            {
                                sbRetorno.Append(WebUtility.HtmlEncode(item.Pagador.PagadorMorada));
                            }
                            sbRetorno.Append("</td></tr>");
                        }
                    }
                }


                // Third pass for Outro entries; an entry whose Tipo is none of the three gets no
                // row.
                jaFoi.Clear();
                foreach (Insolvente item in lista3)
                {
                    if (item.Tipo == TipoInsolvente.Outro)
                    {
                        if (!jaFoi.ContainsKey(item.Name + item.NIF))
                        {
                            jaFoi.Add(item.Name + item.NIF, item.Name + item.NIF);
                            sbRetorno.Append("<tr><td>");
                            sbRetorno.Append("Outro");
                            sbRetorno.Append("</td><td>");
                            sbRetorno.Append(WebUtility.HtmlEncode(item.Name));                           
                            sbRetorno.Append("</td><td>");
                            string NIF = (item.NIF != null && item.NIF.Length > 1 && item.NIF != item.Pagador?.PagadorNIF) ? "<font color='red'>" + WebUtility.HtmlEncode(item.NIF) + "</font>" : WebUtility.HtmlEncode(item.Pagador?.PagadorNIF);
                            sbRetorno.Append(NIF);
                            sbRetorno.Append("</td><td>");
                            if (item.Pagador != null)
                            {
                                sbRetorno.Append(WebUtility.HtmlEncode(item.Pagador.PagadorMorada));
                            }
                            sbRetorno.Append("</td></tr>");
                        }
                    }
                }


                sbRetorno.Append("</table>");

                sbRetorno.Append("<p><b>Nota:</b> Para excluir pagadores desta validação utilizar no campo Obs o texto: <b>|Excluir|</b></p>");

                sbRetorno.Append("</html>");

                
                string erro;

                // The report heading text is reused as the mail subject, and the whole table goes
                // as one HTML body.
                Utils.Email.send("Relatório de Sincronismo de Insolvências", sbRetorno.ToString(), "relatorios@empresa.example", out erro);


            }
            catch (Exception e)
            {
                // Errors from checking, building or sending show only their message text; run then
                // returns normally, so the caller's loop continues.
                MessageBox.Show(e.Message);
            }
        }
    }
}
