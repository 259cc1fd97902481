/*
 * Holds an alarm's name, integer res and unit, all set through the constructor.
 */
namespace LibSolviZo.Models
{
    internal class Alarm
    {
        public string name { get; set; }
        public int res { get; set; }
        public string unit { get; set; }

        public Alarm(string nameArg, int resArg, string unitArg)
        {
            name = nameArg;
            res = resArg;
            unit = unitArg;
        }
    }
}
