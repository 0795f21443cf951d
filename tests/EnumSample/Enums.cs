/*
 * Sample enums split across two namespaces, one with values starting at 1 and one with a zero
 * value and a gap.
 */
namespace EnumSample
{
    public enum OrderState
    {
        Created = 1,
        Paid = 2
    }
}

namespace EnumSample.Pay
{
    public enum PayType
    {
        Cash = 0,
        Card = 5
    }
}
