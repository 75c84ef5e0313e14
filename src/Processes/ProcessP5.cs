/*
 * ProcessP5.run has an empty body, so calling it has no effect.
 */
namespace JallaNix.Processes
{
    public class ProcessP5 : Process
    {
        public void run()
        {
        }
    }
}
