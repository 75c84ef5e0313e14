/*
 * Loads the payers through PendingController using this location's connection string and passes
 * them to InsolvenciaCitius.verifica. An exception from either step is shown in a message box and
 * is not rethrown.
 */
using System;

namespace JallaNix.Processes
{
    public class ProcessP4 : Process
    {
        public void run()
        {
            PendingController pController = new PendingController();
            pController.ConnectionString = this.LocationManager.ConnectionString;
            try
            {
                new Utils.InsolvenciaCitius().verifica(pController.retrievePagadores());
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }
    }
}
