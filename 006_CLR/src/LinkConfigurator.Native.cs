using System;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Links;

public partial class LinkConfigurator
{
    /// <summary>
    /// Hands the link to the native side, which calls the action when the link is used.
    /// </summary>
    private void SetupLinkNative(object client, ILinkServer server, string baseName, int nType, Action<UseLinkData> action)
    {
        NativeLinks.Setup(client, server, baseName, nType, action);
    }
}
