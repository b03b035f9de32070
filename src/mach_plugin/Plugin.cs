using System.Windows.Forms;

namespace mach_plugin
{
    /// <summary>
    /// The calls that the host program makes into this plugin.
    /// </summary>
    public static class Plugin
    {
        static XMLNetProfile profile;

        /// <summary>
        /// The host hands over its profile file: load the configuration once.
        /// </summary>
        public static void InitControl(string profileFileSpec)
        {
            MachGlobals.Config = new Step2MachConfig();
            profile = new XMLNetProfile(profileFileSpec, "mach_plugin", true);
            profile.Load();
            MachGlobals.Config.dev_ip_address = profile.ReadString("dev_ip_address", "192.168.0.10");
            MachGlobals.Config.debug_mode = profile.ReadBool("debug_mode", false);
        }

        /// <summary>
        /// The host's Config button for this plugin.
        /// </summary>
        public static void Config()
        {
            ConfigDialog dialog = new ConfigDialog();
            dialog.ShowDialog();
        }

        /// <summary>
        /// The host's 'PlugIn Control' menu: keeps the board address on OK.
        /// </summary>
        public static void PlugInControl()
        {
            PlugInControlDialog dialog = new PlugInControlDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                MachGlobals.Config.dev_ip_address = dialog.Address.Text;
                profile.WriteString("dev_ip_address", MachGlobals.Config.dev_ip_address);
                profile.Save();
            }
        }
    }
}
