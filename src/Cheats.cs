/*
 * Cheat switches of the game (PrivateConfig.Cheats); -debug turns on the map teleport.
 */
namespace TE
{
    public class Cheats
    {
        public bool IsMapTeleportEnabled;
    }
}
