/*
 * Holds two settable trigger group names, one for swapper collisions and one for swapper hitscan
 * collisions.
 */
namespace TE
{
    public interface ISwapperBulletCollidable
    {
        string TriggerGroupTriggeredOnSwapperCollision { get;set; }
        string TriggerGroupTriggeredOnSwapperHitscanCollision { get;set; }
    }
}
