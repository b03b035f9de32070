// Stand-in for the CNC machine-control host program that loads this plug-in.
// It does the host's part and no more: hands the plug-in its profile file,
// then calls the plug-in's Config button (config) or 'PlugIn Control' menu (control).
// Usage: Host.exe PROFILE config|control
using System;
using mach_plugin;

static class Host
{
    [STAThread]
    static void Main(string[] args)
    {
        Plugin.InitControl(args[0]);
        if (args[1] == "config")
            Plugin.Config();
        else if (args[1] == "control")
            Plugin.PlugInControl();
    }
}
