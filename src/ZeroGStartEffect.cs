/*
 * Eases physics bodies into zero gravity. In a first phase it applies growing impulses opposite to
 * the old gravity until a total of 0.1 has been spent. For its whole life it also damps the linear
 * and angular velocity of every non-character body on each physics sub-step. The body list is a
 * lazy LINQ query, so it is evaluated again on each enumeration and includes entities added later.
 * Characters are stopped at the start and pushed more weakly, but only when affectsCharacters is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace TE
{
  public class ZeroGStartEffect : Entity
  {
    private IEnumerable<Physicalized> entities;
    private Vector2D appliedForce;
    private float forceVel;
    private float forceAmount;
    private float forceRemaining;
    private bool isInSecondPhase = false;
    private bool affectsCharacters;
    public ZeroGStartEffect(Vector2D originalGravity, bool affectsCharacters)
    {
      // This local shadows the field of the same name, which stays 0.
      float forceAmount = 0.1f;
      this.affectsCharacters = affectsCharacters;
      entities = from entity in SceneManager.CurrentScene.GetEntityList()
        where entity is Physicalized
        select (Physicalized)entity;
      appliedForce = -originalGravity;
      // Points against the old gravity with a length of 0.1, the total push to be spent.
      appliedForce.Magnitude = forceAmount;
      forceRemaining = forceAmount;
      PhysicsManager.Core.PhysicsSubUpdateNotifier += Core_PhysicsSubUpdateNotifier;
      this.isUpdatedAlways = true;

      // Stop character bodies if characters are affected
      foreach(var entity in entities)
      {
        if (!entity.IsRemoved && entity.PhysicsBody != null && (entity.PhysicsBody.ParentEntity is IScriptableCharacter))
        {
          if (affectsCharacters)
            entity.PhysicsBody.Velocity = new Vector2D();
        }
      }
    }
    public override void Remove()
    {
      PhysicsManager.Core.PhysicsSubUpdateNotifier -= Core_PhysicsSubUpdateNotifier;
      base.Remove();
    }
    void Core_PhysicsSubUpdateNotifier(float deltaTime)
    {
      // update velocity, time and zero gravity effect
      if (!isInSecondPhase)
      {
        float forceAcceleration = 0.0006f;
        // The step grows by 0.0006 per unit of deltaTime, and each push is capped by what is left.
        // With deltaTime 1, steps are 0.0006, 0.0012 and so on; 17 steps spend 0.0918, and the
        // 18th is trimmed to 0.0082.
        forceVel += deltaTime * forceAcceleration;
        float appliedForceAmount = System.Math.Min(forceRemaining, forceVel);
        // The phase switches on the step after the remainder reaches zero, and that step applies
        // nothing.
        if (forceRemaining <= 0)
        {
          isInSecondPhase = true;
        }
        else
        {
          var force = appliedForce;
          force.Magnitude = appliedForceAmount;
          ApplyForceToEntities(ref force);
        }
        forceRemaining -= appliedForceAmount;
      }
      // Slow all physics bodies (excluding player bodies since they are already controlled in another way)
      foreach (var entity in entities)
      {
        IPhysicsBody body = entity.PhysicsBody;
        if (entity.IsRemoved || body == null || (body.ParentEntity is IScriptableCharacter))
          continue;
        // Damping is proportional to mass and velocity, so each body slows at the same relative
        // rate.
        float massToUse = body.Mass * 20.0f;
        Vector2D vel = body.Velocity;
        Vector2D linearFriction = vel * -0.00000120f * massToUse;
        body.ApplyLinearImpulse(ref linearFriction);
        float angVel = body.AngularVelocity;
        body.ApplyAngularImpulse(-0.0007f * angVel * massToUse);
      }
    }
    private void ApplyForceToEntities(ref Vector2D force)
    {
      foreach(var entity in entities)
      {
        if (entity.IsRemoved || entity.PhysicsBody == null)
          continue;
        if (entity.PhysicsBody.ParentEntity is IScriptableCharacter)
        {
          if(affectsCharacters)
          {
            // Characters get 0.7 of the push without mass scaling. Other bodies get mass times 30,
            // plus an angular impulse equal to the Y component, which starts them spinning.
            var forceToApply = force * 0.7f;
            entity.PhysicsBody.ApplyLinearImpulse(ref forceToApply);
          }
        }
        else
        {
          Vector2D f = entity.PhysicsBody.Mass * force * 30f;
          entity.PhysicsBody.ApplyLinearImpulse(ref f);
          entity.PhysicsBody.ApplyAngularImpulse(f.Y);
        }
      }
    }
  }
}
