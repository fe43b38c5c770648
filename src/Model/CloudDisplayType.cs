/*
 * Three states numbered 0 to 2: Disabled, Enabled, then Registration.
 */
namespace MAMP.Model
{
    public enum CloudDisplayType
    {
        Disabled,
        Enabled,
        Registration
    }
}
