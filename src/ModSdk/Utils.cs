/*
 * Strips every "(Clone)" from a name, so "piece_sharpstakes(Clone)" gives "piece_sharpstakes".
 */
namespace soldavex.ModSdk
{
    public static class Utils
    {
        public static string UnClonifiedName(string name) => name.Replace("(Clone)", "");
    }
}
