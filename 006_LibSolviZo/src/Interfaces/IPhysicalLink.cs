/*
 * Byte-link contract: Ptp writes frames through Write and polls Read for chunks.
 */
namespace LibSolviZo.Interfaces
{
    public interface IPhysicalLink
    {
        bool Clear();

        bool Write(byte[] buffer);

        bool Read(out byte[] buffer);
    }
}
