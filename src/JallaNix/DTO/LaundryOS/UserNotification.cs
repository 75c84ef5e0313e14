/*
 * Carries a single RegID string; nothing here sets or checks it.
 */
namespace JallaNix.DTO.LaundryOS
{
    public class UserNotification
    {
        public string RegID { get; set; }
    }
}
