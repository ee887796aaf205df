/*
 * Tests for the updater that build a fresh temporary folder per case and check results on disk, in
 * the dialog's status text, or through static state. Some cases start real processes under mono
 * and wait on them. Others open the dialog in the test process, or call its private methods by
 * reflection. The rest check the settings XML round trip and the password cipher. They share the
 * current directory and static fields, which is why parallel runs are disabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The tests change the current directory, show forms and start processes: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NyxUpdate.Tests
{
    public class NyxUpdateTests
    {
        private static string NewFolder()
        {
                // A random name under the temp path gives every call its own empty folder, so
                // tests cannot see each other's files.
                string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(dir);
                return dir;
        }

        private static void Run(string file, string args, string dir)
        {
                ProcessStartInfo psi = new ProcessStartInfo(file, args);
                psi.UseShellExecute = false;
                psi.WorkingDirectory = dir;
                // Makes Mono ignore case and backslash differences in paths inside the started
                // process.
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";

                using (Process p = Process.Start(psi))
                {
                        // WaitForExit returns false after 60 seconds, so a hung child fails the
                        // test instead of blocking it.
                        Assert.True(p.WaitForExit(60000), file + " did not exit");
                }
        }

        [Fact]
        public void StartMakesBackupAndRunsSetup()
        {
                string nyx = NewFolder();
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // The exe and its System.*.dll neighbours are copied so the updater runs from the
                // temp folder, and everything there can be backed up.
                File.Copy(Path.Combine(bin, "NyxUpdate.exe"), Path.Combine(nyx, "NyxUpdate.exe"));
                foreach (string dll in Directory.GetFiles(bin, "System.*.dll"))
                {
                        File.Copy(dll, Path.Combine(nyx, Path.GetFileName(dll)));
                }
                Directory.CreateDirectory(Path.Combine(nyx, "sub"));
                File.WriteAllText(Path.Combine(nyx, "sub", "data.txt"), "data");
                Directory.CreateDirectory(Path.Combine(nyx, "update"));
                // A shell script stands in for the setup; it creates setup.ran in its working
                // directory, which the test expects to be the Nyx folder.
                File.WriteAllText(Path.Combine(nyx, "update", "NyxSetup.exe"), "#!/bin/sh\ntouch setup.ran\n");
                Run("chmod", "+x update/NyxSetup.exe", nyx);

                // The argument reaches UpdateMain.Main as args[0] and becomes NyxUpdFile.
                Run("mono", "NyxUpdate.exe NyxSetup", nyx);

                Assert.True(File.Exists(Path.Combine(nyx, "update", "backup", "NyxUpdate.exe")));
                // The backup must keep subfolders, not only top-level files.
                Assert.True(File.Exists(Path.Combine(nyx, "update", "backup", "sub", "data.txt")));
                // The setup runs as its own process, so its marker file is polled for at most 50 ×
                // 100 ms = 5 seconds.
                for (int i = 0; i < 50 && !File.Exists(Path.Combine(nyx, "setup.ran")); i++)
                {
                        Thread.Sleep(100);
                }
                Assert.True(File.Exists(Path.Combine(nyx, "setup.ran")));
        }

        [Fact]
        public void MissingSetupShowsError()
        {
                string nyx = NewFolder();
                File.WriteAllText(Path.Combine(nyx, "nyx.txt"), "nyx");
                // The static path is overwritten because in the test process it would otherwise
                // point at the test runner's folder.
                UpdateMain.Nyxpath = nyx;
                Directory.SetCurrentDirectory(nyx);

                using (UpdateDialog dialog = new UpdateDialog())
                {
                        // Both asserts run right after Show, so they expect the backup and the
                        // status text to exist by then.
                        dialog.Show();

                        Assert.True(File.Exists(Path.Combine(nyx, "update", "backup", "nyx.txt")));
                        Assert.Matches("Error starting Update:\n.+$", dialog.Controls["_rtbStatus"].Text);
                }
        }

        [Fact]
        public void CloseNyxEndsRunningNyx()
        {
                string nyxsql = Path.Combine(NewFolder(), "nyxsql");
                // A copy of sleep named nyxsql gives a process with that name that stays alive for
                // 60 seconds.
                File.Copy("/bin/sleep", nyxsql);
                Run("chmod", "+x " + nyxsql, ".");
                // Both methods are private instance methods, so they are reached by reflection.
                MethodInfo check = typeof(UpdateDialog).GetMethod("ChkNyxRunning", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo close = typeof(UpdateDialog).GetMethod("CloseNyx", BindingFlags.NonPublic | BindingFlags.Instance);

                using (Process nyx = Process.Start(nyxsql, "60"))
                using (UpdateDialog dialog = new UpdateDialog())
                {
                        Assert.True((bool)check.Invoke(dialog, null));

                        close.Invoke(dialog, null);
                        // Gives the killed process up to 5 seconds to exit before the second
                        // check.
                        nyx.WaitForExit(5000);

                        Assert.False((bool)check.Invoke(dialog, null));
                }
        }

        [Fact]
        public void SettingsWritesDefaultAndReadsItBack()
        {
                Directory.SetCurrentDirectory(NewFolder());
                ConnectionSettings settings = null;

                // With no NyxUpdate.xml in the fresh folder, DeSerialize is expected to succeed
                // and create the file with defaults.
                Assert.True(Settings.DeSerialize(ref settings));
                Assert.True(File.Exists("NyxUpdate.xml"));
                Assert.True(Settings.Serialize(settings));
                Assert.True(Settings.DeSerialize(ref settings));
                Assert.NotNull(settings);
        }

        [Fact]
        public void SettingsBrokenFileGivesErrMsg()
        {
                Directory.SetCurrentDirectory(NewFolder());
                // The XML is cut off, so parsing must fail.
                File.WriteAllText("NyxUpdate.xml", "<ConnectionSettings");
                // ErrMsg is static; clearing it keeps a message left by another test from passing
                // the assert.
                Settings.ErrMsg = "";
                ConnectionSettings settings = null;

                Assert.False(Settings.DeSerialize(ref settings));
                Assert.NotEqual("", Settings.ErrMsg);
        }

        [Fact]
        public void PasswordsComeBackFromCipherText()
        {
                foreach (string password in new string[] { "secret", "a password longer than one block" })
                {
                        string cipher = NyxCrypt.EncryptPasw(password);
                        string decrypted = null;

                        // The cipher text must be uppercase hex, two digits per byte.
                        Assert.Matches("^([0-9A-F]{2})+$", cipher);
                        Assert.True(NyxCrypt.DecryptPasw(cipher, ref decrypted));
                        Assert.Equal(password, decrypted);
                }
        }

        [Fact]
        public void EmptyAndNonHexDecryptToEmpty()
        {
                string decrypted = null;

                Assert.Equal("", NyxCrypt.EncryptPasw(""));
                Assert.True(NyxCrypt.DecryptPasw("", ref decrypted));
                Assert.Equal("", decrypted);

                decrypted = null;
                // Input that is not hex still returns true, with an empty result.
                Assert.True(NyxCrypt.DecryptPasw("zz", ref decrypted));
                Assert.Equal("", decrypted);
        }
    }
}
