/*
 * Holds a shared timeout value of 1200 that any code may read or reassign.
 */
namespace JallaNix.Processes
{
    public static class DBConstants
    {
        public static int Timeout = 1200;
    }
}
