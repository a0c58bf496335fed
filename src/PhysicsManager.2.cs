using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;
using FarseerPhysics331.Collision.Shapes;
using FarseerPhysics331.Common;
using AdvanceMath;
using TE.Graphics;

namespace TE
{
}
