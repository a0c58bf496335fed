using AdvanceMath;
using System.Linq;

namespace TE
{
    /// <summary>
    /// identifier interface. when realized allows editor to create instance of this entity through ASTs bypass 
    /// !Obfuscation(Feature = "properties renaming")! added to all properties because WDE then would crash because things marked with this interface get instantiated via AST (instead of T.new())
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public interface IPolygonEntity
    {
        void AddVertice(Vector2D pos, int at);

        void RemoveVertice(int at);

        int VerticeCount { get; }

        void UpdatePoly();

        Polygon2D Polygon2D { get; }

        Vector2D[] TransformedVertices { get; }

        /// <summary>
        /// When true, LevelStaticGraphicsNavmeshCollider (when baked) includes this entity's render polygon in its collision (non-rigidbody) navmesh.
        /// In short, this effectively makes player (and rigid bodies) to collide against this entity.
        /// 
        /// In essence, this sets whether this entity is merged into level's static triangle mesh which the player (and other rigid bodies) collides against in level at static non-physics phase.
        /// Physics^has^it's^own-representation-of-level-collision-shape.
        /// </summary>
        bool AffectsMapPoly { get; }

        /// <summary>
        /// "isClippedFromMapPoly". when true, this term being true will automatically set AffectsMapPoly == false
        /// </summary>
        bool SubstractedFromMapPolygon { get; }

        /// <summary>
        /// DANGER: this is now counterintuitively named! because SubstractedFromMapPolygon==true means IsVisibleInMapIfPlayerNotInSameRoom==false ... so this is inversed from that _visibility_ sense.
        /// this is confusing just bacause actual normal use case case for this is that this property gets assigned only explicitly
        /// </summary>
        bool IsVisibleInMapIfPlayerNotInSameRoom { get; }

        void DebugRender(ColorF color);


        PolygonEntityData PolygonEntityExtraData { get; }
    }
}
