// Stand-in for the host application's API: application services, device power events and links.
using System;
using System.Collections.Generic;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.App.Interfaces.Links;

namespace Sage.PL.App.Interfaces
{
    public interface IServiceFactory
    {
        object Resolve(Type type);
    }

    public interface IApplicationInfo
    {
        string ModuleCode { get; }
    }

    public delegate void DevicePowerEventDelegate(int Event);

    public interface IDevicePowerPubSub
    {
        event DevicePowerEventDelegate DevicePowerEvent;
        void FireDevicePowerEvent(int Event);
    }

    /// <summary>
    /// The native side of the links: keeps each link set up and calls its action when the link is used.
    /// </summary>
    public static class NativeLinks
    {
        private class Link
        {
            public object Client;
            public ILinkServer Server;
            public int Type;
            public Action<UseLinkData> Action;
        }

        private static readonly Dictionary<string, Link> links = new Dictionary<string, Link>();

        public static void Setup(object client, ILinkServer server, string baseName, int nType, Action<UseLinkData> action)
        {
            links[baseName] = new Link { Client = client, Server = server, Type = nType, Action = action };
        }

        /// <summary>The combined type the link was set up with, null when there is no such link.</summary>
        public static int? GetType(string baseName)
        {
            return links.TryGetValue(baseName, out var link) ? link.Type : (int?)null;
        }

        /// <summary>Uses the link: its action gets the link's data. False when there is no such link.</summary>
        public static bool Use(string baseName)
        {
            if (!links.TryGetValue(baseName, out var link))
                return false;
            link.Action?.Invoke(new UseLinkData { Client = link.Client, Server = link.Server, BaseName = baseName, Type = link.Type });
            return true;
        }
    }
}

namespace Sage.PL.App.Interfaces.Links
{
    using System;
    using Sage.PL.App.Interfaces.DTO;
    using Sage.PL.App.Interfaces.Enums;

    public interface ILinkServer
    {
    }

    public interface ILinkConfigurator
    {
        void SetupLink(object client, ILinkServer server, string baseName, LinkType linkType, LinkServerMode linkMode, Action<UseLinkData> action);
        void SetupLink(object client, ILinkServer server, string baseName, int nType, Action<UseLinkData> action);
    }
}

namespace Sage.PL.App.Interfaces.DTO
{
    public class UseLinkData
    {
        public object Client { get; set; }
        public ILinkServer Server { get; set; }
        public string BaseName { get; set; }
        public int Type { get; set; }
    }
}

namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>How a dialog's window is laid out.</summary>
    public enum WindowLayoutType
    {
        ApplicationModule,
        Dialog
    }

    /// <summary>Kinds of links; bits apart from <see cref="LinkServerMode"/>.</summary>
    [Flags]
    public enum LinkType
    {
        None = 0,
        Document = 0x1,
        Contractor = 0x2,
        Account = 0x4
    }

    /// <summary>Modes of the link server; bits apart from <see cref="LinkType"/>.</summary>
    [Flags]
    public enum LinkServerMode
    {
        None = 0,
        Read = 0x100,
        Edit = 0x200
    }
}
