/*
 * Runs one pass of pending-item work: loads pendentes, retrieves their reports, executes them with
 * both, then processes deleted history.
 */
using System;
using System.Collections.Generic;

namespace JallaNix.Processes
{
    public class ProcessP1 : Process
    {
        public void run()
        {
            PendingController pController = new PendingController();
            pController.ConnectionString = this.LocationManager.ConnectionString;
            Dictionary<String, Pendentes>  dicPendentes =  pController.retrievePendentes();
            Dictionary<String, List<PendingReport>> dicPendingReport = pController.retrieve(dicPendentes);
            pController.execute(dicPendentes, dicPendingReport);

            // Only the deleted-history step is guarded; its failure is shown in a message box and
            // run still returns normally.
            try
            {
                pController.processDeletedHistoric();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }
    }
}
