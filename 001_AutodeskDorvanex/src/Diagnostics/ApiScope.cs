/*
 * Three-member scope enumeration whose values default to 0, 1 and 2 in declared order.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public enum ApiScope
    {
        F,
        B,
        E
    }
}
