/*
 * Holds an engine joint in an internal field for the assembly's own classes.
 */
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;
using AdvanceMath;
using FarseerPhysics331;

namespace Farseer
{
    public class Farseer_Joint
    {
        internal FarseerPhysics331.Dynamics.Joints.Joint joint;

        public Farseer_Joint() 
        {

        }
    }
}
