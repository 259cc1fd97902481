/*
 * Holds a command id and subcommand id pair as longs.
 */
namespace LibSolviZo.Models
{
    internal class ConfigUnknownFrame
    {
        public long cmd_id { get; set; }
        public long scmd_id { get; set; }
    }
}
