/*
 * Registers the facade, console, environment and command-handler services as singletons in the
 * shared Ioc.Default provider, guarded so that repeated calls configure it only once.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Cli
{
    public static class Container
    {
        private static bool AreServicesConfigured = false;

        public static void RegisterServices()
        {
            // Ioc.Default accepts configuration only once and throws on a second ConfigureServices
            // call, so this flag turns later calls into no-ops.
            if (!AreServicesConfigured)
            { 
                Ioc.Default.ConfigureServices(new ServiceCollection()
                .AddSingleton<IFacade, Facade>()
                .AddSingleton<IConsoleManager, ConsoleManager>()
                .AddSingleton<IEnvironmentManager, EnvironmentManager>()
                .AddSingleton<ICommandHandler, CommandHandler>()
                .BuildServiceProvider());
                AreServicesConfigured = true;
            }
        }
    }
}
