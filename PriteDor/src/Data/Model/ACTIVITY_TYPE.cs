/*
 * Two kinds of recorded activity: a login and a payment.
 */
namespace PriteDor.Data.Model
{
    public enum ACTIVITY_TYPE
    {
        LOGIN,
        PAYMENT
    }
}
