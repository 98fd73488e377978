/*
 * Wires the contractor ("Kontrahenci") card index and its two check lists into a modular desktop
 * shell. Initialize registers data sources, side-bar filters, command plugins, routed command
 * handlers, a shell navigation entry and singleton services in the Unity container. PostInitialize
 * then resolves the owner window and hooks the database open and close events. Form-open requests
 * reach CardIndexOpenFormExecuted through the forms navigator, which shows the new contractor
 * view, shows a bank-account picker dialog, or declines. The command handlers share one permission
 * cache, which is rebuilt for each opened database and whenever the current user's permissions
 * change; the print command depends on a menu item captured after the contractor view is created.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.Common.Application;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Controls.Views;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Module.Helpers;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Database.Interfaces;
using Sage.PL.Forte.Subjects.DAL.Repositories;
using Sage.PL.Forte.Subjects.DAL.Sources;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.Subjects.ApplicationLayer.Banking.Services;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Commands;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Services;
using Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services;
using Sage.PL.Subjects.Interfaces.Banking.Services;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;
using Sage.PL.Subjects.ViewLayer.Contractors.Views;
using Sage.PL.Users.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using SW = System.Windows;

namespace Sage.PL.Forte.Subjects.Module
{
	/// <summary>
	/// The constructor already subscribes to form-open requests, so CardIndexOpenFormExecuted may
	/// be called as soon as construction ends, before Initialize has registered the module's
	/// services.
	/// </summary>
	public class SubjectsSQLModule : IModule, IPostInitializableModule
	{
		private readonly IUnityContainer container;
		private readonly IShellNavigator shellNavigator;
		private readonly IAppNavigator appNavigator;
		private readonly ILoginService loginService;
		private readonly ICardIndexMenuOperationsRegister cardIndexMenuOperationsRegister;
		private readonly ICardIndexFormsNavigator cardIndexFormsNavigator;
		private readonly CardIndexSQLViewRefresher cardIndexSQLViewRefresher;
		private readonly IPermissionsManager permissionsManager;
		private readonly IShowMessage showMessage;
		/// <summary>
		/// Supplies the permission names passed to VerifyAccess by the command handlers.
		/// </summary>
		private readonly Sage.PL.Subjects.Interfaces.Contractors.Permissions.ContractorOperations contractorOperations;
		private readonly ICardIndexViewSelector viewSelector;
		private readonly IDatabaseManager databaseManager;
		private readonly IPermissionsRepository permissionsRepository;

		/// <summary>
		/// Owner for the bank-account dialog. It is resolved in PostInitialize and again before
		/// each dialog, and stays null without an IWin32Window registration, in which case the
		/// dialog opens with no owner.
		/// </summary>
		private System.Windows.Interop.IWin32Window win32Window;
		/// <summary>
		/// Resolved lazily by the form handler or the visibility check on first need, then reused.
		/// </summary>
		private ICardIndexFeaturesSwitch cardIndexFeaturesSwitch;
		/// <summary>
		/// Maps permission names to boxed bool answers. It is null until a database opens, replaced
		/// by a new empty instance on each open and on permission changes for the current user, and
		/// disposed and set to null on close.
		/// </summary>
		private MemoryCache permisionsCache;
		/// <summary>
		/// Print item taken from the contractor context menu by OnViewCreated on a background task;
		/// NewPrintExecuted does nothing while it is still null.
		/// </summary>
		private CardIndexMenuOperation printOperation;

		/// <summary>
		/// Form names this module answers in CardIndexOpenFormExecuted; any other name is declined
		/// at once.
		/// </summary>
		private string[] servicedViews = new string[] { "Kontrahenci", "SelectContractorBankAccount" };
		/// <summary>
		/// A single default policy is shared by every cached entry, so permission answers have no
		/// expiry and live until the whole cache is replaced or the cache evicts them itself.
		/// </summary>
		CacheItemPolicy cachePolicy = new CacheItemPolicy();

		public SubjectsSQLModule(IUnityContainer container,
			IModulesContainer modulesContainer,
			IShellNavigator shellNavigator,
			IAppNavigator appNavigator,
			ILoginService loginService,
			ICardIndexMenuOperationsRegister cardIndexMenuOperationsRegister,
			ICardIndexFormsNavigator cardIndexFormsNavigator,
			CardIndexSQLViewRefresher cardIndexSQLViewRefresher,
			IPermissionsManager permissionsManager,
			IShowMessage showMessage,
			ICardIndexViewSelector viewSelector,
			IDatabaseManager databaseManager,
			IPermissionsRepository permissionsRepository
			)
		{
			this.container = container;
			this.shellNavigator = shellNavigator;
			this.appNavigator = appNavigator;
			this.loginService = loginService;
			this.cardIndexMenuOperationsRegister = cardIndexMenuOperationsRegister;
			this.cardIndexFormsNavigator = cardIndexFormsNavigator;
			this.cardIndexSQLViewRefresher = cardIndexSQLViewRefresher;
			this.permissionsManager = permissionsManager;
			this.showMessage = showMessage;
			this.viewSelector = viewSelector;
			this.databaseManager = databaseManager;
			this.permissionsRepository = permissionsRepository;
			modulesContainer.Register(this);

			// The handler's result tells the navigator whether this module opened the form; 90 is
			// the priority it is registered with.
			cardIndexFormsNavigator.RegisterHandler(CardIndexOpenFormExecuted, 90);

			contractorOperations = new Sage.PL.Subjects.Interfaces.Contractors.Permissions.ContractorOperations();
		}

		public void Initialize()
		{
			ConfigureContainer();

			RegisterMenuOperations();
			AddNavigationCommands();
			RegisterRoutedUICommands();
			RegisterRoutedUICommandsHandlers();

			cardIndexSQLViewRefresher.Init(
				"ContractorsCardIndex", new System.Guid("0D41BB24-3E3A-4E59-A5BC-E1824669653B"), 0);

			// Each service below uses ContainerControlledLifetimeManager, so the container creates
			// one instance on first resolve and returns that same instance to every later caller.
			container.RegisterTypeWithOurPolicy<IBankAccountsService, BankAccountsService>(new ContainerControlledLifetimeManager());

			container.RegisterTypeWithOurPolicy<IContractorsRepository, ContractorsRepository>(new ContainerControlledLifetimeManager());

			container.RegisterTypeWithOurPolicy<ITaxPayerRegistryService, TaxPayerRegistryService>(new ContainerControlledLifetimeManager());

			container.RegisterTypeWithOurPolicy<IContractorsSynchronizationService, ContractorsSynchronizationService>(new ContainerControlledLifetimeManager());

			//Serwisy do PostCheck Registry
			container.RegisterTypeWithOurPolicy<IContractorsBankAccountWhiteListChecksRepository, ContractorsBankAccountWhiteListChecksRepository>(new ContainerControlledLifetimeManager());
			container.RegisterTypeWithOurPolicy<IContractorsVatPayerStatusChecksRepository, ContractorsVatPayerStatusChecksRepository>(new ContainerControlledLifetimeManager());
			//Serwis do komunikacji z view
			container.RegisterTypeWithOurPolicy<Symfonia.Common.Subjects.Interfaces.ISynchronizationInTaxPayerRegistryServiceCMN, 
				Providers.SynchronizationInTaxPayerRegistryServiceCMN>(new ContainerControlledLifetimeManager());
			// The UI service and the separate CMN provider under the common interface are two
			// registrations, each its own singleton.
			container.RegisterTypeWithOurPolicy<IContractorChecksUIService, Services.ContractorChecksUIService>(new ContainerControlledLifetimeManager());
			container.RegisterTypeWithOurPolicy<Symfonia.Common.Subjects.Interfaces.IContractorChecksUIServiceCMN,
				Providers.ContractorChecksUIServiceCMN>(new ContainerControlledLifetimeManager());
		}

		public void PostInitialize()
		{
			// The owner window is optional; without a registration win32Window stays null.
			if (container.IsRegistered<System.Windows.Interop.IWin32Window>())
				win32Window = container.Resolve<System.Windows.Interop.IWin32Window>();
			// Until DatabaseOpened has run, the cache is null, so VerifyAccess answers false for a
			// logged-on user because the null access is caught.
			databaseManager.DatabaseOpened += DatabaseManager_DatabaseOpened;
			databaseManager.DatabaseClosed += DatabaseManager_DatabaseClosed;
		}

		/// <summary>
		/// Each opened database gets a fresh, empty permissions cache, so answers from an earlier
		/// database or user are never reused. The module's tables are created when missing.
		/// </summary>
		private void DatabaseManager_DatabaseOpened(object sender, DatabaseEventArgs e)
		{
			DAL.SubjectsSchema.Apply(databaseManager.Connection);
			permisionsCache?.Dispose();
			permisionsCache = new MemoryCache(nameof(SubjectsSQLModule) + ".PermisionsCache");
			// Subscribed on each open and removed on close, so a matched open/close pair leaves no
			// subscription behind.
			permissionsRepository.PermissionsChanged += PermissionsRepository_PermissionsChanged;
		}

		private void PermissionsRepository_PermissionsChanged(object sender, Users.Interfaces.Repositories.PermissionsChangedEventArgs e)
		{
			// Only a change that includes the current user's id discards the cache. For example,
			// changed keys {3, 7} with current user 5 keep all cached answers.
			if (e.UsersChangedPermissionsDictionary.ContainsKey(loginService.CurrentUser.Id))
			{
				// The old cache is disposed and a fresh empty one takes its place, so the next
				// VerifyAccess for each permission asks the permissions manager again.
				permisionsCache?.Dispose();
				permisionsCache = new MemoryCache(nameof(SubjectsSQLModule) + ".PermisionsCache");
			}
		}

		private void DatabaseManager_DatabaseClosed(object sender, DatabaseEventArgs e)
		{
			// After close, VerifyAccess answers false for logged-on users until the next database
			// opens.
			permisionsCache?.Dispose();
			permisionsCache = null;
			permissionsRepository.PermissionsChanged -= PermissionsRepository_PermissionsChanged;
		}

		/// <summary>
		/// Unknown names are declined. The bank-account picker is always handled here.
		/// "Kontrahenci" is declined when NativeCardIndex is preferred or when Auto resolves to
		/// CardIndex, and is otherwise opened only if new forms are available. Example:
		/// "Kontrahenci" with Auto, a selector answer other than CardIndex and the feature on shows
		/// the view and returns true. Bool results convert to CardIndexViewOpenResult.
		/// </summary>
		private CardIndexViewOpenResult CardIndexOpenFormExecuted(OpenEditFormArgs args)
		{
			if (!servicedViews.Contains(args.FormName))
				return false;

			if (cardIndexFeaturesSwitch == null)
				cardIndexFeaturesSwitch = container.Resolve<ICardIndexFeaturesSwitch>();

			switch (args.FormName)
			{
				case "SelectContractorBankAccount":
					// Handled before the visibility checks, so PreferredVisibility never affects
					// the bank-account picker.
					return ShowSelectContractorBankAccountView(args.ItemId, args.FormState);
			}

			switch (args.PreferredVisibility)
			{
				case PreferredViewVisibility.Auto:
					if (viewSelector.GetViewVisibility(args.FormName) == CardIndexViewVisibility.CardIndex)
						return false;
					break;
				case PreferredViewVisibility.NativeCardIndex:
					return false;
			}

			switch (args.FormName)
			{
				case "Kontrahenci":
					if (cardIndexFeaturesSwitch.NewFormsCardIndexAvailable)
					{
						// The view task is not awaited; true is returned as soon as showing has
						// started.
						ShowContractorCardIndexViewAsync();
						return true;
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Shows the WinForms account picker modally for contractorId; it is editable unless
		/// formState is Browse. Only an OK result with an IAccount selection yields a result
		/// carrying a BankAccount DTO under the key "BankAccount". A cancel, any other dialog
		/// result or any other selection type gives false.
		/// </summary>
		private CardIndexViewOpenResult ShowSelectContractorBankAccountView(int contractorId, FormState formState)
		{
			var accountsLinkForm = new AccountsLinkForm(new CIdentifier(contractorId, Guid.Empty),
				null, true, (formState != FormState.Browse));

			// The owner is resolved again on each call, so a window registered after
			// PostInitialize is still used.
			if (container.IsRegistered<System.Windows.Interop.IWin32Window>())
				win32Window = container.Resolve<System.Windows.Interop.IWin32Window>();

			DialogResult dialogResult;
			if (win32Window != null)
				dialogResult = accountsLinkForm.ShowDialog(new Helpers.Win32WindowForms(win32Window.Handle));
			else
				dialogResult = accountsLinkForm.ShowDialog();
			// SelectedAccount is read before Dispose so the selection is taken while the form
			// still exists.
			object pickedAccount = accountsLinkForm.SelectedAccount;
			accountsLinkForm.Dispose();

			if (dialogResult == DialogResult.OK)
			{
				var result = new CardIndexViewOpenResult(true);
				if (pickedAccount is Symfonia.Common.Subjects.BankingInfos.IAccount selectedAccount)
				{
					var selectedAccountDto = new Sage.PL.Subjects.Interfaces.Contractors.DTO.BankAccount();

					// The account identifier's integer and Guid parts go into Id and Guid
					// separately.
					selectedAccountDto.Id = selectedAccount.Id.IntId;
					selectedAccountDto.Guid = selectedAccount.Id.GuidId;
					selectedAccountDto.AccountNo = selectedAccount.AccountNo;
					selectedAccountDto.IsElectronic = selectedAccount.Electronic;
					selectedAccountDto.IsActive = selectedAccount.Active;
					selectedAccountDto.IsVatAccount = selectedAccount.VatAccount;
					selectedAccountDto.WhiteList = selectedAccount.WhiteList;
					selectedAccountDto.WhiteListDate = selectedAccount.WhiteListDate;

					result.Add("BankAccount", selectedAccountDto);
					return result;
				}
			}

			return false;
		}

		private void RegisterMenuOperations()
		{
			// Menu items are supplied on demand: the register raises MenuOperationsNeeded for a
			// card index, and this handler adds to that event's list.
			cardIndexMenuOperationsRegister.MenuOperationsNeeded += CardIndexMenuOperationsRegister_MenuOperationsNeeded;
		}

		private void CardIndexMenuOperationsRegister_MenuOperationsNeeded(object sender, MenuOperationsNeededEventArgs e)
		{
			if (e.CardIndexName == "Kontrahenci")
			{
				e.MenuOperations.Add(
					new CardIndexMenuOperation("Eksport~/!E_ksport do excela",
						new KeyGesture(Key.K, ModifierKeys.Alt),
						new DelegateCommand<CardIndexOperationCommandParam>(ExportGridDataToExcelExecuted, CanExecuteExportGridDataToExcel),
						1, "Eksport/Eksport do _excela", 1));
			}
		}

		/// <summary>
		/// Always enabled. Rights are checked on execution, so a user without rights still sees the
		/// item and gets a warning.
		/// </summary>
		private bool CanExecuteExportGridDataToExcel(object par)
		{
			return true;
		}

		private void ExportGridDataToExcelExecuted(CardIndexOperationCommandParam par)
		{
			// Rights are checked before the grid is touched; a denial shows a warning naming the
			// current login.
			if (!VerifyAccess(contractorOperations.ExportContractors))
			{
				showMessage.ShowWarning($"Użytkownik {loginService.CurrentUser.Login} nie ma prawa do przeprowadzania operacji importu lub eksportu danych.", null);
				return;
			}

			// The command parameter may not expose IExport, and then nothing is exported.
			IExport export = par.GetInterface<IExport>();
			if (export != null && VerifyAccess(contractorOperations.ExportContractors))
				export.ExportGridDataToExcel();
		}

		private void ConfigureContainer()
		{
			// Each check DTO gets a queryable source and a filter side bar; the contractors side
			// bar is registered as a named card index plugin instead.
			container.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<WhiteListChecksCardIndexDTO>, WhiteListChecksCardIndexQueryableSource>();
			container.RegisterFiltersSideBar<WhiteListChecksCardIndexDTO>();

			container.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<VatPayerChecksCardIndexDTO>, VatPayerChecksCardIndexQueryableSource>();
			container.RegisterFiltersSideBar<VatPayerChecksCardIndexDTO>();

			container.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<ContractorsCardIndexDTO>, ContractorsCardIndexQueryableSource>();
			// One navigator instance serves the contractors view for the container's lifetime.
			container.RegisterTypeWithOurPolicy<ICardIndexNavigator<ContractorsCardIndexView>, CardIndexNavigator<ContractorsCardIndexView>>(new ContainerControlledLifetimeManager());
			// The name is the type's nameof, "SideBarFiltersViewModel", so this is a named
			// registration that sits beside any other plugin registrations for the DTO.
			container.RegisterType<ICardIndexPlugin<ContractorsCardIndexDTO>, Sage.PL.Common.Application.ViewModels.SideBars.SideBarFiltersViewModel<ContractorsCardIndexDTO>>(nameof(Sage.PL.Common.Application.ViewModels.SideBars.SideBarFiltersViewModel<ContractorsCardIndexDTO>));
		}

		/// <summary>
		/// Answers from the cache, or asks permissionsManager.SafeVerifyAccess and stores the
		/// answer. It returns false when no user is logged on (and caches nothing then) or when any
		/// exception occurs. Example: the first call for a granted permission asks the manager and
		/// caches true; a second call returns the cached true without asking.
		/// </summary>
		private bool VerifyAccess(string permission)
		{
			try
			{
				if (loginService.IsUserLoggedOn())
				{
					object cachedValue = permisionsCache.Get(permission);
					// Get returns null only for a missing key; a stored false is a non-null boxed
					// value, so denials are cached too.
					if (cachedValue != null)
						return (bool)cachedValue;

					bool canAccess = permissionsManager.SafeVerifyAccess(permission);
					// Add leaves an existing entry as it is, so two concurrent first lookups of
					// one permission keep the first stored answer.
					permisionsCache.Add(permission, canAccess, cachePolicy);

					return canAccess;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Visibility callback for the navigation item. It returns true only when the user may view
		/// the card index and the chosen visibility for "Kontrahenci" is not CardIndex. When new
		/// forms are unavailable, visibility is forced to CardIndex and the item stays hidden.
		/// </summary>
		private bool CheckCanViewContractorsCardIndex()
		{
			CardIndexViewVisibility viewVisibility = CardIndexViewVisibility.CardIndex;
			if (cardIndexFeaturesSwitch == null)
				cardIndexFeaturesSwitch = container.Resolve<ICardIndexFeaturesSwitch>();
			if (cardIndexFeaturesSwitch.NewFormsCardIndexAvailable)
				viewVisibility = viewSelector.GetViewVisibility("Kontrahenci");
			else
				viewVisibility = CardIndexViewVisibility.CardIndex;
			if (VerifyAccess(contractorOperations.ViewCardIndex))
				if (viewVisibility != CardIndexViewVisibility.CardIndex)
					return true;
			return false;
		}

		private void AddNavigationCommands()
		{
			// checkVisible is passed as a callback, so the shell can re-evaluate permissions and
			// the feature switch each time it asks.
			shellNavigator.AddNavigationItem(
				itemName: "ContractorsNavigationElement",
				category: "Kartoteki",
				caption: "Kontrahenci",
				navigationCommand: new DelegateCommand(() =>
				{
					// Uses the same view parameters as ShowContractorCardIndexViewAsync; keep both
					// in step when changing either.
					appNavigator.ShowViewAsync<ContractorsCardIndexView>(
						viewFactory: () =>
						{
							return CreateView<ContractorsCardIndexView>();
						},
						viewParams: new OpenViewParams()
						{
							ViewType = typeof(ContractorsCardIndexView).ToString(),
							OpenFullScreen = true,
							Title = "Kontrahenci",
							ShowProgressControl = true,
							ProgressDelay = 0
						});
				}), checkVisible: () => CheckCanViewContractorsCardIndex(), priority: 9);
		}

		private Task<ContractorsCardIndexView> ShowContractorCardIndexViewAsync()
		{
			return appNavigator.ShowViewAsync<ContractorsCardIndexView>(
						viewFactory: () =>
						{
							return CreateView<ContractorsCardIndexView>();
						},
						viewParams: new OpenViewParams()
						{
							ViewType = typeof(ContractorsCardIndexView).ToString(),
							OpenFullScreen = true,
							Title = "Kontrahenci",
							ShowProgressControl = true,
							ProgressDelay = 0
						});
		}

		/// <summary>
		/// Resolves the view and returns it at once. OnViewCreated runs on a thread-pool task, so
		/// printOperation may still be null when the view first appears.
		/// </summary>
		private T CreateView<T>()
			where T : System.Windows.Controls.Control
		{
			T view = container.Resolve<T>();

			Task.Run(() => OnViewCreated(view));
			return view;
		}

		private void OnViewCreated(System.Windows.Controls.Control view)
		{
			if (view is ContractorsCardIndexView)
			{
				// The context menu is built only to pick out the item registered under
				// "Toolbar~/!Print" for "Kontrahenci".
				var contextMenu = new CardIndexContextMenu(cardIndexMenuOperationsRegister, "Kontrahenci", "ContextMenu");
				printOperation = contextMenu.GetSpecificMenuItem("Kontrahenci", "Toolbar~/!Print");
			}
		}

		private void RegisterRoutedUICommands()
		{
			// Each call binds a caption, an icon key and a routed command to the contractors grid;
			// the two lambdas are fixed flags handed to the plugin. "Przeglądaj" also answers a
			// double click and Enter.
			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Przeglądaj", "",
				ContractorsUICommands.ViewContractor, () => false, () => false,
				new MouseGesture(MouseAction.LeftDoubleClick), new KeyGesture(Key.Return));
			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"_Edytuj", "",
				ContractorsUICommands.EditContractor, () => false, () => true);
			container.RegisterCommandPluginSeparator<ContractorsCardIndexDTO>(
				"Separator1", "-", "",
				ContractorsUICommands.Separator, () => false, () => true);

			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Z_aznacz wszystkie", "",
				ContractorsUICommands.SelectAllContractors, () => false, () => true,
				new KeyGesture(Key.A, ModifierKeys.Control));
			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Odwróć selekcję", "",
				ContractorsUICommands.ReverseSelection, () => false, () => true,
				new KeyGesture(Key.I, ModifierKeys.Control));
			container.RegisterCommandPluginSeparator<ContractorsCardIndexDTO>(
				"Separator2", "-", "",
				ContractorsUICommands.Separator, () => false, () => true);

			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"_Nowy kontrahent", "",
				ContractorsUICommands.NewContractor, () => false, () => true,
				new KeyGesture(Key.N, ModifierKeys.Control));

			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Kopiuj do s_chowka", "",
				ContractorsUICommands.CopyContractorToClipboard, () => false, () => true,
				new KeyGesture(Key.C, ModifierKeys.Control));

			// Registers NewContractor a second time, with the flag pair opposite to "_Nowy
			// kontrahent".
			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"_Nowy", "AddIcon2",
				ContractorsUICommands.NewContractor, () => true, () => false,
				new KeyGesture(Key.N, ModifierKeys.Control));

			// The last argument of each call matches the top segment of menu paths such as
			// "Eksport/Eksport do _excela", added in MenuOperationsNeeded.
			container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>(
				"_Operacje", "OperationsIcon", "Kontrahenci", "Operacje");
			container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>(
				"_Zestawienia", "StatementsIcon", "Kontrahenci", "Zestawienia");
			container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>(
				"Wyk_resy", "SpreadsheetIcon", "Kontrahenci", "Wykresy");
			container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>(
				"Ekspor_t", "ExportIcon", "Kontrahenci", "Eksport");

			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Wydruki", "PrintIcon",
				ContractorsUICommands.PrintProduct, () => true, () => false,
				new KeyGesture(Key.P, ModifierKeys.Control));

			// Refresh uses the grid control's own command; no handler for it is registered in this
			// module.
			container.RegisterCommandPlugin<ContractorsCardIndexDTO>(
				"Odśwież", "RefreshIcon",
				CardIndexGridControlCommands.Refresh);

			#region Plugins to CI WhiteListChecks

			//WhiteListChecksCardIndexDTO
			container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>(
				"Wydruki", "PrintIcon",
				WhiteListChecksUICommands.Print, () => true, () => false,
				new KeyGesture(Key.P, ModifierKeys.Control));
			// Print and export for both check lists go to the shared handlers attached in
			// RegisterRoutedUICommandsHandlers.
			container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>(
				"Export do Excela", "ExportIcon",
				WhiteListChecksUICommands.ExportToExcel, () => true, () => false,
				new KeyGesture(Key.P, ModifierKeys.Control));
			container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>(
				"Odśwież", "RefreshIcon",
				CardIndexGridControlCommands.Refresh);
			#endregion

			#region Plugins to CI VatPayerChecks

			//VatPayerChecksCardIndexDTO
			container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>(
				"Wydruki", "PrintIcon",
				VatPayerChecksUICommands.Print, () => true, () => false,
				new KeyGesture(Key.P, ModifierKeys.Control));
			container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>(
				"Export do Excela", "ExportIcon",
				VatPayerChecksUICommands.ExportToExcel, () => true, () => false,
				new KeyGesture(Key.P, ModifierKeys.Control));
			container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>(
				"Odśwież", "RefreshIcon",
				CardIndexGridControlCommands.Refresh);

			#endregion
		}

		/// <summary>
		/// Handlers are attached through the shell navigator. The check-list print and export
		/// commands of both DTOs share two handlers, which act on the sending CardIndexControl.
		/// </summary>
		private void RegisterRoutedUICommandsHandlers()
		{
			shellNavigator.RegisterCommand(
				ContractorsUICommands.NewContractor,
				NewContractorExecuted, CanExecuteNewContractor);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.ViewContractor,
				ViewContractorExecuted, CanExecuteViewContractor);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.EditContractor,
				EditContractorExecuted, CanExecuteEditContractor);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.CopyContractorToClipboard,
				CopyContractorToClipboardExecuted, CanExecuteCopyContractorToClipboard);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.PrintProduct,
				NewPrintExecuted, CanExecuteNewPrint);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.SelectAllContractors,
				SelectAllContractorsExecuted, CanExecuteSelectAllContractors);
			shellNavigator.RegisterCommand(
				ContractorsUICommands.ReverseSelection,
				ReverseSelectionExecuted, CanExecuteReverseSelection);
			shellNavigator.RegisterCommand(
				WhiteListChecksUICommands.Print,
				CardIndexPrintExecuted, CanExecuteCardIndexPrint);
			shellNavigator.RegisterCommand(
				WhiteListChecksUICommands.ExportToExcel,
				CardIndexExportToExcelExecuted, CanExecuteCardIndexExportToExcel);

			shellNavigator.RegisterCommand(
				VatPayerChecksUICommands.Print,
				CardIndexPrintExecuted, CanExecuteCardIndexPrint);
			shellNavigator.RegisterCommand(
				VatPayerChecksUICommands.ExportToExcel,
				CardIndexExportToExcelExecuted, CanExecuteCardIndexExportToExcel);
		}

		private void CanExecuteCardIndexExportToExcel(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CardIndexExportToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// This is a direct cast: a non-null sender of another type throws
			// InvalidCastException, and only a null sender is skipped.
			var cicontrol = (CardIndexControl)sender;
			cicontrol?.ExportGridDataToExcel();
		}

		private void CanExecuteCardIndexPrint(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CardIndexPrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var cicontrol = (CardIndexControl)sender;
			// Printing these lists exports the grid to PDF.
			cicontrol?.ExportGridDataToPdf(false);
		}

		private void CanExecuteViewContractor(object sender, CanExecuteRoutedEventArgs e)
		{
			// A parameter of another type leaves CanExecute at its default false. A null
			// CurrentItemId compares as not greater than zero, so no current item also disables
			// the command.
			if (e.Parameter is CardIndexCommandParam)
			{
				CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
				e.CanExecute = par.CurrentItemId > 0;
			}
		}

		/// <summary>
		/// Builds the request for form "Kontrahent". The caller's named parameters are copied
		/// first, then DataName "Contractor" and TableName "KH" are appended. The request goes
		/// through the same navigator this module listens to, but "Kontrahent" is not in
		/// servicedViews, so this module's own handler declines it.
		/// </summary>
		private void OpenContractorForm(FormState formState, IEnumerable<object> openArgs, Dictionary<string, object> namedParams = null)
		{
			OpenEditFormArgs args = new OpenEditFormArgs("Kontrahent", formState, openArgs);
			if (namedParams != null)
				foreach (string key in namedParams.Keys)
					args.NamedParams.Add(key, namedParams[key]);
			args.NamedParams.Add("DataName", "Contractor");
			args.NamedParams.Add("TableName", "KH");

			cardIndexFormsNavigator.OpenForm(args);
		}

		private void ViewContractorExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// CanExecuteViewContractor does not check rights, so they are checked here, and a
			// denied user gets a warning.
			if (!VerifyAccess(contractorOperations.ViewContractor))
			{
				showMessage.ShowWarning($"Użytkownik '{loginService.CurrentUser.Login}' nie ma prawa przeglądania danych kontrahenta.", null);
				return;
			}

			if (e.Parameter is CardIndexCommandParam)
			{
				CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
				OpenContractorForm(FormState.Browse, par.Sources);
			}
		}

		private void CanExecuteSelectAllContractors(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void SelectAllContractorsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Because of the as-cast, a sender that is not a CardIndexControl makes these handlers
			// do nothing.
			CardIndexControl cicontrol = sender as CardIndexControl;
			cicontrol?.SelectAll();
		}

		private void CanExecuteReverseSelection(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void ReverseSelectionExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CardIndexControl cicontrol = sender as CardIndexControl;
			cicontrol?.ReverseSelection();
		}

		private void CanExecuteCopyContractorToClipboard(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CopyContractorToClipboardExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CardIndexControl cicontrol = sender as CardIndexControl;
			cicontrol?.CopyToClipboard();
		}

		private void CanOpenGalleryWindow(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Parameter is CardIndexCommandParam)
			{
				CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
				e.CanExecute = par.CurrentItemId > 0;
			}
		}

		private void OpenGalleryWindow(object sender, ExecutedRoutedEventArgs e)
		{
			Debug.Assert(e.Parameter is CardIndexCommandParam);

			int selectedId = 0;
			if (e.Parameter is CardIndexCommandParam)
			{
				var par = e.Parameter as CardIndexCommandParam;
				selectedId = par.CurrentItemId ?? 0;
				SW.Window parent = par.Parent as SW.Window;
			}
		}

		private void CanExecuteEditContractor(object sender, CanExecuteRoutedEventArgs e)
		{
			// Without edit rights the command is disabled whatever row is current.
			if (!VerifyAccess(contractorOperations.EditContractor))
			{
				e.CanExecute = false;
				return;
			}

			if (e.Parameter is CardIndexCommandParam)
			{
				CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
				e.CanExecute = par.CurrentItemId > 0;
			}
		}

		private void EditContractorExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is CardIndexCommandParam)
			{
				// Rights are checked again at execution; a denial here is silent, unlike viewing.
				if (VerifyAccess(contractorOperations.EditContractor))
				{
					CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
					OpenContractorForm(FormState.Edit, par.Sources);
				}
			}
		}

		private void CanExecuteNewContractor(object sender, CanExecuteRoutedEventArgs e)
		{
			// Adding requires the edit permission. The tooltip is set only when the original
			// source's exact type is CommandButton; the GetType comparison does not match
			// subclasses.
			bool res = VerifyAccess(contractorOperations.EditContractor);
			if (!res && e.OriginalSource.GetType() == typeof(CommandButton))
				((CommandButton)e.OriginalSource).ToolTip = "Użytkownik nie ma prawa modyfikacji danych oraz dodawania nowego kontrahenta";

			e.CanExecute = res;
		}

		private void NewContractorExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!VerifyAccess(contractorOperations.EditContractor))
				return;

			var namedParams = new Dictionary<string, object>();

			CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;

			if (par != null)
			{
				// Kind and catalog ids are forwarded as KindId and CatalogId only when present. A
				// null parameter skips both and passes null sources to the form.
				var groupId = CardIndexPluginsDataHelper.GetSelectedKindId(par, false);
				var catalogId = CardIndexPluginsDataHelper.GetSelectedCatalogId(par, false);

				if (groupId != null)
					namedParams.Add("KindId", groupId);
				if (catalogId != null)
					namedParams.Add("CatalogId", catalogId);
			}

			OpenContractorForm(FormState.New, par?.Sources, namedParams);
		}

		private void CanExecuteNewPrint(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only while the current item id is above zero.
			if (e.Parameter is CardIndexCommandParam)
			{
				CardIndexCommandParam par = e.Parameter as CardIndexCommandParam;
				e.CanExecute = par.CurrentItemId > 0;
			}
		}

		private void NewPrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Hands the grid's current sources to the captured print item and runs its command.
			// Nothing happens if the item has not been captured yet, has no command parameter, or
			// the parameter is not a CardIndexCommandParam.
			CardIndexCommandParam cpar = e.Parameter as CardIndexCommandParam;
			if (printOperation != null && printOperation.CommandParameter != null && cpar != null)
			{
				printOperation.CommandParameter.SetSources(cpar.Sources);
				printOperation.Command.Execute(printOperation.CommandParameter);
			}
		}
	}
}
