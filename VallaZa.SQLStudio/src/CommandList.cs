/*
 * Maps command names to single instances that are created together with the list, so every menu
 * item or key handler that looks up a name shares the same command object.
 */
namespace VallaZa.SQLStudio
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using VallaZa.SQLStudio.Commands;

    /// <summary>
    /// The program's commands by name, as the menus and key handlers reach them.
    /// </summary>
    public class CommandList
    {
        /// <summary>
        /// The keys use the default ordinal comparer, so lookups are case-sensitive and each name
        /// can appear only once.
        /// </summary>
        public Dictionary<string, ICommand> Commands { get; } = new Dictionary<string, ICommand>
        {
            ["Connect"] = new Connect(true),
            ["OpenConnection"] = new OpenConnection(),
            ["New"] = new New(),
            ["Open"] = new Open(),
            ["Save"] = new Save(),
            ["SaveAs"] = new SaveAs(),
            ["Execute"] = new Execute(),
            ["Debug"] = new Debug(),
            ["Cancel"] = new Cancel(),
            ["CommentOut"] = new CommentOut(),
            ["CommentOutRemove"] = new CommentOutRemove(),
            ["ResultsToGrid"] = new ResultsToGrid(),
            ["ResultsToFile"] = new ResultsToFile(),
            ["About"] = new VallaZa.Wpf.Common.Commands.About(),
        };
    }
}
