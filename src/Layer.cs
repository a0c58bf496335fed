using TE.Graphics;

namespace TE
{
}
