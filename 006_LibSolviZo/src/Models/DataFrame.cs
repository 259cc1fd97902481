/*
 * Holds read values as ints and write values as longs; both lists start empty.
 */
namespace LibSolviZo.Models
{
    internal class DataFrame
    {
        public List<int> read { get; set; }
        public List<long> write { get; set; }

        public DataFrame()
        {
            read = new List<int>();
            write = new List<long>();
        }
    }
}
