/*
 * Tests for ProcessP3 against the LaundryOS database. The constructor inserts one threshold row.
 * Each test adds readings, alerts or alert statistics, runs ProcessP3, and reads
 * stubs/controlador.json, stubs/notificacoes.txt or the tables.
 */
using System.Collections.Generic;
using System.IO;
using JallaNix.Processes;
using Xunit;

namespace JallaNix.Tests
{
    public class ProcessP3Tests : Base
    {
        public ProcessP3Tests()
        {
            // Values are by column order. In the theory cases, temperature 15 turns both fans off,
            // 25 (between 20 and 30) turns on s1 only, and 35 turns on both. At temperature 15,
            // humidity 85 (above 80) also turns on both.
            ExecutaLaundry("insert into gcm_treshold values (20, 30, 60, 80)");
        }

        static string Controlador()
        {
            string f = Path.Combine(Dados, "stubs", "controlador.json");
            // Gives "" when ProcessP3 wrote no file.
            return File.Exists(f) ? File.ReadAllText(f) : "";
        }

        static string Contagem(string sql)
        {
            return Valor(sql, ConnectionStringLaundryOS);
        }

        [Theory]
        [InlineData(15, 50, "0", "0")]
        [InlineData(25, 50, "1", "0")]
        [InlineData(35, 50, "1", "1")]
        [InlineData(15, 85, "1", "1")]
        public void TemperaturaEHumidadeDecidemAsVentoinhas(int t, int h, string s1, string s2)
        {
            // An older reading of 99/99 from an hour earlier must not affect the outcome, so only
            // the newest reading may decide the fans.
            ExecutaLaundry("insert into gcm_temperatura (t, h, l, hour) values (99, 99, 0, now() - interval 1 hour)");
            ExecutaLaundry("insert into gcm_temperatura (t, h, l) values (@p0, @p1, 0)", t, h);

            new ProcessP3().run();

            Assert.Contains("\"s1\": \"" + s1 + "\", \"s2\": \"" + s2 + "\"", Controlador());
        }

        [Fact]
        public void SemTemperaturaNenhumaLigacaoFicaAberta()
        {
            // With no readings at all, the run must still leave no connection open.
            int ligacoes = Ligacoes();
            new ProcessP3().run();
            Assert.Equal(ligacoes, Ligacoes());
        }

        [Fact]
        public void LuzAcimaDe20AcrescentaUmAlertaUmaVez()
        {
            // A light level of 30 is above 20. Two runs must leave exactly one unacknowledged
            // reason-6 alert and one statistics row, not two.
            ExecutaLaundry("insert into gcm_temperatura (t, h, l) values (15, 50, 30)");

            new ProcessP3().run();
            new ProcessP3().run();

            Assert.Equal("1", Contagem("select count(*) from gcm_alertas where reasonID = 6 and ack = 0"));
            Assert.Equal("1", Contagem("select count(*) from gcm_alertas_stat where reasonID = 6"));
        }

        [Fact]
        public void AlertaDeRazao1EnviadoApagadoEAtrasaODelay()
        {
            // A reason-1 alert must be written as a notification line starting "1;" and then
            // deleted. The delay row with ID 1 must be set to half an hour after the alert's time.
            ExecutaLaundry("insert into gcm_alertas (reasonID, dthora) values (1, '2026-12-10 10:00:00')");

            new ProcessP3().run();

            Assert.StartsWith("1;", File.ReadAllText(Path.Combine(Dados, "stubs", "notificacoes.txt")));
            Assert.Equal("0", Contagem("select count(*) from gcm_alertas"));
            Assert.Equal("2026-12-10 10:30:00", Contagem("select date_format(data, '%Y-%m-%d %H:%i:%s') from delay where ID = 1"));
        }

        [Fact]
        public void RouterSegueOsAlertasDeRazao1DosUltimos15Minutos()
        {
            // A recent reason-1 statistic turns P9_41 on. Once it is moved 20 minutes back,
            // outside the 15-minute window, the next run must turn P9_41 off.
            ExecutaLaundry("insert into gcm_alertas_stat (reasonID) values (1)");
            new ProcessP3().run();
            Assert.Contains("\"P9_41\": \"1\"", Controlador());

            ExecutaLaundry("update gcm_alertas_stat set dthora = now() - interval 20 minute");
            new ProcessP3().run();
            Assert.Contains("\"P9_41\": \"0\"", Controlador());
        }
    }
}
