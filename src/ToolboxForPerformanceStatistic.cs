using TE;

namespace TE
{
}
