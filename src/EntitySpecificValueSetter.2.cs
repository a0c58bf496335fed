namespace TE
{
}
