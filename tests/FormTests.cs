/*
 * Checks that the main window loads its paths from MHconfig.dta in the working folder, and that
 * its clean-table button clears the table path and rewrites that file. The test makes a fresh
 * temporary folder the current one, writes a five-line config and builds the form. It then asserts
 * the three loaded paths, clicks the private button through reflection and compares every line of
 * the rewritten file. The old folder is restored and the temporary one deleted even when an
 * assertion fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The form test changes the process's working folder, which a terminal started meanwhile would inherit.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HHRMobile_000.Tests
{
    // The main window's settings job; runs under Xvfb as the README's test command does.
    public class FormTests
    {
        [Fact]
        public void RestoresSettingsAndCleanTableRewritesThem()
        {
            string dir = Path.Combine(Path.GetTempPath(), "hhr-form-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                File.WriteAllLines("MHconfig.dta", new[] { "App = /data/app.bin", "Table = /data/tab.txt", "Log = /data/log.txt", "Com = /dev/ttyS7", "BR = 9600" });
                using (var form = new FormMy())
                {
                    Assert.Equal("/data/app.bin", form.stApp);
                    Assert.Equal("/data/tab.txt", form.stTable);
                    Assert.Equal("/data/log.txt", form.stLog);

                    // PerformClick raises Click only on a visible, enabled button, so the form is
                    // shown first.
                    form.Show();
                    var clean = (Button)typeof(FormMy).GetField("buttonCleanTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    clean.PerformClick();

                    Assert.True(string.IsNullOrEmpty(form.stTable));
                    Assert.Equal(new[] { "App = /data/app.bin", "Table = ", "Log = /data/log.txt", "Com = /dev/ttyS7", "BR = 9600" }, File.ReadAllLines("MHconfig.dta"));
                }
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }
    }
}
