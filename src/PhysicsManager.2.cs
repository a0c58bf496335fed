using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using AdvanceMath;
using TE.Graphics;
using TE.MathematicHelper;

namespace TE
{
}
