// Stand-in for the host application's API: common user settings, the current user and the active desktop.
using System;
using Sage.PL.Common.Interfaces.Entities;
using Symfonia.Common.Defs;

namespace Sage.PL.Common.Interfaces
{
    public interface ICommonUserSettingsRepository
    {
        void SaveSetting(CommonUserSetting setting);
        /// <summary>The stored setting, null when there is none</summary>
        CommonUserSetting ReadSetting(int userId, string app, string key, string name);
    }
}

namespace Sage.PL.Common.Interfaces.Entities
{
    public class CommonUserSetting
    {
        public int UserId { get; set; }
        public string App { get; set; }
        public string SettingKey { get; set; }
        public string SettingName { get; set; }
        public string Value { get; set; }
    }
}

namespace Sage.PL.Common.Business.Interfaces.ActiveDesktop.Consts
{
    public static class ActiveDesktopConst
    {
        /// <summary>appSettings key that turns the active desktop on</summary>
        public const string UseNewActiveDesktop = "UseNewActiveDesktop";
    }
}

namespace Sage.PL.Common.Business.Interfaces.ActiveDesktop.Services
{
    public interface IActiveDesktopUIService
    {
        bool IsActiveDesktopAccessible { get; }
        Uri UriSource { get; }
        void Show();
        void Hide(bool isPermanentlyHidden);
        void AdjustSize();
        void ShowActiveDesktopIfAccessible();
        bool ReadShowActiveDesktopAccessible();
    }
}

namespace Symfonia.Common.Defs
{
    public interface IIdentifier
    {
        int IntId { get; }
    }
}

namespace Symfonia.Common.Users
{
    /// <summary>
    /// The logged-in user of the host; the host sets it.
    /// </summary>
    public static class FLoginService
    {
        private class Identifier : IIdentifier
        {
            public int IntId { get; set; }
        }

        public static int CurrentUserId { get; set; }

        public static void GetCurrentUserIdWithoutLogon(out IIdentifier userId)
        {
            userId = new Identifier { IntId = CurrentUserId };
        }
    }
}
