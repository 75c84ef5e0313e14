/*
 * Insolvency tests. Payers are inserted into pagador, and announcements are written as JSON to
 * stubs/citius.json. ProcessP2, ProcessP4 or InsolvenciaCitius is then run, and the mail sent is
 * checked. The tests expect a payer or spouse to match an announcement only on an exact name with
 * the matching NIF. A failing announcement search must throw instead of passing payers as not
 * insolvent.
 */
using System;
using System.IO;
using System.Linq;
using JallaNix.Processes;
using Xunit;

namespace JallaNix.Tests
{
    public class InsolvenciaTests : Base
    {
        static void Pagador(string codigo, string nome, string nif, string conjuge = "", string nifConjuge = "", string obs = "")
        {
            Executa("insert into pagador (codpagador, nome, ncontribuinte, obs, conjuge, ncontribuinteconjuge, morada, moradafact) values (@p0, @p1, @p2, @p3, @p4, @p5, 'Rua do Jardim 10', '')",
                codigo, nome, nif, obs, conjuge, nifConjuge);
        }

        static void Anuncios(string json)
        {
            // HOJE becomes today's date in yyyy-MM-dd format, so those announcements always count
            // as current whatever day the test runs.
            File.WriteAllText(Path.Combine(Dados, "stubs", "citius.json"), json.Replace("HOJE", DateTime.Today.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void P2EnviaORelatorioDosPagadoresConhecidos()
        {
            Pagador("301", "Joao Falido", "111111111");
            Pagador("302", "Maria Credora", "222222222");
            Pagador("303", "Pedro Excluido", "333333333", obs: "|Excluir|");
            Pagador("304", "Ana Costa", "");
            Anuncios(@"[
                {""data"": ""HOJE"", ""sistema"": ""True"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Joao Falido"", ""nif"": ""111111111""}, {""papel"": ""Credor"", ""nome"": ""Banco Credor SA""}]},
                {""data"": ""2019-05-02"", ""sistema"": ""False"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Empresa Antiga Lda"", ""nif"": ""505000000""}, {""papel"": ""Credor"", ""nome"": ""Maria Credora"", ""nif"": ""222222222""}]},
                {""data"": ""HOJE"", ""sistema"": ""True"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Pedro Excluido"", ""nif"": ""333333333""}]},
                {""data"": ""HOJE"", ""sistema"": ""True"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Ana Costa Pereira"", ""nif"": ""999999999""}]}]");

            // The report is expected to contain the insolvent payer 301 from today's announcement.
            // It must also contain payer 302 as creditor, even though that announcement is older
            // and its sistema flag is False. The creditor without a NIF must be left out, as must
            // the excluded payer 303 and the announced name that only begins with the name of
            // payer 304, who has an empty NIF.
            new ProcessP2().run(true);

            // Single also checks that exactly one mail was sent.
            string relatorio = Emails().Single();
            Assert.Contains("To: relatorios@empresa.example", relatorio);
            Assert.Contains("<td>Insolvente</td><td>Joao Falido</td><td>111111111</td>", relatorio);
            Assert.Contains("<td>Credor</td><td>Maria Credora</td>", relatorio);
            Assert.DoesNotContain("Banco Credor SA", relatorio);
            Assert.DoesNotContain("Pedro Excluido", relatorio);
            Assert.DoesNotContain("Ana Costa Pereira", relatorio);
        }

        [Fact]
        public void P4AlertaCadaPagadorOuConjugeInsolvente()
        {
            // Payer 401 is clean, but the spouse recorded in the row appears in an older
            // announcement. The spouse must still raise an alert, so spouses have to be checked as
            // well as payers.
            Pagador("401", "Rui Solvente", "444444444", "Sara Falida", "555555555");
            Pagador("402", "Bruno Falido", "666666666");
            Pagador("403", "Tiago Limpo", "777777777");
            // The connection count is taken before the run and compared at the end, so the run
            // must leave no connection open.
            int ligacoes = Ligacoes();
            Anuncios(@"[
                {""data"": ""2020-01-01"", ""sistema"": ""True"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Sara Falida"", ""nif"": ""555555555""}]},
                {""data"": ""HOJE"", ""sistema"": ""False"", ""pessoas"": [{""papel"": ""Insolvente"", ""nome"": ""Bruno Falido"", ""nif"": ""666666666""}, {""papel"": ""Credor"", ""nome"": ""Tiago Limpo"", ""nif"": ""777777777""}]}]");

            new ProcessP4().run();

            var emails = Emails();
            // Every alert must go to the same address and name the insolvent person as "name-NIF".
            // Payers 402 and the spouse of 401 must be alerted. Payer 403, who is only a creditor,
            // and payer 401 themself must not be.
            Assert.All(emails, e => Assert.Contains("To: geral@empresa.example", e));
            Assert.Contains(emails, e => e.Contains("Bruno Falido-666666666"));
            Assert.Contains(emails, e => e.Contains("Sara Falida-555555555"));
            Assert.DoesNotContain(emails, e => e.Contains("Rui Solvente") || e.Contains("Tiago Limpo"));
            Assert.Equal(ligacoes, Ligacoes());
        }

        [Fact]
        public void PesquisaEmFalhaNaoDaOPagadorPorLimpo()
        {
            Pagador("501", "Joao Falido", "111111111");
            // "[{" is truncated JSON, so the announcement search fails. Both calls below must
            // throw instead of treating payer 501 as clean.
            Anuncios("[{");
            var pagadores = new PendingController { ConnectionString = ConnectionString }.retrievePagadores();

            Assert.ThrowsAny<Exception>(() => new Utils.InsolvenciaCitius().verificaLista(pagadores, true, false));
            Assert.ThrowsAny<Exception>(() => new Utils.InsolvenciaCitius().verifica(pagadores));
        }
    }
}
