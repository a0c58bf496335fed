/*
 * Linked shader program switched on and off with Enable and Disable, and released with Dispose.
 * Parameters are addressed by index: StoreParameterHandle pairs a uint index with a parameter
 * name. The SetParameter overloads take an int index and set textures, colours, or one to four
 * floats.
 */
using AdvanceMath;

namespace TE
{
    public interface ILinkedShader  
    {
        void Enable();
        void Disable();

        void Dispose();

        void StoreParameterHandle(uint index, string parameter);

        void SetParameter(int index, ITexture texture);
        void SetParameter(int index, ITextureDepth texture);

        void SetParameter(int index, ref ColorF color);

        void SetParameter(int index, float value);

        void SetParameter(int index, ref Vector2D value);

        void SetParameter(int index, float x, float y);

        void SetParameter(int index, ref Vector3D value);

        void SetParameter(int index, float x, float y, float z);

        void SetParameter(int index, ref Vector4D value);

        void SetParameter(int index, float x, float y, float z, float w);
    }
}
