/*
 * Tests for ProcessP1, which turns pending jobs (pendentes rows with their processamentopdf lines)
 * into PDFs, mail and history. The constructor seeds one licence, condominium C1 with a bank
 * account, attorney PR1 with an email address, template 1 with @placeholders@ and text "corpo",
 * and pending job 1 of type CORR in state P. Each test adds payers and lines, runs ProcessP1, and
 * checks job state, table counts, files in Documentos by name ending, PDF text and mail.
 */
using System;
using System.IO;
using System.Linq;
using JallaNix.Processes;
using Xunit;

namespace JallaNix.Tests
{
    public class ProcessP1Tests : Base
    {
        public ProcessP1Tests()
        {
            // These inserts list no columns, so the values must follow each table's column order.
            // The "\n" in the addresses is a real line break.
            Executa("insert into licenca values (1, 'Gestão Exemplo Lda', 'Rua da Empresa 1\n1000-001 Lisboa')");
            Executa("insert into condominio values ('C1', 'Condomínio Jardim', 'Rua do Jardim 10\n1000-100 Lisboa', '900000001')");
            Executa("insert into conta values (1, 'PT50000000000000000000001', 'Banco Exemplo')");
            Executa("insert into contacondominio values ('C1', 1, 1)");
            Executa("insert into procurador values ('PR1', 'Dr. Rui Lopes', 'Av. Advogados 5\n1000-500 Lisboa', 'rui@advogados.example', '', '')");
            // Apart from the simple @name@ fields, the template holds the @#extracto#@ block,
            // @se-debito@ and @transf@. Several tests assert that no "@" survives in the PDF text,
            // so every placeholder must be replaced or removed.
            Executa("insert into modelo values (1, 'Convocatória', @p0)",
                "<p><b>@cnome@</b><br/>@cmorada1@</p><p>@conjuge@@nome@<br/>@morada1@<br/>@morada2@</p><p>@localizacao@, @data@ - @assunto@</p><p>@registo@</p><p>@corpo@</p>@#extracto#@<p>@se-debito@</p><p>@transf@</p>");
            // @v1@ is filled from the line's valor1 "15 de Janeiro", which gives the sentence
            // asserted in the first test.
            Executa("insert into textos values (1, 'corpo', 'Convocamos V. Exa. para a assembleia de @v1@.')");
            Executa("insert into modelo2textoscustom values (1, 1)");
            // State P is the input state. After a successful run, the tests expect C.
            Executa("insert into pendentes (id, datainicio, tipooperacao, estado, condominio) values (1, now(), 'CORR', 'P', 'C1')");
        }

        /// <summary>
        /// An empty email means the payer has no address of its own. A null procurador stores NULL.
        /// </summary>
        protected static void Pagador(string codigo, string nome, string email, string procurador = null)
        {
            Executa("insert into pagador (codpagador, nome, obs, morada, moradafact, email, codprocurador) values (@p0, @p1, '', 'Rua do Jardim 10, 1.º\n1000-100 Lisboa', '', @p2, @p3)",
                codigo, nome, email, procurador);
        }

        /// <summary>
        /// envio is a column name joined into the SQL and set to 1: envioemail, enviocarta,
        /// enviocartar or enviocartarar. The debt range covers the whole year of the letter date. A
        /// missing codigoRegisto stores NULL.
        /// </summary>
        protected static void Linha(int pendente, string pagador, string envio, string codigoRegisto = null, bool debitos = false)
        {
            Executa("insert into processamentopdf (pendenteid, condominio, pagador, modeloid, datacarta, localizacao, " + envio + ", incluidebitos, debstart, debend, codigoregisto, ata, valor1, startdate) " +
                "values (@p0, 'C1', @p1, 1, '2026-12-01', 'Lisboa', 1, @p2, '2026-01-01', '2026-12-31', @p3, '12', '15 de Janeiro', now())", pendente, pagador, debitos, codigoRegisto);
        }

        static string[] Ficheiros(string fim)
        {
            // Matches by file-name ending, directly inside Documentos only.
            return Directory.GetFiles(Documentos, "*" + fim);
        }

