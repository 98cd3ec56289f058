/*
 * Process-wide untyped key-value table; the reference is fixed, its contents changeable.
 */
using System.Collections;

namespace FastVSL.Utils
{
    public static class SharedPrefs
    {
        public static readonly Hashtable Preferences = new Hashtable();
    }
}
