/*
 * Lets an object hand out its TransformationAttachmentHandler through one getter method.
 */
namespace TE
{
    public interface ITransformationAttachable
    {
        TransformationAttachmentHandler GetAttachmentHandler();
    }
}
