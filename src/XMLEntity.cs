using AdvanceMath;
using TE.Graphics;


namespace TE
{
}
