/*
 * Declares a class holding only two public string fields, no behavior.
 */
namespace Macrobject.Obfuscator
{
    public class k
    {
        public string HomePage;
        public string bt;
    }
}
