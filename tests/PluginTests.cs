/*
 * Tests check that the PlugInControl dialog shows the profile's board address and that only OK
 * writes a new address back to the profile file, and that Config opens a ConfigDialog.
 */
using System.IO;
using System.Windows.Forms;
using mach_plugin;
using Xunit;

public class PluginTests
{
    [Fact]
    public void PlugInControlShowsTheProfileAddressAndOkSavesTheNewOne()
    {
        string profile = Ui.Profile();
        string shown = null;
        Plugin.InitControl(profile);
        Ui.Drive(Plugin.PlugInControl, dialog =>
        {
            PlugInControlDialog control = (PlugInControlDialog)dialog;
            shown = control.Address.Text;
            control.Address.Text = "127.0.0.2";
            Ui.Find<Button>(control, "OKButton").PerformClick();
        });

        Assert.Equal("127.0.0.1", shown);
        Plugin.InitControl(profile);
        Assert.Equal("127.0.0.2", MachGlobals.Config.dev_ip_address);
    }

    [Fact]
    public void PlugInControlCancelLeavesTheProfileAsItWas()
    {
        string profile = Ui.Profile();
        string before = File.ReadAllText(profile);
        Plugin.InitControl(profile);
        Ui.Drive(Plugin.PlugInControl, dialog =>
        {
            ((PlugInControlDialog)dialog).Address.Text = "127.0.0.2";
            Ui.Find<Button>(dialog, "CancelButton").PerformClick();
        });

        // Cancel must leave the file byte-for-byte unchanged and the address in memory at its old
        // value.
        Assert.Equal(before, File.ReadAllText(profile));
        Assert.Equal("127.0.0.1", MachGlobals.Config.dev_ip_address);
    }

    [Fact]
    public void ConfigShowsTheConfigDialog()
    {
        Plugin.InitControl(Ui.Profile());
        Form shown = null;
        Ui.Drive(Plugin.Config, dialog =>
        {
            shown = dialog;
            dialog.Close();
        });

        Assert.IsType<ConfigDialog>(shown);
    }
}
