/*
 * Returns its argument unchanged; the call sites wrap literals in it.
 */
namespace NeverTranslateNS
{
    internal static class NeverTranslateClass
    {
        public static string NeverTranslate(string s)
        {
            return s;
        }
    }
}
