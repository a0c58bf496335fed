/*
 * Wraps a physics-library gravity controller behind the engine's gravity-well and
 * physics-controller interfaces, converting radii and points between display units and simulation
 * units on every read and write. The constructor builds the controller and registers it with
 * whatever world is current at that moment, so a physics world must already be set. All later
 * property changes and body or point additions go straight to that same controller instance.
 */
using FarseerPhysics331.Controllers;
using TE;

namespace Farseer
{
    public class Farseer_GravityWellController : IGravityWellController, IPhysicsController
    {
        private GravityController controller;

        public Farseer_GravityWellController(float minRadius, float maxRadius, float force, PhysicsGravityType gravityType)
        {
            // The wrapped constructor takes the maximum radius before the minimum one, the reverse
            // of this constructor's own parameter order.
            this.controller = new GravityController(force, FUnitConv.ToSimUnits(maxRadius), FUnitConv.ToSimUnits(minRadius));
            // The enum cast maps by numeric value, so the members of the two gravity-type enums
            // must line up.
            this.controller.GravityType = (GravityType)gravityType;

            // The cast throws InvalidCastException if the current world is not a
            // Farseer_PhysicsWorld.
            Farseer_PhysicsWorld pworld = (Farseer_PhysicsWorld)PhysicsManager.Core.CurrentWorld;
            
            pworld.World.AddController(controller);
        }

        #region IGravityWellController Members

        public float MinRadius
        {
            get
            {
                return FUnitConv.ToDispUnits(controller.MinRadius);
            }
            set
            {
                controller.MinRadius = FUnitConv.ToSimUnits(value);
            }
        }

        public float MaxRadius
        {
            get
            {
                return FUnitConv.ToDispUnits(controller.MaxRadius);
            }
            set
            {
                controller.MaxRadius = FUnitConv.ToSimUnits(value);
            }
        }

        public float Strength
        {
            get
            {
                // Unlike the radii, strength has no unit conversion.
                return controller.Strength;
            }
            set
            {
                controller.Strength = value;
            }
        }

        public PhysicsGravityType GravityType
        {
            get
            {
                return (PhysicsGravityType)controller.GravityType;
            }
            set
            {
                controller.GravityType = (GravityType)value;
            }
        }

        #endregion

        #region IPhysicsController Members

        public void AddBody(IPhysicsBody body)
        {
            // Passing a body from any other IPhysicsBody implementation throws
            // InvalidCastException at this cast.
            controller.AddBody(((Farseer_PhysicsBody)body).body);
        }

        public void AddPoint(AdvanceMath.Vector2D point)
        {
            controller.AddPoint(FUnitConv.ToSimUnits(point));
        }

        public void ClearBodies()
        {
            controller.Bodies.Clear();
        }

        public void ClearPoints()
        {
            controller.Points.Clear();
        }

        public bool IsEnabled
        {
            get
            {
                return controller.Enabled;
            }
            set
            {
                controller.Enabled = value;
            }
        }

        #endregion
    }
}
