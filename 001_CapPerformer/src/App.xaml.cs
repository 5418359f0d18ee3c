/*
 * Runs the WPF application's startup and exit. On startup it first hooks a global
 * unhandled-exception logger. A /postinstall argument relaunches the executable and shuts this
 * instance down. Otherwise it migrates settings once after an update, registers dialog
 * view/view-model pairs and binds that dialog service into the shared kernel, creates a temp
 * directory and shows the container window. On exit it saves the settings.
 */
using System;
using System.IO;
using CapPerformer.DialogsInfrastructure;
using CapPerformer.Other;
using CapPerformer.ViewModels.NewCatalog;
using CapPerformer.ViewModels.ZoomedScan;
using Ninject;
using CapPerformer.Properties;
using System.Diagnostics;
using System.Windows;

namespace CapPerformer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Persists settings changed during the session.
            Settings.Default.Save();
        }

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // Subscribed before anything else so that failures in the rest of startup are logged
            // too.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            // When launched with /postinstall, start a fresh copy of the executable without
            // arguments and shut this one down; nothing below runs in that case.
            for (int i = 0; i != e.Args.Length; ++i)
            {
                if (e.Args[i] == "/postinstall")
                {
                    Process.Start(ResourceAssembly.Location);
                    Current.Shutdown();
                    return;
                }
            }

            // Upgrade pulls in values from the previously installed version's settings. Clearing
            // and saving the flag makes this happen only once per update.
            if (Settings.Default.upgrade_settings_after_update)
            {
                Settings.Default.Upgrade();
                Settings.Default.upgrade_settings_after_update = false;
                Settings.Default.Save();
            }

            IDialogService dialogService = new DialogService(MainWindow);
            dialogService.Register<NewCatalogViewModel, NewCatalogView>();
            dialogService.Register<ZoomedScanViewModel, ZoomedScanView>();
            // Bound as a constant on the static kernel, so anything resolved from it after this
            // point shares this one dialog service.
            ViewModelLocator.Kernel.Bind<IDialogService>()
                .ToConstant(dialogService);

            Directory.CreateDirectory(Configuration.CapPerformerInfoTempDir);
            new ContainerView().Show();
        }

        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception) args.ExceptionObject;
            // Logged under the AppDomain type as the source.
            var logger = new Logger(typeof(AppDomain));
            logger.Fatal("UNHANDLED GLOBAL EXCEPTION", e);
        }
    }
}
