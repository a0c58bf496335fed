/*
 * Turns an animated skeleton into a physics ragdoll. Each bone becomes a SkeletonRagdollPart body
 * that is joined to its parent body by a revolute joint with angle limits, and collisions between
 * the parts are switched off. The constructor re-roots the bone tree at the physics-root child of
 * the skeleton root, builds the bodies depth-first, and subscribes to physics sub-updates. For the
 * first 13 sub-updates, the launch velocity from SetVelocity is applied again whenever the root
 * body moves against it. Update shrinks the parts with the skeleton's visibility fader and removes
 * the ragdoll once the fade reaches zero. Remove removes every part and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace TE
{
  public class SkeletonRagdoll : Entity
  {
    private PhysicsCollisionGroup collisionGroup;
    private List<SkeletonRagdollPart> bodies = new List<SkeletonRagdollPart>();
    /// <summary>
    /// Shared scratch rectangle whose size, angle and centre are overwritten for each bone before
    /// its corners are copied out.
    /// </summary>
    private static OBRect2D rect = new OBRect2D(0, 0, 1, 1, 0.5f, 0.5f, 0f, 0f);
    /// <summary>
    /// Facing direction of the source skeleton, used as a sign multiplier that mirrors X offsets
    /// and swaps which joint limit is used.
    /// </summary>
    private int face;
    private Physicalized rootBody;
    /// <summary>
    /// Set in BodyFromBone from the parent joint's name; each stays null if the skeleton has no
    /// such joint.
    /// </summary>
    private Physicalized headBody, bootLeftBody, bootRightBody;
    private Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision;
    internal ValueFader visiblityFader;
    private Action onFaded;

    public IFadeable BodyFx;
    public bool NeverFade = false;

    // keep in mind that root bone must be physicsroot.
    public SkeletonRagdoll(Skeleton toCreateRagdollFrom, PhysicsCharacterManager characterManager, PhysicsCollisionGroup collisionGroup, Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision)
    {
      this.collisionGroup = collisionGroup;
      this.onCollision = onCollision;
      this.face = (int)toCreateRagdollFrom.FacingDirection;
      // The skeleton root must have a child joint whose child bone is marked IsPhysicsRoot;
      // otherwise SwapRootBone dereferences null.
      Bone rootBone = SwapRootBone(toCreateRagdollFrom.RootBone);
      var firstBody = BodyFromBone(rootBone);
      // Each part is updated once with zero time right after it is created, before it is used.
      firstBody.Update(0, 0);
      bodies.Add(firstBody);
      this.rootBody = firstBody;
      this.ZPosition = 100.0f;
      // Builds every descendant body recursively, with the root body as the first joint parent.
      AddBody(rootBone, new Vector2D(), 0, firstBody.PhysicsBody, -rootBone.CurrentWorldAngle);
      // Must run after the whole tree exists, because it only covers the bodies in the list at
      // that moment.
      ExcludeCollisionsBetweenBodies();
      // The fader is shared with the skeleton, so fading it also affects the skeleton's bones; its
      // speed multiplier is reset to 1.
      this.visiblityFader = toCreateRagdollFrom.boneVisiblityFader;
      visiblityFader.FadeSpeedMultiplier = 1.0f;
      isUpdatedAlways = true;
      // Matched by the unsubscribe in Remove.
      PhysicsManager.Core.PhysicsSubUpdateNotifier += OnPhysicsUpdate;

    }
    public Vector3D BodyPosition
    {
      get
      {
        return rootBody.Position;
      }
    }
    public Vector3D HeadPosition
    {
      get
      {
        // Requires a bone whose parent joint is named "body_head"; otherwise headBody is null.
        return headBody.NormalmappedDrawList[0].Position;
      }
    }
    public float HeadAngle
    {
      get
      {
        return headBody.ZAngle;
      }
    }
    public float Face
    {
      get
      {
        return face;
      }
    }
    public Physicalized RootBody
    {
      get
      {
        return rootBody;
      }
    }
    public Vector2D Velocity
    {
      get
      {
        return rootBody.PhysicsBody.Velocity;
      }
    }
    public override void Update(float deltaTime, float realDeltaTime)
    {
      visiblityFader.UpdateFade(deltaTime);
      // Each part keeps the sign of its XScale, so mirrored parts stay mirrored, while the
      // magnitude becomes the smoothed fader value.
      float scaleMod = Matf.CosineSmooth(visiblityFader.Value);
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
        bodies[i].XScale = Math.Sign(bodies[i].XScale) * scaleMod;
      // The IsRemoved check makes removal and the onFaded callback happen only once.
      if (visiblityFader.Value <= 0.0f && !IsRemoved)
      {
        Remove();
        if (onFaded != null)
          onFaded();
      }
      // After 0.1 s of accumulated game time, every part's AffectsTriggers is forced to false on
      // each update.
      if (timeExisting < 0.1f)
        timeExisting += deltaTime;
      else
        foreach (var body in bodies)
          body.PhysicsBody.AffectsTriggers = false;
      base.Update(deltaTime, realDeltaTime);
    }
    public void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision)
    {
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
      {
        bodies[i].PhysicsBody.AddOnCollisionEvent(onCollision);
      }
    }
    public void AddOnCollisionEventToBoots(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision)
    {
      // Only the left boot is checked for null, but the right boot is used as well. Existing
      // handlers are cleared so that only the given one remains. Each boot gets its own SpecialId,
      // and FilterChanged is called after the change.
      if (!IsRemoved && bootLeftBody != null)
      {
        bootLeftBody.PhysicsBody.ClearOnCollisionEvent();
        bootRightBody.PhysicsBody.ClearOnCollisionEvent();
        bootLeftBody.PhysicsBody.AddOnCollisionEvent(onCollision);
        bootRightBody.PhysicsBody.AddOnCollisionEvent(onCollision);
        bootLeftBody.PhysicsBody.SpecialId = 101;
        bootRightBody.PhysicsBody.SpecialId = 102;
        bootLeftBody.PhysicsBody.FilterChanged();
        bootRightBody.PhysicsBody.FilterChanged();
      }
    }
    public void SetAudioMaterial(PhysicsMaterial material)
    {
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
      {
        bodies[i].SetAudioMaterial(material);
      }
    }
    public void SetVelocity(Vector2D velocity, bool applyToFeet)
    {
      // Stored so OnPhysicsUpdate can reapply this velocity if the body turns against it early on.
      this.creationVelocity = velocity;
      float velMag = velocity.Magnitude;
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
      {
        SkeletonRagdollPart body = bodies[i];
        Vector2D skeletonBodyVel = new Vector2D();
        // Parts with SpecialId below 1 get the velocity rotated by 0.5 to 2 degrees either way.
        // Tagged parts, such as legs (5) and boots, get 5 to 20 degrees either way, and receive
        // the velocity only when applyToFeet is true.
        if (body.PhysicsBody.SpecialId < 1)
        {
          skeletonBodyVel = velocity.Rotated(Matf.ToRadians(Matf.Random.Float(0.5f, 2) * Matf.Random.Sign()));
          body.PhysicsBody.Velocity = skeletonBodyVel;
        }
        else
        {
          skeletonBodyVel = velocity.Rotated(Matf.ToRadians(Matf.Random.Float(0.5f, 2) * (Matf.Random.Sign() * 10.0f)));
          if (applyToFeet)
            body.PhysicsBody.Velocity = skeletonBodyVel;
          // Only the recorded blend velocity is halved for leg textures. A name containing both
          // substrings is halved twice, to a quarter.
          if (body.NormalmappedDrawList[0].ShaderTexture.Texture.Name.Contains("leg_up"))
          {
            skeletonBodyVel *= 0.5f;
          }
          if (body.NormalmappedDrawList[0].ShaderTexture.Texture.Name.Contains("leg_down"))
          {
            skeletonBodyVel *= 0.5f;
          }
        }
        body.blendingFromSkeletonVelocity = skeletonBodyVel;
      }
    }
    public void FadeOutAndRemove(Action onFaded)
    {
      // With NeverFade set, nothing starts and onFaded is never called.
      if (NeverFade) return;
      this.onFaded = onFaded;
      visiblityFader.FadeOut();
      if (this.BodyFx != null)
        this.BodyFx.FadeOut(1.8f);
    }

    public void ExcludeCollisionsWith(IPhysicsBody body)
    {
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
      {
        bodies[i].PhysicsBody.SetCollidesWithBody(body, false);
      }
    }
    /// <summary>
    /// Makes the physics-root child the new root. The other child joints of the old root are added
    /// to it, and their parent offsets are shifted by the new root's offset from its parent joint,
    /// so they stay in the same place relative to the new root's centre.
    /// </summary>
    private Bone SwapRootBone(Bone bone)
    {
      var joints= bone.GetChildJoints();
      Bone newRootBone = null;
      int count = joints.Count;
      for (int i = 0; i < count; i++)
      {
        Bone childBone = joints[i].ChildBone;
        if (childBone != null && childBone.IsPhysicsRoot)
        {
          newRootBone = childBone;
          break;
        }
      }
      Vector2D offsetToAdd = newRootBone.ParentJoint.OffsetFromChildBoneCenter;
      for (int i = 0; i < count; i++)
      {
        AnimationJoint joint = joints[i];
        Bone childBone = joint.ChildBone;
        if (childBone != newRootBone)
        {
          newRootBone.AddChildJoint(joint);
          joint.OffsetFromParentBoneCenter += offsetToAdd;
        }
      }
      return newRootBone;
    }
    /// <summary>
    /// For each child joint, both anchors are mirrored in X by face and rotated by minus the world
    /// angle of their own bone, which puts them in the local frame of each body. A new body is
    /// created and jointed to prevCreatedBody, and the recursion then continues into the child
    /// bone.
    /// </summary>
    private void AddBody(Bone bone, Vector2D offset, float radianAngleOffset, IPhysicsBody prevCreatedBody, float jointAngleOffset)
    {
      if (bone == null)
        return;
      var joints = bone.GetChildJoints();
      int count = joints.Count;
      for (int i = 0; i < count; i++)
      {
        AnimationJoint joint = joints[i];
        // scale, component-wise, by direction
        var toBone = joint.OffsetFromParentBoneCenter;
        toBone.X *= face;
        toBone.Rotate(-Matf.ToRadians(bone.CurrentWorldAngle));
        var fromBone = joint.OffsetFromChildBoneCenter;
        fromBone.X *= face;
        fromBone.Rotate(-Matf.ToRadians(joint.ChildBone.CurrentWorldAngle));
        var body = BodyFromBone(joint.ChildBone);
        body.Update(0, 0);
        bodies.Add(body);
        IRevoluteJoint jointPhys = PhysicsManager.JointFactory.RevoluteJoint(prevCreatedBody, body.PhysicsBody, new Vector2D());
        jointPhys.LocalAnchorA = toBone;
        jointPhys.LocalAnchorB = fromBone;
        jointPhys.LimitEnabled = true;
        float childAng = joint.ChildBone.CurrentWorldAngle;
        // The rest angle is the child's world angle minus the parent's, and the joint's min and
        // max are subtracted from it. Facing right, parent 0, child 30, min -10 and max 45 give
        // upper 40 and lower -15. Facing left, min and max swap roles and change sign, giving
        // upper 75 and lower 20.
        jointPhys.UpperLimit = -bone.CurrentWorldAngle + childAng - (face > 0 ? joint.MinAngle : joint.MaxAngle)*face;
        jointPhys.LowerLimit = -bone.CurrentWorldAngle + childAng - (face > 0 ? joint.MaxAngle : joint.MinAngle)*face;
        // Both limits move together in steps of 180, so the range keeps its width. The first loop
        // runs until lower is at most 0, then the second runs until upper is at least 0.
        while (jointPhys.LowerLimit > 0.0f)
        {
          jointPhys.LowerLimit -= 180.0f;
          jointPhys.UpperLimit -= 180.0f;
        }
        while (jointPhys.UpperLimit < 0.0f)
        {
          jointPhys.LowerLimit += 180.0f;
          jointPhys.UpperLimit += 180.0f;
        }
        AddBody(joint.ChildBone, new Vector2D(), 0, body.PhysicsBody, 0);
      }
    }

    private SkeletonRagdollPart BodyFromBone(Bone bone)
    {
      // The draw depth is the bone's Z plus 1.6 plus the bone's own texture offset.
      Vector3D texturePos = bone.CurrentWorldPos;
      texturePos.Z += (1.6f + bone.TextureZPositionOffset);
      // Bones without a texture get a zero scale; the physics shape uses its own absolute scale
      // multiplier.
      Vector2D scale = (bone.Texture != null ? bone.NormalmappedDrawList[0].Scale : new Vector2D());
      float angle = -bone.CurrentWorldAngle;
      SkeletonRagdollPart rb;
      if (bone.PhysicsShapeIsRectangle)
      {
        rect.Width = bone.PhysicsW;
        rect.Height = bone.PhysicsH;
        rect.Angle = -bone.CurrentWorldAngle;
        rect.CenterXOffset = bone.PhysicsW * 0.5f;
        rect.CenterYOffset = bone.PhysicsH * 0.5f;
        rb = new SkeletonRagdollPart(this, bone.Texture, new Vector3D(), rect.GetCornerArrayCopy(), bone.PhysicsDensity, collisionGroup, angle);
        rb.scaleMult = new Vector2D(Math.Abs(scale.X), Math.Abs(scale.Y));
      }
      else
      {
        rect.Width = bone.PhysicsW;
        rect.Height = bone.PhysicsH;
        rect.Angle = -bone.CurrentWorldAngle;
        rect.CenterXOffset = bone.PhysicsW * 0.5f;
        rect.CenterYOffset = bone.PhysicsH * 0.5f;
        rb = new SkeletonRagdollPart(this, bone.Texture, new Vector3D(), rect.GetCornerArrayCopy(), bone.PhysicsDensity, collisionGroup, angle);
        rb.scaleMult = new Vector2D(Math.Abs(scale.X), Math.Abs(scale.Y));
      }
      // Bodies outside DynamicBodies are set to collide with group 10.
      if (collisionGroup != PhysicsCollisionGroup.DynamicBodies)
        rb.PhysicsBody.CollidesWithGroup = 10;
      // Parts whose parent joint name contains "leg" get SpecialId 5, which sends them to the
      // wider-spread branch in SetVelocity. Boot joint names also contain "leg", so boots have 5
      // until AddOnCollisionEventToBoots retags them.
      if (bone.ParentJoint.Name.Contains("leg"))
        rb.PhysicsBody.SpecialId = 5;
      if (bone.ParentJoint != null)
      {
        if (bone.ParentJoint.Name.Equals("legleftdown_legleftboot"))
          bootLeftBody = rb;
        else if (bone.ParentJoint.Name.Equals("legrightdown_legrightboot"))
          bootRightBody = rb;
        else if (bone.ParentJoint.Name.Equals("body_head"))
          headBody = rb;
      }
      // The drawable and physics positions start at the bone's current world pose. The
      // blendingFrom fields record that pose together with the angle.
      rb.Position = texturePos;
      rb.PhysicsBody.Position = texturePos.ToVector2D();
      if (rb.NormalmappedDrawList.Count > 0)
        rb.NormalmappedDrawList[0].Scale = scale;
      rb.blendingFromSkeletonPosition = texturePos;
      rb.blendingFromSkeletonAngle = angle;
      rb.PhysicsBody.Restitution = 0;
      rb.PhysicsBody.Friction = 10;
      rb.PhysicsBody.AffectsTriggers = false;
      rb.XScale = bone.XScale;
      return rb;
    }
    private void ExcludeCollisionsBetweenBodies()
    {
      int count = bodies.Count;
      for (int i = 0; i < count; i++)
      {
        for (int j = 0; j < count; j++)
        {
          // Every pair is covered in both orders, including each body with itself.
          bodies[i].PhysicsBody.SetCollidesWithBody(bodies[j].PhysicsBody, false);
        }
      }
    }
    Vector2D creationVelocity;
    int framesSinceCreation = 0;
    bool reverseGravity = false;
    public bool ReverseGravity {
      get
      {
        return reverseGravity;
      }
      set
      {
        // Pushes the setting to the bodies only when it actually changes.
        if (this.reverseGravity != value)
        {
          int count = bodies.Count;
          for (int i = 0; i < count; i++)
          {
            bodies[i].PhysicsBody.ReverseGravity = value;
          }
          reverseGravity = value;
        }
      }
    }
    private void OnPhysicsUpdate(float deltaTime)
    {
      // Runs once per physics sub-update, so the limit counts sub-steps rather than frames. The
      // vector product here is a dot product: a negative value means the root is moving more than
      // 90 degrees away from the launch direction, so the launch velocity is applied again,
      // leaving the feet unchanged. Before SetVelocity is called, creationVelocity is zero, the
      // product is 0 and nothing happens.
      if (framesSinceCreation < 13)
      {
        Vector2D vel = rootBody.PhysicsBody.Velocity;
        float cosAngle = vel * creationVelocity;
        if (cosAngle < 0)
        {
          SetVelocity(creationVelocity, false);
        }
      }
      framesSinceCreation++;
    }
    public override void Remove()
    {
      // The guard keeps parts from being removed twice, and the handler from being unsubscribed
      // twice, on repeated calls.
      if (!IsRemoved)
      {
        int count = bodies.Count;
        for (int i = 0; i < count; i++)
        {
          SkeletonRagdollPart body = bodies[i];
          body.Remove();
        }
        PhysicsManager.Core.PhysicsSubUpdateNotifier -= OnPhysicsUpdate;
      }
      base.Remove();
    }
    private float timeExisting = 0f;
  }

  /// <summary>
  /// Data holder for the sound sets and velocity thresholds passed to each part by
  /// SetAudioMaterial; the constructor copies each argument into the matching field.
  /// </summary>
  public class PhysicsMaterial
  {
    public ISound[] sndCollisionHard, sndCollisionMid, sndCollisionLow;
    public ISound sndRoll;
    public ISound[] sndFootstep;
    public ISound[] sndJump;
    public ISound[] sndLand;
    public float hardCollisionVelocityThreshold, midCollisionVelocityThreshold, lowCollisionVelocityThreshold;
    public float fastRollThreshold;
    public float playbackSpeedVariation;
    public float volumeVariation;
    public bool isSoft, isGround;
    public PhysicsMaterial(ISound[] sndCollisionHard, ISound[] sndCollisionMid, ISound[] sndCollisionLow, ISound sndRoll, ISound[] sndFootstep, ISound[] sndJump, ISound[] sndLand, float hardCollisionVelocityThreshold, float midCollisionVelocityThreshold, float lowCollisionVelocityThreshold, float fastRollThrehold, float playbackSpeedVariation, float volumeVariation, bool isSoft, bool isGround)
    {
      this.sndCollisionHard = sndCollisionHard;
      this.sndCollisionMid = sndCollisionMid;
      this.sndCollisionLow = sndCollisionLow;
      this.sndRoll = sndRoll;
      this.sndFootstep = sndFootstep;
      this.sndJump = sndJump;
      this.sndLand = sndLand;
      this.hardCollisionVelocityThreshold = hardCollisionVelocityThreshold;
      this.midCollisionVelocityThreshold = midCollisionVelocityThreshold;
      this.lowCollisionVelocityThreshold = lowCollisionVelocityThreshold;
      this.fastRollThreshold = fastRollThrehold;
      this.playbackSpeedVariation = playbackSpeedVariation;
      this.volumeVariation = volumeVariation;
      this.isSoft = isSoft;
      this.isGround = isGround;
    }
  }
}
