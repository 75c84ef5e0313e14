namespace JallaNix.Processes
{
    public class ProcessP4 : Process
    {
        public void run()
        {
            PendingController pController = new PendingController();
            pController.ConnectionString = this.LocationManager.ConnectionString;
            new Utils.InsolvenciaCitius().verifica(pController.retrievePagadores());
        }
    }
}
