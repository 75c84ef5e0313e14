/*
 * Turns queued rows of the pendentes table into PDF documents, emails and history records. A
 * caller first loads the queue with retrievePendentes, then loads each row's document requests
 * with retrieve, and passes both dictionaries, keyed by the same pending ID, to execute. Rows with
 * operation type "AUSE" are rendered together into three combined PDFs by generateAll. "CORR" rows
 * are handled one report at a time by generate, which renders through generatePDF and its AR and R
 * variants, emails the result and records it in historico. The pendentes.estado column carries
 * progress: 'R' while working, 'E' with a message on failure, 'WP' when no letter is written and
 * 'C' when finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JallaNix.DTO;
using MySql.Data.MySqlClient;
using HtmlAgilityPack;
using System.IO;
using System.Configuration;
using iTextSharp.text.pdf;
using System.Net.Mail;
using iTextSharp.text.html.simpleparser;
using JallaNix.Utils;
using iTextSharp.text;

namespace JallaNix
{
    /// <summary>
    /// Every database method builds its own MySqlConnection from ConnectionString, so that property
    /// must be set before any call; it is the only per-instance state the class keeps.
    /// </summary>
    public class PendingController
    {

        /// <summary>
        /// Declared with an int base, so Ausentes has the value 0 and Correspondencias the value 1.
        /// </summary>
        public enum Type : int
        {
            Ausentes,
            Correspondencias
        }

        /// <summary>
        /// Used to open every MySqlConnection in this class; it must be assigned before execute,
        /// retrieve or any other database method runs.
        /// </summary>
        public string ConnectionString { set; get; }

        /// <summary>
        /// Read once per process from the webRoot app setting. It is the root under which
        /// web/documentos is built, the text stripped from file paths before they are stored in
        /// historico, and the prefix added back when processDeletedHistoric deletes those files.
        /// </summary>
        static readonly string WebRoot = ConfigurationManager.AppSettings["webRoot"];

        /// <summary>
        /// Walks the reports and looks up the queue row under the same key, so every key in reports
        /// must exist in pendentes or the indexer throws KeyNotFoundException; retrieve creates one
        /// list per key of pendentes, which keeps the two aligned. A TipoOperacao other than "AUSE"
        /// or "CORR" is skipped with no change to the row.
        /// </summary>
        public void execute(Dictionary<String, Pendentes> pendentes, Dictionary<String, List<PendingReport>> reports)
        {
            foreach (KeyValuePair<String, List<PendingReport>> kvpair in reports)
            {
                if (pendentes[kvpair.Key].TipoOperacao == "AUSE")
                {
                    // generateAll returns false after it has written 'E' and the error message on
                    // the row, so the row is closed only on success and a failed batch keeps its
                    // 'E' state for the next run.
                    if (generateAll(kvpair.Key, kvpair.Value)) 
                    {
                        // generateAll has already moved each report into historico; this step only
                        // sets estado 'C' and dataFim on the queue row.
                        finalizeProcess(pendentes[kvpair.Key]);
                    }

                }
                else if (pendentes[kvpair.Key].TipoOperacao == "CORR")
                {
                    // Reports of one row run in the order retrieve read them. Each generate call
                    // first sets the row back to 'R' and then writes its own outcome, so the state
                    // left on the row is the one written for the last report.
                    foreach (PendingReport report in kvpair.Value)
                    {
                        generate(pendentes[kvpair.Key], report);
                    }
                }
            }
        }

        /// <summary>
        /// Overload that closes several queue rows at once, running the same update for each ID
        /// over one open connection.
        /// </summary>
        private void finalizeProcess(Dictionary<String, Pendentes> pendentes)
        {
            MySqlConnection cn = new MySqlConnection(ConnectionString);
            cn.Open();
            StringBuilder sb = new StringBuilder();
            sb.Append("update pendentes set estado = 'C', dataFim = now() where id = @id");
            foreach (Pendentes report in pendentes.Values)
            {
                // A new command per row keeps the @id parameter from being added twice to the same
                // command.
                MySqlCommand cmd = new MySqlCommand(sb.ToString(),cn);
                cmd.Parameters.AddWithValue("@id", report.ID);
                cmd.ExecuteNonQuery();
            }
            
            cn.Close();
        }

        /// <summary>
        /// Marks one queue row finished: estado becomes 'C' and dataFim the server's now(). execute
        /// calls it only after generateAll succeeds.
        /// </summary>
        private void finalizeProcess(Pendentes pendente)
        {
            MySqlConnection cn = new MySqlConnection(ConnectionString);
            cn.Open();
            StringBuilder sb = new StringBuilder();
            sb.Append("update pendentes set estado = 'C', dataFim = now() where id = @id");
            
            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            cmd.Parameters.AddWithValue("@id", pendente.ID);
            cmd.ExecuteNonQuery();
            

            cn.Close();
        }

        /// <summary>
        /// Loads every queue row whose estado is 'P', 'E', 'W' or 'R', keyed by ID. Rows this class
        /// sets to 'C' or 'WP' are not selected again, while a failed ('E') or interrupted ('R')
        /// row is picked up again on the next run.
        /// </summary>
        public Dictionary<String, Pendentes> retrievePendentes()
        {
            Dictionary<String, Pendentes> pendentes = new Dictionary<String, Pendentes>();

            MySqlConnection cn = new MySqlConnection(ConnectionString);
            StringBuilder sb = new StringBuilder();
            // A NULL datafim is replaced by 1900-01-01, so GetDateTime on that column reads a date
            // instead of NULL.
            sb.Append("SELECT id, datainicio, coalesce(datafim, str_to_date('19000101', '%Y%m%d')) as datafim, tipooperacao, estado, condominio from pendentes where estado in ('P', 'E', 'W', 'R')");
            cn.Open();

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                Pendentes pendente = new Pendentes();
                // The key is the ID read as a string; retrieve binds these strings as the
                // pendenteid values in its IN list.
                pendente.ID = reader.GetString(0);
                pendente.DataInicio = reader.GetDateTime(1);
                pendente.DataFim = reader.GetDateTime(2);
                pendente.TipoOperacao = reader.GetString(3);
                pendente.Estado = reader.GetString(4);
                pendente.Condominio = reader.GetString(5);

                // Dictionary.Add throws ArgumentException on a duplicate key, so two rows with the
                // same id would stop the load.
                pendentes.Add(pendente.ID, pendente);
            }

            cn.Close();

            return pendentes;
        }

        /// <summary>
        /// Builds, for each pending ID, the list of document requests stored in processamentopdf,
        /// joining in the condominium, payer, template, main bank account, representative and any
        /// history row. Every key of pendentes gets an entry even when no request rows match.
        /// </summary>
        public Dictionary<String, List<PendingReport>> retrieve(Dictionary<String, Pendentes> pendentes)
        {

            Dictionary<String, List<PendingReport>> rs = new Dictionary<String, List<PendingReport>>();
            // An empty input returns at once, which also keeps the query below from being built
            // with an empty IN () list.
            if (pendentes.Count == 0)
            {
                return rs;
            }
            MySqlConnection cn = new MySqlConnection(ConnectionString);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("`licenca`.id, ");
            sb.Append("`licenca`.nome, ");
            sb.Append("`licenca`.morada ");
            sb.Append("from "); sb.Append("licenca");
            cn.Open();

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            MySqlDataReader reader = cmd.ExecuteReader();

            // Only the first licenca row is read; with an empty table the Empresa keeps its
            // default values. The same Empresa instance is later set on every report returned.
            Empresa empresa = new Empresa();

            if (reader.Read())
            {
                empresa.EmpresaCodigo = reader.GetInt32(0);
                empresa.EmpresaNome = reader.GetString(1);
                empresa.EmpresaMorada = reader.GetString(2);
            }
            // The reader must be closed before the next command runs on this connection, since a
            // MySqlConnection allows only one open reader at a time.
            reader.Close();


            // The loop below reads columns by position, so their order here matters: 0 to 2
            // condominium, 3 to 7 payer, 17 to 19 payer emails, 20 to 22 template, 25 and 26 main
            // account, 34 to 39 representative, 40 to 43 generated flags, 44 to 46 payer emails
            // again and 47 the condominium tax number.
            sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("`condominio`.codcondominio, ");
            sb.Append("`condominio`.nome, ");
            sb.Append("`condominio`.morada, ");
            sb.Append("`pagador`.codpagador,");
            sb.Append("`pagador`.nome, ");
            sb.Append("`pagador`.conjuge, ");
            sb.Append("`pagador`.morada, ");
            sb.Append("`pagador`.moradafact, ");
            sb.Append("`processamentopdf`.datacarta, ");
            sb.Append("`processamentopdf`.localizacao, ");
            sb.Append("`processamentopdf`.envioemail, ");
            sb.Append("`processamentopdf`.enviocarta, ");
            sb.Append("`processamentopdf`.enviocartar, ");
            sb.Append("`processamentopdf`.enviocartarar, ");
            sb.Append("`processamentopdf`.incluidebitos, ");
            sb.Append("`processamentopdf`.debstart, ");
            sb.Append("`processamentopdf`.debend, ");
            sb.Append("`pagador`.email, ");
            sb.Append("`pagador`.email1, ");
            sb.Append("`pagador`.email2, ");
            sb.Append("`modelo`.id, ");
            sb.Append("`modelo`.assunto, ");
            sb.Append("`modelo`.template, ");
            sb.Append("`processamentopdf`.status, ");
            sb.Append("`processamentopdf`.codigoregisto, ");
            sb.Append("`conta`.nib, ");
            sb.Append("`conta`.banco, ");
            sb.Append("`processamentopdf`.ata, ");
            sb.Append("`processamentopdf`.valor1, ");
            sb.Append("`processamentopdf`.pendenteid, ");
            sb.Append("`processamentopdf`.enviocartararc, ");
            sb.Append("`processamentopdf`.startdate, ");
            // coalesce gives a NULL enddate the 1900-01-01 date so GetDateTime on column 32 can
            // read it.
            sb.Append(" coalesce(`processamentopdf`.enddate, str_to_date('19000101', '%Y%m%d')) as enddate, ");
            sb.Append("`processamentopdf`.id, ");
            // A payer with no representative gets a single space in each representative column
            // instead of NULL; sendEmail trims these to empty strings and falls back to the
            // payer's own addresses.
            sb.Append("coalesce(`procurador`.codProcurador, ' ') procuradorCodigo, ");
            sb.Append("coalesce(`procurador`.nome, ' ') procuradorNome, ");
            sb.Append("coalesce(`procurador`.morada, ' ') procuradorMorada, ");
            sb.Append("coalesce(`procurador`.email, ' ') procuradorEmail, ");
            sb.Append("coalesce(`procurador`.email1, ' ') procuradorEmail1, ");
            sb.Append("coalesce(`procurador`.email2, ' ') procuradorEmail2, ");
            // Each flag is 1 when the unqualified femail, fcarta, fcartar or fcartarar column,
            // names that historico also has, holds a non-empty path. When no history row joins,
            // length(NULL) is NULL, the comparison is not true and if() yields 0.
            sb.Append(" if( length(femail) > 0, 1, 0) as genEmail, ");
            sb.Append(" if( length(fcarta) > 0, 1, 0) as genCarta, ");
            sb.Append(" if( length(fcartar) > 0, 1, 0) as genCartar, ");
            sb.Append(" if( length(fcartarar)  > 0, 1, 0) as genCartarAR, ");
            sb.Append(" pagador.email as pagadorEmail, ");
            sb.Append(" pagador.email1 as pagadorEmail1, ");
            sb.Append(" pagador.email2 as pagadorEmail2, ");
            sb.Append(" `condominio`.ncontribuinte as condominioNIF ");
            // All joins are left joins, so a request row is kept even when a related row is
            // missing; contacondominio is limited to the account flagged contaprincipal = 1.
            sb.Append("FROM (((((((");
            sb.Append("`processamentopdf` ");
            sb.Append("left join `condominio` on `condominio`.codcondominio = `processamentopdf`.condominio) ");
            sb.Append("left join `pagador` on `pagador`.codpagador = `processamentopdf`.pagador) ");
            sb.Append("left join `modelo` on `modelo`.id = `processamentopdf`.modeloid) ");
            sb.Append("left join `contacondominio` on `condominio`.codcondominio = `contacondominio`.codcondominio and `contacondominio`.contaprincipal = 1) ");
            sb.Append("left join `conta` on `contacondominio`.codconta = `conta`.codconta) ");
            sb.Append("left join `procurador` on `pagador`.codprocurador = `procurador`.codprocurador) ");
            sb.Append("left join `historico` on `historico`.pendenteid = `processamentopdf`.pendenteid) ");
            sb.Append("where processamentopdf.pendenteid in ( ");
            // Builds one placeholder per pending ID and creates that ID's empty result list in the
            // same pass; for three IDs the clause reads in ( @p0,@p1,@p2).
            bool isFirst = true;
            List<String> ids = new List<String>();
            foreach (Pendentes p in pendentes.Values)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(",");
                }
                sb.Append("@p" + ids.Count);
                ids.Add(p.ID);
                rs.Add(p.ID, new List<PendingReport>());
            }
            sb.Append(")");

            cmd = new MySqlCommand(sb.ToString(), cn);
            // Binds @p0, @p1 and so on in the order the IDs were added, matching the placeholders
            // written above.
            for (int i = 0; i < ids.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, ids[i]);
            }
            reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Each result row yields a fresh set of DTOs. Columns 24, 27 and 28 are read
                // inside try blocks further down because they may be NULL; the other columns are
                // read directly with GetString or GetDateTime.
                Condominio condominio = new Condominio();
                condominio.CondominioCodigo = reader.GetString(0);
                condominio.CondominioNome = reader.GetString(1);
                condominio.CondominioMorada = reader.GetString(2);
                
                // Account number and bank come from the main-account join, not from the
                // condominium table.
                condominio.CondominioNIB = reader.GetString(25);
                condominio.CondominioBanco = reader.GetString(26);
                condominio.CondominioNIF = reader.GetString(47);


                Pagador pagador = new Pagador();
                pagador.PagadorCodigo = reader.GetString(3);
                pagador.PagadorNome = reader.GetString(4);
                pagador.PagadorConjuge = reader.GetString(5);
                pagador.PagadorMorada = reader.GetString(6);
                pagador.PagadorMoradaFacturacao = reader.GetString(7);
                //++ EMAIL
                pagador.PagadorEmail = reader.GetString(44);
                // Columns 44 to 46 repeat the payer email columns 17 to 19; these copies feed
                // sendEmail, while Emails below keeps only the non-empty ones.
                pagador.PagadorEmail1 = reader.GetString(45);
                pagador.PagadorEmail2 = reader.GetString(46);
                //-- EMAIL

                JallaNix.DTO.Modelo modelo = new JallaNix.DTO.Modelo();
                // The template texts start as an empty list; generate and generateAll load them
                // from modelo2textoscustom just before rendering.
                modelo.ModeloCodigo = reader.GetInt32(20);
                modelo.ModeloAssunto = reader.GetString(21);
                modelo.ModeloTemplate = reader.GetString(22);
                modelo.ModeloTextos = new List<TextoModelo>();


                // Thanks to the coalesce in the query, these fields hold a single space rather
                // than NULL when the payer has no representative.
                Procurador procurador = new Procurador();
                procurador.ProcuradorCodigo = reader.GetString(34);
                procurador.ProcuradorNome = reader.GetString(35);
                procurador.ProcuradorMorada = reader.GetString(36);
                procurador.ProcuradorEmail = reader.GetString(37);
                procurador.ProcuradorEmail1 = reader.GetString(38);
                procurador.ProcuradorEmail2 = reader.GetString(39);


                PendingReport newReport = new PendingReport();
                // These columns are the stored request options and periods; the four booleans from
                // 10 to 13 decide which PDFs generatePDF writes.
                newReport.DataCarta = reader.GetDateTime(8);
                newReport.Localizacao = reader.GetString(9);
                newReport.EnvioEmail = reader.GetBoolean(10);
                newReport.EnvioCarta = reader.GetBoolean(11);
                newReport.EnvioCartaRegistada = reader.GetBoolean(12);
                newReport.EnvioCartaRegistadaAR = reader.GetBoolean(13);
                newReport.IncluirDebitos = reader.GetBoolean(14);
                newReport.DebitoInicio = reader.GetDateTime(15);
                newReport.DebitoFim = reader.GetDateTime(16);

                //++ EMAIL
                newReport.Emails = new List<string>();
                // Only non-empty payer addresses are kept, so a payer with addresses in the first
                // and third fields gets a two-item list.
                if (reader.GetString(17).Length > 0)
                {
                    newReport.Emails.Add(reader.GetString(17));
                }
                if (reader.GetString(18).Length > 0)
                {
                    newReport.Emails.Add(reader.GetString(18));
                }
                if (reader.GetString(19).Length > 0)
                {
                    newReport.Emails.Add(reader.GetString(19));
                }
                //--

                newReport.Status = reader.GetInt32(23);
            
                newReport.Condominio = condominio;
                newReport.Pagador = pagador;

                newReport.Modelo = modelo;
                // Every report shares the one Empresa object read above.
                newReport.Empresa = empresa;
                // PendenteID decides which result list receives this report at the end of the
                // loop.
                newReport.PendenteID = reader.GetString(29);
                newReport.EnvioCartaRegistadaARC = reader.GetBoolean(30);
                newReport.StartDate = reader.GetDateTime(31);
                newReport.EndDate = reader.GetDateTime(32);
                // Id is the processamentopdf row key; movePendentes deletes that row by it once
                // the request is in historico.
                newReport.Id = reader.GetInt32(33);
                newReport.Procurador = procurador;

                try
                {
                    // A NULL codigoregisto makes GetString throw SqlNullValueException; catching
                    // it leaves CodigoRegisto unset, and generatePDF treats a null or blank code
                    // as no registration code.
                    newReport.CodigoRegisto = reader.GetString(24);
                }
                catch (System.Data.SqlTypes.SqlNullValueException e) { }

                try
                {
                    newReport.Acta = reader.GetString(27);
                }
                catch (System.Data.SqlTypes.SqlNullValueException e) { }

                try
                {
                    newReport.Valor_1 = reader.GetString(28);
                }
                catch (System.Data.SqlTypes.SqlNullValueException e) { }

                // A 1 here means the history row already holds that file path from an earlier run;
                // generatePDF then skips writing that PDF again.
                newReport.EmailGenerated = reader.GetInt32(40) == 1 ? true : false;
                newReport.CartaGenerated = reader.GetInt32(41) == 1 ? true : false;
                newReport.CartaRegistoGenerated = reader.GetInt32(42) == 1 ? true : false;
                newReport.CartaRegistoARGenerated = reader.GetInt32(43) == 1 ? true : false;

                    // The query filters on the same IDs whose lists were created above, so the key
                    // is expected to be present.
                    rs[newReport.PendenteID].Add(newReport);
                
            }
            reader.Close();

            cn.Close();
        

            return rs;
        }

        /// <summary>
        /// Handles one report of a "CORR" row: marks the row 'R', loads the template texts, renders
        /// the PDFs, emails the email copy when asked and then either moves the request into
        /// historico and closes the row, or, when a step failed, records in historico whatever
        /// files were made while keeping the request queued.
        /// </summary>
        public void generate(Pendentes pendente, PendingReport report)
        {

            // Full paths of the files made in this call; an empty string means that file was not
            // written.
            string femail = string.Empty;
            string fcarta = string.Empty;
            string fcartar = string.Empty;
            string fcartarar = string.Empty;
            String fcartararc = string.Empty;

            bool proceed = false;

            MySqlConnection cn = new MySqlConnection(ConnectionString);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("textos.codigo, ");
            sb.Append("textos.texto ");
            sb.Append("FROM `modelo2textoscustom` left join textos on `modelo2textoscustom`.textos_id = textos.id ");
            // The {0} placeholder is filled by String.Format with the template's numeric code
            // before the command is built.
            sb.Append("where modelo_id = {0}");

            cn.Open();

            StringBuilder sbUpdate = new StringBuilder();
            // Setting 'R' first is what lets the final update close the row, since that update
            // only matches a row still in 'R'; a step that writes 'E' or 'WP' in between keeps the
            // row from being closed.
            sbUpdate.Append("update pendentes set estado = 'R' where id = @id");
            MySqlCommand cmd = new MySqlCommand(sbUpdate.ToString(), cn);
            cmd.Parameters.AddWithValue("@id", pendente.ID);
            cmd.ExecuteNonQuery();

            String query = String.Format(sb.ToString(), report.Modelo.ModeloCodigo);
            cmd = new MySqlCommand(query, cn);
            MySqlDataReader reader = cmd.ExecuteReader();

            List<TextoModelo> textos = new List<TextoModelo>();
            while (reader.Read())
            {
                TextoModelo newTexto = new TextoModelo();
                newTexto.TextoCodigo = reader.GetString(0);
                newTexto.TextoDescricao = reader.GetString(1);
                textos.Add(newTexto);
            }
            reader.Close();

            // The texts reach the renderer on report.Modelo, so they must be set before
            // generatePDF runs.
            report.Modelo.ModeloTextos = textos;

            // The return value is not used; the file paths come back through the out parameters,
            // and proceed says whether the request may be finished.
            generatePDF(pendente, report, report.EnvioEmail, report.EnvioCarta, report.EnvioCartaRegistada, report.EnvioCartaRegistadaAR, out proceed, out femail, out fcarta, out fcartar, out fcartarar);

            // An email is attempted only when an email PDF was actually written in this call.
            if (report.EnvioEmail && femail.Length > 0)
            {
                String message = string.Empty;
                bool allSent = true;
                try
                {
                    // A false return and an exception lead to the same failure path, with the
                    // reason in message.
                    allSent = sendEmail(pendente, report, femail, out message);
                }
                catch (Exception e)
                {
                    message = e.Message;
                    allSent = false;
                }
                if (!allSent)
                {
                    sb = new StringBuilder();
                    sb.Append("update pendentes set estado = 'E', message = @msg where id = @id");
                    cmd = new MySqlCommand(sb.ToString(), cn);
                    cmd.Parameters.AddWithValue("@id", pendente.ID);
                    cmd.Parameters.AddWithValue("@msg", message);
                    cmd.ExecuteNonQuery();

                    // Clearing proceed keeps the request in processamentopdf. The email PDF is
                    // deleted and femail blanked, so historico does not record an email file that
                    // was not sent.
                    proceed = false;

                    FileInfo fileInfo = new FileInfo(femail);
                    fileInfo.Delete();

                    femail = "";
                }
            }


            // proceed is true only when the PDFs generatePDF attempted succeeded and any email
            // went out.
            if (proceed)
            {
                // Moves the request into historico and deletes its processamentopdf row;
                // fcartararc is still the empty string at this point.
                movePendentes(cn, report, femail, fcarta, fcartar, fcartarar, fcartararc);

                sb = new StringBuilder();
                // The estado = 'R' guard closes the row only when no step wrote 'E' or 'WP' during
                // this call.
                sb.Append("update pendentes set estado = 'C', datafim = now() where id = @id and estado = 'R' ");
                cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.Parameters.AddWithValue("@id", pendente.ID);
                cmd.ExecuteNonQuery();
                cn.Close();

                

                return;
            }
            else
            {

                // When at least one file was written, copyPendentes records its path so the next
                // retrieve sees the generated flags, while the processamentopdf row stays for
                // another attempt.
                if ((femail != null && femail.Length > 0) || (fcarta != null && fcarta.Length > 0) || (fcartarar != null && fcartarar.Length > 0) || (fcartar != null && fcartar.Length > 0))
                {
                    copyPendentes(cn, report, femail, fcarta, fcartar, fcartarar, fcartararc);
                }

            }
            cn.Close();


        }

        /// <summary>
        /// Picks the recipients and sends femail as an attachment. If the representative has a
        /// non-blank first address, the representative's up to three addresses are used; otherwise
        /// the payer's three, each trimmed and skipped when blank. With no address it returns false
        /// with "No email address" and Email.send is not called.
        /// </summary>
        private bool sendEmail(Pendentes pendente, PendingReport report, string femail, out string message)
        {
            List<string> emails = new List<string>();

            if (report.Procurador.ProcuradorEmail != null && report.Procurador.ProcuradorEmail.Trim().Length > 0)
            {
                emails.Add(report.Procurador.ProcuradorEmail.Trim());
                // The second and third representative addresses are trimmed without a null check;
                // retrieve's coalesce gives them a space rather than NULL.
                if (report.Procurador.ProcuradorEmail1.Trim().Length > 0)
                    emails.Add(report.Procurador.ProcuradorEmail1.Trim());
                if (report.Procurador.ProcuradorEmail2.Trim().Length > 0)
                    emails.Add(report.Procurador.ProcuradorEmail2.Trim());
            }
            else
            {
                if (report.Pagador.PagadorEmail.Trim().Length > 0)
                    emails.Add(report.Pagador.PagadorEmail.Trim());
                if (report.Pagador.PagadorEmail1.Trim().Length > 0)
                    emails.Add(report.Pagador.PagadorEmail1.Trim());
                if (report.Pagador.PagadorEmail2.Trim().Length > 0)
                    emails.Add(report.Pagador.PagadorEmail2.Trim());
            }

            if (emails.Count > 0)
            {
                // femail is already a full path, and Path.Combine returns its second argument
                // unchanged when that argument is rooted, so WebRoot only matters for a relative
                // path.
                return Email.send("Comunicação da Administração de Condomínios", "Enviamos em anexo o documento. <br/> Este email foi enviado por um processo automático, por favor não responder.", Path.Combine(WebRoot, femail), emails, out message);
            }
            else
            {
                message = "No email address";
                return false;
            }
        }

        /// <summary>
        /// Renders every report of one "AUSE" row into three combined PDFs: all letters, one AR
        /// page per report through parseAR, and ARC sheets of up to seven reports each through
        /// parseARC. Any exception writes 'E' with the message, closes the connection and returns
        /// false, leaving files already written on disk. On success each report is moved into
        /// historico and true is returned; an empty list writes no files and still returns true.
        /// </summary>
        public bool generateAll(string pendenteID, List<PendingReport> lst)
        {
            // Declared outside the try so every catch can close the document that was open when
            // the error happened.
            Document doc = new Document();
            String femail = String.Empty;
            String fcartarpath = string.Empty;
            String fcartarpath2 = string.Empty;
            String fcartarpath3 = string.Empty;
            String fcartararcpath = string.Empty;

            MySqlConnection cn = new MySqlConnection(ConnectionString);
            cn.Open();
            // 'R' is set before any rendering; the failure paths overwrite it with 'E', and
            // execute sets 'C' on success.
            MySqlCommand cmd = new MySqlCommand("update pendentes set estado = 'R' where id = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", pendenteID);
            cmd.ExecuteNonQuery();

            try
            {
                if (lst.Count > 0)
                {
                    String fileName;
                    String basePath;

                    // The name is the first report's condominium code, the long time string
                    // without colons, the milliseconds and a suffix; with code 12, a time string
                    // of 14:05:09 and 37 ms it is "12 [140509] 37Ausentes.pdf".
                    fileName = String.Format("{0} [{1}] {2}{3}.pdf", new object[] { lst[0].Condominio.CondominioCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond, "Ausentes" });
                    basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                    if (!Directory.Exists(basePath))
                    {
                        Directory.CreateDirectory(basePath);
                    }
                    fcartarpath = Path.Combine(basePath, fileName);
                    // FileMode.Create overwrites a file of the same name instead of failing.
                    PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));

                    // Margins are left, right, top and bottom in points, with the larger value at
                    // the bottom.
                    writer.SetMargins(36, 36, 36, 50);
                    writer.PageEvent = new JallaNix.PDF.MyFooter();
                    doc.Open();
                    ModeloHelper helper = new ModeloHelper();

                    // Each report may carry its own template code, so its texts are loaded just
                    // before it is parsed; the four flags passed to parse are the same for every
                    // report, false, false, false and true.
                    foreach (PendingReport report in lst)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("SELECT ");
                        sb.Append("textos.codigo, ");
                        sb.Append("textos.texto ");
                        sb.Append("FROM `modelo2textoscustom` left join textos on `modelo2textoscustom`.textos_id = textos.id ");
                        sb.Append("where modelo_id = {0}");

                        String query = String.Format(sb.ToString(), report.Modelo.ModeloCodigo);
                        cmd = new MySqlCommand(query, cn);
                        MySqlDataReader reader = cmd.ExecuteReader();

                        List<TextoModelo> textos = new List<TextoModelo>();
                        while (reader.Read())
                        {
                            TextoModelo newTexto = new TextoModelo();
                            newTexto.TextoCodigo = reader.GetString(0);
                            newTexto.TextoDescricao = reader.GetString(1);
                            textos.Add(newTexto);
                        }
                        // Closed before the next report's query, since the connection allows only
                        // one open reader.
                        reader.Close();

                        report.Modelo.ModeloTextos = textos;
                        helper.parse(report.Modelo.ModeloTemplate, report, doc, false, false, false, true);

                        // Each report starts on a new page of the same document.
                        doc.NewPage();
                    }

                    // Closing the document finishes the letters file; the next file needs a new
                    // Document because a closed one is not reopened.
                    doc.Close();


                    doc = new Document();
                    try
                    {
                        // The time is read again, so the three file names may differ in their time
                        // part; this one ends in _AR_Ausentes.pdf.
                        fileName = String.Format("{0} [{1}] {2}_AR_Ausentes.pdf", new object[] { lst[0].Condominio.CondominioCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond });
                        basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                        if (!Directory.Exists(basePath))
                        {
                            Directory.CreateDirectory(basePath);
                        }
                        fcartarpath2 = Path.Combine(basePath, fileName);
                        writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));
                        doc.Open();
                        helper = new ModeloHelper();

                        foreach (PendingReport report in lst)
                        {
                            helper.parseAR(report, doc, writer);

                            doc.NewPage();
                        }

                        doc.Close();
                    }
                    catch (Exception e)
                    {
                        // Closing the failed document releases its output file before the error is
                        // recorded.
                        closeDocument(doc);

                        Console.Error.WriteLine(e.StackTrace);
                        Console.Error.WriteLine(e.Message);

                        // The connection is closed here because this return skips the close at the
                        // end of the method.
                        cmd = new MySqlCommand("update pendentes set estado = 'E', message = @msg where id = @ID", cn);
                        cmd.Parameters.AddWithValue("@ID", pendenteID);
                        cmd.Parameters.AddWithValue("@msg", e.Message);
                        cmd.ExecuteNonQuery();
                        cn.Close();
                        return false;
                    }

                    doc = new Document();
                    try
                    {
                        // This name ends in _ARC_Ausentes.pdf and otherwise follows the same
                        // pattern.
                        fileName = String.Format("{0} [{1}] {2}_ARC_Ausentes.pdf", new object[] { lst[0].Condominio.CondominioCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond });
                        basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                        if (!Directory.Exists(basePath))
                        {
                            Directory.CreateDirectory(basePath);
                        }
                        fcartararcpath = Path.Combine(basePath, fileName);
                        writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));
                        doc.Open();
                        helper = new ModeloHelper();

                        // Reports are grouped seven to a sheet: with 16 reports parseARC is called
                        // for 7, 7 and then 2, and a new page follows each full group only.
                        List<PendingReport> tmpLst = new List<PendingReport>();
                        foreach (PendingReport report in lst)
                        {
                            tmpLst.Add(report);
                            if (tmpLst.Count == 7)
                            {
                                helper.parseARC(tmpLst, doc, writer);
                                tmpLst = new List<PendingReport>();
                                doc.NewPage();
                            }
                        }

                        // Prints the last, partial group; when the count is a multiple of seven
                        // the list is empty and nothing more is written.
                        if (tmpLst.Count > 0)
                            helper.parseARC(tmpLst, doc, writer);

                        doc.Close();
                    }
                    catch (Exception e)
                    {
                        closeDocument(doc);

                        Console.Error.WriteLine(e.StackTrace);
                        Console.Error.WriteLine(e.Message);

                        cmd = new MySqlCommand("update pendentes set estado = 'E', message = @msg where id = @ID", cn);
                        cmd.Parameters.AddWithValue("@ID", pendenteID);
                        cmd.Parameters.AddWithValue("@msg", e.Message);
                        cmd.ExecuteNonQuery();
                        cn.Close();
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches errors from the letters file and from anything outside the two inner
                // blocks, such as a report with no Condominio.
                closeDocument(doc);

                Console.Error.WriteLine(e.StackTrace);
                Console.Error.WriteLine(e.Message);

                cmd = new MySqlCommand("update pendentes set estado = 'E', message = @msg where id = @ID", cn);
                cmd.Parameters.AddWithValue("@ID", pendenteID);
                cmd.Parameters.AddWithValue("@msg", e.Message);
                cmd.ExecuteNonQuery();
                cn.Close();
                return false;
            }

            // The combined paths go in the order movePendentes expects: letters as fcarta, the AR
            // file as fcartarar and the ARC file as fcartararc, while femail and fcartar stay
            // empty.
            movePendentes(cn, lst, femail, fcartarpath, fcartarpath3, fcartarpath2, fcartararcpath);

            cn.Close();


            return true;

        }

        /// <summary>
        /// Writes the PDFs for one report and returns the paths through the out parameters, with
        /// proceed telling the caller whether the request may be finished. The main letter is
        /// written unless historico already holds it; otherwise the row is set to 'WP'. AR and R
        /// files follow for registered letters, each skipped when already recorded. Any exception
        /// writes 'E', clears proceed and tries to delete the main file. The return value is the AR
        /// path when an AR file was attempted, else the main path or empty.
        /// </summary>
        private string generatePDF(Pendentes pendente, PendingReport report, Boolean enviarEmail, Boolean enviarCarta, Boolean enviarCartaReg, Boolean enviarCartaRegAR, out bool proceed, out string femail, out string fcarta, out string fcartar, out string fcartarar)
        {
            Document doc = new Document();
            String fcartarpath = string.Empty;

            // exceptioned marks the 'WP' case so proceed ends false even when the later R step
            // succeeds.
            proceed = true;
            bool exceptioned = false;

            femail = string.Empty;
            fcarta = string.Empty;
            fcartar = string.Empty;
            fcartarar = string.Empty;

            string fileName = null;
            string basePath = null;

            try
            {
                // With condominium 12, payer 345, a time string of 09:15:02, 8 ms and both email
                // and letter requested, the name is "12 [345] 0915028_carta.pdf", since
                // getExtension keeps only the last matching suffix.
                fileName = String.Format("{0} [{1}] {2}{3}{4}.pdf", new object[] { report.Condominio.CondominioCodigo, report.Pagador.PagadorCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond, getExtension(enviarEmail, enviarCarta, enviarCartaReg, enviarCartaRegAR) });
                basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }

                //PDF CARTA
                if (!report.CartaGenerated && (((enviarCartaReg || enviarCartaRegAR) && (report.CodigoRegisto != null && report.CodigoRegisto.Trim().Length > 0)) || (enviarCarta || enviarEmail)))
                {
                    // Reached when the letter is not yet in historico and either email or a plain
                    // letter is requested, or a registered letter of either kind with a non-blank
                    // CodigoRegisto; a registered-only request with a blank code goes to the 'WP'
                    // branch instead.
                    PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));
                    writer.PageEvent = new JallaNix.PDF.MyFooter();
                    fcartarpath = Path.Combine(basePath, fileName);
                    doc.Open();
                    ModeloHelper helper = new ModeloHelper();
                    helper.parse(report.Modelo.ModeloTemplate, report, doc, enviarEmail, enviarCarta, enviarCartaReg, enviarCartaRegAR);
                    doc.Close();


                    // One file serves both routes: its path goes into fcarta for any letter kind
                    // and into femail when email is requested.
                    if ((enviarCarta) || (enviarCartaReg) || (enviarCartaRegAR))
                    {
                        fcarta = Path.Combine(basePath, fileName);
                    }

                    if (enviarEmail)
                    {
                        femail = Path.Combine(basePath, fileName);
                    }
                }
                else
                {
                    // No letter was written, either because historico already holds it or because
                    // the request did not qualify; the row is set to 'WP' on its own connection
                    // and proceed is cleared.
                    MySqlConnection cn = new MySqlConnection(ConnectionString);
                    cn.Open();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("update pendentes set estado = 'WP' where id = @id");

                    MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
                    cmd.Parameters.AddWithValue("@id", pendente.ID);
                    cmd.ExecuteNonQuery();
                    cn.Close();
                    proceed = false;
                    exceptioned = true;
                }

                //PDF CARTA REGISTADA AR
                if (enviarCartaRegAR)
                {
                    // The AR file is attempted only while proceed is still true, so the 'WP' case
                    // skips it; its failure clears proceed through the out argument.
                    if (proceed)
                    {
                        if (!report.CartaRegistoARGenerated)
                        {
                            // Both fcartarar and the return value take the AR path, which is empty
                            // when generatePDFAR failed.
                            fcartarar = fcartarpath = generatePDFAR(pendente, report, out proceed);
                        }
                    }
                }

                //PDF CARTA REGISTADA
                if ((enviarCartaReg || enviarCartaRegAR))
                {
                    // The R file is attempted for either registered kind whether or not proceed is
                    // still true, and its outcome is combined with the current proceed.
                    if (!report.CartaRegistoGenerated)
                    {
                        fcartar = generatePDFR(pendente, report, out bool proceedR);
                        proceed = proceed && proceedR;
                    }
                }
                if (exceptioned)
                    proceed = false;
            }
            catch (Exception e)
            {
                // Tries to write an "ERROR" paragraph and close the document so the file is
                // released; any failure in this cleanup is swallowed, for example when the
                // document was never opened.
                try
                {
                    List<IElement> lst = HTMLWorker.ParseToList(new StringReader("ERROR"), null);
                    for (int j = 0; j < lst.Count; j++)
                    {
                        doc.Add(lst[j]);
                    }

                    doc.Close();
                }
                catch (Exception ex)
                {
                }

                Console.Error.WriteLine(e.StackTrace);
                Console.Error.WriteLine(e.Message);

                // The error is written on a connection of its own, since this method has no
                // connection open at this point.
                MySqlConnection cn = new MySqlConnection(ConnectionString);
                cn.Open();
                StringBuilder sb = new StringBuilder();
                sb.Append("update pendentes set estado = 'E', message = @msg where id = @id");

                MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.Parameters.AddWithValue("@id", pendente.ID);
                cmd.Parameters.AddWithValue("@msg", e.Message);
                cmd.ExecuteNonQuery();
                cn.Close();
                proceed = false;
                try
                {
                    // basePath or fileName is still null when the exception came before they were
                    // set; Path.Combine then throws ArgumentNullException, which the empty catch
                    // absorbs.
                    FileInfo fileInfo = new FileInfo(Path.Combine(basePath, fileName));
                    fileInfo.Delete();
                }
                catch (Exception ex) { }
            }


            return fcartarpath;
        }

        /// <summary>
        /// Writes a single-report AR PDF through ModeloHelper.parseAR and returns its full path. On
        /// any exception it closes the document, writes 'E' with the message on the row, clears
        /// proceed and returns an empty string.
        /// </summary>
        private string generatePDFAR(Pendentes pendente, PendingReport report, out bool proceed)
        {
            Document doc = new Document();
            String fcartarpath2 = string.Empty;

            proceed = true;
            try
            {
                // Same condominium, payer and time parts as the main file, ending in _AR.pdf.
                String fileName = String.Format("{0} [{1}] {2}{3}_AR.pdf", new object[] { report.Condominio.CondominioCodigo, report.Pagador.PagadorCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond });
                String basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }

                PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));
                doc.Open();
                ModeloHelper helper = new ModeloHelper();
                helper.parseAR(report, doc, writer);
                doc.Close();

                // The path is assigned only after Close succeeds, so a failure anywhere above
                // leaves the empty string.
                fcartarpath2 = Path.Combine(basePath, fileName);
            }
            catch (Exception e)
            {
                closeDocument(doc);

                Console.Error.WriteLine(e.StackTrace);
                Console.Error.WriteLine(e.Message);

                MySqlConnection cn = new MySqlConnection(ConnectionString);
                cn.Open();
                StringBuilder sb = new StringBuilder();
                sb.Append("update pendentes set estado = 'E', message = @msg where id = @id");

                MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.Parameters.AddWithValue("@id", pendente.ID);
                cmd.Parameters.AddWithValue("@msg", e.Message);
                cmd.ExecuteNonQuery();
                cn.Close();
                proceed = false;
            }

            return fcartarpath2;
        }

        /// <summary>
        /// Writes a single-report registered-letter PDF through ModeloHelper.parseR, ending in
        /// _R.pdf, and returns its full path; on failure it closes the document, writes 'E' with
        /// the message, clears proceed and returns an empty string.
        /// </summary>
        private string generatePDFR(Pendentes pendente, PendingReport report, out bool proceed)
        {
            Document doc = new Document();
            String fcartarpath3 = string.Empty;

            proceed = true;
            try
            {
                String fileName = String.Format("{0} [{1}] {2}{3}_R.pdf", new object[] { report.Condominio.CondominioCodigo, report.Pagador.PagadorCodigo, DateTime.Now.ToLongTimeString().Replace(":", ""), DateTime.Now.Millisecond });
                String basePath = Path.GetFullPath(Path.Combine(WebRoot, "web", "documentos"));
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }

                PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(Path.Combine(basePath, fileName), FileMode.Create));
                doc.Open();
                ModeloHelper helper = new ModeloHelper();
                helper.parseR(report, doc, writer);
                doc.Close();
                // Assigned only after Close succeeds, so a failure above leaves the empty string.
                fcartarpath3 = Path.Combine(basePath, fileName);
            }
            catch (Exception e)
            {
                closeDocument(doc);

                Console.Error.WriteLine(e.StackTrace);
                Console.Error.WriteLine(e.Message);

                MySqlConnection cn = new MySqlConnection(ConnectionString);
                cn.Open();
                StringBuilder sb = new StringBuilder();
                sb.Append("update pendentes set estado = 'E', message = @msg where id = @id");

                MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.Parameters.AddWithValue("@id", pendente.ID);
                cmd.Parameters.AddWithValue("@msg", e.Message);
                cmd.ExecuteNonQuery();
                cn.Close();
                proceed = false;
            }

            return fcartarpath3;
        }

        // Closes a document that an error interrupted, so that its file is not left open.
        private void closeDocument(Document doc)
        {
            // Close may throw on a document that never opened or was already closed; the exception
            // is swallowed so the caller's own error handling goes on.
            try
            {
                doc.Close();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Later flags overwrite earlier ones, so the suffix names the last requested kind in the
        /// order email, carta, carta_r, carta_rar; email plus registered letter gives "_carta_r",
        /// and no flag gives an empty suffix.
        /// </summary>
        private string getExtension(bool enviarEmail, bool enviarCarta, bool enviarCartaReg, bool enviarCartaRegAR)
        {
            String extension = String.Empty;

            if (enviarEmail)
            {
                extension = "_email";
            }

            if (enviarCarta)
            {
                extension = "_carta";
            }

            if (enviarCartaReg)
            {
                extension = "_carta_r";
            }

            if (enviarCartaRegAR)
            {
                extension = "_carta_rar";
            }
            return extension;
        }

        /// <summary>
        /// Moves each report of a batch into historico with the same file paths, as generateAll
        /// needs for an "AUSE" row.
        /// </summary>
        private void movePendentes(MySqlConnection cn, List<PendingReport> lst, String femail, string fcarta, string fcartar, string fcartarar, String fcartararc)
        {
            foreach (PendingReport report in lst)
            {
                movePendentes(cn, report, femail, fcarta, fcartar, fcartarar, fcartararc);
            }
        }

        /// <summary>
        /// Records the files made so far for a request without removing it from processamentopdf.
        /// All historico rows for the pending ID are deleted and one fresh row inserted, so
        /// repeated partial runs leave a single row holding the latest paths. The report's
        /// Generated flags are set for each non-empty path.
        /// </summary>
        private void copyPendentes(MySqlConnection cn, PendingReport inReport, String femail, string fcarta, string fcartar, string fcartarar, String fcartararc)
        {

            // Removes the WebRoot text from each path, so a file under it is stored relative to
            // it; processDeletedHistoric adds WebRoot back when deleting. Callers pass empty
            // strings for files not made, because Replace on a null string throws.
            femail = femail.Replace(WebRoot, "");
            fcarta = fcarta.Replace(WebRoot, "");
            fcartar = fcartar.Replace(WebRoot, "");
            fcartarar = fcartarar.Replace(WebRoot, "");
            fcartararc = fcartararc.Replace(WebRoot, "");

            StringBuilder sb = new StringBuilder();
            sb.Append("delete from historico where pendenteId = @pendenteId");

            StringBuilder sb1 = new StringBuilder();
            sb1.Append("insert into historico (pendenteId,startdate,enddate,status,condominio,pagador,datacarta,envioemail,enviocarta,");
            sb1.Append("enviocartar,enviocartarar,enviocartararc,incluidebitos,localizacao,debstart,debend,modeloid,codigoRegisto,ata,");
            sb1.Append("valor1,femail,fcarta,fcartarar,fcartar,fcartararc) VALUES ( ");
            sb1.Append("@pendenteId, @startdate, now(), @status, @condominio, @pagador, @datacarta, @envioemail, @enviocarta, ");
            sb1.Append("@enviocartar, @enviocartarar, @enviocartararc, @incluidebitos, @localizacao, @debstart, @debend, @modeloid, @codigoRegisto, @ata, ");
            sb1.Append("@valor1, @femail, @fcarta, @fcartarar, @fcartar, @fcartararc ");
            sb1.Append(" ) ");

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            cmd.Parameters.AddWithValue("pendenteId", inReport.PendenteID);
            cmd.ExecuteNonQuery();


            if (femail != null && femail.Length > 0)
                inReport.EmailGenerated = true;

            if (fcarta != null && fcarta.Length > 0)
                inReport.CartaGenerated = true;

            if (fcartarar != null && fcartarar.Length > 0)
                inReport.CartaRegistoARGenerated = true;

            if (fcartar != null && fcartar.Length > 0)
                inReport.CartaRegistoGenerated = true;


            // The insert takes the request fields from the report and the file paths as stripped
            // above, with enddate set to the server time.
            cmd = new MySqlCommand(sb1.ToString(), cn);
            cmd.Parameters.AddWithValue("@pendenteID", inReport.PendenteID);
            cmd.Parameters.AddWithValue("@startdate", inReport.StartDate);
            cmd.Parameters.AddWithValue("@status", inReport.Status);
            cmd.Parameters.AddWithValue("@condominio", inReport.Condominio.CondominioCodigo);
            cmd.Parameters.AddWithValue("@pagador", inReport.Pagador.PagadorCodigo);
            cmd.Parameters.AddWithValue("@datacarta", inReport.DataCarta);
            cmd.Parameters.AddWithValue("@envioemail", inReport.EnvioEmail);
            cmd.Parameters.AddWithValue("@enviocarta", inReport.EnvioCarta);
            cmd.Parameters.AddWithValue("@enviocartar", inReport.EnvioCartaRegistada);
            cmd.Parameters.AddWithValue("@enviocartarar", inReport.EnvioCartaRegistadaAR);
            cmd.Parameters.AddWithValue("@enviocartararc", inReport.EnvioCartaRegistadaARC);
            cmd.Parameters.AddWithValue("@incluidebitos", inReport.IncluirDebitos);
            cmd.Parameters.AddWithValue("@localizacao", inReport.Localizacao);
            cmd.Parameters.AddWithValue("@debstart", inReport.DebitoInicio);
            cmd.Parameters.AddWithValue("@debend", inReport.DebitoFim);
            cmd.Parameters.AddWithValue("@modeloid", inReport.Modelo.ModeloCodigo);
            cmd.Parameters.AddWithValue("@codigoRegisto", inReport.CodigoRegisto);
            cmd.Parameters.AddWithValue("@ata", inReport.Acta);
            cmd.Parameters.AddWithValue("@valor1", inReport.Valor_1);
            cmd.Parameters.AddWithValue("@femail", femail);
            cmd.Parameters.AddWithValue("@fcarta", fcarta);
            cmd.Parameters.AddWithValue("@fcartarar", fcartarar);
            cmd.Parameters.AddWithValue("@fcartar", fcartar);
            cmd.Parameters.AddWithValue("@fcartararc", fcartararc);

            cmd.ExecuteNonQuery();

        }

        private void movePendentes(MySqlConnection cn, PendingReport inReport, String femail, string fcarta, string fcartar, string fcartarar, String fcartararc)
        {

            // Stores paths relative to WebRoot, as copyPendentes does; empty paths stay empty.
            femail = femail.Replace(WebRoot, "");
            fcarta = fcarta.Replace(WebRoot, "");
            fcartar = fcartar.Replace(WebRoot, "");
            fcartarar = fcartarar.Replace(WebRoot, "");
            fcartararc = fcartararc.Replace(WebRoot, "");

            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) from historico where pendenteId = @pendenteId");

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            cmd.Parameters.AddWithValue("pendenteId", inReport.PendenteID);


            StringBuilder sb1 = new StringBuilder();
            // ExecuteScalar returns the count, turned into an int through its text. Zero rows, or
            // more than one, lead to the insert branch.
            int count = int.Parse(cmd.ExecuteScalar().ToString());
            if (count == 1)
            {
                //UPDATE

                sb1.Append("update historico set startdate = @startdate, enddate = now(),status = @status,condominio = @condominio,pagador = @pagador, ");
                sb1.Append("datacarta = @datacarta, envioemail = @envioemail, enviocarta = @enviocarta, ");
                sb1.Append("enviocartar = @enviocartar, enviocartarar = @enviocartarar,enviocartararc = @enviocartararc, incluidebitos = @incluidebitos, localizacao = @localizacao, ");
                sb1.Append("debstart = @debstart, debend = @debend, modeloid = @modeloid, codigoRegisto = @codigoRegisto, ata = @ata, ");
                sb1.Append("valor1 = @valor1, femail = @femail,fcarta = @fcarta,fcartarar = @fcartarar,fcartararc = @fcartararc ");
                sb1.Append(" where pendenteId = @pendenteId");
            }
            else
            {
                //INSERT

                sb1.Append("insert into historico (pendenteId,startdate,enddate,status,condominio,pagador,datacarta,envioemail,enviocarta,");
                sb1.Append("enviocartar,enviocartarar,enviocartararc,incluidebitos,localizacao,debstart,debend,modeloid,codigoRegisto,ata,");
                sb1.Append("valor1,femail,fcarta,fcartarar,fcartar,fcartararc) VALUES ( ");
                sb1.Append("@pendenteId, @startdate, now(), @status, @condominio, @pagador, @datacarta, @envioemail, @enviocarta, ");
                sb1.Append("@enviocartar, @enviocartarar, @enviocartararc, @incluidebitos, @localizacao, @debstart, @debend, @modeloid, @codigoRegisto, @ata, ");
                sb1.Append("@valor1, @femail, @fcarta, @fcartarar, @fcartar, @fcartararc ");
                sb1.Append(" ) ");
            }

            // The report's Generated flags follow the non-empty paths, so later code on the same
            // object sees which files exist.
            if (femail != null && femail.Length > 0)
                inReport.EmailGenerated = true;


            if (fcarta != null && fcarta.Length > 0)
                inReport.CartaGenerated = true;

            if (fcartarar != null && fcartarar.Length > 0)
                inReport.CartaRegistoARGenerated = true;

            if (fcartar != null && fcartar.Length > 0)
                inReport.CartaRegistoGenerated = true;


            cmd = new MySqlCommand(sb1.ToString(), cn);
            cmd.Parameters.AddWithValue("@pendenteID", inReport.PendenteID);
            cmd.Parameters.AddWithValue("@startdate", inReport.StartDate);
            cmd.Parameters.AddWithValue("@status", inReport.Status);
            cmd.Parameters.AddWithValue("@condominio", inReport.Condominio.CondominioCodigo);
            cmd.Parameters.AddWithValue("@pagador", inReport.Pagador.PagadorCodigo);
            cmd.Parameters.AddWithValue("@datacarta", inReport.DataCarta);
            cmd.Parameters.AddWithValue("@envioemail", inReport.EnvioEmail);
            cmd.Parameters.AddWithValue("@enviocarta", inReport.EnvioCarta);
            cmd.Parameters.AddWithValue("@enviocartar", inReport.EnvioCartaRegistada);
            cmd.Parameters.AddWithValue("@enviocartarar", inReport.EnvioCartaRegistadaAR);
            cmd.Parameters.AddWithValue("@enviocartararc", inReport.EnvioCartaRegistadaARC);
            cmd.Parameters.AddWithValue("@incluidebitos", inReport.IncluirDebitos);
            cmd.Parameters.AddWithValue("@localizacao", inReport.Localizacao);
            cmd.Parameters.AddWithValue("@debstart", inReport.DebitoInicio);
            cmd.Parameters.AddWithValue("@debend", inReport.DebitoFim);
            cmd.Parameters.AddWithValue("@modeloid", inReport.Modelo.ModeloCodigo);
            cmd.Parameters.AddWithValue("@codigoRegisto", inReport.CodigoRegisto);
            cmd.Parameters.AddWithValue("@ata", inReport.Acta);
            cmd.Parameters.AddWithValue("@valor1", inReport.Valor_1);
            cmd.Parameters.AddWithValue("@femail", femail);
            cmd.Parameters.AddWithValue("@fcarta", fcarta);
            cmd.Parameters.AddWithValue("@fcartarar", fcartarar);
            if (count != 1)
            {
                cmd.Parameters.AddWithValue("@fcartar", fcartar);
            }
            cmd.Parameters.AddWithValue("@fcartararc", fcartararc);

            // The processamentopdf row is deleted only when the history write affected at least
            // one row, so a request leaves the queue table only after historico holds it.
            if (cmd.ExecuteNonQuery() > 0)
            {
                sb1 = new StringBuilder();
                sb1.Append("delete from processamentopdf where id = @id");
                cmd = new MySqlCommand(sb1.ToString(), cn);
                cmd.Parameters.AddWithValue("@id", inReport.Id);	
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Purges queue rows marked 'DEL': for each one it deletes the files named in its history
        /// rows, then its historico, processamentopdf and pendentes rows, in that order. All IDs
        /// are read and the reader closed first, since each ID then needs its own queries on the
        /// same connection. File errors are swallowed one file at a time, so a missing file or NULL
        /// column does not stop the purge.
        /// </summary>
        public void processDeletedHistoric()
        {
            MySqlConnection cn = new MySqlConnection(ConnectionString);
            cn.Open();

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT id from pendentes where estado = 'DEL'");

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            MySqlDataReader reader = cmd.ExecuteReader();

            List<int> pendentes = new List<int>();
            while (reader.Read())
            {
                pendentes.Add(reader.GetInt32(0));
            }
            reader.Close();

            foreach (int pendenteid in pendentes)
            {
                sb = new StringBuilder();
                // The ID is appended to the SQL text directly; it was read with GetInt32, so it is
                // an integer.
                sb.Append("SELECT femail, fcarta, fcartar, fcartarar, fcartararc from historico where pendenteid = ");
                sb.Append(pendenteid);
                cmd = new MySqlCommand(sb.ToString(), cn);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    try
                    {
                        // A NULL column makes GetString throw, which the empty catch absorbs; an
                        // empty string skips the delete. A stored path is made full again by
                        // prefixing WebRoot, reversing the Replace done when it was recorded, and
                        // FileInfo.Delete does nothing when the file is absent.
                        string femail = reader.GetString(0);
                        if (femail == null || femail.Length > 0)
                        {
                            FileInfo femailFile = new FileInfo(WebRoot + femail);
                            femailFile.Delete();
                        }
                    }
                    catch (Exception e) { }


                    // Same pattern for the letter file, and below for the registered, AR and ARC
                    // files.
                    try
                    {
                        string fcarta = reader.GetString(1);
                        if (fcarta == null || fcarta.Length > 0)
                        {
                            FileInfo fcartaFile = new FileInfo(WebRoot + fcarta);
                            fcartaFile.Delete();
                        }
                    }
                    catch (Exception e) { }

                    try
                    {
                        string fcartar = reader.GetString(2);
                        if (fcartar == null || fcartar.Length > 0)
                        {
                            FileInfo fcartarFile = new FileInfo(WebRoot + fcartar);
                            fcartarFile.Delete();
                        }
                    }
                    catch (Exception e) { }

                    try
                    {
                        string fcartarar = reader.GetString(3);
                        if (fcartarar == null || fcartarar.Length > 0)
                        {
                            FileInfo fcartarFile = new FileInfo(WebRoot + fcartarar);
                            fcartarFile.Delete();
                        }
                    }
                    catch (Exception e) { }

                    try
                    {
                        string fcartararc = reader.GetString(4);
                        if (fcartararc == null || fcartararc.Length > 0)
                        {
                            FileInfo fcartarFile = new FileInfo(WebRoot + fcartararc);
                            fcartarFile.Delete();
                        }
                    }
                    catch (Exception e) { }

                }
                reader.Close();

                // The pendentes row is deleted last, so if any earlier delete throws, the 'DEL'
                // row remains and the purge runs again on the next call.
                sb = new StringBuilder();
                sb.Append("delete from historico where pendenteid = ");
                sb.Append(pendenteid);
                cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.Append("delete from processamentopdf where pendenteid = ");
                sb.Append(pendenteid);
                cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.Append("delete from pendentes where id = ");
                sb.Append(pendenteid);
                cmd = new MySqlCommand(sb.ToString(), cn);
                cmd.ExecuteNonQuery();
            }
            cn.Close();
        }



        /// <summary>
        /// Lists every payer whose obs does not contain the |Excluir| marker, ordered by code. A
        /// payer with a spouse name or spouse tax number also yields a second Pagador right after
        /// it, with the same code and the spouse's name and tax number; payer 7 with spouse data
        /// gives two entries with code 7.
        /// </summary>
        public List<Pagador> retrievePagadores()
        {
            List<Pagador> pagadores = new List<Pagador>();
            MySqlConnection cn = new MySqlConnection(ConnectionString);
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
            // A NULL obs makes NOT LIKE yield NULL rather than true, so such payers are not
            // returned.
            sb.Append("where obs not like ('%|Excluir|%')  ");
            sb.Append("order by `pagador`.codpagador ");
            cn.Open();

            MySqlCommand cmd = new MySqlCommand(sb.ToString(), cn);
            MySqlDataReader reader = cmd.ExecuteReader();

            // This first instance is replaced on every row; only objects created inside the loop
            // are added.
            Pagador p = new Pagador();
            while (reader.Read())
            {
                p = new Pagador();
                p.PagadorCodigo = reader.GetString(0);
                // Names and tax numbers are trimmed, while obs and the address keep their stored
                // spacing.
                p.PagadorNome = reader.GetString(1).Trim();
                p.PagadorNIF = reader.GetString(2).Trim();
                p.PagadorOBS = reader.GetString(3);
                p.PagadorConjuge = reader.GetString(4).Trim();
                p.PagadorConjugeNIF = reader.GetString(5).Trim();
                p.PagadorMorada = reader.GetString(6);

                pagadores.Add(p);

                // The spouse entry carries only code, name and tax number; its other fields keep
                // their defaults.
                if (p.PagadorConjuge.Trim().Length > 0 || p.PagadorConjugeNIF.Trim().Length > 0)
                {
                    Pagador pc = new Pagador();
                    pc.PagadorCodigo = p.PagadorCodigo;
                    pc.PagadorNome = p.PagadorConjuge.Trim();
                    pc.PagadorNIF = p.PagadorConjugeNIF.Trim();
                    pagadores.Add(pc);
                }

            }
            reader.Close();
            cn.Close();

            return pagadores;
        }
    }
}
