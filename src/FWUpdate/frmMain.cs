using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading;
using System.Drawing;

namespace FWUpdate
{
    public partial class frmMain : Form
    {
        private const string FIRMWARE_FILE_NAME = "firmware.bin";
        private const int LUMINA_DEVICE_INFO_OFFSET = 232;        

        private const string APP_DATA_PATH = @"FENNOBEX\FirmwareUpdater\";
        private const string APP_DATA_BACKUP_PATH = "FirmwareBackup";
        private const string APP_DATA_LOG_PATH = "Logs";
            
        // Store the firmware version we are upgrading to.
        private FirmwareInfo versionToUpdate;
        // Store the firmware version we have now.
        private FirmwareInfo currentVersion;
        // Store all known Devices and details.
        private Devices knownDevices;
        // Keep track of the Bold / Underline font state.
        private bool boldFontSelected = false;
        // True if we are installing over the same version / subversion.
        private bool reinstallSameVersion = false;
        // Held while the window is open, so that a second instance stops at start.
        private Mutex mutex;
        
        public frmMain()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            mutex = new Mutex(false, "FENNOBEXFirmwareUpdater");
            {
                if(!mutex.WaitOne(0, false))
                {
                    MessageBox .Show("Instance Already Running!", "Error", MessageBoxButtons .OK, MessageBoxIcon.Error);
                    System.Environment.Exit(2);
                }

                if(!initFolders())
                {
                    MessageBox.Show("Program failed to initialize!");
                    System.Environment.Exit(1);
                }

                knownDevices = Devices.InitDeviceList();

                DriveInfo[] allDrives = DriveInfo.GetDrives();

                richTextBox1.SelectedText += "Searching for FENNOBEX device...\n";
                
                bool bDeviceFound = false;
                foreach (DriveInfo d in allDrives)
                {
                    if (d.DriveType == DriveType.CDRom || !d.IsReady)
                        continue;

                    if (checkForFirmware(d))
                    {
                        bDeviceFound = true;
                        if (checkForFirmwareUpdate(currentVersion))
                        {
                            if (downloadNewVersion(versionToUpdate))
                            {
                                backupExistingFirmware(d);
                                uploadNewFirmware(d);
                            }
                        }
                        else
                        {
                            richTextBox1.SelectedText += "Your FENNOBEX device ";
                            toggleBoldAndUnderlinedFont();
                            richTextBox1.SelectedText += "does not ";
                            toggleBoldAndUnderlinedFont();
                            richTextBox1.SelectedText += "need an update at this time.\n";
                        }
                    }
                }
                if (!bDeviceFound)
                {
                    richTextBox1.SelectedText += "No FENNOBEX devices detected.";
                }
            }
        }

        private void toggleBoldAndUnderlinedFont()
        {
            Font currentFont = richTextBox1.SelectionFont;
            FontStyle newFontStyle;
            if (boldFontSelected)
            {
                newFontStyle = FontStyle.Regular;
            }
            else
            {
                newFontStyle = FontStyle.Bold | FontStyle.Underline;
            }
            boldFontSelected = !boldFontSelected;
            richTextBox1.SelectionStart = richTextBox1.TextLength;
            richTextBox1.SelectionFont = new Font(currentFont.FontFamily, currentFont.Size, newFontStyle);
        }

        private bool downloadNewVersion(FirmwareInfo versionToUpdate)
        {
            string destination = System.Configuration.ConfigurationManager.AppSettings["FirmwareUpdateURL"];
            byte[] responseBuffer = new byte[0];

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://" + destination + versionToUpdate.GetFirmwareFilename());

            CredentialCache credCache = new CredentialCache();
            credCache.Add(new Uri("http://" + destination), "Basic", new NetworkCredential("<username>", "<password>"));
            credCache.Add(new Uri("http://" + destination), "Digest", new NetworkCredential("<username>", "<password>", "<domain>"));
            
            req.Credentials = credCache;

            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException)
            {
                richTextBox1.SelectedText += "\n\nFENNOBEX server is unavailable at this time.\n\n\n";
                return false;
            }

