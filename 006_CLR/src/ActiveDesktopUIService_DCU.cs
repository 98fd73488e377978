/*
 * Shows and hides a native active-desktop window from managed code, and remembers the user's
 * choice for each user, module and class in the common user settings store. Show and Hide go
 * through ShowImpl and HideImpl, which use the native control only through _activeDesktopControl
 * and store the flag only on explicit user actions. At startup, ShowActiveDesktopIfAccessible
 * queues a background dispatcher call that reads the config switch and the stored flag. If both
 * allow it, that call creates and shows the control without rewriting the flag.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Threading;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.Interfaces.ActiveDesktop.Consts;
using Sage.PL.Common.Business.Interfaces.ActiveDesktop.Services;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

partial class ActiveDesktopUIService : IActiveDesktopUIService
{
    private IServiceFactory _serviceFactory;
    /// <summary>
    /// Null until CreateControl builds the native control; each member that dereferences it checks
    /// for null first.
    /// </summary>
    private unsafe CWPFActiveDesktop* _activeDesktopControl;
    /// <summary>
    /// Set only by ReadShowActiveDesktopAccessible, so IsActiveDesktopAccessible reports false
    /// until that method has run.
    /// </summary>
    private bool _isActiveDesktopAccessible;

    public unsafe ActiveDesktopUIService(IServiceFactory serviceFactory)
    {
        _serviceFactory = serviceFactory;
        _activeDesktopControl = null;
        _isActiveDesktopAccessible = false;
    }

    private void WriteShowActiveDesktopAccessible(bool show)
    {
        CommonUserSetting commonUserSetting = null;
        ICommonUserSettingsRepository commonUserSettingsRepository = null;
        IApplicationInfo applicationInfo = null;
        IIdentifier aUserIdentifier = null;

        FLoginService.GetCurrentUserIdWithoutLogon(out aUserIdentifier);
        applicationInfo = _serviceFactory.Resolve(typeof(IApplicationInfo)) as IApplicationInfo;
        commonUserSettingsRepository = _serviceFactory.Resolve(typeof(ICommonUserSettingsRepository)) as ICommonUserSettingsRepository;
        commonUserSetting = new CommonUserSetting();
        commonUserSetting.App = applicationInfo.ModuleCode;
        commonUserSetting.UserId = aUserIdentifier.IntId;
        // Read and write use the same key (module code, user id, runtime type full name and
        // "Tryb"), so a subclass keeps its own stored flag.
        commonUserSetting.SettingKey = GetType().FullName;
        commonUserSetting.SettingName = "Tryb";
        commonUserSetting.Value = show ? "1" : "0";
        commonUserSettingsRepository.SaveSetting(commonUserSetting);
    }

    private unsafe void ShowImpl(bool createControlIfNeeded, bool writeVisibility)
    {
        bool wasSomethingCreated = false;

        if (createControlIfNeeded)
        {
            // Recorded before CreateControl, so a newly built control is shown at once, while an
            // existing control that is already visible is left alone.
            wasSomethingCreated = _activeDesktopControl == null;
            CreateControl();
        }

        if (_activeDesktopControl != null)
        {
            if (wasSomethingCreated || !_activeDesktopControl->IsWindowVisible())
            {
                // Only the explicit Show stores "1"; the startup restore passes false, so the
                // stored flag is not rewritten.
                if (writeVisibility)
                {
                    WriteShowActiveDesktopAccessible(true);
                }

                _activeDesktopControl->AdjustSize();
                _activeDesktopControl->ShowHideWindow(true);
            }
        }
    }

    private unsafe void HideImpl(bool writeVisibility)
    {
        if (_activeDesktopControl != null && _activeDesktopControl->IsWindowVisible())
        {
            // Hide(true) stores "0", which makes the next startup restore skip the window;
            // Hide(false) only hides it for now.
            if (writeVisibility)
            {
                WriteShowActiveDesktopAccessible(false);
            }

            _activeDesktopControl->ShowHideWindow(false);
        }
    }

    private void ShowActiveDesktopIfAccessibleInt()
    {
        if (ReadShowActiveDesktopAccessible())
        {
            ShowImpl(true, false);
        }
    }

    public virtual bool IsActiveDesktopAccessible
    {
        get
        {
            return _isActiveDesktopAccessible;
        }
    }

    public virtual Uri UriSource
    {
        get
        {
            return new Uri("https://vendor.example/fkdesktop");
        }
    }

    public virtual void Show()
    {
        ShowImpl(true, true);
    }

    public virtual void Hide(bool isPermanentlyHidden)
    {
        HideImpl(isPermanentlyHidden);
    }

    public virtual unsafe void AdjustSize()
    {
        if (_activeDesktopControl != null && _activeDesktopControl->GetWindow() != null && _activeDesktopControl->IsWindowVisible())
        {
            _activeDesktopControl->AdjustSize();
        }
    }

    public virtual void ShowActiveDesktopIfAccessible()
    {
        try
        {
            // BeginInvoke only queues the call at Background priority, so this catch covers
            // queuing failures, such as Application.Current being null, and not exceptions raised
            // later inside ShowActiveDesktopIfAccessibleInt.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ShowActiveDesktopIfAccessibleInt));
        }
        catch (Exception)
        {
        }
    }

    public bool ReadShowActiveDesktopAccessible()
    {
        bool readShowActiveDesktopAccessible;
        string appSettingValue = null;
        CommonUserSetting commonUserSetting = null;
        IIdentifier aUserIdentifier = null;
        ICommonUserSettingsRepository commonUserSettingsRepository = null;
        IApplicationInfo applicationInfo = null;

        appSettingValue = ConfigurationManager.AppSettings.Get(ActiveDesktopConst.UseNewActiveDesktop);

        // A missing or empty setting means disabled; any other text goes to Boolean.Parse, which
        // throws unless the text is true or false.
        _isActiveDesktopAccessible = !String.IsNullOrEmpty(appSettingValue) &&
            Boolean.Parse(appSettingValue);

        if (!IsActiveDesktopAccessible)
        {
            readShowActiveDesktopAccessible = false;
        }
        else
        {
            FLoginService.GetCurrentUserIdWithoutLogon(out aUserIdentifier);
            applicationInfo = _serviceFactory.Resolve(typeof(IApplicationInfo)) as IApplicationInfo;
            commonUserSettingsRepository = _serviceFactory.Resolve(typeof(ICommonUserSettingsRepository)) as ICommonUserSettingsRepository;
            commonUserSetting = commonUserSettingsRepository.ReadSetting(aUserIdentifier.IntId, applicationInfo.ModuleCode, GetType().FullName, "Tryb");

            // With no stored setting the window is shown by default; only a stored "1" shows it,
            // and "0" or any other text hides it.
            if (commonUserSetting != null)
            {
                if (commonUserSetting.Value == "1")
                {
                    readShowActiveDesktopAccessible = true;
                }
                else
                {
                    readShowActiveDesktopAccessible = false;
                }
            }
            else
            {
                readShowActiveDesktopAccessible = true;
            }
        }

        return readShowActiveDesktopAccessible;
    }
}
