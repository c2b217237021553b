/*
 * Stripe height fits in bits 0–9, so it is at most 1023.
 */
namespace JalbeNix.Controller.V3
{
    enum StripeHeight
    {
        MASK = (1 << 10) - 1
    }
}
