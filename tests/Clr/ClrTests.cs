/*
 * Tests the native-host glue. It covers the active desktop choice, which is read from an
 * appSettings key and a stored user setting and saved back by Show and Hide. It also covers the
 * device power event's fan-out, link registration through NativeLinks, and the wrapper that passes
 * report layout values to the engine structure. HostServices stands in for the service factory and
 * the settings store. Configuration reads run in a fresh application domain, because a domain's
 * appSettings come from the configuration file it was created with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CLR;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Symfonia.Common.Users;
using Xunit;

namespace Enterprise.Tests.Clr
{
    /// <summary>The native host's part: services and the user settings it keeps.</summary>
    public class HostServices : IServiceFactory, IApplicationInfo, ICommonUserSettingsRepository
    {
        /// <summary>
        /// SaveSetting removes any earlier entry with the same user, app, key and name before
        /// adding, so the list holds at most one entry per combination. The Show/Hide test relies
        /// on this when it reads Saved[0] after several saves.
        /// </summary>
        public readonly List<CommonUserSetting> Saved = new List<CommonUserSetting>();
        public string ModuleCode => "FK";
        /// <summary>
        /// Every requested type resolves to this one host object, so the code under test gets its
        /// settings repository and application info from the same instance.
        /// </summary>
        public object Resolve(Type type) => this;
        public void SaveSetting(CommonUserSetting setting) { Saved.RemoveAll(s => s.UserId == setting.UserId && s.App == setting.App && s.SettingKey == setting.SettingKey && s.SettingName == setting.SettingName); Saved.Add(setting); }
        public CommonUserSetting ReadSetting(int userId, string app, string key, string name) => Saved.Find(s => s.UserId == userId && s.App == app && s.SettingKey == key && s.SettingName == name);
    }

    public class ActiveDesktopTests
    {
        /// <summary>Reads the choice in an application domain whose configuration has the given setting.</summary>
        private static object ReadWithSetting(string value, string stored)
        {
            // The temporary file becomes the new domain's configuration file. A null value writes
            // a configuration with no appSettings section, so the key is absent rather than empty.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, value == null ? "<configuration/>"
                : $"<configuration><appSettings><add key=\"UseNewActiveDesktop\" value=\"{value}\"/></appSettings></configuration>");
            // ApplicationBase is the current base directory, so the new domain can load this test
            // assembly and the code under test for the callback.
            var domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                domain.SetData("stored", stored);
                // Read is static, so the delegate can cross into the other domain without a target
                // object. The input and the answer travel through the domain's "stored" and
                // "result" data slots instead.
                domain.DoCallBack(Read);
                return domain.GetData("result");
            }
            finally
            {
                // Unloading sits in finally, so it also runs when the callback throws. The
                // configuration file is deleted only after the domain that was created with it is
                // gone.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void Read()
        {
            var host = new HostServices();
            var stored = (string)AppDomain.CurrentDomain.GetData("stored");
            // With a null stored value no setting is saved, so the service sees only the
            // appSettings key.
            if (stored != null)
                host.SaveSetting(new CommonUserSetting { UserId = 0, App = "FK", SettingKey = typeof(ActiveDesktopUIService).FullName, SettingName = "Tryb", Value = stored });
            var service = new ActiveDesktopUIService(host);
            try
            {
                // The result is the read choice and the accessibility joined as "read/accessible".
                // A key value that is not a boolean is recorded as the text "FormatException".
                AppDomain.CurrentDomain.SetData("result", service.ReadShowActiveDesktopAccessible() + "/" + service.IsActiveDesktopAccessible);
            }
            catch (FormatException)
            {
                AppDomain.CurrentDomain.SetData("result", "FormatException");
            }
        }

        [Fact]
        public void ReadShowActiveDesktopAccessible_FromAppSettingAndStoredChoice()
        {
            // Cases: when the key is absent or "false", the answer is False/False even with a
            // stored "1", so the key decides accessibility. "nie" is not a boolean and throws.
            // "True" with nothing stored gives True/True, so a missing choice counts as shown. A
            // stored "0" turns off only the read choice, giving False/True.
            Assert.Equal("False/False", ReadWithSetting(null, "1"));
            Assert.Equal("False/False", ReadWithSetting("false", "1"));
            Assert.Equal("FormatException", ReadWithSetting("nie", null));
            Assert.Equal("True/True", ReadWithSetting("True", null));
            Assert.Equal("True/True", ReadWithSetting("true", "1"));
            Assert.Equal("False/True", ReadWithSetting("true", "0"));
        }

        [Fact]
        public void ShowHide_SaveTheChoiceOnlyWhenPermanent()
        {
            var host = new HostServices();
            // CurrentUserId is static, so setting it here makes the service save its choice under
            // user 4, which is the user the read below looks up.
            FLoginService.CurrentUserId = 4;
            var service = new ActiveDesktopUIService(host);
            // AdjustSize followed by Hide(true) before any Show leaves the store empty. The first
            // save comes from Show and writes "1". Hide(false) keeps "1", and Hide(true) after a
            // Show writes "0" into the same entry.
            service.AdjustSize();
            service.Hide(true);
            Assert.Empty(host.Saved);

            service.Show();
            Assert.Equal("1", host.ReadSetting(4, "FK", typeof(ActiveDesktopUIService).FullName, "Tryb").Value);
            service.AdjustSize();
            service.Hide(false);
            Assert.Equal("1", host.Saved[0].Value);
            service.Show();
            service.Hide(true);
            Assert.Equal("0", host.Saved[0].Value);
            Assert.Equal(new Uri("https://vendor.example/fkdesktop"), service.UriSource);
        }
    }

    public class DevicePowerAndLinkTests
    {
        [Fact]
        public void DevicePowerEvent_ReachesEverySubscriber()
        {
            var pubSub = new DevicePowerPubSub();
            // Firing with no subscribers must not throw. Handlers added afterwards see only the
            // later event, in the order they were added: 4, then -4.
            pubSub.FireDevicePowerEvent(1);
            var got = new List<int>();
            pubSub.DevicePowerEvent += got.Add;
            pubSub.DevicePowerEvent += e => got.Add(-e);
            pubSub.FireDevicePowerEvent(4);
            Assert.Equal(new[] { 4, -4 }, got);
        }

        /// <summary>
        /// An empty server is enough, because the test only checks that the same instance comes
        /// back in UseLinkData.
        /// </summary>
        private class Server : ILinkServer { }

        [Fact]
        public void SetupLink_CombinesTypeAndMode_AndRunsTheActionWhenUsed()
        {
            var configurator = new LinkConfigurator();
            var server = new Server();
            UseLinkData used = null;
            configurator.SetupLink("klient", server, "baza1", LinkType.Contractor, LinkServerMode.Edit, d => used = d);
            // The overload with LinkType and LinkServerMode stores their bitwise OR as the link's
            // type. The action has not run yet: it runs only when NativeLinks.Use is called for
            // that link name.
            Assert.Equal((int)LinkType.Contractor | (int)LinkServerMode.Edit, NativeLinks.GetType("baza1"));
            Assert.Null(used);
            Assert.True(NativeLinks.Use("baza1"));
            Assert.Same(server, used.Server);
            Assert.Equal("klient", used.Client);

            // The overload taking a plain int stores it unchanged, as the Type of 7 read back
            // below shows.
            configurator.SetupLink("k2", server, "baza2", 7, d => used = d);
            Assert.True(NativeLinks.Use("baza2"));
            Assert.Equal(7, used.Type);
        }
    }

    /// <summary>
    /// The class is unsafe because the engine's fields are read and written through the pointer
    /// returned by CBrwInfoCOM.Last.
    /// </summary>
    public unsafe class BRWInfoWrapperTests
    {
        [Fact]
        public void Wrapper_PassesValuesToTheEngine_AndNarrowsToShort()
        {
            using (var w = new BRWInfoWrapper())
            {
                // Last is read right after the wrapper is built, so it is the engine this wrapper
                // writes to.
                var engine = CBrwInfoCOM.Last;
                w.TypUkladu = _BRWTypUkladu.BRW_RZIS_KALKULACYJNY;
                w.Strona = _BRWStrona.BRW_STRONA_OBIE;
                w.Flagi = 5; w.PozABC = 1; w.PozIVX = 2; w.Poz123 = 3; w.Poz4 = 4; w.Poz5 = 6;
                w.PoczRoku = 45000; w.KonRoku = 45364;
                w.SetRokId(70000);
                Assert.Equal(_BRWTypUkladu.BRW_RZIS_KALKULACYJNY, engine->TypUkladu);
                Assert.Equal(_BRWStrona.BRW_STRONA_OBIE, engine->Strona);
                Assert.Equal(new[] { 5, 1, 2, 3, 4, 6 }, new[] { w.Flagi, w.PozABC, w.PozIVX, w.Poz123, w.Poz4, w.Poz5 });
                Assert.Equal(45000, w.PoczRoku);
                Assert.Equal(45364, w.KonRoku);
                // SetRokId(70000) gives 4464, which is 70000 - 65536, so the value is cut to 16
                // bits. Rok wraps the same way below, and PozWTym is signed: 32768 comes back as
                // -32768.
                Assert.Equal(4464, engine->RokId);

                w.Rok = 2026;
                Assert.Equal(2026, w.Rok);
                w.Rok = 70000;
                Assert.Equal(4464, w.Rok);
                w.PozWTym = -1;
                Assert.Equal(-1, w.PozWTym);
                w.PozWTym = 32768;
                Assert.Equal(-32768, w.PozWTym);

                // Only the first six characters are written, and the test expects exactly "Bilans"
                // back. Opis and Symbol were never filled and must read as empty strings.
                char* name = engine->NazwaUkladu;
                for (int i = 0; i < 6; i++)
                    name[i] = "Bilans"[i];
                Assert.Equal("Bilans", w.NazwaUkladu);
                Assert.Equal("", w.Opis);
                Assert.Equal("", w.Symbol);

                // Oblicz sets Dokladnosc to 0.01. Zeruj(0) clears the result table, so Wynik(3)
                // goes from 12.5 to 0, while the precision stays as it was.
                w.Oblicz();
                Assert.Equal(0.01, engine->Dokladnosc);
                engine->wynik[3] = 12.5;
                Assert.Equal(12.5, w.Wynik(3));
                w.Zeruj(0);
                Assert.Equal(0, w.Wynik(3));
                Assert.Equal(0.01, engine->Dokladnosc);

                w.StopImmediately();
                Assert.Equal(134217728, engine->WaitFlags);
            }
        }

        [Fact]
        public void IleStron_GivesPageCodes()
        {
            var w = new BRWInfoWrapper();
            var engine = CBrwInfoCOM.Last;
            // IleStron is BRAK while no form is attached, AKTUALNA while the form is on its first
            // page, and OBIE otherwise.
            Assert.Equal((int)_BRWStrona.BRW_STRONA_BRAK, w.IleStron);
            var form = new CBrwFormularz { FirstPage = true };
            engine->Formularz = &form;
            Assert.Equal((int)_BRWStrona.BRW_STRONA_AKTUALNA, w.IleStron);
            form.FirstPage = false;
            Assert.Equal((int)_BRWStrona.BRW_STRONA_OBIE, w.IleStron);
            // The pointer is cleared while form, a local variable, is still alive, so the engine
            // never keeps the address of a dead local.
            engine->Formularz = null;
            var waitFlags = engine->WaitFlags;

            // The flags read before these calls show that a fresh engine starts with none set.
            // StopImmediately after Deinitialize, a second Deinitialize and the explicit Dispose
            // must all run without throwing.
            w.Deinitialize();
            w.StopImmediately();
            Assert.Equal(0, waitFlags);
            w.Deinitialize();
            w.Dispose();
        }
    }
}
