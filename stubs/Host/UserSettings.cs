// Stand-in for the host application's user settings: a category of sections whose settings hold values.
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Interfaces.UserSettings
{
    /// <summary>A setting's value; the setting converts to and compares with its value.</summary>
    public class UserSetting<T>
    {
        public T Value { get; set; }

        public UserSetting(T defaultValue)
        {
            Value = defaultValue;
        }

        public static implicit operator T(UserSetting<T> setting) => setting.Value;

        public static bool operator ==(UserSetting<T> setting, T value) => EqualityComparer<T>.Default.Equals(setting.Value, value);

        public static bool operator !=(UserSetting<T> setting, T value) => !(setting == value);

        public override bool Equals(object obj) => obj is UserSetting<T> other && EqualityComparer<T>.Default.Equals(Value, other.Value);

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(Value);
    }

    /// <summary>A section of settings, defined by the module that uses it.</summary>
    public abstract class UserSettingsSection
    {
    }

    /// <summary>The settings of one application, by section.</summary>
    public class Category
    {
        private readonly Dictionary<Type, UserSettingsSection> sections = new Dictionary<Type, UserSettingsSection>();

        public T GetSection<T>() where T : UserSettingsSection, new()
        {
            if (!sections.TryGetValue(typeof(T), out var section))
                sections[typeof(T)] = section = new T();
            return (T)section;
        }
    }

    public interface IUserSettingsService
    {
        /// <summary>The logged-on user's settings of the application.</summary>
        Category GetApplicationUserSettings();
        void Save(Category category);
    }

    /// <summary>Keeps the user's settings for the life of the process.</summary>
    public class UserSettingsService : IUserSettingsService
    {
        private Category stored = new Category();

        public Category GetApplicationUserSettings() => stored;

        public void Save(Category category) => stored = category;
    }
}
