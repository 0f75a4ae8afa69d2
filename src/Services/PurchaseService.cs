/*
 * Reports whether the store marks the "donation" product as purchased.
 */
namespace Droid.PomodoroTimer.Services
{
    public class PurchaseService
    {
        public bool UserAlreadyDonated()
        {
            return Billing.Store.IsPurchased("donation");
        }
    }
}
