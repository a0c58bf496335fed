using Microsoft.Win32;
using AdvanceMath;

namespace TE
{
}
