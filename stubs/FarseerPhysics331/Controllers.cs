/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: the GravityController (gravity wells), holding only what the engine
 * calls. It wraps the served Aether.Physics2D GravityController, which pulls the world's bodies towards
 * its points and bodies.
 */
using System.Collections.Generic;
using FarseerPhysics331.Dynamics;
using AGravityController = nkast.Aether.Physics2D.Controllers.GravityController;
using AGravityType = nkast.Aether.Physics2D.Controllers.GravityType;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;

namespace FarseerPhysics331.Controllers
{
    public enum GravityType
    {
        Linear,
        DistanceSquared
    }

    public class GravityController
    {
        internal readonly AGravityController aether;
        internal AWorld world;

        public GravityController(float strength, float maxRadius, float minRadius)
        {
            aether = new AGravityController(strength, maxRadius, minRadius);
        }

        public float MinRadius
        {
            get { return aether.MinRadius; }
            set { aether.MinRadius = value; }
        }

        public float MaxRadius
        {
            get { return aether.MaxRadius; }
            set { aether.MaxRadius = value; }
        }

        public float Strength
        {
            get { return aether.Strength; }
            set { aether.Strength = value; }
        }

        public GravityType GravityType
        {
            get { return (GravityType)aether.GravityType; }
            set { aether.GravityType = (AGravityType)value; }
        }

        public bool Enabled
        {
            get { return aether.Enabled; }
            set
            {
                aether.Enabled = value;
                // Aether steps every controller in its world, enabled or not: a disabled one leaves it.
                if (!value && aether.World != null)
                    world.Remove(aether);
                else if (value && aether.World == null && world != null)
                    world.Add(aether);
            }
        }

        public List<nkast.Aether.Physics2D.Dynamics.Body> Bodies
        {
            get { return aether.Bodies; }
        }

        public List<nkast.Aether.Physics2D.Common.Vector2> Points
        {
            get { return aether.Points; }
        }

        public void AddBody(Body body)
        {
            aether.AddBody(body.aether);
        }

        public void AddPoint(Vector2 point)
        {
            aether.AddPoint(point);
        }
    }
}
