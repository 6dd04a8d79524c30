/*
 * Gender values with Unknown at -1, so Female starts at zero.
 */
namespace ZalsaNo.Models
{
    public enum Gender
    {
        Unknown = -1,
        Female = 0,
        Male = 1
    }
}
