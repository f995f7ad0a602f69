/*
 * Holds shared names for the mod, save and content files, plus one static view dispatcher.
 */
namespace Telmero.Core
{
    public class AmEnvironment
    {
        public const string ModFolder = "Mods";

        public const string SaveFolder = "Save";

        public const string ContentFilename = "Telmero.amo";

        public const string ModExtension = "*.amm";

        public static IViewDispatcher ViewDispatcher;
    }
}
