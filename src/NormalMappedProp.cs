/*
 * Normal-mapped prop entity: both constructors run BasicConstructor, which wraps the texture in
 * render data, adds it to NormalmappedDrawList and copies the texture's vertices as the shape
 * polygon. They then build an oriented bounding rectangle from the texture. EditorUpdate copies
 * the entity's transform into both the bounding shape and the render data.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    ///         Prop class to be used in prop rendering that uses normals.
    /// </summary>
    public class NormalMappedProp : Entity
    {
        private bool isActive = true;

        public NormalMappedProp( IShaderTexture texture )
        {
            BasicConstructor( texture );

            this.BoundingShape              = OBRect2D.FromTexture( texture, this.Position, this.ZAngle );
            // Without an explicit batching type, the prop uses RemoveEntityAndBatch; the second
            // constructor lets the caller choose.
            this.GeometryPreBatchingType    = EntityGeometryPreBatchingType.RemoveEntityAndBatch;
        }

        public NormalMappedProp( IShaderTexture texture, EntityGeometryPreBatchingType geometryBatchingType )
        {
            BasicConstructor( texture );

            this.BoundingShape = OBRect2D.FromTexture( texture, this.Position, this.ZAngle );
            this.GeometryPreBatchingType = geometryBatchingType;
        }

        public override void EditorUpdate( float deltaTime, float realDeltatime )
        {
            // The copies are made each editor update, so moving, scaling or rotating the prop
            // moves its picking shape and its drawn image together.
            this.BoundingShape.XPos 	= this.XPosition;
            this.BoundingShape.YPos 	= this.YPosition;
            this.BoundingShape.ZPos 	= this.ZPosition;
            this.BoundingShape.XScale 	= this.XScale;
            this.BoundingShape.YScale	= this.YScale;
            this.BoundingShape.Angle	= this.ZAngle;

            ShaderTextureObj.Scale      = this.Scale;
            ShaderTextureObj.Angle      = this.ZAngle;
            ShaderTextureObj.Position   = this.Position;
        }

        private	void BasicConstructor( IShaderTexture texture )
        {
            this.ShaderTextureObj = new ShaderTextureRenderData( texture );
            // Each constructed prop adds one render entry to the shared draw list.
            NormalmappedDrawList.Add( ShaderTextureObj );

            this.ShapePolyOrig = texture.Texture.Vertices;
        }
    }

}
