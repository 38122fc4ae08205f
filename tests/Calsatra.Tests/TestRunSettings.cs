// The tests run one at a time: several share process-wide state (the driver's Helper.FirmwareVersion, the instrument
// stand-in's fixed ports) and some start child processes (pyftpdlib), which must not inherit a netCDF file that
// another test holds open before the library has marked it close-on-exec.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
