using MigratorSubToEnova.Config;
using MigratorSubToEnova.Import.Extender;
using Soneta.Business;

[assembly: Worker(typeof(MigratorCfgExtender))]
[assembly: Worker(typeof(ImportSubiektWorker))]
