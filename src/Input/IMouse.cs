using AdvanceMath;

namespace TE.Input
{
}
