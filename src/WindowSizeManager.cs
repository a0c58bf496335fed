using PreciseTimers;

namespace TE
{
}
