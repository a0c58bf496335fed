/*
 * Returns VertexFormatSettings through a single method.
 */
namespace TE
{
    public interface IVertexFormat
    {
        VertexFormatSettings GetSettings();
    }
}
