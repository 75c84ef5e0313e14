using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JallaNix
{
    public class frmMain : Form
    {
        readonly SRSyncProcess process = new SRSyncProcess();
        readonly Dictionary<SRSyncProcess.Process, Label> ultimasExecucoes = new Dictionary<SRSyncProcess.Process, Label>();
        readonly CheckBox chkTodos = new CheckBox { Name = "chkTodos", Text = "todos", AutoSize = true };

        public frmMain()
        {
            Text = "JallaNix SRSync";
            ClientSize = new Size(550, 180);
            foreach (SRSyncProcess.Process p in Enum.GetValues(typeof(SRSyncProcess.Process)))
            {
                SRSyncProcess.Process processo = p;
                bool emHoras = p == SRSyncProcess.Process.P2 || p == SRSyncProcess.Process.P5;
                // Row position follows the enum's integer value: 12 + value × 32, so value 3 gives
                // y = 108.
                int y = 12 + (int)p * 32;
                NumericUpDown intervalo = new NumericUpDown { Name = "nud" + p, Minimum = 1, Maximum = 100000, Value = emHoras ? 1 : 60, Location = new Point(48, y), Width = 70 };
                Button iniciar = new Button { Name = "btnIniciar" + p, Text = "Iniciar", Location = new Point(180, y - 2) };
                Button parar = new Button { Name = "btnParar" + p, Text = "Parar", Location = new Point(260, y - 2) };
                Label ultima = new Label { Name = "lblUltima" + p, Text = "-", Location = new Point(345, y + 4), AutoSize = true };
                // The interval and chkTodos.Checked are read when the button is clicked, not when
                // the row is built.
                iniciar.Click += (s, e) => process.start(processo, (int)intervalo.Value, chkTodos.Checked);
                parar.Click += (s, e) => process.stop(processo);
                Controls.Add(new Label { Text = p.ToString(), Location = new Point(12, y + 4), AutoSize = true });
                Controls.Add(new Label { Text = emHoras ? "horas" : "seg.", Location = new Point(122, y + 4), AutoSize = true });
                Controls.AddRange(new Control[] { intervalo, iniciar, parar, ultima });
                ultimasExecucoes.Add(p, ultima);
            }
            chkTodos.Location = new Point(480, 12 + 32 + 2);
            Controls.Add(chkTodos);

            process.P1 += (s, ca) => mostraExecucao(SRSyncProcess.Process.P1, ca);
            process.P2 += (s, ca) => mostraExecucao(SRSyncProcess.Process.P2, ca);
            process.P3 += (s, ca) => mostraExecucao(SRSyncProcess.Process.P3, ca);
            process.P4 += (s, ca) => mostraExecucao(SRSyncProcess.Process.P4, ca);
            process.P5 += (s, ca) => mostraExecucao(SRSyncProcess.Process.P5, ca);
            FormClosing += (s, e) => process.stopAll();
        }

        void mostraExecucao(SRSyncProcess.Process p, CustomEventArgs ca)
        {
            // BeginInvoke queues the label update on the form's UI thread and returns at once, so
            // an event raised on another thread never touches the label directly. It throws if the
            // form's handle does not exist yet.
            BeginInvoke((MethodInvoker)(() => ultimasExecucoes[p].Text = ca.Message));
        }
    }
}
