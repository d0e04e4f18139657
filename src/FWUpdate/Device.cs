/*
 * Plain data record pairing a device's two names with an offset.
 */
namespace FWUpdate
{
    class Device
    {
        public string ShortName;
        public string LongName;
        public int IdentOffset;
    }
}
