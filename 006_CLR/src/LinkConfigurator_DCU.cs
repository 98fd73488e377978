/*
 * Passes link setup on to SetupLinkNative. The enum overload first combines link type and server
 * mode into one int by bitwise OR, so the two stay distinguishable only while their bit values do
 * not overlap.
 */
using System;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Enums;

public partial class LinkConfigurator : ILinkConfigurator
{
	public virtual void SetupLink(object client, ILinkServer server, string baseName, LinkType linkType, LinkServerMode linkMode, Action<UseLinkData> action)
	{
        int nType = ((int)linkType | (int)linkMode);

        SetupLink(client, server, baseName, nType, action);
	}

	public virtual void SetupLink(object client, ILinkServer server, string baseName, int nType, Action<UseLinkData> action)
	{
        SetupLinkNative(client, server, baseName, nType, action);
	}
}
