
namespace TE
{
}
