namespace mach_plugin
{
    /********************************************
    Contains system configuration values.
    *******************************************/
    public class Step2MachConfig
    {
        /// <summary>
        /// PlugInControlDialog uses this to prefill the board address box.
        /// </summary>
        public string dev_ip_address;
        public bool debug_mode;
        public Step2MachConfig() { }
    }

    public class MachGlobals
    {
        /********************************************
        Use the Config to interact with the configuration
        variables rather than having to load, assign,
        read, save and unload each time to get a value.
        ********************************************/
        public static Step2MachConfig Config;

        /// <summary>
        /// Config starts out null, so readers must check it, as PlugInControlDialog does.
        /// </summary>
        static MachGlobals() { }
    }
}
