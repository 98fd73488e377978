/*
 * Acts as the native host for the glue assembly. One Host object serves as service factory,
 * application info and user-settings store. Main then runs the active-desktop service, the device
 * power events, a link and the report wrapper, and prints each result to the console. The desktop
 * service is created by reflection from the assembly that holds DevicePowerPubSub, with the host
 * passed to its constructor.
 */
using System;
using System.Collections.Generic;
using CLR;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.Common.Business.Interfaces.ActiveDesktop.Services;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Symfonia.Common.Users;

namespace ClrExample
{
    /// <summary>
    /// Does the native host's part (services, user settings, a link server) and runs the managed glue once.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Resolve returns this object for every requested type, so a request for any interface
        /// other than the three implemented here gets an object that does not implement it.
        /// </summary>
        private class Host : IServiceFactory, IApplicationInfo, ICommonUserSettingsRepository
        {
            private readonly Dictionary<string, CommonUserSetting> settings = new Dictionary<string, CommonUserSetting>();
            public string ModuleCode => "FK";
            public object Resolve(Type type) => this;
            public void SaveSetting(CommonUserSetting s)
            {
                // The key joins user, application, setting key and name with '|'. Saving the same
                // four values again replaces the earlier setting, and ReadSetting builds the
                // identical key to find it.
                settings[$"{s.UserId}|{s.App}|{s.SettingKey}|{s.SettingName}"] = s;
                Console.WriteLine($"Zapisano ustawienie {s.SettingName} = {s.Value}");
            }
            /// <summary>
            /// Returns null for a setting that was never saved under exactly these four values.
            /// </summary>
            public CommonUserSetting ReadSetting(int userId, string app, string key, string name)
                => settings.TryGetValue($"{userId}|{app}|{key}|{name}", out var s) ? s : null;
        }

        private class LinkServer : ILinkServer { }

        private static void Main()
        {
            FLoginService.CurrentUserId = 1;
            var host = new Host();

            // The host creates the panel service of the assembly by name and uses it through its interface.
            var desktop = (IActiveDesktopUIService)Activator.CreateInstance(typeof(DevicePowerPubSub).Assembly.GetType("ActiveDesktopUIService"), host);
            Console.WriteLine($"Pulpit: pokazać {desktop.ReadShowActiveDesktopAccessible()}, dostępny {desktop.IsActiveDesktopAccessible}, adres {desktop.UriSource}");
            desktop.Show();
            desktop.AdjustSize();
            // First a temporary hide with Hide(false), then, after showing again, a permanent one
            // with Hide(true); the setting read afterwards shows what the permanent hide stored.
            desktop.Hide(false);
            desktop.Show();
            desktop.Hide(true);
            Console.WriteLine($"Pulpit po ukryciu na stałe: pokazać {desktop.ReadShowActiveDesktopAccessible()}");

            var power = new DevicePowerPubSub();
            // The handler is attached before the event is fired, and prints the code it receives.
            power.DevicePowerEvent += code => Console.WriteLine($"Zdarzenie zasilania: {code}");
            power.FireDevicePowerEvent(4);

            // The same base name is passed to NativeLinks.Use below; the action prints the
            // BaseName and Type of the UseLinkData it is given.
            new LinkConfigurator().SetupLink("klient", new LinkServer(), "baza", LinkType.Document, LinkServerMode.Read,
                data => Console.WriteLine($"Użyto łącza {data.BaseName}, typ {data.Type}"));
            NativeLinks.Use("baza");

            // The using block disposes the wrapper when it ends; otherwise only the finalizer's
            // Dispose(false) would free the native engine object.
            using (var brw = new BRWInfoWrapper())
            {
                brw.TypUkladu = _BRWTypUkladu.BRW_BILANS;
                brw.Strona = _BRWStrona.BRW_STRONA_AKTUALNA;
                brw.Rok = 2026;
                // The bounds of the year go in as OLE Automation dates, the double form that
                // ToOADate returns.
                brw.PoczRoku = new DateTime(2026, 1, 1).ToOADate();
                brw.KonRoku = new DateTime(2026, 12, 31).ToOADate();
                brw.Oblicz();
                Console.WriteLine($"Sprawozdanie: rok {brw.Rok}, strony {brw.IleStron}, wynik za styczeń {brw.Wynik(1)}");
                // Zeruj and StopImmediately run only after Wynik(1) has been printed, so the
                // printed value is the one left by Oblicz.
                brw.Zeruj(1);
                brw.StopImmediately();
            }
        }
    }
}
