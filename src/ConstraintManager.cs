using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics;
using AdvanceMath;

namespace TE
{
}
