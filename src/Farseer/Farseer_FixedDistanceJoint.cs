using AdvanceMath;
using FarseerPhysics331.Collision;
using FarseerPhysics331.Collision.Shapes;
using FarseerPhysics331.Common;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Contacts;
using FarseerPhysics331.Dynamics.Joints;
using FarseerPhysics331.Common.Decomposition;
using FarseerPhysics331.Common.PolygonManipulation;

namespace Farseer
{
    public class Farseer_FixedDistanceJoint : Farseer_Joint, TE.IFixedDistanceJoint
    {
        // Farseer_Joint sisältää kentän joint, sen Joint teyppiä!
        FarseerPhysics331.Dynamics.Joints.FixedDistanceJoint joint;
        TE.IPhysicsBody bodyA;

        /// <summary>
        /// Konstruktori.
        /// </summary>
        /// <param name="bodyA">Kappale.</param>
        /// <param name="worldAnchor">Maailman ankkuripiste, johon kappaleen ankkuri yhdistetään.</param>
        public Farseer_FixedDistanceJoint(TE.IPhysicsBody bodyA, Vector2D bodyAnchor, Vector2D worldAnchor, FarseerPhysics331.Dynamics.World world)
        {
            this.bodyA = bodyA;

            // Luodaan Farseerin FixedDistanceJoint jolle välitetään kappale ja ankkuripisteet
            // FUnitConv.ToSimUnits() muuttaa yksiköt pikseleistä metreihin.
            joint = new FarseerPhysics331.Dynamics.Joints.FixedDistanceJoint((bodyA as Farseer_PhysicsBody).body, FUnitConv.ToSimUnits(bodyAnchor), FUnitConv.ToSimUnits(worldAnchor));

            // Asetetaan kentän joint-kentäksi joint eli FixedDistanceJoint (tyyppiä Joint)
            base.joint = joint;

            // .. ja lisätään kappaleet jotka yhdistävä FarseerFixedDistanceJoint on maailmaan
            world.AddJoint(joint);
        }

        /// <summary>
        /// Unitless get/set length
        /// </summary>
        public float Length
        {
            get { return FUnitConv.ToDispUnits(joint.Length); }
            set { joint.Length = FUnitConv.ToSimUnits(value); }
        }

        /// <summary>
        /// The joint pull strength
        /// </summary>
        public float Frequency
        {
            get { return joint.Frequency; }
            set { joint.Frequency = value; }
        }

        /// <summary>
        /// The joint "wiggleness"
        /// </summary>
        public float DampingRatio
        {
            get { return joint.DampingRatio; }
            set { joint.DampingRatio = value; }
        }

        /// <summary>
        /// Get the location of the joints' world anchor
        /// </summary>
        public Vector2D WorldAnchorA
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); }
        }

        public Vector2D WorldAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
        }

        /// <summary>
        /// The anchor of bodyA
        /// </summary>
        public Vector2D LocalAnchorA
        {
            get { return FUnitConv.ToDispUnits(joint.LocalAnchorA); }
            set { joint.LocalAnchorA = FUnitConv.ToSimUnits(value); }
        }

        public Vector2D LocalAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
            set { joint.WorldAnchorB = FUnitConv.ToSimUnits(value); }
        }


        /// Get the reaction force given the inverse time step. Unit is N.
        public Vector2D GetReactionForce(float inv_dt)
        {
            return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt));
        }

        /// Get the reaction torque given the inverse time step. Unit is N*m. This is unaffected by
        /// the inverse time step type.
        public float GetReactionTorque(float inv_dt)
        {
            return joint.GetReactionTorque(inv_dt);
        }

        /// <summary>
        /// The first body that this joint connects to
        /// </summary>
        public TE.IPhysicsBody BodyA
        {
            get { return bodyA; }
            set
            {
                bodyA = value;
                joint.BodyA = (bodyA as Farseer_PhysicsBody).body;
            }
        }

        public object UserData
        {
            get { return joint.UserData; }
            set { joint.UserData = value; }
        }

        public bool CollideConnected
        {
            get { return joint.CollideConnected; }
            set { joint.CollideConnected = value; }
        }
    }
}
