using TE.Network;
using TE.Logging;

namespace TE.Network
{
}
