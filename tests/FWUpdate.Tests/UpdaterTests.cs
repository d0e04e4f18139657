using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace FWUpdate.Tests
{
    // The device's drive for the tests: a folder bind-mounted by stubs/device.sh, as in a user's run.
    public class DeviceDrive : IDisposable
    {
        public readonly string Stubs;
        public readonly string Folder;
        public readonly string MountPoint;

        public DeviceDrive() : this("", "1.2")
        {
        }

        // Another drive, mounted after those made before it: "device" and "drive" with that suffix.
        internal DeviceDrive(string suffix, string version)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            Stubs = Path.Combine(dir, "stubs");
            Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device" + suffix);
            MountPoint = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drive" + suffix);
            Directory.CreateDirectory(Folder);
            Connect(version, MountPoint);
        }

        // Writes the device's firmware.bin of that version with stubs/device.sh, mounting the drive when a mount point is given.
        public void Connect(string version, string mountPoint)
        {
            Run("sh", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", Path.Combine(Stubs, "device.sh"), version, Path.Combine(Folder, "firmware.bin"), mountPoint));
        }

        private static void Run(string file, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            Run("umount", "\"" + MountPoint + "\"");
        }
    }

    // One test a job: each shows the real frmMain, whose Load runs the whole job, and reads what it left behind.
    public class UpdaterTests : IClassFixture<DeviceDrive>
    {
        private readonly DeviceDrive drive;
        private readonly string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FENNOBEX", "FirmwareUpdater");

        public UpdaterTests(DeviceDrive drive)
        {
            this.drive = drive;
            // The program makes its folders at start; on a new machine a test may look in them first.
            Directory.CreateDirectory(Path.Combine(appData, "FirmwareBackup"));
        }

        private byte[] ConnectDevice(string version)
        {
            drive.Connect(version, "");
            return ReadDrive();
        }

        private byte[] ReadDrive()
        {
            return File.ReadAllBytes(Path.Combine(drive.MountPoint, "firmware.bin"));
        }

        // Runs the updater, with the update server stand-in serving serverFolder on the port of this project's App.config when one is given.
        private string RunUpdater(string serverFolder)
        {
            Process server = null;
            if (serverFolder != null)
            {
                int port = new Uri("http://" + ConfigurationManager.AppSettings["FirmwareUpdateURL"]).Port;
                server = Process.Start(new ProcessStartInfo("python3", string.Format("-m http.server {0} --bind 127.0.0.1 --directory \"{1}\"", port, serverFolder)) { UseShellExecute = false, RedirectStandardError = true });
                for (int i = 0; !IsListening(port); i++)
                {
                    Assert.True(i < 100, "the update server stand-in did not start");
                    Thread.Sleep(100);
                }
            }
            try
            {
                using (frmMain form = new frmMain())
                {
                    form.Show();
                    return form.Controls["richTextBox1"].Text;
                }
            }
            finally
            {
                if (server != null)
                {
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        private static bool IsListening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        // A second drive, found after the device, holds a Lumina newer than any listed version or a file of no known device: it stays as it was.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdatesTheDeviceToTheNewestListedVersion(bool unknownSecondDevice)
        {
            byte[] oldFirmware = ConnectDevice("1.2");
            string backup = Path.Combine(appData, "FirmwareBackup", "Lumina12.bin");
            File.Delete(backup);

            using (DeviceDrive second = new DeviceDrive("2", "5.0"))
            {
                if (unknownSecondDevice)
                {
                    File.WriteAllBytes(Path.Combine(second.Folder, "firmware.bin"), new byte[0x108]);
                }
                byte[] secondFirmware = File.ReadAllBytes(Path.Combine(second.MountPoint, "firmware.bin"));

                string text = RunUpdater(Path.Combine(drive.Stubs, "server"));

                Assert.Contains("Found FENNOBEX device : Lumina, Firmware version : 1.2", text);
                Assert.Contains("Uploading new version of the FENNOBEX firmware : Lumina Version 1.4.", text);
                Assert.Contains("Please disconnect the USB cord from your FENNOBEX device.", text);
                Assert.Equal(File.ReadAllBytes(Path.Combine(drive.Stubs, "server", "Lumina14.bin")), ReadDrive());
                Assert.Equal(oldFirmware, File.ReadAllBytes(backup));
                Assert.Equal(secondFirmware, File.ReadAllBytes(Path.Combine(second.MountPoint, "firmware.bin")));
            }
        }

        [Fact]
        public void LeavesADeviceNewerThanAnyListedVersion()
        {
            byte[] firmware = ConnectDevice("5.0");
            Array.ForEach(Directory.GetFiles(appData, "*.bin"), File.Delete);

            string text = RunUpdater(Path.Combine(drive.Stubs, "server"));

            Assert.Contains("Your FENNOBEX device does not need an update at this time.", text);
            Assert.Equal(firmware, ReadDrive());
            Assert.Empty(Directory.GetFiles(appData, "*.bin"));
        }

        // Without the server, or with a server that lists the versions but lacks their images.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReportsAnUnavailableServer(bool versionsOnly)
        {
            byte[] firmware = ConnectDevice("1.2");
            string server = null;
            if (versionsOnly)
            {
                server = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versions-only")).FullName;
                File.Copy(Path.Combine(drive.Stubs, "server", "versions.txt"), Path.Combine(server, "versions.txt"), true);
            }

            string text = RunUpdater(server);

            Assert.Contains("FENNOBEX server is unavailable at this time.", text);
            Assert.Equal(firmware, ReadDrive());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReportsNoDeviceWithoutAKnownFirmware(bool unknownIdent)
        {
            string firmware = Path.Combine(drive.Folder, "firmware.bin");
            File.Delete(firmware);
            if (unknownIdent)
            {
                File.WriteAllBytes(firmware, new byte[0x108]);
            }

            string text = RunUpdater(null);

            Assert.Contains("No FENNOBEX devices detected.", text);
            Assert.DoesNotContain("Found FENNOBEX device", text);
        }
    }
}