        [Fact]
        public void CorrGeraCartasEnviaEmailEPassaAoHistorico()
        {
            // One payer per channel. 101 receives email at their own address. 102 has no address
            // but has attorney PR1. 103 gets a plain letter. 104 gets a registered letter with
            // code RR001PT. 105 gets a registered letter with acknowledgement of receipt (AR) and
            // code RA002PT.
            Pagador("101", "Ana Sousa", "ana@example.org");
            Pagador("102", "Bruno Dias", "", "PR1");
            Pagador("103", "Carla Reis", "");
            Pagador("104", "Duarte Melo", "");
            Pagador("105", "Eva Pinto", "");
            Linha(1, "101", "envioemail");
            Linha(1, "102", "envioemail");
            Linha(1, "103", "enviocarta");
            Linha(1, "104", "enviocartar", "RR001PT");
            Linha(1, "105", "enviocartarar", "RA002PT");

            new ProcessP1().run();

            // After the run, job 1 must be done (C), its lines removed and exactly one history row
            // written.
            Assert.Equal("C", Valor("select estado from pendentes where id = 1"));
            Assert.Equal("0", Valor("select count(*) from processamentopdf"));
            Assert.Equal("1", Valor("select count(*) from historico where pendenteid = 1"));
            // Expected outputs: an _email.pdf whose name contains [101], one _carta, one _carta_r
            // and one _carta_rar, two files ending _R.pdf (one for 104), and one _AR.pdf carrying
            // code RA002PT.
            Assert.Single(Ficheiros("_email.pdf").Where(f => f.Contains("[101]")));
            Assert.Single(Ficheiros("_carta.pdf"));
            Assert.Single(Ficheiros("_carta_r.pdf"));
            Assert.Single(Ficheiros("_carta_rar.pdf"));
            Assert.Equal(2, Ficheiros("_R.pdf").Length);
            Assert.Single(Ficheiros("_AR.pdf"));

            string carta = TextoPdf(Ficheiros("_carta_rar.pdf")[0]);
            Assert.Contains("Eva Pinto", carta);
            Assert.Contains("Convocamos V. Exa. para a assembleia de 15 de Janeiro.", carta);
            Assert.Contains("Correio registado com AR: RA002PT", carta);
            Assert.Contains("Página 1", carta);
            // No placeholder may remain. Because this line has no debts, the transfer paragraph
            // must not appear either.
            Assert.DoesNotContain("@", carta);
            Assert.DoesNotContain("transferência", carta);
            Assert.Contains("RA002PT", TextoPdf(Ficheiros("_AR.pdf")[0]));
            Assert.Contains("Duarte Melo", TextoPdf(Ficheiros("_R.pdf").First(f => f.Contains("[104]"))));

            var emails = Emails();
            // Exactly two mails are expected: one to payer 101 with the subject text and a file
            // name ending _email.pdf, and one to PR1's address for payer 102.
            Assert.Equal(2, emails.Count);
            Assert.Contains(emails, e => e.Contains("To: ana@example.org") && e.Contains("Comunicação da Administração de Condomínios") && e.Contains("_email.pdf"));
            Assert.Contains(emails, e => e.Contains("To: rui@advogados.example"));
        }
    
        [Fact]
        public void CorrComDebitosPoeATabelaEATransferenciaNaCarta()
        {
            // Semicolon-separated lines of condominium, payer, yyyyMMdd date, description and
            // amount. Only payer 101's two entries in the year of debstart to debend must appear,
            // so the total is -50 + -50 = -100.00. The other payer's entry and the entry from the
            // previous year must be left out.
            File.WriteAllText(Path.Combine(Dados, "stubs", "extracto.txt"),
                "C1;101;20260115;Quota Janeiro;-50\nC1;101;20260215;Quota Fevereiro;-50\nC1;102;20260115;Quota de outro;-70\nC1;101;20250115;Quota de 2025;-40\n");
            Pagador("101", "Ana Sousa", "");
            Linha(1, "101", "enviocarta", null, true);

            new ProcessP1().run();

            string ficheiro = Ficheiros("_carta.pdf").Single(), carta = TextoPdf(ficheiro);
            Assert.Contains("Quota Fevereiro", carta);
            // With precision 0, Assert.Equal rounds both values to whole points. Dates must share
            // the left edge of the "Data" heading, and the total must share the right edge of the
            // amounts.
            Assert.Equal(MargemPdf(ficheiro, "Data", "xMin"), MargemPdf(ficheiro, "2026-01-15", "xMin"), 0);
            Assert.Equal(MargemPdf(ficheiro, "-100.00", "xMax"), MargemPdf(ficheiro, "-50.00", "xMax"), 0);
            Assert.Contains("-100.00", carta);
            Assert.DoesNotContain("Quota de outro", carta);
            Assert.DoesNotContain("Quota de 2025", carta);
            // Newlines are replaced because pdftotext may wrap this sentence across lines.
            Assert.Contains("Pagamento por transferência bancária para o NIB: PT50000000000000000000001 (Banco Exemplo)", carta.Replace("\n", " "));
            Assert.Contains("Aproveita-se a oportunidade", carta);
        }

