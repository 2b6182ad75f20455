/*
 * Checks that the Settings object returned by Settings.Instance round-trips through Settings.xml
 * in the current directory. Values saved by SetSettings, or by assigning SavedDevices, come back
 * through Update, and so do edits made straight to the file's "cs" attributes. The constructor
 * makes a random temporary folder the current directory, so the relative "Settings.xml" path lands
 * there. Dispose moves back to the old directory and then deletes the folder recursively.
 */
namespace CP.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Xunit;

    /// <summary>
    /// Settings.xml as the settings windows write and read it; each test runs in a temporary folder.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Captured in the field initializer, before the constructor changes the current directory.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingsTests()
        {
            Directory.CreateDirectory(this.folder);
            Environment.CurrentDirectory = this.folder;
        }

        public void Dispose()
        {
            // Leaving the folder first means the process is no longer inside the directory being
            // deleted.
            Environment.CurrentDirectory = this.oldDirectory;
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void UpdateReadsBackEveryCommonSettingThatSetSettingsWrote()
        {
            Settings s = Settings.Instance;
            s.NotifyMessage = false;
            s.AutoLoadToClipBoard = false;
            s.AutoRunProgram = false;
            s.AutoSending = false;
            s.AutoReceiving = false;
            s.AutoCaptureClipboard = false;
            s.AutoSearchingDevices = false;
            s.SavingClipboardHistoryToFile = false;
            s.PathFolderForReceivedFiles = @"C:\Received";
            s.UserName = "Petya";
            s.Localization = "ru";
            s.SizeClipboardHistory = 7;
            s.NotifyShowingTime = 4;
            // Saves the values set just above; the lines after it overwrite every field in memory
            // so that the assertions can pass only if Update reads the file.
            Settings.SetSettings();

            s.NotifyMessage = s.AutoLoadToClipBoard = s.AutoRunProgram = s.AutoSending = true;
            s.AutoReceiving = s.AutoCaptureClipboard = s.AutoSearchingDevices = s.SavingClipboardHistoryToFile = true;
            s.PathFolderForReceivedFiles = s.UserName = s.Localization = "";
            s.SizeClipboardHistory = 15;
            s.NotifyShowingTime = 15;
            s.Update();

            Assert.False(s.NotifyMessage);
            Assert.False(s.AutoLoadToClipBoard);
            Assert.False(s.AutoRunProgram);
            Assert.False(s.AutoSending);
            Assert.False(s.AutoReceiving);
            Assert.False(s.AutoCaptureClipboard);
            Assert.False(s.AutoSearchingDevices);
            Assert.False(s.SavingClipboardHistoryToFile);
            Assert.Equal(@"C:\Received", s.PathFolderForReceivedFiles);
            Assert.Equal("Petya", s.UserName);
            Assert.Equal("ru", s.Localization);
            // The unsigned and ushort literals match the types of SizeClipboardHistory and
            // NotifyShowingTime.
            Assert.Equal(7u, s.SizeClipboardHistory);
            Assert.Equal((ushort)4, s.NotifyShowingTime);
        }

        [Fact]
        public void SavedDevicesAreWrittenUnderListDeviceAndUpdateReadsThemBack()
        {
            DeviceSetting device = new DeviceSetting { Sending = true, Receiving = false, DeviceName = "PC-2" };
            // No SetSettings call follows, so the assignment itself must write the file that is
            // loaded next.
            Settings.Instance.SavedDevices = new List<DeviceSetting> { device };

            XmlDocument doc = new XmlDocument();
            doc.Load("Settings.xml");
            // Devices sit in "device" elements under "list", and their bools are written as the
            // text "True" or "False".
            XmlNodeList devices = doc.SelectNodes("//list/device");
            Assert.Equal(1, devices.Count);
            Assert.Equal("True", devices[0]["Sending"].InnerText);
            Assert.Equal("False", devices[0]["Receiving"].InnerText);
            Assert.Equal("PC-2", devices[0]["DeviceName"].InnerText);

            // Emptying the list in memory means that the single device asserted below can only
            // come from Update.
            Settings.Instance.SavedDevices.Clear();
            Settings.Instance.Update();
            DeviceSetting read = Assert.Single(Settings.Instance.SavedDevices);
            Assert.True(read.Sending);
            Assert.False(read.Receiving);
            Assert.Equal("PC-2", read.DeviceName);
        }

        [Fact]
        public void UpdateReadsValuesChangedTheWayCommonSettingsWindowSavesThem()
        {
            Settings.Instance.AutoSending = true;
            Settings.Instance.UserName = "UserName";
            Settings.Instance.SizeClipboardHistory = 15;
            Settings.SetSettings();

            // The value kinds use different attributes: "On" for flags, "String" for text and
            // "Int" for numbers, each on the element whose text is the setting name.
            ChangeAttribute("AutoSending", "On", "False");
            ChangeAttribute("UserName", "String", "Vasya");
            ChangeAttribute("SizeClipboardHistory", "Int", "3");
            Settings.Instance.Update();

            Assert.False(Settings.Instance.AutoSending);
            Assert.Equal("Vasya", Settings.Instance.UserName);
            Assert.Equal(3u, Settings.Instance.SizeClipboardHistory);
        }

        [Fact]
        public void UpdateThrowsOnANonNumberInAnIntAttribute()
        {
            Settings.SetSettings();
            ChangeAttribute("NotifyShowingTime", "Int", "five");

            // A non-numeric "Int" value makes Update throw FormatException; it does not fall back
            // to a default.
            Assert.Throws<FormatException>(() => Settings.Instance.Update());
        }

        /// <summary>
        /// Sets an attribute of the "cs" element named so and saves the file, as CommonSettingsWindow does.
        /// </summary>
        private static void ChangeAttribute(string name, string attribute, string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load("Settings.xml");
            // Every "cs" element whose text equals the name is changed. If none matches, the file
            // is saved unchanged. If the attribute is missing, the indexer returns null and the
            // assignment throws.
            foreach (XmlNode xn in doc.SelectNodes("//CommonSettings/cs"))
            {
                if (xn.InnerText == name)
                {
                    xn.Attributes[attribute].Value = value;
                }
            }

            doc.Save("Settings.xml");
        }
    }
}
