/*
 * Read-only product settings: name, template filter key, upgrade Guid, update XML file name and
 * per-player profiles.
 */
using System;

namespace ZennoLix.Sign.Manager.Configuration
{
    public interface IProductProfile
    {
        String ProductName { get; }

        String TemplateFilterKey { get; }

        Guid UpgradeCode { get; }

        String UpdateXMLFileName { get; }

        PlayerProfileForProduct[] PlayerProfiles { get; }
    }
}
