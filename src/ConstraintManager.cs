using FarseerPhysics331.Dynamics.Joints;
using FarseerPhysics331.Dynamics;
using AdvanceMath;

namespace TE
{
}
