/*
 * Fills a server alias's application name, Version and semantic version through out parameters.
 */
using System;

namespace R3.Avalanche.Types
{
    public delegate void ServerDetailsSourceHandler(string serverAlias, out string applicationName, out Version version, out string semanticVersion);
}
