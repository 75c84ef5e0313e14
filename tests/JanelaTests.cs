/*
 * User-interface and scheduling tests. They check that starting P1 from frmMain fills the last-run
 * label without covering the chkTodos box. They also check that SRSyncProcess runs P5 when the
 * interval is set before start or when there is no handler, and that stop ends a waiting process
 * quickly.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace JallaNix.Tests
{
    public class JanelaTests : Base
    {
        [Fact]
        public void IniciarP1MostraAUltimaExecucao()
        {
            // Controls are looked up by name in janela.Controls, which finds only direct children
            // of the form.
            using (frmMain janela = new frmMain())
            {
                janela.Show();
                ((NumericUpDown)janela.Controls["nudP1"]).Value = 1;
                ((Button)janela.Controls["btnIniciarP1"]).PerformClick();
                Label ultima = (Label)janela.Controls["lblUltimaP1"];
                DateTime limite = DateTime.Now.AddSeconds(20);
                // Application.DoEvents pumps the message loop so that updates posted to the form
                // are applied. The wait lasts up to 20 seconds while the label still shows "-".
                while (ultima.Text == "-" && DateTime.Now < limite)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                ((Button)janela.Controls["btnPararP1"]).PerformClick();
                DateTime ultimaExecucao;
                Assert.True(DateTime.TryParse(ultima.Text, out ultimaExecucao));
                // The right edge of the label must stay to the left of the chkTodos box.
                Assert.True(janela.Controls["chkTodos"].Left > ultima.Right, "a última execução tapa a caixa todos");
                janela.Close();
            }
        }

        [Fact]
        public void IntervaloDefinidoAntesDeIniciarEProcessoSemOuvinte()
        {
            // A P5 with no handler attached, started with interval 1, must not throw. The second
            // instance sets TimeoutP5 before calling start without an interval. Interlocked keeps
            // the count correct if the handler runs on another thread. The test expects exactly
            // one execution within the 500 ms.
            SRSyncProcess semOuvinte = new SRSyncProcess();
            semOuvinte.start(SRSyncProcess.Process.P5, 1);
            SRSyncProcess processos = new SRSyncProcess();
            int execucoes = 0;
            processos.P5 += (s, ca) => Interlocked.Increment(ref execucoes);
            processos.TimeoutP5 = 1;
            processos.start(SRSyncProcess.Process.P5);
            Thread.Sleep(500);
            semOuvinte.stop(SRSyncProcess.Process.P5);
            processos.stop(SRSyncProcess.Process.P5);
            Assert.Equal(1, execucoes);
        }

        [Fact]
        public void PararUmProcessoQueEsperaTerminaO()
        {
            SRSyncProcess processos = new SRSyncProcess();
            int execucoes = 0;
            processos.P5 += (s, ca) => Interlocked.Increment(ref execucoes);
            processos.start(SRSyncProcess.Process.P5, 1);
            while (execucoes == 0) Thread.Sleep(20);
            Stopwatch relogio = Stopwatch.StartNew();
            processos.stop(SRSyncProcess.Process.P5);
            Assert.True(relogio.ElapsedMilliseconds < 5000, "o processo continua a correr depois de parado");
        }
    }
}
