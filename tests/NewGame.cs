using RepositoryCache;
using Telmero.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts a new game from the shipped official content with the calls that CreateGameAdapter
    /// makes (its own types are WPF elements, which Mono cannot load): the mod list, the step
    /// count, then RepositorySerializer.CreateGame.
    /// </summary>
    internal static class NewGame
    {
        public static RootObject Create(params GameModInfo[] mods)
        {
            new GameCache().GetAvaliableModList();
            var creator = new RepositorySerializer(mods);
            creator.GetCreationStepsCount();
            creator.CreateGame();
            return Repository.Game;
        }
    }
}
