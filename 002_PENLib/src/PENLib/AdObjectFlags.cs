/*
 * Two single-bit flag values named after directory account-control settings.
 */
namespace PENLib
{
    public enum AdObjectFlags
    {
        UfAccountdisable = 0x00000002,
        UfDontExpirePasswd = 0x00010000,
    }
}
