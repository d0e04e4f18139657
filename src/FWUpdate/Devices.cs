/*
 * Holds a fixed table of known devices keyed by short name, built only through InitDeviceList
 * because the constructor is private; it registers one entry, Lumina, with IdentOffset 0x100.
 */
using System;
using System.Collections.Generic;

namespace FWUpdate
{
    class Devices
    {
        private Dictionary<string, Device> deviceList;

        private Devices()
        {
            deviceList = new Dictionary<string,Device>();

            Device lumina = new Device();
            lumina.ShortName = "Lumina";
            lumina.LongName = "Lumina";
            lumina.IdentOffset = 0x100;
            deviceList.Add(lumina.ShortName, lumina);
        }
        public Dictionary<string, Device> GetDeviceList()
        {
            return deviceList;
        }
        public static Devices InitDeviceList()
        {
            return new Devices();
        }
        public Device GetByShortName(string shortName)
        {
            foreach (KeyValuePair<string, Device> map in deviceList)
            {
                // Both sides are lowercased, so this lookup ignores case, unlike the dictionary's
                // own key lookup; if nothing matches, the method returns null.
                if (map.Key.ToLower() == shortName.ToLower())
                {
                    return map.Value;
                }
            }
            return null;
        }
    }
}
