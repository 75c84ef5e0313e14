using System;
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
            using (frmMain janela = new frmMain())
            {
                janela.Show();
                ((NumericUpDown)janela.Controls["nudP1"]).Value = 1;
                ((Button)janela.Controls["btnIniciarP1"]).PerformClick();
                Label ultima = (Label)janela.Controls["lblUltimaP1"];
                DateTime limite = DateTime.Now.AddSeconds(20);
                while (ultima.Text == "-" && DateTime.Now < limite)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                ((Button)janela.Controls["btnPararP1"]).PerformClick();
                DateTime ultimaExecucao;
                Assert.True(DateTime.TryParse(ultima.Text, out ultimaExecucao));
                Assert.True(janela.Controls["chkTodos"].Left > ultima.Right, "a última execução tapa a caixa todos");
                janela.Close();
            }
        }
    }
}
