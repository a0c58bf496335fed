/*
 * Name lookup into a bone system; what comes back for an unknown name is left to each
 * implementation.
 */
namespace TE
{
    public interface IBoneProvider
    {
        /// <summary>
        /// Returned the bone with the passed name of the bonesystem. The Root attribute
        /// of this bone can be manipulated to set the position of vertices that are attached to the bone.
        /// </summary>
        Bone GetBoneByName(string name);
    }
}
