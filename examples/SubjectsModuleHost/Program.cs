/*
 * Acts as the shell for the contractors module. It starts the registry server on the port of the
 * TaxPayerRegistryUrl setting and builds a login service, permissions and shell services. It
 * registers them in a Unity container, then resolves and initializes the module and opens a
 * database. A WPF application runs after each visible navigation item has executed its command.
 * When the application ends, the database is closed and the registry server disposed.
 */
using System;
using System.Configuration;
using System.Windows;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Database.Interfaces;
using Sage.PL.Forte.Subjects.Module;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.Subjects.Interfaces.Contractors.Permissions;
using Sage.PL.Users.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;
using Unity;

namespace SubjectsModuleHost
{
    /// <summary>
    /// The shell's part: a Unity container with the host's services, the contractors module created,
    /// initialized and post-initialized, and a database opened (the file given, or contractors.db). The
    /// registry replacement answers at the address of the TaxPayerRegistryUrl setting.
    /// </summary>
    public static class Program
    {
        private class ApplicationInfo : IApplicationInfo
        {
            public string ModuleCode => "FKF";
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // Only the port of the configured URL is used; a missing setting makes the Uri
            // constructor throw before anything starts.
            var registry = new TaxPayerRegistry.TaxPayerRegistryServer(
                new Uri(ConfigurationManager.AppSettings["TaxPayerRegistryUrl"]).Port, "registry.json");

            // User id 1 is the id that the four contractor permissions are granted to below.
            var loginService = new LoginService { CurrentUser = new User { Id = 1, Login = "admin" } };
            var permissions = new PermissionsManager(loginService);
            var operations = new ContractorOperations();
            // Grants viewing the card index, viewing and editing a contractor, and exporting; no
            // other operation gets a SetPermission call here.
            foreach (string permission in new[] { operations.ViewCardIndex, operations.ViewContractor, operations.EditContractor, operations.ExportContractors })
                permissions.SetPermission(1, permission, true);
            var shell = new ShellNavigator();
            var modules = new ModulesContainer();
            var database = new DatabaseManager();
            var cardIndexFeatures = new CardIndexFeatures();

            // Some objects are registered under two interfaces: shell as both navigators,
            // permissions as manager and repository, and cardIndexFeatures as selector and switch.
            // Each pair therefore shares one instance and its state.
            var container = new UnityContainer();
            container.RegisterInstance<IModulesContainer>(modules);
            container.RegisterInstance<IShellNavigator>(shell);
            container.RegisterInstance<IAppNavigator>(shell);
            container.RegisterInstance<ILoginService>(loginService);
            container.RegisterInstance<IPermissionsManager>(permissions);
            container.RegisterInstance<IPermissionsRepository>(permissions);
            container.RegisterInstance<ICardIndexMenuOperationsRegister>(new CardIndexMenuOperationsRegister());
            container.RegisterInstance<ICardIndexFormsNavigator>(new CardIndexFormsNavigator());
            container.RegisterInstance<ICardIndexViewSelector>(cardIndexFeatures);
            container.RegisterInstance<ICardIndexFeaturesSwitch>(cardIndexFeatures);
            container.RegisterInstance<IShowMessage>(new ShowMessage());
            container.RegisterInstance<IDatabaseManager>(database);
            container.RegisterInstance<IApplicationInfo>(new ApplicationInfo());
            container.RegisterInstance<IUserSettingsService>(new UserSettingsService());

            // Unity builds the module from the instances registered above, so every registration
            // has to come before this Resolve.
            var module = container.Resolve<SubjectsSQLModule>();
            module.Initialize();
            // PostInitializeModules follows Initialize, and the database opens after both: args[0]
            // if given, contractors.db otherwise.
            modules.PostInitializeModules();
            database.Open(args.Length > 0 ? args[0] : "contractors.db");

            var application = new Application();
            // Only items whose CheckVisible returns true run their command, each with a null
            // parameter.
            foreach (var item in shell.NavigationItems)
                if (item.CheckVisible())
                    item.Command.Execute(null);
            // Run blocks until the application shuts down, so the database is closed and the
            // registry disposed only after that.
            application.Run();
            database.Close();
            registry.Dispose();
        }
    }
}
