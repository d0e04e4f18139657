/// <summary>
/// Firmware version record; GetFirmwareFilename joins name and digits, so Lumina 1.2 gives
/// Lumina12.bin, or empty without name.
/// </summary>
struct FirmwareInfo
{
    public string DeviceName;
    public string VersionString;
    public int VersionMajor;
    public int VersionMinor;

    public string GetFirmwareFilename()
    {
        if (!string.IsNullOrEmpty(DeviceName))
        {
            return DeviceName + VersionMajor.ToString() + VersionMinor.ToString() + ".bin"; 
        }
        return "";
    }
}