        [Fact]
        public void ModeloSemDebitosNaoDeixaMarcasNaCarta()
        {
            // Only @nome@, @se-debito@ and @transf@ remain. Without debts, the last two must
            // disappear completely.
            Executa("update modelo set template = '<p>@nome@</p><p>@se-debito@</p><p>@transf@</p>'");
            Pagador("101", "Ana Sousa", "");
            Linha(1, "101", "enviocarta");

            new ProcessP1().run();

            string carta = TextoPdf(Ficheiros("_carta.pdf").Single());
            Assert.Contains("Ana Sousa", carta);
            Assert.DoesNotContain("@", carta);
        }

        [Fact]
        public void AuseGeraCartasAvisosDeRecepcaoEGuiaDeRegistoColectivo()
        {
            // Job type AUSE with eight registered-with-AR lines, codes RC001PT to RC008PT, for
            // payers 201 to 208.
            Executa("update pendentes set tipooperacao = 'AUSE'");
            for (int i = 1; i <= 8; i++)
            {
                Pagador("20" + i, "Pagador " + i, "");
                Linha(1, "20" + i, "enviocartarar", "RC00" + i + "PT");
            }

            new ProcessP1().run();

            Assert.Equal("C", Valor("select estado from pendentes where id = 1"));
            Assert.Equal("0", Valor("select count(*) from processamentopdf"));
            Assert.Equal("1", Valor("select count(*) from historico"));
            // The filter on "_AR" excludes both _AR_Ausentes and _ARC_Ausentes, leaving the single
            // letters file. It must have one page per payer, eight in all.
            string cartas = Ficheiros("Ausentes.pdf").Single(f => !f.Contains("_AR"));
            Assert.Equal(8, PaginasPdf(cartas));
            Assert.Contains("Pagador 8", TextoPdf(cartas));
            Assert.Equal(8, PaginasPdf(Ficheiros("_AR_Ausentes.pdf").Single()));
            string guia = Ficheiros("_ARC_Ausentes.pdf").Single();
            // The collective registration guide must span two pages, and the last codes, RC007PT
            // and RC008PT, must appear in it.
            Assert.Equal(2, PaginasPdf(guia));
            string textoGuia = TextoPdf(guia);
            Assert.Contains("Guia de Depósito para Registo Colectivo", textoGuia);
            Assert.Contains("RC007PT", textoGuia);
            Assert.Contains("RC008PT", textoGuia);
        }

        [Fact]
        public void DelApagaOsFicheirosEAsLinhasDoPendente()
        {
            Pagador("101", "Ana Sousa", "");
            Linha(1, "101", "enviocarta");
            new ProcessP1().run();
            // fcarta is appended directly to the www folder path, so the stored value must begin
            // with a separator.
            string fcarta = Valor("select fcarta from historico where pendenteid = 1");
            Assert.True(File.Exists(Path.Combine(Dados, "www") + fcarta));

            // For a job in state DEL, a second run must delete its files, its history and the
            // pending row itself.
            Executa("update pendentes set estado = 'DEL'");
            new ProcessP1().run();

            Assert.Empty(Directory.GetFiles(Documentos));
            Assert.Equal("0", Valor("select count(*) from historico"));
            Assert.Equal("0", Valor("select count(*) from pendentes"));
        }

        [Fact]
        public void EmailSemEnderecoOuQueFalhaFicaEmErro()
        {
            Pagador("101", "Ana Sousa", "");
            Linha(1, "101", "envioemail");
            int ligacoes = Ligacoes();
            new ProcessP1().run();
            Assert.Equal(ligacoes, Ligacoes());
            Assert.Equal("E", Valor("select estado from pendentes where id = 1"));
            // A payer with no email address puts the job in E with this message, and no document
            // is written.
            Assert.Equal("No email address", Valor("select message from pendentes where id = 1"));
            Assert.Empty(Directory.GetFiles(Documentos));

            // With an invalid address, the job stays in E with a different message, its line stays
            // in processamentopdf and no mail is delivered.
            Executa("update pagador set email = 'endereco invalido'");
            new ProcessP1().run();
            Assert.Equal("E", Valor("select estado from pendentes where id = 1"));
            Assert.NotEqual("No email address", Valor("select message from pendentes where id = 1"));
            Assert.Equal("1", Valor("select count(*) from processamentopdf"));
            Assert.Empty(Emails());
        }

        [Fact]
        public void CartaRegistadaSemCodigoFicaEmEspera()
        {
            Pagador("101", "Ana Sousa", "");
            Linha(1, "101", "enviocartar");

            new ProcessP1().run();

            // A registered letter without a registration code puts the job in WP, keeps its line
            // and writes no _carta_r file.
            Assert.Equal("WP", Valor("select estado from pendentes where id = 1"));
            Assert.Equal("1", Valor("select count(*) from processamentopdf"));
            Assert.Empty(Ficheiros("_carta_r.pdf"));
        }
    }
}