            if (resp.StatusCode == HttpStatusCode.OK)
            {
                byte[] respBuff = new byte[4096];
                using (Stream strm = resp.GetResponseStream())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        int bytesRead = 0;
                        do
                        {
                            bytesRead = strm.Read(respBuff, 0, respBuff.Length);
                            ms.Write(respBuff, 0, bytesRead);
                        } while (bytesRead != 0);
                        responseBuffer = ms.ToArray();
                    }
                }
            }
            
            resp.Close();
            if (responseBuffer.Length != 0)
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DATA_PATH) + versionToUpdate.GetFirmwareFilename(), FileMode.Create)))
                {
                    writer.Write(responseBuffer);
                    writer.Close();
                }
            }
            return responseBuffer.Length != 0;
        }

        private bool initFolders()
        {
            try
            {
                // Create base install folder if it doesn't exist already.
                string strAppContentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DATA_PATH);
                if (!Directory.Exists(strAppContentPath))
                {
                    Directory.CreateDirectory(strAppContentPath);
                }

                // Create the backup folder for installation if it doesn't exist already.
                string strInstallBackupPath = Path.Combine(strAppContentPath, APP_DATA_BACKUP_PATH);
                if (!Directory.Exists(strInstallBackupPath))
                {
                    Directory.CreateDirectory(strInstallBackupPath);
                }

                // Create the log folder for the application if it doesn't exist already.
                string strAppLogPath = Path.Combine(strAppContentPath, APP_DATA_LOG_PATH);
                if (!Directory.Exists(strAppLogPath))
                {
                    Directory.CreateDirectory(strAppLogPath);
                }

                return true;
            }
            catch(Exception )
            {
                return false;
            }
        }
        private bool checkForFirmware(DriveInfo selectedDrive)
        {
            string firmwareFile = Path.Combine(selectedDrive .Name, FIRMWARE_FILE_NAME);

            if (File.Exists(firmwareFile))
            {
                try
                {
                    getCurrentFirmwareVersion(firmwareFile);
                }
                catch (ApplicationException)
                {
                    richTextBox1.SelectedText += "No FENNOBEX devices detected.";
                    return false;
                }

                richTextBox1.SelectedText += string.Format("Found FENNOBEX device : {0}, Firmware version : ", currentVersion.DeviceName);
                toggleBoldAndUnderlinedFont();
                richTextBox1.SelectedText += string.Format("{0}\n", currentVersion.VersionString);
                toggleBoldAndUnderlinedFont();
                if (!String.IsNullOrEmpty(currentVersion.DeviceName))
                {
                    return true;
                }
            }
            return false;
        }
        private bool checkForFirmwareUpdate(FirmwareInfo connectedDevice)
        {
            #region Do not edit except for versioning.
            string destination = System.Configuration.ConfigurationManager.AppSettings["FirmwareUpdateURL"];
            string versionSource = System.Configuration.ConfigurationManager.AppSettings["FirmwareVersionsFile"];
            String targetResponse = "";
            
            HttpWebResponse resp = null;
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://" + destination + versionSource);
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException)
            {
                richTextBox1.SelectedText += "\n\nFENNOBEX server is unavailable at this time.\n\n\n";
                return false;
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.StatusCode == HttpStatusCode.OK)
            {
                Stream dataStream = resp.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                targetResponse = reader.ReadToEnd();
            }

            resp.Close();

            #endregion
            versionToUpdate = new FirmwareInfo();
            reinstallSameVersion = false;
            String[] splitResp = targetResponse.Split(new char[] { '\n' });
            foreach (string versionLine in splitResp)
            {
                if (!string.IsNullOrWhiteSpace(versionLine))
                {
                    string versionRegex = @"(\w+),(\d\.\d),(\w+\.\w+)";

                    if (Regex.Match(versionLine, versionRegex).Success)
                    {
                        String[] versionFields = versionLine.Split(new char[] { ',' });
                        String thisDeviceName = versionFields[0];
                        int majorVersion = int.Parse(versionFields[1].Split(new char[] { '.' })[0]);
                        int minorVersion = int.Parse(versionFields[1].Split(new char[] { '.' })[1]);
                        FirmwareInfo loadedFirmware = new FirmwareInfo();

                        if (thisDeviceName.ToLower() == connectedDevice.DeviceName.ToLower())
                        {
                            if (majorVersion == connectedDevice.VersionMajor &&
                                minorVersion == connectedDevice.VersionMinor)
                            {
                                loadedFirmware.DeviceName = thisDeviceName;
                                loadedFirmware.VersionString = majorVersion.ToString() + "." + minorVersion.ToString();
                                loadedFirmware.VersionMajor = majorVersion;
                                loadedFirmware.VersionMinor = minorVersion;
                                reinstallSameVersion = true;
                            }
                            if (majorVersion > connectedDevice.VersionMajor || minorVersion > connectedDevice.VersionMinor)
                            {
                                if ((majorVersion == connectedDevice.VersionMajor && minorVersion > connectedDevice.VersionMinor) ||
                                    majorVersion > connectedDevice.VersionMajor)
                                {
                                    if (String.IsNullOrEmpty(versionToUpdate.DeviceName) || majorVersion > versionToUpdate.VersionMajor || (minorVersion > versionToUpdate.VersionMinor && majorVersion == versionToUpdate.VersionMajor))
                                    {
                                        versionToUpdate.DeviceName = thisDeviceName;
                                        versionToUpdate.VersionString = majorVersion.ToString() + "." + minorVersion.ToString();
                                        versionToUpdate.VersionMajor = majorVersion;
                                        versionToUpdate.VersionMinor = minorVersion;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(versionToUpdate.DeviceName))
            {
                return true;
            }
            if (reinstallSameVersion)
            {
                if (MessageBox.Show("You already have the latest version. Would you like to update firmware anyway?", "Firmware Update Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    versionToUpdate.DeviceName = currentVersion.DeviceName;
                    versionToUpdate.VersionString = currentVersion.VersionString;
                    versionToUpdate.VersionMajor = currentVersion.VersionMajor;
                    versionToUpdate.VersionMinor = currentVersion.VersionMinor;
                    return true;
                }
                return false;
            }
            return false;
        }
        private bool getCurrentFirmwareVersion(string fileName)
        {
            currentVersion = new FirmwareInfo();
            using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
            {
                foreach (KeyValuePair<string, Device> dev in knownDevices.GetDeviceList())
                {
                    reader.BaseStream.Seek(knownDevices.GetByShortName(dev.Key).IdentOffset, SeekOrigin.Begin);
                    byte[] readData = reader.ReadBytes(0x8);
                    string deviceIdent = System.Text.Encoding.ASCII.GetString(readData);
                    if (deviceIdent.ToLower().StartsWith(dev.Key.ToLower()))
                    {
                        currentVersion.DeviceName = deviceIdent.Substring(0, 6);
                        currentVersion.VersionString = deviceIdent.Substring(6, 1) + "." + deviceIdent.Substring(7, 1);
                        currentVersion.VersionMajor = int.Parse(deviceIdent.Substring(6, 1));
                        currentVersion.VersionMinor = int.Parse(deviceIdent.Substring(7, 1));
                        return true;
                    }
                }

                if (String.IsNullOrEmpty(currentVersion.DeviceName))
                {
                    throw new ApplicationException("Error reading device data.");
                }
            }
            return true;
        }
        private void backupExistingFirmware(DriveInfo selectedDrive)
        {
            string filenameDestination = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DATA_PATH), APP_DATA_BACKUP_PATH), currentVersion.GetFirmwareFilename());
            richTextBox1.SelectedText += string.Format("\nBacking up existing firmware : {0} v{1}.\n", currentVersion.DeviceName, currentVersion.VersionString);
            if (File.Exists(filenameDestination))
            {
                File.Delete(filenameDestination);
            }
            File.Copy(Path.Combine(selectedDrive.Name, FIRMWARE_FILE_NAME), filenameDestination);
        }
        private void uploadNewFirmware(DriveInfo selectedDrive)
        {
            richTextBox1.SelectedText += string.Format("Uploading new version of the FENNOBEX firmware : {0} Version {1}.\n", versionToUpdate.DeviceName, versionToUpdate.VersionString);
            string destFilename = Path.Combine(selectedDrive .Name, FIRMWARE_FILE_NAME);
            string srcFilename = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DATA_PATH), versionToUpdate.GetFirmwareFilename());

            File.Delete(destFilename);
            File.Copy(srcFilename, destFilename);
            File.Delete(srcFilename);

            richTextBox1.SelectedText += "Please ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "disconnect ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "the ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "USB cord ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "from your FENNOBEX device. Then ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "turn ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "the device ";
            toggleBoldAndUnderlinedFont();
            richTextBox1.SelectedText += "back on.";
            toggleBoldAndUnderlinedFont();

        }
    }
}
