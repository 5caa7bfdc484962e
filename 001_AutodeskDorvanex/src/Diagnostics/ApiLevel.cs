/*
 * Ranks an API as Primary, Internal or Status, with underlying values 0, 1 and 2.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public enum ApiLevel
    {
        Primary,
        Internal,
        Status
    }
}
