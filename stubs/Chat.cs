/*
 * Stand-in for the game's typed chat commands (Vintagestory.API.Common): commands and subcommands
 * built by the mod, word parsers, and Execute, which runs a typed line as a player the way the
 * game's chat does: it finds the command and subcommand, refuses a player without the required
 * privilege, parses the words in order and hands the parsed values to the handler.
 */
using Vintagestory.API.Server;

namespace Vintagestory.API.Common;

public delegate TextCommandResult OnCommandDelegate(TextCommandCallingArgs args);

public enum EnumCommandStatus { Success, Error }

public sealed record TextCommandResult(EnumCommandStatus Status, string StatusMessage)
{
    public static TextCommandResult Success(string message) => new(EnumCommandStatus.Success, message);
    public static TextCommandResult Error(string message) => new(EnumCommandStatus.Error, message);
}

public sealed class Caller(IPlayer player)
{
    public IPlayer Player => player;
}

public sealed class TextCommandCallingArgs(Caller caller, object[] parsed)
{
    public Caller Caller => caller;
    public object this[int index] => parsed[index];
}

public interface ICommandArgumentParser
{
    string ArgName { get; }
    /// <summary>Takes its value from the front of the words; false when the words don't fit.</summary>
    bool TryParse(Queue<string> words, out object value);
}

public class WordArgParser(string argName, bool isMandatory) : ICommandArgumentParser
{
    public string ArgName => argName;
    public virtual bool TryParse(Queue<string> words, out object value)
    {
        value = words.TryDequeue(out var word) ? word : null;
        return value is not null || !isMandatory;
    }
}

public class WordRangeArgParser(string argName, bool isMandatory, params string[] words) : WordArgParser(argName, isMandatory)
{
    public override bool TryParse(Queue<string> queue, out object value) =>
        base.TryParse(queue, out value) && (value is null || words.Contains(value));
}

public interface IChatCommand
{
    IChatCommand BeginSubCommand(string name);
    IChatCommand EndSubCommand();
    IChatCommand WithDescription(string description);
    IChatCommand RequiresPrivilege(string privilege);
    IChatCommand WithArgs(params ICommandArgumentParser[] parsers);
    IChatCommand HandleWith(OnCommandDelegate handler);
}

internal sealed class ChatCommand(ChatCommand parent) : IChatCommand
{
    internal readonly Dictionary<string, ChatCommand> SubCommands = [];
    internal string Privilege;
    internal ICommandArgumentParser[] Parsers = [];
    internal OnCommandDelegate Handler;
    public IChatCommand BeginSubCommand(string name) => SubCommands[name] = new ChatCommand(this);
    public IChatCommand EndSubCommand() => parent;
    /// <summary>
    /// The description is discarded in this stub, unlike the game, which keeps it for the command's
    /// help text.
    /// </summary>
    public IChatCommand WithDescription(string description) => this;
    public IChatCommand RequiresPrivilege(string privilege) { Privilege = privilege; return this; }
    public IChatCommand WithArgs(params ICommandArgumentParser[] parsers) { Parsers = parsers; return this; }
    public IChatCommand HandleWith(OnCommandDelegate handler) { Handler = handler; return this; }
}

public sealed class ChatCommandApi
{
    private readonly Dictionary<string, ChatCommand> commands = [];
    public IChatCommand Create(string name) => commands[name] = new ChatCommand(null);

    public TextCommandResult Execute(string line, IServerPlayer player)
    {
        var words = new Queue<string>(line.TrimStart('/').Split(' ', StringSplitOptions.RemoveEmptyEntries));
        if (!words.TryDequeue(out var name) || !commands.TryGetValue(name, out var command))
            return TextCommandResult.Error($"No such command: {line}");
        while (words.TryPeek(out var word) && command.SubCommands.TryGetValue(word, out var sub))
        {
            words.Dequeue();
            command = sub;
        }
        if (command.Handler is null) return TextCommandResult.Error($"Choose a subcommand of /{name}.");
        if (command.Privilege is { } privilege && !player.HasPrivilege(privilege))
            return TextCommandResult.Error($"You lack the privilege '{privilege}'.");
        var values = new object[command.Parsers.Length];
        for (int i = 0; i < values.Length; i++)
            if (!command.Parsers[i].TryParse(words, out values[i]))
                return TextCommandResult.Error($"Missing or invalid argument '{command.Parsers[i].ArgName}'.");
        return command.Handler(new TextCommandCallingArgs(new Caller(player), values));
    }
}
