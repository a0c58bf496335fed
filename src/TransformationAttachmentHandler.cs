/*
 * Keeps one entity placed at a weighted average of positions taken from one or more followed
 * entities or bones, and optionally at their weighted average angle. Attach and AttachToBone look
 * up targets by entity group in the current scene and store an offset for each one. Every Update
 * computes each target's goal, eases towards it if asked, averages the results by weight, and
 * writes them to the attached entity. The handler removes itself once the attached entity is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace TE
{
  public class TransformationAttachmentHandler : LogicEntity
  {
    /// <summary>
    /// One followed entity or bone, with its offset, weight and follow options.
    /// </summary>
    private class Target
    {
      public Entity _entity;
      public Vector3D _offset;
      public float _rotationOffset;
      public float _offsetWeight;
      public bool _followSmoothly;
      public bool _followRotation;
      /// <summary>
      /// Current, possibly smoothed, position for this target; it starts at the goal when the
      /// target is attached.
      /// </summary>
      public Vector3D pos;
      // Where the target's entity puts the attached one: its position plus the offset turned by its angle.
      public Vector3D GoalPosition()
      {
        var animatedOffset = _offset;
        animatedOffset.RotateZ(-_entity.ZAngle);
        return _entity.Position + animatedOffset;
      }
    }
    private readonly Entity _attachedEntity;
    private readonly List<Target> _targets = new List<Target>();
    public TransformationAttachmentHandler(Entity attachedEntity)
    {
      _attachedEntity = attachedEntity;
    }
    public override void Update(float deltatime, float realDeltatime)
    {
      if (_attachedEntity.IsRemoved)
      {
        Remove();
        return;
      }
      // A disabled attached entity is left alone, and so is one with no targets.
      if (!_attachedEntity.Enabled) return;
      if (_targets.Count <= 0) return;
      float totalWeights = 0.0f;
      Vector3D totalOffset = new Vector3D();
      float angleToUse = 0.0f;
      float totalAngleWeights = 0.0f;
      bool useAngle = false;
      foreach (var target in _targets)
      {
        // -----Update the target's poses
        Vector3D goal = target.GoalPosition();
        totalWeights += target._offsetWeight;
        // smooth the position
        if (target._followSmoothly)
        {
          float speed = 2.0f;
          // Smoothing uses real time, not scaled game time, at a fixed speed of 2.
          target.pos.X = Matf.InterpolateTowardsValue(target.pos.X, goal.X, realDeltatime, speed);
          target.pos.Y = Matf.InterpolateTowardsValue(target.pos.Y, goal.Y, realDeltatime, speed);
          target.pos.Z = Matf.InterpolateTowardsValue(target.pos.Z, goal.Z, realDeltatime, speed);
        }
        else
          target.pos = goal;
        totalOffset += target.pos * target._offsetWeight;
        // if we follow rotation, add the weighted angle
        if (target._followRotation)
        {
          angleToUse += (target._entity.ZAngle + target._rotationOffset) * target._offsetWeight;
          totalAngleWeights += target._offsetWeight;
          useAngle = true;
        }
      }
      // Weighted mean. For example, weights 1 and 3 at x = 0 and x = 4 give (0 + 12) / 4 = 3. If
      // the weights sum to zero, the float division gives NaN or infinity.
      totalOffset.X /= totalWeights;
      totalOffset.Y /= totalWeights;
      totalOffset.Z /= totalWeights;
      // With no rotation-following target this is 0/0, but the result is only applied when
      // useAngle is true.
      angleToUse /= totalAngleWeights;
      _attachedEntity.Position = totalOffset;
      if (useAngle)
        _attachedEntity.ZAngle = angleToUse;
      // Updates the attached entity with zero time so it picks up the new pose immediately.
      _attachedEntity.Update(0.0f, 0.0f);
    }
    public void Attach(string entityGroup, Vector3D offset, float rotationOffset, float offsetWeight, bool followRotation, bool followSmoothly, bool relative)
    {
      if (string.IsNullOrEmpty(entityGroup)) return;
      List<Entity> list = SceneManager.CurrentScene.GetEntityList();
      int count = list.Count;
      for (int i = 0; i < count; i++)
      {
        Entity entity = list[i];
        if (entity.EntityGroup.Equals(entityGroup))
        {
          // In relative mode, the given offset and rotation are replaced by the current difference
          // between the two entities. The offset is rotated by +ZAngle here and by -ZAngle in
          // GoalPosition, so the goal equals the attached entity's current position.
          if (relative)
          {
            offset = _attachedEntity.Position - entity.Position;
            rotationOffset = _attachedEntity.ZAngle - entity.ZAngle;
            offset.RotateZ(entity.ZAngle);
          }
          // Every entity in the group becomes a separate target with the same weight and options.
          Target target = new Target
          {
            _entity = entity,
            _offset = offset,
            _rotationOffset = rotationOffset,
            _offsetWeight = offsetWeight,
            _followRotation = followRotation,
            _followSmoothly = followSmoothly
          };
          target.pos = target.GoalPosition();
          _targets.Add(target);
        }
      }
      // Snaps into place only when exactly one target exists in total, including targets added by
      // earlier calls.
      if (_targets.Count == 1)
        _attachedEntity.Position = _targets[0].pos;
    }
    public void AttachToBone(string entityGroup, string boneName, Vector3D offset, float rotationOffset, float offsetWeight, bool followRotation, bool followSmoothly, bool relative)
    {
      if (string.IsNullOrEmpty(entityGroup))
        return;
      List<Entity> list = SceneManager.CurrentScene.GetEntityList();
      int count = list.Count;
      for(int i = 0; i < count; i++)
      {
        Entity entity = list[i];
        if (entity.EntityGroup.Equals(entityGroup))
        {
          // Entities that do not provide bones, or that lack the named bone, are skipped. The bone
          // itself becomes the followed entity, and there is no snap here.
          IBoneProvider boneProvider = entity as IBoneProvider;
          if(boneProvider != null)
          {
            Bone bone = boneProvider.GetBoneByName(boneName);
            if (bone != null)
            {
              if (relative)
              {
                offset = _attachedEntity.Position - bone.Position;
                rotationOffset = _attachedEntity.ZAngle - bone.ZAngle;
                offset.RotateZ(bone.ZAngle);
              }
              Target target = new Target
              {
                _entity = bone,
                _offset = offset,
                _rotationOffset = rotationOffset,
                _offsetWeight = offsetWeight,
                _followRotation = followRotation,
                _followSmoothly = followSmoothly
              };
              target.pos = target.GoalPosition();
              _targets.Add(target);
            }
          }
        }
      }
    }
    public void UnAttach()
    {
      // The attached entity stays wherever it was last placed.
      _targets.Clear();
    }
  }
}
