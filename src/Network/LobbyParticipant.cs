namespace TE.Network
{
}
