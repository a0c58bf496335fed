using AdvanceMath;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;
using TE;

namespace Farseer
{
    public class Farseer_PulleyJoint : IPulleyJoint
    {
        private PulleyJoint joint;
        private IPhysicsBody bodyA;
        private IPhysicsBody bodyB;

        public Farseer_PulleyJoint(IPhysicsBody bodyA, IPhysicsBody bodyB,
                                  Vector2D groundAnchorA, Vector2D groundAnchorB,
                                  Vector2D anchorA, Vector2D anchorB,
                                  float ratio, World world)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;
            this.joint = new PulleyJoint(((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body,
                FUnitConv.ToSimUnits(groundAnchorA), FUnitConv.ToSimUnits(groundAnchorB), FUnitConv.ToSimUnits(anchorA), FUnitConv.ToSimUnits(anchorB), ratio);
            world.AddJoint(joint);
        }

        #region setters and getters
        public Vector2D GroundAnchorA { get { return FUnitConv.ToDispUnits(joint.GroundAnchorA); } set { joint.GroundAnchorA = FUnitConv.ToSimUnits(value); } }
        public Vector2D GroundAnchorB { get { return FUnitConv.ToDispUnits(joint.GroundAnchorB); } set { joint.GroundAnchorB = FUnitConv.ToSimUnits(value); } }
        public float LengthA { get { return FUnitConv.ToDispUnits(joint.LengthA); } set { joint.LengthA = FUnitConv.ToSimUnits(value); } }
        public float LengthB { get { return FUnitConv.ToDispUnits(joint.LengthB); } set { joint.LengthB = FUnitConv.ToSimUnits(value); } }
        public float Ratio { get { return joint.Ratio; } set { joint.Ratio = value; } }
        public Vector2D WorldAnchorA { get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); } }
        public Vector2D WorldAnchorB { get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); } }
        public Vector2D LocalAnchorA { get { return FUnitConv.ToDispUnits(joint.LocalAnchorA); } }
        public Vector2D LocalAnchorB { get { return FUnitConv.ToDispUnits(joint.LocalAnchorB); } }

        public Vector2D GetReactionForce(float inv_dt) { return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt)); }
        public float GetReactionTorque(float inv_dt) { return joint.GetReactionTorque(inv_dt); }

        public IPhysicsBody BodyA
        {
            get { return bodyA; }
            set { bodyA = value; joint.BodyA = ((Farseer_PhysicsBody)bodyA).body; }
        }

        public IPhysicsBody BodyB
        {
            get { return bodyB; }
            set { bodyB = value; joint.BodyB = ((Farseer_PhysicsBody)bodyB).body; }
        }

        public object UserData { get { return joint.UserData; } set { joint.UserData = value; } }
        public bool CollideConnected { get { return joint.CollideConnected; } set { joint.CollideConnected = value; } }
        #endregion

    }
}
