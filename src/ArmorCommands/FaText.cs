/*
 * The mod's current text language. ForPlayer makes a server player's language current for the
 * length of a command and puts the previous one back on Dispose.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace RalvaTix.ArmorCommands;

internal static class FaText
{
    internal static string Language { get; private set; } = "en";

    // A caller that is no server player keeps the current language.
    internal static IDisposable ForPlayer(IPlayer player) => new Scope((player as IServerPlayer)?.LanguageCode ?? Language);

    private sealed class Scope : IDisposable
    {
        private readonly string previous = Language;
        internal Scope(string language) => Language = language;
        public void Dispose() => Language = previous;
    }
}
