using AdvanceMath;

namespace TE
{
}
