/*
 * Script signatures for attaching one entity group to another, with offsets, rotation, weight and
 * following options.
 */
namespace TE
{
    /// <summary>
    /// Differs from the next delegate only by attachmentTargetBoneName, which names a bone in the
    /// target group.
    /// </summary>
    public delegate void AttachToEntityGroupBoneDelegate(string attachableGroupName, string attachmentTargetGroupName, string attachmentTargetBoneName,
                                        double xOffset, double yOffset, double zOffset, double rotationOffset, double weight, bool followRotation, bool followSmoothly, bool relative);
    public delegate void AttachToEntityGroupDelegate(string attachableGroupName, string attachmentTargetGroupName,
       double xOffset, double yOffset, double zOffset, double rotationOffset, double weight, bool followRotation, bool followSmoothly, bool relative);
}
